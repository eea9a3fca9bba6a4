using System;

namespace Cal.CalIO
{
    // The triangle of three primaries on the CIE 1931 xy diagram.
    public class GamutTriangle
    {
        public GamutTriangle(PointD red, PointD green, PointD blue)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }

        public GamutTriangle(GamutPoint red, GamutPoint green, GamutPoint blue)
            : this(red.XY, green.XY, blue.XY)
        {
        }

        public GamutTriangle(CalGamut gamut)
            : this(gamut.Red, gamut.Green, gamut.Blue)
        {
        }

        public PointD Red { get; private set; }
        public PointD Green { get; private set; }
        public PointD Blue { get; private set; }

        public PointD[] Corners
        {
            get { return new[] { Red, Green, Blue }; }
        }

        public double Area
        {
            get { return Math.Abs(Cross(Red, Green, Blue)) / 2.0; }
        }

        /// <summary>True when the point lies inside the triangle or on its edges.</summary>
        public bool Contains(PointD p)
        {
            double d1 = Cross(Red, Green, p), d2 = Cross(Green, Blue, p), d3 = Cross(Blue, Red, p);
            const double eps = 1e-12;
            bool hasNeg = d1 < -eps || d2 < -eps || d3 < -eps;
            bool hasPos = d1 > eps || d2 > eps || d3 > eps;
            return !(hasNeg && hasPos);
        }

        /// <summary>True when the display with these primaries can show the white point.</summary>
        public bool VerifyContainsWhite(PointD white)
        {
            return Area > 0 && Contains(white);
        }

        internal static double Cross(PointD a, PointD b, PointD p)
        {
            return (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
        }
    }
}
