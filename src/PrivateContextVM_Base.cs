/*
 * Watches the application context and announces master options changes whenever the current
 * workflow changes. It raises its own MasterOptionsChanged event first and then a property change
 * for MasterOptions, which always reads through to the current workflow. The handler attached in
 * the constructor is removed in DisposeManaged, so the context stops holding a reference to this
 * object.
 */
using CalAppPlatform;
using CalBinding;
using Cal.CalIO;
using System;
using System.ComponentModel;


namespace CalMAN_Workflow
{
    public class PrivateContextVM_Base : SimpleDependencyObject
    {
        protected readonly CalAppContext appContext;

        public event EventHandler MasterOptionsChanged;

        public PrivateContextVM_Base(CalAppContext appContext)
        {
            this.appContext = appContext;
            this.appContext.PropertyChanged += appContext_PropertyChanged;
        }

        void appContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "CurrentWorkflow")
            {
                OnMasterOptionsChanged();
            }
        }

        public OptionsMaster MasterOptions
        {
            get { return  appContext.CurrentWorkflow.ColorspaceOptions;}
        }

        void OnMasterOptionsChanged()
        {
            if(MasterOptionsChanged != null)
            {
                MasterOptionsChanged(this, new EventArgs());
            }
            OnPropertyChanged("MasterOptions");
        }

        protected override void DisposeManaged()
        {
            appContext.PropertyChanged -= appContext_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
