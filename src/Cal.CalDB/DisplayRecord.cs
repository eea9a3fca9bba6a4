using System.Xml.Serialization;

namespace Cal.CalDB
{
    // A display as stored in the record files.
    public class DisplayRecord : IDisplays
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Manufacturer { get; set; }
        [XmlAttribute] public string Model { get; set; }
        [XmlAttribute] public string SerialNumber { get; set; }
        [XmlAttribute] public int Row { get; set; }
        [XmlAttribute] public int Col { get; set; }

        public static DisplayRecord From(IDisplays display)
        {
            if (display == null || display is DisplayRecord)
                return (DisplayRecord)display;
            return new DisplayRecord
            {
                Name = display.Name, Manufacturer = display.Manufacturer, Model = display.Model,
                SerialNumber = display.SerialNumber, Row = display.Row, Col = display.Col
            };
        }
    }
}
