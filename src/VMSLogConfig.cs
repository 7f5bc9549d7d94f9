/*
 * Keeps one day's logs in four lists and saves and loads them through BaseConfig's LoadJson and
 * SaveJson, which use the path that _jsonPath builds from _date. LoadConfig picks today's date and
 * hands it to ReloadDateOfPath, which sets _date, clears the lists and then loads, so the file
 * read always matches the date just set. SaveConfig writes to the file of whichever date was
 * loaded last. The nested item classes are the rows of the lists.
 */
using System.Collections.Generic;
using VMS.CustomizeUtility;
using VMS.TabItems.VMSConfig;

namespace VMS
{
    /// <summary>
    /// The log lists of one day, kept as "VMSLog_yyyyMMdd.json" in the log folder of VMSConfig.
    /// BaseConfig&lt;VMSLogConfig&gt;.Instance holds the latest day; older days are read into
    /// instances of their own.
    /// </summary>
    public class VMSLogConfig : BaseConfig<VMSLogConfig>
    {
        /// <summary>
        /// Matches a log file name; group 1 is its yyyyMMdd date.
        /// </summary>
        public static readonly string jsonFileNameRegex = @"^VMSLog_(\d{8})\.json$";

        /// <summary>
        /// Set only by ReloadDateOfPath, in yyyyMMdd form; every path is built from it.
        /// </summary>
        private string _date;

        protected override string _jsonPath
        {
            // Built on each read, so it follows both the last date loaded and any change to
            // VMSConfig's DefaultLogPath: with _date "yyyyMMdd" it gives DefaultLogPath +
            // "\VMSLog_yyyyMMdd.json".
            get { return BaseConfig<VMSConfig>.Instance.DefaultLogPath + "\\VMSLog_" + _date + ".json"; }
        }

        /// <summary>
        /// Initialised here so that a new instance holds empty lists rather than nulls.
        /// </summary>
        public List<OperatorLogItem> OperatorLogList { get; set; } = new List<OperatorLogItem>();
        public List<EventLogItem> EventLogList { get; set; } = new List<EventLogItem>();
        public List<EventLogItem> NvrEventLogList { get; set; } = new List<EventLogItem>();
        public List<AlertLogItem> AlertLogList { get; set; } = new List<AlertLogItem>();

        /// <summary>
        /// Switches to the file of the date (yyyyMMdd) and reads its lists, which stay empty when
        /// there is no file yet.
        /// </summary>
        public void ReloadDateOfPath(string date)
        {
            // Must come before LoadJson, because LoadJson reads the file at _jsonPath, which
            // depends on _date.
            _date = date;
            // Fresh lists mean that, when no file fills them, they stay empty instead of keeping
            // the previous day's entries.
            OperatorLogList = new List<OperatorLogItem>();
            EventLogList = new List<EventLogItem>();
            NvrEventLogList = new List<EventLogItem>();
            AlertLogList = new List<AlertLogItem>();
            LoadJson();
        }

        public override void LoadConfig()
        {
            // The format must give the eight-digit date that the file names and jsonFileNameRegex
            // use.
            ReloadDateOfPath(DigitalClock.Instance.CurTime.ToString(VMSLog.pathStringFormat));
        }

        public override void SaveConfig()
        {
            // Goes to the file of the current _date, so after an older day has been reloaded, a
            // save writes to that day's file, not to today's.
            SaveJson();
        }

        /// <summary>
        /// A row of OperatorLogList; SavingFormat has placeholders {0} to {6}, joined by commas.
        /// </summary>
        public class OperatorLogItem
        {
            public static readonly string SavingFormat = "{0},{1},{2},{3},{4},{5},{6}";

            /// <summary>
            /// Lets the JSON reader make an empty item and then set its properties.
            /// </summary>
            public OperatorLogItem()
            {
            }

            public OperatorLogItem(int index, string pcTime, string logType, string name, string ip, string deviceType,
                string description, bool isWarning, bool isRemote)
            {
                Index = index;
                PcTime = pcTime;
                LogType = logType;
                Name = name;
                Ip = ip;
                DeviceType = deviceType;
                Description = description;
                IsWarning = isWarning;
                IsRemote = isRemote;
            }

            public int Index { get; set; }
            public string PcTime { get; set; }
            public string LogType { get; set; }
            public string Name { get; set; }
            public string Ip { get; set; }
            public string DeviceType { get; set; }
            public string Description { get; set; }
            public bool IsWarning { get; set; }
            public bool IsRemote { get; set; }
        }

        /// <summary>
        /// The row type of both EventLogList and NvrEventLogList; SavingFormat has placeholders {0}
        /// to {7}.
        /// </summary>
        public class EventLogItem
        {
            public static readonly string SavingFormat = "{0},{1},{2},{3},{4},{5},{6},{7}";

            public EventLogItem()
            {
            }

            public EventLogItem(int index, string pcTime, string deviceTime, string siteName, string channelName, string ip,
                string deviceType, string description)
            {
                Index = index;
                PcTime = pcTime;
                DeviceTime = deviceTime;
                SiteName = siteName;
                ChannelName = channelName;
                Ip = ip;
                DeviceType = deviceType;
                Description = description;
            }

            public int Index { get; set; }
            public string PcTime { get; set; }
            public string DeviceTime { get; set; }
            public string SiteName { get; set; }
            public string ChannelName { get; set; }
            public string Ip { get; set; }
            public string DeviceType { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// A row of AlertLogList; SavingFormat has placeholders {0} to {7}.
        /// </summary>
        public class AlertLogItem
        {
            public static readonly string SavingFormat = "{0},{1},{2},{3},{4},{5},{6},{7}";

            public AlertLogItem()
            {
            }

            public AlertLogItem(int index, string pcTime, string deviceTime, string siteName, string unitName, string channel,
                string state, string ip)
            {
                Index = index;
                PcTime = pcTime;
                DeviceTime = deviceTime;
                SiteName = siteName;
                UnitName = unitName;
                Channel = channel;
                State = state;
                Ip = ip;
            }

            public int Index { get; set; }
            public string PcTime { get; set; }
            public string DeviceTime { get; set; }
            public string SiteName { get; set; }
            public string UnitName { get; set; }
            public string Channel { get; set; }
            public string State { get; set; }
            public string Ip { get; set; }
        }
    }
}
