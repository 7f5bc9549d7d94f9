/*
 * View models for device events shown in playback lists. RemoteEventItem is built from a device
 * stEvent and LocalEventItem from a local stLocalEvent with a caller-given index. Both turn
 * Unix-epoch seconds into display strings, and only Percent raises change notifications. Alarm
 * numbering is remapped for remote events but not for local ones.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VMS.TabItems.Playback
{
    public class RemoteEventItem : INotifyPropertyChanged
    {

        public int SerialNo { get; set; }

        /// <summary>
        /// Seconds since 1970-01-01, as received from the device.
        /// </summary>
        public Int64 TriggerTime { get; set; }

        public int Channel { get; set; }

        public int PlayIndex { get; set; }

        public EventType Type { get; set; }

        /// <summary>
        /// Formatted trigger time, for example 86400 becomes "1970/01/02 00:00:00". No time-zone
        /// conversion is applied, and "/" is the current culture's date separator.
        /// </summary>
        public string sTriggerTime { get; set; }

        private double _Percent;
        /// <summary>
        /// Progress value that raises PropertyChanged, so a bound display updates while it changes.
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

        /// <summary>
        /// Device connection details. The constructor from stEvent leaves these unset.
        /// </summary>
        public CMSSDK.DeviceType eType { get; set; }
        public string sIP { get; set; }
        public int nPort { get; set; }
        public int UID { get; set; }

        public RemoteEventItem()
        {

        }

        /// <summary>
        /// The device's event number (CMSSDK.EVENT_TYPE) of an EventType, the reverse of the
        /// mapping in the constructor.
        /// </summary>
        public static int ToDeviceEventType(EventType type)
        {
            return type == EventType.Alarm ? (int)CMSSDK.EVENT_TYPE.EVENT_TYPE_ALARM : (int)type;
        }

        public RemoteEventItem(CMSSDK.stEvent item)
        {
            SerialNo = item.serialNo;
            TriggerTime = item.triggerTime;
            Channel = item.channel;
            PlayIndex = item.playIndex;
            // The device numbers events as CMSSDK.EVENT_TYPE (0 alarm, 1 motion, 2 video loss);
            // only alarm differs from EventType. Other values are kept as plain numbers.
            Type = item.type == (int)CMSSDK.EVENT_TYPE.EVENT_TYPE_ALARM ? EventType.Alarm : (EventType)item.type;
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            sTriggerTime = dt.AddSeconds(item.triggerTime).ToString("yyyy/MM/dd HH:mm:ss");
            _Percent = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Event read from a local record, keeping the source struct in stEvent alongside the unpacked
    /// fields.
    /// </summary>
    public class LocalEventItem : INotifyPropertyChanged
    {
        public int Index { get; set; }

        public string SiteName { get; set; }

        public int iUid { get; set; }

        public EventType EventType { get; set; }

        public int iCH { get; set; }

        public int iCMSNo { get; set; }

        public int iGroupNo { get; set; }

        public Int64 lStartTime { get; set; }

        public Int64 lEndTime { get; set; }

        public string sStartTime { get; set; }

        public string sEndTime { get; set; }

        public int iPort { get; set; }

        public string sIP { get; set; }

        public CMSSDK.stLocalEvent stEvent { get; set; }

        private double _Percent;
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

        public LocalEventItem()
        {

        }

        public LocalEventItem(CMSSDK.stLocalEvent item, int index)
        {
            Index = index;
            // The struct holds pointers to UTF-16 strings, which are copied into managed strings
            // here.
            SiteName = Marshal.PtrToStringUni(item.sSiteName);
            iUid = item.iUid;
            // The event number is cast directly, without the alarm remapping used by
            // RemoteEventItem.
            EventType = (EventType)item.iEventType;
            iCH = item.iCH;
            iCMSNo = item.iCMSNo;
            iGroupNo = item.iGroupNo;
            lStartTime = item.lStartTime;
            lEndTime = item.lEndTime;
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Start and end times are formatted the same way as RemoteEventItem's trigger time.
            sStartTime = dt.AddSeconds(item.lStartTime).ToString("yyyy/MM/dd HH:mm:ss");
            sEndTime = dt.AddSeconds(item.lEndTime).ToString("yyyy/MM/dd HH:mm:ss");
            iPort = item.iPort;
            sIP = Marshal.PtrToStringUni(item.sIP);
            stEvent = item;
            _Percent = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
