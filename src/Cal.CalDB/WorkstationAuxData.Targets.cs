using System.Xml.Serialization;
using Cal.CalIO;
using Newtonsoft.Json;

namespace Cal.CalDB
{
    // The workstation's colour-space targets (set by display matching, loaded into a context's options), kept in its record file.
    public partial class WorkstationAuxData
    {
        private FullColorspaceTargets _Targets = new FullColorspaceTargets();

        [XmlIgnore]
        public FullColorspaceTargets Targets
        {
            get { return _Targets; }
            set { _Targets = value ?? new FullColorspaceTargets(); }
        }

        [XmlElement("Targets"), JsonIgnore]
        public FullColorspaceTargets_XML TargetsXML
        {
            get { return _Targets.GetXML(); }
            set { _Targets = value == null ? new FullColorspaceTargets() : new FullColorspaceTargets(value); }
        }
    }
}
