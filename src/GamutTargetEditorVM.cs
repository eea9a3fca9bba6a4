using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View-model of the gamut target editor: makes a custom gamut target from the display itself, by reading its
    /// white and primaries (and secondaries) in a private context and taking their chromaticities as the target.
    /// </summary>
    public class GamutTargetEditorVM : INotifyPropertyChanged, IDisposable
    {
        private ChildWindowBaseVM _ChildContext;
        private CalGamut _CurrentGamut;
        private EditorGamutRun _RunMode = EditorGamutRun.Basic_WRGB;
        private bool _Disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        public GamutTargetEditorVM(ChildWindowBaseVM childContext)
        {
            _ChildContext = childContext;
            CalAppContext appContext = childContext.TheAppContext;
            GamutContext = appContext.TheContextManager.GetNewContext(appContext.CurrentWorkflow.ColorspaceOptions.GetChildOptions("Gamut Target Editor",
                WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions));
            CalContext ioContext = appContext.CurrentIOContext;
            if (ioContext != null)
            {
                GamutContext.MeterResponse = ioContext.MeterResponse;
                GamutContext.SourceResponse = ioContext.SourceResponse;
                GamutContext.DisplayResponse = ioContext.DisplayResponse;
            }
        }

        /// <summary>
        /// The private context the display is read into.
        /// </summary>
        public CalContext GamutContext { get; private set; }

        /// <summary>
        /// A new gamut made here is temporary (not kept among the custom gamuts).
        /// </summary>
        public bool NewGamutIsTemp { get; set; }

        public EditorGamutRun RunMode
        {
            get { return _RunMode; }
            set { if (_RunMode != value) { _RunMode = value; OnPropertyChanged(nameof(RunMode)); } }
        }

        public CalGamut CurrentGamut
        {
            get { return _CurrentGamut; }
            private set { _CurrentGamut = value; OnPropertyChanged(nameof(CurrentGamut)); }
        }

        /// <summary>
        /// The grayscale level sets that hold both black and white (a ramp the gamma can be read on).
        /// </summary>
        public CalLevels[] BlackAndWhiteRamps
        {
            get
            {
                IOptions options = GamutContext.Options;
                int black = Utility.GetBitFromPercent(0, options.Is8Bit, options.IsVideoLevels);
                int white = Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);
                return options.AvailableGrayscaleLevels.Where(l => l.PatternMask[black] && l.PatternMask[white] && l.PatternMask.CountActiveBits() > 3).ToArray();
            }
        }

        /// <summary>
        /// Starts a new custom gamut read at 100% stimulus: the white and primaries, or with the secondaries as a cross check.
        /// </summary>
        public void SetupQuickGamut(bool addCrosshatch)
        {
            RunMode = addCrosshatch ? EditorGamutRun.Full_WRGBCMY : EditorGamutRun.Basic_WRGB;
            GamutContext.Options.GamutLevel = 100;
            CurrentGamut = new CalGamut("Custom " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), true, true, null, NewGamutIsTemp);
        }

        private GamutColor[] ColorsToRead()
        {
            switch (RunMode)
            {
                case EditorGamutRun.Full_WRGBCMY:
                    return new[] { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue, GamutColor.Cyan, GamutColor.Magenta, GamutColor.Yellow };
                case EditorGamutRun.Basic_WRGB:
                    return new[] { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue };
                default:
                    return new[] { (GamutColor)Enum.Parse(typeof(GamutColor), RunMode.ToString()) };
            }
        }

        /// <summary>
        /// Reads the grayscale ramp and the gamut colours, then sets the gamut's white and primaries from the readings.
        /// The handle is set when the reads are done.
        /// </summary>
        public WaitHandle ReadAllGamutData()
        {
            if (CurrentGamut == null)
            {
                SetupQuickGamut(false);
            }
            IOManager.Instance.EnqueueSyncCommand(new ContextIOCommand(new MeterCommand(RunType.ReadSeries, MeterCommandTypes.Grayscale), GamutContext));

            ContextIOCommand gamutRead = new ContextIOCommand(new MeterCommand(RunType.ReadSeries, ColorsToRead()) { ForceBlackAfterRead = true }, GamutContext, state => UpdateGamutFromReadings());
            IOManager.Instance.EnqueueSyncCommand(gamutRead);
            return gamutRead.WaitHandle;
        }

        private void UpdateGamutFromReadings()
        {
            CalDataSet gamutData = (CalDataSet)GamutContext.Data.GamutData;
            Func<GamutColor, MeasureDataPoint> reading = color => gamutData.Measurements.FirstOrDefault(p => (p as GamutMeasureDataPoint)?.Color == color);
            MeasureDataPoint white = reading(GamutColor.White);
            MeasureDataPoint red = reading(GamutColor.Red);
            MeasureDataPoint green = reading(GamutColor.Green);
            MeasureDataPoint blue = reading(GamutColor.Blue);
            if (white == null || red == null || green == null || blue == null) return;

            CalGamut gamut = CurrentGamut;
            gamut.White.x = white.x; gamut.White.y = white.y;
            gamut.Red.x = red.x; gamut.Red.y = red.y;
            gamut.Green.x = green.x; gamut.Green.y = green.y;
            gamut.Blue.x = blue.x; gamut.Blue.y = blue.y;
            gamut.CalculateYn = true;
            gamut.ProcessGamutUpdate();
            OnPropertyChanged(nameof(CurrentGamut));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            if (_Disposed) return;
            _Disposed = true;
            if (GamutContext != null)
            {
                _ChildContext.TheAppContext.TheContextManager.RemoveContext(GamutContext);
                GamutContext = null;
            }
            _ChildContext = null;
            PropertyChanged = null;
        }
    }
}
