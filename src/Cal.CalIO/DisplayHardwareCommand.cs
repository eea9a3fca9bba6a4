using System;

namespace Cal.CalIO
{
    // Base of the direct display commands (resets, firmware, EOTF writes...): run through a DirectHardwareCommand.
    public abstract class DisplayHardwareCommand
    {
        protected DisplayHardwareCommand(DisplayHardwareResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            Response = response;
        }

        public DisplayHardwareResponse Response { get; private set; }
        // Result of the last run.
        public bool Succeeded { get; private set; }

        protected abstract bool DoExecute();

        // Runs the command on the caller's thread.
        public bool DoExecutePublic()
        {
            return Execute();
        }

        internal bool Execute()
        {
            lock (IOManager.Instance.HardwareLock)
            {
                Succeeded = DoExecute();
            }
            return Succeeded;
        }
    }
}
