namespace Cal.CalIO
{
    // One panel of a video wall: its zero-based column/row and the monitor number assigned to it.
    public class DisplayWallSegment
    {
        // A monitor number; NotSet (-1) when no monitor is assigned.
        public struct WallMonitorID
        {
            public int Value { get; private set; }

            public WallMonitorID(int value) : this()
            {
                Value = value;
            }

            public static bool operator ==(WallMonitorID a, WallMonitorID b) { return a.Value == b.Value; }
            public static bool operator !=(WallMonitorID a, WallMonitorID b) { return a.Value != b.Value; }
            public override bool Equals(object obj) { return obj is WallMonitorID && ((WallMonitorID)obj).Value == Value; }
            public override int GetHashCode() { return Value; }
        }

        public static readonly WallMonitorID NotSet = new WallMonitorID(-1);

        public DisplayWallSegment(int col, int row, int monitorID)
        {
            ZeroIndexCol = col;
            ZeroIndexRow = row;
            MonitorID = new WallMonitorID(monitorID);
        }

        public int ZeroIndexCol { get; private set; }
        public int ZeroIndexRow { get; private set; }
        public WallMonitorID MonitorID { get; set; }
    }
}
