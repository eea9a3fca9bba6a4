/*
 * Configures a luminance line chart window with four checkboxes restored from saved window data,
 * and keeps the Y axis and the breakout option in step with user choices. The constructor restores
 * each checkbox, registers it in the shared checkbox list, and subscribes to run-type and axis
 * checkbox changes; DisposeManaged removes the same three handlers. Whenever the effective state
 * of the log or normalize checkbox changes, SetAxisType swaps the Y axis logic and rescales.
 * GetLineChartVM supplies the chart view model.
 */
using System.ComponentModel;

using Cal.CalIO;

using CalAppPlatform;

namespace CalMAN_Workflow
{
	public class LuminanceWindow : BaseLineChartWindow
	{
        #region Properties

        public CheckBoxProperty Breakout { get { return _Breakout; } }
        public CheckBoxProperty UseLog { get { return _UseLog; } }
        public CheckBoxProperty NormalizeY { get { return _NormalizeY; } }
        public CheckBoxProperty ShowTarget { get { return _ShowTarget; } }

        #endregion

        #region Fields

        private readonly CheckBoxProperty _Breakout = new CheckBoxProperty(CheckBoxTypes.BREAKOUT);
        /// <summary>
        /// Log scale starts not requested, while normalize and target display start requested;
        /// RestoreData in the constructor may override these defaults.
        /// </summary>
        private readonly CheckBoxProperty _UseLog = new CheckBoxProperty(CheckBoxTypes.USE_LOG_SCALE) { IsRequested = false };
		private readonly CheckBoxProperty _NormalizeY = new CheckBoxProperty(CheckBoxTypes.NORMALIZE_Y) { IsRequested = true };
        private readonly CheckBoxProperty _ShowTarget = new CheckBoxProperty(CheckBoxTypes.SHOW_TARGETS) { IsRequested = true };

        #endregion

        #region Constructors

        /// <summary>
        /// The Y axis starts zero-rooted and auto-ranged, and the window offers only the five
        /// listed run types.
        /// </summary>
        public LuminanceWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
			: base(newContext, ChildWindowTypes.LUMINANCE, parent, new AxisProperty(true, true, new AutoRangeZeroRootedAxis()), restoreData, new ChartSubType[1], new[] { RunType.LINEAR, RunType.GREEN, RunType.LOG, RunType.MIDTONE_GAMMA, RunType.TRACKING_GAMMA })
        {
			// Restoring happens before the handlers are subscribed, so restored values don't fire
			// AxisTypeUpdated; the SetAxisType call below applies them once instead.
			Breakout.RestoreData(restoreData);
			NormalizeY.RestoreData(restoreData);
			UseLog.RestoreData(restoreData);
			ShowTarget.RestoreData(restoreData);

            CheckBoxProps.CheckBoxes.Add(Breakout);
			CheckBoxProps.CheckBoxes.Add(NormalizeY);
			CheckBoxProps.CheckBoxes.Add(UseLog);
			CheckBoxProps.CheckBoxes.Add(ShowTarget);

			RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
			NormalizeY.PropertyChanged += AxisTypeUpdated;
			UseLog.PropertyChanged += AxisTypeUpdated;

            ChartTitle = Localizer.LOC(ChildWindowTypes.LUMINANCE.ToString()); //Luminance

			// Breakout applies only to the LINEAR run type; RunTypeProp_PropertyChanged
			// re-evaluates this on any property change of RunTypeProp.
			Breakout.IsBoxEnabled = RunTypeProp.CurrentRunType == RunType.LINEAR;
            SetAxisType();
			Breakout.IsBoxEnabled = RunTypeProp.CurrentRunType == RunType.LINEAR;
        }

		#endregion

		#region Utilities

		private void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e) => Breakout.IsBoxEnabled = RunTypeProp.CurrentRunType == RunType.LINEAR;

        private void AxisTypeUpdated(object sender, PropertyChangedEventArgs e)
        {
            // Only EffectiveCheck changes rebuild the axis; other checkbox notifications are
            // ignored.
            if (e.PropertyName == nameof(CheckBoxProperty.EffectiveCheck))
                SetAxisType();
        }

        protected override IBarLineColumnVM GetLineChartVM() => new LuminanceVM(this, childWindowContext);

        private void SetAxisType()
		{
			// Log scale uses a base-10 auto range axis, built with 0.00001 when Y is normalized
			// and 0.001 otherwise; turning log off returns to the zero-rooted auto range, and
			// SetScale then applies the new logic.
			if (UseLog.EffectiveCheck)
			{
				if (NormalizeY.EffectiveCheck)
					AxisProp.YAxisLogic = new AutoBase10RangeAxis(0.00001);
				else
					AxisProp.YAxisLogic = new AutoBase10RangeAxis(0.001);
			}
			else
				AxisProp.YAxisLogic = new AutoRangeZeroRootedAxis();

			SetScale();
		}

		private static void GetPointGammaChartAdjustments(ChartValueChangedEventArgs e, out LuminanceTypes adjType, out double target_PointGamma)
		{
			adjType = LuminanceTypes.POINT_GAMMA; // Fail to this if nothing (else) matches
			target_PointGamma = double.NaN;

			switch (e.DependentPathName)
			{
				case nameof(MeasureDataPoint.GammaPoint):
					{
						adjType = LuminanceTypes.POINT_GAMMA;
						target_PointGamma = e.NewDependentValue;
						break;
					}
				case nameof(MeasureDataPoint.GammaPointRed):
					{
						adjType = LuminanceTypes.POINT_GAMMA_R;
						target_PointGamma = e.NewDependentValue;
						break;
					}
				case nameof(MeasureDataPoint.GammaPointGreen):
					{
						adjType = LuminanceTypes.POINT_GAMMA_G;
						target_PointGamma = e.NewDependentValue;
						break;
					}
				case nameof(MeasureDataPoint.GammaPointBlue):
					{
						adjType = LuminanceTypes.POINT_GAMMA_B;
						target_PointGamma = e.NewDependentValue;
						break;
					}
				default:
					break;
			}
		}

		#endregion

		#region Dispose Resources

		protected override void DisposeManaged()
		{
			RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
			NormalizeY.PropertyChanged -= AxisTypeUpdated;
			UseLog.PropertyChanged -= AxisTypeUpdated;

			base.DisposeManaged();
		}

		#endregion
	}
}
