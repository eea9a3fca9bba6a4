using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// File format a data-history tab is exported to.
    /// </summary>
    public enum DataExportFormat
    {
        CSV,
        XML,
        JSON
    }

    /// <summary>
    /// Whether each measurement of an export is a row or a column.
    /// </summary>
    public enum DataOrientations
    {
        Rows,
        Columns
    }

    /// <summary>
    /// The last settings of the data export tool (kept in the preferences): format, delimiter, orientation, which
    /// run types and extra data to export, and which headers to write.
    /// </summary>
    public class XML_DataExportSettings
    {
        [XmlAttribute] public DataExportFormat CurrentExportFormat = DataExportFormat.CSV;
        [XmlAttribute] public CSV_DelimeterOptions Delimeter = CSV_DelimeterOptions.Comma;
        [XmlAttribute] public string CustomDelimeter = string.Empty;
        [XmlAttribute] public DataOrientations ExportOrientation = DataOrientations.Rows;
        [XmlAttribute] public bool IncludeSpectralData;
        [XmlAttribute] public bool IncludeAdditivityData;
        [XmlAttribute] public bool ShowDataHeaders = true;
        [XmlAttribute] public bool ShowRunTypeHeaders = true;

        [XmlArray(ElementName = "SelectedDataTypes")]
        [XmlArrayItem(ElementName = "RunType")]
        public RunType[] SelectedDataTypes = new RunType[0];
    }
}
