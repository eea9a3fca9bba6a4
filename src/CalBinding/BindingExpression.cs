using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CalBinding
{
    /// <summary>
    /// A live binding of one dependency property: walks the path from the source, listens to PropertyChanged (and
    /// CollectionChanged for indexed steps) on every object along it, and re-reads the path into the target whenever one of
    /// them changes or is replaced. A set on the target flows back to a writable plain property at the path's end.
    /// The handlers hold the binding weakly, so a source does not keep an abandoned target alive.
    /// </summary>
    internal sealed class BindingExpression
    {
        /// <summary>
        /// One step of the path: an optional property name followed by indexes, e.g. "SelectedContexts[0]".
        /// </summary>
        private sealed class PathStep
        {
            public string Name;
            public string[] Indexes;
        }

        private static readonly object Unresolved = new object();
        private static readonly ConcurrentDictionary<Tuple<Type, string>, PropertyInfo> PropertyCache = new ConcurrentDictionary<Tuple<Type, string>, PropertyInfo>();

        private readonly SimpleDependencyObject _Target;
        private readonly SimpleDependencyProperty _Property;
        private readonly Binding _Binding;
        private readonly PathStep[] _Steps;
        private readonly List<Action> _Unhooks = new List<Action>();
        private readonly object _Locker = new object();
        private object _LeafOwner;
        private bool _Detached;
        private bool _Updating;

        public BindingExpression(SimpleDependencyObject target, SimpleDependencyProperty property, Binding binding)
        {
            _Target = target;
            _Property = property;
            _Binding = binding;
            _Steps = ParsePath(binding.Path);
        }

        #region Path

        private static PathStep[] ParsePath(string path)
        {
            List<PathStep> steps = new List<PathStep>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".")
                return steps.ToArray();

            foreach (string part in path.Split('.'))
            {
                string text = part.Trim();
                int open = text.IndexOf('[');
                PathStep step = new PathStep { Name = open < 0 ? text : text.Substring(0, open).Trim() };
                List<string> indexes = new List<string>();
                while (open >= 0)
                {
                    int close = text.IndexOf(']', open);
                    if (close < 0)
                        throw new ArgumentException("Unclosed indexer in binding path: " + path);
                    indexes.Add(text.Substring(open + 1, close - open - 1).Trim().Trim('"', '\''));
                    open = text.IndexOf('[', close);
                }
                step.Indexes = indexes.ToArray();
                if (step.Name.Length == 0 && step.Indexes.Length == 0)
                    throw new ArgumentException("Empty step in binding path: " + path);
                steps.Add(step);
            }
            return steps.ToArray();
        }

        /// <summary>
        /// The public instance property of that name on the object's type, the most derived one first, then on its interfaces
        /// (for explicitly implemented members).
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            return PropertyCache.GetOrAdd(Tuple.Create(type, name), key => LookUpProperty(key.Item1, key.Item2));
        }

        private static PropertyInfo LookUpProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo found = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (found != null)
                    return found;
            }
            foreach (Type face in type.GetInterfaces())
            {
                PropertyInfo found = face.GetProperty(name);
                if (found != null && found.GetIndexParameters().Length == 0)
                    return found;
            }
            return null;
        }

        private static object ReadProperty(object owner, string name)
        {
            PropertyInfo property = FindProperty(owner.GetType(), name);
            if (property == null || !property.CanRead)
                return Unresolved;
            try
            {
                return property.GetValue(owner, null);
            }
            catch (TargetInvocationException)
            {
                return Unresolved;
            }
        }

        private static object ReadIndex(object owner, string index)
        {
            int position;
            bool isNumber = int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out position);
            IList list = owner as IList;
            if (list != null && isNumber)
                return position >= 0 && position < list.Count ? list[position] : Unresolved;

            foreach (PropertyInfo indexer in owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] parameters = indexer.GetIndexParameters();
                if (parameters.Length != 1)
                    continue;
                object key;
                if (!SimpleDependencyProperty.TryConvert(index, parameters[0].ParameterType, out key) || key == null)
                    continue;
                try
                {
                    return indexer.GetValue(owner, new[] { key });
                }
                catch (TargetInvocationException)
                {
                    return Unresolved;
                }
            }
            return Unresolved;
        }

        #endregion

        #region Source to target

        /// <summary>
        /// The type the path's last property declares, walked over the declared types from the source's; null for a path
        /// with indexes.
        /// </summary>
        public Type LeafType
        {
            get
            {
                Type type = _Binding.Source?.GetType();
                foreach (PathStep step in _Steps)
                {
                    if (type == null || step.Indexes.Length > 0)
                        return null;
                    type = FindProperty(type, step.Name)?.PropertyType;
                }
                return type;
            }
        }

        public void Attach()
        {
            Refresh();
        }

        public void Detach()
        {
            lock (_Locker)
            {
                _Detached = true;
                Unhook();
                _LeafOwner = null;
            }
        }

        /// <summary>
        /// Re-walks the whole path (dropping the handlers of objects no longer on it) and pushes the result to the target.
        /// </summary>
        private void Refresh()
        {
            object value;
            lock (_Locker)
            {
                if (_Detached)
                    return;
                Unhook();
                value = Walk();
            }
            Push(value);
        }

        private object Walk()
        {
            _LeafOwner = null;
            object current = _Binding.Source;
            foreach (PathStep step in _Steps)
            {
                if (current == null)
                    return Unresolved;
                if (step.Name.Length > 0)
                {
                    _LeafOwner = current;
                    HookProperty(current, step.Name);
                    current = ReadProperty(current, step.Name);
                }
                foreach (string index in step.Indexes)
                {
                    if (current == null || current == Unresolved)
                        return Unresolved;
                    _LeafOwner = null;
                    HookCollection(current);
                    current = ReadIndex(current, index);
                }
                if (current == Unresolved)
                    return Unresolved;
            }
            return current;
        }

        private void HookProperty(object owner, string name)
        {
            INotifyPropertyChanged notifier = owner as INotifyPropertyChanged;
            if (notifier == null)
                return;
            WeakReference<BindingExpression> weak = new WeakReference<BindingExpression>(this);
            PropertyChangedEventHandler handler = null;
            handler = (sender, e) =>
            {
                BindingExpression binding;
                if (!weak.TryGetTarget(out binding))
                    notifier.PropertyChanged -= handler;
                else if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    binding.Refresh();
            };
            notifier.PropertyChanged += handler;
            _Unhooks.Add(() => notifier.PropertyChanged -= handler);
        }

        private void HookCollection(object owner)
        {
            INotifyCollectionChanged notifier = owner as INotifyCollectionChanged;
            if (notifier == null)
                return;
            WeakReference<BindingExpression> weak = new WeakReference<BindingExpression>(this);
            NotifyCollectionChangedEventHandler handler = null;
            handler = (sender, e) =>
            {
                BindingExpression binding;
                if (!weak.TryGetTarget(out binding))
                    notifier.CollectionChanged -= handler;
                else
                    binding.Refresh();
            };
            notifier.CollectionChanged += handler;
            _Unhooks.Add(() => notifier.CollectionChanged -= handler);
        }

        private void Unhook()
        {
            foreach (Action unhook in _Unhooks)
                unhook();
            _Unhooks.Clear();
        }

        private void Push(object value)
        {
            if (value == Unresolved)
            {
                value = _Property.DefaultValue;
            }
            else
            {
                if (_Binding.Converter != null)
                    value = _Binding.Converter.Convert(value, _Property.PropertyType, _Binding.ConverterParameter, CultureInfo.CurrentCulture);
                object converted;
                if (SimpleDependencyProperty.TryConvert(value, _Property.PropertyType, out converted))
                    value = converted;
            }

            _Updating = true;
            try
            {
                _Target.SetValueCore(_Property, value);
            }
            finally
            {
                _Updating = false;
            }
        }

        #endregion

        #region Target to source

        /// <summary>
        /// Writes a value set on the target back to the source when the path ends in a writable, non-indexed property.
        /// </summary>
        public void UpdateSource(object value)
        {
            if (_Updating || _Steps.Length == 0 || _Steps[_Steps.Length - 1].Indexes.Length > 0)
                return;

            object owner;
            lock (_Locker)
            {
                if (_Detached)
                    return;
                owner = _LeafOwner;
            }
            if (owner == null)
                return;

            PropertyInfo property = FindProperty(owner.GetType(), _Steps[_Steps.Length - 1].Name);
            if (property == null || property.GetSetMethod() == null || property.GetGetMethod() == null)
                return;
            if (_Binding.Converter != null)
                value = _Binding.Converter.ConvertBack(value, property.PropertyType, _Binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (!SimpleDependencyProperty.TryConvert(value, property.PropertyType, out value))
                return;
            if (Equals(property.GetValue(owner, null), value))
                return;

            _Updating = true;
            try
            {
                property.SetValue(owner, value, null);
            }
            finally
            {
                _Updating = false;
            }
        }

        #endregion
    }
}
