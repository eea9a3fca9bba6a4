using System.ComponentModel;
using CalAppPlatform;

namespace Cal.CalIO
{
    // One point of a display's grayscale 1D LUT: R/G/B (and luma) output values at an input bit level.
    public class GrayscaleLUTPoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        readonly double[] values = new double[4];
        readonly double[] written = new double[4];

        public GrayscaleLUTPoint(int bitLevel, LUT_Point_XML rgbInfo, LUT_Point_XML lumaInfo)
        {
            BitLevel = bitLevel;
            RGB_Info = rgbInfo;
            Luma_Info = lumaInfo ?? rgbInfo;
            for (int i = 0; i < 3; i++)
            {
                values[i] = written[i] = rgbInfo.Default;
            }
            values[3] = written[3] = Luma_Info.Default;
            RedEnabled = GreenEnabled = BlueEnabled = true;
        }

        public int BitLevel { get; private set; }
        public ILUT_PointInfo RGB_Info { get; private set; }
        public ILUT_PointInfo Luma_Info { get; private set; }
        public bool RedEnabled { get; set; }
        public bool GreenEnabled { get; set; }
        public bool BlueEnabled { get; set; }
        public bool LumaEnabled { get; set; }

        public double Red { get { return values[0]; } set { Set(0, value, "Red"); } }
        public double Green { get { return values[1]; } set { Set(1, value, "Green"); } }
        public double Blue { get { return values[2]; } set { Set(2, value, "Blue"); } }
        public double Luma { get { return values[3]; } set { Set(3, value, "Luma"); } }

        public bool IsRedDirty { get { return values[0] != written[0]; } }
        public bool IsGreenDirty { get { return values[1] != written[1]; } }
        public bool IsBlueDirty { get { return values[2] != written[2]; } }
        public bool IsLumaDirty { get { return values[3] != written[3]; } }

        public bool IsDirty
        {
            get { return IsRedDirty || IsGreenDirty || IsBlueDirty || IsLumaDirty; }
        }

        void Set(int i, double v, string name)
        {
            ILUT_PointInfo info = i == 3 ? Luma_Info : RGB_Info;
            if (v < info.Min) v = info.Min;
            if (v > info.Max) v = info.Max;
            if (values[i] != v)
            {
                values[i] = v;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Is" + name + "Dirty"));
            }
        }

        // Marks the values as written to the display.
        internal void MarkWritten()
        {
            for (int i = 0; i < 4; i++)
            {
                written[i] = values[i];
            }
            foreach (string n in new[] { "IsRedDirty", "IsGreenDirty", "IsBlueDirty", "IsLumaDirty" })
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
            }
        }

        internal void ResetToDefault()
        {
            Red = RGB_Info.Default;
            Green = RGB_Info.Default;
            Blue = RGB_Info.Default;
            Luma = Luma_Info.Default;
        }
    }
}
