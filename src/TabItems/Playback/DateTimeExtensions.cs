using System;

namespace VMS.TabItems.Playback
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Check two dates are same day (ex.2011/12/1=2011/12/1 => true, 2011/12/1=2011/12/2 => false) 
        /// </summary>
        /// <param name="subjectDate">Source datetime</param>
        /// <param name="dateToCompare">Target datetime</param>
        /// <returns>Check results</returns>
        public static bool IsSameDateAs(this DateTime subjectDate, DateTime dateToCompare)
        {
            // Only the calendar fields are compared; time of day and Kind are ignored, so
            // 2011/12/1 08:00 and 2011/12/1 23:59 count as the same date.
            bool isSameDayOfMonth = subjectDate.Day == dateToCompare.Day;
            bool isSameMonth = subjectDate.Month == dateToCompare.Month;
            bool isSameYear = subjectDate.Year == dateToCompare.Year;

            if (isSameDayOfMonth && isSameMonth && isSameYear)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Check two dates are same month (ex.2011/12/3=2011/12/1 => true, 2011/12/3=2011/11/3 => false) 
        /// </summary>
        /// <param name="subjectDate">Source datetime</param>
        /// <param name="dateToCompare">Target datetime</param>
        /// <returns>Check results</returns>
        public static bool IsSameMonthAs(this DateTime subjectDate, DateTime dateToCompare)
        {
            // Year is checked too, so December 2011 and December 2012 do not match; day and time
            // are ignored.
            bool isSameMonth = subjectDate.Month == dateToCompare.Month;
            bool isSameYear = subjectDate.Year == dateToCompare.Year;

            if (isSameMonth && isSameYear)
                return true;
            else
                return false;
        }
    }
}
