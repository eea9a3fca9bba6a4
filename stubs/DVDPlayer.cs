// Stand-in for a disc player of the USB-UIRT library: maker, model and the IR code of each remote button. Players the
// user adds are editable; the shipped ones are not.
using System;
using System.Linq;

namespace Cal.CalIO
{
    public class DVDPlayer
    {
        public DVDPlayer(string manufacture, string model, bool editable = true)
        {
            Manufacture = manufacture;
            Model = model;
            Editable = editable;
            Commands = ((DVDCommands[])Enum.GetValues(typeof(DVDCommands))).Select(c => new DVDCommand(c)).ToArray();
        }

        public string Manufacture { get; set; }
        public string Model { get; set; }
        public bool Editable { get; private set; }
        // One command per DVDCommands value, in that order.
        public DVDCommand[] Commands { get; private set; }

        public void CopyCommandsFrom(DVDPlayer other)
        {
            foreach (DVDCommand command in Commands)
            {
                command.IRCode = other.Commands.FirstOrDefault(c => c.Command == command.Command)?.IRCode;
            }
        }

        public override string ToString()
        {
            return Manufacture + " " + Model;
        }
    }
}
