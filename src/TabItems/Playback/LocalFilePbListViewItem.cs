/*
 * Row models for the playback lists. The first holds a local recorded file with its display
 * strings, raw times and live progress. The second holds an IP camera file offered for export, and
 * the third a bookmark entry. Only Percent and Playing raise PropertyChanged so bound views
 * refresh; the other properties raise no change notification.
 */
using System;
using System.ComponentModel;

namespace VMS.TabItems.Playback
{
    public class LocalFilePbListViewItem : INotifyPropertyChanged
    {
        private static readonly DateTime MinUnixTime = new DateTime(1970, 1, 1);

        public string FileName { get; set; }

        public string FullPath { get; set; }

        /// <summary>
        /// Display text built by GetShowingTime. The numeric times given to the constructor are
        /// kept separately in _StartTime and _EndTime and are returned by GetStartTime and
        /// GetEndTime.
        /// </summary>
        public string StartTime { get; set; }

        public string EndTime { get; set; }

        private long _StartTime;

        private long _EndTime;

        public string Channel { get; set; }
        public string SiteName { get; set; }
        public string Address { get; set; }
        private double _Percent;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public double Percent
        {
            get
            {
                return _Percent;
            }
            set
            {
                _Percent = value;
                OnPropertyChanged("Percent");
            }
        }
        private bool playing = false;
        public bool Playing
        {
            get
            {
                return playing;
            }
            set
            {
                playing = value;
                OnPropertyChanged("Playing");
            }
        }



        private string GetShowingTime(DateTime time)
        {
            // Zero-padded fields with a 24-hour clock. In a .NET custom format each '/' becomes
            // the current culture's date separator, so the output does not always use slashes.
            return time.ToString("yyyy/MM/dd HH:mm:ss");
        }

        public long GetStartTime()
        {
            return _StartTime;
        }

        public long GetEndTime()
        {
            return _EndTime;
        }

        public LocalFilePbListViewItem() { }
        public LocalFilePbListViewItem(string fileName,string fullPath,DateTime startTime,DateTime endTime,int channel,string siteName,string address,long lStartTime,long lEndtime) 
        {
            FileName = fileName;
            FullPath = fullPath;
            StartTime = GetShowingTime(startTime);
            EndTime = GetShowingTime(endTime);
            SiteName = siteName;
            Address = address;
            _StartTime = lStartTime;
            _EndTime = lEndtime;
            // -1 stands for all channels; any other number, such as 3, is shown as "Channel 3".
            if (channel == -1)
            {
                Channel = "All Channel";
            }
            else
            {
                Channel = "Channel " + channel.ToString();
            }
            // Assigning through the property raises PropertyChanged, but no handler can be
            // subscribed yet while the constructor runs.
            Playing = playing;
            _Percent = 0;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class IPCamExportListViewItem : INotifyPropertyChanged
    {
        public IPCamExportListViewItem(CMSSDK.stIPCamFileItem item) 
        {
            FileName = item.sFileName;
            StartTime = item.sStartTime;
            EndTime = item.sEndTime;
            // The raw size string is kept when it does not parse as a double under the current
            // culture.
            FileSize = item.sFileSize;
            double size = 0.0;
            if (double.TryParse(item.sFileSize, out size))
            {
                // Divides by 1024 and right-aligns the result in five characters with at most two
                // decimals. For example, "1536" becomes 1.5 and is shown as "  1.5", while "2048"
                // is shown as "    2".
                FileSize = String.Format("{0,5:##0.##}", size/1024);
            }
        }


        public string FileName { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string FileSize { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// 书签单项的格式，为显示在书签列表上的格式
    /// </summary>
    public class BookmarkItem : INotifyPropertyChanged
    {

        public BookmarkItem()
        {
        }

        /// <summary>
        /// Copies each argument unchanged; nothing checks that itemInfo matches pbMode.
        /// </summary>
        public BookmarkItem(string title, DateTime dateTime, bool bIsEvent, string channel, PbMode pbMode, object itemInfo)
        {
            Title = title;
            DateTime = dateTime;
            IsEvent = bIsEvent;
            Channel = channel;
            Mode = pbMode;
            ItemInfo = itemInfo;
        }

        public string Title { get; set; }

        public DateTime DateTime { get; set; }

        public bool IsEvent { get; set; }

        public string Channel { get; set; }

        /// <summary>
        /// 典出来的播放方式，录像还是本地文件
        /// </summary>
        public PbMode Mode { get; set; }

        /// <summary>
        /// 该项的其他信息，根据不同的的播放方式，其类型不同
        /// ie local file--string,remote file--RecFileInfo
        /// </summary>
        public object ItemInfo { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
