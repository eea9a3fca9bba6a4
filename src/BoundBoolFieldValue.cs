using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// True/false field value bound to a bool property of a source object.
    /// </summary>
    public class BoundBoolFieldValue : FieldValueBase
    {
        private readonly object _Source;
        private readonly PropertyInfo _Property;

        public BoundBoolFieldValue(object source, PropertyInfo property, bool isReadOnly) : base(source, property, isReadOnly)
        {
            _Source = source;
            _Property = property;
        }

        public bool ValueAsBool
        {
            get { return (_Property.GetValue(_Source) as bool?) == true; }
            set
            {
                if (!IsReadOnly && value != ValueAsBool && TryWrite(_Source, _Property, value))
                {
                    OnSourceValueChanged();
                }
            }
        }

        public override string ValueAsString
        {
            get { return ValueAsBool.ToString(); }
            set
            {
                if (bool.TryParse(value, out bool parsed))
                {
                    ValueAsBool = parsed;
                }
            }
        }

        protected override void OnSourceValueChanged()
        {
            OnPropertyChanged("ValueAsBool");
            base.OnSourceValueChanged();
        }
    }
}
