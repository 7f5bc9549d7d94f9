/*
 * Supplies a day's highlight text to a calendar binding: values[0] is the day's DateTime and
 * values[1] is the MyCalendar. It returns null when either is null, highlighting is off, the text
 * array is null, or the day falls outside the calendar's displayed month and year.
 */
using System;
using System.Windows.Data;

namespace VMS.TabItems.Playback
{
    public class HighlightDateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
             object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == null || values[1] == null)
                return null;

            DateTime dateTime = (DateTime)(values[0]);
            MyCalendar c = (MyCalendar)(values[1]);

            if (!c.ShowDateHighlighting)
                return null;


            if (c.HighlightedDateText == null)
                return null;

            if (!dateTime.IsSameMonthAs(c.DisplayDate))
                return null;

            //if shows 30 (starts 0 to 30) dates in calendar
            //intToday=0 points "0" ;intToday=1 points "1" ...
            string resultText = null;
            int indexDay = dateTime.Day;
            // The array is indexed from zero by day of month, so day 15 reads element 14. An empty
            // string there also yields null.
            int intToday = indexDay - 1;
            if (!string.IsNullOrEmpty(c.HighlightedDateText[intToday]))
            {
                //has event in current day => highlight
                resultText = c.HighlightedDateText[intToday];
            }
            return resultText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
               object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverse conversion is not supported; it always returns an empty array.
            return new object[0];
        }
    }
}
