/*
 * Integer start and end pairs, and a holder for a list of them. ListTime stores and returns the
 * caller's list itself, so changes made through either reference are seen by both.
 */
using System.Collections.Generic;

namespace VMS.TabItems.Playback
{
    public class Time
    {
        private int _startTime;
        private int _endTime;

        public Time(int startTime, int endTime)
        {
            _startTime = startTime;
            _endTime = endTime;
        }

        public int GetStartTime()
        {
            return _startTime;
        }

        public int GetEndTime()
        {
            return _endTime;
        }
    }
    public class ListTime
    {
        private List<Time> _listTime;

        public ListTime(List<Time> listTime)
        {
            _listTime = listTime;
        }

        public List<Time> GetListTime()
        {
            return _listTime;
        }
    }
}
