using System;

namespace Cal.CalIO
{
    // Tells the UI that hardware is busy with a long blocking job (the device name is shown).
    public class BlockingIOEventArg : EventArgs
    {
        public BlockingIOEventArg(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; private set; }
        public CalContext Context { get; internal set; }
        public bool IsBlocking { get; internal set; }
        public string Status { get; internal set; }
    }
}
