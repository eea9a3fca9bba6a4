// Stand-in for a USB-UIRT infrared transceiver. It has no IR receiver: a learn started with BeginLearnDVDCommand waits
// for the code of the remote's button, handed in through Receive (what the receiver would pick up), stores it in the
// command and calls back with the command; CancelCurrentLearn ends the learn and calls back with null.
using System;

namespace Cal.CalIO
{
    public class UsbUirt
    {
        readonly object sync = new object();
        DVDCommand learning;
        Action<object> finished;

        public bool IsLearning
        {
            get { lock (sync) { return learning != null; } }
        }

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
            End(null);
        }

        // An IR code reaches the receiver; it is learned when a learn is running.
        public void Receive(string irCode)
        {
            if (!string.IsNullOrEmpty(irCode))
            {
                End(irCode);
            }
        }

        void End(string irCode)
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
            if (command == null)
            {
                return;
            }
            if (irCode != null)
            {
                command.IRCode = irCode;
            }
            callback?.Invoke(irCode != null ? command : null);
        }
    }
}
