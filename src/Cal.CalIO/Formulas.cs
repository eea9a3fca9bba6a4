using System;

namespace Cal.CalIO
{
    // Standard colour-science formulas: CIE 1931 xyY, CIE 1976 u'v' and 1960 uv, L*a*b*, L*u*v*, LCh, colour
    // differences (dE76, dE94, CIEDE2000), CCT, point gamma, SMPTE ST 2084 (PQ), DICOM GSDF (JND) and ICtCp.
    public static class Formulas
    {
        #region Chromaticity

        public static void xyz(double X, double Y, double Z, out double x, out double y, out double z)
        {
            double sum = X + Y + Z;
            if (sum <= 0 || double.IsNaN(sum))
            {
                x = y = z = double.NaN;
                return;
            }
            x = X / sum;
            y = Y / sum;
            z = Z / sum;
        }

        public static void xyY_to_XYZ(double x, double y, double Y, out double X, out double Z)
        {
            if (y <= 0)
            {
                X = Z = 0;
                return;
            }
            X = x * Y / y;
            Z = (1.0 - x - y) * Y / y;
        }

        /// <summary>CIE 1976 u' v'.</summary>
        public static void XYZ_to_uv_prime(double X, double Y, double Z, out double u, out double v)
        {
            double d = X + 15.0 * Y + 3.0 * Z;
            u = d > 0 ? 4.0 * X / d : double.NaN;
            v = d > 0 ? 9.0 * Y / d : double.NaN;
        }

        public static void xy_to_uv_prime(double x, double y, out double u, out double v)
        {
            double d = -2.0 * x + 12.0 * y + 3.0;
            u = 4.0 * x / d;
            v = 9.0 * y / d;
        }

        public static void uv_prime_to_xy(double u, double v, out double x, out double y)
        {
            double d = 6.0 * u - 16.0 * v + 12.0;
            x = 9.0 * u / d;
            y = 4.0 * v / d;
        }

        /// <summary>CIE 1960 UCS u v (v = 2/3 v').</summary>
        public static void xy_to_uv1960(double x, double y, out double u, out double v)
        {
            xy_to_uv_prime(x, y, out u, out v);
            v = v * 2.0 / 3.0;
        }

        #endregion

        #region L*a*b*, L*u*v*, LCh

        private static double LabF(double t)
        {
            return t > 216.0 / 24389.0 ? Math.Pow(t, 1.0 / 3.0) : (24389.0 / 27.0 * t + 16.0) / 116.0;
        }

        private static double LabFInv(double f)
        {
            return f * f * f > 216.0 / 24389.0 ? f * f * f : (116.0 * f - 16.0) * 27.0 / 24389.0;
        }

        public static double Y_to_Lstar(double Y, double Yw)
        {
            return 116.0 * LabF(Y / Yw) - 16.0;
        }

        public static void XYZ_to_Lab(double X, double Y, double Z, double Xw, double Yw, double Zw, out double L, out double a, out double b)
        {
            double fx = LabF(X / Xw), fy = LabF(Y / Yw), fz = LabF(Z / Zw);
            L = 116.0 * fy - 16.0;
            a = 500.0 * (fx - fy);
            b = 200.0 * (fy - fz);
        }

        public static void Lab_to_XYZ(double L, double a, double b, double Xw, double Yw, double Zw, out double X, out double Y, out double Z)
        {
            double fy = (L + 16.0) / 116.0;
            X = Xw * LabFInv(fy + a / 500.0);
            Y = Yw * LabFInv(fy);
            Z = Zw * LabFInv(fy - b / 200.0);
        }

        public static void XYZ_to_Luv(double X, double Y, double Z, double Xw, double Yw, double Zw, out double L, out double u, out double v)
        {
            double up, vp, uw, vw;
            XYZ_to_uv_prime(Xw, Yw, Zw, out uw, out vw);
            L = Y_to_Lstar(Y, Yw);
            if (X + Y + Z <= 0)
            {
                u = v = 0;
                return;
            }
            XYZ_to_uv_prime(X, Y, Z, out up, out vp);
            u = 13.0 * L * (up - uw);
            v = 13.0 * L * (vp - vw);
        }

        /// <summary>Chroma and hue angle (degrees 0..360) of a*b* (or u*v*).</summary>
        public static void Lab_to_LCh(double a, double b, out double C, out double h)
        {
            C = Math.Sqrt(a * a + b * b);
            h = Math.Atan2(b, a) * 180.0 / Math.PI;
            if (h < 0)
                h += 360.0;
        }

        /// <summary>White point XYZ (Y = 1) from its chromaticity.</summary>
        public static double[] WhiteXYZ(double x, double y)
        {
            return new double[] { x / y, 1.0, (1.0 - x - y) / y };
        }

        #endregion

        #region Colour differences

        public static double DeltaE76(double L1, double a1, double b1, double L2, double a2, double b2)
        {
            return Math.Sqrt((L2 - L1) * (L2 - L1) + (a2 - a1) * (a2 - a1) + (b2 - b1) * (b2 - b1));
        }

        /// <summary>CIE94 (graphic arts weights) with signed weighted parts; 1 = reference, 2 = sample.</summary>
        public static double DeltaE94(double L1, double a1, double b1, double L2, double a2, double b2, out double dL, out double dC, out double dH)
        {
            double C1 = Math.Sqrt(a1 * a1 + b1 * b1), C2 = Math.Sqrt(a2 * a2 + b2 * b2);
            double da = a2 - a1, db = b2 - b1;
            double dCab = C2 - C1;
            double dH2 = Math.Max(0.0, da * da + db * db - dCab * dCab);
            double dh = Math.Atan2(b2, a2) - Math.Atan2(b1, a1);
            if (dh > Math.PI) dh -= 2 * Math.PI;
            if (dh < -Math.PI) dh += 2 * Math.PI;
            dL = L2 - L1;
            dC = dCab / (1.0 + 0.045 * C1);
            dH = (dh < 0 ? -1 : 1) * Math.Sqrt(dH2) / (1.0 + 0.015 * C1);
            return Math.Sqrt(dL * dL + dC * dC + dH * dH);
        }

        /// <summary>CIEDE2000 (kL = kC = kH = 1), per Sharma, Wu and Dalal 2005.</summary>
        public static double DeltaE2000(double L1, double a1, double b1, double L2, double a2, double b2)
        {
            double rad = Math.PI / 180.0;
            double C1 = Math.Sqrt(a1 * a1 + b1 * b1), C2 = Math.Sqrt(a2 * a2 + b2 * b2);
            double Cm = (C1 + C2) / 2.0;
            double Cm7 = Math.Pow(Cm, 7);
            double G = 0.5 * (1.0 - Math.Sqrt(Cm7 / (Cm7 + Math.Pow(25.0, 7))));
            double a1p = (1 + G) * a1, a2p = (1 + G) * a2;
            double C1p = Math.Sqrt(a1p * a1p + b1 * b1), C2p = Math.Sqrt(a2p * a2p + b2 * b2);
            double h1p = (b1 == 0 && a1p == 0) ? 0 : Math.Atan2(b1, a1p) / rad;
            double h2p = (b2 == 0 && a2p == 0) ? 0 : Math.Atan2(b2, a2p) / rad;
            if (h1p < 0) h1p += 360;
            if (h2p < 0) h2p += 360;

            double dLp = L2 - L1;
            double dCp = C2p - C1p;
            double dhp = 0;
            if (C1p * C2p != 0)
            {
                dhp = h2p - h1p;
                if (dhp > 180) dhp -= 360;
                else if (dhp < -180) dhp += 360;
            }
            double dHp = 2.0 * Math.Sqrt(C1p * C2p) * Math.Sin(dhp / 2.0 * rad);

            double Lmp = (L1 + L2) / 2.0;
            double Cmp = (C1p + C2p) / 2.0;
            double hmp = h1p + h2p;
            if (C1p * C2p != 0)
            {
                if (Math.Abs(h1p - h2p) <= 180) hmp = (h1p + h2p) / 2.0;
                else if (h1p + h2p < 360) hmp = (h1p + h2p + 360) / 2.0;
                else hmp = (h1p + h2p - 360) / 2.0;
            }
            double T = 1 - 0.17 * Math.Cos((hmp - 30) * rad) + 0.24 * Math.Cos(2 * hmp * rad)
                     + 0.32 * Math.Cos((3 * hmp + 6) * rad) - 0.20 * Math.Cos((4 * hmp - 63) * rad);
            double dTheta = 30 * Math.Exp(-((hmp - 275) / 25) * ((hmp - 275) / 25));
            double Cmp7 = Math.Pow(Cmp, 7);
            double RC = 2 * Math.Sqrt(Cmp7 / (Cmp7 + Math.Pow(25.0, 7)));
            double SL = 1 + 0.015 * (Lmp - 50) * (Lmp - 50) / Math.Sqrt(20 + (Lmp - 50) * (Lmp - 50));
            double SC = 1 + 0.045 * Cmp;
            double SH = 1 + 0.015 * Cmp * T;
            double RT = -Math.Sin(2 * dTheta * rad) * RC;
            double l = dLp / SL, c = dCp / SC, h = dHp / SH;
            return Math.Sqrt(l * l + c * c + h * h + RT * c * h);
        }

        #endregion

        #region CCT

        private const double C2_Planck = 1.4388e-2;
        private static double[] LocusMired;
        private static double[,] LocusUV;

        /// <summary>CIE 1960 uv of a Planckian radiator at temperature T (K), from the CIE 1931 2° observer.</summary>
        public static void PlanckianUV(double T, out double u, out double v)
        {
            double X = 0, Y = 0, Z = 0;
            var obs = SpectrumXYZ.ObserverCurve;
            for (int i = 0; i < obs.Count; i++)
            {
                double lm = obs[i].NM * 1e-9;
                double M = 1.0 / (Math.Pow(lm, 5) * (Math.Exp(C2_Planck / (lm * T)) - 1.0));
                X += M * obs[i].X;
                Y += M * obs[i].Y;
                Z += M * obs[i].Z;
            }
            double d = X + 15 * Y + 3 * Z;
            u = 4 * X / d;
            v = 6 * Y / d;
        }

        /// <summary>
        /// Correlated colour temperature (K) of chromaticity x,y: the temperature of the Planckian radiator nearest in
        /// CIE 1960 uv (CIE 15 definition); searched on a 1-mired table then refined by golden section.
        /// Returns NaN outside 1000..25000 K or farther than 0.05 from the locus.
        /// </summary>
        public static double CCT(double x, double y)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || y <= 0)
                return double.NaN;
            if (LocusMired == null)
            {
                int n = 961;
                var mired = new double[n];
                var uv = new double[n, 2];
                for (int i = 0; i < n; i++)
                {
                    double u0, v0;
                    mired[i] = 40 + i;
                    PlanckianUV(1e6 / mired[i], out u0, out v0);
                    uv[i, 0] = u0;
                    uv[i, 1] = v0;
                }
                LocusUV = uv;
                LocusMired = mired;
            }
            double u, v;
            xy_to_uv1960(x, y, out u, out v);
            int best = 0;
            double bestD = double.MaxValue;
            for (int i = 0; i < LocusMired.Length; i++)
            {
                double d = (LocusUV[i, 0] - u) * (LocusUV[i, 0] - u) + (LocusUV[i, 1] - v) * (LocusUV[i, 1] - v);
                if (d < bestD)
                {
                    bestD = d;
                    best = i;
                }
            }
            if (Math.Sqrt(bestD) > 0.05 || best == 0 || best == LocusMired.Length - 1)
                return double.NaN;

            Func<double, double> dist = m =>
            {
                double pu, pv;
                PlanckianUV(1e6 / m, out pu, out pv);
                return (pu - u) * (pu - u) + (pv - v) * (pv - v);
            };
            double lo = LocusMired[best - 1], hi = LocusMired[best + 1];
            double g = (Math.Sqrt(5) - 1) / 2;
            double m1 = hi - g * (hi - lo), m2 = lo + g * (hi - lo);
            double f1 = dist(m1), f2 = dist(m2);
            for (int i = 0; i < 40; i++)
            {
                if (f1 < f2)
                {
                    hi = m2; m2 = m1; f2 = f1;
                    m1 = hi - g * (hi - lo); f1 = dist(m1);
                }
                else
                {
                    lo = m1; m1 = m2; f1 = f2;
                    m2 = lo + g * (hi - lo); f2 = dist(m2);
                }
            }
            return 1e6 / ((lo + hi) / 2);
        }

        #endregion

        #region Gamma, PQ, GSDF

        /// <summary>Point gamma: log(relative Y) / log(stimulus); NaN at stimulus 0 or 1.</summary>
        public static double GammaPoint(double relativeY, double stimulus)
        {
            if (stimulus <= 0 || stimulus >= 1 || relativeY <= 0)
                return double.NaN;
            return Math.Log(relativeY) / Math.Log(stimulus);
        }

        private const double PQ_m1 = 2610.0 / 16384.0, PQ_m2 = 2523.0 / 4096.0 * 128.0;
        private const double PQ_c1 = 3424.0 / 4096.0, PQ_c2 = 2413.0 / 4096.0 * 32.0, PQ_c3 = 2392.0 / 4096.0 * 32.0;

        /// <summary>SMPTE ST 2084 EOTF: code value 0..1 to luminance in cd/m2.</summary>
        public static double PQ_ToLuminance(double code)
        {
            if (code <= 0)
                return 0;
            double p = Math.Pow(code, 1.0 / PQ_m2);
            return 10000.0 * Math.Pow(Math.Max(p - PQ_c1, 0) / (PQ_c2 - PQ_c3 * p), 1.0 / PQ_m1);
        }

        /// <summary>SMPTE ST 2084 inverse EOTF: luminance in cd/m2 to code value 0..1.</summary>
        public static double PQ_FromLuminance(double luminance)
        {
            if (luminance <= 0)
                return 0;
            double y = Math.Pow(luminance / 10000.0, PQ_m1);
            return Math.Pow((PQ_c1 + PQ_c2 * y) / (1 + PQ_c3 * y), PQ_m2);
        }

        /// <summary>DICOM PS3.14 Grayscale Standard Display Function: luminance (cd/m2) of JND index j (1..1023).</summary>
        public static double GSDF_Luminance(double j)
        {
            double x = Math.Log(j);
            double num = -1.3011877 + 8.0242636E-2 * x + 1.3646699E-1 * x * x - 2.5468404E-2 * x * x * x + 1.3635334E-3 * x * x * x * x;
            double den = 1 - 2.5840191E-2 * x - 1.0320229E-1 * x * x + 2.8745620E-2 * x * x * x
                       - 3.1978977E-3 * x * x * x * x + 1.2992634E-4 * x * x * x * x * x;
            return Math.Pow(10, num / den);
        }

        /// <summary>JND index of a luminance (cd/m2): DICOM's j(L) polynomial, refined to invert GSDF_Luminance exactly.</summary>
        public static double GSDF_JND(double luminance)
        {
            if (luminance <= 0)
                return double.NaN;
            double l = Math.Log10(luminance);
            double[] k = { 71.498068, 94.593053, 41.912053, 9.8247004, 0.28175407, -1.1878455, -0.18014349, 0.14710899, -0.017046845 };
            double j = 0, p = 1;
            foreach (double c in k)
            {
                j += c * p;
                p *= l;
            }
            for (int i = 0; i < 8 && j > 0; i++)
            {
                double f = Math.Log10(GSDF_Luminance(j)) - l;
                double d = (Math.Log10(GSDF_Luminance(j + 0.01)) - Math.Log10(GSDF_Luminance(j - 0.01))) / 0.02;
                if (d == 0 || double.IsNaN(d))
                    break;
                j -= f / d;
            }
            return j;
        }

        #endregion

        #region ICtCp

        private static double[,] XYZ_to_LMS;

        /// <summary>BT.2100 ICtCp (PQ) of an absolute XYZ (cd/m2, D65 adapted).</summary>
        public static void XYZ_to_ICtCp(double X, double Y, double Z, out double I, out double Ct, out double Cp)
        {
            if (XYZ_to_LMS == null)
            {
                var rgb2lms = new double[,] { { 1688, 2146, 262 }, { 683, 2951, 462 }, { 99, 309, 3688 } };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        rgb2lms[i, j] /= 4096.0;
                var xyz2rgb = Invert(RGB_to_XYZ_Matrix(0.708, 0.292, 0.170, 0.797, 0.131, 0.046, 0.3127, 0.3290));
                XYZ_to_LMS = Multiply(rgb2lms, xyz2rgb);
            }
            var lms = Multiply(XYZ_to_LMS, new[] { X, Y, Z });
            double L = PQ_FromLuminance(lms[0]), M = PQ_FromLuminance(lms[1]), S = PQ_FromLuminance(lms[2]);
            I = 0.5 * L + 0.5 * M;
            Ct = (6610 * L - 13613 * M + 7003 * S) / 4096.0;
            Cp = (17933 * L - 17390 * M - 543 * S) / 4096.0;
        }

        #endregion

        #region RGB matrices

        /// <summary>Linear RGB to XYZ matrix of a display with these primaries and white (white Y = 1).</summary>
        public static double[,] RGB_to_XYZ_Matrix(double rx, double ry, double gx, double gy, double bx, double by, double wx, double wy)
        {
            var p = new double[,]
            {
                { rx / ry, gx / gy, bx / by },
                { 1, 1, 1 },
                { (1 - rx - ry) / ry, (1 - gx - gy) / gy, (1 - bx - by) / by }
            };
            var s = Multiply(Invert(p), WhiteXYZ(wx, wy));
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    p[i, j] *= s[j];
            return p;
        }

        public static double[] Multiply(double[,] m, double[] v)
        {
            return new[]
            {
                m[0, 0] * v[0] + m[0, 1] * v[1] + m[0, 2] * v[2],
                m[1, 0] * v[0] + m[1, 1] * v[1] + m[1, 2] * v[2],
                m[2, 0] * v[0] + m[2, 1] * v[1] + m[2, 2] * v[2]
            };
        }

        public static double[,] Multiply(double[,] a, double[,] b)
        {
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j];
            return r;
        }

        public static double[,] Invert(double[,] m)
        {
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                       - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                       + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    int i1 = (j + 1) % 3, i2 = (j + 2) % 3, j1 = (i + 1) % 3, j2 = (i + 2) % 3;
                    r[i, j] = (m[i1, j1] * m[i2, j2] - m[i1, j2] * m[i2, j1]) / det;
                }
            return r;
        }

        #endregion
    }
}
