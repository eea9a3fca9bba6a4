/*
 * Sets up a gamut luminance line chart window whose Y axis depends on an absolute/relative choice.
 * The choice is restored from saved data and added to the window's properties. The constructor and
 * the SelectedRefType handler use the same rule: Absolute uses a zero-rooted axis, anything else a
 * target-zero axis, then SetScale. The title is the same for every subtype.
 */
namespace CalMAN_Workflow
{
    using CalAppPlatform;
    using Cal.CalIO;
    using System.ComponentModel;
    using System.Linq;
    using AbsoluteRelType = Reference;

    public class GamutLuminanceWindow : BaseLineChartWindow
    {
        private readonly AbsoluteRelProperty _AbsoluteRelProp = new AbsoluteRelProperty(null);
        public AbsoluteRelProperty AbsoluteRelProp { get { return _AbsoluteRelProp; } }
        public GamutLuminanceWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) 
        : base(newContext, ChildWindowTypes.GAMUT_LUMINANCE, parent, new AxisProperty(false, true, new TargetZeroAxis(1)), restoreData,
			   new ChartSubType[] { ChartSubType.GS_DE_2000 },
			   new Cal.CalIO.RunType[] { RunType.TAA25, RunType.GVTP_DARK, RunType.TAA10, RunType.CMSW_VERT, RunType.CMSW_VERTA })
        {
			AbsoluteRelProp.RestoreData(restoreData);
			AbsoluteRelProp.PropertyChanged += AbsoluteRelProp_PropertyChanged;
			_Properties.Add(AbsoluteRelProp);

			ChartTitle = Localizer.LOC("GAMUT_LUMINANCE");

			// The starting axis is chosen from the restored reference type, so a saved Absolute
			// view reopens on a zero-rooted axis.
			if (AbsoluteRelProp.SelectedRefType == AbsoluteRelType.Absolute) {
				AxisProp.YAxisLogic = new ZeroRootedAxis(1);
			}
			else {
				AxisProp.YAxisLogic = new TargetZeroAxis();
			}

			SetScale();
		}
        protected override string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            return Localizer.LOC("GAMUT_LUMINANCE");
        }

        protected override IBarLineColumnVM GetLineChartVM() {
			return new GamutLuminanceVM(this, this.childWindowContext);
		}
		private void AbsoluteRelProp_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Only a change of SelectedRefType swaps the axis logic; each swap creates a new axis
			// object before rescaling.
			if(e.PropertyName == "SelectedRefType") {
				if (AbsoluteRelProp.SelectedRefType == AbsoluteRelType.Absolute) {
					AxisProp.YAxisLogic = new ZeroRootedAxis(1);
				}
				else {
					AxisProp.YAxisLogic = new TargetZeroAxis();
				}
				SetScale();
			}
		}
		/// <summary>
		/// Treats Y_abs as a percentage offset from the target Yn. Example: Y_abs 10 and Target_Yn
		/// 50 give (0.1 + 1) * 50 = 55.
		/// </summary>
		protected double ConvertToYn(double Y_abs, MeasureDataPoint dataPoint) {
			return ((Y_abs / 100.0) + 1.0) * dataPoint.Target_Yn;
		}

		private void SetMinMaxAbsolute(ref double min, ref double max) {
			var measurements = ((CalDataSet)childWindowContext.ChildCalContext.Data.GamutData).Measurements;
			// In single-point mode min and max are both the current measurement's absolute Y. The
			// casts throw if the gamut data or current point is of another type.
			if (this.SinglePoint.EffectiveCheck) {
				var dataPoint = (GamutMeasureDataPoint)((CalDataSet)childWindowContext.ChildCalContext.Data.GamutData).CurrentSingleMeasure;
				min = dataPoint.Y_Absolute;
				max = dataPoint.Y_Absolute;
			}
			else {
				// Over all measurements, LINQ Min and Max throw on an empty collection.
				min = measurements.Min(MeasureDataPoint => MeasureDataPoint.Y_Absolute);
				max = measurements.Max(MeasureDataPoint => MeasureDataPoint.Y_Absolute);
			}
		}
		protected override void DisposeManaged() {
			AbsoluteRelProp.PropertyChanged -= AbsoluteRelProp_PropertyChanged;
			base.DisposeManaged();
		}
	}
}
