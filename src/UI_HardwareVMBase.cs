/*
 * Counterpart of the child-window hardware view model, built on the main application context
 * instead. The target starts as the global hardware. Changing ContextScope switches the target to
 * the global hardware or to the context's CurrentIOContext, and raises notifications. The serial
 * port lists are re-read from the configuration manager on each get, and UpdateComPorts asks
 * bindings to refresh them.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
    public abstract class UI_HardwareVMBase : UI_ViewModelBase
    {
        /// <summary>
        /// This field is protected, so subclasses may assign it directly, bypassing
        /// HardwareTargetSwitch and its notification.
        /// </summary>
        protected IHardwareConsumer hardwareTarget;
        public UI_HardwareVMBase(CalAppContext appContext)
            : base(appContext)
        {
            // The constructor writes the fields directly, so no switch or notification runs during
            // construction.
            this._contextscope = ContextScopes.Global;
            this.hardwareTarget = appContext.GlobalHardware;
        }

        public void UpdateComPorts()
        {
            OnPropertyChanged("CommPortsWithAuto");
            OnPropertyChanged("CommPortsNoAuto");
        }
        public IHardwareConsumer HardwareTarget
        {
            get { return hardwareTarget; }
        }
        public Dictionary<string, int> CommPortsWithAuto
        {
            get { return  MainAppContext.ConfigManager.SerialPorts(true); }
        }
        public Dictionary<string, int> CommPortsNoAuto
        {
            get { return MainAppContext.ConfigManager.SerialPorts(false); }
        }

        protected ContextScopes _contextscope;
        public virtual ContextScopes ContextScope
        {
            get
            {
                return this._contextscope;
            }
            set
            {
                if (this._contextscope != value)
                {
                    this._contextscope = value;
                    // Any scope other than Global selects the context's CurrentIOContext.
                    if (value == ContextScopes.Global)
                    {
                        this.HardwareTargetSwitch(this.hardwareTarget, this.MainAppContext.GlobalHardware);
                    }
                    else
                    {
                        this.HardwareTargetSwitch(this.hardwareTarget, this.MainAppContext.CurrentIOContext);
                    }
                    // When this throws, the scope and target have already been replaced, leaving
                    // the object on the new scope with a null target.
                    if (this.hardwareTarget == null)
                    {
                        throw new ArgumentNullException("IHardwareConsumer object was null");
                    }
                    OnPropertyChanged("ContextScopes");
                }
            }
        }

        public virtual IHardwareConsumer GlobalHardware
        {
            get { return MainAppContext.GlobalHardware; }
        }

        protected virtual void HardwareTargetSwitch(IHardwareConsumer oldHardwareTarget, IHardwareConsumer newHardwareTarget)
        {
            this.hardwareTarget = newHardwareTarget;
            OnPropertyChanged("HardwareTarget");
        }

        private static Dictionary<string, int> StaticCommPortsWithAuto = new Dictionary<string, int>();
        private static Dictionary<string, int> StaticCommPortsNoAuto = new Dictionary<string, int>();
    }
}
