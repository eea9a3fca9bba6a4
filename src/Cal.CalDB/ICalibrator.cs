namespace Cal.CalDB
{
    // The person doing the calibration.
    public interface ICalibrator
    {
        string Name { get; set; }
        string Email { get; set; }
        TemporaryAddress Address { get; }
    }
}
