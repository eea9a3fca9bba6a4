using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A workflow user field holding true or false; other text is refused, accepted text is stored as "True"/"False".
    /// </summary>
    public class BoolUserField : StringUserField
    {
        public static readonly PropertyInfo BoolProp = typeof(BoolUserField).GetProperty(nameof(BoolValue));

        public BoolUserField(string key) : base(key)
        {
            Value = bool.FalseString;
        }

        public override DataFieldTypes ValueType
        {
            get { return DataFieldTypes.BOOL; }
        }

        public bool BoolValue
        {
            get { return bool.TryParse(Value, out bool flag) && flag; }
            set { Value = value.ToString(); }
        }

        protected override bool AcceptsValue(string value)
        {
            return bool.TryParse(value?.Trim(), out _);
        }

        protected override string NormalizeValue(string value)
        {
            return bool.Parse(value.Trim()).ToString();
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            OnPropertyChanged("BoolValue");
        }
    }
}
