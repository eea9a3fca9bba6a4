/*
 * Shared chart constants: a 500 ms data transition time and series name prefixes.
 */
namespace CalMAN_Workflow
{
    using System;

    public static class StaticChartInfo
    {
        public static readonly int ChartDataTrasitionTimeMS = 500;
        /// <summary>
        /// Static initializers run in declaration order, so the millisecond value must stay
        /// declared above this line.
        /// </summary>
        public static readonly TimeSpan ChartDataTransionTimeSpan = new TimeSpan(0, 0, 0, 0, ChartDataTrasitionTimeMS);
        public static readonly string MeasuredSeriesPrefix = "Measured";
        public static readonly string TargetSeriesPrefix = "Target";
        public static readonly string InteractiveSeriesPrefix = "Interactive";
        public static readonly string InteractiveTargetSeriesPrefix = "InteractiveTarget";
    }
}
