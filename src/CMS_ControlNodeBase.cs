using System;
using System.ComponentModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One colour of the interactive CMS control: the display's CMS control of that colour and the hardware it is sent to;
    /// passes the control's property changes on. The HSL and RGB nodes add the adjustments they edit.
    /// </summary>
    public abstract class CMS_ControlNodeBase : IDisposable, INotifyPropertyChanged
    {
        protected CMS_ColorControl _Control;
        private IHardwareConsumer _Hardware;

        public event PropertyChangedEventHandler PropertyChanged;

        protected CMS_ControlNodeBase(CMS_ColorControl control, IHardwareConsumer hardware)
        {
            _Control = control;
            _Hardware = hardware;
            _Control.PropertyChanged += Control_PropertyChanged;
        }

        public IHardwareConsumer Hardware { get { return _Hardware; } }
        public string Name { get { return _Control.Name; } }
        public double Min { get { return _Control.Min; } }
        public double Max { get { return _Control.Max; } }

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
