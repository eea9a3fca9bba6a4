using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cal.CalIO
{
    // A connected display: its controls, LUTs, CMS, ICC, LUT point sets and wall layout, and file pushes.
    public class DisplayHardwareResponse : ContextHardwareResponse
    {
        public DisplayHardwareResponse(DisplayDevice display, string address)
            : base(display)
        {
            Display = display;
            XMLInit = new XML_DisplayInit
            {
                DeviceName = display.Name,
                SerialNumber = display.SerialNumber,
                Connection = display.Connection,
                Address = address,
                DisplayInfo = display.Manufacturer + " " + display.Model
            };
            // The program profiles the display itself (CreateICC_Command) when the colour engine makes no ICC profile for it.
            LEGACY_ICC = !display.CGTCommands.Any(c => c.Command != null && c.Command.Contains("/iccprofile"));
        }

        public DisplayDevice Display { get; private set; }
        public XML_DisplayInit XMLInit { get; private set; }

        #region Display state

        public IEnumerable<DynamicControl> AvailableControls { get { return Display.Controls; } }
        public GrayscaleLUT ActiveGrayscaleLUT { get { return Display.ActiveGrayscaleLUT; } }
        public CubeLUT_Control Cube_LUT { get { return Display.Cube_LUT; } }
        public CMS_Controls CMS { get { return Display.CMS; } }
        public PatternAdaptive3D_Spline Pattern3DLUT { get { return Display.Pattern3DLUT; } }
        public IEnumerable<DisplayWallSegment> WallSegments { get { return Display.WallSegments; } }
        public int WallCols { get { return Display.WallCols; } }
        public int WallRows { get { return Display.WallRows; } }
        public bool IsDisplayWall { get { return WallCols * WallRows > 1; } }
        public string LuminanceKey { get { return Display.LuminanceKey; } }
        public CGTCommand[] CGT { get { return Display.CGTCommands; } }
        public bool HasICC { get { return Display.SupportsICC; } }
        public bool IsVideo { get { return Display.IsVideo; } set { Display.IsVideo = value; } }
        public bool IsFastUpdate { get { return AvailableControls.All(c => c.IsFastUpdate); } }
        public bool IsVirtualLutEnabled { get { return Display.IsVirtualLutEnabled; } }
        public IEnumerable<DatapointSetDescription> DataPointsAvailable { get { return Display.DataPointsAvailable; } }

        public ushort MemoryID
        {
            get { return Display.MemoryID; }
            set { Display.MemoryID = value; OnPropertyChanged("MemoryID"); }
        }

        public string MemoryName
        {
            get { return Display.MemoryName; }
            set { Display.MemoryName = value; OnPropertyChanged("MemoryName"); }
        }

        public DatapointSetDescription DataPoints
        {
            get { return Display.DataPoints; }
            set { Display.DataPoints = value; OnPropertyChanged("DataPoints"); OnPropertyChanged("ActiveGrayscaleLUT"); }
        }

        // The 3D LUT node levels (a 0/1 mask over 8-bit levels; its count of ones is the cube size).
        public DatapointSetDescription CubeDataPoints
        {
            get
            {
                int n = Cube_LUT.Size;
                int[] levels = Enumerable.Range(0, n).Select(i => (int)Math.Round(255.0 * i / (n - 1))).ToArray();
                return DatapointSetDescription.FromLevels("CUBE" + n, levels, IsVideo, Display.LutOutputMax);
            }
        }

        public bool SupportsGains
        {
            get { return new[] { "RedGain", "GreenGain", "BlueGain" }.All(k => Display.GetControl(k) != null); }
        }

        public bool SupportsLuminance
        {
            get { return !string.IsNullOrEmpty(LuminanceKey) && Display.GetControl(LuminanceKey) != null; }
        }

        public bool SupportsCGT { get { return CGT.Length > 0; } }
        public string NonUniform3DL { get; set; } = "";
        public bool PatchsetPQOptimization { get; set; }
        public bool CGTPatchRandomize { get; set; }
        public bool LEGACY_ICC { get; set; }
        public bool CGTDriftTrack { get; set; }
        public bool Enable3DUGS { get; set; }
        public bool CGTLimited { get; set; }
        public bool CGTVideoScale { get; set; }

        // Reads the controls back from the display (after the display was changed elsewhere).
        public void ReinitDDC_Data()
        {
            foreach (DynamicControl c in AvailableControls)
            {
                c.SetFromDevice(c.Value);
            }
            OnPropertyChanged("AvailableControls");
        }

        #endregion

        #region File pushes

        public bool LoadLUT_FromFile(string path, string kind)
        {
            if (kind == "3D")
            {
                Cube_LUT.LoadFromFile(path);
                Display.Write3DLUT();
                OnPropertyChanged("Cube_LUT");
                return true;
            }
            return Load1DLutFromFile(path);
        }

        // A .1dl file: one "r g b" line per input step, code values or 0..1.
        public bool Load1DLutFromFile(string path)
        {
            List<double[]> rows = new List<double[]>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                double[] v = new double[3];
                if (parts.Length >= 3 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out v[0])
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v[1])
                    && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out v[2]))
                {
                    rows.Add(v);
                }
            }
            if (rows.Count < 2)
            {
                return false;
            }
            double max = rows.Max(r => r.Max());
            double scale = max <= 1 ? 1 : Math.Pow(2, Math.Ceiling(Math.Log(max + 1, 2))) - 1;
            foreach (GrayscaleLUTPoint p in ActiveGrayscaleLUT.LUT.Values)
            {
                double[] row = rows[(int)Math.Round(p.BitLevel / 255.0 * (rows.Count - 1))];
                p.Red = row[0] / scale * Display.LutOutputMax;
                p.Green = row[1] / scale * Display.LutOutputMax;
                p.Blue = row[2] / scale * Display.LutOutputMax;
            }
            Display.Write1DLUT();
            return true;
        }

        public bool CGT_Lut(string path)
        {
            return LoadLUT_FromFile(path, "3D");
        }

        public bool CGT_ICC(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            return Display.WriteICC(File.ReadAllBytes(path));
        }

        // Sends a colour-engine output file by its kind: 3D LUT, 1D LUT or ICC profile.
        public bool CGT_File(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            switch (ext)
            {
                case ".3dl":
                case ".cube":
                    return CGT_Lut(path);
                case ".1dl":
                    return Load1DLutFromFile(path);
                case ".icc":
                case ".icm":
                    return CGT_ICC(path);
                default:
                    return false;
            }
        }

        // The validation results (CSV "R,G,B,X,Y,Z,..." of the colour engine) to a display that calibrates itself from them.
        public bool CVT_File(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            double[][] points = File.ReadAllLines(path).Select(l => Numbers(l.Split(','))).Where(v => v.Length >= 6)
                .Select(v => v.Take(6).ToArray()).ToArray();
            return points.Length > 0 && Display.ReceiveMeasurements(RunType.CreateValidation, points);
        }

        // A pre-matrix-post LUT file of the colour engine ("PRE n", n lines "r g b"; "MATRIX", 3 lines; "POST n", n lines), baked
        // into the 3D LUT (post(matrix * pre(rgb)) at each node): the display's own 1D LUTs are too coarse for linear light.
        public bool CGT_PreMatrixPost(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            var sections = new Dictionary<string, List<double[]>>();
            List<double[]> current = null;
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string word = line.Split(' ')[0].ToUpperInvariant();
                if (word == "PRE" || word == "MATRIX" || word == "POST")
                {
                    sections[word] = current = new List<double[]>();
                }
                else if (current != null)
                {
                    current.Add(Numbers(line.Split(' ', '\t')));
                }
            }
            List<double[]> pre, matrix, post;
            if (!sections.TryGetValue("PRE", out pre) || !sections.TryGetValue("MATRIX", out matrix) || !sections.TryGetValue("POST", out post)
                || pre.Count < 2 || post.Count < 2 || matrix.Count != 3 || pre.Concat(matrix).Concat(post).Any(r => r.Length != 3))
            {
                return false;
            }
            int n = Cube_LUT.Size;
            double[] nodes = new double[n * n * n * 3];
            for (int b = 0; b < n; b++)
                for (int g = 0; g < n; g++)
                    for (int r = 0; r < n; r++)
                    {
                        double[] lin = { Curve(pre, 0, r / (n - 1.0)), Curve(pre, 1, g / (n - 1.0)), Curve(pre, 2, b / (n - 1.0)) };
                        for (int c = 0; c < 3; c++)
                        {
                            double v = matrix[c][0] * lin[0] + matrix[c][1] * lin[1] + matrix[c][2] * lin[2];
                            nodes[((b * n + g) * n + r) * 3 + c] = Curve(post, c, v);
                        }
                    }
            Cube_LUT.SetNodes(n, nodes, path);
            Display.Write3DLUT();
            OnPropertyChanged("Cube_LUT");
            return true;
        }

        // A curve of input steps 0..1 (one row per step) at v, channel c, linear between steps.
        static double Curve(List<double[]> rows, int c, double v)
        {
            double pos = Math.Max(0, Math.Min(1, v)) * (rows.Count - 1);
            int i = Math.Min((int)pos, rows.Count - 2);
            return rows[i][c] + (rows[i + 1][c] - rows[i][c]) * (pos - i);
        }

        // A Dolby Vision display takes the measured MDFF itself and calibrates from it.
        public bool CGT_DV(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            double[][] points = CalWinCOM.CalColorLibCOM.ReadMDFF(path).Where(v => v.Length >= 6).Select(v => v.Take(6).ToArray()).ToArray();
            return points.Length > 0 && Display.ReceiveMeasurements(RunType.CGT, points);
        }

        static double[] Numbers(string[] parts)
        {
            var values = new List<double>();
            foreach (string part in parts)
            {
                double v;
                if (double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    values.Add(v);
                }
            }
            return values.ToArray();
        }

        #endregion

        #region Config save/restore

        // Saves control values, 1D LUTs, 3D LUT and CMS as JSON.
        public bool SaveConfig(string path)
        {
            try
            {
                JObject o = new JObject
                {
                    ["Display"] = DisplayName,
                    ["Controls"] = new JObject(AvailableControls.Where(c => c.Type != DisplayControlTypes.TextControl).Select(c => new JProperty(c.Key, c.Value))),
                    ["LUT1D"] = LutToJson(ActiveGrayscaleLUT),
                    ["Pre1D"] = LutToJson(Display.Pre1DLUT),
                    ["CubeSize"] = Cube_LUT.Size,
                    ["Cube"] = new JArray(Cube_LUT.Nodes),
                    ["CMS"] = new JObject(CMS.All.Select(c => new JProperty(c.Name, new JArray(c.Hue, c.Saturation, c.Luminance, c.Red, c.Green, c.Blue))))
                };
                File.WriteAllText(path, o.ToString(Formatting.Indented));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool RestoreConfig(string path)
        {
            try
            {
                JObject o = JObject.Parse(File.ReadAllText(path));
                foreach (JProperty p in ((JObject)o["Controls"]).Properties())
                {
                    DynamicControl c = Display.GetControl(p.Name);
                    if (c != null)
                    {
                        c.Value = (double)p.Value;
                    }
                }
                LutFromJson(ActiveGrayscaleLUT, (JObject)o["LUT1D"]);
                LutFromJson(Display.Pre1DLUT, (JObject)o["Pre1D"]);
                Cube_LUT.SetNodes((int)o["CubeSize"], ((JArray)o["Cube"]).Select(t => (double)t).ToArray(), path);
                foreach (CMS_ColorControl c in CMS.All)
                {
                    JArray a = o["CMS"]?[c.Name] as JArray;
                    if (a != null)
                    {
                        c.Hue = (double)a[0]; c.Saturation = (double)a[1]; c.Luminance = (double)a[2];
                        c.Red = (double)a[3]; c.Green = (double)a[4]; c.Blue = (double)a[5];
                    }
                }
                return Display.Commit();
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is NullReferenceException || e is InvalidCastException || e is ArgumentException)
            {
                return false;
            }
        }

        static JObject LutToJson(GrayscaleLUT lut)
        {
            return new JObject(lut.LUT.Select(kv => new JProperty(kv.Key.ToString(CultureInfo.InvariantCulture), new JArray(kv.Value.Red, kv.Value.Green, kv.Value.Blue, kv.Value.Luma))));
        }

        static void LutFromJson(GrayscaleLUT lut, JObject o)
        {
            if (o == null)
            {
                return;
            }
            foreach (JProperty p in o.Properties())
            {
                GrayscaleLUTPoint point;
                if (lut.LUT.TryGetValue(int.Parse(p.Name, CultureInfo.InvariantCulture), out point))
                {
                    JArray a = (JArray)p.Value;
                    point.Red = (double)a[0]; point.Green = (double)a[1]; point.Blue = (double)a[2]; point.Luma = (double)a[3];
                }
            }
        }

        #endregion
    }
}
