using System.Threading;

namespace Cal.CalIO
{
    // An item of the IO queue. WaitHandle is set when it has run (or was dropped by a cancel).
    public interface ICalCommand
    {
        CalCommandOrderPosition IsLastCommand { get; set; }
        ManualResetEvent WaitHandle { get; }

        // Whether the command works for the context (cancel drops it then).
        bool IsFor(CalContext context);
        // Runs the command on the IO thread (or the async caller's thread).
        void Run();
        // Marks the command as dropped before it ran.
        void Drop();
    }
}
