/*
 * WPF binding converter that applies one arithmetic operation, chosen by the converter parameter,
 * to a bound double and leaves the value unchanged when no operation applies.
 */
using System;
using System.Windows.Data;

namespace VMS.TabItems.Playback
{
    public class NumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null passes through unchanged. Any other value must be a boxed double or the cast
            // throws, and 0 is returned as it is without applying the operation.
            if (value == null) { return value; }
            double dValue = (double)value;
            if (dValue == 0) return dValue;
            string sParam = (string)parameter;
            string opt = null;
            Double param = double.NaN;
            if (sParam != null)
            {
                // The parameter has the form "operator,operand" and is split at the first comma,
                // so "*,2" turns 5 into 10. A parameter with no number leaves the value unchanged,
                // and a number that does not parse makes Double.Parse throw.
                string[] parts = sParam.Split(",".ToCharArray(), 2);
                opt = parts[0];
                if (parts.Length > 1) param = Double.Parse(parts[1]);
            }
            if (Double.IsNaN(param)) return value;
            switch (opt)
            {
                case "+": return dValue + param;
                case "-": return dValue - param;
                case "*": return dValue * param;
                case "/": return dValue / param;
                case "Pow": return Math.Pow(dValue, param);
                case "Log": return Math.Log(dValue, param);
            }
            // An unrecognised operator returns the value unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Applies the same operation as Convert to the value going back to the source.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
