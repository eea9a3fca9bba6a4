using System;
using System.ComponentModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One colour of the interactive CMS control: edits the display's hue, saturation and luminance adjustments (HSL/HSV CMS) for that colour.
    /// </summary>
    public class Interactive_HSL_CMS_ControlNode : IDisposable, INotifyPropertyChanged
    {
        private CMS_ColorControl _Control;
        private IHardwareConsumer _Hardware;

        public event PropertyChangedEventHandler PropertyChanged;

        public Interactive_HSL_CMS_ControlNode(CMS_ColorControl control, IHardwareConsumer hardware)
        {
            _Control = control;
            _Hardware = hardware;
            _Control.PropertyChanged += Control_PropertyChanged;
        }

        public IHardwareConsumer Hardware { get { return _Hardware; } }
        public string Name { get { return _Control.Name; } }
        public double Min { get { return _Control.Min; } }
        public double Max { get { return _Control.Max; } }

        public double Hue
        {
            get { return _Control.Hue; }
            set { _Control.Hue = value; }
        }

        public double Saturation
        {
            get { return _Control.Saturation; }
            set { _Control.Saturation = value; }
        }

        public double Luminance
        {
            get { return _Control.Luminance; }
            set { _Control.Luminance = value; }
        }

        private void Control_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        public void Dispose()
        {
            if (_Control != null)
            {
                _Control.PropertyChanged -= Control_PropertyChanged;
                _Control = null;
            }
            _Hardware = null;
            PropertyChanged = null;
        }
    }
}
