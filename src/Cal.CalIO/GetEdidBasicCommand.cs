namespace Cal.CalIO
{
    // Reads the EDID of the display the source is connected to (hex text in Edid; empty if none).
    public class GetEdidBasicCommand : CalContextCommand
    {
        public string Edid { get; private set; } = "";

        protected internal override void Execute(CalContext context)
        {
            SourceHardwareResponse src = context.SourceResponse;
            if (src == null || !src.SupportsGetEdid)
            {
                return;
            }
            lock (IOManager.Instance.HardwareLock)
            {
                Edid = src.Source.GetEdid() ?? "";
            }
        }
    }
}
