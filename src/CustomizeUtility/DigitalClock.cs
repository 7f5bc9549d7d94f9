using System;

namespace VMS.CustomizeUtility
{
    /// <summary>
    /// The program's clock: log times, calendars, snapshots and the record schedule read the
    /// current time here.
    /// </summary>
    public class DigitalClock
    {
        public static readonly DigitalClock Instance = new DigitalClock();

        public DateTime CurTime
        {
            get { return DateTime.Now; }
        }
    }
}
