namespace Cal.CalIO
{
    // What is saved of a connected device to reconnect it at the next start; each kind adds its driver-side description.
    public abstract class XML_DeviceInit
    {
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public ConnectionMethod Connection { get; set; }
        public string Address { get; set; }
    }

    // What is saved of a connected meter.
    public class XML_MeterInit : XML_DeviceInit
    {
        // Driver-side description of the device (not kept in the preferences).
        public string MeterDeviceInfo { get; set; }
    }

    // What is saved of the connected source.
    public class XML_SourceInit : XML_DeviceInit
    {
        public string SourceInfo { get; set; }
    }

    // What is saved of the connected display.
    public class XML_DisplayInit : XML_DeviceInit
    {
        public string DisplayInfo { get; set; }
    }
}
