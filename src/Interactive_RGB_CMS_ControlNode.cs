using System;
using System.ComponentModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One colour of the interactive CMS control: edits the display's red, green and blue mix (RGB/RGBCMY CMS) for that colour.
    /// </summary>
    public class Interactive_RGB_CMS_ControlNode : IDisposable, INotifyPropertyChanged
    {
        private CMS_ColorControl _Control;
        private IHardwareConsumer _Hardware;

        public event PropertyChangedEventHandler PropertyChanged;

        public Interactive_RGB_CMS_ControlNode(CMS_ColorControl control, IHardwareConsumer hardware)
        {
            _Control = control;
            _Hardware = hardware;
            _Control.PropertyChanged += Control_PropertyChanged;
        }

        public IHardwareConsumer Hardware { get { return _Hardware; } }
        public string Name { get { return _Control.Name; } }
        public double Min { get { return _Control.Min; } }
        public double Max { get { return _Control.Max; } }

        public double Red
        {
            get { return _Control.Red; }
            set { _Control.Red = value; }
        }

        public double Green
        {
            get { return _Control.Green; }
            set { _Control.Green = value; }
        }

        public double Blue
        {
            get { return _Control.Blue; }
            set { _Control.Blue = value; }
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
