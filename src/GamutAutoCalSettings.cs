using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The gamut part of the AutoCal setup: the display's colour management (CMS) brings its primaries and secondaries to
    /// the target colour space.
    /// </summary>
    public class GamutAutoCalSettings : AutoCalSettingBase
    {
        public GamutAutoCalSettings(DisplayHardwareResponse display)
        {
            IsValidHardware = display != null && display.CMS != null && display.CMS.CMS_Type == CMS_ControlTypes.CmsHSL;
        }

        public override ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {
            if (!CheckAutoCalLicense(theAppContext))
            {
                return null;
            }
            return new ContextIOCommand(new CMS_AutoCal(IO_Context.DisplayResponse, IO_Context.Data.GamutData, IO_Context.Options), IO_Context);
        }
    }
}
