/*
 * A report page whose data comes from a report source property. Its page size is read from the
 * parent Report, while its page count and visibility are its own. The restore constructor stamps
 * each saved layout item with the workflow's internationalization flag and major version and
 * queues it, under a lock, for later window creation. DoPostRestoreWork restores the source and
 * page size from the kept save data before the base builds windows, always in print mode.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow {
	public class ReportPage : DataHistoryReportPageBase {

		public ReportSourceProperty ReportSourceProp { get; private set; }
		/// <summary>
		/// Save data kept from the restore constructor for DoPostRestoreWork; it is null for new
		/// pages.
		/// </summary>
		private XML_DataHistory restoreInfo;

		public VisibilityBoolLogicProperty VisibilityProp { get; private set; }

		public ReportPage(CalAppContext mainAppContext, WorkflowComponent parent) : base(mainAppContext, parent) {
			InitProperties(parent, null);
		}

		public ReportPage(XML_DataHistory history, CalAppContext mainAppContext, WorkflowComponent parent, WorkflowSaveRestoreTypes restoreType) : base(mainAppContext, parent, history) {

			InitProperties(parent, history);

			// Items are stamped before being queued, so whatever dequeues them sees the workflow's
			// settings.
			lock (ChildsToRestore) {

				history.LayoutItems.ForEach(item => {
					item.IsInternationalized = ParentWorkflow.IsInternationalized;
				});

				history.LayoutItems.ForEach(item => {
					item.Version = ParentWorkflow.MajorVersion;
				});

				history.LayoutItems.ForEach(item => {
					ChildsToRestore.Enqueue(item);
				});
			}
		}

		/// <summary>
		/// Walks up to the topmost component so the visibility property gets the root workflow;
		/// that is null when the root is not a WorkflowBase.
		/// </summary>
		private void InitProperties(WorkflowComponent parent, XML_DataHistory history) {
			restoreInfo = history;

			WorkflowComponent root = parent;
			while (root.Parent != null) {
				root = root.Parent;
			}

			
			WorkflowBase rootWorkflow = root as WorkflowBase;

			ReportSourceProp = new ReportSourceProperty(MainAppContext);
			ReportSourceProp.PropertyChanged += ReportSourceProp_PropertyChanged;

			// Page Size prop -> in parent
			PageCountProp = new PageCountProperty( Parent as Report);
			VisibilityProp = new VisibilityBoolLogicProperty(MainAppContext, rootWorkflow, this);

			if (history != null) {
				VisibilityProp.RestoreData(history.Properties);
			}

			InitContextComponents(history);

			_Properties.Add(ReportSourceProp);
			_Properties.Add(VisibilityProp);
			_Properties.Add(PageSizeProp);
			_Properties.Add(PageCountProp);

			// Run type and the pre and post actions leave the property list but are still disposed
			// in ManagedDispose.
			_Properties.Remove(RunTypeProp);
			_Properties.Remove(PreActionProp);
			_Properties.Remove(PostActionProp);
		}

		/// <summary>
		/// A new report source changes the data behind calContext, so listeners of calContext are
		/// notified.
		/// </summary>
		private void ReportSourceProp_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == nameof(ReportSourceProperty.CurrentReportSource)) {
				OnPropertyChanged(nameof(calContext));
			}
		}

		/// <summary>
		/// Saves each child window's XML in window order and types the entry as ReportPage.
		/// </summary>
		public XML_DataHistory GetSaveData(WorkflowSaveRestoreTypes saveType) {


			XML_DataHistory xmlData = new XML_DataHistory();
			xmlData.Type = XML_DataHistoryType.ReportPage;
			foreach (ChildWindow child in _ChildWindows) {
				xmlData.LayoutItems.Add(child.GetXMLData());
			}

			SaveBaseComponentData(xmlData);

			return xmlData;
		}

		/// <summary>
		/// Source and page size are restored here rather than in the constructor; page size writes
		/// into the parent's shared property.
		/// </summary>
		public override void DoPostRestoreWork(IWorkflowStatusSplash splash) {
			if (restoreInfo != null) {
				ReportSourceProp.RestoreData(restoreInfo.Properties);
				PageSizeProp.RestoreData(restoreInfo.Properties);
			}

			base.DoPostRestoreWork(splash);
		}

		/// <summary>
		/// Ignores the caller's print-mode flag and always passes true.
		/// </summary>
		protected override void DoPostRestoreWorkInvoke(bool BuildSynchronously, bool PrintMode) {
			base.DoPostRestoreWorkInvoke(BuildSynchronously, true);
		}

		public PageSizeProperty PageSizeProp { get { return (Parent as Report).PageSizeProp; } }
		public PageCountProperty PageCountProp { get; private set; }
		
		/// <summary>
		/// Data of the currently chosen report source; ClearData clears that data.
		/// </summary>
		public override IContextInfo calContext { get { return ReportSourceProp.CurrentReportSource.ReportData; } }

		public override void ClearData() {
			calContext.ClearData();
		}

		/// <summary>
		/// Takes a snapshot of the windows and clears the restore queue under the add/remove lock,
		/// then unhooks and disposes the windows outside the lock.
		/// </summary>
		protected override void ManagedDispose() {

			ChildWindow[] wins = null;
			lock (ChildWindowAddRemoveLocker) {
				wins = ChildWindows.ToArray();
				_ChildWindows = null;
				ChildWindows = null;
				ChildsToRestore.Clear();
			}

			foreach (ChildWindow childWin in wins) {
				childWin.PropertyChanged -= new PropertyChangedEventHandler(ChildWindowPropertyChanged);
				childWin.Dispose();
			}
			
			ReportSourceProp = null;

			RunTypeProp.Dispose();
			PreActionProp.Dispose();
			PostActionProp.Dispose();

			base.ManagedDispose();
		}

		/// <summary>
		/// Report pages expose no selected CalContext and return null.
		/// </summary>
		public override CalContext GetSelectedContext() {
			return null;
		}
	}
}
