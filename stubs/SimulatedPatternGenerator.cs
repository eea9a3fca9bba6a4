// Stand-in for a pattern generator connected to the display: it sends RGB patches, specialty patterns and user
// patterns to the simulated screen, sends HDR metadata (switching the screen's EOTF) and reads the screen's EDID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cal.CalIO.Simulation
{
    public class SimulatedPatternGenerator : SourceDevice
    {
        readonly SimulatedDisplayModel screen;
        readonly List<string> userPatterns = new List<string>();
        readonly List<SpecialtyPattern> specialty = new List<SpecialtyPattern>
        {
            new SpecialtyPattern("BLACK", "BLACK", "Black"),
            new SpecialtyPattern("WHITE", "WHITE", "White"),
            new SpecialtyPattern("BRIGHTNESS", "BRIGHTNESS", "PLUGE"),
            new SpecialtyPattern("CONTRAST", "CONTRAST", "Contrast"),
            new SpecialtyPattern("GRADIENT", "GRADIENT", "Gradient"),
            new SpecialtyPattern("COLOR", "COLOR", "Color bars"),
            new SpecialtyPattern("BRIGHTNESS_RAMP", "BRIGHTNESS_RAMP", "Ramp")
        };

        public SimulatedPatternGenerator(SimulatedDisplayModel screen)
        {
            this.screen = screen;
            Name = "Simulated Pattern Generator";
            Manufacturer = "CalMAN";
            Model = "SimPG";
            SerialNumber = "PG0001";
            Firmware = "SIM-1.0";
            Connection = ConnectionMethod.Simulated;
            userPatterns.Add("X_USER_LOGO");
        }

        public override bool IsSimulated { get { return false; } }
        public override bool SupportsUserPatterns { get { return true; } }
        public override bool SupportsGetEdid { get { return true; } }
        public override IEnumerable<SpecialtyPattern> SpecialtyPatterns
        {
            get { return specialty.Concat(userPatterns.Select(u => new SpecialtyPattern(u, u, u.Replace("X_USER_", "")))).ToList(); }
        }
        public override IEnumerable<string> UserPatterns { get { return userPatterns.ToList(); } }

        public override void ShowPattern(ISourcePattern pattern, PatternShowTypes showType)
        {
            RGB_SourcePattern rgb = pattern as RGB_SourcePattern;
            if (rgb != null)
            {
                screen.SetSignal(rgb.GetSignal(), rgb.CommandWindowSize);
                return;
            }
            ANSI_Pattern ansi = pattern as ANSI_Pattern;
            if (ansi != null)
            {
                double v = ansi.IsWhiteAt(ansi.Col, ansi.Row) ? 1 : 0;
                screen.SetSignal(new[] { v, v, v }, 100);
                return;
            }
            screen.SetSignal(CentreOf(pattern.MetaCommand, showType), 100);
        }

        // The signal at the screen centre (where the meter reads) of a specialty pattern.
        double[] CentreOf(string command, PatternShowTypes showType)
        {
            if (showType == PatternShowTypes.Clear_SkipPatterns)
            {
                return new double[3];
            }
            switch ((command ?? "").ToUpperInvariant())
            {
                case "WHITE":
                case "CONTRAST":
                    return new double[] { 1, 1, 1 };
                case "GRADIENT":
                case "BRIGHTNESS_RAMP":
                    return new[] { 0.5, 0.5, 0.5 };
                case "COLOR":
                    return new double[] { 0.75, 0.75, 0 };
                case "BRIGHTNESS":
                    return new[] { 0.02, 0.02, 0.02 };
                default:
                    if (userPatterns.Contains(command))
                    {
                        return new[] { 0.5, 0.5, 0.5 };
                    }
                    return new double[3];
            }
        }

        protected override void SendHDRMetadata(HDRMetadataModes mode)
        {
            screen.HdrMode = mode;
            screen.Touch();
        }

        public override void ClearUserPatterns()
        {
            userPatterns.Clear();
            OnPropertyChanged("SpecialtyPatterns");
        }

        // The screen's EDID 1.4 base block (chromaticities and gamma from the screen), as hex.
        public override string GetEdid()
        {
            byte[] e = new byte[128];
            new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0 }.CopyTo(e, 0);
            int id = ((('S' - 'A' + 1) & 31) << 10) | ((('I' - 'A' + 1) & 31) << 5) | (('M' - 'A' + 1) & 31);
            e[8] = (byte)(id >> 8);
            e[9] = (byte)id;
            e[10] = 0x09; e[11] = 0x07;
            e[12] = 1;
            e[16] = 1; e[17] = 36;
            e[18] = 1; e[19] = 4;
            e[20] = 0xA5; e[21] = 60; e[22] = 34;
            e[23] = (byte)Math.Round(screen.Gamma * 100 - 100);
            e[24] = 0x06;
            double[,] m = screen.RgbToXyz;
            double[][] xy = new double[4][];
            for (int c = 0; c < 3; c++)
            {
                double sum = m[0, c] + m[1, c] + m[2, c];
                xy[c] = new[] { m[0, c] / sum, m[1, c] / sum };
            }
            double ws = m[0, 0] + m[0, 1] + m[0, 2] + 1 + m[2, 0] + m[2, 1] + m[2, 2];
            xy[3] = new[] { (m[0, 0] + m[0, 1] + m[0, 2]) / ws, 1 / ws };
            int[] q = xy.SelectMany(p => p).Select(v => (int)Math.Round(v * 1024)).ToArray();
            e[25] = (byte)(((q[0] & 3) << 6) | ((q[1] & 3) << 4) | ((q[2] & 3) << 2) | (q[3] & 3));
            e[26] = (byte)(((q[4] & 3) << 6) | ((q[5] & 3) << 4) | ((q[6] & 3) << 2) | (q[7] & 3));
            for (int i = 0; i < 8; i++)
            {
                e[27 + i] = (byte)(q[i] >> 2);
            }
            for (int i = 38; i < 54; i++)
            {
                e[i] = 1;
            }
            // Preferred timing 1920x1080 at 60 Hz, then the display name descriptor.
            new byte[] { 0x02, 0x3A, 0x80, 0x18, 0x71, 0x38, 0x2D, 0x40, 0x58, 0x2C, 0x45, 0x00, 0x56, 0x50, 0x21, 0x00, 0x00, 0x1E }.CopyTo(e, 54);
            e[72 + 3] = 0xFC;
            byte[] name = Encoding.ASCII.GetBytes("SimDisp 709\n");
            for (int i = 0; i < 13; i++)
            {
                e[72 + 5 + i] = i < name.Length ? name[i] : (byte)0x20;
            }
            e[127] = (byte)(256 - e.Take(127).Sum(b => b) % 256);
            return string.Concat(e.Select(b => b.ToString("X2")));
        }
    }
}
