namespace Cal.CalIO
{
    // What a meter command reads.
    public enum MeterCommandTypes
    {
        NONE,
        // Every point of the run's data set (a series).
        READDATA,
        // One point (the given position, else the cursor).
        READSINGLE,
        // The cursor's point again and again until cancelled.
        READSINGLE_CONT,
        // Subsets of a series by pattern colour (black included).
        READPRIMARIESONLY,
        READSECONDARIESONLY,
        READONLYRGB,
        READONLYWRGB,
        READCMYONLY,
        READWCMYONLY,
        // Ambient light at the meter.
        READAMBIENT,
        READAMBIENT_YONLY,
        ReadNativeWhitepoint,
        ReadUniformityQuadrant,
        // 100 % white, stored at the grayscale white point.
        READWHITE,
        GrayScaleAnchorSearch,
        AnchorSearch,
        GrayScalePeakSearch,
        PeakSearch,
        // Shows a gamut colour at 100 % and reads it into the gamut set (meter profiling).
        Prepare,
        // A grayscale pattern at a code value (the command's position) into the grayscale set.
        Grayscale,
        None = NONE
    }
}
