namespace Cal.CalIO
{
    // The options as the IO layer sees them (commands set UI options by name).
    public interface IOptionsForIO : IOptions
    {
    }
}
