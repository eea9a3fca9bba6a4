using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN.Stubs;

namespace CalMAN_Workflow
{
    // The program's start: the configuration and data folder, the app context with its context manager and the
    // stand-in hardware, the main window (the UI provider), the DLL error handler, then the workflow to open.
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            using (MainForm main = CreateShell(args))
            {
                Application.Run(main);
                // The program ends (the window closed, or APPLICATION_SHELL.ExitApplication): the app context saves and closes.
                main.AppContext.Close();
            }
            return 0;
        }

        // Creates and sets going everything the shell needs; the window is returned unshown.
        public static MainForm CreateShell(string[] args)
        {
            var loader = new Bootstrapper(new ConfigurationManager());
            Bootstrapper.Instance = loader;
            DllErrorHandler.ApplicationName = "CalMAN";
            DllErrorHandler.BeginStartUp();

            var contextManager = new ContextManager();
            foreach (HardwareFlyoutType kind in new[] { HardwareFlyoutType.Meter, HardwareFlyoutType.Source, HardwareFlyoutType.Display })
            {
                try
                {
                    HardwareFlyout.FindHardware(contextManager, kind);
                }
                catch (Exception exc)
                {
                    // The program starts without the device; it can be searched for again from the hardware flyout.
                    AppLogger.WriteExceptionMessage(exc);
                }
            }
            CalAppContext.RoboHelp = new Cal_Help(loader.ConfigManager.LoaderFileInfo);
            var appContext = new CalAppContext(loader, contextManager, new LicenseServerStandIn());

            var main = new MainForm(appContext);
            UI_Provider.Provider = main;
            CalUISync.Instance.Capture();
            DllMessages.DllErrorEncountered -= DllErrorHandler.DllMessages_DllErrorEncountered;
            DllMessages.DllErrorEncountered += DllErrorHandler.DllMessages_DllErrorEncountered;
            DllMessages.DllWarningEncountered -= DllErrorHandler.DllMessages_DllWarningEncountered;
            DllMessages.DllWarningEncountered += DllErrorHandler.DllMessages_DllWarningEncountered;

            LoadStartWorkflow(args, appContext);
            if (main.CurrentWorkflow != appContext.CurrentWorkflow)
            {
                main.ShowWorkflow(appContext.CurrentWorkflow);
            }
            DllErrorHandler.theContexts = contextManager.Contexts.ToArray();
            DllErrorHandler.EndStartUp();
            return main;
        }

        // The workflow named on the command line, else the one the preferences' load mode names.
        public static string StartWorkflowPath(string[] args, Preferences prefs)
        {
            string named = args?.FirstOrDefault(a => !a.StartsWith("-"));
            if (named != null || prefs == null)
            {
                return named;
            }
            switch (prefs.WorkflowLoadMode)
            {
                case AppWorkflowLoadModes.LoadLast: return prefs.LastWorkflowPath;
                case AppWorkflowLoadModes.LoadSpecific: return prefs.SpecificWorkflowPath;
                default: return null;
            }
        }

        // Opens the start workflow in the app context; a new blank one where there is none or it cannot be read.
        public static void LoadStartWorkflow(string[] args, CalAppContext appContext)
        {
            string path = StartWorkflowPath(args, appContext.CurrentAppSettings?.UI_Preferences);
            bool named = args != null && args.Contains(path);
            if (!string.IsNullOrWhiteSpace(path) && (named || File.Exists(path)))
            {
                try
                {
                    appContext.LoadWorkFlowFromFile(path);
                    if (appContext.CurrentWorkflow != null)
                    {
                        return;
                    }
                }
                catch (Exception exc)
                {
                    AppLogger.WriteExceptionMessage(exc);
                    UI_IUserInteraction.ShowUserMessage(string.Format("The workflow {0} could not be opened: {1}", path, exc.Message), "CalMAN", MessageBoxIcon.Warning);
                }
            }
            appContext.NewWorkflow();
        }
    }
}
