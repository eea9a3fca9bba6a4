using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Field value read from (and, unless read only, written to) a property of a source object, shown as text.
    /// </summary>
    public class BoundStringFieldValue : FieldValueBase
    {
        public BoundStringFieldValue(object source, PropertyInfo property, bool isReadOnly) : base(source, property, isReadOnly)
        {
        }

        public override string ValueAsString
        {
            get { return BoundValue?.ToString(); }
            set
            {
                if (!IsReadOnly && value != ValueAsString && TryWrite(value))
                {
                    OnPropertyChanged("ValueAsString");
                }
            }
        }
    }
}
