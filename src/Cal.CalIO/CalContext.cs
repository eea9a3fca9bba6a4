using System;
using System.ComponentModel;
using System.Drawing;

namespace Cal.CalIO
{
    // A measurement context: its data, its options, a name and a legend colour (its hardware side: CalContext.IO.cs).
    public partial class CalContext : IContextInfo, IDisposable
    {
        private string _Name;
        private Color _LegendColor = Color.White;

        public CalContext(IOptionParent options)
        {
            Options = options;
            Data = new CalData(options);
            _Name = options.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CalData Data { get; private set; }
        public IOptions Options { get; private set; }

        public string Name
        {
            get { return _Name; }
            set { if (_Name != value) { _Name = value; OnContextChanged(nameof(Name)); } }
        }

        public Color LegendColor
        {
            get { return _LegendColor; }
            set { if (_LegendColor != value) { _LegendColor = value; OnContextChanged(nameof(LegendColor)); } }
        }

        // The hardware responses, as data sources for fields and windows.
        public object DisplayData { get { return DisplayResponse; } }
        public object MeterData { get { return MeterResponse; } }
        public object SourceData { get { return SourceResponse; } }

        public void ClearData()
        {
            Data.ClearData();
        }

        // Measurements and own options, to save with a workflow.
        public XML_ContextData GetSerializedData()
        {
            return new XML_ContextData
            {
                Name = Name,
                ContextData = Data.GetSerializedData(),
                ContextOptions = (Options as IOptionParent)?.GetSerializedData()
            };
        }

        // Options first (the points are made from them), then the measurements. restoreProgress: position of a
        // progress display, -1 for none (no progress is shown here).
        public void RestoreSerializedData(XML_ContextData data, int restoreProgress)
        {
            if (data == null)
            {
                return;
            }
            if (data.ContextOptions != null)
            {
                (Options as IOptionParent)?.RestoreSerializedData(data.ContextOptions);
            }
            if (data.ContextData != null)
            {
                Data.RestoreSerializedData(data.ContextData);
            }
        }

        public void Dispose()
        {
            Data.Dispose();
            (Options as IDisposable)?.Dispose();
        }

        private void OnContextChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
