/*
 * A parsed action command that also carries its container, its application and IO contexts, an
 * async flag, completion callbacks, validation and its source text.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public interface IAppAction : IAppActionCommand
    {
        AppActionContainer Container { get; }
        CalAppContext CurrentAppContext { get; }
        Cal.CalIO.CalContext IO_Context { get; }
        bool Async { get; }

        System.Threading.SendOrPostCallback CompletedCallback { get; }

        System.Threading.SendOrPostCallback CopyAndClearCallback();

        bool Validate();

        string OriginalString { get; }
    }
}
