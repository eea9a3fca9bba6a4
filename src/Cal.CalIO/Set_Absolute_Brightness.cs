namespace Cal.CalIO
{
    // Sets the display's absolute luminance (cd/m2) at its minimum, middle and maximum brightness settings.
    public class Set_Absolute_Brightness : DisplayHardwareCommand
    {
        readonly int min, mid, max;

        public Set_Absolute_Brightness(DisplayHardwareResponse response, int min, int mid, int max)
            : base(response)
        {
            this.min = min;
            this.mid = mid;
            this.max = max;
        }

        protected override bool DoExecute()
        {
            return Response.Display.SetAbsoluteBrightness(min, mid, max);
        }
    }
}
