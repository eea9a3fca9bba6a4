/*
 * Holds a label's text and position and persists both as strings under two fixed keys. RestoreData
 * only overwrites values whose keys are present in the saved data. A position that fails to parse
 * leaves the current position unchanged.
 */
using CalAppPlatform;
using CalBinding;
using System;

namespace CalMAN_Workflow
{
	public class LabelProperty : Controls.PropertiesControlVM
	{
		#region Save and Restore Keys
		static readonly string Label_Key = "LabelProp_Label";
		static readonly string LabelPos_Key = "LabelProp_Pos";
		#endregion

		public LabelProperty()
		{

		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData != null)
			{
				ChildWindowSavedProperty node;
				if (restoreData.Properties.TryFindNode(Label_Key, out node))
					Label = node.Value;

				if (restoreData.Properties.TryFindNode(LabelPos_Key, out node))
				{
					// Starts from the current position, so when Enum.Parse throws (the exception
					// is swallowed below) the assignment after the try just keeps it.
					LabelPosition pos = Position;
					try
					{
						pos = (LabelPosition)Enum.Parse(typeof(LabelPosition), node.Value);
					}
					catch
					{
					}
					Position = pos;
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			if (saveData != null)
			{
				saveData.Properties.Add(new ChildWindowSavedProperty(Label_Key, Label));
				// The position is stored as its enum name, which is the text Enum.Parse reads back
				// in RestoreData.
				saveData.Properties.Add(new ChildWindowSavedProperty(LabelPos_Key, Position.ToString()));
			}
		}

		string _Label = "";
		public string Label
		{
			get
			{
				return _Label;
			}
			set
			{
				if (_Label != value)
				{
					_Label = value;
					OnPropertyChanged(nameof(Label));
				}
			}
		}

		LabelPosition _Position;
		public LabelPosition Position
		{
			get { return _Position; }
			set
			{
				if (_Position != value)
				{
					_Position = value;
					OnPropertyChanged(nameof(Position));
					// Also raises a change for the name DockLocation, so anything bound to that
					// name refreshes whenever the position changes.
					OnPropertyChanged("DockLocation");
				}
			}
		}
	}
}
