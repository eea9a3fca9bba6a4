namespace Cal.CalIO
{
    // Removes the ICC profile held by the display.
    public class Reset_ICC : DisplayHardwareCommand
    {
        public Reset_ICC(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.ResetICC();
        }
    }
}
