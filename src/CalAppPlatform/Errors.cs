namespace CalAppPlatform
{
    // Error codes the hardware layer reports through DllMessages; codes from 1000 up are warnings.
    public enum Errors
    {
        NO_ERROR = 0,
        HW_NO_METER_CONNECTED = 1,
        HW_CANT_DETECT_DEVICE = 2,
        HW_PATTERN_GEN_NOT_FOUND = 3,
        HW_PATTERN_GEN_LOAD_FIRMWARE = 4,
        HW_INCORRECT_BITDEPTH = 10,
        HW_INCORRECT_SIGNALMODE = 11,
        HW_INCORRECT_COLORSPACE = 12,
        HW_INCORRECT_DEVICETYPE = 13,
        HW_PIC_CONTROL_NAME_ERROR = 14,
        HW_PIC_CONTROL_RANGE_ERROR = 15,
        HW_TEST_INVALID_PARAMETER = 17,
        HW_GENERAL_ERROR = 99
    }
}
