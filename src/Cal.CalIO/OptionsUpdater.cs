namespace Cal.CalIO
{
    // Applied to a context's options before a command runs (e.g. the levels an auto-cal needs).
    public delegate void OptionsUpdater(IOptions options);
}
