using System;
using System.Collections.Generic;
using CalAppPlatform;

namespace Cal.CalIO
{
    // A meter profile: a named correction matrix measured against a reference meter, for one meter mode.
    public class MeterProfile
    {
        public enum CalTechnique
        {
            Matrix,
            Bodner24Point
        }

        public string Name { get; set; }
        public MeterMode ModeUsed { get; private set; }
        public MeterProfile_XYZ Matrix { get; private set; }
        public CalTechnique CalibrationTechnique { get; set; }
        // A passive profile is the meter's own (uncorrected) one; it cannot be rewritten.
        public bool IsPassive { get; private set; }

        public MeterProfile(string name, MeterMode mode, bool isPassive)
        {
            Name = name;
            ModeUsed = mode;
            IsPassive = isPassive;
            Matrix = new MeterProfile_XYZ();
        }

        public bool SetModeUsed(MeterMode mode)
        {
            if (mode == null)
            {
                return false;
            }
            ModeUsed = mode;
            return true;
        }

        // Least-squares 3x3 matrix taking the target meter's black-subtracted white/red/green/blue onto the reference's.
        public void CreateMatrixFromMeasures(CalData reference, CalData target, MeterMode mode)
        {
            if (IsPassive)
            {
                throw new InvalidOperationException("A passive profile cannot be changed.");
            }
            List<double[]> refs = new List<double[]>();
            List<double[]> tars = new List<double[]>();
            double[] refBlack = GetXYZ(reference, GamutColor.Black);
            double[] tarBlack = GetXYZ(target, GamutColor.Black);
            foreach (GamutColor c in new[] { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue })
            {
                double[] r = GetXYZ(reference, c);
                double[] t = GetXYZ(target, c);
                if (r == null || t == null)
                {
                    continue;
                }
                refs.Add(Sub(r, refBlack));
                tars.Add(Sub(t, tarBlack));
            }
            if (refs.Count < 3)
            {
                throw new InvalidOperationException("A matrix profile needs at least three measured colours on both meters.");
            }
            double[,] m = LeastSquares(tars, refs);
            if (m == null)
            {
                throw new InvalidOperationException("The measured colours are not independent.");
            }
            Matrix.SetMatrix(m);
            SetModeUsed(mode);
            CalibrationTechnique = CalTechnique.Matrix;
        }

        public void CreateBodnerMatricesFromMeasures(CalData reference, CalData target)
        {
            throw new NotImplementedException("Bodner 24-point meter profiles are not written yet.");
        }

        // M minimising sum |M t - r|^2: M = (R T^T)(T T^T)^-1.
        internal static double[,] LeastSquares(List<double[]> t, List<double[]> r)
        {
            double[,] rtT = new double[3, 3];
            double[,] ttT = new double[3, 3];
            for (int k = 0; k < t.Count; k++)
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        rtT[i, j] += r[k][i] * t[k][j];
                        ttT[i, j] += t[k][i] * t[k][j];
                    }
                }
            }
            double[,] inv = Matrix3.Invert(ttT);
            return inv == null ? null : Matrix3.Multiply(rtT, inv);
        }

        static double[] GetXYZ(CalData data, GamutColor color)
        {
            MeasureDataPoint p = data?.GamutData?.GetSingleMeasure(color);
            if (p == null || !p.IsSet)
            {
                return null;
            }
            return new[] { p.X, p.Y, p.Z };
        }

        static double[] Sub(double[] a, double[] b)
        {
            return b == null ? a : new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        }
    }
}
