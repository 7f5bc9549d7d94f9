/*
 * Shows the devices found by a native network search next to the configured sites. It lets the
 * user tick devices to turn them into sites, edit their address, ports, account and protocol, and
 * keep a default account for each device type. Native callbacks build a DeviceInfo for each search
 * hit and queue it to the UI thread, where AddDeviceSearchList filters it into DeviceSearchList;
 * that one collection feeds both the details grid and the image view. Ticking or unticking a row
 * goes through ProcessItem. ProcessItem adds the device to SiteList and SiteManager, or removes it
 * from them, and keeps sites at the front of DeviceSearchList. The static pThis lets the static
 * SDK callbacks reach the live tab, and the bDeviceLayoutModify and bSiteAddOrRemove flags put off
 * saving until keyboard focus leaves the tab. On load, the layout and default accounts are read
 * before InitialDeviceSearch allocates the native search block, which CloseDeviceSearch frees.
 */
using fastJSON;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Linq;
using VMS.TabItems.LiveView;
using VMS.TextItems;

namespace VMS.TabItems.DeviceSetting
{
    /// <summary>
    /// DeviceSettingTab.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class TabItemDeviceSetting : ChromeTab.ChromeTabItem
    {
        /// <summary>
        /// The tab instance that the static SDK callbacks and static helpers reach. The constructor
        /// and Loaded set it, and Unload clears it only while it still points at this instance.
        /// </summary>
        public static TabItemDeviceSetting pThis;

        /// <summary>
        /// Runs DeviceSearch on every tick, at the RefreshTime interval in seconds. RefreshTimer
        /// sets it back to null when auto refresh is turned off.
        /// </summary>
        private DispatcherTimer DeviceSearchTimer = null;
        /// <summary>
        /// Calls GetSnapShot every GET_SNAPSHOT_DURATION seconds (30) to ask each IP cam row for a
        /// new picture.
        /// </summary>
        private DispatcherTimer SnapshotTimer = null;
        /// <summary>
        /// Static, so that other code can read through bSelected whether this tab is the selected
        /// one, without holding the instance.
        /// </summary>
        private static bool _bSelected = false;
        private static readonly int GET_SNAPSHOT_DURATION = 30;

        /// <summary>
        /// Each DeviceSearch tick counts every entry down and drops the entries whose IsNotExist
        /// reports true. SetSnapshotImage also hands pictures to entries here that match by IP.
        /// </summary>
        private ObservableCollection<DeviceInfo> TempList = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// The one collection bound to both DeviceSearchListGrid and ImageListView. Sites sit at
        /// indices 0 to SiteList.Count - 1, and search results that are not sites follow them.
        /// </summary>
        private ObservableCollection<DeviceInfo> DeviceSearchList = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// The rows that are sites, in the same order as the front of DeviceSearchList. Each one is
        /// also in DeviceSearchList.
        /// </summary>
        private ObservableCollection<DeviceInfo> SiteList = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// The default credentials, one entry per device type: type value t reads entry t - 1. The
        /// list comes from the layout file, or Loaded builds it with five entries.
        /// </summary>
        private ObservableCollection<DeviceAccountInfo> DefaultDeviceAccountList = null;
        /// <summary>
        /// Alive only while loading or saving. Loaded sets it back to null, and
        /// OnIsKeyboardFocusWithinChanged makes a fresh one for each save.
        /// </summary>
        private DeviceLayoutConfig DeviceConfig = null;
        private readonly string sLayoutPath = MainWindow.sSettingFolder + "\\" + "DeviceSettingLayout.json";
        /// <summary>
        /// Set by any change to a saved UI setting. OnIsKeyboardFocusWithinChanged reads it to
        /// decide whether to write the layout file once focus leaves the tab.
        /// </summary>
        private bool bDeviceLayoutModify = false;
        /// <summary>
        /// Set when the site table needs writing again. OnIsKeyboardFocusWithinChanged or
        /// ConnectSiteDelegate writes the table and clears the flag.
        /// </summary>
        private bool bSiteAddOrRemove = false;
        /// <summary>
        /// Folder of the per-site files, each named after its site's UID, as in "&lt;UID&gt;.json".
        /// </summary>
        private static readonly string sSiteInfoPath = MainWindow.sDeviceFolder + "\\";
        /// <summary>
        /// True while ptrStruct holds a native copy of stDeviceParam. It stops InitialDeviceSearch
        /// from allocating twice and stops CloseDeviceSearch from freeing twice, and DeviceSearch
        /// does nothing until it is set.
        /// </summary>
        private bool bSetDeviceSearchParam = false;
        /// <summary>
        /// Until Loaded finishes, PrintOperatorLog writes nothing, so controls set from the saved
        /// layout leave no operator log entries.
        /// </summary>
        private bool m_bInitial_Finish = false;
        /// <summary>
        /// Cleared while code writes credentials into a row, so that SetFlagToCustomize does not
        /// take those writes as a user edit and turn off UseDefault.
        /// </summary>
        private bool bUserInput = true;

        /// <summary>
        /// Which of the two views shows the list. DisplayModeSwitch_Click applies it, and the
        /// layout file stores it.
        /// </summary>
        public ListDeviceMode DisplayMode = ListDeviceMode.DetailsView;

        /// <summary>
        /// Whether the grid shows the snapshot column. ShowSnapshot_Click flips it and applies it,
        /// and the layout file stores it.
        /// </summary>
        public bool ShowAllSnapshot { get; set; }

        /// <summary>
        /// When set, AddToSiteList unchecks this box after each add.
        /// </summary>
        private CheckBox pSelectionBox = null;
        /// <summary>
        /// The row last clicked in either view, set before any channel setup or ProcessItem runs
        /// for it.
        /// </summary>
        public DeviceInfo SelectedDeviceItem = null;
        /// <summary>
        /// Set by each keystroke in the default account or password box. The lost-focus handler
        /// reads it and clears it, so each edit leaves one log entry.
        /// </summary>
        private bool m_bPrintDefaultInfoChangedToLog = false;
        /// <summary>
        /// InitialDeviceSearch fills in the search callback and copies the struct into unmanaged
        /// memory. Changes made to this managed struct after the copy do not reach the native side.
        /// </summary>
        CMSSDK.stDeviceSearchParam stDeviceParam = new CMSSDK.stDeviceSearchParam();

        // get unmanaged code memory
        IntPtr ptrStruct;

        /// <summary>
        /// Finds the site row whose SiteInfo has the given UID. It returns null when no tab
        /// instance exists or no site matches, and it skips rows whose GetSiteInfo returns null.
        /// </summary>
        public static DeviceInfo GetDeviceInfo(int uid)
        {
            if (pThis == null) return null;
            return pThis.SiteList.FirstOrDefault(d =>
            {
                var si = d.GetSiteInfo();
                return null != si && si.UID == uid;
            });
        }

        public static bool bSelected
        {
            get
            {
                return _bSelected;
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            // Kept in the static field so that bSelected can answer without a reference to the
            // tab.
            _bSelected = true;
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            _bSelected = false;
        }

        /// <summary>
        /// The delegates handed to the native side are kept in instance fields so that they stay
        /// referenced, and out of reach of garbage collection, for as long as the tab lives while
        /// native code may still call them.
        /// </summary>
        CMSSDK.DISCONNECT_ALL_SITE_CALLBACK disconnectAllSiteCallback;
        CMSSDK.DISCONNECT_SITE_CALLBACK disconnectSiteCallback;
        CMSSDK.CONNECT_SITE_CALLBACK connectSiteCallback;
        CMSSDK.CHANGE_CONNECT_METHOD_CALLBACK changeConnectMethodCallback;

        /// <summary>
        /// Starts DeviceSearchList and SiteList with the same sites in the same order, each marked
        /// ticked and in both lists, and then registers the four remote-control callbacks with the
        /// SDK.
        /// </summary>
        public TabItemDeviceSetting()
        {
            InitializeComponent();
            // The tab control hosts the content outside this item, so focus leaving the content
            // is passed on to the save in OnIsKeyboardFocusWithinChanged as well.
            ((UIElement)Content).IsKeyboardFocusWithinChanged += (s, e) => OnIsKeyboardFocusWithinChanged(e);

            pThis = this;

            // Auto refresh starts checked if the box has no value. Loaded may later overwrite this
            // with the saved setting.
            if (null == AutoRefresh.IsChecked)
                AutoRefresh.IsChecked = true;

            DeviceInfo SiteDeviceInfo;

            foreach (SiteInfo sinfo in SiteManager.GetSiteList())
            {
                SiteDeviceInfo = new DeviceInfo(sinfo);
                var SiteFirmware = sinfo.sFirmware;
                // A firmware text that holds "Failure" or "Timeout" is replaced with a row of
                // dashes before the row is shown.
                if (SiteFirmware.Contains("Failure") || SiteFirmware.Contains("Timeout"))
                {
                    sinfo.sFirmware = "------------";
                }
                SiteDeviceInfo.IsInBothList = true;
                SiteDeviceInfo.IsSelected = true;
                SiteList.Add(SiteDeviceInfo);
                DeviceSearchList.Add(SiteDeviceInfo);
            }

            // Set before InitialDeviceSearch copies stDeviceParam to unmanaged memory, so it must
            // stay ahead of that copy.
            stDeviceParam.waitTime = 5000;

            // Each method is stored in its field first, so the delegate passed to the SDK is the
            // same referenced object that stays alive.
            disconnectAllSiteCallback = DisconnectAllSiteDelegate;
            disconnectSiteCallback = DisconnectSiteDelegate;
            connectSiteCallback = ConnectSiteDelegate;
            changeConnectMethodCallback = ChangeConnectMethodDelegate;

            SetDisconnectAllSiteCallback(disconnectAllSiteCallback);
            SetDisconnectSiteCallback(disconnectSiteCallback);
            SetConnectSiteCallback(connectSiteCallback);
            SetChangeConnectMethodCallback(changeConnectMethodCallback);
        }

        /// <summary>
        /// Called by the SDK with a pointer to a stConnectSite. Dispatcher.Invoke blocks the
        /// calling thread until the UI thread has run the body, so the returned res is the one the
        /// body set. A device already among the sites still returns OK, because it counts as done.
        /// </summary>
        public int ConnectSiteDelegate(IntPtr pArgs)
        {
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
            CMSSDK.stConnectSite connectSite;
            connectSite = (CMSSDK.stConnectSite)Marshal.PtrToStructure(pArgs, typeof(CMSSDK.stConnectSite));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var SiteInfoList = DeviceSearchListGrid.Items.OfType<Object>().ToList();
                // A device already among the sites (same MAC and type, as DeviceInfoComparer
                // matches) is not added again.
                bool bExist = SiteList.Any(d => d.MAC != null && d.MAC.Equals(connectSite.sMAC) && d.Type == (CMSSDK.DeviceType)connectSite.iDeviceType);
                if (!bExist)
                {
                    // The new site starts disconnected and not played. Its credentials, ports and
                    // protocol come straight from the remote request.
                    SiteInfo sinfo = new SiteInfo
                    {
                        SiteName = connectSite.sSiteName,
                        eType = (CMSSDK.DeviceType)connectSite.iDeviceType,
                        sIP = connectSite.sIP,
                        nPort = connectSite.iHttpPort,
                        sMAC = connectSite.sMAC,
                        sModel = connectSite.sModelName,
                        sUsername = connectSite.sAccount,
                        sPassword = connectSite.sPassword,
                        sStreamPort = connectSite.iStreamingPort,
                        protocolType = (CMSSDK.ProtocolConnection)connectSite.iMethod,
                        IsConnected = false,
                        IsPlayed = false
                    };
                    DeviceInfo newDevice = new DeviceInfo(sinfo);
                    // The row is ticked before ProcessItem, so ProcessItem takes the add path.
                    // Account fields that the request left empty are then filled from the defaults
                    // in AddToSiteList.
                    newDevice.UseDefault = true;
                    newDevice.bInfoChanged = true;
                    newDevice.IsSelected = true;
                    newDevice.IsManuallyAdded = false;
                    // The row goes in right after the existing sites. With 3 sites it is inserted
                    // at index 3; ProcessItem then raises SiteList to 4 and moves it to index 3,
                    // the last site slot.
                    var nTargetInsertIndex = SiteList.Count;
                    if (nTargetInsertIndex < 0)
                    {
                        nTargetInsertIndex = 0;
                    }
                    DeviceSearchList.Insert(nTargetInsertIndex, newDevice);
                    bSiteAddOrRemove = true;
                    ProcessItem(newDevice);
                    // The last argument marks the log entry as a remote action, as do all log
                    // calls in the remote callbacks.
                    PrintOperatorLog(newDevice, string.Format(FindResource("AddX0DeviceToSiteListStr") as string, 1), true);
                }
                // A remote add writes the site table at once instead of waiting for focus to leave
                // the tab.
                if(bSiteAddOrRemove)
                {
                    SiteManager.WriteSiteTable();
                    bSiteAddOrRemove = false;
                }
                // Calls the display grid's split mode selection handler with nulls, as each remote
                // callback here does after the sites change.
                ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo_SelectionChanged(null, null);
                res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
            }));
            return (int)res;
        }
        /// <summary>
        /// Changes the protocol of the site with the given UID. It applies the change only when
        /// SiteManager knows the site, the site is connected and its IP equals the requested one.
        /// In every other case the result stays FAILED.
        /// </summary>
        public int ChangeConnectMethodDelegate(IntPtr pArgs, int uid, int nch)
        {
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
            CMSSDK.stConnectSite connectSite;
            connectSite = (CMSSDK.stConnectSite)Marshal.PtrToStructure(pArgs, typeof(CMSSDK.stConnectSite));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var SiteInfoList = DeviceSearchListGrid.Items.OfType<Object>().ToList();
                foreach (var o in SiteInfoList)
                {
                    DeviceInfo dInfo = o as DeviceInfo;
                    if (dInfo.GetSiteInfo().UID == uid)
                    {
                        SiteInfo pSite = SiteManager.GetSitefromUID(uid);
                        if (pSite != null && System.String.Equals(pSite.sIP, connectSite.sIP) &&
                            pSite.IsConnected == true)
                        {
                            // The lock on the SiteInfo object excludes any other code that locks
                            // the same object while the protocol is swapped and the disconnect and
                            // reconnect begin.
                            lock (pSite)
                            {
                                pSite.protocolType = (CMSSDK.ProtocolConnection)connectSite.iMethod;
                                // ApplySiteChange disconnects the site, writes its file again and
                                // reconnects it from a timer once the disconnect has finished.
                                ApplySiteChange(pSite);
                                dInfo.Protocol = (CMSSDK.ProtocolConnection)connectSite.iMethod;
                                PrintOperatorLog(dInfo, string.Format((string)FindResource("ModifyProtocolTypeStr"), dInfo.Protocol), true);
                            }
                            res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                        }
                    }
                }
            }));
            return (int)res;
        }
        /// <summary>
        /// Unticks the first ticked row with the UID and runs ProcessItem's removal path on it. The
        /// result is OK once such a row is found, and FAILED when none is.
        /// </summary>
        public int DisconnectSiteDelegate(int uid, int ch)
        {
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var SiteInfoList = DeviceSearchListGrid.Items.OfType<Object>().ToList();
                foreach (var o in SiteInfoList)
                {
                    DeviceInfo dInfo = o as DeviceInfo;
                    if (dInfo.IsSelected && dInfo.GetSiteInfo().UID == uid)
                    {
                        // The row is unticked before ProcessItem, so ProcessItem removes it.
                        // RemoveDeviceFromList ticks it again if SiteManager refuses.
                        dInfo.IsSelected = false;
                        ProcessItem(dInfo);
                        ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo_SelectionChanged(null, null);
                        PrintOperatorLog(dInfo, FindResource("RemoveSiteStr") as string, true);
                        res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                        break;
                    }
                }
            }));
            return (int)res;
        }
        /// <summary>
        /// Clears every site on a remote request. Passing null for both arguments makes ClearAll
        /// log the action as remote. The result is set to OK after ClearAll returns, whether or not
        /// SiteManager allowed the clear.
        /// </summary>
        public int DisconnectAllSiteDelegate()
        {
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClearAll(null, null);
                res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo_SelectionChanged(null, null);
            }));
            return (int)res;
        }

        /// <summary>
        /// Turning auto add on ticks the matching rows now and forces auto refresh on; turning it
        /// off also turns auto refresh off. RefreshTimer then starts or stops the search timer to
        /// match.
        /// </summary>
        private void AutoAdd_Click(object sender, RoutedEventArgs e)
        {
            if (true == AutoAdd.IsChecked)
            {
                AutoAddDevices();
                AutoRefresh.IsChecked = true; //set AutoRefresh True
                RefreshTimer(null, null);
            }
            else
            {
                AutoRefresh.IsChecked = false; //set AutoRefresh false
                RefreshTimer(null, null);
            }
        }

        /// <summary>
        /// With auto refresh on, it creates the timer if there is none, drops the unticked rows,
        /// searches at once and sets the timer to tick every RefreshTime seconds. A value of 10
        /// gives a search every 10 s. With auto refresh off, the timer is stopped and dropped.
        /// </summary>
        private void RefreshTimer(object sender, RoutedEventArgs e)
        {
            if (true == AutoRefresh.IsChecked)
            {
                if (null == DeviceSearchTimer)
                {
                    DeviceSearchTimer = new DispatcherTimer();
                    DeviceSearchTimer.Tick += DeviceSearch;
                }
                // The unticked rows are cleared before the new search, so only fresh results come
                // back in. Sites stay, because they are ticked.
                PartialDeleteList();
                try
                {
                    DoDeviceSearch(ptrStruct);
                }
                catch (Exception)
                {
                    Console.WriteLine("DoDeviceSearch Exception");
                }
                DeviceSearchTimer.Interval = TimeSpan.FromSeconds(RefreshTime.GetValue());
                DeviceSearchTimer.IsEnabled = true;
            }
            else if (false == AutoRefresh.IsChecked)
            {
                if (null != DeviceSearchTimer)
                {
                    DeviceSearchTimer.IsEnabled = false;
                    DeviceSearchTimer = null;
                }
            }
            // Whether auto refresh is on is part of the saved layout, so either branch marks the
            // layout for saving.
            bDeviceLayoutModify = true;
        }

        /// <summary>
        /// A static field keeps this delegate referenced, because the native snapshot requests call
        /// it back later from outside managed code.
        /// </summary>
        private static CMSSDK.GETDEVICE_SNAPSHOT_CALLBACK getSnapshotDelegate = DeviceSnapshotCallback;
        /// <summary>
        /// Called by the native search for each device it finds, on a thread other than the UI
        /// thread. It reads the stDeviceInfo, drops the results matched by the filters below,
        /// builds the DeviceInfo on that thread and queues it to the UI thread. An IntPtr.Zero
        /// parameter is ignored.
        /// </summary>
        public static void DeviceSearchCallback(IntPtr pParam, IntPtr pArgs)
        {
            if(pParam == IntPtr.Zero)
            {
                return;
            }
            CMSSDK.stDeviceInfo pDevInfo;
            pDevInfo = (CMSSDK.stDeviceInfo)Marshal.PtrToStructure(pParam, typeof(CMSSDK.stDeviceInfo));
            //NVR I88 is remote, do not trigger search result
            if (pDevInfo.sProj.Contains("NVR") && pDevInfo.sModel.Contains("I88"))
            {
                return;
            }

            // Encoder results whose model contains "sl", in any case, are not listed.
            if(pDevInfo.sProj.Contains("Encoder") && pDevInfo.sModel.IndexOf("sl", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                return;
            }

            // Results whose project and model both contain "unknown", in any case, are not listed.
            if(pDevInfo.sProj.IndexOf("unknown", 0, StringComparison.CurrentCultureIgnoreCase) != -1 &&
                pDevInfo.sModel.IndexOf("unknown", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                return;
            }

            var stDevice = new DeviceInfo(pDevInfo);

            // BeginInvoke queues the add without making the search thread wait. pThis is checked
            // when the add runs, because the tab may have unloaded in between.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (null != pThis)
                {
                    pThis.AddDeviceSearchList(stDevice);
                }
            }));
        }

        /// <summary>
        /// Called for each snapshot reply. pAddress holds the device's IP as an ANSI string. The
        /// Len bytes of JPEG data are copied into a managed array here, so the UI thread never
        /// reads the native buffer. A Len of 0 or less hands on null.
        /// </summary>
        public static void DeviceSnapshotCallback(IntPtr pAddress, IntPtr pJpgbits, int Len)
        {
            if(pAddress == IntPtr.Zero)
            {
                return;
            }
            string sIP = Marshal.PtrToStringAnsi(pAddress);
            byte[] jpeg = null;
            if (Len > 0)
            {
                jpeg = new byte[Len];
                Marshal.Copy(pJpgbits, jpeg, 0, Len);
            }
            Application.Current.Dispatcher.BeginInvoke(new Action<string, byte[]>((IP, jpgBytes) =>
            {
                if (null != pThis)
                {
                    pThis.SetSnapshotImage(IP, jpgBytes);
                }
            }), new object[] { sIP, jpeg });
        }

        /// <summary>
        /// A static field keeps the channel-data callback delegate referenced for NVRSetupFunc and
        /// OldModelSetupFunc, whose native requests call it back later.
        /// </summary>
        private static CMSSDK.GETNVRCONNECTIONJSON_CALLBACK getNVRConnectionJSONDelegate = GetNVRJSONCallback;
        /// <summary>
        /// var is the GCHandle that NVRSetupFunc or OldModelSetupFunc made for the DeviceInfo, and
        /// the handle is freed only in DialogFinished. Dispatcher.Invoke makes the native thread
        /// wait only until the modeless NVRSetup window is shown.
        /// </summary>
        public static void GetNVRJSONCallback(IntPtr pParam, int numCh, IntPtr var)
        {
            GCHandle gch = GCHandle.FromIntPtr(var);
            Application.Current.Dispatcher.Invoke(new Action(delegate ()
            {
                NVRSetup NVRSetWindow = new NVRSetup(pParam, numCh);
                NVRSetWindow.Topmost = false;
                NVRSetWindow.DialogFinished += (s, eArgs) =>
                {
                    ObservableCollection<NVRInfo> SelectedResultList = new ObservableCollection<NVRInfo>();
                    foreach (var item in eArgs.sendBackList)
                    {
                        SelectedResultList.Add(item);
                    }
                    DeviceInfo info = gch.Target as DeviceInfo;
                    if(null != pThis)
                    {
                        // Setup starts only for a ticked row, so Cancel or an empty choice flips
                        // the row back to unticked and nothing is added.
                        if (eArgs.clickButton == "Cancel" || SelectedResultList.Count == 0)
                        {
                            info.IsSelected = !info.IsSelected;
                        }
                        else if (eArgs.clickButton == "OK")
                        {
                            // Channel numbers from the dialog are 1-based and stored 0-based:
                            // choosing ICH 1 and 3 adds 0 and 2 to SelectedListNVR.
                            foreach (NVRInfo _info in SelectedResultList)
                            {
                                info.SelectedListNVR.Add(_info.ICH - 1);
                            }
                            // ProcessItem then adds the device as a site, and AddToSiteList logs
                            // the number of chosen channels.
                            pThis.ProcessItem(info);
                        }
                    }
                    // The row was disabled when the request began. It is enabled again whatever
                    // the button, and even when no tab instance exists.
                    info.IsDisabled = false;
                    // Each handle is freed here exactly once, and the device may then be
                    // collected.
                    gch.Free();
                };
                NVRSetWindow.Show();
            }));
        }

        /// <summary>
        /// Gives the picture to every row in TempList and DeviceSearchList whose IP equals sIP,
        /// null included, so two rows with the same IP show the same picture.
        /// </summary>
        private void SetSnapshotImage(string sIP, byte[] jpeg)
        {
            for (int i = 0; i < TempList.Count; i++)
            {
                var info = TempList[i];
                if (info.IP.Equals(sIP))
                {
                    info.SetSnapshotImage(jpeg);
                }
            }
            
            for (int i = 0; i < DeviceSearchList.Count; i++)
            {
                var info = DeviceSearchList[i];
                if (info.IP.Equals(sIP))
                {
                    info.SetSnapshotImage(jpeg);
                }
            }
        }

        /// <summary>
        /// info is the row that IsEqualDevice matches to the new result, if there is one. A ticked
        /// match leaves the list unchanged. After the filter, a result that DeviceInfoComparer does
        /// not find is appended, and it is ticked at once when auto add is on. A result it does
        /// find only refreshes the project, model and MAC of the matched row and resets that row's
        /// counter.
        /// </summary>
        public void AddDeviceSearchList(DeviceInfo stDevice)
        {
            var info = DeviceSearchList.FirstOrDefault(info2 => info2.IsEqualDevice(stDevice));
            if (info != null)
            {
                // 判斷該裝置是否有被選中，有被選中就不需更新Search List
                if (true == info.IsSelected)
                {
                    return;
                }
            }
            // 判斷該裝置是否與搜尋條件相符，不相符就不需更新Search List
            switch (FilterCombo.SelectedIndex)
            {
                //依選擇清單做切換
                case (int)DeviceTypeForFilter.All:
                    // ONVIF & IPCAM disappear at same time after dob search
                    if (info != null && !info.IsSelected)
                    {
                        // Under the All filter, a new IP cam result replaces an unticked ONVIF row
                        // that IsEqualDevice matched: the ONVIF row is removed and the IP cam is
                        // appended at the end. Any other unticked match ends here without a
                        // change.
                        if (info.Type == CMSSDK.DeviceType.ONVIF && stDevice.Type == CMSSDK.DeviceType.IPcam )
                        {
                            DeviceSearchList.Remove(info);
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
                case (int)DeviceTypeForFilter.DVR:
                    // Under a type filter, a result of any other type is dropped.
                    if (stDevice.Type != CMSSDK.DeviceType.DVR)
                    {
                        return;
                    }
                    break;
                case (int)DeviceTypeForFilter.VSS:
                    if (stDevice.Type != CMSSDK.DeviceType.VSS)
                    {
                        return;
                    }
                    break;
                case (int)DeviceTypeForFilter.NVR:
                    if (stDevice.Type != CMSSDK.DeviceType.NVR)
                    {
                        return;
                    }
                    break;
                case (int)DeviceTypeForFilter.IPcam:
                    if (stDevice.Type != CMSSDK.DeviceType.IPcam)
                    {
                        return;
                    }
                    break;
                case (int)DeviceTypeForFilter.ONVIF:
                    if (stDevice.Type != CMSSDK.DeviceType.ONVIF)
                    {
                        return;
                    }
                    break;
            }
            //符合條件加入搜索結果
            if (!DeviceSearchList.Contains(stDevice, new DeviceInfoComparer()))
            {
                // IsInBothList records whether the new row equals a site under DeviceInfoComparer.
                stDevice.IsInBothList = SiteList.Contains(stDevice, new DeviceInfoComparer());
                DeviceSearchList.Add(stDevice);

                //若有啟動自動加入裝置則設定裝置為選擇
                if (true == AutoAdd.IsChecked)
                {
                    AutoAddDevice(stDevice);
                }
            }
            else
            {
                // The match found by DeviceInfoComparer need not be the row that IsEqualDevice
                // found, so info may be null here. In that case nothing is updated.
                if (info != null)
                {
                    info.sProj = stDevice.sProj;
                    info.sModel = stDevice.sModel;
                    info.MAC = stDevice.MAC;
                    info.ResetCnt();
                }
            }
        }

        /// <summary>
        /// Allocates the native copy of the search parameters once per allocation, starts the
        /// search timer if auto refresh is on, searches at once, then starts the snapshot timer and
        /// takes the first snapshots straight away. Loaded calls it last, after
        /// DefaultDeviceAccountList is set, which GetSnapShot reads.
        /// </summary>
        private void InitialDeviceSearch()
        {
            if (bSetDeviceSearchParam)
                return;

            // The callback delegate stays referenced through stDeviceParam, a field of this tab.
            stDeviceParam.DeviceSearchCallback = DeviceSearchCallback;
            // The block is the size of the marshaled struct, and Marshal.FreeHGlobal in
            // CloseDeviceSearch releases it.
            int iLen = Marshal.SizeOf(stDeviceParam);
            ptrStruct = Marshal.AllocHGlobal(iLen);
            // false means no old contents are freed first, which fits a block that was just
            // allocated.
            Marshal.StructureToPtr(stDeviceParam, ptrStruct, false);

            bSetDeviceSearchParam = true;

            // A timer is made here only if RefreshTimer has not already made one.
            if (true == AutoRefresh.IsChecked && null == DeviceSearchTimer)
            {
                DeviceSearchTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(RefreshTime.GetValue()),
                    IsEnabled = true,
                };
                DeviceSearchTimer.Tick += DeviceSearch;
            }

            try
            {
                DoDeviceSearch(ptrStruct);
            }
            catch (Exception)
            {
                Console.WriteLine("DoDeviceSearch Exception");
            }

            // The snapshot timer is made only once, and GetSnapShot runs straight away so that
            // pictures do not wait 30 s for the first tick.
            if (null == SnapshotTimer)
            {
                SnapshotTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(GET_SNAPSHOT_DURATION),
                    IsEnabled = true,
                };
                SnapshotTimer.Tick += GetSnapShot;
                GetSnapShot(null, null);
            }
        }

        /// <summary>
        /// Ticks a single new search result when auto add is on. The All filter skips DVR, NVR,
        /// VSS, ONVIF and UNKNOWN devices, the DVR, VSS and NVR filters tick nothing, and any other
        /// filter ticks devices of that type.
        /// </summary>
        private void AutoAddDevice(DeviceInfo stInfo)
        {
            var SiteInfoList = DeviceSearchListGrid.Items.OfType<Object>().ToList();
            switch ((DeviceTypeForFilter)FilterCombo.SelectedValue)
            {
                case DeviceTypeForFilter.All:
                    if (stInfo.Type == CMSSDK.DeviceType.DVR ||
                         stInfo.Type == CMSSDK.DeviceType.NVR ||
                         stInfo.Type == CMSSDK.DeviceType.VSS ||
                         stInfo.Type == CMSSDK.DeviceType.ONVIF)
                        return;
                    if(stInfo.Type != CMSSDK.DeviceType.UNKNOWN && stInfo.IsSelected == false)
                    {
                        stInfo.IsSelected = true;
                        // The lock on DeviceSearchList excludes other code that locks the same
                        // list while ProcessItem moves rows in it.
                        lock (DeviceSearchList)
                        {
                            ProcessItem(stInfo);
                        }
                    }
                    break;
                case DeviceTypeForFilter.DVR:
                case DeviceTypeForFilter.VSS:
                case DeviceTypeForFilter.NVR:
                    break;
                default:
                    // The device type is compared with FilterCombo.SelectedValue cast to
                    // DeviceType, so a device matches only when the two enums share the numeric
                    // value.
                    if (stInfo.Type == (CMSSDK.DeviceType)FilterCombo.SelectedValue)
                    {
                        if (stInfo.IsSelected == false)
                        {
                            stInfo.IsSelected = true;
                            lock (DeviceSearchList)
                            {
                                ProcessItem(stInfo);
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Ticks every shown row that auto add accepts, with the same rules as AutoAddDevice. It
        /// returns at once when auto add is off.
        /// </summary>
        private void AutoAddDevices()
        {
            if (false == AutoAdd.IsChecked)
            {
                return;
            }
            var SiteInfoList = DeviceSearchListGrid.Items.OfType<Object>().ToList();
            switch ((DeviceTypeForFilter)FilterCombo.SelectedValue)
            {
                case DeviceTypeForFilter.All:
                    foreach (var Info in SiteInfoList)
                    {
                        // Under the All filter, only unticked rows whose type is none of DVR, NVR,
                        // VSS, UNKNOWN and ONVIF are ticked.
                        if((Info as DeviceInfo).Type != CMSSDK.DeviceType.DVR &&
                         (Info as DeviceInfo).Type != CMSSDK.DeviceType.NVR &&
                         (Info as DeviceInfo).Type != CMSSDK.DeviceType.VSS &&
                         (Info as DeviceInfo).Type != CMSSDK.DeviceType.UNKNOWN &&
                         (Info as DeviceInfo).Type != CMSSDK.DeviceType.ONVIF &&
                         (Info as DeviceInfo).IsSelected == false)
                        {
                            (Info as DeviceInfo).IsSelected = true;
                            lock (DeviceSearchList)
                            {
                                ProcessItem(Info as DeviceInfo);
                            }
                        }
                    }
                    break;
                case DeviceTypeForFilter.DVR:
                case DeviceTypeForFilter.VSS:
                case DeviceTypeForFilter.NVR:
                    break;
                default:
                    foreach (var Info in SiteInfoList)
                    {
                        if ((Info as DeviceInfo).IsSelected == false && (Info as DeviceInfo).Type == (CMSSDK.DeviceType)FilterCombo.SelectedValue)
                        {
                            (Info as DeviceInfo).IsSelected = true;
                            lock (DeviceSearchList)
                            {
                                ProcessItem(Info as DeviceInfo);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Closing the tab stops its device search and snapshot timers.
        /// </summary>
        public override void Close()
        {
            base.Close();
            // The search and snapshot work stops after the base close.
            CloseDeviceSearch();
        }

        /// <summary>
        /// Stops the snapshot timer in every case. Only when the parameters are allocated does it
        /// go on to stop the search timer, end the native search, free the block, stop all
        /// snapshots and clear the flag so that InitialDeviceSearch can allocate again.
        /// </summary>
        public void CloseDeviceSearch()
        {
            if (null != SnapshotTimer)
            {
                SnapshotTimer.IsEnabled = false;
                SnapshotTimer = null;
            }

            if (!bSetDeviceSearchParam)
            {
                return;
            }

            if (null != DeviceSearchTimer)
            {
                // The timer is disabled but kept, so its ticks stop.
                DeviceSearchTimer.IsEnabled = false;
            }
            try
            {
                // The native search is ended before the block is freed, so the native side stops
                // using the memory before it is released.
                EndDeviceSearch(ptrStruct);
            }
            catch (Exception)
            {
                Console.WriteLine("EndDeviceSearch Exception");
            }
            finally
            {
                // Freed in finally, so the block is released even if EndDeviceSearch throws.
                Marshal.FreeHGlobal(ptrStruct);
            }
            try
            {
                StopAllDeviceSnapshot();
            }
            catch (Exception)
            {
                Console.WriteLine("StopAllDeviceSnapshot Exception");
            }
            bSetDeviceSearchParam = false;
        }

        /// <summary>
        /// Asks each IP cam row for a snapshot. Empty credentials fall back to the fourth default
        /// entry. The picture arrives later through DeviceSnapshotCallback and is matched to rows
        /// by IP. Once the application is closing, the handler stops its timer and unhooks itself.
        /// </summary>
        private void GetSnapShot(object sender, EventArgs e)
        {
            if (MainWindow.bIsVMSClosing)
            {
                var pt = sender as DispatcherTimer;
                pt.Stop();
                pt.IsEnabled = false;
                pt.Tick -= GetSnapShot;
                return;
            }
            if (DeviceSearchList.Count == 0)
                return;

            for (int i = 0; i < DeviceSearchList.Count; i++)
            {
                DeviceInfo stInfo = DeviceSearchList[i];
                if (stInfo.IsIPcam)
                {
                    var nPort = stInfo.Port;
                    var nSPort = stInfo.StreamPort;
                    var sIP = stInfo.IP;
                    var sAccount = stInfo.Username;
                    var sPassword = stInfo.Password;
                    if (null == sAccount || sAccount.Length == 0)
                    {
                        // Index 3 is the fourth default entry, which the built-in table in Loaded
                        // names "IP Cam".
                        sAccount = DefaultDeviceAccountList[3].sUsername;
                    }
                    if (null == sPassword || sPassword.Length == 0)
                    {
                        sPassword = DefaultDeviceAccountList[3].sPassword;
                    }
                    // The row shows its loading picture until SetSnapshotImage gives it the reply.
                    stInfo.ShowLoadingImage = true;
                    try
                    {
                        // The request goes to the row's HTTP port, Port.
                        GetDeviceSnapshot(sIP, nPort, sAccount, sPassword, getSnapshotDelegate);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("GetDeviceSnapshot Exception");
                    }
                }
            }
        }

        /// <summary>
        /// The search timer's tick handler. Other methods also call it directly with null arguments
        /// to search at once. It stops and unhooks its timer when the application is closing, and
        /// it does nothing before InitialDeviceSearch has run.
        /// </summary>
        private void DeviceSearch(object sender, EventArgs e)
        {
            if (MainWindow.bIsVMSClosing)
            {
                var pt = sender as DispatcherTimer;
                pt.Stop();
                pt.IsEnabled = false;
                pt.Tick -= DeviceSearch;
                return;
            }
            // Nothing is searched until `InitialDeviceSearch` has allocated the parameters.
            if (!bSetDeviceSearchParam)
                return;
            // Walking backwards keeps the indices of the entries not yet visited valid while
            // entries are removed.
            for (int i = TempList.Count - 1; i >= 0; i--)
            {
                var info = TempList[i];
                info.minusCnt();
                if (info.IsNotExist())
                {
                    TempList.Remove(info);
                }
            }
            // Unticked rows are dropped, and the native search lists them again through
            // DeviceSearchCallback, now filtered by the current filter.
            PartialDeleteList();
            try
            {
                DoDeviceSearch(ptrStruct);
            }
            catch (Exception)
            {
                Console.WriteLine("DoDeviceSearch Exception");
            }
        }

        /// <summary>
        /// Removes every unticked row from the end backwards, so sites remain. Rows [site, site, a,
        /// b] become [site, site].
        /// </summary>
        private void PartialDeleteList()
        {
            for (int i = DeviceSearchList.Count - 1; i >= 0; i--)
            {
                if (false == DeviceSearchList[i].IsSelected)
                {
                    DeviceSearchList.RemoveAt(i);
                }
            }
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A mouse press anywhere inside the check-all column header ticks every row now in the
        /// grid.
        /// </summary>
        private void DeviceSearchListGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGridColumnHeader header = CustomizeUtility.UIFunctions.FindVisualParent<DataGridColumnHeader>(e.OriginalSource as DependencyObject);
            if (null != header)
            {
                if (header.Column == CheckAllBoxColumnHeader)
                {
                    SelectAllDeviceList();
                }
            }
        }

        private void SelectAllDeviceList()
        {
            // Sets IsSelected on each row of the grid's current items.
            foreach (DeviceInfo item in DeviceSearchListGrid.Items)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// For an NVR whose series is still NOT_NVR, it first asks the native probe synchronously,
        /// with empty credentials taken from the defaults. An NVR, DVR or VSS then goes to a thread
        /// pool task for its channel setup; every other type goes straight to ProcessItem.
        /// </summary>
        private void DeviceSelectionBox_Click(object sender, RoutedEventArgs e)
        {
            SelectedDeviceItem = (sender as FrameworkElement).DataContext as DeviceInfo;

            if (SelectedDeviceItem.Type == CMSSDK.DeviceType.NVR && SelectedDeviceItem.nvrType == CMSSDK.NVRType.NOT_NVR)
            {
                int idx = (int)SelectedDeviceItem.Type;
                // A type value above the number of default entries falls back to 4, and entry idx
                // - 1 is read. With five entries, a value of 7 reads the fourth entry, and a value
                // of 2 reads entry 1.
                if (idx > DefaultDeviceAccountList.Count)
                    idx = 4;
                string sAccount;
                if (SelectedDeviceItem.Username == "" || SelectedDeviceItem.Username == null)
                {
                    sAccount = DefaultDeviceAccountList[idx - 1].sUsername;
                }
                else
                {
                    sAccount = SelectedDeviceItem.Username;
                }
                string sPassword;
                if (SelectedDeviceItem.Password == "" || SelectedDeviceItem.Password == null)
                {
                    sPassword = DefaultDeviceAccountList[idx - 1].sPassword;
                }
                else
                {
                    sPassword = SelectedDeviceItem.Password;
                }
                SelectedDeviceItem.nvrType = (CMSSDK.NVRType)CheckIsNVRHSeries(SelectedDeviceItem.IP, sAccount, sPassword, SelectedDeviceItem.Port);
            }

            if (SelectedDeviceItem.Type == CMSSDK.DeviceType.NVR)
            {
                // The lambda's pThis is the task's state object, the selected DeviceInfo, not the
                // static field. The native request runs on a thread pool thread instead of the UI
                // thread.
                Task.Factory.StartNew((pThis) =>
                {
                    DeviceInfo sSelectInfo = (DeviceInfo)pThis;
                    NVRSetupFunc(sSelectInfo);
                }, SelectedDeviceItem, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
            else if(SelectedDeviceItem.Type == CMSSDK.DeviceType.DVR ||
                    SelectedDeviceItem.Type == CMSSDK.DeviceType.VSS )
            {
                Task.Factory.StartNew((pThis) =>
                {
                    DeviceInfo sSelectInfo = (DeviceInfo)pThis;
                    OldModelSetupFunc(sSelectInfo);
                }, SelectedDeviceItem, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
            else
            {
                ProcessItem(SelectedDeviceItem);
            }
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // In the image view, a mouse press records which row's tile was pressed.
            var Data = ImageListView.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject);
            SelectedDeviceItem = Data as DeviceInfo;
        }

        private void ListViewSelectionBox_Click(object sender, RoutedEventArgs e)
        {
            // The same path as the details grid, so a DVR, NVR or VSS gets its channel dialog.
            DeviceSelectionBox_Click(sender, e);
        }

        private void TiggerSelection(object sender, MouseButtonEventArgs e)
        {
            // A click on the tile, or on the row's box cell or picture, ticks or unticks the
            // device as its box does (clicks on the box, the X and the name box stay theirs).
            DeviceInfo info = ((FrameworkElement)sender).DataContext as DeviceInfo;
            info.IsSelected = !info.IsSelected;
            DeviceSelectionBox_Click(sender, e);
        }
        /// <summary>
        /// The one place a tick or untick becomes a site change. Adding moves the row to the last
        /// site slot: with 2 sites and the row at index 5, SiteList grows to 3 and the row moves
        /// from 5 to 2. This keeps the sites at the front of DeviceSearchList.
        /// </summary>
        private void ProcessItem(DeviceInfo SeletedInfo)
        {
            if (null == SeletedInfo) return;
            // IsSelected is the state after the click, so true means add and false means remove.
            if (SeletedInfo.IsSelected)
            {
                AddToSiteList(SeletedInfo);
                var index = DeviceSearchList.IndexOf(SeletedInfo);
                DeviceSearchList.Move(index, SiteList.Count - 1);
            }
            else
            {
                RemoveDeviceFromList(SeletedInfo);
                var index = DeviceSearchList.IndexOf(SeletedInfo);
                // Once removed, the device moves to the first slot after the remaining sites. With
                // 4 sites left, it goes to index 4. A refused removal leaves it where it is.
                if (!SeletedInfo.IsSelected)
                    DeviceSearchList.Move(index, SiteList.Count);
            }
        }
        /// <summary>
        /// Logs the new filter and searches again. DeviceSearch drops the unticked rows, so the
        /// list fills only with results that pass the new filter. The choice is part of the saved
        /// layout.
        /// </summary>
        private void ProjectFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            PrintOperatorLog(null, string.Format(FindResource("FilterDeviceWithX0Str") as string, (((sender as ComboBox).SelectedItem).ToString())));
            DeviceSearch(null, null);
            bDeviceLayoutModify = true;
        }

        /// <summary>
        /// Turns a ticked row into a site. Empty credentials are filled from the type's default,
        /// the row is marked as using defaults, and it is handed to SiteManager and appended to
        /// SiteList. A row that is not ticked is not added, but still gets the box reset and the
        /// log entry.
        /// </summary>
        private void AddToSiteList(DeviceInfo SelectInfo)
        {
            if (SelectInfo.IsSelected)
            {
                SelectInfo.IsInBothList = true;

                // clamp index if it is greater than count of default account list, or is UNKNOWN (0)
                var idx = (int)SelectInfo.Type;
                if (idx > DefaultDeviceAccountList.Count || idx < 1)
                    idx = 4;
                if (SelectInfo.Username == "" || SelectInfo.Username == null)
                {
                    SelectInfo.Username = DefaultDeviceAccountList[idx - 1].sUsername;
                }
                if (SelectInfo.Password == "" || SelectInfo.Password == null)
                {
                    SelectInfo.Password = DefaultDeviceAccountList[idx - 1].sPassword;
                }

                // A site marked UseDefault follows later edits to its type's default account and
                // password.
                SelectInfo.UseDefault = true;
                bSiteAddOrRemove = true;
                SiteManager.AddSite(SelectInfo.GetSiteInfo(), false);
                SiteList.Add(SelectInfo);
            }

            if (null != pSelectionBox)
            {
                pSelectionBox.IsChecked = false;
            }

            // A DVR, NVR or VSS logs the number of chosen channels, so an NVR with 3 chosen
            // channels logs 3. Every other type logs 1.
            if (SelectInfo.Type == CMSSDK.DeviceType.DVR || SelectInfo.Type == CMSSDK.DeviceType.NVR || SelectInfo.Type == CMSSDK.DeviceType.VSS)
            {
                PrintOperatorLog(SelectInfo, string.Format(FindResource("AddX0DeviceToSiteListStr") as string, SelectInfo.SelectedListNVR.Count));
            }
            else
            {
                PrintOperatorLog(SelectInfo, string.Format(FindResource("AddX0DeviceToSiteListStr") as string, 1));
            }
        }

        private void RemoveDeviceFromList(DeviceInfo SelectInfo)
        {
            // If `SiteManager` refuses the removal, the device keeps its selection and login. Only
            // a site goes to `SiteManager`: another device's info has no UID of its own.
            if (SiteList.Contains(SelectInfo) && !SiteManager.RemoveSite(SelectInfo.GetSiteInfo()))
            {
                SelectInfo.IsSelected = true;
                return;
            }
            SiteList.Remove(SelectInfo);
            SelectInfo.IsInBothList = false;
            SelectInfo.IsSelected = false;
            // The credentials are cleared, so a later tick takes the type's defaults again in
            // AddToSiteList.
            SelectInfo.Username = "";
            SelectInfo.Password = "";
            SelectInfo.UseDefault = true;
            // The chosen channels are cleared too, so a DVR, NVR or VSS added again gets a new
            // channel choice.
            SelectInfo.SelectedListNVR.Clear();
            PrintOperatorLog(SelectInfo, FindResource("RemoveSiteStr") as string);
            bSiteAddOrRemove = true;
        }

        /// <summary>
        /// Handler of a row's remove button. Unlike an untick, which keeps the row listed, this
        /// takes the row out of DeviceSearchList as well; a later search may list it again if the
        /// device is found.
        /// </summary>
        private void RemoveDeviceFromList(object sender, RoutedEventArgs e)
        {
            DeviceInfo SelectInfo = (sender as FrameworkElement).DataContext as DeviceInfo;

            // Only a site goes through `SiteManager`; the entry leaves the lists only if it
            // accepts the removal.
            if (SiteList.Contains(SelectInfo) && !SiteManager.RemoveSite(SelectInfo.GetSiteInfo()))
                return;
            SiteList.Remove(SelectInfo);

            DeviceSearchList.Remove(SelectInfo);
            PrintOperatorLog(SelectInfo, FindResource("RemoveSiteStr") as string);
            bSiteAddOrRemove = true;
        }

        /// <summary>
        /// Clears all sites, but only if SiteManager.ClearAll allows it. Every row stays listed,
        /// unticked, with empty credentials and no chosen channels, and the next PartialDeleteList
        /// drops them. Null for both arguments means a remote request, and the log entry is marked
        /// remote.
        /// </summary>
        private void ClearAll(object sender, RoutedEventArgs e)
        {
            if (!SiteManager.ClearAll())
                return;

            foreach (DeviceInfo info in DeviceSearchList)
            {
                info.IsInBothList = false;
                info.IsSelected = false;
                info.Username = "";
                info.Password = "";
                info.UseDefault = true;
                info.SelectedListNVR.Clear();
            }

            SiteList.Clear();
            List<int> customStart = ViewConfig.Instance.ShowedView.CustomStartCamInterval;
            List<int> browseStart = ViewConfig.Instance.ShowedView.BrowseStartCamInterval;
            // Every start index in both lists is set to 0, and the lists keep their lengths.
            for (int i = 0; i < customStart.Count; i++) customStart[i] = 0;
            for (int i = 0; i < browseStart.Count; i++) browseStart[i] = 0;
            // Only in Browse layout mode is the browse view cleared as well.
            if (ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex == (int)VMS.CustomizeUtility.DisplayGrid.DisplayGrid.LayoutMode.Browse)
            {
                ViewConfig.Instance.ShowedView.BrowseModeClearAll();
            }

            if (null == sender && null == e)
            {
                PrintOperatorLog(null, FindResource("RemoveAllDevicesStr") as string, true);
            }
            else
            {
                PrintOperatorLog(null, FindResource("RemoveAllDevicesStr") as string);
            }

            bSiteAddOrRemove = true;
        }

        private void ManuallyAddDevice(object sender, RoutedEventArgs e)
        {
            var dType = CMSSDK.DeviceType.IPcam;
            // nModelIndex is the 1-based default entry for the chosen type. The NVR filter gives 3
            // and reads entry 2.
            int nModelIndex = 4;
            if (FilterCombo.SelectedIndex != (int)DeviceTypeForFilter.All)
            {
                switch (FilterCombo.SelectedIndex)
                {
                    case (int)DeviceTypeForFilter.DVR:
                        dType = CMSSDK.DeviceType.DVR;
                        nModelIndex = 1;
                        break;
                    case (int)DeviceTypeForFilter.VSS:
                        dType = CMSSDK.DeviceType.VSS;
                        nModelIndex = 2;
                        break;
                    case (int)DeviceTypeForFilter.NVR:
                        dType = CMSSDK.DeviceType.NVR;
                        nModelIndex = 3;
                        break;
                    case (int)DeviceTypeForFilter.ONVIF:
                        dType = CMSSDK.DeviceType.ONVIF;
                        nModelIndex = 5;
                        break;
                    default:
                        break;
                }
            }

            // A new row uses UDP, except a DVR, which uses HTTP.
            var kind_of_protocol = CMSSDK.ProtocolConnection.UDP;
            if (dType == CMSSDK.DeviceType.DVR)
                kind_of_protocol = CMSSDK.ProtocolConnection.HTTP;

            string sSiteName = "New Site";
            SiteInfo sinfo = new SiteInfo
            {
                SiteName = sSiteName,
                eType = dType,
                sIP = "0.0.0.0",
                nPort = 80,
                sUsername = DefaultDeviceAccountList[nModelIndex - 1].sUsername,
                sPassword = DefaultDeviceAccountList[nModelIndex - 1].sPassword,
                sStreamPort = 554,
                protocolType = kind_of_protocol,
                IsConnected = false,
                IsPlayed = false
            };
            DeviceInfo pDevice = new DeviceInfo(sinfo);

            pDevice.UseDefault = true;
            pDevice.bInfoChanged = true;
            pDevice.IsSelected = false;
            pDevice.IsManuallyAdded = true;
            var nTargetInsertIndex = SiteList.Count;
            if (nTargetInsertIndex < 0)
            {
                nTargetInsertIndex = 0;
            }
            DeviceSearchList.Insert(nTargetInsertIndex, pDevice);
            // Marks the site table for writing on the next focus loss.
            bSiteAddOrRemove = true;
        }

        private void RefreshAllFirmware(object sender, RoutedEventArgs e)
        {
            // Starts a firmware read for each row now in the grid.
            foreach (DeviceInfo info in DeviceSearchListGrid.Items)
            {
                info.GetFirmwareThreadStart();
            }
        }

        private void FirmwareRefresh(object sender, RoutedEventArgs e)
        {
            // With no row selected in the grid, nothing is read.
            if (DeviceSearchListGrid.SelectedItem == null)
            {
                return;
            }
            DeviceInfo SelectedInfo = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            SelectedInfo.GetFirmwareThreadStart();
        }

        /// <summary>
        /// When the user picks another type for the selected row, a row on default credentials
        /// takes the defaults of its type. The row is then marked changed.
        /// </summary>
        private void SiteTypeChange(object sender, SelectionChangedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            // An event with no removed item is the first fill of the combo, not a change, and is
            // ignored.
            if (null == info || e.RemovedItems.Count == 0)
                return;

            var cb = sender as ComboBox;
            // A selection change raised while the combo does not hold the mouse capture is
            // ignored, so only changes picked with the mouse are handled.
            if (cb.IsMouseCaptured == false)
                return;

            int idx = (int)info.Type;
            if (idx > DefaultDeviceAccountList.Count) idx = 4;
            if (info.UseDefault)
            {
                // The defaults are written with bUserInput cleared, so SetFlagToCustomize leaves
                // UseDefault set.
                bUserInput = false;
                info.Username = DefaultDeviceAccountList[idx - 1].sUsername;
                info.Password = DefaultDeviceAccountList[idx - 1].sPassword;
                bUserInput = true;
            }
            info.bInfoChanged = true;
        }

        /// <summary>
        /// Disconnects a site and rewrites its file; a timer of its own then runs
        /// `RestartConnection` every 5 seconds until the site reports it is disconnected.
        /// </summary>
        private void ApplySiteChange(SiteInfo pSite)
        {
            // Each call makes its own timer, and only that timer's tick handler refers to pSite.
            // The first check comes 5 s after Start.
            var timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 5) };
            timer.Tick += (_sender, _e) => { RestartConnection(_sender, _e, pSite); };
            SiteManager.DisConnectSite(pSite, true, false);
            // The old per-site JSON file is deleted before `WriteSiteInfoToFile`, so the file on
            // disk reflects the new info.
            string configPath = String.Format("{0}{1}.json", sSiteInfoPath, pSite.UID);
            pSite.SetInfoChanged(true);
            if (File.Exists(configPath))
                File.Delete(configPath);
            SiteManager.WriteSiteInfoToFile(pSite);
            timer.Start();
        }

        /// <summary>
        /// Applies an edit of a site's address, port or account that needs a reconnect.
        /// </summary>
        private void ApplyEditedSite(DeviceInfo info)
        {
            if (info.IsSelected && info.GetSiteInfo().IsInfoChangedWithNeedReconnect())
                ApplySiteChange(info.GetSiteInfo());
        }

        /// <summary>
        /// Does nothing while the site still reports it is connected, and waits for the next tick.
        /// A disconnect that finishes after 7 s is missed at 5 s and handled at 10 s. Once the site
        /// is disconnected, the new info is applied, the site is connected again and the timer
        /// stops.
        /// </summary>
        private void RestartConnection(object sender, EventArgs e, SiteInfo pInfo)
        {
            if (pInfo.IsConnected == false)
            {
                SiteManager.changeSiteInfo(pInfo);
                SiteManager.ConnectSite(pInfo);
                (sender as DispatcherTimer).Stop();
            }
        }

        /// <summary>
        /// Maps the newly picked protocol onto the row's site: TCP and UDP as they are, anything
        /// else as HTTP. Only a ticked row's site is reconnected. The change is logged and marked
        /// for every row.
        /// </summary>
        private void ProtocolTypeChange(object sender, SelectionChangedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (null == info || e.RemovedItems.Count == 0)
                return;

            var cb = sender as ComboBox;
            if (cb.IsMouseCaptured == false)
                return;

            if (info.IsSelected)
            {
                SiteInfo pSite = info.GetSiteInfo();
                // AddedItems[0] is the newly picked protocol value, which RemovedItems being
                // non-empty implies is present.
                if ((CMSSDK.ProtocolConnection)e.AddedItems[0] == CMSSDK.ProtocolConnection.TCP)
                {
                    pSite.protocolType = CMSSDK.ProtocolConnection.TCP;
                }
                else if ((CMSSDK.ProtocolConnection)e.AddedItems[0] == CMSSDK.ProtocolConnection.UDP)
                {
                    pSite.protocolType = CMSSDK.ProtocolConnection.UDP;
                }
                else
                {
                    pSite.protocolType = CMSSDK.ProtocolConnection.HTTP;
                }
                ApplySiteChange(pSite);
            }
            PrintOperatorLog(info, string.Format((string)FindResource("ModifyProtocolTypeStr"), info.Protocol));
            info.bInfoChanged = true;
        }
        private void DefaultAccountChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            string sAccount = tb.Text;
            
            // Row i serves device type value i + 1. Only sites still on default credentials follow
            // the new value.
            int idx = DefaultAccountGrid.SelectedIndex + 1;
            // With row 1 selected, idx is 2, and every site with type value 2 that still uses
            // defaults gets the new username.
            foreach (DeviceInfo info in SiteList)
            {
                if (info.UseDefault && ((int)info.Type == idx))
                {
                    info.Username = sAccount;

                }
            }
            // Logging waits for focus to leave the box, so typing leaves one log entry instead of
            // one per key.
            m_bPrintDefaultInfoChangedToLog = true;
            bDeviceLayoutModify = true;
        }

        /// <summary>
        /// Same as DefaultAccountChanged, for the default password of the selected row's type.
        /// </summary>
        private void DefaultPasswordChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as BindingPasswordBox;
            string sPassword = tb.Password;

            int idx = DefaultAccountGrid.SelectedIndex + 1;
            foreach (DeviceInfo info in SiteList)
            {
                if (info.UseDefault && ((int)info.Type == idx))
                {
                    info.Password = sPassword;
                }
            }

            m_bPrintDefaultInfoChangedToLog = true;
            bDeviceLayoutModify = true;
        }

        /// <summary>
        /// Writes one log entry for a finished edit of a default username, reading the stored value
        /// from the selected entry. A row index past the list falls back to the fourth entry.
        /// </summary>
        private void DefaultAccountLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!m_bPrintDefaultInfoChangedToLog) return;
            int idx = DefaultAccountGrid.SelectedIndex + 1;
            if (idx > DefaultDeviceAccountList.Count)
                idx = 4;

            var sAccount = DefaultDeviceAccountList[idx - 1].sUsername;
            // The type logged is the row index plus 1, the same mapping the change handlers use.
            CMSSDK.DeviceType type = (CMSSDK.DeviceType)(DefaultAccountGrid.SelectedIndex + 1);
            VMSLog.Instance.AddOperatorLogItem(VMS.ChromeTab.eTabName.DeviceSetting, "--", type.ToString(), string.Format(FindResource("ModifyDefaultAccountToX0Str") as string, sAccount), false, "--", false);
            m_bPrintDefaultInfoChangedToLog = false;
        }

        /// <summary>
        /// Writes one log entry for a finished edit of a default password. The message carries no
        /// password value.
        /// </summary>
        private void DefaultPasswordtLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!m_bPrintDefaultInfoChangedToLog) return;
            int idx = DefaultAccountGrid.SelectedIndex + 1;
            if (idx > DefaultDeviceAccountList.Count)
                idx = 4;

            var sPassword = DefaultDeviceAccountList[idx - 1].sPassword;
            CMSSDK.DeviceType type = (CMSSDK.DeviceType)(DefaultAccountGrid.SelectedIndex + 1);
            VMSLog.Instance.AddOperatorLogItem(VMS.ChromeTab.eTabName.DeviceSetting, "--", type.ToString(), (string)FindResource("ModifyDefaultPasswordStr"), false, "--", false);
            m_bPrintDefaultInfoChangedToLog = false;
        }

        /// <summary>
        /// The default-account toggle cannot be unchecked by a click: unchecking is reverted and
        /// marked handled. Checking it resets the selected row's credentials to its type's
        /// defaults, but only if they differ, and then reconnects the site through ApplyEditedSite.
        /// </summary>
        private void BlockChangeToCustomizeBtn(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            DeviceInfo info = null;
            if (tb.IsChecked == false)
            {
                tb.IsChecked = true;
                e.Handled = true;
                return;
            }

            // bUserInput is cleared while the defaults are written, so SetFlagToCustomize does not
            // read them as a custom edit.
            bUserInput = false;
            info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (info != null)
            {
                int idx = (int)info.Type;
                if (idx > DefaultDeviceAccountList.Count)
                    idx = 4;
                DeviceAccountInfo Account = DefaultDeviceAccountList[idx - 1];
                if (!info.Username.Equals(Account.sUsername) ||
                    !info.Password.Equals(Account.sPassword))
                {
                    info.Username = Account.sUsername;
                    info.Password = Account.sPassword;
                    info.bInfoChanged = true;
                    PrintOperatorLog(info, (string)FindResource("SetAccountToDefaltStr"));
                    ApplyEditedSite(info);
                }
            }
            bUserInput = true;
        }

        /// <summary>
        /// Runs on every user edit of a row's account or password. It turns off UseDefault once the
        /// values differ from the type's defaults, which stops later default edits from overwriting
        /// them. It also marks the row changed and due for a log entry.
        /// </summary>
        private void SetFlagToCustomize()
        {
            if (!bUserInput || DeviceSearchListGrid.SelectedItem == null) return;
            DeviceInfo info = null;
            info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (info != null)
            {

                int idx = (int)info.Type;
                if (idx > DefaultDeviceAccountList.Count)
                    idx = 4;
                // A type value of 0 has no default entry and ends here.
                if (0 == idx) return;

                if (!DefaultDeviceAccountList[idx - 1].sUsername.Equals(info.Username) ||
                    !DefaultDeviceAccountList[idx - 1].sPassword.Equals(info.Password))
                {
                    info.UseDefault = false;
                }
                info.bInfoChanged = true;
            }
            info.SetNeedPrintLogFlag(true);
        }

        private void SiteAccountChange(object sender, TextChangedEventArgs e)
        {
            // Text changes from code are skipped inside SetFlagToCustomize through bUserInput.
            SetFlagToCustomize();
        }

        /// <summary>
        /// Only an edit not yet logged reaches here, and PrintOperatorLog clears that mark, so one
        /// edit gives one entry and at most one reconnect.
        /// </summary>
        private void SiteAccountLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (null != info && info.IsNeedToPrintToLog())
            {
                PrintOperatorLog(info, string.Format((string)FindResource("ModifyAccountToX0Str"), info.Username));
                ApplyEditedSite(info);
            }
        }

        private void BindingPasswordBoxChangedByUser(object sender, RoutedEventArgs e)
        {
            // The password box raises this only for changes by the user, and it takes the same
            // path as the account box.
            SetFlagToCustomize();
        }

        /// <summary>
        /// Logs a finished password edit without its value, then reconnects the site if needed.
        /// </summary>
        private void SitePasswordLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (null != info && info.IsNeedToPrintToLog())
            {
                PrintOperatorLog(info, (string)FindResource("ModifyPasswordStr"));
                ApplyEditedSite(info);
            }
        }

        /// <summary>
        /// Marks the selected grid row changed and due for a log entry. The lost-focus handlers
        /// then log and apply it once.
        /// </summary>
        private void InfoChanged(object sender, RoutedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (info == null) return;
            info.bInfoChanged = true;
            info.SetNeedPrintLogFlag(true);
        }

        private void InfoChanged(object sender, TextChangedEventArgs e)
        {
            // TextChangedEventArgs derives from RoutedEventArgs, so the cast keeps the event
            // arguments.
            InfoChanged(sender, e as RoutedEventArgs);
        }

        /// <summary>
        /// Logs the new IP, then ApplyEditedSite reconnects a ticked site whose change needs it.
        /// </summary>
        private void IPAdressBoxLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (null != info && info.IsNeedToPrintToLog())
            {
                PrintOperatorLog(info, string.Format((string)FindResource("ModifyIPToX0Str"), info.IP));
                ApplyEditedSite(info);
            }
        }

        /// <summary>
        /// Logs the new HTTP port and reconnects the site if the change needs it.
        /// </summary>
        private void PortBoxLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (null != info && info.IsNeedToPrintToLog())
            {
                PrintOperatorLog(info, string.Format((string)FindResource("ModifyPortToX0Str"), info.Port));
                ApplyEditedSite(info);
            }
        }

        /// <summary>
        /// Logs the new stream port and reconnects the site if the change needs it.
        /// </summary>
        private void StreamPortBoxLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DeviceInfo info = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            if (null != info && info.IsNeedToPrintToLog())
            {
                PrintOperatorLog(info, string.Format((string)FindResource("ModifyStreamPortToX0Str"), info.StreamPort));
                ApplyEditedSite(info);
            }
        }

        private void SiteNameBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // The box's own row: the image view selects no row of the grid.
            DeviceInfo info = (sender as FrameworkElement).DataContext as DeviceInfo;
            if (null != info && info.IsNeedToPrintToLog())
            {
                PrintOperatorLog(info, (string)FindResource("ModifySiteNameStr"));
                // A site's new name is written to its file, as the tree rename does.
                if (info.IsSelected)
                {
                    info.GetSiteInfo().SetInfoChanged(true);
                    SiteManager.WriteSiteInfoToFile(info.GetSiteInfo());
                }
            }
        }

        private void ExpandChanged(object sender, RoutedEventArgs e)
        {
            // Whether the default account expander is open is part of the saved layout.
            bDeviceLayoutModify = true;
        }

        /// <summary>
        /// Writes one operator log entry for this tab, with "--" for each field that has no device.
        /// Clearing the device's log mark stops the lost-focus handlers from logging the same edit
        /// again.
        /// </summary>
        private void PrintOperatorLog(DeviceInfo pInfo, string sAction, bool bRemote = false)
        {
            // Nothing is logged before Loaded finishes, which covers the controls set from the
            // saved layout.
            if (!m_bInitial_Finish) return;
            string sNull = "--";
            string sDevName = sNull;
            string sDevType = sNull;
            string sDevIP = sNull;
            if (null != pInfo)
            {
                sDevName = pInfo.SiteName;
                sDevType = pInfo.Type.ToString();
                sDevIP = pInfo.IP;
                pInfo.SetNeedPrintLogFlag(false);
            }
            VMSLog.Instance.AddOperatorLogItem(VMS.ChromeTab.eTabName.DeviceSetting, sDevName, sDevType, sAction, bRemote, sDevIP, false);
        }

        /// <summary>
        /// Returns false when there is no layout file. Otherwise it fills the existing or a new
        /// DeviceLayoutConfig from the file's JSON text and returns true.
        /// </summary>
        private bool ReadJsonDeviceAccountFile()
        {
            if (!File.Exists(sLayoutPath))
            {
                return false;
            }

            if (null == DeviceConfig)
            {
                DeviceConfig = new DeviceLayoutConfig();
            }
            JSON.FillObject(DeviceConfig, File.ReadAllText(sLayoutPath));
            return true;
        }

        /// <summary>
        /// idx is used directly as a zero-based index, unlike the type-value callers here, which
        /// subtract 1. Returns null when no tab instance exists.
        /// </summary>
        public static DeviceAccountInfo GetDefaultAccount(int idx)
        {
            if (null == pThis) return null;
            return pThis.DefaultDeviceAccountList[idx];
        }
        public static int GetCheckIsNVRHSeries(string sAddress, string account, string password, int port)
        {
            return CheckIsNVRHSeries(sAddress, account, password, port);
        }

        //--------------------
        //Tab Loaded Event
        //--------------------
        private void DeviceSettingTab_Loaded(object sender, RoutedEventArgs e)
        {
            pThis = this;
            m_bInitial_Finish = false;

            if (true == ReadJsonDeviceAccountFile())
            {
                //UI setting
                DeviceSettingExpander.IsExpanded = DeviceConfig.bExpandDefaultAccount;

                DefaultDeviceAccountList = DeviceConfig.DeviceAccountCollection;
                FilterCombo.SelectedIndex = (int)DeviceConfig.FilterSelect;
                DeviceSettingExpander.IsExpanded = DeviceConfig.bExpandDefaultAccount;
                // RefreshTime is set before AutoRefresh, so the timer that InitialDeviceSearch
                // makes reads the saved interval.
                RefreshTime.SetValue(DeviceConfig.nRefreshTimer);
                AutoRefresh.IsChecked = DeviceConfig.bEnableAutoRefreshTimer;
                DisplayMode = DeviceConfig.DisplayMode;
                ShowAllSnapshot = DeviceConfig.bShowAllSnapshot;
                AutoAdd.IsChecked = DeviceConfig.bAutoAdd;
                if (AutoAdd.IsChecked == true)
                {
                    // On the first load the search block is not yet allocated, so DeviceSearch
                    // returns at once; AutoAddDevices then ticks the rows already listed.
                    DeviceSearch(null, null);
                    AutoAddDevices();
                }

                //clear config
                DeviceConfig.DeviceAccountCollection = null;
                DeviceConfig = null;
            }

            if (null == DefaultDeviceAccountList)
            {
                //Default Account
                DefaultDeviceAccountList = new ObservableCollection<DeviceAccountInfo>();
                // Entry i serves type value i + 1, the same order that ManuallyAddDevice and the
                // default account grid use.
                string[] sType = { "DVR", "VSS", "NVR", "IP Cam", "ONVIF" };
                string[] sUser = { "user", "admin", "Admin", "Admin", "Admin" };
                string[] sPword = { "4321", "1234", "123456", "1234", "1234" };
                for (int i = 0; i < sUser.Count(); i++)
                {
                    DefaultDeviceAccountList.Add(new DeviceAccountInfo
                    {
                        sDeviceType = sType[i],
                        sUsername = sUser[i],
                        sPassword = sPword[i],
                    }
                    );
                }

                // The snapshot column starts shown when no saved layout was read.
                ShowAllSnapshot = true;
            }

            // A null sender applies the current ShowAllSnapshot without flipping it.
            ShowSnapshot_Click(null, null);
            DisplayModeSwitch_Click();
            //Source bind
            DefaultAccountGrid.ItemsSource = DefaultDeviceAccountList;
            DeviceSearchListGrid.ItemsSource = DeviceSearchList;
            ImageListView.ItemsSource = DeviceSearchList;

            // Logging is turned on before the search starts, so added devices are logged from here
            // on.
            m_bInitial_Finish = true;
            InitialDeviceSearch();
        }

        /// <summary>
        /// Runs on a thread pool thread. For a ticked row it disables the row and asks the native
        /// side for its channel data, and GetNVRJSONCallback answers with the setup dialog. For an
        /// unticked row it runs the removal through ProcessItem on the UI thread.
        /// </summary>
        private void OldModelSetupFunc(DeviceInfo SelectedInfo)
        {
            if (null == SelectedInfo) return;

            string sAccount;
            int idx = (int)SelectedInfo.Type;
            // Type values above the list count or below 1 read the fourth default entry.
            if (idx > DefaultDeviceAccountList.Count || idx < 1)
                idx = 4;
            if (SelectedInfo.Username == "" || SelectedInfo.Username == null)
            {
                sAccount = DefaultDeviceAccountList[idx - 1].sUsername;
            }
            else
            {
                sAccount = SelectedInfo.Username;
            }
            string sPassword;
            if (SelectedInfo.Password == "" || SelectedInfo.Password == null)
            {
                sPassword = DefaultDeviceAccountList[idx - 1].sPassword;
            }
            else
            {
                sPassword = SelectedInfo.Password;
            }

            if (SelectedInfo.IsSelected)
            {
                SelectedInfo.IsDisabled = true;
                // The handle keeps the DeviceInfo alive and becomes the IntPtr that the native
                // side passes back. GCHandle.FromIntPtr turns it into the object again, and the
                // handle is freed in DialogFinished.
                GCHandle gch = GCHandle.Alloc(SelectedInfo);
                IntPtr var = (IntPtr)gch;
                try
                {
                    GetOldModelDeviceData(SelectedInfo.IP, sAccount, sPassword, SelectedInfo.Port, getNVRConnectionJSONDelegate, var);
                }
                catch (Exception)
                {
                    Console.WriteLine("GetDeviceSnapshot Exception");
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { ProcessItem(SelectedInfo); }));
            }
        }

        /// <summary>
        /// The same steps as OldModelSetupFunc, for an NVR, also passing the series found by the
        /// native probe.
        /// </summary>
        private void NVRSetupFunc(DeviceInfo SelectedInfo)
        {
            if (null == SelectedInfo) return;
            string sAccount;
            int idx = (int)SelectedInfo.Type;
            // Unlike OldModelSetupFunc, only values above the list count are clamped here.
            if (idx > DefaultDeviceAccountList.Count)
                idx = 4;
            if (SelectedInfo.Username == "" || SelectedInfo.Username == null)
            {
                sAccount = DefaultDeviceAccountList[idx - 1].sUsername;
            }
            else
            {
                sAccount = SelectedInfo.Username;
            }
            string sPassword;
            if (SelectedInfo.Password == "" || SelectedInfo.Password == null)
            {
                sPassword = DefaultDeviceAccountList[idx - 1].sPassword;
            }
            else
            {
                sPassword = SelectedInfo.Password;
            }

            if (SelectedInfo.IsSelected)
            {
                SelectedInfo.IsDisabled = true;
                GCHandle gch = GCHandle.Alloc(SelectedInfo);
                IntPtr var = (IntPtr)gch;
                try
                {
                    GetNVRConnectionData(SelectedInfo.IP, sAccount, sPassword, SelectedInfo.Port, (int)SelectedInfo.nvrType, getNVRConnectionJSONDelegate, var);
                }
                catch (Exception)
                {
                    Console.WriteLine("GetDeviceSnapshot Exception");
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { ProcessItem(SelectedInfo); }));
            }
        }
        /// <summary>
        /// Flips the tick of the selected grid row and runs the same probe as
        /// DeviceSelectionBox_Click. Then an NVR goes to NVRSetupFunc and any other type to
        /// OldModelSetupFunc, both on thread pool tasks.
        /// </summary>
        private void NVRSetupMouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectedDeviceItem = DeviceSearchListGrid.SelectedItem as DeviceInfo;
            SelectedDeviceItem.IsSelected = !SelectedDeviceItem.IsSelected;
            if (SelectedDeviceItem.Type == CMSSDK.DeviceType.NVR && SelectedDeviceItem.nvrType == CMSSDK.NVRType.NOT_NVR)
            {
                int idx = (int)SelectedDeviceItem.Type;
                if (idx > DefaultDeviceAccountList.Count)
                    idx = 4;
                string sAccount;
                if (SelectedDeviceItem.Username == "" || SelectedDeviceItem.Username == null)
                {
                    sAccount = DefaultDeviceAccountList[idx - 1].sUsername;
                }
                else
                {
                    sAccount = SelectedDeviceItem.Username;
                }
                string sPassword;
                if (SelectedDeviceItem.Password == "" || SelectedDeviceItem.Password == null)
                {
                    sPassword = DefaultDeviceAccountList[idx - 1].sPassword;
                }
                else
                {
                    sPassword = SelectedDeviceItem.Password;
                }
                SelectedDeviceItem.nvrType = (CMSSDK.NVRType)CheckIsNVRHSeries(SelectedDeviceItem.IP, sAccount, sPassword, SelectedDeviceItem.Port);
            }

            if (SelectedDeviceItem.Type == CMSSDK.DeviceType.NVR)
            {
                // The lambda's pThis is the task's state object, the selected DeviceInfo, not the
                // static field.
                Task.Factory.StartNew((pThis) =>
                {
                    DeviceInfo SelectedInfo = (DeviceInfo)pThis;
                    NVRSetupFunc(SelectedInfo);
                }, SelectedDeviceItem, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
            else if(SelectedDeviceItem.Type != CMSSDK.DeviceType.NVR)
            {
                Task.Factory.StartNew((pThis) =>
                {
                    DeviceInfo SelectedInfo = (DeviceInfo)pThis;
                    OldModelSetupFunc(SelectedInfo);
                }, SelectedDeviceItem, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// With auto add on, each row added to the collection is ticked and turned into a site.
        /// Every other kind of collection change is ignored.
        /// </summary>
        private void DeviceSearchList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(false == AutoAdd.IsChecked)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DeviceInfo item in e.NewItems)
                    {
                        item.IsSelected = true;
                        lock (DeviceSearchList)
                        {
                            ProcessItem(item);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// pThis is cleared only while it still points at this tab, so another tab instance that
        /// has since loaded keeps its pointer.
        /// </summary>
        private void DeviceSettingTab_UnLoad(object sender, RoutedEventArgs e)
        {
            if (pThis == this)
            {
                pThis = null;
            }
        }

        /// <summary>
        /// When keyboard focus leaves the tab, it writes the layout file and the site table if
        /// their flags are set, then clears each flag. Each save builds a new DeviceLayoutConfig
        /// from this tab and the default accounts.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(false))
            {
                //UI setting
                if (bDeviceLayoutModify)
                {
                    DeviceConfig = new DeviceLayoutConfig();
                    DeviceConfig.Save(sLayoutPath, this, DefaultDeviceAccountList);
                    bDeviceLayoutModify = false;
                }
                if (bSiteAddOrRemove)
                {
                    SiteManager.WriteSiteTable();
                    bSiteAddOrRemove = false;
                }
            }
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        /// <summary>
        /// A switch placed on the right side selects the image view; any other selects the details
        /// view.
        /// </summary>
        private void DisplayMode_Click(object sender, RoutedEventArgs e)
        {
            var rb = e.Source as Buttons.RadioSwitchButton;
            if (null == e.Source) return;
            var selected = rb.Location;
            if (selected == HorizontalAlignment.Right)
            {
                DisplayMode = ListDeviceMode.ImageView;
            }
            else
            {
                DisplayMode = ListDeviceMode.DetailsView;
            }

            DisplayModeSwitch_Click();
        }

        /// <summary>
        /// Checks the matching switch button and shows only the matching view. Both views are bound
        /// to the same DeviceSearchList.
        /// </summary>
        private void DisplayModeSwitch_Click()
        {
            switch (DisplayMode)
            {
                case ListDeviceMode.ImageView:
                    ImageViewButton.IsChecked = true;
                    ImageListView.Visibility = Visibility.Visible;
                    DeviceSearchListGrid.Visibility = Visibility.Collapsed;
                    break;
                case ListDeviceMode.DetailsView:
                    DetailsViewButton.IsChecked = true;
                    ImageListView.Visibility = Visibility.Collapsed;
                    DeviceSearchListGrid.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        private void ShowSnapshot_Click(object sender, RoutedEventArgs e)
        {
            // A header box switches the column; the load passes null to apply the saved choice.
            if (sender != null)
                ShowAllSnapshot = !ShowAllSnapshot;
            // With snapshots shown, grid rows are 71 high and the snapshot column is visible;
            // without them, rows are 24 high and the other column is shown.
            if (ShowAllSnapshot)
            {
                DeviceSearchListGrid.RowHeight = 71;
                ShowSnapShotColumn.Visibility = Visibility.Visible;
                HideSnapShotColumn.Visibility = Visibility.Collapsed;
            }
            else
            {
                DeviceSearchListGrid.RowHeight = 24;
                ShowSnapShotColumn.Visibility = Visibility.Collapsed;
                HideSnapShotColumn.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts a search with the parameter block at ptrStruct. Results come back one by one
        /// through DeviceSearchCallback.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "DoDeviceSearch")]
        private static extern bool DoDeviceSearch(IntPtr param);

        /// <summary>
        /// Ends the search that uses the same block. CloseDeviceSearch calls it before freeing the
        /// block.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "EndDeviceSearch")]
        private static extern void EndDeviceSearch(IntPtr param);

        /// <summary>
        /// Asks one device for a snapshot. The reply comes back through the given callback, keyed
        /// by IP.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "GetDeviceSnapshot")]
        private static extern bool GetDeviceSnapshot(string IP, int port, string name, string pwd, CMSSDK.GETDEVICE_SNAPSHOT_CALLBACK callback);

        [DllImport("CMSSDK.dll", EntryPoint = "StopAllDeviceSnapshot")]
        private static extern void StopAllDeviceSnapshot();

        /// <summary>
        /// Asks an NVR for its channel data. The callback gets the data, the channel count and the
        /// var handle passed here.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "GetNVRConnectionData")]
        private static extern void GetNVRConnectionData(string IP, string name, string pwd, int port, int nvrType, CMSSDK.GETNVRCONNECTIONJSON_CALLBACK callback, IntPtr var);

        /// <summary>
        /// The same request for a DVR or VSS, without a series value.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "GetOldModelDeviceData")]
        private static extern void GetOldModelDeviceData(string IP, string name, string pwd, int port, CMSSDK.GETNVRCONNECTIONJSON_CALLBACK callback, IntPtr var);

        /// <summary>
        /// Returns a value that the callers cast to NVRType and store as the row's nvrType.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "CheckIsNVRHSeries")]
        private static extern int CheckIsNVRHSeries(string sAddress, string account, string password, int port);

        /// <summary>
        /// The constructor registers each remote-control callback once.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "SetDisconnectSiteCallback")]
        private static extern int SetDisconnectSiteCallback(CMSSDK.DISCONNECT_SITE_CALLBACK callback);
        [DllImport("CMSSDK.dll", EntryPoint = "SetDisconnectAllSiteCallback")]
        private static extern int SetDisconnectAllSiteCallback(CMSSDK.DISCONNECT_ALL_SITE_CALLBACK callback);
        [DllImport("CMSSDK.dll", EntryPoint = "SetConnectSiteCallback")]
        private static extern int SetConnectSiteCallback(CMSSDK.CONNECT_SITE_CALLBACK callback);
        [DllImport("CMSSDK.dll", EntryPoint = "SetChangeConnectMethodCallback")]
        private static extern int SetChangeConnectMethodCallback(CMSSDK.CHANGE_CONNECT_METHOD_CALLBACK callback);
    }
}
