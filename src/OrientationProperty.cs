/*
 * Holds a chart orientation, defaulting to vertical with display order 2. The orientation is
 * persisted as its enum name under ChartOrientation.
 */
using Cal;
using CalAppPlatform;
using System;

namespace CalMAN_Workflow
{
	public class OrientationProperty : Controls.PropertiesControlVM
	{
		const string CHARTORIENTATION_KEY = "ChartOrientation";
		Orientation _SelectedOrientation;
		public ChildWindowBaseVM ChartChildContext{ get; private set;}

		public OrientationProperty(ChildWindowSaved restoreData)
		{
			// The defaults are set before RestoreData, so saved data overrides them and a missing
			// or unparseable value leaves Vertical.
			DisplayOrder = 2;
			SelectedOrientation = Orientation.Vertical;
			if (restoreData != null)
				RestoreData(restoreData);
		}


		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
				return;
			var foundNode = restoreData.Properties.FindNode(CHARTORIENTATION_KEY);
			if (foundNode != null)
			{
				try
				{
					// Enum.Parse throws on an unknown name; the catch swallows that, so the
					// current orientation is kept.
					var val = (Orientation)Enum.Parse(typeof(Orientation), foundNode.Value);
					SelectedOrientation = val;
				}
				catch { }
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			saveData.Properties.Add(new ChildWindowSavedProperty(CHARTORIENTATION_KEY, SelectedOrientation.ToString()));
		}

		public Orientation SelectedOrientation
		{
			get { return _SelectedOrientation; }
			set
			{
				if (_SelectedOrientation != value)
				{
					_SelectedOrientation = value;
					OnPropertyChanged(nameof(SelectedOrientation));
				}
			}
		}
	}
}
