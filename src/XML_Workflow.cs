/*
 * Maps the full workflow definition, also rooted at Workflow, for XmlSerializer, adding layout
 * categories, LUT-based gamuts and a list of report names to the members inherited from
 * XML_Workflow_AbrLicensing. The userfields and WorkflowImages arrays use the same element names
 * as the report workflow type.
 */
using Cal.CalIO;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    [XmlRoot("Workflow")]
    public class XML_Workflow : XML_Workflow_AbrLicensing, IWorklfowComponent_XML
    {
        [XmlElement]
        public HelpContent_ElementBase_XML Help { get; set; }

        [XmlAttribute()]
        public bool UseBuiltInPatterns;

        [XmlArray(ElementName = "userfields")]
        [XmlArrayItem(ElementName = "UserField")]
        public XML_UserFields[] userfields;

        [XmlElement]
        public XML_Options_Data GlobalOptions;

        /// <summary>
        /// Each array here stays null after loading if its wrapper element is absent.
        /// </summary>
        [XmlArray(ElementName = "LayoutCategories")]
        [XmlArrayItem(ElementName = "LayoutCategory")]
        public XML_LayoutCategory[] LayoutCategories;

        [XmlArray(ElementName = "WorkflowImages")]
        [XmlArrayItem(ElementName = "WorkflowImage")]
        public XML_WorkflowImage[] WorkflowImages;

        [XmlElement]
        public XML_ReportSourceManager ReportsManager;

        [XmlArray(ElementName = "LutBasedGamuts")]
        [XmlArrayItem(ElementName = "Gamut")]
        public XML_CalGamut[] LutBasedGamuts { get; set; }

        [XmlArray(ElementName = "AvailableReportNames")]
        [XmlArrayItem(ElementName = "ReportName")]
        public string[] AvailableReportNames { get; set; }
    }
}
