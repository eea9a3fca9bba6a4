namespace Cal.CalIO
{
    // Connection state of a meter, source or display.
    public enum HardwareConnectionStatus
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
        ERROR,
        Connected = CONNECTED,
        Disconnected = DISCONNECTED
    }

    // How a device is reached.
    public enum ConnectionMethod
    {
        COM,
        USB,
        IP,
        HDMI,
        Simulated
    }

    // Meter synchronisation to the display refresh.
    public enum MeterSyncModes
    {
        NONE,
        AUTO,
        CRT,
        MANUAL
    }

    // Meter mode values (display technologies a meter corrects for).
    public enum ModeValues
    {
        LCD_CCFL,
        LCD_LED,
        OLED,
        PLASMA,
        CRT,
        FRONT_PROJECTOR_OFF,
        FRONT_PROJECTOR_ON
    }

    // HDR metadata (InfoFrame) the pattern source sends with its patterns.
    public enum HDRMetadataModes
    {
        Off,
        HDR10,
        HLG,
        DolbyVision
    }

    // How a pattern is shown.
    public enum PatternShowTypes
    {
        FULL,
        HIGHLIGHT,
        Replace,
        Clear_SkipPatterns,
        NoLimit,
        KeepShowing
    }

    // Relative cursor moves.
    public enum PatternCursorMoveType
    {
        First,
        Last,
        Next,
        Previous
    }

    // Whether a queued command ends an IO sequence.
    public enum CalCommandOrderPosition
    {
        Last,
        Not_Last
    }

    // Kinds of display controls.
    public enum DisplayControlTypes
    {
        Invalid,
        ListControl,
        Invoke,
        PercentageControl,
        TriggerControl,
        VectorNumber,
        BoolControl,
        TextControl
    }

    // Colour volume read plans.
    public enum ColorVolReadType
    {
        CUBE_SHELL,
        RAMPS,
        FILE
    }

    // ICC profile versions and kinds.
    public enum ICC_Versions
    {
        VERSION_2_1 = 2,
        VERSION_4_3 = 4
    }

    public enum ICC_Types
    {
        MATRIX,
        TABLE
    }

    // Kind of device a driver finds.
    public enum DeviceKind
    {
        Meter,
        Source,
        Display
    }
}
