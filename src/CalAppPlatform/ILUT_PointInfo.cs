namespace CalAppPlatform
{
    // Range and step of one adjustable LUT point of a display.
    public interface ILUT_PointInfo
    {
        double Max { get; }
        double Min { get; }
        double Default { get; }
        double StepSize { get; }
    }
}
