namespace Cal.CalIO
{
    // The colour patches of a gamut run; the value is the index of the colour's point in the gamut data set.
    public enum GamutColor
    {
        White,
        Red,
        Green,
        Blue,
        Cyan,
        Magenta,
        Yellow,
        Black
    }
}
