using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    // A display's active grayscale 1D LUT: points keyed by 8-bit input level; output values on a 0..Max scale.
    public class GrayscaleLUT : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        // Raised when a point value changes (the display writes it).
        public event EventHandler PointChanged;

        Dictionary<int, GrayscaleLUTPoint> lut = new Dictionary<int, GrayscaleLUTPoint>();

        public Dictionary<int, GrayscaleLUTPoint> LUT
        {
            get { return lut; }
        }

        public BitArray ActiveLUTPoints
        {
            get
            {
                BitArray bits = new BitArray(256);
                foreach (int k in lut.Keys)
                {
                    bits[k] = true;
                }
                return bits;
            }
        }

        public bool IsLumaOnly { get; set; }
        public bool IsLumaActive { get; set; }

        // Builds points at the given 8-bit levels with an identity mapping onto 0..outputMax.
        public void SetPoints(IEnumerable<LUT_Point_XML> points, double outputMax)
        {
            foreach (GrayscaleLUTPoint p in lut.Values)
            {
                p.PropertyChanged -= Point_PropertyChanged;
            }
            Dictionary<int, GrayscaleLUTPoint> n = new Dictionary<int, GrayscaleLUTPoint>();
            foreach (LUT_Point_XML info in points.OrderBy(p => p.Bit))
            {
                LUT_Point_XML i = info.Clone();
                i.Min = 0;
                i.Max = outputMax;
                i.Default = outputMax * i.Bit / 255.0;
                GrayscaleLUTPoint p = new GrayscaleLUTPoint(i.Bit, i, null);
                p.PropertyChanged += Point_PropertyChanged;
                n[i.Bit] = p;
            }
            lut = n;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LUT"));
        }

        void Point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Red" || e.PropertyName == "Green" || e.PropertyName == "Blue" || e.PropertyName == "Luma")
            {
                PointChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ResetToDefault()
        {
            foreach (GrayscaleLUTPoint p in lut.Values)
            {
                p.ResetToDefault();
            }
        }

        public void MarkWritten()
        {
            foreach (GrayscaleLUTPoint p in lut.Values)
            {
                p.MarkWritten();
            }
        }

        // Output (0..1) of channel c (0 R, 1 G, 2 B) for input signal v (0..1), linear between points.
        public double Map(int c, double v)
        {
            if (lut.Count < 2)
            {
                return v;
            }
            GrayscaleLUTPoint[] pts = lut.Values.OrderBy(p => p.BitLevel).ToArray();
            double bit = v * 255;
            int i = 0;
            while (i < pts.Length - 2 && pts[i + 1].BitLevel < bit)
            {
                i++;
            }
            GrayscaleLUTPoint a = pts[i], b = pts[i + 1];
            double t = (bit - a.BitLevel) / (double)(b.BitLevel - a.BitLevel);
            double va = Value(a, c), vb = Value(b, c);
            double max = a.RGB_Info.Max;
            return Math.Max(0, Math.Min(1, (va + (vb - va) * t) / max));
        }

        static double Value(GrayscaleLUTPoint p, int c)
        {
            return c == 0 ? p.Red : c == 1 ? p.Green : p.Blue;
        }
    }
}
