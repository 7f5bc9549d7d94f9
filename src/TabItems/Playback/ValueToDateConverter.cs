using System;
using System.Windows.Data;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Shows a DateTime as "yyyy/MM/dd HH:mm:ss", the format of the file list.
    /// </summary>
    public class ValueToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
