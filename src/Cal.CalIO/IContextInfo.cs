using System.ComponentModel;
using System.Drawing;

namespace Cal.CalIO
{
    // What a window needs of a measurement context: its data, options, name and legend colour.
    public interface IContextInfo : INotifyPropertyChanged
    {
        string Name { get; set; }
        Color LegendColor { get; set; }
        CalData Data { get; }
        IOptions Options { get; }
        object DisplayData { get; }
        object MeterData { get; }
        object SourceData { get; }
        void ClearData();
    }
}
