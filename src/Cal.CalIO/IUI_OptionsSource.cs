namespace Cal.CalIO
{
    // Application-wide preferences the data and chart code read (set once by the application as BaseOptions.UI_OptionsSource).
    public interface IUI_OptionsSource
    {
        CalMAN_Workflow.ChartSubType ChartDeltaESubTypeDefault { get; }
        bool ClearDataOnSeries { get; }
    }
}
