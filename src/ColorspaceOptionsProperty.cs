/*
 * Exposes an options object for colorspace settings through a dependency property that views bind
 * to, together with a global flag and the app's configuration manager. Its save and restore
 * overrides are empty, so nothing in it passes through the child window's saved data.
 */
using CalBinding;
using System.Linq;
using System.Windows;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class ColorspaceOptionsProperty : PropertiesControlVM
    {
        public ColorspaceOptionsProperty(bool isGlobal, IOptions options, CalAppContext mainAppContext)
        {
            IsGlobal = isGlobal;
            MainAppContext = mainAppContext;
            ConfigManager = mainAppContext.ConfigManager;
            Options = options;
        }

        public bool IsGlobal { get; private set; }
        public CalAppContext MainAppContext { get; private set; }
        public ConfigurationManager ConfigManager { get; private set; }

        /// <summary>
        /// Bindings in the xaml point to this property as the container that should be updated from the UI.
        /// </summary>
        protected static readonly SimpleDependencyProperty OptionsProperty =
              SimpleDependencyProperty.Register("Options", typeof(IOptions), typeof(ColorspaceOptionsProperty), null, null, null);
        public IOptions Options
        {
            get
            {
                return (IOptions)this.GetValue(OptionsProperty);
            }
            set
            {
                this.SetValue(OptionsProperty, value);
            }
        }

        /// <summary>
        /// Left empty, so saving a child window writes no entries for these options.
        /// </summary>
        public override void SaveData(ChildWindowSaved saveData)
        {
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
        }
    }
}
