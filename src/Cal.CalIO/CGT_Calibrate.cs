using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalMAN_Workflow;

namespace Cal.CalIO
{
    // A 3D LUT / ICC calibration through the CGT colour engine: reads the patch set, runs the engine, uploads its result.
    // For DISPLAYACTION.CreateValidation the engine's result is the validation file (measured and target XYZ of each patch,
    // %TEMP%\mdff_results.csv) that SendValidation later pushes; nothing is uploaded then.
    public class CGT_Calibrate : CalContextCommand
    {
        // With drift tracking, white is read again before every this many patches.
        const int DriftInterval = 16;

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
        // The file the engine wrote (3D LUT, ICC, pre-matrix-post LUT or validation results).
        public string ResultFile { get; private set; }

        public bool IsValidation { get { return Command == (int)DisplayActions.CreateValidation; } }

        protected internal override void Execute(CalContext context)
        {
            string csv = context.Options.CGT_Patchset_CSV;
            if (!string.IsNullOrEmpty(csv) && !File.Exists(csv) && File.Exists(csv.Replace('\\', Path.DirectorySeparatorChar)))
            {
                // The callers join the patch set's path with Windows separators.
                context.Options.CGT_Patchset_CSV = csv = csv.Replace('\\', Path.DirectorySeparatorChar);
            }
            if (string.IsNullOrEmpty(csv) || !File.Exists(csv))
            {
                throw new FileNotFoundException("The CGT patch set is not there.", csv);
            }
            CalWinCOM.CalColorLibCOM engine = context.GetColorLibCOM();
            engine.SetMDFFDataRange((short)(context.Options.IsVideoLevels ? 2 : 1));
            if (!engine.GenerateMDFF(csv, MdffPath))
            {
                throw new InvalidDataException("The colour engine refused the patch set " + csv + ".");
            }
            CalDataSet set = Data.CGTData;
            if (set.Measurements.Count == 0)
            {
                set.RebuildPoints();
            }
            ReadPatches(context, set);
            IOSteps.ShowBlack(context);
            if (context.IOCancled)
            {
                return;
            }

            string mdff = null;
            if (!Utility.MarshalMeasurementsToMDFF(MdffPath, context, ref mdff))
            {
                throw new InvalidOperationException("No patch of " + csv + " was measured.");
            }
            string command = Cgt.Command;
            if (!engine.SetCGTCommand(command))
            {
                throw new InvalidOperationException("The colour engine does not take the command " + command);
            }
            ResultFile = IsValidation ? Path.Combine(Path.GetTempPath(), "mdff_results.csv")
                : command.Contains("/iccprofileadvanced") ? Path.ChangeExtension(mdff, "icm")
                : command.Contains("/iccprofile") ? Path.ChangeExtension(mdff, "icc")
                : Path.ChangeExtension(mdff, string.IsNullOrEmpty(Cgt.Format) ? "3dl" : Cgt.Format);
            if (!engine.ExecuteCGT(mdff, ResultFile))
            {
                throw new InvalidOperationException("The colour engine could not run " + command + " on " + mdff);
            }
            DisplayHardwareResponse display = context.DisplayResponse;
            if (IsValidation || display == null)
            {
                return;
            }
            bool sent = ResultFile.EndsWith(".pmp", StringComparison.OrdinalIgnoreCase) ? display.CGT_PreMatrixPost(ResultFile) : display.CGT_File(ResultFile);
            if (!sent)
            {
                throw new InvalidOperationException("The display did not take " + ResultFile);
            }
        }

        // Shows and reads each patch into the set; with drift tracking each reading is scaled by how far white has drifted
        // from its first reading.
        void ReadPatches(CalContext context, CalDataSet set)
        {
            double firstWhite = 0, scale = 1;
            List<MeasureDataPoint> points = set.Measurements.ToList();
            for (int i = 0; i < points.Count && !context.IOCancled; i++)
            {
                if (DriftTrack && i % DriftInterval == 0)
                {
                    double white = IOSteps.ShowAndRead(context, 1, 1, 1).Y;
                    firstWhite = i == 0 ? white : firstWhite;
                    scale = white > 0 ? firstWhite / white : 1;
                }
                MeasureDataPoint p = points[i];
                set.PatternCursor = p.PatternIndex;
                IOSteps.ShowPoint(context, p);
                MeterReading r = IOSteps.Read(context);
                if (context.IOCancled)
                {
                    return;
                }
                if (scale != 1)
                {
                    r = new MeterReading(r.X * scale, r.Y * scale, r.Z * scale);
                }
                set.SetMeasurement(p.PatternIndex, r);
            }
        }
    }
}
