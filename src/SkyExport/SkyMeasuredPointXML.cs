namespace CalMAN_Workflow.SkyExport
{
    using System.Xml.Serialization;
    using Cal.CalIO;

    // A measured point of a Sky CDF step: its name, RGB level (%) and measured XYZ and xyY.
    public class SkyMeasuredPointXML
    {
        public SkyMeasuredPointXML()
        {
        }

        public SkyMeasuredPointXML(MeasureDataPoint point)
        {
            Name = point.Label;
            R = point.Red_StimulusPercent;
            G = point.Green_StimulusPercent;
            B = point.Blue_StimulusPercent;
            X = point.X;
            Y = point.Y;
            Z = point.Z;
            x = point.x;
            y = point.y;
        }

        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public double R { get; set; }
        [XmlAttribute] public double G { get; set; }
        [XmlAttribute] public double B { get; set; }
        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public double Z { get; set; }
        [XmlAttribute] public double x { get; set; }
        [XmlAttribute] public double y { get; set; }
    }
}
