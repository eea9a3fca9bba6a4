/*
 * Tracks which report source of the current workflow's ReportSourcesManager is active and exposes
 * that source's data contexts. Bindings set in the constructor feed ReportsManager from
 * MainAppContext.CurrentWorkflow, and feed CurrentContext and SelectedContexts from the chosen
 * source. Switching workflow fires UpdateIndex, which moves the collection-changed subscription to
 * the new manager and keeps the same source index when it fits. Only the index of the current
 * source is saved.
 */
using CalMAN_Workflow;
using CalBinding;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using CalAppPlatform;
using Cal;

namespace CalMAN_Workflow
{
	public class ReportSourceProperty : DataSourcePropertyBase
	{
		CalAppContext MainAppContext;
		public ReportSourceProperty(CalAppContext mainAppContext)
		{
			MainAppContext = mainAppContext;
			// ReportsManager follows the context's current workflow, so a workflow change triggers
			// the UpdateIndex callback.
			BindingOperations.SetBinding(this, ReportsManagerProperty, new Binding("CurrentWorkflow.ReportsManager") { Source = MainAppContext });
			// These two bindings use this object's own CurrentReportSource as the path root, so
			// they update whenever that property raises its change.
			BindingOperations.SetBinding(this, CurrentContextProperty, new Binding("CurrentReportSource.ReportData") { Source = this });
			BindingOperations.SetBinding(this, SelectedContextsProperty, new Binding("CurrentReportSource.SelectedReportData") { Source = this });
		}

		public const string SaveKey = "ReportSourceIndex";

		public ReportSourcesManager ReportsManager
		{
			get { return (ReportSourcesManager)GetValue(ReportsManagerProperty); }
			set { SetValue(ReportsManagerProperty, value); }
		}

		public static readonly SimpleDependencyProperty ReportsManagerProperty =
			SimpleDependencyProperty.Register("ReportsManager", typeof(ReportSourcesManager),
			typeof(ReportSourceProperty), new PropertyChangedCallback(UpdateIndex));

		
		/// <summary>
		/// Change callback for ReportsManager. It hands the old and new managers on so the
		/// subscription and the current source can be carried over.
		/// </summary>
		static void UpdateIndex(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ReportSourceProperty rSourceProp = obj as ReportSourceProperty;
			if (rSourceProp != null)
			{
				ReportSourcesManager reportManager = e.OldValue as ReportSourcesManager;
				ReportSourcesManager newReportManager = e.NewValue as ReportSourcesManager;
				rSourceProp.UpdateCurrentReportSourceFromNewWorkflow(reportManager, newReportManager);
			}
		}

		public override Cal.CalIO.IContextInfo CurrentContext
		{
			get
			{
				return (Cal.CalIO.IContextInfo)GetValue(CurrentContextProperty);
			}
			set
			{
				SetValue(CurrentContextProperty, value);
			}
		}

		protected static readonly SimpleDependencyProperty CurrentContextProperty =
			SimpleDependencyProperty.Register("CurrentContext", typeof(Cal.CalIO.IContextInfo),
			typeof(ReportSourceProperty), new PropertyChangedCallback(swapCheck));

		static void swapCheck(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
		}


		public override ReadOnlyObservableCollection<Cal.CalIO.IContextInfo> SelectedContexts
		{
			get
			{
				return (ReadOnlyObservableCollection<Cal.CalIO.IContextInfo>)GetValue(SelectedContextsProperty);
			}
			protected set
			{
				SetValue(SelectedContextsProperty, value);
			}
		}

		protected static readonly SimpleDependencyProperty SelectedContextsProperty =
			SimpleDependencyProperty.Register("SelectedContexts", typeof(ReadOnlyObservableCollection<Cal.CalIO.IContextInfo>),
			typeof(ReportSourceProperty));

		public override bool MultiModeEnabled
		{
			get
			{
				// Both accessors go through the current source's DataSourceProp, so
				// CurrentReportSource must already be set.
				return CurrentReportSource.DataSourceProp.MultiModeEnabled;
			}

			set
			{
				CurrentReportSource.DataSourceProp.MultiModeEnabled = value;
			}
		}

		ReportSource _CurrentReportSource = null;
		void UpdateCurrentReportSourceFromNewWorkflow(ReportSourcesManager oldManager, ReportSourcesManager newManager)
		{
			// The index of the current source in the old manager is reused in the new one. For
			// example, with index 1 and a new manager holding three sources, the new manager's
			// second source becomes current. An index of -1 or one past the end picks the first
			// source.
			int preferredIndex = -1;
			if (oldManager != null)
			{
				preferredIndex = oldManager.AvailableReportSources.IndexOf(_CurrentReportSource);
				oldManager.AvailableReportSources.CollectionChanged -= ReportSourceProperty_CollectionChanged;
			}
			if (newManager != null)
			{
				newManager.AvailableReportSources.CollectionChanged += ReportSourceProperty_CollectionChanged;
				if ((preferredIndex >= 0) && (preferredIndex < newManager.AvailableReportSources.Count))
					CurrentReportSource = newManager.AvailableReportSources[preferredIndex];
				else
					CurrentReportSource = newManager.AvailableReportSources[0];
			}

		}

		private void ReportSourceProperty_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			int preferredIndex = -1;
			if ((ReportsManager != null) && (ReportsManager.AvailableReportSources != null))
			{
				preferredIndex = ReportsManager.AvailableReportSources.IndexOf(_CurrentReportSource);
				// When the current source is no longer in the list (IndexOf gives -1) and the list
				// is not empty, the first source becomes current; otherwise the current one stays.
				if (((preferredIndex < 0) || (preferredIndex >= ReportsManager.AvailableReportSources.Count)) && ReportsManager.AvailableReportSources.Count > 0)
					CurrentReportSource = ReportsManager.AvailableReportSources[0];
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			if (saveData != null)
			{
				// Saves the position of CurrentReportSource in the manager's list, or -1 if it is
				// not there; RestoreData maps -1 back to 0.
				saveData.Properties.Add(new ChildWindowSavedProperty(SaveKey, ReportsManager.AvailableReportSources.IndexOf(CurrentReportSource).ToString()));
			}
		}
		public override void RestoreData(ChildWindowSaved restoreData)
		{
			
			if (restoreData != null)
			{
				var foundNode = restoreData.Properties.FindNode(SaveKey);
				if (foundNode != null)
				{
					// Convert.ToInt32 throws on non-numeric text. An out-of-range index, such as 5
					// with three sources, falls back to 0.
					int index = Convert.ToInt32(foundNode.Value);
					if ((index < 0) || (index >= ReportsManager.AvailableReportSources.Count))
						index = 0;
					CurrentReportSource = ReportsManager.AvailableReportSources[index];
				}
			}
		}

		public ReportSource CurrentReportSource
		{
			get { return _CurrentReportSource; }
			set
			{
				if (value != _CurrentReportSource)
				{
					// Null is ignored, so once a source is set it cannot be cleared through this
					// setter.
					if (value != null)
					{
						_CurrentReportSource = value;
						OnPropertyChanged(nameof(CurrentReportSource));
					}
				}
			}
		}

		public void ShowSourcesEditor()
		{
			UI_Provider.NewReportSourcesEditor(ReportsManager).ShowDialog();
		}

		public override void PromptNewContext()
		{
		}

		public override string PathString { get {return "";} set { } }
	}
}
