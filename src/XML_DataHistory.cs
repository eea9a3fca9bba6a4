using System.Collections.Generic;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// File model of a data-history tab or a report page: its properties, its child windows and its context data.
    /// </summary>
    public class XML_DataHistory : IWorklfowComponent_XML
    {
        [XmlAttribute()] public XML_DataHistoryType Type;
        [XmlAttribute()] public string Title { get; set; }
        [XmlElement] public List<ChildWindowSavedProperty> Properties { get; set; }
        [XmlElement] public HelpContent_ElementBase_XML Help { get; set; }

        [XmlArray(ElementName = "LayoutItems")]
        [XmlArrayItem(ElementName = "ChildWindow")]
        public List<ChildWindowSaved> LayoutItems { get; set; }

        [XmlElement] public XML_ContextData saveData;

        public XML_DataHistory()
        {
            Properties = new List<ChildWindowSavedProperty>();
            LayoutItems = new List<ChildWindowSaved>();
        }
    }
}
