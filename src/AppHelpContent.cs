/*
 * Describes the XML shape of help data, with a Help root element that holds ChildWindow entries.
 * It also defines a base element whose content type travels as a string attribute and is parsed
 * back into the HelpContentType enum.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    [XmlRoot("Help")]
    public class AppHelpContent
    {
        /// <summary>
        /// Starts as an empty array, so a document without ChildWindow items still leaves a
        /// non-null array.
        /// </summary>
        [XmlArray, XmlArrayItem("ChildWindow")]
        public ChildWindowHelpContent_XML[] ChildWindowsHelp = new ChildWindowHelpContent_XML[0];
    }
    public class HelpContent_ElementBase_XML
    {
        /// <summary>
        /// Kind of help content; set from ContentType_XML during deserialization.
        /// </summary>
        [XmlIgnore]
        public HelpContentType ContentType { get; set; }

        [XmlAttribute("ContentType")]
        public string ContentType_XML
        {
            get { return this.ContentType.ToString(); }
            set
            {
                // A name that does not parse is swallowed and leaves ContentType at its previous
                // value, which is the enum's default on a fresh object.
                try
                {
                    HelpContentType result = (HelpContentType)System.Enum.Parse(typeof(HelpContentType), value);
                    this.ContentType = result;
                }
                catch { }
            }
        }

        [XmlAttribute]
        public string StringContent { get; set; }

        [XmlAttribute]
        public string RTF_FilePath { get; set; }

        [XmlAttribute]
        public string RTF_Data { get; set; }

        [XmlAttribute]
        public string FlowDoc_FilePath { get; set; }

        /// <summary>
        /// Unlike the other members, this one is serialized as a child element rather than as an
        /// attribute.
        /// </summary>
        [XmlElement]
        public string FlowDocData { get; set; }
    }
}
