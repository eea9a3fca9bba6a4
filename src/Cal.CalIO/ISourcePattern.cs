namespace Cal.CalIO
{
    // A pattern a source can show. MetaCommand names special kinds (BRIGHTNESS, GRADIENT, X_USER..., CCRA_...); empty for plain RGB.
    public interface ISourcePattern
    {
        string MetaCommand { get; }
        string Description { get; }
    }
}
