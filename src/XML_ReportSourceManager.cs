using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// File model of the ReportSourcesManager: the report sources, the imported report data and the report's user fields.
    /// </summary>
    public class XML_ReportSourceManager
    {
        [XmlElement] public DateTime? ReportTime;

        [XmlArray(ElementName = "ReportSources")]
        [XmlArrayItem(ElementName = "ReportSource")]
        public List<XML_ReportSource> ReportSources { get; set; }

        [XmlArray(ElementName = "userfields")]
        [XmlArrayItem(ElementName = "UserField")]
        public XML_UserFields[] userfields;

        public XML_ReportSourceManager()
        {
            ReportSources = new List<XML_ReportSource>();
        }
    }

    /// <summary>
    /// File model of one ReportSource: its title and data-source properties, and the report data imported into it.
    /// </summary>
    public class XML_ReportSource
    {
        [XmlAttribute()] public string Title;
        [XmlElement] public List<ChildWindowSavedProperty> Properties = new List<ChildWindowSavedProperty>();
        [XmlElement] public XML_ContextData ReportData;
    }
}
