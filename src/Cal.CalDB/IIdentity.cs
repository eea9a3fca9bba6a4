namespace Cal.CalDB
{
    // The workstation owner's identity (the company doing the calibrations).
    public interface IIdentity
    {
        string Name { get; set; }
        string Email { get; set; }
        TemporaryAddress Address { get; }
    }
}
