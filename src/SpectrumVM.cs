/*
 * Supplies the chart series for the spectrum window. Each series is a SeriesBindingInfo that
 * points into the data set chosen by the current run type. Three lists are built. The targets are
 * the observer curve drawn as red, green and blue X/Y/Z lines. The measured list is the reading
 * intensity drawn as an area. The interactive list is the reading's X/Y/Z drawn as lines. Checkbox
 * change handlers, attached in the constructor, rebuild the list they affect, and DisposeManaged
 * detaches those handlers.
 */
using CheckBoxProp = CalMAN_Workflow.CheckBoxProperty;
using Cal.CalIO;
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CalMAN_Workflow
{
    public class SpectrumVM : BaseChartVM
    {
        /// <summary>
        /// WindowData access the Window properties
        /// </summary>
        public SpectrumWindow WindowData { get { return this.ChartWindow as SpectrumWindow; } }
        /// <summary>
        /// Starts as an empty list, so InteractiveBindings is never null before SetSPD runs.
        /// </summary>
        private List<SeriesBindingInfo> _InteractiveBindings = new List<SeriesBindingInfo>();

        public SpectrumVM(SpectrumWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // These handlers are attached before the first build, and DisposeManaged removes them
            // from the same checkbox properties.
            this.WindowData.ShowObserverCurve.PropertyChanged += ShowObserverCurve_PropertyChanged;
            this.WindowData.ShowSPD_XYZ.PropertyChanged += ShowSPD_XYZ_PropertyChanged;
            this.SetTargetsAndMeasured();
            this.SetSPD();
        }

        /// <summary>
        /// Only a change to EffectiveCheck rebuilds the SPD series. Other property notifications
        /// from the checkbox are ignored.
        /// </summary>
        private void ShowSPD_XYZ_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CheckBoxProp.EffectiveCheck)) { this.SetSPD(); }
        }
        /// <summary>
        /// Toggling the observer curve calls the base SetTargetsAndMeasured.
        /// </summary>
        private void ShowObserverCurve_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CheckBoxProp.EffectiveCheck)) { this.SetTargetsAndMeasured(); }
        }
        /// <summary>
        /// The x axis is a range axis, since x is a wavelength in nm rather than a category.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }
        /// <summary>
        /// When the observer curve is shown, three line series are bound to the same ObserverCurve
        /// path with "nm" as the x property. They differ only in the selected X, Y or Z value and
        /// in colour: red, green or blue. When it is hidden, TargetBindings is set to an empty
        /// list, not null.
        /// </summary>
        public override void SetTargets()
        {
            if (this.WindowData.ShowObserverCurve.EffectiveCheck)
            {
                string dataPath = this.GetSpectralDataPath(this.WindowData.RunTypeProp.CurrentRunType, SpectralDataType.ObserverCurve);
                List<SeriesBindingInfo> obsBindInfo = new List<SeriesBindingInfo>();
                obsBindInfo.Add(new SeriesBindingInfo(
                    this.ChildWindowContext,
                    dataPath,
                    "nm",
                    (SpectrumXYZ point) => point.X,
                    new UniformSeriesColor(System.Drawing.Color.Red))
                    { SeriesDisplayType = ChartStyle.LINE });
                obsBindInfo.Add(new SeriesBindingInfo(
                    this.ChildWindowContext,
                    dataPath,
                    "nm",
                    (SpectrumXYZ point) => point.Y,
                    new UniformSeriesColor(System.Drawing.Color.Green))
                    { SeriesDisplayType = ChartStyle.LINE });
                obsBindInfo.Add(new SeriesBindingInfo(
                    this.ChildWindowContext,
                    dataPath,
                    "nm",
                    (SpectrumXYZ point) => point.Z,
                    new UniformSeriesColor(System.Drawing.Color.Blue))
                    { SeriesDisplayType = ChartStyle.LINE });
                this.TargetBindings = obsBindInfo;
            }
            else
            {
                this.TargetBindings = new List<SeriesBindingInfo>();
            }
        }
        /// <summary>
        /// Always builds a new list, even an empty one when ShowSPD_XYZ is unchecked. Because the
        /// reference changes, InteractiveBindings raises its change notification on every call.
        /// </summary>
        protected void SetSPD()
        {
            List<SeriesBindingInfo> SPD_Binds = new List<SeriesBindingInfo>();
            string SPD_Path = this.GetSpectralDataPath(this.WindowData.RunTypeProp.CurrentRunType, SpectralDataType.Readings);
            // The name of SpectrumXYZ.NM is passed as the independent (x) path of each series.
            string dependentPath = nameof(SpectrumXYZ.NM);
            if (this.WindowData.ShowSPD_XYZ.EffectiveCheck)
            {
                    SPD_Binds.Add(new SeriesBindingInfo(
                        this.ChildWindowContext,
                        SPD_Path,
                        dependentPath,
                        (SpectrumXYZ point) => point.X,
                        new UniformSeriesColor(System.Drawing.Color.Red))
                        { SeriesDisplayType = ChartStyle.LINE });
                    SPD_Binds.Add(new SeriesBindingInfo(
                        this.ChildWindowContext,
                        SPD_Path,
                        dependentPath,
                        (SpectrumXYZ point) => point.Y,
                        new UniformSeriesColor(System.Drawing.Color.Green))
                        { SeriesDisplayType = ChartStyle.LINE });
                    SPD_Binds.Add(new SeriesBindingInfo(
                        this.ChildWindowContext,
                        SPD_Path,
                        dependentPath,
                        (SpectrumXYZ point) => point.Z,
                        new UniformSeriesColor(System.Drawing.Color.Blue))
                        { SeriesDisplayType = ChartStyle.LINE });
            }
            this.InteractiveBindings = SPD_Binds;
        }
        /// <summary>
        /// Builds one area series from the same Readings path. It plots each WaveLengthData's
        /// Intensity against the NM property, and passes null as the colour info.
        /// </summary>
        public override void SetMeasured()
        {
            List<SeriesBindingInfo> bindInfoMeasured = new List<SeriesBindingInfo>();
            string readingsPath = this.GetSpectralDataPath(this.WindowData.RunTypeProp.CurrentRunType, SpectralDataType.Readings);
            Expression<Func<WaveLengthData, double>> dependent = (point) => point.Intensity;
            string independentPath = nameof(SpectrumXYZ.NM);
            bindInfoMeasured.Add(new SeriesBindingInfo(
                this.ChildWindowContext,
                dataPath: readingsPath,
                dependentFunc: dependent,
                independentPath: independentPath,
                seriesColorInfo: null) { SeriesDisplayType = ChartStyle.AREA });
            this.MeasuredBindings = bindInfoMeasured;
        }

        #region Data Path Routines
        private enum SpectralDataType
        {
            Readings,
            ObserverCurve
        }
        /// <summary>
        /// Picks a data-set name from the run type, then appends the fixed path to either the chart
        /// readings or the observer curve. For example, HISTORY with ObserverCurve gives
        /// "ChildCalContext.Data.HistoryData.CurrentSingleMeasure.SpectralData.ObserverCurve".
        /// </summary>
        private string GetSpectralDataPath(RunType currentRunType, SpectralDataType type)
        {
            string pathBase;
            switch (currentRunType)
            {
                case RunType.COLOR_GAMUT_1DLUT:
                    pathBase = "GamutData";
                    break;
                case RunType.HISTORY:
                    pathBase = "HistoryData";
                    break;
                case RunType.COLOR_GAMUT_LUM_2DLUT:
                    pathBase = "GamutLuminanceData";
                    break;
                case RunType.COLOR_GAMUT_SAT_3DLUT:
                    pathBase = "GamutSaturationData";
                    break;
                case RunType.COLORCHECKER:
                    pathBase = "ColorCheckerData";
                    break;
                case RunType.COLOR_GAMMUT_TEST:
                    pathBase = "CGTData";
                    break;
                case RunType.SHOW_SPECTRUM:
                    pathBase = "SpectrumData";
                    break;
                // Run types not listed above also fall back to the gray-scale data set.
                case RunType.GRAY_SCALE:
                default:
                    pathBase = "GrayScaleData";
                    break;
            }

            // Any value other than ObserverCurve produces the ChartingReads path.
            switch (type)
            {
                case SpectralDataType.Readings:
                default:
                    return $"ChildCalContext.Data.{pathBase}.CurrentSingleMeasure.SpectralData.ChartingReads";
                case SpectralDataType.ObserverCurve:
                    return $"ChildCalContext.Data.{pathBase}.CurrentSingleMeasure.SpectralData.ObserverCurve";
            }
        }
        #endregion
        #region Bindings
        /// <summary>
        /// The setter compares references. Assigning the same list instance again raises no
        /// notification, even if its contents were changed.
        /// </summary>
        public List<SeriesBindingInfo> InteractiveBindings { get => _InteractiveBindings; set { if (this._InteractiveBindings != value) { this._InteractiveBindings = value; this.OnPropertyChanged(nameof(this.InteractiveBindings)); } } }
        #endregion
        /// <summary>
        /// Detaches the two checkbox handlers added in the constructor, then lets the base class
        /// clean up its own members.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.WindowData.ShowObserverCurve.PropertyChanged -= ShowObserverCurve_PropertyChanged;
            this.WindowData.ShowSPD_XYZ.PropertyChanged -= ShowSPD_XYZ_PropertyChanged;
            base.DisposeManaged();
        }

    }
}
