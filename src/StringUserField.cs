using System.ComponentModel;
using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A workflow user field holding free text. Base of the typed user fields, which refuse values their
    /// type does not allow (AcceptsValue) and keep the value they had.
    /// </summary>
    public class StringUserField : IUserFields
    {
        public static readonly PropertyInfo ValueProp = typeof(StringUserField).GetProperty(nameof(Value));

        private string _Key;
        private string _Value;
        private bool _IsReadOnly;

        public event PropertyChangedEventHandler PropertyChanged;

        public StringUserField(string key)
        {
            _Key = key;
        }

        public string Key
        {
            get { return _Key; }
            set
            {
                if (_Key != value)
                {
                    _Key = value;
                    OnPropertyChanged("Key");
                }
            }
        }

        public string Value
        {
            get { return _Value; }
            set
            {
                if (!AcceptsValue(value))
                {
                    return;
                }
                value = NormalizeValue(value);
                if (_Value != value)
                {
                    _Value = value;
                    OnValueChanged();
                }
            }
        }

        public virtual DataFieldTypes ValueType
        {
            get { return DataFieldTypes.STRING; }
        }

        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                if (_IsReadOnly != value)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        /// <summary>
        /// Whether the field's type allows this text (any text for a string field).
        /// </summary>
        protected virtual bool AcceptsValue(string value)
        {
            return true;
        }

        /// <summary>
        /// The form the accepted text is stored in.
        /// </summary>
        protected virtual string NormalizeValue(string value)
        {
            return value;
        }

        protected virtual void OnValueChanged()
        {
            OnPropertyChanged("Value");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return $"{Key} = {Value}";
        }
    }
}
