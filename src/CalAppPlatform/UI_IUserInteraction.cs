using System;
using System.Windows.Forms;

namespace CalAppPlatform
{
    // How the program asks the user: the shell's message boxes. Implemented by MessageBoxInteraction; the shell may set another.
    public interface IUserInteraction
    {
        void ShowUserMessage(string message, string caption, MessageBoxIcon icon);
        DialogResult GetUserResponse(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    }

    // Static entry to the user messages. Every message is logged; a message box is shown only when a window is up and no unit
    // test runs (a question not shown answers DialogResult.None).
    public static class UI_IUserInteraction
    {
        public static IUserInteraction Handler { get; set; } = new MessageBoxInteraction();

        public static void ShowUserMessage(string message, string caption, MessageBoxIcon icon)
        {
            AppLogger.LogMessage(CategoryOf(icon), "User message: " + caption + ": " + message);
            if (CanShow)
                Handler.ShowUserMessage(message, caption, icon);
        }

        public static DialogResult GetUserResponse(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (!CanShow)
            {
                AppLogger.LogMessage(CategoryOf(icon), "User question not shown (no window): " + caption + ": " + message);
                return DialogResult.None;
            }
            var result = Handler.GetUserResponse(message, caption, buttons, icon);
            AppLogger.LogMessage(LoggingCategory.Information, "User question: " + caption + ": " + message + " -> " + result);
            return result;
        }

        private static bool CanShow
        {
            // A handler put in place of the message boxes (a test's answers) is always asked.
            get { return Handler != null && (!(Handler is MessageBoxInteraction) || !AppUtility.IsUnitTestRunning && Application.OpenForms.Count > 0); }
        }

        private static LoggingCategory CategoryOf(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error: return LoggingCategory.Error;
                case MessageBoxIcon.Warning: return LoggingCategory.Warning;
                default: return LoggingCategory.Information;
            }
        }
    }

    // WinForms message boxes over the active window, shown on the UI thread.
    public class MessageBoxInteraction : IUserInteraction
    {
        public void ShowUserMessage(string message, string caption, MessageBoxIcon icon)
        {
            CalUISync.Instance.DoSendSync_(o => MessageBox.Show(Form.ActiveForm, message, caption, MessageBoxButtons.OK, icon));
        }

        public DialogResult GetUserResponse(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            CalUISync.Instance.DoSendSync_(o => result = MessageBox.Show(Form.ActiveForm, message, caption, buttons, icon));
            return result;
        }
    }
}
