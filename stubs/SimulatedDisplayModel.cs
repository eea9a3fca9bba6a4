// Stand-in for the physical display screen on the bench: the light it emits for the signal the pattern generator sends,
// after its LUTs, CMS and DDC controls (Rec.709 primaries, D65 white, gamma 2.2, a peak and a black level). The simulated
// display (its control interface), pattern generator (its input) and meter (looking at it) all reach this one screen.
using System;
using System.Linq;

namespace Cal.CalIO.Simulation
{
    public class SimulatedDisplayModel
    {
        static readonly double[][] Rec709 = { new[] { 0.640, 0.330 }, new[] { 0.300, 0.600 }, new[] { 0.150, 0.060 } };
        static readonly double[] D65 = { 0.3127, 0.3290 };
        // Narrow emission bands (centre nm, width nm) the primaries are mixed from.
        static readonly double[][] Bands = { new[] { 455.0, 9.0 }, new[] { 532.0, 11.0 }, new[] { 622.0, 9.0 } };

        readonly object sync = new object();
        readonly double[,] rgbToXyz;
        // Spectral weights of each primary on the three bands, per cd/m2 of the primary's Y.
        readonly double[][] primaryBandWeights;
        double[] signal = new double[3];
        double windowPercent = 100;
        double[][] pre1D, post1D;
        CubeLUT_Control cube;
        double[,] cms = Identity();
        Func<double, double> hdrCurve;

        // The one screen of the bench.
        public static SimulatedDisplayModel Bench { get; } = new SimulatedDisplayModel();

        public SimulatedDisplayModel()
        {
            double[] w = { D65[0] / D65[1], 1, (1 - D65[0] - D65[1]) / D65[1] };
            double[][] p = Rec709.Select(c => new[] { c[0] / c[1], 1, (1 - c[0] - c[1]) / c[1] }).ToArray();
            double[,] m = Matrix3.FromColumns(p[0], p[1], p[2]);
            double[] s = Matrix3.Multiply(Matrix3.Invert(m), w);
            rgbToXyz = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    rgbToXyz[i, j] = m[i, j] * s[j];
            // XYZ (per unit radiance) of each band, then the band mix giving each primary's XYZ.
            double[][] bandXyz = Bands.Select(b => Enumerable.Range(0, 81).Select(k => 380.0 + 5 * k).Aggregate(new double[3], (acc, nm) =>
            {
                double x, y, z;
                SpectrumXYZ.Observer(nm, out x, out y, out z);
                double g = Gauss(nm, b[0], b[1]) * 5 * 683;
                acc[0] += g * x; acc[1] += g * y; acc[2] += g * z;
                return acc;
            })).ToArray();
            double[,] bandInv = Matrix3.Invert(Matrix3.FromColumns(bandXyz[0], bandXyz[1], bandXyz[2]));
            primaryBandWeights = new double[3][];
            for (int c = 0; c < 3; c++)
            {
                double[] xyz = { rgbToXyz[0, c], rgbToXyz[1, c], rgbToXyz[2, c] };
                primaryBandWeights[c] = Matrix3.Multiply(bandInv, xyz).Select(v => v / rgbToXyz[1, c]).ToArray();
            }
            Gamma = 2.2;
            PeakNits = 120;
            BlackNits = 0.05;
            Backlight = 100;
            Brightness = 50;
            Contrast = 50;
            Gains = new double[] { 100, 100, 100 };
            Offsets = new double[3];
        }

        #region Panel and controls

        public double Gamma { get; set; }
        // Full-white and black luminance at 100% backlight (cd/m2).
        public double PeakNits { get; set; }
        public double BlackNits { get; set; }
        public double Backlight { get; set; }
        public double Brightness { get; set; }
        public double Contrast { get; set; }
        public double[] Gains { get; private set; }
        public double[] Offsets { get; private set; }
        public HDRMetadataModes HdrMode { get; set; }
        // Counts changes of what the screen shows.
        public int Revision { get; private set; }

        public double[,] RgbToXyz { get { return (double[,])rgbToXyz.Clone(); } }

        public void Touch()
        {
            lock (sync) { Revision++; }
        }

        public void SetSignal(double[] rgb, double windowPercent)
        {
            lock (sync)
            {
                signal = rgb.Select(v => Math.Max(0, Math.Min(1, v))).ToArray();
                this.windowPercent = windowPercent;
                Revision++;
            }
        }

        public double[] Signal
        {
            get { lock (sync) { return (double[])signal.Clone(); } }
        }

        // LUT snapshots written by the display: 1D tables of 256 samples per channel (null = identity), a 3D LUT, a CMS matrix.
        public void SetLuts(double[][] pre, CubeLUT_Control cubeLut, double[][] post)
        {
            lock (sync) { pre1D = pre; cube = cubeLut; post1D = post; Revision++; }
        }

        public void SetCms(double[,] matrix)
        {
            lock (sync) { cms = matrix; Revision++; }
        }

        // An HDR tone curve (signal 0..1 to cd/m2) written to the display; null restores its own PQ/HLG.
        public void SetHdrCurve(Func<double, double> curve)
        {
            lock (sync) { hdrCurve = curve; Revision++; }
        }

        #endregion

        #region Emission

        // Linear light of each channel relative to the panel's full drive (0..1).
        public double[] LinearDrive()
        {
            lock (sync)
            {
                double[] v = (double[])signal.Clone();
                v = Table(pre1D, v);
                if (cube != null)
                {
                    v = cube.Apply(v);
                }
                v = Table(post1D, v);
                double peak = CurrentPeak;
                double[] lin = new double[3];
                for (int c = 0; c < 3; c++)
                {
                    double s = Clamp(v[c] * Contrast / 50.0 + (Brightness - 50) / 250.0 + Offsets[c] / 500.0);
                    lin[c] = Eotf(s, peak) * Gains[c] / 100.0;
                }
                lin = Matrix3.Multiply(cms, lin).Select(x => Math.Max(0, Math.Min(1, x))).ToArray();
                return lin;
            }
        }

        double CurrentPeak
        {
            get { return PeakNits * Backlight / 100.0; }
        }

        double Eotf(double s, double peak)
        {
            if (HdrMode == HDRMetadataModes.Off || HdrMode == HDRMetadataModes.DolbyVision)
            {
                return Math.Pow(s, Gamma);
            }
            double nits;
            if (hdrCurve != null)
            {
                nits = hdrCurve(s);
            }
            else if (HdrMode == HDRMetadataModes.HLG)
            {
                // HLG inverse OETF, then the system gamma 1.2 on the display peak.
                double e = s <= 0.5 ? s * s / 3 : (Math.Exp((s - 0.55991073) / 0.17883277) + 0.28466892) / 12;
                return Math.Pow(e, 1.2);
            }
            else
            {
                // SMPTE ST 2084.
                double p = Math.Pow(s, 1 / 78.84375);
                nits = 10000 * Math.Pow(Math.Max(p - 0.8359375, 0) / (18.8515625 - 18.6875 * p), 1 / 0.1593017578125);
            }
            return peak <= 0 ? 0 : Math.Min(nits, peak) / peak;
        }

        // Emitted XYZ (cd/m2) at the centre of the screen.
        public double[] EmitXYZ()
        {
            double[] lin = LinearDrive();
            double peak = CurrentPeak, black = BlackNits * Backlight / 100.0;
            double[] rel = Matrix3.Multiply(rgbToXyz, lin);
            double[] white = { D65[0] / D65[1], 1, (1 - D65[0] - D65[1]) / D65[1] };
            return new[] { black * white[0] + (peak - black) * rel[0], black * white[1] + (peak - black) * rel[1], black * white[2] + (peak - black) * rel[2] };
        }

        // Emitted spectral radiance (W/sr/m2/nm) from 380 to 780 nm in 5 nm steps; integrates to EmitXYZ.
        public double[] EmitSpectrum()
        {
            double[] lin = LinearDrive();
            double peak = CurrentPeak, black = BlackNits * Backlight / 100.0;
            double d65Y = 0;
            for (int k = 0; k < 81; k++)
            {
                double x, y, z;
                SpectrumXYZ.Observer(380 + 5 * k, out x, out y, out z);
                d65Y += SpectrumXYZ.D65[Math.Min(k, SpectrumXYZ.D65.Length - 1)] * y * 5 * 683;
            }
            double[] spectrum = new double[81];
            for (int k = 0; k < 81; k++)
            {
                double nm = 380 + 5 * k;
                double v = black * SpectrumXYZ.D65[Math.Min(k, SpectrumXYZ.D65.Length - 1)] / d65Y;
                for (int c = 0; c < 3; c++)
                {
                    double yc = (peak - black) * lin[c] * rgbToXyz[1, c];
                    for (int b = 0; b < 3; b++)
                    {
                        v += yc * primaryBandWeights[c][b] * Gauss(nm, Bands[b][0], Bands[b][1]);
                    }
                }
                spectrum[k] = Math.Max(0, v);
            }
            return spectrum;
        }

        #endregion

        static double[] Table(double[][] t, double[] v)
        {
            if (t == null)
            {
                return v;
            }
            double[] r = new double[3];
            for (int c = 0; c < 3; c++)
            {
                double pos = Clamp(v[c]) * 255;
                int i = Math.Min((int)pos, 254);
                r[c] = t[c][i] + (t[c][i + 1] - t[c][i]) * (pos - i);
            }
            return r;
        }

        static double Gauss(double nm, double centre, double width)
        {
            double d = (nm - centre) / width;
            return Math.Exp(-0.5 * d * d);
        }

        static double Clamp(double v)
        {
            return v < 0 ? 0 : v > 1 ? 1 : v;
        }

        internal static double[,] Identity()
        {
            return new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        }
    }
}
