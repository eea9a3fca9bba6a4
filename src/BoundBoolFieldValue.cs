using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// True/false field value bound to a bool property of a source object.
    /// </summary>
    public class BoundBoolFieldValue : FieldValueBase
    {
        public BoundBoolFieldValue(object source, PropertyInfo property, bool isReadOnly) : base(source, property, isReadOnly)
        {
        }

        public bool ValueAsBool
        {
            get { return (BoundValue as bool?) == true; }
            set
            {
                if (!IsReadOnly && value != ValueAsBool && TryWrite(value))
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
