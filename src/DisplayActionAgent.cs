/*
 * Executes workflow display actions. ExecuteDisplayCommand parses the action's command into a
 * DisplayActions value and switches on it. Each case either calls the display response directly,
 * or wraps a hardware command in a DirectHardwareCommand or ContextIOCommand, enqueues it on
 * IOManager and waits for it, or hands off to the private helpers for LUT spikes, point alignment,
 * CGT runs and video-wall calibration. Calibration commands go through PromptAutoCalSettings,
 * which chooses between the legacy auto-cal path and CalibrateCGT. CalibrateCGT and the
 * CGT_SET_MATRIX helpers rely on PickCGTCmd and GetCGTCmd to choose a command line from the
 * display's CGT list and extend it. Dialogs are raised through CalUISync.Instance.DoSendSync_, and
 * their results are read afterwards on the calling thread.
 */
using Cal.CalIO;
using CalAppPlatform;
using CalWinCOM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Static dispatcher for DISPLAYACTION commands with no instance state. Every member shown is
    /// static and works only through the IAppAction passed in and the shared IOManager,
    /// Bootstrapper and CalUISync singletons.
    /// </summary>
    public class DisplayActionAgent : ActionBase
    {
        #region Execute

        /// <summary>
        /// Runs one display action and returns whether it succeeded. The result of EnumTryParse is
        /// not checked, so the switch runs on whatever value it produces. Cases that end in break
        /// reach the final log line and return true, even when a guard such as a null display
        /// response or a wrong parameter count skipped the work. Only the cases that return
        /// directly can report false.
        /// </summary>
        public static bool ExecuteDisplayCommand(IAppAction action)
        {
            // p and f receive the use-defaults and suppress-final-message flags that
            // EvalFinalTwoParameters reads from the trailing raw parameters of calibration
            // commands.
            bool p;
            bool f;

            CalAppPlatform.AppUtility.EnumTryParse(action.Command, out DisplayActions enumResult);
            // Captured once here. Most cases check this for null before touching hardware, but
            // several cases read action.IO_Context.DisplayResponse directly instead.
            DisplayHardwareResponse displayResponse = action.IO_Context.DisplayResponse;
            CalAppContext appContext = action.CurrentAppContext;

            // ------------
            // Log
            AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("DisplayActionAgent Executing {0}", enumResult));

            switch (enumResult)
            {
                // The three CGT_ cases expect at least one parameter and pass the first one
                // straight to the display response. They ignore the return value, so the action
                // returns true whether or not the upload worked.
                case DisplayActions.CGT_Lut:
                    action.IO_Context.DisplayResponse.CGT_Lut(action.Parameters[0]);
                    break;

                case DisplayActions.CGT_ICC:
                    action.IO_Context.DisplayResponse.CGT_ICC(action.Parameters[0]);
                    break;

                case DisplayActions.CGT_File:
                    action.IO_Context.DisplayResponse.CGT_File(action.Parameters[0]);
                    break;

                case DisplayActions.COMMITDISPLAYCONTROLS:
                    action.IO_Context.DoDisplayCommit(true);
                    break;

                case DisplayActions.SENDGAMUTDATA:
                    // SENDGAMUTDATA and SENDGRAYSCALEDATA share DoSendData and differ only in
                    // which RunType's data sets are sent. The call blocks until the send command
                    // completes.
                    DoSendData(RunType.Gamut, action.IO_Context);
                    break;

                case DisplayActions.SENDGRAYSCALEDATA:
                    DoSendData(RunType.GrayScale, action.IO_Context);
                    break;

                case DisplayActions.SendValidation:
                    // Path.GetTempPath already ends in a directory separator, so plain
                    // concatenation gives a full path to mdff_results.csv in the temp folder.
                    string outputFile = Path.GetTempPath() + "mdff_results.csv";
                    action.IO_Context.DisplayResponse.CVT_File(outputFile);
                    break;


                // - Hardware Resets
                case DisplayActions.FullReset:
                    // Each reset case follows the same pattern: wrap the reset in a
                    // DirectHardwareCommand, enqueue it on the synchronous IOManager queue, and
                    // block on its WaitHandle. The action therefore does not return until the
                    // hardware work has finished. With no display response the reset is skipped
                    // and the action still returns true.
                    if ((displayResponse != null))
                    {
                        Reset_Full fullReset = new Reset_Full(displayResponse);
                        DirectHardwareCommand resetCommand = new DirectHardwareCommand(fullReset);
                        IOManager.Instance.EnqueueSyncCommand(resetCommand);
                        resetCommand.WaitHandle.WaitOne();
                    }

                    break;

                case DisplayActions.RESET_ICC:
                    if ((displayResponse != null))
                    {
                        Reset_ICC iccReset = new Reset_ICC(displayResponse);
                        DirectHardwareCommand resetCommand = new DirectHardwareCommand(iccReset);
                        IOManager.Instance.EnqueueSyncCommand(resetCommand);
                        resetCommand.WaitHandle.WaitOne();
                    }

                    break;

                case DisplayActions.SPIKE_1D_LUT:
                    // The mode parameter is compared case-insensitively. "Anchor" spikes only the
                    // middle LUT point and includes blue. "AllThree" spikes every point including
                    // blue. Anything else, or no parameter, spikes every point on red and green
                    // only.
                    bool isAnchor = action.Parameters.Length > 0 && action.Parameters[0].ToLower() == "anchor";
                    bool allThree = action.Parameters.Length > 0 && action.Parameters[0].ToLower() == "allthree";

                    int expectedPoints = DoSpike1DLUT(action, isAnchor, allThree);
                    // The expected point count given to the grayscale data is the full LUT size
                    // returned by DoSpike1DLUT, even in anchor mode where only one point was
                    // changed.
                    action.IO_Context.Data.GrayScaleData.SetExpectedPoints(expectedPoints);
                    break;

                case DisplayActions.PointAlignment:
                    // Point alignment is one of the few cases that can fail the action. It can
                    // also throw when alignment points are unassigned or when no template point
                    // set exists.
                    if (!DoPointAlignment(action))
                    {
                        return false;
                    }
                    break;

                case DisplayActions.RESET_1D:
                    if ((displayResponse != null))
                    {
                        Reset_1D_LUTs fullReset = new Reset_1D_LUTs(displayResponse);
                        DirectHardwareCommand resetCommand = new DirectHardwareCommand(fullReset);
                        IOManager.Instance.EnqueueSyncCommand(resetCommand);
                        resetCommand.WaitHandle.WaitOne();
                    }
                    break;

                case DisplayActions.RESET_PRE_1D:
                    if ((displayResponse != null))
                    {
                        Reset_Pre_1D_LUTs fullReset = new Reset_Pre_1D_LUTs(displayResponse);
                        DirectHardwareCommand resetCommand = new DirectHardwareCommand(fullReset);
                        IOManager.Instance.EnqueueSyncCommand(resetCommand);
                        resetCommand.WaitHandle.WaitOne();
                    }
                    break;

                // The firmware query runs like the resets: it is queued and awaited, and nothing
                // is read back from it in this method.
                case DisplayActions.GET_FIRMWARE:
                    if ((displayResponse != null))
                    {
                        Get_Firmware fwCommand = new Get_Firmware(displayResponse);
                        DirectHardwareCommand resetCommand = new DirectHardwareCommand(fwCommand);
                        IOManager.Instance.EnqueueSyncCommand(resetCommand);
                        resetCommand.WaitHandle.WaitOne();
                    }
                    break;

                case DisplayActions.HAS_CONTROL:
                    // Needs exactly two parameters. RawParameters[0] names the user field to
                    // write, and Parameters[1] is the control key looked up in AvailableControls.
                    if ((action.CurrentAppContext != null) && (displayResponse != null) && (action.Parameters.Count() == 2))
                    {
                        BasicDataFieldProviderSource dfps = new BasicDataFieldProviderSource(action.CurrentAppContext, action.CurrentAppContext.CurrentIOContext);
                        string userVar = action.RawParameters[0];
                        string controlID = action.Parameters[1];

                        // The field receives bool.ToString: "True" when a control with that key
                        // exists, "False" otherwise.
                        bool hasControl = displayResponse.AvailableControls.FirstOrDefault(dc => dc.Key == controlID) != null;
                        string controlValue = hasControl.ToString();

                        // TrySetField fails when the workflow has no user field with that name.
                        // The user is shown an error dialog, but the action still returns true.
                        bool success = action.CurrentAppContext.CurrentWorkflow.UserFieldSource.TrySetField(userVar, controlValue);
                        if (!success)
                        {
                            string errorMessage = string.Format("User Field Not Found: {0}", userVar);
                            string errorCaption = "User Field Not Found";

                            UI_IUserInteraction.ShowUserMessage(errorMessage, errorCaption, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                    }
                    break;

                case DisplayActions.GET_CONTROL_VALUE:
                    if ((action.CurrentAppContext != null) && (displayResponse != null) && (action.Parameters.Count() == 2))
                    {
                        BasicDataFieldProviderSource dfps2 = new BasicDataFieldProviderSource(action.CurrentAppContext, action.CurrentAppContext.CurrentIOContext);
                        string userVar = action.RawParameters[0];
                        string controlID = action.Parameters[1];
                        string controlValue = string.Empty;

                        double doubleCVal = 0;
                        // If the key matches no control, nothing is written to the user field and
                        // no message is shown.
                        DynamicControl thisControl = displayResponse.AvailableControls.FirstOrDefault(dc => dc.Key == controlID);
                        if (thisControl != null)
                        {
                            // Numeric-style control types are read as a double and written with
                            // double.ToString. A type not listed here leaves controlValue empty,
                            // and that empty string is what gets written to the field.
                            switch (thisControl.Type)
                            {
                                case DisplayControlTypes.Invalid:
                                case DisplayControlTypes.ListControl:
                                case DisplayControlTypes.Invoke:
                                case DisplayControlTypes.PercentageControl:
                                case DisplayControlTypes.TriggerControl:
                                case DisplayControlTypes.VectorNumber:
                                    doubleCVal = displayResponse.Display.GetControlValue(controlID);
                                    controlValue = doubleCVal.ToString();
                                    break;

                                case DisplayControlTypes.BoolControl:
                                    doubleCVal = displayResponse.Display.GetControlValue(controlID);
                                    // Bool controls are stored as numbers. Exactly 1 becomes
                                    // "True"; any other value, such as 0 or 0.5, becomes "False".
                                    controlValue = (doubleCVal == 1 ? true : false).ToString();
                                    break;

                                case DisplayControlTypes.TextControl:
                                    // Text controls use a separate getter that returns the string
                                    // directly rather than a double.
                                    controlValue = displayResponse.Display.GetControlTextValue(controlID);
                                    break;

                            }

                            bool success = action.CurrentAppContext.CurrentWorkflow.UserFieldSource.TrySetField(userVar, controlValue);
                            if (!success)
                            {
                                string errorMessage = string.Format("User Field Not Found: {0}", userVar);
                                string errorCaption = "User Field Not Found";

                                UI_IUserInteraction.ShowUserMessage(errorMessage, errorCaption, System.Windows.Forms.MessageBoxIcon.Error);
                            }
                        }
                        
                    }
                    break;

                case DisplayActions.WRITE_GAMMA_TO_PQ:
                    if ((displayResponse != null))
                    {
                        // Parameters are read by position as minimum luminance, peak luminance,
                        // the min_max selector and gamma; any that are missing or fail to parse
                        // keep these defaults. For example, parameters ("0.05", "abc") give minLum
                        // 0.05 and keep peakLum at 100, min_max at 1 and gamma at 2.2.
                        double minLum = 0;
                        double peakLum = 100;
                        uint min_max = 1;
                        double gamma = 2.2;

                        if (action.Parameters.Length > 0)
                        {
                            double tempD = 0;
                            if (double.TryParse(action.Parameters[0], out tempD))
                            {
                                minLum = tempD;
                            }
                        }

                        if (action.Parameters.Length > 1)
                        {
                            double tempD = 0;
                            if (double.TryParse(action.Parameters[1], out tempD))
                            {
                                peakLum = tempD;
                            }
                        }

                        if (action.Parameters.Length > 2)
                        {
                            uint tempU = 0;
                            if (uint.TryParse(action.Parameters[2], out tempU))
                            {
                                min_max = tempU;
                            }
                        }

                        if (action.Parameters.Length > 3)
                        {
                            double tempD = 0;
                            if (double.TryParse(action.Parameters[3], out tempD))
                            {
                                gamma = tempD;
                            }
                        }

						// The constructor takes the values in a different order from the
						// parameters: selector, gamma, peak, then minimum.
						Write_Gamma_To_PQ writeGammaToPqCmd = new Write_Gamma_To_PQ(displayResponse, min_max, gamma, peakLum, minLum);
                        DirectHardwareCommand writeCommand = new DirectHardwareCommand(writeGammaToPqCmd);
                        IOManager.Instance.EnqueueSyncCommand(writeCommand);
                        writeCommand.WaitHandle.WaitOne();
                    }
                    break;

                case DisplayActions.WRITE_GAMMA_TO_HDR:
                    if ((displayResponse != null))
                    {
                        // Parameters by position are minimum luminance, peak luminance, EOTF
                        // curve, gamma, gamma formula name and gamma adjust. Each one that is
                        // missing or unparsable keeps the default set here.
                        double minLum = 0;
                        double peakLum = 100;
                        uint eotfCurve = 1;
                        double gamma = 2.2;
                        uint gammaFormula = (uint)GammaFormulas.BT1886_MINMAX;
                        double gammaAdjust = 1;
                        double tempD = 0;
                        uint min_max = 0;

                        if (action.Parameters.Length > 0)
                        {
                            if (double.TryParse(action.Parameters[0], out tempD))
                            {
                                minLum = tempD;
                            }
                        }

                        if (action.Parameters.Length > 1)
                        {
                            if (double.TryParse(action.Parameters[1], out tempD))
                            {
                                peakLum = tempD;
                            }
                        }

                        if (action.Parameters.Length > 2)
                        {
                            // uint.TryParse writes into min_max even on failure. Only a successful
                            // parse is copied to eotfCurve, so an unparsable third parameter
                            // leaves the curve at 1.
                            if (uint.TryParse(action.Parameters[2], out min_max))
                            {
                                eotfCurve = min_max;
                            }
                        }

                        if (action.Parameters.Length > 3)
                        {
                            if (double.TryParse(action.Parameters[3], out tempD))
                            {
                                gamma = tempD;
                            }
                        }

                        if (action.Parameters.Length > 4)
                        {
                            GammaFormulas gm = GammaFormulas.BT1886_MINMAX;
                            // Enum.TryParse accepts either a member name or a numeric string. Only
                            // the formulas tested below change gammaFormula; any other parsed
                            // member leaves the BT1886_MINMAX default.
                            if (Enum.TryParse(action.Parameters[4], out gm))
                            {
                                // defaults to GammaFormula.BT1886_MINMAX in init
                                if (gm == GammaFormulas.BT1886_MINMAX)
                                {
                                    gammaFormula = (uint)GammaFormulas.BT1886_MINMAX;
                                }
                                if (gm == GammaFormulas.BT1886_MINMAX_RATIO)
                                {
                                    gammaFormula = (uint)GammaFormulas.BT1886_MINMAX_RATIO;
                                }
                                else if (gm == GammaFormulas.StdGamma)
                                {
                                    gammaFormula = (uint)GammaFormulas.StdGamma;
                                }
                            }
                        }

                        if (action.Parameters.Length > 5)
                        {
                            if (double.TryParse(action.Parameters[5], out tempD))
                            {
                                gammaAdjust = tempD;
                            }
                        }

                        // All six values go into one queued Write_Gamma_To_HDR command, which the
                        // action waits for.
                        Write_Gamma_To_HDR writeGammaToPqCmd = new Write_Gamma_To_HDR(displayResponse, eotfCurve, gamma, peakLum, minLum, gammaFormula, gammaAdjust);
                        DirectHardwareCommand writeCommand = new DirectHardwareCommand(writeGammaToPqCmd);
                        IOManager.Instance.EnqueueSyncCommand(writeCommand);
                        writeCommand.WaitHandle.WaitOne();
                    }
                    break;

                case DisplayActions.SET_COLOR_ADJUSTMENT_POINT:
                    // The first parameter selects the adjustment point either by index or by
                    // percentage: "0" or "50" give point 0, "1" or "75" give 1, and "2" or "100"
                    // give 2. Matching is exact string comparison, so "50.0" or " 50" is rejected.
                    if ((displayResponse != null) && (action.Parameters.Count()) > 0)
                    {
                        string valIn = action.Parameters[0];
                        int point = -1;
                        if (valIn.Equals("0") || valIn.Equals("50"))
                        {
                            point = 0;
                        }
                        else if (valIn.Equals("1") || valIn.Equals("75"))
                        {
                            point = 1;
                        }
                        else if (valIn.Equals("2") || valIn.Equals("100"))
                        {
                            point = 2;
                        }
                        else
                        {
                            AppLogger.LogMessage(LoggingCategory.Error, "Invalid parameter for DISPLAYACTION.SET_COLOR_ADJUSTMENT_POINT; " + valIn);
                            // This break leaves the whole switch. No hardware command is sent, and
                            // the action still returns true after logging.
                            break;
                        }

                        Set_Color_Adjustment_Point setSapCommand = new Set_Color_Adjustment_Point(displayResponse, point);
                        DirectHardwareCommand writeCommand = new DirectHardwareCommand(setSapCommand);
                        IOManager.Instance.EnqueueSyncCommand(writeCommand);
                        writeCommand.WaitHandle.WaitOne();
                    }
                    break;

                case DisplayActions.SET_ABSOLUTE_BRIGHTNESS:
                    // Requires exactly three parameters, read as minimum, mid and maximum
                    // brightness. Any other count does nothing.
                    if ((displayResponse != null) && (action.Parameters.Count()) == 3)
                    {
                        double absMin = 0;
                        double absMid = 0;
                        double absMax = 0;

                        // All three values must parse. Each is then rounded to an integer with
                        // midpoint-away-from-zero, so 2.5 becomes 3, -2.5 becomes -3 and 2.4
                        // becomes 2. The three integers are sent as one queued command.
                        if ((double.TryParse(action.Parameters[0], out absMin)) &&
                            (double.TryParse(action.Parameters[1], out absMid)) &&
                            (double.TryParse(action.Parameters[2], out absMax)))
                        {
                            // Absolute Brightness won't accept fractional values
                            int iMin = (int)Math.Round(absMin, MidpointRounding.AwayFromZero);
                            int iMid = (int)Math.Round(absMid, MidpointRounding.AwayFromZero);
                            int iMax = (int)Math.Round(absMax, MidpointRounding.AwayFromZero);

                            Set_Absolute_Brightness absLumCmd = new Set_Absolute_Brightness(displayResponse, iMin, iMid, iMax);
                            DirectHardwareCommand writeCommand = new DirectHardwareCommand(absLumCmd);
                            IOManager.Instance.EnqueueSyncCommand(writeCommand);
                            writeCommand.WaitHandle.WaitOne();
                        }
                        else
                        {
                            // One bad value rejects all three. The log lists every raw parameter
                            // so the offending one can be seen.
                            string logErrorMessage = string.Format("Invalid parameters for DISPLAYACTION.SET_ABSOLUTE_BRIGHTNESS: {0}, {1}, {2}",
                                action.Parameters[0], action.Parameters[1], action.Parameters[2]);
                            AppLogger.LogMessage(LoggingCategory.Error, logErrorMessage);
                        }
                    }
                    break;

                case DisplayActions.LOAD_1D:
                case DisplayActions.LOAD_3D:
                    if ((displayResponse != null))
                    {
                        //user interaction
                        bool promptUser = false;
                        string filePath = string.Empty;
                        string fileDirectory = string.Empty;
                        // Files are resolved in this order. With no parameter the user is
                        // prompted. Otherwise the parameter is tried first as a path relative to
                        // the workflow directory, then as given, then as a directory that becomes
                        // the dialog's starting folder. Anything else falls back to a prompt that
                        // starts in the workflow directory.
                        if (action.Parameters.Count() == 0)
                        {
                            promptUser = true;
                        }
                        else
                        {
                            var pathInput = action.Parameters[0];
                            var WorkflowRelativePath = Path.Combine(Bootstrapper.GetSpecialPath(CalMAN_Directories.Workflow), pathInput);
                            if (File.Exists(WorkflowRelativePath))
                            {
                                filePath = WorkflowRelativePath;
                            }
                            else if (File.Exists(pathInput))
                            {
                                filePath = pathInput;
                            }
                            else if (Directory.Exists(pathInput))
                            {
                                promptUser = true;
                                fileDirectory = pathInput;
                            }
                            else
                            {
                                promptUser = true;
                            }
                        }

                        if (promptUser)
                        {
                            // The dialog is created and shown inside DoSendSync_. filePath is
                            // assigned inside the lambda and read after the call, so the code
                            // depends on the lambda having run by the time DoSendSync_ returns.
                            CalUISync.Instance.DoSendSync_(a =>
                            {
                            System.Windows.Forms.OpenFileDialog ofd1 = new System.Windows.Forms.OpenFileDialog();
                            ofd1.InitialDirectory = Bootstrapper.GetSpecialPath(CalMAN_Directories.Workflow);

                            if (!String.IsNullOrEmpty(fileDirectory))
                            {
                                ofd1.InitialDirectory = fileDirectory; 
                            }
                            // The filter joins, with '|', each distinct search filter from the
                            // configured input cube formats. LOAD_1D then replaces it with the
                            // single 1D LUT filter.
                            var formatFilter = ConfigurationManager.InputCubeFormats.Select(format => format.FileSearchFilter).Distinct();
                            ofd1.Filter = String.Join("|", formatFilter);

                            if (enumResult == DisplayActions.LOAD_1D)
                            {
                                ofd1.Filter = "1D LUT (*.1dl)|*.1dl";
                            }

                            var result = ofd1.ShowDialog();
                            if (result == DialogResult.OK)
                            {
                                filePath = ofd1.FileName;
                            }
                            });
                        }
                        // A cancelled dialog or an unresolved path leaves filePath without an
                        // existing file, so nothing is loaded and the action still returns true.
                        if (File.Exists(filePath))
                        {
                            // 3D files go through the generic loader tagged "3D"; 1D files use the
                            // dedicated 1D loader.
                            if (enumResult == DisplayActions.LOAD_3D)
                            {
                                displayResponse.LoadLUT_FromFile(filePath, "3D");
                            }
                            else if (enumResult == DisplayActions.LOAD_1D)
                            {
                                displayResponse.Load1DLutFromFile(filePath);
                            }
                        }
                    }
                    break;

                case DisplayActions.RESET_3D:
                    if ((displayResponse != null))
                    {
                        Reset_3D_LUT_Direct fullReset = new Reset_3D_LUT_Direct(displayResponse);
                        DirectHardwareCommand resetCommand = new DirectHardwareCommand(fullReset);
                        IOManager.Instance.EnqueueSyncCommand(resetCommand);
                        resetCommand.WaitHandle.WaitOne();
                    }
                    break;

                case DisplayActions.RESET_WALL:
                    if (displayResponse != null)
                    {
                        Reset_Wall_Direct fullReset = new Reset_Wall_Direct(displayResponse);
                        DirectHardwareCommand resetCommand = new DirectHardwareCommand(fullReset);
                        IOManager.Instance.EnqueueSyncCommand(resetCommand);
                        resetCommand.WaitHandle.WaitOne();
                    }
                    break;

                // - Calibrations
                case DisplayActions.SETALLGRAYSCALE:
                // All these commands share the auto-cal setup path. The last one or two raw
                // parameters may be booleans that choose whether to skip the setup dialog and
                // whether to suppress the final message, as decoded by EvalFinalTwoParameters.
                case DisplayActions.SETALLGAMUT:
                case DisplayActions.SETALLGAMUT_SAT:
                case DisplayActions.SETALLCUBE:
                case DisplayActions.SETALLCUBE_LIGHTING:
                case DisplayActions.SET_CUTS_AND_GAINS:
                case DisplayActions.SET_LUMINANCE:
                case DisplayActions.AUTO_CAL_SET:
                case DisplayActions.CreateValidation:
                case DisplayActions.CREATE_ICC:
                    EvalFinalTwoParameters(action.RawParameters, out p, out f);
                    // The action's result is PromptAutoCalSettings' return value. That value is
                    // true once this path is taken, even if the user cancels the dialog.
                    return PromptAutoCalSettings(action, p, f);

                case DisplayActions.AUTO_CAL_CURRENT:
                    EvalFinalTwoParameters(action.RawParameters, out p, out f);
                    bool doLegacy = false;
                    // AUTO_CAL_CURRENT proceeds only for grayscale, gamut, interactive patch set
                    // and ICC profile run types. For None, CreateValidation or any other run type,
                    // doLegacy stays false and the action returns false without prompting.
                    switch (action.CurrentAppContext.CurrentRunType)
                    {
                        case RunType.None:
                            break;

                        case RunType.GrayScale:
                        case RunType.Gamut:
                        case RunType.InteractivePatchset:
                        case RunType.CreateICCProfile:
                            doLegacy = true;
                            break;

                        case RunType.CreateValidation:
                            break;
                    }
                    return doLegacy && PromptAutoCalSettings(action, p, f);

                case DisplayActions.SETALLCUBELIST:
                    // SETALLCUBELIST ignores trailing flags and always shows the setup dialog with
                    // the final message enabled.
                    return PromptAutoCalSettings(action, false, false);

                case DisplayActions.CGT_SET_MATRIX_1DLUT:
                    return DoCGT_SET_MATRIX_1DLUT(action);

                case DisplayActions.CGT_SET_MATRIX_MDFF:
                    return DoCGT_SET_MATRIX_MDFF(action);

                case DisplayActions.CGT_SEND_MDFF:
                    return SendMDFF(action);

                case DisplayActions.CGT_RETARGET_3DL:
                    return DoCGT_RETARGET_3DL(action);

                case DisplayActions.AUTO_CAL_WallAllPanels:
                    // The configured read direction picks the wall order. Columns calls the LR
                    // routine, which walks each row across its columns. Anything else calls the TB
                    // routine, which walks each column down its rows.
                    if (action.IO_Context.Options.UI_Options.UniformityReadDirection == UniformityReadDirections.Columns)
                    {
                        CalibrateWallLR(action);
                    }
                    else
                    {
                        CalibrateWallTB(action);
                    }
                    break;

                case DisplayActions.GO_DARK:
                    // No completion callback is given here, whereas the private
                    // MeasureDisplayCleanup helper supplies one and blocks until it fires.
                    DisplayMatchingVM.MeasureDisplayCleanup(action.CurrentAppContext, action.IO_Context, null);
                    break;

                case DisplayActions.AUTO_CAL_WallAllPanelsLR:
                    CalibrateWallLR(action);
                    break;

                case DisplayActions.AUTO_CAL_WallAllPanelsTB:
                    CalibrateWallTB(action);
                    break;

                case DisplayActions.AUTO_CAL_WallPanel:
                    // Single-panel calibration first tries to locate the panel from the MonitorID
                    // control. If the control holds a set value and a wall segment has that
                    // monitor ID, the segment's zero-based column and row are used.
                    DynamicControl monitorControl = action.IO_Context.DisplayResponse.AvailableControls
                        .FirstOrDefault(control => control.Key == CalDisplay.MonitorID_Key);

                    int currMonCol = -1;
                    int currMonRow = -1;
                    if ((monitorControl != null) && (monitorControl.Value != DisplayWallSegment.NotSet.Value))
                    {
                        DisplayWallSegment displaySegment = action.IO_Context.DisplayResponse.WallSegments.FirstOrDefault(
                            segment => segment.MonitorID.Value == monitorControl.Value);

                        if (displaySegment != null)
                        {
                            currMonCol = displaySegment.ZeroIndexCol;
                            currMonRow = displaySegment.ZeroIndexRow;
                        }
                    }

                    // When no segment was found, both values stay -1 and the position falls back
                    // to the uniformity data's current column and row.
                    if ((currMonCol == -1) && (currMonRow == -1))
                    {
                        currMonCol = action.IO_Context.Data.UniformityData.CurrentCol;
                        currMonRow = action.IO_Context.Data.UniformityData.CurrentRow;
                    }

                    // The target is 100 when measured white is used and the configured white level
                    // otherwise. A numeric first parameter overrides either.
                    double targetLuminance = action.IO_Context.Options.UseMeasuredWhite ? 100.0 : action.IO_Context.Options.WhiteLevelTarget;

                    double paramLum;
                    if ((action.Parameters.Length > 0) && (double.TryParse(action.Parameters[0], out paramLum)))
                    {
                        targetLuminance = paramLum;
                    }

                    // isSingleCommand is true and the message is empty, so no prompt is shown for
                    // a lone panel.
                    DoWallPanelCalibration(action.CurrentAppContext, action.IO_Context, currMonCol, currMonRow, targetLuminance, true, "");
                    break;

                case DisplayActions.SetupVideoWall:
                    // The wall configuration window is opened through DoSendSync_, using the app
                    // context captured at the top of the method.
                    CalUISync.Instance.DoSendSync_(a => { appContext.ShowWallConfigWindow(); });
                    break;

                case DisplayActions.SetClientProfileID:
                    // The profile ID must parse as a byte (0-255). It replaces the low byte of
                    // MemoryID and keeps the high byte. For example, MemoryID 0x1234 with profile
                    // 5 becomes 0x1200 + 5 = 0x1205.
                    if ((action.RawParameters.Length > 0))
                    {
                        byte profileID;
                        if (byte.TryParse(action.RawParameters[0], out profileID))
                        {
                            ushort resetMask = 0xff00;
                            ushort combinedMask = (ushort)((ushort)(action.IO_Context.DisplayResponse.MemoryID & resetMask) + profileID);
                            action.IO_Context.DisplayResponse.MemoryID = combinedMask;
                            return true;
                        }
                        else if (byte.TryParse(action.Parameters[0], out profileID))
                        {
                            ushort resetMask = 0xff00;
                            ushort combinedMask = (ushort)((ushort)(action.IO_Context.DisplayResponse.MemoryID & resetMask) + profileID);
                            action.IO_Context.DisplayResponse.MemoryID = combinedMask;
                            return true;
                        }
                    }
                    return false;

                case DisplayActions.SetDatapointsByKey:
                    if ((action.RawParameters.Length > 0))
                    {
                        // We don't care if the case is wrong
                        string key = action.Parameters[0];
                        // The upper-cased key is compared with DataPointsAvailable keys. If no set
                        // matches, the active DataPoints are left unchanged.
                        key = key.ToUpper();

                        DatapointSetDescription datapointSet = action.IO_Context.DisplayResponse.DataPointsAvailable.FirstOrDefault(d => d.Key == key);
                        if (datapointSet != null)
                        {
                            action.IO_Context.DisplayResponse.DataPoints = datapointSet;
                        }
                    }
                    break;

                case DisplayActions.SetProperty:
                    if ((action.RawParameters.Length == 2))
                    {
                        // With exactly two raw parameters (a name and a value), the action's
                        // result is TrySetProperty's result. Any other count falls through and
                        // returns true.
                        return action.IO_Context.DisplayResponse.TrySetProperty(action.RawParameters[0], action.RawParameters[1]);
                    }
                    break;

                case DisplayActions.SetDDC:
                    // Parameters are a control key and a numeric value. The action returns false
                    // when the key matches no control or the value is not a double. Any count
                    // other than two returns true without changing anything.
                    if ((action.Parameters.Length == 2))
                    {
                        DynamicControl ddcControl = action.IO_Context.DisplayResponse.AvailableControls.FirstOrDefault(c => c.Key == action.Parameters[0]);
                        if (ddcControl != null)
                        {
                            double dValue;
                            if (double.TryParse(action.Parameters[1], out dValue))
                            {
                                ddcControl.Value = dValue;
                                return true;
                            }
                        }
                        return false;
                    }
                    break;

                case DisplayActions.SaveConfig:
                    // action.Parameters[0]: Directory or file name.
                    // action.Parameters[1]: File name(When [0] is Directory).
                    string calmanDirectory = Bootstrapper.GetSpecialPath(CalMAN_Directories.Workflow);
                    // Examples of how the save path is resolved. ("C:\Cfg", "panel") with an
                    // existing C:\Cfg gives C:\Cfg\panel. ("panel"), which has no separator, gives
                    // the workflow directory plus panel. A single existing directory makes
                    // saveFile equal calmanDirectory, which sends the code to the save dialog
                    // below.
                    string saveFile = "";
                    if (action.Parameters.Length > 0)
                    {
                        // Check whether parameters are file or directory.
                        saveFile = action.Parameters[0];

                        if (Directory.Exists(action.Parameters[0]))
                        {
                            calmanDirectory = action.Parameters[0];
                        }

                        if (action.Parameters.Length == 2)
                        {
                            saveFile = Path.Combine(calmanDirectory, action.Parameters[1]);
                        }
                        else
                        {
                            if (!action.Parameters[0].Contains(Path.DirectorySeparatorChar))
                            {
                                saveFile = Path.Combine(calmanDirectory, action.Parameters[0]);
                            }
                        }

                        // Check whether parameters is invalid count and save file directory is not valid.
                        if ((action.Parameters.Length > 2) || (!Directory.Exists(Path.GetDirectoryName(saveFile))))
                        {
                            // An invalid count or a missing target directory is only logged.
                            // Execution continues with the resolved saveFile.
                            AppLogger.LogMessage(LoggingCategory.Information, "INVALID:  " + action);
                        }
                    }

                    // A usable name is saved without a dialog, after the current local time in the
                    // general short format is added to it. The '/' and ':' characters in that time
                    // text are replaced by '-', since they cannot appear in Windows file names.
                    if ((saveFile != "") && (saveFile != calmanDirectory))
                    {
                        DateTime time = DateTime.Now;
                        string timeStamp = time.ToString("g");
                        timeStamp = timeStamp.Replace("/", "-");
                        timeStamp = timeStamp.Replace(":", "-");
                        // With no extension the name gets "_<stamp>.ccex". Otherwise the stamp
                        // goes before the last dot, so "panel.json" becomes "panel_<stamp>.json".
                        if (!Path.HasExtension(saveFile))
                        {
                            saveFile = saveFile + "_" + timeStamp + ".ccex";
                        }
                        else
                        {
                            saveFile = saveFile.Substring(0, saveFile.LastIndexOf(".")) + "_" + timeStamp + saveFile.Substring(saveFile.LastIndexOf("."));
                        }
                        // The SaveConfig result is ignored on this path, unlike the dialog path
                        // below, which reports success or failure to the user.
                        action.IO_Context.DisplayResponse.SaveConfig(saveFile);
                    }
                    else
                    {
                        SaveFileDialog sfd = null;
                        DialogResult result = System.Windows.Forms.DialogResult.Cancel;

                        // sfd and result are assigned inside the lambda and read afterwards.
                        // result starts as Cancel, so a lambda that never sets it counts as a
                        // cancel.
                        CalUISync.Instance.DoSendSync_(a =>
                        {
                            sfd = new System.Windows.Forms.SaveFileDialog();
                            sfd.CheckFileExists = false;
                            sfd.InitialDirectory = calmanDirectory;
                            sfd.Filter = "CalMAN Calibration EXchange(*.ccex)|*.ccex";
                            result = sfd.ShowDialog();
                        });

                        if (result == DialogResult.OK)
                        {
                            if (action.IO_Context.DisplayResponse.SaveConfig(sfd.FileName))
                            {
                                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_WRITTEN").Replace("{0}", sfd.FileName), "", System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            else
                            {
                                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_NOT_WRITTEN").Replace("{0}", sfd.FileName), "", System.Windows.Forms.MessageBoxIcon.Error);
                            }
                        }
                    }
                    break;

                case DisplayActions.RestoreConfig:
                    // action.Parameters[0]: File name.
                    if (action.Parameters.Length > 0)
                    {
                        // With a parameter, the file is restored directly and the outcome is not
                        // reported. Otherwise a JSON file dialog is shown and the outcome is
                        // reported through a localized message.
                        action.IO_Context.DisplayResponse.RestoreConfig(action.RawParameters[0]);
                    }
                    else
                    {
                        OpenFileDialog ofd = null;
                        DialogResult result = System.Windows.Forms.DialogResult.Cancel;

                        CalUISync.Instance.DoSendSync_(a =>
                        {
                            ofd = new System.Windows.Forms.OpenFileDialog();
                            ofd.CheckFileExists = false;
                            ofd.Filter = "JSON files(*.json)|*.json";
                            result = ofd.ShowDialog();
                        });

                        if (result == DialogResult.OK)
                        {
                            if (action.IO_Context.DisplayResponse.RestoreConfig(ofd.FileName))
                            {
                                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_IMPORT_OK").Replace("{0}", ofd.FileName), "", System.Windows.Forms.MessageBoxIcon.Information);
                            }
                            else
                            {
                                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_IMPORT_NG").Replace("{0}", ofd.FileName), "", System.Windows.Forms.MessageBoxIcon.Error);
                            }
                        }
                    }
                    break;

                case DisplayActions.DisconnectAll:
                    // ToList takes a snapshot of the connected displays, so RemoveDisplay can
                    // change the manager's collection while the loop runs.
                    foreach (var display in appContext.TheContextManager.ConnectedDisplayResponses.ToList())
                    {
                        appContext.TheContextManager.RemoveDisplay(display);
                    }
                    break;

                case DisplayActions.UploadValidation:
                    // Unlike the RESET_ICC case, this reset runs directly through DoExecutePublic
                    // rather than the IOManager queue, and a failure is only logged.
                    Reset_ICC validationReset = new Reset_ICC(action.IO_Context.DisplayResponse);

                    if (validationReset.DoExecutePublic() == false)
                    {
                        AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, "UploadValidation: CommitUpdate failed");
                    }
                    break;

                case DisplayActions.UserDir:
                    FolderBrowserDialog userDirFolderBrowserDialog1 = null;
                    // Needs at least one parameter and a workflow user field named "Directory";
                    // the parameter's content is not used. On OK the field's Value becomes the
                    // selected folder; on cancel the field is left as it was.
                    if (action.Parameters.Length > 0)
                    {
                        var userFieldSource = action.CurrentAppContext.CurrentWorkflow.UserFieldSource;
                        if (userFieldSource.PropertyNames.Contains("Directory"))
                        {
                            var directoryDF = userFieldSource.UserFields.First(x => x.Key == "Directory");

                            DialogResult result = System.Windows.Forms.DialogResult.Cancel;
                            CalUISync.Instance.DoSendSync_(a =>
                            {
                                userDirFolderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
                                result = userDirFolderBrowserDialog1.ShowDialog();
                            });

                            if (result == DialogResult.OK)
                            {
                                directoryDF.Value = userDirFolderBrowserDialog1.SelectedPath;
                            }
                        }
                    }

                    break;
            }

            //------------
            // Log
            AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("...DisplayActionAgent Finished {0}", enumResult));
            return true;
        }

        /// <summary>
        /// Writes an alternating red/green spike pattern onto the GrayscaleLUTPoint values of the
        /// active grayscale LUT. Returns the total number of LUT entries.
        /// </summary>
        private static int DoSpike1DLUT(IAppAction action, bool isAnchor, bool allThree = false)
        {
            LuminanceTypes topColor = LuminanceTypes.GreenLuminance;
            List<KeyValuePair<int, GrayscaleLUTPoint>> lut = action.IO_Context.DisplayResponse.ActiveGrayscaleLUT.LUT.ToList();
            int lutCount = lut.Count;

            // If anchor, only the middle point is modified.
            if (isAnchor)
            {
                // With fewer than two entries there is no middle point to pick, so nothing is
                // changed and the count is returned at once.
                if (lut.Count < 2)
                {
                    return lutCount;
                }

                // The middle index uses integer division: 5 entries give (5-1)/2 = 2, and 4
                // entries give (4-1)/2 = 1, the lower of the two middle points.
                int index = ((lut.Count - 1) / 2);

                lut = lut.GetRange(index, 1);
            }

            foreach (KeyValuePair<int, GrayscaleLUTPoint> kp in lut)
            {
                GrayscaleLUTPoint dataPoint = kp.Value;

                // Alternate between Red high / Green low and Red low / Green high
                if (topColor == LuminanceTypes.GreenLuminance)
                {
                    // The first point processed gets red at its RGB maximum and green at its
                    // minimum, the next gets the reverse, and so on; for four entries, red runs
                    // max, min, max, min. topColor only records which half of the pattern comes
                    // next. When blue is included, it follows red.
                    dataPoint.Red = dataPoint.RGB_Info.Max;
                    dataPoint.Green = dataPoint.RGB_Info.Min;
                    if (isAnchor || allThree)
                    {
                        dataPoint.Blue = dataPoint.RGB_Info.Max;
                    }

                    topColor = LuminanceTypes.BlueLuminance;
                }
                else
                {
                    dataPoint.Red = dataPoint.RGB_Info.Min;
                    dataPoint.Green = dataPoint.RGB_Info.Max;
                    if (isAnchor || allThree)
                    {
                        dataPoint.Blue = dataPoint.RGB_Info.Min;
                    }
                    topColor = LuminanceTypes.GreenLuminance;
                }
            }

            return lutCount;
        }

        /// <summary>
        /// Builds or reuses a DatapointSetDescription whose mask matches the grayscale alignment
        /// points, fills its RGB points from a template set, and makes it the display's active data
        /// point set. Returns false only when registering a new description fails.
        /// </summary>
        private static bool DoPointAlignment(IAppAction action)
        {
            string pointSetKey;
            GrayScaleDataSet grayData = action.IO_Context.Data.GrayScaleData;

            // One bit per 8-bit code value, 256 in all. Alignment points outside 0-255 set no bit.
            BitArray alignmentPoints8 = new BitArray(256);

            // A value of -1 marks an alignment point that has not been given a bit value. Any such
            // point aborts the action with an exception rather than a false return.
            if (grayData.AlignmentPoints.Any(ap => ap < 0))
            {
                throw new Exception("Alignment Points Not Assigned. Invalid values (-1) need to be assigned a valid bit value.");
            }

            if (grayData.AlignmentPoints.Any())
            {
                for (int k = 0; k <= 255; k++)
                {
                    alignmentPoints8[k] = grayData.AlignmentPoints.Contains(k);
                }
            }

            // Without a parameter, the key is the number of active bits followed by the calculated
            // tag. For example, 11 alignment points give "11" followed by
            // DatapointSetDescription.CalculatedTag.
            if (action.Parameters.Length > 0)
            {
                pointSetKey = action.Parameters[0];
            }
            else
            {
                pointSetKey = string.Format("{0}{1}", alignmentPoints8.CountActiveBits(), DatapointSetDescription.CalculatedTag);
            }

            bool isDestRange8 = action.IO_Context.Options.IsVideoLevels;

            // An existing set is reused only if both its key and its supported range match the
            // current video/full setting. Otherwise a new description is created for that range.
            NominalRanges nominalRangeToTarget = isDestRange8 ? NominalRanges.Video : NominalRanges.Full;
            DatapointSetDescription destinationDatapointSet = action.IO_Context.DisplayResponse.DataPointsAvailable.FirstOrDefault(
                d => (d.Key == pointSetKey) && d.SupportedRanges == nominalRangeToTarget);

            bool addNewDescription = false;

            if (destinationDatapointSet == null)
            {
                addNewDescription = true;
                destinationDatapointSet = new DatapointSetDescription(isDestRange8);
                destinationDatapointSet.Key = pointSetKey;
            }

            // The mask is rewritten even on a reused set, so the set's point list below is rebuilt
            // from the current alignment points.
            destinationDatapointSet.DataPointMask = alignmentPoints8.BitArrayToString();

            // Use the first point set that has DataPoints... Usually this will just be the ActiveDataPoints.
            DatapointSetDescription templateDatapointSet = action.IO_Context.DisplayResponse.DataPoints;

            // If the active set has no RGB points, the first available set that has any becomes
            // the template. If there is none, the method throws.
            if (templateDatapointSet.RGB_Points.Count() == 0)
            {
                templateDatapointSet = action.IO_Context.DisplayResponse.DataPointsAvailable
                    .FirstOrDefault(d => d.RGB_Points.Count() > 0);
            }

            if (templateDatapointSet == null)
            {
                throw new Exception("No DataPoint Sets on which to base a new DatapointSetDescription");
            }

            destinationDatapointSet.StepNative = templateDatapointSet.StepNative;
            destinationDatapointSet.StepSize = templateDatapointSet.StepSize;

            var pointList = new List<LUT_Point_XML>();
            for (int i = 0; i < destinationDatapointSet.DataPoint_8Bit_BitArray.Count; i++)
            {
                // If this Point is active in the mask
                if (destinationDatapointSet.DataPoint_8Bit_BitArray[i])
                {
                    // Each active bit becomes an RGB point whose limits, default, scalar and step
                    // come from the template's first point. If the template also has a point at
                    // the same index with the same bit level, that point's step values replace the
                    // first point's.
                    LUT_Point_XML point = destinationDatapointSet.Get_RGB_Point(i, action.IO_Context.DisplayResponse.IsVideo) as LUT_Point_XML;
                    LUT_Point_XML template = templateDatapointSet.RGB_Points.First();
                    point.Max = template.Max;
                    point.Min = template.Min;
                    point.Default = template.Default;
                    point.LinearScalar = template.LinearScalar;
                    point.StepSize = template.StepSize;
                    point.StepNative = template.StepNative;

                    if ((templateDatapointSet.RGB_Points.Count() > i) && (point.Bit == templateDatapointSet.RGB_Points[i].Bit))
                    {
                        LUT_Point_XML sourcePoint = templateDatapointSet.RGB_Points[i];
                        point.StepSize = sourcePoint.StepSize;
                        point.StepNative = sourcePoint.StepNative;
                    }

                    pointList.Add(point);
                }
            }

            destinationDatapointSet.RGB_Points = pointList.ToArray();

            if ((templateDatapointSet.Luma_Points != null) && (templateDatapointSet.Luma_Points.Any()))
            {
                // Luma points are filled only when the template itself has luma points, and they
                // receive the same point list as RGB.
                destinationDatapointSet.Luma_Points = pointList.ToArray();
            }

            destinationDatapointSet.Name = destinationDatapointSet.Key;

            bool retval = true;
            // Only a newly created description is registered with the display's point alignment
            // collection. A reused set came from DataPointsAvailable, so it leaves retval true.
            if (addNewDescription)
            {
                retval = action.IO_Context.DisplayResponse.Display.UpdatePointAlignmentCollection(destinationDatapointSet);
            }

            // The set becomes active whether or not registration succeeded.
            action.IO_Context.DisplayResponse.DataPoints = destinationDatapointSet;
            return retval;
        }

        /// <summary>
        /// Retargets an existing 3D LUT file. The first parameter must name an existing file. That
        /// file is run through CGT with the command PickCGTCmd chooses for "NONE", and the output
        /// is uploaded with CGT_Lut. Returns true only when every step succeeded.
        /// </summary>
        private static bool DoCGT_RETARGET_3DL(IAppAction action)
        {
            bool eval = false;

            CalColorLibCOM theColorLibCOM = action.IO_Context.GetColorLibCOM();
            CubeCalibrationTypes calType;
            CGTCommand cgt;
            string errorMessage = null;

            // A missing parameter gives a null path, and File.Exists(null) is false. Both a
            // missing and a nonexistent file therefore return false, and that branch writes no log
            // entry.
            string sourceFile = action.Parameters.Count() > 0 ? action.Parameters[0] : null;
            if (!File.Exists(sourceFile))
            {
                errorMessage = "Input file does not exist: " + sourceFile;
            }
            else
            {
                if (!PickCGTCmd(action, "NONE", out calType, out cgt))
                {
                    errorMessage = "PickCGTCmd() failed.";
                }
                else
                {
                    // The output path is the input name with ".3dl" appended, so input.cube
                    // becomes input.cube.3dl next to the source.
                    theColorLibCOM.SetCGTCommand(cgt.Command);

                    // output name arbitrary
                    string outputFile = sourceFile + ".3dl";

                    // Blocking IO starts before the CGT run and ends after the upload, on both
                    // success and failure. The status text goes from retargeting to uploading in
                    // between.
                    IOManager.Instance.StartBlockingIO(action.IO_Context, new BlockingIOEventArg(action.IO_Context.DisplayResponse.DisplayName));
                    System.Threading.Thread.Sleep(500);
                    // The status messages are localized templates whose {0} is replaced with the
                    // file being processed.
                    IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("Retargeting").Replace("{0}", sourceFile ?? ""), false);

                    if (!theColorLibCOM.ExecuteCGT(sourceFile, outputFile))
                    {
                        errorMessage = "ExecuteCGT(" + sourceFile + ") failed.";
                    }
                    else
                    {
                        IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("Uploading").Replace("{0}", outputFile ?? ""), false);

                        if (!action.IO_Context.DisplayResponse.CGT_Lut(outputFile))
                        {
                            errorMessage = "CGT_Lut(" + outputFile + ") failed.";
                        }
                    }
                    IOManager.Instance.EndBlockingIO(action.IO_Context, new BlockingIOEventArg(action.IO_Context.DisplayResponse.DisplayName));
                }
                AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, errorMessage);
                eval = errorMessage == null;
            }
            return eval;
        }

        /// <summary>
        /// Measures the Lightning_LUT patch set, writes the readings to an MDFF file, and runs the
        /// MatrixRamp CGT command on it. The result is uploaded either as an ICC profile or through
        /// CGT_PreMatrixPost. Returns false as soon as any stage fails.
        /// </summary>
        private static bool DoCGT_SET_MATRIX_1DLUT(IAppAction action)
        {
            string cgtCSVName = action.CurrentAppContext.ConfigManager.CGTPatchSets["Lightning_LUT"];
            // The configured patch set name is resolved to a CSV beside the displays XML file; a
            // name X becomes X.csv in that folder.
            cgtCSVName = Path.Combine(Path.GetDirectoryName(action.CurrentAppContext.ConfigManager.LoaderFileInfo.DisplaysXmlPath), cgtCSVName + ".csv");

            action.IO_Context.Options.CGT_Patchset_CSV = cgtCSVName;
            // The run type is switched to CreateValidation, and the patch set path is stored in
            // the options, before METER.READALL is run through the meter agent.
            action.CurrentAppContext.SetRunType(RunType.CreateValidation);
            MeterActionAgent.ExecuteMeterCommand(new DecodedAppAction("METER.READALL", new AppActionContainer(), action.CurrentAppContext, action.IO_Context));

            string inputFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(cgtCSVName) + ".mdff");
            string mdffFile = "";
            AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, "Calling MarshalMeasurementsToMDFF (" + inputFile);
            // MarshalMeasurementsToMDFF receives the suggested temp path and returns the actual
            // MDFF path through the ref argument. From here on, that returned path is used instead
            // of inputFile.
            bool retVal = Utility.MarshalMeasurementsToMDFF(inputFile, action.IO_Context, ref mdffFile);
            AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("MarshalMeasurementsToMDFF returned {0}", retVal));
            if (retVal)
            {
                CubeCalibrationTypes calType;
                CGTCommand cgt;
                if (!PickCGTCmd(action, "MatrixRamp", out calType, out cgt))
                {
                    string error = "CalibrateCGT: No suitable CGT Command found.";
                    AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, error);
                    // In unit tests the message box is skipped and only the log records the
                    // failure.
                    if (!action.CurrentAppContext.IsUnitTestRunning)
                    {
                        UI_IUserInteraction.ShowUserMessage(Localizer.LOC("CGT_NO_SUITABLE_CMDLINE"), "", System.Windows.Forms.MessageBoxIcon.Information);
                    }
                    return false;
                }

                // Process the color data and write it to the output file
                CalColorLibCOM theColorLibCOM = action.IO_Context.GetColorLibCOM();
                retVal = theColorLibCOM.SetCGTCommand(cgt.Command);
                string outputFile = Path.ChangeExtension(mdffFile, cgt.Format);
                // The advanced check must come first, because "/iccprofileadvanced" also contains
                // "/iccprofile". Advanced profiles get .icm, plain profiles get .icc, and all
                // other commands keep the extension from the command's Format.
                if(cgt.Command.Contains("/iccprofileadvanced"))
                {
                    outputFile = Path.ChangeExtension(mdffFile, "icm");
                }
                else if (cgt.Command.Contains("/iccprofile"))
                {
                    outputFile = Path.ChangeExtension(mdffFile, "icc");
                }



                if (!retVal)
                {
                    AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, "SetCGTCommand failed. " + cgt.Command);
                    return false;
                }

                AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, "Calling ExecuteCGT " + mdffFile + ", " + outputFile);
                retVal = theColorLibCOM.ExecuteCGT(mdffFile, outputFile);
                AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("ExecuteCGT returned {0}", retVal));

                if (retVal)
                {
                    if (cgt.Command.Contains("/iccprofile") || cgt.Command.Contains("/iccprofileadvanced"))
                    {
                        // Either ICC flag sends the output to the display as an ICC profile. All
                        // other commands go through CGT_PreMatrixPost.
                        retVal = action.IO_Context.DisplayResponse.CGT_ICC(outputFile);

                        AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("CGT_ICC({0}) returned {1}", outputFile, retVal));
                    }
                    else
                    {
                        retVal = action.IO_Context.DisplayResponse.CGT_PreMatrixPost(outputFile);
                        AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("CGT_PreMatrixPost({0}) returned {1}", outputFile, retVal));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Uses the same measurement and MDFF steps as DoCGT_SET_MATRIX_1DLUT, but with the
        /// Matrix_LUT patch set. The MDFF file is handed to CGT_DV directly, without running a CGT
        /// command here.
        /// </summary>
        private static bool DoCGT_SET_MATRIX_MDFF(IAppAction action)
        {
            string cgtCSVName = action.CurrentAppContext.ConfigManager.CGTPatchSets["Matrix_LUT"];
            cgtCSVName = Path.Combine(Path.GetDirectoryName(action.CurrentAppContext.ConfigManager.LoaderFileInfo.DisplaysXmlPath), cgtCSVName + ".csv");

            action.IO_Context.Options.CGT_Patchset_CSV = cgtCSVName;
            action.CurrentAppContext.SetRunType(RunType.CreateValidation);
            MeterActionAgent.ExecuteMeterCommand(new DecodedAppAction("METER.READALL", new AppActionContainer(), action.CurrentAppContext, action.IO_Context));

            string inputFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(cgtCSVName) + ".mdff");
            string mdffFile = "";
            AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, "Calling MarshalMeasurementsToMDFF (" + inputFile);
            bool retVal = Utility.MarshalMeasurementsToMDFF(inputFile, action.IO_Context, ref mdffFile);
            AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("MarshalMeasurementsToMDFF returned {0}", retVal));
            if (retVal)
            {
                // Process the color data and apply it to the display
                retVal = action.IO_Context.DisplayResponse.CGT_DV(mdffFile);
                AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, string.Format("CGT_DV({0}) returned {1}", mdffFile, retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Piece together a proper command string given the resources of a display hardware response, such as how to invoke CGT,
        /// which patch set to use, tuning command flags, etc.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="calType"></param>
        /// <returns></returns>
        private static CGTCommand GetCGTCmd(IAppAction action, CubeCalibrationTypes calType)
        {
            // cubeSize counts the '1' characters in the cube data point mask, so a mask of
            // "1010001" gives 3. Cube-type commands must match this size.
            DisplayHardwareResponse hwr = action.IO_Context.DisplayResponse;

            //	integer size
            int cubeSize = hwr.CubeDataPoints.DataPointMask.Where(c => (c == '1')).Count();

            // The EOTF name is looked up by the options' gamma formula. If the formula is
            // unsupported, eotf stays String.Empty for the EOTF filter below, and the log lists
            // the supported keys.
            bool foundEOTF = CalColorLibCOM.SupportedEOTF.ContainsKey((short)action.IO_Context.Options.GammaFormula);
            string eotf = String.Empty;

            if (foundEOTF)
            {
                eotf = CalColorLibCOM.SupportedEOTF[(short)action.IO_Context.Options.GammaFormula];
            }
            else
            {
                AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, "GetCGTCmd: Unsupported EOTF: " + eotf +
                    ".  Supported EOTFs: " + String.Join(", ", CalColorLibCOM.SupportedEOTF.Keys) +
                    "  Consider Legacy LUT Processing.");
            }

            // CreateValidation bypasses all filtering and takes the display's first CGT entry, or
            // null when the list is empty. Otherwise candidates must share the EOTF; cube and
            // cube-ramp commands must also match cubeSize, while other commands pass on EOTF
            // alone.
            if (action.Command == DisplayActions.CreateValidation.ToString())
            {
                if (hwr.CGT.Length != 0)
                    return new CGTCommand(hwr.CGT[0]);
                else
                    return null;
            }

            // Get all of the commands that are compatible with the Display Response EOTF, integer size
            var possibleCGTCmds = hwr.CGT.Where(v =>
                v.EOTF == eotf &&
                ((!v.IsCube && !v.IsCubeRamp) || ((v.CubeSize == cubeSize)))
            );

            // Add qualifiers for specific CGT types.
            switch (calType)
            {
                // Type-specific filters: Matrix_LUT keeps matrix-LUT commands flagged IsTG,
                // MatrixRampLUT keeps matrix-LUT commands without IsTG, and MatrixRamp keeps
                // IsMatrixRamp commands. Every other type excludes matrix-LUT commands.
                case CubeCalibrationTypes.Matrix_LUT:
                    possibleCGTCmds = possibleCGTCmds.Where(v => v.IsMatrixLUT && v.IsTG);
                    break;
                case CubeCalibrationTypes.MatrixRamp:
                    possibleCGTCmds = possibleCGTCmds.Where(v => v.IsMatrixRamp);
                    break;
                case CubeCalibrationTypes.MatrixRampLUT:
                    possibleCGTCmds = possibleCGTCmds.Where(v => v.IsMatrixLUT && !v.IsTG);
                    break;
                default:
                    possibleCGTCmds = possibleCGTCmds.Where(v => !v.IsMatrixLUT);
                    break;
            }

            // Select first option
            CGTCommand cgt = possibleCGTCmds.FirstOrDefault();
            // No remaining candidate yields null, which PickCGTCmd turns into a false return.
            if (cgt == null)
                return null;

            // Set command option for Full or Limited range.
            if (hwr.CGTVideoScale && action.IO_Context.Options.IsVideoLevels)
                cgt.Command += " /limited";

            // When the display scales video and the workflow uses video levels, " /limited" is
            // appended to the chosen list entry before it is wrapped in a new CGTCommand.
            return new CGTCommand(cgt);

        }


        /// <summary>
        /// Calibrates every assigned panel of the wall, column by column
        /// </summary>
        /// <param name="action"></param>
        private static void CalibrateWallTB(IAppAction action)
        {
            // Target luminance follows the same rule as AUTO_CAL_WallPanel: 100 with measured
            // white, otherwise the configured white level, and a numeric first parameter overrides
            // either.
            double targetLum = action.IO_Context.Options.UseMeasuredWhite ? 100.0 : action.IO_Context.Options.WhiteLevelTarget;

            double paramLum;
            if ((action.Parameters.Length > 0) && (double.TryParse(action.Parameters[0], out paramLum)))
            {
                targetLum = paramLum;
            }

            // The first pass walks the wall in the same column-then-row order as calibration and
            // keeps the last segment whose MonitorID value is not -1. That panel is treated as the
            // current monitor. If none qualifies, column 0, row 0 is used.
            int segCol = 0;
            int segRow = 0;
            for (int col = 0; col < action.IO_Context.DisplayResponse.WallCols; col++)
            {
                for (int row = 0; row < action.IO_Context.DisplayResponse.WallRows; row++)
                {
                    DisplayWallSegment segment = action.IO_Context.DisplayResponse.WallSegments.FirstOrDefault(
                        seg => (seg.ZeroIndexCol == col) && (seg.ZeroIndexRow == row));
                    if (segment.MonitorID.Value != -1)
                    {
                        segCol = col;
                        segRow = row;
                    }
                }
            }

            bool success = true;
            for (int col = 0; col < action.IO_Context.DisplayResponse.WallCols; col++)
            {
                for (int row = 0; row < action.IO_Context.DisplayResponse.WallRows; row++)
                {
                    // The current monitor is passed false as isSingleCommand, and every other
                    // panel is passed true.
                    bool isCurrentMonitor = ((row == segRow) && (col == segCol));

                    DisplayWallSegment segment = action.IO_Context.DisplayResponse.WallSegments.FirstOrDefault(
                        seg => (seg.ZeroIndexCol == col) && (seg.ZeroIndexRow == row));
                    // Unassigned segments are skipped. The first panel that fails or is cancelled
                    // stops both loops: the inner break ends the row loop and the outer check ends
                    // the column loop.
                    if (segment.MonitorID != DisplayWallSegment.NotSet)
                    {
                        string message = string.Format(Localizer.LOC("CALIBRATE_WALL_SEGMENT"), col + 1, row + 1);
                        success = DoWallPanelCalibration(action.CurrentAppContext, action.IO_Context, col, row, targetLum, !isCurrentMonitor, message);
                        if (!success)
                        {
                            break;
                        }
                    }
                }
                if (!success)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Calibrates every assigned panel of the wall, row by row
        /// </summary>
        /// <param name="action"></param>
        private static void CalibrateWallLR(IAppAction action)
        {
            double targetLum = action.IO_Context.Options.UseMeasuredWhite ? 100.0 : action.IO_Context.Options.WhiteLevelTarget;

            double paramLum;
            if ((action.Parameters.Length > 0) && (double.TryParse(action.Parameters[0], out paramLum)))
            {
                targetLum = paramLum;
            }

            // As in the TB routine, but rows form the outer loop, so the current monitor is the
            // last assigned segment in row-then-column order.
            int segCol = 0;
            int segRow = 0;
            for (int row = 0; row < action.IO_Context.DisplayResponse.WallRows; row++)
            {
                for (int col = 0; col < action.IO_Context.DisplayResponse.WallCols; col++)
                {
                    DisplayWallSegment segment = action.IO_Context.DisplayResponse.WallSegments.FirstOrDefault(
                        seg => (seg.ZeroIndexCol == col) && (seg.ZeroIndexRow == row));
                    if (segment.MonitorID.Value != -1)
                    {
                        segCol = col;
                        segRow = row;
                    }
                }
            }

            bool success = true;
            for (int row = 0; row < action.IO_Context.DisplayResponse.WallRows; row++)
            {
                for (int col = 0; col < action.IO_Context.DisplayResponse.WallCols; col++)
                {
                    bool isCurrentMonitor = ((row == segRow) && (col == segCol));

                    DisplayWallSegment segment = action.IO_Context.DisplayResponse.WallSegments.FirstOrDefault(
                        seg => (seg.ZeroIndexCol == col) && (seg.ZeroIndexRow == row));
                    // Unassigned segments are skipped. A failure breaks out of the column loop and
                    // then out of the row loop, leaving the remaining panels uncalibrated.
                    if (segment.MonitorID != DisplayWallSegment.NotSet)
                    {
                        string message = string.Format(Localizer.LOC("CALIBRATE_WALL_SEGMENT"), col+1, row+1);
                        success = DoWallPanelCalibration(action.CurrentAppContext, action.IO_Context, col, row, targetLum, !isCurrentMonitor, message);
                        if (!success)
                        {
                            break;
                        }
                    }
                }
                if (!success)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Decodes up to two trailing boolean parameters. If only the last parses, it becomes
        /// useDefaults. If the last two both parse, the second-to-last is useDefaults and the last
        /// is suppressFinalMessage. A non-boolean last parameter leaves both false. For example,
        /// ("x", "true", "false") gives useDefaults true and suppress false, and ("x", "true")
        /// gives useDefaults true.
        /// </summary>
        private static void EvalFinalTwoParameters(string[] parameters, out bool useDefaults, out bool supressFinalMessage)
        {
            useDefaults = false;
            supressFinalMessage = false;
            if (parameters.Length > 0)
            {
                bool i1 = false;
                bool i2 = false;
                bool fieldCount2 = false;
                bool success1 = bool.TryParse(parameters[parameters.Length - 1], out i1);
                if (parameters.Length > 1)
                {
                    fieldCount2 = bool.TryParse(parameters[parameters.Length - 2], out i2);
                }

                if (success1)
                {
                    if (fieldCount2)
                    {
                        useDefaults = i2;
                        supressFinalMessage = i1;
                    }
                    else
                    {
                        useDefaults = i1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the boolean at parameters[index]. defaultValue is returned instead when the
        /// index is out of range or the text is not "true" or "false" (case-insensitive).
        /// </summary>
        private static bool ParseToBool(string[] parameters, int index, bool defaultValue)
        {
            bool val = defaultValue;
            bool b = true;

            if ((index >= 0) && (index < parameters.Length) && bool.TryParse(parameters[index], out b))
            {
                val = b;
            }

            return val;
        }

        /// <summary>
        /// Runs a CreateValidation-style CGT measurement of the Matrix_LUT patch set. It builds a
        /// synthetic action whose command text carries the patch set name and two true flags,
        /// suppresses the final message, and passes the patch set name as the file to use.
        /// </summary>
        private static void ReadMatrixLUTPatchset(IAppAction action, CalibrationRange calrange)
        {
            string cgtCSVName = Bootstrapper.Instance.ConfigManager.CGTPatchSets["Matrix_LUT"];
            CalibrateCGT(new DecodedAppAction("DISPLAYACTION.CreateValidation(" + cgtCSVName + ", true, true)", new AppActionContainer(), action.CurrentAppContext, action.IO_Context), "Matrix_LUT", calrange, true, cgtCSVName);
        }

        #endregion Execute

        #region Assist Functions

        /// <summary>
        /// Shows the auto-cal setup dialog unless defaults are requested, then runs either the
        /// legacy auto-cals or the CGT path. Always returns true, including when the dialog is
        /// cancelled.
        /// </summary>
        private static bool PromptAutoCalSettings(IAppAction action, bool useDefaults, bool supressFinalMessage)
        {
            bool handled = false;

            MasterAutoCalSetting masterSettings = new MasterAutoCalSetting(action);
            masterSettings.SupressFinalMessage = supressFinalMessage;

            // For SET_LUMINANCE, an integer first parameter becomes the luminance target. Decimals
            // such as "120.5" fail Int32.TryParse and leave the setting as it was.
            if (action.Command == DisplayActions.SET_LUMINANCE.ToString() && action.Parameters.Length > 0)
            {
                int level = 0;
                if (Int32.TryParse(action.Parameters[0], out level))
                {
                    masterSettings.Luminance_Setup.TargetY = level;
                }
            }

            DialogResult result = System.Windows.Forms.DialogResult.Cancel;

            if (!useDefaults)
            {
                CalUISync.Instance.DoSendSync_(a =>
                {
                    IAutoCalSetupWindow autoWin = UI_Provider.NewAutoCalSetupWindow(masterSettings);
                    result = autoWin.ShowDialog();
                });

                if (result == DialogResult.OK)
                {
                    // Save the setting from the AutoCal Setup Window to the Workflow's normal data context
                    action.IO_Context.DisplayResponse.Display.CubeSetup_ForceLegacy = masterSettings.CubeSetup.ForceLegacy;

                    // Legacy commands run the settings' own auto-cals. CGT commands first read the
                    // Matrix_LUT patch set when the display asks for PQ optimization, then run
                    // CalibrateCGT with the cube calibration string chosen in the dialog.
                    if (LegacyCalibrate(action, masterSettings))
                    {
                        masterSettings.ExecuteAutoCals();
                    }
                    else
                    {
                        if (action.IO_Context.DisplayResponse.PatchsetPQOptimization)
                        {
                            ReadMatrixLUTPatchset(action, masterSettings.CubeSetup.CurrentRange);
                        }

                        if (!masterSettings.ICC_Setup.IsCancled && action.Parameters.Length > 1)
                        {
                            // The ICC description entered in the dialog overwrites Parameters[1].
                            // PickCGTCmd reads that slot as the profile description when there are
                            // more than two parameters.
                            action.Parameters[1] = masterSettings.ICC_Setup.ICC_Desc;
                        }

                        CalibrateCGT(action, masterSettings.CubeSetup.CubeCalString, masterSettings.CubeSetup.CurrentRange, supressFinalMessage);
                    }
                }

                handled = true;
            }
            else
            {
                // On the default path, LegacyCalibrate is evaluated once and reused for both the
                // PQ patch-set read and the branch below.
                bool legacy = LegacyCalibrate(action, masterSettings);
                if (action.IO_Context.DisplayResponse.PatchsetPQOptimization && !legacy)
                {
                    ReadMatrixLUTPatchset(action, masterSettings.CubeSetup.CurrentRange);
                }

                if (action.Command != DisplayActions.CreateValidation.ToString())
                {
                    if (legacy)
                    {
                        masterSettings.ExecuteAutoCals();
                    }
                    else
                    {
                        // Unless the type is Custom, the calibration string is regenerated from
                        // the selected type's name. CalibrateCGT uses that string both to pick the
                        // command and to look up the patch set.
                        if (masterSettings.CubeSetup.CubeCalType != CubeCalibrationTypes.Custom)
                        {
                            masterSettings.CubeSetup.CubeCalString = masterSettings.CubeSetup.CubeCalType.ToString();
                        }

                        string defaultPS = masterSettings.CubeSetup.CubeCalString;

                        CalibrateCGT(action, defaultPS, masterSettings.CubeSetup.CurrentRange, supressFinalMessage);
                    }
                }
                else
                {
                    // CreateValidation uses "NONE" as the calibration string and the first
                    // parameter as the patch set path or name.
                    CalibrateCGT(action, "NONE", masterSettings.CubeSetup.CurrentRange, supressFinalMessage, action.Parameters[0]);
                }

                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Returns false (use CGT) in two cases: a command containing "SETALLCUBE" on a CGT-capable
        /// display without forced legacy, or a command containing "CREATE_ICC" on a display without
        /// legacy ICC support. Contains also matches SETALLCUBE_LIGHTING and SETALLCUBELIST.
        /// Everything else, including SETALLGRAYSCALE, is legacy.
        /// </summary>
        private static bool LegacyCalibrate(IAppAction action, MasterAutoCalSetting masterSettings)
        {
            if (action.Command.Contains(DisplayActions.SETALLCUBE.ToString()) &&
                action.IO_Context.DisplayResponse.SupportsCGT && !masterSettings.CubeSetup.ForceLegacy)
            {
                return false;
            }
            else if (action.Command.Contains(DisplayActions.CREATE_ICC.ToString()) && !action.IO_Context.DisplayResponse.LEGACY_ICC)
            {
                return false;
            }
            return true;
        }

        // Parent action is for log, IO context (current workflow) and user interactions (optional, can be created with null)
        public static void CalibrateCGT(IAppAction ParentAction, string calString, CalibrationRange calRange, bool supressFinalMessage, string patchset = "")
        {
            // Picks a CGT command, resolves the patch set CSV, then queues a CGT_Calibrate command
            // and waits for it. Blocking IO starts before setup and is ended both inside the try,
            // before queuing, and again at the end. Errors are logged, not returned.
            CubeCalibrationTypes calType;
            CGTCommand cgt;
            string calString2 = calString;

            // CREATE_ICC always selects its command as MatrixRamp, but the patch set is still
            // looked up under the original calString.
            if (ParentAction.Command == DisplayActions.CREATE_ICC.ToString())
            {
                calString2 = CubeCalibrationTypes.MatrixRamp.ToString();
            }

            if (!PickCGTCmd(ParentAction, calString2, out calType, out cgt))
            {
                string error = "CalibrateCGT: No suitable CGT Command found.";
                AppLogger.LogMessage(LoggingCategory.ThreadedWorkManager, error);
                if (!ParentAction.CurrentAppContext.IsUnitTestRunning)
                {
                    UI_IUserInteraction.ShowUserMessage(Localizer.LOC("CGT_NO_SUITABLE_CMDLINE"), "", System.Windows.Forms.MessageBoxIcon.Information);
                }
                return;
            }

            string cgtCSVName = "";
            Dictionary<string, string> PatchSets = Bootstrapper.Instance.ConfigManager.CGTPatchSets;

            // CreateValidation takes the patch set straight from the argument and skips the 3D LUT
            // reset. Every other command looks up the patch set by calString, using an empty name
            // if it is absent, and resets the 3D LUT synchronously before going on.
            if (ParentAction.Command == DisplayActions.CreateValidation.ToString())
            {
                cgtCSVName = patchset;
            }
            else
            {
                // Query current workflow for PatchSet in Display Configuration
                if (PatchSets.ContainsKey(calString))
                {
                    cgtCSVName = PatchSets[calString];
                }
                else
                {
                    cgtCSVName = string.Empty;
                }

                DirectHardwareCommand resetCommand = new DirectHardwareCommand(new Reset_3D_LUT_Direct(ParentAction.IO_Context.DisplayResponse));
                IOManager.Instance.EnqueueSyncCommand(resetCommand);
                resetCommand.WaitHandle.WaitOne();
            }

            // I should really be able to get a full path to a patchset at this point
            if (!File.Exists(cgtCSVName))
            {
                // A value that is not an existing file is treated as a bare name next to the
                // displays XML file, so X becomes X.csv in that folder.
                cgtCSVName = Path.Combine(Path.GetDirectoryName(Bootstrapper.Instance.ConfigManager.LoaderFileInfo.DisplaysXmlPath), cgtCSVName + ".csv");
            }

            IOManager.Instance.StartBlockingIO(ParentAction.IO_Context, new BlockingIOEventArg(ParentAction.IO_Context.DisplayResponse.DisplayName));

            try
            {
                ParentAction.IO_Context.Options.CGT_Patchset_CSV = cgtCSVName;
                // The MDFF path is the temp folder plus the CSV's base name, so X.csv gives X.mdff
                // in the temp folder; GetTempPath already ends with a separator.
                string inputFile = Path.GetTempPath() + Path.GetFileNameWithoutExtension(cgtCSVName) + ".mdff";
                ParentAction.CurrentAppContext.SetRunType(RunType.CreateValidation);

                CalContext IO_Context = ParentAction.IO_Context;
                IOManager.Instance.EndBlockingIO(ParentAction.IO_Context, new BlockingIOEventArg(""));

                CalData data = ParentAction.IO_Context.Data;

                DisplayActions enumResult;
                AppUtility.EnumTryParse(ParentAction.Command, out enumResult);

                // Drift tracking is enabled only for the Fixed_7, Fixed_9, Fixed_13, Fixed_17 and
                // Fixed_21 types, and only when the display also supports CGT drift tracking.
                bool e = calType == CubeCalibrationTypes.Fixed_7 || calType == CubeCalibrationTypes.Fixed_9 ||
                    calType == CubeCalibrationTypes.Fixed_13 || calType == CubeCalibrationTypes.Fixed_17 ||
                    calType == CubeCalibrationTypes.Fixed_21;
                e = ParentAction.IO_Context.DisplayResponse.CGTDriftTrack && e;
                // The command's DisplayActions value is passed to CGT_Calibrate as an int.
                CGT_Calibrate commandAction = new CGT_Calibrate(data, inputFile, IO_Context, (int)enumResult, cgt, e);
                commandAction.OptionsUpdater = null;
                ContextIOCommand cgtCommand = new ContextIOCommand(commandAction, ParentAction.IO_Context);

                if (supressFinalMessage)
                {
                    // Suppressing the final message marks the command as not last; otherwise it is
                    // marked last in the sequence.
                    cgtCommand.IsLastCommand = CalCommandOrderPosition.Not_Last;
                }
                else
                {
                    cgtCommand.IsLastCommand = CalCommandOrderPosition.Last;
                }

                #region Mac Color Baseline ICC profile
                // the Mac color ICC baseline profile must match the "/supergamma 2.2 /supermatrix sRGB Linear EOTF LUT 1D" of the Windows baseline profile.
                // The Mac baseline profile is created with the /nativecolorspace flag.
                if (cgt.Command.Contains("/icc_mac"))
                {
                    // The baseline profile is built from the same command, with "(Calibrated)"
                    // swapped for "(Baseline)" and /nativecolorspace appended. It is generated
                    // without an input file into BaseLine_Mac.icc in the temp folder and sent to
                    // the display. Afterwards the flag is stripped and the label restored, so the
                    // queued calibration uses the original command.
                    if (cgt.Command.Contains("(Calibrated)"))
                    {
                        cgt.Command = cgt.Command.Replace("(Calibrated)", "(Baseline)");
                    }

                    cgt.Command = cgt.Command + " /nativecolorspace";
                    var theColorLibCOM = ParentAction.IO_Context.GetColorLibCOM();
                    bool retVal = theColorLibCOM.SetCGTCommand(cgt.Command);

                    if (retVal)
                    {
                        string profilePath = Path.GetTempPath() + "/BaseLine_Mac.icc";
                        retVal = theColorLibCOM.ExecuteCGT("", profilePath);
                        if (retVal)
                        {
                            // Send ICC to display
                            retVal = ParentAction.IO_Context.DisplayResponse.CGT_ICC(profilePath);

                            // The display hardware registers as a Windows display device;
                            // remove the /nativecolorspace flag so that it doesn't register as a Mac display profile device
                            cgt.Command = cgt.Command.Substring(0, cgt.Command.LastIndexOf(" /nativecolorspace"));
                            if (cgt.Command.Contains("(Baseline)"))
                            {
                                cgt.Command = cgt.Command.Replace("(Baseline)", "(Calibrated)");
                            }

                        }
                    }

                    if (!retVal)
                    {
                        // This exception is caught below, so a failed baseline logs the error and
                        // the calibration command is never queued.
                        throw new InvalidProgramException("unable to assign baseline profile.");
                    }

                }
                #endregion

                // The calibration is queued and awaited. Any exception during setup, queuing or
                // waiting is logged and not rethrown.
                IOManager.Instance.EnqueueSyncCommand(cgtCommand);
                cgtCommand.WaitHandle.WaitOne();
            }
            catch (System.Exception e)
            {
                AppLogger.WriteExceptionMessage(e);
            }

            // Reached both after success and after a logged exception.
            IOManager.Instance.EndBlockingIO(ParentAction.IO_Context, new BlockingIOEventArg(""));
        }


        /// <summary>
        /// Runs an arbitrary CGT command line on a given input. Parameters[0] is the command and
        /// Parameters[1] is the input file; output goes to Test_Cube_Results.csv in the temp
        /// folder. Fewer than two parameters, or a rejected command, return false.
        /// </summary>
        public static bool SendMDFF(IAppAction action)
        {
            CalContext IO_Context = action.IO_Context;
            string[] parameters = action.Parameters;

            if (parameters.Length < 2)
            {
                return false;
            }

            string command = parameters[0];
            string inputFile = parameters[1];

            string outFile = Path.GetTempPath() + @"Test_Cube_Results.csv";

            CalColorLibCOM theColorLibCOM = IO_Context.GetColorLibCOM();

            if (!theColorLibCOM.SetCGTCommand(command))
            {
                return false;
            }

            return theColorLibCOM.ExecuteCGT(inputFile, outFile);
        }

        /// <summary>
        /// Maps calString to a calibration type, falling back to Custom when it names none, and
        /// gets a base command from GetCGTCmd. It then appends flags in a fixed order: unity
        /// grayscale, display model, limited range, non-uniform nodes and ICC description. Returns
        /// false only when no base command exists.
        /// </summary>
        public static bool PickCGTCmd(IAppAction ParentAction, string calString, out CubeCalibrationTypes calType, out CGTCommand cgtcmd)
        {
            calType = CubeCalibrationTypes.Custom;
            if (!Enum.TryParse(calString, out calType))
            {
                // Enum.TryParse leaves calType at its default value on failure, so Custom is
                // assigned again explicitly.
                calType = CubeCalibrationTypes.Custom;
            }

            cgtcmd = GetCGTCmd(ParentAction, calType);
            if (cgtcmd == null)
                return false;

            // The Unity Gain switch has to be called on a sink, instead of a completed Lut.
            if (ParentAction.IO_Context.DisplayResponse.Enable3DUGS)
            {
                cgtcmd.Command += " /unitygrayscale";
            }

            // Only add   /displaymodel None  for custom or hybrid calibrations
            if (calType == CubeCalibrationTypes.Custom || calType.ToString().ToUpper().Contains("HYBRID"))
            {
                // Custom types, and any type whose name contains HYBRID in any case, get
                // "/displaymodel None".
                cgtcmd.Command += " /displaymodel None";
            }

            if (ParentAction.IO_Context.DisplayResponse.CGTLimited  && ParentAction.IO_Context.DisplayResponse.IsVideo)
            {
                // Limited range is added when the display asks for CGT limited and is currently in
                // video mode.
                cgtcmd.Command += " /limited";
            }



            // gif_converter does not support arbitrary command flags so set these explicitly
            if ((ParentAction.IO_Context.DisplayResponse.MemoryName.Contains("HDR") &&
                !String.IsNullOrWhiteSpace(ParentAction.IO_Context.DisplayResponse.NonUniform3DL)))
            {
                // Node positions are passed only for memories whose name contains "HDR" and that
                // define a non-blank non-uniform 3DL node list.
                cgtcmd.Command += " /nodes " + ParentAction.IO_Context.DisplayResponse.NonUniform3DL;
            }

            // The description defaults to "Undescribed ICC Profile". Parameters[1] is used only
            // when there are at least three parameters; that is the slot PromptAutoCalSettings
            // fills from the dialog.
            if (cgtcmd.Command.Contains("/iccprofile") || cgtcmd.Command.Contains("/iccprofileadvanced"))
            {
                string desc = "Undescribed ICC Profile";
                if (ParentAction.Parameters.Length > 2)
                {
                    desc = ParentAction.Parameters[1];
                }

                cgtcmd.Command += "  /icc_desc " + desc;
            }

            return true;
        }


        /// <summary>
        /// Returns true when every LUT point's bit level is set in currentGS_Points. If the first
        /// point sits at the 0% bit, that bit is set in the caller's array before the check, so the
        /// black point never fails it. For example, points at 0, 128 and 255 pass when only 128 and
        /// 255 were set. An empty LUT fails.
        /// </summary>
        private static bool IsContextValidForAutocal(CalAppContext theAppContext, int _0PercBit, GrayscaleLUTPoint[] currentLut, BitArray currentGS_Points)
        {
            if (currentLut.Length == 0)
            {
                return false;
            }

            if (currentLut[0].BitLevel == _0PercBit)
            {
                currentGS_Points[_0PercBit] = true;
            }

            for (int i = 0; i < currentLut.Length; i++)
            {
                if (currentGS_Points[currentLut[i].BitLevel] == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the data sets of the given run type, with the current options, as one queued
        /// context command, and blocks until it completes.
        /// </summary>
        private static void DoSendData(RunType runType, CalContext IO_Context)
        {
            ContextIOCommand sendData = new ContextIOCommand(new SendData(CalData.GetDataSets(IO_Context.Data, runType), IO_Context.Options), IO_Context);
            IOManager.Instance.EnqueueSyncCommand(sendData);
            sendData.WaitHandle.WaitOne();
        }

        /// <summary>
        /// Calibrates one wall panel when the run is luxmeter-metered on real hardware: it selects
        /// the panel's monitor, optionally prompts, and runs a two-point gain or luminance
        /// auto-cal. Other runs skip straight to cleanup. Returns false on cancel, an unassigned
        /// segment or cancelled IO. Throws when the display has neither gain nor luminance control.
        /// </summary>
        private static bool DoWallPanelCalibration(CalAppContext appContext, CalContext IO_Context, int col, int row, double targetLum, bool isSingleCommand, string message)
        {
            if (IO_Context.Options.UniformityRunType == UniformityRunTypes.LuxmeterMetered && !IO_Context.DisplayResponse.IsSimulated)
            {
                // The current column and row are recorded first. AUTO_CAL_WallPanel falls back to
                // these values when the MonitorID control gives no position.
                IO_Context.Data.UniformityData.CurrentCol = col;
                IO_Context.Data.UniformityData.CurrentRow = row;

                // Display a popup to the user and prompt to continue
                DialogResult result = System.Windows.Forms.DialogResult.OK;
                DisplayWallSegment segment = IO_Context.DisplayResponse.WallSegments.FirstOrDefault(
                    seg => (seg.ZeroIndexCol == col) && (seg.ZeroIndexRow == row));

                DynamicControl monitorControl = IO_Context.DisplayResponse.AvailableControls.FirstOrDefault(
                    prop => prop.Key == CalDisplay.MonitorID_Key);
                DynamicControl showOverlay = IO_Context.DisplayResponse.AvailableControls.FirstOrDefault(
                    prop => prop.Key == CalDisplay.ShowID_Key);

                if ((monitorControl != null) && (segment != null))
                {
                    // Deactivate the current monitor's overlay
                    if (showOverlay != null)
                    {
                        showOverlay.Value = 1;
                    }

                    // Setting the MonitorID control selects the panel to calibrate. This happens
                    // only when both the control and the segment exist.
                    monitorControl.Value = segment.MonitorID.Value;
                }
                if (!String.IsNullOrWhiteSpace(message))
                {
                    // Without a message, as in single-panel calibration, result stays OK and the
                    // run continues without asking.
                    result = UI_IUserInteraction.GetUserResponse(message, "", MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information);
                }

                // Set the monitor's overlay active and wait for a bit, allowing it to update
                if ((monitorControl != null) && (segment != null) && (showOverlay != null))
                {
                    showOverlay.Value = 0;
                    System.Threading.Thread.Sleep(1000);
                }

                // A cancel, like an unassigned segment below, returns before the cleanup at the
                // end runs.
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                else
                {
                    if (segment.MonitorID == DisplayWallSegment.NotSet)
                    {
                        return false;
                    }

                    ICalCommand command;
                    if (IO_Context.DisplayResponse.SupportsGains)
                    {
                        // Gain-capable displays get a two-point command over the selected
                        // grayscale levels with 0.1 as its numeric argument. A null command ends
                        // the panel with false.
                        command = TwoPointAutoCalSettings.Generate2PointCommand(appContext, IO_Context, IO_Context.Options.SelectedGrayscaleLevels, 0.1, true);
                        if (command == null)
                        {
                            return false; // AutoCal is not licensed: the user has been told
                        }
                        command.IsLastCommand = CalCommandOrderPosition.Not_Last;
                        IOManager.Instance.EnqueueSyncCommand(command);

                        command.WaitHandle.WaitOne();
                    }
                    else if (IO_Context.DisplayResponse.SupportsLuminance)
                    {
                        // Luminance-only displays get a luminance command for targetLum with 0.5
                        // as its numeric argument. Like the gain command, it is marked not last
                        // and awaited.
                        command = LuminanceAutoCalSettings.GetLuminanceCommand(appContext, IO_Context, targetLum, 0.5, true);
                        command.IsLastCommand = CalCommandOrderPosition.Not_Last;
                        IOManager.Instance.EnqueueSyncCommand(command);

                        command.WaitHandle.WaitOne();
                    }
                    else
                    {
                        throw new NotImplementedException("Panel Wall Calibration requires either Gain or Luminance Control");
                    }
                }
            }

            // Cleanup runs on every path that reaches here, including non-luxmeter runs. The
            // result then reflects only whether IO was cancelled.
            MeasureDisplayCleanup(appContext, IO_Context);

            return !IO_Context.IOCancled;
        }

        /// <summary>
        /// Starts the display-matching cleanup and blocks on a ManualResetEvent until the
        /// completion callback sets it.
        /// </summary>
        private static void MeasureDisplayCleanup(CalAppContext appContext, CalContext IO_Context)
        {
            ManualResetEvent displayCleanupEvent = new ManualResetEvent(false);
            DisplayMatchingVM.MeasureDisplayCleanup(appContext, IO_Context,
                delegate ()
                {
                    displayCleanupEvent.Set();
                });

            displayCleanupEvent.WaitOne();
        }

        #endregion Assist Functions
    }
}
