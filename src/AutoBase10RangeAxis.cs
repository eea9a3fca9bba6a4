using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Logarithmic axis: the measured range widened to whole decades, never below the given minimum.
    /// </summary>
    public class AutoBase10RangeAxis : BaseAxisType
    {
        private readonly double Minimum;

        public AutoBase10RangeAxis(double minimum)
        {
            Minimum = minimum;
            CalculateScale(0, 0);
        }

        protected override void CalculateScale(double min, double max)
        {
            double low = Math.Max(min, Minimum);
            ScaleMin = Math.Pow(10, Math.Floor(Math.Log10(low) + 1e-9));
            double high = Math.Pow(10, Math.Ceiling(Math.Log10(Math.Max(max, low)) - 1e-9));
            ScaleMax = high > ScaleMin ? high : ScaleMin * 10;
        }
    }
}
