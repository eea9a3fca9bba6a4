namespace Cal.CalIO
{
    // A CIE 1931 tristimulus value (Y in cd/m2 for readings) with its chromaticity.
    public class XYZ
    {
        public XYZ()
        {
        }

        public XYZ(double X, double Y, double Z)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }

        /// <summary>The tristimulus value of luminance Y at a chromaticity.</summary>
        public XYZ(PointD xy, double Y)
        {
            double X, Z;
            Formulas.xyY_to_XYZ(xy.X, xy.Y, Y, out X, out Z);
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }

        /// <summary>The tristimulus value of luminance Y at the chromaticity of a gamut point (e.g. the target white).</summary>
        public XYZ(GamutPoint point, double Y) : this(new PointD(point.x, point.y), Y)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double x
        {
            get { return X + Y + Z > 0 ? X / (X + Y + Z) : double.NaN; }
        }

        public double y
        {
            get { return X + Y + Z > 0 ? Y / (X + Y + Z) : double.NaN; }
        }

        public override string ToString()
        {
            return $"X {X:0.####} Y {Y:0.####} Z {Z:0.####}";
        }
    }
}
