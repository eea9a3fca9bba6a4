using System;
using System.Linq;

namespace Cal.CalIO
{
    // Multi-point grayscale auto-cal of the display's active 1D LUT: each LUT point's gray is shown and read, and its red,
    // green and blue outputs are moved (in linear light of the target colour space, through an assumed 2.2 drive curve) until
    // the gray has the target white's chromaticity and the gamma formula's luminance. The top point keeps the brightest
    // white the channels allow; the readings are stored at the matching grayscale points.
    public class GrayscaleLUT_AutoCal : CalContextCommand
    {
        const int MaxIterations = 8;
        const double Tolerance = 0.002;

        readonly DisplayHardwareResponse display;
        readonly CalDataSet dataSet;
        readonly IOptions options;

        public GrayscaleLUT_AutoCal(DisplayHardwareResponse display, CalDataSet dataSet, IOptions options)
        {
            this.display = display;
            this.dataSet = dataSet;
            this.options = options;
        }

        // Largest remaining channel error (relative to the target) over the points, after the run.
        public double MaxError { get; private set; } = double.NaN;

        protected internal override void Execute(CalContext context)
        {
            DisplayHardwareResponse disp = display ?? context.DisplayResponse;
            IOptions opt = options ?? context.Options;
            if (disp == null || disp.ActiveGrayscaleLUT.LUT.Count < 2)
            {
                throw new InvalidOperationException("The display has no grayscale 1D LUT.");
            }
            double[,] toRgb = opt.GamutCoordinates.XYZ_to_RGB;
            bool video = opt.IsVideoLevels;
            var points = disp.ActiveGrayscaleLUT.LUT.Values.Select(p => new { Point = p, Stimulus = video ? (p.BitLevel - 16) / 219.0 : p.BitLevel / 255.0 })
                .Where(p => p.Stimulus > 0 && p.Stimulus <= 1).OrderByDescending(p => p.Stimulus).ToList();
            double blackY = IOSteps.ShowAndRead(context, 0, 0, 0).Y;
            double whiteY = double.NaN;
            MaxError = 0;
            foreach (var p in points)
            {
                if (context.IOCancled)
                {
                    break;
                }
                MeterReading r = null;
                double error = double.NaN;
                for (int i = 0; i < MaxIterations && !context.IOCancled; i++)
                {
                    r = IOSteps.ShowAndRead(context, p.Stimulus, p.Stimulus, p.Stimulus);
                    double[] m = Matrix3.Multiply(toRgb, new[] { r.X, r.Y, r.Z });
                    // The top point: the brightest gray of the target white the channels can give; below it, the gamma formula.
                    double t = double.IsNaN(whiteY) ? m.Min() : opt.GammaController.GetTargetY(p.Stimulus, whiteY, blackY);
                    error = m.Max(v => Math.Abs(v / t - 1));
                    if (error <= Tolerance || t <= 0)
                    {
                        break;
                    }
                    lock (IOManager.Instance.HardwareLock)
                    {
                        p.Point.Red = Step(p.Point.Red, m[0], t, p.Point.RGB_Info);
                        p.Point.Green = Step(p.Point.Green, m[1], t, p.Point.RGB_Info);
                        p.Point.Blue = Step(p.Point.Blue, m[2], t, p.Point.RGB_Info);
                    }
                }
                if (r == null)
                {
                    break;
                }
                if (double.IsNaN(whiteY))
                {
                    r = IOSteps.ShowAndRead(context, p.Stimulus, p.Stimulus, p.Stimulus);
                    whiteY = r.Y;
                }
                MaxError = Math.Max(MaxError, error);
                Store(p.Stimulus, r);
            }
            IOSteps.ShowBlack(context);
        }

        // The LUT output that brings the channel's linear light from measured to target.
        static double Step(double value, double measured, double target, ILUT_PointInfo info)
        {
            double ratio = measured > 0 ? Math.Pow(target / measured, 1 / 2.2) : 2;
            return Math.Max(info.Min, Math.Min(info.Max, Math.Max(value, 1) * Math.Min(2, ratio)));
        }

        void Store(double stimulus, MeterReading r)
        {
            IOSteps.StoreReading(dataSet, r, m => IOSteps.ColorClass(m) == 'W' && Math.Abs(m.StimulusPercent - stimulus) < 1e-3);
        }
    }
}
