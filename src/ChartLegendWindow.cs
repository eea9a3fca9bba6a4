/*
 * Legend window that derives directly from ChildWindow with a color-temperature subtype and a
 * custom run type, and enables multi-mode sources.
 */
using Cal.CalIO;


namespace CalMAN_Workflow
{
	public class ChartLegendWindow : ChildWindow
	{
		public ChartLegendWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
			: base(newContext, ChildWindowTypes.CHART_LEGEND, parent, restoreData, new ChartSubType[] { ChartSubType.COLOR_TEMP }, new RunType[] { RunType.CUSTOM})
		{
			newContext.ChartSourceProp.MultiModeEnabled = true;
		}
	}
}
