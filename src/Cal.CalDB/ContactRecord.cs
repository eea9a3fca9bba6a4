using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Cal.CalDB
{
    // A named party of a calibration record (identity, calibrator, client or location) with its address, as stored in the files.
    public class ContactRecord : IIdentity, ICalibrator, IClient, IClientLocation
    {
        private TemporaryAddress _Address = new TemporaryAddress();

        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Email { get; set; }

        [XmlIgnore]
        public TemporaryAddress Address { get { return _Address; } }

        [XmlElement("Address"), JsonIgnore]
        public Address_XML AddressXML
        {
            get { return _Address.ToXML(); }
            set { _Address = TemporaryAddress.FromXML(value); }
        }
    }
}
