using System.Text.RegularExpressions;
using VMS;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// Each day's logs are one "VMSLog_yyyyMMdd.json" in the log folder, written with fastJSON and
    /// read back with JSON.FillObject. The folder also holds the backups the log tab exports.
    /// </summary>
    public class LogFileTests
    {
        [Fact]
        public void DayFileReadsBackWithEachList()
        {
            var day = new VMSLogConfig();
            day.OperatorLogList.Add(new VMSLogConfig.OperatorLogItem(1, "2026/12/13   10:00:00", "LiveView", "Admin", "--", "--", "Login", true, true));
            day.NvrEventLogList.Add(new VMSLogConfig.EventLogItem(2, "2026/12/13   10:01:00", "10:00:59", "Lobby", "Ch1", "10.0.0.2", "NVR", "Motion"));
            day.AlertLogList.Add(new VMSLogConfig.AlertLogItem(3, "2026/12/13   10:02:00", "10:01:59", "Lobby", "Unit", "1", "On", "10.0.0.2"));

            var read = new VMSLogConfig();
            fastJSON.JSON.FillObject(read, fastJSON.JSON.ToJSON(day));

            VMSLogConfig.OperatorLogItem op = Assert.Single(read.OperatorLogList);
            Assert.Equal(1, op.Index);
            Assert.Equal("Login", op.Description);
            Assert.True(op.IsWarning && op.IsRemote);
            Assert.Empty(read.EventLogList);
            Assert.Equal("Motion", Assert.Single(read.NvrEventLogList).Description);
            Assert.Equal("On", Assert.Single(read.AlertLogList).State);
        }

        [Fact]
        public void RetentionCutMatchesDayFilesOnly()
        {
            Match m = Regex.Match("VMSLog_20261213.json", VMSLogConfig.jsonFileNameRegex);
            Assert.True(m.Success);
            Assert.Equal("20261213", m.Groups[1].Value);
            foreach (string name in new[] { "OperatorLog.csv", "VMSLog_2026121.json", "VMSLog_20261213.json.bak", "old_VMSLog_20261213.json" })
                Assert.False(Regex.IsMatch(name, VMSLogConfig.jsonFileNameRegex), name);
        }
    }
}
