// Stand-in for the CGT colour engine (CalColorLibCOM, an outside COM library). It reads MDFF files (patches, and for a
// calibration their measured XYZ), fits a plain display model (a 3x3 matrix from linear RGB to XYZ plus black, and the
// grayscale tone response: the target's power law where no gray between black and white was measured, the target's
// primaries balanced to the measured white where only grays were) and writes what its callers push to the display: a 3D
// LUT (.3dl/.cube), a 1D LUT (.1dl), a pre-matrix-post LUT (.pmp), an ICC profile (.icc/.icm) or a CSV of measured and
// target results. Targets come from the command line it was given: "/supermatrix <gamut>" (Rec709, sRGB, DCI_P3, P3_D65,
// BT2020), "/supergamma <exponent>", "/3dlut <size>", "/limited". Given a 3D LUT (.3dl/.cube) instead of an MDFF, it
// retargets that LUT to the command's size.
// MDFF text: "MDFF 1", "DataRange <1 full|2 SMPTE|3 SMPTE+>", then one line per patch "R G B [X Y Z]" (stimulus 0..1).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Cal.CalIO;

namespace CalWinCOM
{
    public class CalColorLibCOM
    {
        // The EOTFs the engine calibrates to, by GammaFormulas value; a display's CGT commands name one of them.
        public static Dictionary<short, string> SupportedEOTF = new Dictionary<short, string>
        {
            { (short)GammaFormulas.StdGamma, "Gamma" },
            { (short)GammaFormulas.BT1886_MINMAX, "BT1886" },
            { (short)GammaFormulas.BT1886_MINMAX_RATIO, "BT1886" },
        };

        private static readonly CultureInfo C = CultureInfo.InvariantCulture;
        private short dataRange = 1;
        private bool validate;
        private string command;

        public void SetMDFFDataRange(short range)
        {
            if (range < 1 || range > 3)
                throw new ArgumentOutOfRangeException(nameof(range));
            dataRange = range;
        }

        // When set, GenerateMDFF refuses patch sets with values out of range or repeated patches.
        public bool SetValidateMDFF(bool on)
        {
            validate = on;
            return true;
        }

        // A patch set CSV (the last three numbers of a line are R,G,B: 0..1, else percent as the program reads patch sets, else
        // 8/10-bit codes; headers skipped) to an MDFF.
        public bool GenerateMDFF(string csvFile, string mdffFile)
        {
            if (!File.Exists(csvFile))
                return false;
            var rows = new List<double[]>();
            foreach (string line in File.ReadAllLines(csvFile))
            {
                double[] v = Numbers(line.Split(',', ';', '\t'));
                if (v.Length >= 3)
                    rows.Add(v.Skip(v.Length - 3).ToArray());
            }
            if (rows.Count == 0)
                return false;
            double max = rows.Max(r => r.Max());
            double scale = max <= 1 ? 1 : max <= 100 ? 100 : max <= 255 ? 255 : 1023;
            var patches = rows.Select(r => r.Select(x => x / scale).ToArray()).ToList();
            if (validate && (patches.Any(p => p.Any(x => x < 0 || x > 1))
                || patches.Select(p => string.Join(" ", p.Select(x => x.ToString("0.####", C)))).Distinct().Count() != patches.Count))
                return false;
            WriteMDFF(mdffFile, patches, dataRange);
            return true;
        }

        // A PQ patch set fitted to the display: the patches (PQ signals) are spread over the signal range up to the PQ code of
        // the display's measured peak (the largest Y of the results CSV of a Matrix_LUT read), where signals above it add nothing.
        public bool GenerateMDFF_PQ(string csvFile, string mdffFile, string lchvFile)
        {
            if (!File.Exists(lchvFile) || !GenerateMDFF(csvFile, mdffFile))
                return false;
            double peak = File.ReadAllLines(lchvFile).Skip(1).Select(l => Numbers(l.Split(','))).Where(v => v.Length >= 6).Select(v => v[4]).DefaultIfEmpty(0).Max();
            if (peak <= 0)
                return false;
            double code = Formulas.PQ_FromLuminance(peak);
            var patches = ReadMDFF(mdffFile).Select(p => p.Take(3).Select(v => v * code).ToArray())
                .GroupBy(p => string.Join(" ", p.Select(v => v.ToString("0.######", C)))).Select(g => g.First());
            WriteMDFF(mdffFile, patches, dataRange);
            return true;
        }

        public bool SetCGTCommand(string cgtCommand)
        {
            if (string.IsNullOrWhiteSpace(cgtCommand))
                return false;
            command = cgtCommand;
            return GetTarget(out _, out _);
        }

        // Runs the command set last on an MDFF of measurements (none: a profile of the targets alone) into outFile.
        public bool ExecuteCGT(string inFile, string outFile)
        {
            CalGamut target;
            double gamma;
            if (command == null || string.IsNullOrEmpty(outFile) || !GetTarget(out target, out gamma))
                return false;
            DisplayModel display = null;
            CubeLUT_Control source = null;
            string inExt = Path.GetExtension(inFile ?? "").ToLowerInvariant();
            if (inExt == ".3dl" || inExt == ".cube")
            {
                // Retargeting a 3D LUT: it is resampled to the command's cube size and written in the output's format.
                source = new CubeLUT_Control(2);
                try
                {
                    source.LoadFromFile(inFile);
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is FormatException)
                {
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(inFile))
            {
                if (!File.Exists(inFile) || (display = DisplayModel.Fit(ReadMDFF(inFile), gamma, target.RGB_to_XYZ)) == null)
                    return false;
            }
            string ext = Path.GetExtension(outFile).ToLowerInvariant();
            if (ext == ".icc" || ext == ".icm")
            {
                File.WriteAllBytes(outFile, display == null
                    ? IccProfile(target.RGB_to_XYZ, Enumerable.Range(0, 256).Select(i => Math.Pow(i / 255.0, gamma)).ToArray())
                    : IccProfile(display.Matrix, display.Response));
                return true;
            }
            if (display == null && (source == null || (ext != ".3dl" && ext != ".cube")))
                return false;
            Func<double[], double[]> drive = source != null ? (Func<double[], double[]>)source.Apply
                : rgb => display.Drive(target.RGB_to_XYZ, rgb.Select(v => Math.Pow(v, gamma)).ToArray());
            bool limited = source == null && command.Contains("/limited");
            Func<double, double> level = d => limited ? (16 + 219 * d) / 255.0 : d;
            var sb = new StringBuilder();
            switch (ext)
            {
                case ".3dl":
                case ".cube":
                    int n = (int)Option("/3dlut", 17);
                    bool is3dl = ext == ".3dl";
                    sb.AppendLine(is3dl ? string.Join(" ", Enumerable.Range(0, n).Select(i => (i * 1023 / (n - 1)).ToString(C))) : "LUT_3D_SIZE " + n);
                    for (int a = 0; a < n; a++)
                        for (int b = 0; b < n; b++)
                            for (int c = 0; c < n; c++)
                            {
                                // .3dl: blue fastest; .cube: red fastest.
                                double[] rgb = is3dl ? new[] { a, b, c }.Select(i => i / (n - 1.0)).ToArray() : new[] { c, b, a }.Select(i => i / (n - 1.0)).ToArray();
                                double[] d = drive(rgb).Select(level).ToArray();
                                sb.AppendLine(is3dl ? string.Join(" ", d.Select(v => Math.Round(v * 4095).ToString(C))) : string.Join(" ", d.Select(v => v.ToString("0.000000", C))));
                            }
                    break;
                case ".1dl":
                    // Grayscale only: each channel's drive that makes a gray level follow the target gamma.
                    for (int i = 0; i < 256; i++)
                        sb.AppendLine(string.Join(" ", Enumerable.Repeat(level(display.InverseResponse(Math.Pow(i / 255.0, gamma))), 3).Select(v => v.ToString("0.000000", C))));
                    break;
                case ".pmp":
                    // Pre-matrix-post: the target EOTF per channel, the matrix from target-linear to display-linear RGB, the
                    // display's inverse response per channel (256 steps each).
                    double[,] mx = display.LinearMatrix(target.RGB_to_XYZ);
                    sb.AppendLine("# CalMAN CGT pre-matrix-post LUT");
                    sb.AppendLine("PRE 256");
                    for (int i = 0; i < 256; i++)
                        sb.AppendLine(string.Join(" ", Enumerable.Repeat(Math.Pow(i / 255.0, gamma).ToString("0.00000000", C), 3)));
                    sb.AppendLine("MATRIX");
                    for (int i = 0; i < 3; i++)
                        sb.AppendLine(string.Join(" ", Enumerable.Range(0, 3).Select(j => mx[i, j].ToString("0.00000000", C))));
                    sb.AppendLine("POST 256");
                    for (int i = 0; i < 256; i++)
                        sb.AppendLine(string.Join(" ", Enumerable.Repeat(level(display.InverseResponse(i / 255.0)).ToString("0.000000", C), 3)));
                    break;
                case ".csv":
                    // Each measured patch: its measured XYZ and the XYZ the target gives it.
                    sb.AppendLine("R,G,B,X,Y,Z,Target X,Target Y,Target Z");
                    foreach (double[] p in display.Points)
                    {
                        double[] t = display.TargetXYZ(target.RGB_to_XYZ, p.Take(3).Select(v => Math.Pow(v, gamma)).ToArray());
                        sb.AppendLine(string.Join(",", p.Concat(t).Select(v => v.ToString("0.#####", C))));
                    }
                    break;
                default:
                    return false;
            }
            File.WriteAllText(outFile, sb.ToString());
            return true;
        }

        public static void WriteMDFF(string path, IEnumerable<double[]> rows, short dataRange)
        {
            var sb = new StringBuilder("MDFF 1\r\nDataRange " + dataRange + "\r\n");
            foreach (double[] r in rows)
                sb.AppendLine(string.Join(" ", r.Select(v => v.ToString("0.######", C))));
            File.WriteAllText(path, sb.ToString());
        }

        public static List<double[]> ReadMDFF(string path)
        {
            return File.ReadAllLines(path).Skip(2).Select(l => Numbers(l.Split(' '))).Where(v => v.Length >= 3).ToList();
        }

        private static double[] Numbers(string[] parts)
        {
            double v;
            return parts.Where(p => double.TryParse(p.Trim(), NumberStyles.Float, C, out v)).Select(p => double.Parse(p.Trim(), C)).ToArray();
        }

        private double Option(string flag, double fallback)
        {
            string[] parts = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int i = Array.IndexOf(parts, flag);
            double v;
            return i >= 0 && i + 1 < parts.Length && double.TryParse(parts[i + 1], NumberStyles.Float, C, out v) ? v : fallback;
        }

        private bool GetTarget(out CalGamut gamut, out double gamma)
        {
            string[] parts = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int i = Array.IndexOf(parts, "/supermatrix");
            string name = i >= 0 && i + 1 < parts.Length ? parts[i + 1] : "Rec709";
            gamut = new CalGamut(name, false, false, null, true);
            gamma = Option("/supergamma", 2.4);
            return gamut.SetStandard(name) && gamma > 0;
        }

        #region ICC

        // A v2 display profile (matrix/TRC): primaries adapted to D50 with Bradford, one tone curve for all channels.
        private static byte[] IccProfile(double[,] rgbToXYZ, double[] response)
        {
            double[] white = Formulas.Multiply(rgbToXYZ, new[] { 1.0, 1, 1 });
            double[,] adapt = Bradford(white, new[] { 0.9642, 1.0, 0.8249 });
            double[,] m = Formulas.Multiply(adapt, rgbToXYZ);
            var tags = new List<KeyValuePair<string, byte[]>>
            {
                Tag("desc", Desc("CalMAN CGT profile")),
                Tag("cprt", Concat(Sig("text"), new byte[4], Encoding.ASCII.GetBytes("No copyright\0"))),
                Tag("wtpt", XYZType(0.9642, 1.0, 0.8249)),
                Tag("rXYZ", XYZType(m[0, 0], m[1, 0], m[2, 0])),
                Tag("gXYZ", XYZType(m[0, 1], m[1, 1], m[2, 1])),
                Tag("bXYZ", XYZType(m[0, 2], m[1, 2], m[2, 2])),
            };
            byte[] curve = Concat(Sig("curv"), new byte[4], U32(response.Length),
                Concat(response.Select(v => U16((int)Math.Round(Math.Max(0, Math.Min(1, v)) * 65535))).ToArray()));
            tags.AddRange(new[] { "rTRC", "gTRC", "bTRC" }.Select(t => Tag(t, curve)));

            int offset = 128 + 4 + 12 * tags.Count;
            var table = new List<byte[]> { U32(tags.Count) };
            var data = new List<byte[]>();
            foreach (var t in tags)
            {
                byte[] padded = Concat(t.Value, new byte[(4 - t.Value.Length % 4) % 4]);
                table.Add(Concat(Sig(t.Key), U32(offset), U32(t.Value.Length)));
                data.Add(padded);
                offset += padded.Length;
            }
            DateTime now = DateTime.UtcNow;
            byte[] header = Concat(U32(offset), new byte[4], new byte[] { 2, 0x10, 0, 0 }, Sig("mntr"), Sig("RGB "), Sig("XYZ "),
                Concat(new[] { now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second }.Select(U16).ToArray()),
                Sig("acsp"), new byte[24], new byte[4], XYZType(0.9642, 1.0, 0.8249).Skip(8).ToArray(), new byte[48]);
            return Concat(header, Concat(table.ToArray()), Concat(data.ToArray()));
        }

        private static double[,] Bradford(double[] from, double[] to)
        {
            var b = new[,] { { 0.8951, 0.2664, -0.1614 }, { -0.7502, 1.7135, 0.0367 }, { 0.0389, -0.0685, 1.0296 } };
            double[] s = Formulas.Multiply(b, from), d = Formulas.Multiply(b, to);
            var scale = new double[3, 3];
            for (int i = 0; i < 3; i++)
                scale[i, i] = d[i] / s[i];
            return Formulas.Multiply(Formulas.Invert(b), Formulas.Multiply(scale, b));
        }

        private static KeyValuePair<string, byte[]> Tag(string sig, byte[] data) { return new KeyValuePair<string, byte[]>(sig, data); }
        private static byte[] Sig(string s) { return Encoding.ASCII.GetBytes(s); }
        private static byte[] U16(int v) { return new[] { (byte)(v >> 8), (byte)v }; }
        private static byte[] U32(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        private static byte[] S15F16(double v) { return U32((int)Math.Round(v * 65536)); }
        private static byte[] XYZType(double x, double y, double z) { return Concat(Sig("XYZ "), new byte[4], S15F16(x), S15F16(y), S15F16(z)); }
        private static byte[] Concat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }

        private static byte[] Desc(string text)
        {
            byte[] ascii = Encoding.ASCII.GetBytes(text + "\0");
            return Concat(Sig("desc"), new byte[4], U32(ascii.Length), ascii, new byte[4 + 4 + 2 + 1 + 67]);
        }

        #endregion

        // The measured display: XYZ = black + Matrix * (tone response of each channel's stimulus).
        private class DisplayModel
        {
            public List<double[]> Points;
            public double[] Black;
            public double[,] Matrix;
            public double[] Response = new double[256];
            private double[,] inverse;

            public static DisplayModel Fit(List<double[]> points, double gamma, double[,] target)
            {
                points = points.Where(p => p.Length >= 6).ToList();
                double[] black = points.FirstOrDefault(p => p[0] == 0 && p[1] == 0 && p[2] == 0);
                double[] white = points.FirstOrDefault(p => p[0] == 1 && p[1] == 1 && p[2] == 1);
                if (white == null || points.Count < 4)
                    return null;
                var m = new DisplayModel { Points = points, Black = black == null ? new double[3] : black.Skip(3).Take(3).ToArray() };
                // Tone response through the measured grays (relative Y), 0 and 1 at black and white.
                var grays = points.Where(p => p[0] == p[1] && p[1] == p[2]).Select(p => new[] { p[0], (p[4] - m.Black[1]) / (white[4] - m.Black[1]) })
                    .Concat(new[] { new[] { 0.0, 0 }, new[] { 1.0, 1 } }).GroupBy(g => g[0]).Select(g => g.First()).OrderBy(g => g[0]).ToList();
                for (int i = 0; i < 256; i++)
                {
                    double s = i / 255.0;
                    int k = Math.Max(1, grays.FindIndex(g => g[0] >= s));
                    double[] a = grays[k - 1], b = grays[k];
                    // A power law between neighbouring grays (through the origin below the first), else a straight line.
                    double y = a[1] + (b[1] - a[1]) * (s - a[0]) / (b[0] - a[0]);
                    if (a[0] > 0 && a[1] > 0 && b[1] > 0)
                        y = a[1] * Math.Pow(s / a[0], Math.Log(b[1] / a[1]) / Math.Log(b[0] / a[0]));
                    else if (a[0] == 0 && b[0] < 1 && b[1] > 0 && s > 0)
                        y = b[1] * Math.Pow(s / b[0], Math.Log(b[1]) / Math.Log(b[0]));
                    m.Response[i] = grays.Count == 2 ? Math.Pow(s, gamma) : Math.Max(0, y);
                }
                m.Matrix = new double[3, 3];
                if (points.All(p => p[0] == p[1] && p[1] == p[2]))
                {
                    // Grays only: the target's primaries, each scaled so that together they give the measured white.
                    double[] scale = Formulas.Multiply(Formulas.Invert(target), white.Skip(3).Select((v, i) => v - m.Black[i]).ToArray());
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++)
                            m.Matrix[i, j] = target[i, j] * scale[j];
                    m.inverse = Formulas.Invert(m.Matrix);
                    return m;
                }
                // Matrix: least squares of XYZ - black on the linearised stimuli of every patch.
                var ltl = new double[3, 3];
                var ltx = new double[3, 3];
                foreach (double[] p in points)
                {
                    double[] l = p.Take(3).Select(m.Linear).ToArray();
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++)
                        {
                            ltl[i, j] += l[i] * l[j];
                            ltx[i, j] += l[i] * (p[3 + j] - m.Black[j]);
                        }
                }
                double[,] mt = Formulas.Multiply(Formulas.Invert(ltl), ltx);
                if (mt.Cast<double>().Any(v => double.IsNaN(v) || double.IsInfinity(v)))
                    return null;
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        m.Matrix[i, j] = mt[j, i];
                m.inverse = Formulas.Invert(m.Matrix);
                return m;
            }

            public double Linear(double s)
            {
                double f = Math.Max(0, Math.Min(1, s)) * 255;
                int i = Math.Min(254, (int)f);
                return Response[i] + (Response[i + 1] - Response[i]) * (f - i);
            }

            public double InverseResponse(double y)
            {
                int i = 0;
                while (i < 254 && Response[i + 1] < y)
                    i++;
                double span = Response[i + 1] - Response[i];
                return Math.Max(0, Math.Min(1, (i + (span > 0 ? (y - Response[i]) / span : 0)) / 255.0));
            }

            // Target XYZ of target-linear RGB: the target white scaled to the brightest white the display can show in it.
            public double[] TargetXYZ(double[,] targetMatrix, double[] linear)
            {
                double[] d = Formulas.Multiply(inverse, Formulas.Multiply(targetMatrix, new[] { 1.0, 1, 1 }));
                double k = 1 / d.Max();
                double[] xyz = Formulas.Multiply(targetMatrix, linear);
                return xyz.Select((v, i) => Black[i] + k * v).ToArray();
            }

            // Display-linear RGB of target-linear RGB (the target white scaled as in TargetXYZ).
            public double[,] LinearMatrix(double[,] targetMatrix)
            {
                double[] d = Formulas.Multiply(inverse, Formulas.Multiply(targetMatrix, new[] { 1.0, 1, 1 }));
                double[,] m = Formulas.Multiply(inverse, targetMatrix);
                double k = 1 / d.Max();
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        m[i, j] *= k;
                return m;
            }

            public double[] Drive(double[,] targetMatrix, double[] linear)
            {
                double[] xyz = TargetXYZ(targetMatrix, linear);
                double[] lin = Formulas.Multiply(inverse, xyz.Select((v, i) => v - Black[i]).ToArray());
                return lin.Select(v => InverseResponse(Math.Max(0, Math.Min(1, v)))).ToArray();
            }
        }
    }
}
