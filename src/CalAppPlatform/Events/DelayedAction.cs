using System;
using System.Threading;

namespace CalAppPlatform.Events
{
    // Runs an action after a delay on a pool thread; a zero delay runs it at once on the caller's thread.
    public static class DelayedAction
    {
        public static void Execute(Action action, TimeSpan delay)
        {
            if (action == null)
                return;
            if (delay <= TimeSpan.Zero)
            {
                Run(action);
                return;
            }
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                Run(action);
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
            }
        }
    }
}
