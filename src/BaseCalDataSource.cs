using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Base of the data sources a data field chooses from: given a provider object (bound to CalDataSourceProvider),
    /// lists its field names (PropertyNames: key and display name) and gives the value of the chosen one (PropertyValue).
    /// </summary>
    public abstract class BaseCalDataSource : SimpleDependencyObject
    {
        public static readonly SimpleDependencyProperty CalDataSourceProviderProperty =
            SimpleDependencyProperty.Register("CalDataSourceProvider", typeof(object), typeof(BaseCalDataSource), new PropertyChangedCallback(ProviderChanged));

        private IList<KeyValuePair<string, string>> _PropertyNames = new List<KeyValuePair<string, string>>();
        private KeyValuePair<string, string> _CurrentPropertyName;
        private IFieldValue _PropertyValue;
        private uint _Precision = 4;
        private string _RestoreKey;
        private INotifyPropertyChanged _WatchedProvider;
        // values this source made (bound to reflected properties); those a provider hands out are the provider's
        private readonly HashSet<IFieldValue> _OwnedValues = new HashSet<IFieldValue>();

        /// <summary>
        /// Owner object (null for a field of a kind of owner, none there yet) and property of each field found by reflection, by key.
        /// </summary>
        protected readonly Dictionary<string, KeyValuePair<object, PropertyInfo>> ReflectedFields = new Dictionary<string, KeyValuePair<object, PropertyInfo>>();

        public object CalDataSourceProvider
        {
            get { return GetValue(CalDataSourceProviderProperty); }
            set { SetValue(CalDataSourceProviderProperty, value); }
        }

        private static void ProviderChanged(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BaseCalDataSource)?.OnProviderChanged(e.NewValue);
        }

        protected virtual void OnProviderChanged(object newProvider)
        {
            WatchProvider(newProvider as INotifyPropertyChanged);
            RefreshPropertyNames();
        }

        protected void WatchProvider(INotifyPropertyChanged provider)
        {
            if (_WatchedProvider != null)
            {
                _WatchedProvider.PropertyChanged -= Provider_PropertyChanged;
            }
            _WatchedProvider = provider;
            if (_WatchedProvider != null)
            {
                _WatchedProvider.PropertyChanged += Provider_PropertyChanged;
            }
        }

        protected virtual void Provider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PropertyNames")
            {
                RefreshPropertyNames();
            }
            else if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == CurrentPropertyName.Key)
            {
                UpdatePropertyValue();
            }
        }

        #region Names and value
        public IList<KeyValuePair<string, string>> PropertyNames
        {
            get { return _PropertyNames; }
        }

        // A saved field still waiting for its provider to list it counts as chosen (and is saved as it was opened).
        public KeyValuePair<string, string> CurrentPropertyName
        {
            get { return _CurrentPropertyName.Key == null && !string.IsNullOrEmpty(_RestoreKey) ? new KeyValuePair<string, string>(_RestoreKey, _RestoreKey) : _CurrentPropertyName; }
            set
            {
                if (_CurrentPropertyName.Key != value.Key || _CurrentPropertyName.Value != value.Value)
                {
                    _CurrentPropertyName = value;
                    OnPropertyChanged("CurrentPropertyName");
                    UpdatePropertyValue();
                }
            }
        }

        public IFieldValue PropertyValue
        {
            get { return _PropertyValue; }
            private set
            {
                if (_PropertyValue != value)
                {
                    if (_OwnedValues.Remove(_PropertyValue))
                    {
                        (_PropertyValue as IDisposable)?.Dispose();
                    }
                    _PropertyValue = value;
                    OnPropertyChanged("PropertyValue");
                }
            }
        }

        /// <summary>
        /// Decimals of numeric values.
        /// </summary>
        public uint Precision
        {
            get { return _Precision; }
            set
            {
                if (_Precision != value)
                {
                    _Precision = value;
                    OnPropertyChanged("Precision");
                    UpdatePropertyValue();
                }
            }
        }

        /// <summary>
        /// The kind of provider whose fields are listed while there is none (a record not made yet); without it, the fields
        /// listed before stay.
        /// </summary>
        protected virtual Type ProviderKind { get { return null; } }

        /// <summary>
        /// A saved field name not offered (yet) by the provider; chosen as soon as the provider lists it.
        /// </summary>
        public string RestoreKey
        {
            get { return _RestoreKey; }
            set
            {
                _RestoreKey = value;
                TryApplyRestoreKey();
            }
        }

        private void TryApplyRestoreKey()
        {
            if (string.IsNullOrEmpty(_RestoreKey))
            {
                return;
            }
            var found = _PropertyNames.FirstOrDefault(name => name.Key == _RestoreKey);
            if (found.Key != null)
            {
                _RestoreKey = null;
                CurrentPropertyName = found;
            }
        }

        protected void RefreshPropertyNames()
        {
            ReflectedFields.Clear();
            object provider = ResolveProvider(CalDataSourceProvider);
            // while the provider is gone (no device), the fields it had stay listed, or those its kind has: a field keeps its choice
            _PropertyNames = (provider == null && ProviderKind == null ? _PropertyNames : ListPropertyNames(provider)) ?? new List<KeyValuePair<string, string>>();
            OnPropertyChanged("PropertyNames");
            TryApplyRestoreKey();
            UpdatePropertyValue();
        }

        protected void UpdatePropertyValue()
        {
            object provider = ResolveProvider(CalDataSourceProvider);
            string key = _CurrentPropertyName.Key;
            PropertyValue = (provider == null || key == null) ? null : CreatePropertyValue(provider, key);
        }

        /// <summary>
        /// The object the fields are read from: the bound provider, unless a source substitutes another.
        /// </summary>
        protected virtual object ResolveProvider(object provider)
        {
            return provider;
        }

        /// <summary>
        /// The field names of the provider (key, display name).
        /// </summary>
        protected abstract IList<KeyValuePair<string, string>> ListPropertyNames(object provider);

        /// <summary>
        /// The value of one field: a reflected property bound live, else what an ICalDataSourceProvider gives.
        /// </summary>
        protected virtual IFieldValue CreatePropertyValue(object provider, string key)
        {
            KeyValuePair<object, PropertyInfo> field;
            if (ReflectedFields.TryGetValue(key, out field))
            {
                return field.Key == null ? null : CreateBoundValue(field.Key, field.Value, false);
            }
            return (provider as ICalDataSourceProvider)?.GetPropertyValue(key);
        }
        #endregion

        #region Reflection helpers
        protected static bool IsFieldType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Version) || type == typeof(Guid);
        }

        protected static bool IsNumericType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type != typeof(bool) && type != typeof(char) && (type.IsPrimitive || type == typeof(decimal));
        }

        /// <summary>
        /// Adds the owner's public readable properties of plain types as fields named prefix + property name;
        /// with flattenNested, the plain properties of its object-valued properties too (an address's lines). Without an owner,
        /// the names of the fields an ownerType has (no values).
        /// </summary>
        protected void AddReflectedFields(List<KeyValuePair<string, string>> names, object owner, string prefix, bool flattenNested, Func<string, string> displayName, Type ownerType = null)
        {
            ownerType = owner?.GetType() ?? ownerType;
            if (ownerType == null)
            {
                return;
            }
            // the owner's own fields first: a nested object's field of the same key (an options' parent's) does not hide them
            foreach (PropertyInfo prop in ownerType.GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => !IsFieldType(p.PropertyType)).ThenBy(p => p.Name))
            {
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                if (IsFieldType(prop.PropertyType))
                {
                    string key = prefix + prop.Name;
                    if (!ReflectedFields.ContainsKey(key))
                    {
                        ReflectedFields[key] = new KeyValuePair<object, PropertyInfo>(owner, prop);
                        names.Add(new KeyValuePair<string, string>(key, displayName(key)));
                    }
                }
                else if (flattenNested && prop.PropertyType.IsClass && !typeof(System.Collections.IEnumerable).IsAssignableFrom(prop.PropertyType))
                {
                    object nested;
                    try
                    {
                        nested = owner == null ? null : prop.GetValue(owner);
                    }
                    catch (TargetInvocationException)
                    {
                        continue;
                    }
                    AddReflectedFields(names, nested, prefix, false, displayName);
                }
            }
        }

        protected IFieldValue CreateBoundValue(object owner, PropertyInfo prop, bool isReadOnly)
        {
            IFieldValue value;
            if (IsNumericType(prop.PropertyType))
            {
                value = new BoundDoubleFieldValue(owner, prop, isReadOnly) { Precision = (int)Precision };
            }
            else if ((Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType) == typeof(bool))
            {
                value = new BoundBoolFieldValue(owner, prop, isReadOnly);
            }
            else
            {
                value = new BoundStringFieldValue(owner, prop, isReadOnly);
            }
            _OwnedValues.Add(value);
            return value;
        }
        #endregion

        protected override void DisposeManaged()
        {
            WatchProvider(null);
            PropertyValue = null;
            ReflectedFields.Clear();
            base.DisposeManaged();
        }
    }
}
