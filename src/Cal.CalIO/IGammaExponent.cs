namespace Cal.CalIO
{
    // A gamma formula driven by one exponent.
    public interface IGammaExponent : IGammaFormula
    {
        double Gamma { get; set; }
    }
}
