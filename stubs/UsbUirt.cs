// Stand-in for a USB-UIRT infrared transceiver. It has no IR receiver: a learn started with BeginLearnDVDCommand picks up
// no code and waits until CancelCurrentLearn ends it, calling back with null (the command keeps its IR code).
using System;

namespace Cal.CalIO
{
    public class UsbUirt
    {
        readonly object sync = new object();
        DVDCommand learning;
        Action<object> finished;

        public void BeginLearnDVDCommand(DVDCommand command, Action<object> learnFinished)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            CancelCurrentLearn();
            lock (sync)
            {
                learning = command;
                finished = learnFinished;
            }
        }

        public void CancelCurrentLearn()
        {
            DVDCommand command;
            Action<object> callback;
            lock (sync)
            {
                command = learning;
                callback = finished;
                learning = null;
                finished = null;
            }
            if (command != null)
            {
                callback?.Invoke(null);
            }
        }
    }
}
