namespace Cal.CalIO
{
    // Keys of the display controls every wall-capable display offers.
    public static class CalDisplay
    {
        // Selects which wall monitor the other controls and patterns address.
        public static readonly string MonitorID_Key = "MonitorID";
        // 1 shows each monitor's number as an overlay, 0 hides it.
        public static readonly string ShowID_Key = "ShowID";
    }
}
