/*
 * Sets up a gamma chart window with four subtypes: gamma, linear contrast, EOTF and log contrast.
 * It adds a breakout checkbox restored from saved data. SetScale reads a min and max from the
 * chart VM, makes sure the Y axis logic is of the type that suits the subtype, and passes the
 * range to it before the base rescale.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;
    using System.ComponentModel;

    public class GammaWindow : BaseLineChartWindow
    {
        private readonly CheckBoxProperty _Breakout = new CheckBoxProperty(CheckBoxTypes.BREAKOUT);

        public CheckBoxProperty Breakout { get { return _Breakout; } }

        public GammaWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) 
        : base(newContext, ChildWindowTypes.GAMMA, parent, new AxisProperty(false, true, new RangeTargetAxis(2.2, .8, .2) { AbsoluteMin = 0 }), restoreData,
			   new ChartSubType[] { ChartSubType.GAMMA, ChartSubType.LIN_CONTRAST, ChartSubType.EOTF, ChartSubType.LOG_CONTRAST },
			   new Cal.CalIO.RunType[] { RunType.PRIMARY, RunType.GVTP_DARK })
        {
			Breakout.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(Breakout);
			SubTypeProps.PropertyChanged += SubTypeProps_PropertyChanged;
        }
		protected override IBarLineColumnVM GetLineChartVM() {
			return new GammaVM(this, this.childWindowContext);
		}
		private void SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e) {
		}
		protected override void SetScale() {
			double min, max;
			bool success = false;
			// Line and other non-bar styles scale to the target curve's range. Bar charts scale to
			// measured values, and the third argument is passed as true.
			if (ChartStyleProp.SelectedChartStyle != ChartStyle.BAR) {
				success = CurrentChartVM.GetTargetMinMax_(out min, out max);
			}
			else {
				success = CurrentChartVM.GetMeasuredMinMax_(out min, out max, true);
			}
			switch (SubTypeProps.SelectedSubType) {
				case ChartSubType.GAMMA:
				case ChartSubType.LIN_CONTRAST:
					// The axis object is replaced only when it is the wrong type, so an axis of
					// the right type keeps its state across calls. The range is applied only if
					// the min/max lookup succeeded.
					if (!(AxisProp.YAxisLogic is RangeTargetAxis))
						AxisProp.YAxisLogic = new RangeTargetAxis(2.2, .8, .2) { AbsoluteMin = 0 };
					if (success) {
						(AxisProp.YAxisLogic as RangeTargetAxis).SetTargetRangeMinMax(min, max);
					}
					break;
				case ChartSubType.EOTF:
					// EOTF uses a zero-rooted axis that steps down through the listed maxima, from
					// 1.2 to 0.25.
					if (!(AxisProp.YAxisLogic is ZeroRootedAxis))
						AxisProp.YAxisLogic = new ZeroRootedAxis(1.0) {
							StepDownValues = new double[] { 1.2, 1.0, .8, .6, .5, .25 }
						};
					if (success) {
						(AxisProp.YAxisLogic as ZeroRootedAxis).SetMeasuredMinMax(min, max);
					}
					break;
				case ChartSubType.LOG_CONTRAST:
					if (!(AxisProp.YAxisLogic is TargetZeroAxis))
						AxisProp.YAxisLogic = new TargetZeroAxis(0.15);
					if (success) {
						(AxisProp.YAxisLogic as TargetZeroAxis).SetMeasuredMinMax(min, max);
					}
					break;
				// Other subtypes keep whatever axis logic is already set.
				default:
					break;
			}

			base.SetScale();
		}
		protected override void DisposeManaged() {
			SubTypeProps.PropertyChanged -= SubTypeProps_PropertyChanged;

			base.DisposeManaged();
		}
	}
}
