using System.Collections.Generic;

namespace Cal.CalIO
{
    // A connected pattern source.
    public class SourceHardwareResponse : ContextHardwareResponse
    {
        ISourcePattern lastPattern;
        bool icc;

        public SourceHardwareResponse(SourceDevice source, string address)
            : base(source)
        {
            Source = source;
            XMLInit = new XML_SourceInit
            {
                DeviceName = source.Name,
                SerialNumber = source.SerialNumber,
                Connection = source.Connection,
                Address = address,
                SourceInfo = source.Manufacturer + " " + source.Model
            };
        }

        public SourceDevice Source { get; private set; }
        public XML_SourceInit XMLInit { get; private set; }
        public bool IsAutomated { get { return Source.IsAutomated; } }
        public bool IsIR { get { return Source.IsIR; } }
        public bool SupportsUserPatterns { get { return Source.SupportsUserPatterns; } }
        public bool SupportsGetEdid { get { return Source.SupportsGetEdid; } }
        public IEnumerable<SpecialtyPattern> SpecialtyPatterns { get { return Source.SpecialtyPatterns; } }
        // While true, reads do not change the pattern (the user shows patterns by hand).
        public bool SupressPatterns { get; set; }

        public HDRMetadataModes HDRMetaDataMode
        {
            get { return Source.HDRMetaDataMode; }
            set { Source.HDRMetaDataMode = value; }
        }

        // Patterns are sent through the ICC profile of the display (colour-managed patterns).
        public bool ICC_PatternsEnabled
        {
            get { return icc; }
            set { icc = value; OnPropertyChanged("ICC_PatternsEnabled"); }
        }

        public ISourcePattern LastPattern
        {
            get { return lastPattern; }
            private set { lastPattern = value; OnPropertyChanged("LastPattern"); }
        }

        public void ShowPattern(ISourcePattern pattern, PatternShowTypes showType)
        {
            Source.ShowPattern(pattern, showType);
            LastPattern = pattern;
        }
    }
}
