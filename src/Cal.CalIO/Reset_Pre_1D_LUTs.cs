namespace Cal.CalIO
{
    // Sets the display's 1D LUT in front of the 3D LUT back to identity.
    public class Reset_Pre_1D_LUTs : DisplayHardwareCommand
    {
        public Reset_Pre_1D_LUTs(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.ResetPre1D();
        }
    }
}
