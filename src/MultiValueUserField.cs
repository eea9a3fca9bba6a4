using System.Reflection;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A workflow user field whose value is one of its ValueOptions; other text is refused (empty clears it).
    /// </summary>
    public class MultiValueUserField : StringUserField
    {
        public static new readonly PropertyInfo ValueProp = StringUserField.ValueProp;
        public static readonly PropertyInfo ValueOptionsProp = typeof(MultiValueUserField).GetProperty(nameof(ValueOptions));

        public MultiValueUserField(string key) : base(key)
        {
            ValueOptions = new ObservableRangeCollection<string>();
            ValueOptions.CollectionChanged += (sender, e) => OnPropertyChanged("ValueOptions");
        }

        public override DataFieldTypes ValueType
        {
            get { return DataFieldTypes.MULTIVALUE; }
        }

        public ObservableRangeCollection<string> ValueOptions { get; private set; }

        protected override bool AcceptsValue(string value)
        {
            return string.IsNullOrEmpty(value) || ValueOptions.Contains(value);
        }
    }
}
