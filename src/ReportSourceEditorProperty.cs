/*
 * Opens the report sources editor dialog for the ReportSourcesManager given at construction. The
 * property itself has nothing to save or restore.
 */
using CalAppPlatform;
using CalBinding;

namespace CalMAN_Workflow
{
	public class ReportSourceEditorProperty : Controls.PropertiesControlVM
	{
		private ReportSourcesManager ReportManager;
		public ReportSourceEditorProperty(ReportSourcesManager reportManager)
		{
			ReportManager = reportManager;
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{

		}

		public override void SaveData(ChildWindowSaved saveData)
		{
		}

		public void ShowSourcesEditor()
		{
			UI_Provider.NewReportSourcesEditor(ReportManager).ShowDialog();
		}
	}
}
