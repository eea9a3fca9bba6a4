using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The multi-point grayscale part of the AutoCal setup: every point of the display's grayscale 1D LUT is balanced to
    /// the target white and gamma.
    /// </summary>
    public class GrayscaleAutoCalSettings : AutoCalSettingBase
    {
        public GrayscaleAutoCalSettings(DisplayHardwareResponse display)
        {
            IsValidHardware = display != null && display.ActiveGrayscaleLUT != null && display.ActiveGrayscaleLUT.LUT.Count > 1;
        }

        public override ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {
            if (!CheckAutoCalLicense(theAppContext))
            {
                return null;
            }
            return new ContextIOCommand(new GrayscaleLUT_AutoCal(IO_Context.DisplayResponse, IO_Context.Data.GrayScaleData, IO_Context.Options), IO_Context);
        }
    }
}
