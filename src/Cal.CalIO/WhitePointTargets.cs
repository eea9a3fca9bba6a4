namespace Cal.CalIO
{
    // Named white point targets of a gamut; Custom keeps the coordinates as entered.
    public enum WhitePointTargets
    {
        Custom,
        D50,
        D55,
        D65,
        D75,
        D93,
        DCI
    }
}
