using System.Collections.Generic;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// File model of a Layout or a Report: its properties, its own colour-space options and its data-history tabs or pages.
    /// </summary>
    public class XML_Layout : IWorklfowComponent_XML
    {
        [XmlAttribute()] public XML_LayoutType Type;
        [XmlAttribute()] public string Title { get; set; }
        [XmlAttribute()] public bool OverrideLocalGamut;
        [XmlElement] public List<ChildWindowSavedProperty> Properties { get; set; }
        [XmlElement] public HelpContent_ElementBase_XML Help { get; set; }
        [XmlElement] public XML_Options_Data LayoutColorspaceOptions;

        [XmlArray(ElementName = "History")]
        [XmlArrayItem(ElementName = "DataHistory")]
        public List<XML_DataHistory> History { get; set; }

        public XML_Layout()
        {
            Properties = new List<ChildWindowSavedProperty>();
            History = new List<XML_DataHistory>();
        }
    }
}
