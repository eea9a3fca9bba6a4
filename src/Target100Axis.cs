using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis centred on 100 (percent balance): 100 plus/minus the largest measured deviation (at least 10),
    /// rounded up to a 1/2/2.5/5 x 10^n value, never below AbsoluteMin.
    /// </summary>
    public class Target100Axis : BaseAxisType
    {
        private double _AbsoluteMin = double.MinValue;
        public double AbsoluteMin { get { return _AbsoluteMin; } set { _AbsoluteMin = value; Recalculate(); } }

        public Target100Axis()
        {
            CalculateScale(0, 0);
        }

        protected override void CalculateScale(double min, double max)
        {
            double deviation = HasData ? Math.Max(Math.Abs(min - 100), Math.Abs(max - 100)) : 0;
            deviation = NiceCeiling(Math.Max(deviation, 10));
            ScaleMin = Math.Max(100 - deviation, AbsoluteMin);
            ScaleMax = 100 + deviation;
        }
    }
}
