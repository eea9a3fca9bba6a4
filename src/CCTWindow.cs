/*
 * Color-temperature chart for grayscale runs. Its axis is fixed, with dependent bounds of 3000 and
 * 10000, its title is localized, and a CCT_VM supplies the chart data.
 */
using Cal.CalIO;
using CalAppPlatform;
using CalWinCOM;

namespace CalMAN_Workflow
{
	public class CCTWindow : BaseLineChartWindow
	{
		public CCTWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData)
			: base(newContext, ChildWindowTypes.CCT, parent, new AxisProperty(false, true, new FixedAxis() { FixedDependantMin = 3000, FixedDependantMax = 10000, ScaledToNearestPadding = 500 }), saveData,
					new[] { ChartSubType.COLOR_TEMP }, new RunType[] { RunType.GRAYSCALE })
		{
			ChartTitle = Localizer.LOC("CCT_Title");
		}

		protected override IBarLineColumnVM GetLineChartVM()
		{
			return new CCT_VM(this, childWindowContext);
		}
	}
}
