namespace Cal.CalIO
{
    // Resets the display: controls to defaults, 1D/3D LUTs, CMS and ICC cleared, then committed.
    public class Reset_Full : DisplayHardwareCommand
    {
        public Reset_Full(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.ResetFull();
        }
    }
}
