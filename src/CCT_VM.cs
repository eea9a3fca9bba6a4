/*
 * Drives a category-axis chart of correlated color temperature readings. SetMeasured binds each
 * point's CCT under a run-type data path, labelled by Label and drawn in the window's selected
 * chart style. CCT_Target mirrors the options white-point CCT, and each change of it redraws one
 * trend line. No target series is built.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public class CCT_VM : BaseChartVM, IBarLineColumnVM, System.ComponentModel.INotifyPropertyChanged
    {
        
        public IBaseLineChartWindow LineChartWindow { get { return ChartWindow as BaseLineChartWindow; } }
        public CCTWindow WindowData { get { return ChartWindow as CCTWindow; } }

        /// <summary>
        /// UpdateTrendLine is the change callback, so every new target value rebuilds TrendLines.
        /// </summary>
        public static readonly CalBinding.SimpleDependencyProperty CCT_TargetProperty =
            CalBinding.SimpleDependencyProperty.Register("CCT_Target", typeof(double), typeof(CCT_VM),
                new CalBinding.PropertyChangedCallback(UpdateTrendLine),
                null,
                null);

        public CCT_VM(CCTWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            SetMeasured();

            // With this view model as Source, the path resolves from its own ChildWindowContext,
            // so a change in the options' white-point CCT flows into CCT_Target and then through
            // UpdateTrendLine.
            SetBinding(CCT_TargetProperty, new CalBinding.Binding("ChildWindowContext.ChildCalContext.Options.GamutWhitePoint_CCT") { Source = this } );
        }

        public double CCT_Target
        {
            get
            {
                return (double)GetValue(CCT_TargetProperty);
            }
            set
            {
                SetValue(CCT_TargetProperty, value);
            }
        }

        public int LogBase
        {
            get
            {
                return 10;
            }
        }

        static void UpdateTrendLine(CalBinding.SimpleDependencyObject d, CalBinding.DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance is recovered from the sender, and any other
            // object type is ignored.
            CCT_VM vm = d as CCT_VM;
            if(vm != null)
            {
                vm.SetTrendLine();
            }
        }

        protected override AxisType GetXAxisType()
        {
            return AxisType.Category;
        }

        public void SetTrendLine()
        {
            // Replaces the whole list rather than adding to it, so a target of 6500 leaves exactly
            // one goldenrod line at 6500.
            this.TrendLines = new List<TrendLineInfo> { new TrendLineInfo(this.CCT_Target, System.Drawing.Color.Goldenrod) };
        }
        public override void SetTargets()
        {
            return;
        }
        public override void SetMeasured()
        {
            string runTypePath = "";
            string labelPath = "Label";
           
            Expression<Func<MeasureDataPoint, double>> valuePath = null;

            // The single-point check picks which run-type data path the series reads from.
            bool isMeasurement = this.WindowData.SinglePoint.EffectiveCheck;
            runTypePath = this.GetRunTypeDataPath(isMeasurement);

            ChartStyle chartStyle = this.LineChartWindow.ChartStyleProp.SelectedChartStyle;


            valuePath = (point) => point.CCT;
            // One series whose values come from each point's CCT, coloured by measured point
            // colour with mid-grey (150,150,150) passed in.
            this.MeasuredBindings = new List<SeriesBindingInfo>
                {
                    new SeriesBindingInfo(this.ChildWindowContext, runTypePath, labelPath, valuePath, new SeriesColorByMeasuredPointColor(System.Drawing.Color.FromArgb(150, 150, 150)))
                    {
                        SeriesDisplayType = chartStyle
                    }
                };
        }
    }
}
