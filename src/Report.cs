/*
 * A report layout whose pages are ReportPage objects sharing one page-size setting held here. Its
 * property list drops the run type and the pre and post actions and adds page size and page count.
 * The constructors leave at least one page and select the first. Save, restore and post-restore
 * work go page by page, and selecting the report restores windows on every page, not only the
 * selected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow {
	public class Report : LayoutReportBase {


		private ReportPage _SelectedHistory;
		
		public PageSizeProperty PageSizeProp { get; private set; }
		public PageCountProperty PageCountProp { get; private set; }

		/// <summary>
		/// InitProperties runs before the first page is added so that PageSizeProp exists, since
		/// ReportPage reads it from this parent.
		/// </summary>
		public Report(CalAppContext mainAppContext, WorkflowComponent parent) : base(mainAppContext, parent) {

			InitProperties(null, null);

			AddNewReportPage();
			SelectedHistory = History[0];
		}

		/// <summary>
		/// Restored pages typed DataHistory become DataHistory objects and every other type becomes
		/// a ReportPage. With null data no pages are made, so the constructor throws.
		/// </summary>
		public Report(XML_Layout savedData, CalAppContext mainAppContext, WorkflowComponent parent, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash) : base(mainAppContext, parent, savedData) {

			if (savedData != null) {

				InitProperties(savedData.Properties, savedData);

				if (splash != null) {
					splash.Status = Localizer.LOC("INIT_LOADING_LAYOUT") + TitleProp.Title;
				}

				if (savedData.History != null) {
					foreach (var historyChildData in savedData.History) {
						DataHistoryReportPageBase newHistoryPage;
						if (historyChildData.Type == XML_DataHistoryType.DataHistory) {
							newHistoryPage = new DataHistory(historyChildData, mainAppContext, this, restoreType);
						} else {
							newHistoryPage = new ReportPage(historyChildData, mainAppContext, this, restoreType);
						}
						AddChildComponentEvents(newHistoryPage);
						_History.Add(newHistoryPage);

					}
				}
			}

			if (History.Count == 0) {
				throw new Exception("Report did not contain any pages");
			}
			SelectedHistory = History[0];
		}

		/// <summary>
		/// Saved properties are restored before InitContextComponents, then the page properties are
		/// appended. Run type and the pre and post actions are taken out of the list but kept as
		/// objects, because ManagedDispose still disposes them.
		/// </summary>
		private void InitProperties(List<ChildWindowSavedProperty> properties, XML_Layout savedData) {
			PageSizeProp = new PageSizeProperty();
			PageCountProp = new PageCountProperty(this);

			if (properties != null) {
				PageSizeProp.RestoreData(properties);
				PageCountProp.RestoreData(properties);
			}

			InitContextComponents(savedData);

			_Properties.Add(PageSizeProp);
			_Properties.Add(PageCountProp);

			_Properties.Remove(RunTypeProp);
			_Properties.Remove(PreActionProp);
			_Properties.Remove(PostActionProp);
		}

		/// <summary>
		/// Typed as Report so the saved entry is distinguished from a plain layout.
		/// </summary>
		public override XML_Layout GetSaveData(WorkflowSaveRestoreTypes saveType) {
			XML_Layout xmlData = new XML_Layout();
			xmlData.Type = XML_LayoutType.Report;
			foreach (ReportPage child in History) {
				xmlData.History.Add(child.GetSaveData(saveType));
			}

			SaveBaseComponentData(xmlData);

			return xmlData;
		}


		protected override void UpdateChildRunType() {
			foreach (ReportPage page in History) {
				page.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
			}
		}

		public override void SetChildLocks(bool newState) {

			if (disposedValue) { return; }

			if (LockPosProp.IsLocked != newState) {
				LockPosProp.IsLocked = newState;
			} else {
				foreach (ReportPage ReportPage in History) {
					ReportPage.SetChildLocks(newState);
				}
			}
		}

		public override void DoPostRestoreWork(IWorkflowStatusSplash splash) {

			if (splash != null) {
				splash.Status = Localizer.LOC("INIT_LOADING_WINDOWS") + " " + this.TitleProp.Title;
			}
			 
			foreach (ReportPage reportPage in _History) {
				reportPage.DoPostRestoreWork(splash);
			}
		}

		public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e) {
			if (sender is ReportPage) {
				SelectedHistory = sender as ReportPage;

				InnerSelect();

				if (e.IsOriginalRequest) {
					MainAppContext.ActiveElement = SelectedHistory;
				}
			}
		}

		/// <summary>
		/// Starts from count + 1 and counts up until the title is unused. For example, with two
		/// pages numbered 1 and 3 the search starts at 3, finds it taken and settles on 4.
		/// </summary>
		public ReportPage AddNewReportPage() {
			ReportPage newPage = new ReportPage(MainAppContext, this);

			// Make sure the new history page has a unique name
			int pageAdding = _History.Count + 1;
			String newName = Localizer.LOC("PAGE") + " " + pageAdding;
			while (-1 != FindHistoryByName(newName)) {
				pageAdding++;
				newName = Localizer.LOC("PAGE") + " " + pageAdding;
			}
			newPage.TitleProp.Title = newName;

			newPage.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
			AddChildComponentEvents(newPage);
			_History.Add(newPage);

			OnWorkflowReordred();

			return newPage;
		}

		/// <summary>
		/// Pasted pages skip the splash-driven restore, so post-restore work runs here right after
		/// the page joins the list.
		/// </summary>
		public ReportPage AddNewReportPage(XML_DataHistory saveData) {
			ReportPage page = new ReportPage(saveData, MainAppContext, this, WorkflowSaveRestoreTypes.WorkflowCopyPate);
			AddChildComponentEvents(page);
			_History.Add(page);

			OnWorkflowReordred();

			// This is a one off, we did not restore with a splash
			page.DoPostRestoreWork(null);

			return page;
		}

		/// <summary>
		/// Refuses when only one page remains. If the selected page is removed, the page now at its
		/// index is chosen, or the new last one when it was at the end.
		/// </summary>
		public Boolean RemoveReportPage(ReportPage oldPage) {
			if (_History.Count > 1) {
				int removedIndex = History.IndexOf(oldPage);

				if (_History.Remove(oldPage)) {
					RemoveChildComponentEvents(oldPage, false);
					if (oldPage == this.SelectedHistory) {
						if (removedIndex < History.Count) {
							SelectedHistory = History[removedIndex];
						} else {
							SelectedHistory = History[removedIndex - 1];
						}
					}

					OnWorkflowReordred();
					oldPage.Dispose();
				}

				SelectedHistory._Select();
				return true;
			}
			return false;
		}

		public override void _Select() {
			base._Select();
			RestoreWindows();
		}

		protected override void InnerSelect() {
			base.InnerSelect();
			RestoreWindows();
		}

		private void RestoreWindows() {
			foreach (DataHistoryReportPageBase h in this.History) {
				h.RestoreWindows();
			}
		}

		/// <summary>
		/// Accepts only ReportPage values already in History. A real change is wrapped in hot-path
		/// notifications, which here do not depend on Active.
		/// </summary>
		public override DataHistoryReportPageBase SelectedHistory {
			get {
				return _SelectedHistory;
			}
			set {
				bool callPropChange = false;
				ReportPage newHistory = value as ReportPage;
				if (newHistory != null && History.Contains(newHistory)) {
					if (newHistory != _SelectedHistory) {
						OnHotPathChanging(false);
						_SelectedHistory = newHistory;
						OnHotPathChanged(false);
					} else {
						callPropChange = true;
					}
				}
				if (!callPropChange) {
					OnPropertyChanged(nameof(SelectedHistory));
				}
			}
		}

		/// <summary>
		/// True only when the parent is a ReportWorkflow whose ReportPages is this report.
		/// </summary>
		public override bool Active {
			get {
				ReportWorkflow parent = Parent as ReportWorkflow;
				return (null != parent && parent.ReportPages == this);
			}
		}

		public override void ClearData() {
			foreach (DataHistoryReportPageBase h in History) {
				h.ClearData();
			}
		}
		
		/// <summary>
		/// Disposes pages with disposing set, and also disposes the run type and pre and post
		/// action properties that InitProperties took out of the property list.
		/// </summary>
		protected override void ManagedDispose() {

			foreach (DataHistoryReportPageBase historyPage in _History) {
				RemoveChildComponentEvents(historyPage, true);
				historyPage.Dispose();
			}

			RunTypeProp.Dispose();
			PreActionProp.Dispose();
			PostActionProp.Dispose();

			this.History = null;
			_History = null;
			_SelectedHistory = null;
			PageCountProp = null;
			
			base.ManagedDispose();
			
		}

		public override CalContext GetSelectedContext() {
			return SelectedHistory.GetSelectedContext();
		}
	}
}
