/*
 * Serializable form of one user field: Key, Value and FieldType as XML attributes, with multivalue
 * options as ValueOption elements.
 */
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    public class XML_UserFields
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
        
        [XmlAttribute]
        public string FieldType { get; set; }

        [XmlArray]
        [XmlArrayItem("ValueOption")]
        public string[] ValueOptions { get; set; }
    }
}
