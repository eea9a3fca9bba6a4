namespace Cal.CalIO
{
    // A chromaticity (or any 2-D) point in double precision.
    public struct PointD
    {
        public PointD(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString()
        {
            return $"{X:0.0000}, {Y:0.0000}";
        }
    }
}
