using System;
using System.Globalization;
using System.Reflection;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Numeric field value bound to a property of a source object, shown rounded to Precision decimals.
    /// </summary>
    public class BoundDoubleFieldValue : FieldValueBase, INumericFieldValue
    {
        public BoundDoubleFieldValue(object source, PropertyInfo property, bool isReadOnly) : base(source, property, isReadOnly)
        {
            Precision = 4;
        }

        public int Precision { get; set; }

        public double ValueAsDouble
        {
            get
            {
                object value = BoundValue;
                return value == null ? double.NaN : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        public override string ValueAsString
        {
            get
            {
                double value = ValueAsDouble;
                return value.IsARealNumber() ? Math.Round(value, Math.Max(0, Math.Min(15, Precision))).ToString(CultureInfo.CurrentCulture) : value.ToString(CultureInfo.CurrentCulture);
            }
            set
            {
                if (!IsReadOnly && double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) && number != ValueAsDouble
                    && TryWrite(number))
                {
                    OnSourceValueChanged();
                }
            }
        }

        protected override void OnSourceValueChanged()
        {
            OnPropertyChanged("ValueAsDouble");
            base.OnSourceValueChanged();
        }
    }
}
