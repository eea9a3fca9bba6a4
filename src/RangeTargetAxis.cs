using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis around a target value (e.g. gamma 2.2): target range plus/minus Range, widened in Step increments
    /// to hold the measured data and never below AbsoluteMin.
    /// </summary>
    public class RangeTargetAxis : BaseAxisType
    {
        private double TargetMin;
        private double TargetMax;
        private readonly double Range;
        private readonly double Step;

        private double _AbsoluteMin = double.MinValue;
        public double AbsoluteMin { get { return _AbsoluteMin; } set { _AbsoluteMin = value; Recalculate(); } }

        public RangeTargetAxis(double target, double range, double step)
        {
            TargetMin = target;
            TargetMax = target;
            Range = range;
            Step = step > 0 ? step : NiceStep(range);
            CalculateScale(0, 0);
        }

        public void SetTargetRangeMinMax(double min, double max)
        {
            if (!min.IsARealNumber() || !max.IsARealNumber())
            {
                return;
            }
            TargetMin = Math.Min(min, max);
            TargetMax = Math.Max(min, max);
            Recalculate();
        }

        protected override void CalculateScale(double min, double max)
        {
            double low = TargetMin - Range;
            double high = TargetMax + Range;
            if (HasData)
            {
                low = Math.Min(low, FloorTo(min, Step));
                high = Math.Max(high, CeilingTo(max, Step));
            }
            ScaleMin = Math.Max(low, AbsoluteMin);
            ScaleMax = high;
        }
    }
}
