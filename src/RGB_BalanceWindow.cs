/*
 * Sets up a grayscale RGB balance line chart window whose Y axis logic is tied to an absolute or
 * relative reference selection restored from saved window data. The constructor restores the
 * selection, subscribes to its changes, adds it to the window's property list and applies the axis
 * once; DisposeManaged detaches the handler before base disposal.
 */
using Cal.CalIO;

using CalAppPlatform;

using System.ComponentModel;
using AbsoluteReferenceType = CalMAN_Workflow.Reference;

namespace CalMAN_Workflow
{
	public class RGB_BalanceWindow : BaseLineChartWindow
	{
		#region Properties

		public AbsoluteRelProperty AbsoluteRelProp { get { return _AbsoluteRelProp; } }

		#endregion

		#region Fields

		private readonly AbsoluteRelProperty _AbsoluteRelProp = new AbsoluteRelProperty(null);

		#endregion

		#region Constructors

		/// <summary>
		/// The window is registered under the GRAYSCALE child window type and starts with a
		/// target-zero Y axis until SetAxisLogic replaces it.
		/// </summary>
		public RGB_BalanceWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
			: base(newContext, ChildWindowTypes.GRAYSCALE, parent, new AxisProperty(false, true, new TargetZeroAxis()), restoreData, new ChartSubType[1], new[] { RunType.LINEAR, RunType.RED, RunType.GREEN, RunType.BLUE, RunType.LOG, RunType.GAMMA, RunType.MIDTONE_GAMMA, RunType.TRACKING_GAMMA })
		{
			AbsoluteRelProp.RestoreData(restoreData);

			AbsoluteRelProp.PropertyChanged += AbsoluteRelProp_PropertyChanged;

			_Properties.Add(AbsoluteRelProp);

			ChartTitle = Localizer.LOC("GRAYSCALE");

			SetAxisLogic();
		}

		#endregion

		#region Utilities

		private void AbsoluteRelProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to the selected reference type rebuilds the axis and rescales.
			if (e.PropertyName == nameof(AbsoluteRelProperty.SelectedRefType))
				SetAxisLogic();
		}

		private void SetAxisLogic()
		{
			if (AbsoluteRelProp.SelectedRefType == AbsoluteReferenceType.ABSOLUTE)
			{
				AxisProp.YAxisLogic = new Target100Axis
				{
					AbsoluteMin = 0.0
				};
			}
			else
			{
				AxisProp.YAxisLogic = new Target100Axis
				{
					AbsoluteMin = 0.0
				};
			}

			SetScale();
		}

		protected override IBarLineColumnVM GetLineChartVM() => new RGB_BalanceVM(this, childWindowContext);

		protected void chart_ValueChanged(object sender, ChartValueChangedEventArgs e)
		{
		}

		#endregion

		#region Dispose Resources

		protected override void DisposeManaged()
		{
			AbsoluteRelProp.PropertyChanged -= AbsoluteRelProp_PropertyChanged;

			base.DisposeManaged();
		}

		#endregion
	}
}
