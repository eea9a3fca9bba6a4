using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Cal.CalIO
{
    // A 3D LUT (size^3 RGB nodes, red fastest) with trilinear lookup; loads .cube and .3dl files.
    public class CubeLUT_Control : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Size { get; private set; }
        // Node outputs 0..1, index ((b * size + g) * size + r) * 3 + channel.
        public double[] Nodes { get; private set; }
        public string Source { get; private set; }

        public CubeLUT_Control(int size)
        {
            Reset(size);
        }

        public bool IsIdentity
        {
            get
            {
                for (int b = 0; b < Size; b++)
                    for (int g = 0; g < Size; g++)
                        for (int r = 0; r < Size; r++)
                        {
                            int i = ((b * Size + g) * Size + r) * 3;
                            double s = Size - 1;
                            if (Math.Abs(Nodes[i] - r / s) > 1e-9 || Math.Abs(Nodes[i + 1] - g / s) > 1e-9 || Math.Abs(Nodes[i + 2] - b / s) > 1e-9)
                                return false;
                        }
                return true;
            }
        }

        public void Reset(int size)
        {
            Size = size;
            Nodes = new double[size * size * size * 3];
            for (int b = 0; b < size; b++)
                for (int g = 0; g < size; g++)
                    for (int r = 0; r < size; r++)
                    {
                        int i = ((b * size + g) * size + r) * 3;
                        Nodes[i] = r / (double)(size - 1);
                        Nodes[i + 1] = g / (double)(size - 1);
                        Nodes[i + 2] = b / (double)(size - 1);
                    }
            Source = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Nodes"));
        }

        public void SetNodes(int size, double[] nodes, string source)
        {
            if (nodes.Length != size * size * size * 3)
            {
                throw new ArgumentException("Wrong node count for a " + size + " point cube.");
            }
            Size = size;
            Nodes = nodes;
            Source = source;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Nodes"));
        }

        public double[] Apply(double[] rgb)
        {
            double s = Size - 1;
            double[] f = rgb.Select(v => Math.Max(0, Math.Min(1, v)) * s).ToArray();
            int[] i0 = f.Select(v => Math.Min((int)Math.Floor(v), Size - 2)).ToArray();
            double[] t = { f[0] - i0[0], f[1] - i0[1], f[2] - i0[2] };
            double[] res = new double[3];
            for (int db = 0; db < 2; db++)
                for (int dg = 0; dg < 2; dg++)
                    for (int dr = 0; dr < 2; dr++)
                    {
                        double w = (dr == 1 ? t[0] : 1 - t[0]) * (dg == 1 ? t[1] : 1 - t[1]) * (db == 1 ? t[2] : 1 - t[2]);
                        int idx = (((i0[2] + db) * Size + i0[1] + dg) * Size + i0[0] + dr) * 3;
                        for (int c = 0; c < 3; c++)
                            res[c] += w * Nodes[idx + c];
                    }
            return res;
        }

        // .cube: LUT_3D_SIZE n then n^3 lines "r g b" (0..1, red fastest). .3dl: a first line of input steps, then n^3 integer lines (blue fastest).
        public void LoadFromFile(string path)
        {
            string[] lines = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
            List<double[]> rows = new List<double[]>();
            int size = 0;
            bool is3dl = Path.GetExtension(path).Equals(".3dl", StringComparison.OrdinalIgnoreCase);
            foreach (string l in lines)
            {
                if (l.StartsWith("LUT_3D_SIZE", StringComparison.OrdinalIgnoreCase))
                {
                    size = int.Parse(l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1], CultureInfo.InvariantCulture);
                    continue;
                }
                string[] parts = l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                double d;
                if (parts.Length == 3 && parts.All(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out d)))
                {
                    rows.Add(parts.Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray());
                }
                else if (is3dl && size == 0 && parts.Length > 3)
                {
                    size = parts.Length;
                }
            }
            if (size == 0)
            {
                size = (int)Math.Round(Math.Pow(rows.Count, 1 / 3.0));
            }
            if (size < 2 || rows.Count != size * size * size)
            {
                throw new InvalidDataException("Not a 3D LUT file: " + path);
            }
            double max = is3dl ? Math.Pow(2, Math.Ceiling(Math.Log(rows.Max(r => r.Max()) + 1, 2))) - 1 : 1;
            double[] nodes = new double[rows.Count * 3];
            for (int n = 0; n < rows.Count; n++)
            {
                int r, g, b;
                if (is3dl)
                {
                    b = n % size; g = (n / size) % size; r = n / (size * size);
                }
                else
                {
                    r = n % size; g = (n / size) % size; b = n / (size * size);
                }
                int idx = ((b * size + g) * size + r) * 3;
                for (int c = 0; c < 3; c++)
                    nodes[idx + c] = rows[n][c] / max;
            }
            SetNodes(size, nodes, path);
        }
    }
}
