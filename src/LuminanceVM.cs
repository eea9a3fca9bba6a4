/*
 * Builds the chart series for the luminance window and keeps them in step with four option
 * toggles: breakout, normalize Y, log scale and show target. Each toggle's handler reacts only to
 * EffectiveCheck and rebuilds only what that toggle affects: the Y axis type, the target series,
 * the measured series, or both series sets. SetTargets picks a Y expression from the normalization
 * choice and a data path from the chart style and run type. SetMeasured can split normalized
 * luminance into red, green and blue series. DisposeManaged detaches every handler added in the
 * constructor.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Drawing;
using CalBinding;

namespace CalMAN_Workflow
{
    public class LuminanceVM : BaseChartVM, IBarLineColumnVM, INotifyPropertyChanged
    {
        public IBaseLineChartWindow LineChartWindow
        {
            get
            {
                return this.ChartWindow as BaseLineChartWindow;
            }
        }

        public LuminanceWindow WindowData
        {
            get
            {
                return this.ChartWindow as LuminanceWindow;
            }
        }

        public LuminanceVM(LuminanceWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // The handlers are attached before the initial build so later toggles rebuild the
            // series. Each one must be removed in DisposeManaged, or the toggle objects keep this
            // view model alive and keep calling into it.
            this.WindowData.Breakout.PropertyChanged += this.Breakout_PropertyChanged;
            this.WindowData.NormalizeY.PropertyChanged += this.NormalizeY_PropertyChanged;
            this.WindowData.UseLog.PropertyChanged += this.UseLog_PropertyChanged;
            this.WindowData.ShowTarget.PropertyChanged += this.ShowTarget_PropertyChanged;

            // Sets the initial Y axis from the current log-scale option before any series are
            // built.
            this.SetAxisType();

            this.SetTargetsAndMeasured();
        }

        private void ShowTarget_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only EffectiveCheck changes matter here; notifications for other properties are
            // ignored.
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetTargetsAndMeasured();
            }
        }

        private void UseLog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                this.SetAxisType();
            }
        }

        private void NormalizeY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                // Breakout is only meaningful under normalized Y, because SetMeasured reads
                // Breakout only inside the NormalizeY branch. Both targets and measured series are
                // rebuilt because both pick their Y value by normalization.
                this.WindowData.Breakout.IsBoxEnabled = this.WindowData.NormalizeY.EffectiveCheck;
                this.SetTargetsAndMeasured();
            }
        }

        private void SetAxisType()
        {
            // UseLogAxis and YAxisType are kept consistent; the log base itself is the fixed 10
            // from LogBase.
            this.UseLogAxis = this.WindowData.UseLog.EffectiveCheck;
            this.YAxisType = (this.UseLogAxis ? AxisType.Log : AxisType.Linear);
        }

        private void Breakout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                // Breakout changes only the measured series, so the targets are left alone.
                this.SetMeasured();
            }
        }

        protected override AxisType GetXAxisType()
        {
            AxisType result;
            // Uses a Category axis for single-point data, any non-line chart, or field-purity RGB
            // runs, and a continuous Range axis otherwise. For example, a line chart of a
            // grayscale run with SinglePoint off gives Range.
            if (this.WindowData.SinglePoint.EffectiveCheck || this.LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.LINE || this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.FIELD_PURITY_RGB)
            {
                result = AxisType.Category;
            }
            else
            {
                result = AxisType.Range;
            }
            return result;
        }

        public override void SetTargets()
        {
            string rundatapath = "";
            Expression<Func<MeasureDataPoint, double>> Yaxis = null;
            // FIELD_PURITY_RGB points are placed by their Label, which matches the Category axis
            // GetXAxisType picks for that run type.
            string xaxis = "UnitStimulusPercent";
            if (this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.FIELD_PURITY_RGB)
            {
                xaxis = "Label";
            }
            bool SinglePoint = this.WindowData.SinglePoint.EffectiveCheck;
            ChartStyle style = ChartStyle.LINE;
            // The normalized and raw branches choose the data path the same way; they differ only
            // in reading Target_Gamut_Yn versus Target_Unit_Y.
            if (this.WindowData.NormalizeY.EffectiveCheck)
            {
                Yaxis = ((MeasureDataPoint point) => point.Target_Gamut_Yn);
                ChartStyle chartStyle = this.LineChartWindow.ChartStyleProp.SelectedChartStyle;
                // Every non-line style takes its path from the run type. Only BAR also switches
                // the series style; other non-line styles keep the LINE default.
                if (chartStyle != ChartStyle.LINE)
                {
                    if (chartStyle != ChartStyle.BAR)
                    {
                        rundatapath = GetRunTypeDataPath(SinglePoint);
                    }
                    else
                    {
                        rundatapath = GetRunTypeDataPath(SinglePoint);
                        style = ChartStyle.BAR;
                    }
                }
                else
                {
                    // Line charts use the run-type path only for SEQUENCE and FIELD_PURITY_RGB.
                    // Every other run type reads the fixed grayscale luminance target collection.
                    if (this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.SEQUENCE || this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.FIELD_PURITY_RGB)
                    {
                        rundatapath = GetRunTypeDataPath(SinglePoint);
                    }
                    else
                    {
                        rundatapath = "ChildCalContext.Data.GrayScaleData.Measurements.LuminanceTargetCollection";
                    }
                }
            }
            else
            {
                Yaxis = ((MeasureDataPoint point) => point.Target_Unit_Y);
                ChartStyle chartStyle = this.LineChartWindow.ChartStyleProp.SelectedChartStyle;
                if (chartStyle != ChartStyle.LINE)
                {
                    if (chartStyle != ChartStyle.BAR)
                    {
                        rundatapath = GetRunTypeDataPath(SinglePoint);
                    }
                    else
                    {
                        rundatapath = GetRunTypeDataPath(SinglePoint);
                        style = ChartStyle.BAR;
                    }
                }
                else
                {
                    if (this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.SEQUENCE || this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.FIELD_PURITY_RGB)
                    {
                        rundatapath = GetRunTypeDataPath(SinglePoint);
                    }
                    else
                    {
                        rundatapath = "ChildCalContext.Data.GrayScaleData.Measurements.LuminanceTargetCollection";
                    }
                }
            }
            // Targets appear only when the chart is not a bar chart and ShowTarget is effectively
            // checked. Otherwise an empty list, not null, is stored, so consumers get no target
            // series.
            if (this.LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.BAR && this.WindowData.ShowTarget.EffectiveCheck)
            {
                UniformSeriesColor color = new UniformSeriesColor(System.Drawing.Color.Yellow);
                
                // Report rendering swaps the yellow target line for DarkGoldenrod.
                if (WindowData.IsInReport)
                {
                    color = new UniformSeriesColor(System.Drawing.Color.DarkGoldenrod);
                }
                this.TargetBindings = new System.Collections.Generic.List<SeriesBindingInfo>
                {
                    new SeriesBindingInfo(this.ChildWindowContext, rundatapath, xaxis, Yaxis, color)
                    {
                        SeriesDisplayType = style
                    }
                };
            }
            else
            {
                this.TargetBindings = new System.Collections.Generic.List<SeriesBindingInfo>();
            }
        }

        /// <summary>
        /// Chooses the measured Y value. Raw data uses Unit_Y. Normalized data without breakout
        /// uses Gamut_Yn for CHECK_GRAY and SEQUENCE runs and Yn for all other runs. Normalized
        /// data with breakout gets four series built here.
        /// </summary>
        public override void SetMeasured()
        {
            List<SeriesBindingInfo> bindings = new List<SeriesBindingInfo>();
            string rundatapath = "";
            Expression<Func<MeasureDataPoint, double>> Yaxis = null;
            string xaxis = "UnitStimulusPercent";
            if (this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.FIELD_PURITY_RGB)
            {
                xaxis = "Label";
            }
            bool SinglePoint = this.WindowData.SinglePoint.EffectiveCheck;
            rundatapath = GetRunTypeDataPath(SinglePoint);
            if (this.WindowData.NormalizeY.EffectiveCheck)
            {
                if (this.WindowData.Breakout.EffectiveCheck)
                {
                    Expression<Func<MeasureDataPoint, double>> redY = null;
                    Expression<Func<MeasureDataPoint, double>> greenY = null;
                    Expression<Func<MeasureDataPoint, double>> blueY = null;
                    Yaxis = ((MeasureDataPoint point) => point.Yn);
                    redY = ((MeasureDataPoint point) => point.Linear_Red);
                    greenY = ((MeasureDataPoint point) => point.Linear_Green);
                    blueY = ((MeasureDataPoint point) => point.Linear_Blue);
                    // Breakout builds red, green and blue linear-channel series plus a gray Yn
                    // series for the total, all on the same path and x member and drawn in the
                    // current chart style.
                    bindings = new List<SeriesBindingInfo>()
                    {
                        new SeriesBindingInfo(this.ChildWindowContext, rundatapath, xaxis, redY, new UniformSeriesColor(System.Drawing.Color.Red))
                        {
                            SeriesDisplayType = this.LineChartWindow.ChartStyleProp.SelectedChartStyle
                        },
                        new SeriesBindingInfo(this.ChildWindowContext, rundatapath, xaxis, greenY, new UniformSeriesColor(System.Drawing.Color.Green))
                        {
                            SeriesDisplayType = this.LineChartWindow.ChartStyleProp.SelectedChartStyle
                        },
                        new SeriesBindingInfo(this.ChildWindowContext, rundatapath, xaxis, blueY, new UniformSeriesColor(System.Drawing.Color.Blue))
                        {
                            SeriesDisplayType = this.LineChartWindow.ChartStyleProp.SelectedChartStyle
                        },
                        new SeriesBindingInfo(this.ChildWindowContext, rundatapath, xaxis, Yaxis, new UniformSeriesColor(System.Drawing.Color.FromArgb(150, 150, 150)))
                        {
                            SeriesDisplayType = this.LineChartWindow.ChartStyleProp.SelectedChartStyle
                        }
                    };
                }
                else
                {
                    if (this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.CHECK_GRAY || this.WindowData.RunTypeProp.CurrentRunType == Cal.CalIO.RunType.SEQUENCE)
                    {
                        Yaxis = ((MeasureDataPoint point) => point.Gamut_Yn);
                    }
                    else
                    {
                        Yaxis = ((MeasureDataPoint point) => point.Yn);
                    }
                }
            }
            else
            {
                Yaxis = ((MeasureDataPoint point) => point.Unit_Y);
            }
            // An empty list means breakout did not build series, so the run-type helper builds
            // them from the single Y expression chosen above.
            if (bindings.Count == 0)
            {
                bindings = GetSeriesByRunType(this.ChildWindowContext, xaxis, Yaxis, SinglePoint, null, this.LineChartWindow.ChartStyleProp.SelectedChartStyle);
            }
            this.MeasuredBindings = bindings;
        }

        /// <summary>
        /// Fixed base used for the log axis that SetAxisType can enable.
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
            // Detaches the four handlers attached in the constructor before the base class
            // disposes.
            this.WindowData.Breakout.PropertyChanged -= this.Breakout_PropertyChanged;
            this.WindowData.NormalizeY.PropertyChanged -= this.NormalizeY_PropertyChanged;
            this.WindowData.UseLog.PropertyChanged -= this.UseLog_PropertyChanged;
            this.WindowData.ShowTarget.PropertyChanged -= this.ShowTarget_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
