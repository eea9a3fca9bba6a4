using System;
using System.Linq;

namespace Cal.CalIO
{
    // Auto-cal of the display's luminance control: shows white, reads, and moves the control (proportionally to the
    // luminance error) until the white is within deltaE (as lightness difference L*) of targetY; the last reading is stored.
    public class LuminanceCal : CalContextCommand
    {
        const int MaxIterations = 15;

        readonly DisplayHardwareResponse display;
        readonly CalDataSet dataSet;
        readonly double targetY;
        readonly IOptions options;
        readonly double deltaE;
        readonly bool isUniformity;

        public LuminanceCal(DisplayHardwareResponse display, CalDataSet dataSet, double targetY, IOptions options, double deltaE,
            DeltaEFormulas formula, bool isUniformity)
        {
            this.display = display;
            this.dataSet = dataSet;
            this.targetY = targetY;
            this.options = options;
            this.deltaE = deltaE;
            this.isUniformity = isUniformity;
            Formula = formula;
        }

        public DeltaEFormulas Formula { get; private set; }
        public bool Succeeded { get; private set; }
        public double FinalY { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            DisplayHardwareResponse disp = display ?? context.DisplayResponse;
            DynamicControl control = disp == null ? null : disp.AvailableControls.FirstOrDefault(c => c.Key == disp.LuminanceKey);
            if (control == null)
            {
                throw new InvalidOperationException("The display has no luminance control.");
            }
            MeasureDataPoint white = isUniformity ? dataSet.PointAt(dataSet.GetCursorPosition())
                : dataSet.Measurements.FirstOrDefault(p => IOSteps.ColorClass(p) == 'W' && p.StimulusPercent >= 1);
            MeterReading r = null;
            for (int i = 0; i < MaxIterations && !context.IOCancled; i++)
            {
                if (white != null)
                {
                    dataSet.PatternCursor = white.PatternIndex;
                }
                r = IOSteps.ShowAndRead(context, 1, 1, 1);
                FinalY = r.Y;
                if (Math.Abs(LightnessError(r.Y)) <= deltaE)
                {
                    Succeeded = true;
                    break;
                }
                double next = r.Y > 0 ? control.Value * targetY / r.Y : control.Max;
                next = Math.Max(control.Min, Math.Min(control.Max, next));
                if (Math.Abs(next - control.Value) < 1e-9)
                {
                    break;
                }
                lock (IOManager.Instance.HardwareLock)
                {
                    control.Value = next;
                }
            }
            if (r != null && white != null)
            {
                dataSet.SetMeasurement(white.PatternIndex, r);
            }
        }

        // CIE L* of Y against the target white, minus 100.
        double LightnessError(double y)
        {
            double t = y / targetY;
            double f = t > 216.0 / 24389 ? Math.Pow(t, 1 / 3.0) : (24389.0 / 27 * t + 16) / 116;
            return 116 * f - 16 - 100;
        }
    }
}
