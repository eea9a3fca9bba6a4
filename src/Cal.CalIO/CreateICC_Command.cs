using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Cal.CalIO
{
    // Measures the display (black, white, full red/green/blue and a 17-step gray ramp), builds an ICC matrix/TRC display
    // profile (version 2.1 or 4.3, colorants adapted to D50 with Bradford) and loads it into the display.
    public class CreateICC_Command : CalContextCommand
    {
        const int RampSteps = 17;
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
            if (context.Options != null && context.Options.UI_Options != null && context.Options.UI_Options.ICC_Type == ICC_Types.TABLE)
            {
                throw new NotImplementedException("Table (LUT-based) ICC profiles are not written yet; matrix profiles are.");
            }
            Func<double, double, double, double[]> read = (r, g, b) =>
            {
                IOSteps.ShowStimulus(context, r, g, b);
                MeterReading m = IOSteps.Read(context);
                return new[] { m.X, m.Y, m.Z };
            };
            double[] black = read(0, 0, 0);
            double[] white = read(1, 1, 1);
            double[][] prim = { read(1, 0, 0), read(0, 1, 0), read(0, 0, 1) };
            List<double> ramp = new List<double>();
            for (int i = 0; i < RampSteps && !context.IOCancled; i++)
            {
                double v = i / (double)(RampSteps - 1);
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
            double[][] colorants = prim.Select(p => Matrix3.Multiply(chad, p.Select((v, i) => (v - black[i]) / span).ToArray())).ToArray();
            double[] trc = ramp.Select(y => Math.Max(0, Math.Min(1, (y - black[1]) / span))).ToArray();
            for (int i = 1; i < trc.Length; i++)
            {
                trc[i] = Math.Max(trc[i], trc[i - 1]);
            }
            string desc = Description ?? string.Format("{0} ({1:yyyy-MM-dd HH:mm})", context.DisplayResponse?.DisplayName ?? "Display", DateTime.Now);
            byte[] profile = Build(Version >= 4, desc, wn, chad, colorants, trc);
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

        static byte[] Build(bool v4, string desc, double[] whiteXYZ, double[,] chad, double[][] colorants, double[] trc)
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
            byte[] curve = Curve(trc);
            tags.Add(Tag("rTRC", curve));
            tags.Add(Tag("gTRC", curve));
            tags.Add(Tag("bTRC", curve));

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
            file.Write(new byte[24], 0, 24);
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
        static byte[] Curve(double[] ramp)
        {
            MemoryStream m = Typed("curv");
            Write32(m, 256);
            for (int i = 0; i < 256; i++)
            {
                double pos = i / 255.0 * (ramp.Length - 1);
                int k = Math.Min((int)pos, ramp.Length - 2);
                double v = ramp[k] + (ramp[k + 1] - ramp[k]) * (pos - k);
                ushort u = (ushort)Math.Round(Math.Max(0, Math.Min(1, v)) * 65535);
                m.WriteByte((byte)(u >> 8));
                m.WriteByte((byte)u);
            }
            return m.ToArray();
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
