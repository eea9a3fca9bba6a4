using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis centred on a zero target (signed errors): plus/minus the larger of the minimum extent and the
    /// largest measured distance from zero, rounded up to a 1/2/2.5/5 x 10^n value.
    /// </summary>
    public class TargetZeroAxis : BaseAxisType
    {
        private readonly double MinimumExtent;

        public TargetZeroAxis() : this(1.0)
        {
        }

        public TargetZeroAxis(double minimumExtent)
        {
            MinimumExtent = minimumExtent;
            CalculateScale(0, 0);
        }

        protected override void CalculateScale(double min, double max)
        {
            double extent = HasData ? Math.Max(Math.Abs(min), Math.Abs(max)) : 0;
            extent = extent > MinimumExtent ? NiceCeiling(extent) : MinimumExtent;
            ScaleMin = -extent;
            ScaleMax = extent;
        }
    }
}
