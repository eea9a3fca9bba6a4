using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    // The hardware IO queue: one worker thread runs queued commands in order, async ones too (their caller does not wait).
    // Device access takes HardwareLock step by step; a continuous read lets the commands queued behind it run between readings.
    public sealed class IOManager
    {
        static readonly Lazy<IOManager> instance = new Lazy<IOManager>(() => new IOManager(), LazyThreadSafetyMode.ExecutionAndPublication);

        readonly object queueLock = new object();
        readonly LinkedList<ICalCommand> queue = new LinkedList<ICalCommand>();
        readonly List<ICalCommand> running = new List<ICalCommand>();
        readonly AutoResetEvent queueSignal = new AutoResetEvent(false);
        readonly Thread worker;
        int blockingCount;

        IOManager()
        {
            worker = new Thread(Work) { IsBackground = true, Name = "IOManager" };
            worker.Start();
        }

        public static IOManager Instance
        {
            get { return instance.Value; }
        }

        // Taken around every device step (a pattern change, a read, a display write).
        public object HardwareLock { get; } = new object();

        // Raised when blocking IO starts or ends.
        public event EventHandler<BlockingIOEventArg> BlockingIO_Changed;
        // Raised with the status text of a blocking job (text, isError).
        public event Action<string, bool> BlockingIO_StatusChanged;

        public bool IsBlocking
        {
            get { return blockingCount > 0; }
        }

        public void EnqueueSyncCommand(ICalCommand command)
        {
            if (command == null)
            {
                return;
            }
            if (Thread.CurrentThread == worker)
            {
                // Queued from a command or callback on the IO thread: waiting for it there would dead-lock, so run it now.
                RunOne(command);
                return;
            }
            lock (queueLock)
            {
                queue.AddLast(command);
            }
            queueSignal.Set();
        }

        public void ExecuteAsyncCommand(ICalCommand command)
        {
            if (command == null)
            {
                return;
            }
            lock (queueLock)
            {
                queue.AddLast(command);
            }
            queueSignal.Set();
        }

        // Runs the commands queued now, in order, on the IO thread (called there by a command that does not end by itself).
        internal void RunQueued()
        {
            List<ICalCommand> now;
            lock (queueLock)
            {
                now = queue.ToList();
                queue.Clear();
            }
            now.ForEach(RunOne);
        }

        // Cancels the context's IO: its queued commands are dropped and a running one stops at its next step.
        public void Cancel(CalContext context)
        {
            if (context == null)
            {
                return;
            }
            context.RequestCancel();
            List<ICalCommand> dropped = new List<ICalCommand>();
            lock (queueLock)
            {
                foreach (ICalCommand c in queue.Where(c => c.IsFor(context)).ToList())
                {
                    queue.Remove(c);
                    dropped.Add(c);
                }
            }
            dropped.ForEach(c => c.Drop());
            AppLogger.LogMessage(LoggingCategory.IO, "IOManager cancelled IO of a context");
        }

        public void CancelAll()
        {
            List<ICalCommand> dropped;
            List<CalContext> contexts;
            lock (queueLock)
            {
                dropped = queue.ToList();
                queue.Clear();
                contexts = running.Concat(dropped).OfType<ContextIOCommand>().SelectMany(c => c.Contexts).Distinct().ToList();
            }
            contexts.ForEach(c => c.RequestCancel());
            dropped.ForEach(c => c.Drop());
        }

        public void StartBlockingIO(CalContext context, BlockingIOEventArg e)
        {
            Interlocked.Increment(ref blockingCount);
            e.Context = context;
            e.IsBlocking = true;
            BlockingIO_Changed?.Invoke(this, e);
        }

        public void EndBlockingIO(CalContext context, BlockingIOEventArg e)
        {
            if (Interlocked.Decrement(ref blockingCount) < 0)
            {
                Interlocked.Exchange(ref blockingCount, 0);
            }
            e.Context = context;
            e.IsBlocking = IsBlocking;
            BlockingIO_Changed?.Invoke(this, e);
        }

        public void OnBlockingIO_StatusChanged(string status, bool isError)
        {
            AppLogger.LogMessage(isError ? LoggingCategory.Error : LoggingCategory.IO, status);
            BlockingIO_StatusChanged?.Invoke(status, isError);
        }

        void RunOne(ICalCommand command)
        {
            lock (queueLock)
            {
                running.Add(command);
            }
            try
            {
                command.Run();
            }
            finally
            {
                lock (queueLock)
                {
                    running.Remove(command);
                }
            }
        }

        void Work()
        {
            while (true)
            {
                ICalCommand next = null;
                lock (queueLock)
                {
                    if (queue.Count > 0)
                    {
                        next = queue.First.Value;
                        queue.RemoveFirst();
                    }
                }
                if (next == null)
                {
                    queueSignal.WaitOne();
                    continue;
                }
                RunOne(next);
            }
        }
    }
}
