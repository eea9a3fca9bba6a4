using System.ComponentModel;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The multi-point grayscale part of the AutoCal setup: every point of the display's grayscale 1D LUT is balanced to
    /// the target white and gamma.
    /// </summary>
    public class GrayscaleAutoCalSettings : INotifyPropertyChanged, IAutoCalSetting
    {
        private bool _IsCancled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public GrayscaleAutoCalSettings(DisplayHardwareResponse display)
        {
            IsValidHardware = display != null && display.ActiveGrayscaleLUT != null && display.ActiveGrayscaleLUT.LUT.Count > 1;
        }

        public bool IsValidHardware { get; private set; }

        public bool IsCancled
        {
            get { return _IsCancled; }
            set { if (value != _IsCancled) { _IsCancled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCancled))); } }
        }

        public ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {
            if (!theAppContext.LicensedFeatures.CurrentPermissions.Features.AutomatedControl)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_UNLICENSED_AUTOCAL"), "", System.Windows.Forms.MessageBoxIcon.Asterisk);
                return null;
            }
            return new ContextIOCommand(new GrayscaleLUT_AutoCal(IO_Context.DisplayResponse, IO_Context.Data.GrayScaleData, IO_Context.Options), IO_Context);
        }
    }
}
