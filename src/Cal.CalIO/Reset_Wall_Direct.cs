namespace Cal.CalIO
{
    // Gives every wall panel its default monitor number.
    public class Reset_Wall_Direct : DisplayHardwareCommand
    {
        public Reset_Wall_Direct(DisplayHardwareResponse response)
            : base(response)
        {
        }

        protected override bool DoExecute()
        {
            return Response.Display.ResetWall();
        }
    }
}
