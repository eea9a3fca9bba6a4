/*
 * Returns the same solid color brush for every point and every chart style, ignoring the data
 * point entirely.
 */
using Cal.CalIO;

using System.Drawing;

namespace CalMAN_Workflow
{
	public class UniformSeriesColor : ISeriesColorBindInfo
	{
		private Color UniformColor;

		public UniformSeriesColor(Color uniformColor)
		{
			UniformColor = uniformColor;
		}

		public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle) => new SolidBrushInfo(UniformColor);

		public bool DimBrush { get; set; }
	}
}
