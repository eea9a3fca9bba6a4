namespace CalMAN_Workflow
{
    /// <summary>
    /// A minimum and maximum set together on an axis (zoom, reset), so the axis changes in one step.
    /// </summary>
    public class RangeAxisMinMaxPair
    {
        public double Min { get; private set; }
        public double Max { get; private set; }

        public RangeAxisMinMaxPair(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public override string ToString()
        {
            return $"{Min} - {Max}";
        }
    }
}
