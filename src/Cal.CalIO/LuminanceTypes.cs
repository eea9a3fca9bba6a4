namespace Cal.CalIO
{
    // Which luminance value a luminance adjustment or chart point works on.
    public enum LuminanceTypes
    {
        POINT_GAMMA,
        POINT_GAMMA_R,
        POINT_GAMMA_G,
        POINT_GAMMA_B,
        GreenLuminance,
        BlueLuminance
    }
}
