using System.Globalization;
using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A workflow user field holding a number; text that is not a number is refused.
    /// </summary>
    public class NumericUserField : StringUserField
    {
        public static readonly PropertyInfo NumericProp = typeof(NumericUserField).GetProperty(nameof(NumericValue));

        public NumericUserField(string key) : base(key)
        {
            Value = "0";
        }

        public override DataFieldTypes ValueType
        {
            get { return DataFieldTypes.NUMBER; }
        }

        public double NumericValue
        {
            get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) ? number : double.NaN; }
            set { Value = value.ToString("R", CultureInfo.CurrentCulture); }
        }

        protected override bool AcceptsValue(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out _);
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            OnPropertyChanged("NumericValue");
        }
    }
}
