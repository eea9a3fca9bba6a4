using System;
using System.ComponentModel;
using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Common part of the field values: change notification, tool tip, read-only flag and, for values bound to a
    /// property of a source object, following that property's PropertyChanged.
    /// </summary>
    public abstract class FieldValueBase : IFieldValue, IDisposable
    {
        private string _FieldToolTip;
        private INotifyPropertyChanged _Source;
        private readonly string _SourcePropertyName;
        // The source object and property the value is bound to (null when not bound).
        protected readonly object _BoundSource;
        protected readonly PropertyInfo _BoundProperty;

        public event PropertyChangedEventHandler PropertyChanged;

        protected FieldValueBase(object source, PropertyInfo sourceProperty, bool isReadOnly)
        {
            _BoundSource = source;
            _BoundProperty = sourceProperty;
            IsReadOnly = isReadOnly || (sourceProperty != null && !sourceProperty.CanWrite);
            _SourcePropertyName = sourceProperty?.Name;
            _Source = source as INotifyPropertyChanged;
            if (_Source != null)
            {
                _Source.PropertyChanged += Source_PropertyChanged;
            }
        }

        public abstract string ValueAsString { get; set; }

        public bool IsReadOnly { get; private set; }

        public string FieldToolTip
        {
            get { return _FieldToolTip; }
            set
            {
                if (_FieldToolTip != value)
                {
                    _FieldToolTip = value;
                    OnPropertyChanged("FieldToolTip");
                }
            }
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _SourcePropertyName)
            {
                OnSourceValueChanged();
            }
        }

        protected virtual void OnSourceValueChanged()
        {
            OnPropertyChanged("ValueAsString");
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected object BoundValue
        {
            get { return _BoundProperty.GetValue(_BoundSource); }
        }

        /// <summary>
        /// Converts text to the bound property's type and writes it; false if read only or not convertible.
        /// </summary>
        protected bool TryWrite(object value)
        {
            try
            {
                Type target = Nullable.GetUnderlyingType(_BoundProperty.PropertyType) ?? _BoundProperty.PropertyType;
                object converted = target.IsEnum ? Enum.Parse(target, value.ToString(), true) : Convert.ChangeType(value, target, System.Globalization.CultureInfo.CurrentCulture);
                _BoundProperty.SetValue(_BoundSource, converted);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return ValueAsString;
        }

        public void Dispose()
        {
            if (_Source != null)
            {
                _Source.PropertyChanged -= Source_PropertyChanged;
            }
            _Source = null;
            PropertyChanged = null;
        }
    }
}
