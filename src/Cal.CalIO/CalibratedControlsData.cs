using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Cal.CalIO
{
    // Collects the calibrated control values of a display's picture modes (CCD) and saves or loads them as JSON.
    public class CalibratedControlsData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public CCDPacket CCDPacket { get; private set; } = new CCDPacket();

        // Starts a new packet: header text and the number of mode tables it will hold.
        public void SetCCDDataHeader(string header, int tableEntries)
        {
            CCDPacket = new CCDPacket { Header = header, TableEntries = tableEntries };
            Changed();
        }

        public string GetCCDDataGUID()
        {
            return CCDPacket.Guid;
        }

        public int GetCCDDataDisplayID()
        {
            return CCDPacket.DisplayID;
        }

        // Records the display's current control values (and the options' targets) as the mode's table under key.
        public void PopulateCCDModeData(DisplayHardwareResponse display, IOptions options, int mode, string key)
        {
            if (display == null)
            {
                throw new ArgumentNullException("display");
            }
            if (CCDPacket.TableEntries > 0 && (mode < 0 || mode >= CCDPacket.TableEntries))
            {
                throw new ArgumentOutOfRangeException("mode", "The CCD header holds " + CCDPacket.TableEntries + " modes.");
            }
            CCDPacket.DisplayName = display.DisplayName;
            CCDPacket.DisplayID = StableId(display.Display.SerialNumber ?? display.DisplayName);
            CCDPacket.Modes.RemoveAll(m => m.Mode == mode);
            CCDModeData data = new CCDModeData
            {
                Mode = mode,
                Key = key,
                Time = DateTime.Now,
                Controls = display.AvailableControls.Where(c => c.Type != DisplayControlTypes.TextControl).ToDictionary(c => c.Key, c => c.Value)
            };
            if (options != null)
            {
                data.Gamut = options.GamutCoordinates == null ? "" : options.GamutCoordinates.GamutName;
                data.GammaFormula = options.GammaFormula.ToString();
                data.Gamma = options.Gamma;
                data.WhiteLevelTarget = options.WhiteLevelTarget;
            }
            CCDPacket.Modes.Add(data);
            CCDPacket.Modes.Sort((a, b) => a.Mode.CompareTo(b.Mode));
            Changed();
        }

        // Removes one mode's table, or all of them for -1.
        public void ClearCCDData(int mode)
        {
            if (mode < 0)
            {
                CCDPacket.Modes.Clear();
            }
            else
            {
                CCDPacket.Modes.RemoveAll(m => m.Mode == mode);
            }
            Changed();
        }

        public void SaveCCDData(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(CCDPacket, Formatting.Indented));
        }

        public void LoadCCDData(string path)
        {
            CCDPacket packet = JsonConvert.DeserializeObject<CCDPacket>(File.ReadAllText(path));
            if (packet == null)
            {
                throw new InvalidDataException("No CCD data in " + path);
            }
            CCDPacket = packet;
            Changed();
        }

        // A display number that stays the same between runs (FNV-1a of the serial number, positive).
        static int StableId(string text)
        {
            uint h = 2166136261;
            foreach (char c in text ?? "")
            {
                h = (h ^ c) * 16777619;
            }
            return (int)(h & 0x7FFFFFFF);
        }

        void Changed()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CCDPacket"));
        }
    }
}
