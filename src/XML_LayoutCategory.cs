using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// File model of a LayoutCategory: its properties and its layouts.
    /// </summary>
    public class XML_LayoutCategory : IWorklfowComponent_XML
    {
        [XmlAttribute()] public string Title { get; set; }
        [XmlElement] public List<ChildWindowSavedProperty> Properties { get; set; }
        [XmlElement] public HelpContent_ElementBase_XML Help { get; set; }

        [XmlArray(ElementName = "Layouts")]
        [XmlArrayItem(ElementName = "Layout")]
        public List<XML_Layout> Layouts { get; set; }

        public XML_LayoutCategory()
        {
            Properties = new List<ChildWindowSavedProperty>();
            Layouts = new List<XML_Layout>();
        }
    }
}
