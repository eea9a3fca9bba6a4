namespace CalMAN_Workflow
{
    using System.Drawing;

    /// <summary>
    /// Helper class to handle trend line info
    /// </summary>
    public class TrendLineInfo
    {
        /// <summary>
        /// The setters are private, so the value and color are fixed once the object is created.
        /// </summary>
        public double TrendValue { get; private set; }
        public Color TrendColor { get; private set; }
        public TrendLineInfo(double trendValue, Color trendColor)
        {
            this.TrendValue = trendValue;
            this.TrendColor = trendColor;
        }
    }
}
