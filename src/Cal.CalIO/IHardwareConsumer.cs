using System.ComponentModel;

namespace Cal.CalIO
{
    // Something that works with a meter, a source and a display under some options (a context, or the app's global hardware).
    public interface IHardwareConsumer : INotifyPropertyChanged
    {
        MeterHardwareResponse MeterResponse { get; }
        SourceHardwareResponse SourceResponse { get; }
        DisplayHardwareResponse DisplayResponse { get; }
        IOptions Options { get; }
        bool HardwareInIO { get; }
    }
}
