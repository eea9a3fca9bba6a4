using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Field value chosen from a list: the value is bound to one property of a source, the allowed options to another.
    /// A value that is not one of the options is refused.
    /// </summary>
    public class BoundMultiObjFieldValue : FieldValueBase
    {
        private readonly object _OptionsSource;
        private readonly PropertyInfo _OptionsProperty;

        public BoundMultiObjFieldValue(object valueSource, PropertyInfo valueProperty, object optionsSource, PropertyInfo optionsProperty)
            : base(valueSource, valueProperty, false)
        {
            _OptionsSource = optionsSource;
            _OptionsProperty = optionsProperty;
            if (_BoundSource is IUserFields field && field.IsReadOnly)
            {
                ReadOnlyField = true;
            }
        }

        private bool ReadOnlyField { get; set; }

        public IList<string> Options
        {
            get
            {
                var options = _OptionsProperty.GetValue(_OptionsSource) as IEnumerable;
                return options == null ? new List<string>() : options.Cast<object>().Select(o => o?.ToString()).ToList();
            }
        }

        public override string ValueAsString
        {
            get { return BoundValue?.ToString(); }
            set
            {
                if (!IsReadOnly && !ReadOnlyField && value != ValueAsString && Options.Contains(value) && TryWrite(value))
                {
                    OnPropertyChanged("ValueAsString");
                }
            }
        }
    }
}
