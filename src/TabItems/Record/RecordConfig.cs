/*
 * Keeps the recording settings in a JSON file in the settings folder: schedule templates, one
 * entry per recordable camera channel, a storage path per allowed drive, and the disk-space,
 * event-duration and data-lifetime options. LoadConfig has to run first. It reads the file,
 * matches the stored channel entries against the devices SiteManager reports now, limits how many
 * channels are selected on a VMS, rebuilds the drive paths and tells RecordManager about the new
 * parameters. After that, Sites_ListChanged adds or removes channel entries as devices come and
 * go, and saves after each change. SaveConfig prunes each template, links each channel back to its
 * template by name and writes the file. Templates store each schedule as 64-slot BitArrays and are
 * written to the file as ulong values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using VMS.TabItems.DeviceSetting;
using VMS.CustomizeUtility;
using System.Numerics;
using System.Management;
using System.Collections;
using System.Windows.Media;

namespace VMS.TabItems.Record
{
    /// <summary>
    /// RecordConfig是掌管Record主要Config檔
    /// </summary>
    public sealed class RecordConfig : BaseConfig<RecordConfig>
    {
        /// <summary>
        /// 主要存放路徑
        /// </summary>
        protected override string _jsonPath { get { return MainWindow.sSettingFolder + "\\Record.json"; } }
        //VMS與SUB Record數量是不一樣
        bool IsVMS = false;
        /// <summary>
        /// The cap on recorded channels on a VMS, the same the record tab is given. It is set
        /// here because the first Instance, which loads the file, may come before the tab.
        /// </summary>
        int MaxRecordNumber = MainWindow.UIViewNum;

        // Minimum total size of a drive allowed for recording (100 GB)
        static readonly long DiskLimit = 100L * 1024 * 1024 * 1024;
        /// <summary>
        /// Held around each Add, Remove and Clear of Sites inside Sites_ListChanged. The additions
        /// LoadConfig makes to Sites are done without it.
        /// </summary>
        public object RecordConnfigLock = new object();
        /// <summary>
        /// Template格式設定
        /// </summary>
        public class Template : INotifyPropertyChanged
        {
            //模板的名稱，可讓使用者看到的格式
            private string _templateName;

            //是否只錄I-Frame
            public bool IsRecordOnlyIFrame { get; set; }

            //normal and eventr
            private Dictionary<string, BitArray> _normalAndEvent { get; set; }
            /// <summary>
            /// This is the form the schedule takes in the file. Each 64-slot BitArray becomes a
            /// ulong in which slot i is bit i on a little-endian machine. For example, slots 0 and
            /// 3 switched on give 9. Assigning a dictionary replaces every normal-and-event key at
            /// once.
            /// </summary>
            public Dictionary<string, ulong> NormalAndEventValue
            {
                // A new dictionary is built on each read, so editing the returned dictionary does
                // not change the template.
                get { return BitArray2Ulong(_normalAndEvent); }
                set { _normalAndEvent = Ulong2BitArray(value); }
            }

            //event only
            private Dictionary<string, BitArray> _eventOnly { get; set; }
            /// <summary>
            /// The event-only slots, encoded the same way as NormalAndEventValue. Writing this
            /// property replaces the whole event-only dictionary.
            /// </summary>
            public Dictionary<string, ulong> EventOnlyValue
            {
                get { return BitArray2Ulong(_eventOnly); }
                set { _eventOnly = Ulong2BitArray(value); }
            }

            //list of added date
            public List<DateTime> AddedDate { get; set; }

            // Template ID master data
            private readonly BigInteger _templateId;
            /// <summary>
            /// Serialises id handout, so templates constructed on different threads never get the
            /// same id.
            /// </summary>
            private static readonly object _nextTemplateIdLock = new object();
            /// <summary>
            /// The counter is static and starts at zero in each process. Ids therefore follow
            /// construction order and are not kept between runs, which is why a site's template is
            /// linked again by name in LoadConfig.
            /// </summary>
            private static BigInteger _nextTemplateId = BigInteger.Zero;

            /// <summary>
            /// 模板的ID
            /// </summary>
            public string TemplateId
            {
                get
                {
                    // The decimal form of the id, for example "0" for the first template built in
                    // a run. Sites store this string in TemplateEntry.
                    return _templateId.ToString();
                }
            }
            /// <summary>
            /// 模板的名稱，可讓使用者看到的格式
            /// </summary>
            public string TemplateName
            {
                get
                {
                    return _templateName;
                }
                set
                {
                    _templateName = value;
                    // BindingList reports this event as ItemChanged, and Templates_ListChanged
                    // uses that to make the new name unique.
                    OnPropertyChanged("TemplateName");
                }
            }

            /// <summary>
            /// Initialize class
            /// </summary>
            public Template()
            {
                // The post-increment happens inside the lock, so each id is read and advanced as
                // one step.
                lock (_nextTemplateIdLock)
                {
                    _templateId = _nextTemplateId++;
                }

                // Every new template starts as "Default". When it joins Templates, a duplicate is
                // renamed to "Default (2)", "Default (3)" and so on.
                TemplateName = "Default";
                IsRecordOnlyIFrame = false;
                AddedDate = new List<DateTime>();

                // Both schedules start with no keys. A key is created only once SetTemplate
                // switches on one of its slots.
                _normalAndEvent = new Dictionary<string, BitArray>();
                _eventOnly = new Dictionary<string, BitArray>();
            }

            /// <summary>
            /// convert bit array to ulong
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            private Dictionary<string, ulong> BitArray2Ulong(Dictionary<string, BitArray> data)
            {
                Dictionary<string, ulong> _return = new Dictionary<string, ulong>();
                // The one buffer is reused for every entry. Every BitArray this class makes holds
                // 64 bits, so each CopyTo fills all 8 bytes and leaves nothing from the previous
                // entry.
                var bitBytes = new byte[8];
                foreach (var item in data)
                {
                    item.Value.CopyTo(bitBytes, 0);
                    // The keys come from a dictionary, so they are unique and Add cannot meet a
                    // duplicate.
                    _return.Add(item.Key, BitConverter.ToUInt64(bitBytes, 0));
                }
                return _return;
            }

            /// <summary>
            /// convert ulong to bit array
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            private Dictionary<string, BitArray> Ulong2BitArray(Dictionary<string, ulong> data)
            {
                Dictionary<string, BitArray> _return = new Dictionary<string, BitArray>();
                byte[] bitBytes;
                foreach (var item in data)
                {
                    // GetBytes returns 8 bytes, and the BitArray built from them has 64 slots. For
                    // example, 9 gives slots 0 and 3 set.
                    bitBytes = BitConverter.GetBytes(item.Value);
                    _return.Add(item.Key, new BitArray(bitBytes));
                }
                return _return;
            }

            /// <summary>
            /// Convert to RecordManager.RecordTemplate struct
            /// </summary>
            /// <returns></returns>
            public VMS.RecordManager.RecordTemplate ToRecordTemplate()
            {
                // Each date is rebuilt from its ticks, so the list is a separate copy and every
                // date in it has Kind set to Unspecified.
                List<DateTime> addDate = new List<DateTime>();
                foreach (DateTime date in AddedDate) {
                    var time = date.Ticks;
                    addDate.Add(new DateTime(time));
                }
                // The dictionaries are new objects, but their BitArray values are the same
                // instances the template holds. A later SetTemplate on this template is therefore
                // visible through the struct that was returned.
                return new RecordManager.RecordTemplate
                {
                    IsRecordOnlyIFrame = IsRecordOnlyIFrame,
                    DateList = addDate,
                    NormalAndEvent = new Dictionary<string, BitArray>(_normalAndEvent),
                    EventOnly = new Dictionary<string, BitArray>(_eventOnly),
                };
            }

            /// <summary>
            /// get template for date
            /// </summary>
            /// <param name="index"></param>
            /// <param name="key"></param>
            /// <param name="dict"></param>
            /// <returns></returns>
            private bool GetTemplate(int index, string key, Dictionary<string, BitArray> dict)
            {
                // A key with no BitArray counts as off.
                BitArray ret = null;
                if (!dict.TryGetValue(key, out ret))
                {
                    return false;
                }
                // The slot index must lie within the array, which is 0 to 63 for arrays made here.
                // Get throws for any other index.
                return ret.Get(index);
            }

            /// <summary>
            /// get template for date
            /// </summary>
            /// <param name="index"></param>
            /// <param name="key"></param>
            /// <returns></returns>
            private RecordType GetTemplate(int index, string key)
            {
                // Normal-and-event is checked first, so it wins if both schedules have the slot
                // set. SetTemplate never leaves both set.
                if (GetTemplate(index, key, _normalAndEvent))
                {
                    return RecordType.NormalAndEvent;
                }

                if (GetTemplate(index, key, _eventOnly))
                {
                    return RecordType.EventOnly;
                }

                return RecordType.Off;
            }

            /// <summary>
            /// set template for date
            /// </summary>
            /// <param name="index"></param>
            /// <param name="value"></param>
            /// <param name="key"></param>
            /// <param name="dict"></param>
            private void SetTemplate(int index, bool value, string key, Dictionary<string, BitArray> dict)
            {
                BitArray ret = null;

                // An existing array is changed in place, whether the slot is being switched on or
                // off.
                if (dict.TryGetValue(key, out ret))
                {
                    ret.Set(index, value);
                    return;
                }

                // A missing key is created only when switching a slot on, so switching off never
                // adds an empty key.
                if (value)
                {
                    // A new array has 64 slots, all off, which matches the ulong form used in the
                    // file.
                    ret = new BitArray(64, false);
                    ret.Set(index, value);
                    dict.Add(key, ret);
                }
            }

            /// <summary>
            /// set template for date
            /// </summary>
            /// <param name="index"></param>
            /// <param name="value"></param>
            /// <param name="key"></param>
            private void SetTemplate(int index, RecordType value, string key)
            {
                // Each case writes both schedules, so a slot ends up on in at most one of them.
                // Off clears it in both. A RecordType value not listed here changes nothing.
                switch (value)
                {
                    case RecordType.NormalAndEvent:
                        SetTemplate(index, true, key, _normalAndEvent);
                        SetTemplate(index, false, key, _eventOnly);
                        break;
                    case RecordType.EventOnly:
                        SetTemplate(index, false, key, _normalAndEvent);
                        SetTemplate(index, true, key, _eventOnly);
                        break;
                    case RecordType.Off:
                        SetTemplate(index, false, key, _normalAndEvent);
                        SetTemplate(index, false, key, _eventOnly);
                        break;
                }
            }

            /// <summary>
            /// clear useless template
            /// </summary>
            /// <param name="dict"></param>
            private void SortTemplate(Dictionary<string, BitArray> dict)
            {
                // The keys are collected first and removed after the loop, because removing from a
                // Dictionary while enumerating it throws InvalidOperationException.
                List<string> clearList = new List<string>();
                bool bIsAllNoRecord;

                foreach (var pair in dict)
                {
                    bIsAllNoRecord = true;

                    // A key whose 64 slots are all off is marked for removal.
                    foreach (bool b in pair.Value)
                    {
                        if (b)
                        {
                            bIsAllNoRecord = false;
                            break;
                        }
                    }

                    // Day names in TemplateSelector._dayOfWeek are never parsed, because && stops
                    // after the first test. Any other key is parsed as a date in the current
                    // culture, the format ToShortDateString used when the key was made. Parse
                    // gives a midnight time, so the key survives only if AddedDate holds that date
                    // with a zero time of day. A key that fails this test is removed even when
                    // some of its slots are on.
                    if (!TemplateSelector._dayOfWeek.Contains(pair.Key) && !AddedDate.Contains(DateTime.Parse(pair.Key)))
                    {
                        bIsAllNoRecord = true;
                    }

                    if (bIsAllNoRecord)
                    {
                        clearList.Add(pair.Key);
                    }
                }

                foreach (string key in clearList)
                {
                    dict.Remove(key);
                }
            }

            /// <summary>
            /// get template for day of week
            /// </summary>
            /// <param name="index"></param>
            /// <param name="key"></param>
            public RecordType GetTemplate(int index, int key)
            {
                // The int key is an index into TemplateSelector._dayOfWeek. Any key at or beyond
                // its Count reads as Off.
                if (TemplateSelector._dayOfWeek.Count > key)
                {
                    return GetTemplate(index, TemplateSelector._dayOfWeek[key]);
                }

                return RecordType.Off;
            }

            /// <summary>
            /// set template for day of week
            /// </summary>
            /// <param name="index"></param>
            /// <param name="value"></param>
            /// <param name="key"></param>
            public void SetTemplate(int index, RecordType value, int key)
            {
                // A key at or beyond the day list's Count is ignored, with nothing set and no
                // error raised.
                if (TemplateSelector._dayOfWeek.Count > key)
                {
                    SetTemplate(index, value, TemplateSelector._dayOfWeek[key]);
                }
            }

            /// <summary>
            /// get template for datetime
            /// </summary>
            /// <param name="index"></param>
            /// <param name="key"></param>
            public RecordType GetTemplate(int index, DateTime key)
            {
                // The date must already be in AddedDate, matched by exact DateTime equality. Its
                // slots are stored under the short date string in the current culture.
                if (AddedDate.Contains(key))
                {
                    return GetTemplate(index, key.ToShortDateString());
                }
                return RecordType.Off;
            }

            /// <summary>
            /// set template for datetime
            /// </summary>
            /// <param name="index"></param>
            /// <param name="value"></param>
            /// <param name="key"></param>
            public void SetTemplate(int index, RecordType value, DateTime key)
            {
                // A date missing from AddedDate is ignored, so the date has to be added before any
                // of its slots are set.
                if (AddedDate.Contains(key))
                {
                    SetTemplate(index, value, key.ToShortDateString());
                }
            }

            /// <summary>
            /// sort this template
            /// </summary>
            public void SortTemplate()
            {
                // SaveConfig calls this on every template before writing. Keys that are empty or
                // no longer valid are therefore never saved.
                SortTemplate(_normalAndEvent);
                SortTemplate(_eventOnly);
            }

            #region INotifyPropertyChanged Members

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion
        }

        /// <summary>
        /// 定義要寫入Json的格式
        /// </summary>
        public class Site : INotifyPropertyChanged
        {
            /// <summary>
            /// SaveConfig sets this to true only while SaveJson runs, which makes
            /// SnapshotImageSource return null while the file is written.
            /// </summary>
            internal bool _isSaveJson;

            SiteInfo __siteInfo;
            /// <summary>
            /// The setter moves the change handler from the old SiteInfo to the new one, so only
            /// the current SiteInfo is relayed.
            /// </summary>
            internal SiteInfo _siteInfo
            {
                get
                {
                    return __siteInfo;
                }
                set
                {
                    if (__siteInfo != null)
                    {
                        __siteInfo.PropertyChanged -= siteInfo_PropertyChanged;
                    }

                    __siteInfo = value;

                    if (__siteInfo != null)
                    {
                        // Removing the handler before adding it means assigning the same SiteInfo
                        // again does not subscribe twice.
                        __siteInfo.PropertyChanged -= siteInfo_PropertyChanged;
                        __siteInfo.PropertyChanged += siteInfo_PropertyChanged;
                    }
                }
            }

            DeviceInfo __deviceInfo = null;
            /// <summary>
            /// The DeviceInfo is found lazily by the site's UID. It is found again whenever none is
            /// cached or the cached one's SiteInfo no longer equals the current one, and the change
            /// handler moves with it. With no SiteInfo attached, this returns null.
            /// </summary>
            internal DeviceInfo _deviceInfo
            {
                get
                {
                    if (_siteInfo == null)
                    {
                        return null;
                    }

                    if (__deviceInfo == null ||
                        !_siteInfo.Equals(__deviceInfo.GetSiteInfo()))
                    {
                        if (__deviceInfo != null)
                        {
                            __deviceInfo.PropertyChanged -= deviceInfo_PropertyChanged;
                        }

                        __deviceInfo = TabItemDeviceSetting.GetDeviceInfo(_siteInfo.UID);
                        if (__deviceInfo != null)
                        {
                            __deviceInfo.PropertyChanged -= deviceInfo_PropertyChanged;
                            __deviceInfo.PropertyChanged += deviceInfo_PropertyChanged;
                        }
                    }

                    return __deviceInfo;
                }
                // Assignments are ignored, because the value always comes from the lookup in the
                // getter.
                set {}
            }

            public int SiteUID { get; set; }
            public int RealChannelIndex { get; set; }
            public int ChannelIndex { get; set; }
            public string ChannelName { get; set; }

            /// <summary>
            /// SiteName, SiteIp, SiteType and IsIPcam read the attached SiteInfo live, and each
            /// throws NullReferenceException while no SiteInfo is attached. Their setters do
            /// nothing, so any value assigned to them, for example one read from the file, is
            /// dropped.
            /// </summary>
            public string SiteName
            {
                get
                {
                    return _siteInfo.SiteName;
                }
                set {}
            }

            public string SiteIp
            {
                get
                {
                    return _siteInfo.sIP;
                }
                set {}
            }

            public string SiteType
            {
                get
                {
                    return _siteInfo.eType.ToString();
                }
                set {}
            }

            /// <summary>
            /// This is worked out live from the device type. IsIPCam, further down, is the flag
            /// stored when the entry was created.
            /// </summary>
            public bool IsIPcam
            {
                get
                {
                    return _siteInfo.eType == CMSSDK.DeviceType.IPcam;
                }
                set {}
            }

            /// <summary>
            /// The three device-backed getters fall back to false, Stretch.Uniform and false when
            /// no DeviceInfo can be found.
            /// </summary>
            public bool bShowLoadingAgain
            {
                get
                {
                    if (_deviceInfo == null)
                    {
                        return false;
                    }
                    return _deviceInfo.bShowLoadingAgain;
                }
                set {}
            }

            public Stretch SnapshotStrech
            {
                get
                {
                    if (_deviceInfo == null)
                    {
                        return Stretch.Uniform;
                    }
                    return _deviceInfo.SnapshotStrech;
                }
                set {}
            }

            public bool ShowLoadingImage
            {
                get
                {
                    if (_deviceInfo == null)
                    {
                        return false;
                    }
                    return _deviceInfo.ShowLoadingImage;
                }
                set {}
            }

            /// <summary>
            /// Null while the file is being written, so the image is left out, and also null when
            /// there is no DeviceInfo.
            /// </summary>
            public ImageSource SnapshotImageSource
            {
                get
                {
                    if (_isSaveJson ||
                        _deviceInfo == null)
                    {
                        return null;
                    }
                    return _deviceInfo.SnapshotImageSource;
                }
                set {}
            }

            //錄影檔串流選擇
            public StreamType RecordType { get; set; }
            //錄影檔模板Entry
            //不可為null
            public string TemplateEntry { get; set; }
            /// <summary>
            /// Kept in step with TemplateEntry: SaveConfig sets the name from the id, and
            /// LoadConfig sets the id from the name. The name is what links a site to its template
            /// across restarts, because ids start again each run.
            /// </summary>
            public string TemplateName { get; set; }
            public bool IsIPCam { get; set; }
            public bool IsSelected { get; set; }

            /// <summary>
            /// SiteUID -1 and a null SiteInfo mean no device is attached yet. The defaults are the
            /// sub stream, no template and IP camera.
            /// </summary>
            public Site()
            {
                _siteInfo = null;

                SiteUID = -1;
                RecordType = StreamType.Sub;
                TemplateEntry = null;
                TemplateName = null;
                IsIPCam = true;
            }

            /// <summary>
            /// Device changes are passed on under this entry's own property names. A type change
            /// affects both SiteType and IsIPcam, so both are raised.
            /// </summary>
            private void siteInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName.Equals("sIP"))
                {
                    OnPropertyChanged("SiteIp");
                }
                else if (e.PropertyName.Equals("SiteName"))
                {
                    OnPropertyChanged("SiteName");
                }
                else if (e.PropertyName.Equals("eType"))
                {
                    OnPropertyChanged("SiteType");
                    OnPropertyChanged("IsIPcam");
                }
            }

            /// <summary>
            /// DeviceInfo changes that share a property name with this entry are raised again under
            /// that same name.
            /// </summary>
            private void deviceInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName.Equals("bShowLoadingAgain"))
                {
                    OnPropertyChanged("bShowLoadingAgain");
                }
                else if (e.PropertyName.Equals("SnapshotStrech"))
                {
                    OnPropertyChanged("SnapshotStrech");
                }
                else if (e.PropertyName.Equals("ShowLoadingImage"))
                {
                    OnPropertyChanged("ShowLoadingImage");
                }
                else if (e.PropertyName.Equals("SnapshotImageSource"))
                {
                    OnPropertyChanged("SnapshotImageSource");
                }
            }

            /// <summary>
            /// Convert class to RecordManager RecordSiteInfo struct
            /// </summary>
            /// <param name="realchID"></param>
            /// <returns></returns>
            public VMS.RecordManager.RecordSiteInfo ToRecordSiteInfo(int realchID)
            {
                // Passes the real channel index and the selection along with the template id, the
                // stream type and the SiteInfo backing field.
                return new RecordManager.RecordSiteInfo(realchID, IsSelected, TemplateEntry,
                        RecordType, __siteInfo);
            }

            /// <summary>
            /// Convert class to RecordManager RecordSiteInfo struct
            /// </summary>
            /// <returns></returns>
            public VMS.RecordManager.RecordSiteInfo ToRecordSiteInfo()
            {
                // This overload passes no channel index and no selection, only the template id,
                // the stream type and the SiteInfo.
                return new RecordManager.RecordSiteInfo(TemplateEntry,
                        RecordType, __siteInfo);
            }

            #region INotifyPropertyChanged Members

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion
        }

        /// <summary>
        /// One storage location per allowed drive. ResetDrives keeps this list in the same order as
        /// the drives, and SaveConfig clears and disables entries whose path is not rooted.
        /// </summary>
        public class Path
        {
            public bool IsEnable { get; set; }
            public string DirectoryPath { get; set; }

            public Path()
            {
                IsEnable = false;
                DirectoryPath = null;
            }
        }

        public class SpaceLimit
        {
            public bool IsEnable { get; set; }
            public CMSSDK.DiskLimitOption Option { get; set; }
            public int PercentageLimit { get; set; }
            public int SizeLimit { get; set; }

            /// <summary>
            /// Gives the figure for the current Option. Any option other than Percentage or Size
            /// reads as -1, and a value set under such an option is ignored.
            /// </summary>
            internal int Limit
            {
                get
                {
                    if (Option == CMSSDK.DiskLimitOption.Percentage)
                    {
                        return PercentageLimit;
                    }
                    else if (Option == CMSSDK.DiskLimitOption.Size)
                    {
                        return SizeLimit;
                    }
                    return -1;
                }
                set
                {
                    if (Option == CMSSDK.DiskLimitOption.Percentage)
                    {
                        PercentageLimit = value;
                    }
                    else if (Option == CMSSDK.DiskLimitOption.Size)
                    {
                        SizeLimit = value;
                    }
                }
            }

            /// <summary>
            /// The defaults are limiting on, by size, with SizeLimit 5 * 1024 = 5120 and
            /// PercentageLimit 2 kept for when the option is switched.
            /// </summary>
            public SpaceLimit()
            {
                IsEnable = true;
                Option = CMSSDK.DiskLimitOption.Size;
                PercentageLimit = 2;
                SizeLimit = 5 * 1024;
            }
        }

        public class EventDuration
        {
            public bool IsEnable { get; set; }
            public int Length { get; set; }

            /// <summary>
            /// Enabled by default with a Length of 15. Both the pre-event and the post-event
            /// settings start from this.
            /// </summary>
            public EventDuration()
            {
                IsEnable = true;
                Length = 15;
            }
        }

        public class DataLifeTime
        {
            public int NumDays { get; set; }
            public bool IsEnable { get; set; }

            /// <summary>
            /// Enabled with NumDays set to 0 unless the file says otherwise.
            /// </summary>
            public DataLifeTime()
            {
                IsEnable = true;
                NumDays = 0;
            }
        }

        //模板的集合
        private BindingList<Template> _templates;
        public BindingList<Template> Templates
        {
            get
            {
                return _templates;
            }
            // The setter makes sure the list raises change events and has exactly one renaming
            // handler, by removing the handler before adding it.
            set
            {
                _templates = value;
                _templates.RaiseListChangedEvents = true;
                _templates.ListChanged -= Templates_ListChanged;
                _templates.ListChanged += Templates_ListChanged;
            }
        }

        /// <summary>
        /// 當Template List更動時，判斷是否有名稱的重複，若有則會自動加上(n)
        /// </summary>
        /// <param name="sender">侍判斷的List</param>
        /// <param name="e">發生的事件</param>
        void Templates_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only additions and item changes are handled. If the affected template's name is
            // empty or used by another template, " (n)" is appended, with n being the smallest
            // value from 2 up that gives an unused name. Only the added or changed template is
            // renamed, never the older one. For example, adding a second "Default" gives "Default
            // (2)", and a third gives "Default (3)".
            BindingList<Template> bl = sender as BindingList<Template>;
            if (bl == null)
            {
                return;
            }
            if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemChanged)
            {
                Template template = bl[e.NewIndex];
                if (template != null)
                {
                    // Templates is counted rather than bl. The count includes the template itself,
                    // so more than 1 means another template has the same name.
                    if (Templates.Count(t => t.TemplateName.Equals(template.TemplateName)) > 1 || string.IsNullOrEmpty(template.TemplateName))
                    {
                        int i = 2;
                        string text;
                        while (true)
                        {
                            text = template.TemplateName + " (" + i + ")";
                            if (Templates.Count(t => t.TemplateName.Equals(text)) == 0)
                            {
                                // Renaming raises ItemChanged again. The new name is unique, so
                                // that second pass leaves it alone.
                                template.TemplateName = text;
                                break;
                            }
                            ++i;
                        }
                    }
                }
            }
        }

        //需要錄影的Site集合
        private BindingList<Site> _sites;
        public BindingList<Site> Sites
        {
            get
            {
                return _sites;
            }
            // The handler is attached to SiteManager's live site list, not to this BindingList.
            // Removing it first leaves a single subscription.
            set
            {
                _sites = value;
                SiteManager.UnRegisterEventToSiteList(Sites_ListChanged);
                SiteManager.RegisterEventToSiteList(Sites_ListChanged);
            }
        }

        private List<Path> _paths = new List<Path>();
        public List<Path> Paths
        {
            get
            {
                return _paths;
            }
            set
            {
                _paths = value;
            }
        }

        /// <summary>
        /// 當有連線時取得連線資訊，若盤內已存下一次所設定的
        /// 範圍，則將其模板與資訊設定之再存下
        /// </summary>
        /// <param name="obj">siteList</param>
        /// <param name="e">The change event's triggering parameters</param>
        private void Sites_ListChanged(object obj, NotifyCollectionChangedEventArgs e)
        {
            // Each device added to the live list becomes entries that use the first template. A
            // recorder (DVR, NVR or VSS) gets one entry per value in sSelectedListNVR:
            // ChannelIndex is the position and RealChannelIndex is the value. Any other type gets
            // a single entry at index 0. IP cameras record the sub stream and every other type
            // records the main stream. New entries start unselected on a VMS and selected
            // otherwise.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // This depends on LoadConfig having left at least one template. With an empty list
                // this would be null and the TemplateId read below would throw.
                Template tempTemplate = Templates.FirstOrDefault();
                foreach (SiteInfo site in e.NewItems)
                {
                    //Cam Stream main or sub.
                    StreamType streamType = StreamType.Sub;
                    bool isIPCam = true;

                    if (site.eType != CMSSDK.DeviceType.IPcam)
                    {
                        streamType = StreamType.Main;
                        isIPCam = false;
                    }

                    //主機則預設不勾選
                    if (site.eType == CMSSDK.DeviceType.DVR ||
                        site.eType == CMSSDK.DeviceType.NVR ||
                        site.eType == CMSSDK.DeviceType.VSS)
                    {
                        for (int index = 0; index < site.sSelectedListNVR.Count; index++)
                        {
                            Site addSite = new Site() { _siteInfo = site,
                                                        SiteUID = site.UID,
                                                        RecordType = streamType,
                                                        RealChannelIndex = site.sSelectedListNVR[index],
                                                        ChannelIndex = index,
                                                        ChannelName = "Ch" + site.sSelectedListNVR[index],
                                                        TemplateEntry = tempTemplate.TemplateId,
                                                        TemplateName = tempTemplate.TemplateName,
                                                        IsIPCam = isIPCam };

                            //set default flag
                            if (IsVMS)
                            {
                                addSite.IsSelected = false;
                            }
                            else
                            {
                                addSite.IsSelected = true;
                            }

                            lock (RecordConnfigLock)
                            {
                                Sites.Add(addSite);
                            }
                        }
                    }
                    else
                    {
                        Site addSite = new Site() { _siteInfo = site,
                                                    SiteUID = site.UID,
                                                    RecordType = streamType,
                                                    RealChannelIndex = 0,
                                                    ChannelIndex = 0,
                                                    ChannelName = "N/A",
                                                    TemplateEntry = tempTemplate.TemplateId,
                                                    TemplateName = tempTemplate.TemplateName,
                                                    IsIPCam = isIPCam };

                        //set default flag
                        if (IsVMS)
                        {
                            addSite.IsSelected = false;
                        }
                        else
                        {
                            addSite.IsSelected = true;
                        }

                        lock (RecordConnfigLock)
                        {
                            Sites.Add(addSite);
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset of the live list drops every entry and sets the selected-channel count
                // to zero.
                lock (RecordConnfigLock)
                {
                    Sites.Clear();
                }
                NowRecordChannelNumber = 0;
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Entries are indexed by "UID_ChannelIndex", the same keys LoadConfig uses.
                // ToDictionary throws if two entries share a key, and the lookups below throw
                // KeyNotFoundException if a removed device has no matching entry.
                var siteNameMapping = Sites.ToDictionary(s => s.SiteUID + "_" + s.ChannelIndex);

                foreach (SiteInfo _oldSite in e.OldItems)
                {
                    // Every type but a recorder has its one site under UID_0, as added above.
                    if (_oldSite.eType != CMSSDK.DeviceType.DVR &&
                        _oldSite.eType != CMSSDK.DeviceType.NVR &&
                        _oldSite.eType != CMSSDK.DeviceType.VSS)
                    {
                        // The selected count goes down before an entry is removed, so
                        // NowRecordChannelNumber keeps matching the selected entries that remain.
                        if (siteNameMapping[_oldSite.UID + "_0"].IsSelected == true)
                        {
                            NowRecordChannelNumber -= 1;
                        }

                        lock (RecordConnfigLock)
                        {
                            Sites.Remove(siteNameMapping[_oldSite.UID + "_0"]);
                        }
                    }
                    else if (_oldSite.eType == CMSSDK.DeviceType.DVR ||
                             _oldSite.eType == CMSSDK.DeviceType.NVR ||
                             _oldSite.eType == CMSSDK.DeviceType.VSS)
                    {
                        // The keys run from UID_0 to UID_(n-1), where n is the device's
                        // sSelectedListNVR count at the time it is removed.
                        for (int index = 0; index < _oldSite.sSelectedListNVR.Count; index++)
                        {
                            if (siteNameMapping[_oldSite.UID + "_" + index].IsSelected == true)
                            {
                                NowRecordChannelNumber -= 1;
                            }

                            lock (RecordConnfigLock)
                            {
                                Sites.Remove(siteNameMapping[_oldSite.UID + "_" + index]);
                            }
                        }
                    }
                }
            }
            // Saves after every action, including ones this method does not handle, such as Move
            // or Replace.
            SaveConfig();
        }

        /// <summary>
        /// -1 until something assigns it. LoadConfig treats a value still at -1 after LoadJson as
        /// the sign to refresh each matched entry's RealChannelIndex and ChannelName from the live
        /// device.
        /// </summary>
        private int _nowRecordChannelNumber = -1;
        /// <summary>
        /// 正在錄影中的Channel數 包含IPcam與NVR/DVR
        /// </summary>
        public int NowRecordChannelNumber
        {
            get
            {
                return _nowRecordChannelNumber;
            }
            set
            {
                _nowRecordChannelNumber = value;
            }
        }

        private SpaceLimit _circularSpaceLimit = new SpaceLimit();
        public SpaceLimit CircularSpaceLimit
        {
            get
            {
                return _circularSpaceLimit;
            }
            set
            {
                _circularSpaceLimit = value;
            }
        }

        private EventDuration _preEventDuration = new EventDuration();
        public EventDuration PreEventDuration
        {
            get
            {
                return _preEventDuration;
            }
            set
            {
                _preEventDuration = value;
            }
        }

        private EventDuration _postEventDuration = new EventDuration();
        public EventDuration PostEventDuration
        {
            get
            {
                return _postEventDuration;
            }
            set
            {
                _postEventDuration = value;
            }
        }

        private DataLifeTime _dataLifeTimeData = new DataLifeTime();
        public DataLifeTime DataLifeTimeData
        {
            get
            {
                return _dataLifeTimeData;
            }
            set
            {
                _dataLifeTimeData = value;
            }
        }

        private bool _showAllSnapshot = true;
        public bool ShowAllSnapshot
        {
            get
            {
                return _showAllSnapshot;
            }
            set
            {
                _showAllSnapshot = value;
            }
        }

        /// <summary>
        /// 回復最初執行VMS時抓取目前設置值
        /// 若要回復原set值 可直接執行constructor
        /// </summary>
        public override void LoadConfig()
        {
            // LoadJson fills the properties from Record.json through the base class. Everything
            // below repairs or completes what was read.
            LoadJson();

            if (Templates == null)
            {
                Templates = new BindingList<Template>();
            }

            if (Templates.Count == 0)
            {
                // Sites_ListChanged and the TemplateName fallbacks below read the first template,
                // so at least one must always exist.
                Templates.Add(new Template());
            }

            if (Sites == null)
            {
                Sites = new BindingList<Site>();
            }

            //for IPCAM (1 site -> uid_0)
            bool IsNeedCheckRecordOn = false;
            if (NowRecordChannelNumber == -1)
            {
                IsNeedCheckRecordOn = true;
            }

            CMSSDK.DYNA_NVR_TYPE DNT = CMSSDK.DYNA_NVR_TYPE.DYNA_NVR_TYPE_UNKNOWN;

            DNT = ChromeTab.ChromeTabControl.get_dyna_nvr_type();

            // The five NVR types listed here (UNKNOWN, H100, H108, H200 and H216) mark this as a
            // VMS. Any other type leaves IsVMS as it was, false unless set before, and then every
            // channel is selected.
            switch(DNT)
            {
                case CMSSDK.DYNA_NVR_TYPE.DYNA_NVR_TYPE_UNKNOWN:
                case CMSSDK.DYNA_NVR_TYPE.DYNA_NVR_TYPE_H100:
                case CMSSDK.DYNA_NVR_TYPE.DYNA_NVR_TYPE_H108:
                case CMSSDK.DYNA_NVR_TYPE.DYNA_NVR_TYPE_H200:
                case CMSSDK.DYNA_NVR_TYPE.DYNA_NVR_TYPE_H216:
                    IsVMS = true;
                    break;
            }

            

            // The count is rebuilt from zero while the selected entries are walked below.
            NowRecordChannelNumber = 0;

            // Index of the entries read from the file. Entries created in this pass are not added
            // to it, so the UID_0 lookups below find only channels that were stored before.
            var siteNameMapping = Sites.ToDictionary(s => s.SiteUID + "_" + s.ChannelIndex);

            // Each device in the live list is matched to its stored entries, which get the current
            // SiteInfo attached. Devices with no stored entry get new ones.
            foreach (SiteInfo site in SiteManager.GetSiteList())
            {
                if (site.eType == CMSSDK.DeviceType.DVR ||
                    site.eType == CMSSDK.DeviceType.NVR ||
                    site.eType == CMSSDK.DeviceType.VSS)
                {
                    for (int index = 0; index < site.sSelectedListNVR.Count; index++)
                    {
                        if (siteNameMapping.ContainsKey(site.UID + "_" + index))
                        {
                            siteNameMapping[site.UID + "_" + index]._siteInfo = site;

                            //IPCAM and NVR not same
                            if (IsNeedCheckRecordOn == true)
                            {
                                siteNameMapping[site.UID + "_" + index].RealChannelIndex = site.sSelectedListNVR[index];
                                siteNameMapping[site.UID + "_" + index].ChannelName = site.ChannelList[index].CameraModelName;
                            }

                            // Without VMS every stored channel is forced to selected. With VMS,
                            // selected channels are counted in site-list order, and any past
                            // MaxRecordNumber are deselected. For example, with a cap of 4 and 6
                            // selected, the first 4 stay selected and the last 2 are cleared.
                            if (IsVMS == false)
                            {
                                siteNameMapping[site.UID + "_" + index].IsSelected = true;
                            }

                            if (IsVMS == true)
                            {
                                if (siteNameMapping[site.UID + "_" + index].IsSelected == true)
                                {
                                    if (NowRecordChannelNumber < MaxRecordNumber)
                                    {
                                        NowRecordChannelNumber += 1;
                                    }
                                    else
                                    {
                                        siteNameMapping[site.UID + "_" + index].IsSelected = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //First load track up to here
                            StreamType streamType = StreamType.Main;

                            // A new recorder channel records the main stream and is named after
                            // the CameraModelName of the channel at the same position in
                            // ChannelList.
                            bool isIPCam = false;

                            Site addSite = new Site() { _siteInfo = site,
                                                        SiteUID = site.UID,
                                                        RecordType = streamType,
                                                        RealChannelIndex = site.sSelectedListNVR[index],
                                                        ChannelIndex = index,
                                                        ChannelName = site.ChannelList[index].CameraModelName,
                                                        IsIPCam = isIPCam};

                            // A new channel on a recorder that already had channel 0 stored takes
                            // channel 0's template. Otherwise it gets the first template.
                            if (!siteNameMapping.ContainsKey(site.UID + "_0"))
                            {
                                addSite.TemplateName = Templates.FirstOrDefault().TemplateName;
                            }
                            else
                            {
                                addSite.TemplateName = siteNameMapping[site.UID + "_0"].TemplateName;
                            }

                            //_P3_P16_VMS or NVR 16/9/7
                            if (IsVMS == false)
                            {
                                addSite.IsSelected = true;
                            }
                            else
                            {
                                // New channels start unselected on a VMS, so they do not count
                                // toward the cap.
                                addSite.IsSelected = false;
                            }

                            Sites.Add(addSite);
                        }
                    }
                }
                else
                {
                    // A device that is not a recorder has its single entry under UID_0, and the
                    // selection and cap rules are the same as for recorder channels.
                    if (siteNameMapping.ContainsKey(site.UID + "_" + "0"))
                    {
                        siteNameMapping[site.UID + "_0"]._siteInfo = site;

                        //IPCam only have one stream
                        if (IsNeedCheckRecordOn == true)
                        {
                            siteNameMapping[site.UID + "_0"].RealChannelIndex = 0;
                            siteNameMapping[site.UID + "_0"].ChannelName = "N/A";
                        }

                        if (IsVMS == false)
                        {
                            siteNameMapping[site.UID + "_0"].IsSelected = true;
                        }

                        if (IsVMS == true)
                        {
                            if (siteNameMapping[site.UID + "_0"].IsSelected == true)
                            {
                                if (NowRecordChannelNumber < MaxRecordNumber)
                                {
                                    NowRecordChannelNumber += 1;
                                }
                                else
                                {
                                    siteNameMapping[site.UID + "_0"].IsSelected = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // SUB Stream
                        StreamType streamType = StreamType.Sub;
                        //Check Camera exist
                        bool isIPCam = true;
                        if (site.eType != CMSSDK.DeviceType.IPcam)
                        {
                            streamType = StreamType.Main;
                            isIPCam = false;
                        }

                        Site addSite = new Site() { _siteInfo = site,
                                                    SiteUID = site.UID,
                                                    RecordType = streamType,
                                                    RealChannelIndex = 0,
                                                    ChannelIndex = 0,
                                                    ChannelName = "N/A",
                                                    TemplateName = Templates.FirstOrDefault().TemplateName,
                                                    IsIPCam = isIPCam};

                        //IPCAM only have one stream
                        if (IsVMS == false)
                        {
                            addSite.IsSelected = true;
                        }
                        else
                        {
                            addSite.IsSelected = false;
                        }
                        Sites.Add(addSite);
                    }
                }
            }

            // Clear off non-existing sites
            foreach (Site site in siteNameMapping.Values)
            {
                if (site._siteInfo == null)
                {
                    Sites.Remove(site);
                }
            }

            // Ids change on every run, so each entry's TemplateEntry is resolved again from its
            // stored name. If a name matches no template, FirstOrDefault returns null and this
            // line throws.
            foreach (Site site in Sites)
            {
                site.TemplateEntry = Templates.FirstOrDefault(t => t.TemplateName.Equals(site.TemplateName)).TemplateId;
            }

            ResetDrives();

            // Settings missing from the file come back as null and are replaced with their
            // defaults before RecordManager is told about the new parameters.
            if (CircularSpaceLimit == null)
            {
                CircularSpaceLimit = new SpaceLimit();
            }

            if (PreEventDuration == null)
            {
                PreEventDuration = new EventDuration();
            }

            if (PostEventDuration == null)
            {
                PostEventDuration = new EventDuration();
            }

            if (DataLifeTimeData == null)
            {
                DataLifeTimeData = new DataLifeTime();
            }

            // inform recordmanager
            RecordManager.Instance.PushRecordTask(RecordManager.WorkingType.SetParam);
        }

        /// <summary>
        /// 更改設定檔時則要立刻寫入Json
        /// </summary>
        public override void SaveConfig()
        {
            // Every template is pruned first, so no empty or stale key reaches the file.
            foreach (Template findSync in Templates)
            {
                findSync.SortTemplate();
            }

            foreach (Site temp in Sites)
            {
                // The display name is set from the id. Every TemplateEntry must match an existing
                // template's id, otherwise FirstOrDefault gives null and this throws.
                temp.TemplateName = Templates.FirstOrDefault(t => t.TemplateId.Equals(temp.TemplateEntry)).TemplateName;
            }

            //移除不存在的目錄
            foreach (Path path in Paths)
            {
                // A null, empty or relative path is not rooted, so it is cleared to an empty
                // string and disabled.
                if (!System.IO.Path.IsPathRooted(path.DirectoryPath))
                {
                    path.DirectoryPath = string.Empty;
                    path.IsEnable = false;
                }
            }

            //_isSaveJson進行忽略Json某些欄位動作，存檔完後移除
            foreach (Site temp in Sites)
            {
                // While this flag is set, SnapshotImageSource returns null, which keeps the image
                // out of the file.
                temp._isSaveJson = true;
            }

            // RecordManager is told only when SaveJson reports success.
            if (SaveJson())
            {
                // inform recordmanager
                RecordManager.Instance.PushRecordTask(RecordManager.WorkingType.SetParam);
            }

            // The flag is cleared whether or not the save succeeded.
            foreach (Site temp in Sites)
            {
                temp._isSaveJson = false;
            }
        }

        /// <summary>
        /// Follows WMI associations from the logical disk to its partitions, and from each
        /// partition to its disk drive. It returns that drive's DeviceID, or an empty string if
        /// nothing is found.
        /// </summary>
        public string PhysicalDiskId(string logicalDisk)
        {
            // For example, "C:\" becomes "C:". Single quotes are escaped so the name is safe
            // inside the quoted WQL string.
            string disk_name = logicalDisk.Replace("\\", "").Replace("'", "\\'");
            string physical_disk_id = "";
            string wmi_query = "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + disk_name + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
            ManagementObjectSearcher search = new ManagementObjectSearcher(wmi_query);
            ManagementObjectCollection collection = search.Get();
            foreach (ManagementBaseObject obj in collection)
            {
                wmi_query =  "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + obj["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                search = new ManagementObjectSearcher(wmi_query);
                ManagementObjectCollection collec = search.Get();
                foreach (ManagementBaseObject ob in collec)
                {
                    // If the volume spans more than one partition or drive, the last DeviceID seen
                    // is the one returned.
                    physical_disk_id = ob["DeviceID"].ToString();
                }
            }
            return physical_disk_id;
        }

        /// <summary>
        /// 重新解析並設定本地端的硬體可用空間
        /// </summary>
        public void ResetDrives()
        {
            // Allowed drives are collected in the order DriveInfo.GetDrives lists them, and each
            // is named like "C:\".
            List<string> foundDrives = new List<string>();

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (IsDriveAllowed(drive))
                {
                    foundDrives.Add(drive.Name);
                }
            }

            // Makes Paths[i] sit on found drive i. If the stored path's root differs and that root
            // is not an allowed drive, the stored path is replaced. Otherwise a new path is
            // inserted ahead of it. For example, with Paths [D:\x] and drives [C:\, D:\], index 0
            // inserts C:\, giving [C:\, D:\x], and index 1 then matches D:\x and keeps it.
            int index = 0;
            foreach (string found in foundDrives)
            {
                if (Paths.Count > index)
                {
                    string pathPath = Paths[index].DirectoryPath;
                    string pathRoot = null;

                    if (System.IO.Path.IsPathRooted(pathPath))
                    {
                        pathRoot = System.IO.Path.GetPathRoot(pathPath);
                    }

                    // An unrooted path leaves pathRoot null. It then matches no drive and is not
                    // found in the list, so it is removed and replaced.
                    if (!found.Equals(pathRoot))
                    {
                        if (!foundDrives.Contains(pathRoot))
                        {
                            Paths.RemoveAt(index);
                        }

                        // A new path is disabled and points at the drive root.
                        Paths.Insert(index, new Path() { DirectoryPath = found });
                    }
                }
                else
                {
                    Paths.Add(new Path() { DirectoryPath = found });
                }

                ++index;
            }

            // Paths left past the last found drive belong to drives that are gone or no longer
            // allowed, so they are trimmed.
            while (Paths.Count > index)
            {
                Paths.RemoveAt(index);
            }

            if (Paths.Count != 0)
            {
                // If nothing is enabled, the path on the drive holding MainWindow.sRecordFolder is
                // replaced by one that points at sRecordFolder and is enabled. If that drive is
                // not allowed, nothing is enabled.
                if (Paths.TrueForAll(path => !path.IsEnable))
                {
                    //Fix default path issue
                    string defaultDrive = System.IO.Path.GetPathRoot(MainWindow.sRecordFolder);
                    int defaultIndex = Paths.FindIndex(path => defaultDrive.Equals(System.IO.Path.GetPathRoot(path.DirectoryPath)));

                    if (defaultIndex >= 0 && Paths.Count > defaultIndex)
                    {
                        Paths[defaultIndex] = new Path()
                        {
                            IsEnable = true,
                            DirectoryPath = MainWindow.sRecordFolder
                        };
                    }
                }
            }
        }

        /// <summary>
        /// 判斷Drive是否符合存檔需求
        /// </summary>
        /// <param name="d">DriveInfo</param>
        /// <returns></returns>
        public static bool IsDriveAllowed(System.IO.DriveInfo d)
        {
            //尋找的概念不存A與B磁碟機
            if (d.Name.Equals("A:\\") || d.Name.Equals("B:\\"))
            {
                // Floppy letters are rejected by name before any property that needs the drive to
                // be ready is read. Below, IsReady comes before TotalSize in the && chain, so
                // TotalSize, which throws on a drive that is not ready, is read only for ready
                // fixed drives.
                return false;
            }
            //假設為固定的硬碟
            //而且狀態必須為Ready
            //總空間要大於100G以上
            return d.DriveType.HasFlag(DriveType.Fixed) && d.IsReady && DiskLimit < d.TotalSize;
        }

        /// <summary>
        /// Only changes the cap that the next LoadConfig enforces. Channels that are already
        /// selected are not recounted or deselected here.
        /// </summary>
        public void SetMaxRecordNumber(int maxRecordNumber)
        {
            MaxRecordNumber = maxRecordNumber;
        }
    }
}
