using System.Collections.Generic;

namespace Cal.CalIO
{
    // A device driver: finds the devices of its kind on a connection. ContextManager loads every driver of the program.
    public interface IDeviceDriver
    {
        DeviceKind Kind { get; }

        // serialMask 0 means any serial number; address is a port name, an IP address or empty.
        IEnumerable<HardwareDevice> Find(int serialMask, ConnectionMethod method, string address);
    }
}
