using System.ComponentModel;
using CalAppPlatform;

namespace Cal.CalIO
{
    // One colour's CMS adjustments: hue/saturation/luminance (HSL/HSV CMS) or the colour's R/G/B mix (RGB CMS); 0 = no change.
    public class CMS_ColorControl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        double hue, saturation, luminance, red, green, blue;

        public CMS_ColorControl(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public double Min { get; set; } = -100;
        public double Max { get; set; } = 100;
        public double Hue { get { return hue; } set { Set(ref hue, value, "Hue"); } }
        public double Saturation { get { return saturation; } set { Set(ref saturation, value, "Saturation"); } }
        public double Luminance { get { return luminance; } set { Set(ref luminance, value, "Luminance"); } }
        public double Red { get { return red; } set { Set(ref red, value, "Red"); } }
        public double Green { get { return green; } set { Set(ref green, value, "Green"); } }
        public double Blue { get { return blue; } set { Set(ref blue, value, "Blue"); } }

        public void Reset()
        {
            Hue = Saturation = Luminance = Red = Green = Blue = 0;
        }

        void Set(ref double field, double v, string name)
        {
            v = v < Min ? Min : v > Max ? Max : v;
            if (field != v)
            {
                field = v;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    // A display's colour management controls for the primaries and secondaries.
    public class CMS_Controls
    {
        public CMS_Controls(CMS_ControlTypes type)
        {
            CMS_Type = type;
            RedControl = new CMS_ColorControl("Red");
            GreenControl = new CMS_ColorControl("Green");
            BlueControl = new CMS_ColorControl("Blue");
            CyanControl = new CMS_ColorControl("Cyan");
            MagentaControl = new CMS_ColorControl("Magenta");
            YellowControl = new CMS_ColorControl("Yellow");
        }

        public CMS_ControlTypes CMS_Type { get; private set; }
        public CMS_ColorControl RedControl { get; private set; }
        public CMS_ColorControl GreenControl { get; private set; }
        public CMS_ColorControl BlueControl { get; private set; }
        public CMS_ColorControl CyanControl { get; private set; }
        public CMS_ColorControl MagentaControl { get; private set; }
        public CMS_ColorControl YellowControl { get; private set; }

        public CMS_ColorControl[] All
        {
            get { return new[] { RedControl, GreenControl, BlueControl, CyanControl, MagentaControl, YellowControl }; }
        }

        public void Reset()
        {
            foreach (CMS_ColorControl c in All)
            {
                c.Reset();
            }
        }
    }
}
