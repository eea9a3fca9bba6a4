namespace Cal.CalIO
{
    // A connected meter.
    public class MeterHardwareResponse : ContextHardwareResponse
    {
        public MeterHardwareResponse(MeterDevice meter, string address)
            : base(meter)
        {
            Meter = meter;
            XMLInit = new XML_MeterInit
            {
                DeviceName = meter.Name,
                SerialNumber = meter.SerialNumber,
                Connection = meter.Connection,
                Address = address,
                MeterDeviceInfo = meter.Manufacturer + " " + meter.Model
            };
        }

        public MeterDevice Meter { get; private set; }
        public XML_MeterInit XMLInit { get; private set; }

        double ambientLux = double.NaN;

        // Illuminance of the last ambient read (lux), NaN before one.
        public double AmbientLux
        {
            get { return ambientLux; }
            set { ambientLux = value; OnPropertyChanged("AmbientLux"); }
        }

        // support names the device-specific group the property belongs to (empty for the common ones).
        public bool TrySetProperty(string name, string value, string support)
        {
            return TrySetProperty(name, value);
        }
    }
}
