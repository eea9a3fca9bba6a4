using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    // Saved options: the values an options object holds itself, as text, and its gamut target.
    public class XML_Options_Data
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlElement("Option")] public List<XML_Option> Values { get; set; } = new List<XML_Option>();
        public XML_CalGamut Gamut { get; set; }
        [XmlArrayItem("Option")] public List<XML_Option> UI_Options { get; set; }
    }

    // One saved option value.
    public class XML_Option
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }
}
