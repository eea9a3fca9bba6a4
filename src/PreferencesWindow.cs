/*
 * Preferences child window that creates an OptionsSettingsVM from the child context and exposes it
 * as PrefsVM for the preferences data context. It saves no state of its own, and restoring simply
 * forwards to the base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;


using CalBinding;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{

    /// <summary>
    /// Provides available preferences for workflows.
    /// </summary>
    public class PreferencesWindow : ChildWindow, IPreferencesDataContext
    {
        

        public OptionsSettingsVM PrefsVM { get; private set; }
        
        public PreferencesWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(childContext, ChildWindowTypes.PREFERENCES, parent, restoreData, new ChartSubType[1], new Cal.CalIO.RunType[] { (Cal.CalIO.RunType)11 })
        {
            // Built once per window and kept for the window's lifetime, since the setter is
            // private.
            PrefsVM = new OptionsSettingsVM(childContext);
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
        }
    }
}
