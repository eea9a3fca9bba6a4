using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace Cal.CalIO
{
    // A set of display LUT points: a 256-character 0/1 mask of 8-bit levels, with each point's range.
    public class DatapointSetDescription
    {
        public const string CalculatedTag = "_CALCULATED";

        string mask = new string('0', 256);

        public DatapointSetDescription()
            : this(false)
        {
        }

        public DatapointSetDescription(bool isVideoRange)
        {
            SupportedRanges = isVideoRange ? NominalRanges.Video : NominalRanges.Full;
            RGB_Points = new LUT_Point_XML[0];
        }

        public string Key { get; set; }
        public string Name { get; set; }
        public NominalRanges SupportedRanges { get; set; }
        public LUT_Point_XML[] RGB_Points { get; set; }
        public LUT_Point_XML[] Luma_Points { get; set; }
        public double StepNative { get; set; } = 1;
        public double StepSize { get; set; } = 1;

        public string DataPointMask
        {
            get { return mask; }
            set { mask = (value ?? "").PadRight(256, '0').Substring(0, 256); }
        }

        public BitArray DataPoint_8Bit_BitArray
        {
            get
            {
                BitArray bits = new BitArray(256);
                for (int i = 0; i < 256; i++)
                {
                    bits[i] = mask[i] == '1';
                }
                return bits;
            }
        }

        // A new point description at an 8-bit level (the bit is kept on the 8-bit scale of the mask).
        public object Get_RGB_Point(int bit8, bool isVideo)
        {
            return new LUT_Point_XML(bit8) { StepSize = StepSize, StepNative = StepNative };
        }

        public static DatapointSetDescription FromLevels(string key, int[] levels, bool isVideoRange, double outputMax)
        {
            StringBuilder sb = new StringBuilder(new string('0', 256));
            foreach (int l in levels)
            {
                sb[l] = '1';
            }
            DatapointSetDescription d = new DatapointSetDescription(isVideoRange) { Key = key, Name = key, DataPointMask = sb.ToString() };
            d.RGB_Points = levels.Select(l => new LUT_Point_XML(l) { Min = 0, Max = outputMax, Default = outputMax * l / 255.0 }).ToArray();
            return d;
        }
    }
}
