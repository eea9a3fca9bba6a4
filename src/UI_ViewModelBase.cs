/*
 * Base view model that requires a non-null application context. It binds its CurrentIOContext
 * dependency property to the context's property of the same name, so derived view models see that
 * value through the binding.
 */
using Cal.CalIO;
using CalBinding;
using System;

namespace CalMAN_Workflow
{
    public abstract class UI_ViewModelBase : SimpleDependencyObject
    {
        public CalAppContext MainAppContext { get; private set; }

        public UI_ViewModelBase(CalAppContext appContext)
        {
            if (appContext == null)
            {
                throw new ArgumentNullException("theChildContext");
            }
            this.MainAppContext = appContext;
            
            // The binding is set only after the null check, so the source is never null here.
            this.SetBinding(UI_ViewModelBase.CurrentIOCOntextProperty, new Binding("CurrentIOContext") { Source = this.MainAppContext });
        }

        public static readonly SimpleDependencyProperty CurrentIOCOntextProperty = SimpleDependencyProperty.Register("CurrentIOContext", typeof(IContextInfo), typeof(UI_ViewModelBase), null, null,null);
        public virtual IContextInfo CurrentIOContext
        {
            get { return (IContextInfo)this.GetValue(UI_ViewModelBase.CurrentIOCOntextProperty); }
            set
            {
                this.SetValue(UI_ViewModelBase.CurrentIOCOntextProperty, value);
            }
        }
    }
}
