using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // A colour volume read: the RGB cube's shell, its ramps, or the patterns of a file (10-bit packed indexes), at a
    // level (percent IRE) and limited to maxCombos patterns. The patterns replace the colour checker set's points (where the
    // cube volume exports read; the cube's measured volume is made from a shell there) and are read.
    public class ReadCubeColorVolumeCommand : MeterCommand
    {
        public ReadCubeColorVolumeCommand(ColorVolReadType readType, int maxCombos)
            : this(readType, maxCombos, double.NaN)
        {
        }

        public ReadCubeColorVolumeCommand(ColorVolReadType readType, int maxCombos, double pctIRE)
            : base(RunType.COLORCHECKER, MeterCommandTypes.READDATA)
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
            // every channel level is scaled to the percent IRE (all of the range when none is given)
            double scale = double.IsNaN(PercentIRE) ? 1 : Math.Max(0, Math.Min(100, PercentIRE)) / 100;
            List<double[]> patterns;
            switch (ReadType)
            {
                case ColorVolReadType.CUBE_SHELL:
                    // the most levels per channel whose cube shell (n^3 - (n-2)^3 patterns) fits in maxCombos
                    int n = 2;
                    while (Shell(n + 1) <= MaxCombos)
                    {
                        n++;
                    }
                    double[] steps = Enumerable.Range(0, n).Select(i => scale * i / (n - 1)).ToArray();
                    patterns = new List<double[]>();
                    for (int r = 0; r < n; r++)
                    {
                        for (int g = 0; g < n; g++)
                        {
                            for (int b = 0; b < n; b++)
                            {
                                if (new[] { r, g, b }.Any(i => i == 0 || i == n - 1))
                                {
                                    patterns.Add(new[] { steps[r], steps[g], steps[b] });
                                }
                            }
                        }
                    }
                    break;
                case ColorVolReadType.RAMPS:
                    // black, then equal steps from black to each of white, red, green, blue, cyan, magenta, yellow
                    int k = Math.Max(1, (MaxCombos - 1) / 7);
                    patterns = new List<double[]> { new double[3] };
                    foreach (GamutColor c in new[] { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue, GamutColor.Cyan, GamutColor.Magenta, GamutColor.Yellow })
                    {
                        for (int i = 1; i <= k; i++)
                        {
                            patterns.Add(GamutMeasureDataPoint.Stimuli(c, scale * i / k));
                        }
                    }
                    break;
                default:
                    if (Indexes == null || Indexes.Count == 0)
                    {
                        throw new InvalidOperationException("The colour volume file gave no patterns.");
                    }
                    // 16 bits a channel (R, G, B from the top), code values of the options' bit depth
                    bool is8Bit = ctx.Options.Is8Bit, video = ctx.Options.IsVideoLevels;
                    patterns = Indexes.Take(MaxCombos).Select(ix => new[] { ix >> 32, ix >> 16, ix }
                        .Select(code => scale * RGB_SourcePattern.Normalize((int)(code & 0xFFFF), is8Bit, video)).ToArray()).ToList();
                    break;
            }
            ColorCheckerDataSet set = ctx.Data.ColorCheckerData;
            set.SetPatterns(patterns);
            ReadPoints(ctx, set, set.Measurements.Select(p => new KeyValuePair<int, MeasureDataPoint>(-1, p)));
        }

        static int Shell(int n)
        {
            return n * n * n - (n - 2) * (n - 2) * (n - 2);
        }
    }
}
