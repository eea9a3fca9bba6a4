using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The 3D LUT (cube) part of the AutoCal setup: which patch set or LUT size to calibrate with, the signal range, and
    /// whether to force the legacy (non-CGT) cube calibration.
    /// </summary>
    public class CubeAutoCalSettings : AutoCalSettingBase
    {
        private bool _ForceLegacy;
        private CalibrationRange _CurrentRange = CalibrationRange.FullRange;
        private CubeCalibrationTypes _CubeCalType = CubeCalibrationTypes.Hybrid_5;
        private string _CubeCalString;

        public CubeAutoCalSettings(DisplayHardwareResponse display)
        {
            IsValidHardware = display != null && display.Display != null;
            if (IsValidHardware)
            {
                _ForceLegacy = display.Display.CubeSetup_ForceLegacy;
            }
            _CubeCalString = _CubeCalType.ToString();
        }

        public bool ForceLegacy
        {
            get { return _ForceLegacy; }
            set { if (value != _ForceLegacy) { _ForceLegacy = value; OnPropertyChanged(nameof(ForceLegacy)); } }
        }

        public CalibrationRange CurrentRange
        {
            get { return _CurrentRange; }
            set { if (value != _CurrentRange) { _CurrentRange = value; OnPropertyChanged(nameof(CurrentRange)); } }
        }

        /// <summary>
        /// The kind of cube calibration; choosing one other than Custom also names its patch set (CubeCalString).
        /// </summary>
        public CubeCalibrationTypes CubeCalType
        {
            get { return _CubeCalType; }
            set
            {
                if (value != _CubeCalType)
                {
                    _CubeCalType = value;
                    if (value != CubeCalibrationTypes.Custom)
                    {
                        CubeCalString = value.ToString();
                    }
                    OnPropertyChanged(nameof(CubeCalType));
                }
            }
        }

        /// <summary>
        /// The patch set the CGT engine calibrates with (a CubeCalibrationTypes name or a custom patch set).
        /// </summary>
        public string CubeCalString
        {
            get { return _CubeCalString; }
            set { if (value != _CubeCalString) { _CubeCalString = value; OnPropertyChanged(nameof(CubeCalString)); } }
        }

        /// <summary>
        /// The legacy (non-CGT) cube calibration: measures the display and writes its 3D LUT toward the context's targets.
        /// </summary>
        public override ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {
            if (!CheckAutoCalLicense(theAppContext))
            {
                return null;
            }
            return new ContextIOCommand(new CubeLUT_AutoCal(IO_Context.DisplayResponse, IO_Context.Options), IO_Context);
        }
    }
}
