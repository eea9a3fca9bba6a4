namespace Cal.CalDB
{
    // The customer site where the display is.
    public interface IClientLocation
    {
        string Name { get; set; }
        string Email { get; set; }
        TemporaryAddress Address { get; }
    }
}
