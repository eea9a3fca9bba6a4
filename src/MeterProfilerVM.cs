using Binding = CalBinding.Binding;
using CalAppPlatform;
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using CalBinding;



namespace CalMAN_Workflow
{
    public class MeterProfilerVM : PrivateContextVM_Base
    {
        private object syncRoot = new object();

        /// <summary>
        /// Where contexts/hardware is created and destroyed
        /// </summary>
        private ContextManager contextManager;

        /// <summary>
        /// The meter modes that the target and reference meters both support
        /// </summary>
        private MeterMode[] _CommonMeterModes = new MeterMode[0];

        public CalAppContext TheAppContext
        {
            get { return appContext; }
        }

        /// <summary>
        /// Context for the hardware being profiled
        /// </summary>
        public CalContext TargetContext { get; private set; }

        /// <summary>
        /// Context for the hardware doing the profiling
        /// </summary>
        public CalContext ReferenceContext { get; private set; }

        /// <summary>
        /// Creates a new MeterProfileVM
        /// </summary>
        /// <param name="appContext"></param>
        public MeterProfilerVM(CalAppContext appContext)
            : base(appContext)
        {
            if (appContext == null)
            {
                throw new ArgumentNullException("appContext");
            }

            this.MasterOptionsChanged += this.MeterProfilerVM_MasterOptionsChanged;

            this.contextManager = appContext.TheContextManager;
            this.contextManager.PropertyChanged += new PropertyChangedEventHandler(contextManager_PropertyChanged);

            // Contexts must exist before meters are assigned to them, and common modes can be
            // computed only once both meters are set.
            this.SetupContexts();
            SetDefaultMeters(true);
            SetCommonMeterModes();

            // This path starts at the VM, so it follows TargetContext when it is replaced. The
            // next binding is rooted at the context object that exists at construction.
            this.SetBinding(MeterProfilerVM.CurrentProfileProperty, new Binding("TargetContext.MeterResponse.Meter.CurrentProfile") { Source = this });
            this.SetBinding(MeterProfilerVM.TargetMeterModeProperty, new Binding("MeterResponse.Meter.CurrentProfile.ModeUsed") { Source = this.TargetContext });
        }
        /// <summary>
        /// Keeps the meter lists updated as hardware is added and removed
        /// </summary>
        private void contextManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ConnectedMeterResponses":
                    SetDefaultMeters(false);
                    break;
                case "MeterResponse":
                    TargetContext.MeterResponse = contextManager.MeterResponse;
                    SetDefaultMeters(false); // the reference context followed the old current meter: back to the spectrometer
                    break;
            }
        }
        /// <summary>
        /// Update our contexts when the options change
        /// </summary>
        private void MeterProfilerVM_MasterOptionsChanged(object sender, EventArgs e)
        {
            CalContext OldTargetContext = this.TargetContext;
            CalContext OldReferenceContext = this.ReferenceContext;
            // The new contexts are created before the old ones are released, so UnwireContexts can
            // carry each old meter over onto its replacement.
            this.SetupContexts();

            UnwireContexts(OldTargetContext, OldReferenceContext);
        }

        /// <summary>
        /// Unwires the contexts from the VM and disposes them.
        /// </summary>
        /// <param name="OldTargetContext">CalContext to unwire and dispose.</param>
        /// <param name="OldReferenceContext">CalContext to unwire and dispose.</param>
        private void UnwireContexts(CalContext OldTargetContext, CalContext OldReferenceContext)
        {
            if (OldTargetContext != null)
            {
                OldTargetContext.PropertyChanged -= new PropertyChangedEventHandler(this.TargetContextChanged);
                // this.TargetContext is already the new context here, so the meter choice survives
                // the options change. The old context is disposed only after its MeterResponse has
                // been read.
                this.TargetContext.MeterResponse = OldTargetContext.MeterResponse;
                OldTargetContext.Dispose();
            }

            if (OldReferenceContext != null)
            {
                OldReferenceContext.PropertyChanged -= new PropertyChangedEventHandler(this.ReferenceContextChanged);
                this.ReferenceContext.MeterResponse = OldReferenceContext.MeterResponse;
                OldReferenceContext.Dispose();
            }
        }

        /// <summary>
        /// Sets up (or resets) both the Target and Reference Contexts
        /// </summary>
        private void SetupContexts()
        {
            this.MasterOptions.PropertyChanged += new PropertyChangedEventHandler(GlobalOptionChanged);
            this.TargetContext = contextManager.GetNewContext(this.MasterOptions.GetChildOptions("Meter Profiler VM Target", WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions));
            this.TargetContext.PropertyChanged += new PropertyChangedEventHandler(this.TargetContextChanged);

            this.ReferenceContext = contextManager.GetNewContext(this.MasterOptions.GetChildOptions("Meter Profiler VM Reference", WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions));
            this.ReferenceContext.PropertyChanged += new PropertyChangedEventHandler(this.ReferenceContextChanged);

            //Initialize the gamut level in a safe way
            List<double> safeLevels = this.MasterOptions.AvailableGamutLevels.Where(level => level <= 100).ToList();
            if (safeLevels.Count > 0)
            {
                this.GamutLevel = safeLevels.Max();
            }
            else
            {
                this.GamutLevel = this.MasterOptions.AvailableGamutLevels.Max();
            }
        }

        /// <summary>
        /// Updates our options UI properties when they change
        /// </summary>
        private void GlobalOptionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Popups")
            {
                this.OnPropertyChanged("ShowPopups");
            }
            if(e.PropertyName == "currentLevel")
            {
                this.OnPropertyChanged("currentLevel");
            }
        }

        /// <summary>
        /// If the reference meter changes, update the common meter modes.
        /// Keeps the reference source in step with the target source.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReferenceContextChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MeterResponse")
            {
                SetCommonMeterModes();
                this.OnPropertyChanged("IsSameMeters");
            }

            // The reference source always mirrors the target. The inequality guard stops the
            // reassignment from looping when it raises SourceResponse again.
            if (e.PropertyName == "SourceResponse" && this.ReferenceContext.SourceResponse != this.TargetContext.SourceResponse)
            {
                this.ReferenceContext.SourceResponse = this.TargetContext.SourceResponse;
            }
        }

        /// <summary>
        /// If the target meter changes, update the common meter modes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetContextChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MeterResponse")
            {
                SetCommonMeterModes();
                this.OnPropertyChanged("IsSameMeters");
            }

            if (e.PropertyName == "SourceResponse")
            {
                this.OnPropertyChanged("CurrentSource");
            }
        }

        /// <summary>
        /// Are the target and reference meters the same?
        /// </summary>
        public bool IsSameMeters
        {
            // This is reference equality on the hardware responses, and it is true when both
            // contexts have no meter.
            get { return this.TargetContext.MeterResponse == this.ReferenceContext.MeterResponse; }
        }
        public ContextManager TheContextManager
        {
            get
            {
                return this.contextManager;
            }
        }

        public static SimpleDependencyProperty CurrentProfileProperty = SimpleDependencyProperty.Register("CurrentProfile", typeof(MeterProfile), typeof(MeterProfilerVM), new PropertyChangedCallback(MeterProfilerVM.UpdateCurrentProfile));
        private void MeterResponse_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentProfile")
            {
                this.OnPropertyChanged("ProfileMeterMode");
            }
        }

        /// <summary>
        /// Notifies the view when the profile values change or this vm notifies us.
        /// </summary>
        private static void UpdateCurrentProfile(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MeterProfilerVM thisVM = d as MeterProfilerVM;
            // A null new profile raises no ProfileModeChanged.
            MeterProfile newProfile = e.NewValue as MeterProfile;
            if(newProfile != null)
            {
                thisVM.OnProfileModeChanged(newProfile.ModeUsed);
            }
        }
        
        /// <summary>
        /// The current profile the meter is using.
        /// UI should bind to this and not Context.MeterResponse.Meter.CurrentProfile directly.
        /// </summary>
        public MeterProfile CurrentProfile
        {
            get { return GetValue(CurrentProfileProperty) as MeterProfile; }
            set { SetValue(CurrentProfileProperty, value); }
        }

        public static SimpleDependencyProperty TargetMeterModeProperty = SimpleDependencyProperty.Register("TargetMeterMode", typeof(MeterMode), typeof(MeterProfilerVM), new PropertyChangedCallback(UpdateTargetMeterMode));
        private static void UpdateTargetMeterMode(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MeterProfilerVM thisVM = d as MeterProfilerVM;
            // IsTargetFacingScreen is derived from the bound mode, so its notification is raised
            // here.
            thisVM.OnPropertyChanged("IsTargetFacingScreen");
        }

        /// <summary>
        /// If the value has changed, this will return the meter modes that both the reference and target hardware support
        /// </summary>
        public CalAppPlatform.MeterMode[] CommonMeterModes
        {
            get { return this._CommonMeterModes; }
            set
            {
                // This compares array references. SetCommonMeterModes builds a new array every
                // time, so it always raises the notification.
                if (value != this._CommonMeterModes)
                {
                    this._CommonMeterModes = value;
                    this.OnPropertyChanged("CommonMeterModes");
                }
            }
        }

        /// <summary>
        /// Adds a new profile to the current meter
        /// </summary>
        public void AddProfile()
        {
            lock (syncRoot)
            {
                int count = 1;
                // Profiles are named with an untitled label followed by the existing count plus
                // one; with 3 profiles the suffix is 4, and with no profile array it is 1. The new
                // profile becomes the current one.
                if (this.TargetContext.MeterResponse.Meter.AvailableProfiles != null)
                {
                    count = TargetContext.MeterResponse.Meter.AvailableProfiles.Length + 1;
                }
                MeterProfile newProfile = TargetContext.MeterResponse.Meter.AddProfile((Localizer.LOC("PROFILE_UNTITLED") + count.ToString()));
                TargetContext.MeterResponse.Meter.CurrentProfile = newProfile;
            }
        }

        /// <summary>
        /// Removes the current profile from the current meter
        /// </summary>
        public void RemoveProfile()
        {
            lock (syncRoot)
            {
                TargetContext.MeterResponse.Meter.RemoveCurrentProfile();
            }
        }

        /// <summary>
        /// Manual flag to tell the UI whether the current UI is entering the name of a profile.
        /// </summary>
        private bool _IsEditingName = false;
        public bool IsEditingName
        {
            get
            {
                return _IsEditingName;
            }
            set
            {
                if (_IsEditingName != value)
                {
                    _IsEditingName = value;
                    this.OnPropertyChanged("IsEditingName");
                }
            }
        }

        /// <summary>
        /// List of available target hardware
        /// </summary>
        public SourceHardwareResponse[] AvailableSources
        {
            get { return contextManager.ConnectedSourceResponses; }
        }

        /// <summary>
        /// Current target hardware
        /// </summary>
        public SourceHardwareResponse CurrentSource
        {
            get { return TargetContext.SourceResponse; }
            // Target and reference are given the same source so that both meters read the same
            // pattern.
            set
            {
                if (TargetContext.SourceResponse != value)
                {
                    TargetContext.SourceResponse = value;
                    this.ReferenceContext.SourceResponse = value;
                    this.OnPropertyChanged("CurrentSource");
                }
            }
        }

        /// <summary>
        /// Sets only when the UI_Options Gamut level property has changed
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<double> AvailableGamutLevels
        {
            get
            {
                return this.MasterOptions.AvailableGamutLevels;
            }
        }

        /// <summary>
        /// Only changes when UI_Options GamutLevel Property has been changed
        /// allows UI to access show gamut options for Profiler window.
        /// </summary>
        public double GamutLevel
        {
            get
            {
                return this.TargetContext.Options.GamutLevel;
            }
            set
            {
                // Both contexts are kept at the same gamut level. The getter reads only the
                // target.
                if (this.TargetContext.Options.GamutLevel != value)
                {
                    this.TargetContext.Options.GamutLevel = value;
                    this.ReferenceContext.Options.GamutLevel = value;
                    this.OnPropertyChanged("GamutLevel");
                }
            }
        }

        /// <summary>
        /// Whether to show popups on meter-selection (Passive vs. Active).
        /// </summary>
        public bool ShowPopups
        {
            get { return this.ReferenceContext.Options.UI_Options.Popups; }
            set
            {
                // The reference value is read and both contexts are written, so the two stay
                // equal.
                if (this.ReferenceContext.Options.UI_Options.Popups != value)
                {
                    this.ReferenceContext.Options.UI_Options.Popups = value;
                    this.TargetContext.Options.UI_Options.Popups = value;
                    this.OnPropertyChanged("ShowPopups");
                }
            }
        }

        /// <summary>
        /// Defaults the Meters to the first profiler if one exists.
        /// </summary>
        private void SetDefaultMeters(bool firstTime = false)
        {
            // The reference takes the first connected, non-simulated spectrometer. If there is
            // none, it keeps its current meter.
            foreach (MeterHardwareResponse meter in contextManager.ConnectedMeterResponses)
            {
                if (meter.Meter.IsSpectrometer && !meter.Meter.IsSimulated)
                {
                    this.ReferenceContext.MeterResponse = meter;
                    break;
                }
            }
            // The target is reassigned on first use, or when it collides with the reference. The
            // loop does not break, so the last connected non-simulated meter other than the
            // reference is chosen. If no such meter exists, the target is left unchanged.
            if (firstTime || (this.ReferenceContext.MeterResponse == this.TargetContext.MeterResponse))
            {
                foreach (MeterHardwareResponse meter in contextManager.ConnectedMeterResponses)
                {
                    if (meter != this.ReferenceContext.MeterResponse && !meter.Meter.IsSimulated)
                    {
                        this.TargetContext.MeterResponse = meter;
                    }
                }
            }
        }

        /// <summary>
        /// Reads both meters in a single pass
        /// </summary>
        public void SinglePassCreation()
        {
            ExecuteReadCommand(ProfilerRun.Both);
        }

        /// <summary>
        /// Reads the reference meter first, then the target meter
        /// </summary>
        public void DualPassCreation()
        {
            ExecuteReadCommand(ProfilerRun.Reference);
        }

        /// <summary>
        /// Sets the the common meter modes array
        /// </summary>
        private void SetCommonMeterModes()
        {
            // With either meter missing, the previous CommonMeterModes array is kept.
            if (this.TargetContext.MeterResponse == null || this.ReferenceContext.MeterResponse == null) return; // a context without a meter (none connected) has no modes
            List<MeterMode> commonMeterModes = new List<MeterMode>();
            // The result keeps the target meter's mode order.
            foreach (MeterMode mode in this.TargetContext.MeterResponse.Meter.SupportedMeterModes)
            {
                if (this.ReferenceContext.MeterResponse.Meter.SupportedMeterModes.Contains(mode))
                {
                    commonMeterModes.Add(mode);
                }
            }

            this.CommonMeterModes = commonMeterModes.ToArray();
        }

        private ManualResetEvent[] lastCommandsWaits = null;
        private bool stopAllIO = false;

        private bool CheckMeters()
        {
            // Both meters are checked before returning, so the user is told about each meter that
            // is not ready.
            bool refReady = this.ReferenceContext.MeterResponse.Meter.IsReady;
            bool tarReady = this.TargetContext.MeterResponse.Meter.IsReady;

            if (!tarReady)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("PROFILE_METER_NEEDS_INIT").Replace("{0}", this.TargetContext.MeterResponse.DisplayName), "", MessageBoxIcon.Asterisk);
            }

            if (!refReady)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("PROFILE_METER_NEEDS_INIT").Replace("{0}", this.ReferenceContext.MeterResponse.DisplayName), "", MessageBoxIcon.Asterisk);
            }
            return refReady && tarReady;
        }

        /// <summary>
        /// Queues the meter reads for a profiling run
        /// </summary>
        /// <param name="runAsObject">chooses single pass (both), validate, dual pass (reference)</param>
        public void ExecuteReadCommand(ProfilerRun runAsObject)
        {
            var localRun = runAsObject;

            lock (this)
            {
                if (stopAllIO) return;
            }

            if (!CheckMeters()) return;

            // For a screen profile the reference reads the projector with its FRONT_PROJECTOR_OFF
            // mode. If the meter does not list that mode, a mode carrying only that Value is built
            // for it.
            if (this.IsTargetFacingScreen && this.ReferenceFacingProjector)
            {
                var loc_mode = this.ReferenceContext.MeterResponse.Meter.SupportedMeterModes.FirstOrDefault(tempMode => tempMode.Value == (int)ModeValues.FRONT_PROJECTOR_OFF);
                if (loc_mode != null)
                {
                    this.ReferenceContext.MeterResponse.Meter.MeterMode = loc_mode;
                }
                else
                {
                    this.ReferenceContext.MeterResponse.Meter.MeterMode = new MeterMode() { Value = (int)ModeValues.FRONT_PROJECTOR_OFF, Key = "", Name = "" };
                }
            }

            // The sync mode and refresh rate are saved before MeterMode is assigned and written
            // back after it, so switching the mode leaves them as the user had them.
            MeterSyncModes localTarget_SyncMode = this.TargetContext.MeterResponse.Meter.MeterSyncMode;
            double localTarget_RefreshRate = this.TargetContext.MeterResponse.Meter.CRT_RefreshRate;

            //Make sure the meter is in the proper mode to create a profile
            TargetContext.MeterResponse.Meter.MeterMode = this.TargetContext.MeterResponse.Meter.CurrentProfile.ModeUsed;


            this.TargetContext.MeterResponse.Meter.MeterSyncMode = localTarget_SyncMode;
            this.TargetContext.MeterResponse.Meter.CRT_RefreshRate = localTarget_RefreshRate;

            // A validate run measures against the existing matrix, so only the creating runs reset
            // it before reading.
            if (localRun != ProfilerRun.Validate)
            {
                this.TargetContext.MeterResponse.Meter.CurrentProfile.Matrix.Initialize();
            }
            // Unless the reference profile uses the 24-point technique, the reference meter reads
            // with its passive profile, if it has one.
            if (this.ReferenceContext.MeterResponse.Meter.CurrentProfile.CalibrationTechnique != MeterProfile.CalTechnique.Bodner24Point)
            {
                // Find the passive profile if one exists
                MeterProfile passive = ReferenceContext.MeterResponse.Meter.AvailableProfiles.FirstOrDefault(MeterProfile => MeterProfile.IsPassive);

                // If one exists and the current reference profile isn't passive, reset to it.
                if (passive != null && !ReferenceContext.MeterResponse.Meter.CurrentProfile.IsPassive)
                {
                    ReferenceContext.MeterResponse.Meter.CurrentProfile = passive;
                }
            }

            string message = null;
            CalContext[] contexts = null;
            SendOrPostCallback callback = null;
            MessageBoxIcon messageIcon = MessageBoxIcon.Asterisk;
            bool showMessage = true;
            String pro_name = this.TargetContext.MeterResponse.Meter.CurrentProfile.Name;
            int table_number = 0;

            switch (localRun)
            {
                case ProfilerRun.Both:
                    contexts = new CalContext[] { TargetContext, ReferenceContext };
                    message = Localizer.LOC("PROFILE_PREPARE_METERS").Replace("{0}", this.ReferenceContext.MeterResponse.DisplayName).Replace("{1}", this.TargetContext.MeterResponse.DisplayName);
                    // pro_name and table_number are captured when the reads are queued, so the
                    // calibration table is written under the profile name current at that moment.
                    // table_number is always 0 here.
                    callback = delegate (object a) { UpdateProfileFromMeasures(table_number, pro_name); };
                    messageIcon = MessageBoxIcon.Exclamation;
                    break;
                case ProfilerRun.Reference:
                    contexts = new CalContext[] { ReferenceContext };
                    message = Localizer.LOC("PROFILE_PREPARE_METER").Replace("{0}", this.ReferenceContext.MeterResponse.DisplayName);
                    // Dual pass re-enters ExecuteReadCommand for the target once the reference
                    // reads finish. The meter checks and the prompt therefore run a second time,
                    // and that run builds the profile.
                    callback = delegate (object a) { ExecuteReadCommand(ProfilerRun.Target); };
                    break;
                case ProfilerRun.Target:
                    contexts = new CalContext[] { TargetContext };
                    message = Localizer.LOC("PROFILE_PREPARE_METER").Replace("{0}", this.TargetContext.MeterResponse.DisplayName);
                    callback = delegate (object a) { UpdateProfileFromMeasures(table_number, pro_name); };
                    break;
                case ProfilerRun.Validate:
                    contexts = new CalContext[] { TargetContext };
                    showMessage = false;
                    callback = delegate (object a) { ValidateProfile(); };
                    break;
            }

            if (showMessage && UI_IUserInteraction.GetUserResponse(message, "", MessageBoxButtons.OKCancel, messageIcon) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The warm-up pattern is queued before the prepare commands, so the white pattern and
            // the 2 second sleep finish before the first read. Automated IR sources are skipped.
            if (TargetContext.Options.UI_Options.DisplayWhiteOnStart && TargetContext.SourceResponse.IsAutomated && !TargetContext.SourceResponse.IsIR)
            {
                //we need to time the warmup right.
                int warmUpWhite = Utility.GetBitFromPercent(100, TargetContext.Options.Is8Bit, TargetContext.Options.IsVideoLevels);
                RGB_SourcePattern warmUpColor = new RGB_SourcePattern();
                warmUpColor.RedLevel = warmUpWhite;
                warmUpColor.GreenLevel = warmUpWhite;
                warmUpColor.BlueLevel = warmUpWhite;
                warmUpColor.Is8Bit = TargetContext.Options.Is8Bit;
                warmUpColor.CommandWindowSize = 100;

                int postPatternWait = 2000; //wait 2 seconds on target
                var warmInit = new ContextIOCommand(new PatternSourceSpecialtyRGBCommand(warmUpColor, PatternShowTypes.KeepShowing), TargetContext, (a) => Thread.Sleep(postPatternWait));
                IOManager.Instance.EnqueueSyncCommand(warmInit);
            }

            List<ManualResetEvent> waitEvents = new List<ManualResetEvent>();

            //setup to do the measurment reads
            ContextIOCommand cmd = new ContextIOCommand(new MeterCommand(RunType.Run_MeasureAsCMD, MeterCommandTypes.Prepare, (int)GamutColor.Black),contexts);
            //Tell the meters to get into the right mode
            IOManager.Instance.EnqueueSyncCommand(cmd);
            waitEvents.Add(cmd.WaitHandle);

            cmd = new ContextIOCommand(new MeterCommand(RunType.Run_MeasureAsCMD, MeterCommandTypes.Prepare, (int)GamutColor.White), contexts);
            IOManager.Instance.EnqueueSyncCommand(cmd);
            waitEvents.Add(cmd.WaitHandle);

            cmd = new ContextIOCommand(new MeterCommand(RunType.Run_MeasureAsCMD, MeterCommandTypes.Prepare, (int)GamutColor.Green), contexts);
            IOManager.Instance.EnqueueSyncCommand(cmd);
            waitEvents.Add(cmd.WaitHandle);

            // Return the meter to black after the last read
            cmd = new ContextIOCommand(new MeterCommand(RunType.Run_MeasureAsCMD, MeterCommandTypes.Prepare, (int)GamutColor.Red) { ForceBlackAfterRead = true }, contexts, callback);
            IOManager.Instance.EnqueueSyncCommand(cmd);
            waitEvents.Add(cmd.WaitHandle); 

            lock (this)
            {
                // Kept so DisposeManaged can wait for these four reads to finish before it removes
                // the contexts. Each run replaces the previous set.
                lastCommandsWaits = waitEvents.ToArray();
            }
        }
        /// <summary>
        /// Create the new profile
        /// </summary>
        public void UpdateProfileFromMeasures(int table_number, string pro_name)
        {

            //Copy this reference ID for easy recall of the "CalMan Internal ID"
            this.TargetContext.MeterResponse.Meter.SetReferenceMeterID(this.ReferenceContext.MeterResponse.Meter.MeterTypeID);

            if (TargetContext.MeterResponse.Meter.CurrentProfile.CalibrationTechnique == MeterProfile.CalTechnique.Matrix)
            {
                TargetContext.MeterResponse.Meter.CurrentProfile.CreateMatrixFromMeasures(ReferenceContext.Data, TargetContext.Data, TargetContext.MeterResponse.Meter.MeterMode);
            }
            else
            {
                TargetContext.MeterResponse.Meter.CurrentProfile.CreateBodnerMatricesFromMeasures(ReferenceContext.Data, TargetContext.Data);
            }

            //Check the profile against some criteria
            ValidateProfile();

            //Measures are ordered black, white, green, red for the target and then for the reference

            double[][] xyzArray = new double[8][];
            int xyzArrayIdx = 0;
            foreach (CalData data in new CalData[] {TargetContext.Data, ReferenceContext.Data })
            {
                foreach (var gamutPoint in new GamutColor[] { GamutColor.Black, GamutColor.White, GamutColor.Green, GamutColor.Red})//This given order is very important
                {
                    var measure = data.GamutData.GetSingleMeasure((int)gamutPoint);
                    if((TargetContext.Data == data) && (data.GamutData.IR.Count > (int)gamutPoint))
                    {
                        var irArray = data.GamutData.IR[(int)gamutPoint];
                        xyzArray[xyzArrayIdx++] = new double[5] { measure.X, measure.Y, measure.Z, irArray[0], irArray[1] };
                    }
                    else //Reference Data in XYZIR world and Target/Reference Datas in XYZ world
                    {
                        xyzArray[xyzArrayIdx++] = new double[3] { measure.X, measure.Y, measure.Z };
                    }
                }
            }

            // The XYZIR table is chosen whenever the target has any IR data, even if the IR list
            // does not reach every colour index.
            if(TargetContext.Data.GamutData.IR.Count > 0 )
                TargetContext.MeterResponse.Meter.UpdateCalibrationTableXYZIR(xyzArray[0], xyzArray[1], xyzArray[2], xyzArray[3],xyzArray[4],xyzArray[5], xyzArray[6], xyzArray[7], table_number, pro_name);
            else
                TargetContext.MeterResponse.Meter.UpdateCalibrationTableXYZ(xyzArray[0], xyzArray[1], xyzArray[2], xyzArray[3], xyzArray[4],xyzArray[5],xyzArray[6],xyzArray[7], table_number, pro_name);

            // Makes the profiled meter the manager's current meter. If the manager raises
            // PropertyChanged for it, contextManager_PropertyChanged reassigns TargetContext and
            // reruns SetDefaultMeters.
            appContext.TheContextManager.MeterResponse = this.TargetContext.MeterResponse;
        }

        /// <summary>
        /// Makes sure the new profile is "sane"
        /// </summary>
        public void ValidateProfile()
        {

            MeasureDataPoint refBlack = this.ReferenceContext.Data.GamutData.GetSingleMeasure(GamutColor.Black);
            MeasureDataPoint tarBlack = this.TargetContext.Data.GamutData.GetSingleMeasure(GamutColor.Black);

            MeasureDataPoint refWhite = ReferenceContext.Data.GamutData.GetSingleMeasure((int)GamutColor.White);
            MeasureDataPoint tarWhite = TargetContext.Data.GamutData.GetSingleMeasure((int)GamutColor.White);

            MeasureDataPoint refGreen = ReferenceContext.Data.GamutData.GetSingleMeasure((int)GamutColor.Green);
            MeasureDataPoint tarGreen = TargetContext.Data.GamutData.GetSingleMeasure((int)GamutColor.Green);

            MeasureDataPoint refRed = ReferenceContext.Data.GamutData.GetSingleMeasure((int)GamutColor.Red);
            MeasureDataPoint tarRed = TargetContext.Data.GamutData.GetSingleMeasure((int)GamutColor.Red);

            double blackXDiff;
            double blackYDiff;
            double blackYPercent;
            bool blackValid = verifyMeasures(refBlack, tarBlack, out blackXDiff, out blackYDiff, out blackYPercent);

            double whiteXDiff;
            double whiteYDiff;
            double whiteYPercent;
            bool whiteValid =
                verifyMeasures(refWhite, tarWhite, out whiteXDiff, out whiteYDiff, out whiteYPercent);

            double greenXDiff;
            double greenYDiff;
            double greenYPercent;
            bool greenValid = verifyMeasures(refGreen, tarGreen, out greenXDiff, out greenYDiff, out greenYPercent);

            double redXDiff;
            double redYDiff;
            double redYPercent;
            bool redValid = verifyMeasures(refRed, tarRed, out redXDiff, out redYDiff, out redYPercent);

            var screenProfile = (this.IsTargetFacingScreen == true && this.ReferenceFacingProjector == true);
            // The identity-like matrix check applies only when this is not a screen profile.
            if (screenProfile == false)//for non screen profile: ( meter or projector)
            {
                // This is a sanity check that allows the profile to go through as long as the matrix is reasonable i.e. identity like. Provides an error message if it's sane or not for that case.
                var profileMatrix = this.TargetContext.MeterResponse.Meter.CurrentProfile.Matrix;
                CheckMatrix(profileMatrix);
            }            
        }

        /// <summary>
        /// Compares two measures to make sure they are reasonably similar.
        /// </summary>
        private bool verifyMeasures(MeasureDataPoint reference, MeasureDataPoint measured, out double actual_xDiff, out double actual_yDiff, out double bigYPercent)
        {
            // Tolerances: chromaticity x and y may each differ by up to 0.004, and luminance Y by
            // up to 5%. For example, reference Y 100 and measured Y 95 give a ratio of 0.95, |0.95
            // - 1| = 0.05, which passes; 94 fails.
            double minxDiff = 0.004;
            double minyDiff = 0.004;
            double minYPercentAtWhite = 0.05; //5% change is ok

            bool verify = true;
            actual_xDiff = Math.Abs(reference.x - measured.x);
            if (actual_xDiff > minxDiff) verify = false;

            actual_yDiff = Math.Abs(reference.y - measured.y);
            if (actual_yDiff > minyDiff) verify = false;

            // A reference Y of 0 gives an infinite ratio, which fails. If measured Y is also 0 the
            // ratio is NaN, and NaN compares false, so this check does not fail.
            bigYPercent = measured.Y / reference.Y;
            if (Math.Abs((bigYPercent - 1)) > minYPercentAtWhite) verify = false;

            return verify;
        }

        /// <summary>
        /// Tell the user if a matrix might not be good
        /// </summary>
        private void CheckMatrix(MeterProfile_XYZ matrix)
        {
            // Each row holds 4 values. Column 0 is skipped and columns 1-3 form the 3x3 part.
            // Diagonal values must lie within 0.6..1.4 and off-diagonal values within -0.2..0.2. A
            // row of (x, 1.1, 0.05, -0.1) passes for row 0; a diagonal of 1.5 fails.
            double diagnalValue = 0.4;
            double nondiagnalValue = 0.2;
            bool verify = true;
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 1; j < 4; ++j)
                {
                    if (j - 1 == i)
                    {
                        // The first value out of range ends both loops. One message is shown no
                        // matter how many values fail.
                        if (Math.Abs(matrix.Rows[i].ToArray()[j] - 1) > diagnalValue)
                        {
                            verify = false;
                            break;
                        }
                    }
                    else
                    {
                        if (Math.Abs(matrix.Rows[i].ToArray()[j]) > nondiagnalValue)
                        {
                            verify = false;
                            break;
                        }
                    }
                }
                if (verify == false)
                {
                    break;
                }
            }
            if (!verify)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR_SANE_PROFILE"), String.Empty, MessageBoxIcon.Stop);
            }
        }

        bool _NotCalibrating = true;
        /// <summary>
        /// False while a meter calibration is running
        /// </summary>
        public bool NotCalibrating
        {
            get { return _NotCalibrating; }
            set
            {
                if (_NotCalibrating != value)
                {
                    _NotCalibrating = value;
                    this.OnPropertyChanged("NotCalibrating");
                }
            }
        }

        /// <summary>
        /// Meter is for a target reference app
        /// </summary>
        public bool IsTargetFacingScreen
        {
            // Any mode whose Key contains the substring counts as facing the screen.
            get { return this.TargetContext.MeterResponse.Meter.CurrentProfile.ModeUsed.Key.Contains("FRONT_PROJECTOR"); }
        }

        bool _ReferenceFacingProjector = false;
        /// <summary>
        /// UI pormpt that returns the if the reference meter was used with a projectore or just manual light source placement.
        /// </summary>
        public bool ReferenceFacingProjector
        {
            get { return _ReferenceFacingProjector; }
            set
            {
                if (_ReferenceFacingProjector != value)
                {
                    _ReferenceFacingProjector = value;
                    this.OnPropertyChanged("ReferenceFacingProjector");
                }
            }
        }

        /// <summary>
        /// Calibrates the meter
        /// </summary>
        /// <param name="contextMeterToInit"></param>
        public void Calibrate(CalContext contextMeterToInit)
        {
            // CalibrationComplete runs as the command's completion callback and sets this back to
            // true.
            this.NotCalibrating = false;
            MeterCommand cmd = new MeterCommand(RunType.ALL_CalibrateMeter,MeterCommandTypes.NONE);

            if (contextMeterToInit != null)
            {
                var contextCmd = new ContextIOCommand(cmd, contextMeterToInit, (a) => CalibrationComplete());
                IOManager.Instance.ExecuteAsyncCommand(contextCmd);
            }
        }

        /// <summary>
        /// Recieves the finished command for calibration from the hardware
        /// </summary>
        private void CalibrationComplete()
        {
            this.NotCalibrating = true;
        }

        /// <summary>
        /// Sets the current profile to use dataset/mode
        /// </summary>
        /// <param name="newMode">index of the value/mode to use</param>
        public bool SetProfileMode(MeterMode newMode)
        {
            //If its passive we can switch easily
            if (TargetContext.MeterResponse.Meter.CurrentProfile.IsPassive == true)
            {
                return DoSetProfile(newMode);
            }
            else
            {
                IProfileModeChangePrompt prompt = UI_Provider.NewProfileModeChangePrompt();
                prompt.ShowDialog();
                switch (prompt.PromptResult)
                {
                    // AddProfile makes the new profile current, so the mode is set on the new
                    // profile and the old matrix is kept.
                    case ProfileModeChangePromptResult.New:
                        AddProfile();
                        return DoSetProfile(newMode);
                    case ProfileModeChangePromptResult.Reset:
                        TargetContext.MeterResponse.Meter.CurrentProfile.Matrix.Initialize();
                        return DoSetProfile(newMode);
                    case ProfileModeChangePromptResult.Cancel:
                    default:
                        return false;
                }
            }
        }

        private bool DoSetProfile(MeterMode newMode)
        {
            // The meter mode changes only if the profile accepts the new mode. The reference
            // follows only when it supports that mode.
            if (TargetContext.MeterResponse.Meter.CurrentProfile.SetModeUsed(newMode))
            {
                TargetContext.MeterResponse.Meter.MeterMode = newMode;
                if (ReferenceContext.MeterResponse.Meter.SupportedMeterModes.Contains(newMode))
                {
                    ReferenceContext.MeterResponse.Meter.MeterMode = newMode;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Event that triggers when the profile mode has sucessfully changed modes
        /// View can listen for this event to trigger UI updates apporiatly
        /// </summary>
        public event ProfileModeChangedEventHandler ProfileModeChanged;

        /// <summary>
        /// Raises the ProfileModeChanged event
        /// </summary>
        /// <param name="newMode"></param>
        private void OnProfileModeChanged(MeterMode newMode)
        {
            if (ProfileModeChanged != null)
            {
                ProfileModeChanged(this, new ProfileModeChangedEventArgs(newMode));
            }
        }

        /// <summary>
        /// Unwires the context events and properly disposes of it in a threadsafe manner.
        /// </summary>
        protected override void DisposeManaged()
        {
            // stopAllIO is set under the same lock that ExecuteReadCommand checks, so a read
            // started after this point returns before queuing anything.
            lock (this)
            {
                this.stopAllIO = true;
            }

            this.TargetContext.PropertyChanged -= new PropertyChangedEventHandler(TargetContextChanged);
            this.ReferenceContext.PropertyChanged -= new PropertyChangedEventHandler(ReferenceContextChanged);
            this.MasterOptions.PropertyChanged -= new PropertyChangedEventHandler(GlobalOptionChanged);
            this.contextManager.PropertyChanged -= new PropertyChangedEventHandler(contextManager_PropertyChanged);
            this.MasterOptionsChanged -= this.MeterProfilerVM_MasterOptionsChanged;


            // WaitHandle.WaitAll on several handles is not supported on an STA thread, and the
            // wait can take as long as the queued reads. Running the cancel, wait and removal on a
            // thread-pool (MTA) thread keeps both problems off the UI thread. The contexts are
            // removed only after the last queued reads have signalled.
            ThreadPool.QueueUserWorkItem(state =>
            {
                IOManager.Instance.Cancel(this.ReferenceContext);
                IOManager.Instance.Cancel(this.TargetContext);
                ManualResetEvent[] waitEvents;
                lock (this)
                {
                    waitEvents = this.lastCommandsWaits;

                }
                if (waitEvents != null)
                {
                    WaitHandle.WaitAll(lastCommandsWaits);
                }
                this.contextManager.RemoveContext(TargetContext);
                this.contextManager.RemoveContext(ReferenceContext);
            });
            base.DisposeManaged();
        }
    }
}
