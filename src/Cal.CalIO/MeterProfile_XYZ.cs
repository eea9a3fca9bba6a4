using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // A meter correction: three rows {offset, m0, m1, m2}; corrected_i = offset_i + sum_j m_j * raw_j.
    public class MeterProfile_XYZ
    {
        public List<List<double>> Rows { get; set; }

        public MeterProfile_XYZ()
        {
            Initialize();
        }

        // Back to identity with no offset.
        public void Initialize()
        {
            Rows = new List<List<double>>();
            for (int i = 0; i < 3; i++)
            {
                List<double> row = new List<double> { 0, 0, 0, 0 };
                row[i + 1] = 1;
                Rows.Add(row);
            }
        }

        public void SetMatrix(double[,] m)
        {
            for (int i = 0; i < 3; i++)
            {
                Rows[i] = new List<double> { 0, m[i, 0], m[i, 1], m[i, 2] };
            }
        }

        public double[] Apply(double x, double y, double z)
        {
            double[] raw = { x, y, z };
            double[] res = new double[3];
            for (int i = 0; i < 3; i++)
            {
                double[] r = Rows[i].ToArray();
                res[i] = r[0] + r[1] * raw[0] + r[2] * raw[1] + r[3] * raw[2];
            }
            return res;
        }

        public bool IsIdentity
        {
            get
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (Rows[i][j] != (j == i + 1 ? 1 : 0))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
    }
}
