namespace Cal.CalIO
{
    // Sets the display's 3D LUT back to identity.
    public class Reset_3D_LUT_Direct : DisplayHardwareCommand
    {
        public Reset_3D_LUT_Direct(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.Reset3D();
        }
    }
}
