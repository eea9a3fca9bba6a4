/*
 * Abstract base for workflows that tracks design-mode use, a customization flag, a four-part
 * workflow version and the workflow's images, and owns a restore queue. The constructor binds a
 * local DesignMode checkbox to the app context's DesignMode and registers it and a version
 * property with the component. When design mode becomes effective, IsDesignModeCustom and
 * SessionUsedDesignMode are set. IsDesignModeCustom in turn sets IsCustom, which appends a
 * localized tag to WorkflowVersion. Disposal unhooks the design-mode handler, disposes the restore
 * queue, runs the base disposal and then the subclass hook.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

using Cal.CalIO;
using CalAppPlatform;
using CalBinding;
using Newtonsoft.Json;

namespace CalMAN_Workflow
{
    /// <summary>
    /// With opt-in serialization only the members marked JsonProperty go into JSON (Description,
    /// DesignLock, DesignPwd, WorkflowVersion), so flags such as IsCustom and the Restored values
    /// are not written by it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class WorkflowBase : WorkflowComponent
    {
        /// <summary>
        /// These are static and writable, so assigning either one changes the value for every
        /// workflow in the process.
        /// </summary>
        public static int DefaultCanvasWidth = 1225;
        public static int DefaultCanvasHeight = 600;

        public System.Version RestoredUIVersion { get; protected set; }
        public System.Version RestoredIOVersion { get; protected set; }
        public string RestoredDLLVersion { get; protected set; }
        public double OriginalWindowWidth { get; protected set; }
        public double OriginalWindowHeight { get; protected set; }
        public string GUID { get; protected set; }
        public string WorkflowCategory { get; protected set; }
        /// <summary>
        /// Plain public fields, so unlike the properties below, changing them raises no
        /// PropertyChanged.
        /// </summary>
        public bool IsInternationalized;
        public int FormatVersion;

        /// <summary>
        /// Created in the constructor and named after the runtime type; set to null on dispose, so
        /// RestoreQueue returns null afterwards.
        /// </summary>
        private WorkflowChildloadQueue _RestoreQueue;
        public WorkflowChildloadQueue RestoreQueue { get { return _RestoreQueue; } }

        public NamedWorkflowImages NamedImages { get { return _NamedImages; } }
        protected NamedWorkflowImagesWithLoader _NamedImages = new NamedWorkflowImagesWithLoader();

        protected abstract void ResetSaveInfo();
        public abstract void SetSavedPath(FileInfo filePath);

        private CheckBoxProperty _DesignMode = new CheckBoxProperty(CheckBoxTypes.DESIGN_MODE);
        public CheckBoxProperty DesignMode { get { return _DesignMode; } }

        public bool LoadComplete { get; protected set; }

        private bool _IsDesignModeCustom = false;
        /// <summary>
        /// Setting true also forces IsCustom true, but setting false leaves IsCustom as it is, so
        /// the custom mark cannot be cleared through this property.
        /// </summary>
        public bool IsDesignModeCustom
        {
            get { return _IsDesignModeCustom; }
            set
            {
                if (value != _IsDesignModeCustom)
                {
                    _IsDesignModeCustom = value;
                    if (value)
                    {
                        IsCustom = true;
                    }
                    OnPropertyChanged("IsDesignModeCustom");
                }
            }
        }

        private bool _SessionUsedDesignMode = false;
        public bool SessionUsedDesignMode
        {
            get { return _SessionUsedDesignMode; }
            set
            {
                if (value != _SessionUsedDesignMode)
                {
                    _SessionUsedDesignMode = value;
                    OnPropertyChanged("SessionUsedDesignMode");
                }
            }
        }

        private bool _IsCustom;
        /// <summary>
        /// Also notifies WorkflowVersion, because that getter appends the custom tag based on this
        /// flag, and calls the version hook for derived classes.
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return _IsCustom;
            }
            set
            {
                if (value != _IsCustom)
                {
                    _IsCustom = value;
                    OnPropertyChanged("IsCustom");
                    OnPropertyChanged("WorkflowVersion");
                    OnWorkflowVersionChanged();
                }
            }
        }

        private string _Description;


        [JsonProperty]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private string _DesignLock;
        [JsonProperty]
        public string DesignLock
        {
            get { return _DesignLock; }
            set
            {
                if (value != _DesignLock)
                {
                    _DesignLock = value;
                    OnPropertyChanged("DesignLock");
                }
            }
        }

        private string _DesignPwd;
        [JsonProperty]
        public string DesignPwd
        {
            get { return _DesignPwd; }
            set
            {
                if (value != _DesignPwd)
                {
                    _DesignPwd = value;
                    OnPropertyChanged("DesignPwd");
                }
            }
        }

        protected ObservableCollection<WorkflowImage> _WorkflowImages = new ObservableCollection<WorkflowImage>();
        public ObservableCollection<WorkflowImage> WorkflowImages { get { return _WorkflowImages; } }

        /// <summary>
        /// Initializes the named images, then appends each current one not already in
        /// WorkflowImages, so calling it again adds no duplicates.
        /// </summary>
        protected void AddNamedImages(WorkflowSaveRestoreTypes restoreType)
        {
            _NamedImages.InitializeImages();
            foreach (WorkflowImage image in NamedImages.GetCurrentImages())
            {
                if (!WorkflowImages.Contains(image))
                    WorkflowImages.Add(image);
            }
        }
        /// <summary>
        /// Saved images whose UniqueID is already present are skipped; the rest are inserted at
        /// index 0, so saved [A, B, C] with none present ends as C, B, A ahead of existing images.
        /// A missing UniqueID or an image that cannot be created throws, leaving images added
        /// earlier in the loop in place.
        /// </summary>
        protected void AddImagesInIndexedOrder(XML_WorkflowImage[] savedImages)
        {
            for (int i = 0; i < savedImages.Length; i++)
            {
                if (string.IsNullOrEmpty(savedImages[i].UniqueID))
                    throw new Exception("Cannot import Layout with an boxIcon that doesn't have a GUID");
                if (WorkflowImages.Any(image => image.UniqueID == savedImages[i].UniqueID))
                    continue;
                WorkflowImage newImage = _NamedImages.CreateWorkflowImage(savedImages[i]);
                if (newImage != null && !WorkflowImages.Contains(newImage))
                    WorkflowImages.Insert(0, newImage);
                else
                    throw new Exception("saved iamge is null");
            }
        }

        private Version _WorkflowVersion = new Version(1, 0, 0, 0);
        /// <summary>
        /// Any change raises notifications for the composite string, each component property and
        /// this property, then calls OnWorkflowVersionChanged.
        /// </summary>
        protected Version WorkflowVersionInternal
        {
            get
            {
                return _WorkflowVersion;
            }
            set
            {
                if (value != _WorkflowVersion)
                {
                    _WorkflowVersion = value;

                    OnPropertyChanged("WorkflowVersion");
                    OnPropertyChanged("MajorVersion");
                    OnPropertyChanged("MinorVersion");
                    OnPropertyChanged("BuildVersion");
                    OnPropertyChanged("RevisionVersion");
                    OnPropertyChanged("WorkflowVersionInternal");
                    OnWorkflowVersionChanged();
                }
            }
        }

        [JsonProperty]
        public string WorkflowVersion
        {
            get
            {
                string returnString = WorkflowVersionInternal.ToString();
                if (IsCustom)
                {
                    returnString += " " + CalAppPlatform.Localizer.LOC("CUSTOM_WF");
                }
                return returnString;
            }
        }

        /// <summary>
        /// Each component setter builds a new Version with one part replaced and assigns it through
        /// WorkflowVersionInternal, so all notifications and the hook fire from there.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return WorkflowVersionInternal.Major;
            }
            set
            {
                if (value != MajorVersion)
                {
                    WorkflowVersionInternal = new Version(value, _WorkflowVersion.Minor, _WorkflowVersion.Build, _WorkflowVersion.Revision);

                    OnPropertyChanged("MajorVersion");
                }
            }
        }

        public int MinorVersion
        {
            get
            {
                return WorkflowVersionInternal.Minor;
            }
            set
            {
                if (value != MinorVersion)
                {
                    WorkflowVersionInternal = new Version(WorkflowVersionInternal.Major, value, WorkflowVersionInternal.Build, WorkflowVersionInternal.Revision);

                    OnPropertyChanged("MinorVersion");
                }
            }
        }
        public int BuildVersion
        {
            get
            {
                return WorkflowVersionInternal.Build;
            }
            set
            {
                if (value != BuildVersion)
                {
                    WorkflowVersionInternal = new Version(WorkflowVersionInternal.Major, WorkflowVersionInternal.Minor, value, WorkflowVersionInternal.Revision);

                    OnPropertyChanged("BuildVersion");
                }
            }
        }
        /// <summary>
        /// No setter; the revision changes only through IncrementWorkflowVersion or a direct
        /// assignment to WorkflowVersionInternal.
        /// </summary>
        public int RevisionVersion
        {
            get
            {
                return WorkflowVersionInternal.Revision;
            }
        }
        public WorkflowVersionProperty VersionProp { get; private set; }

        private string _OriginalWorkflowBaseFullPath;
        public string OriginalWorkflowBaseFullPath
        {
            get
            {
                return _OriginalWorkflowBaseFullPath;
            }
            protected set
            {
                if (value != _OriginalWorkflowBaseFullPath)
                {
                    _OriginalWorkflowBaseFullPath = value;
                    OnPropertyChanged("OriginalWorkflowBaseFullPath");
                }
            }
        }

        public void IncrementWorkflowVersion()
        {
            int revisionVersion = WorkflowVersionInternal.Revision + 1;
            WorkflowVersionInternal = new Version(WorkflowVersionInternal.Major, WorkflowVersionInternal.Minor, WorkflowVersionInternal.Build, revisionVersion);
        }

        protected virtual void OnWorkflowVersionChanged() { }

        /// <summary>
        /// The local checkbox first copies the context's effective state, then binds IsRequested
        /// and IsBoxEnabled to the context's DesignMode so it follows later changes there.
        /// </summary>
        public WorkflowBase(CalAppContext mainAppContext, WorkflowComponent parent, IWorklfowComponent_XML savedData, LanguageXML lxml) : base(mainAppContext, parent, savedData, lxml)
        {
            _DesignMode.IsRequested = mainAppContext.DesignMode.EffectiveCheck;
            _DesignMode.SetBinding(CheckBoxProperty.IsRequestedProperty, new CalBinding.Binding("IsRequested", mainAppContext.DesignMode));
            _DesignMode.SetBinding(CheckBoxProperty.IsBoxEnabledProperty, new CalBinding.Binding("IsBoxEnabled", mainAppContext.DesignMode));
            DesignMode.PropertyChanged += DesignModeChanged;
            // The checkbox is added to CheckBoxProps and the version property to _Properties, so
            // both appear with this component's other properties.
            _RestoreQueue = new WorkflowChildloadQueue(this.GetType().ToString());
            this.CheckBoxProps.CheckBoxes.Add(DesignMode);

            VersionProp = new WorkflowVersionProperty(this);
            _Properties.Add(VersionProp);

            // Only these two saved-data types carry the flag; for any other type it stays false. A
            // true value also sets IsCustom through the setter.
            if (savedData is XML_Workflow)
                IsDesignModeCustom = (savedData as XML_Workflow).IsDesignModeCustom;
            if (savedData is XML_ReportWorkflow)
                IsDesignModeCustom = (savedData as XML_ReportWorkflow).IsDesignModeCustom;
        }

        /// <summary>
        /// Reacts to any property change on DesignMode, not one name. It only sets flags when
        /// design mode is effective and never clears them when it turns off.
        /// </summary>
        protected virtual void DesignModeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DesignMode.EffectiveCheck)
            {
                IsDesignModeCustom = true;
                SessionUsedDesignMode = true;
            }
        }

        /// <summary>
        /// Any change to Title resets the save information in the derived class, other property
        /// names are ignored.
        /// </summary>
        protected void TitleProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Title")
                ResetSaveInfo();
        }

        /// <summary>
        /// Clears SessionUsedDesignMode only when design mode is not currently effective;
        /// IsDesignModeCustom is left unchanged.
        /// </summary>
        public virtual void ResetSaveState()
        {
            if (DesignMode.EffectiveCheck == false)
                SessionUsedDesignMode = false;
        }

        /// <summary>
        /// Sealed, so derived classes put their cleanup in WorkflowBaseManagedDispose, which runs
        /// after base.ManagedDispose has finished.
        /// </summary>
        protected sealed override void ManagedDispose()
        {
            if (MainAppContext != null)
                DesignMode.PropertyChanged -= DesignModeChanged;

            _RestoreQueue.Dispose();
            _RestoreQueue = null;

            base.ManagedDispose();
            WorkflowBaseManagedDispose();

            
        }
        /// <summary>
        /// Empty hook for derived classes, called last during disposal.
        /// </summary>
        protected virtual void WorkflowBaseManagedDispose()
        {
        }
    }
}
