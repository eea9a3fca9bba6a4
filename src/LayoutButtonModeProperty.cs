/*
 * Lets the user pick one of five toolbar layout modes and persists the choice as the enum name
 * under LayoutButtonMode_Key. Restoring always starts from NoToolbar.
 */
using CalAppPlatform;

namespace CalMAN_Workflow
{
	public class LayoutButtonModeProperty : Controls.PropertiesControlVM
	{
		private LayoutButtonModes[] _AvailableModes = new LayoutButtonModes[]
			{ LayoutButtonModes.Toolbar_Full,
			  LayoutButtonModes.NoSpecialtyPatterns,
			  LayoutButtonModes.StandardButtonsOnly,
			  LayoutButtonModes.NavOnly,
			  LayoutButtonModes.NoToolbar};
		public LayoutButtonModes[] AvailableModes { get { return _AvailableModes; } }

		public static readonly string LayoutButtonMode_Key = "LayoutButtonMode_Key";

		private LayoutButtonModes _LayoutButtonMode;
		public LayoutButtonModes LayoutButtonMode
		{
			get { return _LayoutButtonMode; }
			set
			{
				if (value != _LayoutButtonMode)
				{
					_LayoutButtonMode = value;
					OnPropertyChanged(nameof(LayoutButtonMode));
				}
			}
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			// Resetting first means a missing key, or a value that neither parses nor equals
			// "Full", ends in NoToolbar instead of keeping the previous mode. restoreData must not
			// be null because it is dereferenced directly.
			LayoutButtonMode = LayoutButtonModes.NoToolbar;
			ChildWindowSavedProperty node;
			if (restoreData.Properties.TryFindNode(LayoutButtonMode_Key, out node))
			{
				LayoutButtonModes mode = LayoutButtonModes.Toolbar_Full;
				if (AppUtility.EnumTryParse(node.Value, out mode))
				{
					LayoutButtonMode = mode;
					return;
				}
				// When the enum parse above fails, the stored text "Full" is still accepted and
				// mapped to Toolbar_Full.
				if (node.Value == "Full")
				{
					LayoutButtonMode = LayoutButtonModes.Toolbar_Full;
					return;
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			// saveData must not be null; it is dereferenced without a check.
			saveData.Properties.Add(new ChildWindowSavedProperty(LayoutButtonMode_Key, LayoutButtonMode.ToString()));
		}
	}
}
