/*
 * Runs named workflow commands against the current application context. ExecuteWorkflowCommand
 * turns the command text into a WorkflowActions value, drops anything it does not recognize, and
 * hands DoEexecuteAction to CalUISync. DoEexecuteAction is one large switch: it checks the count
 * and content of the action's Parameters and RawParameters, then changes layouts, calibration
 * saves, reports, images, user fields, CCD data or small files on disk. Path parameters pass
 * through ExpandEnvironmentVariables or GetFullFilePath, which replace the application's %TOKEN%
 * names with configured folders before operating system variables are expanded. Short links are
 * fetched on one shared BackgroundWorker and written into a user field when it completes, while
 * SAVE_SETUP_CONFIG_TEMP, SET_USERFIELDS_CSV and DELETE_SETUP_CONFIG_TEMP share a tab-separated
 * file in the temp folder.
 */
using Cal.CalIO;
using Cal.CalDB;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CalAppPlatform;
using Cal.CalTesting.Gen2;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Every member is static, so the shared short-link worker and the other static fields are the
    /// only state kept from one call to the next.
    /// </summary>
    public class WorkflowActionAgent : ActionBase
    {
        private static bool stop;

        /// <summary>
        /// Entry point for a workflow action. If the command name does not parse into
        /// WorkflowActions, the call returns with no effect and no message. The app context is read
        /// here, before the lambda is built, and passed on, so DoEexecuteAction uses the context
        /// that was current when the action was issued.
        /// </summary>
        public static void ExecuteWorkflowCommand(IAppAction action)
        {
            if (!AppUtility.EnumTryParse(action.Command, out WorkflowActions workflowAction))
            {
                return;
            }

            var theAppContext = action.CurrentAppContext;
            // All of the real work runs inside the delegate given to
            // CalUISync.Instance.DoSendSync_; the lambda ignores its own argument.
            CalUISync.Instance.DoSendSync_((a) =>
            {
                DoEexecuteAction(action, workflowAction, theAppContext);
            });
        }

        /// <summary>
        /// Name of the setup file kept in the system temp folder. SAVE_SETUP_CONFIG_TEMP writes it,
        /// DELETE_SETUP_CONFIG_TEMP removes it, and SET_USERFIELDS_CSV reads it when given this
        /// name or Setup_temp_config.
        /// </summary>
        private static string Setup_temp_config_file_name = "SETUP_TEMP_CONFIG.txt";
        /// <summary>
        /// Keyword a SET_USERFIELDS_CSV caller may give instead of a file name to select the temp
        /// setup file. It is compared with the upper-cased parameter, so any casing matches.
        /// </summary>
        private static string Setup_temp_config = "SETUP_TEMP_CONFIG";
        private static string Setup_All = "ALL";

        /// <summary>
        /// Carries out one parsed action. Cases that navigate only set targetLayout, which is
        /// selected after the switch; every other case acts directly and leaves targetLayout null.
        /// Bad parameters are handled case by case: most cases quietly ignore a wrong parameter
        /// count, while the file and report cases catch exceptions and then show or log them.
        /// </summary>
        private static void DoEexecuteAction(IAppAction action, WorkflowActions workflowAction, CalAppContext theAppContext)
        {
            // This is read before the switch for every action, so a workflow with a selected
            // category and layout must exist even for commands that never use it. Only the
            // history-tab cases use the value.
            Layout selectedLayout = action.CurrentAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout;
            LayoutReportBase targetLayout = null;
            switch (workflowAction)
            {
                case WorkflowActions.PREVIOUS:
                    // The previous and next layouts come from the workflow, relative to the
                    // current selection. If the workflow returns null, nothing is selected after
                    // the switch.
                    targetLayout = theAppContext.CurrentWorkflow.GetPreviousLayout(
                        theAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout);
                    break;
                case WorkflowActions.NEXT:
                    targetLayout = theAppContext.CurrentWorkflow.GetNextLayout(
                        theAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout);
                    break;
                case WorkflowActions.NextTab:
                    // Tab moves go through SetHistoryTab, which ignores a null result. When there
                    // is no further history page, the current tab stays selected.
                    SetHistoryTab(selectedLayout, selectedLayout.GetNextDataHistory());
                    break;
                case WorkflowActions.PreviousTab:
                    SetHistoryTab(selectedLayout, selectedLayout.GetPreviousDataHistory());
                    break;
                case WorkflowActions.NAMED:
                    // NAMED needs exactly two raw parameters, which are passed in order to
                    // FindNamedLayout. With any other count the action does nothing.
                    if (action.RawParameters.Length == 2)
                    {
                        targetLayout = theAppContext.CurrentWorkflow.FindNamedLayout(action.RawParameters[0], action.RawParameters[1]);
                    }
                    break;
                case WorkflowActions.LOAD:                    
                    if (action.RawParameters.Length != 0)
                    {
                        // The first raw parameter is taken relative to the workflow folder.
                        // Path.Combine returns it unchanged if it is already a rooted path.
                        var newWF = Path.Combine(theAppContext.WFLoadSave.WorkflowPath, action.RawParameters[0]);
                        theAppContext.LoadWorkFlowFromFile(newWF);
                    }
                    break;
                case WorkflowActions.Load_Report:
                    if (action.RawParameters.Length != 0)
                    {
                        var newR = Path.Combine(theAppContext.WFLoadSave.ReportPath, action.RawParameters[0]);

                        var myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        var arg2 = action.RawParameters[0];
                        // The parameter is lowercased before the check, so the documents prefix is
                        // recognized in any casing. The rest of the path keeps the lowercased
                        // text.
                        arg2 = arg2.ToLower();
                        if (arg2.Contains("documents"))
                        {
                            // Example: "%Documents%\r.rpt" is lowercased to "%documents%\r.rpt",
                            // the prefix is removed to leave "r.rpt", and the special documents
                            // path is put in front by plain string concatenation, not
                            // Path.Combine. A name such as "mydocuments.rpt" also takes this
                            // branch; it has no prefix to remove, so it becomes the special path
                            // followed by "mydocuments.rpt".
                            var specPath = Bootstrapper.GetSpecialPath(CalMAN_Directories.DOCUMENTS);
                            var path = arg2.Replace(@"%documents%\", string.Empty);
                            newR = specPath + path;
                        }
                        theAppContext.LoadReportFromFile(newR);
                    }
                    break;
                case WorkflowActions.SAVE_DATA:
                    if (action.Parameters.Length == 0)
                    {
                        // Both context flags are set before ShowSaveCalibration is called. With no
                        // parameters, the folder location is empty.
                        theAppContext.FolderLocation = string.Empty;
                        theAppContext.IsSaveDataAction = true;
                        theAppContext.ShowSaveCalibration();
                    }
                    else if (action.Parameters.Length == 3)
                    {
                        string name = string.Empty;
                        string path = string.Empty;
                        bool prompt = false;

                        name = action.Parameters[0];
                        path = action.Parameters[1];
                        // Prompting is turned on only when the third raw parameter reads "true" in
                        // any casing. Every other value, "yes" or "1" included, means no prompt.
                        if (action.RawParameters[2].ToLower() == "true")
                        {
                            prompt = true;
                        }
                        else
                        {
                            prompt = false;
                        }

                        // Store Current.
                        string oldName = theAppContext.ActiveCalibrationSession.Name;
                        // The session name is swapped in only for the ShowSaveCalibration call and
                        // put back afterwards. FolderLocation, Prompt and IsSaveDataAction keep
                        // the values set here.
                        theAppContext.ActiveCalibrationSession.Name = name;
                        theAppContext.FolderLocation = path;
                        theAppContext.Prompt = prompt;
                        theAppContext.IsSaveDataAction = true;
                        theAppContext.ShowSaveCalibration();

                        theAppContext.ActiveCalibrationSession.Name = oldName;
                        // The cursor goes back to the default once the save dialog returns.
                        UI_Provider.SetApplicationCursor(Cursors.Default);
                    }
                    break;
                case WorkflowActions.SAVE_DATA_NOPROMPT:
                    if (action.Parameters.Length == 0)
                    {
                        // With no parameters the active calibration is saved under its existing
                        // name and folder, with the same false argument as the two-parameter form.
                        theAppContext.SaveActiveCal(false);
                    }
                    else if (action.Parameters.Length == 2)
                    {
                        // The name is made safe for use as a file name. The path gets application
                        // tokens and OS variables expanded, so "%CUST_REPORTS%\Run" becomes the
                        // custom reports folder followed by \Run.
                        string name = ReplaceInvalidFileNameChars(action.Parameters[0]);
                        string path = ExpandEnvironmentVariables(action.Parameters[1], action.CurrentAppContext.ConfigManager);

                        // Store Current.
                        string oldName = theAppContext.ActiveCalibrationSession.Name;
                        // Unlike SAVE_DATA, all three values are saved here and restored below.
                        // Once the save returns, the session's name, folder and prompt setting are
                        // as they were before.
                        string oldPath = theAppContext.FolderLocation;
                        bool oldPrompt = theAppContext.Prompt;
                        theAppContext.ActiveCalibrationSession.Name = name;
                        theAppContext.FolderLocation = path;
                        theAppContext.Prompt = false;
                        theAppContext.SaveActiveCal(false);

                        theAppContext.ActiveCalibrationSession.Name = oldName;
                        theAppContext.FolderLocation = oldPath;
                        theAppContext.Prompt = oldPrompt;
                    }
                    break;
                case WorkflowActions.SAVE_DATA_OVERWRITE_NOPROMPT:
                    // If it's Uninitialized AKA perfomed Clear Data, then perform save data mode.
                    if (!theAppContext.IsSessionStarted)
                    {
                        theAppContext.ShowSaveCalibration();
                    }
                    else
                    {
                        // Once a session has started, the active calibration is saved with true,
                        // which is the only difference from SAVE_DATA_NOPROMPT's call.
                        theAppContext.SaveActiveCal(true);
                    }
                    break;
                case WorkflowActions.CLEAR_DATA:
                    // Data is cleared only when the workflow reports unsaved changes. Clearing
                    // also drops the session's calibration file path, so a one-parameter
                    // UPLOAD_BINARY afterwards has no file to send.
                    if (theAppContext.CurrentWorkflow.IsDataDirty)
                    {
                        theAppContext.CurrentWorkflow.ClearData();
                        theAppContext.ActiveCalibrationSession.CalibrationFileNameFullPath = null;
                    }
                    break;
                case WorkflowActions.GENERATE_REPORT:
                    theAppContext.CurrentWorkflow.ReportsManager.ImportData();
                    break;
                case WorkflowActions.REQUEST_SHORT_LINK:
                    {
                        string longLink = string.Empty;
                        string resultsUserField = string.Empty;

                        // Input is valid only with exactly two non-blank parameters: the long URL
                        // and the name of the user field that receives the result.
                        bool isValidInput = true;
                        if (action.Parameters.Length == 2)
                        {
                            longLink = action.Parameters[0];
                            resultsUserField = action.Parameters[1];

                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(longLink);
                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(resultsUserField);
                        }
                        else
                        {
                            isValidInput = false;
                        }

                        // TrySetField empties the result field first. The request starts only when
                        // that call returns true, so a field name the user field source rejects
                        // stops the action before any network work.
                        if (isValidInput && action.CurrentAppContext.CurrentWorkflow.UserFieldSource.TrySetField(resultsUserField,
                            string.Empty))
                        {
                            // This returns at once; the short link arrives later through
                            // RequestShortLinkCompleted.
                            RequestShortLinkAsync(action.CurrentAppContext,
                                longLink, resultsUserField);
                        }
                    }
                    break;
                case WorkflowActions.GENERATE_QR_CODE:
                    {
                        string qrText = string.Empty;
                        // With 3 parameters the action takes the text, the pixels per module and
                        // the output image name. With 6 it adds, before the output name, a logo
                        // image name, the logo width and its border width. Pixels per module and
                        // logo width must be positive; the border may be zero.
                        int pixelsPerModule = 0;
                        Bitmap logoImage = null;
                        int logoImageWidth = 0;
                        int logoImageBorderWidth = 0;
                        string outputImageName = string.Empty;

                        WorkflowImage logoWorkflowImage = null;

                        bool isValidInput = true;
                        if (action.Parameters.Length == 3)
                        {
                            qrText = action.Parameters[0];
                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(qrText);

                            isValidInput = isValidInput && int.TryParse(action.Parameters[1], out pixelsPerModule);
                            isValidInput = isValidInput && pixelsPerModule > 0;

                            outputImageName = action.Parameters[2];
                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(outputImageName);
                        }
                        else if (action.Parameters.Length == 6)
                        {
                            qrText = action.Parameters[0];
                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(qrText);

                            isValidInput = isValidInput && int.TryParse(action.Parameters[1], out pixelsPerModule);
                            isValidInput = isValidInput && pixelsPerModule > 0;

                            // The logo is looked up by exact name among workflow-level images
                            // only, and the first match wins.
                            logoWorkflowImage = theAppContext.CurrentWorkflow.WorkflowImages.FirstOrDefault(
                                (img) => { return img.Name == action.Parameters[2]; });
                            isValidInput = isValidInput && logoWorkflowImage != null;

                            isValidInput = isValidInput && int.TryParse(action.Parameters[3], out logoImageWidth);
                            isValidInput = isValidInput && logoImageWidth > 0;

                            isValidInput = isValidInput && int.TryParse(action.Parameters[4], out logoImageBorderWidth);
                            isValidInput = isValidInput && logoImageBorderWidth >= 0;

                            outputImageName = action.Parameters[5];
                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(outputImageName);
                        }
                        else
                        {
                            isValidInput = false;
                        }

                        if (isValidInput)
                        {
                            if (logoWorkflowImage != null)
                            {
                                // The logo's stored bytes are decoded into a GDI+ Bitmap. A null
                                // result leaves the switch through break, with no image generated.
                                logoImage = CreateBitmapFromWorkflowImage(logoWorkflowImage);
                                if (logoImage == null)
                                {
                                    break;
                                }
                            }

                            Image qrCodeImage = null;
                            // If the generator fails, the error is logged and qrCodeImage stays
                            // null, so neither image list is touched.
                            try
                            {
                                qrCodeImage = CalmanQRCodeGenerator.GenerateQRCodeImage(qrText,
                                    pixelsPerModule, logoImage, logoImageWidth, logoImageBorderWidth);
                            }
                            catch (Exception exc)
                            {                                
                                AppLogger.WriteExceptionMessage(exc);
                            }

                            if (logoImage != null)
                            {
                                // The logo bitmap is disposed whether or not generation succeeded.
                                logoImage.Dispose();
                            }

                            // Add or update image in Workflow and Report levels.
                            if (qrCodeImage != null)
                            {
                                // The same generated image goes to both the workflow and the
                                // current report image lists. Whichever levels already held the
                                // name, the image ends up present in both.
                                var imageLevels = new ObservableCollection<WorkflowImage>[] { theAppContext.CurrentWorkflow.WorkflowImages,
                                    theAppContext.CurrentReport.WorkflowImages};

                                foreach (var images in imageLevels)
                                {
                                    var outputImage = images.FirstOrDefault((img) => { return img.Name == outputImageName; });
                                    if (outputImage != null)
                                    {
                                        // An existing image with the output name is updated in
                                        // place. Otherwise a new image with a fresh GUID id is
                                        // inserted at position 0.
                                        outputImage.SetCurrentImage(qrCodeImage);
                                    }
                                    else
                                    {
                                        var newImage = new WorkflowImage(Guid.NewGuid().ToString()) { Name = outputImageName };
                                        newImage.SetCurrentImage(qrCodeImage);
                                        images.Insert(0, newImage);
                                    }
                                }

                                // The image is disposed only after both lists have received it
                                // through SetCurrentImage.
                                qrCodeImage.Dispose();
                            }
                        }
                    }
                    break;
                case WorkflowActions.SAVE_WORKFLOW_IMAGE_AS_FILE:
                    {
                        string imageName = string.Empty;
                        string imageType = string.Empty;
                        string savePath = string.Empty;
                        string fileName = string.Empty;

                        bool isValidInput = true;
                        WorkflowImage img = null;
                        Preferences.SaveImageTypeOptions saveOption = Preferences.SaveImageTypeOptions.IMAGE_TYPE_PNG;
                        // Needs exactly four parameters: the image name, the image type category
                        // text, the destination folder (tokens expanded) and the file name without
                        // extension. The extension comes from the chosen encoder.
                        if (action.Parameters.Length == 4)
                        {
                            imageName = action.Parameters[0];
                            imageType = action.Parameters[1];
                            savePath = ExpandEnvironmentVariables(action.Parameters[2], action.CurrentAppContext.ConfigManager);
                            fileName = action.Parameters[3];

                            // The image is looked up at workflow level first, then at report
                            // level. The type text is matched against the Category attributes of
                            // the save option enum.
                            img = GetWorkflowImage(theAppContext, imageName);
                            var isValidImageTypeOption = ParseSaveImageTypeOption(ref saveOption, imageType);

                            isValidInput = isValidInput && img != null;
                            // Both sides of &= are evaluated, but isValidImageTypeOption was
                            // already computed above, so this acts as a plain logical and.
                            isValidInput &= isValidImageTypeOption;
                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(savePath);
                            isValidInput = isValidInput && !string.IsNullOrWhiteSpace(fileName);
                        }
                        else
                        {
                            isValidInput = false;
                        }

                        if (isValidInput)
                        {
                            SaveWorkflowImageAsFile(img, saveOption, savePath, fileName);
                        }
                    }
                    break;
                case WorkflowActions.EXPORT_REPORT:
                    // The type defaults to Print when there is no raw parameter, or when the first
                    // one is not the exact, case-sensitive name of a ReportRequestType member.
                    ReportRequestType type = ReportRequestType.Print;
                    if (action.RawParameters.Length != 0 && 
                        Enum.IsDefined(typeof(ReportRequestType), action.RawParameters[0]))
                    {
                        type = (ReportRequestType)Enum.Parse(typeof(ReportRequestType), action.RawParameters[0]);
                    }
                    theAppContext.MakeReportRequest(type);
                    break;
                case WorkflowActions.SetCCDDataHeader:
                    {
                        if (action.Parameters.Length == 2)
                        {
                            int numTableEntries;
                            // The header is set only when the second parameter parses as an
                            // integer. The first parameter is the header text.
                            if (int.TryParse(action.Parameters[1], out numTableEntries))
                            {
                                string headerText = action.Parameters[0];
                                action.CurrentAppContext.CalibratedControlsData.SetCCDDataHeader(headerText, numTableEntries);
                            }
                        }
                    }
                    break;
                case WorkflowActions.GetCCDDataGUID:
                    if (action.Parameters.Length == 1)
                    {
                        ////udf_name is $USER.Field (no brackets)
                        var userFieldName = action.Parameters[0];
                        // User fields are matched by Key with exact, case-sensitive equality. An
                        // unknown name changes nothing.
                        var userField = action.CurrentAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault((v) => { return v.Key == userFieldName; });

                        if (userField != null)
                        {
                            var guidVal = action.CurrentAppContext.CalibratedControlsData.GetCCDDataGUID();
                            // sets the user field value to the new CCD GUID
                            userField.Value = guidVal;
                        }
                    }
                    break;
                case WorkflowActions.GetCCDDataDisplayID:
                    if (action.Parameters.Length == 1)
                    {
                        ////udf_name is $USER.Field (no brackets)
                        var userFieldName = action.Parameters[0];
                        var userField = action.CurrentAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault((v) => { return v.Key == userFieldName; });

                        if (userField != null)
                        {
                            // The display id is stored in the user field as its ToString text.
                            var displayID = action.CurrentAppContext.CalibratedControlsData.GetCCDDataDisplayID();
                            // sets the user field value to the new CCD Display ID
                            userField.Value = displayID.ToString();
                        }
                    }
                    break;
                case WorkflowActions.PopulateCCDModeData:
                    if (action.Parameters.Length == 2)
                    {
                        // DDC data is reset as soon as two parameters are present, before the mode
                        // is parsed. A non-numeric mode therefore still leaves the display
                        // response reset.
                        action.IO_Context.DisplayResponse.ReinitDDC_Data();
                        int mode;
                        if (int.TryParse(action.Parameters[0], out mode))
                        {
                            ////udf_name is $USER.Field (no brackets)
                            var keyText = action.Parameters[1];

                            action.CurrentAppContext.CalibratedControlsData.PopulateCCDModeData(
                                action.IO_Context.DisplayResponse, action.IO_Context.Options, mode, keyText);
                        }
                    }
                    break;
                case WorkflowActions.ReinitDDC_Data:
                    {
                        action.IO_Context.DisplayResponse.ReinitDDC_Data();
                    }
                    break;
                case WorkflowActions.ClearCCDData:
                    if (action.Parameters.Length == 0)
                    {
                        // With no parameters, -1 is passed to ClearCCDData. A single integer
                        // parameter names the table index; any other input does nothing.
                        action.CurrentAppContext.CalibratedControlsData.ClearCCDData(-1);
                    }
                    else
                    {
                        int tableIdx;
                        if (action.Parameters.Length == 1 && int.TryParse(action.Parameters[0], out tableIdx))
                        {
                            action.CurrentAppContext.CalibratedControlsData.ClearCCDData(tableIdx);
                        }
                    }
                    break;
                case WorkflowActions.SaveCCDData:
                    if (action.Parameters.Length == 1)
                    {
                        ////Description: ActionName("SAVE_CCD_DATA"), ActionParameters(filePath: Report File Path and Name)
                        ////BaseWorkflow Action Examples: ActionParam = "%DOCUMENTS%\CalMAN_CCD.json" || "MyReport.rpt"

                        try
                        {
                            // GetFullFilePath expands tokens, places relative names in the custom
                            // reports folder and appends .json when it is missing. Failures from
                            // building the path or saving are shown in an error box with the
                            // exception's message.
                            string savePath = GetFullFilePath(action, action.Parameters[0], ".json");
                            action.CurrentAppContext.CalibratedControlsData.SaveCCDData(savePath);
                        }
                        catch (Exception exc)
                        {
                            string message = exc.Message; // Localized
                            string title = "Error Saving CCD Data";
                            action.CurrentAppContext.UIProvider.UI_UserInteraction.GetUserResponse(message, title,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    break;
                case WorkflowActions.LoadCCDData:
                    if (action.Parameters.Length == 1)
                    {
                        ////Description: ActionName("LOAD_CCD_DATA"), ActionParameters(filePath: Report File Path and Name)
                        ////BaseWorkflow Action Examples: ActionParam = "%DOCUMENTS%\CalMAN_CCD.json" || "MyReport.rpt"

                        try
                        {
                            // The path rules are the same as in SaveCCDData, so a file saved with
                            // a given parameter is found again with that same parameter.
                            string loadPath = GetFullFilePath(action, action.Parameters[0], ".json");
                            action.CurrentAppContext.CalibratedControlsData.LoadCCDData(loadPath);
                        }
                        catch (Exception exc)
                        {
                            string message = exc.Message; // Localized
                            string title = "Error Loading CCD Data";
                            action.CurrentAppContext.UIProvider.UI_UserInteraction.GetUserResponse(message, title,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    break;
                case WorkflowActions.EXPORT_PRESET_REPORT:
                    try
                    {
                        ReportRequestType type1 = ReportRequestType.Print;
                        string fileName = string.Empty;
                        string filePath = string.Empty;
                        bool overwrite = false;
                        // When the first raw parameter is not a report type name, the request
                        // still goes out: as Print, with an empty file name and path and overwrite
                        // off.
                        if (action.RawParameters.Length != 0 &&
                            Enum.IsDefined(typeof(ReportRequestType), action.RawParameters[0]))
                        {
                            type1 = (ReportRequestType)Enum.Parse(typeof(ReportRequestType), action.RawParameters[0]);
                            // Parameters are: report type, folder (tokens and OS variables
                            // expanded), file name, and an overwrite flag that is true only for
                            // "true" in any casing.
                            filePath = ExpandEnvironmentVariables(action.Parameters[1], action.CurrentAppContext.ConfigManager);

                            fileName = ReplaceInvalidFileNameChars(action.Parameters[2]);
                            // The extension check ignores case: "Run.PDF" is kept as is, "Run"
                            // becomes "Run.pdf" and "Run.txt" becomes "Run.txt.pdf".
                            if (string.Compare(Path.GetExtension(fileName), ".pdf", true) != 0)
                            {
                                fileName += ".pdf";
                            }

                            if (action.RawParameters[3].ToLower() == "true")
                            {
                                overwrite = true;
                            }
                            else
                            {
                                overwrite = false;
                            }
                        }
                        theAppContext.MakeReportRequest(type1, fileName, overwrite, filePath);
                    }
                    catch (Exception exc)
                    {                        
                        AppLogger.WriteExceptionMessage(exc);
                        action.CurrentAppContext.UIProvider.UI_UserInteraction.ShowUserMessage(action.CurrentAppContext.Localizer.LOC("ERROR_EXPORT_PRESET_REPORT").Replace("{0}", exc.Message),
                        "", MessageBoxIcon.Error);
                    }
                    break;
                case WorkflowActions.EXPORT_SKY_CDF:
                    SkyExportAction.DoExport(theAppContext);
                    break;
                case WorkflowActions.EXPORT_JSON:
                    {
                    string path = null;
                    // Without parameters, a null path is passed to ExportJSON. A given path gets
                    // only OS variable expansion, not the application %TOKEN% names. A relative
                    // path is placed in the custom reports folder, and .json is appended unless
                    // the extension is already .json in any casing.
                    if (action.Parameters.Length != 0)
                    {
                        path = action.Parameters[0];
                        path = Environment.ExpandEnvironmentVariables(path);
                        if (!Path.IsPathRooted(path))
                        {
                            path = Path.Combine(theAppContext.ConfigManager.UsersFileInfo.CustReportsDirPath, path);
                        }
                        if (Path.GetExtension(path).ToLower() != ".json")
                        {
                            path += ".json";
                        }
                    }
                    theAppContext.ExportJSON(path);                    
                    }
                    break;
                case WorkflowActions.EXPORT_LOCALIZATION:
                    {
                        // Localization strings are refreshed before LXML is written, so the file
                        // reflects the current workflow. Without a parameter, the output goes to a
                        // fixed relative file name.
                        action.CurrentAppContext.CurrentWorkflow.UpdateLocalizationStrings();
                        string outputFilePath = "CalMAN_Export_Localization.xml";
                        if (action.Parameters.Length != 0)
                        {
                            outputFilePath = action.Parameters[0];
                        }
                        CalXML_Writer.WriteXMLString(outputFilePath, theAppContext?.CurrentWorkflow?.LXML);
                    }
                    break;
                case WorkflowActions.NEXT_WORKSTATION_DISPLAY:
                    {
                        var ws = theAppContext.ActiveCalibrationSession.Workstation;
                        var currentDisplay = ws.SelectedDisplay;
                        // Moves forward by one display and stops at the last. With three displays,
                        // index 1 moves to 2 and index 2 stays. If the selected display is not in
                        // the list, IndexOf gives -1, which moves the selection to the first
                        // display.
                        var index = ws.Displays.IndexOf(currentDisplay);
                        if (index < (ws.Displays.Count - 1))
                        {
                            index++;
                            ws.SelectedDisplay = ws.Displays[index];
                            // The session's display is kept in step with the workstation's
                            // selection.
                            theAppContext.ActiveCalibrationSession.Display = ws.SelectedDisplay;
                        }
                    }
                    break;
                case WorkflowActions.GET_LAYOUT_HELP:
                    {
                        // The current layout is made the active element first; the help request
                        // itself passes no element.
                        theAppContext.ActiveElement = theAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout;
                        theAppContext.MakeChildWindowRequest(null, ChildWindowRequestType.HelpRequest);
                    }
                    break;
                case WorkflowActions.TOGGLE_DESIGN_MODE:
                    {
                        // The new setting is the inverse of the last requested setting, as read
                        // from DesignMode.IsRequested.
                        var newSetting = !theAppContext.DesignMode.IsRequested;
                        theAppContext.HandleUserRequestedDesignMode(newSetting);
                    }
                    break;
                case WorkflowActions.TOGGLE_SHOW_GRID:
                    theAppContext.CurrentAppSettings.UI_Preferences.ShowGrid = !theAppContext.CurrentAppSettings.UI_Preferences.ShowGrid;
                    break;
                case WorkflowActions.SetUserField:
                    // The field's value is replaced outright, unlike AppendUserField. A field name
                    // that matches no key is ignored.
                    if (action.RawParameters.Length == 2)
                    {
                        //udf_name is $USER.Field (no brackets)
                        var udf_name = action.Parameters[0];
                        var userField = theAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault((v) => { return v.Key == udf_name; });

                        if (userField != null)
                        {
                            var valueToAppend = action.Parameters[1];
                            userField.Value = valueToAppend;
                        } 
                    }
                    break;
                case WorkflowActions.CheckUserFieldAsFileName:
                    if (action.RawParameters.Length == 1)
                    {
                        //udf_name is $USER.Field (no brackets)
                        var udf_name = action.Parameters[0];
                        var userField = theAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault((v) => { return v.Key == udf_name; });
                        if(userField != null)
                        {
                            // The field's current value is rewritten with each invalid file-name
                            // character turned into an underscore, so "a:b?c" becomes "a_b_c".
                            userField.Value = ReplaceInvalidFileNameChars(userField.Value);
                        }

                        
                    }
                    break;
                case WorkflowActions.ConfigureUserField:
                    if (action.RawParameters.Length == 2)
                    {
                        //udf_name is $USER.Field (no brackets)
                        var udf_name = action.Parameters[0];

                        var userField = theAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault((v) => { return v.Key == udf_name; });
                        // Only multi-value fields are reconfigured; fields of any other type are
                        // left alone.
                        if (userField != null && userField.ValueType == DataFieldTypes.MultiValue)
                        {
                            // Options are split on commas and trimmed: "A, B ,C" gives A, B and C,
                            // and the value becomes A. An empty second parameter yields one empty
                            // option, so the value becomes empty.
                            var optionValues = action.Parameters[1].Split(',').Select((s) => { return s.Trim(); });

                            var multiValueUserField = (MultiValueUserField)userField;
                            multiValueUserField.ValueOptions.ReplaceRange(optionValues);
                            if (multiValueUserField.ValueOptions.Count > 0)
                            {
                                multiValueUserField.Value = multiValueUserField.ValueOptions[0];
                            }
                        }
                    }
                    break;
                case WorkflowActions.AppendUserField:
                    if (action.RawParameters.Length == 2)
                    {
                        //udf_name is $USER.Field (no brackets)
                        var udf_name = action.Parameters[0];
                        var userField = theAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault((v) => { return v.Key == udf_name; });

                        if (userField != null)
                        {
                            var valueToAppend = action.Parameters[1];
                            // The parameter is appended to the current value by string
                            // concatenation. A null current value is treated as empty.
                            userField.Value = userField.Value + valueToAppend;
                        }
                    }
                    else if (action.RawParameters.Length == 4 && (action.RawParameters[1] == "DATETIME.Custom Date"))
                    {
                        // This four-parameter form is used only when the second raw parameter is
                        // exactly "DATETIME.Custom Date". The third parameter is stored as the
                        // shared custom date format before the second parameter is appended to the
                        // field.
                        var formatName = action.Parameters[2];
                        var udf_name = action.Parameters[0];

                        // The format is stored in a static on DateTimeSource, so it persists after
                        // this action ends.
                        DateTimeSource._CutomSavedFormat = formatName;

                        var userField = theAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault((v) => { return v.Key == udf_name; });

                        if (userField != null)
                        {
                            var valueToAppend = action.Parameters[1];
                            userField.Value = userField.Value + valueToAppend;
                        }

                    }
                    break;
                case WorkflowActions.SetUserField_TimeStamp:
                    {
                        if (action.Parameters.Length != 0)
                        {
                            string timeStamp = "";
                            // A second parameter is a .NET date format string applied to local
                            // time. With one parameter, the value is whole seconds since the Unix
                            // epoch in UTC. The field name comes from the first raw parameter, and
                            // the result of TrySetField is ignored.
                            if (action.Parameters.Length > 1)
                            {
                                timeStamp = DateTime.Now.ToString(action.Parameters[1]);
                            }
                            else
                            {
                                // TotalSeconds is cast to int, which drops the fraction, and the
                                // result is then widened to long for ToString.
                                long dateTimeToSeconds = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                                timeStamp = dateTimeToSeconds.ToString();
                            }
                            theAppContext.CurrentWorkflow.UserFieldSource.TrySetField(action.RawParameters[0], timeStamp);
                        }
                    }
                    break;
                case WorkflowActions.SetUserField_GUID:
                    {
                        if (action.Parameters.Length != 0)
                        {
                            // A new random GUID in its default hyphenated form is written to the
                            // field named by the first raw parameter.
                            string guid = Guid.NewGuid().ToString();
                            theAppContext.CurrentWorkflow.UserFieldSource.TrySetField(action.RawParameters[0], guid);
                        }
                    }
                    break;
                case WorkflowActions.SEND_TELEMETRY:
                    {
                        if (action.Parameters.Length != 0)
                        {
                            theAppContext.SendTelemetryJSON(action.Parameters[0]);
                        }
                    }
                    break;
                case WorkflowActions.UPLOAD_BINARY:
                    string destinationName = string.Empty;
                    string filePathName = string.Empty;
                    // One parameter sends the active calibration file under the given destination
                    // name; two parameters name the file explicitly. If either the destination or
                    // the file name is null or empty, nothing is uploaded.
                    if (action.Parameters.Length == 1)
                    {
                        destinationName = action.Parameters[0];
                        filePathName = action.CurrentAppContext.ActiveCalibrationSession.CalibrationFileNameFullPath;
                    }
                    else if (action.Parameters.Length == 2)
                    {
                        destinationName = action.Parameters[0];
                        filePathName = action.Parameters[1];
                    }
                    if (!string.IsNullOrEmpty(destinationName) && !string.IsNullOrEmpty(filePathName))
                    {
                        theAppContext.UploadBinaryToEndpoint(destinationName, filePathName);
                    }
                    break;
                case WorkflowActions.RUN_CMD_FIELD:
                    if (action.Parameters.Length != 0)
                    {
                        // The first parameter is run as a button action in the current IO context.
                        AppActions.PerfomButtonAction(action.Parameters[0], null, theAppContext, theAppContext.CurrentIOContext, null, true);
                    }
                    break;
                case WorkflowActions.SET_USERFIELDS_CSV:
                    // Parameters are: [0] the value to look for, [1] the file, [2] the separator
                    // (TAB or COMMA) and an optional [3] that says whether to show warnings, true
                    // by default. The first raw parameter must have the form prefix.Column, naming
                    // the header column that is searched for the value.
                    if (Enumerable.Count(action.Parameters) >= 3)
                    {
                        var workFlowPath = action.CurrentAppContext.CurrentWorkflow.WorkflowPath;
                        // File choice: the keyword or the temp file name in any casing selects the
                        // temp setup file. Text containing a slash or backslash is used as a path
                        // as is, and a bare name is joined to the workflow folder.
                        if (string.Equals(action.Parameters[1].ToUpper(), Setup_temp_config) || string.Equals(action.Parameters[1].ToUpper(), Setup_temp_config_file_name.ToUpper()))
                        {
                            // Path.GetTempPath ends with a directory separator, so plain
                            // concatenation forms a valid path.
                            workFlowPath = Path.GetTempPath() + Setup_temp_config_file_name;
                        }

                        //If it is a directory, use that, otherwise use the working folder.
                        else if (action.Parameters[1].IndexOfAny(new[] { '\\', '/' }) >= 0)
                        {
                            workFlowPath = action.Parameters[1];
                        }
                        else
                        {
                            workFlowPath = Path.Combine(workFlowPath ?? string.Empty, action.Parameters[1]);
                        }

                        var showMissingParameter = true;
                        if (action.Parameters.Length == 4)
                        {
                            bool isVisible;
                            var isVisibleText = action.Parameters[3];
                            // A fourth parameter that is not a valid bool leaves warnings on.
                            if(bool.TryParse(isVisibleText, out isVisible))
                            {
                                showMissingParameter = isVisible;
                            }
                        }

                        try
                        {
                            var memoryMapped = false;
                            using (Stream stream = CalXML_Writer.GetRawFileStream(workFlowPath, ref memoryMapped))
                            {
                                using (StreamReader streamReader = new StreamReader(stream))
                                {
                                    var userFields = action.CurrentAppContext.CurrentWorkflow.UserFieldSource;
                                    // The user field list and its count are read once, before the
                                    // loop; the count bounds the copy loop further down.
                                    var numFields = userFields.UserFields.Count;

                                    bool isFirstline = false;

                                    List<string> parsedHeader = new List<string>();
                                    int headerIndex = -1;
                                    parsedHeader.Clear();
                                    while (!streamReader.EndOfStream)
                                    {
                                        //read a line
                                        var line = streamReader.ReadLine();
                                        // Double quotes are stripped from the whole line before
                                        // splitting. Quoted cells lose their quotes, but a quoted
                                        // cell that contains the separator is still split.
                                        line = line.Replace("\"", "");

                                        //split inline on , or tab
                                        var splitLine = action.Parameters[2];
                                        string[] split = null;
                                        // The separator name is compared upper-cased, so "tab" or
                                        // "Comma" also work.
                                        if (string.Equals(splitLine.ToUpper(), "TAB"))
                                        {
                                            split = line.Split('\t');
                                        }
                                        else if (string.Equals(splitLine.ToUpper(), "COMMA"))
                                        {
                                            split = line.Split(',');
                                        }

                                        // Every cell is trimmed, so spaces around separators
                                        // affect neither header names nor the matched value.
                                        int lineCounter = split.Count();
                                        for (int e = 0; e < lineCounter; e++)
                                        {
                                            split[e] = split[e].Trim();
                                        }

                                        // validation must happen first to avoid skipped rows of data
                                        // this may cause a line that contains the data column to be flagged as a match.
                                        var foundWFFile = userFields.UserFields.FirstOrDefault((v) => { return v.Value == action.Parameters[0]; });
                                        if(foundWFFile == null)
                                        {
                                            break;
                                        }

                                        // The first line is taken as the header. With a raw
                                        // parameter such as "USER.WF_File", the column WF_File is
                                        // looked up. A raw parameter without exactly one dot, or a
                                        // header without that column, ends reading with no fields
                                        // changed.
                                        if (!isFirstline)
                                        {
                                            //first line has the header columns
                                            for (int i = 0; i < lineCounter; i++)
                                            {
                                                parsedHeader.Add(split[i]);
                                            }//end 1st line iteration
                                            isFirstline = true;

                                            // find index of column i.e. WF_File etc
                                            var actionParametern0 = action.RawParameters[0].Split('.');
                                            if (actionParametern0.Length != 2)
                                            {
                                                break;
                                            }

                                            var findUF = actionParametern0[1];
                                            headerIndex = parsedHeader.IndexOf(findUF);
                                            if (headerIndex >= 0)
                                            {
                                                continue;
                                            }
                                            //not a valid input
                                            break;
                                            
                                        }
                                        //run the commend
                                        if (string.Compare(split[headerIndex], action.Parameters[0]) == 0)
                                        {
                                            //fields can exist in a different order.
                                            for (int i = 0; i < numFields; i++)
                                            {
                                                // On the first row whose key column equals
                                                // Parameters[0] exactly, every user field whose Key
                                                // matches a header cell takes that row's cell, and
                                                // fields without a column keep their value. Example:
                                                // header WF_File, Model and row a.wf, X with
                                                // Parameters[0] = a.wf sets the Model field to X.
                                                // Reading then stops, so later matching rows are
                                                // ignored.
                                                var col = parsedHeader.IndexOf(userFields.UserFields[i].Key);
                                                if (col != -1)
                                                {
                                                    userFields.UserFields[i].Value = split[col];
                                                }
                                            }
                                            break;
                                        }
                                    }//end of while                                
                                }
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                            // A data row shorter than the header makes an index run past its end.
                            // When warnings are on, this is reported as a missing parameter.
                            if (showMissingParameter) action.CurrentAppContext.UIProvider.UI_UserInteraction.ShowUserMessage(action.CurrentAppContext.Localizer.LOC("PARAM_NOT_FOUND"), "", MessageBoxIcon.Warning);
                        }
                        catch (FileNotFoundException)
                        {
                            // FileNotFoundException derives from IOException, so it must be caught
                            // before the IOException handler to get its own message.
                            if (showMissingParameter) action.CurrentAppContext.UIProvider.UI_UserInteraction.ShowUserMessage(action.CurrentAppContext.Localizer.LOC("ERROR_FILE_NOT_FOUND"), "", MessageBoxIcon.Warning);
                        }
                        catch (IOException)
                        {
                            if (showMissingParameter) action.CurrentAppContext.UIProvider.UI_UserInteraction.ShowUserMessage(action.CurrentAppContext.Localizer.LOC("ERROR_FILE_LOCKED"), "", MessageBoxIcon.Warning);
                        }
                    }
                    break;
                case WorkflowActions.SAVE_SETUP_CONFIG_TEMP:
                    // The current user fields are saved as two tab-separated lines, keys first and
                    // then values in the same order. This is the layout SET_USERFIELDS_CSV reads
                    // with the TAB separator and a key column from the header.
                    var configPath = Path.GetTempPath() + Setup_temp_config_file_name;
                    var setupField = action.CurrentAppContext.CurrentWorkflow.UserFieldSource.UserFields;
                    var setupBuilder = new StringBuilder();
                    setupBuilder.AppendLine(string.Join("\t", setupField.Select((u) => u.Key)));
                    setupBuilder.AppendLine(string.Join("\t", setupField.Select((u) => u.Value)));
                    try
                    {
                        // File.WriteAllText replaces any earlier file. A lock or other IO failure
                        // shows the localized file-locked warning instead of throwing.
                        File.WriteAllText(configPath, setupBuilder.ToString());
                    }
                    catch (IOException)
                    {
                        action.CurrentAppContext.UIProvider.UI_UserInteraction.ShowUserMessage(action.CurrentAppContext.Localizer.LOC("ERROR_FILE_LOCKED"), "", MessageBoxIcon.Warning);
                    }
                    break;
                case WorkflowActions.DELETE_SETUP_CONFIG_TEMP:
                    var file = (Path.GetTempPath() + Setup_temp_config_file_name);
                    // Deletion is tried only when the file exists. An IO failure during the delete
                    // shows the same file-locked warning.
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (IOException)
                        {
                            action.CurrentAppContext.UIProvider.UI_UserInteraction.ShowUserMessage(action.CurrentAppContext.Localizer.LOC("ERROR_FILE_LOCKED"), "", MessageBoxIcon.Warning);
                        }
                    }
                    break;
            }
            // Only PREVIOUS, NEXT and NAMED set targetLayout, and those three cases share this one
            // selection call after the switch.
            if (targetLayout != null)
            {
                targetLayout._Select();
            }
        }

        /// <summary>
        /// Carries one short-link request from RequestShortLinkAsync through the worker thread to
        /// the completion handler. ShortLink stays empty unless the service call succeeds.
        /// </summary>
        class RequestShortLinkData
        {
            public CalAppContext CurrentAppContext;
            public string LongLink;
            public string ResultsUserField;
            public string ShortLink;
        }

        /// <summary>
        /// One worker, created on first use, serves every request. Since it runs one job at a time,
        /// only one short-link request is ever in flight.
        /// </summary>
        static BackgroundWorker requestShortLinkWorker = null;
        static void RequestShortLinkAsync(CalAppContext currentAppContext,
            string longLink, string resultsUserField)
        {
            if (requestShortLinkWorker == null)
            {
                requestShortLinkWorker = new BackgroundWorker();
                requestShortLinkWorker.WorkerSupportsCancellation = true;
                requestShortLinkWorker.DoWork += RequestShortLinkWork;
                requestShortLinkWorker.RunWorkerCompleted += RequestShortLinkCompleted;
            }

            // A request made while the worker is still busy is dropped, not queued. Its result
            // field stays as the caller cleared it.
            if (requestShortLinkWorker.IsBusy)
            {
                return;
            }

            var data = new RequestShortLinkData
            {
                CurrentAppContext = currentAppContext,
                LongLink = longLink,
                ResultsUserField = resultsUserField,
                ShortLink = string.Empty
            };
            // RunWorkerCompleted is raised through the synchronization context that is current at
            // this call, if there is one. When called on a UI thread, the user field is therefore
            // written on that thread.
            requestShortLinkWorker.RunWorkerAsync(data);
        }

        static void RequestShortLinkWork(object sender, DoWorkEventArgs e)
        {
            var data = e.Argument as RequestShortLinkData;
            // Result is set before anything else, so the completion handler receives the same data
            // object whether or not it was filled.
            e.Result = data;

            if (data == null)
            {
                return;
            }

            string shortLink = string.Empty;
            // The service fills shortLink through ref, and the value is copied only when the call
            // reports success.
            if (EndpointRequestServicesHelper.RequestShortLink(
                data.LongLink, ref shortLink))
            {
                data.ShortLink = shortLink;
            }
        }

        static void RequestShortLinkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var data = e.Result as RequestShortLinkData;
            if (data == null)
            {
                return;
            }

            // A blank short link means the request failed. The URL is logged as a warning, and the
            // user field keeps the empty value set before the request.
            if (string.IsNullOrWhiteSpace(data.ShortLink))
            {
                var logMsg = string.Format("Failed to get short link for URL: {0}",
                    data.LongLink);
                AppLogger.LogMessage(LoggingCategory.WARN, logMsg);
            }
            else
            {
                data.CurrentAppContext.CurrentWorkflow.UserFieldSource.TrySetField(data.ResultsUserField, data.ShortLink);
            }
        }

        /// <summary>
        /// Splits on every character that Path.GetInvalidFileNameChars reports and joins the pieces
        /// with underscores. Each invalid character becomes one underscore, so two invalid
        /// characters in a row give two underscores.
        /// </summary>
        internal static string ReplaceInvalidFileNameChars(string filename)
        {
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }

        private static void SetHistoryTab(Layout layout, DataHistoryReportPageBase tab)
        {
            if (tab != null)
            {
                layout.SelectedHistory = tab;
            }
        }

        /// <summary>
        /// Finds the enum member whose CategoryAttribute text equals categoryName, exactly and with
        /// case. GetMembers is filtered to members declared on the enum itself, which removes
        /// inherited methods, and to members that carry a Category. The text of the first such
        /// attribute is compared. With no match, false is returned and option keeps its incoming
        /// value.
        /// </summary>
        private static bool ParseSaveImageTypeOption(ref Preferences.SaveImageTypeOptions option, string categoryName)
        {
            var enumType = typeof(Preferences.SaveImageTypeOptions);

            MemberInfo foundField = enumType.GetMembers().Where((x) =>
            {
                return x.DeclaringType == enumType && x.GetCustomAttributes<CategoryAttribute>(false).Count() > 0;
                }).FirstOrDefault((x) =>
            {
                return x.GetCustomAttributes<CategoryAttribute>(false).First().Category == categoryName;
                });

            if (foundField == null)
            {
                return false;
            }
            // The member's name is turned back into the enum value with Enum.Parse.
            option = (Preferences.SaveImageTypeOptions)Enum.Parse(enumType, foundField.Name);

            return true;
        }

        // Saves a workflow image as a file of the chosen type: the shell's System.Drawing image with its encoder, else the WPF image
        // (a method of its own: Mono has no WPF, and a method naming WPF types fails as a whole when it is first run).
        private static void SaveWorkflowImageAsFile(WorkflowImage img, Preferences.SaveImageTypeOptions saveOption, string savePath, string fileName)
        {
            // A System.Drawing image is saved through GDI+. Options missing from the table,
            // IMAGE_TYPE_PDF for example, save nothing and do not fall through to the WPF path.
            if (img.NativeImage is Image drawingImage)
            {
                var formats = new Dictionary<Preferences.SaveImageTypeOptions, ImageFormat> { { Preferences.SaveImageTypeOptions.IMAGE_TYPE_BMP, ImageFormat.Bmp },
                    { Preferences.SaveImageTypeOptions.IMAGE_TYPE_GIF, ImageFormat.Gif }, { Preferences.SaveImageTypeOptions.IMAGE_TYPE_JPG, ImageFormat.Jpeg },
                    { Preferences.SaveImageTypeOptions.IMAGE_TYPE_PNG, ImageFormat.Png }, { Preferences.SaveImageTypeOptions.IMAGE_TYPE_TIFF, ImageFormat.Tiff } };
                if (formats.TryGetValue(saveOption, out ImageFormat format))
                {
                    var codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault((c) => c.FormatID == format.Guid);
                    // GDI+ encoders list their extensions as semicolon-separated patterns such as
                    // "*.PNG". The first pattern has its asterisk removed and is lowercased,
                    // giving ".png"; with no matching encoder, the file gets no extension.
                    var fileExt = codec == null ? string.Empty : codec.FilenameExtension.Split(';')[0].TrimStart('*').ToLower();
                    drawingImage.Save(Path.Combine(savePath, fileName + fileExt), format);
                }
                return;
            }
            SaveWpfImageAsFile(img, saveOption, savePath, fileName);
        }

        private static void SaveWpfImageAsFile(WorkflowImage img, Preferences.SaveImageTypeOptions saveOption, string savePath, string fileName)
        {
            // Only a WPF BitmapImage can be saved here; any other native image type produces no
            // file.
            var img_ = img.NativeImage as BitmapImage;
            if (img_ != null)
            {
                BitmapEncoder encoder = null;
                switch (saveOption)
                {
                    case Preferences.SaveImageTypeOptions.IMAGE_TYPE_BMP:
                        encoder = new BmpBitmapEncoder();
                        break;
                    case Preferences.SaveImageTypeOptions.IMAGE_TYPE_GIF:
                        encoder = new GifBitmapEncoder();
                        break;
                    case Preferences.SaveImageTypeOptions.IMAGE_TYPE_JPG:
                        encoder = new JpegBitmapEncoder();
                        break;
                    // PDF has no bitmap encoder, so it and any unlisted option leave encoder null
                    // and nothing is written.
                    case Preferences.SaveImageTypeOptions.IMAGE_TYPE_PDF:
                        encoder = null;
                        break;
                    case Preferences.SaveImageTypeOptions.IMAGE_TYPE_PNG:
                        encoder = new PngBitmapEncoder();
                        break;
                    case Preferences.SaveImageTypeOptions.IMAGE_TYPE_TIFF:
                        encoder = new TiffBitmapEncoder();
                        break;
                    default:
                        encoder = null;
                        break;
                }

                if (encoder != null)
                {
                    var fileExt = string.Empty;
                    if (encoder.CodecInfo != null && encoder.CodecInfo.FileExtensions != null)
                    {
                        // The codec's extension list is comma-separated, and its first entry, such
                        // as ".png", is appended to the file name. If the codec gives no list, the
                        // name is used without an extension.
                        var exts = encoder.CodecInfo.FileExtensions.Split(new char[] { ',' });
                        if (exts != null && exts.Length != 0)
                        {
                            fileExt = exts[0];
                        }
                    }

                    string fullFile = Path.Combine(savePath, fileName + fileExt);
                    // The bitmap becomes a single frame, and File.Create overwrites any existing
                    // file of the same name.
                    BitmapFrame iFrame = BitmapFrame.Create(img_);
                    encoder.Frames.Add(iFrame);

                    using (FileStream fs = File.Create(fullFile))
                    {
                        encoder.Save(fs);
                    }
                }
            }
        }

        private static WorkflowImage GetWorkflowImage(CalAppContext theAppContext, string imageName)
        {
            // Workflow-level images are searched before report-level ones, so when both levels
            // hold the same name the workflow image is returned. The result is null when neither
            // level has it.
            var imageLevels = new IList<WorkflowImage>[] { theAppContext.CurrentWorkflow.WorkflowImages,
                                    theAppContext.CurrentReport.WorkflowImages};

            foreach (var images in imageLevels)
            {
                var image = images.FirstOrDefault((img) => { return img.Name == imageName; });
                if (image != null)
                {
                    return image;
                }
            }

            return null;
        }

        private static Bitmap CreateBitmapFromWorkflowImage(WorkflowImage image)
        {
            Bitmap bitmap = null;
            if (image != null)
            {
                // The stored image bytes are copied into a memory stream that stays open for the
                // bitmap's lifetime, because a GDI+ Bitmap built from a stream may read from it
                // after construction.
                MemoryStream stream = new MemoryStream();
                stream.Write(image.CurrentImageData, 0, image.CurrentImageData.Length);
                bitmap = new Bitmap(stream); //don't dispose stream while using image
            }
            return bitmap;
        }

        /// <summary>
        /// Builds an absolute path for CCD files: tokens and OS variables are expanded, relative
        /// names go under the custom reports folder, and the expected extension is added when the
        /// lowercased current one differs. "data" becomes the custom reports folder plus data.json,
        /// while "DATA.JSON" keeps its name. expectedExtension must be lowercase and include its
        /// dot for the comparison to match.
        /// </summary>
        private static string GetFullFilePath(IAppAction action, string filePath, string expectedExtension)
        {
            ////if contains %...%, expand env vars
            filePath = ExpandEnvironmentVariables(filePath, action.CurrentAppContext.ConfigManager);

            ////if not a full path, rebuild as full path
            if (!Path.IsPathRooted(filePath))
            {
                filePath = Path.Combine(action.CurrentAppContext.ConfigManager.UsersFileInfo.CustReportsDirPath, filePath);
            }

            ////ensure the expected file extension
            if (Path.GetExtension(filePath).ToLower() != expectedExtension)
            {
                filePath += expectedExtension;
            }

            return filePath;
        }

        /// <summary>
        /// Replaces the application's own %NAME% tokens with configured folders first, then lets
        /// Environment.ExpandEnvironmentVariables handle what remains, so these names win over OS
        /// variables of the same name. Token matching is case-sensitive: %reports% is not an
        /// application token and is left to the OS step, which leaves unknown names untouched.
        /// </summary>
        private static string ExpandEnvironmentVariables(string str, ConfigurationManager configManager)
        {
            str = str.Replace("%LICENSE%", configManager.UsersFileInfo.LicensePath);
            str = str.Replace("%CACHE%", configManager.UsersFileInfo.LicenseCachePath);
            str = str.Replace("%IDENTITY%", configManager.UsersFileInfo.IdentityFilePath);
            str = str.Replace("%SETTINGS%", configManager.UsersFileInfo.SettingsFilePath);
            str = str.Replace("%PROFILES%", configManager.UsersFileInfo.ProfilesDirPath);
            str = str.Replace("%COMPANY_INFO%", configManager.UsersFileInfo.CompanyInfoPath);
            str = str.Replace("%CALIBRATOR_INFO%", configManager.UsersFileInfo.CalibratorInfoPath);
            // LoggingDir is a directory object, so its FullName is used here; every other token
            // maps to a stored path string.
            str = str.Replace("%LOGGING%", configManager.UsersFileInfo.LoggingDir.FullName);
            str = str.Replace("%WORKFLOWS%", configManager.UsersFileInfo.WorkflowDirPath);
            str = str.Replace("%REPORTS%", configManager.UsersFileInfo.ReportsDirPath);
            str = str.Replace("%CUST_WORKFLOWS%", configManager.UsersFileInfo.CustWorkflowDirPath);
            str = str.Replace("%CUST_REPORTS%", configManager.UsersFileInfo.CustReportsDirPath);
            str = str.Replace("%CDFXS%", configManager.UsersFileInfo.CDFX_DirPath);
            str = str.Replace("%LUTS%", configManager.UsersFileInfo.LUT_DirPath);
            str = Environment.ExpandEnvironmentVariables(str);
            return str;
        }
    }
}
