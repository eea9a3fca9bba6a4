/*
 * Builds and drives a CIE chromaticity chart window that can be switched between xy, u'v', a*b*
 * and a*b* RSS views. The constructor restores eight chart options from saved window data,
 * registers them with the checkbox panel, hooks axis-mode and target-colorspace changes, and sets
 * the first title and zoom. SetScale is the center of the zoom logic: data, cursor and axis-mode
 * events call it, and it either centers the CIEChartVM on the current target point or resets the
 * zoom. Gamut updates and target-colorspace toggles ask the chart VM to redraw its background.
 * SetPattern sends a full-field pattern command for a chosen point.
 */
namespace CalMAN_Workflow {
    using CalAppPlatform;
    using Cal.CalIO;
    using System;
    using System.ComponentModel;
    using System.Linq;

    public class CIE_ChartWindow : BaseChartWindow {
        private readonly CheckBoxProperty _GridLines = new CheckBoxProperty(CheckBoxTypes.GRIDLINES);
        public readonly CheckBoxProperty _CIEBackground = new CheckBoxProperty(CheckBoxTypes.BACKGROUND);
        private readonly CheckBoxProperty _Outline = new CheckBoxProperty(CheckBoxTypes.GAMUT_OUTLINE);
        private readonly CheckBoxProperty _Blackbody = new CheckBoxProperty(CheckBoxTypes.BLACKBODY_CURVE);
        private readonly CheckBoxProperty _OverlayRingPlots = new CheckBoxProperty(CheckBoxTypes.OVERLAY_RING_PLOT);
        private readonly CheckBoxProperty _AllowDragZoom = new CheckBoxProperty(CheckBoxTypes.ALLOW_DRAG_ZOOM);
        private readonly CheckBoxProperty _TargetColorspace = new CheckBoxProperty(CheckBoxTypes.TARGET_COLORSPACE);
        private readonly CheckBoxProperty _ShowTargetSquares = new CheckBoxProperty(CheckBoxTypes.SHOW_TARGET_SQUARES);

        public CIEChartVM GamutChartVM { get; private set; }
        public CheckBoxProperty GridLines { get { return _GridLines; } }
        public CheckBoxProperty CIEBackground { get { return _CIEBackground; } }
        public CheckBoxProperty Outline { get { return _Outline; } }
        public CheckBoxProperty Blackbody { get { return _Blackbody; } }
        public CheckBoxProperty OverlayRingPlots { get { return _OverlayRingPlots; } }
        public CheckBoxProperty AllowDragZoom { get { return _AllowDragZoom; } }
        public CheckBoxProperty TargetColorspace { get { return _TargetColorspace; } }
        public CheckBoxProperty ShowTargetSquares { get { return _ShowTargetSquares; } }

        /// <summary>
        /// The base receives a fixed axis, the four CIE subtypes and the run types this chart
        /// accepts.
        /// </summary>
        public CIE_ChartWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
        : base(newContext, ChildWindowTypes.GAMUT_CIE, parent, restoreData, new AxisProperty(true, true, new FixedAxis()),
			   new ChartSubType [] { ChartSubType.CIE_XY, ChartSubType.CIE_UV, ChartSubType.CIE_AB, ChartSubType.CIE_AB_RSS },
			   new Cal.CalIO.RunType[] { RunType.PRIMARY, RunType.GVTP_DARK, RunType.TAA10, RunType.TAA25, RunType.CMS_VERT, RunType.CMS_VERT10, RunType.CMSW_VERTA, RunType.CMSW_VERT, RunType.USER_DEFINED }) {
			GridLines.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(GridLines);
			CIEBackground.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(CIEBackground);
			Outline.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(Outline);
			Blackbody.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(Blackbody);
			AllowDragZoom.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(AllowDragZoom);
			OverlayRingPlots.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(OverlayRingPlots);
			// IsRequested is set on these two boxes before RestoreData, so RestoreData is the last
			// to touch them.
			TargetColorspace.IsRequested = true;
			TargetColorspace.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(TargetColorspace);
			ShowTargetSquares.IsRequested = true;
			ShowTargetSquares.RestoreData(restoreData);
			CheckBoxProps.CheckBoxes.Add(ShowTargetSquares);


			// Both subscriptions are removed again in DisposeManaged.
			TargetColorspace.PropertyChanged += TargetColorspace_Changed;
			AxisProp.PropertyChanged += AxisProp_PropertyChanged;

			// The title is set from the subtype in effect after construction, and SetScale then
			// gives the chart its starting zoom.
			ChartTitle = this.GetTitleOnSubTypeChange(SubTypeProps.SelectedSubType);

			SetScale();
		}

        /// <summary>
        /// Maps each of the four CIE subtypes to its localized title; any other subtype gives an
        /// empty string.
        /// </summary>
        protected override string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            if (newSubType == ChartSubType.CIE_UV)
            {
                return Localizer.LOC("CIE_UV");
            }
            if (newSubType == ChartSubType.CIE_XY)
            {
                return Localizer.LOC("CIE_XY");
            }
            if (newSubType == ChartSubType.CIE_AB)
            {
                return Localizer.LOC("CIE_AB");
            }
            if (newSubType == ChartSubType.CIE_AB_RSS)
            {
                return Localizer.LOC("CIE_AB_RSS");
            }
            
			return "";
        }

        private void AxisProp_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Only a change of axis mode triggers a rescale; other axis property changes are
			// ignored.
			if (e.PropertyName == "CurrentMode") {
				this.SetScale();
			}
		}
		private void TargetColorspace_Changed(object sender, PropertyChangedEventArgs e) {
			// Turning the target colorspace box on or off makes the chart VM rebuild its
			// background.
			if (e.PropertyName == "EffectiveCheck") {
				GamutChartVM.OnNewBackgroundRequest();
			}
		}
		private void AutoZoom_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "EffectiveCheck") {
				SetScale();
			}
		}
		/// <summary>
		/// The base restore runs first, then this window's own checkbox states are reapplied.
		/// </summary>
		public override void RestoreChildWindow2(ChildWindowSaved restoreData) {
			base.RestoreChildWindow2(restoreData);
			RestoreLocalData(restoreData);
		}
		private void RestoreLocalData(ChildWindowSaved restoreData) {
			// InRestore stays true while the boxes are reapplied; a null restoreData skips all of
			// them but still clears the flag.
			InRestore = true;
			if (restoreData != null) {
				CIEBackground.RestoreData(restoreData);
				Outline.RestoreData(restoreData);
				Blackbody.RestoreData(restoreData);
				TargetColorspace.RestoreData(restoreData);
				ShowTargetSquares.RestoreData(restoreData);
				AllowDragZoom.RestoreData(restoreData);
				OverlayRingPlots.RestoreData(restoreData);
			}

			InRestore = false;
		}
		/// <summary>
		/// The created VM is also kept in GamutChartVM, which SetScale, GamutUpdated and
		/// TargetColorspace_Changed call later.
		/// </summary>
		protected override BaseChartVM GetChartVMObj() {
			GamutChartVM = new CIEChartVM(this, childWindowContext);
			return GamutChartVM;
		}
		protected override void DataCursorMoved(object sender, PatternCursorEventArgs e) {
			// Zoom follows the data only in Auto mode; in Fixed mode the cursor position does not
			// change the view.
			if (AxisProp.CurrentMode == AxisMode.Auto) {
				this.SetScale();
			}
		}
		protected override void GamutUpdated(object sender, EventArgs e) {
			// After the base handles the gamut change, the background is redrawn to match the new
			// gamut.
			base.GamutUpdated(sender, e);
			this.GamutChartVM.OnNewBackgroundRequest();
		}
		protected override void DataChanged(object sender, EventArgs e) {
			if (AxisProp.CurrentMode == AxisMode.Auto) {
				this.SetScale();
			}
		}
		/// <summary>
		/// In Auto mode the chart is centered on the current point's target coordinates. The
		/// half-width starts at a floor (5.0 for a*b*, 0.025 for u'v' and xy) and grows to the
		/// larger of the two target-to-measured distances plus a margin. Example for a*b*: Target_a
		/// 2, a -5 gives 7 + 1 = 8, above 5, so the limit is 8. If the b distance plus 1 is 9, it
		/// wins.
		/// </summary>
		protected override void SetScale() {
			double axisLimit;
			double xValue, yValue;

			switch (AxisProp.CurrentMode) {
				case AxisMode.Auto:
					var dataPoint = CurrentDataset.GetCurrentSingleMeasure();
					// With no current measurement there is nothing to center on, so the zoom is
					// reset.
					if (dataPoint != null) {
						switch (SubTypeProps.SelectedSubType) {
							case ChartSubType.CIE_AB:
								axisLimit = 5.0;
								xValue = dataPoint.Target_a;
								yValue = dataPoint.Target_b;
								// Measured values are compared only when the point has been
								// measured. Otherwise the zoom is just the floor around the
								// target.
								if (dataPoint.IsSet) {
									if (Math.Abs(dataPoint.Target_a - dataPoint.a) + 1.0 > axisLimit)
										axisLimit = Math.Abs(dataPoint.Target_a - dataPoint.a) + 1.0;
									if (Math.Abs(dataPoint.Target_b - dataPoint.b) + 1.0 > axisLimit)
										axisLimit = Math.Abs(dataPoint.Target_b - dataPoint.b) + 1.0;
								}
								break;
							case ChartSubType.CIE_UV:
								axisLimit = 0.025;
								xValue = dataPoint.Target_u;
								yValue = dataPoint.Target_v;
								if (dataPoint.IsSet) {
									// Example for u'v': Target_u 0.20, u 0.23 gives 0.03 + 0.005 =
									// 0.035, above 0.025, so the view widens to 0.035.
									if (Math.Abs(dataPoint.Target_u - dataPoint.u) + .005 > axisLimit)
										axisLimit = Math.Abs(dataPoint.Target_u - dataPoint.u) + .005;
									if (Math.Abs(dataPoint.Target_v - dataPoint.v) + .005 > axisLimit)
										axisLimit = Math.Abs(dataPoint.Target_v - dataPoint.v) + .005;
								}
								break;
							case ChartSubType.CIE_AB_RSS:
								// The RSS view is never zoomed to a point; it always resets and
								// leaves before SetZoom.
								GamutChartVM.ResetZoom();
								return;
							// CIE_XY, and any subtype not listed above, uses xy coordinates with
							// the same 0.025 floor and 0.005 margin as u'v'.
							default:
								axisLimit = 0.025;
								xValue = dataPoint.Target_x;
								yValue = dataPoint.Target_y;
								if (dataPoint.IsSet) {
									if (Math.Abs(dataPoint.Target_x - dataPoint.x) + .005 > axisLimit)
										axisLimit = Math.Abs(dataPoint.Target_x - dataPoint.x) + .005;
									if (Math.Abs(dataPoint.Target_y - dataPoint.y) + .005 > axisLimit)
										axisLimit = Math.Abs(dataPoint.Target_y - dataPoint.y) + .005;
								}
								break;
						}
						GamutChartVM.SetZoom(xValue, yValue, axisLimit);
					}
					else {
						GamutChartVM.ResetZoom();
					}
					break;
				// Fixed mode always shows the full, unzoomed chart. A mode that is neither Auto
				// nor Fixed leaves the zoom as it is.
				case AxisMode.Fixed:
					GamutChartVM.ResetZoom();
					break;
			}
		}
		/// <summary>
		/// Gamut and GammaFormula are read from the child context's options on every access and are
		/// not cached here.
		/// </summary>
		public CalGamut Gamut {
			get {
				return childWindowContext.ChildCalContext.Options.GamutCoordinates;
			}
		}
		public IGammaFormula GammaFormula {
			get {
				return childWindowContext.ChildCalContext.Options.GammaController;
			}
		}

		protected override void DisposeManaged() {
			base.DisposeManaged();
			AxisProp.PropertyChanged -= AxisProp_PropertyChanged;
			TargetColorspace.PropertyChanged -= TargetColorspace_Changed;
			// The chart VM may be null, so it is disposed only if it exists.
			CurrentChartVM?.Dispose();
		}

		/// <summary>
		/// Does nothing unless the child context is a CalContext. The exact-type check means only a
		/// GamutLuminanceRampsDataSet, not a subclass, takes the ramp path.
		/// </summary>
		public void SetPattern(int patternIndex, ulong colorSpaceIndex) {
			if (childWindowContext.ChildCalContext is CalContext calctxt) {
				if (CurrentDataset.GetType() == typeof(GamutLuminanceRampsDataSet)) {
					var Data = CurrentDataset as GamutLuminanceRampsDataSet;
					var PatternType = -1;
					// The colour collections are searched in a fixed order (white, red, green,
					// blue, cyan, magenta, yellow). The first one holding a measurement with this
					// colorspace index sets the pattern type 0 to 6, and -1 remains when none
					// match.
					if (Data.WhiteMeasurementCollection.Any(m => m.ColorspaceIndex == colorSpaceIndex)) {
						PatternType = 0;
					}
					else if (Data.RedMeasurementCollection.Any(m => m.ColorspaceIndex == colorSpaceIndex)) {
						PatternType = 1;
					}
					else if (Data.GreenMeasurementCollection.Any(m => m.ColorspaceIndex == colorSpaceIndex)) {
						PatternType = 2;
					}
					else if (Data.BlueMeasurementCollection.Any(m => m.ColorspaceIndex == colorSpaceIndex)) {
						PatternType = 3;
					}
					else if (Data.CyanMeasurementCollection.Any(m => m.ColorspaceIndex == colorSpaceIndex)) {
						PatternType = 4;
					}
					else if (Data.MagentaMeasurementCollection.Any(m => m.ColorspaceIndex == colorSpaceIndex)) {
						PatternType = 5;
					}
					else if (Data.YellowMeasurementCollection.Any(m => m.ColorspaceIndex == colorSpaceIndex)) {
						PatternType = 6;
					}
					var irg = new ContextIOCommand(new PatternSourceDirectCommand(RunTypeProp.CurrentRunType, patternIndex, PatternType, PatternShowTypes.FULL), calctxt);
					// The command is queued asynchronously, so SetPattern returns before the
					// pattern is shown.
					IOManager.Instance.ExecuteAsyncCommand(irg);

				} else {
					var irg = new ContextIOCommand(new PatternSourceDirectCommand(RunTypeProp.CurrentRunType, patternIndex, PatternShowTypes.FULL), calctxt);
					IOManager.Instance.ExecuteAsyncCommand(irg);
				}
			}
		}
	}
}
