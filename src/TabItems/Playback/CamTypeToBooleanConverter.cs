/*
 * Turns a camera type into a bool for WPF bindings: true for any type other than CAMERA_TYPE.NULL
 * and false for NULL. It converts one way only, because converting back throws.
 */
using System;
using VMS.CustomizeUtility;
using System.Windows.Data;
using System.Globalization;

namespace VMS.TabItems.Playback
{
    public class CamTypeToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CMSSDK.CAMERA_TYPE camType = (CMSSDK.CAMERA_TYPE)value;
            return !(camType == CMSSDK.CAMERA_TYPE.NULL);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
