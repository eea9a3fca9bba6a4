/*
 * Sets up a JND line chart window with gray, saturation, all and value subtypes and a
 * coloured-lines checkbox. That checkbox can be used only on the all-colours subtype, and the
 * choice is rechecked whenever the subtype changes. SetScale picks a new Y axis logic for each
 * subtype, and single-point changes call SetScale as well.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;
    using System.ComponentModel;

    public class JND_Window : BaseLineChartWindow
    {
        public CheckBoxProperty _ShowColoredLines = new CheckBoxProperty(CheckBoxTypes.SHOWTARGETLINES) { IsRequested = true };
        public CheckBoxProperty ShowColoredLines { get { return _ShowColoredLines; } }

        public JND_Window(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData) 
        : base(newContext, ChildWindowTypes.JND, parent, new AxisProperty(false, true, new ZeroRootedAxis(15) {
            StepDownValues = new double[] { 15, 10, 5, 3 },
            IncrementsAboveMax = 5
        }), saveData, new ChartSubType[] { ChartSubType.GS_JND_GRAY, ChartSubType.GS_JND_SAT, ChartSubType.GS_JND_ALL, ChartSubType.GS_JND_VAL }, new Cal.CalIO.RunType[] { RunType.PRIMARY, RunType.GVTP_DARK })
        {
            SubTypeProps.PropertyChanged += SubTypeProps_PropertyChanged;
			// The box is requested before its saved state is restored, and its enabled state is
			// set right after.
			ShowColoredLines.IsRequested = true;
			ShowColoredLines.RestoreData(saveData);
			SetColoredLinesEnabled();
			SinglePoint.PropertyChanged += SinglePoint_PropertyChanged;
			CheckBoxProps.CheckBoxes.Add(ShowColoredLines);
			// The saved axis state is restored before the first SetScale.
			AxisProp.RestoreData(saveData);
			SetScale();
		}
		private void SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "SelectedSubType") {
				SetColoredLinesEnabled();
			}
		}
		private void SetColoredLinesEnabled() {
			// Only GS_JND_ALL enables the box. Switching to another subtype disables it without
			// changing its checked state here.
			ShowColoredLines.IsBoxEnabled = (SubTypeProps.SelectedSubType == ChartSubType.GS_JND_ALL);
		}
		private void SignedDeBox_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "EffectiveCheck") {
				this.SetScale();
			}
		}
		protected override IBarLineColumnVM GetLineChartVM() {
			return new JND_VM(this, this.childWindowContext);
		}
		private void SinglePoint_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "EffectiveCheck") {
				this.SetScale();
			}
		}
        /// <summary>
        /// A new axis object is created on each call. All uses a target-zero axis, gray an
        /// automatic base-10 range axis, saturation a zero-rooted axis with 20/12/8/4 step-downs,
        /// and value (or any other subtype) an automatic range axis.
        /// </summary>
        protected override void SetScale() {
            if (SubTypeProps.SelectedSubType == ChartSubType.GS_JND_ALL) {
                AxisProp.YAxisLogic = new TargetZeroAxis(15);
            }
			else if (SubTypeProps.SelectedSubType == ChartSubType.GS_JND_GRAY) {
				AxisProp.YAxisLogic = new AutoBase10RangeAxis(0.001);
			}
			else if (SubTypeProps.SelectedSubType == ChartSubType.GS_JND_SAT) {
				AxisProp.YAxisLogic = new ZeroRootedAxis(4) {
					StepDownValues = new double[] { 20, 12, 8, 4 },
					IncrementsAboveMax = 10
				};
            }
            else {
                double min;
                double max;
                CurrentChartVM.GetDependentMinMax(out min, out max, true);
                AxisProp.YAxisLogic = new AutoRangeAxis();
			}
			base.SetScale();
		}

		/// <summary>
		/// Both handlers added in the constructor are removed before the base disposes.
		/// </summary>
		protected override void DisposeManaged() {
			SubTypeProps.PropertyChanged -= SubTypeProps_PropertyChanged;
			SinglePoint.PropertyChanged -= SinglePoint_PropertyChanged;

			base.DisposeManaged();
		}
	}
}
