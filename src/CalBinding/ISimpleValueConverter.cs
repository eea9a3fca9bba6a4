using System;
using System.Globalization;

namespace CalBinding
{
    /// <summary>
    /// Converts a bound source value to the target property's type (Convert) and back for a set that flows to the source (ConvertBack).
    /// </summary>
    public interface ISimpleValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
