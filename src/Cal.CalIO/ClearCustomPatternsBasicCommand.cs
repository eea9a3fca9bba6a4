namespace Cal.CalIO
{
    // Removes every user pattern stored in the source.
    public class ClearCustomPatternsBasicCommand : CalContextCommand
    {
        protected internal override void Execute(CalContext context)
        {
            SourceHardwareResponse src = context.SourceResponse;
            if (src == null || !src.SupportsUserPatterns)
            {
                return;
            }
            lock (IOManager.Instance.HardwareLock)
            {
                src.Source.ClearUserPatterns();
            }
        }
    }
}
