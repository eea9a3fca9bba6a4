/*
 * Selects which hardware flyout to show: meter, meter calibration, source, display, DDC.
 */
namespace CalMAN_Workflow
{
    public enum HardwareFlyoutType
    {
        Meter,
        MeterCal,
        Source,
        Display,
        DDC
    }
}
