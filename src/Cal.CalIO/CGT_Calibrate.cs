using System;

namespace Cal.CalIO
{
    // A 3D LUT / ICC calibration through the CGT colour engine: reads the patch set, runs the engine, uploads its result.
    public class CGT_Calibrate : CalContextCommand
    {
        public CGT_Calibrate(CalData data, string mdffPath, CalContext context, int command, CGTCommand cgt, bool driftTrack)
        {
            Data = data;
            MdffPath = mdffPath;
            Command = command;
            Cgt = cgt;
            DriftTrack = driftTrack;
        }

        public CalData Data { get; private set; }
        public string MdffPath { get; private set; }
        public int Command { get; private set; }
        public CGTCommand Cgt { get; private set; }
        public bool DriftTrack { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            throw new NotImplementedException("CGT calibration needs the CGT colour engine (CalColorLibCOM), which is not here yet.");
        }
    }
}
