/*
 * Base view model for property panels. Subclasses implement saving to and restoring from a
 * ChildWindowSaved. The list-based overloads wrap a raw property list in a new ChildWindowSaved
 * and forward it to those overrides. DisplayOrder starts at int.MaxValue and raises a change only
 * when the value actually changes.
 */
using CalBinding;
using System.Collections.Generic;

namespace CalMAN_Workflow.Controls
{
	public abstract class PropertiesControlVM : SimpleDependencyObject
	{
		private int _DisplayOrder = int.MaxValue;
		public abstract void RestoreData(ChildWindowSaved restoreData);
		public abstract void SaveData(ChildWindowSaved saveData);

		/// <summary>
		/// A null list is ignored here, so SaveData overrides are never reached with null through
		/// this overload.
		/// </summary>
		public void SaveData(List<ChildWindowSavedProperty> PropertyList)
		{
			if (PropertyList == null)
				return;
			ChildWindowSaved saveData = null;
			saveData = new ChildWindowSaved();
			saveData.Properties = PropertyList;
			SaveData(saveData);
		}

		/// <summary>
		/// A null list is still forwarded, as a null ChildWindowSaved, so every RestoreData
		/// override reached this way must handle null.
		/// </summary>
		public void RestoreData(List<ChildWindowSavedProperty> PropertyList)
		{
			ChildWindowSaved restoreData = null;
			if (PropertyList != null)
			{
				restoreData = new ChildWindowSaved();
				restoreData.Properties = PropertyList;
			}
			RestoreData(restoreData);
		}

		public int DisplayOrder
		{
			get { return _DisplayOrder; }
			set
			{
				if (_DisplayOrder != value)
				{
					_DisplayOrder = value; 
					OnPropertyChanged(nameof(DisplayOrder));
				}
			}
		}
	}
}
