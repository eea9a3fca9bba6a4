/*
 * Base class for chart windows placed on a data history or report page, plus the view model those
 * windows share with the application. A ChildWindowBaseVM is built first and binds to the app
 * context for the calibration session, calibrated controls, selected data contexts and the default
 * DeltaE subtype. The ChildWindow constructor stores it, builds and restores its property groups
 * in Init, and then loads help. One collection of property groups backs both Properties and
 * GetXMLData, while RestoreChildWindow2 pushes saved data back into a subset of them. Title and
 * help follow the selected subtype through change events.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CalAppPlatform;
using Cal.CalIO;
using CalBinding;
using CalDB = Cal.CalDB;

#pragma warning disable 282

namespace CalMAN_Workflow
{
    /// <summary>
    /// Holds a view model context, the property groups, the title and the help content. Close,
    /// paste, help, properties and z-order actions go through the context's ParentHistory or as
    /// requests to its app context.
    /// </summary>
    [Serializable]
    public abstract class ChildWindow : SimpleDependencyObject, INotifyPropertyChanged, IActivate,IRunTypeProvider
    {
        /// <summary>
        /// Defaults to false. Init binds it to the parent's design-mode check only when a
        /// WorkflowParent exists, so a window without a parent keeps false.
        /// </summary>
        public static readonly SimpleDependencyProperty IsInDesignModeProperty =
            SimpleDependencyProperty.Register("IsInDesignMode", typeof(bool), typeof(ChildWindow), null, null, false);

        /// <summary>
        /// Set in the constructor before Init, because Init and SetHelp both read it.
        /// DisposeManaged clears it.
        /// </summary>
        internal ChildWindowBaseVM childWindowContext = null;

        #region Constructors

        /// <summary>
        /// ItemType and WorkflowParent must be assigned before Init, because Init chooses extra
        /// source options from ItemType and binds design mode to WorkflowParent. SetHelp comes last
        /// because it reads SubTypeProps, which Init creates.
        /// </summary>
        public ChildWindow(ChildWindowBaseVM newContext, ChildWindowTypes windowType, DataHistoryReportPageBase parent, ChildWindowSaved restoreData, ChartSubType[] chartSubTypes, RunType[] chartRunTypes)
        {
            this.ItemType = windowType;
            childWindowContext = newContext;
            WorkflowParent = parent;

            Init(newContext, restoreData, chartSubTypes, chartRunTypes);

            SetHelp();
        }


        void Init(ChildWindowBaseVM newContext, ChildWindowSaved restoreData, ChartSubType[] chartSubTypes, RunType[] chartRunTypes)
        {

            if (WorkflowParent != null)
            {
                // This window and its transparent-background checkbox follow the same design-mode
                // path, so both switch together.
                this.SetBinding(IsInDesignModeProperty, new Binding("ParentWorkflow.DesignMode.EffectiveCheck") { Source = WorkflowParent });
                TransparentBackground.SetBinding(CheckBoxProperty.IsInDesignModeProperty, new Binding("ParentWorkflow.DesignMode.EffectiveCheck") { Source = WorkflowParent });
            }


            // BaseProps carries the layout values (position, size, z-order) and the lock state
            // that GetXMLData and CloseWindow read.
            BaseProps = new BaseChildWindowProperties(newContext);
            BaseProps.RestoreData(restoreData);

            SubTypeProps = new SubTypeChartProperty(chartSubTypes, restoreData);
            // The first title comes from the restored subtype. The handler is attached afterwards,
            // so later subtype changes update the title through SubTypeProps_PropertyChanged.
            this.ChartTitle = GetTitleOnSubTypeChange(SubTypeProps.SelectedSubType);
            SubTypeProps.PropertyChanged += new PropertyChangedEventHandler(SubTypeProps_PropertyChanged);

            // Lets a change to the application's default DeltaE subtype retitle this window; see
            // ChildWindowBaseVM_PropertyChanged.
            childWindowContext.PropertyChanged += ChildWindowBaseVM_PropertyChanged;

            
            // Only three window types get extra source options. For example, DATAGRID maps to
            // Grid, and any other type not listed passes None.
            AdditionalSourceOptions additionalSourceOptions = AdditionalSourceOptions.None;
            if (ItemType == ChildWindowTypes.DATAGRID)
            {
                additionalSourceOptions = AdditionalSourceOptions.Grid;
            }
            else if (ItemType == ChildWindowTypes.ADDITIVITY)
            {
                additionalSourceOptions = AdditionalSourceOptions.AdditivityChart;
            }
            else  if (ItemType == ChildWindowTypes.GAMUT_CIE)
            {
                additionalSourceOptions = AdditionalSourceOptions.CieChart;
            }

            RunTypeProp = new RunTypeProperty(chartRunTypes, restoreData, additionalSourceOptions, newContext);
            // The chart source property belongs to the shared context, yet it is restored here
            // from this window's saved data.
            newContext.ChartSourceProp.RestoreData(restoreData);

            this.ToolTipProps = new ToolTipProperty(this);
            ToolTipProps.RestoreData(restoreData);

            TransparentBackground.RestoreData(restoreData);

            CheckBoxProps = new CheckBoxPropertyContainer();
            VisibilityProp = new VisibilityBoolLogicProperty(newContext, restoreData);

            // The order of these additions is the order of Properties and the order in which
            // GetXMLData calls SaveData. TransparentBackground is not added directly; it is saved
            // and shown through CheckBoxProps.
            _Properties.Add(SubTypeProps);
            _Properties.Add(newContext.ChartSourceProp);
            _Properties.Add(VisibilityProp);
            _Properties.Add(RunTypeProp);
            _Properties.Add(ToolTipProps);
            _Properties.Add(CheckBoxProps);
            _Properties.Add(BaseProps);

            CheckBoxProps.CheckBoxes.Add(TransparentBackground);

            // A read-only view over _Properties, so groups a subclass adds to _Properties also
            // appear in Properties.
            Properties = new ReadOnlyObservableCollection<PropertiesControlVM>(_Properties);
        }


        #endregion Constructors

        #region Properties

        public bool IsInDesignMode
        {
            get { return (bool)GetValue(IsInDesignModeProperty); }
            set { SetValue(IsInDesignModeProperty, value); }
        }

        /// <summary>
        /// The title follows the application-level DeltaE default only while this window's selected
        /// subtype is DeltaE. Other subtypes keep their own titles.
        /// </summary>
        void ChildWindowBaseVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DefaultDeltaEChartType" && SubTypeProps.SelectedSubType == ChartSubType.DeltaE)
            {
                this.ChartTitle = GetTitleOnSubTypeChange(childWindowContext.DefaultDeltaEChartType);
            }
        }

        /// <summary>
        /// SetHelp runs on every SubTypeProps change, not only SelectedSubType, because help
        /// content is chosen by subtype.
        /// </summary>
        void  SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSubType")
            {
                this.ChartTitle = GetTitleOnSubTypeChange(SubTypeProps.SelectedSubType);
            }

            SetHelp();
        }

        /// <summary>
        /// Looks up the help entry for this ItemType. When none exists, it uses a blank entry
        /// carrying only ItemType, so GetChildHelp always receives an element. Raising "Help"
        /// refreshes bindings to the Help property.
        /// </summary>
        void SetHelp()
        {
            var childElement = childWindowContext.TheAppContext.AppHelp.ChildWindowsHelp.FirstOrDefault(ChildWindowHelpContent_XML => ChildWindowHelpContent_XML.ItemType == ItemType);

            if (childElement == null)
            {
                childElement = new ChildWindowHelpContent_XML() { ItemType = ItemType };
            }

            this._Help = ChildWindowHelpContent.GetChildHelp(childElement, SubTypeProps.SelectedSubType);

            OnPropertyChanged("Help");
        }

        /// <summary>
        /// Public route into the protected virtual method, so any subclass override of the title
        /// logic applies.
        /// </summary>
        public string GetTitleOnSubTypeChange2(ChartSubType newSubType)
        {
            return GetTitleOnSubTypeChange(newSubType);
        }

        /// <summary>
        /// DeltaE is replaced by the user's default DeltaE subtype from BaseOptions before
        /// localizing. Every other subtype is localized by its enum name. For example, DeltaE
        /// becomes ChartDeltaESubTypeDefault, and the result is LOC of that value's name.
        /// </summary>
        protected virtual string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            if (newSubType == ChartSubType.DeltaE)
            {
                newSubType = BaseOptions.UI_OptionsSource.ChartDeltaESubTypeDefault;
            }

            return CalAppPlatform.Localizer.LOC(newSubType.ToString());
        }

        protected bool IsMoving
        {
            get
            {
                return this._IsMoving;
            }
            set
            {
                this._IsMoving = value;
            }
        }

        private bool _Active = false;
        /// <summary>
        /// Change notification fires only when the value actually changes. Activate and Deactivate
        /// set it.
        /// </summary>
        public bool Active
        {
            get
            {
                return this._Active;
            }
            set
            {
                if (_Active != value)
                {
                    _Active = value;
                    OnPropertyChanged("Active");
                }
            }
        }

        private bool _IsMoving = false;
        /// <summary>
        /// True only while RestoreLocalData runs. Subclasses read it through the virtual InRestore.
        /// </summary>
        private bool _InRestore = false;

        public bool IsInReport
        {
            get
            {
                return childWindowContext.IsInReport;
            }
        }

        public LicensePermissions CurrentPermissions
        {
            get
            {
                return childWindowContext.AppLicensing.CurrentPermissions;
            }
        }

        public ReadOnlyObservableCollection<PropertiesControlVM> Properties { get; private set; }

        public BaseChildWindowProperties BaseProps { get; private set; }

        /// <summary>
        /// Exposes BaseProps under the locker interface. CloseWindow refuses to act while
        /// BaseProps.IsLocked is true.
        /// </summary>
        public ILockerProperty LockProp
        {
            get
            {
                return BaseProps;
            }
        }

        public SubTypeChartProperty SubTypeProps { get; private set; }

        public CheckBoxPropertyContainer CheckBoxProps { get; private set; }

     
        public RunTypeProperty RunTypeProp { get; private set; }

        public ToolTipProperty ToolTipProps { get; private set; }

        /// <summary>
        /// Created by a field initializer, so it already exists when Init binds it and restores it.
        /// </summary>
        private CheckBoxProperty _TransparentBackground= new CheckBoxProperty(CheckBoxTypes.TRANSPARENT_BACKGROUND);

        public CheckBoxProperty TransparentBackground
        {
            get
            {
                return _TransparentBackground;
            }

        }

        public VisibilityBoolLogicProperty VisibilityProp { get; private set; }


        public DataHistoryReportPageBase WorkflowParent { get; private set; }

        public string HelpString { get; private set; }
        private ChildWindowHelpContent _Help;

        public ChildWindowTypes ItemType { get; private set; }

        protected ObservableCollection<PropertiesControlVM> _Properties = new ObservableCollection<PropertiesControlVM>();
        
        #endregion Properties

        #region Title Properties

        private const string CHARTITLE_KEY = "ChartTitle";

        protected string _chartTitle;

        protected virtual bool InRestore
        {
            get
            {
                return _InRestore;
            }
            set
            {
                _InRestore = value;
            }
        }

        /// <summary>
        /// A null or empty value never replaces the title, but the change is still raised when it
        /// differs. For example, with the title "Gamma", setting "" keeps "Gamma" and still raises
        /// ChartTitle.
        /// </summary>
        public virtual string ChartTitle
        {
            get
            {
                return _chartTitle;
            }
            set
            {
                if (_chartTitle != value)
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        _chartTitle = value;
                    }

                    OnPropertyChanged(CHARTITLE_KEY);
                }
            }
        }

        /// <summary>
        /// Makes this window the app context's active element, but only when the window has a
        /// WorkflowParent.
        /// </summary>
        public void SelectThisWindow()
        {
            if (this.WorkflowParent != null)
            {
                childWindowContext.TheAppContext.ActiveElement = this;
            }
        }

        public IHelpContent Help
        {
            get
            {
                return _Help;
            }
        }

        #endregion Title Properties

        #region ObjectFunctions

        /// <summary>
        /// Activates this window first, then asks the app context to show help for it.
        /// </summary>
        public void GetWindowHelp()
        {
            SelectThisWindow();
            childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.HelpRequest);
        }

        /// <summary>
        /// Activates this window first, then asks the app context to show its properties.
        /// </summary>
        public void GetWindowProperties()
        {
            SelectThisWindow();
            childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.PropertiesRequest);
        }

        /// <summary>
        /// Virtual so subclasses can restore their own data around the base restore.
        /// </summary>
        public virtual void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            this.RestoreLocalData(restoreData);
            
        }

        /// <summary>
        /// Restores only the base, subtype, run type and tooltip groups, and then the saved title.
        /// A null restoreData only toggles InRestore. If restoring the subtype raises
        /// SelectedSubType, the handler resets the title; applying the saved title afterwards lets
        /// the saved one win.
        /// </summary>
        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            this.InRestore = true;

            if (restoreData != null)
            {
                BaseProps.RestoreData(restoreData);
                SubTypeProps.RestoreData(restoreData);
                RunTypeProp.RestoreData(restoreData);
                ToolTipProps.RestoreData(restoreData);

                var n = restoreData.Properties.FindNode(CHARTITLE_KEY);

                if (n != null)
                {
                    this.ChartTitle = n.Value;
                }
            }

            this.InRestore = false;
        }

        /// <summary>
        /// Writes the layout values from BaseProps and the title node, then calls each group's
        /// SaveData in _Properties order, and finally the UpdateXML_SaveData hook so subclasses can
        /// add their own fields.
        /// </summary>
        public virtual ChildWindowSaved GetXMLData()
        {
            ChildWindowSaved restore = new ChildWindowSaved();

            restore.ItemType = this.ItemType;
            restore.Left = BaseProps.Left;
            restore.Top = BaseProps.Top;
            restore.Width = BaseProps.ChildWidth;
            restore.Height = BaseProps.ChildHeight;
            restore.ZIndex = BaseProps.ChildZIndex;
            restore.ItemType = ItemType;

            restore.Properties.AddNode(CHARTITLE_KEY, ChartTitle);

            foreach (PropertiesControlVM p in _Properties)
            {
                p.SaveData(restore);
            }

            this.UpdateXML_SaveData(restore);

            return restore;
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to add data to the saved record.
        /// </summary>
        protected virtual void UpdateXML_SaveData(ChildWindowSaved savedData)
        {

         }

        /// <summary>
        /// Walks the Parent chain from WorkflowParent up to the root component. WorkflowParent must
        /// not be null here.
        /// </summary>
        public WorkflowComponent ContainingWorkflow
        {
            get
            {
                WorkflowComponent topMost = WorkflowParent;
                while (topMost.Parent != null)
                {
                    topMost = topMost.Parent;
                }

                return topMost;
            }
        }

        /// <summary>
        /// Does nothing when the context has no ParentHistory or the window is locked. Otherwise it
        /// clears the active element before removing the window from its history.
        /// </summary>
        public void CloseWindow()
        {
            if (childWindowContext.ParentHistory == null)
            {
                return;
            }

            if (BaseProps.IsLocked == true)
            {
                return;
            }

            childWindowContext.TheAppContext.ActiveElement = null;

            childWindowContext.ParentHistory.RemoveChildWindow(this);
        }

        public void BringToFront()
        {
            childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.SendToFront);
        }

        public void SendToBack()
        {
            childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.SendToBack);
        }

        /// <summary>
        /// Adds a new chart built from the clipboard data to the same history, then requests that
        /// the new chart be activated. Does nothing without a ParentHistory.
        /// </summary>
        public void Paste(ChildWindowSaved clipPaste)
        {
            if (childWindowContext.ParentHistory == null)
            {
                return;
            }

            ChildWindow newItem = childWindowContext.ParentHistory.AddNewChart(clipPaste, true);
            childWindowContext.TheAppContext.MakeChildWindowRequest(newItem, ChildWindowRequestType.Activate);
        }

        #endregion Object Functions

        #region ActivatedFunctions

        public virtual void Activate()
        {
            Active = true;
        }

        public virtual void Deactivate()
        {
            Active = false;
        }

        /// <summary>
        /// Disposes each property group, then drops all references. After this, Properties and the
        /// context are null, so members that use them can no longer be called.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            foreach (PropertiesControlVM pc in _Properties)
            {
                pc.Dispose();
            }

            _Properties = null;

            this.Properties = null;
            this.WorkflowParent = null;
            childWindowContext = null;
        }

        /// <summary>
        /// The localized name of ItemType's enum value.
        /// </summary>
        public string ElementName
        {
            get
            {
                return CalAppPlatform.Localizer.LOC(ItemType.ToString());
            }
        }
        #endregion ActivatedFunctions
    }

    /// <summary>
    /// Per-window view model tied to the app context. It chooses a report or data source property
    /// and keeps bound values for the calibration session, calibrated controls, selected contexts,
    /// current context and the default DeltaE subtype.
    /// </summary>
    public class ChildWindowBaseVM : SimpleDependencyObject, INotifyPropertyChanging, IDataProviderPropSource
    {
        private DataHistoryReportPageBase _ParentHistory;
        private CalAppContext theAppContext = null;

        public event PropertyChangingEventHandler PropertyChanging;

        private static readonly object connectionsLocker = new object();


        /// <summary>
        /// Copies the bound default DeltaE subtype into DefaultDeltaEChartType. That raises the
        /// change that ChildWindow listens for, and only when both the old and new values are
        /// ChartSubType.
        /// </summary>
        private static void OnChangedDefaultDeltaEChartSubType(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            ChildWindowBaseVM dependency = propertyOwner as ChildWindowBaseVM;

            if (dependency == null)
            {
                return;
            }

            if (e.NewValue is ChartSubType
            && e.OldValue is ChartSubType
             && e.NewValue != e.OldValue)
                {
                object src = e.NewValue as object;

                dependency.DefaultDeltaEChartType = (ChartSubType)src;
            }
        }

        public DataSourcePropertyBase ChartSourceProp { get; private set; }

        public WorkflowComponent ContainingComponent { get; private set; }

        /// <summary>
        /// Uses the history selected in the current workflow's selected category and layout.
        /// ContainingComponent stays unset here, unlike the two-argument form.
        /// </summary>
        public ChildWindowBaseVM(CalAppContext mainAppContext)
        {
            InitObject(mainAppContext, mainAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory);
        }

        public ChildWindowBaseVM(CalAppContext mainAppContext, DataHistoryReportPageBase specifiedDataHistory)
        {
            InitObject(mainAppContext, specifiedDataHistory);

            ContainingComponent = specifiedDataHistory;
        }

        protected static readonly SimpleDependencyProperty DefaultDeltaEChartSubTypeProperty =
           SimpleDependencyProperty.Register("DefaultDeltaEChartSubType", typeof(ChartSubType), typeof(ChildWindowBaseVM), new PropertyChangedCallback(OnChangedDefaultDeltaEChartSubType), null, null);

        private ChartSubType _DefaultDeltaEChartType;
        public ChartSubType DefaultDeltaEChartType
        {
            get
            {
                return _DefaultDeltaEChartType;
            }
            set
            {
                _DefaultDeltaEChartType = value;
                OnPropertyChanged("DefaultDeltaEChartType");
            }
        }

        /// <summary>
        /// Report mode comes from the workflow type instead of the history type. No ParentHistory
        /// is stored, so CloseWindow and Paste do nothing for windows built on this context.
        /// </summary>
        public ChildWindowBaseVM(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent)
        {
            if (mainAppContext == null)
            {
                throw new ArgumentNullException("mainAppContext");
            }
            this.ContainingComponent = containingComponent;
            theAppContext = mainAppContext;
            IsInReport = parentWorkflow is ReportWorkflow;
            ParentWorkflow = parentWorkflow;

            // Report windows take session data from the reports manager and use a report source.
            // Other windows use the active calibration session and a data source tied to the
            // workflow.
            if (IsInReport)
            {
                ChartSourceProp = new ReportSourceProperty(mainAppContext);

                SetBinding(CalibrationSessionInfoProperty, new Binding("CurrentWorkflow.ReportsManager.ReportSessionData") { Source = mainAppContext });
            }
            else
            {
                ChartSourceProp = new DataSourceProperty((ParentWorkflow as Workflow), containingComponent);

                SetBinding(CalibrationSessionInfoProperty, new Binding("ActiveCalibrationSession") { Source = mainAppContext });
            }

            SetBinding(CalibratedControlsDataProperty, new Binding("CalibratedControlsData") { Source = mainAppContext });

            SetBinding(SelectedContextsProperty, new Binding("SelectedContexts") { Source = ChartSourceProp });
            SetBinding(ChildCalContextProperty, new Binding("CurrentContext") { Source = ChartSourceProp });
            // Changes to this settings path reach OnChangedDefaultDeltaEChartSubType, which
            // updates DefaultDeltaEChartType.
            SetBinding(DefaultDeltaEChartSubTypeProperty, new Binding("CurrentAppSettings.UI_Preferences.UI_OptionsSource.ChartDeltaESubTypeDefault") { Source = mainAppContext});
        }

        /// <summary>
        /// Report mode applies only when the history's type is exactly ReportPage, so subclasses of
        /// it do not count. ParentWorkflow is the root of the Parent chain cast to WorkflowBase.
        /// With a null history, IsInReport stays false and ParentWorkflow stays null, so the data
        /// source gets a null workflow.
        /// </summary>
        private void InitObject(CalAppContext mainAppContext, DataHistoryReportPageBase specifiedDataHistory)
        {
            if (mainAppContext == null)
            {
                throw new ArgumentNullException("mainAppContext");
            }
            theAppContext = mainAppContext;
            if (specifiedDataHistory != null)
            {
                _ParentHistory = specifiedDataHistory;
                IsInReport = specifiedDataHistory.GetType() == typeof(ReportPage);

                WorkflowComponent topMost = _ParentHistory;

                while (topMost.Parent != null)
                {
                    topMost = topMost.Parent;
                }

                ParentWorkflow = topMost as WorkflowBase;
            }

            if (IsInReport)
            {
                ChartSourceProp = new ReportSourceProperty(mainAppContext);

                SetBinding(CalibrationSessionInfoProperty, new Binding("CurrentWorkflow.ReportsManager.ReportSessionData") { Source = mainAppContext });
            }
            else
            {
                ChartSourceProp = new DataSourceProperty((ParentWorkflow as Workflow), specifiedDataHistory);

                SetBinding(CalibrationSessionInfoProperty, new Binding("ActiveCalibrationSession") { Source = mainAppContext });
            }

            SetBinding(CalibratedControlsDataProperty, new Binding("CalibratedControlsData") { Source = mainAppContext });

            SetBinding(SelectedContextsProperty, new Binding("SelectedContexts") { Source = ChartSourceProp });
            SetBinding(ChildCalContextProperty, new Binding("CurrentContext") { Source = ChartSourceProp });
            SetBinding(DefaultDeltaEChartSubTypeProperty, new Binding("CurrentAppSettings.UI_Preferences.UI_OptionsSource.ChartDeltaESubTypeDefault") { Source = mainAppContext });
       }

        public Bootstrapper Loader
        {
            get
            {
                return theAppContext.Loader;
            }
        }
        public ContextManager TheContextManager 
        {
            get
            {
                return this.theAppContext.TheContextManager;
            }
        }
        public ConfigurationManager TheConfigurationManager
        {
            get
            {
                return this.theAppContext.Loader.ConfigManager;
            }
        }
        private static readonly SimpleDependencyProperty ChildCalContextProperty =
            SimpleDependencyProperty.Register("ChildCalContext", typeof(IContextInfo), typeof(ChildWindowBaseVM), new PropertyChangedCallback(swapCheck), null, null);

        public IContextInfo ChildCalContext
        {
            get { return (IContextInfo)GetValue(ChildCalContextProperty); }
            set { SetValue(ChildCalContextProperty, value); }
        }
        /// <summary>
        /// Shared callback for two properties. It re-raises by the new value's type: IContextInfo
        /// raises ChildCalContext, and a context collection raises SelectedContexts. A null new
        /// value raises nothing.
        /// </summary>
        static void swapCheck(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ChildWindowBaseVM newObj = obj as ChildWindowBaseVM;

            if (newObj != null)
            {
                if (e.NewValue is IContextInfo)
                {
                    newObj.OnPropertyChanged("ChildCalContext");
                }
                else if (e.NewValue is ReadOnlyObservableCollection<IContextInfo>)
                {
                    newObj.OnPropertyChanged("SelectedContexts");
                }
            }
        }

        private static readonly SimpleDependencyProperty CalibrationSessionInfoProperty =
           SimpleDependencyProperty.Register("CalibrationSessionInfo", typeof(CalDB.TemporaryCalibration), typeof(ChildWindowBaseVM));

        public CalDB.TemporaryCalibration CalibrationSessionInfo
        {
            get { return (CalDB.TemporaryCalibration)GetValue(CalibrationSessionInfoProperty); }
            set { SetValue(CalibrationSessionInfoProperty, value); }
        }

        private static readonly SimpleDependencyProperty CalibratedControlsDataProperty =
            SimpleDependencyProperty.Register("CalibratedControlsData", typeof(CalibratedControlsData), typeof(ChildWindowBaseVM));

        public CalibratedControlsData CalibratedControlsData
        {
            get { return (CalibratedControlsData)GetValue(CalibratedControlsDataProperty); }
            set { SetValue(CalibratedControlsDataProperty, value); }
        }

        protected static readonly SimpleDependencyProperty SelectedContextsProperty =
            SimpleDependencyProperty.Register("SelectedContexts", typeof(ReadOnlyObservableCollection<IContextInfo>), typeof(ChildWindowBaseVM), new PropertyChangedCallback(swapCheck), null, null);

        public ReadOnlyObservableCollection<IContextInfo> SelectedContexts
        {
            get { return (ReadOnlyObservableCollection<IContextInfo>)GetValue(SelectedContextsProperty); }
            set { SetValue(SelectedContextsProperty, value); }
        }

        public WorkflowBase ParentWorkflow
        {
            get;
            private set;
        }

        public DataHistoryReportPageBase ParentHistory
        {
            get
            {
                return _ParentHistory;
            }
        }

        public bool IsInReport { get; private set; }

        public CalAppContext TheAppContext
        {
            get
            {
                return theAppContext;
            }
        }

        public ApplicationLicensing AppLicensing
        {
            get
            {
                return theAppContext.LicensedFeatures;
            }
        }
        /// <summary>
        /// The handler is copied to a local before the null check and invocation.
        /// </summary>
        protected override void OnPropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;

            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }
        /// <summary>
        /// Disposes the data source and clears every reference. Setting PropertyChanging to null
        /// also drops all of its subscribers.
        /// </summary>
        protected override void DisposeNative()
        {
            base.DisposeNative();
            if (ChartSourceProp != null)
            {
                ChartSourceProp.Dispose();
            }
            ChartSourceProp = null;
            this._ParentHistory = null;
            theAppContext = null;
            ContainingComponent = null;
            PropertyChanging = null;

            ParentWorkflow = null;
        }
    }
}
#pragma warning restore 282
