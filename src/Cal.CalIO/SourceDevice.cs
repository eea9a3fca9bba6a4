using System.Collections.Generic;

namespace Cal.CalIO
{
    // A pattern source driver object: shows RGB and specialty patterns, sends HDR metadata, keeps user patterns, reads EDID.
    public abstract class SourceDevice : HardwareDevice
    {
        HDRMetadataModes hdrMode = HDRMetadataModes.Off;

        public virtual bool IsAutomated { get { return true; } }
        public virtual bool IsIR { get { return false; } }
        public abstract bool SupportsUserPatterns { get; }
        public abstract bool SupportsGetEdid { get; }
        public abstract IEnumerable<SpecialtyPattern> SpecialtyPatterns { get; }
        public abstract IEnumerable<string> UserPatterns { get; }

        public HDRMetadataModes HDRMetaDataMode
        {
            get { return hdrMode; }
            set
            {
                if (value != hdrMode)
                {
                    hdrMode = value;
                    SendHDRMetadata(value);
                    OnPropertyChanged("HDRMetaDataMode");
                }
            }
        }

        // The generator's network (APPLICATION_SHELL.ShowWifi): its Wi-Fi interface and channel (-1 when not set).
        public int WifiInterface { get; set; }
        public int WifiChannel { get; set; } = -1;

        public abstract void ShowPattern(ISourcePattern pattern, PatternShowTypes showType);
        protected abstract void SendHDRMetadata(HDRMetadataModes mode);
        public abstract void ClearUserPatterns();
        // EDID of the sink as hex text (empty if none).
        public abstract string GetEdid();
    }
}
