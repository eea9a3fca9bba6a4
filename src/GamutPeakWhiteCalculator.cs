using System;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The brightest white of a given chromaticity a measured display can show, from its primaries and peak white.
    public static class GamutPeakWhiteCalculator
    {
        /// <summary>
        /// The luminance (cd/m2) of the brightest mix of the display's primaries at the white chromaticity, with no
        /// channel driven above maxDrive (1 = full). False when the white lies outside the display's primaries.
        /// </summary>
        public static bool TryCalculateReferenceY(PointD white, int maxDrive, WorkstationDisplayInfo display, out double referenceY)
        {
            referenceY = 0;
            var peak = display.PeakReading;
            if (peak == null || peak.Y <= 0 || white.Y <= 0)
                return false;
            var primaries = new[] { display.Red, display.Green, display.Blue };
            // Shares of the primaries in the measured peak white (full drive of all three).
            var m = Formulas.RGB_to_XYZ_Matrix(display.Red.x, display.Red.y, display.Green.x, display.Green.y,
                                               display.Blue.x, display.Blue.y, peak.x, peak.y);
            double[] yn = { m[1, 0], m[1, 1], m[1, 2] };
            var M = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                if (primaries[i].y <= 0)
                    return false;
                double Y = yn[i] * peak.Y;
                M[0, i] = primaries[i].x / primaries[i].y * Y;
                M[1, i] = Y;
                M[2, i] = (1 - primaries[i].x - primaries[i].y) / primaries[i].y * Y;
            }
            var drive = Formulas.Multiply(Formulas.Invert(M), Formulas.WhiteXYZ(white.X, white.Y));
            double max = Math.Max(drive[0], Math.Max(drive[1], drive[2]));
            if (drive[0] < 0 || drive[1] < 0 || drive[2] < 0 || max <= 0 || double.IsNaN(max))
                return false;
            referenceY = maxDrive / max;
            return true;
        }
    }
}
