/*
 * Base for view models that work against a hardware consumer, which is global hardware at first.
 * Setting the scope switches the target between the global hardware and the child window's
 * context. It also exposes serial port lists, re-read from the configuration manager on each get.
 * UpdateComPorts tells bindings to fetch those lists again.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
    public abstract class HardwareVMBase : ViewModelBase
    {
        private IHardwareConsumer hardwareTarget;

        public HardwareVMBase(ChildWindowBaseVM childWindowVM)
            : base(childWindowVM)
        {
            // The constructor assigns the field directly rather than using the setter, so no
            // switch or notification happens at construction.
            this._contextscope = ContextScopes.Global;
            this.hardwareTarget = this.childWindowContext.TheAppContext.GlobalHardware;
        }

        public void UpdateComPorts()
        {
            this.OnPropertyChange("CommPortsWithAuto");
            this.OnPropertyChange("CommPortsNoAuto");
        }
        public IHardwareConsumer HardwareTarget
        {
            get { return hardwareTarget; }
        }
        public Dictionary<string, int> CommPortsWithAuto
        {
            get { return childWindowContext.TheConfigurationManager.SerialPorts(true); }
        }
        public Dictionary<string, int> CommPortsNoAuto
        {
            get { return this.childWindowContext.TheConfigurationManager.SerialPorts(false); }
        }

        ContextScopes _contextscope;
        public virtual ContextScopes contextscope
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
                    // Any scope other than Global selects the child window's context. The explicit
                    // cast throws if that object does not implement IHardwareConsumer.
                    if (value == ContextScopes.Global)
                    {
                        this.HardwareTargetSwitch(this.hardwareTarget, this.childWindowContext.TheAppContext.GlobalHardware);
                    }
                    else
                    {
                        this.HardwareTargetSwitch(this.hardwareTarget, (IHardwareConsumer)this.childWindowContext.ChildCalContext);
                    }
                    // This check runs after the switch, so when it throws, the scope and the
                    // target have both already been changed.
                    if (this.hardwareTarget == null)
                    {
                        throw new ArgumentNullException("IHardwareConsumer object was null");
                    }
                    this.OnPropertyChange("ContextScopes");
                }
            }
        }

        public virtual IHardwareConsumer GlobalHardware
        {
            get { return childWindowContext.TheAppContext.GlobalHardware; }
        }

        /// <summary>
        /// Virtual, so that subclasses can react to the old and new targets. Overrides must still
        /// assign hardwareTarget, because the null check in the setter reads that field.
        /// </summary>
        protected virtual void HardwareTargetSwitch(IHardwareConsumer oldHardwareTarget, IHardwareConsumer newHardwareTarget)
        {
            this.hardwareTarget = newHardwareTarget;
            this.OnPropertyChange("HardwareTarget");
        }

        private static Dictionary<string, int> StaticCommPortsWithAuto = new Dictionary<string, int>();
        private static Dictionary<string, int> StaticCommPortsNoAuto = new Dictionary<string, int>();
    }
}
