using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The properties grid's converter for ChartSubType and RunType: the drop-down offers what the edited element offers
    // (a sub-type property's AvailableSubTypes, a run-type property's SupportedRunTypes, licence-filtered), else each
    // value once; a value is named from the string table (through any of its alias names).
    public class OfferedValuesConverter : EnumConverter
    {
        private static bool registered;

        public OfferedValuesConverter(Type type) : base(type)
        {
        }

        // Makes the properties grid use this converter for the enums whose values have alias names.
        public static void Register()
        {
            if (registered) return;
            registered = true;
            TypeDescriptor.AddAttributes(typeof(ChartSubType), new TypeConverterAttribute(typeof(OfferedValuesConverter)));
            TypeDescriptor.AddAttributes(typeof(RunType), new TypeConverterAttribute(typeof(OfferedValuesConverter)));
        }

        // The values the edited element offers; every distinct value when it offers no list.
        public IList Offered(object instance)
        {
            Array offered = null;
            if (instance is SubTypeChartProperty subType && EnumType == typeof(ChartSubType))
            {
                offered = subType.AvailableSubTypes;
            }
            else if (instance is RunTypeProperty runType && EnumType == typeof(RunType))
            {
                offered = runType.SupportedRunTypes;
            }
            return (offered ?? Enum.GetValues(EnumType)).Cast<object>().Distinct().ToList();
        }

        // The string-table text of the first of the value's names that has one, else its name.
        public string Name(object value)
        {
            string[] names = Enum.GetNames(EnumType).Where(n => Equals(Enum.Parse(EnumType, n), value)).ToArray();
            string name = names.FirstOrDefault(Localizer.HasString);
            return name != null ? Localizer.LOC(name) : value.ToString();
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Offered(context?.Instance));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return Name(value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // The offered value of that name first (two values may share a text), then any value.
                object match = Offered(context?.Instance).Cast<object>().Concat(Enum.GetValues(EnumType).Cast<object>())
                    .FirstOrDefault(v => Name(v) == text.Trim());
                if (match != null) return match;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
