using System;

namespace CalAppPlatform
{
    // The shell's dialogs and windows the application context asks for.
    public enum ShellDialogs
    {
        EditCalibration,
        EditIdentity,
        EditCalibrator,
        EditClient,
        EditLocation,
        EditDisplaySystem,
        EditDisplay,
        NewDisplaySystem,
        FindClient,
        StartCalibration,
        SaveCalibration,
        NetConfig,
        PatternWindow,
        PatternWindowSecondaryScreen,
        WallConfig,
        GamutTargetEditor,
        OpenFile,
        SaveFile
    }

    // A request to the shell to show one of its dialogs on a subject (a record to edit, a file path...). The shell sets
    // Handled when it showed it and Accepted when the user confirmed; Result carries what the dialog produced (e.g. a path).
    public class ShellDialogRequestEventArgs : EventArgs
    {
        public ShellDialogRequestEventArgs(ShellDialogs dialog, object subject, params object[] parameters)
        {
            Dialog = dialog;
            Subject = subject;
            Parameters = parameters ?? new object[0];
        }

        public ShellDialogs Dialog { get; private set; }
        public object Subject { get; private set; }
        public object[] Parameters { get; private set; }
        public bool Handled { get; set; }
        public bool Accepted { get; set; }
        public object Result { get; set; }
    }
}
