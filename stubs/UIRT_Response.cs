// Stand-in for the program's handle on the USB-UIRT IR transceiver (like the meter/source/display responses): the device
// and whether it is connected.
namespace Cal.CalIO
{
    public class UIRT_Response
    {
        public UIRT_Response(UsbUirt uirt)
        {
            UIRT = uirt;
            Status = uirt != null ? HardwareConnectionStatus.CONNECTED : HardwareConnectionStatus.DISCONNECTED;
        }

        public UsbUirt UIRT { get; private set; }
        public HardwareConnectionStatus Status { get; private set; }
    }
}
