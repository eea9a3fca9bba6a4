using System;
using System.Threading;

namespace Cal.CalIO
{
    // A display command queued without a context (resets, firmware, LUT commits).
    public class DirectHardwareCommand : CalCommandBase
    {
        public DirectHardwareCommand(DisplayHardwareCommand command)
            : this(command, null, null)
        {
        }

        public DirectHardwareCommand(DisplayHardwareCommand command, SendOrPostCallback callback, object state)
            : base(callback, state)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            Command = command;
        }

        public DisplayHardwareCommand Command { get; private set; }
        public bool Succeeded { get; private set; }

        public override bool IsFor(CalContext context)
        {
            return context != null && context.DisplayResponse == Command.Response;
        }

        protected override void Execute()
        {
            Succeeded = Command.Execute();
        }
    }
}
