using System;
using System.IO;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using Newtonsoft.Json;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A report file: one Report of pages laid out over the report sources of the workflow, with its own images and user
    /// fields. Saved to and restored from XML_ReportWorkflow.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ReportWorkflow : WorkflowBase, IUserFieldSource
    {
        private XML_Options_Data _GlobalOptions;
        private XML_ReportSourceManager _ReportsManagerData;

        [JsonProperty]
        public Report ReportPages { get; private set; }

        public WorkflowUserFields UserFieldSource { get; private set; }

        public FileInfo SavedFile { get; private set; }

        public override bool Active
        {
            get { return !disposedValue; }
        }

        /// <summary>
        /// A new report of one page.
        /// </summary>
        public ReportWorkflow(CalAppContext mainAppContext)
            : this(new XML_ReportWorkflow() { ReportPages = new XML_Layout() { Type = XML_LayoutType.Report } }, mainAppContext, WorkflowSaveRestoreTypes.WorkflowOnly, null, null)
        {
        }

        public ReportWorkflow(XML_ReportWorkflow savedData, CalAppContext mainAppContext, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash, LanguageXML lxml)
            : base(mainAppContext, null, savedData, lxml ?? new LanguageXML())
        {
            IsInternationalized = savedData.IsInternationalized;
            FormatVersion = savedData.FormatVersion;
            RestoredUIVersion = Workflow.ParseVersion(savedData.UIVersion);
            RestoredIOVersion = Workflow.ParseVersion(savedData.IOVersion);
            RestoredDLLVersion = savedData.DLLVersion;
            OriginalWindowWidth = savedData.OriginalWindowWidth > 0 ? savedData.OriginalWindowWidth : DefaultCanvasWidth;
            OriginalWindowHeight = savedData.OriginalWindowHeight > 0 ? savedData.OriginalWindowHeight : DefaultCanvasHeight;
            GUID = string.IsNullOrEmpty(savedData.GUID) ? Guid.NewGuid().ToString() : savedData.GUID;
            WorkflowVersionInternal = savedData.WorkflowVersion;
            IsCustom = savedData.IsCustom;
            Description = savedData.Description;
            _GlobalOptions = savedData.GlobalOptions;
            _ReportsManagerData = savedData.ReportsManager;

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

            if (savedData.ReportPages != null && savedData.ReportPages.History.Count > 0)
            {
                ReportPages = new Report(savedData.ReportPages, mainAppContext, this, restoreType, splash);
            }
            else
            {
                ReportPages = new Report(mainAppContext, this);
            }
            AddChildComponentEvents(ReportPages);

            InitContextComponents(savedData);
            TitleProp.PropertyChanged += TitleProp_PropertyChanged;
            DoPostRestoreWork(splash);
        }

        public static ReportWorkflow LoadFromFile(string path, CalAppContext mainAppContext, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash, LanguageXML lxml)
        {
            ReportWorkflow report = new ReportWorkflow(Workflow.ReadFile<XML_ReportWorkflow>(path), mainAppContext, restoreType, splash, lxml);
            report.SetSavedPath(new FileInfo(path));
            return report;
        }

        public void SaveToFile(string path, WorkflowSaveRestoreTypes saveType)
        {
            SetSavedPath(Workflow.WriteFile(path, GetSaveData(saveType)));
            ResetSaveState();
        }

        public XML_ReportWorkflow GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            RestoreQueue.LoadAll();
            XML_ReportWorkflow xmlData = new XML_ReportWorkflow()
            {
                FormatVersion = FormatVersion,
                WorkflowVersion = WorkflowVersionInternal,
                IsInternationalized = IsInternationalized,
                UIVersion = MainAppContext.UIVersion?.ToString(),
                IOVersion = MainAppContext.IOVersion?.ToString(),
                DLLVersion = MainAppContext.DLLVersion,
                GUID = GUID,
                IsCustom = IsCustom,
                OriginalWindowWidth = OriginalWindowWidth,
                OriginalWindowHeight = OriginalWindowHeight,
                Description = Description,
                Title = TitleProp.Title,
                SaveTime = DateTime.Now,
                GlobalOptions = _GlobalOptions,
                ReportPages = ReportPages.GetSaveData(saveType),
                userfields = UserFieldSource.GetSave(),
                WorkflowImages = WorkflowImages.Select(i => i.GetSaveData()).ToArray(),
                ReportsManager = _ReportsManagerData,
                IsDesignModeCustom = IsDesignModeCustom
            };
            SaveBaseComponentData(xmlData);
            return xmlData;
        }

        public override void SetSavedPath(FileInfo filePath)
        {
            SavedFile = filePath;
            OriginalWorkflowBaseFullPath = filePath?.FullName;
        }

        protected override void ResetSaveInfo()
        {
            SavedFile = null;
        }

        protected override void UpdateChildRunType()
        {
            ReportPages.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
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
                ReportPages.SetChildLocks(newState);
            }
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            ReportPages.DoPostRestoreWork(splash);
            LoadComplete = true;
        }

        public override void ClearData()
        {
            ReportPages.ClearData();
        }

        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            if (sender == ReportPages)
            {
                InnerSelect();
                if (e.IsOriginalRequest)
                {
                    MainAppContext.ActiveElement = ReportPages;
                }
            }
        }

        public override CalContext GetSelectedContext()
        {
            return ReportPages?.GetSelectedContext();
        }

        protected override void WorkflowBaseManagedDispose()
        {
            if (TitleProp != null)
            {
                TitleProp.PropertyChanged -= TitleProp_PropertyChanged;
            }
            if (ReportPages != null)
            {
                RemoveChildComponentEvents(ReportPages, true);
                ReportPages.Dispose();
                ReportPages = null;
            }
            UserFieldSource?.Dispose();
        }
    }
}
