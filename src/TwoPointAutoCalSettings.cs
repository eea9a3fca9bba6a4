using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The two-point (cuts and gains) grayscale part of the AutoCal setup: the grayscale levels to balance and the
    /// dE to stop at.
    /// </summary>
    public class TwoPointAutoCalSettings : AutoCalSettingBase
    {
        private double _DeltaETarget = 0.5;

        public TwoPointAutoCalSettings(DisplayHardwareResponse display, IOptions options)
        {
            Options = options;
            IsValidHardware = display != null && display.SupportsGains;
            Levels = options.SelectedGrayscaleLevels;
        }

        public IOptions Options { get; private set; }
        public CalLevels Levels { get; set; }

        public double DeltaETarget
        {
            get { return _DeltaETarget; }
            set { if (value != _DeltaETarget) { _DeltaETarget = value; OnPropertyChanged(nameof(DeltaETarget)); } }
        }

        public override ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {
            return Generate2PointCommand(theAppContext, IO_Context, Levels, DeltaETarget, false);
        }

        /// <summary>
        /// The IO command that balances the display's cuts and gains over the levels until every level is within the dE.
        /// </summary>
        public static ICalCommand Generate2PointCommand(CalAppContext theAppContext, CalContext IO_Context, CalLevels levels, double deltaETarget, bool isUniformity)
        {
            if (!CheckAutoCalLicense(theAppContext))
            {
                return null;
            }

            CalDataSet dataSet = isUniformity ? (CalDataSet)IO_Context.Data.UniformityData : IO_Context.Data.GrayScaleData;
            TwoPointCal twoPointCmd = new TwoPointCal(IO_Context.DisplayResponse, dataSet, levels, IO_Context.Options, deltaETarget);
            if (levels != null)
            {
                twoPointCmd.OptionsUpdater = (options) =>
                {
                    options.SelectedGrayscaleLevels = levels;
                };
            }
            return new ContextIOCommand(twoPointCmd, IO_Context);
        }
    }
}
