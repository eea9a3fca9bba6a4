/*
 * Tracks which help topics are selected from those offered by a Cal_Help instance. The selection
 * is persisted as topic IDs nested under one parent property. Restoring adds matching topics to
 * the selection without clearing it first.
 */
using Cal;
using CalAppPlatform;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CalMAN_Workflow
{
	public class LayoutHelpSelectorProperty : Controls.PropertiesControlVM 
	{
		private static readonly string TopHelpKey = "SelectedHelpKeys";
		public ObservableCollection<HelpTopic> SelectedHelpTopics {get; private set;}
		public HelpTopic[] AvailableTopics { get; private set; }

		public LayoutHelpSelectorProperty(Cal_Help help)
		{
			AvailableTopics = help.HelpTopics;
			SelectedHelpTopics = new ObservableCollection<HelpTopic>();
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			ChildWindowSavedProperty topNode;
			// Each nested value is parsed as an int and matched by TopicID against
			// AvailableTopics. Values that fail to parse or match nothing are skipped. For
			// example, nested values "3", "x" and "99", with only topic 3 available, add just
			// topic 3. A second restore appends to whatever is already selected.
			if (restoreData.Properties.TryFindNode(TopHelpKey, out topNode))
			{
				if (topNode.NestedProperties != null)
				{
					foreach (var scan in topNode.NestedProperties)
					{
						int newID;
						if (int.TryParse(scan.Value, out newID))
						{
							var newTopic = AvailableTopics.FirstOrDefault(topic => topic.TopicID == newID);
							if (newTopic != null)
								SelectedHelpTopics.Add(newTopic);
						}
					}
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			// The parent node's own value is empty; the data lives only in its nested list.
			var topNode = new ChildWindowSavedProperty(TopHelpKey, "") { NestedProperties = new List<ChildWindowSavedProperty>() };
			foreach (var scan in SelectedHelpTopics)
			{
				// Each topic becomes an unnamed nested entry whose value is its TopicID, which is
				// the shape RestoreData reads back.
				topNode.NestedProperties.Add(new ChildWindowSavedProperty("", scan.TopicID.ToString()));
			}

			saveData.Properties.Add(topNode);

		}
	}

}
