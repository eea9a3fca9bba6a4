using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cal.CalIO;
using CalAppPlatform;
using Newtonsoft.Json;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The workflow: the root of categories, layouts and data-history tabs, with the global colour-space options, the user
    /// fields, the images and the report sources. Saved to and restored from a workflow file (XML_Workflow).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Workflow : WorkflowBase, IUserFieldSource
    {
        private ObservableCollection<LayoutCategory> _LayoutCategories = new ObservableCollection<LayoutCategory>();
        private LayoutCategory _SelectedCategory;
        private bool _IsDataDirty;
        private string _WorkflowPath;
        private XML_CalGamut[] _LutBasedGamuts;
        private string[] _AvailableReportNames;

        #region Properties
        [JsonProperty]
        public ReadOnlyObservableCollection<LayoutCategory> LayoutCategories { get; private set; }

        public OptionsMaster ColorspaceOptions { get; private set; }

        public WorkflowUserFields UserFieldSource { get; private set; }

        public ReportSourcesManager ReportsManager { get; private set; }

        public bool UseBuiltInPatterns { get; set; }

        /// <summary>
        /// The date and time fields of the moment the workflow was opened.
        /// </summary>
        public DateTimeSource OpenDateTime { get; private set; }

        /// <summary>
        /// The file the workflow was last saved to or opened from (null when it has none).
        /// </summary>
        public FileInfo SavedFile { get; private set; }

        /// <summary>
        /// The folder of the workflow file.
        /// </summary>
        public string WorkflowPath
        {
            get { return _WorkflowPath; }
            private set
            {
                if (_WorkflowPath != value)
                {
                    _WorkflowPath = value;
                    OnPropertyChanged(nameof(WorkflowPath));
                }
            }
        }

        public bool IsDataDirty
        {
            get { return _IsDataDirty; }
            set
            {
                if (_IsDataDirty != value)
                {
                    _IsDataDirty = value;
                    OnPropertyChanged(nameof(IsDataDirty));
                }
            }
        }

        public LayoutCategory SelectedCategory
        {
            get { return _SelectedCategory; }
            set
            {
                if (value != null && _LayoutCategories.Contains(value))
                {
                    if (value != _SelectedCategory)
                    {
                        OnHotPathChanging(false);
                        _SelectedCategory = value;
                        OnHotPathChanged(false);
                    }
                    OnPropertyChanged(nameof(SelectedCategory));
                }
            }
        }

        public int CalContextCount
        {
            get { return _LayoutCategories.Sum(c => c.CalContextCount); }
        }

        public override bool Active
        {
            get { return !disposedValue; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// A new blank workflow: one category holding one layout with one data-history tab.
        /// </summary>
        public Workflow(CalAppContext mainAppContext)
            : this(GetEmptyWorkflow_XML(), mainAppContext, WorkflowSaveRestoreTypes.WorkflowOnly, null, null)
        {
        }

        public Workflow(XML_Workflow savedData, CalAppContext mainAppContext, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash, LanguageXML lxml)
            : base(mainAppContext, null, savedData, lxml ?? new LanguageXML())
        {
            LayoutCategories = new ReadOnlyObservableCollection<LayoutCategory>(_LayoutCategories);
            OpenDateTime = new DateTimeSource(DateTime.Now);

            RestoredUIVersion = ParseVersion(savedData.UIVersion);
            RestoredIOVersion = ParseVersion(savedData.IOVersion);
            RestoredDLLVersion = savedData.DLLVersion;
            OriginalWindowWidth = savedData.OriginalWindowWidth > 0 ? savedData.OriginalWindowWidth : DefaultCanvasWidth;
            OriginalWindowHeight = savedData.OriginalWindowHeight > 0 ? savedData.OriginalWindowHeight : DefaultCanvasHeight;
            GUID = string.IsNullOrEmpty(savedData.GUID) ? Guid.NewGuid().ToString() : savedData.GUID;
            WorkflowCategory = savedData.WorkflowCategory;
            WorkflowVersionInternal = savedData.WorkflowVersion;
            IsCustom = savedData.IsCustom;
            Description = savedData.Description;
            UseBuiltInPatterns = savedData.UseBuiltInPatterns;
            _LutBasedGamuts = savedData.LutBasedGamuts;
            _AvailableReportNames = savedData.AvailableReportNames;

            ColorspaceOptions = new OptionsMaster();
            if (savedData.GlobalOptions != null)
            {
                ColorspaceOptions.RestoreSerializedData(savedData.GlobalOptions);
            }

            UserFieldSource = new WorkflowUserFields();
            if (savedData.userfields != null)
            {
                UserFieldSource.ResotoreFields(savedData.userfields);
            }

            AddNamedImages(restoreType);
            if (savedData.WorkflowImages != null)
            {
                AddImagesInIndexedOrder(savedData.WorkflowImages);
            }

            if (savedData.LayoutCategories != null)
            {
                foreach (XML_LayoutCategory categoryData in savedData.LayoutCategories)
                {
                    LayoutCategory category = new LayoutCategory(categoryData, mainAppContext, this, restoreType, splash);
                    AddChildComponentEvents(category);
                    _LayoutCategories.Add(category);
                }
            }
            if (_LayoutCategories.Count == 0)
            {
                throw new WorkflowInvalidFormat();
            }
            _SelectedCategory = _LayoutCategories[0];

            ReportsManager = new ReportSourcesManager(this, savedData.ReportsManager, restoreType);

            InitContextComponents(savedData);
            TitleProp.PropertyChanged += TitleProp_PropertyChanged;

            // The page the workflow opens on is entered: its enter actions wait until the workflow has opened
            OnHotPathChanged(false);
            DoPostRestoreWork(splash);
            IsDataDirty = restoreType == WorkflowSaveRestoreTypes.WorkflowAndData; // the measurements of a calibration file
        }
        #endregion

        #region File
        public static XML_Workflow GetEmptyWorkflow_XML()
        {
            return new XML_Workflow()
            {
                Title = Localizer.LOC("NEW_WORKFLOW"),
                LayoutCategories = new XML_LayoutCategory[] { LayoutCategory.GetEmptyWorkflowCategory_XML() }
            };
        }

        public static XML_Workflow ReadWorkflowFile(string path)
        {
            return ReadFile<XML_Workflow>(path);
        }

        // Reading and writing of a workflow or report file (T: its XML type); WriteFile gives the file written.
        internal static T ReadFile<T>(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        internal static FileInfo WriteFile<T>(string path, T xmlData)
        {
            string fullPath = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            using (StreamWriter writer = new StreamWriter(fullPath))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, xmlData);
            }
            return new FileInfo(fullPath);
        }

        /// <summary>
        /// Opens a workflow file; with WorkflowAndData the data saved in it is restored too.
        /// </summary>
        public static Workflow LoadFromFile(string path, CalAppContext mainAppContext, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash, LanguageXML lxml)
        {
            Workflow workflow = new Workflow(ReadWorkflowFile(path), mainAppContext, restoreType, splash, lxml);
            workflow.SetSavedPath(new FileInfo(path));
            return workflow;
        }

        public void SaveToFile(string path, WorkflowSaveRestoreTypes saveType)
        {
            SetSavedPath(WriteFile(path, GetSaveData(saveType)));
            ResetSaveState();
        }

        public XML_Workflow GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            // Every page builds its windows first, so what is saved is what the pages hold
            RestoreQueue.LoadAll();

            XML_Workflow xmlData = new XML_Workflow()
            {
                FormatVersion = FormatVersion,
                WorkflowVersion = WorkflowVersionInternal,
                IsInternationalized = IsInternationalized,
                UIVersion = MainAppContext.UIVersion?.ToString(),
                IOVersion = MainAppContext.IOVersion?.ToString(),
                DLLVersion = MainAppContext.DLLVersion,
                GUID = GUID,
                WorkflowCategory = WorkflowCategory,
                IsCustom = IsCustom,
                OriginalWindowWidth = OriginalWindowWidth,
                OriginalWindowHeight = OriginalWindowHeight,
                Description = Description,
                Title = TitleProp.Title,
                SaveTime = DateTime.Now,
                IsDesignModeCustom = IsDesignModeCustom,
                UseBuiltInPatterns = UseBuiltInPatterns,
                GlobalOptions = ColorspaceOptions.GetSerializedData(),
                userfields = UserFieldSource.GetSave(),
                LayoutCategories = _LayoutCategories.Select(c => c.GetSaveData(saveType)).ToArray(),
                WorkflowImages = WorkflowImages.Select(i => i.GetSaveData()).ToArray(),
                ReportsManager = ReportsManager.GetSaveData(saveType),
                LutBasedGamuts = _LutBasedGamuts,
                AvailableReportNames = _AvailableReportNames
            };
            SaveBaseComponentData(xmlData);
            return xmlData;
        }

        public override void SetSavedPath(FileInfo filePath)
        {
            SavedFile = filePath;
            WorkflowPath = filePath?.DirectoryName;
            OriginalWorkflowBaseFullPath = filePath?.FullName;
        }

        /// <summary>
        /// A renamed workflow is a new file: it has no saved file until it is saved again.
        /// </summary>
        protected override void ResetSaveInfo()
        {
            SavedFile = null;
        }

        internal static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse(text, out version) ? version : null;
        }
        #endregion

        #region Categories
        public LayoutCategory AddNewCategory()
        {
            LayoutCategory category = new LayoutCategory(MainAppContext, this);
            category.TitleProp.Title = Localizer.LOC("CATEGORY") + " " + (_LayoutCategories.Count + 1);
            category.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
            AddChildComponentEvents(category);
            _LayoutCategories.Add(category);
            OnWorkflowReordred();
            return category;
        }
        #endregion

        #region Navigation
        private IEnumerable<Layout> AllLayouts()
        {
            return _LayoutCategories.SelectMany(c => c.Layouts);
        }

        private bool IsShown(Layout layout)
        {
            // A layout without a condition of its own (the default statement) is always shown
            ILogicComponent statement = layout.VisibilityProp?.Statement;
            return DesignMode.EffectiveCheck || statement == null || statement.IsDefault || statement.IsTrue;
        }

        /// <summary>
        /// The next shown layout after the given one, across categories; null at the end of the workflow.
        /// </summary>
        public LayoutReportBase GetNextLayout(Layout current)
        {
            return AllLayouts().SkipWhile(l => l != current).Skip(1).FirstOrDefault(IsShown);
        }

        /// <summary>
        /// The shown layout before the given one, across categories; null at the start of the workflow.
        /// </summary>
        public LayoutReportBase GetPreviousLayout(Layout current)
        {
            return AllLayouts().TakeWhile(l => l != current).LastOrDefault(IsShown);
        }

        /// <summary>
        /// The layout of the given title in the category of the given title (titles compared without case).
        /// </summary>
        public LayoutReportBase FindNamedLayout(string categoryName, string layoutName)
        {
            LayoutCategory category = _LayoutCategories.FirstOrDefault(c => string.Equals(c.TitleProp.Title, categoryName, StringComparison.OrdinalIgnoreCase));
            return category?.Layouts.FirstOrDefault(l => string.Equals(l.TitleProp.Title, layoutName, StringComparison.OrdinalIgnoreCase));
        }

        public bool TryFindIndex(IContextInfo context, out WorkflowContextIndex index)
        {
            index = null;
            if (context == null) return false;
            for (int c = 0; c < _LayoutCategories.Count; c++)
            {
                for (int l = 0; l < _LayoutCategories[c].Layouts.Count; l++)
                {
                    var history = _LayoutCategories[c].Layouts[l].History;
                    for (int h = 0; h < history.Count; h++)
                    {
                        if (history[h].calContext == context)
                        {
                            index = new WorkflowContextIndex(c, l, h);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool TryFindContext(WorkflowContextIndex index, out CalContext context)
        {
            context = null;
            if (index == null || index.Index1 < 0 || index.Index1 >= _LayoutCategories.Count) return false;
            var layouts = _LayoutCategories[index.Index1].Layouts;
            if (index.Index2 < 0 || index.Index2 >= layouts.Count) return false;
            var history = layouts[index.Index2].History;
            if (index.Index3 < 0 || index.Index3 >= history.Count) return false;
            context = history[index.Index3].calContext as CalContext;
            return context != null;
        }

        public override CalContext GetSelectedContext()
        {
            return SelectedCategory?.GetSelectedContext();
        }

        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            LayoutCategory category = sender as LayoutCategory;
            if (category != null)
            {
                SelectedCategory = category;
                InnerSelect();
                if (e.IsOriginalRequest)
                {
                    MainAppContext.ActiveElement = category;
                }
            }
        }
        #endregion

        #region Localization
        /// <summary>
        /// Puts every title of the workflow tree into the language table, giving an ID to the titles that have none.
        /// </summary>
        public void UpdateLocalizationStrings()
        {
            IsInternationalized = true;
            SetLocalizedTitle(this, "WORKFLOW");
            for (int c = 0; c < _LayoutCategories.Count; c++)
            {
                LayoutCategory category = _LayoutCategories[c];
                SetLocalizedTitle(category, $"CATEGORY_{c}");
                for (int l = 0; l < category.Layouts.Count; l++)
                {
                    SetLocalizedTitle(category.Layouts[l], $"LAYOUT_{c}_{l}");
                    for (int h = 0; h < category.Layouts[l].History.Count; h++)
                    {
                        SetLocalizedTitle(category.Layouts[l].History[h], $"HISTORY_{c}_{l}_{h}");
                    }
                }
            }
        }

        private void SetLocalizedTitle(WorkflowComponent component, string defaultID)
        {
            if (string.IsNullOrEmpty(component.TitleProp.TitleID))
            {
                component.TitleProp.TitleID = defaultID;
            }
            LXML.SetString(component.TitleProp.TitleID, component.TitleProp.Title ?? string.Empty);
        }
        #endregion

        #region WorkflowComponent
        protected override void UpdateChildRunType()
        {
            foreach (LayoutCategory category in _LayoutCategories)
            {
                category.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
            }
        }

        public override void SetChildLocks(bool newState)
        {
            if (disposedValue) { return; }
            if (LockPosProp.IsLocked != newState)
            {
                LockPosProp.IsLocked = newState;
            }
            else
            {
                foreach (LayoutCategory category in _LayoutCategories)
                {
                    category.SetChildLocks(newState);
                }
            }
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            foreach (LayoutCategory category in _LayoutCategories)
            {
                category.DoPostRestoreWork(splash);
            }
            LoadComplete = true;
        }

        public override void ClearData()
        {
            foreach (LayoutCategory category in _LayoutCategories)
            {
                category.ClearData();
            }
            IsDataDirty = false;
        }

        protected override void WorkflowBaseManagedDispose()
        {
            if (TitleProp != null)
            {
                TitleProp.PropertyChanged -= TitleProp_PropertyChanged;
            }
            foreach (LayoutCategory category in _LayoutCategories.ToArray())
            {
                RemoveChildComponentEvents(category, true);
                category.Dispose();
            }
            _LayoutCategories.Clear();
            _SelectedCategory = null;
            ReportsManager?.Dispose();
            UserFieldSource?.Dispose();
            ColorspaceOptions?.Dispose();
        }
        #endregion
    }
}
