using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The base UI_Provider abstract class.
    /// </summary>
    public abstract class UI_Provider
    {
        /// <summary>
        /// Singleton implemenation of the UI_Provider.
        /// </summary>
        public static IUI_Provider Provider { get; set; }

        /// <summary>
        /// UI item for displaying a workflow status
        /// </summary>
        /// <returns></returns>
        public static IWorkflowStatusSplash NewWorkflowSplash()
        {
            // Every member of this class forwards to Provider. Provider must be assigned before
            // any call, or the call throws NullReferenceException.
            return Provider.NewWorkflowSplash();
        }

        /// <summary>
        /// Editor item for altering any User Field.
        /// </summary>
        /// <returns></returns>
        public static IUserFieldEditor NewUserFieldEditor()
        {
            return Provider.NewUserFieldEditor();
        }

        /// <summary>
        /// Editor item for altering Report Sources.
        /// </summary>
        /// <returns></returns>
        public static IReportSourcesEditor NewReportSourcesEditor(ReportSourcesManager manager)
        {
            return Provider.NewReportSourcesEditor(manager);
        }

        /// <summary>
        /// Window item for Data selection:
        /// </summary>
        /// <param name="parentWorkflow"></param>
        /// <param name="selectMode"></param>
        /// <returns></returns>
        public static ISourceSelector NewSourceSelector(Workflow parentWorkflow, IContextInfo[]selectedContexts,DataSourceMode selectMode)
        {
          // selectedContexts is handed to the provider as given, with no copy or null check.
          return Provider.NewSourceSelector(parentWorkflow,selectedContexts,selectMode);       
        }

        /// <summary>
        /// Window item for importing old reports:
        /// </summary>
        /// <returns></returns>
        public static IReportImportWindow NewReportImportWindow()
        {
            return Provider.NewReportImportWindow();
        }

        /// <summary>
        /// Window item for Prompting for approval for entering data with different pattern and measurement parent:
        /// </summary>
        /// <returns></returns>
        public static IPromptTitleConfirm NewPromptTitleConfirm()
        {
            return Provider.NewPromptTitleConfirm();
        }

        /// <summary>
        /// Gets an instance of the image editor window for the workflow.
        /// </summary>
        /// <param name="workflowParent"></param>
        /// <returns></returns>
        public static IWorkflowImageEditor NewWorkflowImageEditor(WorkflowBase workflowParent)
        {
            // The provider decides what the editor does with workflowParent; nothing is checked
            // here.
            return Provider.NewWorkflowImageEditor(workflowParent);
        }

        /// <summary>
        /// Sets the cursor associated with CalMAN window
        /// <param name="cursor"></param>
        /// </summary>
        public static void SetApplicationCursor(Cursor cursor)
        {
            Provider.SetApplicationCursor(cursor);
        }

        /// <summary>
        /// Gets the cursor associated with CalMAN window
        /// <returns></returns>
        /// </summary>
        public static Cursor GetApplicationCursor()
        {
            // Forwards to GetApplcationCursor, spelled as the interface declares it.
            return Provider.GetApplcationCursor();
        }
        /// <summary>
        /// Instances a new PassFail() Editor
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        public static IPassFailStatementEditor NewPassFailStetementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext)
        {
            // The method name keeps the interface's spelling, NewPassFailStetementEditor.
            return Provider.NewPassFailStetementEditor(statement, statementContext);
        }

        /// <summary>
        /// Returns the default image of a particular type.
        /// </summary>
        /// <param name="imageType"></param>
        /// <param name="imageData"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool GetDefaultImage(WorkflowImageTypes imageType, out byte[] imageData,out string name)
        {
            // Both out values and the result are exactly what the provider returns; nothing is
            // defaulted here.
            return Provider.GetDefaultImage(imageType, out imageData, out name);
        }
        /// <summary>
        /// Instances a new "Export Data" window.
        /// </summary>
        /// <param name="history"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static IDataExportTool NewDataExportTool(DataHistory history, CalAppContext context)
        {
            return Provider.NewDataExportTool(history, context);
        }

        /// <summary>
        /// currentString is passed through unchanged to the provider.
        /// </summary>
        public static IActionCreator NewActionCreator(CalAppContext context,string currentString)
        {
            return Provider.NewActionCreator(context,currentString);
        }

        public static ILogicActionCreator NewLogicActionCreator()
        {
            return Provider.NewLogicActionCreator();
        }

        public static IProfileModeChangePrompt NewProfileModeChangePrompt()
        {
            return Provider.NewProfileModeChangePrompt();
        }

        /// <summary>
        /// The settings object is passed by reference, so the window works on the caller's
        /// instance.
        /// </summary>
        public static IAutoCalSetupWindow NewAutoCalSetupWindow(MasterAutoCalSetting settings)
        {
            return Provider.NewAutoCalSetupWindow(settings);
        }

        /// <summary>
        /// The settings object is passed by reference, so the window works on the caller's
        /// instance.
        /// </summary>
        public static ILutRetargetWindow NewLutRetargetWindow(RetargetLUTSettings settings)
        {
            return Provider.NewLutRetargetWindow(settings);
        }
        /// <summary>
        /// Gets a pointer to the defined "Main UI" item
        /// </summary>
        public static IMainUI MainWindow
        {
            // Read from Provider on every access, so replacing Provider changes what this returns.
            get
            {
                return Provider.MainWindow;
            }
        }

        /// <summary>
        /// Gets a pointer to the defined "Hardware Status UI" item.
        /// </summary>
        public static IHardwaresStatusUI HardwareUI
        {
            get
            {
                return Provider.HardwareUI;
            }
        }
        /// <summary>
        /// Creates a new UI_Image* from the given image data.
        /// </summary>
        /// <param name="imageData"></param>
        /// <returns></returns>
        public static object ConvertToUI_Image(byte[] imageData)
        {
            // The result is typed as object; its concrete type is whatever the provider produces.
            return Provider.ConvertToUI_Image(imageData);
        }
        /// <summary>
        /// Converts a .NET Win UI Image to a UI_Image* object
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static object ConvertBitmapToNativeImage(System.Drawing.Bitmap image)
        {
            // The bitmap is handed to the provider as is; this class does no conversion itself.
            return Provider.ConvertBitmapToNativeImage(image);
        }

        /// <summary>
        /// Converts a UI_Image* object to a raw byte[] array.
        /// </summary>
        /// <returns></returns>
        public static byte[] ConvertUI_ImageToBytes(object nativeImage)
        {
            // Expects an object from the same provider, such as one returned by ConvertToUI_Image.
            return Provider.ConvertUI_ImageToBytes(nativeImage);
        }
        /// <summary>
        /// Shuts down the UI
        /// </summary>
        public static bool ShutDownUI()
        {
            // The provider's result is returned as is.
            return Provider.ShutDownUI();
        }
    }
}
