/*
 * Builds a category-axis chart of color-checker additivity from the composite points of the first
 * selected context. The AdditivityDelta checkbox chooses between two series, measured and
 * predicted Y, and a single percent-error series. Toggling it rebuilds only the measured bindings
 * through the PropertyChanged handler. No target series is produced, and the single-point box is
 * switched off at construction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CalWinCOM;
using System.Linq.Expressions;

namespace CalMAN_Workflow
{
    internal class CC_AdditivityVM : BaseChartVM, IBarLineColumnVM, System.ComponentModel.INotifyPropertyChanged
    {
        public IBaseLineChartWindow LineChartWindow { get { return ChartWindow as BaseLineChartWindow; } }
        public CC_AdditivityWindow WindowData { get { return ChartWindow as CC_AdditivityWindow; } }

        public CC_AdditivityVM(CC_AdditivityWindow ownerWindow, ChildWindowBaseVM windowContext)
            : base(ownerWindow, windowContext)
        {
            // SetMeasured here never reads SinglePoint, because its data path is fixed to the
            // composite points, so the box is disabled.
            this.WindowData.SinglePoint.IsBoxEnabled = false;
            // Subscribing here keeps the measured series in step with the delta checkbox after the
            // initial build.
            this.WindowData.AdditivityDelta.PropertyChanged += AdditivityDelta_PropertyChanged;
            SetTargetsAndMeasured();
        }

        void AdditivityDelta_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the checkbox are ignored, because only the effective
            // checked state changes which series SetMeasured builds.
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetMeasured();
            }
        }

        protected override AxisType GetXAxisType()
        {
            return AxisType.Category;
        }

        public override void SetTargets()
        {
            // This is an empty list rather than null, so the chart shows no target series but
            // still receives a collection.
            this.TargetBindings = new List<SeriesBindingInfo>();
        }

        public override void SetMeasured()
        {
            List<SeriesBindingInfo> measuredBindings = new List<SeriesBindingInfo>();
            string labelPath = "PaddedLabel";
            ChartStyle chartStyle = this.LineChartWindow.ChartStyleProp.SelectedChartStyle;

            // Unchecked gives two series over the same points, so both values sit side by side
            // under each padded label. Measured_Y is coloured by each point's measured colour with
            // grey passed in, and Predicted_Y carries no colour info.
            if (!this.WindowData.AdditivityDelta.EffectiveCheck)
            {
                string range_log_Y_Path = "Measured_Y";
                string range_log_Y_Path_2 = "Predicted_Y";
                ISeriesColorBindInfo colorBindInfo = new SeriesColorByMeasuredPointColor(System.Drawing.Color.Gray, true);

                var binding = new SeriesBindingInfo(this.ChildWindowContext,
                                                                    "SelectedContexts[0].Data.ColorCheckerData.CC_CompositeData.CompositePoints",
                                                                    labelPath,
                                                                    range_log_Y_Path,
                                                                    colorBindInfo)
                {
                    SeriesDisplayType = chartStyle
                };
                measuredBindings.Add(binding);

                var binding_2 = new SeriesBindingInfo(this.ChildWindowContext,
                                                        "SelectedContexts[0].Data.ColorCheckerData.CC_CompositeData.CompositePoints",
                                                        labelPath,
                                                        range_log_Y_Path_2,
                                                        null)
                {
                    SeriesDisplayType = chartStyle
                };
                measuredBindings.Add(binding_2);
            }
            else
            {
                // Checked collapses the comparison to one series of PercentError values per
                // composite point.
                string percentErrorPath = "PercentError";

                var binding = new SeriesBindingInfo(this.ChildWindowContext,
                                                "SelectedContexts[0].Data.ColorCheckerData.CC_CompositeData.CompositePoints",
                                                labelPath,
                                                percentErrorPath,
                                                null)
                {
                    SeriesDisplayType = chartStyle
                };

                measuredBindings.Add(binding);
            } 

            // The list is assigned once at the end, so the chart always receives a complete
            // replacement and never a half-built list.
            this.MeasuredBindings = measuredBindings;
        }
    }
}
