/*
 * Wraps a DynamicControl as a bindable object that subclasses turn into visuals through
 * GetVisuals. The constructor copies the control's value and subscribes to its PropertyChanged
 * event. ControlPropertyChanged then re-raises the control's changes under this class's property
 * names. Most properties read straight through to the wrapped control, and ControlValue also
 * writes back to it. Dispose removes the subscription and drops the control reference.
 */
using System;
using System.Linq;
using Cal.CalIO;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public abstract class BaseInteractiveDisplayControl : IDisposable, INotifyPropertyChanged
    {
        protected DynamicControl displayControl = null;
        protected double _ControlValue;

        public abstract object GetVisuals();

        public BaseInteractiveDisplayControl(DynamicControl control)
        {
            displayControl = control;
            _ControlValue = displayControl.Value;
            OnPropertyChanged("ControlValue");

            control.PropertyChanged += ControlPropertyChanged;
        }


        /// <summary>
        /// "Value" maps to ControlValue and "IsDirty" maps to ValueIsDirty. Any other name is
        /// forwarded only if the runtime type, including a subclass, has a public property with
        /// that exact name, found by reflection. For example, "IsEnabled" is forwarded, while a
        /// name with no matching property is dropped.
        /// </summary>
        protected virtual void ControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                    _ControlValue = displayControl.Value;
                    OnPropertyChanged("ControlValue");
                    break;

                case "IsDirty":
                    OnPropertyChanged("ValueIsDirty");
                    break;

                default:
                    if(GetType().GetProperties().FirstOrDefault(prop => { return prop.Name == e.PropertyName; }) != null)
                    {
                        OnPropertyChanged(e.PropertyName);
                    }

                    break;
            }
        }


        public DisplayControlTypes ControlType 
        { 
            get { return displayControl.Type; } 
            set 
            {
                if (displayControl.Type != value)
                {
                    OnPropertyChanged("ControlType");
                }
            }
        }
        public string Key { get { return displayControl.Key; } }
        public bool IsEnabled { get { return displayControl.IsEnabled; } }
        public bool IsReadOnly { get { return displayControl.IsReadOnly; } }
        public string DisplayName { get { return displayControl.DisplayName; } }
        public double ControlValue
        {
            get { return displayControl.Value; }
            set
            {
                // Writes only when the value differs. Any "Value" notification the control raises
                // then comes back through ControlPropertyChanged as a ControlValue change.
                if (displayControl.Value != value)
                {
                    displayControl.Value = value;
                }
            }
        }
        public double DefaultValue { get { return displayControl.DefaultValue; } }
        public bool ValueIsDirty { get { return displayControl.IsDirty; } }
        public bool IsFastUpdate { get { return displayControl.IsFastUpdate; } }


        #region INotifyPropertyChanged Support
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        #region IDIsposable Support
        /// <summary>
        /// disposedValue makes repeated calls do nothing. The event is unhooked only on the Dispose
        /// path (disposing true). The finalizer path only clears the reference, because the control
        /// may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    displayControl.PropertyChanged -= ControlPropertyChanged;
                }
                displayControl = null;
            }
            disposedValue = true;
        }


        #region IDisposable Support
        private bool disposedValue = false;
        #endregion

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is done, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        ~BaseInteractiveDisplayControl()
        {
            Dispose(false);
        }
        #endregion
    }
}
