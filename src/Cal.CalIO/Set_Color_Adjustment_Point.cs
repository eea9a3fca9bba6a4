namespace Cal.CalIO
{
    // Chooses the level the display's white balance controls act at (0 = 50%, 1 = 75%, 2 = 100%).
    public class Set_Color_Adjustment_Point : DisplayHardwareCommand
    {
        readonly int point;

        public Set_Color_Adjustment_Point(DisplayHardwareResponse response, int point)
            : base(response)
        {
            this.point = point;
        }

        protected override bool DoExecute()
        {
            return Response.Display.SetColorAdjustmentPoint(point);
        }
    }
}
