using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis with a fixed dependent range; data outside it widens the range to the nearest ScaledToNearestPadding
    /// (no widening when the padding is 0).
    /// </summary>
    public class FixedAxis : BaseAxisType
    {
        private double _FixedDependantMin = 0;
        private double _FixedDependantMax = 1;

        public double FixedDependantMin { get { return _FixedDependantMin; } set { _FixedDependantMin = value; Recalculate(); } }
        public double FixedDependantMax { get { return _FixedDependantMax; } set { _FixedDependantMax = value; Recalculate(); } }
        public double ScaledToNearestPadding { get; set; }

        public FixedAxis()
        {
            CalculateScale(0, 0);
        }

        protected override void CalculateScale(double min, double max)
        {
            ScaleMin = FixedDependantMin;
            ScaleMax = FixedDependantMax;
            if (HasData && ScaledToNearestPadding > 0)
            {
                ScaleMin = Math.Min(ScaleMin, FloorTo(min, ScaledToNearestPadding));
                ScaleMax = Math.Max(ScaleMax, CeilingTo(max, ScaledToNearestPadding));
            }
        }
    }
}
