using System;
using System.Collections.Generic;
using VMS.TabItems.Record;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// A record template holds one bit per half hour (slot 0 to 47) for each day, saved as a ulong
    /// per day in Record.json. The weekday rows and SortTemplate go through TemplateSelector (WPF),
    /// so these use a special date's row, which TemplateSelector edits through the same calls.
    /// </summary>
    public class RecordTemplateTests
    {
        private static readonly DateTime Day = new DateTime(2026, 12, 24);
        private static readonly string Key = Day.ToShortDateString();

        [Fact]
        public void HalfHourSlotKeepsTheLastTypeSetInOneTableOnly()
        {
            var t = new RecordConfig.Template();
            t.AddedDate.Add(Day);
            t.SetTemplate(0, RecordType.NormalAndEvent, Day);
            t.SetTemplate(20, RecordType.EventOnly, Day);
            t.SetTemplate(20, RecordType.NormalAndEvent, Day);
            t.SetTemplate(47, RecordType.EventOnly, Day);
            t.SetTemplate(47, RecordType.Off, Day);

            Assert.Equal(RecordType.NormalAndEvent, t.GetTemplate(0, Day));
            Assert.Equal(RecordType.NormalAndEvent, t.GetTemplate(20, Day));
            Assert.Equal(RecordType.Off, t.GetTemplate(47, Day));
            Assert.Equal(RecordType.Off, t.GetTemplate(1, Day));
            // Saved form: bit n is slot n.
            Assert.Equal(1UL | 1UL << 20, t.NormalAndEventValue[Key]);
            Assert.Equal(0UL, t.EventOnlyValue[Key]);
        }

        [Fact]
        public void OnlyAddedDatesWithASlotOnGetAnEntry()
        {
            var t = new RecordConfig.Template();
            t.SetTemplate(5, RecordType.EventOnly, Day);
            t.AddedDate.Add(Day);
            t.SetTemplate(6, RecordType.Off, Day);
            Assert.Empty(t.NormalAndEventValue);
            Assert.Empty(t.EventOnlyValue);

            // An entry left for a date no longer in the list reads as off.
            DateTime removed = Day.AddDays(1);
            t.EventOnlyValue = new Dictionary<string, ulong> { { removed.ToShortDateString(), ulong.MaxValue } };
            Assert.Equal(RecordType.Off, t.GetTemplate(0, removed));
        }

        [Fact]
        public void TemplateReadBackFromTheRecordFileKeepsItsSlots()
        {
            var t = new RecordConfig.Template { TemplateName = "Night", IsRecordOnlyIFrame = true };
            t.AddedDate.Add(Day);
            // A new template's day as the record tab makes it: all 48 slots on.
            t.NormalAndEventValue = new Dictionary<string, ulong> { { Key, (1UL << 48) - 1 } };
            t.SetTemplate(10, RecordType.EventOnly, Day);

            var read = fastJSON.JSON.ToObject<RecordConfig.Template>(fastJSON.JSON.ToJSON(t));

            Assert.Equal("Night", read.TemplateName);
            Assert.True(read.IsRecordOnlyIFrame);
            Assert.Equal(new[] { Day }, read.AddedDate);
            Assert.Equal(RecordType.NormalAndEvent, read.GetTemplate(0, Day));
            Assert.Equal(RecordType.NormalAndEvent, read.GetTemplate(47, Day));
            Assert.Equal(RecordType.EventOnly, read.GetTemplate(10, Day));
            Assert.Equal(RecordType.Off, read.GetTemplate(48, Day));
        }

        [Fact]
        public void ChannelListedAgainTakesTheRequestedRecordState()
        {
            // Applying the schedule adds each channel entry of Record.json to its site's record
            // info; an entry met again for a channel already listed sets its on/off state.
            var site = new RecordManager.RecordSiteInfo(3, true, "1", StreamType.Main, new SiteInfo());
            site.EnableChannel(3, false, "1", StreamType.Main);
            Assert.Equal(new[] { false }, site.EnableChannelRecordList);
        }
    }
}
