/*
 * Builds the chart series for an additivity chart window. It turns the owning window's checkbox
 * states and chart subtype into a list of SeriesBindingInfo entries whose data paths sit under
 * SelectedContexts[0].Data.GamutLuminanceData. The constructor subscribes to PropertyChanged on
 * five window checkboxes. Each handler reacts only to "EffectiveCheck" changes and calls the
 * inherited SetTargetsAndMeasured, and the log toggle first recomputes the Y axis type.
 * SetMeasured picks one of three plotting modes from the checkboxes. DisposeManaged removes the
 * same five subscriptions.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    internal class AdditivityVM : BaseChartVM, IBarLineColumnVM
    {
        /// <summary>
        /// Uses an "as" cast, so this is null when ChartWindow is not a BaseLineChartWindow;
        /// GetXAxisType and SetMeasured dereference it without a check.
        /// </summary>
        public IBaseLineChartWindow LineChartWindow { get => ChartWindow as BaseLineChartWindow; }
        /// <summary>
        /// Also an "as" cast and null on a type mismatch; only DisposeManaged guards against that,
        /// and the constructor and every handler dereference it directly.
        /// </summary>
        public AdditivityWindow WindowData { get => ChartWindow as AdditivityWindow; }

        /// <summary>
        /// These muted colours mark predicted and percent-error series, so those lines stand apart
        /// from the measured series drawn in the full System.Drawing colours.
        /// </summary>
        private System.Drawing.Color offWhite = System.Drawing.Color.FromArgb(158, 158, 158);
        private System.Drawing.Color offCyan = System.Drawing.Color.FromArgb(88, 133, 133);
        private System.Drawing.Color offMagenta = System.Drawing.Color.FromArgb(147, 51, 149);
        private System.Drawing.Color offYellow = System.Drawing.Color.FromArgb(123, 123, 52);

        /// <summary>
        /// Two boxes are disabled first. The subscriptions follow, and SetAxisType runs before
        /// SetTargetsAndMeasured so the first bindings are built with the log setting already
        /// applied.
        /// </summary>
        public AdditivityVM(AdditivityWindow ownerWindow, ChildWindowBaseVM windowContext)
            : base(ownerWindow, windowContext)
        {
            WindowData.SinglePoint.IsBoxEnabled = false;
            WindowData.ShowTarget.IsBoxEnabled = false;

            // Three of the checkboxes share one handler because each only changes which mode
            // SetMeasured chooses; none needs extra work beyond a rebuild.
            WindowData.AdditivityDelta.PropertyChanged += ShowDifference_PropertyChanged;
            WindowData.UseLog.PropertyChanged += UseLog_PropertyChanged;
            WindowData.ShowTarget.PropertyChanged += ShowTarget_PropertyChanged;
            WindowData.LinearGamma.PropertyChanged += ShowDifference_PropertyChanged;
            WindowData.LinearTargetGamma.PropertyChanged += ShowDifference_PropertyChanged;

            this.SetAxisType();
            this.SetTargetsAndMeasured();
        }

        /// <summary>
        /// Rebuilds all bindings even though SetTargets always yields an empty list, so toggling
        /// this box changes only what SetMeasured produces.
        /// </summary>
        private void ShowTarget_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetTargetsAndMeasured();
            }
        }

        /// <summary>
        /// The axis must be updated before the rebuild, because SetMeasured also reads UseLog to
        /// pick the "_Abs" percent-error properties.
        /// </summary>
        private void UseLog_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetAxisType();
                this.SetTargetsAndMeasured();
            }
        }

        private void ShowDifference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetTargetsAndMeasured();
            }
        }

        /// <summary>
        /// Keeps the inherited UseLogAxis flag and YAxisType in step; both come from the same
        /// checkbox value.
        /// </summary>
        private void SetAxisType()
        {
            UseLogAxis = WindowData.UseLog.EffectiveCheck;
            YAxisType = UseLogAxis ? AxisType.Log : AxisType.Linear;
        }

        /// <summary>
        /// X axis is Category when the chart style is anything other than Line, or when the run
        /// type is PatternDetection even in Line style; only a Line chart outside PatternDetection
        /// gets a Range axis.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            if (LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.Line ||
                WindowData.RunTypeProp.CurrentRunType == RunType.PatternDetection)
            {
                return AxisType.Category;
            }
            else
            {
                return AxisType.Range;
            }
        }
        /// <summary>
        /// Always replaces TargetBindings with a new empty list, so this chart shows no target
        /// series whatever the ShowTarget box says.
        /// </summary>
        public override void SetTargets()
        {
            TargetBindings = new List<SeriesBindingInfo>();
        }
        /// <summary>
        /// Builds a fresh list and assigns it to MeasuredBindings once at the end. Every series
        /// uses the current chart style as its display type. If the subtype matches no branch in
        /// the chosen mode, the result is an empty list.
        /// </summary>
        public override void SetMeasured()
        {
            var newBindings = new List<SeriesBindingInfo>();
            var selectedChartStyle = LineChartWindow.ChartStyleProp.SelectedChartStyle;
            var subType = WindowData.SubTypeProps.SelectedSubType;
            Expression<System.Func<MeasureDataPoint, double>> yValue;
            string xValue;
            // Mode one, used only when AdditivityDelta, LinearGamma and LinearTargetGamma are all
            // unchecked: measured primaries plus a predicted composite line.
            if (!WindowData.AdditivityDelta.EffectiveCheck && !WindowData.LinearGamma.EffectiveCheck && !WindowData.LinearTargetGamma.EffectiveCheck) //unchecked "Additivity Delta"
            {
                // The Y value is an expression over MeasureDataPoint.Unit_Y for the per-colour
                // measurement collections. The predicted series instead name a property on the
                // composite points.
                yValue = (point => point.Unit_Y);
                xValue = "UnitStimulusPercent";

                // Black_White is the only subtype that gets the white measurement and the
                // Predicted_Y composite line.
                if (subType == ChartSubType.Black_White)
                {
                    var offWhiteScatterPlotLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.WhiteMeasurementCollection", xValue, yValue, System.Drawing.Color.White) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offWhiteScatterPlotLine);

                    string predictedWhite = "Predicted_Y";
                    var offWhiteLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predictedWhite, offWhite, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offWhiteLine);

                }
                // Each primary is shown for the subtypes that contain it. Red is shown for White,
                // Magenta and Yellow, Green for White, Cyan and Yellow, and Blue for White, Cyan
                // and Magenta. For example, Black_White yields five series (white, Predicted_Y,
                // red, green, blue), while Black_Cyan yields four (green, blue, cyan,
                // Predicted_Cyan).
                if (subType == ChartSubType.Black_White || subType == ChartSubType.Black_Magenta || subType == ChartSubType.Black_Yellow)
                {
                    var offLineRed = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.RedMeasurementCollection", xValue, yValue, System.Drawing.Color.Red) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineRed);
                }
                if (subType == ChartSubType.Black_White || subType == ChartSubType.Black_Cyan || subType == ChartSubType.Black_Yellow)
                {
                    var offLineGreen = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.GreenMeasurementCollection", xValue, yValue, System.Drawing.Color.Green) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineGreen);
                }
                if (subType == ChartSubType.Black_White || subType == ChartSubType.Black_Cyan || subType == ChartSubType.Black_Magenta)
                {
                    var offLineBlue = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.BlueMeasurementCollection", xValue, yValue, System.Drawing.Color.Blue) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineBlue);
                }
                // Each secondary subtype adds its own measured collection and its own predicted
                // composite property, drawn in the matching muted colour.
                if (subType == ChartSubType.Black_Cyan)
                {
                    var offLineCyan = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CyanMeasurementCollection", xValue, yValue, System.Drawing.Color.Cyan) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineCyan);

                    string predictedCyan = "Predicted_Cyan";
                    var offCyanLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predictedCyan, offCyan, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offCyanLine);
                }
                if (subType == ChartSubType.Black_Magenta)
                {
                    var offLineMagenta = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.MagentaMeasurementCollection", xValue, yValue, System.Drawing.Color.Magenta) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineMagenta);

                    string predictedMagenta = "Predicted_Magenta";
                    var offMagentaLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predictedMagenta, offMagenta, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offMagentaLine);
                }
                if (subType == ChartSubType.Black_Yellow)
                {
                    var offLineYellow = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.YellowMeasurementCollection", xValue, yValue, System.Drawing.Color.Yellow) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineYellow);

                    string predictedYellow = "Predicted_Yellow";
                    var offYellowLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predictedYellow, offYellow, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offYellowLine);
                }
            }
            else if (WindowData.AdditivityDelta.EffectiveCheck)
            {
                xValue = "UnitStimulusPercent";
                if (subType == ChartSubType.Black_White)
                {
                    // With the log axis on, the "_Abs" property is plotted instead, since a log
                    // axis cannot show the negative values a signed percent error can take.
                    string offWhitePEError = WindowData.UseLog.EffectiveCheck ? "PercentError_Abs" : "PercentError";

                    var offWhitePEPlotLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, offWhitePEError, offWhite, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offWhitePEPlotLine);
                }
                else if (subType == ChartSubType.Black_Cyan)
                {
                    string offCyanPEError = WindowData.UseLog.EffectiveCheck ? "PercentErrorCyan_Abs" : "PercentErrorCyan";

                    var offCyanPEPlotLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, offCyanPEError, offCyan, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offCyanPEPlotLine);
                }
                else if (subType == ChartSubType.Black_Magenta)
                {
                    string offMagentaPEError = WindowData.UseLog.EffectiveCheck ? "PercentErrorMagenta_Abs" : "PercentErrorMagenta";

                    var offMagentaPEPlotLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, offMagentaPEError, offMagenta, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offMagentaPEPlotLine);
                }
                else if (subType == ChartSubType.Black_Yellow)
                {
                    string offYellowPEError = WindowData.UseLog.EffectiveCheck ? "PercentErrorYellow_Abs" : "PercentErrorYellow";

                    var offYellowPEPlotLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, offYellowPEError, offYellow, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offYellowPEPlotLine);
                }
            }
            else if (WindowData.LinearGamma.EffectiveCheck || WindowData.LinearTargetGamma.EffectiveCheck)
            {
                // This mode plots against Linear_Stimulus_Percent instead of UnitStimulusPercent.
                xValue = "Linear_Stimulus_Percent";

                // seriesName is overwritten for each series added, so it only holds the name for
                // the binding built right after it.
                string seriesName = "";
                string prepend = "";
                if (WindowData.LinearTargetGamma.EffectiveCheck)
                {
                    prepend = "Target_";
                }

                // Unlike mode one, every series here, measured and predicted, binds to
                // CompositeData.CompositePoints by property name. The primary and secondary
                // selection follows the same subtype pattern as mode one. For example,
                // Black_Magenta with the target box checked yields Target_Linear_Red,
                // Target_Linear_Blue, Target_Linear_Magenta and Target_Linear_Predicted_Magenta.
                if (subType == ChartSubType.Black_White)
                {
                    seriesName = $"{prepend}Linear_White";
                    var offWhiteScatterPlotLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, seriesName, System.Drawing.Color.White, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offWhiteScatterPlotLine);

                    // The predicted name is built from the same prefix, so the target and
                    // non-target predicted lines switch together with the measured ones.
                    var predPrepend = $"{prepend}Linear_Predicted_Y";
                    var offWhiteLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predPrepend, offWhite, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offWhiteLine);
                }
                if (subType == ChartSubType.Black_White || subType == ChartSubType.Black_Magenta || subType == ChartSubType.Black_Yellow)
                {
                    seriesName = $"{prepend}Linear_Red";
                    var offLineRed = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, seriesName, System.Drawing.Color.Red, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineRed);
                }
                if (subType == ChartSubType.Black_White || subType == ChartSubType.Black_Cyan || subType == ChartSubType.Black_Yellow)
                {
                    seriesName = $"{prepend}Linear_Green";
                    var offLineGreen = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, seriesName, System.Drawing.Color.Green, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineGreen);
                }
                if (subType == ChartSubType.Black_White || subType == ChartSubType.Black_Cyan || subType == ChartSubType.Black_Magenta)
                {
                    seriesName = $"{prepend}Linear_Blue";
                    var offLineBlue = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, seriesName, System.Drawing.Color.Blue, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineBlue);
                }
                if (subType == ChartSubType.Black_Cyan)
                {
                    seriesName = $"{prepend}Linear_Cyan";
                    var offLineCyan = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, seriesName, System.Drawing.Color.Cyan, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineCyan);

                    var predPrepend = $"{prepend}Linear_Predicted_Cyan";
                    var offCyanLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predPrepend, offCyan, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offCyanLine);
                }
                if (subType == ChartSubType.Black_Magenta)
                {
                    seriesName = $"{prepend}Linear_Magenta";
                    var offLineMagenta = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, seriesName, System.Drawing.Color.Magenta, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineMagenta);

                    var predPrepend = $"{prepend}Linear_Predicted_Magenta";
                    var offMagentaLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predPrepend, offMagenta, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offMagentaLine);
                }
                if (subType == ChartSubType.Black_Yellow)
                {
                    seriesName = $"{prepend}Linear_Yellow";
                    var offLineYellow = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, seriesName, System.Drawing.Color.Yellow, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offLineYellow);

                    var predPrepend = $"{prepend}Linear_Predicted_Yellow";
                    var offYellowLine = new SeriesBindingInfo(ChildWindowContext, "SelectedContexts[0].Data.GamutLuminanceData.CompositeData.CompositePoints", xValue, predPrepend, offYellow, false) { SeriesDisplayType = selectedChartStyle };
                    newBindings.Add(offYellowLine);
                }
            }
            // The whole list is swapped in one assignment rather than being edited in place.
            MeasuredBindings = newBindings;
        }

        /// <summary>
        /// Always returns 10; no setting or checkbox in this class changes it.
        /// </summary>
        public int LogBase
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Removes exactly the five subscriptions made in the constructor, with the same handler
        /// pairings, then lets the base class dispose. The null check covers a ChartWindow that is
        /// not an AdditivityWindow.
        /// </summary>
        protected override void DisposeManaged()
        {
            if (WindowData != null)
            {
                WindowData.AdditivityDelta.PropertyChanged -= ShowDifference_PropertyChanged;
                WindowData.UseLog.PropertyChanged -= UseLog_PropertyChanged;
                WindowData.ShowTarget.PropertyChanged -= ShowTarget_PropertyChanged;
                WindowData.LinearGamma.PropertyChanged -= ShowDifference_PropertyChanged;
                WindowData.LinearTargetGamma.PropertyChanged -= ShowDifference_PropertyChanged;
            }
            base.DisposeManaged();
        }
    }
}
