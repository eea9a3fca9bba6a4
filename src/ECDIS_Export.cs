using System;
using System.Globalization;
using System.Text;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // Writes the ECDIS colour map (.rgb text) of a calibrated display: its gamut (primaries and white), its gamma, the
    // luminance range, and for a grid of RGB code values the colour (CIE x y and luminance) the display shows for them, from
    // which an ECDIS picks the RGB of each chart colour. The matching .ctfx file keeps the targets for a later check.
    public static class ECDIS_Export
    {
        // Code values of each channel in the map (9 levels, 729 colours).
        public static readonly int[] Levels = { 0, 32, 64, 96, 128, 160, 192, 224, 255 };

        public static string GetECDIS_File(CalGamut gamut, IGammaFormula gamma, double minY, double maxY)
        {
            if (gamut == null)
                throw new ArgumentNullException(nameof(gamut));
            if (gamma == null)
                throw new ArgumentNullException(nameof(gamma));
            if (double.IsNaN(maxY) || maxY <= 0)
                throw new ArgumentException("The map needs the measured white luminance.", nameof(maxY));
            if (double.IsNaN(minY) || minY < 0 || minY >= maxY)
                minY = 0;

            CultureInfo c = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.AppendLine("# ECDIS display colour map");
            sb.AppendLine("Gamut " + gamut.GamutName);
            AppendPoint(sb, "White", gamut.White);
            AppendPoint(sb, "Red", gamut.Red);
            AppendPoint(sb, "Green", gamut.Green);
            AppendPoint(sb, "Blue", gamut.Blue);
            var exponent = gamma as IGammaExponent;
            sb.AppendLine(exponent != null
                ? string.Format(c, "Gamma {0} {1:0.0###}", gamma.Formula, exponent.Gamma)
                : "Gamma " + gamma.Formula);
            sb.AppendLine(string.Format(c, "MinY {0:0.0####}", minY));
            sb.AppendLine(string.Format(c, "MaxY {0:0.0####}", maxY));

            // Transfer: relative luminance of each channel level (0 at black, 1 at white).
            double[] rel = new double[256];
            for (int i = 0; i < 256; i++)
                rel[i] = (gamma.GetTargetY(i / 255.0, maxY, minY) - minY) / (maxY - minY);
            sb.Append("Transfer");
            foreach (int level in Levels)
                sb.Append(string.Format(c, " {0}:{1:0.000000}", level, rel[level]));
            sb.AppendLine();

            // The black (minY) has the white's chromaticity; every colour is black plus the primaries' light.
            double[,] m = gamut.RGB_to_XYZ;
            double[] black = Formulas.WhiteXYZ(gamut.White.x, gamut.White.y);
            sb.AppendLine("# R G B x y Y(cd/m2)");
            foreach (int r in Levels)
                foreach (int g in Levels)
                    foreach (int b in Levels)
                    {
                        double[] lin = Formulas.Multiply(m, new[] { rel[r], rel[g], rel[b] });
                        double X = minY * black[0] + (maxY - minY) * lin[0];
                        double Y = minY * black[1] + (maxY - minY) * lin[1];
                        double Z = minY * black[2] + (maxY - minY) * lin[2];
                        double sum = X + Y + Z;
                        double x = sum > 0 ? X / sum : gamut.White.x;
                        double y = sum > 0 ? Y / sum : gamut.White.y;
                        sb.AppendLine(string.Format(c, "{0} {1} {2} {3:0.0000} {4:0.0000} {5:0.0000}", r, g, b, x, y, Y));
                    }
            return sb.ToString();
        }

        private static void AppendPoint(StringBuilder sb, string name, GamutPoint p)
        {
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.0000} {2:0.0000}", name, p.x, p.y));
        }
    }
}
