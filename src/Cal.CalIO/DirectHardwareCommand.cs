using System;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    // A display command queued without a context (resets, firmware, LUT commits).
    public class DirectHardwareCommand : ICalCommand
    {
        readonly SendOrPostCallback callback;
        readonly object callbackState;
        int finished;

        public DirectHardwareCommand(DisplayHardwareCommand command)
            : this(command, null, null)
        {
        }

        public DirectHardwareCommand(DisplayHardwareCommand command, SendOrPostCallback callback, object state)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            Command = command;
            this.callback = callback;
            callbackState = state;
            WaitHandle = new ManualResetEvent(false);
            IsLastCommand = CalCommandOrderPosition.Last;
        }

        public DisplayHardwareCommand Command { get; private set; }
        public CalCommandOrderPosition IsLastCommand { get; set; }
        public ManualResetEvent WaitHandle { get; private set; }
        public bool Succeeded { get; private set; }
        public Exception Error { get; private set; }

        public bool IsFor(CalContext context)
        {
            return context != null && context.DisplayResponse == Command.Response;
        }

        public void Run()
        {
            try
            {
                Succeeded = Command.Execute();
            }
            catch (Exception e)
            {
                Error = e;
                AppLogger.WriteExceptionMessage(e);
            }
            finally
            {
                Finish(true);
            }
        }

        public void Drop()
        {
            Finish(false);
        }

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
