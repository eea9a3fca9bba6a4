/*
 * Adds and removes pages of the given Report from the UI. It has no persisted state.
 */
namespace CalMAN_Workflow
{
	public class PageCountProperty : Controls.PropertiesControlVM
	{
		private Report CurrentReport;
		public PageCountProperty(Report report)
		{
			CurrentReport = report;
		}

		public void AddReportPage()
		{
			ReportPage newPage = CurrentReport.AddNewReportPage();
			// The newly added page becomes the selected one.
			CurrentReport.SelectedHistory = newPage;
		}


		public void RemoveReportPage()
		{
			// The last remaining page is never removed. Removing a page needs the user to confirm
			// with OK, and it is the currently selected page that goes.
			if (CurrentReport.History.Count > 1)
			{
				if (Cal.CalIO.ContextManager.UserPrompt.GetUserResponse(CalAppPlatform.Localizer.LOC("CONFIRM_REMOVE_REPORT_PAGE"), "", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.OK)
					CurrentReport.RemoveReportPage(CurrentReport.SelectedHistory as ReportPage);
			}
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
		}

		/// <summary>
		/// Drops the report reference on disposal.
		/// </summary>
		protected override void DisposeNative()
		{
			CurrentReport = null;
		}
	}
}
