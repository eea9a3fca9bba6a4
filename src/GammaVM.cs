/*
 * Builds the chart series for the grayscale gamma and PQ chart. SetTargets picks one target curve
 * by chart subtype, and SetMeasured picks the measured curves. Both bind MeasureDataPoint
 * properties against UnitStimulusPercent on the X axis. The constructor hooks the Breakout toggle
 * and then builds both lists; after that, a Breakout change rebuilds only the measured bindings,
 * because SetTargets never reads Breakout. PopulateGammaDepPaths maps a subtype to the overall,
 * red, green and blue selectors, and DisposeManaged removes the Breakout handler the constructor
 * added.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using System.Linq;
using CalMAN_Workflow;
using Microsoft.Win32;



namespace CalMAN_Workflow
{
    /// <summary>
    /// GammaWindow uses the base Line Chart plus the Gamma_Chart_Panel DataTemplate
    /// Support for the gamma binding and calculations are here in GammaVM.
    /// </summary>
    public class GammaVM : BaseChartVM, IBarLineColumnVM
    {

        /// <summary>
        /// Typed view of ChartWindow for the line-chart settings. The as cast yields null when the
        /// window is not a BaseLineChartWindow, and every chart style check below reads through it.
        /// </summary>
        public IBaseLineChartWindow LineChartWindow
        {
            get
            {
                return ChartWindow as BaseLineChartWindow;
            }
        }

        /// <summary>
        /// Easily cast the CartWindow to the proper window type vs having to cast everywhere. It is read only.
        /// </summary>
        public GammaWindow WindowData
        {
            get
            {
                return ChartWindow as GammaWindow;
            }
        }

        /// <summary>
        /// Construct the GammaVM
        /// </summary>
        /// <param name="ownerWindow">The Chart_Window that will contain this VM</param>
        /// <param name="windowContext">Context that is used until CalibrationContext is assigned to the Args of the undo/redo commands</param>
        public GammaVM(GammaWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // The handler is attached before the first build, so a later Breakout change always
            // triggers a rebuild. DisposeManaged must remove this same handler.
            WindowData.Breakout.PropertyChanged += Breakout_PropertyChanged;
            SetTargetsAndMeasured();
        }

        private void Breakout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the EffectiveCheck notification matters; other property changes on Breakout are
            // ignored. Targets are left alone because they do not depend on Breakout.
            if(e.PropertyName == "EffectiveCheck")
            {
                SetMeasured();
            }
        }

        protected override AxisType GetXAxisType()
        {
            // A single point, or any non-line style such as a bar chart, plots each stimulus level
            // as a separate category. Only a multi-point line chart gets a continuous numeric
            // range on X.
            if (WindowData.SinglePoint.EffectiveCheck || LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.LINE)
            {
                return AxisType.Category;
            }

            return AxisType.Range;
        }

        /// <summary>
        /// Builds at most one target series: a line on the subtype's target property. PQ
        /// difference, unknown subtypes and bar charts get none.
        /// </summary>
        public override void SetTargets()
        {
            String rootPath = "";
            Expression<Func<MeasureDataPoint, double>> depPath = null;
            String indepPath = "UnitStimulusPercent";
            // Single-point mode affects the target only for non-line styles, through
            // GetRunTypeDataPath; a line chart reads the full target collection whatever this flag
            // says.
            bool isSingle = WindowData.SinglePoint.EffectiveCheck;
            // Targets are always drawn as lines, even over a non-bar chart style, because this
            // local value is what the binding below uses.
            ChartStyle targetStyle = ChartStyle.LINE;

            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.GRAY_GAMMA_MEASURE:
                    depPath = (point => point.Target_GammaPoint);
                    break;

                case ChartSubType.GRAY_GAMMA_ABSOLUTE:
                    depPath = (point => point.Target_GammaAbsolute);
                    break;

                case ChartSubType.GRAY_PQ_MEASURE:
                    depPath = (point => point.Target_PQ);
                    break;

                // The PQ difference view has no target curve, so depPath stays null and the else
                // branch leaves TargetBindings empty.
                case ChartSubType.GRAY_PQ_DIFF:
                default:
                    depPath = null;
                    break;
            }

            // Either use the raw data or grab it from the filter
            if (LineChartWindow.ChartStyleProp.SelectedChartStyle == ChartStyle.LINE)
            {
                // Line charts read targets from the full LuminanceTargetCollection rather than the
                // run-type path used by the other styles.
                rootPath = "ChildCalContext.Data.GrayScaleData.Measurements.LuminanceTargetCollection";
            }
            else
            {
                rootPath = GetRunTypeDataPath(isSingle);
            }

            ReadOnlyCollection<MeasureDataPoint> gsData = (((CalDataSet)ChildWindowContext.ChildCalContext.Data.GrayScaleData).Measurements as LuminanceRampCollection).LuminanceTargetCollection;

            if (depPath != null)
            {

                // An empty list is assigned instead of keeping the old one, so switching to a bar
                // chart clears a target left over from an earlier style.
                if (LineChartWindow.ChartStyleProp.SelectedChartStyle == ChartStyle.BAR)
                {
                    // Cannot be drawn on top of a column
                    TargetBindings = new List<SeriesBindingInfo>();
                    return;
                }

                ISeriesColorBindInfo colorInfo = new UniformSeriesColor(Color.Yellow);

                // Report output swaps the bright yellow for dark goldenrod; only the color
                // changes, not the data path.
                if (WindowData.IsInReport == true)
                {
                    colorInfo = new UniformSeriesColor(Color.DarkGoldenrod);
                }

                TargetBindings = new List<SeriesBindingInfo>
                {
                 new SeriesBindingInfo(ChildWindowContext, rootPath, indepPath, depPath, colorInfo)
                 {
                    SeriesDisplayType = targetStyle,
                 }
                };
            }
            else
            {
                TargetBindings = new List<SeriesBindingInfo>();
            }

        }

        /// <summary>
        /// Measured series always read from the run-type path, so single-point mode applies here
        /// for every chart style, unlike line-chart targets.
        /// </summary>
        public override void SetMeasured()
        {
            String rootPath = "";
            Expression<Func<MeasureDataPoint, double>> depPath = null;
            String indepPath = "UnitStimulusPercent";
            bool isSingle = WindowData.SinglePoint.EffectiveCheck;

            rootPath = GetRunTypeDataPath(isSingle);

            Expression<Func<MeasureDataPoint, double>> depPath_r = null;
            Expression<Func<MeasureDataPoint, double>> depPath_g = null;
            Expression<Func<MeasureDataPoint, double>> depPath_b = null;

            // Every branch of PopulateGammaDepPaths sets all four selectors, so none is still null
            // after this call.
            PopulateGammaDepPaths(ref depPath, ref depPath_r, ref depPath_g, ref depPath_b);

            // With Breakout on, the list holds the red, green and blue channel series and then the
            // gray luminance series, all using the window's current chart style.
            if (WindowData.Breakout.EffectiveCheck == true)
            {
                MeasuredBindings = new List<SeriesBindingInfo>
                {
                 new SeriesBindingInfo(ChildWindowContext, rootPath, indepPath, depPath_r, new UniformSeriesColor(Color.Red))
                 {
                    SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle,
                 },
                 new SeriesBindingInfo(ChildWindowContext, rootPath, indepPath, depPath_g, new UniformSeriesColor(Color.Green))
                 {
                    SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle,
                 },
                 new SeriesBindingInfo(ChildWindowContext, rootPath, indepPath, depPath_b, new UniformSeriesColor(Color.Blue))
                 {
                    SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle,
                 },

                 // show Yavg on top of everything
                 new SeriesBindingInfo(ChildWindowContext, rootPath, indepPath, depPath, new UniformSeriesColor(Color.FromArgb(150, 150, 150)))
                 {
                    SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle,
                 }
                };
                // Returns early so the single-series assignment below does not overwrite the
                // breakout list.
                return;
            }

            // When not broken out, draw a single solid color line
            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, indepPath, depPath, isSingle, null, LineChartWindow.ChartStyleProp.SelectedChartStyle);
        }

        /// <summary>
        /// Maps the selected subtype to four selectors: overall, red, green and blue. Unlike
        /// SetTargets, PQ difference and unknown subtypes fall through to the PQ_Diff properties,
        /// so measured data always has a path. For example, GRAY_GAMMA_ABSOLUTE yields
        /// GammaAbsolute plus the three GammaPointAbsolute channel properties.
        /// </summary>
        private void PopulateGammaDepPaths(ref Expression<Func<MeasureDataPoint, double>> depPath, ref Expression<Func<MeasureDataPoint, double>> redDepPath, ref Expression<Func<MeasureDataPoint, double>> greenDepPath, ref Expression<Func<MeasureDataPoint, double>> blueDepPath)
        {
            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.GRAY_GAMMA_MEASURE:
                    depPath = (point => point.GammaPoint);
                    redDepPath = (point => point.GammaPointRed);
                    greenDepPath = (point => point.GammaPointGreen);
                    blueDepPath = (point => point.GammaPointBlue);
                    break;

                case ChartSubType.GRAY_GAMMA_ABSOLUTE:
                    depPath = (point => point.GammaAbsolute);
                    redDepPath = (point => point.GammaPointAbsoluteRed);
                    greenDepPath = (point => point.GammaPointAbsoluteGreen);
                    blueDepPath = (point => point.GammaPointAbsoluteBlue);
                    break;

                case ChartSubType.GRAY_PQ_MEASURE:
                    depPath = (point => point.PQ);
                    redDepPath = (point => point.Red_PQ);
                    greenDepPath = (point => point.Green_PQ);
                    blueDepPath = (point => point.Blue_PQ);
                    break;

                case ChartSubType.GRAY_PQ_DIFF:
                default:
                    depPath = (point => point.PQ_Diff);
                    redDepPath = (point => point.Red_PQ_Diff);
                    greenDepPath = (point => point.Green_PQ_Diff);
                    blueDepPath = (point => point.Blue_PQ_Diff);
                    break;
            }
        }

        /// <summary>
        /// Gamma Log Base. Used to Inform TrendLines of the base.
        /// </summary>
        public int LogBase
        {
            get
            {
                // A fixed base of 10 is reported to trend lines through this property.
                return 10;
            }
        }

        /// <summary>
        /// Clean up event subscriptions.
        /// </summary>
        protected override void DisposeManaged()
        {
            // Mirrors the constructor's subscription. Without it, Breakout keeps a reference to
            // this VM and could still run the handler after disposal.
            WindowData.Breakout.PropertyChanged -= Breakout_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
