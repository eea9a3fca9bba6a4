using System;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    // The queue side of a command: its order position, the wait handle, the error it ended with and the completion
    // callback, called once after the command ran (when it was dropped, only for a command that runs until stopped).
    public abstract class CalCommandBase : ICalCommand
    {
        readonly SendOrPostCallback callback;
        readonly object callbackState;
        int finished;

        protected CalCommandBase(SendOrPostCallback callback, object state)
        {
            this.callback = callback;
            callbackState = state;
            WaitHandle = new ManualResetEvent(false);
            IsLastCommand = CalCommandOrderPosition.Last;
        }

        public CalCommandOrderPosition IsLastCommand { get; set; }
        public ManualResetEvent WaitHandle { get; private set; }
        // The error the command ended with, if any.
        public Exception Error { get; private set; }

        public abstract bool IsFor(CalContext context);

        // The command's own work, on the IO thread.
        protected abstract void Execute();

        public void Run()
        {
            try
            {
                Execute();
            }
            catch (Exception e)
            {
                Error = e;
                AppLogger.WriteExceptionMessage(e);
                Errors code = e is HardwareException h ? h.Error : e is ArgumentException ? Errors.HW_TEST_INVALID_PARAMETER : Errors.HW_GENERAL_ERROR;
                DllMessages.ReportError(this, (int)code, e.Message);
            }
            finally
            {
                Finish(true);
            }
        }

        public virtual void Drop()
        {
            Finish(RunsUntilStopped);
        }

        // A command with no end of its own (a continuous read): its callback tells it ended, which a drop does too.
        protected virtual bool RunsUntilStopped { get { return false; } }

        void Finish(bool ran)
        {
            if (Interlocked.Exchange(ref finished, 1) == 1)
            {
                return;
            }
            if (ran && callback != null)
            {
                try
                {
                    callback(callbackState);
                }
                catch (Exception e)
                {
                    AppLogger.WriteExceptionMessage(e);
                }
            }
            WaitHandle.Set();
        }
    }
}
