using System.ComponentModel;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
	/// <summary>
	/// Additivity chart window: the black-to-colour luminance ramps against the sum of their primaries (AdditivityVM),
	/// optionally as the additivity error, linearised by the gamma formula, or on a log scale.
	/// </summary>
	public class AdditivityWindow : BaseLineChartWindow
	{
		#region Properties

		public CheckBoxProperty ShowTarget { get { return _ShowTarget; } }
		public CheckBoxProperty AdditivityDelta { get { return _AdditivityDelta; } }
		public CheckBoxProperty UseLog { get { return _UseLog; } }
		public CheckBoxProperty LinearGamma { get { return _LinearGamma; } }
		public CheckBoxProperty LinearTargetGamma { get { return _LinearTargetGamma; } }

		#endregion

		#region Fields

		private readonly CheckBoxProperty _ShowTarget = new CheckBoxProperty(CheckBoxTypes.SHOW_TARGETS) { IsRequested = false };
		private readonly CheckBoxProperty _AdditivityDelta = new CheckBoxProperty(CheckBoxTypes.ADDITIVITY_DELTA) { IsRequested = false };
		private readonly CheckBoxProperty _UseLog = new CheckBoxProperty(CheckBoxTypes.USE_LOG_SCALE) { IsRequested = false };
		private readonly CheckBoxProperty _LinearGamma = new CheckBoxProperty(CheckBoxTypes.LINEAR_MEASURE_BY_GAMMA_FORMULA) { IsRequested = false };
		private readonly CheckBoxProperty _LinearTargetGamma = new CheckBoxProperty(CheckBoxTypes.LINEAR_TARGET_BY_GAMMA_FORMULA) { IsRequested = false };

		#endregion

		public AdditivityWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
			: base(newContext, ChildWindowTypes.ADDITIVITY, parent, new AxisProperty(false, true, new AutoRangeZeroRootedAxis()), restoreData,
				  new[] { ChartSubType.Black_White, ChartSubType.Black_Cyan, ChartSubType.Black_Magenta, ChartSubType.Black_Yellow }, new[] { RunType.GAMUT_LUM })
		{
			foreach (var box in new[] { ShowTarget, AdditivityDelta, UseLog, LinearGamma, LinearTargetGamma })
			{
				box.RestoreData(restoreData);
				CheckBoxProps.CheckBoxes.Add(box);
			}
			UseLog.PropertyChanged += UseLog_PropertyChanged;

			ChartTitle = Localizer.LOC(ChildWindowTypes.ADDITIVITY.ToString());
			SetAxisType();
		}

		private void UseLog_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(CheckBoxProperty.EffectiveCheck))
			{
				SetAxisType();
			}
		}

		private void SetAxisType()
		{
			if (UseLog.EffectiveCheck)
			{
				AxisProp.YAxisLogic = new AutoBase10RangeAxis(0.001);
			}
			else
			{
				AxisProp.YAxisLogic = new AutoRangeZeroRootedAxis();
			}
			SetScale();
		}

		protected override IBarLineColumnVM GetLineChartVM() => new AdditivityVM(this, childWindowContext);

		protected override void DisposeManaged()
		{
			UseLog.PropertyChanged -= UseLog_PropertyChanged;
			base.DisposeManaged();
		}
	}
}
