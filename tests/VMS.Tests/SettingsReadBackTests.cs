using System;
using VMS.TabItems.Record;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// Tests here change the process's time zone, so they run alone.
    /// </summary>
    [CollectionDefinition("Local time zone", DisableParallelization = true)]
    public class LocalTimeZoneCollection { }

    /// <summary>
    /// Record.json is written under whatever fastJSON.JSON.Parameters another config left set
    /// (PlaybackLayoutConfig, BookmarkConfig and UserSettingConfig set UseUTCDateTime = false) and
    /// read at the next start under the defaults. Run east of UTC, where midnight in UTC is the
    /// day before.
    /// </summary>
    [Collection("Local time zone")]
    public class SettingsReadBackTests
    {
        [Fact]
        public void SpecialDateSavedUnderLocalTimeReadsBackOnTheSameDay()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Taipei");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var day = new DateTime(2026, 12, 24);
                var t = new RecordConfig.Template { TemplateName = "Holiday" };
                t.AddedDate.Add(day);
                t.SetTemplate(16, RecordType.EventOnly, day);
                fastJSON.JSON.Parameters.UseExtensions = false;
                fastJSON.JSON.Parameters.UseUTCDateTime = false;
                string json = fastJSON.JSON.ToJSON(t);

                fastJSON.JSON.Parameters = new fastJSON.JSONParameters();
                var read = fastJSON.JSON.ToObject<RecordConfig.Template>(json);

                Assert.Equal(new[] { day }, read.AddedDate);
                Assert.Equal(RecordType.EventOnly, read.GetTemplate(16, day));
            }
            finally
            {
                fastJSON.JSON.Parameters = new fastJSON.JSONParameters();
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
