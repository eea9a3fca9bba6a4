/*
 * Defines three child windows (ICC creation, license settings and logging) that differ mainly in
 * the window type they pass to the shared ChildWindow base. Each passes a one-element ChartSubType
 * array holding the default value and the single run type VerifyOrProfile. Each then exposes its
 * data through the property of a data-context interface.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using Cal;
using Cal.CalIO;
using CalMAN_Workflow;
using Microsoft.Win32;


namespace CalMAN_Workflow
{
    public class ICC_CreatorWindow : ChildWindow, IiccCreatorDataContext
    {
        public ICC_CreatorVM ICC_VM { get; private set; }
        public ICC_CreatorWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(theAppContext, ChildWindowTypes.ICC_CREATOR, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.VerifyOrProfile })
        {
            // The view model is built from the inner TheAppContext of the passed context, whereas
            // the logging window hands the passed context itself to its view model.
            this.ICC_VM = new ICC_CreatorVM(theAppContext.TheAppContext);
        }
        protected override void DisposeNative()
        {
            base.DisposeNative();
            // This window created the view model, so it disposes it after the base native cleanup.
            this.ICC_VM.Dispose();
        }
    }
    public class LicenseSettingsWindow : ChildWindow, ILicenseSettingsDataContext
    {
        public ChildWindowBaseVM LicenseContext { get; private set; }
        public LicenseSettingsWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(childContext, ChildWindowTypes.LICENSING, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.VerifyOrProfile })
        {
            // No view model is built here; the passed context itself serves as the license data.
            this.LicenseContext = childContext;
        }
    }
    public class LoggingWindow : ChildWindow, ILoggingDataContext
    {
        public LoggingVM LogVM { get; private set; }
        public LoggingWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(childContext, ChildWindowTypes.LOGGING, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.VerifyOrProfile })
        {
            this.LogVM = new LoggingVM(childContext);
        }
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
        }
    }
}
