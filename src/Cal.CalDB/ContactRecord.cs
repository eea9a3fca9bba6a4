using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Cal.CalDB
{
    // A named party of a calibration record (identity, calibrator, client or location) with its address, as stored in the files.
    // It tells of a change made in place (a client picked, a record edited), so the fields shown follow it.
    public class ContactRecord : IIdentity, ICalibrator, IClient, IClientLocation, INotifyPropertyChanged
    {
        private TemporaryAddress _Address = new TemporaryAddress();
        private string _Name;
        private string _Email;

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlAttribute] public string Name { get { return _Name; } set { _Name = value; OnPropertyChanged(nameof(Name)); } }
        [XmlAttribute] public string Email { get { return _Email; } set { _Email = value; OnPropertyChanged(nameof(Email)); } }

        [XmlIgnore]
        public TemporaryAddress Address { get { return _Address; } }

        [XmlElement("Address"), JsonIgnore]
        public Address_XML AddressXML
        {
            get { return _Address.ToXML(); }
            set { _Address = TemporaryAddress.FromXML(value); OnPropertyChanged(nameof(Address)); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
