/*
 * Builds chart brushes whose colors are bound to properties of a measured data point, so the brush
 * follows that point's values. GetBrush assembles a linear gradient from an origin color at offset
 * 0 to a distal color at offset 1. When a split path is given, it adds two inner stops whose
 * offsets come from Offset_Converter, which compares the split property against a threshold. The
 * chart style then sets the gradient direction, or replaces the gradient with a flat brush.
 */
using Cal.CalIO;

using CalBinding;

using System;
using System.Drawing;
using System.Globalization;

namespace CalMAN_Workflow
{
	public class BindingDataPointColor : ISeriesColorBindInfo
	{
		/// <summary>
		/// Binding paths on MeasureDataPoint: origin and distal supply the end colors, and split
		/// supplies the value compared against SplitValue; a null SplitPath gives a plain two-stop
		/// gradient.
		/// </summary>
		private string OriginValuePath;
		private string DistalValuePath;
		private string SplitPath;
		private Double SplitValue;

		public BindingDataPointColor(string originValuePath, string distalValuePath, string splitPath, Double splitValue = 0)
		{
			OriginValuePath = originValuePath;
			DistalValuePath = distalValuePath;
			SplitPath = splitPath;
			SplitValue = splitValue;
		}

		public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle)
		{
			//Default color will be used if the brush is not created for some (undefined) reason.
			if (refPoint == null)
				return new SolidBrushInfo(Color.LightGray);

			LinearGradientBrushInfo linearGradientBrushInfo = new LinearGradientBrushInfo();

			GradientStopInfo gsOrigin = new GradientStopInfo { Offset = 0.0 };
			BindingOperations.SetBinding(gsOrigin, SolidBrushInfo.ColorProperty, new Binding(OriginValuePath) { Source = refPoint });
			linearGradientBrushInfo.GradientStopInfos.Add(gsOrigin);

			//Split color into low and high
			if (SplitPath != null)
			{
				// One converter instance serves both inner stops; each stop passes its own
				// parameter array holding the threshold, the offset used below it and the offset
				// used at or above it.
				Offset_Converter offsetConverter = new Offset_Converter();
				double lowRange = 0.05;
				double highRange = 0.4;
				GradientStopInfo gsGradient0 = new GradientStopInfo();
				// Example: a split value of 3 against SplitValue 5 puts this stop at 0.05 and the
				// next at 0.6, so the distal color fills most of the bar; at 5 or above they move
				// to 0.4 and 0.95, widening the origin band.
				BindingOperations.SetBinding(gsGradient0, GradientStopInfo.OffsetProperty, new Binding(SplitPath) { Source = refPoint, Converter = offsetConverter, ConverterParameter = new[] { SplitValue, lowRange, highRange } });
				BindingOperations.SetBinding(gsGradient0, SolidBrushInfo.ColorProperty, new Binding(OriginValuePath) { Source = refPoint });
				linearGradientBrushInfo.GradientStopInfos.Add(gsGradient0);

				lowRange = 0.6;
				highRange = 0.95;
				GradientStopInfo gsGradient1 = new GradientStopInfo();
				BindingOperations.SetBinding(gsGradient1, GradientStopInfo.OffsetProperty, new Binding(SplitPath) { Source = refPoint, Converter = offsetConverter, ConverterParameter = new[] { SplitValue, lowRange, highRange } });
				BindingOperations.SetBinding(gsGradient1, SolidBrushInfo.ColorProperty, new Binding(DistalValuePath) { Source = refPoint });
				linearGradientBrushInfo.GradientStopInfos.Add(gsGradient1);
			}

			GradientStopInfo gsDistal = new GradientStopInfo { Offset = 1.0 };
			BindingOperations.SetBinding(gsDistal, SolidBrushInfo.ColorProperty, new Binding(DistalValuePath) { Source = refPoint });
			linearGradientBrushInfo.GradientStopInfos.Add(gsDistal);

			// Column gradients run vertically from (0,1) to (0,0), and bar gradients run
			// horizontally from (0,0) to (1,0); styles other than these and LINE keep the brush's
			// default points.
			if (chartStyle == ChartStyle.COLUMN)
			{
				linearGradientBrushInfo.StartPoint = new Point(0, 1);
				linearGradientBrushInfo.EndPoint = new Point(0, 0);
			}
			else if (chartStyle == ChartStyle.BAR)
			{
				linearGradientBrushInfo.StartPoint = new Point(0, 0);
				linearGradientBrushInfo.EndPoint = new Point(1, 0);
			}
			else if (chartStyle == ChartStyle.LINE)
			{
				// Line charts get a flat light gray, and the gradient built above is dropped.
				return new SolidBrushInfo(Color.LightGray);
			}

			return linearGradientBrushInfo;
		}

		public bool DimBrush { get; set; }

		protected class Offset_Converter : ISimpleValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				// 0.5 comes back when value is not a boxed double, or parameter is not a double
				// array with the needed element, because the failing cast or index is swallowed.
				double returnVal = 0.5;

				try
				{
					var val = (double)value;
					var valArray = (double[])parameter;
					if (val < valArray[0])
						returnVal = valArray[1];
					else
						returnVal = valArray[2];
				}
				catch { }
				return returnVal;
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => "error";
		}
	}
}
