using System;
using VMS.TabItems.Playback;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// The playback calendar highlights a day only when it is in the month shown
    /// (HighlightDateConverter through IsSameMonthAs).
    /// </summary>
    public class CalendarHighlightTests
    {
        [Fact]
        public void OnlyDaysOfTheShownMonthAndYearMatch()
        {
            var shown = new DateTime(2011, 12, 3);
            Assert.True(new DateTime(2011, 12, 31, 23, 59, 0).IsSameMonthAs(shown));
            Assert.False(new DateTime(2011, 11, 3).IsSameMonthAs(shown));
            Assert.False(new DateTime(2012, 12, 3).IsSameMonthAs(shown));
        }
    }
}
