using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Common part of the axis logic classes: keeps the measured min/max it is given, asks the subclass
    /// for the scale that fits them and tells the AxisProperty when the recommended scale changes.
    /// </summary>
    public abstract class BaseAxisType : IAxisType
    {
        public event EventHandler RecomendedAxisValuesChanged;

        public double ScaleMin { get; protected set; }
        public double ScaleMax { get; protected set; } = 1;
        public double MeasuredMinValue { get; private set; }
        public double MeasuredMaxValue { get; private set; }
        public double? Tick { get; set; }
        public AxisProperty AxisProp { get; set; }

        /// <summary>
        /// True once SetMeasuredMinMax got a real range (the chart windows pass 0,0 when there is no data).
        /// </summary>
        protected bool HasData { get; private set; }

        public virtual void SetMeasuredMinMax(double min, double max)
        {
            if (min > max)
            {
                double tmp = min;
                min = max;
                max = tmp;
            }
            MeasuredMinValue = min;
            MeasuredMaxValue = max;
            HasData = min.IsARealNumber() && max.IsARealNumber() && !(min == 0 && max == 0);
            Recalculate();
        }

        /// <summary>
        /// Recomputes the scale from the stored measured values and raises RecomendedAxisValuesChanged if it moved.
        /// </summary>
        protected void Recalculate()
        {
            double oldMin = ScaleMin, oldMax = ScaleMax;
            CalculateScale(MeasuredMinValue, MeasuredMaxValue);
            if (oldMin != ScaleMin || oldMax != ScaleMax)
            {
                RecomendedAxisValuesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected abstract void CalculateScale(double min, double max);

        /// <summary>
        /// A 1, 2, 2.5 or 5 times power of ten step close to range / 5.
        /// </summary>
        public static double NiceStep(double range)
        {
            if (!(range > 0) || !range.IsARealNumber())
            {
                return 1;
            }
            double raw = range / 5.0;
            double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double fraction = raw / power;
            double nice = fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 2.5 ? 2.5 : fraction <= 5 ? 5 : 10;
            return nice * power;
        }

        /// <summary>
        /// The smallest 1/2/2.5/5 x 10^n value that is not below the given positive value.
        /// </summary>
        public static double NiceCeiling(double value)
        {
            if (!(value > 0) || !value.IsARealNumber())
            {
                return 0;
            }
            double power = Math.Pow(10, Math.Floor(Math.Log10(value)));
            foreach (double f in new[] { 1, 2, 2.5, 5, 10 })
            {
                if (f * power >= value * (1 - 1e-12))
                {
                    return f * power;
                }
            }
            return 10 * power;
        }

        protected static double FloorTo(double value, double step)
        {
            return Math.Floor(value / step + 1e-9) * step;
        }

        protected static double CeilingTo(double value, double step)
        {
            return Math.Ceiling(value / step - 1e-9) * step;
        }
    }
}
