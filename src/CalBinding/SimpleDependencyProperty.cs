using System;
using System.Globalization;

namespace CalBinding
{
    /// <summary>
    /// Called after a dependency property of an object changed.
    /// </summary>
    public delegate void PropertyChangedCallback(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// Called before a dependency property is set; returns the value to store in place of the one given.
    /// </summary>
    public delegate object CoerceValueCallback(SimpleDependencyObject d, object baseValue);

    /// <summary>
    /// The old and new values of a changed dependency property.
    /// </summary>
    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(SimpleDependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public SimpleDependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// Identifies a property whose value a SimpleDependencyObject keeps for it (and can take from a Binding):
    /// its name (also the name raised with PropertyChanged), type, default value and callbacks.
    /// </summary>
    [Serializable]
    public sealed class SimpleDependencyProperty
    {
        private SimpleDependencyProperty(string name, Type propertyType, Type ownerType, PropertyChangedCallback changedCallback,
            CoerceValueCallback coerceCallback, object defaultValue)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            PropertyChangedCallback = changedCallback;
            CoerceValueCallback = coerceCallback;
            DefaultValue = defaultValue;
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
        public CoerceValueCallback CoerceValueCallback { get; private set; }

        /// <summary>
        /// Registers a property. A null default of a value type becomes that type's default (0, false, the first enum value).
        /// </summary>
        public static SimpleDependencyProperty Register(string name, Type propertyType, Type ownerType,
            PropertyChangedCallback propertyChangedCallback = null, CoerceValueCallback coerceValueCallback = null, object defaultValue = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (propertyType == null)
                throw new ArgumentNullException(nameof(propertyType));
            if (ownerType == null)
                throw new ArgumentNullException(nameof(ownerType));

            object value;
            TryConvert(defaultValue, propertyType, out value);
            return new SimpleDependencyProperty(name, propertyType, ownerType, propertyChangedCallback, coerceValueCallback, value);
        }

        /// <summary>
        /// Converts a value to a type the way a binding does: an instance of the type stays as it is; null becomes the default of a
        /// value type; numbers, strings and enums convert between each other. Returns false (and the value unchanged) otherwise.
        /// </summary>
        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                if (type.IsValueType && underlying == null && !type.ContainsGenericParameters)
                {
                    result = Activator.CreateInstance(type);
                }
                return true;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }

            Type target = underlying ?? type;
            try
            {
                if (target.IsEnum)
                {
                    if (value is string text)
                        result = Enum.Parse(target, text, true);
                    else if (value is IConvertible)
                        result = Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    else
                        return false;
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                result = value;
            }
            return false;
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            SimpleDependencyProperty other = obj as SimpleDependencyProperty;
            return other != null && Name == other.Name && OwnerType == other.OwnerType && PropertyType == other.PropertyType;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Name.GetHashCode() * 397) ^ OwnerType.GetHashCode();
            }
        }
    }
}
