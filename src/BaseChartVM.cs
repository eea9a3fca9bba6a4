using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Base of every chart view-model: holds the target and measured series bindings and trend lines the chart view
    /// draws, the axis types, and rebuilds the series when the window's sub type, run type, single point, chart style
    /// or data source changes.
    /// </summary>
    public abstract class BaseChartVM : SimpleDependencyObject
    {
        private List<SeriesBindingInfo> _TargetBindings = new List<SeriesBindingInfo>();
        private List<SeriesBindingInfo> _MeasuredBindings = new List<SeriesBindingInfo>();
        private List<TrendLineInfo> _TrendLines = new List<TrendLineInfo>();
        private AxisType _YAxisType = AxisType.Range;
        private bool _UseLogAxis;

        public event EventHandler ClearAllOldSeriesRequest;

        public BaseChartVM(IBaseChartWindow chartWindow, ChildWindowBaseVM windowContext)
        {
            ChartWindow = chartWindow;
            ChildWindowContext = windowContext;

            ChartWindow.SubTypeProps.PropertyChanged += SubTypeProps_PropertyChanged;
            ChartWindow.RunTypeProp.PropertyChanged += WindowSetting_PropertyChanged;
            ChartWindow.SinglePoint.PropertyChanged += WindowSetting_PropertyChanged;
            if (ChartWindow is IHasChartStyle styled)
            {
                styled.ChartStyleProp.PropertyChanged += WindowSetting_PropertyChanged;
            }
            ChildWindowContext.PropertyChanged += ChildWindowContext_PropertyChanged;
        }

        #region Window and context
        public IBaseChartWindow ChartWindow { get; private set; }

        public ChildWindowBaseVM ChildWindowContext { get; private set; }

        protected virtual void SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSubType")
            {
                SetTargetsAndMeasured();
            }
        }

        private void WindowSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType" || e.PropertyName == "EffectiveCheck" || e.PropertyName == "SelectedChartStyle")
            {
                SetTargetsAndMeasured();
            }
        }

        private void ChildWindowContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChildCalContext" || e.PropertyName == "SelectedContexts")
            {
                SetTargetsAndMeasured();
            }
        }
        #endregion

        #region Series
        public List<SeriesBindingInfo> TargetBindings
        {
            get { return _TargetBindings; }
            set
            {
                if (_TargetBindings != value)
                {
                    _TargetBindings = value ?? new List<SeriesBindingInfo>();
                    OnPropertyChanged("TargetBindings");
                }
            }
        }

        public List<SeriesBindingInfo> MeasuredBindings
        {
            get { return _MeasuredBindings; }
            set
            {
                if (_MeasuredBindings != value)
                {
                    _MeasuredBindings = value ?? new List<SeriesBindingInfo>();
                    OnPropertyChanged("MeasuredBindings");
                }
            }
        }

        public List<TrendLineInfo> TrendLines
        {
            get { return _TrendLines; }
            set
            {
                if (_TrendLines != value)
                {
                    _TrendLines = value ?? new List<TrendLineInfo>();
                    OnPropertyChanged("TrendLines");
                }
            }
        }

        public abstract void SetTargets();

        public abstract void SetMeasured();

        /// <summary>
        /// Drops the drawn series and rebuilds targets and measurements.
        /// </summary>
        public void SetTargetsAndMeasured()
        {
            ClearAllOldSeriesRequest?.Invoke(this, EventArgs.Empty);
            SetTargets();
            SetMeasured();
            OnPropertyChanged("XAxisType");
            OnPropertyChanged("IsHorizontal");
        }
        #endregion

        #region Axes
        protected abstract AxisType GetXAxisType();

        public AxisType XAxisType
        {
            get { return GetXAxisType(); }
        }

        public AxisType YAxisType
        {
            get { return _YAxisType; }
            set
            {
                if (_YAxisType != value)
                {
                    _YAxisType = value;
                    OnPropertyChanged("YAxisType");
                }
            }
        }

        public bool UseLogAxis
        {
            get { return _UseLogAxis; }
            set
            {
                if (_UseLogAxis != value)
                {
                    _UseLogAxis = value;
                    OnPropertyChanged("UseLogAxis");
                }
            }
        }

        /// <summary>
        /// A BAR chart draws its bars horizontally; every other style is vertical.
        /// </summary>
        public bool IsHorizontal
        {
            get { return (ChartWindow as IHasChartStyle)?.ChartStyleProp.SelectedChartStyle == ChartStyle.BAR; }
        }
        #endregion

        #region Data paths
        /// <summary>
        /// The data set property of CalData that holds the window's current run type (as BaseChartWindow.InitDataSet).
        /// </summary>
        protected string GetRunTypeDataSetName()
        {
            switch (ChartWindow.RunTypeProp.CurrentRunType)
            {
                case RunType.GAMUT: return "GamutData";
                case RunType.GAMUT_SAT: return "GamutSaturationData";
                case RunType.GAMUT_LUM: return "GamutLuminanceData";
                case RunType.CUBE: return "CubeData";
                case RunType.COLOR_CHECKER: return "ColorCheckerData";
                case RunType.UNIFORMITY: return "UniformityData";
                case RunType.HISTORY: return "HistoryData";
                case RunType.SPECTRUM: return "SpectrumData";
                case RunType.CGT_COLOR_CHECKER: return "CGTData";
                default: return "GrayScaleData";
            }
        }

        /// <summary>
        /// Path, from the window context, of the points to chart: the data set's current single measurement
        /// (as a one-point collection) or all its measurements.
        /// </summary>
        public string GetRunTypeDataPath(bool isSinglePoint)
        {
            return GetRunTypeDataPath("ChildCalContext", isSinglePoint);
        }

        private string GetRunTypeDataPath(string contextPath, bool isSinglePoint)
        {
            return $"{contextPath}.Data.{GetRunTypeDataSetName()}.{(isSinglePoint ? "CurrentSingleMeasureCollection" : "Measurements")}";
        }

        public List<SeriesBindingInfo> GetSeriesByRunType(ChildWindowBaseVM windowContext, string independentPath, Expression<Func<MeasureDataPoint, double>> dependentFunc,
            bool isSinglePoint, ISeriesColorBindInfo colorInfo = null, ChartStyle style = ChartStyle.LINE, bool showOtherSources = true)
        {
            return BuildSeries(windowContext, isSinglePoint, colorInfo, showOtherSources,
                (path, color) => new SeriesBindingInfo(windowContext, path, independentPath, dependentFunc, color) { SeriesDisplayType = style });
        }

        public List<SeriesBindingInfo> GetSeriesByRunType(ChildWindowBaseVM windowContext, string independentPath, Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc,
            bool isSinglePoint, ISeriesColorBindInfo colorInfo = null, ChartStyle style = ChartStyle.LINE, bool showOtherSources = true)
        {
            return BuildSeries(windowContext, isSinglePoint, colorInfo, showOtherSources,
                (path, color) => new SeriesBindingInfo(windowContext, path, independentPath, dependentFunc, color) { SeriesDisplayType = style });
        }

        /// <summary>
        /// One series for the window's context; when the data source selects several contexts (and showOtherSources),
        /// one more series per other selected context, each in its own legend colour.
        /// </summary>
        private List<SeriesBindingInfo> BuildSeries(ChildWindowBaseVM windowContext, bool isSinglePoint, ISeriesColorBindInfo colorInfo, bool showOtherSources,
            Func<string, ISeriesColorBindInfo, SeriesBindingInfo> create)
        {
            var series = new List<SeriesBindingInfo>();
            if (windowContext == null || windowContext.ChildCalContext == null)
            {
                return series;
            }
            series.Add(create(GetRunTypeDataPath(isSinglePoint), colorInfo ?? new SeriesColorByMeasuredPointColor(System.Drawing.Color.LightGray)));

            var selected = windowContext.SelectedContexts;
            if (showOtherSources && selected != null && selected.Count > 1)
            {
                for (int i = 0; i < selected.Count; i++)
                {
                    if (selected[i] != null && selected[i] != windowContext.ChildCalContext)
                    {
                        series.Add(create(GetRunTypeDataPath($"SelectedContexts[{i}]", isSinglePoint), new UniformSeriesColor(DataHistoryLegendColors.GetNextColor())));
                    }
                }
            }
            return series;
        }
        #endregion

        #region Min/Max
        public bool GetTargetMinMax_(out double min, out double max)
        {
            return GetMinMax(TargetBindings, out min, out max, false);
        }

        public bool GetMeasuredMinMax_(out double min, out double max, bool useOnlyMeasured)
        {
            return GetMinMax(MeasuredBindings, out min, out max, useOnlyMeasured);
        }

        /// <summary>
        /// Smallest and largest dependent value over the measured and target series (double.MaxValue/MinValue when none).
        /// </summary>
        public bool GetDependentMinMax(out double min, out double max, bool useOnlyMeasured)
        {
            bool found = GetMeasuredMinMax_(out min, out max, useOnlyMeasured);
            if (GetTargetMinMax_(out double tMin, out double tMax))
            {
                min = Math.Min(min, tMin);
                max = Math.Max(max, tMax);
                found = true;
            }
            return found;
        }

        private static bool GetMinMax(List<SeriesBindingInfo> bindings, out double min, out double max, bool useOnlyMeasured)
        {
            min = double.MaxValue;
            max = double.MinValue;
            bool found = false;
            foreach (var binding in bindings ?? new List<SeriesBindingInfo>())
            {
                double sMin, sMax;
                try
                {
                    if (!binding.GetMinMax_(out sMin, out sMax, useOnlyMeasured))
                    {
                        continue;
                    }
                }
                catch (Exception)
                {
                    // the series' path does not resolve now (no data set yet): it adds nothing to the range
                    continue;
                }
                min = Math.Min(min, sMin);
                max = Math.Max(max, sMax);
                found = true;
            }
            return found;
        }
        #endregion

        protected override void DisposeManaged()
        {
            if (ChartWindow != null)
            {
                ChartWindow.SubTypeProps.PropertyChanged -= SubTypeProps_PropertyChanged;
                ChartWindow.RunTypeProp.PropertyChanged -= WindowSetting_PropertyChanged;
                ChartWindow.SinglePoint.PropertyChanged -= WindowSetting_PropertyChanged;
                if (ChartWindow is IHasChartStyle styled)
                {
                    styled.ChartStyleProp.PropertyChanged -= WindowSetting_PropertyChanged;
                }
            }
            if (ChildWindowContext != null)
            {
                ChildWindowContext.PropertyChanged -= ChildWindowContext_PropertyChanged;
            }
            ClearAllOldSeriesRequest = null;
            ChartWindow = null;
            ChildWindowContext = null;
            base.DisposeManaged();
        }
    }
}
