using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The View-Model for the settings page
    /// </summary>
    public class OptionsSettingsVM : HardwareVMBase
    {
        /// <summary>
        /// The same array instance is returned on every get, so changing an element affects every
        /// caller.
        /// </summary>
        private WindowDisplayModes[] _StartUpWindowModes = new WindowDisplayModes[] { WindowDisplayModes.Workflow, WindowDisplayModes.CustomerDB, WindowDisplayModes.Report };

        /// <summary>
        /// Creates a View-Model for the options settings window
        /// </summary>
        /// <param name="appContext"></param>
        public OptionsSettingsVM(ChildWindowBaseVM appContext) : base(appContext)
        {
            // Settings edited on this page apply to the whole application, not to one workflow.
            this.contextscope = ContextScopes.Global;
        }

        /// <summary>
        /// The startup window modes
        /// </summary>
        public WindowDisplayModes[] StartUpWindowModes
        {
            get { return _StartUpWindowModes; }
        }

        /// <summary>
        /// The configuration data for the application of this options page
        /// </summary>
        public Cal.CalIO.ConfigurationManager ConfigManager { get { return childWindowContext.TheConfigurationManager; } }
        /// <summary>
        /// The application of this options / settings page
        /// </summary>
        public CalAppContext MainAppContext { get { return childWindowContext.TheAppContext; } }
    }
}
