using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    // Two-point white balance auto-cal: the red and blue gains at the top level and the red and blue offsets at the bottom
    // level are moved (Newton steps on a measured Jacobian) until the gray's a*/b* distance from the target white is within
    // deltaE; the last readings are stored at those levels.
    public class TwoPointCal : CalContextCommand
    {
        const int MaxIterations = 8;
        const int Passes = 2;

        readonly DisplayHardwareResponse display;
        readonly CalDataSet dataSet;
        readonly IOptions options;
        readonly double deltaE;
        readonly double high, low;

        public TwoPointCal(DisplayHardwareResponse display, CalDataSet dataSet, CalLevels levels, IOptions options, double deltaE)
        {
            this.display = display;
            this.dataSet = dataSet;
            this.options = options;
            this.deltaE = deltaE;
            List<double> stimuli = (levels ?? options.SelectedGrayscaleLevels).Stimuli.Where(s => s > 0 && s <= 1).OrderBy(s => s).ToList();
            if (stimuli.Count < 2)
            {
                throw new ArgumentException("A two-point calibration needs two gray levels above black.");
            }
            high = stimuli.Last();
            low = stimuli.FirstOrDefault(s => s >= 0.1 && s < high);
            if (low == 0)
            {
                low = stimuli.First();
            }
        }

        public double HighDeltaE { get; private set; } = double.NaN;
        public double LowDeltaE { get; private set; } = double.NaN;

        public bool Succeeded
        {
            get { return HighDeltaE <= deltaE && LowDeltaE <= deltaE; }
        }

        protected internal override void Execute(CalContext context)
        {
            DisplayHardwareResponse disp = display ?? context.DisplayResponse;
            if (disp == null || !disp.SupportsGains)
            {
                throw new HardwareException(Errors.HW_PIC_CONTROL_NAME_ERROR, "The display has no RGB gain controls.");
            }
            DynamicControl[] gains = { disp.Display.GetControl("RedGain"), disp.Display.GetControl("BlueGain") };
            DynamicControl[] offsets = { disp.Display.GetControl("RedOffset"), disp.Display.GetControl("BlueOffset") };
            CalGamut gamut = options.GamutCoordinates;
            double[,] toRgb = Matrix3.Invert(Matrix3.FromColumns(Xyz(gamut.Red.x, gamut.Red.y), Xyz(gamut.Green.x, gamut.Green.y), Xyz(gamut.Blue.x, gamut.Blue.y)));
            double[] white = Xyz(gamut.White.x, gamut.White.y);
            MeterReading hi = null, lo = null;
            for (int pass = 0; pass < Passes && !context.IOCancled; pass++)
            {
                hi = Balance(context, high, gains, toRgb, white, v => HighDeltaE = v);
                if (offsets[0] != null && offsets[1] != null && !context.IOCancled)
                {
                    lo = Balance(context, low, offsets, toRgb, white, v => LowDeltaE = v);
                }
            }
            Store(high, hi);
            Store(low, lo);
        }

        MeterReading Balance(CalContext ctx, double level, DynamicControl[] controls, double[,] toRgb, double[] white, Action<double> report)
        {
            MeterReading r = IOSteps.ShowAndRead(ctx, level, level, level);
            for (int i = 0; i < MaxIterations && !ctx.IOCancled; i++)
            {
                double[] e = Error(r, toRgb, white);
                double de = ChromaDeltaE(r, white);
                report(de);
                if (de <= deltaE)
                {
                    break;
                }
                // Jacobian of the red/blue (to green) ratio errors against the two controls, by small steps.
                double[,] j = new double[2, 2];
                for (int c = 0; c < 2; c++)
                {
                    double keep = controls[c].Value;
                    double step = (controls[c].Max - controls[c].Min) * 0.02;
                    step = keep + step > controls[c].Max ? -step : step;
                    Set(controls[c], keep + step);
                    double[] e2 = Error(IOSteps.ShowAndRead(ctx, level, level, level), toRgb, white);
                    Set(controls[c], keep);
                    j[0, c] = (e2[0] - e[0]) / step;
                    j[1, c] = (e2[1] - e[1]) / step;
                }
                double det = j[0, 0] * j[1, 1] - j[0, 1] * j[1, 0];
                if (Math.Abs(det) < 1e-12)
                {
                    break;
                }
                double d0 = -(j[1, 1] * e[0] - j[0, 1] * e[1]) / det;
                double d1 = -(-j[1, 0] * e[0] + j[0, 0] * e[1]) / det;
                Set(controls[0], controls[0].Value + d0);
                Set(controls[1], controls[1].Value + d1);
                r = IOSteps.ShowAndRead(ctx, level, level, level);
            }
            report(ChromaDeltaE(r, white));
            return r;
        }

        static void Set(DynamicControl c, double v)
        {
            lock (IOManager.Instance.HardwareLock)
            {
                c.Value = v;
            }
        }

        // Red/green and blue/green ratios of the measured gray minus the target white's, in linear RGB of the target gamut.
        static double[] Error(MeterReading r, double[,] toRgb, double[] white)
        {
            double[] m = Matrix3.Multiply(toRgb, new[] { r.X, r.Y, r.Z });
            double[] t = Matrix3.Multiply(toRgb, white);
            return new[] { m[0] / m[1] - t[0] / t[1], m[2] / m[1] - t[2] / t[1] };
        }

        // a*/b* distance of the gray from the target white of equal luminance.
        static double ChromaDeltaE(MeterReading r, double[] white)
        {
            Func<double, double> f = t => t > 216.0 / 24389 ? Math.Pow(t, 1 / 3.0) : (24389.0 / 27 * t + 16) / 116;
            double fx = f(r.X / (white[0] * r.Y)), fy = f(1), fz = f(r.Z / (white[2] * r.Y));
            double a = 500 * (fx - fy), b = 200 * (fy - fz);
            return Math.Sqrt(a * a + b * b);
        }

        void Store(double level, MeterReading r)
        {
            IOSteps.StoreReading(dataSet, r, m => IOSteps.ColorClass(m) == 'W' && Math.Abs(m.StimulusPercent - level) < 1e-6);
        }

        static double[] Xyz(double x, double y)
        {
            return new[] { x / y, 1, (1 - x - y) / y };
        }
    }
}
