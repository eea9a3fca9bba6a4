/*
 * Exposes the child windows of a report page so the UI can select or remove them. It has no state
 * to save or restore.
 */
using CalAppPlatform;
using System.Collections.ObjectModel;

namespace CalMAN_Workflow
{
	public class LayoutItemsProperty : Controls.PropertiesControlVM
	{
		DataHistoryReportPageBase ParentTab;
		CalAppContext TheContext;
		public LayoutItemsProperty(DataHistoryReportPageBase page, CalAppContext context)
		{
			ParentTab = page;
			TheContext = context;
		}
		public override void RestoreData(ChildWindowSaved restoreData)
		{
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
		}

		public ReadOnlyObservableCollection<ChildWindow> ChildWindows { get { return ParentTab.ChildWindows; } }
		
		/// <summary>
		/// Clears the window's lock before making it the context's active element, so any window
		/// chosen from this list ends up unlocked.
		/// </summary>
		public void SelectWindow(ChildWindow window)
		{
			window.LockProp.IsLocked = false;
			TheContext.ActiveElement = window;
		}

		public void RemoveWIndow(ChildWindow window)
		{
			if(window!=null)
				ParentTab.RemoveChildWindow(window);
		}
	}
}
