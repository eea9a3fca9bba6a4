using System;
using System.Linq;
using System.Threading;

namespace Cal.CalIO
{
    // A context command queued for one or more contexts, with an optional completion callback.
    public class ContextIOCommand : CalCommandBase
    {
        readonly int[] generations;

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
            : base(callback, state)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            Command = command;
            Contexts = (contexts ?? new CalContext[0]).Where(c => c != null).ToArray();
            generations = Contexts.Select(c => c.CancelGeneration).ToArray();
        }

        public CalContextCommand Command { get; private set; }
        public CalContext[] Contexts { get; private set; }
        public bool WasCancelled { get; private set; }

        public override bool IsFor(CalContext context)
        {
            return Contexts.Contains(context);
        }

        protected override void Execute()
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

        protected override bool RunsUntilStopped
        {
            get { return (Command as MeterCommand)?.ReadCommand == MeterCommandTypes.READSINGLE_CONT; }
        }

        public override void Drop()
        {
            WasCancelled = true;
            base.Drop();
        }
    }
}
