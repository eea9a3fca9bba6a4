using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // The buttons of a property in the properties panel: the view-model's own commands (its public parameterless
    // Open/Prompt/Show/Add/Remove methods: statement editor, user fields, data sources, report sources, image...) and,
    // for an action property, the action editors.
    public static class PropertyActions
    {
        private static readonly string[] Verbs = { "Open", "Prompt", "Show", "Add", "Remove" };

        public static List<KeyValuePair<string, Action>> For(object property, CalAppContext appContext)
        {
            var actions = new List<KeyValuePair<string, Action>>();
            AddCommands(actions, property);
            if (property is ButtonProperty button)
            {
                AddCommands(actions, button.StaticButtonDescription);
            }
            if (property is ActionLogicBaseProperty actionProperty)
            {
                actions.Add(new KeyValuePair<string, Action>("Edit actions...", () =>
                {
                    ILogicActionCreator editor = UI_Provider.NewLogicActionCreator();
                    editor.ActionProperty = actionProperty;
                    editor.ShowDialog();
                }));
                actions.Add(new KeyValuePair<string, Action>("Build action...", () =>
                {
                    IActionCreator creator = UI_Provider.NewActionCreator(appContext, actionProperty.PreLogicAction);
                    if (creator.ShowDialog() == DialogResult.OK)
                    {
                        actionProperty.PreLogicAction = creator.ActionStringText;
                    }
                }));
            }
            return actions;
        }

        // The commands a view-model declares (most derived first, each name once).
        private static void AddCommands(List<KeyValuePair<string, Action>> actions, object target)
        {
            if (target == null) return;
            var seen = new HashSet<string>();
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.IsSpecialName || method.GetParameters().Length > 0 || method.ReturnType != typeof(void)
                    || method.DeclaringType?.Namespace == null || !method.DeclaringType.Namespace.StartsWith("CalMAN_Workflow")
                    || !Verbs.Any(v => method.Name.StartsWith(v)) || !seen.Add(method.Name))
                {
                    continue;
                }
                MethodInfo m = method;
                actions.Add(new KeyValuePair<string, Action>(Caption(m.Name), () => m.Invoke(target, null)));
            }
        }

        // "OpenStatementEditor" -> "Open statement editor..."
        public static string Caption(string name)
        {
            string words = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
            return char.ToUpperInvariant(words[0]) + words.Substring(1) + "...";
        }
    }
}
