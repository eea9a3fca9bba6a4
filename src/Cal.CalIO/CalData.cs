using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    // All data sets of a context, the reference white and black the targets are scaled to, and their save form.
    public class CalData : INotifyPropertyChanged, IDisposable
    {
        public CalData(IOptions options)
        {
            Options = options;
            GrayScaleData = new GrayScaleDataSet(this);
            GamutData = new GamutDataSet(this);
            GamutSaturationData = new GamutSaturationDataSet(this);
            GamutLuminanceData = new GamutLuminanceRampsDataSet(this);
            CubeData = new CubeDataSet(this);
            ColorCheckerData = new ColorCheckerDataSet(this);
            UniformityData = new UniformityDataSet(this);
            HistoryData = new HistoryDataSet(this);
            SpectrumData = new SpectrumDataSet(this);
            CGTData = new CGTDataSet(this);
            foreach (var set in DataSets)
            {
                set.RebuildPoints();
            }
            Options.PropertyChanged += Options_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        // A measurement of any data set came in or was cleared.
        public event EventHandler ChildDataChanged;
        private (double, double, double) _Reference; // the reference white and black, and the gamut white, after the last reading

        // Whether the reading ChildDataChanged tells of moved the reference white or black, which every set's values are made
        // against, or the gamut white, which the saturation set's are made against too.
        public bool ReferenceMoved { get; private set; }

        public IOptions Options { get; private set; }
        public GrayScaleDataSet GrayScaleData { get; private set; }
        public GamutDataSet GamutData { get; private set; }
        public GamutSaturationDataSet GamutSaturationData { get; private set; }
        public GamutLuminanceRampsDataSet GamutLuminanceData { get; private set; }
        public CubeDataSet CubeData { get; private set; }
        public ColorCheckerDataSet ColorCheckerData { get; private set; }
        public UniformityDataSet UniformityData { get; private set; }
        public HistoryDataSet HistoryData { get; private set; }
        public SpectrumDataSet SpectrumData { get; private set; }
        public CGTDataSet CGTData { get; private set; }

        public IEnumerable<CalDataSet> DataSets
        {
            get
            {
                return new CalDataSet[] { GrayScaleData, GamutData, GamutSaturationData, GamutLuminanceData, CubeData, ColorCheckerData,
                    UniformityData, HistoryData, SpectrumData, CGTData };
            }
        }

        // The data set a run type reads into and shows; null for run types without data.
        public static CalDataSet GetDataSets(CalData data, RunType runType)
        {
            switch (runType)
            {
                case RunType.GRAYSCALE: return data.GrayScaleData;
                case RunType.LUMINANCE: return data.GamutLuminanceData;
                case RunType.GAMUT: return data.GamutData;
                case RunType.SATURATION: return data.GamutSaturationData;
                case RunType.CUBE: return data.CubeData;
                case RunType.COLORCHECKER: return data.ColorCheckerData;
                case RunType.HISTORY: return data.HistoryData;
                case RunType.UNIFORMITY: return data.UniformityData;
                case RunType.SPECTRUM: return data.SpectrumData;
                case RunType.CGT: return data.CGTData;
                default: return null;
            }
        }

        #region Reference white and black

        // Luminance the targets are scaled to: the measured white (grayscale 100 %, else gamut white at 100 %) when the
        // options say so and it is measured, else the options' white target.
        public double ReferenceWhiteY
        {
            get
            {
                if (Options.UseMeasuredWhite)
                {
                    var white = MeasuredAt(1d, GamutColor.White);
                    if (white != null && white.Y_Absolute > 0)
                    {
                        return white.Y_Absolute - Options.AmbientOffset_Y;
                    }
                }
                return Options.WhiteLevelTarget;
            }
        }

        // Black the gamma formula starts from: measured 0 % (grayscale, else gamut black) or the options' black target.
        public double ReferenceBlackY
        {
            get
            {
                if (Options.UseMeasuredBlack)
                {
                    var black = MeasuredAt(0d, GamutColor.Black);
                    if (black != null)
                    {
                        return Math.Max(0, black.Y_Absolute - Options.AmbientOffset_Y);
                    }
                }
                return Options.BlackLevelTarget;
            }
        }

        private MeasureDataPoint MeasuredAt(double stimulus, GamutColor gamutColor)
        {
            var gray = GrayScaleData.Measurements.FirstOrDefault(p => p.IsSet && Math.Abs(p.StimulusPercent - stimulus) < 1e-9);
            if (gray != null)
            {
                return gray;
            }
            var gamut = GamutData.GetSingleMeasure(gamutColor);
            return gamut != null && gamut.IsSet && Math.Abs(gamut.StimulusPercent - stimulus) < 1e-9 ? gamut : null;
        }

        #endregion

        public void ClearData()
        {
            foreach (var set in DataSets)
            {
                set.ClearData();
            }
        }

        // A set's measurement changed: the reference white/black may have moved, so every point is computed again.
        internal void InvalidatePoints()
        {
            foreach (var set in DataSets)
            {
                set.InvalidatePoints();
            }
        }

        internal void OnChildDataChanged(CalDataSet source)
        {
            var gamutWhite = GamutData.GetSingleMeasure(GamutColor.White);
            var reference = (ReferenceWhiteY, ReferenceBlackY, gamutWhite != null && gamutWhite.IsSet ? gamutWhite.MeasuredY : double.NaN);
            ReferenceMoved = !reference.Equals(_Reference);
            _Reference = reference;
            ChildDataChanged?.Invoke(source, EventArgs.Empty);
        }

        private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var set in DataSets)
            {
                set.OptionChanged(e.PropertyName);
                set.InvalidatePoints();
            }
            if (e.PropertyName == nameof(IOptions.GamutCoordinates) || e.PropertyName == nameof(IOptions.GammaController))
            {
                GamutData.OnTargetGamutChanged();
            }
        }

        #region Save, restore

        public XML_CalData GetSerializedData()
        {
            return new XML_CalData { DataSets = DataSets.Select(s => s.GetSerializedData()).Where(s => s.Points.Count > 0).ToList() };
        }

        public void RestoreSerializedData(XML_CalData data)
        {
            foreach (var saved in data.DataSets)
            {
                RunType runType;
                if (Enum.TryParse(saved.RunType, out runType))
                {
                    GetDataSets(this, runType)?.RestoreSerializedData(saved);
                }
            }
        }

        #endregion

        public void Dispose()
        {
            Options.PropertyChanged -= Options_PropertyChanged;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
