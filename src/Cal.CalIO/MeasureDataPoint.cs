using System;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Reflection;

namespace Cal.CalIO
{
    // One pattern of a data set and its measurement: the measured XYZ and every value the charts show, measured and
    // target, computed from the XYZ and the options of the data set's context (gamut target, white/black, gamma formula).
    public class MeasureDataPoint : INotifyPropertyChanged
    {
        #region Static property infos (3-D chart axes)

        public static readonly PropertyInfo x_Prop = P(nameof(x)), y_Prop = P(nameof(y)), u_Prop = P(nameof(u)), v_Prop = P(nameof(v));
        public static readonly PropertyInfo U_Prop = P(nameof(U)), V_Prop = P(nameof(V)), L_Prop = P(nameof(L)), a_Prop = P(nameof(a)), b_Prop = P(nameof(b));
        public static readonly PropertyInfo Xn_Prop = P(nameof(Xn)), Yn_Prop = P(nameof(Yn)), Zn_Prop = P(nameof(Zn));
        public static readonly PropertyInfo Linear_Red_Prop = P(nameof(Linear_Red)), Linear_Green_Prop = P(nameof(Linear_Green)), Linear_Blue_Prop = P(nameof(Linear_Blue));
        public static readonly PropertyInfo Measured_Red_Stimulus_Prop = P(nameof(Measured_Red_Stimulus)), Measured_Green_Stimulus_Prop = P(nameof(Measured_Green_Stimulus)), Measured_Blue_Stimulus_Prop = P(nameof(Measured_Blue_Stimulus));
        public static readonly PropertyInfo Target_x_Prop = P(nameof(Target_x)), Target_y_Prop = P(nameof(Target_y)), Target_u_Prop = P(nameof(Target_u)), Target_v_Prop = P(nameof(Target_v));
        public static readonly PropertyInfo Target_U_Prop = P(nameof(Target_U)), Target_V_Prop = P(nameof(Target_V)), Target_L_Prop = P(nameof(Target_L)), Target_a_Prop = P(nameof(Target_a)), Target_b_Prop = P(nameof(Target_b));
        public static readonly PropertyInfo Target_Xn_Prop = P(nameof(Target_Xn)), Target_Yn_Prop = P(nameof(Target_Yn)), Target_Zn_Prop = P(nameof(Target_Zn));
        public static readonly PropertyInfo Target_Linear_Red_Prop = P(nameof(Target_Linear_Red)), Target_Linear_Green_Prop = P(nameof(Target_Linear_Green)), Target_Linear_Blue_Prop = P(nameof(Target_Linear_Blue));
        public static readonly PropertyInfo Red_StimulusPercent_Prop = P(nameof(Red_StimulusPercent)), Green_StimulusPercent_Prop = P(nameof(Green_StimulusPercent)), Blue_StimulusPercent_Prop = P(nameof(Blue_StimulusPercent));

        private static PropertyInfo P(string name)
        {
            return typeof(MeasureDataPoint).GetProperty(name);
        }

        #endregion

        private double _X, _Y, _Z;
        private bool _IsSet;
        private Values _Values;

        public MeasureDataPoint(CalDataSet owner, int patternIndex, string label, double red, double green, double blue)
        {
            Owner = owner;
            PatternIndex = patternIndex;
            Label = label;
            RedStimulus = red;
            GreenStimulus = green;
            BlueStimulus = blue;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler MeasurementUpdated;

        public CalDataSet Owner { get; private set; }

        #region Pattern

        public int PatternIndex { get; set; }
        public string Label { get; set; }
        // Pattern stimulus per channel, 0..1 of the range (black to white).
        public double RedStimulus { get; private set; }
        public double GreenStimulus { get; private set; }
        public double BlueStimulus { get; private set; }
        public double StimulusPercent { get { return Math.Max(RedStimulus, Math.Max(GreenStimulus, BlueStimulus)); } }
        public double UnitStimulusPercent { get { return StimulusPercent * 100d; } }
        public double Red_StimulusPercent { get { return RedStimulus * 100d; } }
        public double Green_StimulusPercent { get { return GreenStimulus * 100d; } }
        public double Blue_StimulusPercent { get { return BlueStimulus * 100d; } }
        // The pattern's stimulus as "R, G, B" percent (the default field of a data source).
        public string RGB_Triplet { get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##}, {1:0.##}, {2:0.##}", Red_StimulusPercent, Green_StimulusPercent, Blue_StimulusPercent); } }

        // The pattern as 10-bit code values packed in one index (R, G, B; 16 bits each).
        public ulong ColorspaceIndex
        {
            get { return ((ulong)Code10(RedStimulus) << 32) | ((ulong)Code10(GreenStimulus) << 16) | Code10(BlueStimulus); }
        }

        // The pattern's code value per channel, in the options' bit depth and range.
        public int RedIndex { get { return Code(RedStimulus); } }
        public int GreenIndex { get { return Code(GreenStimulus); } }
        public int BlueIndex { get { return Code(BlueStimulus); } }

        // Colour to draw the point with: the pattern's colour.
        public Color PC_Color
        {
            get { return Color.FromArgb(Byte255(RedStimulus), Byte255(GreenStimulus), Byte255(BlueStimulus)); }
        }

        public Color Lower_L_Color { get { return Color.Black; } }
        public Color Higher_L_Color { get { return Color.White; } }
        public Color Lower_C_Color { get { var g = (int)Math.Round(PC_Color.GetBrightness() * 255); return Color.FromArgb(g, g, g); } }
        public Color Higher_C_Color { get { return PC_Color; } }
        public Color Lower_H_Color { get { return HueShift(-30); } }
        public Color Higher_H_Color { get { return HueShift(30); } }

        #endregion

        #region Measured

        public bool IsSet { get { return _IsSet; } }
        // Raw reading (cd/m2), ambient included.
        public double Y_Absolute { get { return _Y; } }
        // Reading with the ambient offset (options' AmbientOffset_Y at the target white's chromaticity) taken away.
        public double X { get { return Calc.X; } }
        public double Y { get { return Calc.Y; } }
        public double Z { get { return Calc.Z; } }
        public double Unit_Y { get { return Calc.Y; } }
        public XYZ XYZ { get { return new XYZ(X, Y, Z); } }
        public double Xn { get { return Calc.Xn; } }
        public double Yn { get { return Calc.Yn; } }
        public double Zn { get { return Calc.Zn; } }
        public XnYnZn XnYnZn { get { return new XnYnZn(Xn, Yn, Zn); } }
        public double x { get { return Calc.x; } }
        public double y { get { return Calc.y; } }
        public double u { get { return Calc.u; } }
        public double v { get { return Calc.v; } }
        public double L { get { return Calc.L; } }
        public double a { get { return Calc.a; } }
        public double b { get { return Calc.b; } }
        public double U { get { return Calc.U; } }
        public double V { get { return Calc.Vs; } }
        // ITU-R BT.2100 ICtCp of the measured XYZ (cd/m2).
        public double I { get { return Calc.I; } }
        public double Ct { get { return Calc.Ct; } }
        public double Cp { get { return Calc.Cp; } }
        public double CCT { get { return IsSet ? Formulas.CCT(x, y) : double.NaN; } }
        public double Gamut_Yn { get { return Calc.Gamut_Yn; } }
        public double Linear_Red { get { return Calc.Lin[0]; } }
        public double Linear_Green { get { return Calc.Lin[1]; } }
        public double Linear_Blue { get { return Calc.Lin[2]; } }
        public double RedAbsolute { get { return Calc.Lin[0] * Calc.Yw; } }
        public double GreenAbsolute { get { return Calc.Lin[1] * Calc.Yw; } }
        public double BlueAbsolute { get { return Calc.Lin[2] * Calc.Yw; } }
        // RGB balance: each channel against the luminance, 100 when the colour is the target white's.
        public double Percent_Red { get { return 100d * Calc.Lin[0] / Yn; } }
        public double Percent_Green { get { return 100d * Calc.Lin[1] / Yn; } }
        public double Percent_Blue { get { return 100d * Calc.Lin[2] / Yn; } }
        // Stimulus (%) that gives the measured channel on the target gamma.
        public double Measured_Red_Stimulus { get { return 100d * Calc.InverseGamma(Calc.Lin[0]); } }
        public double Measured_Green_Stimulus { get { return 100d * Calc.InverseGamma(Calc.Lin[1]); } }
        public double Measured_Blue_Stimulus { get { return 100d * Calc.InverseGamma(Calc.Lin[2]); } }
        // Point gamma from black to white (black taken away) and from zero (absolute).
        public double GammaPoint { get { return Formulas.GammaPoint(Calc.BlackComp(Yn), StimulusPercent); } }
        public double GammaPointRed { get { return Formulas.GammaPoint(Calc.BlackComp(Calc.Lin[0]), RedStimulus); } }
        public double GammaPointGreen { get { return Formulas.GammaPoint(Calc.BlackComp(Calc.Lin[1]), GreenStimulus); } }
        public double GammaPointBlue { get { return Formulas.GammaPoint(Calc.BlackComp(Calc.Lin[2]), BlueStimulus); } }
        public double GammaAbsolute { get { return Formulas.GammaPoint(Yn, StimulusPercent); } }
        public double GammaPointAbsoluteRed { get { return Formulas.GammaPoint(Calc.Lin[0], RedStimulus); } }
        public double GammaPointAbsoluteGreen { get { return Formulas.GammaPoint(Calc.Lin[1], GreenStimulus); } }
        public double GammaPointAbsoluteBlue { get { return Formulas.GammaPoint(Calc.Lin[2], BlueStimulus); } }
        // SMPTE ST 2084 code value (%) of the luminance, of each channel's luminance, and their distance from the target.
        public double PQ { get { return Pq(Y); } }
        public double Red_PQ { get { return Pq(RedAbsolute); } }
        public double Green_PQ { get { return Pq(GreenAbsolute); } }
        public double Blue_PQ { get { return Pq(BlueAbsolute); } }
        public double PQ_Diff { get { return PQ - Target_PQ; } }
        public double Red_PQ_Diff { get { return Red_PQ - Pq(Calc.TLin[0] * Calc.Yw); } }
        public double Green_PQ_Diff { get { return Green_PQ - Pq(Calc.TLin[1] * Calc.Yw); } }
        public double Blue_PQ_Diff { get { return Blue_PQ - Pq(Calc.TLin[2] * Calc.Yw); } }
        public SpectralMeasurement SpectralData { get; private set; }

        #endregion

        #region Target

        public double Target_X { get { return Calc.TX; } }
        public double Target_Y { get { return Calc.TY; } }
        public double Target_Z { get { return Calc.TZ; } }
        public double Target_Unit_Y { get { return Calc.TY; } }
        public double Target_Xn { get { return Calc.TX / Calc.Yw; } }
        public double Target_Yn { get { return Calc.TY / Calc.Yw; } }
        public double Target_Zn { get { return Calc.TZ / Calc.Yw; } }
        public double Target_x { get { return Calc.Tx; } }
        public double Target_y { get { return Calc.Ty; } }
        public double Target_u { get { return Calc.Tu; } }
        public double Target_v { get { return Calc.Tv; } }
        public double Target_L { get { return Calc.TL; } }
        public double Target_a { get { return Calc.Ta; } }
        public double Target_b { get { return Calc.Tb; } }
        public double Target_U { get { return Calc.TU; } }
        public double Target_V { get { return Calc.TV; } }
        public double Target_Gamut_Yn { get { return Calc.Target_Gamut_Yn; } }
        public double Target_Linear_Red { get { return Calc.TLin[0]; } }
        public double Target_Linear_Green { get { return Calc.TLin[1]; } }
        public double Target_Linear_Blue { get { return Calc.TLin[2]; } }
        public double Target_GammaPoint { get { return Formulas.GammaPoint(Calc.BlackComp(Target_Yn), StimulusPercent); } }
        public double Target_GammaAbsolute { get { return Formulas.GammaPoint(Target_Yn, StimulusPercent); } }
        public double Target_PQ { get { return Pq(Target_Y); } }

        #endregion

        #region Colour differences (measured against target; LuminanceCompensated: target brought to the measured luminance)

        public double dE76_Lab { get { return Calc.Full.dE76_Lab; } }
        public double dE76_LUV { get { return Calc.Full.dE76_LUV; } }
        public double dE94 { get { return Calc.Full.dE94; } }
        public double dE94_L { get { return Math.Abs(Calc.Full.dL94); } }
        public double dE94_C { get { return Math.Abs(Calc.Full.dC94); } }
        public double dE94_H { get { return Math.Abs(Calc.Full.dH94); } }
        public double Signed_dE94_L { get { return Calc.Full.dL94; } }
        public double Signed_dE94_C { get { return Calc.Full.dC94; } }
        public double Signed_dE94_H { get { return Calc.Full.dH94; } }
        public double dE2000 { get { return Calc.Full.dE2000; } }
        public double dE_ICtCp_240 { get { return Calc.Full.dICtCp; } }
        public double dEITP { get { return Calc.Full.dITP; } }
        public double dE76_Lab_LuminanceCompensated { get { return Calc.Comp.dE76_Lab; } }
        public double dE76_LUV_LuminanceCompensated { get { return Calc.Comp.dE76_LUV; } }
        public double dE94_LuminanceCompensated { get { return Calc.Comp.dE94; } }
        public double dE94_L_LuminanceCompensated { get { return Math.Abs(Calc.Comp.dL94); } }
        public double dE94_C_LuminanceCompensated { get { return Math.Abs(Calc.Comp.dC94); } }
        public double dE94_H_LuminanceCompensated { get { return Math.Abs(Calc.Comp.dH94); } }
        public double Signed_dE94_L_LuminanceCompensated { get { return Calc.Comp.dL94; } }
        public double Signed_dE94_C_LuminanceCompensated { get { return Calc.Comp.dC94; } }
        public double Signed_dE94_H_LuminanceCompensated { get { return Calc.Comp.dH94; } }
        public double dE2000_LuminanceCompensated { get { return Calc.Comp.dE2000; } }
        public double dE_ICtCp_240_LuminanceCompensated { get { return Calc.Comp.dICtCp; } }
        public double dEITP_LuminanceCompensated { get { return Calc.Comp.dITP; } }
        // The largest of the luminance-including differences.
        public double dEMax { get { return Math.Max(Math.Max(dE76_Lab, dE76_LUV), Math.Max(Math.Max(dE94, dE2000), dEITP)); } }
        // Chromaticity distance in u'v'.
        public double dEuv { get { return Math.Sqrt((u - Target_u) * (u - Target_u) + (v - Target_v) * (v - Target_v)); } }
        // Luminance distance in DICOM GSDF just-noticeable differences.
        public double Signed_dE_JND { get { return Formulas.GSDF_JND(Y) - Formulas.GSDF_JND(Target_Y); } }
        public double dE_JND { get { return Math.Abs(Signed_dE_JND); } }

        #endregion

        #region Measurement

        // Stores a reading; the data set calls it.
        public void SetMeasurement(double X, double Y, double Z, SpectralMeasurement spectrum)
        {
            _X = X;
            _Y = Y;
            _Z = Z;
            _IsSet = true;
            SpectralData = spectrum;
            Invalidate();
        }

        // Measured luminance, ambient taken away, from the reading alone (no targets): a white's own values and those of
        // the points at its level (gamut, native gamma) use it while the white's computed values are being made.
        internal double MeasuredY { get { return _Y - Options.AmbientOffset_Y; } }

        // The reading as stored (ambient included).
        internal double RawX { get { return _X; } }
        internal double RawZ { get { return _Z; } }

        internal void CopyMeasurementFrom(MeasureDataPoint other)
        {
            _X = other._X;
            _Y = other._Y;
            _Z = other._Z;
            _IsSet = other._IsSet;
            SpectralData = other.SpectralData;
            _Values = null;
        }

        public void ClearMeasurement()
        {
            _X = _Y = _Z = 0;
            _IsSet = false;
            SpectralData = null;
            Invalidate();
        }

        // Drops the computed values (reading, options or reference white changed) and tells the bindings and comparisons.
        public void Invalidate()
        {
            _Values = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            MeasurementUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual IOptions Options { get { return Owner?.Options; } }

        // Target linear RGB (relative to the reference white) of the pattern on the target gamma.
        protected virtual double[] TargetLinear(Func<double, double> gamma)
        {
            return new[] { gamma(RedStimulus), gamma(GreenStimulus), gamma(BlueStimulus) };
        }

        private Values Calc
        {
            get
            {
                var values = _Values;
                if (values == null)
                {
                    values = new Values(this);
                    _Values = values;
                }
                return values;
            }
        }

        #endregion

        #region Helpers

        private static double Pq(double luminance)
        {
            return 100d * Formulas.PQ_FromLuminance(luminance);
        }

        private int Code(double stimulus)
        {
            return RGB_SourcePattern.FromNormalized(stimulus, Options.Is8Bit, Options.IsVideoLevels);
        }

        private static int Byte255(double stimulus)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, stimulus)) * 255);
        }

        private static ulong Code10(double stimulus)
        {
            return (ulong)Math.Round(Math.Max(0, Math.Min(1, stimulus)) * 1023);
        }

        private Color HueShift(float degrees)
        {
            var c = PC_Color;
            float h = (c.GetHue() + degrees + 360) % 360, s = c.GetSaturation(), l = c.GetBrightness();
            Func<float, float> f = n =>
            {
                float k = (n + h / 30) % 12;
                return l - s * Math.Min(l, 1 - l) * Math.Max(-1, Math.Min(k - 3, Math.Min(9 - k, 1)));
            };
            return Color.FromArgb((int)(f(0) * 255), (int)(f(8) * 255), (int)(f(4) * 255));
        }

        public override string ToString()
        {
            return Label;
        }

        #endregion

        // The values of one state of reading and options, computed together.
        private class Values
        {
            public double X, Y, Z, Yw, Yb, Xn, Yn, Zn, x, y, u, v, L, a, b, U, Vs, Gamut_Yn, I, Ct, Cp;
            public double TX, TY, TZ, Tx, Ty, Tu, Tv, TL, Ta, Tb, TU, TV, Target_Gamut_Yn;
            public double[] Lin = { double.NaN, double.NaN, double.NaN }, TLin;
            public Differences Full, Comp;
            private readonly IGammaFormula Gamma;
            private readonly double[] White;

            public Values(MeasureDataPoint p)
            {
                var options = p.Options;
                var gamut = options.GamutCoordinates;
                Gamma = options.GammaController;
                Yw = p.Owner.ReferenceWhiteY;
                Yb = p.Owner.ReferenceBlackY;
                White = Formulas.WhiteXYZ(gamut.White.x, gamut.White.y);
                var toXYZ = Formulas.RGB_to_XYZ_Matrix(gamut.Red.x, gamut.Red.y, gamut.Green.x, gamut.Green.y, gamut.Blue.x, gamut.Blue.y, gamut.White.x, gamut.White.y);
                var toRGB = Formulas.Invert(toXYZ);

                // target
                double blackRel = Yw > 0 ? Yb / Yw : 0;
                TLin = p.TargetLinear(s => Gamma.GetTargetY(s, 1d, blackRel));
                var t = Formulas.Multiply(toXYZ, TLin);
                TX = t[0] * Yw;
                TY = t[1] * Yw;
                TZ = t[2] * Yw;
                Chromaticity(TX, TY, TZ, out Tx, out Ty, out Tu, out Tv);
                Formulas.XYZ_to_Lab(t[0], t[1], t[2], White[0], White[1], White[2], out TL, out Ta, out Tb);
                double tl;
                Formulas.XYZ_to_Luv(t[0], t[1], t[2], White[0], White[1], White[2], out tl, out TU, out TV);
                // the white at the pattern's level on the same gamma: its largest channel's target
                var whiteTarget = Math.Max(TLin[0], Math.Max(TLin[1], TLin[2]));
                var whiteAtLevel = p.Owner.WhiteAtLevelOf(p);
                // the normalized luminance target: against the white at the pattern's level where the set has one (as Gamut_Yn is),
                // else against the reference white (the luminance chart draws it over Yn)
                Target_Gamut_Yn = whiteAtLevel != null ? t[1] / whiteTarget : t[1];

                if (!p.IsSet)
                {
                    X = Y = Z = Xn = Yn = Zn = x = y = u = v = L = a = b = U = Vs = Gamut_Yn = I = Ct = Cp = double.NaN;
                    Full = Comp = Differences.None;
                    return;
                }

                // measured, ambient light at the white's chromaticity taken away
                double ambient = options.AmbientOffset_Y;
                X = p._X - ambient * White[0];
                Y = p._Y - ambient;
                Z = p._Z - ambient * White[2];
                Xn = X / Yw;
                Yn = Y / Yw;
                Zn = Z / Yw;
                Chromaticity(X, Y, Z, out x, out y, out u, out v);
                Formulas.XYZ_to_Lab(Xn, Yn, Zn, White[0], White[1], White[2], out L, out a, out b);
                double l;
                Formulas.XYZ_to_Luv(Xn, Yn, Zn, White[0], White[1], White[2], out l, out U, out Vs);
                Formulas.XYZ_to_ICtCp(X, Y, Z, out I, out Ct, out Cp);
                Lin = Formulas.Multiply(toRGB, new[] { Xn, Yn, Zn });
                double levelWhiteY = whiteAtLevel != null && whiteAtLevel.IsSet ? whiteAtLevel.MeasuredY : whiteTarget * Yw;
                Gamut_Yn = Y / levelWhiteY;

                Full = Differences.Of(new[] { X, Y, Z }, new[] { TX, TY, TZ }, Yw, White);
                double scale = TY > 0 ? Y / TY : double.NaN;
                Comp = Differences.Of(new[] { X, Y, Z }, new[] { TX * scale, Y, TZ * scale }, Yw, White);
            }

            // Relative luminance with black taken away (0 at black, 1 at white).
            public double BlackComp(double relative)
            {
                double black = Yw > 0 ? Yb / Yw : 0;
                return (relative - black) / (1 - black);
            }

            // Stimulus whose target relative luminance is the value.
            public double InverseGamma(double relative)
            {
                return double.IsNaN(relative) ? double.NaN : Gamma.GetStimulus(relative, 1, Yw > 0 ? Yb / Yw : 0);
            }

            private static void Chromaticity(double X, double Y, double Z, out double x, out double y, out double u, out double v)
            {
                double z;
                Formulas.xyz(X, Y, Z, out x, out y, out z);
                Formulas.XYZ_to_uv_prime(X, Y, Z, out u, out v);
            }
        }

        // Colour differences between a measured and a target absolute XYZ, with the reference white's luminance and XYZ (Y = 1).
        private class Differences
        {
            public static readonly Differences None = new Differences();
            public double dE76_Lab = double.NaN, dE76_LUV = double.NaN, dE94 = double.NaN, dL94 = double.NaN, dC94 = double.NaN, dH94 = double.NaN;
            public double dE2000 = double.NaN, dICtCp = double.NaN, dITP = double.NaN;

            private Differences()
            {
            }

            // None when a value is missing (no reading, no target luminance).
            public static Differences Of(double[] m, double[] t, double Yw, double[] w)
            {
                return m.Concat(t).Any(d => double.IsNaN(d) || double.IsInfinity(d)) || !(Yw > 0) ? None : new Differences(m, t, Yw, w);
            }

            private Differences(double[] m, double[] t, double Yw, double[] w)
            {
                double L1, a1, b1, L2, a2, b2, Lu1, u1, v1, Lu2, u2, v2;
                Formulas.XYZ_to_Lab(t[0] / Yw, t[1] / Yw, t[2] / Yw, w[0], w[1], w[2], out L1, out a1, out b1);
                Formulas.XYZ_to_Lab(m[0] / Yw, m[1] / Yw, m[2] / Yw, w[0], w[1], w[2], out L2, out a2, out b2);
                Formulas.XYZ_to_Luv(t[0] / Yw, t[1] / Yw, t[2] / Yw, w[0], w[1], w[2], out Lu1, out u1, out v1);
                Formulas.XYZ_to_Luv(m[0] / Yw, m[1] / Yw, m[2] / Yw, w[0], w[1], w[2], out Lu2, out u2, out v2);
                dE76_Lab = Formulas.DeltaE76(L1, a1, b1, L2, a2, b2);
                dE76_LUV = Formulas.DeltaE76(Lu1, u1, v1, Lu2, u2, v2);
                dE94 = Formulas.DeltaE94(L1, a1, b1, L2, a2, b2, out dL94, out dC94, out dH94);
                dE2000 = Formulas.DeltaE2000(L1, a1, b1, L2, a2, b2);
                double I1, T1, P1, I2, T2, P2;
                Formulas.XYZ_to_ICtCp(t[0], t[1], t[2], out I1, out T1, out P1);
                Formulas.XYZ_to_ICtCp(m[0], m[1], m[2], out I2, out T2, out P2);
                double dI = I2 - I1, dT = T2 - T1, dP = P2 - P1;
                dICtCp = 240 * Math.Sqrt(dI * dI + dT * dT + dP * dP);
                dITP = 720 * Math.Sqrt(dI * dI + 0.25 * dT * dT + dP * dP);
            }
        }
    }
}
