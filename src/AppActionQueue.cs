/*
 * Runs app actions one at a time on a single background thread, in the order they were queued,
 * through one process-wide instance. Callers add decoded actions with EnqueueSyncCommand, which
 * signals the worker. SyncWork takes each action off the queue under the shared lock and hands it
 * to ExecuteCommand, which dispatches it by agent and then invokes its completion callback if one
 * is set. An action that throws empties the whole pending queue and cancels its container, so the
 * rest of its chain is skipped. ClearIO_Context and Dispose close a manual-reset gate that holds
 * back the idle worker while they replace or drop the queue.
 */
using System;
using CalBinding;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using CalAppPlatform;
using System.Linq;
using System.Web;
using CalIO = Cal.CalIO;
using System.Security.AccessControl;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Queue of action requests that get handled in a thread-safe way, based on the IOManager from CalLibIO
    /// </summary>
    public sealed class AppActionQueue : IDisposable
    {
        private static object singletonLock = new Object();
        private static AppActionQueue _IOManager;

        private System.Threading.Thread syncWorker;

        /// <summary>
        /// Auto-reset signal that wakes the worker after a sync action is queued. Several Sets
        /// before a wait collapse into one wake-up, which is enough because the worker drains the
        /// queue before it waits again.
        /// </summary>
        private System.Threading.EventWaitHandle syncQueueWaitHandle = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// Pending sync actions. Dispose sets this to null, and that is what ends the worker loop.
        /// </summary>
        private Queue<IAppAction> syncCommandQueue = new Queue<IAppAction>();
        /// <summary>
        /// Guards the queue and is also exposed as SyncRoot. Async actions execute while it is
        /// held.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Gate the idle worker passes before waiting for work. It starts open and is closed only
        /// while ClearIO_Context or Dispose rebuilds or drops the queue.
        /// </summary>
        private System.Threading.ManualResetEvent cancelHandle = new System.Threading.ManualResetEvent(true);
        /// <summary>
        /// Set by the worker as it leaves SyncWork, so the disposing thread knows it can release
        /// the wait handles.
        /// </summary>
        private System.Threading.ManualResetEvent disposeHandle = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Constructor
        /// </summary>
        AppActionQueue()
        {
            // The worker starts as soon as the instance is built. It is a background thread, so it
            // does not keep the process alive, and it runs until Dispose nulls the queue.
            this.syncWorker = new Thread(this.SyncWork);
            this.syncWorker.IsBackground = true;
            this.syncWorker.SetApartmentState(System.Threading.ApartmentState.MTA);
            this.syncWorker.Name = "AppActionQueue";
            this.syncWorker.Start();
        }

        /// <summary>
        /// Destructor, which shuts down the read and write thread (using Dispose)
        /// </summary>
        ~AppActionQueue()
        {
            Dispose(false);
        }

        /// <summary>
        /// Access to the singleton instance of this class
        /// </summary>
        public static AppActionQueue Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the second test under the lock stops two threads from each starting
                // a worker.
                if (_IOManager == null)
                {
                    lock (singletonLock)
                    {
                        if (_IOManager == null)
                        {
                            _IOManager = new AppActionQueue();
                        }
                    }
                }

                return _IOManager;
            }
        }

        /// <summary>
        /// Common lock for making external IO calls.
        /// </summary>
        public object SyncRoot
        {
            get { return locker; }
        }

        /// <summary>
        /// Creates a new command to read from the display and meter
        /// </summary>
        public void EnqueueSyncCommand(IAppAction newCommand, int index = -1)
        {
            bool showQueued = false;

            lock (locker)
            {
                // Async actions (DecodedAppAction marks METER.STOP this way) skip the queue and
                // run at once on the caller's thread while the lock is held. This lets them run
                // while the worker is still executing an earlier action. showQueued stays false,
                // so the worker is not woken.
                if (newCommand.Async)
                {
                    this.ExecuteCommand(newCommand);
                    return;
                }

                showQueued = true;

                if (index < 0)
                {
                    this.syncCommandQueue.Enqueue(newCommand);
                    AppLogger.LogMessage(LoggingCategory.IO, "AppActionQueue enqueued " + newCommand.Command);
                }
                else
                {
                    // Positional insert rebuilds the queue, placing the new action before the item
                    // currently at index. Example: [A,B,C] with index 1 becomes [A,new,B,C]. With
                    // index 3 (or more) no slot matches, newCommandAdded stays false, and the
                    // action is appended.
                    IAppAction[] currentQueue = this.syncCommandQueue.ToArray();
                    this.syncCommandQueue.Clear();
                    
                    bool newCommandAdded = false;

                    for (int i = 0; i < currentQueue.Length; i++)
                    {
                        if (i == index)
                        {
                            this.syncCommandQueue.Enqueue(newCommand);
                            AppLogger.LogMessage(LoggingCategory.IO, string.Format("AppActionQueue added to index {0} = {1}", index, newCommand.Command));

                            newCommandAdded = true;
                        }

                        this.syncCommandQueue.Enqueue(currentQueue[i]);
                    }

                    if (!newCommandAdded)
                    {
                        this.syncCommandQueue.Enqueue(newCommand);
                        AppLogger.LogMessage(LoggingCategory.IO, "AppActionQueue enqueued " + newCommand.Command);
                    }
                }

            }
            // Signalled after the lock is released, so the woken worker can take the lock straight
            // away.
            if (showQueued)
            {
                syncQueueWaitHandle.Set();
            }
        }

        /// <summary>
        /// Removes commands from the IO Queue that belong to some session
        /// </summary>
        /// <param name="context">Context to search for pending commands with and cancel</param>
        public void ClearIO_Context(Cal.CalIO.CalContext context)
        {
            lock (locker)
            {
                // The gate stays closed while the queue is filtered, so a worker that finds the
                // queue empty parks here until the new queue is installed.
                cancelHandle.Reset();
                Queue<IAppAction> newQueue = new Queue<IAppAction>();

                IAppAction top;

                bool passed = false;

                // Every queued action is taken off. Actions for the given context are dropped and
                // their callback is invoked with null. The rest keep their order in the new queue.
                // Null entries are discarded. Callbacks run while the lock is held.
                while (syncCommandQueue.Count > 0)
                {
                    top = syncCommandQueue.Dequeue();
                    if (top != null)
                    {
                        passed = false;
                        if (top.IO_Context == context)
                        {
                            // can't mark contexts as complete that
                            // haven't started, just call the OnCompleted
                            passed = true;
                        }

                        if (!passed)
                        {
                            newQueue.Enqueue(top);
                        }
                        else
                        {
                            if (top.CompletedCallback != null)
                            {                                
                                top.CompletedCallback.Invoke(null);                                
                            }
                        }
                    }
                }

                syncCommandQueue = newQueue;
                cancelHandle.Set();
            }
        }

        /// <summary>
        /// This method is the one called when work for the synchronous queue is running.
        /// It looks for work added to the synchronous queue and executes it.
        /// </summary>
        private void SyncWork()
        {
            // The loop ends when Dispose sets the queue to null. This test is outside the lock, so
            // the dequeue below checks again under it.
            while (syncCommandQueue != null)
            {
                IAppAction nextCommand = null;

                lock (locker)
                {
                    if (syncCommandQueue != null && syncCommandQueue.Count > 0)
                    {
                        nextCommand = (syncCommandQueue.Dequeue());
                        AppLogger.LogMessage(LoggingCategory.IO, "AppActionQueue dequeued " + nextCommand.Command);

                        if (nextCommand == null)
                        {
                            return;
                        }
                    }
                }

                if (nextCommand != null)
                {
                    // A fresh DecodedAppAction is built from the original string, so data-field
                    // tokens in its parameters are resolved now, after earlier actions have run,
                    // not when it was queued. The container and callback carry over.
                    DecodedAppAction currentCommand = new DecodedAppAction(nextCommand.OriginalString, nextCommand.Container, nextCommand.CurrentAppContext,
                                        nextCommand.IO_Context, nextCommand.CompletedCallback);

                    this.ExecuteCommand(currentCommand);
                }
                else
                {
                    // Idle path: pass the cancel gate, then block until EnqueueSyncCommand or
                    // Dispose signals.
                    cancelHandle.WaitOne();
                    syncQueueWaitHandle.WaitOne();
                }
            }

            disposeHandle.Set();
        }

        /// <summary>
        /// Clears the app action queue and empties it (used in unit tests).
        /// </summary>
        public void CancelAll()
        {
            // Pending actions are dropped, with their callbacks invoked, before IO work is
            // cancelled in the IO manager.
            ClearQueue();
            CalIO.IOManager.Instance.CancelAll();
        }

        /// <summary>
        /// Empties the queue; each action taken off it is told it completed.
        /// </summary>
        private void ClearQueue()
        {
            lock (locker)
            {
                while (this.syncCommandQueue != null && this.syncCommandQueue.Count > 0)
                {
                    IAppAction nextCommand = this.syncCommandQueue.Dequeue();

                    if (nextCommand != null && nextCommand.CompletedCallback != null)
                    {
                        nextCommand.CompletedCallback(null);
                    }
                }
            }
        }

        /// <summary>
        /// Executes the actions depending on the information provided by the DecodedAppAction:
        /// the agent the app action should be sent to, and the action.
        /// </summary>
        /// <param name="nextCommand">DecodedAppAction that contans the info about the action to be executed</param>
        private void ExecuteCommand(IAppAction nextCommand)
        {
            try
            {
                bool currentCommandStatus = true;
                bool shouldContinue = true;

                // An action whose container was already cancelled by an earlier failure in its
                // chain is skipped, but it still gets its callback in finally.
                if (nextCommand.Container != null)
                {
                    shouldContinue = !nextCommand.Container.IsCancled;
                }

                if (shouldContinue)
                {
                    // Agents with no case here, including NOAGENT from an unparsed string, do
                    // nothing and count as success.
                    switch (nextCommand.Agent)
                    {
                        case ActionAgents.DATASET:
                            DatasetActionAgent.ExecuteDataSetCommand(nextCommand);
                            break;

                        case ActionAgents.LINK:
                            LinkActionAgent.ExecuteLinkCommand(nextCommand);
                            break;

                        case ActionAgents.METER:
                            MeterActionAgent.ExecuteMeterCommand(nextCommand);
                            break;

                        case ActionAgents.DISPLAYACTION:
                            
                            // Only the display agent reports failure through a return value. A
                            // false result is turned into an exception so it follows the same
                            // failure path as a thrown error.
                            currentCommandStatus = DisplayActionAgent.ExecuteDisplayCommand(nextCommand);

                            if (!currentCommandStatus)
                            {
                                throw new InvalidOperationException(Localizer.LOC("DISPLAY_APP_ACTION_FAIL").Replace("{0}", nextCommand.Command));
                            }
                            break;
                        case ActionAgents.SOURCE:
                            
                            SourceActionAgent.ExecuteSourceCommand(nextCommand);
                            break;

                        case ActionAgents.WORKFLOW:
                            WorkflowActionAgent.ExecuteWorkflowCommand(nextCommand);
                            break;

                        case ActionAgents.OPTIONS:
                            OptionsActionAgent.ExecuteOptionsCommand(nextCommand);
                            break;

                        case ActionAgents.APPLICATION_SHELL:
                            ApplicationShellAgent.ExecuteApplicationShellCommand(nextCommand);
                            break;
                    }

                    if (nextCommand.Container != null && !nextCommand.Container.IsCancled)
                    {
                        nextCommand.Container.IsCancled = !currentCommandStatus;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure empties the whole queue, not only this chain, and invokes each
                // removed action's callback. It also cancels this container, so later actions
                // sharing it are skipped.
                ClearQueue();

                if (nextCommand != null && nextCommand.Container != null)
                {
                    nextCommand.Container.IsCancled = true;
                }

                String failMessage = "AppAction failed: " + nextCommand.OriginalString + ".\nException:  " + e.Message;

                AppLogger.LogMessage(LoggingCategory.IO, "AppActionQueue ExecuteCommand failed (cleared Queue) " + nextCommand.Command + ".  Error:  " + e.Message);

                // The error dialog is suppressed while unit tests run.
                if (!nextCommand.CurrentAppContext.IsUnitTestRunning)
                {
                    UI_IUserInteraction.ShowUserMessage(failMessage,string.Empty,MessageBoxIcon.Error);
                }
            }
            finally
            {
                // Runs after success, failure or skip alike, so whoever waits on the callback,
                // such as a button's busy flag, is released. The callback receives null.
                if (nextCommand.CompletedCallback != null)
                {
                    nextCommand.CompletedCallback(null);
                }
            }
        }

        /// <summary>
        /// Clears the queue and cancels all pending actions available to clear
        /// </summary>
        /// <param name="context">Context to cancel actions for @see CalIO.CancelContext</param>
        public static void AppCancelPending(Cal.CalIO.CalContext context)
        {
            // Queued actions for the context are removed first, so none of them starts after the
            // IO manager cancels that context's work.
            Instance.ClearIO_Context(context);
            Cal.CalIO.IOManager.Instance.Cancel(context);
        }

        /// <summary>
        /// Private, common implementation for Dispose and the destructor
        /// </summary>
        /// <param name="disposing">True if any managed code should be explicitly removed</param>
        private void Dispose(Boolean disposing)
        {
            // Under the lock the queue is emptied and set to null without invoking callbacks. The
            // null queue is what makes SyncWork exit.
            bool waitForWorker = false;
            lock(this.SyncRoot)
            {
                cancelHandle.Reset();
                if (!disposedValue)
                {
                    if (this.syncCommandQueue != null)
                    {
                        this.syncCommandQueue.Clear();
                        this.syncCommandQueue = null;
                    }

                    if (disposing)
                    {
                        // Wake the worker from both waits so it sees the null queue and leaves.
                        syncQueueWaitHandle.Set();
                        cancelHandle.Set();
                        disposedValue = true;
                        waitForWorker = true;
                    }
                }
            }

            if (waitForWorker)
            {
                // Wait until the worker has exited before disposing the handles it waits on.
                disposeHandle.WaitOne();

                cancelHandle.Dispose();
                syncQueueWaitHandle.Dispose();
                disposeHandle.Dispose();
            }
        }

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Public Dispose method that calls the private implementation and then suppresses finalization
        /// </summary>
        public void Dispose()
        {
            // Stops the worker and blocks until it has exited. Finalization is suppressed because
            // shutdown is already done.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
