using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Cal.CalDB
{
    // A calibration session: who calibrates what for whom, where, on which workstation and display. Saved by CalibrationDatabase
    // as one XML file in the calibrations folder of the data folder.
    [XmlRoot("Calibration")]
    public class TemporaryCalibration : INotifyPropertyChanged
    {
        private string _Name;
        private ContactRecord _Identity = new ContactRecord();
        private ContactRecord _Calibrator = new ContactRecord();
        private ContactRecord _Client = new ContactRecord();
        private ContactRecord _Location = new ContactRecord();
        private WorkstationRecord _Workstation = new WorkstationRecord();
        private DisplayRecord _Display;

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlAttribute]
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        [XmlAttribute] public DateTime Created { get; set; } = DateTime.Now;
        [XmlAttribute] public DateTime LastSaved { get; set; }

        // The calibration data file saved for this session (the workflow with its data); null until one is saved.
        [XmlAttribute] public string CalibrationFileNameFullPath { get; set; }

        // The session's record file in the calibrations folder; null until the record is saved.
        [XmlIgnore, JsonIgnore] public string RecordFilePath { get; set; }

        [XmlIgnore] public IIdentity Identity { get { return _Identity; } }
        [XmlIgnore] public ICalibrator Calibrator { get { return _Calibrator; } }
        [XmlIgnore] public IClient Client { get { return _Client; } }
        [XmlIgnore] public IClientLocation Location { get { return _Location; } }
        [XmlIgnore] public IWorkstation Workstation { get { return _Workstation; } }

        [XmlIgnore]
        public IDisplays Display
        {
            get { return _Display; }
            set
            {
                _Display = DisplayRecord.From(value);
                OnPropertyChanged(nameof(Display));
            }
        }

        [XmlElement("Identity"), JsonIgnore] public ContactRecord IdentityXML { get { return _Identity; } set { _Identity = value ?? new ContactRecord(); } }
        [XmlElement("Calibrator"), JsonIgnore] public ContactRecord CalibratorXML { get { return _Calibrator; } set { _Calibrator = value ?? new ContactRecord(); } }
        [XmlElement("Client"), JsonIgnore] public ContactRecord ClientXML { get { return _Client; } set { _Client = value ?? new ContactRecord(); } }
        [XmlElement("Location"), JsonIgnore] public ContactRecord LocationXML { get { return _Location; } set { _Location = value ?? new ContactRecord(); } }
        [XmlElement("Workstation"), JsonIgnore] public WorkstationRecord WorkstationXML { get { return _Workstation; } set { _Workstation = value ?? new WorkstationRecord(); } }
        [XmlElement("Display"), JsonIgnore] public DisplayRecord DisplayXML { get { return _Display; } set { _Display = value; } }

        // Puts the session on a workstation record (the one kept in its own file, or a new display system).
        public void UseWorkstation(WorkstationRecord workstation)
        {
            _Workstation = workstation ?? new WorkstationRecord();
            OnPropertyChanged(nameof(Workstation));
        }

        internal void UseContacts(ContactRecord identity, ContactRecord calibrator)
        {
            _Identity = identity ?? new ContactRecord();
            _Calibrator = calibrator ?? new ContactRecord();
            OnPropertyChanged(nameof(Identity));
            OnPropertyChanged(nameof(Calibrator));
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
