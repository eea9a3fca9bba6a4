using System;

namespace Cal.CalIO
{
    // The colour differences of a sample from a reference, both normalised to the reference white (Yn = 1).
    // Yn_Ref is the absolute luminance (cd/m2) of Yn = 1, for the absolute metrics (ICtCp, ITP, JND).
    public class DeltaEs
    {
        public DeltaEs(XnYnZn reference, XnYnZn sample, GamutPoint white, double Yn_Ref)
        {
            double wx = white?.x ?? 0.3127, wy = white?.y ?? 0.3290;
            if (wy <= 0)
            {
                wx = 0.3127;
                wy = 0.3290;
            }
            var w = Formulas.WhiteXYZ(wx, wy);

            double L1, a1, b1, L2, a2, b2;
            Formulas.XYZ_to_Lab(reference.Xn, reference.Yn, reference.Zn, w[0], w[1], w[2], out L1, out a1, out b1);
            Formulas.XYZ_to_Lab(sample.Xn, sample.Yn, sample.Zn, w[0], w[1], w[2], out L2, out a2, out b2);
            dE76_Lab = Formulas.DeltaE76(L1, a1, b1, L2, a2, b2);
            dE2000 = Formulas.DeltaE2000(L1, a1, b1, L2, a2, b2);
            double dL, dC, dH;
            dE94 = Formulas.DeltaE94(L1, a1, b1, L2, a2, b2, out dL, out dC, out dH);
            Signed_dE94_L = dL;
            Signed_dE94_C = dC;
            Signed_dE94_H = dH;

            double u1, v1, u2, v2;
            Formulas.XYZ_to_Luv(reference.Xn, reference.Yn, reference.Zn, w[0], w[1], w[2], out L1, out u1, out v1);
            Formulas.XYZ_to_Luv(sample.Xn, sample.Yn, sample.Zn, w[0], w[1], w[2], out L2, out u2, out v2);
            dE76_LUV = Formulas.DeltaE76(L1, u1, v1, L2, u2, v2);

            double up1, vp1, up2, vp2;
            Formulas.XYZ_to_uv_prime(reference.Xn, reference.Yn, reference.Zn, out up1, out vp1);
            Formulas.XYZ_to_uv_prime(sample.Xn, sample.Yn, sample.Zn, out up2, out vp2);
            dEuv = Math.Sqrt((up2 - up1) * (up2 - up1) + (vp2 - vp1) * (vp2 - vp1));

            if (Yn_Ref > 0 && !double.IsInfinity(Yn_Ref))
            {
                double I1, T1, P1, I2, T2, P2;
                Formulas.XYZ_to_ICtCp(reference.Xn * Yn_Ref, reference.Yn * Yn_Ref, reference.Zn * Yn_Ref, out I1, out T1, out P1);
                Formulas.XYZ_to_ICtCp(sample.Xn * Yn_Ref, sample.Yn * Yn_Ref, sample.Zn * Yn_Ref, out I2, out T2, out P2);
                // BT.2124: dE ITP = 720 * sqrt(dI^2 + (0.5 dCt)^2 + dCp^2); the ICtCp form weighs Ct fully, scaled by 240.
                dEITP = 720 * Math.Sqrt((I2 - I1) * (I2 - I1) + 0.25 * (T2 - T1) * (T2 - T1) + (P2 - P1) * (P2 - P1));
                dE_ICtCp_240 = 240 * Math.Sqrt((I2 - I1) * (I2 - I1) + (T2 - T1) * (T2 - T1) + (P2 - P1) * (P2 - P1));
                Signed_dE_JND = Formulas.GSDF_JND(sample.Yn * Yn_Ref) - Formulas.GSDF_JND(reference.Yn * Yn_Ref);
            }
            else
            {
                dEITP = dE_ICtCp_240 = Signed_dE_JND = double.NaN;
            }
        }

        /// <summary>The differences with the sample scaled to the reference's luminance (chromatic error only).</summary>
        public static DeltaEs LuminanceCompensated(XnYnZn reference, XnYnZn sample, GamutPoint white, double Yn_Ref)
        {
            double k = sample.Yn > 0 ? reference.Yn / sample.Yn : 1.0;
            return new DeltaEs(reference, sample.Scale(k), white, Yn_Ref);
        }

        public double dE76_Lab { get; private set; }
        public double dE76_LUV { get; private set; }
        public double dEuv { get; private set; }
        public double dE94 { get; private set; }
        public double Signed_dE94_L { get; private set; }
        public double Signed_dE94_C { get; private set; }
        public double Signed_dE94_H { get; private set; }
        public double dE94_L => Math.Abs(Signed_dE94_L);
        public double dE94_C => Math.Abs(Signed_dE94_C);
        public double dE94_H => Math.Abs(Signed_dE94_H);
        public double dE2000 { get; private set; }
        public double dE_ICtCp_240 { get; private set; }
        public double dEITP { get; private set; }
        public double Signed_dE_JND { get; private set; }
        public double dE_JND => Math.Abs(Signed_dE_JND);
    }
}
