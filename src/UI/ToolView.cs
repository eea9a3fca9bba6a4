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
    // declares that is not one of its properties-panel items; the preferences' app settings) in a PropertyGrid, its objects
    // and lists open and a setting the view-model lists values for chosen from them, refreshed as it changes, and above it a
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
            // The preferences' view-model reaches the settings through the app: the grid shows them (saved as they change)
            object shown = (vm as OptionsSettingsVM)?.MainAppContext.CurrentAppSettings ?? vm;
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new Shown(shown, vm), HelpVisible = false, ToolbarVisible = false };
            var commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            foreach (MethodInfo method in Commands(vm))
            {
                AddCommand(commands, vm, method);
            }
            panel.Controls.Add(grid);
            panel.Controls.Add(commands);
            // The grid makes its rows again closed whenever its object is set again (under Mono on each refresh, as when a
            // dialog disables the form): they open again
            grid.SelectedObjectsChanged += (s, e) => Open(grid);
            if (vm is INotifyPropertyChanged changing)
            {
                ChildWindowViews.Follow(changing, grid, grid.Refresh);
            }
            Open(grid);
            // Mono scrolls to the selected item while the grid has no height yet: with its height, show that item again
            grid.SizeChanged += (s, e) =>
            {
                GridItem selected = grid.SelectedGridItem;
                if (selected?.Parent != null)
                {
                    grid.SelectedGridItem = selected.Parent;
                    grid.SelectedGridItem = selected;
                }
            };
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
            foreach (KeyValuePair<string, object> property in Values(vm))
            {
                if (type.IsInstanceOfType(property.Value))
                {
                    choices.Add(property);
                }
                else
                {
                    choices.AddRange(Items(property.Value, type).Select(i => new KeyValuePair<string, object>(Name(i), i)));
                }
            }
            return choices;
        }

        // The object's public properties (without indexers) and their values.
        private static IEnumerable<KeyValuePair<string, object>> Values(object owner)
        {
            foreach (PropertyInfo property in owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                object value;
                try { value = property.GetValue(owner); } catch (Exception) { continue; }
                yield return new KeyValuePair<string, object>(property.Name, value);
            }
        }

        private static string Name(object item)
        {
            return item.GetType().GetProperty("Name")?.GetValue(item) as string ?? item.ToString();
        }

        // An object or a list (not a text) opens in the grid.
        private static bool Opens(object value)
        {
            return value != null && !(value is string) && !value.GetType().IsValueType;
        }

        // The values of that type (an object or enum) the view-model lists for a setting of the owner: the items of the lists
        // of the view-model, of its objects and of the owner.
        private static List<object> Listed(object vm, object owner, Type type)
        {
            if (!type.IsEnum && (type.IsValueType || type == typeof(string)))
            {
                return new List<object>();
            }
            IEnumerable<object> holders = new[] { vm, owner }.Concat(Values(vm).Select(p => p.Value).Where(v => Opens(v) && !(v is IEnumerable)));
            return holders.Distinct().SelectMany(h => Values(h)).SelectMany(p => Items(p.Value, type)).Distinct().ToList();
        }

        // The items of that type of a list (not a text); none for any other value.
        private static IEnumerable<object> Items(object value, Type type)
        {
            return value is IEnumerable items && !(value is string) ? items.Cast<object>().Where(type.IsInstanceOfType) : Enumerable.Empty<object>();
        }

        // Opens the objects and lists at the grid's top.
        private static void Open(PropertyGrid grid)
        {
            GridItem root = grid.SelectedGridItem;
            while (root?.Parent != null)
            {
                root = root.Parent;
            }
            foreach (GridItem item in root?.GridItems.Cast<GridItem>().SelectMany(i => i.GridItemType == GridItemType.Category ? i.GridItems.Cast<GridItem>() : new[] { i })
                ?? Enumerable.Empty<GridItem>())
            {
                if (item.Expandable)
                {
                    item.Expanded = true;
                }
            }
        }

        // What the grid shows of an object: each of its properties as an Entry.
        private class Shown : CustomTypeDescriptor
        {
            private readonly object owner, vm;

            public Shown(object owner, object vm)
            {
                this.owner = owner;
                this.vm = vm;
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                return GetProperties(null);
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return Entry.Of(owner, vm, attributes);
            }

            public override object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
        }

        // A property of a shown object, or an item of a shown list. An object or a list opens (its properties, its items);
        // a settable one whose values the view-model lists is chosen from that list; any other keeps its own converter.
        private class Entry : PropertyDescriptor
        {
            private readonly Type type;
            private readonly Func<object> get;
            private readonly Action<object> set;
            private readonly object owner, vm;
            private readonly TypeConverter converter;

            private Entry(string name, Type type, Func<object> get, Action<object> set, TypeConverter own, object owner, object vm) : base(name, null)
            {
                this.type = type;
                this.get = get;
                this.set = set;
                this.owner = owner;
                this.vm = vm;
                converter = new EntryConverter(this, own);
            }

            // The entries of an object's properties, or of a list's items.
            public static PropertyDescriptorCollection Of(object owner, object vm, Attribute[] attributes)
            {
                IEnumerable<Entry> entries = owner is IEnumerable items
                    ? items.Cast<object>().Select((item, i) => new Entry("[" + i + "]", item?.GetType() ?? typeof(object), () => item, null, TypeDescriptor.GetConverter(item ?? new object()), owner, vm))
                    : TypeDescriptor.GetProperties(owner, attributes).Cast<PropertyDescriptor>().Select(p =>
                        new Entry(p.Name, p.PropertyType, () => p.GetValue(owner), p.IsReadOnly ? null : (Action<object>)(v => p.SetValue(owner, v)), p.Converter, owner, vm));
                return new PropertyDescriptorCollection(entries.ToArray<PropertyDescriptor>());
            }

            public override Type ComponentType { get { return typeof(object); } }
            public override bool IsReadOnly { get { return set == null; } }
            public override Type PropertyType { get { return type; } }
            public override TypeConverter Converter { get { return converter; } }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }

            public override object GetValue(object component)
            {
                try { return get(); } catch (Exception) { return null; }
            }

            public override void SetValue(object component, object value)
            {
                set(value);
                OnValueChanged(component, EventArgs.Empty);
            }

            private class EntryConverter : TypeConverter
            {
                private readonly Entry entry;
                private readonly TypeConverter own;

                public EntryConverter(Entry entry, TypeConverter own)
                {
                    this.entry = entry;
                    this.own = own;
                }

                private List<object> Offered()
                {
                    return entry.IsReadOnly ? new List<object>() : Listed(entry.vm, entry.owner, entry.type);
                }

                private string Text(ITypeDescriptorContext context, object value)
                {
                    if (value is IEnumerable items && !(value is string))
                    {
                        return "(" + items.Cast<object>().Count() + ")";
                    }
                    return Opens(value) ? Name(value) : own.ConvertToString(context, value);
                }

                public override bool GetPropertiesSupported(ITypeDescriptorContext context)
                {
                    return Opens(entry.GetValue(null));
                }

                public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
                {
                    return Entry.Of(value, entry.vm, attributes);
                }

                public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
                {
                    return Offered().Count > 0 || own.GetStandardValuesSupported(context);
                }

                public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
                {
                    return Offered().Count > 0 || own.GetStandardValuesExclusive(context);
                }

                public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
                {
                    List<object> offered = Offered();
                    return offered.Count > 0 ? new StandardValuesCollection(offered) : own.GetStandardValues(context);
                }

                public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
                {
                    return own.CanConvertFrom(context, sourceType) || sourceType == typeof(string) && Offered().Count > 0;
                }

                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
                {
                    object match = value is string text ? Offered().FirstOrDefault(v => Text(context, v) == text) : null;
                    return match ?? own.ConvertFrom(context, culture, value);
                }

                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    return destinationType == typeof(string) ? Text(context, value) ?? "" : own.ConvertTo(context, culture, value, destinationType);
                }
            }
        }
    }
}
