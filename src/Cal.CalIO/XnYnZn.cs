namespace Cal.CalIO
{
    // A tristimulus value normalised to the reference white (white Yn = 1).
    public class XnYnZn
    {
        public XnYnZn(double Xn, double Yn, double Zn)
        {
            this.Xn = Xn;
            this.Yn = Yn;
            this.Zn = Zn;
        }

        public double Xn { get; private set; }
        public double Yn { get; private set; }
        public double Zn { get; private set; }

        public XnYnZn Scale(double factor)
        {
            return new XnYnZn(Xn * factor, Yn * factor, Zn * factor);
        }
    }
}
