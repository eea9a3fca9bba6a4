/*
 * Builds the series for the grayscale JND chart by choosing measured and target properties of
 * LuminanceMeasurementDataPoint according to the chart subtype. The positive, negative and average
 * views plot against UnitStimulusPercent. The residual view plots against Target_JND, and its Y
 * axis becomes logarithmic when that subtype is selected. Targets and tolerance lines go through
 * GetTargetBinding, which picks the data root from the chart style; the average view also builds
 * its measured series there. The ShowColoredLines toggle drives a pair of green trend lines, and
 * DisposeManaged removes the handler the constructor attached.
 */
using CalMAN_Workflow;
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model for the JND chart, binding the measured JND values and their targets and tolerance lines.
    /// </summary>
    public class JND_VM : BaseChartVM, IBarLineColumnVM
    {
        /// <summary>
        /// As-cast view of ChartWindow. It is null if the window is not a BaseLineChartWindow, and
        /// every chart style check below reads through it.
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
        public JND_Window WindowData
        {
            get
            {
                return ChartWindow as JND_Window;
            }
        }

        /// <summary>
        /// Starts as an empty read-only list, so FilteredInteractive returns an empty collection
        /// rather than null until the field is replaced.
        /// </summary>
        protected ReadOnlyCollection<MeasureDataPoint> _FilteredInteractive = new ReadOnlyCollection<MeasureDataPoint>(new List<MeasureDataPoint>());

        /// <summary>
        /// Construct the JND_VM
        /// </summary>
        /// <param name="ownerWindow">The Chart_Window that will contain this VM</param>
        /// <param name="windowContext">Context that is used until CalibrationContext is assigned to the Args of the undo/redo commands</param>
        public JND_VM(JND_Window ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // Only the trend lines depend on this toggle, so its handler refreshes just those.
            WindowData.ShowColoredLines.PropertyChanged += ShowColoredLines_PropertyChanged;
            // Trend lines and measured series are built directly here; the constructor itself does
            // not call SetTargets.
            SetTrendLines();
            SetMeasured();
        }
        
        /// <summary>
        /// Base handling runs first, then the Y axis switches: log for the residual view and a
        /// linear range for every other subtype. For example, choosing GRAY_JND_RESIDUAL sets
        /// AxisType.Log, and choosing GRAY_JND_AVG sets AxisType.Range.
        /// </summary>
        override protected void SubTypeProps_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            base.SubTypeProps_PropertyChanged(sender, e);
            if(e.PropertyName == "SelectedSubType")
            {
                if(WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_RESIDUAL)
                {
                    YAxisType = AxisType.Log;
                }
                else
                {
                    YAxisType = AxisType.Range;
                }
            }
        }

        private void ShowColoredLines_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "EffectiveCheck")
            {
                SetTrendLines();
            }
        }

        /// <summary>
        /// When ShowColoredLines is on, two green trend lines are built with -2 and 2. Otherwise a
        /// fresh empty list replaces the previous one.
        /// </summary>
        private void SetTrendLines()
        {
            if(WindowData.ShowColoredLines.EffectiveCheck == true)
            {
                List<TrendLineInfo> trend = new List<TrendLineInfo>
                {
                 new TrendLineInfo(-2, Color.Green),
                 new TrendLineInfo(2, Color.Green)
                };

                TrendLines = trend;
            }
            else
            {
                TrendLines = new List<TrendLineInfo>();
            }
        }

        /// <summary>
        /// Every JND view uses a continuous X axis, even with a single point or a non-line style.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }

        /// <summary>
        /// Selects the measured property by subtype. Any subtype not listed leaves depPath null,
        /// and the result is an empty series list.
        /// </summary>
        public override void SetMeasured()
        {
            Expression<Func<LuminanceMeasurementDataPoint, double>> depPath = null;
            String indepPath = "UnitStimulusPercent";

            bool isSingle = WindowData.SinglePoint.EffectiveCheck;
            bool showBinding = true;
            // This color binding is passed only to GetSeriesByRunType. The average view ignores it
            // and gets a flat light gray from GetTargetBinding.
            ISeriesColorBindInfo colorBind = new SeriesColorByMeasuredPointColor(Color.LightGray);
            ChartStyle targetStyle = ChartStyle.LINE;

            if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_POSITIVE)
            {
                depPath = (point => point.JND);
            }
            else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_NEGATIVE)
                depPath = (point => point.Signed_dE_JND);
            else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_RESIDUAL)
            {
                // The residual view plots Delta_GSDF against Target_JND instead of stimulus
                // percent. This must match the X path SetTargets uses for the GSDF lines, so both
                // share one axis.
                indepPath = "Target_JND";
                depPath = (point => point.Delta_GSDF);
                // Passed as the last argument to GetSeriesByRunType; only the residual view sets
                // it false.
                showBinding = false;
            }
            else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_AVG)
            {
                depPath = (point => point.AVG_JNDperDDL);
            }

            if (depPath != null)
            {
                // The average view goes through GetTargetBinding, so its root follows the rules
                // there. On a line chart that means Measurements_NoBlack, and on a bar chart the
                // run-type path drawn as bars.
                if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_AVG)
                {
                    // This should never be a Bar so no need for special logic for the style
                    MeasuredBindings = new List<SeriesBindingInfo>
                    {
                     GetTargetBinding(depPath,indepPath,isSingle, Color.LightGray, targetStyle)
                    };
                }
                else
                {
                    // Positive, negative and residual views use the run-type series with the
                    // window's chart style, the color binding and the flag chosen above.
                    MeasuredBindings = GetSeriesByRunType(ChildWindowContext, indepPath, depPath, isSingle, colorBind, LineChartWindow.ChartStyleProp.SelectedChartStyle, showBinding);
                }
            }
            else
            {
                MeasuredBindings = new List<SeriesBindingInfo>();
            }
        }

        /// <summary>
        /// Bar charts get no targets. Otherwise the positive view gets one yellow Target_JND line.
        /// The residual view gets a yellow Target_GSDF line, green p10/n10 lines and red p20/n20
        /// lines. The average view gets a yellow target and green p2/n2 lines. The negative view
        /// and unlisted subtypes get none.
        /// </summary>
        public override void SetTargets()
        {
            Expression<Func<LuminanceMeasurementDataPoint, double>> depPath = null;
            String indepPath = "UnitStimulusPercent";

            bool isSingle = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle targetStyle = ChartStyle.LINE;

            // Starts empty, so a bar chart or a subtype without targets still assigns an empty
            // list and clears older targets.
            List<SeriesBindingInfo> targetList = new List<SeriesBindingInfo>(); 
            if (LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.BAR)
            {
                if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_POSITIVE)
                {
                    depPath = (point => point.Target_JND);
                   targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Yellow, targetStyle));
                }
                else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_RESIDUAL)
                {
                    // Must match the X path SetMeasured uses for the residual view, so the GSDF
                    // lines and the measured residuals share an axis.
                    indepPath = "Target_JND";

                    depPath = (point => point.Target_GSDF);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Yellow, targetStyle));

                    depPath = (point => point.Target_GSDF_p10);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Green, targetStyle));

                    depPath = (point => point.Target_GSDF_n10);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Green, targetStyle));

                    depPath = (point => point.Target_GSDF_p20);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Red, targetStyle));

                    depPath = (point => point.Target_GSDF_n20);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Red, targetStyle));
                }
                else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_AVG)
                {
                    depPath = (point => point.Target_AVG_JNDperDDL);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Yellow, targetStyle));

                    depPath = (point => point.Target_AVG_JNDperDDL_p2);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Green, targetStyle));

                    depPath = (point => point.Target_AVG_JNDperDDL_n2);
                    targetList.Add(GetTargetBinding(depPath, indepPath, isSingle, Color.Green, targetStyle));
                }
            }

            TargetBindings = targetList;


        }

        /// <summary>
        /// Make a single target series that has a unique solid color.
        /// </summary>
        /// <param name="depPath">Value Path of the Target</param>
        /// <param name="indepPath">Property Path of the measured values</param>
        /// <param name="isSingle">true if only the single point data should be used (false uses all)</param>
        /// <param name="solidColor">Color for this target on the graph</param>
        /// <param name="targetStyle">Display style of the series; a bar chart always draws it as a bar</param>
        /// <returns></returns>
        private SeriesBindingInfo GetTargetBinding(Expression<Func<LuminanceMeasurementDataPoint, double>> depPath, String indepPath, bool isSingle, Color solidColor, ChartStyle targetStyle)
        {
            // The root comes from the window's current chart style, not from targetStyle. A line
            // chart reads the run-type path only for the positive view and Measurements_NoBlack
            // otherwise; bar and other styles read the run-type path. For example, the residual
            // view on a line chart binds Measurements_NoBlack with Target_JND on X.
            String rootPath = "";

            // everything to the analytical chart must be from LuminanceMeasurementCollection and not from LuminanceMeasurementRawCollection.
            // Because Calman or tApp will potentially adjust the values saved in LuminanceMeasurementCollection
            switch (LineChartWindow.ChartStyleProp.SelectedChartStyle)
            {
                case ChartStyle.LINE:
                    if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.GRAY_JND_POSITIVE)
                        rootPath = GetRunTypeDataPath(isSingle);
                    else
                        rootPath = "ChildCalContext.Data.GrayScaleData.Measurements_NoBlack";
                    break;
                case ChartStyle.BAR:
                    rootPath = GetRunTypeDataPath(isSingle);
                    // A bar chart overrides the requested style so the series draws as bars.
                    // SetTargets never reaches this case because it skips bar charts, so only the
                    // average measured series does.
                    targetStyle = ChartStyle.BAR;
                    break;
                default:
                    rootPath = GetRunTypeDataPath(isSingle);
                    break;
            }

            return new SeriesBindingInfo(ChildWindowContext, rootPath, indepPath, depPath, new UniformSeriesColor(solidColor))
            {
                SeriesDisplayType = targetStyle,
            };
        }

        public void SetInteractive()
        {
        }

        public ReadOnlyCollection<MeasureDataPoint> FilteredInteractive
        {
            get
            {
                return _FilteredInteractive;
            }
        }

        /// <summary>
        /// Clean up event subscriptions.
        /// </summary>
        protected override void DisposeManaged()
        {
            // Mirrors the constructor's subscription. Without it, ShowColoredLines keeps a
            // reference to this VM and could still call SetTrendLines after disposal.
            WindowData.ShowColoredLines.PropertyChanged -= ShowColoredLines_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
