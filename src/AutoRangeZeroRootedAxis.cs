namespace CalMAN_Workflow
{
    /// <summary>
    /// Automatic axis that always includes zero: the measured range is stretched to zero, then rounded out to whole ticks.
    /// </summary>
    public class AutoRangeZeroRootedAxis : AutoRangeAxis
    {
        protected override void CalculateScale(double min, double max)
        {
            base.CalculateScale(System.Math.Min(0, min), System.Math.Max(0, max));
        }
    }
}
