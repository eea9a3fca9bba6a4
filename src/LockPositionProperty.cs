/*
 * Holds a window's position lock and the workflow's design-lock settings, and persists only
 * IsLocked, under the key "IsLocked". IsLocked reads as true whenever the parent workflow is out
 * of design mode. The constructor subscribes to the design-mode checkbox so bindings on IsLocked
 * refresh when that mode flips, and DisposeManaged removes the handler. DevOption, IsDev and SPwd
 * write through to the parent workflow's DesignLock and DesignPwd.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CalMAN_Workflow
{
	public class LockPositionProperty : Controls.PropertiesControlVM, ILockerProperty
	{
		const string LOCKEDPROP = "IsLocked";
				
		private WorkflowBase _ParentWorkflow;
		public LockPositionProperty(WorkflowBase parentWorkflow)
		{
			_ParentWorkflow = parentWorkflow;
			if (_ParentWorkflow != null)
			{
				designMode = _ParentWorkflow.DesignMode;
				designMode.PropertyChanged += DesignMode_PropertyChanged;
			}
			OptionsDesignLock = new ObservableCollection<string>();

			// The options end up in this order: "Off", then "Dev" only for a developer license,
			// then "Password".
			OptionsDesignLock.Add("Off");
			if (_ParentWorkflow.MainAppContext.LicensedFeatures.CurrentPermissions.Features.IsDeveloperLicense)
				OptionsDesignLock.Add("Dev");
			else
				OptionsDesignLock.Remove("Dev");
			OptionsDesignLock.Add("Password");
		}

		private void DesignMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Forwards EffectiveCheck changes as an IsLocked change, because the IsLocked getter
			// depends on design mode.
			if (e.PropertyName == nameof(CheckBoxProperty.EffectiveCheck))
				OnPropertyChanged(LOCKEDPROP);
		}

		private CheckBoxProperty designMode;

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData != null)
			{
				// A value that is not "True" or "False" fails bool.TryParse and leaves IsLocked
				// unchanged.
				ChildWindowSavedProperty node = restoreData.Properties.FindNode(LOCKEDPROP);
				if (node != null)
				{
					bool check;
					if (bool.TryParse(node.Value, out check))
						IsLocked = check;
				}
			}
		}


		public override void SaveData(ChildWindowSaved saveData)
		{
			saveData.Properties.Add(new ChildWindowSavedProperty(LOCKEDPROP, IsLocked.ToString()));
		}

		bool _IsLocked;
		public bool IsLocked
		{
			get
			{
				// Outside design mode the stored flag is ignored and the getter reports locked.
				// The setter still updates _IsLocked, and that value shows again once design mode
				// is back on.
				if ((_ParentWorkflow != null) && (!_ParentWorkflow.DesignMode.EffectiveCheck))
					return true;
				return _IsLocked;
			}
			set
			{
				if (_IsLocked != value)
				{
					_IsLocked = value;
					OnPropertyChanged(LOCKEDPROP);
				}
			}
		}
		#region DevOption

		string _devOption;
		public string DevOption
		{
			get
			{
				// Re-reads the workflow's DesignLock on every get, so the field follows the
				// workflow; a null lock is shown as "Off".
				_devOption = _ParentWorkflow.DesignLock;
				if (_devOption == null)
					return "Off";
				return _devOption;
			}
			set
			{
				// Compares against the cached field, which the getter refreshes, before writing
				// the value through to the workflow.
				if (_devOption != value)
				{
					_ParentWorkflow.DesignLock = value;
					_devOption = value;
					OnPropertyChanged(nameof(DevOption));
				}
			}
		}
		ObservableCollection<string> _optionsDesignLock;

		public ObservableCollection<string> OptionsDesignLock
		{
			get { return _optionsDesignLock; }
			set
			{
				if (_optionsDesignLock != value)
				{
					_optionsDesignLock = value;
					OnPropertyChanged(nameof(OptionsDesignLock));
				}
			}
		}
		bool _IsDev;
		string _SPwd;




		public bool IsDev
		{
			get { return _IsDev; }
			set
			{
				if (_IsDev != value)
				{
					_IsDev = value;
					// Setting IsDev to true sets DesignLock to "Dev"; setting it to false leaves
					// DesignLock as it is.
					if (value)
						_ParentWorkflow.DesignLock = "Dev";
					OnPropertyChanged(nameof(IsDev));
				}
			}
		}
		public string SPwd
		{
			get { return _SPwd; }
			set
			{
				if (_SPwd != value)
				{
					// The password goes to the workflow's DesignPwd as well as being cached
					// locally.
					_ParentWorkflow.DesignPwd = value;
					_SPwd = value;
					OnPropertyChanged(nameof(SPwd));
				}
			}
		}
		#endregion DevOption
		/// <summary>
		/// Detaches the design-mode handler and drops the workflow reference, so the checkbox no
		/// longer calls back into this object.
		/// </summary>
		protected override void DisposeManaged()
		{
			if (designMode != null)
			{
				designMode.PropertyChanged -= DesignMode_PropertyChanged;
				designMode = null;
			}
			_ParentWorkflow = null;
			base.DisposeManaged();
		}
	}
}
