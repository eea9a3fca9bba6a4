/*
 * Additivity chart for color-checker runs. It uses an auto-range axis and a single delta E 2000
 * subtype, and adds an additivity-delta checkbox whose state is restored from saved data.
 */
using Cal.CalIO;
using System.Windows;
using CalAppPlatform;
using CalWinCOM;

namespace CalMAN_Workflow
{
	public class CC_AdditivityWindow : BaseLineChartWindow
	{
		readonly CheckBoxProperty _AdditivityDelta = new CheckBoxProperty(CheckBoxTypes.ADDITIVITY_DELTA) { IsRequested = false};

		public CC_AdditivityWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
			: base(newContext, ChildWindowTypes.CC_ADDITIVITY, parent, new AxisProperty(false, true, new AutoRangeAxis()), restoreData, new[] { ChartSubType.DELTA_E_2000 }, new[] { RunType.COLOR_CHECKER })
		{
			AdditivityDelta.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(AdditivityDelta);

			ChartTitle = Localizer.LOC(ChildWindowTypes.CC_ADDITIVITY.ToString());
		}

		public CheckBoxProperty AdditivityDelta
		{
			get
			{
				return _AdditivityDelta;
			}
		}

		/// <summary>
		/// This is a no-op override, so style changes never enable or disable the single-point box
		/// in this window.
		/// </summary>
		public override void SetChartStyle()
		{
			//Don't change our chart style
		}

		/// <summary>
		/// This is called during the base constructor, before AdditivityDelta's saved state is
		/// restored in this class's constructor.
		/// </summary>
		protected override IBarLineColumnVM GetLineChartVM()
		{
			return new CC_AdditivityVM(this, childWindowContext);
		}
	}
}
