using System;
using System.Linq;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    // A context command queued for one or more contexts, with an optional completion callback.
    public class ContextIOCommand : ICalCommand
    {
        readonly SendOrPostCallback callback;
        readonly object callbackState;
        readonly int[] generations;
        int finished;

        public ContextIOCommand(CalContextCommand command, CalContext context)
            : this(command, new[] { context }, null, null)
        {
        }

        public ContextIOCommand(CalContextCommand command, CalContext context, SendOrPostCallback callback)
            : this(command, new[] { context }, callback, null)
        {
        }

        public ContextIOCommand(CalContextCommand command, CalContext context, SendOrPostCallback callback, object state)
            : this(command, new[] { context }, callback, state)
        {
        }

        public ContextIOCommand(CalContextCommand command, CalContext[] contexts)
            : this(command, contexts, null, null)
        {
        }

        public ContextIOCommand(CalContextCommand command, CalContext[] contexts, SendOrPostCallback callback)
            : this(command, contexts, callback, null)
        {
        }

        ContextIOCommand(CalContextCommand command, CalContext[] contexts, SendOrPostCallback callback, object state)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            Command = command;
            Contexts = (contexts ?? new CalContext[0]).Where(c => c != null).ToArray();
            generations = Contexts.Select(c => c.CancelGeneration).ToArray();
            this.callback = callback;
            callbackState = state;
            WaitHandle = new ManualResetEvent(false);
            IsLastCommand = CalCommandOrderPosition.Last;
        }

        public CalContextCommand Command { get; private set; }
        public CalContext[] Contexts { get; private set; }
        public CalCommandOrderPosition IsLastCommand { get; set; }
        public ManualResetEvent WaitHandle { get; private set; }
        // The error the command ended with, if any.
        public Exception Error { get; private set; }
        public bool WasCancelled { get; private set; }

        public bool IsFor(CalContext context)
        {
            return Contexts.Contains(context);
        }

        public void Run()
        {
            try
            {
                for (int i = 0; i < Contexts.Length; i++)
                {
                    CalContext ctx = Contexts[i];
                    if (ctx.CancelGeneration != generations[i])
                    {
                        WasCancelled = true;
                        continue;
                    }
                    ctx.BeginIO();
                    try
                    {
                        Command.Run(ctx);
                        WasCancelled |= ctx.IOCancled;
                    }
                    finally
                    {
                        ctx.EndIO(IsLastCommand == CalCommandOrderPosition.Last);
                    }
                }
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
            WasCancelled = true;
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
