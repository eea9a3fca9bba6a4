using System;
using System.Collections.Generic;

namespace Cal.CalIO
{
    // A colour volume read: the RGB cube's shell, its ramps, or the patterns of a file (10-bit packed indexes), at a
    // level (percent IRE) and limited to maxCombos patterns.
    public class ReadCubeColorVolumeCommand : MeterCommand
    {
        public ReadCubeColorVolumeCommand(ColorVolReadType readType, int maxCombos)
            : this(readType, maxCombos, double.NaN)
        {
        }

        public ReadCubeColorVolumeCommand(ColorVolReadType readType, int maxCombos, double pctIRE)
            : base(RunType.CUBE, MeterCommandTypes.READDATA)
        {
            ReadType = readType;
            MaxCombos = maxCombos;
            PercentIRE = pctIRE;
        }

        public ReadCubeColorVolumeCommand(List<ulong> indexes, double pctIRE)
            : this(ColorVolReadType.FILE, indexes == null ? 0 : indexes.Count, pctIRE)
        {
            Indexes = indexes;
        }

        public ColorVolReadType ReadType { get; private set; }
        public int MaxCombos { get; private set; }
        public double PercentIRE { get; private set; }
        public List<ulong> Indexes { get; private set; }

        protected override void Read(CalContext ctx)
        {
            throw new NotImplementedException("Colour volume reads need a cube data set that holds arbitrary patterns; not written yet.");
        }
    }
}
