using System.Xml.Serialization;

namespace Cal.CalIO
{
    // What is saved of a connected meter to reconnect it at the next start.
    public class XML_MeterInit
    {
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public ConnectionMethod Connection { get; set; }
        public string Address { get; set; }
        // Driver-side description of the device (not kept in the preferences).
        public string MeterDeviceInfo { get; set; }
    }

    // What is saved of the connected source.
    public class XML_SourceInit
    {
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public ConnectionMethod Connection { get; set; }
        public string Address { get; set; }
        public string SourceInfo { get; set; }
    }

    // What is saved of the connected display.
    public class XML_DisplayInit
    {
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public ConnectionMethod Connection { get; set; }
        public string Address { get; set; }
        public string DisplayInfo { get; set; }
    }
}
