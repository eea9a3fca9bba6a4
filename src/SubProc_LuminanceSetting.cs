/*
 * Backs two auto-calibration settings objects, one for setting white luminance and one for
 * creating an ICC profile, and turns each into a command for the calibration context. Both raise
 * PropertyChanged only when a value really changes, report IsValidHardware from the display they
 * were built with, and wrap their command in a ContextIOCommand. The luminance settings hand their
 * target luminance and DeltaE target to the static GetLuminanceCommand. That method checks the
 * licence, makes sure the selected grayscale levels include white, picks a data set and builds a
 * LuminanceCal. The ICC settings pick a black-and-white ramp when the display supports ICC, and
 * their command writes the chosen version, type and ramp back into the options through an
 * OptionsUpdater.
 */
using System.Linq;
namespace CalMAN_Workflow
{
    using CalAppPlatform;
    using Cal.CalIO;
    using System;
    using System.Collections; 
    using System.ComponentModel;
    using System.Windows;

    public class LuminanceAutoCalSettings : INotifyPropertyChanged, IAutoCalSetting
    {

        /// <summary>
        /// INotifyPropertyChanged requirement 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public IOptions Options { get; private set;  }
        public DisplayHardwareResponse Display { get; private set; }

        // Default return should be false so if the user closes the dialog it defaults to false.
        private bool _IsCancled = true;
        /// <summary>
        /// Static, so TargetY and DeltaETarget are shared by every instance and keep their last set
        /// value when a new settings object is created.
        /// </summary>
        private static double _TargetY = 120;
        private static double _DeltaETarget = 0.5;


        /// <summary>
        /// Constructor for setting the display luminance
        /// </summary>
        /// <param name="display">The display being calibrated currently</param>
        public LuminanceAutoCalSettings(DisplayHardwareResponse display, IOptions options)
        {
            Display = display;
            Options = options;

            // If no available control has the display's luminance key, the match is null and
            // IsValidHardware becomes false.
            var matchingControl = display.AvailableControls.FirstOrDefault(control => control.Key == display.LuminanceKey);
            IsValidHardware = matchingControl != null;

            LuminanceKey = display.LuminanceKey;

            // When measured white is used, TargetY is left at its shared value: 120 at first,
            // otherwise whatever was set last.
            if(!Options.UseMeasuredWhite)
            {
                TargetY = options.WhiteLevelTarget;  
            }          
        }

        public bool IsCancled
        {
            get
            {
                return _IsCancled;
            }
            set
            {
                if (value != _IsCancled)
                {
                    _IsCancled = value;
                    OnPropertyChanged("IsCancled");
                }
            }
        }



        #region Member to support setting luminance level

        /// <summary>
        /// The target luminance for white
        /// </summary>
        public double TargetY
        {
            get
            {
                return _TargetY;
            }
            set
            {
                if (value != _TargetY)
                {
                    _TargetY = value;
                    OnPropertyChanged("TargetY");
                }
            }
        }

        #endregion

        #region Members to maintain a luminance controllable value
        private string _LuminanceKey;

        public string LuminanceKey
        {
            get { return _LuminanceKey; }
            set
            {
                if (value != _LuminanceKey)
                {
                    _LuminanceKey = value;
                    OnPropertyChanged("LuminanceKey");
                }
            }
        }

        #endregion




        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public bool IsValidHardware { get; private set; }

        public void CommitAutoCalSettings()
        {

        }

        #region Properties used for both Luminance and Unifomrity
        public double DeltaETarget
        {
            get
            {
                return _DeltaETarget;
            }
            set
            {
                if (value != _DeltaETarget)
                {
                    _DeltaETarget = value;
                    OnPropertyChanged("DeltaETarget");
                }
            }
        }
        #endregion



        public ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {
            // Luminance calibration always passes isUniformity false here, so it works on the
            // grayscale data set.
            return GetLuminanceCommand(theAppContext, IO_Context, TargetY, DeltaETarget, false);
        }

        public static ICalCommand GetLuminanceCommand(CalAppContext theAppContext, CalContext IO_Context, double targetY, double deltaETarget, bool isUniformity)
        {
            // When automated control is not licensed, the user is shown a message and null is
            // returned instead of a command.
            if (!theAppContext.LicensedFeatures.CurrentPermissions.Features.AutomatedControl)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_UNLICENSED_AUTOCAL"), "", System.Windows.Forms.MessageBoxIcon.Asterisk);
                return null;
            }

            // Builds a 256-bit mask with only the white level set; for example, a WhiteLevel of
            // 235 sets bit 235 alone. A WhiteLevel outside 0 to 255 makes the BitArray indexer
            // throw.
            BitArray whiteOnlyArray = new BitArray(256, false);

            whiteOnlyArray[IO_Context.Options.WhiteLevel] = true;
            var containsWhite = IO_Context.Options.SelectedGrayscaleLevels;

            // A selection that already includes white is kept. Otherwise the available level set
            // whose mask equals the white-only mask is used; if none matches, FirstOrDefault
            // yields null and null is stored as the selection.
            if (!containsWhite.PatternMask[IO_Context.Options.WhiteLevel])
            {
                containsWhite = IO_Context.Options.AvailableGrayscaleLevels.FirstOrDefault(
                    (levels) => Utility.CompareBitArrays(levels.PatternMask, whiteOnlyArray))
                    ;
            }

            IO_Context.Options.SelectedGrayscaleLevels = containsWhite;

            CalDataSet dataSet;
            // The flag picks UniformityData over GrayScaleData and is also passed on to
            // LuminanceCal.
            if (isUniformity)
            {
                dataSet = IO_Context.Data.UniformityData;
            }
            else
            {
                dataSet = IO_Context.Data.GrayScaleData;
            }

            LuminanceCal luminCalCmd = new LuminanceCal(IO_Context.DisplayResponse, dataSet, targetY, IO_Context.Options, deltaETarget, IO_Context.Options.UI_Options.DeltaEFormula, isUniformity);

            // The closure captures containsWhite, so the same white-containing level set is
            // written again into whatever options the command hands in.
            luminCalCmd.OptionsUpdater = (options) =>
            {
                options.SelectedGrayscaleLevels = containsWhite;
            };

            return new ContextIOCommand(luminCalCmd, IO_Context);
        }
    }
















    public class CreateICC_Settings : INotifyPropertyChanged, IAutoCalSetting
    {

        /// <summary>
        /// INotifyPropertyChanged requirement 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public IOptions Options { get; private set;  }
        public DisplayHardwareResponse Display { get; private set; }

        public bool IsValidHardware { get; private set; }

        // Default return should be false so if the user closes the dialog it defaults to false.
        private bool _IsCancled = true;
        /// <summary>
        /// Every ICC_Versions and ICC_Types value is listed, for the selectable choices exposed by
        /// ICC_VerAvailable and ICC_TypesAvailable.
        /// </summary>
        private Cal.CalIO.ICC_Versions[] _ICC_VerAvailable = (ICC_Versions[])Enum.GetValues(typeof(ICC_Versions));

        private Cal.CalIO.ICC_Types[] _ICC_TypesAvailable = (ICC_Types[])Enum.GetValues(typeof(ICC_Types));

        private Cal.CalIO.ICC_Versions _ICC_Ver = ICC_Versions.VERSION_2_1;

        private ICC_Types _ICC_Type;

        private CalLevels[] _BlackAndWhiteRamps;
        private CalLevels _CurrentLevel;

        private string _ICC_Desc;

        /// <summary>
        /// Derives the 0% and 100% code values for the current bit depth and video-level setting.
        /// It keeps only ramps whose mask holds both values and more than 3 active bits, and throws
        /// when none qualify.
        /// </summary>
        private void DoUpdateGrayscaleLevels()
        {
            int blackLevel = Utility.GetBitFromPercent(0, Options.Is8Bit, Options.IsVideoLevels);
            int whiteLevel = Utility.GetBitFromPercent(100, Options.Is8Bit, Options.IsVideoLevels);

            BlackAndWhiteRamps = Options.AvailableGrayscaleLevels
                .Where((level) => level.PatternMask[blackLevel] && level.PatternMask[whiteLevel] &&
                level.PatternMask.CountActiveBits() > 3)
                .ToArray();

            if (BlackAndWhiteRamps.Length == 0)
            {
                throw new ArgumentException("No grayscale ramps available");
            }

            // Prefers the first ramp with more than 20 points. If there is none, or it has more
            // than 25, it falls back to the last ramp with more than 10 points, and failing that
            // to the first ramp. Example with counts 5, 33, 11: 33 is found first but exceeds 25,
            // so the ramp with 11 is chosen. With counts 4, 6, the ramp with 4 is chosen.
            CurrentLevel = BlackAndWhiteRamps.FirstOrDefault(
                (level) => level.PatternMask.CountActiveBits() > 20
                );

            if (CurrentLevel == null || CurrentLevel.PatternMask.CountActiveBits() > 25)
            {
                CurrentLevel = BlackAndWhiteRamps.LastOrDefault(
                    (level) => level.PatternMask.CountActiveBits() > 10
                    );
            }

            if (CurrentLevel == null)
            {
                CurrentLevel = BlackAndWhiteRamps.First();
            }
        }

        /// <summary>
        /// Constructor for creating an ICC profile
        /// </summary>
        /// <param name="display">The display being calibrated currently</param>
        public CreateICC_Settings(DisplayHardwareResponse display, IOptions currentOptions, IAppAction action)
        {
            Display = display;
            Options = currentOptions;

            // The defaults come from the UI options, so the 2.1 version set in the field
            // initializer is replaced here.
            ICC_Ver = Options.UI_Options.ICC_Version;
            ICC_Type = Options.UI_Options.ICC_Type;

            // At least three parameters are required, though only the first two are read. A first
            // parameter of "true" in any case forces a MATRIX profile. An empty second parameter
            // yields a description built from gamut name, gamma formula and gamma. With fewer
            // parameters ICC_Desc stays null.
            if (action.Parameters.Length > 2)
            {
                if (action.Parameters[0].ToUpper() == "TRUE")
                {
                    ICC_Type = ICC_Types.MATRIX;
                }
                ICC_Desc = action.Parameters[1].Length > 0 ? action.Parameters[1] : $"{Options.GamutCoordinates.GamutName}, {Options.GammaFormula}, {Options.Gamma} (Calibrated)";
            }
            // Ramp selection runs only for ICC-capable displays. On those, the constructor throws
            // when no suitable grayscale ramp exists.
            if (Display.HasICC)
            {
                IsValidHardware = true;
                DoUpdateGrayscaleLevels();
            }
            else
            {
                IsValidHardware = false;
            }
        }

        public bool IsCancled
        {
            get
            {
                return _IsCancled;
            }
            set
            {
                if (value != _IsCancled)
                {
                    _IsCancled = value;
                    OnPropertyChanged("IsCancled");
                }
            }
        }



        #region Members relevant to ICC device link

        public CalLevels[] BlackAndWhiteRamps
        {
            get
            {
                return _BlackAndWhiteRamps;
            }

            private set
            {
                // Arrays are compared by reference, so only assigning a different array raises the
                // notification.
                if (_BlackAndWhiteRamps != value)
                {
                    _BlackAndWhiteRamps = value;
                    OnPropertyChanged("BlackAndWhiteRamps");
                }
            }
        }

        public CalLevels CurrentLevel
        {
            get
            {
                return _CurrentLevel;
            }
            set
            {
                if (value != _CurrentLevel)
                {
                    _CurrentLevel = value;
                    OnPropertyChanged("CurrentLevel");
                }
            }
        }

        #endregion

        #region Members relevant to ICC profile vesion and type
        public Cal.CalIO.ICC_Versions[] ICC_VerAvailable
        {
            get { return _ICC_VerAvailable; }
        }

        public Cal.CalIO.ICC_Versions ICC_Ver
        {
            get
            {
                return _ICC_Ver;

            }
            set
            {
                if (_ICC_Ver != value)
                {
                    _ICC_Ver = value;
                    OnPropertyChanged("ICC_Ver");
                }
            }
        }
        public Cal.CalIO.ICC_Types[] ICC_TypesAvailable
        {
            get { return _ICC_TypesAvailable; }
        }


        public Cal.CalIO.ICC_Types ICC_Type
        {
            get
            {
                return _ICC_Type;
            }
            set
            {
                if (value != _ICC_Type)
                {
                    _ICC_Type = value;
                    OnPropertyChanged("ICC_Type");
                }
            }
        }

        public string ICC_Desc
        {
            get
            {
                return _ICC_Desc;
            }
            set
            {
                if (value != _ICC_Desc)
                {
                    _ICC_Desc = value;
                    OnPropertyChanged("ICC_Desc");
                }
            }
        }
        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void CommitAutoCalSettings()
        {

        }

        public ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {

            // The command is created with the version in the context's UI options at call time.
            // ICC_Ver reaches the options only later, through the OptionsUpdater.
            var currentIccVersion = IO_Context.Options.UI_Options.ICC_Version;
            // No command is built unless gamut level 100 is available; otherwise null is returned.
            if (IO_Context.Options.AvailableGamutLevels.Contains(100))
            {
                CreateICC_Command iccProfileCmd = new CreateICC_Command((int)currentIccVersion);
                iccProfileCmd.Description = ICC_Desc;

                // The updater writes through this object's Options rather than its options
                // argument. For a TABLE profile it also selects the chosen ramp and sets the gamut
                // level to 100.
                iccProfileCmd.OptionsUpdater = (options) =>
                {
                    Options.UI_Options.ICC_Version = ICC_Ver;
                    Options.UI_Options.ICC_Type = ICC_Type;
                    if (Options.UI_Options.ICC_Type == ICC_Types.TABLE)
                    {
                        Options.SelectedGrayscaleLevels = CurrentLevel;
                        Options.GamutLevel = 100;
                    }
                };
                return new ContextIOCommand(iccProfileCmd, IO_Context);
            }
            return null;
        }
    }
}
