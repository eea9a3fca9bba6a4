/*
 * Holds one workflow image as XML attributes, with the compression scheme stored as an enum but
 * written as its name.
 */
using System;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    public class XML_WorkflowImage
    {
        [XmlAttribute()]
        public string Name;

        [XmlAttribute()]
        public string UniqueID;

        [XmlAttribute()]
        public string HexEncodedBinary;

        [XmlAttribute()]
        public string ImageType;

        [XmlAttribute()]
        public bool ImageIsResource;

        [XmlAttribute()]
        public bool IsBase64;

        [XmlIgnore]
        public ImageCompressionScheme CompressionScheme;

        /// <summary>
        /// Parsing is case-sensitive and any failure, including a null or unknown name, is
        /// swallowed, leaving CompressionScheme at its previous value, the enum's default for a
        /// fresh object.
        /// </summary>
        [XmlAttribute("ImageCompressionScheme")]
        public string ImageCompressionScheme_XML
        {
            get { return CompressionScheme.ToString(); }
            set
            {
                try
                {
                    CompressionScheme = (ImageCompressionScheme)Enum.Parse(typeof(ImageCompressionScheme), value);
                }
                catch { }
            }
        }
    }
}
