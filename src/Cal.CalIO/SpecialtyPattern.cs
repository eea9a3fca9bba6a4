namespace Cal.CalIO
{
    // A named built-in pattern of a source (PLUGE, gradient, user image...). Key identifies it, Command is sent to the device.
    public class SpecialtyPattern : ISourcePattern
    {
        public string Key { get; set; }
        public string Command { get; set; }
        public string ShortName { get; set; }
        public string MetaCommand { get { return Command; } }
        public string Description { get { return ShortName ?? Key; } }

        public SpecialtyPattern(string key, string command, string shortName)
        {
            Key = key;
            Command = command;
            ShortName = shortName;
        }
    }
}
