using System;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    // Auto-cal of the display's luminance control: shows white, reads, and moves the control (proportionally to the
    // luminance error) until the white is within deltaE (by the chosen formula, both whites at the target white's chromaticity)
// of targetY; the last reading is stored.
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

        protected internal override void Execute(CalContext context)
        {
            DisplayHardwareResponse disp = display ?? context.DisplayResponse;
            DynamicControl control = disp == null ? null : disp.AvailableControls.FirstOrDefault(c => c.Key == disp.LuminanceKey);
            if (control == null)
            {
                throw new HardwareException(Errors.HW_PIC_CONTROL_NAME_ERROR, "The display has no luminance control.");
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
                if (LuminanceDeltaE(r.Y) <= deltaE)
                {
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

        // The difference (by Formula) of a white of luminance y from the target white of targetY.
        double LuminanceDeltaE(double y)
        {
            GamutPoint wp = options?.GamutCoordinates?.White;
            double[] w = Formulas.WhiteXYZ(wp != null && wp.y > 0 ? wp.x : 0.3127, wp != null && wp.y > 0 ? wp.y : 0.3290);
            double t = y / targetY;
            DeltaEs d = new DeltaEs(new XnYnZn(w[0], 1, w[2]), new XnYnZn(w[0] * t, t, w[2] * t), wp, targetY);
            switch (Formula)
            {
                case DeltaEFormulas.dE76_LUV: return d.dE76_LUV;
                case DeltaEFormulas.dE94: return d.dE94;
                case DeltaEFormulas.dE2000: return d.dE2000;
                case DeltaEFormulas.dE_ICtCp: return d.dE_ICtCp_240;
                case DeltaEFormulas.dEITP: return d.dEITP;
                default: return d.dE76_Lab;
            }
        }
    }
}
