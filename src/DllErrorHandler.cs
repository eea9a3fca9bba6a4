/*
 * Static handlers for error and warning events raised by the device layer. An error with a nonzero
 * value cancels every queued app action and is shown if ShowDllErrors is set. Warnings are shown
 * only if ShowDllWarnings is set. ShowDLLMessage picks localized text and hides
 * device-configuration errors between BeginStartUp and EndStartUp. It also fills placeholders and
 * labels the message as a warning or an error by a numeric threshold. All settings are static and
 * shared across the process.
 */
using System.Diagnostics;
using System.Windows.Forms;

using Cal.CalIO;
using CalAppPlatform;
using System;

namespace CalMAN_Workflow
{
    public class DllErrorHandler
    {
        public static string ApplicationName { get; set; }
        public static string ProductKey { get; set; }
        public static bool StartingUp { get; private set; }
        public static bool ShowDllWarnings { get; set; }
        public static bool ShowDllErrors { get; set; } = true;
        /// <summary>
        /// Codes at or above this value are shown as warnings and lower codes as errors. For
        /// example, 17 is shown as an error.
        /// </summary>
        private static int currentWarningLevel = 1000;

        public static CalContext[] theContexts { get; set; }

        public static void DllMessages_DllErrorEncountered(System.Object sender, DllErrorEventArgs e)
        {
            // No error
            if (e.ErrorValue == 0)
                return;

			// Stop immediately!!!
            AppActionQueue.Instance.CancelAll();
            
            // Cancellation happens before this check, so even a hidden error stops queued work.
            if (ShowDllErrors)
                ShowDLLMessage(sender, e.ErrorValue, e.ErrorString);
        }

        public static void DllMessages_DllWarningEncountered(System.Object sender, DllErrorEventArgs e)
        {
            if (ShowDllWarnings)
                ShowDLLMessage(sender, e.ErrorValue);
        }


        public static void BeginStartUp()
        {
            StartingUp = true;
        }

        public static void EndStartUp()
        {
            StartingUp = false;
        }

        private static void ShowDLLMessage(System.Object sender, int errorValue, string errorString = "")
        {
            string msg = null;

            switch (errorValue) 
            {
                case (int) Errors.NO_ERROR:
                    return;
                // ErrorValue == 17 -- HW_TEST_INVALID_PARAMETER
                case (int) Errors.HW_TEST_INVALID_PARAMETER:
                    msg = Localizer.GetErrorDescription(errorValue);
                    break;

                #region Device configuration
                case (int) Errors.HW_INCORRECT_BITDEPTH:
                case (int) Errors.HW_INCORRECT_SIGNALMODE:
                case (int) Errors.HW_INCORRECT_COLORSPACE:
                case (int) Errors.HW_INCORRECT_DEVICETYPE:
                case (int) Errors.HW_PIC_CONTROL_NAME_ERROR:
                case (int) Errors.HW_PIC_CONTROL_RANGE_ERROR:
                case (int) Errors.HW_PATTERN_GEN_NOT_FOUND:
                case (int) Errors.HW_PATTERN_GEN_LOAD_FIRMWARE:
                case (int) Errors.HW_CANT_DETECT_DEVICE:
                    // During startup msg stays null, so the empty check below returns without
                    // showing anything.
                    if (!StartingUp)
                        msg = Localizer.GetErrorDescription(errorValue); // Still want to know when these happen
                    break;
                #endregion

                default:
                    // Counts as simulated only when the first context has a non-null meter
                    // response flagged IsSimulated. With a null or empty theContexts the lifted
                    // comparison is false.
                    bool isSimulated = theContexts?.Length > 0
                        && theContexts[0] is CalContext context && context.MeterResponse != null && context.MeterResponse.IsSimulated;
                    // A missing meter response is logged with the current stack trace, and the
                    // message is still shown afterwards.
                    if (theContexts?.Length > 0 && theContexts[0] is CalContext context2 && context2.MeterResponse == null)
                    {
                        StackTrace st = new StackTrace();
                        String message = $"WARNING: theContexts[0].MeterResponse == null. Stack Trace:{Environment.NewLine}{st.ToString()}";
                        AppLogger.LogMessage(LoggingCategory.Warning, message);
                    }

                    // A simulated setup with no meter gets the NO_MTR_CONN text instead of the
                    // generic description.
                    if (errorValue == (int)Errors.HW_NO_METER_CONNECTED && isSimulated)
                    {
                        msg = Localizer.LOC("NO_MTR_CONN");
                    }
                    else
                    {
                        msg = Localizer.GetErrorDescription(errorValue);
                    }
                    break;
            }

            // Codes with no description show nothing.
            if (String.IsNullOrEmpty(msg))
            {
                return;
            }

            msg = msg.Replace(@"%%CalMAN%%", ApplicationName);
            msg = msg.Replace(@"%%ERR_STR%%", errorString);

            String caption;
            MessageBoxIcon errType;
            if (errorValue >= currentWarningLevel)
            {
                //if the error is higher than warning then display as warning
                caption = Localizer.LOC("WARNING");
                errType = MessageBoxIcon.Warning;
            }
            else
            {
                caption = Localizer.LOC("ERROR");
                errType = MessageBoxIcon.Error;
            }

            // Appends the sender's text, or a pointer to the application log when there is no
            // sender.
            if (sender != null)
                msg += "\n(in " + sender.ToString() + ")";
            else
                msg += ": Please see Application Log for details of what went wrong.";

            // For example, error 17 from sender S becomes the localized error caption, then "17 -
            // ", then the description, then "(in S)" on a new line.
            msg = $"{caption} {errorValue} - {msg}";

            UI_IUserInteraction.ShowUserMessage(msg, caption, errType);
        }
    }
}
