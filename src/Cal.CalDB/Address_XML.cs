using System.Xml.Serialization;

namespace Cal.CalDB
{
    // An address as stored in the record files.
    public class Address_XML
    {
        [XmlAttribute] public string ContactName { get; set; }
        [XmlAttribute] public string Company { get; set; }
        [XmlAttribute] public string AddressLine1 { get; set; }
        [XmlAttribute] public string AddressLine2 { get; set; }
        [XmlAttribute] public string City { get; set; }
        [XmlAttribute] public string State { get; set; }
        [XmlAttribute] public string Zip { get; set; }
        [XmlAttribute] public string Phone1 { get; set; }
        [XmlAttribute] public string Phone2 { get; set; }
    }
}
