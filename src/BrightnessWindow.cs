/*
 * Brightness chart for grayscale runs only. It passes a zero-rooted axis and two RGB brightness
 * subtypes to the line-chart base and builds a BrightnessVM for its data.
 */
using Cal.CalIO;
using CalAppPlatform;
using CalWinCOM;

namespace CalMAN_Workflow
{
	public class BrightnessWindow : BaseLineChartWindow
	{
		public BrightnessWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData)
			: base(newContext, ChildWindowTypes.BRIGHTNESS, parent, new AxisProperty(false, true, new ZeroRootedAxis(1)), saveData,
					new[] { ChartSubType.NIT_PER_COLOR_MEASURED_RGB, ChartSubType.NIT_PER_COLOR_NORMALIZED_RGB }, new RunType[] { RunType.GRAYSCALE })
		{
			ChartTitle = "Brightness";
		}

		protected override IBarLineColumnVM GetLineChartVM()
		{
			return new BrightnessVM(this, childWindowContext);
		}
	}
}
