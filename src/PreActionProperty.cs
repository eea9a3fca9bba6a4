/*
 * Persists a pre-action's logic by having the base class save into a separate ChildWindowSaved and
 * wrapping the result under the Pre_LogicAction_ key. RestoreData reverses that wrapping. Data
 * that lacks the wrapper but has the Pre_Action_ key only assigns that value to PreLogicAction.
 */
using CalAppPlatform;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
	public class PreActionProperty : ActionLogicBaseProperty
	{
		public static readonly string ENTRY_ACTION_KEY = "Pre_Action_" + Controls.ActionBaseProperty.ACTION_KEY;
		public static readonly string ENTRY_LOGIC_ACTION_KEY = "Pre_LogicAction_" + Controls.ActionBaseProperty.ACTION_KEY;

		public override string ActionTypeName
		{
			get
			{
				return CalAppPlatform.Localizer.LOC("PRE_ACTION");
			}
		}
		public PreActionProperty(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent)
			:base(new ChildWindowBaseVM(mainAppContext, parentWorkflow, containingComponent), false)
		{

		}

		/// <summary>
		/// restoreData must not be null. The single-value key is a fallback read only when the
		/// wrapped key is absent.
		/// </summary>
		public override void RestoreData(ChildWindowSaved restoreData)
		{
			ChildWindowSavedProperty node;
			if (restoreData.Properties.TryFindNode(ENTRY_LOGIC_ACTION_KEY, out node))
			{
				var nWin = new ChildWindowSaved();
				// Copying the nested entries into a new ChildWindowSaved hands the base class only
				// this action's properties.
				nWin.Properties.AddRange(node.NestedProperties);
				base.RestoreData(nWin);
				return;
			}

			ChildWindowSavedProperty prop;
			if (restoreData.Properties.TryFindNode(ENTRY_ACTION_KEY, out prop))
			{
				PreLogicAction = prop.Value;
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			var window = new ChildWindowSaved();
			base.SaveData(window);

			// The wrapper carries a null value; everything the base saved sits in its nested list.
			var prop = new ChildWindowSavedProperty(ENTRY_LOGIC_ACTION_KEY, null);
			prop.NestedProperties.AddRange(window.Properties);

			saveData.Properties.Add(prop);
		}

		protected override void DisposeManaged()
		{
			// TheChildContext is disposed and nulled before the base class disposes.
			TheChildContext.Dispose();
			TheChildContext = null;
			base.DisposeManaged();
		}
	}
}
