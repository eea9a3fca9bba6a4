using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    // A context saved with a workflow: its measurements (null when only the workflow is saved) and its options.
    public class XML_ContextData
    {
        public XML_CalData ContextData { get; set; }
        public XML_Options_Data ContextOptions { get; set; }
        [XmlAttribute] public string Name { get; set; }
    }

    // The measurements of every data set of a context.
    public class XML_CalData
    {
        [XmlElement("DataSet")] public List<XML_DataSet> DataSets { get; set; } = new List<XML_DataSet>();
    }
}
