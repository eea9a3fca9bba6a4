using System.Xml.Serialization;
using CalAppPlatform;

namespace Cal.CalIO
{
    // Description of one adjustable LUT point: its input bit (8-bit scale), range, default and step.
    public class LUT_Point_XML : ILUT_PointInfo
    {
        [XmlAttribute]
        public int Bit { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public double Default { get; set; }
        public double LinearScalar { get; set; } = 1;
        public double StepSize { get; set; } = 1;
        public double StepNative { get; set; } = 1;

        public LUT_Point_XML()
        {
        }

        public LUT_Point_XML(int bit)
        {
            Bit = bit;
        }

        public LUT_Point_XML Clone()
        {
            return (LUT_Point_XML)MemberwiseClone();
        }
    }
}
