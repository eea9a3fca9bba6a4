namespace Cal.CalIO
{
    // Turns the virtual (pattern-side) 3D LUT on or off.
    public class SetVirtualLUTState : DisplayHardwareCommand
    {
        readonly bool enabled;

        public SetVirtualLUTState(DisplayHardwareResponse response, bool enabled)
            : base(response)
        {
            this.enabled = enabled;
        }

        protected override bool DoExecute()
        {
            Response.Display.IsVirtualLutEnabled = enabled;
            return true;
        }
    }
}
