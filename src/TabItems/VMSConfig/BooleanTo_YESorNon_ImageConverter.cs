/*
 * Maps a bool to a relative image path string for a WPF binding: true gives the tick image, false
 * gives the blue bar image, and null passes straight through as null.
 */
namespace VMS.TabItems.VMSConfig
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(string))]
    public class BooleanTo_YESorNon_ImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Null is returned before the cast because unboxing null to bool would throw, and a
            // value that is not a bool still throws InvalidCastException.
            if (value == null) //unbound DataGridRow objects
            {
                return null;
            }
            else
            {
                string imagePath = null;
                if ((bool)value) //mail checked
                {
                        imagePath = string.Format(@"\Images\permission_tick.png");
                }
                else
                {
                        imagePath = string.Format(@"\Images\BlueBar.png");
                }

                return imagePath;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // used if binding is TwoWay or OneWayToSource only
            throw new System.NotSupportedException();
        }
    }
}
