namespace Cal.CalIO
{
    // The target EOTF of grayscale: plain power law, ITU-R BT.1886 (from measured min/max), or a user curve.
    // The values are passed to the display's and the colour engine's EOTF tables as numbers.
    public enum GammaFormulas
    {
        StdGamma = 0,
        BT1886_MINMAX = 1,
        BT1886_MINMAX_RATIO = 2,
        Custom = 3
    }
}
