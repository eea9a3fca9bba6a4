using System;
using System.Collections.Generic;

namespace Cal.CalIO
{
    // Calibrated controls data: for each picture mode of a display, the control values a calibration arrived at.
    public class CCDPacket
    {
        public string Header { get; set; } = "";
        public int TableEntries { get; set; }
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();
        public int DisplayID { get; set; }
        public string DisplayName { get; set; } = "";
        public List<CCDModeData> Modes { get; set; } = new List<CCDModeData>();
    }

    // The calibrated control values of one picture mode, with the targets they were calibrated to.
    public class CCDModeData
    {
        public int Mode { get; set; }
        public string Key { get; set; }
        public DateTime Time { get; set; }
        public Dictionary<string, double> Controls { get; set; } = new Dictionary<string, double>();
        public string Gamut { get; set; }
        public string GammaFormula { get; set; }
        public double Gamma { get; set; }
        public double WhiteLevelTarget { get; set; }
    }
}
