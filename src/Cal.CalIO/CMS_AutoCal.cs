using System;
using System.Linq;

namespace Cal.CalIO
{
    // Gamut auto-cal of the display's HSL colour management: each primary (red, green, blue) and, where the display has
    // them, secondary (cyan, magenta, yellow) is shown at full amplitude and read, and its hue, saturation and luminance
    // controls are moved (damped Newton steps on a measured Jacobian, two passes) until its u'v' and relative luminance match the target
    // colour space's colour of that stimulus (scaled to the measured white). The readings are stored in the gamut data set.
    public class CMS_AutoCal : CalContextCommand
    {
        const int MaxIterations = 8, Passes = 2;
        const double MaxStep = 20;
        const double MaxUV = 0.001, MaxRelY = 0.005;

        static readonly double[][] Stimuli = { new[] { 1.0, 0, 0 }, new[] { 0, 1.0, 0 }, new[] { 0, 0, 1.0 }, new[] { 0, 1.0, 1 }, new[] { 1.0, 0, 1 }, new[] { 1.0, 1, 0 } };

        readonly DisplayHardwareResponse display;
        readonly CalDataSet dataSet;
        readonly IOptions options;

        public CMS_AutoCal(DisplayHardwareResponse display, CalDataSet dataSet, IOptions options)
        {
            this.display = display;
            this.dataSet = dataSet;
            this.options = options;
        }

        protected internal override void Execute(CalContext context)
        {
            DisplayHardwareResponse disp = display ?? context.DisplayResponse;
            IOptions opt = options ?? context.Options;
            if (disp == null || disp.CMS == null || disp.CMS.CMS_Type != CalAppPlatform.CMS_ControlTypes.CmsHSL)
            {
                throw new InvalidOperationException("The display has no HSL colour management.");
            }
            CMS_Controls cms = disp.CMS;
            CMS_ColorControl[] colors = { cms.RedControl, cms.GreenControl, cms.BlueControl, cms.CyanControl, cms.MagentaControl, cms.YellowControl };
            double[,] toXyz = opt.GamutCoordinates.RGB_to_XYZ;
            // The white moves with the colours: it is read again for the second pass.
            for (int pass = 0; pass < Passes && !context.IOCancled; pass++)
            {
                double whiteY = IOSteps.ShowAndRead(context, 1, 1, 1).Y;
                for (int k = 0; k < colors.Length && !context.IOCancled; k++)
                {
                    if (colors[k] == null)
                    {
                        continue;
                    }
                    double[] target = Matrix3.Multiply(toXyz, Stimuli[k]).Select(v => v * whiteY).ToArray();
                    MeterReading r = Balance(context, colors[k], Stimuli[k], target);
                    Store(Stimuli[k], r);
                }
            }
            IOSteps.ShowBlack(context);
        }

        MeterReading Balance(CalContext ctx, CMS_ColorControl c, double[] rgb, double[] target)
        {
            Func<double>[] get = { () => c.Hue, () => c.Saturation, () => c.Luminance };
            Action<double>[] set = { v => c.Hue = v, v => c.Saturation = v, v => c.Luminance = v };
            MeterReading r = Read(ctx, rgb);
            for (int i = 0; i < MaxIterations && !ctx.IOCancled; i++)
            {
                double[] e = Error(r, target);
                if (Math.Sqrt(e[0] * e[0] + e[1] * e[1]) <= MaxUV && Math.Abs(e[2]) <= MaxRelY)
                {
                    break;
                }
                double[,] j = new double[3, 3];
                for (int n = 0; n < 3; n++)
                {
                    double keep = get[n]();
                    // Downwards first: a full-amplitude colour cannot be driven higher.
                    double step = keep - 4 < c.Min ? 4 : -4;
                    Set(set[n], keep + step);
                    double[] e2 = Error(Read(ctx, rgb), target);
                    Set(set[n], keep);
                    for (int m = 0; m < 3; m++)
                    {
                        j[m, n] = (e2[m] - e[m]) / step;
                    }
                }
                double[,] inverse = Matrix3.Invert(j);
                double[] d = inverse == null ? null : Matrix3.Multiply(inverse, e);
                if (d == null || d.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
                {
                    break;
                }
                for (int n = 0; n < 3; n++)
                {
                    Set(set[n], Math.Max(c.Min, Math.Min(c.Max, get[n]() - Math.Max(-MaxStep, Math.Min(MaxStep, d[n])))));
                }
                r = Read(ctx, rgb);
            }
            return r;
        }

        static MeterReading Read(CalContext ctx, double[] rgb)
        {
            return IOSteps.ShowAndRead(ctx, rgb[0], rgb[1], rgb[2]);
        }

        static void Set(Action<double> set, double v)
        {
            lock (IOManager.Instance.HardwareLock)
            {
                set(v);
            }
        }

        // u' and v' differences and the relative luminance difference of the reading from the target XYZ.
        static double[] Error(MeterReading r, double[] t)
        {
            double d = r.X + 15 * r.Y + 3 * r.Z, dt = t[0] + 15 * t[1] + 3 * t[2];
            return new[] { 4 * r.X / d - 4 * t[0] / dt, 9 * r.Y / d - 9 * t[1] / dt, r.Y / t[1] - 1 };
        }

        void Store(double[] rgb, MeterReading r)
        {
            IOSteps.StoreReading(dataSet, r, m =>
                Math.Abs(m.RedStimulus - rgb[0]) < 1e-6 && Math.Abs(m.GreenStimulus - rgb[1]) < 1e-6 && Math.Abs(m.BlueStimulus - rgb[2]) < 1e-6);
        }
    }
}
