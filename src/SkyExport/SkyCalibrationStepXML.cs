namespace CalMAN_Workflow.SkyExport
{
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Cal.CalIO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Windows;

    // One step of the Sky CDF: a data-history page (its name) and the points measured on it.
    public class SkyCalibrationStepXML
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public SkyCalibrationStepXML()
        {
        }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Each point is written as a repeated Point element with no wrapper. The list starts
        /// empty, not null.
        /// </summary>
        [XmlElement("Point")]
        public List<SkyMeasuredPointXML> Points { get; set; } = new List<SkyMeasuredPointXML>();
    }
}
