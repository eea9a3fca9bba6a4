namespace Cal.CalIO
{
    // Sets the display's grayscale 1D LUT back to identity.
    public class Reset_1D_LUTs : DisplayHardwareCommand
    {
        public Reset_1D_LUTs(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.Reset1D();
        }
    }
}
