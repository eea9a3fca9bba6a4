using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Field value read from (and, unless read only, written to) a property of a source object, shown as text.
    /// </summary>
    public class BoundStringFieldValue : FieldValueBase
    {
        private readonly object _Source;
        private readonly PropertyInfo _Property;

        public BoundStringFieldValue(object source, PropertyInfo property, bool isReadOnly) : base(source, property, isReadOnly)
        {
            _Source = source;
            _Property = property;
        }

        public override string ValueAsString
        {
            get { return _Property.GetValue(_Source)?.ToString(); }
            set
            {
                if (!IsReadOnly && value != ValueAsString && TryWrite(_Source, _Property, value))
                {
                    OnPropertyChanged("ValueAsString");
                }
            }
        }
    }
}
