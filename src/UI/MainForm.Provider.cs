using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The main window as the program's IUI_Provider: the dialogs, the application cursor and the image conversions
    // (the shell's native image is a System.Drawing.Image).
    public partial class MainForm
    {
        #region IUI_Provider
        IMainUI IUI_Provider.MainWindow { get { return this; } }

        public IHardwaresStatusUI HardwareUI { get { return this; } }

        public IWorkflowStatusSplash NewWorkflowSplash() { return new WorkflowStatusSplash(); }

        public IUserFieldEditor NewUserFieldEditor() { return new UserFieldEditor(); }

        public IReportSourcesEditor NewReportSourcesEditor(ReportSourcesManager manager) { return new ReportSourcesEditor(manager); }

        public ISourceSelector NewSourceSelector(Workflow parentWorkflow, IContextInfo[] selectedContexts, DataSourceMode selectMode)
        {
            return new SourceSelector(parentWorkflow, selectedContexts, selectMode);
        }

        public IReportImportWindow NewReportImportWindow() { return new ReportImportWindow(); }

        public IPromptTitleConfirm NewPromptTitleConfirm() { return new PromptTitleConfirm(); }

        public IWorkflowImageEditor NewWorkflowImageEditor(WorkflowBase workflowParent) { return new WorkflowImageEditor(workflowParent); }

        public IPassFailStatementEditor NewPassFailStetementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext)
        {
            return new PassFailStatementEditor(statement, statementContext);
        }

        public IDataExportTool NewDataExportTool(DataHistory history, CalAppContext context) { return new DataExportTool(history, context); }

        public IActionCreator NewActionCreator(CalAppContext appContext, string actionString) { return new ActionCreator(appContext, actionString); }

        public ILogicActionCreator NewLogicActionCreator() { return new LogicActionCreator(); }

        public IAutoCalSetupWindow NewAutoCalSetupWindow(MasterAutoCalSetting settings) { return new AutoCalSetupWindow(settings); }

        public IProfileModeChangePrompt NewProfileModeChangePrompt() { return new ProfileModeChangePrompt(); }

        public ILutRetargetWindow NewLutRetargetWindow(RetargetLUTSettings settings) { return new LutRetargetWindow(settings); }
        #endregion

        #region Cursor
        public void SetApplicationCursor(Cursor cursor)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetApplicationCursor(cursor)));
                return;
            }
            Cursor = cursor ?? Cursors.Default;
            System.Windows.Forms.Cursor.Current = Cursor;
        }

        public Cursor GetApplcationCursor()
        {
            return Cursor;
        }
        #endregion

        #region Images
        // The folder of the program's default images (<TYPE>.png).
        public static string DefaultImageFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images"); }
        }

        // The default image of a type from the images folder; a blank placeholder where the file is missing.
        public bool GetDefaultImage(WorkflowImageTypes imageType, out byte[] imageData, out string name)
        {
            name = imageType + ".png";
            imageData = null;
            if (imageType == WorkflowImageTypes.USER_DEFINED)
            {
                return false;
            }
            string path = Path.Combine(DefaultImageFolder, name);
            if (File.Exists(path))
            {
                imageData = File.ReadAllBytes(path);
                return true;
            }
            using (var blank = new Bitmap(64, 64, PixelFormat.Format32bppArgb))
            {
                imageData = ConvertUI_ImageToBytes(blank);
            }
            return true;
        }

        public object ConvertToUI_Image(byte[] imageData)
        {
            return ToImage(imageData);
        }

        // Decodes image bytes into an image that owns its pixels (null for no data or data that is not an image).
        public static Image ToImage(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return null;
            }
            try
            {
                using (var stream = new MemoryStream(imageData))
                using (Image decoded = Image.FromStream(stream))
                {
                    return new Bitmap(decoded);
                }
            }
            catch (ArgumentException exc)
            {
                AppLogger.WriteExceptionMessage(exc);
                return null;
            }
        }

        public object ConvertBitmapToNativeImage(Bitmap image)
        {
            return image == null ? null : new Bitmap(image);
        }

        public byte[] ConvertUI_ImageToBytes(object nativeImage)
        {
            if (nativeImage is byte[] bytes)
            {
                return bytes;
            }
            var image = nativeImage as Image;
            if (image == null)
            {
                return null;
            }
            using (var stream = new MemoryStream())
            {
                lock (image)
                {
                    image.Save(stream, ImageFormat.Png);
                }
                return stream.ToArray();
            }
        }
        #endregion
    }
}
