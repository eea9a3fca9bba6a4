/*
 * Exposes the adjustable controls of the current display hardware to the UI: a 1D grayscale LUT,
 * CMS controls, a cube LUT and a dictionary of DDC controls. Each constructor binds
 * CurrentHardware to a hardware context, either a child window's or the application's global one.
 * It also binds CurrentDisplay to that hardware's DisplayResponse, so a new display flows through
 * UpdateDisplay, which rebuilds every control set and subscribes to the display's property
 * changes. Hardware commands go to IOManager's queue, and _ResetCount counts those still pending
 * so that IsCalibrationResetting can report busy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;

namespace CalMAN_Workflow
{
    public class DisplayControlWrapper : SimpleDependencyObject, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Both properties share UpdateDisplay as their change callback; it acts only on values
        /// that are DisplayHardwareResponse objects.
        /// </summary>
        public static readonly SimpleDependencyProperty CurrentHardwareProperty = SimpleDependencyProperty.Register("CurrentHardware", typeof(IHardwareConsumer), typeof(DisplayControlWrapper), new PropertyChangedCallback(UpdateDisplay));

        public static readonly SimpleDependencyProperty CurrentDisplayProperty = SimpleDependencyProperty.Register("CurrentDisplay", typeof(DisplayHardwareResponse), typeof(DisplayControlWrapper), new PropertyChangedCallback(UpdateDisplay));

        public DisplayControlWrapper(ChildWindowBaseVM currentContext)
        {
            SetBinding(CurrentHardwareProperty, new CalBinding.Binding("ChildCalContext") { Source = currentContext });
            // The source is this object's own CurrentHardware path, so CurrentDisplay follows
            // whatever hardware the first binding supplies.
            SetBinding(CurrentDisplayProperty, new CalBinding.Binding("CurrentHardware.DisplayResponse") { Source = this });
        }

        public DisplayControlWrapper(CalAppContext appContext)
        {
            SetBinding(CurrentHardwareProperty, new CalBinding.Binding("GlobalHardware") { Source = appContext });
            SetBinding(CurrentDisplayProperty, new CalBinding.Binding("CurrentHardware.DisplayResponse") { Source = this });
        }

        public IHardwareConsumer CurrentHardware
        {
            get
            {
                return (IHardwareConsumer)GetValue(CurrentHardwareProperty);
            }
            set
            {
                SetValue(CurrentHardwareProperty, value);
            }
        }
        public DisplayHardwareResponse CurrentDisplay
        {
            get
            {
                return (DisplayHardwareResponse)GetValue(CurrentDisplayProperty);
            }
            set
            {
                SetValue(CurrentDisplayProperty, value);
            }
        }

        private InteractiveLUT _GrayscaleInteractiveLUT;
        private InteractiveCMS_Controls _CMS;
        private CubeLUT_Control _Cube_LUT;

        Dictionary<string, DynamicControl> _DisplayControls = new Dictionary<string, DynamicControl>();

        /// <summary>
        /// Detaches from the previous display before attaching to the new one, so at most one
        /// display's PropertyChanged reaches this object. For a CurrentHardware change the values
        /// are hardware consumers, and the as casts yield null unless that object is also a
        /// DisplayHardwareResponse, which leaves the work to the CurrentDisplay change.
        /// </summary>
        private static void UpdateDisplay(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DisplayControlWrapper This = obj as DisplayControlWrapper;
            DisplayHardwareResponse oldDisplay = e.OldValue as DisplayHardwareResponse;
            DisplayHardwareResponse newDisplay = e.NewValue as DisplayHardwareResponse;

            if (This != null)
            {
                if (oldDisplay != null)
                {
                    ((ContextHardwareResponse)oldDisplay).PropertyChanged -= This.DisplayResponsePropertyChanged;
                }
                if (newDisplay != null)
                {
                    // Control sets are rebuilt before the handler is attached, so no notification
                    // from the new display is handled ahead of the first rebuild.
                    This.SetupNewContext();
                    ((ContextHardwareResponse)newDisplay).PropertyChanged += This.DisplayResponsePropertyChanged;
                }
            }
        }
        /// <summary>
        /// Only an AvailableControls change is handled; it rebuilds the DDC dictionary and leaves
        /// the LUT and CMS objects as they are.
        /// </summary>
        void DisplayResponsePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AvailableControls" && e.PropertyName == "AvailableControls")
            {
                this.ReloadDDC_Controls();
            }
        }
        /// <summary>
        /// Rebuilds all four control sets for the new display, and each reload raises
        /// PropertyChanged for its own property.
        /// </summary>
        protected void SetupNewContext()
        {
            Reload1DLuts();
            ReloadCMS_Controls();
            ReloadDDC_Controls();
            Reload3DLuts();
        }
        /// <summary>
        /// Reads CurrentDisplay without a null check; SetupNewContext, its caller here, runs only
        /// after a non-null display has been set.
        /// </summary>
        public void Reload3DLuts()
        {

            _Cube_LUT = CurrentDisplay.Cube_LUT;
            OnPropertyChanged("Cube_LUT");
        }
        /// <summary>
        /// Disposes the previous LUT before replacing it, so one InteractiveLUT at a time is held
        /// for the hardware. While CurrentHardware is null nothing happens and the old LUT stays.
        /// </summary>
        public void Reload1DLuts()
        {
            IHardwareConsumer io = CurrentHardware;
            if (io != null)
            {
                if (_GrayscaleInteractiveLUT != null)
                {
                    _GrayscaleInteractiveLUT.Dispose();
                }
                _GrayscaleInteractiveLUT = new InteractiveLUT(io);
                OnPropertyChanged("GrayscaleInteractiveLUT");
            }
        }
        /// <summary>
        /// Same replace-and-dispose pattern as Reload1DLuts, applied to the CMS controls.
        /// </summary>
        public void ReloadCMS_Controls()
        {
            IHardwareConsumer io = CurrentHardware;
            if (io != null)
            {
                if (_CMS != null)
                {
                    _CMS.Dispose();
                }
                _CMS = new InteractiveCMS_Controls(io);
                OnPropertyChanged("CMS");
            }
        }
        /// <summary>
        /// Builds a new dictionary rather than clearing the old one, so DisplayControls returns a
        /// different reference after each reload and bound consumers such as DDC_FilteredList
        /// receive a new value. Entries are keyed by each control's Key, and Dictionary.Add throws
        /// if two controls share a key.
        /// </summary>
        protected void ReloadDDC_Controls()
        {
            if (CurrentDisplay != null)
            {
                _DisplayControls = new Dictionary<string, DynamicControl>();
                foreach (var item in CurrentDisplay.AvailableControls)
                {
                    _DisplayControls.Add(item.Key, item);                    
                }
                OnPropertyChanged("DisplayControls");
            }
        }

        public InteractiveLUT GrayscaleInteractiveLUT
        {
            get { return _GrayscaleInteractiveLUT; }
        }
        public InteractiveCMS_Controls CMS
        {
            get { return _CMS; }
        }
        public CubeLUT_Control Cube_LUT
        {
            get { return _Cube_LUT; }
        }
        public Dictionary<string, DynamicControl> DisplayControls
        {
            get
            {
                return _DisplayControls;
            }
        }

        /// <summary>
        /// Reports true when there is no display.
        /// </summary>
        public bool IsFastUpdate
        {
            get
            {
                return CurrentDisplay == null || CurrentDisplay.IsFastUpdate;
            }
        }
        /// <summary>
        /// The getter reads the display, but the setter only queues a command, so the getter keeps
        /// the old value until the command's callback raises the change.
        /// </summary>
        public bool IsVirtualLutEnabled
        {
            get
            {
                return CurrentDisplay != null && CurrentDisplay.IsVirtualLutEnabled;
            }
            set
            {
                this.ToggleVirtualLUT(value);
            }
        }

        /// <summary>
        /// 0 if calibration updates are finished and similar.
        /// </summary>
        int _ResetCount = 0;
        public bool IsCalibrationResetting
        {
            get { return _ResetCount != 0; }
        }
        /// <summary>
        /// Runs the base disposal first, then detaches from the display and disposes the LUT and
        /// CMS objects this wrapper created.
        /// </summary>
        protected override void DisposeNative()
        {
            base.DisposeNative();
            if (CurrentDisplay != null)
            {
                ((ContextHardwareResponse)CurrentDisplay).PropertyChanged -= this.DisplayResponsePropertyChanged;
            }
            if (this._GrayscaleInteractiveLUT != null)
            {
                this._GrayscaleInteractiveLUT.Dispose();
            }
            if (this._CMS != null)
            {
                this._CMS.Dispose();
            }
            this._GrayscaleInteractiveLUT = null;
        }

        /// <summary>
        /// Queues a full display update. The counter goes up before queuing and down in the
        /// completion callback, so with two commands queued it reads 2, and IsCalibrationResetting
        /// stays true until both callbacks have run.
        /// </summary>
        public void CommitValues()
        {
            if (this.CurrentDisplay != null)
            {
                this.IncrementIO();
                DirectHardwareCommand cmd = new DirectHardwareCommand(new DoDisplayUpdateFull(CurrentDisplay), delegate(object a)
                {
                    DecrementIO();
                }, null);
                IOManager.Instance.EnqueueSyncCommand(cmd);
            }
        }
        /// <summary>
        /// Queues the virtual LUT switch and announces IsVirtualLutEnabled only from the completion
        /// callback, once the command has finished.
        /// </summary>
        public void ToggleVirtualLUT(bool newValue)
        {
            if (this.CurrentDisplay != null)
            {
                this.IncrementIO();
                DirectHardwareCommand cmd = new DirectHardwareCommand(
                    new SetVirtualLUTState(CurrentDisplay, newValue),
                    delegate(object a)
                    {
                        DecrementIO();
                        OnPropertyChanged("IsVirtualLutEnabled");
                    },
                    null);
                IOManager.Instance.EnqueueSyncCommand(cmd);
            }
        }

        /// <summary>
        /// Asks the user to confirm and queues a 1D LUT reset only on Yes; any other answer does
        /// nothing.
        /// </summary>
        public void Reset_1D_ToDefault()
        {
            var res = UI_IUserInteraction.GetUserResponse(Localizer.LOC("CONFIRM_1D_RESET"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if (res == DialogResult.Yes)
            {
                this.IncrementIO();
                DirectHardwareCommand cmd = new DirectHardwareCommand(new Reset_1D_LUTs(CurrentDisplay), delegate(object a)
                {
                    DecrementIO();
                }, null);
                IOManager.Instance.EnqueueSyncCommand(cmd);
            }
        }
        /// <summary>
        /// Same confirm-then-queue flow as Reset_1D_ToDefault, for the 3D LUT.
        /// </summary>
        public void Reset_3D_ToDefault()
        {
            var res = UI_IUserInteraction.GetUserResponse(Localizer.LOC("CONFIRM_3D_RESET"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if (res == DialogResult.Yes)
            {
                this.IncrementIO();
                DirectHardwareCommand cmd = new DirectHardwareCommand(new Reset_3D_LUT_Direct(CurrentDisplay), delegate(object a)
                {
                    DecrementIO();
                }, null);
                IOManager.Instance.EnqueueSyncCommand(cmd);
            }
        }
        /// <summary>
        /// Same confirm-then-queue flow, for the CMS settings.
        /// </summary>
        public void Reset_CMS_ToDefault()
        {
            var res = UI_IUserInteraction.GetUserResponse(Localizer.LOC("CONFIRM_CMS_RESET"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if (res == DialogResult.Yes)
            {
                this.IncrementIO();
                DirectHardwareCommand cmd = new DirectHardwareCommand(new Reset_CMS(CurrentDisplay), delegate(object a)
                {
                    DecrementIO();
                }, null);
                IOManager.Instance.EnqueueSyncCommand(cmd);
            }
        }

        /// <summary>
        /// Interlocked keeps the count exact when increments and decrements come from different
        /// threads; each call raises IsCalibrationResetting so bindings read it again.
        /// </summary>
        private void IncrementIO()
        {
            Interlocked.Increment(ref this._ResetCount);
            OnPropertyChanged("IsCalibrationResetting");
        }
        private void DecrementIO()
        {
            Interlocked.Decrement(ref this._ResetCount);
            OnPropertyChanged("IsCalibrationResetting");
        }
    }

}
