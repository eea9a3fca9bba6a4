namespace Cal.CalDB
{
    // The customer the calibration is for.
    public interface IClient
    {
        string Name { get; set; }
        string Email { get; set; }
        TemporaryAddress Address { get; }
    }
}
