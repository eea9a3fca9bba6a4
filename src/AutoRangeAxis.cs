namespace CalMAN_Workflow
{
    /// <summary>
    /// Axis that follows the measured range, widened to whole steps of a 1/2/2.5/5 x 10^n tick.
    /// </summary>
    public class AutoRangeAxis : BaseAxisType
    {
        public AutoRangeAxis()
        {
            CalculateScale(0, 0);
        }

        protected override void CalculateScale(double min, double max)
        {
            if (!HasData)
            {
                ScaleMin = 0;
                ScaleMax = 1;
                return;
            }
            if (max == min)
            {
                double pad = min == 0 ? 1 : System.Math.Abs(min) * 0.1;
                min -= pad;
                max += pad;
            }
            double step = NiceStep(max - min);
            ScaleMin = FloorTo(min, step);
            ScaleMax = CeilingTo(max, step);
        }
    }
}
