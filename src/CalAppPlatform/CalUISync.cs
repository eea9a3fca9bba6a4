using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace CalAppPlatform
{
    // Runs work on the UI thread: through the synchronization context captured by Capture() at start (the WinForms one),
    // inline when none was captured or when already on that thread.
    public class CalUISync
    {
        public static CalUISync Instance { get; } = new CalUISync();

        private SynchronizationContext uiContext;
        private int uiThreadId = -1;

        // Called on the UI thread once the main window exists.
        public void Capture()
        {
            Capture(SynchronizationContext.Current);
        }

        public void Capture(SynchronizationContext context)
        {
            uiContext = context;
            uiThreadId = context == null ? -1 : Thread.CurrentThread.ManagedThreadId;
        }

        public bool IsOnUIThread
        {
            get { return uiContext == null || Thread.CurrentThread.ManagedThreadId == uiThreadId; }
        }

        // Runs the callback on the UI thread and waits for it.
        public void DoSendSync_(SendOrPostCallback callback)
        {
            if (callback == null)
                return;
            if (IsOnUIThread)
            {
                callback(null);
                return;
            }
            try
            {
                uiContext.Send(callback, null);
            }
            catch (TargetInvocationException exc) when (exc.InnerException != null)
            {
                // Mono's WinForms context wraps what the callback threw: the caller gets the callback's own exception.
                ExceptionDispatchInfo.Capture(exc.InnerException).Throw();
            }
        }
    }
}
