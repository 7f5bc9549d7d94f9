/*
 * Runs remote playback for a recorder site picked in a site combo. It logs in and sends
 * non-blocking SDK requests for the recorded range, the month calendar, per-channel day timelines,
 * event lists, IP camera storage lists and audio switching. Every reply comes back through one
 * static callback, which invokes onto the UI thread and dispatches on the command type. The
 * handlers share oldSiteItem (the site whose data is loaded), getCalendarType and getDailyType,
 * which decide how a calendar reply is read, and the twelve ListTime lists that feed the timeline
 * drawing. SetPbInstance must run before any handler that touches tabItemPlayback or
 * remotePbStackPanel. Three expanders switch between normal playback, event list and archive modes
 * by setting two toggle switches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using VMS.Buttons;
using System.Windows.Threading;
using VMS.CustomizeUtility;
using Ionic.Zip;
using VMS.CustomizeUtility.DisplayGrid;
using System.Windows.Media.Effects;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// RemotePbExpanderContent.xaml 的交互逻辑
    /// </summary>
    public partial class RemotePbExpanderContent : System.Windows.Controls.UserControl
    {
        #region Init
        /// <summary>
        /// Stores the newly built control in the static field, so Instance and the static SDK
        /// callback reach the control created from XAML rather than building another one. A later
        /// construction replaces the stored control.
        /// </summary>
        public RemotePbExpanderContent()
        {
            InitializeComponent();
            instance = this;
        }
        /// <summary>
        /// Single shared reference used by Instance and by SendCommandCallback; each constructor
        /// call overwrites it.
        /// </summary>
        static RemotePbExpanderContent instance = null;

        /// <summary>
        /// Builds a control only when none has been constructed yet; otherwise returns the last one
        /// constructed.
        /// </summary>
        public static RemotePbExpanderContent Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RemotePbExpanderContent(); 
                }
                return instance;
            }
        }

        /// <summary>
        /// Every call in this control passes bBlocking false and, except ReturnRemotePBAuth,
        /// cmdCallback, so results come later through SendCommandCallback. Argument buffers built
        /// here are released in a finally block as soon as the call returns.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "SendCommand")]
        public static extern int SendCommand(IntPtr param, int cmdType, IntPtr stArgs, int sizeOfArgs, int uid, CMSSDK.SENDCOMMAND_CALLBACK callback, bool bBlocking);

        /// <summary>
        /// Clearing ItemsSource first makes the combo rebind even when the same collection object
        /// is passed again, because assigning an unchanged value to a dependency property raises no
        /// change.
        /// </summary>
        public void InitRemoteSiteCombo(ObservableCollection<SiteComboItem> SiteList)
        {
            RemoteSiteCombo.ItemsSource = null;
            RemoteSiteCombo.ItemsSource = SiteList;
        }

        /// <summary>
        /// Does nothing until a site has been logged in through this control (oldSiteItem set). It
        /// empties the IP camera file list, resets the single-request guard used by GetPbInfo,
        /// marks the selected day as having no playback and stops playback. bChangeSite is passed
        /// on to StopPlaying, so a site switch can be told apart from an ordinary stop.
        /// </summary>
        public void ClearInfoRemotePB(bool bUnLoaded = false, bool bChangeSite = false)
        {
            if (oldSiteItem != null)
            {
                ClearFileItemList();

                // Resetting both the request time and the guard lets the next GetPbInfo send at
                // once. Without this, a range request still pending for the old site would keep
                // GetPbInfo silent for the new one.
                getPbInfoTime = new DateTime();//2014/08/28
                bDoGetPbInfo = false;//2014/08/28

                bCurDateHavePb = false;
                remotePbStackPanel.StopPlaying(false, true,bChangeSite);
                // The pending seek target is dropped only once the stack panel reports that it has
                // really stopped.
                if (remotePbStackPanel.IsStop)
                {
                    remotePbStackPanel.bSetTargetTime = false;
                }
            }
        }
        #endregion Init
        #region RemotePbTile
        /// <summary>
        /// Event list page counter. GetEventList resets it to 0 for an EVENT_START request, and
        /// OnGetEventList moves it up or down by one when the first serial of a returned page
        /// matches the serial the stack panel remembered before paging.
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// Site whose playback data is loaded. Month, day and event requests are sent to its UID
        /// rather than to the combo's current selection, so it must be set (by Login or
        /// RemoteSiteLogin) before those requests can go out.
        /// </summary>
        private SiteComboItem oldSiteItem = null;

        public SiteComboItem OldSiteItem
        {
            get { return oldSiteItem; }
        }

        TabItemPlayback tabItemPlayback = null;
        RemotePbStackPanel remotePbStackPanel = null;
        /// <summary>
        /// One collection is bound to both the stack panel's list view and the display grid's list
        /// view, so clearing or filling it updates both.
        /// </summary>
        private ObservableCollection<IPCamExportListViewItem> fileItemList = new ObservableCollection<IPCamExportListViewItem>();

        public void ClearFileItemList()
        {
            fileItemList.Clear();
        }

        /// <summary>
        /// Connects the site through SiteManager, then records it as the loaded site. In IP camera
        /// mode it is stored on RemoteIPCamExpanderContent instead of here, so oldSiteItem keeps
        /// the last recorder site.
        /// </summary>
        public void Login(SiteComboItem item)
        {
            if (item != null)
            {
                SiteManager.ConnectSite(item.GetSiteInfo());

                if (tabItemPlayback.currentPbMode == PbMode.RemoteIPCamMode)
                {
                    RemoteIPCamExpanderContent.Instance.OldSiteItem = item;
                }
                else
                {
                    oldSiteItem = item;
                }
            }
        }
        #endregion RemotePbTile

        #region Get Remote IPCam Export List
        /// <summary>
        /// Runs only while the playback tab is selected and in IP camera mode. The refresh button's
        /// enabled state doubles as an in-flight flag: it is disabled here and enabled again by the
        /// success or the failure handler, so a second request cannot be sent while one is pending.
        /// </summary>
        public void GetIPCamStorageList()
        {
            if (!tabItemPlayback.IsTabSelected() || tabItemPlayback.currentPbMode != PbMode.RemoteIPCamMode)
                return;

            if (!remotePbStackPanel.IPCamRefreshBtn.IsEnabled)
                return;

            remotePbStackPanel.IPCamRefreshBtn.IsEnabled = false;//2014/08/27

            // Both list views are unbound before the request, so the old file list disappears
            // until the reply refills the shared collection.
            remotePbStackPanel.IPCamExportListView.ItemsSource = null;
            tabItemPlayback.PlaybackDisplayGrid.ListView.IPCamExportListView.ItemsSource = null;

            // In IP camera mode GetSiteUid reads the IP camera expander's combo, not
            // RemoteSiteCombo.
            int sendUID = GetSiteUid();
            try { SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_GET_IPCAM_STORAGE_LIST, IntPtr.Zero, 0, sendUID, cmdCallback, false); }
            catch (System.Exception e) { Console.WriteLine("SendCommand Exception"); }
        }

        /// <summary>
        /// Reads the stIPCamFileList header from the reply, then reads count item structs laid out
        /// back to back from pItemList. With count 3 and S as Marshal.SizeOf of stIPCamFileItem,
        /// the items are read at offsets 0, S and 2*S. Each one is wrapped in a list view item.
        /// </summary>
        public void OnGetIPCamStorageListSuccess(IntPtr pParam, int index, IntPtr retInfo)
        {
            if (retInfo == IntPtr.Zero)
                return;

            RemoteIPCamExpanderContent.Instance.IPCamExportStatus.Text = "Ready to Archive.";

            // The shared collection is emptied before it is refilled, so repeated refreshes do not
            // stack duplicates.
            fileItemList.Clear();

            CMSSDK.stIPCamFileList fileList = (CMSSDK.stIPCamFileList)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stIPCamFileList));

            for (int i = 0; i < fileList.count; i++)
            {
                if (fileList.pItemList + i * Marshal.SizeOf(typeof(CMSSDK.stIPCamFileItem)) == IntPtr.Zero)
                    continue;

                CMSSDK.stIPCamFileItem fileItem = (CMSSDK.stIPCamFileItem)Marshal.PtrToStructure(fileList.pItemList + i * Marshal.SizeOf(typeof(CMSSDK.stIPCamFileItem)), typeof(CMSSDK.stIPCamFileItem));
                fileItemList.Add(new IPCamExportListViewItem(fileItem));
            }

            // Both views are bound to the same filled collection, then the refresh button is
            // released for the next request.
            remotePbStackPanel.IPCamExportListView.ItemsSource = fileItemList;
            tabItemPlayback.PlaybackDisplayGrid.ListView.IPCamExportListView.ItemsSource = fileItemList;

            remotePbStackPanel.IPCamRefreshBtn.IsEnabled = true;//2014/08/27
        }

        /// <summary>
        /// An empty message is what errorCodeToMsg returns for codes it does not name. That case is
        /// shown as "No Data in This Site." on the IP camera expander. In every case the refresh
        /// button is enabled again, which ends the in-flight state set by GetIPCamStorageList.
        /// </summary>
        public void OnGetIPCamStorageListFailed(string errorMsg)//2014/08/28
        {
            if (errorMsg == String.Empty)
            {
                RemoteIPCamExpanderContent.Instance.IPCamExportStatus.Text = "No Data in This Site.";
                errorMsg = "This IPCam site is not have SD card storage.";
            }
            
            remotePbStackPanel.IPCamRefreshBtn.IsEnabled = true;//2014/08/27
        }
        #endregion Get Remote IPCam Export List

        #region Event
        /// <summary>
        /// Maps SDK error codes to user text. BAD_PARAMETER, NOT_ENOUGH_MEMORY and any unlisted
        /// code return the empty string, which OnGetIPCamStorageListFailed reads as "no data".
        /// </summary>
        public static string errorCodeToMsg(int error_no)
        {
            string errorMsg = "";

            switch (error_no)
            {
                case (int)CMSSDK.ERROR_CODE.ERROR_DEVICE_URL_FORMAT_INVALID:
                    errorMsg = "Invalid URL!";
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_CHANNEL_FORMAT_INVALID:
                    errorMsg = "Invalid Channels!";
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_NOT_INITIALIZED:
                    errorMsg = "Have not logined!\nClick \"OK\" to login this site!";
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_ADMIN_CONNECTED:
                    errorMsg = "Another Admin is logined";
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_SITE_NO_EXIST:
                    errorMsg = "No site at the index you input!";
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_SITE_INITIALIZED:
                    errorMsg = "Have logined!";
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_OUT_OF_CONNECTION:
                    errorMsg = "connection full!";
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_BAD_PARAMETER:
                    break;
                case (int)CMSSDK.ERROR_CODE.ERROR_NOT_ENOUGH_MEMORY:
                    break;
            }

            return errorMsg;
        }

        /// <summary>
        /// Handles a new site choice. It resets the event list, status text, channel filter and
        /// channel check boxes, stops playback through ClearInfoRemotePB in site-change form,
        /// switches to normal playback mode, logs in, resets event highlighting and opens the
        /// normal expander.
        /// </summary>
        public void RemoteSiteCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The UID of the site being left is taken before anything is cleared and before the
            // deselect check. This lets EnableAudioStream(…, true) address the old site after
            // oldSiteItem has moved on.
            if (oldSiteItem != null)//2014/09/24
                preSiteUid = oldSiteItem.GetSiteInfo().UID;

            if (RemoteSiteCombo.SelectedIndex == -1)
                return;

            // A loading overlay left over from the previous site is removed before the new site's
            // requests start their own.
            if (bShowingLoadAni)//2015/06/09
                StopCanvasLoading();

            // Reset so that date changes driven by loading the new site are not treated as a user
            // click on the calendar.
            IsChangeDateByMouse = false;

            remotePbStackPanel.CameraTitlePanel.Children.Clear();
            remotePbStackPanel.EventListView.Items.Clear();
            tabItemPlayback.PlaybackDisplayGrid.ListView.RemoteListView.Items.Clear();
            remotePbStackPanel.StatusText.Text = "";
            remotePbStackPanel.iPercentage = 0;
            EventSearchByChannelCombo.Items.Clear();

            ClearInfoRemotePB(false, true);//2014/09/24
            
            ChannelSelectWrapPanel.Children.Clear();//2014/09/22

            SiteComboItem item = (SiteComboItem)RemoteSiteCombo.SelectedItem;

            // The channel count stored here is what the daily parsers read, capped at 32 channels
            // there.
            tabItemPlayback.MaxChannelNum = item.GetSiteInfo().ChannelList.Count;

            ChangeToRemotePbMode();

            RemoteSiteLogin();

            EventHighlight.Instance.ResetVariables(TabItemPlayback.Instance.zoomRatio); 

            RemoteNormal.IsExpanded = true;//2014/09/25
        }

        /// <summary>
        /// Chooses the site from the IP camera combo or from this combo, depending on the mode. It
        /// disables remote playback and shows the loading overlay before checking the connection.
        /// When the site is not yet connected, the method returns with the overlay still shown.
        /// </summary>
        public void RemoteSiteLogin()
        {
            if (tabItemPlayback == null || !tabItemPlayback.IsTabSelected()) return;

            SiteComboItem item = null;

            if (tabItemPlayback.currentPbMode == PbMode.RemoteIPCamMode)
                item = (SiteComboItem)RemoteIPCamExpanderContent.Instance.RemoteSiteCombo.SelectedItem;
            else
                item = (SiteComboItem)RemoteSiteCombo.SelectedItem;

            if (item == null) return;

            SiteInfo siteInfo = item.GetSiteInfo();

            // Remote playback controls stay disabled until the connected branch below calls
            // EnableRemotePb. For IP camera and ONVIF sites that branch is skipped, so these calls
            // do not run for them.
            tabItemPlayback.DisableRemotePb();
            //loading animation
            if (!bShowingLoadAni)
            {
                ShowCanvasLoading();
            }

            if (IsCurrentSiteNeedLogin(siteInfo)) return;

            // IP camera and ONVIF sites never take this path. DVR and NVR sites start from the
            // month calendar; every type asks for the recorded range (archive and filter limits).
            // A bookmark replay asks for its own month once the range is checked (OnGetPbInfo).
            if (siteInfo.IsConnected && siteInfo.bInViewManagement && siteInfo.eType != CMSSDK.DeviceType.IPcam && siteInfo.eType != CMSSDK.DeviceType.ONVIF)
            {
                // From here on, month, day and event requests go to this site's UID.
                oldSiteItem = item;

                if ((siteInfo.eType == CMSSDK.DeviceType.DVR || siteInfo.eType == CMSSDK.DeviceType.NVR) && !remotePbStackPanel.IsReplayFromBk)
                {
                    // Null arguments get past the date check in
                    // RemotePbCalendar_DisplayDateChanged, so the month search for the displayed
                    // month is sent at once.
                    RemotePbCalendar_DisplayDateChanged(null, null);
                }
                // Sends the recorded-range request unless one is already pending (bDoGetPbInfo).
                this.GetPbInfo();

                tabItemPlayback.EnableRemotePb(siteInfo.ChannelList.Count,true);

                remotePbStackPanel.ResetStreamInfoList();
            }
            // Reached only for a connected site, because an unconnected one returned above while
            // the tab was selected. The channel panel is therefore rebuilt for every connected
            // site type.
            tabItemPlayback.InitRemoteChannelSelectWrapPanel();

            // The archive button is offered only for NVR and DVR sites. RemoteNormal_Expanded
            // applies the same rule.
            if (siteInfo.eType == CMSSDK.DeviceType.NVR || siteInfo.eType == CMSSDK.DeviceType.DVR)
                remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Visible;
            else
                remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Single-request guard: the flag stays set until OnGetPbInfo handles a reply for the
        /// selected site or ClearInfoRemotePB resets it, so repeated logins send one range request.
        /// The request time is taken from DigitalClock.
        /// </summary>
        public void GetPbInfo()
        {
            if (!bDoGetPbInfo)
            {
                bDoGetPbInfo = true;
                getPbInfoTime = DigitalClock.Instance.CurTime; 

                try { SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_GET_PB_INFO, IntPtr.Zero, 0, GetSiteUid(), cmdCallback, false); }
                catch (System.Exception e) { Console.WriteLine("SendCommand Exception"); }
            }
        }
        
        /// <summary>
        /// Clock time of the last range request. ClearInfoRemotePB sets it back to the default
        /// DateTime.
        /// </summary>
        private DateTime getPbInfoTime = new DateTime();//2014/08/28
        private void OnGetPbInfo(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            // A reply for a site no longer chosen (a bookmark replay moves the combo on after the
            // expander's login asked) neither sets this site's range nor judges the replay.
            if (index != GetSiteUid())
                return;

            // The guard is cleared before the result check, so a failed reply still allows a new
            // request.
            bDoGetPbInfo = false;

            if (!bResult)
            {
                if (remotePbStackPanel != null && remotePbStackPanel.IsReplayFromBk)
                    BookmarkWindow.Instance.TryReplayFail();

                return;
            }

            if (retInfo == IntPtr.Zero)
                return;

            // The reply's start and end times set the event filter limits through
            // InitEventFilterTime. All three filter boxes are then unchecked; unchecking a box
            // that was checked runs its Unchecked handler, which requests a fresh event list when
            // in event mode.
            CMSSDK.stRetPBTime tmpInfo = (CMSSDK.stRetPBTime)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stRetPBTime));
            tabItemPlayback.InitEventFilterTime(tmpInfo.tStartTime, tmpInfo.tEndTime);
            SearchByTimeCheckBox.IsChecked = false;
            SearchByChannelCheckBox.IsChecked = false;
            SearchByTypeCheckBox.IsChecked = false;

            // The pickers are set from the filter limits after InitEventFilterTime has been given
            // the reply's range. A bookmark replay then receives the same range.
            EventSearchByStartDatePicker.Value = tabItemPlayback.filterMinDateTime_remote;
            EventSearchByEndDatePicker.Value = tabItemPlayback.filterMaxDateTime_remote;
            if (remotePbStackPanel.IsReplayFromBk)
                BookmarkWindow.Instance.OnGetPbInfo(tmpInfo.tStartTime, tmpInfo.tEndTime);
        }

        #region Calendar
        /// <summary>
        /// Day-before marker: the start second of the first recorded slot found in channel order on
        /// the previous day. It is -1 until OnGetPbDailyInfo_Yesterday finds one, and
        /// OnGetPbDailyInfo_Today resets it.
        /// </summary>
        public int interval_Y = -1;
        /// <summary>
        /// Day-after marker: the largest end second, capped at 43200 (noon), of recorded slots that
        /// start before noon on the next day. It is -1 when there are none.
        /// </summary>
        public int interval_T = -1;
        /// <summary>
        /// UIDs of sites that have answered a month calendar search, successful or not.
        /// ReturnRemotePBAuth sends CMD_RETURN_LIVE to each one and then empties the list.
        /// </summary>
        private List<int> needClosedUID = new List<int>();

        /// <summary>
        /// The selected day's lists. Each holds one ListTime per channel in channel order, filled
        /// by OnGetPbDailyInfo_Today. The _Y lists hold the day before and the _T lists the day
        /// after.
        /// </summary>
        public List<ListTime> LListPbTime = new List<ListTime>();  // draw progress bar
        public List<ListTime> LListEventTime_motion = new List<ListTime>();
        public List<ListTime> LListEventTime_alarm = new List<ListTime>();
        public List<ListTime> LListEventTime_videoLoss = new List<ListTime>();

        public List<ListTime> LListPbTime_Y = new List<ListTime>();  // draw progress bar
        public List<ListTime> LListEventTime_motion_Y = new List<ListTime>();
        public List<ListTime> LListEventTime_alarm_Y = new List<ListTime>();
        public List<ListTime> LListEventTime_videoLoss_Y = new List<ListTime>();

        public List<ListTime> LListPbTime_T = new List<ListTime>();  // draw progress bar
        public List<ListTime> LListEventTime_motion_T = new List<ListTime>();
        public List<ListTime> LListEventTime_alarm_T = new List<ListTime>();
        public List<ListTime> LListEventTime_videoLoss_T = new List<ListTime>();

        /// <summary>
        /// Seconds in a day (24 × 3600 = 86400): the slider's full length at zoom ratio 1 and the
        /// upper bound for day seconds.
        /// </summary>
        private int PB_SLIDER_SECONDS = 86400;
        /// <summary>
        /// Number of slots per channel in a daily calendar reply. Each slot covers 600 seconds, so
        /// 144 × 600 = 86400 spans one day.
        /// </summary>
        private int CALENDAR_SEARCH_MAX_MINUTE = 144;
        private int preSiteUid = -1;//2014/09/24

        /// <summary>
        /// For each collected UID, marks the site as no longer playing back and sends
        /// CMD_RETURN_LIVE with no data and no callback. The list is cleared afterwards, so each
        /// site is released once per collection.
        /// </summary>
        public void ReturnRemotePBAuth()
        {
            foreach (int uid in needClosedUID)
            {
                int iDataLen = 0; //no data
                SiteInfo targetSite = SiteManager.GetSitefromUID(uid);
                if (targetSite != null)
                {
                    targetSite.IsPbPlaying = false;
                }

                IntPtr pData = IntPtr.Zero;
                try { SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_RETURN_LIVE, pData, iDataLen, uid, null, false); }
                catch (Exception e) { Console.WriteLine(" RemotePbExpanderContent.SendCommand Exception"); }
                finally { Marshal.FreeHGlobal(pData); }
            }
            needClosedUID.Clear();
        }

        /// <summary>
        /// Returns "--" when no site is selected in this combo.
        /// </summary>
        public String GetIP()
        {
            SiteComboItem item = (SiteComboItem)this.RemoteSiteCombo.SelectedItem;
            if (item == null)
                return "--";

            return item.GetSiteInfo().sIP;
        }

        /// <summary>
        /// -1 until a selection change happens while a site is loaded.
        /// </summary>
        public int GetPreSiteUid()
        {
            return preSiteUid;
        }

        /// <summary>
        /// Set only while ClearDateBk refreshes the calendar. RemotePbCalendar_DisplayDateChanged
        /// checks it so the refresh does not send another month search, and OnGetCalendarSearch
        /// checks it before acting on the selected date.
        /// </summary>
        public bool bGetInfo = false;
        /// <summary>
        /// One field serves both month and day searches. The callback reads it when a
        /// CMD_GET_CALENDAR_SEARCH reply arrives to choose the parser, so it must match the request
        /// outstanding at that time. GetPbDailyInfo and RemotePbCalendar_DisplayDateChanged set it
        /// just before sending.
        /// </summary>
        CMSSDK.GET_CALENDAR_TYPE getCalendarType = CMSSDK.GET_CALENDAR_TYPE.MONTH_INFO;
        /// <summary>
        /// Step of the day-timeline chain (selected day, day before, day after) that the next daily
        /// reply belongs to.
        /// </summary>
        GetDailyInfo getDailyType = GetDailyInfo.Today;
        /// <summary>
        /// True when the selected day carries the data-available text in the calendar highlights.
        /// </summary>
        bool bCurDateHavePb = false;
        int totalEventNum;

        /// <summary>
        /// Returns -1 when the playback tab has not been bound yet or when nothing is selected. In
        /// IP camera mode it reads the IP camera expander's combo, so OnGetPbInfo compares reply
        /// indexes against that site in that mode.
        /// </summary>
        public int GetSiteUid()
        {
            SiteComboItem selectItem = null;

            if (tabItemPlayback == null)
            {
                return -1;
            }
            else if (tabItemPlayback.currentPbMode == PbMode.RemoteIPCamMode)
            {
                selectItem = (SiteComboItem)RemoteIPCamExpanderContent.Instance.RemoteSiteCombo.SelectedItem;
            }
            else
            {
                selectItem = (SiteComboItem)RemoteSiteCombo.SelectedItem;
            }

            if (selectItem == null)
            {
                return -1;
            }
            else
            {
                return selectItem.GetSiteInfo().UID;
            }
        }

        public int GetTotalEventNum()
        {
            return totalEventNum;
        }

        /// <summary>
        /// Binds the playback tab and its remote stack panel. Most handlers here dereference both
        /// without checks, so this must run first.
        /// </summary>
        public void SetPbInstance(Object obj)
        {
            tabItemPlayback = (TabItemPlayback)obj;
            remotePbStackPanel = tabItemPlayback.RemotePbStackPanel;
        }


        /// <summary>
        /// True only for a disconnected site while the playback tab is selected. RemoteSiteLogin
        /// stops at that point.
        /// </summary>
        public bool IsCurrentSiteNeedLogin(SiteInfo siteInfo)
        {
            return (!siteInfo.IsConnected && tabItemPlayback.IsTabSelected());
        }

        public bool IsSiteConnect()//2015/02/02
        {            
            SiteComboItem item = (SiteComboItem)this.RemoteSiteCombo.SelectedItem;
            if (item == null || item.GetSiteInfo().IsConnected == false)
            {
                return false;
            }

            return true;
        }

        public bool IsConnectToIPCam()//2015/02/18
        {
            SiteComboItem item = (SiteComboItem)this.RemoteSiteCombo.SelectedItem;
            if (item != null && item.GetSiteInfo().eType == CMSSDK.DeviceType.IPcam)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends CMD_SET_AUDIO with a 4-byte flag of 1 or 0. With bChangeSite, the request goes to
        /// preSiteUid, the site being left. When switching off, the grid tiles of that site are
        /// muted at once; switching on waits for OnSetAudio to restart the audio tile.
        /// </summary>
        public void EnableAudioStream(bool bEnable, bool bChangeSite = false)
        {
            int sendUID = GetSiteUid();

            if (bChangeSite)
                sendUID = preSiteUid;

            SiteInfo siteInfo = SiteManager.GetSitefromUID(sendUID);
            if (siteInfo == null)
            {
                return;
            }

            // The flag is written into an unmanaged 4-byte buffer, because SendCommand takes its
            // arguments as a pointer plus a size.
            IntPtr ptrCmdParam = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(ptrCmdParam, bEnable ? 1 : 0);
            int cmdParamSize = sizeof(int);
            try { SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_SET_AUDIO, ptrCmdParam, cmdParamSize, sendUID, cmdCallback, false); }
            catch (System.Exception e) { Console.WriteLine("SendCommand Exception"); }
            finally { Marshal.FreeHGlobal(ptrCmdParam); }

            if (!bEnable)
            {
                tabItemPlayback.PlaybackDisplayGrid.MuteAllAudio(sendUID);
            }
        }

        /// <summary>
        /// Last view index chosen; -1 until the first call.
        /// </summary>
        int oldIndex = -1;
        /// <summary>
        /// Maps the tile index to a view index through ViewDict and stores it on the camera info.
        /// CamInfo.SetCurSelCamera runs only when the same view is chosen twice in a row: choosing
        /// view 2 and then view 2 again calls it on the second call only.
        /// </summary>
        public void SetCurSelCamera(int nViewIdx, CameraInfo CamInfo)
        {
            int currentViewIdx = tabItemPlayback.ViewDict[nViewIdx];
            CamInfo.LocalPbSelCam = currentViewIdx;

            if (oldIndex == currentViewIdx)
                CamInfo.SetCurSelCamera(currentViewIdx);

            oldIndex = currentViewIdx;
            return;
        }
        #region Callback
        /// <summary>
        /// Held in a static field so the delegate object stays referenced while native code can
        /// still call the function pointer made from it.
        /// </summary>
        public static CMSSDK.SENDCOMMAND_CALLBACK cmdCallback = new CMSSDK.SENDCOMMAND_CALLBACK(SendCommandCallback);
        /// <summary>
        /// Entry point for every SDK reply. Dispatcher.Invoke runs the handler on the UI thread and
        /// blocks the SDK's calling thread until that handler returns, so the handlers can touch
        /// controls directly.
        /// </summary>
        public static void SendCommandCallback(IntPtr pParam, int index, int cmdType, bool bResult, IntPtr retInfo, int error_no)
        {
            RemotePbExpanderContent expContent = RemotePbExpanderContent.Instance;
            RemotePbStackPanel stacPanel = RemotePbStackPanel.Instance;//2015/12/31

            try
            {
                expContent.Dispatcher.Invoke(new Action(() =>
                {
                    CMSSDK.COMMAND_TYPE eType = (CMSSDK.COMMAND_TYPE)cmdType;
                    switch (eType)
                    {
                        case CMSSDK.COMMAND_TYPE.CMD_GET_PB_INFO:
                            expContent.OnGetPbInfo(pParam, index, bResult, retInfo, error_no);
                            break;

                        // A calendar search reply carries no marker of month or day, so the
                        // current getCalendarType decides which parser reads it.
                        case CMSSDK.COMMAND_TYPE.CMD_GET_CALENDAR_SEARCH:
                            if (expContent.getCalendarType == CMSSDK.GET_CALENDAR_TYPE.MONTH_INFO)
                            {
                                expContent.OnGetCalendarSearch(pParam, index, bResult, retInfo, error_no);
                            }
                            else if (expContent.getCalendarType == CMSSDK.GET_CALENDAR_TYPE.DAILY_INFO)
                            {
                                expContent.OnGetPbDailyInfo(pParam, index, bResult, retInfo, error_no);
                            }
                            break;

                        case CMSSDK.COMMAND_TYPE.CMD_GET_EVENT_LIST:
                            expContent.OnGetEventList(pParam, index, bResult, retInfo, error_no);
                            break;

                        case CMSSDK.COMMAND_TYPE.CMD_GET_IPCAM_STORAGE_LIST:
                            expContent.OnGetIPCamStorageList(pParam, index, bResult, retInfo, error_no);
                            break;

                        // Download progress goes to the stack panel's own handler rather than to
                        // this control.
                        case CMSSDK.COMMAND_TYPE.CMD_DOWNLOAD_IPCAM_STORAGE_ITEMS:
                            stacPanel.OnDownloadFileCallback(pParam, index, retInfo);//2015/12/31
                            break;

                        case CMSSDK.COMMAND_TYPE.CMD_SET_AUDIO:
                            expContent.OnSetAudio(pParam, index, bResult, retInfo, error_no);
                            break;
                        case CMSSDK.COMMAND_TYPE.CMD_GET_RELAYOUT_STATUS:
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// True from ShowCanvasLoading until StopCanvasLoading. It guards against showing the
        /// overlay twice and tells the reply handlers whether there is an overlay to remove.
        /// </summary>
        private bool bShowingLoadAni = false;
        public bool IsShowingLoadAni
        {
            get
            {
                return bShowingLoadAni;
            }
        }

        /// <summary>
        /// Dims the slider canvas to 0.2 opacity and disables the transport buttons and bars while
        /// loading; enabling restores full opacity.
        /// </summary>
        private void EnableRemotePbStackPanel(bool bEnable)
        {
            if (bEnable)
            {
                remotePbStackPanel.PbSliderCanvas.Opacity = 1;
            }
            else
            {
                remotePbStackPanel.PbSliderCanvas.Opacity = 0.2;
            }
            remotePbStackPanel.PlayButton.IsEnabled = bEnable;
            remotePbStackPanel.PauseButton.IsEnabled = bEnable;
            remotePbStackPanel.RewindButton.IsEnabled = bEnable;

            remotePbStackPanel.PlaybackBarStackPanel.IsEnabled = bEnable;
            remotePbStackPanel.PbSliderCanvas.IsEnabled = bEnable;
        }

        /// <summary>
        /// The calendar is disabled before SetLoadingVisibility runs, which is the state that
        /// method checks for showing. The flag is set in every mode, but the overlay itself is
        /// shown only in remote playback mode.
        /// </summary>
        public void ShowCanvasLoading()
        {
            EnableRemotePbStackPanel(false);
            RemotePbCalendar.IsEnabled = false;
            MainPanel.IsEnabled = false;
            bShowingLoadAni = true;
            if (tabItemPlayback.currentPbMode == PbMode.RemotePbMode)
            {
                SetLoadingVisibility(Visibility.Visible);
            }
        }

        /// <summary>
        /// The calendar is enabled before the overlay is hidden, matching the check in
        /// SetLoadingVisibility. This method also enables the stack panel's main panel, which
        /// ShowCanvasLoading does not disable.
        /// </summary>
        public void StopCanvasLoading()
        {
            EnableRemotePbStackPanel(true);
            RemotePbCalendar.IsEnabled = true;
            MainPanel.IsEnabled = true;
            remotePbStackPanel.MainPanel.IsEnabled = true;
            bShowingLoadAni = false;

            SetLoadingVisibility(Visibility.Collapsed);
        }
        /// <summary>
        /// == binds tighter than ^, so the test is IsEnabled XOR (vState == Visible). It passes
        /// when the calendar is disabled and the overlay is to be shown, or enabled and to be
        /// hidden, which is the order ShowCanvasLoading and StopCanvasLoading use. For example,
        /// show: IsEnabled false, Visible true, so the result is true.
        /// </summary>
        public void SetLoadingVisibility(Visibility vState)
        {
            AdornerLayer mAdornerLayer = AdornerLayer.GetAdornerLayer(RemotePbCalendar);
            if (mAdornerLayer != null && RemotePbCalendar.IsEnabled ^ vState == System.Windows.Visibility.Visible)
            {
                Adorner[] mAdorner = mAdornerLayer.GetAdorners(RemotePbCalendar);
                // 無Adorner
                if (mAdorner == null)
                {
                    // The calendar's loading adorner is created on first use and starts collapsed,
                    // so the lines below set its visibility. Only the first adorner on the
                    // calendar is inspected.
                    LoadingAdorner rad = new LoadingAdorner(RemotePbCalendar);
                    rad.Uid = "LoadingAnimation";
                    rad.Visibility = System.Windows.Visibility.Collapsed;
                    mAdornerLayer.Add(rad);
                    mAdorner = mAdornerLayer.GetAdorners(RemotePbCalendar);
                }

                Adorner a2 = mAdorner[0];
                if (a2.Uid.StartsWith("LoadingAnimation"))
                {
                    LoadingAdorner fra = (LoadingAdorner)a2;
                    fra.Visibility = vState;
                }
            }

            // On the stack panel no adorner is created here. Only the first existing adorner whose
            // Uid starts with "LoadingAnimation" is switched.
            mAdornerLayer = AdornerLayer.GetAdornerLayer(remotePbStackPanel);
            if (mAdornerLayer != null && mAdornerLayer.GetAdorners(remotePbStackPanel) != null)
            {
                Adorner[] mAdorner = mAdornerLayer.GetAdorners(remotePbStackPanel);
                foreach (Adorner adorner in mAdorner)
                {
                    if (adorner.Uid.StartsWith("LoadingAnimation"))
                    {
                        LoadingAdorner fra = (LoadingAdorner)adorner;
                        fra.Visibility = vState;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Month reply. The UID is recorded for ReturnRemotePBAuth even on failure. On failure the
        /// main panel is enabled again, a bookmark replay is told it failed, and the overlay is
        /// removed. On success, day i+1 gets the data-available text when iDayInfo[i] is 1, and
        /// stays null otherwise.
        /// </summary>
        private void OnGetCalendarSearch(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            if (!needClosedUID.Contains(index))
            {
                needClosedUID.Add(index);
            }

            if (!bResult)
            {
                MainPanel.IsEnabled = true;

                if(remotePbStackPanel.IsReplayFromBk)
                    BookmarkWindow.Instance.TryReplayFail();

                #region stop loading animation
                if (bShowingLoadAni)
                {
                    StopCanvasLoading();
                    ClearAdorners();
                    DrawTickTimeText_remote();
                }
                #endregion
                return;
            }

            if (retInfo == IntPtr.Zero)
                return;

            CMSSDK.stRetCalendarSearch calendar = (CMSSDK.stRetCalendarSearch)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stRetCalendarSearch));

            // One slot per possible day: index 0 is the 1st and index 30 is the 31st.
            string[] bkIconData = new string[31];
            for (int i = 0; i < bkIconData.Length; i++)
            {
                if (calendar.iDayInfo[i] == 1)
                {
                    bkIconData[i] = this.FindResource("DataAvailableStr") as string;
                }
            }

            CalendarViewModel.HighlightedDateText = bkIconData;

            // Refreshes the calendar so the new highlights appear, without blanking them, while
            // bGetInfo blocks the date handler.
            ClearDateBk(true);

            // A bookmark replay takes the month data itself and drives the day selection, so the
            // normal selection handling is skipped.
            if (remotePbStackPanel.IsReplayFromBk)
            {
                BookmarkWindow.Instance.OnGetMonthInfo_Remote(bkIconData);
                return;
            }

            if (!bGetInfo && RemotePbCalendar.SelectedDate != null)
            {
                // When the selected day has data and the day was not changed by dragging on the
                // canvas, the day timeline is loaded at once. This check comes before the
                // month-move flags, so those flags stay set in that case.
                if (bkIconData[RemotePbCalendar.SelectedDate.Value.Day - 1] != null && !TabItemPlayback.Instance.bChangeDayByCanvas)
                {
                    this.RemotePbCalendar_SelectedDatesChanged(null, null);//2014/12/26
                    return;
                }

                // When the stack panel has asked to step past the end of the month, the selection
                // moves one day forward once the month is known, for example from the 31st to the
                // 1st. Setting SelectedDate raises the selection handler for the new day.
                if (remotePbStackPanel.IsChangeToNextMonth)
                {
                    remotePbStackPanel.IsChangeToNextMonth = false;
                    RemotePbCalendar.SelectedDate = RemotePbCalendar.SelectedDate.Value.AddDays(1.0);
                    return;
                }
                // Same for stepping back before the start of the month, for example from the 1st
                // to the last day of the previous month.
                if (remotePbStackPanel.IsChangeToLastMonth)
                {
                    remotePbStackPanel.IsChangeToLastMonth = false;
                    RemotePbCalendar.SelectedDate = RemotePbCalendar.SelectedDate.Value.AddDays(-1.0);
                    return;
                }

                #region stop loading animation
                if (bShowingLoadAni)
                {
                    StopCanvasLoading();
                    ClearAdorners();
                    DrawTickTimeText_remote();//2014/08/13
                }
                #endregion
            }
        }

        /// <summary>
        /// Setting DisplayDate to the default value and back forces the calendar to redraw its
        /// highlights. The date handler ignores both changes: the default date by its first check,
        /// and the restored date because ClearDateBk holds bGetInfo.
        /// </summary>
        private void RefreshCalendar()
        {
            DateTime d = RemotePbCalendar.DisplayDate;
            RemotePbCalendar.DisplayDate = new DateTime();
            RemotePbCalendar.DisplayDate = d;
        }

        /// <summary>
        /// With false, it first blanks all 31 highlight texts on the calendar control (used while a
        /// month search is pending). With true, it only redraws. bGetInfo is true only for the
        /// length of the refresh.
        /// </summary>
        public void ClearDateBk(bool bOnlyRefresh = false)
        {
            if (!bOnlyRefresh)
            {
                RemotePbCalendar.HighlightedDateText = new string[31];
            }

            bGetInfo = true;
            RefreshCalendar();
            bGetInfo = false;
        }

        public bool IsCurDateHavePb
        {
            get
            {
                return bCurDateHavePb;
            }
        }

        /// <summary>
        /// Acts only in normal playback (type switch checked) with a connected loaded site in
        /// remote playback mode. It redraws ticks, keeps an active export selection drawn, and
        /// reads the day's data flag from the highlights. For the 15th it reads index 14.
        /// </summary>
        public void RemotePbCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabItemPlayback != null && PbTypeToggleSwitch.IsChecked == true && oldSiteItem != null && oldSiteItem.GetSiteInfo().IsConnected && tabItemPlayback.currentPbMode == PbMode.RemotePbMode)
            {
                ClearAdorners();
                DrawTickTimeText_remote();
                if (remotePbStackPanel.bInTimeSelectState)
                {
                    remotePbStackPanel.DrawExportAdorner();//2014/12/29
                }
                    

                if (IsChangeDateByMouse)
                {
                    remotePbStackPanel.IsUserSearchTime = true;//2014/08/11
                }
                
                // Depends on OnGetCalendarSearch having filled the highlights for the displayed
                // month. A day without the text is treated as having no playback.
                bCurDateHavePb = !string.IsNullOrEmpty(RemotePbCalendar.HighlightedDateText[RemotePbCalendar.SelectedDate.Value.Day - 1]);

                // The day's timeline is refilled: the lists are emptied and the daily chain
                // (today, yesterday, tomorrow; see OnGetPbDailyInfo) starts with the selected day.
                InitAllListTime();
                // When the day has no data, the lists stay empty after InitAllListTime, so the
                // timeline stays blank and no daily request is sent.
                if (bCurDateHavePb)
                {
                    getDailyType = GetDailyInfo.Today;
                    GetPbDailyInfo(tabItemPlayback.ConvertToUnixTimestamp(RemotePbCalendar.SelectedDate.Value.Date));
                }

                #region stop loading animation
                if (bShowingLoadAni)
                {
                    StopCanvasLoading();
                }
                #endregion


                // Only a user click on the calendar during playback stops play with a target time,
                // so the new day can be played from that point.
                if (!remotePbStackPanel.IsStop && !remotePbStackPanel.bDragging && IsChangeDateByMouse)
                {
                    remotePbStackPanel.bSetTargetTime = true;
                    remotePbStackPanel.StopPlaying(true);
                }
                IsChangeDateByMouse = false;
            }
        }

        /// <summary>
        /// Writes the midnight Unix timestamp as 8 bytes and marks the pending search as daily
        /// before sending. The request goes to oldSiteItem, so a loaded site is required.
        /// </summary>
        private void GetPbDailyInfo(long tSearchTime)
        {
            int searchLen = sizeof(long);
            IntPtr targetTime = Marshal.AllocHGlobal(searchLen);
            Marshal.WriteInt64(targetTime, 0, tSearchTime);

            getCalendarType = CMSSDK.GET_CALENDAR_TYPE.DAILY_INFO;
            try { SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_GET_CALENDAR_SEARCH, targetTime, searchLen, oldSiteItem.GetSiteInfo().UID, cmdCallback, false); }
            catch (System.Exception e) { Console.WriteLine("SendCommand Exception"); }
            finally { Marshal.FreeHGlobal(targetTime); }
        }

        /// <summary>
        /// Set by a mouse press on the calendar while playback is running. It is read and cleared
        /// by the selection handler, and cleared on site change.
        /// </summary>
        public bool IsChangeDateByMouse
        {
            get;
            set;
        }

        private void RemotePbCalendar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!remotePbStackPanel.IsStop)
            {
                IsChangeDateByMouse = true;
            }
        }

        /// <summary>
        /// Runs only in event mode (type switch unchecked). Each checked box adds its filter: time
        /// from the pickers, type and channel as combo indexes. -1 and EVENT_TYPE_NONE mean "no
        /// filter". The request always starts from the first page.
        /// </summary>
        public void StartGetEventList()
        {
            if (PbTypeToggleSwitch.IsChecked == true)
            {
                return;
            }

            CMSSDK.GET_EVENT_PAGE page = CMSSDK.GET_EVENT_PAGE.EVENT_START;
            bool bFilter = false;
            long filterStart = -1;
            long filterEnd = -1;
            CMSSDK.EVENT_TYPE type = CMSSDK.EVENT_TYPE.EVENT_TYPE_NONE;
            int filterCH = -1;

            if (SearchByTimeCheckBox.IsChecked == true)
            {
                filterStart = tabItemPlayback.ConvertToUnixTimestamp(EventSearchByStartDatePicker.Value.Value);
                filterEnd = tabItemPlayback.ConvertToUnixTimestamp(EventSearchByEndDatePicker.Value.Value);
                // Equal start and end are widened by one second so the range is not empty: start =
                // end = 1000 becomes 1000..1001. OnGetEventList applies the same step so the
                // echoed filter still matches.
                if (filterStart == filterEnd)
                {
                    filterEnd++;
                }
                bFilter = true;
            }
            if (SearchByTypeCheckBox.IsChecked == true)
            {
                type = (CMSSDK.EVENT_TYPE)EventSearchByTypeCombo.SelectedIndex;
                bFilter = true;
            }
            if (SearchByChannelCheckBox.IsChecked == true)
            {
                filterCH = EventSearchByChannelCombo.SelectedIndex;
                bFilter = true;
            }
            GetEventList(page, bFilter, filterStart, filterEnd, type, filterCH);
        }

        /// <summary>
        /// Ignored without a loaded site or outside event mode. Both list views are emptied before
        /// the request, so stale rows vanish while waiting. The filter struct is copied into an
        /// unmanaged buffer sized by Marshal.SizeOf.
        /// </summary>
        public void GetEventList(CMSSDK.GET_EVENT_PAGE page, bool bFilter, long filterStart, long filterEnd, CMSSDK.EVENT_TYPE type, int filterCH)
        {
            if (oldSiteItem == null || PbTypeToggleSwitch.IsChecked == true)
            {
                return;
            }

            if (page == CMSSDK.GET_EVENT_PAGE.EVENT_START)
            {
                PageIndex = 0;
            }

            remotePbStackPanel.EventListView.Items.Clear();
            tabItemPlayback.PlaybackDisplayGrid.ListView.RemoteListView.Items.Clear();

            CMSSDK.stGetEventList eventList = new CMSSDK.stGetEventList();
            eventList.pageType = (int)page;
            eventList.bFilter = bFilter;
            eventList.filterStart = filterStart;
            eventList.filterEnd = filterEnd;
            eventList.filterEventType = (int)type;
            eventList.filterCH = filterCH;

            int iDataLen = Marshal.SizeOf(eventList);
            IntPtr pData = Marshal.AllocHGlobal(iDataLen);
            Marshal.StructureToPtr(eventList, pData, false);
            try { SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_GET_EVENT_LIST, pData, iDataLen, oldSiteItem.GetSiteInfo().UID, cmdCallback, false); }
            catch (System.Exception e) { Console.WriteLine("SendCommand Exception"); }
            finally { Marshal.FreeHGlobal(pData); }
        }

        /// <summary>
        /// The channel filter combo serves as the marker that the filter combos have been filled. A
        /// site change empties it, so the next event reply fills them again.
        /// </summary>
        public bool IsInitEventFilterCombo()
        {
            if (EventSearchByChannelCombo.Items.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the filter from the current UI. Outside a bookmark replay, it drops a reply
        /// whose echoed time, channel or type differs, so the answer to an older filter cannot
        /// overwrite a newer one. An empty result disables the main panel, clears both views and
        /// fails a bookmark replay, then still falls through to show the empty list.
        /// </summary>
        private void OnGetEventList(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            if (!bResult)
            {
                if (remotePbStackPanel.IsReplayFromBk)
                    BookmarkWindow.Instance.TryReplayFail();

                return;
            }

            if (retInfo == IntPtr.Zero)
                return;

            CMSSDK.stEventList eventList = (CMSSDK.stEventList)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stEventList));

            long filterStart = -1;
            long filterEnd = -1;
            if (SearchByTimeCheckBox.IsChecked == true)
            {
                filterStart = tabItemPlayback.ConvertToUnixTimestamp(EventSearchByStartDatePicker.Value.Value);
                filterEnd = tabItemPlayback.ConvertToUnixTimestamp(EventSearchByEndDatePicker.Value.Value);
                if (filterStart == filterEnd)
                {
                    filterEnd++;
                }
            }
            int filterCH = -1;
            if (SearchByChannelCheckBox.IsChecked == true)
            {
                filterCH = EventSearchByChannelCombo.SelectedIndex;
            }
            int filterType = -1;
            if (SearchByTypeCheckBox.IsChecked == true)
            {
                filterType = EventSearchByTypeCombo.SelectedIndex;
            }

            if (!remotePbStackPanel.IsReplayFromBk)
            {
                if (eventList.iStartTime != filterStart || eventList.iEndTime != filterEnd || eventList.iCh != filterCH || eventList.iType != filterType)
                {
                    return;
                }
            }

            List<RemoteEventItem> listEventItem = new List<RemoteEventItem>();
            if (eventList.count == 0)
            {
                remotePbStackPanel.MainPanel.IsEnabled = false;

                remotePbStackPanel.EventListView.Items.Clear();
                tabItemPlayback.PlaybackDisplayGrid.ListView.RemoteListView.Items.Clear();

                tabItemPlayback.InitListEventItem_remote(listEventItem);

                if (remotePbStackPanel.IsReplayFromBk)
                    BookmarkWindow.Instance.TryReplayFail();
            }
            // Items that fail to convert are skipped, so the shown list can be shorter than count
            // while totalEventNum keeps the reported count.
            totalEventNum = eventList.count;
            for (int i = 0; i < eventList.count; ++i)
            {
                CMSSDK.stEvent tmpEvent = eventList.eventArray[i];

                try
                {
                    listEventItem.Add(new RemoteEventItem(tmpEvent));
                }
                catch
                {
                }
            }

            if (!IsInitEventFilterCombo())
            {
                EventFilterStackPanel.IsEnabled = true;
                tabItemPlayback.InitRemotePbEventFilterCombo();
            }

            // 準備下頁時判斷是否為末頁
            if (remotePbStackPanel.bPreEventSerial != -1 && listEventItem.Count != 0) 
            {
                // The page counter moves only when the first serial of the new page equals the
                // serial remembered before paging. The remembered serial is then reset to -1 so
                // the step is applied once.
                if (remotePbStackPanel.bPreEventSerial == listEventItem[0].SerialNo)
                {
                    PageIndex++;
                    // find next page can't be reset with page
                    remotePbStackPanel.bPreEventSerial = -1;
                }

            }
            // 準備上頁時判斷是否為開頭頁
            if (remotePbStackPanel.bNextEventSerial != -1 && listEventItem.Count != 0)
            {
                // Same rule for the other direction: a match steps the counter back by one and
                // clears the remembered serial.
                if (remotePbStackPanel.bNextEventSerial == listEventItem[0].SerialNo)
                {
                    PageIndex--;
                    // find next page can't be reset with page
                    remotePbStackPanel.bNextEventSerial = -1;
                }

            }  
            // The list is handed to the playback tab for display, and a bookmark replay then
            // receives the same items to choose from.
            tabItemPlayback.InitListEventItem_remote(listEventItem);
            tabItemPlayback.ShowEventListView_remote();

            if (remotePbStackPanel.IsReplayFromBk)
                BookmarkWindow.Instance.OnGetEventList_Remote(listEventItem);
        }

        /// <summary>
        /// Failure is turned into a message through errorCodeToMsg; success reads the file list
        /// from retInfo.
        /// </summary>
        public void OnGetIPCamStorageList(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)//2014/08/26
        {
            if (!bResult)
            {
                string errorMsg = errorCodeToMsg(error_no);
                OnGetIPCamStorageListFailed(errorMsg);
                return;
            }

            OnGetIPCamStorageListSuccess(pParam, index, retInfo);
        }

        private void OnSetAudio(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            // As the local EnableAudioStream does once the audio is switched: the tile that owns
            // audio plays again. Not after switching off, or PlayAudio would switch it back on.
            if (!bResult || !tabItemPlayback.bAudio)
                return;
            // Nothing is replayed when the grid or its audio-owning tile is missing.
            DisplayGrid displayGrid = tabItemPlayback.PlaybackDisplayGrid;
            if (displayGrid != null && displayGrid.PlayAudioDisplayContent != null)
                displayGrid.PlayAudio(displayGrid.PlayAudioDisplayContent, null);
        }

        #endregion Callback

        /// <summary>
        /// Returns the live list, not a copy, so callers see it emptied by InitAllListTime and
        /// refilled by the next day reply.
        /// </summary>
        public List<ListTime> GetLListPbTime()
        {
            return LListPbTime;
        }

        public List<ListTime> GetLListEventTime_motion()
        {
            return LListEventTime_motion;
        }

        public List<ListTime> GetLListEventTime_alarm()
        {
            return LListEventTime_alarm;
        }

        public List<ListTime> GetLListEventTime_videoLoss()
        {
            return LListEventTime_videoLoss;
        }

        /// <summary>
        /// index is a channel position in LListPbTime. The result is the start second of that
        /// channel's first recorded slot. ElementAt throws for an index past the channel count, and
        /// First throws when that channel's list is empty.
        /// </summary>
        public int GetStartTimeByIndex(int index)
        {
            List<Time> listTime = LListPbTime.ElementAt(index).GetListTime();
            int startTime = listTime.First().GetStartTime();
            return startTime;
        }
        /// <summary>
        /// End second of the channel's last recorded slot; the same index and empty-list rules
        /// apply.
        /// </summary>
        public int GetEndTimeByIndex(int index)
        {
            List<Time> listTime = LListPbTime.ElementAt(index).GetListTime();
            int endTime = listTime.Last().GetEndTime();
            return endTime;
        }

        /// <summary>
        /// Earliest start and latest end second of recorded slots over all channels of the selected
        /// day. OnGetPbDailyInfo_Today starts them at 86400 and 0 so the first slot sets both.
        /// </summary>
        private int drawStartTime;
        private int drawEndTime;

        /// <summary>
        /// The range above as times on the selected date. RefreshArchiveTime and GetArchiveRange
        /// read them.
        /// </summary>
        public DateTime drawStartDateTime;
        public DateTime drawEndDateTime;

        /// <summary>
        /// True from GetPbInfo's send until OnGetPbInfo handles a reply for the selected site or
        /// ClearInfoRemotePB resets it.
        /// </summary>
        bool bDoGetPbInfo = false;//2014/08/28

        public enum GetDailyInfo
        {
            Today,
            Yesterday,
            Tomorrow
        }

        /// <summary>
        /// Empties all twelve lists at once, so the selected day and both neighbours are always
        /// rebuilt together by one daily chain.
        /// </summary>
        private void InitAllListTime()
        {
            LListPbTime.Clear();
            LListEventTime_motion.Clear();
            LListEventTime_alarm.Clear();
            LListEventTime_videoLoss.Clear();

            LListPbTime_Y.Clear();
            LListEventTime_motion_Y.Clear();
            LListEventTime_alarm_Y.Clear();
            LListEventTime_videoLoss_Y.Clear();

            LListPbTime_T.Clear();
            LListEventTime_motion_T.Clear();
            LListEventTime_alarm_T.Clear();
            LListEventTime_videoLoss_T.Clear();
        }

        /// <summary>
        /// Chains three requests: the selected day's reply is parsed and the day before is
        /// requested, that reply is parsed and the day after is requested, and only after that
        /// reply are the draw range set and the timeline redrawn. For a selected 10th the requests
        /// are the 10th, 9th and 11th. A failed reply at any step ends the chain and removes the
        /// overlay.
        /// </summary>
        private void OnGetPbDailyInfo(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)//2015/04/02 video drift
        {
            if (!bResult)
            {
                if(bShowingLoadAni)
                    StopCanvasLoading();

                if (remotePbStackPanel.IsReplayFromBk)
                    BookmarkWindow.Instance.TryReplayFail();

                return;
            }

            DateTime curDay = RemotePbCalendar.SelectedDate.Value.Date;

            if (getDailyType == GetDailyInfo.Today)
            {
                OnGetPbDailyInfo_Today(retInfo);
                getDailyType = GetDailyInfo.Yesterday;

                curDay = curDay.AddDays(-1);
                GetPbDailyInfo(tabItemPlayback.ConvertToUnixTimestamp(curDay));
                return;
            }
            else if (getDailyType == GetDailyInfo.Yesterday)
            {
                OnGetPbDailyInfo_Yesterday(retInfo);
                getDailyType = GetDailyInfo.Tomorrow;

                // curDay is read again from the selected date on each reply, so one day added here
                // gives the day after the selected day, not after the day before.
                curDay = curDay.AddDays(1.0);
                GetPbDailyInfo(tabItemPlayback.ConvertToUnixTimestamp(curDay));
                return;
            }
            else if (getDailyType == GetDailyInfo.Tomorrow)
            {
                OnGetPbDailyInfo_Tomorrow(retInfo);
            }

            drawStartDateTime = RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(drawStartTime);
            // An end of 86400 would be midnight of the next day, so it is pulled back to 86399 and
            // drawEndDateTime stays on the selected date at 23:59:59.
            if (drawEndTime == PB_SLIDER_SECONDS)
            {
                drawEndTime = drawEndTime - 1;
            }
            drawEndDateTime = RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(drawEndTime);

            // The function switch is false in archive mode (see RemoteExport_Expanded), where the
            // archive pickers follow the new recorded range.
            if (PbFunctionToggleSwitch.IsChecked == false)
            {
                RefreshArchiveTime();
            }
            tabItemPlayback.bChangeDayByCanvas = false;
            RedrawingAll();

            if (bShowingLoadAni)
                StopCanvasLoading();

            if(remotePbStackPanel.IsReplayFromBk)
                BookmarkWindow.Instance.OnGetDailyInfo_Remote(LListPbTime);
        }

        /// <summary>
        /// Layout of iMinuteInfo: 144 ints per channel, with channel ch starting at ch × 144. In
        /// each int, bit 0 means recorded, bit 1 motion, bit 2 alarm and bit 3 video loss. Slot i
        /// covers seconds i × 600 to (i + 1) × 600; slot 6 is 3600..4200, which is 01:00 to 01:10.
        /// </summary>
        private void OnGetPbDailyInfo_Today(IntPtr retInfo)
        {
            if (retInfo == IntPtr.Zero)
                return;

            CMSSDK.stRetCalendarSearch calendar = (CMSSDK.stRetCalendarSearch)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stRetCalendarSearch));

            int calendarIndex = 0;
            int maxChnNum = tabItemPlayback.MaxChannelNum;
            // At most 32 channels are read, whatever the site reports.
            maxChnNum = maxChnNum > 32 ? 32 : maxChnNum;

            drawStartTime = PB_SLIDER_SECONDS;
            drawEndTime = 0;

            interval_Y = -1;
            interval_T = -1;

            for (int ch = 0; ch < maxChnNum; ch++)
            {
                List<Time> listPbItem = new List<Time>();
                List<Time> listEventItem_motion = new List<Time>();
                List<Time> listEventItem_alarm = new List<Time>();
                List<Time> listEventItem_videoLoss = new List<Time>();

                for (int i = 0; i < CALENDAR_SEARCH_MAX_MINUTE; ++i)
                {
                    // The int's bytes feed a BitArray, so bit 0 is the lowest bit of the first
                    // byte.
                    byte[] data = BitConverter.GetBytes(calendar.iMinuteInfo[i + calendarIndex]);
                    BitArray bits = new BitArray(data);
                    int iBegin = (i * 600);
                    int iEnd = ((i + 1) * 600);

                    // pb have data
                    if (bits.Get(0))
                    {
                        #region Front day data have overlap on today's
                        // When the selected day is the first archive day, recorded slots that
                        // begin before the archive start are cut to it. With the archive starting
                        // at 08:05:00 (29100 s), slot 48 (28800..29400) becomes 29100..29400. The
                        // event bits below use the same cut values for that slot.
                        int archiveBegin = (int)tabItemPlayback.archiveMinDateTime_remote.TimeOfDay.TotalSeconds;
                        if (RemotePbCalendar.SelectedDate.Value.Date.CompareTo(tabItemPlayback.archiveMinDateTime_remote.Date) == 0 && iBegin < archiveBegin)
                        {
                            iBegin = archiveBegin;
                        }
                        // Likewise, on the last archive day a slot that runs past the archive end
                        // is cut at the end second.
                        int archiveEnd = (int)tabItemPlayback.archiveMaxDateTime_remote.TimeOfDay.TotalSeconds;
                        if (RemotePbCalendar.SelectedDate.Value.Date.CompareTo(tabItemPlayback.archiveMaxDateTime_remote.Date) == 0 && iEnd > archiveEnd)
                        {
                            iEnd = archiveEnd;
                        }
                        #endregion
                        listPbItem.Add(new Time(iBegin, iEnd));
                        if (iBegin < drawStartTime)
                        {
                            drawStartTime = iBegin;
                        }
                        if (iEnd > drawEndTime)
                        {
                            drawEndTime = iEnd;
                        }
                    }
                    if (bits.Get(1))
                        listEventItem_motion.Add(new Time(iBegin, iEnd));
                    if (bits.Get(2))
                        listEventItem_alarm.Add(new Time(iBegin, iEnd));
                    if (bits.Get(3))
                        listEventItem_videoLoss.Add(new Time(iBegin, iEnd));
                }

                calendarIndex += CALENDAR_SEARCH_MAX_MINUTE;

                LListPbTime.Add(new ListTime(listPbItem));
                LListEventTime_motion.Add(new ListTime(listEventItem_motion));
                LListEventTime_alarm.Add(new ListTime(listEventItem_alarm));
                LListEventTime_videoLoss.Add(new ListTime(listEventItem_videoLoss));
            }
            return;
        }

        /// <summary>
        /// Fills the _Y lists from the day-before reply using the same slot layout. When that day
        /// is the archive's first day, slots before the archive start are moved onto it, and a slot
        /// ending before it collapses to zero length. With the start at 29100, slot 10 (6000..6600)
        /// becomes 29100..29100.
        /// </summary>
        private void OnGetPbDailyInfo_Yesterday(IntPtr retInfo)
        {
            if (retInfo == IntPtr.Zero)
                return;

            CMSSDK.stRetCalendarSearch calendar = (CMSSDK.stRetCalendarSearch)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stRetCalendarSearch));

            int calendarIndex = 0;
            int maxChnNum = tabItemPlayback.MaxChannelNum;
            maxChnNum = maxChnNum > 32 ? 32 : maxChnNum;

            for (int ch = 0; ch < maxChnNum; ch++)
            {
                List<Time> listPbItem = new List<Time>();
                List<Time> listEventItem_motion = new List<Time>();
                List<Time> listEventItem_alarm = new List<Time>();
                List<Time> listEventItem_videoLoss = new List<Time>();

                for (int i = 0; i < CALENDAR_SEARCH_MAX_MINUTE; ++i)
                {
                    byte[] data = BitConverter.GetBytes(calendar.iMinuteInfo[i + calendarIndex]);
                    BitArray bits = new BitArray(data);
                    int iBegin = (i * 600);
                    int iEnd = ((i + 1) * 600);

                    // pb have data
                    if (bits.Get(0))
                    {
                        #region Front day data have overlap on today's
                        int archiveBegin = (int)tabItemPlayback.archiveMinDateTime_remote.TimeOfDay.TotalSeconds;
                        if (RemotePbCalendar.SelectedDate.Value.Date.CompareTo(tabItemPlayback.archiveMinDateTime_remote.Date.AddDays(+1)) == 0)
                        {
                            if (iBegin < archiveBegin)
                            {
                                iBegin = archiveBegin;
                            }
                            if (iEnd < archiveBegin)
                            {
                                iEnd = archiveBegin;
                            }
                        }
                        #endregion
                        listPbItem.Add(new Time(iBegin, iEnd));
                        // Set from the first recorded slot found in channel order, which is the
                        // earliest slot of the lowest channel with data, not necessarily the
                        // earliest over all channels.
                        if (interval_Y == -1)
                            interval_Y = iBegin;
                    }
                    if (bits.Get(1))
                        listEventItem_motion.Add(new Time(iBegin, iEnd));
                    if (bits.Get(2))
                        listEventItem_alarm.Add(new Time(iBegin, iEnd));
                    if (bits.Get(3))
                        listEventItem_videoLoss.Add(new Time(iBegin, iEnd));
                }

                calendarIndex += CALENDAR_SEARCH_MAX_MINUTE;

                LListPbTime_Y.Add(new ListTime(listPbItem));
                LListEventTime_motion_Y.Add(new ListTime(listEventItem_motion));
                LListEventTime_alarm_Y.Add(new ListTime(listEventItem_alarm));
                LListEventTime_videoLoss_Y.Add(new ListTime(listEventItem_videoLoss));
            }
            return;
        }

        /// <summary>
        /// Fills the _T lists from the day-after reply. The last slot ends at 86399 instead of
        /// 86400 so it stays on that day. When that day is the archive's last day, slot starts and
        /// ends past the archive end are pulled back to it.
        /// </summary>
        private void OnGetPbDailyInfo_Tomorrow(IntPtr retInfo)
        {
            if (retInfo == IntPtr.Zero)
                return;

            CMSSDK.stRetCalendarSearch calendar = (CMSSDK.stRetCalendarSearch)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stRetCalendarSearch));

            int calendarIndex = 0;
            int maxChnNum = tabItemPlayback.MaxChannelNum;
            maxChnNum = maxChnNum > 32 ? 32 : maxChnNum;

            for (int ch = 0; ch < maxChnNum; ch++)
            {
                List<Time> listPbItem = new List<Time>();
                List<Time> listEventItem_motion = new List<Time>();
                List<Time> listEventItem_alarm = new List<Time>();
                List<Time> listEventItem_videoLoss = new List<Time>();

                for (int i = 0; i < CALENDAR_SEARCH_MAX_MINUTE; ++i)
                {
                    byte[] data = BitConverter.GetBytes(calendar.iMinuteInfo[i + calendarIndex]);
                    BitArray bits = new BitArray(data);
                    int iBegin = (i * 600);
                    int iEnd = ((i + 1) * 600);

                    if (i == CALENDAR_SEARCH_MAX_MINUTE - 1)
                    {
                        iEnd--;
                    }

                    // pb have data
                    if (bits.Get(0))
                    {
                        #region Tomorrow data have overlap on today's
                        int archiveEnd = (int)tabItemPlayback.archiveMaxDateTime_remote.TimeOfDay.TotalSeconds;
                        if (RemotePbCalendar.SelectedDate.Value.Date.CompareTo(tabItemPlayback.archiveMaxDateTime_remote.Date.AddDays(-1)) == 0)
                        {
                            if (iBegin > archiveEnd)
                            {
                                iBegin = archiveEnd;
                            }
                            if (iEnd > archiveEnd)
                            {
                                iEnd = archiveEnd;
                            }
                        }
                        #endregion

                        listPbItem.Add(new Time(iBegin, iEnd));

                        // Only slots starting before noon (43200 s) count. interval_T keeps the
                        // largest end among them, capped at 43200. Slots 0..600 and 3000..3600
                        // give 3600; slot 42600..43200 gives 43200.
                        if (iBegin < 43200)
                        {
                            // fix: 免得因為 0點時 溢位 -> 23:59:59
                            if (iEnd > interval_T)
                            {
                                if (iEnd > 43200)
                                    interval_T = 43200;
                                else
                                    interval_T = iEnd;
                            }
                        }
                    }
                    if (bits.Get(1))
                        listEventItem_motion.Add(new Time(iBegin, iEnd));
                    if (bits.Get(2))
                        listEventItem_alarm.Add(new Time(iBegin, iEnd));
                    if (bits.Get(3))
                        listEventItem_videoLoss.Add(new Time(iBegin, iEnd));
                }

                calendarIndex += CALENDAR_SEARCH_MAX_MINUTE;

                LListPbTime_T.Add(new ListTime(listPbItem));
                LListEventTime_motion_T.Add(new ListTime(listEventItem_motion));
                LListEventTime_alarm_T.Add(new ListTime(listEventItem_alarm));
                LListEventTime_videoLoss_T.Add(new ListTime(listEventItem_videoLoss));
            }
            return;
        }

        /// <summary>
        /// Redraws the tick labels with the playback tab's current range, alignment and zoom.
        /// </summary>
        private void DrawTickTimeText_remote()
        {
            tabItemPlayback.DrawTickTimeText_remote(tabItemPlayback.drawingRange, tabItemPlayback.alignmentType_remote, tabItemPlayback.zoomRatio);
        }

        /// <summary>
        /// Tick labels are drawn only once the selected day's step has built the per-channel lists.
        /// Adorners are cleared either way.
        /// </summary>
        public void RedrawingAll()
        {
            ClearAdorners();

            // 修正: server 回應連續 -> DrawTickTime -> PbSlider 會 > max
            if (LListPbTime.Count > 0)
                DrawTickTimeText_remote();
        }

        /// <summary>
        /// Clears the adorners on the remote slider; with false, the playback tab decides what to
        /// keep.
        /// </summary>
        private void ClearAdorners(bool bClearAll = true)
        {
            tabItemPlayback.ClearAdorners(remotePbStackPanel.PbSlider, bClearAll);
        }
        #endregion Calendar
        #endregion Event

        #region RemotePbMainExpanderContent
        #region Mode

        /// <summary>
        /// Forces both switches to checked (normal playback, timeline view). A change raises their
        /// Checked handlers, which rebuild the panels. The IP camera panels are hidden and the
        /// normal playback panels shown.
        /// </summary>
        public void ChangeToRemotePbMode()
        {
            //Mode
            if (PbFunctionToggleSwitch.IsChecked == false)
            {
                PbFunctionToggleSwitch.IsChecked = true;
            }
            if (PbTypeToggleSwitch.IsChecked == false)
            {
                PbTypeToggleSwitch.IsChecked = true;
            }
            PbTypeToggleSwitchPanel.Visibility = System.Windows.Visibility.Visible;
            PbFunctionToggleSwitchPanel.Visibility = System.Windows.Visibility.Visible;

            //Button
            remotePbStackPanel.IPCamMainStackPanel.Visibility = System.Windows.Visibility.Collapsed;//add by 20140605
            remotePbStackPanel.IPCamMainControlBar.Visibility = System.Windows.Visibility.Collapsed;//add by 20140605

            remotePbStackPanel.RemotePbMainStackPanel.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.RemotePbMainControlBar.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.ArchiveStopBtn.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The reverse of the button part of ChangeToRemotePbMode: the IP camera panels are shown
        /// and the normal playback panels hidden. The switches are not touched.
        /// </summary>
        public void ChangeToArchiveIPCamMode()//add by 20140605 for IPCamMode
        {
            //Button
            remotePbStackPanel.IPCamMainStackPanel.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.IPCamMainControlBar.Visibility = System.Windows.Visibility.Visible;

            remotePbStackPanel.RemotePbMainStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            remotePbStackPanel.RemotePbMainControlBar.Visibility = System.Windows.Visibility.Collapsed;
        }
        
        /// <summary>
        /// Switching to timeline view. Playback is stopped and one set of settings is stored before
        /// ChangeRemotePbUI rebuilds the panels. The event list grid is hidden and the timeline
        /// buttons are shown.
        /// </summary>
        private void PbTypeToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30 For TabItem close
            {
                return;
            }
            
            remotePbStackPanel.StopPlaying(false,true);
            if (PbFunctionToggleSwitch.IsChecked == true)
            {
                tabItemPlayback.SavePreRemotePbArchiveSettings();
            }
            else
            {
                tabItemPlayback.SavePreRemotePbSettings();
            }
            ChangeRemotePbUI(PbType.Playback);

            tabItemPlayback.PlaybackDisplayGrid.ListView.ListViewGrid.Visibility = System.Windows.Visibility.Collapsed;

            remotePbStackPanel.BarTimePanel.Visibility = System.Windows.Visibility.Visible;//2014/09/10
            remotePbStackPanel.helpBtn.Visibility = System.Windows.Visibility.Visible;

            remotePbStackPanel.TimeSelectBtn.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Switching to the event list. Playback is stopped, settings are stored, and the
        /// timeline-only buttons, including both archive buttons, are hidden.
        /// </summary>
        private void PbTypeToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30 For TabItem close
            {
                return;
            }

            remotePbStackPanel.StopPlaying(false, true);
            if (PbFunctionToggleSwitch.IsChecked == true)
            {
                tabItemPlayback.SavePreRemotePbSettings();
            }
            else
            {
                tabItemPlayback.SavePreRemotePbArchiveSettings();
            }
            ChangeRemotePbUI(PbType.Event);
            
            tabItemPlayback.PlaybackDisplayGrid.ListView.ListViewGrid.Visibility = System.Windows.Visibility.Visible;

            remotePbStackPanel.BarTimePanel.Visibility = System.Windows.Visibility.Collapsed;//2014/09/10
            remotePbStackPanel.helpBtn.Visibility = System.Windows.Visibility.Collapsed;

            remotePbStackPanel.TimeSelectBtn.Visibility = System.Windows.Visibility.Collapsed;
            remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Collapsed;
            remotePbStackPanel.ArchiveStopBtn.Visibility = System.Windows.Visibility.Collapsed;

        }

        /// <summary>
        /// Rebuilds the panels for timeline or event view. Timeline view asks for the month
        /// (skipped for a bookmark replay) and restores archive or normal settings by the function
        /// switch. Event view resets the slider and zoom and asks for events. Both resume play
        /// unless paused, and both finish by re-laying out the splitter and telling the stack panel
        /// which view is active.
        /// </summary>
        private void ChangeRemotePbUI(PbType pbType)
        {
            if (tabItemPlayback == null || RemotePbCalendar == null)
            {
                return;
            }

            if (pbType == PbType.Playback)
            {
                if (!remotePbStackPanel.IsReplayFromBk)
                {
                    this.RemotePbCalendar_DisplayDateChanged(null, null);//2014/12/26
                }
                remotePbStackPanel.StatusText.Text = "";
                remotePbStackPanel.iPercentage = 0;

                RemotePbCalendar.Visibility = System.Windows.Visibility.Visible;
                remotePbStackPanel.PlaybackBarStackPanel.Visibility = System.Windows.Visibility.Visible;
                remotePbStackPanel.PlaybackCanvasStackPanel.Visibility = System.Windows.Visibility.Visible;
                remotePbStackPanel.EventTypeSelectStackPanel.Visibility = System.Windows.Visibility.Visible;
                remotePbStackPanel.SliderPreBtn.Visibility = System.Windows.Visibility.Visible;
                remotePbStackPanel.SliderNextBtn.Visibility = System.Windows.Visibility.Visible;

                EventFilterBorder.Visibility = System.Windows.Visibility.Collapsed;
                remotePbStackPanel.EventListView.Visibility = System.Windows.Visibility.Collapsed;

                if (PbFunctionToggleSwitch.IsChecked == false)
                {
                    tabItemPlayback.RestorePreRemotePbArchiveSettings();
                    ArchiveValidTimeStackPanel.Visibility = System.Windows.Visibility.Visible;
                    PlaybackArchiveStackPanel.Visibility = System.Windows.Visibility.Visible;

                    ArchiveStartTimePanel.Visibility = System.Windows.Visibility.Visible;
                    ArchiveEndTimePanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    tabItemPlayback.RestorePreRemotePbSettings();
                    // In normal timeline view the stack panel stays disabled until a day timeline
                    // or expander enables it.
                    remotePbStackPanel.MainPanel.IsEnabled = false;
                }

                if (!tabItemPlayback.bPaused)//2014/09/22
                {
                    remotePbStackPanel.PlayBtn_Click(this, null);
                }
            }
            if (pbType == PbType.Event)
            {
                // The slider is set to the start and the zoom ratio to 1, so a later return to
                // timeline view starts unzoomed.
                remotePbStackPanel.PbSlider.Value = 0;

                if (!remotePbStackPanel.IsReplayFromBk)
                {
                    remotePbStackPanel.EventListView.Items.Clear();
                    tabItemPlayback.PlaybackDisplayGrid.ListView.RemoteListView.Items.Clear();
                    StartGetEventList();
                }

                //只有 playback 才處理 & 只有 event 才要做
                tabItemPlayback.zoomRatio = 1;
                tabItemPlayback.ClearAdorners(remotePbStackPanel.PbSlider);

                RemotePbCalendar.Visibility = System.Windows.Visibility.Collapsed;
                remotePbStackPanel.PlaybackBarStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                remotePbStackPanel.PlaybackCanvasStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                remotePbStackPanel.EventTypeSelectStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                ChannelSelectBorder.Visibility = System.Windows.Visibility.Collapsed;

                remotePbStackPanel.SliderPreBtn.Visibility = System.Windows.Visibility.Collapsed;
                remotePbStackPanel.SliderNextBtn.Visibility = System.Windows.Visibility.Collapsed;

                EventFilterBorder.Visibility = System.Windows.Visibility.Visible;
                remotePbStackPanel.EventListView.Visibility = System.Windows.Visibility.Visible;

                tabItemPlayback.ShowEventListView_remote();

                if (!tabItemPlayback.bPaused)
                {
                    remotePbStackPanel.PlayBtn_Click(this, null);
                }

                if (PbFunctionToggleSwitch.IsChecked == false)
                {
                    ArchiveValidTimeStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                    PlaybackArchiveStackPanel.Visibility = System.Windows.Visibility.Visible;//2014/10/02
                    ArchiveStartTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                    ArchiveEndTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // A zero-length drag makes the playback tab recompute the splitter layout for the
            // panels just shown or hidden.
            tabItemPlayback.PbGridSplitter_DragDelta(null, new DragDeltaEventArgs(0, 0));
            remotePbStackPanel.SetIsNormalPb(PbTypeToggleSwitch.IsChecked.Value);
            ClearAdorners();
        }

        /// <summary>
        /// Checked events can fire while XAML is still loading, before the playback tab and panels
        /// exist; those early events are ignored.
        /// </summary>
        private void RemotePbRadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/31
            {
                return;
            }
            if (PlaybackArchiveStackPanel == null)
            {
                return;
            }

            ChangeUIOnNormalMode(1);
        }

        private void RemotePbArchiveRadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/31
            {
                return;
            }
            if (PlaybackArchiveStackPanel == null)
            {
                return;
            }

            ChangeUIOnArchiveMode(0.2);
        }

        /// <summary>
        /// Leaves archive mode: the archive settings are stored and the normal ones restored.
        /// Slider, time text, transport bar, bookmark button, canvas and zoom controls are enabled
        /// again with the given opacity (1 from the radio button).
        /// </summary>
        private void ChangeUIOnNormalMode(double opacity)
        {
            ArchiveValidTimeStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            PlaybackArchiveStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            tabItemPlayback.ClearAdorners(remotePbStackPanel.PbSlider);

            tabItemPlayback.SavePreRemotePbArchiveSettings();
            tabItemPlayback.RestorePreRemotePbSettings();
            DrawTickTimeText_remote();//2014/08/15

            if (PbTypeToggleSwitch.IsChecked == true)
            {
                RemotePbCalendar.Visibility = System.Windows.Visibility.Visible;//2014/08/05
            }

            remotePbStackPanel.PbTimeText.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.TimeLineTriangleImg.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.ExportText.Visibility = System.Windows.Visibility.Collapsed;

            remotePbStackPanel.PbTimeText.Opacity = opacity;
            remotePbStackPanel.PbTimeText.IsEnabled = true;
            remotePbStackPanel.PbSlider.Opacity = opacity;
            remotePbStackPanel.PbSlider.IsEnabled = true;
            remotePbStackPanel.PlayControlBarPanel.Opacity = opacity;
            remotePbStackPanel.PlayControlBarPanel.IsEnabled = true;
            remotePbStackPanel.BookmarkBtn.Opacity = opacity;
            remotePbStackPanel.BookmarkBtn.IsEnabled = true;
            remotePbStackPanel.PlaybackCanvasStackPanel.Opacity = opacity;
            remotePbStackPanel.PlaybackCanvasStackPanel.IsEnabled = true;
            remotePbStackPanel.ZoomControlStackPanel.Opacity = opacity;
            remotePbStackPanel.ZoomControlStackPanel.IsEnabled = true;

            tabItemPlayback.PbGridSplitter_DragDelta(null, new DragDeltaEventArgs(0, 0));
        }

        /// <summary>
        /// Enters archive mode: playback stops, the valid archive range is shown and the pickers
        /// are refilled. Normal settings are stored only once the playback tab has finished its
        /// start-up. Slider, time text, transport bar and bookmark button are dimmed to the given
        /// opacity (0.2) and disabled.
        /// </summary>
        private void ChangeUIOnArchiveMode(double opacity)
        {
            remotePbStackPanel.StopPlaying(false,false);
            
            ArchiveValidStartTimeText.Text = tabItemPlayback.archiveMinDateTime_remote.ToString("yyyy/MM/dd-HH:mm:ss");
            ArchiveValidEndTimeText.Text = tabItemPlayback.archiveMaxDateTime_remote.ToString("yyyy/MM/dd-HH:mm:ss");
            RefreshArchiveTime();
            if (tabItemPlayback.IsInitialCompelte())
            {
                tabItemPlayback.SavePreRemotePbSettings();
            }

            tabItemPlayback.ClearAdorners(remotePbStackPanel.PbSlider);
            DrawTickTimeText_remote();//2014/08/15
            
            PlaybackArchiveStackPanel.Visibility = System.Windows.Visibility.Visible;
            if (PbTypeToggleSwitch.IsChecked == true)
            {
                ArchiveValidTimeStackPanel.Visibility = System.Windows.Visibility.Visible;
                ArchiveStartTimePanel.Visibility = System.Windows.Visibility.Visible;
                ArchiveEndTimePanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                tabItemPlayback.ClearAdorners(remotePbStackPanel.PbSlider);
                ArchiveStartTimePanel.Visibility = System.Windows.Visibility.Collapsed;
                ArchiveEndTimePanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Visible;
            remotePbStackPanel.ExportText.Visibility = System.Windows.Visibility.Visible;

            remotePbStackPanel.PbTimeText.Visibility = System.Windows.Visibility.Collapsed;
            remotePbStackPanel.TimeLineTriangleImg.Visibility = System.Windows.Visibility.Collapsed;
            remotePbStackPanel.PbTimeText.Opacity = opacity;
            remotePbStackPanel.PbTimeText.IsEnabled = false;

            remotePbStackPanel.PbSlider.Opacity = opacity;
            remotePbStackPanel.PbSlider.IsEnabled = false;
            remotePbStackPanel.PlayControlBarPanel.Opacity = opacity;
            remotePbStackPanel.PlayControlBarPanel.IsEnabled = false;
            remotePbStackPanel.BookmarkBtn.Opacity = opacity;
            remotePbStackPanel.BookmarkBtn.IsEnabled = false;

            tabItemPlayback.RestorePreRemotePbArchiveSettings();

            tabItemPlayback.PbGridSplitter_DragDelta(null, new DragDeltaEventArgs(0, 0));
        }

        /// <summary>
        /// The pickers are first set to the default DateTime, then to the selected date plus the
        /// time of day of the draw range. A draw range of 08:00..17:30 gives the selected date at
        /// 08:00:00 and 17:30:00. After a day change by canvas, the stack panel's fixed start and
        /// end are used instead.
        /// </summary>
        private void RefreshArchiveTime()
        {
            PlaybackArchiveStartTime.Value = new DateTime();
            PlaybackArchiveEndTime.Value = new DateTime();
            PlaybackArchiveStartTime.CustomFormat = "yyyy/MM/dd HH:mm:ss";
            PlaybackArchiveEndTime.CustomFormat = "yyyy/MM/dd HH:mm:ss";

            if (!tabItemPlayback.bChangeDayByCanvas)
            {
                PlaybackArchiveEndTime.Value = RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(drawEndDateTime.TimeOfDay.TotalSeconds);
                PlaybackArchiveStartTime.Value = RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(drawStartDateTime.TimeOfDay.TotalSeconds);//2014/08/08
            }
            else
            {
                PlaybackArchiveEndTime.Value = remotePbStackPanel.ArchiveEndTime_Fix;
                PlaybackArchiveStartTime.Value = remotePbStackPanel.ArchiveStartTime_Fix;
            }
        }

        /// <summary>
        /// Zooms the timeline in, one slider step at a time from 0 up to at most 8, while the
        /// archive range still fits twice into the visible window. The window is 86400 divided by
        /// zoomRatio as it stands after each step, using integer division.
        /// </summary>
        public void AutoScaleArchiveRange()
        {
            DateTime startDateTime = PlaybackArchiveStartTime.Value.Value;
            DateTime endDateTime = PlaybackArchiveEndTime.Value.Value;
            bool bToUnix0 = false;
            bool bToUnix59 = false;
            // bToUnix0 is set when the start lies before 00:00 of the selected date, and bToUnix59
            // when the end lies on a day after the selected date.
            if (RemotePbCalendar.SelectedDate.Value.Date.CompareTo(startDateTime) > 0)
            {
                bToUnix0 = true;
            }
            if (RemotePbCalendar.SelectedDate.Value.Date.CompareTo(endDateTime.Date) < 0)
            {
                bToUnix59 = true;
            }

            if (tabItemPlayback.bAutoScaleArchiveRange)
            {
                remotePbStackPanel.ZoomSlider.Value = 0;
                int range = (int)(endDateTime - startDateTime).TotalSeconds;

                while (remotePbStackPanel.ZoomSlider.Value < 8)
                {
                    int pbSliderMax = PB_SLIDER_SECONDS / tabItemPlayback.zoomRatio;
                    int middle = pbSliderMax / 2;

                    // range in screen
                    if (range * 2 > pbSliderMax)
                    {
                        break;
                    }
                    if (bToUnix0)
                    {
                        // For a range starting before the selected day, zooming stops once the
                        // half window is no more than twice the seconds left after the start. A
                        // start at 23:00 leaves 3600 s, so zooming stops when middle drops to 7200
                        // or below.
                        if (middle <= (PB_SLIDER_SECONDS - (startDateTime.TimeOfDay.TotalSeconds)) * 2)
                        {
                            break;
                        }
                    }
                    if (bToUnix59)
                    {
                        // For a range ending after the selected day, zooming stops once the half
                        // window is no more than twice the end's time of day.
                        if (middle <= endDateTime.TimeOfDay.TotalSeconds * 2)
                        {
                            break;
                        }
                    }
                    // go
                    remotePbStackPanel.ZoomSlider.Value++;
                }
            }
        }

        /// <summary>
        /// The draw range as seconds from midnight of the selected day.
        /// </summary>
        public Time GetArchiveRange()
        {
            return new Time((int)(this.drawStartDateTime.TimeOfDay.TotalSeconds), (int)(this.drawEndDateTime.TimeOfDay.TotalSeconds));
        }
        #endregion Mode
        #region ChannelSelect

        /// <summary>
        /// Each check box change raises that box's own handlers, one per channel.
        /// </summary>
        private void ChannelSelectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<CheckBox> checkBoxs = ChannelSelectWrapPanel.Children.OfType<CheckBox>();
            foreach (CheckBox chItem in checkBoxs)
            {
                chItem.IsChecked = true;
            }
        }

        private void ChannelClearAllBtn_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<CheckBox> checkBoxs = ChannelSelectWrapPanel.Children.OfType<CheckBox>();
            foreach (CheckBox chItem in checkBoxs)
            {
                chItem.IsChecked = false;
            }
        }
        #endregion ChannelSelect

        #region EventFilter

        /// <summary>
        /// Builds the filters from the selected event: time from its trigger second to one second
        /// later, channel index Channel − 1 (items count channels from 1, the combo from 0), and
        /// the mapped event type. Checking each box raises its Checked handler, which during a
        /// bookmark replay returns before requesting events.
        /// </summary>
        public void InitSearchSettingByBookmark()
        {
            RemoteEventItem listEventItem = remotePbStackPanel.EventListView.SelectedItem as RemoteEventItem;
            if (listEventItem != null)
            {
                EventSearchByStartDatePicker.Value = tabItemPlayback.ConvertFromUnixTimestamp(listEventItem.TriggerTime);
                EventSearchByEndDatePicker.Value = tabItemPlayback.ConvertFromUnixTimestamp(listEventItem.TriggerTime + 1);
                SearchByTimeCheckBox.IsChecked = true;
                tabItemPlayback.bEventListFiltByTime_remote = true;


                EventSearchByChannelCombo.SelectedIndex = listEventItem.Channel - 1;
                SearchByChannelCheckBox.IsChecked = true;
                tabItemPlayback.bEventListFiltByChannel_remote = true;


                EventSearchByTypeCombo.SelectedIndex = RemoteEventItem.ToDeviceEventType(listEventItem.Type);
                SearchByTypeCheckBox.IsChecked = true;
                tabItemPlayback.bEventListFiltByType_remote = true;
            }
        }

        /// <summary>
        /// Empty pickers (null or the default DateTime) are filled with the site's filter limits
        /// before filtering. During a bookmark replay the method stops there; otherwise the time
        /// flag is set and a new list is requested.
        /// </summary>
        private void SearchByTimeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30 For TabItem close
            {
                return;
            }

            if (EventSearchByStartDatePicker.Value == null || EventSearchByStartDatePicker.Value.Value.Equals(new DateTime()))
            {
                EventSearchByStartDatePicker.Value = tabItemPlayback.filterMinDateTime_remote;
            }
            if (EventSearchByEndDatePicker.Value == null || EventSearchByEndDatePicker.Value.Value.Equals(new DateTime()))
            {
                EventSearchByEndDatePicker.Value = tabItemPlayback.filterMaxDateTime_remote;
            }

            if (remotePbStackPanel.IsReplayFromBk)
                return;

            if (EventSearchByStartDatePicker.Value != null || EventSearchByEndDatePicker.Value != null)
            {
                tabItemPlayback.bEventListFiltByTime_remote = true;
                StartGetEventList();
            }
        }

        /// <summary>
        /// Drops the time filter and requests the unfiltered list, except during a bookmark replay.
        /// </summary>
        private void SearchByTimeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30
            {
                return;
            }

            tabItemPlayback.bEventListFiltByTime_remote = false;

            if (!remotePbStackPanel.IsReplayFromBk)
                StartGetEventList();
        }


        /// <summary>
        /// With no channel chosen, the first channel is selected so the filter has a value. The
        /// request follows unless a bookmark replay is running.
        /// </summary>
        private void SearchByChannelCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30 For TabItem close
            {
                return;
            }

            if (EventSearchByChannelCombo.SelectedItem == null)
            {
                EventSearchByChannelCombo.SelectedIndex = 0;
            }

            if (remotePbStackPanel.IsReplayFromBk)
                return;

            if (EventSearchByChannelCombo.SelectedItem != null)
            {
                tabItemPlayback.bEventListFiltByChannel_remote = true;
                StartGetEventList();
            }
        }

        private void SearchByChannelCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30
            {
                return;
            }

            tabItemPlayback.bEventListFiltByChannel_remote = false;

            if (!remotePbStackPanel.IsReplayFromBk)
                StartGetEventList();
        }

        /// <summary>
        /// With no type chosen, the first type is selected; the rest matches the channel handler.
        /// </summary>
        private void SearchByTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30 For TabItem close
            {
                return;
            }

            if (EventSearchByTypeCombo.SelectedItem == null)
            {
                EventSearchByTypeCombo.SelectedIndex = 0;
            }

            if (remotePbStackPanel.IsReplayFromBk)
                return;

            if (EventSearchByTypeCombo.SelectedItem != null)
            {
                tabItemPlayback.bEventListFiltByType_remote = true;
                StartGetEventList();
            }
        }

        private void SearchByTypeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)//2014/08/30
            {
                return;
            }

            tabItemPlayback.bEventListFiltByType_remote = false;

            if (!remotePbStackPanel.IsReplayFromBk)
                StartGetEventList();
        }

        // 只能 selected change 觸發 不然會影響 前一頁 後一頁
        private void EventSearchByChannelCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // IsChecked != false also passes the indeterminate state. A new channel refetches the
            // list only while the channel filter is on and no bookmark replay is running.
            if (tabItemPlayback != null && SearchByChannelCheckBox.IsChecked != false)
            {
                if (!remotePbStackPanel.IsReplayFromBk)
                    StartGetEventList();
            }
        }

        /// <summary>
        /// Same rule for the type filter.
        /// </summary>
        private void EventSearchByTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabItemPlayback != null && SearchByTypeCheckBox.IsChecked != false)
            {
                if (!remotePbStackPanel.IsReplayFromBk)
                    StartGetEventList();
            }

        }

        /// <summary>
        /// Keeps the time of day already in the archive start field and swaps only the date.
        /// 14:30:00 stays 14:30:00 on the newly picked day; an empty field gives midnight.
        /// </summary>
        private void ArchiveStartPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double sec = 0;
            if (PlaybackArchiveStartTime.Value.HasValue)
            {
                sec = PlaybackArchiveStartTime.Value.Value.TimeOfDay.TotalSeconds;
            }
            PlaybackArchiveStartTime.Value = ArchiveStartPicker.SelectedDate.Value.Date.AddSeconds(sec);
        }

        /// <summary>
        /// Same for the archive end field.
        /// </summary>
        private void ArchiveEndPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double sec = 0;
            if (PlaybackArchiveEndTime.Value.HasValue)
            {
                sec = PlaybackArchiveEndTime.Value.Value.TimeOfDay.TotalSeconds;
            }
            PlaybackArchiveEndTime.Value = ArchiveEndPicker.SelectedDate.Value.Date.AddSeconds(sec);

        }

        /// <summary>
        /// Same for the event filter start field.
        /// </summary>
        private void FilterStartPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double sec = 0;
            if (EventSearchByStartDatePicker.Value.HasValue)
            {
                sec = EventSearchByStartDatePicker.Value.Value.TimeOfDay.TotalSeconds;
            }
            EventSearchByStartDatePicker.Value = FilterStartPicker.SelectedDate.Value.Date.AddSeconds(sec);
        }

        /// <summary>
        /// Same for the event filter end field.
        /// </summary>
        private void FilterEndPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double sec = 0;
            if (EventSearchByEndDatePicker.Value.HasValue)
            {
                sec = EventSearchByEndDatePicker.Value.Value.TimeOfDay.TotalSeconds;
            }
            EventSearchByEndDatePicker.Value = FilterEndPicker.SelectedDate.Value.Date.AddSeconds(sec);
        }

        #endregion EventFilter

        #region Expander
        /// <summary>
        /// Marking the event handled stops it bubbling to enclosing expanders. Opening normal
        /// playback sets both switches on, closes the other expanders, minimises and locks the
        /// splitter, and picks a split suited to the channel count. The stack panel is enabled for
        /// a connected loaded site, and the archive button is shown only for NVR and DVR sites.
        /// </summary>
        private void RemoteNormal_Expanded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            PbFunctionToggleSwitch.IsChecked = true;
            PbTypeToggleSwitch.IsChecked = true;

            RemotePbMainExpanderContent.Visibility = System.Windows.Visibility.Visible;//2014/06/18

            RemoteEvent.IsExpanded = false;
            RemoteExport.IsExpanded = false;

            RemoteEvent.SetValue(DockPanel.DockProperty, Dock.Bottom);//2014/08/02

            #region split slider
            if (!tabItemPlayback.bSplitterMinimize)
            {
                tabItemPlayback.PbGridSplitter_MouseDoubleClick(null, null);
            }
            tabItemPlayback.PbGridSplitter.IsEnabled = false;
            #endregion split slider

            #region split mode close or tri
            int maxChannelNum = remotePbStackPanel.CurPbMaxChNum;            

            // GetSuitableSplitMode picks the split from the channel count. The split is changed
            // only when it differs, so an unchanged layout is not rebuilt.
            VMS.CustomizeUtility.DisplayGrid.eSpiltMode suiteSplit = VMS.CustomizeUtility.DisplayGrid.SplitToolBar.GetSuitableSplitMode(maxChannelNum, VMS.CustomizeUtility.DisplayGrid.eSpiltMode.split_4);

            if (tabItemPlayback.PlaybackDisplayGrid.splitToolbar.CurrentSplit != suiteSplit)
                tabItemPlayback.PlaybackDisplayGrid.splitToolbar.SetSplit(suiteSplit, 0, false);
            #endregion split mode close or tri

            if (oldSiteItem != null && oldSiteItem.GetSiteInfo().IsConnected)//2014/08/27
            {
                remotePbStackPanel.MainPanel.IsEnabled = true;
            }
            ClearAdorners();
            DrawTickTimeText_remote();

            int tmpUid = GetSiteUid();
            SiteInfo tmpSiteInfo = SiteManager.GetSitefromUID(tmpUid);

            #region archive button problem
            if (tmpSiteInfo == null)
            {
                remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            else if (tmpSiteInfo.eType == CMSSDK.DeviceType.NVR || tmpSiteInfo.eType == CMSSDK.DeviceType.DVR)
                remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Visible;
            else
                remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Collapsed;
            #endregion archive button problem
        }

        /// <summary>
        /// When the expander closes, the other headers are restored from resources and any export
        /// time selection and its adorner are dropped.
        /// </summary>
        private void RemoteNormal_Collapsed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            SetAllCollapsedStatus();
            RemoteEvent.Header = FindResource("RemoteEventStr");
            RemoteExport.Header = FindResource("RemoteArchiveStr");
            remotePbStackPanel.bInTimeSelectState = false;
            remotePbStackPanel.ClearExportAdorner();
        }

        private void RemoteNormal_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // As for the local expanders: a click while archiving or converting asks to stop it,
            // and a refusal cancels the click.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                tabItemPlayback.ChangeExpanderWhileArchving(e);
            }
        }

        /// <summary>
        /// Opening the event list sets function on and type off, closes the other expanders, locks
        /// the splitter, uses a single view and hides the archive button.
        /// </summary>
        private void RemoteEvent_Expanded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            
            PbFunctionToggleSwitch.IsChecked = true;
            PbTypeToggleSwitch.IsChecked = false;


            RemotePbMainExpanderContent.Visibility = System.Windows.Visibility.Visible;//2014/06/18

            RemoteNormal.IsExpanded = false;
            RemoteExport.IsExpanded = false;

            RemoteEvent.SetValue(DockPanel.DockProperty, Dock.Top);//2014/08/02
            RemoteExport.SetValue(DockPanel.DockProperty, Dock.Bottom);//2014/08/02

            #region split slider
            if (!tabItemPlayback.bSplitterMinimize)
            {
                tabItemPlayback.PbGridSplitter_MouseDoubleClick(null, null);//先縮小
            }
            tabItemPlayback.PbGridSplitter.IsEnabled = false;
            #endregion split slider

            #region split mode close
            if (tabItemPlayback.PlaybackDisplayGrid.splitToolbar.CurrentSplit != VMS.CustomizeUtility.DisplayGrid.eSpiltMode.split_1)
            {
                tabItemPlayback.PlaybackDisplayGrid.splitToolbar.SetSplit(VMS.CustomizeUtility.DisplayGrid.eSpiltMode.split_1, 0, false);//2015/03/02
            }
            #endregion split mode close


            remotePbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void RemoteEvent_Collapsed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            SetAllCollapsedStatus();
        }

        private void RemoteEvent_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // As for the local expanders: a click while archiving or converting asks to stop it,
            // and a refusal cancels the click.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                tabItemPlayback.ChangeExpanderWhileArchving(e);
            }
        }

        /// <summary>
        /// When normal playback is open, this click does not open export: normal is closed, the
        /// event expander is opened instead, and the method returns. Otherwise the switches are set
        /// for archive in timeline view (function off, type on) and the stack panel is enabled for
        /// a connected loaded site.
        /// </summary>
        private void RemoteExport_Expanded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (this.RemoteNormal.IsExpanded)
            {              
                this.RemoteNormal.IsExpanded = false;
                this.RemoteEvent.IsExpanded = true;
                return;
            }
            
            PbFunctionToggleSwitch.IsChecked = false;
            PbTypeToggleSwitch.IsChecked = true;

            RemotePbMainExpanderContent.Visibility = System.Windows.Visibility.Visible;//2014/06/18

            RemoteNormal.IsExpanded = false;
            RemoteEvent.IsExpanded = false;

            RemoteEvent.SetValue(DockPanel.DockProperty, Dock.Top);//2014/08/02
            RemoteExport.SetValue(DockPanel.DockProperty, Dock.Top);//2014/08/02

            #region split slider
            if (!tabItemPlayback.bSplitterMinimize)
            {
                tabItemPlayback.PbGridSplitter_MouseDoubleClick(null, null);//先縮小
            }
            tabItemPlayback.PbGridSplitter.IsEnabled = false;
            #endregion split slider
            
            #region archive problem
            if (oldSiteItem != null && oldSiteItem.GetSiteInfo().IsConnected)
            {
                remotePbStackPanel.MainPanel.IsEnabled = true;
            }
            #endregion archive problem        
        }

        private void RemoteExport_Collapsed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            SetAllCollapsedStatus();
        }

        private void RemoteExport_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // As for the local expanders: a click while archiving or converting asks to stop it,
            // and a refusal cancels the click.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                tabItemPlayback.ChangeExpanderWhileArchving(e);
            }
        }

        /// <summary>
        /// Acts only when all three expanders are closed: both lower expanders dock to the top and
        /// the shared content is hidden.
        /// </summary>
        private void SetAllCollapsedStatus()
        {
            if ((!this.RemoteNormal.IsExpanded) && (!this.RemoteEvent.IsExpanded) && (!this.RemoteExport.IsExpanded))
            {
                RemoteEvent.SetValue(DockPanel.DockProperty, Dock.Top);//2014/08/02
                RemoteExport.SetValue(DockPanel.DockProperty, Dock.Top);//2014/08/02
                
                RemotePbMainExpanderContent.Visibility = System.Windows.Visibility.Collapsed;//2014/06/18
            }
        }

        /// <summary>
        /// Re-enables the three expanders; their expanded state is left as it is.
        /// </summary>
        public void EnableAllExpander()
        {
            RemoteNormal.IsEnabled = true;
            RemoteEvent.IsEnabled = true;
            RemoteExport.IsEnabled = true;
        }

        /// <summary>
        /// Closes the three expanders and hides the shared content. IsEnabled is not changed.
        /// </summary>
        public void DisableAllExpander()
        {
            RemoteNormal.IsExpanded = false;
            RemoteEvent.IsExpanded = false;
            RemoteExport.IsExpanded = false;

            RemotePbMainExpanderContent.Visibility = System.Windows.Visibility.Collapsed;//2014/06/18
        }
        #endregion

        /// <summary>
        /// Sends the month search for the displayed month. It skips a default-date change (the
        /// RefreshCalendar reset), views other than timeline, and the case with no connected loaded
        /// site. It shows the overlay, adjusts the speed slider for the NVR type, and blanks the
        /// highlights until the reply arrives.
        /// </summary>
        public void RemotePbCalendar_DisplayDateChanged(object sender, CalendarDateChangedEventArgs e)
        {
            if (e != null && e.AddedDate != null && e.AddedDate.Value.Equals(new DateTime())) return;
            if (PbTypeToggleSwitch.IsChecked != true || oldSiteItem == null || oldSiteItem.GetSiteInfo().IsConnected == false) return;
            SiteInfo siteInfo = oldSiteItem.GetSiteInfo();

            if (!bGetInfo)
            {
                //loading animation
                if (!bShowingLoadAni)
                {
                    ShowCanvasLoading();
                }

                DateTime dateTimeData = RemotePbCalendar.DisplayDate;
                if (siteInfo.nvrType == CMSSDK.NVRType.NEW_NVR)
                {
                    // For NEW_NVR the date is moved to the 1st at midnight: the 17th gives
                    // AddDays(−16), which is the 1st, and is then rebuilt without a time. Other
                    // types send the display date as it is.
                    dateTimeData = RemotePbCalendar.DisplayDate.AddDays(-(dateTimeData.Day - 1));
                    dateTimeData = new DateTime(dateTimeData.Year, dateTimeData.Month, 1);
                }

                if (siteInfo.nvrType == CMSSDK.NVRType.NEW_NVR)//2014/12/30
                {
                    remotePbStackPanel.quarterLabel.Opacity = 1.0;
                    remotePbStackPanel.halfLabel.Opacity = 1.0;

                    // NEW_NVR sites get a disabled, half-dimmed speed slider and labels. Other
                    // types get the slider enabled with the normal, double and quadruple labels at
                    // full opacity.
                    remotePbStackPanel.SpeedSlider.IsEnabled = false;
                    remotePbStackPanel.SpeedSlider.Opacity = 0.5;
                    remotePbStackPanel.quarterLabel.Opacity = 0.5;
                    remotePbStackPanel.halfLabel.Opacity = 0.5;
                    remotePbStackPanel.singleLabel.Opacity = 0.5;
                    remotePbStackPanel.doubleLabel.Opacity = 0.5;
                    remotePbStackPanel.quadrupleLabel.Opacity = 0.5;
                }
                else
                {
                    remotePbStackPanel.quarterLabel.Opacity = 0.5;
                    remotePbStackPanel.halfLabel.Opacity = 0.5;

                    remotePbStackPanel.SpeedSlider.IsEnabled = true;
                    remotePbStackPanel.SpeedSlider.Opacity = 1.0;
                    remotePbStackPanel.singleLabel.Opacity = 1.0;
                    remotePbStackPanel.doubleLabel.Opacity = 1.0;
                    remotePbStackPanel.quadrupleLabel.Opacity = 1.0;
                }

                long tSearchTime = tabItemPlayback.ConvertToUnixTimestamp(dateTimeData);

                int searchLen = sizeof(long);
                IntPtr targetTime = Marshal.AllocHGlobal(searchLen);
                Marshal.WriteInt64(targetTime, 0, tSearchTime);

                // Marked as a month search just before sending, so the callback routes the reply
                // to OnGetCalendarSearch.
                getCalendarType = CMSSDK.GET_CALENDAR_TYPE.MONTH_INFO;
                try { SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_GET_CALENDAR_SEARCH, targetTime, searchLen, oldSiteItem.GetSiteInfo().UID, cmdCallback, false); }
                catch (System.Exception ee) { Console.WriteLine("SendCommand Exception"); }
                finally { Marshal.FreeHGlobal(targetTime); }

                ClearDateBk(false);

                return;
            }
        }
        #endregion RemotePbMainExpanderContent

        #region Set UI
        /// <summary>
        /// Selecting the first site raises SelectionChanged, which logs in and loads that site.
        /// </summary>
        public void SetSiteComboAtFirst()
        {
            if (RemoteSiteCombo.SelectedIndex == -1)
            {
                RemoteSiteCombo.SelectedIndex = 0;
            }
        }

        #endregion Set UI

        #region PreventWheel
        /// <summary>
        /// While the combo has focus, the mouse wheel is swallowed so scrolling cannot switch sites
        /// and start a new login.
        /// </summary>
        private void RemoteSiteCombo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (RemoteSiteCombo.IsFocused)
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
