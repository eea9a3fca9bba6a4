namespace Cal.CalIO
{
    // Nominal signal range: video (16-235) or full (0-255).
    public enum NominalRanges
    {
        Video,
        Full
    }
}
