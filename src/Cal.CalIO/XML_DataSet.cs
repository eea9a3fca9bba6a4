using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    // Saved measurements of one data set.
    public class XML_DataSet
    {
        [XmlAttribute] public string RunType { get; set; }
        [XmlAttribute] public int Cursor { get; set; }
        [XmlElement("Point")] public List<XML_DataPoint> Points { get; set; } = new List<XML_DataPoint>();
        // Grid cell of the uniformity cursor, run of a multi-run set.
        [XmlAttribute] public int Row { get; set; }
        [XmlAttribute] public int Col { get; set; }
        [XmlAttribute] public int Run { get; set; }
    }

    // One saved reading: the pattern (run, stimuli) and the raw XYZ with its spectrum.
    public class XML_DataPoint
    {
        [XmlAttribute] public int Run { get; set; }
        [XmlAttribute] public double R { get; set; }
        [XmlAttribute] public double G { get; set; }
        [XmlAttribute] public double B { get; set; }
        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public double Z { get; set; }
        public double[] SpectrumNM { get; set; }
        public double[] Spectrum { get; set; }

        public static XML_DataPoint From(MeasureDataPoint point, int run)
        {
            var saved = new XML_DataPoint
            {
                Run = run, R = point.RedStimulus, G = point.GreenStimulus, B = point.BlueStimulus,
                X = point.RawX, Y = point.Y_Absolute, Z = point.RawZ
            };
            if (point.SpectralData != null)
            {
                saved.SpectrumNM = point.SpectralData.Readings.Select(r => r.NM).ToArray();
                saved.Spectrum = point.SpectralData.Readings.Select(r => r.Intensity).ToArray();
            }
            return saved;
        }

        public SpectralMeasurement GetSpectrum()
        {
            if (Spectrum == null || SpectrumNM == null)
            {
                return null;
            }
            return new SpectralMeasurement(Spectrum.Select((value, i) => new WaveLengthData(SpectrumNM[i], value)));
        }
    }
}
