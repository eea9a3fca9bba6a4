namespace Cal.CalIO
{
    // Sets every CMS adjustment back to zero.
    public class Reset_CMS : DisplayHardwareCommand
    {
        public Reset_CMS(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.ResetCMS();
        }
    }
}
