using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The view of a tool window (display matching, gamut editor, meter profiler, ICC creator, disc IR editor, preferences,
    // logging, settings): its view-model (the first public property the window's class
    // declares that is not one of its properties-panel items) in a PropertyGrid, refreshed as it changes, and above it a
    // button for each command the view-model offers (its public methods), with a box for each argument the command takes:
    // a check box (bool), a list (enum, or the view-model's values and list items of the argument's type), a text box.
    public static class ToolView
    {
        private static readonly ChildWindowTypes[] Tools = { ChildWindowTypes.DISPLAY_MATCHING_TOOL, ChildWindowTypes.GAMUT_EDITOR, ChildWindowTypes.METER_PROFILER,
            ChildWindowTypes.ICC_CREATOR, ChildWindowTypes.DISC_IR_EDITOR, ChildWindowTypes.PREFERENCES, ChildWindowTypes.LOGGING,
            ChildWindowTypes.SETTINGS };

        // The view of a tool window; null for any other window.
        public static Control Create(ChildWindow window)
        {
            if (!Tools.Contains(window.ItemType))
            {
                return null;
            }
            object vm = window.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => !typeof(PropertiesControlVM).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                .Select(p => p.GetValue(window)).FirstOrDefault(v => v != null) ?? window;
            var panel = new Panel();
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = vm, HelpVisible = false, ToolbarVisible = false };
            var commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            foreach (MethodInfo method in Commands(vm))
            {
                AddCommand(commands, vm, method);
            }
            panel.Controls.Add(grid);
            panel.Controls.Add(commands);
            if (vm is INotifyPropertyChanged changing)
            {
                ChildWindowViews.Follow(changing, grid, grid.Refresh);
            }
            return panel;
        }

        // The view-model's public methods of the program's own (not Dispose, nor those of objects and bindings).
        public static IEnumerable<MethodInfo> Commands(object vm)
        {
            return vm.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && m.Name != "Dispose" && m.DeclaringType?.Namespace == typeof(ToolView).Namespace
                    && !m.GetParameters().Any(p => p.ParameterType.IsByRef))
                .GroupBy(m => m.Name).Select(g => g.First());
        }

        private static void AddCommand(FlowLayoutPanel commands, object vm, MethodInfo method)
        {
            var arguments = new List<Func<object>>();
            var button = new Button { Text = method.Name, AutoSize = true };
            commands.Controls.Add(button);
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                Type type = parameter.ParameterType;
                if (typeof(Delegate).IsAssignableFrom(type))
                {
                    arguments.Add(() => null);
                }
                else if (type == typeof(bool))
                {
                    var box = new CheckBox { Text = parameter.Name, AutoSize = true };
                    commands.Controls.Add(box);
                    arguments.Add(() => box.Checked);
                }
                else if (type == typeof(string) || type.IsPrimitive)
                {
                    var box = new TextBox { Width = 80 };
                    var tip = new ToolTip();
                    tip.SetToolTip(box, parameter.Name);
                    box.Disposed += (s, e) => tip.Dispose();
                    commands.Controls.Add(box);
                    arguments.Add(() => type == typeof(string) ? box.Text : Convert.ChangeType(box.Text, type, CultureInfo.CurrentCulture));
                }
                else
                {
                    var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120, DisplayMember = "Key", ValueMember = "Value" };
                    commands.Controls.Add(list);
                    list.DropDown += (s, e) => list.DataSource = Choices(vm, type);
                    list.DataSource = Choices(vm, type);
                    arguments.Add(() => (list.SelectedItem as KeyValuePair<string, object>?)?.Value);
                }
            }
            button.Click += (s, e) =>
            {
                try
                {
                    method.Invoke(vm, arguments.Select(a => a()).ToArray());
                }
                catch (Exception exc)
                {
                    Exception inner = exc is TargetInvocationException && exc.InnerException != null ? exc.InnerException : exc;
                    AppLogger.WriteExceptionMessage(inner);
                    UI_IUserInteraction.ShowUserMessage(inner.Message, method.Name, MessageBoxIcon.Error);
                }
            };
        }

        // Values for an argument: the enum's values, else the view-model's properties of that type and the items of its lists.
        private static List<KeyValuePair<string, object>> Choices(object vm, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.GetValues(type).Cast<object>().Select(v => new KeyValuePair<string, object>(v.ToString(), v)).ToList();
            }
            var choices = new List<KeyValuePair<string, object>>();
            foreach (PropertyInfo property in vm.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                object value;
                try { value = property.GetValue(vm); } catch (Exception) { continue; }
                if (type.IsInstanceOfType(value))
                {
                    choices.Add(new KeyValuePair<string, object>(property.Name, value));
                }
                else if (value is IEnumerable items && !(value is string))
                {
                    choices.AddRange(items.Cast<object>().Where(type.IsInstanceOfType).Select(i => new KeyValuePair<string, object>(Name(i), i)));
                }
            }
            return choices;
        }

        private static string Name(object item)
        {
            return item.GetType().GetProperty("Name")?.GetValue(item) as string ?? item.ToString();
        }
    }
}
