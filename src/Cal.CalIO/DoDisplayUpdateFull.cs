namespace Cal.CalIO
{
    // Writes and commits every pending control, LUT and CMS change of the display.
    public class DoDisplayUpdateFull : DisplayHardwareCommand
    {
        public DoDisplayUpdateFull(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.Commit();
        }
    }
}
