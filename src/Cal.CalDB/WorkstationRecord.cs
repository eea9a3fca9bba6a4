using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using CalAppPlatform;
using Newtonsoft.Json;

namespace Cal.CalDB
{
    // The workstation as stored in its record file (Workstation.xml in the data folder).
    [XmlRoot("Workstation")]
    public class WorkstationRecord : IWorkstation, INotifyPropertyChanged
    {
        private List<IDisplays> displays = new List<IDisplays>();
        private WorkstationAuxData _AuxData = new WorkstationAuxData();
        private int pendingSelectedIndex = -1;
        private IDisplays selectedDisplay;

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlAttribute] public string Name { get; set; }

        [XmlIgnore]
        public IList<IDisplays> Displays { get { return displays; } }

        [XmlIgnore]
        public IDisplays SelectedDisplay
        {
            get { return selectedDisplay; }
            set
            {
                if (selectedDisplay != value)
                {
                    selectedDisplay = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedDisplay)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedDisplayIndex)));
                }
            }
        }

        [XmlIgnore]
        public WorkstationAuxData AuxData { get { return _AuxData; } }

        // The file SaveChanges writes; set when the record is loaded or first saved.
        [XmlIgnore, JsonIgnore]
        public string FilePath { get; set; }

        [XmlArray("Displays"), XmlArrayItem("Display"), JsonIgnore]
        public DisplayRecord[] DisplayRecords
        {
            get { return displays.Select(DisplayRecord.From).ToArray(); }
            set
            {
                displays = (value ?? new DisplayRecord[0]).Cast<IDisplays>().ToList();
                SelectedDisplayIndex = pendingSelectedIndex;
            }
        }

        [XmlAttribute, JsonIgnore]
        public int SelectedDisplayIndex
        {
            get { return SelectedDisplay == null ? -1 : displays.IndexOf(SelectedDisplay); }
            set
            {
                // The attribute is read before the displays: keep the index until they arrive.
                pendingSelectedIndex = value;
                SelectedDisplay = value >= 0 && value < displays.Count ? displays[value] : null;
            }
        }

        [XmlElement("AuxData"), JsonIgnore]
        public WorkstationAuxData AuxDataXML
        {
            get { return _AuxData; }
            set { _AuxData = value ?? new WorkstationAuxData(); }
        }

        public bool SaveChanges()
        {
            if (string.IsNullOrEmpty(FilePath))
                return false;
            try
            {
                CalXML_Writer.WriteXMLString(FilePath, this);
                return true;
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                return false;
            }
        }
    }
}
