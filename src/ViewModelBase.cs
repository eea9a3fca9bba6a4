/*
 * Base view model tied to a child window view model. It subscribes to that view model's
 * PropertyChanged, and turns a ChildCalContext change into a CurrentIOContext notification,
 * because CurrentIOContext reads straight through to ChildCalContext. Disposing removes the
 * subscription and drops the reference.
 */
using Cal.CalIO;
using System;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        protected ChildWindowBaseVM childWindowContext;
        protected bool disposedValue = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase(ChildWindowBaseVM appContext)
        {
            if(appContext == null)
            {
                throw new ArgumentNullException("theChildContext");
            }
            this.childWindowContext = appContext;
            // The subscription means the child window view model holds a reference to this object
            // until Dispose removes the handler.
            this.childWindowContext.PropertyChanged += new PropertyChangedEventHandler(childWindowContextPropertyChanged);
        }

        private void childWindowContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChildCalContext")
            {
                OnPropertyChange("CurrentIOContext");
            }
        }

        public virtual IContextInfo CurrentIOContext
        {
            get { return childWindowContext.ChildCalContext; }
        }

        protected void OnPropertyChange(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IDisposable Support
        /// <summary>
        /// SuppressFinalize stops the finalizer from running Dispose a second time once disposal
        /// has been done explicitly.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops, so the handler is removed only once.
            if (!this.disposedValue)
            {
                if(childWindowContext != null)
                {
                    childWindowContext.PropertyChanged -= childWindowContextPropertyChanged;
                }
                childWindowContext = null;
            }
            this.disposedValue = true;
        }
        ~ViewModelBase()
        {
            Dispose(false);
        }
        #endregion

        
    }
}
