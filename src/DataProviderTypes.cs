/*
 * Names the providers of report data: one per measurement run type, then providers for hardware
 * connections, options, preferences, people and places, calibration records, licensing, date and
 * time, users and alignment points.
 */
namespace CalMAN_Workflow
{
    public enum DataProviderTypes
    {
        // run types
        GS,
        GAMUT,
        GamutLuminanceRamps,
        GamutSaturationRamps,
        Cube,
        ColorChecker,
        Uniformity,
        History,
        CGT,

        //other
        HARDWARE_CONNECTIONS,
        METER,
        SOURCE,
        DISPLAY,
        OPTION,
        APP_PREFRENCES,
        COMPANY,
        CALIBRATOR,
        CUSTOMER,
        CLIENT_LOCATION,
        WORKSTATION,
        RECORD_DISPLAY,
        CalibrationRecord,
        CalibratedControlsData,
        LICENSING,
        DATETIME,
        USER,
        AlignmentPoints
    }
}
