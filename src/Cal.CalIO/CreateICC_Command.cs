using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Cal.CalIO
{
    // Measures the display (black, white, full red/green/blue and a 17-step gray ramp), builds an ICC matrix/TRC display
    // profile (version 2.1 or 4.3, colorants adapted to D50 with Bradford) and loads it into the display. The table form
    // (ICC_Types.TABLE) also reads the secondaries and the gray ramp at the selected grayscale levels, and adds lut16
    // A2B0/B2A0 tags: the gray curve, then a CLUT of the eight measured corner colours (and its inverse).
    public class CreateICC_Command : CalContextCommand
    {
        const int RampSteps = 17;
        const int InverseGrid = 17;
        static readonly double[] D50 = { 0.9642, 1.0, 0.8249 };
        static readonly double[,] Bradford = { { 0.8951, 0.2664, -0.1614 }, { -0.7502, 1.7135, 0.0367 }, { 0.0389, -0.0685, 1.0296 } };

        public CreateICC_Command(int version)
        {
            Version = version;
        }

        public int Version { get; private set; }
        public string Description { get; set; }
        // The profile file written (in the temp folder).
        public string ProfilePath { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            bool table = context.Options != null && context.Options.UI_Options != null && context.Options.UI_Options.ICC_Type == ICC_Types.TABLE;
            Func<double, double, double, double[]> read = (r, g, b) => IOSteps.ShowAndReadXYZ(context, r, g, b);
            double[] black = read(0, 0, 0);
            double[] white = read(1, 1, 1);
            double[][] prim = { read(1, 0, 0), read(0, 1, 0), read(0, 0, 1) };
            double[][] sec = table ? new[] { read(0, 1, 1), read(1, 0, 1), read(1, 1, 0) } : null;
            double[] stimuli = Enumerable.Range(0, RampSteps).Select(i => i / (double)(RampSteps - 1)).ToArray();
            if (table && context.Options.SelectedGrayscaleLevels != null)
            {
                double[] sel = context.Options.SelectedGrayscaleLevels.Stimuli.Where(v => v >= 0 && v <= 1).Distinct().OrderBy(v => v).ToArray();
                if (sel.Length > 2 && sel[0] == 0 && sel[sel.Length - 1] == 1)
                {
                    stimuli = sel;
                }
            }
            List<double> ramp = new List<double>();
            foreach (double v in stimuli.TakeWhile(v => !context.IOCancled))
            {
                ramp.Add(read(v, v, v)[1]);
            }
            IOSteps.ShowBlack(context);
            if (context.IOCancled)
            {
                return;
            }
            double span = white[1] - black[1];
            if (span <= 0)
            {
                throw new InvalidOperationException("White is not brighter than black; no profile made.");
            }
            double[] wn = white.Select((v, i) => (v - black[i]) / span).ToArray();
            double[,] chad = Adaptation(wn, D50);
            Func<double[], double[]> pcs = p => Matrix3.Multiply(chad, p.Select((v, i) => (v - black[i]) / span).ToArray());
            double[][] colorants = prim.Select(pcs).ToArray();
            double[] trc = ramp.Select(y => Math.Max(0, Math.Min(1, (y - black[1]) / span))).ToArray();
            for (int i = 1; i < trc.Length; i++)
            {
                trc[i] = Math.Max(trc[i], trc[i - 1]);
            }
            string desc = Description ?? string.Format("{0} ({1:yyyy-MM-dd HH:mm})", context.DisplayResponse?.DisplayName ?? "Display", DateTime.Now);
            // CLUT corners, red slowest: K, B, G, C, R, M, Y, W.
            double[][] corners = table ? new[] { black, prim[2], prim[1], sec[0], prim[0], sec[1], sec[2], white }.Select(pcs).ToArray() : null;
            byte[] profile = Build(Version >= 4, desc, wn, chad, colorants, stimuli, trc, corners);
            ProfilePath = Path.Combine(Path.GetTempPath(), "CalMAN_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".icc");
            File.WriteAllBytes(ProfilePath, profile);
            if (context.DisplayResponse != null)
            {
                context.DisplayResponse.CGT_ICC(ProfilePath);
            }
        }

        // Bradford adaptation from the source white to the destination white.
        static double[,] Adaptation(double[] src, double[] dst)
        {
            double[] s = Matrix3.Multiply(Bradford, src), d = Matrix3.Multiply(Bradford, dst);
            double[,] scale = { { d[0] / s[0], 0, 0 }, { 0, d[1] / s[1], 0 }, { 0, 0, d[2] / s[2] } };
            return Matrix3.Multiply(Matrix3.Invert(Bradford), Matrix3.Multiply(scale, Bradford));
        }

        static byte[] Build(bool v4, string desc, double[] whiteXYZ, double[,] chad, double[][] colorants, double[] stimuli, double[] trc, double[][] corners)
        {
            List<KeyValuePair<string, byte[]>> tags = new List<KeyValuePair<string, byte[]>>
            {
                Tag("desc", v4 ? Mluc(desc) : TextDesc(desc)),
                Tag("cprt", v4 ? Mluc("No copyright, use freely") : Text("No copyright, use freely")),
                Tag("wtpt", Xyz(v4 ? D50 : whiteXYZ)),
                Tag("rXYZ", Xyz(colorants[0])),
                Tag("gXYZ", Xyz(colorants[1])),
                Tag("bXYZ", Xyz(colorants[2])),
                Tag("chad", Sf32(chad))
            };
            byte[] curve = Curve(stimuli, trc);
            tags.Add(Tag("rTRC", curve));
            tags.Add(Tag("gTRC", curve));
            tags.Add(Tag("bTRC", curve));
            if (corners != null)
            {
                tags.Add(Tag("A2B0", ForwardTable(stimuli, trc, corners)));
                tags.Add(Tag("B2A0", InverseTable(stimuli, trc, corners, colorants)));
            }

            int offset = 128 + 4 + 12 * tags.Count;
            MemoryStream body = new MemoryStream();
            MemoryStream table = new MemoryStream();
            Write32(table, (uint)tags.Count);
            foreach (KeyValuePair<string, byte[]> t in tags)
            {
                table.Write(Encoding.ASCII.GetBytes(t.Key), 0, 4);
                Write32(table, (uint)(offset + body.Length));
                Write32(table, (uint)t.Value.Length);
                body.Write(t.Value, 0, t.Value.Length);
                while (body.Length % 4 != 0)
                {
                    body.WriteByte(0);
                }
            }
            MemoryStream file = new MemoryStream();
            Write32(file, (uint)(offset + body.Length));
            file.Write(new byte[4], 0, 4);
            Write32(file, v4 ? 0x04300000u : 0x02100000u);
            foreach (string s in new[] { "mntr", "RGB ", "XYZ " })
            {
                file.Write(Encoding.ASCII.GetBytes(s), 0, 4);
            }
            DateTime now = DateTime.UtcNow;
            foreach (int v in new[] { now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second })
            {
                file.WriteByte((byte)(v >> 8));
                file.WriteByte((byte)v);
            }
            file.Write(Encoding.ASCII.GetBytes("acsp"), 0, 4);
            file.Write(new byte[20], 0, 20);
            Write32(file, 0);
            file.Write(new byte[4], 0, 4);
            foreach (double d in D50)
            {
                Write32(file, S15(d));
            }
            file.Write(new byte[128 - (int)file.Length], 0, 128 - (int)file.Length);
            table.WriteTo(file);
            body.WriteTo(file);
            return file.ToArray();
        }

        static KeyValuePair<string, byte[]> Tag(string sig, byte[] data)
        {
            return new KeyValuePair<string, byte[]>(sig, data);
        }

        static byte[] Xyz(double[] xyz)
        {
            MemoryStream m = Typed("XYZ ");
            foreach (double d in xyz)
            {
                Write32(m, S15(d));
            }
            return m.ToArray();
        }

        static byte[] Sf32(double[,] mat)
        {
            MemoryStream m = Typed("sf32");
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Write32(m, S15(mat[i, j]));
            return m.ToArray();
        }

        // A sampled curve: 256 entries, linear between the measured ramp steps.
        static byte[] Curve(double[] stimuli, double[] ramp)
        {
            MemoryStream m = Typed("curv");
            Write32(m, 256);
            for (int i = 0; i < 256; i++)
            {
                Write16(m, Interpolate(stimuli, ramp, i / 255.0));
            }
            return m.ToArray();
        }

        // y at x, linear between the points (xs rising).
        static double Interpolate(double[] xs, double[] ys, double x)
        {
            int k = 0;
            while (k < xs.Length - 2 && x > xs[k + 1])
            {
                k++;
            }
            double d = xs[k + 1] - xs[k];
            return d <= 0 ? ys[k] : ys[k] + (ys[k + 1] - ys[k]) * (x - xs[k]) / d;
        }

        // lut16Type: 3 in, 3 out, the matrix, input curves, CLUT (grid^3 nodes, first input slowest), output curves.
        static byte[] Lut16(double[,] matrix, int grid, Func<int, double, double> input, int inputEntries, double[][] clut,
            Func<int, double, double> output, int outputEntries)
        {
            MemoryStream m = Typed("mft2");
            m.Write(new byte[] { 3, 3, (byte)grid, 0 }, 0, 4);
            foreach (double d in matrix)
            {
                Write32(m, S15(d));
            }
            Write16(m, inputEntries, false);
            Write16(m, outputEntries, false);
            for (int c = 0; c < 3; c++)
                for (int i = 0; i < inputEntries; i++)
                    Write16(m, input(c, i / (inputEntries - 1.0)));
            foreach (double[] node in clut)
                foreach (double v in node)
                    Write16(m, v);
            for (int c = 0; c < 3; c++)
                for (int i = 0; i < outputEntries; i++)
                    Write16(m, output(c, i / (outputEntries - 1.0)));
            return m.ToArray();
        }

        // Device RGB to PCS XYZ: the gray curve linearises each channel, the 2x2x2 CLUT holds the measured corners.
        static byte[] ForwardTable(double[] stimuli, double[] trc, double[][] corners)
        {
            return Lut16(Identity, 2, (c, x) => Interpolate(stimuli, trc, x), 256, corners.Select(XyzNode).ToArray(), (c, x) => x, 2);
        }

        // PCS XYZ to device RGB: the matrix to the colorants' linear RGB (scaled from the PCS XYZ encoding), a CLUT that
        // inverts the corner interpolation (fixed-point steps), then the inverse gray curve.
        static byte[] InverseTable(double[] stimuli, double[] trc, double[][] corners, double[][] colorants)
        {
            double[,] fromRgb = Matrix3.FromColumns(colorants[0], colorants[1], colorants[2]), toRgb = Matrix3.Invert(fromRgb);
            double[][] clut = new double[InverseGrid * InverseGrid * InverseGrid][];
            for (int i = 0; i < clut.Length; i++)
            {
                double[] lin = { i / (InverseGrid * InverseGrid), i / InverseGrid % InverseGrid, i % InverseGrid };
                lin = lin.Select(v => v / (InverseGrid - 1)).ToArray();
                double[] target = Matrix3.Multiply(fromRgb, lin), l = lin;
                for (int it = 0; it < 20; it++)
                {
                    double[] step = Matrix3.Multiply(toRgb, target.Select((t, k) => t - Trilinear(corners, l)[k]).ToArray());
                    l = l.Select((v, k) => Math.Max(0, Math.Min(1, v + step[k]))).ToArray();
                }
                clut[i] = l;
            }
            double[,] encoded = new double[3, 3];
            for (int i = 0; i < 9; i++)
            {
                encoded[i / 3, i % 3] = toRgb[i / 3, i % 3] * 65535 / 32768;
            }
            return Lut16(encoded, InverseGrid, (c, x) => x, 2, clut, (c, y) => Interpolate(trc, stimuli, y), 1024);
        }

        static double[] Trilinear(double[][] corners, double[] l)
        {
            double[] res = new double[3];
            for (int i = 0; i < 8; i++)
            {
                double w = (i & 4) != 0 ? l[0] : 1 - l[0];
                w *= (i & 2) != 0 ? l[1] : 1 - l[1];
                w *= (i & 1) != 0 ? l[2] : 1 - l[2];
                for (int k = 0; k < 3; k++)
                    res[k] += w * corners[i][k];
            }
            return res;
        }

        // PCS XYZ in a lut16: 1.0 is 0x8000.
        static double[] XyzNode(double[] xyz)
        {
            return xyz.Select(v => v * 32768 / 65535).ToArray();
        }

        static readonly double[,] Identity = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

        // A 0..1 value as uInt16 (clamped), or a plain count.
        static void Write16(Stream s, double v, bool unit = true)
        {
            ushort u = (ushort)Math.Round(unit ? Math.Max(0, Math.Min(1, v)) * 65535 : v);
            s.WriteByte((byte)(u >> 8));
            s.WriteByte((byte)u);
        }

        static byte[] Text(string text)
        {
            MemoryStream m = Typed("text");
            byte[] b = Encoding.ASCII.GetBytes(text + "\0");
            m.Write(b, 0, b.Length);
            return m.ToArray();
        }

        static byte[] TextDesc(string text)
        {
            MemoryStream m = Typed("desc");
            byte[] b = Encoding.ASCII.GetBytes(text + "\0");
            Write32(m, (uint)b.Length);
            m.Write(b, 0, b.Length);
            m.Write(new byte[4 + 4 + 2 + 1 + 67], 0, 78);
            return m.ToArray();
        }

        static byte[] Mluc(string text)
        {
            MemoryStream m = Typed("mluc");
            byte[] b = Encoding.BigEndianUnicode.GetBytes(text);
            Write32(m, 1);
            Write32(m, 12);
            m.Write(Encoding.ASCII.GetBytes("enUS"), 0, 4);
            Write32(m, (uint)b.Length);
            Write32(m, 28);
            m.Write(b, 0, b.Length);
            return m.ToArray();
        }

        static MemoryStream Typed(string type)
        {
            MemoryStream m = new MemoryStream();
            m.Write(Encoding.ASCII.GetBytes(type), 0, 4);
            m.Write(new byte[4], 0, 4);
            return m;
        }

        static uint S15(double v)
        {
            return (uint)(int)Math.Round(v * 65536);
        }

        static void Write32(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }
    }
}
