/*
 * Shared base for layouts and reports. It owns an ordered list of history pages exposed read-only
 * and leaves saving and the choice of selected page to subclasses. It relays each child's
 * ItemsToRestoreCount change as its own, so the sum over pages can be observed one level up.
 * Selecting restores the selected page's windows before the base selection logic runs, and the
 * navigation and move helpers work on list positions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CalMAN_Workflow {
	public abstract class LayoutReportBase : WorkflowComponent {

		/// <summary>
		/// Mutable backing list for subclasses; History is the read-only view over it, and both
		/// constructors build the pair.
		/// </summary>
		protected ObservableCollection<DataHistoryReportPageBase> _History;
		[JsonProperty]
		public ReadOnlyObservableCollection<DataHistoryReportPageBase> History { get; protected set; }

		public LayoutReportBase(CalAppContext mainAppContext, WorkflowComponent parent) : base(mainAppContext, parent) {
			InitHistoryCollection();
		}

		public LayoutReportBase(CalAppContext mainAppContext, WorkflowComponent parent, XML_Layout saveData) : base(mainAppContext, parent, saveData) {
			InitHistoryCollection();
		}

		private void InitHistoryCollection() {
			_History = new ObservableCollection<DataHistoryReportPageBase>();
			History = new ReadOnlyObservableCollection<DataHistoryReportPageBase>(_History);
		}

		protected override void RemoveChildComponentEvents(WorkflowComponent component, bool disposing) {
			base.RemoveChildComponentEvents(component, disposing);
			component.PropertyChanged -= component_PropertyChanged;
		}

		/// <summary>
		/// Subscribes to the child so its ItemsToRestoreCount changes reach this object's
		/// listeners; RemoveChildComponentEvents undoes this.
		/// </summary>
		protected override void AddChildComponentEvents(WorkflowComponent component) {
			base.AddChildComponentEvents(component);
			component.PropertyChanged += component_PropertyChanged;
		}

		/// <summary>
		/// Summed on each read, so it is 0 when there are no pages.
		/// </summary>
		public int ItemsToRestoreCount {
			get {
				return History.Sum(h => h.ItemsToRestoreCount);
			}
		}

		private void component_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == nameof(ItemsToRestoreCount)) {
				OnPropertyChanged(nameof(ItemsToRestoreCount));
			}
		}

		/// <summary>
		/// Cancels pending actions on the current I/O context before restoring the selected page's
		/// windows; this relies on SelectedHistory being set.
		/// </summary>
		public override void _Select() {
			AppActionQueue.AppCancelPending(MainAppContext.CurrentIOContext);
			SelectedHistory.RestoreWindows();
			base._Select();
		}

		protected override void InnerSelect() {
			SelectedHistory.RestoreWindows();
			base.InnerSelect();
		}

		public DataHistoryReportPageBase GetNextDataHistory() {
			return GetNextDataHistory(SelectedHistory);
		}

		/// <summary>
		/// Returns the page after dh, or null when dh is last. A page that is not in the list gives
		/// index -1, so the first page is returned when any exist.
		/// </summary>
		public DataHistoryReportPageBase GetNextDataHistory(DataHistoryReportPageBase dh) {

			int index = _History.IndexOf(dh);
			if (index < (_History.Count - 1)) {
				return History[index + 1];
			}
			return null;
		}

		/// <summary>
		/// Compares titles exactly and returns the index of the first match, or -1.
		/// </summary>
		public int FindHistoryByName(String name) {
			foreach (DataHistoryReportPageBase page in History) {
				if (name == page.TitleProp.Title) {
					return _History.IndexOf(page);
				}
			}
			return -1;
		}

		public DataHistoryReportPageBase GetPreviousDataHistory() {
			return GetPreviousDataHistory(SelectedHistory);
		}

		/// <summary>
		/// Returns null for the first page or for a page not in the list, since both give an index
		/// below 1.
		/// </summary>
		public DataHistoryReportPageBase GetPreviousDataHistory(DataHistoryReportPageBase dh) {
			int index = _History.IndexOf(dh);
			if (index >= 1) {
				return History[index - 1];
			}
			return null;
		}

		/// <summary>
		/// Uses the same remove-then-insert step as the layout moves: moving the first of [P1,P2]
		/// gives [P2,P1]. The moved page is then selected.
		/// </summary>
		public void MoveDown(DataHistoryReportPageBase historyPage) {
			if (_History.Contains(historyPage)) {
				int index = _History.IndexOf(historyPage);

				if (index >= _History.Count - 1) { return; }

				_History.Remove(historyPage);
				_History.Insert(index + 1, historyPage);
				OnWorkflowReordred();
				historyPage._Select();
			}
		}

		public void MoveUp(DataHistoryReportPageBase historyPage) {
			if (_History.Contains(historyPage)) {
				int index = _History.IndexOf(historyPage);

				if (0 >= index) { return; }

				_History.Remove(historyPage);
				_History.Insert(index - 1, historyPage);
				OnWorkflowReordred();
				historyPage._Select();
			}
		}

		public abstract XML_Layout GetSaveData(WorkflowSaveRestoreTypes saveType);

		public abstract DataHistoryReportPageBase SelectedHistory { get; set; }

	}
}
