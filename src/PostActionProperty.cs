/*
 * Persists a post-action's logic by letting the base class save into a scratch ChildWindowSaved
 * and nesting that output under the Post_LogicAction_ key. RestoreData unwraps the same nesting
 * back into the base. Data without that key but with the Post_Action_ key only sets PreLogicAction
 * from its single value.
 */
using Cal;
using CalAppPlatform;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
	public class PostActionProperty : ActionLogicBaseProperty
	{
		public static readonly string EXIT_ACTION_KEY = "Post_Action_" + Controls.ActionBaseProperty.ACTION_KEY;
		public static readonly string EXIT_LOGIC_ACTION_KEY = "Post_LogicAction_" + Controls.ActionBaseProperty.ACTION_KEY;
		public PostActionProperty(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent)
			: base(new ChildWindowBaseVM(mainAppContext, parentWorkflow, containingComponent), false)
		{

		}

		public override string ActionTypeName
		{
			get
			{
				return CalAppPlatform.Localizer.LOC("POST_ACTION");
			}
		}


		/// <summary>
		/// restoreData must not be null. When the nested logic key exists, the single-value key is
		/// never read.
		/// </summary>
		public override void RestoreData(ChildWindowSaved restoreData)
		{
			ChildWindowSavedProperty node;
			if (restoreData.Properties.TryFindNode(EXIT_LOGIC_ACTION_KEY, out node))
			{
				var nWin = new ChildWindowSaved();
				// The nested entries are copied into a fresh ChildWindowSaved, so the base
				// restores from just this action's data.
				nWin.Properties.AddRange(node.NestedProperties);
				base.RestoreData(nWin);
				return;
			}

			ChildWindowSavedProperty prop;
			if (restoreData.Properties.TryFindNode(EXIT_ACTION_KEY, out prop))
			{
				PreLogicAction = prop.Value;
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			var window = new ChildWindowSaved();
			base.SaveData(window);

			// The wrapper's own value is null; only its nested properties carry the data.
			var prop = new ChildWindowSavedProperty(EXIT_LOGIC_ACTION_KEY, null);
			prop.NestedProperties.AddRange(window.Properties);

			saveData.Properties.Add(prop);
		}

		protected override void DisposeManaged()
		{
			// The child context is disposed and cleared before base disposal runs.
			TheChildContext.Dispose();
			TheChildContext = null;
			base.DisposeManaged();
		}
	}
}
