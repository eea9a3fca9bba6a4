/*
 * Supplies a solid series brush for each data point: line charts and null points get the fixed
 * default color, and other chart styles use the point's own PC_Color.
 */
using Cal.CalIO;

using CalBinding;

using System.Drawing;

namespace CalMAN_Workflow
{
	public class SeriesColorByMeasuredPointColor : ISeriesColorBindInfo
	{
		private Color DefaultForLine;

		public SeriesColorByMeasuredPointColor(Color defaultForLine)
		{
			DefaultForLine = defaultForLine;
		}

		public SeriesColorByMeasuredPointColor(Color defaultForLine, bool dim)
		{
			DefaultForLine = defaultForLine;
			DimBrush = dim;
		}

		public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle)
		{
			if (chartStyle == ChartStyle.LINE || refPoint == null)
				return new SolidBrushInfo(DefaultForLine);
			else
				return new SolidBrushInfo(refPoint.PC_Color);
		}

		public bool DimBrush { get; set; }
	}
}
