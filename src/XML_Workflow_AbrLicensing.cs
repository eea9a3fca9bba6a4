using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The header of a workflow file: versions, identity and the workflow's own properties. Read alone (the XmlSerializer
    /// skips the pages) it is the abbreviated form used to check a file's licence needs before the whole workflow loads.
    /// </summary>
    [XmlRoot("Workflow")]
    public class XML_Workflow_AbrLicensing
    {
        [XmlAttribute()] public int FormatVersion;
        [XmlAttribute("WorkflowVersion")]
        public string WorkflowVersion_XML
        {
            get { return WorkflowVersion.ToString(); }
            set
            {
                Version tempVersion;
                if (Version.TryParse(value, out tempVersion))
                {
                    WorkflowVersion = tempVersion;
                }
            }
        }
        [XmlIgnore] public Version WorkflowVersion = new Version(1, 0, 0, 0);
        [XmlAttribute()] public bool IsInternationalized;
        [XmlAttribute()] public string UIVersion;
        [XmlAttribute()] public string IOVersion;
        [XmlAttribute()] public string DLLVersion;
        [XmlAttribute()] public string GUID = string.Empty;
        [XmlAttribute()] public string WorkflowCategory;
        [XmlAttribute()] public bool IsCustom;
        [XmlAttribute()] public double OriginalWindowWidth;
        [XmlAttribute()] public double OriginalWindowHeight;
        [XmlAttribute()] public string Description;
        [XmlAttribute()] public string Title { get; set; }
        [XmlAttribute("HasEnteredDesignMode")] public bool IsDesignModeCustom;
        [XmlElement] public DateTime? SaveTime;
        [XmlElement] public List<ChildWindowSavedProperty> Properties { get; set; }

        public XML_Workflow_AbrLicensing()
        {
            Properties = new List<ChildWindowSavedProperty>();
        }
    }
}
