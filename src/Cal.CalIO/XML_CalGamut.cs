using System.Xml.Serialization;

namespace Cal.CalIO
{
    // Saved form of a CalGamut (points as x, y, Yn).
    public class XML_CalGamut
    {
        public XML_CalGamut()
        {
        }

        public XML_CalGamut(CalGamut gamut)
        {
            Name = gamut.GamutName;
            IsCustom = gamut.IsCustom;
            WhitePointType = gamut.White.WhitePointType;
            White = new[] { gamut.White.x, gamut.White.y, gamut.White.Yn };
            Red = new[] { gamut.Red.x, gamut.Red.y, gamut.Red.Yn };
            Green = new[] { gamut.Green.x, gamut.Green.y, gamut.Green.Yn };
            Blue = new[] { gamut.Blue.x, gamut.Blue.y, gamut.Blue.Yn };
            GammaFormula = gamut.GammaFormula;
            GammaExp = gamut.GammaExp;
            CustomGammaData = gamut.CustomGammaData;
        }

        public CalGamut ToCalGamut()
        {
            return new CalGamut(Name, IsCustom, true, this, false);
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool IsCustom { get; set; }

        [XmlAttribute]
        public WhitePointTargets WhitePointType { get; set; }

        public double[] White { get; set; }
        public double[] Red { get; set; }
        public double[] Green { get; set; }
        public double[] Blue { get; set; }

        public GammaFormulas GammaFormula { get; set; }
        public double GammaExp { get; set; } = 2.2;
        public double[] CustomGammaData { get; set; }
    }
}
