/*
 * Describes the XmlSerializer layout of a report workflow saved under a Workflow root: scalar
 * settings become attributes, while options, layout, help, images and report sources become child
 * elements. The version is held as a Version object and round-tripped through a string attribute,
 * and the constructor starts Properties as an empty list.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    [XmlRoot("Workflow")]
    public class XML_ReportWorkflow : IWorklfowComponent_XML
    {
        [XmlAttribute()] public int FormatVersion;
        /// <summary>
        /// Serialized in place of WorkflowVersion; an unparsable value is ignored and the current
        /// version kept, so a file with "abc" or no attribute at all loads as 1.0.0.0.
        /// </summary>
        [XmlAttribute("WorkflowVersion")]
        public string WorkflowVersion_XML
        {
            get { return WorkflowVersion.ToString(); }
            set
            {
                Version tempVersion;
                if(Version.TryParse(value, out tempVersion))
                {
                    WorkflowVersion = tempVersion;
                }
            }
        }
        [XmlIgnore] public Version WorkflowVersion = new Version(1,0,0,0);
        [XmlAttribute()] public bool IsInternationalized;
        [XmlAttribute()] public string UIVersion;
        [XmlAttribute()] public string IOVersion;
        [XmlAttribute()] public string DLLVersion;
        /// <summary>
        /// GUID and IsCustom keep these defaults when the attribute is absent from the loaded XML.
        /// </summary>
        [XmlAttribute()] public string GUID = string.Empty;
        [XmlAttribute()] public bool IsCustom = true;
        [XmlAttribute()] public double OriginalWindowWidth;
        [XmlAttribute()] public double OriginalWindowHeight;
        [XmlAttribute()] public string Description;
        [XmlAttribute()] public string Title { get; set; }
        [XmlElement] public DateTime? SaveTime;
        [XmlElement] public List<ChildWindowSavedProperty> Properties { get; set; }
        [XmlElement] public XML_Options_Data GlobalOptions;
        [XmlElement] public XML_Layout ReportPages;
        [XmlElement] public HelpContent_ElementBase_XML Help { get; set; }

        [XmlArray(ElementName = "userfields")]
        [XmlArrayItem(ElementName = "UserField")]
        public XML_UserFields[] userfields;

        [XmlArray(ElementName = "WorkflowImages")]
        [XmlArrayItem(ElementName = "WorkflowImage")]
        public XML_WorkflowImage[] WorkflowImages;

        [XmlElement]
        public XML_ReportSourceManager ReportsManager;

        /// <summary>
        /// Written under the attribute name HasEnteredDesignMode, not the field name.
        /// </summary>
        [XmlAttribute("HasEnteredDesignMode")]
        public bool IsDesignModeCustom;

        public XML_ReportWorkflow()
        {
            Properties = new List<ChildWindowSavedProperty>();
        }
    }
}
