using System;

namespace Cal.CalIO
{
    // A full-field or windowed RGB patch in code values (8 or 10 bit, video or full range).
    public class RGB_SourcePattern : ISourcePattern
    {
        public int RedLevel { get; set; }
        public int GreenLevel { get; set; }
        public int BlueLevel { get; set; }
        // Window size in percent of the screen area (100 = full field).
        public int CommandWindowSize { get; set; } = 10;
        public bool Is8Bit { get; set; }
        public bool IsVideoLevel { get; set; }
        public string MetaCommand { get; set; } = "";

        public string Description
        {
            get { return string.Format("RGB {0},{1},{2} ({3}-bit{4}, {5}%)", RedLevel, GreenLevel, BlueLevel, Is8Bit ? 8 : 10, IsVideoLevel ? " video" : "", CommandWindowSize); }
        }

        // Signal level 0..1 of a code value, per bit depth and range.
        public static double Normalize(int level, bool is8Bit, bool isVideo)
        {
            double scale = is8Bit ? 1 : 4;
            double lo = isVideo ? 16 * scale : 0;
            double hi = isVideo ? 235 * scale : (is8Bit ? 255 : 1023);
            return Math.Max(0, Math.Min(1, (level - lo) / (hi - lo)));
        }

        // Code value of a 0..1 signal level.
        public static int FromNormalized(double value, bool is8Bit, bool isVideo)
        {
            double scale = is8Bit ? 1 : 4;
            double lo = isVideo ? 16 * scale : 0;
            double hi = isVideo ? 235 * scale : (is8Bit ? 255 : 1023);
            return (int)Math.Round(lo + Math.Max(0, Math.Min(1, value)) * (hi - lo));
        }

        public double[] GetSignal()
        {
            return new[] { Normalize(RedLevel, Is8Bit, IsVideoLevel), Normalize(GreenLevel, Is8Bit, IsVideoLevel), Normalize(BlueLevel, Is8Bit, IsVideoLevel) };
        }
    }
}
