namespace VMS.TabItems.Playback {
    #region
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;

    #endregion

    public partial class BookmarkWindow {
        #region Fields

        private static BookmarkWindow instance;
        private bool bClickBookmarkEditBtn = false;
        private bool bIsEvent;
        private string strChannel;
        private PbMode pbMode;

        private List<BookmarkItem> listBookmarks = new List<BookmarkItem>();
        private BookmarkItem curItem;
        private DateTime replayDate;
        private int bkIndex;
        private bool bPlayValid;
        private int remoteSiteUid;
        private RemoteEventItem eventItem;
        private bool bStartPlaying;

        private readonly BindingList<BookmarkConfig.BookmarkConfigJson.Bookmark> _bookmarks =
            BookmarkConfig.Instance.Bookmarks;

        public List<int> listUid;
        private IntPtr stEventArgs = IntPtr.Zero;

        #endregion

        #region Constructor

        public BookmarkWindow() {
            this.InitializeComponent();
            instance = this;
            this.BookmarkListView.ItemsSource = this._bookmarks;
            this.BookmarkListView.AddHandler(
                Thumb.DragDeltaEvent,
                new DragDeltaEventHandler(this.ListView_DragDelta),
                true);
            this.Unloaded += this.Bookmark_Unloaded;
        }

        #endregion

        #region Properties

        public static BookmarkWindow Instance {
            get {
                return instance ?? (instance = new BookmarkWindow());
            }
        }

        public BookmarkItem CurItem {
            get {
                return this.curItem;
            }
            set {
                this.curItem = value;
            }
        }

        #endregion

        #region Event handling

        private void Bookmark_Unloaded(object sender, RoutedEventArgs e) {
            BookmarkConfig.Instance.SaveConfig();
        }

        private GridViewColumnHeader curSortCol;
        private SortAdorner curAdorner;

        private void BookmarkSortClick(object sender, RoutedEventArgs e) {
            var headerClicked = sender as GridViewColumnHeader;
            var field = headerClicked.Tag as string;

            if (curSortCol != null) {
                AdornerLayer.GetAdornerLayer(curSortCol).Remove(curAdorner);
                BookmarkListView.Items.SortDescriptions.Clear();
            }

            var newDir = ListSortDirection.Ascending;
            if (curSortCol == headerClicked &&
                curAdorner.Direction == newDir) {
                newDir = ListSortDirection.Descending;
            }

            curSortCol = headerClicked;
            curAdorner = new SortAdorner(curSortCol, newDir);
            AdornerLayer.GetAdornerLayer(curSortCol).Add(curAdorner);
            BookmarkListView.Items.SortDescriptions.Add(new SortDescription(field, newDir));
        }


        private void SortBookmarkListByColumn(string field, ListSortDirection newDir) {
            for (var i = 0; i < BookmarkListView.Items.Count - 1; i++) {
                for (var j = i; j < BookmarkListView.Items.Count - 1; j++) {
                }
            }
        }

        private void BookmarkListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.BookmarkEditBtn.Visibility == Visibility.Collapsed && !this.bClickBookmarkEditBtn) {
                return;
            }

            var bookmark = (BookmarkConfig.BookmarkConfigJson.Bookmark)this.BookmarkListView.SelectedItem;

            if (bookmark == null) {
                this.SetBookmarkEmptyInfo();
                return;
            }

            this.BookmarkCameraTitle.Text = bookmark.SiteName;
            this.BookmarkDateTime.Value = DateTime.ParseExact(bookmark.Time, "yyyy/MM/dd HH:mm:ss", null);
            this.BookmarkNameText.Text = bookmark.Name;
            this.BookmarkDescriptionText.Text = bookmark.Description;

            this.BookmarkEventChannelNum.Text = bookmark.ChannelNum;
            if (bookmark.ChannelNum.Equals("")) {
                this.BookmarkEventChannelLabel.Visibility = Visibility.Collapsed;
                this.BookmarkEventChannelNum.Visibility = Visibility.Collapsed;
            } else {
                this.BookmarkEventChannelLabel.Visibility = Visibility.Visible;
                this.BookmarkEventChannelNum.Visibility = Visibility.Visible;
            }
        }

        private void BookmarkEditBtn_Click(object sender, RoutedEventArgs e) {
            if (this.BookmarkListView.SelectedItem == null) {
                return;
            }

            this.bClickBookmarkEditBtn = true;
            this.DisableBookmarkEdit();
        }

        private void BookmarkDeleteBtn_Click(object sender, RoutedEventArgs e) {
            var count = this.BookmarkListView.Items.Count;
            var index = this.BookmarkListView.SelectedIndex;
            this._bookmarks.Remove(
                (BookmarkConfig.BookmarkConfigJson.Bookmark)this.BookmarkListView.SelectedItem);

            if (index >= count - 2) {
                this.BookmarkListView.SelectedIndex = this.BookmarkListView.Items.Count - 1;
            } else {
                this.BookmarkListView.SelectedIndex = index;
            }
        }

        private void BookmarkCancelBtn_Click(object sender, RoutedEventArgs e) {
            this.bkIndex++;
            if (this.listBookmarks != null && this.listBookmarks.ElementAtOrDefault(this.bkIndex) != null) {
                this.AddNewBookmark(this.listBookmarks.Skip(this.bkIndex).ToList());
                return;
            }

            if (this.BookmarkListView.SelectedItem == null) {
                this.SetBookmarkEmptyInfo();
            }

            this.EnableBookmarkEdit();
            this.listBookmarks.Clear();
        }

        private void BookmarkSaveBtn_Click(object sender, RoutedEventArgs e) {
            if (this.bClickBookmarkEditBtn) {
                var bookmark = (BookmarkConfig.BookmarkConfigJson.Bookmark)this.BookmarkListView.SelectedItem;
                bookmark.Name = this.BookmarkNameText.Text;
                bookmark.Description = this.BookmarkDescriptionText.Text;

                var view = CollectionViewSource.GetDefaultView(this.BookmarkListView.ItemsSource);
                view.Refresh();
            } else {
                var newBookmark = new BookmarkConfig.BookmarkConfigJson.Bookmark(
                    this.BookmarkCameraTitle.Text,
                    this.BookmarkDateTime.Value.Value,
                    this.BookmarkNameText.Text,
                    this.BookmarkDescriptionText.Text,
                    this.BookmarkEventChannelNum.Text,
                    this.listBookmarks.ElementAtOrDefault(this.bkIndex));
                this._bookmarks.Add(newBookmark);
                this.BookmarkListView.SelectedItem = newBookmark;

                var eventType = this.bIsEvent ? PbType.Event : PbType.Playback;
                switch (this.pbMode) {
                    case PbMode.RemotePbMode:
                        TabItemPlayback.Instance.PrintOperatorLog(
                            OperatorLog.VIDEO_BK_REMOTE,
                            this.pbMode,
                            eventType,
                            true);
                        break;
                    case PbMode.LocalPbMode:
                        TabItemPlayback.Instance.PrintOperatorLog(
                            OperatorLog.VIDEO_BK_LOCAL,
                            this.pbMode,
                            eventType,
                            true);
                        break;
                    case PbMode.LocalFilePbMode:
                        TabItemPlayback.Instance.PrintOperatorLog(
                            OperatorLog.VIDEO_BK_FILE,
                            this.pbMode,
                            eventType,
                            true);
                        break;
                }
            }

            this.bkIndex++;
            if (this.listBookmarks != null && this.listBookmarks.ElementAtOrDefault(this.bkIndex) != null) {
                this.AddNewBookmark(this.listBookmarks.Skip(this.bkIndex).ToList());
                return;
            }

            this.EnableBookmarkEdit();
            this.listBookmarks.Clear();
        }

        private void Window_Closed(object sender, EventArgs e) {
            this.bPlayValid = false;
            this.BookmarkListView.IsEnabled = true;
            this.bStartPlaying = false;
            RemotePbStackPanel.Instance.IsReplayFromBk = false;
            LocalPbStackPanel.Instance.IsReplayFromBk = false;
            LocalFilePbStackPanel.Instance.IsReplayFromBk = false;

            if (this.stEventArgs != IntPtr.Zero) {
                Marshal.FreeHGlobal(this.stEventArgs);
            }
        }

        #endregion

        /// <summary>
        ///   Try to add new bookmarks
        /// </summary>
        public void AddNewBookmark(List<BookmarkItem> bookmarks) {
            if (bookmarks.Count == 0) {
                this.EnableBookmarkEdit();
                return;
            }

            this.DisableBookmarkEdit();
            this.listBookmarks = bookmarks;
            this.bkIndex = 0;
            this.pbMode = bookmarks[this.bkIndex].Mode;
            switch (this.pbMode) {
                case PbMode.RemotePbMode:
                    this.AddRemotePbBookmark(this.listBookmarks[this.bkIndex]);
                    break;
                case PbMode.LocalPbMode:
                    this.AddLocalPbBookmark(this.listBookmarks[this.bkIndex]);
                    break;
                case PbMode.LocalFilePbMode:
                    this.AddLocalFilePbBookmark(this.listBookmarks[this.bkIndex]);
                    break;
            }
        }

        /// <summary>
        ///   Init bookmark info in UI
        /// </summary>
        private void AddRemotePbBookmark(BookmarkItem bkItem) {
            this.UpdateBkInfoToUI(bkItem);

            string eventDescribe = "NormalPb";
            if (this.bIsEvent) {
                eventDescribe = "Event";
                this.BookmarkEventChannelLabel.Visibility = Visibility.Visible;
                this.BookmarkEventChannelNum.Visibility = Visibility.Visible;
                this.BookmarkEventChannelNum.Text = this.strChannel;
            } else {
                this.BookmarkEventChannelLabel.Visibility = Visibility.Collapsed;
                this.BookmarkEventChannelNum.Visibility = Visibility.Collapsed;
            }

            string deviceType = "Devie TYPE";
            string bkName = string.Format(
                "({0})_{1}_{2}_{3}_{4}",
                deviceType,
                this.pbMode,
                eventDescribe,
                this.BookmarkCameraTitle.Text,
                this.BookmarkDateTime.Value.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            this.BookmarkNameText.Text = bkName;
        }

        private void AddLocalPbBookmark(BookmarkItem bkItem) {
            this.UpdateBkInfoToUI(bkItem);

            string eventDescribe = "NormalPb";
            if (this.bIsEvent) {
                eventDescribe = "Event";
                this.BookmarkEventChannelLabel.Visibility = Visibility.Visible;
                this.BookmarkEventChannelNum.Visibility = Visibility.Visible;
                this.BookmarkEventChannelNum.Text = this.strChannel;
            } else {
                this.BookmarkEventChannelLabel.Visibility = Visibility.Collapsed;
                this.BookmarkEventChannelNum.Visibility = Visibility.Collapsed;
            }

            string deviceType = "Devie TYPE";
            string bkName = string.Format(
                "({0})_{1}_{2}_{3}_{4}",
                deviceType,
                this.pbMode,
                eventDescribe,
                this.BookmarkCameraTitle.Text,
                this.BookmarkDateTime.Value.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            this.BookmarkNameText.Text = bkName;
        }

        private void AddLocalFilePbBookmark(BookmarkItem bkItem) {
            this.UpdateBkInfoToUI(bkItem);
            this.BookmarkEventChannelLabel.Visibility = Visibility.Collapsed;
            this.BookmarkEventChannelNum.Visibility = Visibility.Collapsed;

            string eventDescribe = "NormalPb";
            string deviceType = "Devie TYPE";
            string bkName = string.Format(
                "({0})_{1}_{2}_{3}_{4}",
                deviceType,
                this.pbMode,
                eventDescribe,
                this.BookmarkCameraTitle.Text,
                this.BookmarkDateTime.Value.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            this.BookmarkNameText.Text = bkName;
        }

        private void UpdateBkInfoToUI(BookmarkItem item) {
            this.BookmarkCameraTitle.Text = item.Title;
            this.BookmarkDateTime.Value = item.DateTime;
            this.bIsEvent = item.IsEvent;
            this.strChannel = item.Channel;
            this.pbMode = item.Mode;
            this.BookmarkDescriptionText.Text = "";
        }

        public void EnableBookmarkEdit() {
            this.BookmarkEditBtn.Visibility = Visibility.Visible;
            this.BookmarkDeleteBtn.Visibility = Visibility.Visible;
            this.BookmarkCancelBtn.Visibility = Visibility.Collapsed;
            this.BookmarkSaveBtn.Visibility = Visibility.Collapsed;
            this.BookmarkNameText.IsEnabled = false;
            this.BookmarkDescriptionText.IsEnabled = false;
        }

        public void DisableBookmarkEdit() {
            this.BookmarkEditBtn.Visibility = Visibility.Collapsed;
            this.BookmarkDeleteBtn.Visibility = Visibility.Collapsed;
            this.BookmarkCancelBtn.Visibility = Visibility.Visible;
            this.BookmarkSaveBtn.Visibility = Visibility.Visible;
            this.BookmarkNameText.IsEnabled = true;
            this.BookmarkDescriptionText.IsEnabled = true;
        }

        private void SetBookmarkEmptyInfo() {
            this.BookmarkCameraTitle.Text = "";
            this.BookmarkDateTime.Value = null;
            this.BookmarkNameText.Text = "";
            this.BookmarkDescriptionText.Text = "";
            this.BookmarkEventChannelNum.Text = "";
        }

        #region Bookmark double click event handling and relative functions

        private void BookmarkListView_ItemDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.bPlayValid) {
                return;
            }

            this.bPlayValid = true;
            this.BookmarkListView.IsEnabled = false;

            this.CurItem = ((BookmarkConfig.BookmarkConfigJson.Bookmark)this.BookmarkListView.SelectedItem)
                .Item;
            if (this.CurItem == null || this.CurItem.ItemInfo == null) {
                this.TryReplayFail();
                return;
            }

            switch (this.CurItem.Mode) {
                case PbMode.RemotePbMode:
                    this.TryReplay_RemotePb();
                    break;
                case PbMode.LocalPbMode:
                    this.TryReplay_LocalPb();
                    break;
                case PbMode.LocalFilePbMode:
                    this.TryReplay_LocalFilePb();
                    break;
            }
        }

        #region RemotePb

        private void TryReplay_RemotePb() {
#if DEBUG
            Trace.WriteLine("TryReplay_RemotePb()");
#endif
            RemotePbStackPanel.Instance.IsReplayFromBk = true;
            if (TabItemPlayback.Instance.currentPbMode != PbMode.RemotePbMode) {
                TabItemPlayback.Instance.RemotePbExpander.IsExpanded = true;
            }

            if (!RemotePbStackPanel.Instance.IsStop) {
                // The replay goes on from OnReturnLive once the device is back to live.
                RemotePbStackPanel.Instance.StopPlaying(false, true, false);
                RemotePbStackPanel.Instance.DoReturnLive();
                return;
            }

            this.Replay_RemotePb();
        }

        public void Replay_RemotePb() {
#if DEBUG
            Trace.WriteLine("Replay_RemotePb()");
#endif
            RemotePbExpanderContent remotePbExpanderContent = RemotePbExpanderContent.Instance;
            remotePbExpanderContent.PbFunctionToggleSwitch.IsChecked = true;

            if (!this.CurItem.IsEvent) {
#if DEBUG
                Trace.WriteLine("Normal");
#endif
                remotePbExpanderContent.PbTypeToggleSwitch.IsChecked = true;
                RemoteSiteStatus status = this.CheckIsBkValid_Normal();
                if (status == RemoteSiteStatus.AlreadyLogIn) {
                    this.GetPbInfo_Remote();
                    return;
                }

                if (status != RemoteSiteStatus.NeedToLogIn) {
                    this.TryReplayFail();
                }
            } else {
                remotePbExpanderContent.PbTypeToggleSwitch.IsChecked = false;
                RemoteSiteStatus status = this.CheckIsBkValid_Event();
                if (status == RemoteSiteStatus.AlreadyLogIn) {
#if DEBUG
                    Trace.WriteLine("AlreadyLogIn");
#endif
                    remotePbExpanderContent.SearchByTimeCheckBox.IsChecked = false;
                    remotePbExpanderContent.SearchByChannelCheckBox.IsChecked = false;
                    remotePbExpanderContent.SearchByTypeCheckBox.IsChecked = false;
                    this.GetEventList_Remote();
                    return;
                }

                if (status != RemoteSiteStatus.NeedToLogIn) {
                    this.TryReplayFail();
                }
            }
        }

        private RemoteSiteStatus CheckIsBkValid_Normal() {
            var siteInfo = new SiteInfo();
            try {
                var dict = (Dictionary<string, object>)this.CurItem.ItemInfo;
                siteInfo.eType = (CMSSDK.DeviceType)Enum.Parse(typeof(CMSSDK.DeviceType), (string)dict["eType"]);
                siteInfo.sIP = (string)dict["sIP"];
                siteInfo.nPort = Convert.ToInt32(dict["nPort"]);
                siteInfo.UID = Convert.ToInt32(dict["UID"]);
            } catch {
                try {
                    siteInfo = (SiteInfo)this.CurItem.ItemInfo;
                } catch {
                    return RemoteSiteStatus.InvalidBk;
                }
            }

            return this.CheckSiteConnectStatus(siteInfo);
        }

        private RemoteSiteStatus CheckIsBkValid_Event() {
            this.eventItem = new RemoteEventItem();
            try {
                var dict = (Dictionary<string, object>)this.CurItem.ItemInfo;
                this.eventItem.SerialNo = Convert.ToInt32(dict["SerialNo"]);
                this.eventItem.TriggerTime = Convert.ToInt64(dict["TriggerTime"]);
                this.eventItem.Channel = Convert.ToInt32(dict["Channel"]);
                this.eventItem.PlayIndex = Convert.ToInt32(dict["PlayIndex"]);
                this.eventItem.Type = (EventType)Enum.Parse(typeof(EventType), (string)dict["Type"]);
                this.eventItem.sTriggerTime = (string)dict["sTriggerTime"];
                this.eventItem.eType = (CMSSDK.DeviceType)Enum.Parse(typeof(CMSSDK.DeviceType), (string)dict["eType"]);
                this.eventItem.sIP = (string)dict["sIP"];
                this.eventItem.nPort = Convert.ToInt32(dict["nPort"]);
                this.eventItem.UID = Convert.ToInt32(dict["UID"]);
            } catch {
                try {
                    this.eventItem = (RemoteEventItem)this.CurItem.ItemInfo;
                } catch {
                    return RemoteSiteStatus.InvalidBk;
                }
            }

            var siteInfo = new SiteInfo();
            siteInfo.eType = this.eventItem.eType;
            siteInfo.sIP = this.eventItem.sIP;
            siteInfo.nPort = this.eventItem.nPort;
            siteInfo.UID = this.eventItem.UID;
            return this.CheckSiteConnectStatus(siteInfo);
        }

        private RemoteSiteStatus CheckSiteConnectStatus(SiteInfo siteInfo) {
            var comboBox = RemotePbExpanderContent.Instance.RemoteSiteCombo;
            foreach (SiteComboItem siteItem in comboBox.Items) {
                var targetInfo = siteItem.GetSiteInfo();
                if (targetInfo.UID != siteInfo.UID || targetInfo.eType != siteInfo.eType ||
                    targetInfo.sIP != siteInfo.sIP || targetInfo.nPort != siteInfo.nPort) {
                    continue;
                }

                int itemIndex = comboBox.Items.IndexOf(siteItem);
                this.remoteSiteUid = targetInfo.UID;
                if (itemIndex != comboBox.SelectedIndex) {
                    comboBox.SelectedIndex = itemIndex;
                    return RemoteSiteStatus.NeedToLogIn;
                }

                return targetInfo.IsConnected ? RemoteSiteStatus.AlreadyLogIn : RemoteSiteStatus.InvalidBk;
            }

            return RemoteSiteStatus.InvalidBk;
        }

        private void GetPbInfo_Remote() {
#if DEBUG
            Trace.WriteLine("GetPbInfo_Remote");
#endif
            RemotePbExpanderContent.Instance.GetPbInfo();
        }

        public void OnGetPbInfo(long tStart, long tEnd) {
#if DEBUG
            Trace.WriteLine("OnGetPbInfo");
#endif
            long targetTime = TabItemPlayback.Instance.ConvertToUnixTimestamp(this.CurItem.DateTime);

            if (targetTime > tEnd || targetTime < tStart) {
                this.TryReplayFail();
                return;
            }

            if (!this.curItem.IsEvent) {
                this.GetMonthInfo_Remote();
            } else {
                RemotePbExpanderContent remotePbExpanderContent = RemotePbExpanderContent.Instance;
                remotePbExpanderContent.PbTypeToggleSwitch.IsChecked = false;
                this.GetEventList_Remote();
            }
        }

        private void GetMonthInfo_Remote() {
#if DEBUG
            Trace.WriteLine("GetMonthInfo_Remote");
#endif
            RemotePbExpanderContent remoteExpanderContent = RemotePbExpanderContent.Instance;
            this.replayDate = this.CurItem.DateTime.Date;
            if (DateTime.Compare(this.replayDate, remoteExpanderContent.RemotePbCalendar.DisplayDate) != 0) {
                remoteExpanderContent.RemotePbCalendar.DisplayDate = this.replayDate;
            } else {
                remoteExpanderContent.RemotePbCalendar_DisplayDateChanged(null, null);
            }
        }

        public void OnGetMonthInfo_Remote(string[] highlightDate) {
#if DEBUG
            Trace.WriteLine("OnGetMonthInfo_Remote");
#endif
            if (highlightDate[this.replayDate.Day - 1] == null) {
#if DEBUG
                Trace.WriteLine("marking empty");
#endif
                if (!this.CurItem.IsEvent) {
                    this.TryReplayFail();
                }

                return;
            }

            RemotePbExpanderContent remoteExpanderContent = RemotePbExpanderContent.Instance;
            if (DateTime.Compare(this.replayDate, remoteExpanderContent.RemotePbCalendar.SelectedDate.Value) != 0) {
                remoteExpanderContent.RemotePbCalendar.SelectedDate = this.replayDate;
            } else {
                remoteExpanderContent.RemotePbCalendar_SelectedDatesChanged(null, null);
            }
        }

        public void OnGetDailyInfo_Remote(List<ListTime> LListPbTime) {
#if DEBUG
            Trace.WriteLine("OnGetRemotePbTimes");
#endif
            bool isValid = false;
            int targetTime = (int)this.CurItem.DateTime.TimeOfDay.TotalSeconds;
            for (int i = 0; i < LListPbTime.Count; i++) {
                List<Time> list = LListPbTime[i].GetListTime();
                for (int j = 0; j < list.Count; j++) {
                    if (targetTime >= list[j].GetStartTime() && targetTime <= list[j].GetEndTime()) {
                        isValid = true;
                        break;
                    }
                }

                if (isValid) {
                    break;
                }
            }

            if (isValid) {
                Trace.WriteLine("StartRemotePlayback_Normal()");
                this.StartRemotePlayback_Normal();
                this.bStartPlaying = true;
            } else {
                Trace.WriteLine("TryReplayFail()");
                this.TryReplayFail();
            }
        }

        private void StartRemotePlayback_Normal() {
#if DEBUG
            Trace.WriteLine("StartRemotePlayback_Normal");
#endif
            if (!this.bStartPlaying) {
                RemotePbStackPanel.Instance.InitPlayParam();
                RemotePbStackPanel.Instance.IsStartNormal = true;
                // A bookmark plays forward, as the play button does; the slider follows that flag.
                RemotePbStackPanel.Instance.bBackPlay = false;
                RemotePbStackPanel.Instance.bForwardPlay = true;
                var stPBRemoteStartNormal = new CMSSDK.stStartRemotePB();
                stPBRemoteStartNormal.startTime = TabItemPlayback.Instance.ConvertToUnixTimestamp(this.CurItem.DateTime);
                stPBRemoteStartNormal.endTime = 0;
                int cbCommandDataLen = Marshal.SizeOf(stPBRemoteStartNormal);
                IntPtr pCommandData = Marshal.AllocHGlobal(cbCommandDataLen);
                Marshal.StructureToPtr(stPBRemoteStartNormal, pCommandData, false);
                Trace.WriteLine("SendCommand()");
                try {
                    RemotePbExpanderContent.SendCommand(
                        IntPtr.Zero,
                        18,
                        pCommandData,
                        cbCommandDataLen,
                        this.remoteSiteUid,
                        RemotePbStackPanel.cmdCallback,
                        false);
                } catch (Exception) {
                    Console.WriteLine("RemotePbExpanderContent.SendCommand Exception");
                } finally {
                    Marshal.FreeHGlobal(pCommandData);
                }
            }
        }

        private void GetEventList_Remote() {
#if DEBUG
            Trace.WriteLine("GetEventList_Remote");
#endif
            CMSSDK.GET_EVENT_PAGE page = CMSSDK.GET_EVENT_PAGE.EVENT_START;
            bool isDescOrder = true;
            long startTime = TabItemPlayback.Instance.ConvertToUnixTimestamp(this.CurItem.DateTime);
            long endTime = TabItemPlayback.Instance.ConvertToUnixTimestamp(this.CurItem.DateTime.AddSeconds(1));
            CMSSDK.EVENT_TYPE eventType = (CMSSDK.EVENT_TYPE)RemoteEventItem.ToDeviceEventType(this.eventItem.Type);
            int eventChannel = this.eventItem.Channel - 1;
            RemotePbExpanderContent.Instance.GetEventList(
                page,
                isDescOrder,
                startTime,
                endTime,
                eventType,
                eventChannel);
        }

        public void OnGetEventList_Remote(List<RemoteEventItem> events) {
#if DEBUG
            Trace.WriteLine("OnGetEventList_Remote");
#endif
            bool isValid = false;
            foreach (RemoteEventItem eventItem in events) {
                if (eventItem.TriggerTime == this.eventItem.TriggerTime &&
                    eventItem.Channel == this.eventItem.Channel && eventItem.Type == this.eventItem.Type) {
                    // serialNo is not accurate,replay with whole item
                    this.eventItem = eventItem;
                    isValid = true;
                    break;
                }
            }

            if (isValid) {
                this.StartRemotePlayback_Event();
            } else {
                this.TryReplayFail();
            }
        }

        private void StartRemotePlayback_Event() {
#if DEBUG
            Trace.WriteLine("StartRemotePlayback_Event");
#endif
            RemotePbStackPanel.Instance.InitPlayParam();
            var stPBRemoteStartEvent = new CMSSDK.stEvent();
            stPBRemoteStartEvent.serialNo = this.eventItem.SerialNo;
            stPBRemoteStartEvent.triggerTime = this.eventItem.TriggerTime;
            stPBRemoteStartEvent.channel = this.eventItem.Channel;
            stPBRemoteStartEvent.playIndex = this.eventItem.PlayIndex;
            stPBRemoteStartEvent.type = RemoteEventItem.ToDeviceEventType(this.eventItem.Type);

            int cbCommandDataLen = Marshal.SizeOf(stPBRemoteStartEvent);
            IntPtr pCommandData = Marshal.AllocHGlobal(cbCommandDataLen);
            Marshal.StructureToPtr(stPBRemoteStartEvent, pCommandData, false);

            try {
                RemotePbExpanderContent.SendCommand(
                    IntPtr.Zero,
                    21,
                    pCommandData,
                    cbCommandDataLen,
                    this.remoteSiteUid,
                    RemotePbStackPanel.cmdCallback,
                    false);
            } catch (Exception) {
                Console.WriteLine("RemotePbExpanderContent.SendCommand Exception");
            } finally {
                Marshal.FreeHGlobal(pCommandData);
            }

            // select event playback
            RemotePbStackPanel.Instance.EventListView.SelectedItem = this.eventItem;
            RemotePbStackPanel.Instance.PlayingEventIndex = RemotePbStackPanel.Instance.EventListView.SelectedIndex;
        }

        #endregion

        #region LocalPb

        // begin to replay local pb file
        private void TryReplay_LocalPb() {
            LocalPbStackPanel.Instance.IsReplayFromBk = true;
            if (TabItemPlayback.Instance.currentPbMode != PbMode.LocalPbMode) {
                TabItemPlayback.Instance.LocalPbExpander.IsExpanded = true;
            }

            // Stop already playing first
            if (!LocalPbStackPanel.Instance.IsStop) {
                LocalPbStackPanel.Instance.StopPlaying(false);
                return;
            }

            if (!LocalFilePbStackPanel.Instance.IsPlaying &&
                !LocalFilePbStackPanel.Instance.IsDoStopping) {
                this.Replay_LocalPb();
            }
        }

        public void Replay_LocalPb() {
#if DEBUG
            Trace.WriteLine("Replay_LocalPb");
#endif
            LocalPbExpanderContent localPbExpanderContent = LocalPbExpanderContent.Instance;
            localPbExpanderContent.PbFunctionToggleSwitch.IsChecked = true;

            if (!this.CurItem.IsEvent) {
                localPbExpanderContent.PbTypeToggleSwitch.IsChecked = true;
                this.replayDate = this.CurItem.DateTime.Date;

                if (DateTime.Compare(this.replayDate, localPbExpanderContent.LocalPbCalendar.DisplayDate) != 0) {
                    localPbExpanderContent.LocalPbCalendar.DisplayDate = this.replayDate;
                } else {
                    localPbExpanderContent.LocalPbCalendar_DisplayDateChanged(null, null);
                }
            } else {
                localPbExpanderContent.PbTypeToggleSwitch.IsChecked = false;
                LocalPbStackPanel.Instance.EventListView.Items.Clear();
            }
        }

        public void OnGetMonthInfo_Local(string[] highlightDate) {
            if (highlightDate[this.replayDate.Day - 1] == null) {
                // marked as empty day
                this.TryReplayFail();
                return;
            }

            LocalPbExpanderContent localExpanderContent = LocalPbExpanderContent.Instance;
            if (DateTime.Compare(this.replayDate, localExpanderContent.LocalPbCalendar.SelectedDate.Value) != 0) {
                localExpanderContent.LocalPbCalendar.SelectedDate = this.replayDate;
            } else {
                localExpanderContent.LocalPbCalendar_SelectedDatesChanged(null, null);
            }
        }

        public void OnGetDailyInfo_Local(List<int> listUids) {
            var bkItem = ((BookmarkConfig.BookmarkConfigJson.Bookmark)this.BookmarkListView.SelectedItem)
                .Item;
            int iuid = Convert.ToInt32(bkItem.ItemInfo);
            if (!listUids.Contains(iuid)) {
                this.TryReplayFail();
                return;
            }

            this.StartLocalPlayback_Normal();
        }

        public int LocalSiteUid { get; set; }

        private void StartLocalPlayback_Normal() {
#if DEBUG
            Trace.WriteLine("StartLocalPlayback_Normal");
#endif
            int iCount = 1;
            this.LocalSiteUid = Convert.ToInt32(this.CurItem.ItemInfo);
            LocalPbExpanderContent.Instance.MainPanel.IsEnabled = false;
            LocalPbStackPanel.Instance.MainPanel.IsEnabled = false;

            DateTime targetDate = this.CurItem.DateTime.Date;
            var stPBLocalStartNormal = new CMSSDK.stLocalPlayback();
            stPBLocalStartNormal.iCMSNo = 0;
            stPBLocalStartNormal.iGroupNo = 0;

            long targetTime = TabItemPlayback.Instance.ConvertToUnixTimestamp(this.CurItem.DateTime);
            stPBLocalStartNormal.tPlaybackTime = LocalPbStackPanel.Instance.AdaptTargetTime(targetTime, true);
            // convert date to timestamp
            stPBLocalStartNormal.tStartTime = TabItemPlayback.Instance
                .ConvertToUnixTimestamp(targetDate.AddSeconds(0)); // 其实可以不用加0
            stPBLocalStartNormal.tEndTime = TabItemPlayback.Instance.ConvertToUnixTimestamp(targetDate.AddSeconds(86399));
            LocalPbStackPanel.Instance.PreTargetTime = (int)this.CurItem.DateTime.TimeOfDay.TotalSeconds;

            int cbCommandDataLen = Marshal.SizeOf(stPBLocalStartNormal);
            IntPtr pCommandData = Marshal.AllocHGlobal(cbCommandDataLen);
            Marshal.StructureToPtr(stPBLocalStartNormal, pCommandData, false);

            // find out eXist Sites
            var iCtrlPtr = pCommandData + 12 + 24;
            this.listUid = new List<int>();
            this.listUid.Add(this.LocalSiteUid);
            Marshal.Copy(this.listUid.ToArray(), 0, iCtrlPtr, iCount);
            try {
                LocalPbStackPanel.StartPlayback(
                    IntPtr.Zero,
                    1,
                    pCommandData,
                    cbCommandDataLen,
                    LocalPbStackPanel.startLocalPbDelegate);
            } catch (Exception) {
                Console.WriteLine("LocalPbStackPanel.StartPlayback Exception");
            } finally {
                Marshal.FreeHGlobal(pCommandData);
            }
        }

        public void OnGetEventList_Local(int eventNum) {
#if DEBUG
            Trace.WriteLine("OnGetEventList_Local");
#endif
            if (eventNum == 0) {
                this.TryReplayFail();
                return;
            }

            var eventItem = new LocalEventItem();
            try {
                var dict = (Dictionary<string, object>)this.CurItem.ItemInfo;
                eventItem.Index = Convert.ToInt32(dict["Index"]);
                eventItem.SiteName = (string)dict["SiteName"];
                eventItem.iUid = Convert.ToInt32(dict["iUid"]);
                eventItem.EventType = (EventType)Enum.Parse(typeof(EventType), (string)dict["EventType"], true);
                eventItem.iCH = Convert.ToInt32(dict["iCH"]);
                eventItem.iCMSNo = Convert.ToInt32(dict["iCMSNo"]);
                eventItem.iGroupNo = Convert.ToInt32(dict["iGroupNo"]);
                eventItem.lStartTime = Convert.ToInt64(dict["lStartTime"]);
                eventItem.lEndTime = Convert.ToInt64(dict["lEndTime"]);
                eventItem.sStartTime = (string)dict["sStartTime"];
                eventItem.sEndTime = (string)dict["sEndTime"];
            } catch {
                eventItem = (LocalEventItem)this.CurItem.ItemInfo;
            }

            if (LocalPbStackPanel.Instance.CheckIsItemValid(eventItem)) {
                this.StartLocalPlayback_Event(eventItem);
            } else {
                this.TryReplayFail();
            }
        }

        private void StartLocalPlayback_Event(LocalEventItem item) {
#if DEBUG
            Trace.WriteLine("StartLocalPlayback_Event");
#endif
            LocalPbExpanderContent.Instance.MainPanel.IsEnabled = false;
            LocalPbStackPanel.Instance.MainPanel.IsEnabled = false;

            var stPBLocalStartEvent = new CMSSDK.stLocalEvent();
            stPBLocalStartEvent.sSiteName = Marshal.StringToHGlobalUni(item.SiteName);
            stPBLocalStartEvent.iEventType = (int)item.EventType;
            stPBLocalStartEvent.iCMSNo = item.iCMSNo;
            stPBLocalStartEvent.iGroupNo = item.iGroupNo;
            stPBLocalStartEvent.iCH = item.iCH;
            stPBLocalStartEvent.iUid = item.iUid;
            stPBLocalStartEvent.lStartTime = item.lStartTime;
            stPBLocalStartEvent.lEndTime = item.lEndTime;

            LocalPbStackPanel.Instance.EventStartTime = item.lStartTime;
            LocalPbStackPanel.Instance.PreTargetTime = 0;

            int cbCommandDataLen = Marshal.SizeOf(stPBLocalStartEvent);
            IntPtr pCommandData = Marshal.AllocHGlobal(cbCommandDataLen);
            Marshal.StructureToPtr(stPBLocalStartEvent, pCommandData, false);

            try {
                LocalPbStackPanel.StartPlayback(
                    IntPtr.Zero,
                    2,
                    pCommandData,
                    cbCommandDataLen,
                    LocalPbStackPanel.startLocalPbDelegate);
            } catch (Exception) {
                Console.WriteLine("LocalPbStackPanel.StartPlayback Exception");
            } finally {
                Marshal.FreeHGlobal(pCommandData);
            }
        }

        #endregion

        #region LocalFilePb

        private void TryReplay_LocalFilePb() {
#if DEBUG
            Trace.WriteLine("TryReplay_LocalFilePb");
#endif
            LocalFilePbStackPanel.Instance.IsReplayFromBk = true;
            if (TabItemPlayback.Instance.currentPbMode != PbMode.LocalFilePbMode) {
                TabItemPlayback.Instance.LocalFilePbExpander.IsExpanded = true;
            }

            if (LocalFilePbStackPanel.Instance.IsPlaying) {
                LocalFilePbStackPanel.Instance.StopPlaying(false);
                return;
            }

            if (LocalPbStackPanel.Instance.IsStop &&
                !LocalPbStackPanel.Instance.IsDoStopping) {
                this.Replay_LocalFilePb();
            }
        }

        public void Replay_LocalFilePb() {
#if DEBUG
            Trace.WriteLine("Replay_LocalFilePb");
#endif
            var fileItem = new LocalFilePbListViewItem();
            try {
                var dict = (Dictionary<string, object>)this.CurItem.ItemInfo;
                fileItem.FileName = (string)dict["FileName"];
                fileItem.FullPath = (string)dict["FullPath"];
                fileItem.StartTime = (string)dict["StartTime"];
                fileItem.EndTime = (string)dict["EndTime"];
                fileItem.Channel = (string)dict["Channel"];
            } catch {
                fileItem = (LocalFilePbListViewItem)this.CurItem.ItemInfo;
            }

            if (LocalFilePbStackPanel.Instance.CheckIsItemValid(fileItem)) {
                LocalFilePbExpanderContent.Instance.LocalFilePbToggleSwitchBtn.IsChecked = true;
                this.StartReplayDrvFile(fileItem);
            } else {
                this.TryReplayFail();
            }
        }

        private void StartReplayDrvFile(LocalFilePbListViewItem item) {
#if DEBUG
            Trace.WriteLine("StartReplayDrvFile");
#endif
            LocalFilePbStackPanel localFilePbStackPanel = LocalFilePbStackPanel.Instance;
            localFilePbStackPanel.LocalFilePbListView.IsEnabled = false;
            var stPBLocalStartNormal = new CMSSDK.stPlayDRVFileList();
            stPBLocalStartNormal.nCount = 1;
            var pbLocalDRVFileList = new CMSSDK.stPlayDRVFile[stPBLocalStartNormal.nCount];
            int index = 0;
            var pBLocalDRVFile = new CMSSDK.stPlayDRVFile();
            pBLocalDRVFile.tStartTime = TabItemPlayback.Instance.ConvertStringToUnixTime(
                item.StartTime,
                "yyyy/MM/dd HH:mm:ss");
            pBLocalDRVFile.tEndTime = TabItemPlayback.Instance
                .ConvertStringToUnixTime(item.EndTime, "yyyy/MM/dd HH:mm:ss");
            pBLocalDRVFile.sFileName = item.FullPath;
            pbLocalDRVFileList[index] = pBLocalDRVFile;

            int size = Marshal.SizeOf(typeof(CMSSDK.stPlayDRVFile)) * pbLocalDRVFileList.Length;
            localFilePbStackPanel.PFileList = Marshal.AllocHGlobal(size);
            long arrayOffset = localFilePbStackPanel.PFileList.ToInt64();
            for (int i = 0; i < pbLocalDRVFileList.Length; i++) {
                var ptrToArrayItem = new IntPtr(arrayOffset);
                Marshal.StructureToPtr(pbLocalDRVFileList[i], ptrToArrayItem, false);
                arrayOffset += Marshal.SizeOf(typeof(CMSSDK.stPlayDRVFile));
            }

            stPBLocalStartNormal.pFileList = localFilePbStackPanel.PFileList;

            int cbCommandDataLen = Marshal.SizeOf(stPBLocalStartNormal);
            IntPtr pCommandData = Marshal.AllocHGlobal(cbCommandDataLen);
            Marshal.StructureToPtr(stPBLocalStartNormal, pCommandData, false);

            try {
                LocalPbStackPanel.StartPlayback(
                    IntPtr.Zero,
                    0,
                    pCommandData,
                    cbCommandDataLen,
                    LocalFilePbStackPanel.startLocalFilePbDelegate);
            } catch (Exception) {
                Console.WriteLine("LocalPbStackPanel.StartPlayback Exception");
            } finally {
                Marshal.FreeHGlobal(pCommandData);
            }
        }

        #endregion

        public void TryReplayFail() {
            if (this.CurItem != null) {
                switch (this.CurItem.Mode) {
                    case PbMode.RemotePbMode:
                        RemotePbStackPanel.Instance.IsReplayFromBk = false;
                        // The month search a replay leaves to itself, so the side panel and
                        // calendar come back from loading.
                        RemotePbExpanderContent.Instance.RemotePbCalendar_DisplayDateChanged(null, null);
                        break;
                    case PbMode.LocalPbMode:
                        LocalPbStackPanel.Instance.IsReplayFromBk = false;
                        break;
                    case PbMode.LocalFilePbMode:
                        LocalFilePbStackPanel.Instance.IsReplayFromBk = false;
                        break;
                }
            }

            this.BookmarkDeleteBtn_Click(null, null);
            MessageBox.Show(
                (string)this.FindResource("BookmarkFailAndDeleteStr"),
                (string)this.FindResource("MainAppNameStr"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            this.bPlayValid = false;
            this.BookmarkListView.IsEnabled = true;
            this.bStartPlaying = false;
        }

        #endregion

        /// <summary>
        ///   Limit ListView Thumbs so they cannot be dragged too far to left or right
        /// </summary>
        private void ListView_DragDelta(object sender, DragDeltaEventArgs e) {
            var senderThumb = e.OriginalSource as Thumb;
            var headerClicked = senderThumb.TemplatedParent as GridViewColumnHeader;

            if (headerClicked == null) {
                return;
            }

            int targetWidth = 0;

            switch (headerClicked.Content.ToString()) {
                case "Site":
                    targetWidth = 50;
                    break;
                case "Date/Time":
                    targetWidth = 100;
                    break;
                case "Name":
                    targetWidth = 50;
                    break;
                case "Description":
                    targetWidth = 100;
                    break;
            }

            if (headerClicked.Column.Width < targetWidth) {
                headerClicked.Column.Width = targetWidth;
            }
        }
    }
}
