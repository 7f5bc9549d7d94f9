/*
 * Inverts a boolean for WPF bindings in both directions. Convert rejects any target type other
 * than Boolean, while ConvertBack does not check it.
 */
using System;
using System.Windows.Data;

namespace VMS.TabItems.Record
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class InverseBooleanConverter_VMS : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Boolean))
                throw new InvalidOperationException("The target must be a boolean");

            // The cast throws when value is null or is not a boxed Boolean.
            return !(Boolean)value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {

            return !(Boolean)value;
        }
    }
}
