// Stand-in for the IR code table entry of the USB-UIRT library: one button of a disc player's remote and the IR code
// learned for it (null until learned).
namespace Cal.CalIO
{
    // The disc-player buttons a workflow drives through IR.
    public enum DVDCommands
    {
        Menu,
        Up,
        Down,
        Left,
        Right,
        Enter,
        Next,
        Prev,
        Play,
        Pause,
        Stop
    }

    public class DVDCommand
    {
        public DVDCommand(DVDCommands command)
        {
            Command = command;
        }

        public DVDCommands Command { get; private set; }
        public string IRCode { get; set; }
        public bool IsLearned { get { return !string.IsNullOrEmpty(IRCode); } }

        public override string ToString()
        {
            return Command.ToString();
        }
    }
}
