namespace Cal.CalIO
{
    // Reads the display's firmware version.
    public class Get_Firmware : DisplayHardwareCommand
    {
        public Get_Firmware(DisplayHardwareResponse response)
            : base(response)
        {
        }

        public string Firmware { get; private set; }

        protected override bool DoExecute()
        {
            Firmware = Response.Display.ReadFirmware();
            return !string.IsNullOrEmpty(Firmware);
        }
    }
}
