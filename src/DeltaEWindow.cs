/*
 * Sets up a delta E line chart window over a dozen error subtypes, with a Y axis that is rooted at
 * zero by default. Three checkboxes (signed dE, coloured target lines, include luminance error)
 * are restored from saved data and added to the options panel. Signed dE, single point and
 * luminance-error changes all call SetScale. SetScale chooses the Y axis logic from the signed box
 * before the base rescale. DisposeManaged removes the same three handlers.
 */
namespace CalMAN_Workflow {
	using Cal.CalIO;
	using System.ComponentModel;

	public class DeltaEWindow : BaseLineChartWindow {
		private CheckBoxProperty _SignedDeBox = new CheckBoxProperty(CheckBoxTypes.SHOWSIGNED_dE);
		public CheckBoxProperty _ShowColoredLines = new CheckBoxProperty(CheckBoxTypes.SHOWTARGETLINES);
		public CheckBoxProperty _IncludeLuminanceError = new CheckBoxProperty(CheckBoxTypes.INCLUDE_LUMINANCE_ERROR) {
			IsRequested = true
		};
		public CheckBoxProperty SignedDeBox { get { return _SignedDeBox; } }
		public CheckBoxProperty ShowColoredLines { get { return _ShowColoredLines; } }
		public CheckBoxProperty IncludeLuminanceError { get { return _IncludeLuminanceError; } }
		public DeltaEWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData) : base(newContext, ChildWindowTypes.DELTAE, parent, new AxisProperty(false, true, new ZeroRootedAxis(15) {
			StepDownValues = new double[] {
				15,
				10,
				5,
				3
			},
			IncrementsAboveMax = 5
		}), saveData, new ChartSubType[] {
			ChartSubType.GS_DELTA_E,
			ChartSubType.Gamut_DELTA_E,
			ChartSubType.Gamut_DELTA_E_76,
			ChartSubType.Gamut_DELTA_E_2000,
			ChartSubType.Gamut_DELTA_E_ITP,
			ChartSubType.Gamut_DELTA_E_UV,
			ChartSubType.Gamut_DELTA_E_94,
			ChartSubType.Gamut_X,
			ChartSubType.Gamut_Y,
			ChartSubType.Gamut_Z,
			ChartSubType.Gamut_DELTA_E_ab,
			ChartSubType.Gamut_DELTA_C
		}, new RunType[] { RunType.CMS_VERT10, RunType.PRIMARY, RunType.TAA25, RunType.TAA10, RunType.GVTP_DARK, RunType.CMS_VERT, RunType.CMSW_VERTA, RunType.CMSW_VERT, RunType.USER_DEFINED }) {
			// Coloured lines start unrequested and luminance error starts requested, and
			// RestoreData is applied after those defaults.
			ShowColoredLines.IsRequested = false;
			ShowColoredLines.RestoreData(saveData);
			SignedDeBox.RestoreData(saveData);
			IncludeLuminanceError.RestoreData(saveData);
			SignedDeBox.PropertyChanged += SignedDeBox_PropertyChanged;
			SinglePoint.PropertyChanged += SinglePoint_PropertyChanged;
			IncludeLuminanceError.PropertyChanged += IncludeLuminanceError_PropertyChanged;
			CheckBoxProps.CheckBoxes.Add(ShowColoredLines);
			CheckBoxProps.CheckBoxes.Add(IncludeLuminanceError);
			CheckBoxProps.CheckBoxes.Add(SignedDeBox);

			// The saved axis state is restored before the first SetScale so that call can use it.
			AxisProp.RestoreData(saveData);
			SetScale();
		}

		/// <summary>
		/// These handlers share one rule: only a change of EffectiveCheck, the box's actual state,
		/// triggers a rescale.
		/// </summary>
		private void IncludeLuminanceError_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "EffectiveCheck") {
				SetScale();
			}
		}

		private void SignedDeBox_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "EffectiveCheck") {
				this.SetScale();
			}
		}

		protected override IBarLineColumnVM GetLineChartVM() {
			return new DeltaEVM(this, this.childWindowContext);
		}
		private void SinglePoint_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "EffectiveCheck") {
				this.SetScale();
			}
		}
		/// <summary>
		/// Every call builds a new axis logic object. Signed dE uses a target-zero axis; otherwise
		/// it uses a zero-rooted axis with the same 15/10/5/3 step-downs and increment as the one
		/// given to the base constructor. The base SetScale then applies it.
		/// </summary>
		protected override void SetScale() {
			if (SignedDeBox.EffectiveCheck) {
				AxisProp.YAxisLogic = new TargetZeroAxis(15);
			}
			else {
				AxisProp.YAxisLogic = new ZeroRootedAxis(15) {
					StepDownValues = new double[] {
						15,
						10,
						5,
						3
					},
					IncrementsAboveMax = 5
				};
			}
			base.SetScale();
		}

		/// <summary>
		/// Handlers are detached before the base disposes, while the properties they hang on still
		/// exist.
		/// </summary>
		protected override void DisposeManaged() {
			SignedDeBox.PropertyChanged -= SignedDeBox_PropertyChanged;
			SinglePoint.PropertyChanged -= SinglePoint_PropertyChanged;
			IncludeLuminanceError.PropertyChanged -= IncludeLuminanceError_PropertyChanged;

			base.DisposeManaged();
		}
	}
}
