namespace CalMAN_Workflow.SkyExport
{
    using System.IO.Compression;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Cal.CalIO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Windows;

    public class SkyCalibrationStepXML
    {
        public SkyCalibrationStepXML()
        {
        }
    }
}
