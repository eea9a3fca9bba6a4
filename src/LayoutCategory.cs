/*
 * Holds an ordered list of Layout children under a workflow, tracks which one is selected, and
 * keeps a running count of them in CalContextCount. Both constructors fill the list through
 * AddChildComponentEvents, then pick a selection with InitializeSelectedLayout, and only after
 * that call InitContextComponents to add the visibility property. Once construction finishes the
 * list is never empty, and removal refuses to drop the last layout. Selection changes are wrapped
 * in OnHotPathChanging and OnHotPathChanged only while this category is the parent workflow's
 * selected category. Adding, moving and removing layouts each end with OnWorkflowReordred.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using Newtonsoft.Json;
using static CalAppPlatform.Localizer;


namespace CalMAN_Workflow {
	[JsonObject(MemberSerialization.OptIn)]
	public class LayoutCategory : WorkflowComponent, IVisibilityWorkflowComponent {


		/// <summary>
		/// Private backing list that only this class changes; Layouts wraps it as a read-only view,
		/// so outside code sees changes but cannot add or remove.
		/// </summary>
		private ObservableCollection<Layout> _Layouts;
		[JsonProperty]
		public ReadOnlyObservableCollection<Layout> Layouts { get; private set; }

		public VisibilityBoolLogicProperty VisibilityProp { get; private set; }

		private Layout _SelectedLayout;

		/// <summary>
		/// Adjusted step by step on each add and remove rather than recomputed from the list.
		/// </summary>
		private int _CalContextCount;
		
		/// <summary>
		/// Builds a new category with one default layout so the list starts non-empty.
		/// InitLayoutObjectsOnUI must run first because AddNewLayout writes to _Layouts. There are
		/// no saved properties to restore, so InitContextComponents gets null.
		/// </summary>
		public LayoutCategory(CalAppContext mainAppContext, WorkflowComponent parent) : base(mainAppContext, parent) {
			InitLayoutObjectsOnUI();

			AddNewLayout();
			InitializeSelectedLayout();

			InitContextComponents(null);

		}

		/// <summary>
		/// Restores only entries typed as Layout and skips any other type; each restored layout
		/// also bumps CalContextCount. It throws if nothing was restored, because
		/// InitializeSelectedLayout falls back to Layouts[0].
		/// </summary>
		public LayoutCategory(XML_LayoutCategory savedData, CalAppContext mainAppContext, WorkflowComponent parent, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash) : base(mainAppContext, parent, savedData) {
			InitLayoutObjectsOnUI();

			if (savedData.Layouts != null) {
				foreach (var layoutData in savedData.Layouts) {
					if (layoutData.Type == XML_LayoutType.Layout) {
						Layout layout = new Layout(layoutData, mainAppContext, this, restoreType, splash);
						CalContextCount++;
						AddChildComponentEvents(layout);
						_Layouts.Add(layout);
					}
				}
			}

			if (_Layouts.Count == 0) {
				throw new Exception("historyPage Category did not contain any Layouts or Reports");
			}

			InitializeSelectedLayout();

			InitContextComponents(savedData);
		}

		/// <summary>
		/// Creates the visibility property, restores its saved state when data is given, and
		/// registers it in _Properties. It also subscribes to the workflow's design-mode changes,
		/// and ManagedDispose removes that handler.
		/// </summary>
		public override void InitContextComponents(IWorklfowComponent_XML savedData) {
			base.InitContextComponents(savedData);

			VisibilityProp = new VisibilityBoolLogicProperty(MainAppContext, ParentWorkflow, this);

			if (savedData != null) {
				VisibilityProp.RestoreData(savedData.Properties);
			}

			_Properties.Add(VisibilityProp);

			ParentWorkflow.DesignMode.PropertyChanged += DesignMode_PropertyChanged;
			UpdateVisibilityCount();

		}

		private void DesignMode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only changes to EffectiveCheck matter here; other design-mode properties are
			// ignored.
			if (e.PropertyName == nameof(ParentWorkflow.DesignMode.EffectiveCheck)) {
				UpdateVisibilityCount();
			}
		}

		private void InitLayoutObjectsOnUI() {
			_Layouts = new ObservableCollection<Layout>();
			Layouts = new ReadOnlyObservableCollection<Layout>(_Layouts);
		}

		/// <summary>
		/// Serializes every child layout in list order and then the base component data; the
		/// restoring constructor adds layouts back in that same order.
		/// </summary>
		public XML_LayoutCategory GetSaveData(WorkflowSaveRestoreTypes saveType) {
			XML_LayoutCategory xmlData = new XML_LayoutCategory();

			foreach (LayoutReportBase child in Layouts) {
				xmlData.Layouts.Add(child.GetSaveData(saveType));
			}

			SaveBaseComponentData(xmlData);

			return xmlData;
		}

		public override void DoPostRestoreWork(IWorkflowStatusSplash splash) {
			foreach (Layout layout in _Layouts) {
				layout.DoPostRestoreWork(splash);
			}
		}

		/// <summary>
		/// Toggles this category's own lock first. Only when the lock is already in the requested
		/// state does the call go down to each layout, so a second call with the same value reaches
		/// the layouts.
		/// </summary>
		public override void SetChildLocks(bool newState) {

			if (disposedValue) { return; }

			if (LockPosProp.IsLocked != newState) {
				LockPosProp.IsLocked = newState;
			} else {
				foreach (Layout Layout in Layouts) {
					Layout.SetChildLocks(newState);
				}
			}
		}

		/// <summary>
		/// Picks the first layout whose visibility statement is true, and falls back to index 0
		/// when none is visible. For example, with [A hidden, B visible, C visible] it selects B.
		/// The list must be non-empty or Layouts[0] throws.
		/// </summary>
		public void InitializeSelectedLayout() {
			Layout nextLayout = Layouts.FirstOrDefault(l => l.VisibilityProp.Statement.IsTrue);
			if (nextLayout != null) {
				SelectedLayout = nextLayout;
			} else {
				SelectedLayout = Layouts[0];
			}
		}

		/// <summary>
		/// Reselects only when the current layout has become hidden and the design-mode effective
		/// check is off; while the check is on, a hidden layout stays selected.
		/// </summary>
		public void CheckSelectedLayoutVisibility() {
			if (SelectedLayout != null) {
				if (!SelectedLayout.VisibilityProp.Statement.IsTrue && !ParentWorkflow.DesignMode.EffectiveCheck) {
					InitializeSelectedLayout();
				}
			}

		}

		public Layout SelectedLayout {
			get {
				return _SelectedLayout;
			}
			// Ignores null and layouts that are not in this category. When the value differs and
			// the category is active, the hot-path change is announced before and after the swap.
			// The property-changed event fires even when the same layout is set again.
			set {
				if (value != null && Layouts.Contains(value)) {
					if (value != _SelectedLayout) {
						bool isActive = Active;
						if (isActive) {
							OnHotPathChanging(false);
						}
						_SelectedLayout = value;
						if (isActive) {
							OnHotPathChanged(false);
						}
					}
					OnPropertyChanged(nameof(SelectedLayout));
				}
			}
		}

		/// <summary>
		/// Only Layout senders are handled. The selection goes through the setter's checks, then
		/// InnerSelect runs, and ActiveElement moves only when the request is the original one.
		/// </summary>
		public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e) {
			if (sender is Layout) {
				SelectedLayout = sender as Layout;

				InnerSelect();

				if (e.IsOriginalRequest) {
					MainAppContext.ActiveElement = SelectedLayout;
				}
			}
		}

		/// <summary>
		/// Raises property change only when the value actually changes.
		/// </summary>
		public int CalContextCount {
			get {
				return _CalContextCount;
			}
			private set {
				if (_CalContextCount != value) {
					_CalContextCount = value;
					OnPropertyChanged(nameof(CalContextCount));
				}
			}
		}

		private void UpdateHistoryCount() {
			int count = 0;
			foreach (LayoutReportBase newChild in Layouts) {
				if (newChild is Layout) {
					foreach (DataHistory newHistoryPage in ((Layout)newChild).History) {
						count++;
					}
				}
			}
			CalContextCount = count;
		}

		/// <summary>
		/// True only when the parent is a Workflow whose selected category is this instance; any
		/// other parent type gives false.
		/// </summary>
		public override bool Active {
			get {
				Workflow parentWorkflow = Parent as Workflow;
				return parentWorkflow != null && parentWorkflow.SelectedCategory == this;
			}
		}

		/// <summary>
		/// Forwards the parent's selection change as a hot-path change flagged true, but only while
		/// this category is active; ParentSelectedChanged below does the same for the completed
		/// change.
		/// </summary>
		public override void ParentSelectedChanging(object sender, WorkflowElementSelctionChangedEventArgs e) {
			if (Active) {
				OnHotPathChanging(true);
			}
		}

		public override void ParentSelectedChanged(object sender, WorkflowElementSelctionChangedEventArgs e) {
			if (Active) {
				OnHotPathChanged(true);
			}
		}

		/// <summary>
		/// Titles the new layout by position: with two layouts it gets the localized default name
		/// followed by 3. The layout takes this category's run type before it is wired up and
		/// appended.
		/// </summary>
		public Layout AddNewLayout() {
			Layout newLayout = new Layout(MainAppContext, this);
			newLayout.TitleProp.Title = LOC("DEFAULT_LAYOUT_NAME") + " " + (Layouts.Count + 1);
			newLayout.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
			AddChildComponentEvents(newLayout);
			_Layouts.Add(newLayout);

			int contCnt = CalContextCount;
			CalContextCount = contCnt + 1;

			OnWorkflowReordred();

			return newLayout;
		}

		/// <summary>
		/// Rebuilds a layout from copied save data with the copy-paste restore type and no splash.
		/// Unlike the other overload, it does not copy this category's run type onto the layout.
		/// </summary>
		public Layout AddNewLayout(XML_Layout saveData) {
			
			Layout newLayout = new Layout(saveData, MainAppContext, this, WorkflowSaveRestoreTypes.WorkflowCopyPate, null);

			AddChildComponentEvents(newLayout);
			_Layouts.Add(newLayout);
			CalContextCount++;

			OnWorkflowReordred();

			return newLayout;
		}

		/// <summary>
		/// Besides the base wiring, visibility-aware children are watched on both their visibility
		/// statement and their own property changes, and both events go to
		/// OnChildVisibilityChanged.
		/// </summary>
		protected override void AddChildComponentEvents(WorkflowComponent component) {
			base.AddChildComponentEvents(component);

			IVisibilityWorkflowComponent child = component as IVisibilityWorkflowComponent;
			if (child != null) {
				child.VisibilityProp.Statement.PropertyChanged += OnChildVisibilityChanged;
				child.PropertyChanged += OnChildVisibilityChanged;
			}

			UpdateVisibilityCount();
		}

		/// <summary>
		/// Mirrors AddChildComponentEvents. During disposal the count update is skipped because the
		/// category is being torn down.
		/// </summary>
		protected override void RemoveChildComponentEvents(WorkflowComponent component, bool disposing) {
			base.RemoveChildComponentEvents(component, disposing);

			IVisibilityWorkflowComponent child = component as IVisibilityWorkflowComponent;
			if (child != null) {
				child.VisibilityProp.Statement.PropertyChanged -= OnChildVisibilityChanged;
				child.PropertyChanged -= OnChildVisibilityChanged;
			}

			if (!disposing) {
				UpdateVisibilityCount();
			}
		}

		/// <summary>
		/// Serves two event sources: IsTrue comes from a child's visibility statement and
		/// HasVisibleChildren from the child itself.
		/// </summary>
		private void OnChildVisibilityChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (e.PropertyName == "IsTrue" || e.PropertyName == nameof(HasVisibleChildren)) {
				UpdateVisibilityCount();
			}
		}

		private void UpdateVisibilityCount() {
		}

		private bool _HasVisibleChildren = true;
		public bool HasVisibleChildren {
			get {
				return _HasVisibleChildren;
			}
			set {
				if (value != _HasVisibleChildren) {
					_HasVisibleChildren = value;
					OnPropertyChanged(nameof(HasVisibleChildren));
				}
			}
		}

		/// <summary>
		/// Moves the layout one slot later and leaves the last layout, or one not in this category,
		/// alone. Remove then Insert at index + 1 works because removal shifts later items back:
		/// moving A in [A,B,C] gives [B,C] and then [B,A,C]. The moved layout is then selected.
		/// </summary>
		public void MoveDown(Layout layout) {
			if (_Layouts.Contains(layout)) {
				int index = _Layouts.IndexOf(layout);

				if (index >= _Layouts.Count - 1) { return; }

				_Layouts.Remove(layout);
				_Layouts.Insert(index + 1, layout);
				OnWorkflowReordred();
				layout._Select();
			}
		}

		/// <summary>
		/// Mirror of MoveDown in the other direction; a layout at index 0 returns early.
		/// </summary>
		public void MoveUp(Layout layout) {
			if (_Layouts.Contains(layout)) {
				int index = _Layouts.IndexOf(layout);

				if (0 >= index) { return; }

				_Layouts.Remove(layout);
				_Layouts.Insert(index - 1, layout);
				OnWorkflowReordred();
				layout._Select();
			}
		}

		/// <summary>
		/// Refuses when this is the only layout, or when the parent workflow's CalContextCount is 1
		/// and l is not null. If the removed layout was selected, the one that slid into its index
		/// is chosen, or the new last one when it was at the end: removing the selected C from
		/// [A,B,C] selects B. Events are unhooked before reselection and the layout is disposed
		/// last.
		/// </summary>
		public bool RemoveLayout(Layout l) {
			if (_Layouts.Count <= 1) return false; // Don't remove last layout

			bool result = false;

			bool isLastCalWin = ((Workflow)Parent).CalContextCount == 1 && l != null;

			if (_Layouts.Contains(l) && !isLastCalWin) {
				int index = _Layouts.IndexOf(l);
				result = _Layouts.Remove(l);
				if (result) {
					if (l != null) {
						CalContextCount--;
					}

					RemoveChildComponentEvents(l, false);

					if (l == SelectedLayout) {
						if (index < _Layouts.Count) {
							SelectedLayout = Layouts[index];
						} else {
							SelectedLayout = Layouts[index - 1];
						}
					}

					OnWorkflowReordred();
					l.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns this category's position in the parent workflow's LayoutCategories, or -1 when
		/// the parent is not a Workflow.
		/// </summary>
		public int GetCategoryIndex() {
			Workflow parentWorkflow = Parent as Workflow;

			if(parentWorkflow != null) {
				return parentWorkflow.LayoutCategories.IndexOf(this);
			}
			return -1;
		}

		/// <summary>
		/// Pushes this category's current run type down to every layout.
		/// </summary>
		protected override void UpdateChildRunType() {
			foreach (Layout layout in Layouts) {
				layout.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
			}
		}

		public override void ClearData() {
			foreach (Layout layout in Layouts) {
				layout.ClearData();
			}
		}

		/// <summary>
		/// Copies the layouts before nulling _Layouts, so each one can be unhooked with disposing
		/// set (which skips the count update) and then disposed. The design-mode handler added in
		/// InitContextComponents is removed before the base cleanup.
		/// </summary>
		protected override void ManagedDispose() {
			Layout[] layouts = _Layouts.ToArray();
			_Layouts = null;

			foreach (LayoutReportBase layout in layouts) {
				RemoveChildComponentEvents(layout, true);
				layout.Dispose();
			}

			_SelectedLayout = null;
			Layouts = null;

			ParentWorkflow.DesignMode.PropertyChanged -= DesignMode_PropertyChanged;
			
			base.ManagedDispose();
		}


		/// <summary>
		/// Builds save data for a fresh category. It has one layout of type Layout in full toolbar
		/// button mode, holding one DataHistory page with no layout items and empty context data.
		/// Titles are localized names numbered 1.
		/// </summary>
		public static XML_LayoutCategory GetEmptyWorkflowCategory_XML() {

			XML_LayoutCategory xmlObject = new XML_LayoutCategory() {
				Title = LOC("CATEGORY") + " " + (1).ToString(),
				Layouts = new List<XML_Layout>() { new XML_Layout() },
			};
			xmlObject.Layouts[0].Type = XML_LayoutType.Layout;
			xmlObject.Layouts[0].Title = LOC("DEFAULT_LAYOUT_NAME") + " " + (1).ToString();

			xmlObject.Layouts[0].Properties.Add(new ChildWindowSavedProperty(LayoutButtonModeProperty.LayoutButtonMode_Key, nameof(LayoutButtonModes.Toolbar_Full)));
			
			xmlObject.Layouts[0].History = new List<XML_DataHistory>() { new XML_DataHistory() };
			xmlObject.Layouts[0].History[0].Title = LOC("HISTORY") + " " + (1).ToString();
			xmlObject.Layouts[0].History[0].Type = XML_DataHistoryType.DataHistory;
			xmlObject.Layouts[0].History[0].LayoutItems = new List<ChildWindowSaved>();
			xmlObject.Layouts[0].History[0].saveData = new XML_ContextData();

			return xmlObject;
		}

		/// <summary>
		/// Delegates to the selected layout, or returns null when none is selected.
		/// </summary>
		public override CalContext GetSelectedContext() {
			if (SelectedLayout != null) {
				return SelectedLayout.GetSelectedContext();
			}
			return null;
		}
	}
}
