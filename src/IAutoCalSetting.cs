/*
 * An auto-calibration setting that reports cancellation and hardware validity, and builds its
 * command from the app and IO contexts.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public interface IAutoCalSetting
    {
        bool IsCancled { get; set; }

        bool IsValidHardware { get; }

        ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context);
    }
}
