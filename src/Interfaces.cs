using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Cal.CalIO;
using System.Windows.Forms;
using System.Windows.Media;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Implicit values 0 to 3; inserting a member before CustomerDBNew renumbers the members after
    /// it.
    /// </summary>
    public enum WorkflowSaveRestoreTypes
    {
        WorkflowOnly,
        WorkflowAndData,
        WorkflowCopyPate,
        CustomerDBNew
    }

    /// <summary>
    /// Extends INotifyPropertyChanged although every member is get-only, so changes are seen only
    /// through PropertyChanged events.
    /// </summary>
    public interface IDataProviderPropSource : INotifyPropertyChanged
    {
        CalAppContext TheAppContext { get;}
        bool IsInReport { get; }
        IContextInfo ChildCalContext { get; }
        Cal.CalDB.TemporaryCalibration CalibrationSessionInfo { get; }
    }

    /// <summary>
    /// The interface into the localizer UI.
    /// </summary>
    public interface IWorkflowStatusSplash
    {
        /// <summary>
        /// The text that appears in the status area of the splash.
        /// </summary>
        string Status { get; set; }
        /// <summary>
        /// Set the work that will begin after ShowDialog is called.
        /// </summary>
        /// <param name="workHandler">Worker event with the work to do as an argument.</param>
        /// <param name="arg">Should be a Localizer.</param>
        /// <param name="restoreType"></param>
        void SetWork(DoWorkEventHandler workHandler, object arg, WorkflowSaveRestoreTypes restoreType);
        /// <summary>
        /// Starts the work. Returns OK on success else Canceled (for an exception) 
        /// </summary>
        DialogResult ShowDialog();
        /// <summary>
        /// After completion, this property can be used to retrieve the result of the save/load operation.
        /// Null indicates not yet started or not complete.
        /// </summary>
        bool? CompletedSuccessfully { get; }
        /// <summary>
        /// When the UI restores another localizer, the default is True
        /// to close all previously restored objects before opening new ones.
        /// However, when editing a worksheet with a file that has already been opened,
        /// the workflow editor must set this value false in order to use a
        /// cached instance of the same Localizer instead of restoring a new one.
        /// </summary>
        bool ClearedPreviousWorkflow { get; set; }
    }

    /// <summary>
    /// Members take implicit values 0, 1 and 2; adding a member anywhere but the end renumbers the
    /// ones after it.
    /// </summary>
    public enum LoaderFiles
    { BRANDINFO, PRINTINFO, CONNECTIONS };

    #region UI specific interfaces (should abstract to platform level)

    /// <summary>
    /// Use these constants for an easy way to call 'New' for each window.
    /// They are instantiated in the mainwindow constructor to 'Fix' the circular reference issues.
    /// </summary>
    public interface IUI_Provider
    {
        IWorkflowStatusSplash NewWorkflowSplash();
        IUserFieldEditor NewUserFieldEditor();


        IMainUI MainWindow { get; }
        IHardwaresStatusUI HardwareUI { get; }
        IReportSourcesEditor NewReportSourcesEditor(ReportSourcesManager manager);
        ISourceSelector NewSourceSelector(Workflow parentWorkflow, IContextInfo[] selectedContexts, DataSourceMode selectMode);
        IReportImportWindow NewReportImportWindow();
        IPromptTitleConfirm NewPromptTitleConfirm();
        IWorkflowImageEditor NewWorkflowImageEditor(WorkflowBase workflowParent);
        IPassFailStatementEditor NewPassFailStetementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext);
        IDataExportTool NewDataExportTool(DataHistory history, CalAppContext context);
        IActionCreator NewActionCreator(CalAppContext appContext, string actionString);
        ILogicActionCreator NewLogicActionCreator();
        IAutoCalSetupWindow NewAutoCalSetupWindow(MasterAutoCalSetting settings);
        IProfileModeChangePrompt NewProfileModeChangePrompt();
        ILutRetargetWindow NewLutRetargetWindow(RetargetLUTSettings settings);

        /// <summary>
        /// Cursor here is the Windows Forms type, since System.Windows.Forms is the imported
        /// namespace that defines one.
        /// </summary>
        void SetApplicationCursor(Cursor cursor);
        Cursor GetApplcationCursor();
        /// <summary>
        /// Both out parameters must be assigned on every return, even when the result is false.
        /// </summary>
        bool GetDefaultImage(WorkflowImageTypes imageType, out byte[] imageData, out string name);
        /// <summary>
        /// A work around for winform's PictureBox.Image and bin. This fake "native image" is converted to byte[] without the issue of races between event and property thread.
        /// </summary>
        /// <param name="imageData"></param>
        /// <returns></returns>
        object ConvertToUI_Image(byte[] imageData);
        /// <summary>
        /// Images pass through here typed as object; only this provider knows the concrete type, so
        /// conversion both ways goes through it.
        /// </summary>
        object ConvertBitmapToNativeImage(System.Drawing.Bitmap image);
        byte[] ConvertUI_ImageToBytes (object nativeImage);
        bool ShutDownUI();
    }

    /// <summary>
    /// Normal is the first member, so a default WindowState is Normal.
    /// </summary>
    public enum WindowState { Normal, Minimized, Maximized };

    public enum WindowDisplayModes { Workflow, Report, CustomerDB };

    /// <summary>
    /// This is in support of the Visibility concepts, in IWorkflowComponent.
    /// It's used by the VisiblityProp, in case I want to remove the BookmarkResetLogicComponent.
    /// </summary>
    public interface IVisibilityWorkflowComponent : INotifyPropertyChanged
    {
        VisibilityBoolLogicProperty VisibilityProp { get; }
        bool HasVisibleChildren { get; }
    }

    public delegate void WorkflowChildSelectRequestEvent(object sender, WorkflowChildSelectRequestEventArgs e);
    public delegate void WorkflowElementSelctionChangedEvent(object sender, WorkflowElementSelctionChangedEventArgs e);

    public enum SidePanelType { PROPERTIES, SETTINGS, HELP }

    public interface IMainUI
    {
        IConfingPanel ConfigPanel { get; }
        SidePanelType RightPanelType { get; set; }
        void ShowMenuPanel (bool pin);
        void ShowPropertiesPanel (bool pin);
        void CloseLeftPanel();
        void CloseRightPanel();
    }

    public enum PreferencesPanelModes
    {
        WorkflowBasic,
        WorkflowAdvanced,
        AppColor,
        AppPref
    }

    public interface IConfingPanel
    {
        PreferencesPanelModes PanelMode { get; set; }

    }


    public interface ISourceSelector
    {
        DialogResult ShowDialog();
        Layout SelectedLayout { get; set; }
        DataHistory SelectedHistory { get; set; }
        /// <summary>
        /// Get-only, so the selection is changed by editing this collection in place; it cannot be
        /// swapped for another instance.
        /// </summary>
        ObservableCollection<ContextWithLocation> SelectedContexts { get; }
    }

    public interface IReportSourcesEditor
    {
        ReportSourcesManager SourcesManager { get; }
        DialogResult ShowDialog();
    }

    public interface IReportImportWindow
    {
        List<XML_Layout> Reports { get; set; }
        XML_Layout SelectedReport { get; set; }
        bool ImportReport { get; }
        DialogResult ShowDialog();
    }
    public interface IUserFieldSource
    {
        WorkflowUserFields UserFieldSource { get; }
    }

    public interface IUserFieldEditor
    {
        IUserFieldSource DataContext { get; set; }
        DialogResult ShowDialog();

    }

    public interface IDataExportLogic
    {
        void RestoreSettings(XML_DataExportSettings settings);
        DataGridProperty DataGridProp { get; }
    }

    public interface IDataExportTool
    {
        DialogResult ShowDialog();
        void SaveData(bool unattended, string expopt, string listruntypes, string listfields, List<string> fields);
        IDataExportLogic ExportLogic { get; }
    }

    /// <summary>
    /// Each workflow component is responsible for knowing how to serialize
    /// it's own state.
    /// </summary>
    public interface IWorklfowComponent_XML
    {
        string Title { get; set; }
        /// <summary>
        /// Properties is a settable list, so a saved component can replace its whole property set
        /// at once.
        /// </summary>
        List<ChildWindowSavedProperty> Properties { get; set; }
        HelpContent_ElementBase_XML Help { get; set; }
    }

    #region LogicComponents
    /// <summary>
    /// Extends IDisposable, so every component needs disposal by its holder, including each one
    /// returned by Copy.
    /// </summary>
    public interface ILogicComponent : INotifyPropertyChanged, IDisposable
    {
        bool IsTrue { get; }
        bool IsDefault { get; }
        /// <summary>
        /// Returns the same ChildWindowSavedProperty type that IWorklfowComponent_XML.Properties
        /// holds, so a statement can sit among component properties.
        /// </summary>
        ChildWindowSavedProperty GetSavedPropertyNode();
        void ReEval();
        ILogicComponent Copy();
    }

    /// <summary>
    /// And has value zero, so an unset LogicalOperators field means And.
    /// </summary>
    public enum LogicalOperators { And, Or }
    #endregion


    public interface IHasChartStyle
    {
        ChartStyleProperty ChartStyleProp { get; }
    }

    /// <summary>
    /// Key and Value are settable, but ValueType and IsReadOnly are get-only and fixed by the
    /// implementer.
    /// </summary>
    public interface IUserFields : INotifyPropertyChanged
    {
        string Key { get; set; }
        string Value { get; set; }
        DataFieldTypes ValueType { get; }
        bool IsReadOnly { get; }
    }

    /// <summary>
    /// Letter is value zero and therefore the default page size.
    /// </summary>
    public enum ReportPageSizes { Letter, Letter_Landscape, A4, A4_Landscape }

    #endregion
}
