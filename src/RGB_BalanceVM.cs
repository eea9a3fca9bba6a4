/*
 * Builds the red, green and blue measured series for the RGB balance chart. It draws no target
 * series, since SetTargets is empty. The x member depends on the run type: stimulus percent for
 * grayscale-style runs and the point label for all others. The Y members are absolute or percent
 * channel values, depending on the selected reference type. A change to the reference type
 * rebuilds only the measured series. The subscription that drives this is removed in
 * DisposeManaged.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing;
using CalBinding;

namespace CalMAN_Workflow
{
    internal class RGB_BalanceVM : BaseChartVM, IBarLineColumnVM, INotifyPropertyChanged
    {
        public IBaseLineChartWindow LineChartWindow
        {
            get
            {
                return this.ChartWindow as BaseLineChartWindow;
            }
        }

        public RGB_BalanceWindow WindowData
        {
            get
            {
                return this.ChartWindow as RGB_BalanceWindow;
            }
        }

        public RGB_BalanceVM(RGB_BalanceWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // Subscribes before the first build so later reference-type changes trigger a rebuild.
            // DisposeManaged must remove this handler, or the property object keeps this view
            // model reachable.
            this.WindowData.AbsoluteRelProp.PropertyChanged += this.AbsoluteRelProp_PropertyChanged; 
            this.SetTargetsAndMeasured();
        }
		

        private void AbsoluteRelProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The reference type only changes which channel values are read, so only the measured
            // series are rebuilt.
            if (e.PropertyName == "SelectedRefType")
            {
                this.SetMeasured();
            }
        }

        protected override AxisType GetXAxisType()
        {
            AxisType result;
            // A continuous Range axis needs all three conditions: SinglePoint off, a GRAYSCALE or
            // CHECK_GRAY run, and a line chart. For example, a GRAYSCALE run drawn as a line gives
            // Range, while the same run as bars gives Category.
            if (this.WindowData.SinglePoint.EffectiveCheck)
            {
                result = AxisType.Category;
            }
            else
            {
                if (this.WindowData.RunTypeProp.CurrentRunType != Cal.CalIO.RunType.GRAYSCALE && this.WindowData.RunTypeProp.CurrentRunType != Cal.CalIO.RunType.CHECK_GRAY)
                {
                    result = AxisType.Category;
                }
                else
                {
                    if (this.LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.LINE)
                    {
                        result = AxisType.Category;
                    }
                    else
                    {
                        result = AxisType.Range;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Left empty, so this chart never sets any target bindings.
        /// </summary>
        public override void SetTargets()
        {
        }

        public override void SetMeasured()
        {
            string xaxis = "";
            Cal.CalIO.RunType currentRunType = this.WindowData.RunTypeProp.CurrentRunType;
            // GRAYSCALE and CHECK_GRAY use UnitStimulusPercent, and every other run type uses
            // Label. This pairs with GetXAxisType, which allows a Range axis only for those two
            // run types.
            if (currentRunType != Cal.CalIO.RunType.GRAYSCALE)
            {
                if (currentRunType != Cal.CalIO.RunType.CHECK_GRAY)
                {
                    xaxis = "Label";
                }
                else
                {
                    xaxis = "UnitStimulusPercent";
                }
            }
            else
            {
                xaxis = "UnitStimulusPercent";
            }
            bool SinglePoint = this.WindowData.SinglePoint.EffectiveCheck;
            string rundatapath = GetRunTypeDataPath(SinglePoint);
            Expression<Func<MeasureDataPoint, double>> yValueRed = null;
            Expression<Func<MeasureDataPoint, double>> yValueGreen = null;
            Expression<Func<MeasureDataPoint, double>> yValueBlue = null;

            // Absolute reads the absolute channel values. Any other reference type falls through
            // to the percent values.
            if (this.WindowData.AbsoluteRelProp.SelectedRefType == Reference.Absolute)
            {
                yValueRed = ((MeasureDataPoint point) => point.RedAbsolute);
                yValueGreen = ((MeasureDataPoint point) => point.GreenAbsolute);
                yValueBlue = ((MeasureDataPoint point) => point.BlueAbsolute);
            }
            else
            {
               yValueRed = ((MeasureDataPoint point) => point.Percent_Red);
               yValueGreen = ((MeasureDataPoint point) => point.Percent_Green);
               yValueBlue = ((MeasureDataPoint point) => point.Percent_Blue);
            }
            
            // Each channel goes through the same run-type helper with identical path inputs,
            // differing only in the Y expression and the color. Each call returns a list that may
            // hold several series.
            List<SeriesBindingInfo> redBind = GetSeriesByRunType(this.ChildWindowContext, xaxis, yValueRed, SinglePoint, new UniformSeriesColor(System.Drawing.Color.Red), this.LineChartWindow.ChartStyleProp.SelectedChartStyle);
            List<SeriesBindingInfo> greenBind = GetSeriesByRunType(this.ChildWindowContext, xaxis, yValueGreen, SinglePoint, new UniformSeriesColor(System.Drawing.Color.Green), this.LineChartWindow.ChartStyleProp.SelectedChartStyle);
            List<SeriesBindingInfo> blueBind = GetSeriesByRunType(this.ChildWindowContext, xaxis, yValueBlue, SinglePoint, new UniformSeriesColor(System.Drawing.Color.Blue), this.LineChartWindow.ChartStyleProp.SelectedChartStyle);

            // The lists are concatenated red, then green, then blue, and assigned once so
            // consumers see the complete set in one update.
            List<SeriesBindingInfo> bindings = new List<SeriesBindingInfo>();
            bindings.AddRange(redBind);
            bindings.AddRange(greenBind);
            bindings.AddRange(blueBind);
            this.MeasuredBindings = bindings;
        }

        /// <summary>
        /// Fixed base exposed for a log axis; nothing in this class switches the axis to log.
        /// </summary>
        public int LogBase
        {
            get
            {
                return 10;
            }
        }

        protected override void DisposeManaged()
        {
            // Removes the constructor's subscription before the base class disposes.
            this.WindowData.AbsoluteRelProp.PropertyChanged -= this.AbsoluteRelProp_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
