namespace Cal.CalIO
{
    // The colour-difference formula a user picks for pass/fail and auto-calibration.
    public enum DeltaEFormulas
    {
        dE76_Lab,
        dE76_LUV,
        dE94,
        dE2000,
        dE_ICtCp,
        dEITP
    }
}
