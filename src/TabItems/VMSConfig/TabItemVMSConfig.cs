/*
 * Runs the application's settings tab as one shared instance. It fills the language, e-mail and
 * DDNS boxes from JSON files in the settings folder, keeps a time offset in a text file that it
 * pushes to the native CMSSDK library, and registers delegates so the native side can ask for
 * adapter details or apply remote e-mail, event, account and factory-default changes. Settings go
 * back to disk when focus leaves the tab, when it is unselected and when it unloads. Import and
 * export move the whole settings folder through a zip archive, and the old folder is kept aside
 * until extraction succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using VMS.ChromeTab;
using System.ComponentModel;
using System.IO;
using System.Collections.ObjectModel;
using VMS.TabItems.Playback;
using Ionic.Zip;
using Ionic.Crc;
using System.Diagnostics;
using VMS.CustomizeUtility;
using VMS.TabItems.LiveView;
using fastJSON;
using Ionic.Zlib;
using System.Threading;

using System.Management;
using System.Security.AccessControl;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// Interaction logic for VMSConfig.xaml
    /// </summary>
    public partial class TabItemVMSConfig : ChromeTabItem
    {
        /// <summary>
        /// Each setup tab's Tag string is turned into one of these names with Enum.Parse, so a Tag
        /// must match a name exactly or the parse throws. System and Network act as group tabs
        /// whose children the selection handler shows; the other names pick per-page refresh work.
        /// </summary>
        public enum SetupTabItems
        {
            Language,
            General,
            System,
            DateTime,
            Event,
            UPs,
            Network,
            Ethernet,
            Email,
            DDNS,
            Storage,
            LocalStorage,
            CloudStorage,
            User,
            Display,       
            POE
        }
        

        #region calendar
        /// <summary>
        /// Filled from SMTPLayout.json and saved back over it through Save(path, this) on focus
        /// loss and after a remote e-mail setup.
        /// </summary>
        public SMTPLayoutConfig SmtplayoutConfig;
        /// <summary>
        /// Filled from DDNS.json by ReadJasonDDNSConfig and shown by DDNSFromJSON; DDNS_Update
        /// reads the file into its own object instead.
        /// </summary>
        public DDNSConfig DDNSConfig;
        /// <summary>
        /// Held while a DDNS request is sent from Apply or DDNS_Update and while the native update
        /// callback refreshes the controls, so these steps do not interleave.
        /// </summary>
        private object DDNSConfigLock;
        /// <summary>
        /// Time shown in the date-time editor: set from DigitalClock when the DateTime page opens
        /// and rebuilt from the calendar and hour boxes before the system time is changed.
        /// </summary>
        public DateTime CalendarDate { get; set; }

        #endregion

        #region Singleton

        private static TabItemVMSConfig _instance = null;
        /// <summary>
        /// Returns the last constructed tab. The constructor assigns _instance itself, so a tab
        /// created from XAML or elsewhere becomes the shared one; the getter creates one only when
        /// none exists yet.
        /// </summary>
        public static TabItemVMSConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = _instance ?? new TabItemVMSConfig();
                }
                return _instance;
            }
        }

        #endregion
        
        #region Settings       

        /// <summary>
        /// Both JSON files sit in the settings folder, so export carries them and import replaces
        /// them; ReloadSetting then refills the boxes.
        /// </summary>
        private readonly string sLayoutPath = MainWindow.sSettingFolder + "\\SMTPLayout.json";
        private readonly string sDDNSConfigPath = MainWindow.sSettingFolder + "\\DDNS.json";
        /// <summary>
        /// Read once at construction; when the main window is not set yet, the constructor returns
        /// right after wiring its focus and unload handlers.
        /// </summary>
        private MainWindow pMainWnd = (MainWindow)Application.Current.MainWindow;
        public string VersionNumber
        {
            get
            {
                return MainWindow.m_sAppVersion;
            }
        }

        /// <summary>
        /// True while Do_Import runs from the import button or from the remote load-default
        /// request; cleared afterwards even when the import throws.
        /// </summary>
        private bool m_bIsImporting = false;
        public bool bIsImporting
        {
            get
            {
                return this.m_bIsImporting;
            }
        }

        /// <summary>
        /// Batch files in the startup folder that are rewritten before each run; the date and time,
        /// time zone and adapter changes take effect only by launching them with the runas verb.
        /// </summary>
        public string ChangeSystemTimeBatPath = System.Windows.Forms.Application.StartupPath + "\\ChangeSystemTime.bat";
        public string GetTimeZoneBatPath = System.Windows.Forms.Application.StartupPath + "\\GetTimeZone.bat";
        public string SetTimeZoneBatPath = System.Windows.Forms.Application.StartupPath + "\\SetTimeZone.bat";
        public string ChangeNetWorkBatPath = System.Windows.Forms.Application.StartupPath + "\\ChangeNetWork.bat";


        /// <summary>
        /// Static so the native account-check and load-default callbacks can read it; while the tab
        /// is selected they answer SAME_TAB and the load-default import is refused.
        /// </summary>
        private static bool _bSelected = false;
        /// <summary>
        /// Text file holding the accumulated time offset in seconds, written with decimals such as
        /// 0.000; loadSysTimebaseFile keeps the value of its last line.
        /// </summary>
        private string sPlaybackTimeBasePath = MainWindow.sInstallPath + "\\PlayBackTimeBase.json";
        public static bool bSelected
        {
            get
            {
                return _bSelected;
            }
        }

        /// <summary>
        /// Accumulated offset in seconds. It reaches SetUserTimeOffSet through Convert.ToInt64,
        /// which rounds to the nearest whole number with ties to even, so 2.5 becomes 2 and 3.5
        /// becomes 4.
        /// </summary>
        private double systemTimeBase;
        /// <summary>
        /// Times the time-change batch so UpdateTime_Bat can subtract the run time from the
        /// wall-clock jump.
        /// </summary>
        private Stopwatch watchChangeTime = new Stopwatch();

        /// <summary>
        /// Each native callback is kept in a field for the life of the tab. The native library
        /// keeps the function pointer after registration, and a delegate with no managed reference
        /// could be garbage collected while that pointer is still used.
        /// </summary>
        private CMSSDK.CHECK_TIME_OFF_SET_CALLBACK checkTimeOffSetCallback;
        private CMSSDK.GET_NETWORK_INFO_CALLBACK GetNetWorkInfoCallback;
        private CMSSDK.SET_LOAD_DEFAULT_CALLBACK SetLoadFactoryDefaultCallback;
        private CMSSDK.SET_EMAIL_SETUP_CALLBACK SetRmtEmailSetupCallback;
        private CMSSDK.ACCOUT_CHECK_SELECTED_CALLBACK AccountCheckSelectedCallback;
        private CMSSDK.ACCOUNT_SETUP_FINISHED_CALLBACK AccountSetupFinishedCallback;
        private CMSSDK.DDNS_UPDATE_CALLBACK DDNSUpdateCallback;
        private CMSSDK.SET_EVENT_SETUP_CALLBACK EventSetupCallback;

        public List<string> server;
        /// <summary>
        /// Adding or changing an item builds an adapter panel through NetworkList_ListChanged, and
        /// a reset clears all panels, so this list drives the Ethernet page's content.
        /// </summary>
        public BindingList<NetworkInfo> NetworkList;

        /// <summary>
        /// One slot per view, sized from MainWindow.UIViewNum at construction. EmailChannelChecked
        /// decides which channels send mail; SetEmailBoxStatusList can resize it to the camera
        /// count, and the remote e-mail callback and JSON loading overwrite it.
        /// </summary>
        public bool[] EmailChannelEnable = new bool[MainWindow.UIViewNum];
        public bool[] EmailChannelChecked = new bool[MainWindow.UIViewNum];

        #endregion

        /// <summary>
        /// Builds the tab in a fixed order. The language list is filled before its selection is
        /// set, the e-mail boxes get their defaults before the JSON values overwrite them, and each
        /// native callback is stored in a field before it is registered.
        /// </summary>
        public TabItemVMSConfig()
        {
            InitializeComponent();
            this.SmtplayoutConfig = new SMTPLayoutConfig();
            this.DDNSConfig = new DDNSConfig();
            this.DDNSConfigLock = new object();
            this.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(TabItemVMSConfig_IsKeyboardFocusWithinChanged);
            this.Unloaded += new RoutedEventHandler(TabItemVMSConfig_Unloaded);

            if (pMainWnd == null)
                return;

            // Adds one TextBlock per language name and remembers the one equal to the current
            // language; when none matches, _SelectItem stays null and no entry is selected.
            foreach (var key in this.pMainWnd.LanguageDict.Keys)
            {
                this.LanguageSelCombo.Items.Add(new TextBlock() 
                {
                    Text = key, 
                    Height = 25, 
                    Width = 180,                      
                });
                
                if (this.pMainWnd.CurSelLanguage.Equals(key))
                    this._SelectItem = this.LanguageSelCombo.Items[LanguageSelCombo.Items.Count-1] as TextBlock;
            }         

            this.LanguageSelCombo.SelectedItem = this._SelectItem;

            // Starts the date-time editor from the application clock, not from DateTime.Now.
            this.CalendarDate = DigitalClock.Instance.CurTime;

            // Makes this object the singleton even when it was not created through the Instance
            // getter.
            _instance = this;

            this.NetworkList = new BindingList<NetworkInfo>();
            this.NetworkList.ListChanged += new ListChangedEventHandler(NetworkList_ListChanged);
            DSTComboboxSetup();
            // Sets the first provider's server, port and SSL defaults, clears every channel,
            // creates the native mail sender and adds the EmailBox that SetEmailBoxStatusList
            // later reads.
            EmailControlsSetup();
            
            // Focus loss saves both files from the boxes, so the boxes start from the files.
            if (!ReadJasonSMTPLayoutConfig())
                this.SmtplayoutConfig.Save(this.sLayoutPath, this);
            else
                SMTPSettingsFromJSON();
            
            // When DDNS.json exists, its values fill the boxes and DDNS_Update also registers with
            // the stored provider at once; without the file, the current empty settings are saved
            // to create it.
            if(!ReadJasonDDNSConfig())
                this.DDNSConfig.Save(this.sDDNSConfigPath, this);
            else
            {
                DDNSFromJSON();
                DDNS_Update();
            }


            // The stored offset is loaded and pushed to the native side at startup; a failing
            // native call, such as one into a missing library, is ignored so the tab still opens.
            loadSysTimebaseFile();
            try
            {
                SetUserTimeOffSet(Convert.ToInt64(systemTimeBase));
            }
            catch { }

            // The snapshot and log path boxes are bound to the general config
            this.GeneralConfig.DataContext = BaseConfig<VMSConfig>.Instance;
            // Show or hide the bottom bar of each Live View pane as soon as the box changes.
            this.ShowFunctionBar.Checked += new RoutedEventHandler(ShowFunctionBar_checked);
            this.ShowFunctionBar.Unchecked += new RoutedEventHandler(ShowFunctionBar_Unchecked);

            // Delegates are created into the fields first, so registration passes pointers to
            // delegates that stay referenced.
            checkTimeOffSetCallback = new CMSSDK.CHECK_TIME_OFF_SET_CALLBACK(CheckUserTimeOffSetCallback);
            GetNetWorkInfoCallback = new CMSSDK.GET_NETWORK_INFO_CALLBACK(GetNetWorkInfoDelegate);
            SetLoadFactoryDefaultCallback = new CMSSDK.SET_LOAD_DEFAULT_CALLBACK(SetLoadDefaultDelegate);
            SetRmtEmailSetupCallback = new CMSSDK.SET_EMAIL_SETUP_CALLBACK(SetEmailSetupDelegate);
            EventSetupCallback = new CMSSDK.SET_EVENT_SETUP_CALLBACK(EventSetupDelegate);
            AccountCheckSelectedCallback = new CMSSDK.ACCOUT_CHECK_SELECTED_CALLBACK(AccountCheckSelectedDelegate);
            AccountSetupFinishedCallback = new CMSSDK.ACCOUNT_SETUP_FINISHED_CALLBACK(AccountSetupFinishedDelegate);
            DDNSUpdateCallback = new CMSSDK.DDNS_UPDATE_CALLBACK(DDNSUpdateDelegate);

            // Each registration has its own try block, so one failing native call does not stop
            // the others from being registered.
            try
            {
                SetNetWorkRetrieveInfoCallback(GetNetWorkInfoCallback);
            }
            catch { }
            try
            {
                SetLoadDefaultCallback(SetLoadFactoryDefaultCallback);
            }
            catch { }
            try
            {
                SetEmailSetupCallback(SetRmtEmailSetupCallback);
            }
            catch { }
            try
            {
                SetEventSetupCallback(EventSetupCallback);
            }
            catch { }
            try
            {
                SetAccountCheckCallback(AccountCheckSelectedCallback);
            }
            catch { }
            try
            {
                SetAccountSetupFinishedCallback(AccountSetupFinishedCallback);
            }
            catch { }
            try
            {
                SetDDNSUpdateCallback(DDNSUpdateCallback);
            }
            catch { }
        }

        /// <summary>
        /// Refills the e-mail and DDNS boxes from their files after an import, since focus loss
        /// saves the boxes back over them.
        /// </summary>
        public void ReloadSetting()
        {
            // VMSConfig has no change notices: the General page's boxes read the imported values
            // only when their DataContext is set anew.
            this.GeneralConfig.DataContext = null;
            this.GeneralConfig.DataContext = BaseConfig<VMSConfig>.Instance;
            // A missing file is skipped, and its boxes keep their current values.
            if (ReadJasonSMTPLayoutConfig())
                SMTPSettingsFromJSON();
            if (ReadJasonDDNSConfig())
                DDNSFromJSON();
        }

        /// <summary>
        /// Native request to fill curInfo for adapter number curIndx. inx counts every interface
        /// until it reaches curIndx, then stays there until an Ethernet adapter whose description
        /// lacks VMware is found; that adapter is filled and inx moves past it. For interfaces
        /// loopback, wireless, Ethernet and curIndx 0, the first two leave inx at 0 and the
        /// Ethernet one is filled. Fields with nothing found are left as the caller passed them.
        /// </summary>
        public void GetNetWorkInfoDelegate(ref CMSSDK.stNETWORK_INFO curInfo, uint uNumAdapters, uint curIndx)
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            uint inx = 0;

            foreach (NetworkInterface adapter in nics)
            {
                // uNumAdapters caps how far the walk goes; once inx reaches it, curInfo is left
                // unchanged.
                if (inx >= uNumAdapters)
                    break;

                if (inx != curIndx)
                {
                    inx++;
                    continue;
                }

                if (adapter.NetworkInterfaceType.Equals(NetworkInterfaceType.Ethernet) && !adapter.Description.Contains("VMware"))
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();
                    curInfo.bEnableDHCP = properties.GetIPv4Properties().IsDhcpEnabled;
                    curInfo.bEnableAutoDNS = properties.IsDynamicDnsEnabled;
                    // The name comes from the index, not the adapter, so curIndx 0 gives Local
                    // Area Connection 1.
                    curInfo.sName = "Local Area Connection " + Convert.ToString(curIndx + 1);
                    curInfo.sMAC = adapter.GetPhysicalAddress().ToString();
                    // PhysicalAddress.ToString gives twelve hex digits with no separators. Each
                    // insert position counts the colons already added: AABBCCDDEEFF becomes
                    // AA:BBCCDDEEFF, then AA:BB:CCDDEEFF, and after the fifth insert
                    // AA:BB:CC:DD:EE:FF.
                    curInfo.sMAC = curInfo.sMAC.Insert(2, ":");
                    curInfo.sMAC = curInfo.sMAC.Insert(5, ":");
                    curInfo.sMAC = curInfo.sMAC.Insert(8, ":");
                    curInfo.sMAC = curInfo.sMAC.Insert(11, ":");
                    curInfo.sMAC = curInfo.sMAC.Insert(14, ":");

                    // Only the first IPv4 unicast address is used; its mask is copied only when
                    // the platform reports one.
                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            curInfo.sIP = ip.Address.ToString();
                            if (ip.IPv4Mask != null)
                                curInfo.sSubNet = ip.IPv4Mask.ToString();
                            break;
                        }

                    var gw = properties.GatewayAddresses;

                    // The last gateway in the list is reported, not the first.
                    if (gw.Count > 0)
                        curInfo.sGateWay = gw[gw.Count - 1].Address.ToString();

                    var dns = properties.DnsAddresses;

                    // Each DNS entry is copied only when it is IPv4, so an IPv6 first entry leaves
                    // the main DNS as passed in even when the second entry is IPv4.
                    if (dns.Count > 0 && dns[0].AddressFamily == AddressFamily.InterNetwork)
                        curInfo.sMainDNS = dns[0].ToString();
                    if (dns.Count > 1 && dns[1].AddressFamily == AddressFamily.InterNetwork)
                        curInfo.sSecondDNS = dns[1].ToString();
                    
                    inx++;
                }
            }
        }

        /// <summary>
        /// Native answer to CheckUserTimeOffSet: the reported difference is added to the stored
        /// base and pushed back.
        /// </summary>
        private void CheckUserTimeOffSetCallback(long newOffSet)
        {
            updateSysTimebaseFile(newOffSet);
        }

        /// <summary>
        /// Converts the date to a Unix timestamp with the playback tab's converter and asks the
        /// native side to compare it; any difference comes back through
        /// CheckUserTimeOffSetCallback.
        /// </summary>
        public void CheckUserTime( DateTime date)
        {
            Int64 c = 0;

            c = TabItemPlayback.Instance.ConvertToUnixTimestamp(date);

            try
            {
                CheckUserTimeOffSet(c, checkTimeOffSetCallback);
            }
            catch { }
        }

        /// <summary>
        /// Reads each line as a double, so the last line wins. A line that fails to parse sets the
        /// base to 0 and stops the reading. A missing file means 0, and the file is then created
        /// holding 0.000.
        /// </summary>
        private void loadSysTimebaseFile()
        {
            if (File.Exists(sPlaybackTimeBasePath))
            {
                string text;
                using (StreamReader sr = new StreamReader(sPlaybackTimeBasePath))
                {
                    try
                    {
                        while ((text = sr.ReadLine()) != null)
                        {
                            systemTimeBase = Convert.ToDouble(text);
                        }
                    }
                    catch
                    {
                        systemTimeBase = 0;
                    }
                }
            }
            else
            {
                systemTimeBase = 0;
                try
                {
                    using (StreamWriter sw = new StreamWriter(this.sPlaybackTimeBasePath, false))
                    {
                        sw.WriteLine("0.000");
                        sw.Close();
                    }
                }
                catch (Exception){ }
            }
        }

        /// <summary>
        /// With the file present, the difference is added: a base of 10.0 and a difference of -2.5
        /// write 7.500. Without the file, the difference replaces the base and is written with four
        /// decimals. If the writer cannot be opened, the base stays as it was, yet the push to the
        /// native side still runs.
        /// </summary>
        private void updateSysTimebaseFile(double diffTimeStamp)
        {
            if (File.Exists(this.sPlaybackTimeBasePath))
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(this.sPlaybackTimeBasePath, false))
                    {
                        this.systemTimeBase = systemTimeBase + diffTimeStamp;
                        sw.WriteLine(String.Format("{0:0.000}", systemTimeBase));
                        sw.Close();
                    }
                }
                catch { }
            }
            else
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(this.sPlaybackTimeBasePath, false))
                    {
                        this.systemTimeBase = diffTimeStamp;
                        sw.WriteLine(String.Format("{0:0.0000}", systemTimeBase));
                        sw.Close();
                    }
                }
                catch { }
            }

            try
            {
                SetUserTimeOffSet(Convert.ToInt64(systemTimeBase));
            }
            catch { }
        }

        /// <summary>
        /// SelectionChanged bubbles up from combo boxes and other selectors inside the pages, so
        /// only events whose original source is a TabControl are handled. The selected tab's Tag
        /// picks the page; a Tag that is not a SetupTabItems name throws from Enum.Parse.
        /// </summary>
        private void VMSConfigTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.TabControl)
            {
                if (this.logTabControl.SelectedItem == null)
                    return;

                string tag = (this.logTabControl.SelectedItem as TabItem).Tag as string;
                SetupTabItems item = (SetupTabItems)Enum.Parse(typeof(SetupTabItems), tag);

                // Hides all eight child tabs that belong to the System and Network groups.
                Action ConnectedChildren = new Action(() =>
                {
                    foreach (TabItem ti in logTabControl.Items)
                    {
                        SetupTabItems ci = (SetupTabItems)Enum.Parse(typeof(SetupTabItems), (string)ti.Tag);

                        if (ci == SetupTabItems.Ethernet || ci == SetupTabItems.Email || ci == SetupTabItems.DDNS || ci == SetupTabItems.LocalStorage || ci == SetupTabItems.CloudStorage || ci == SetupTabItems.DateTime || ci == SetupTabItems.Event || ci == SetupTabItems.UPs)
                            ti.Visibility = Visibility.Collapsed;
                    }
                });

                switch (item)
                {
                    case SetupTabItems.Language:
                        ConnectedChildren();
                        break;
                    case SetupTabItems.General:
                        ConnectedChildren();
                        break;
                    case SetupTabItems.User:
                        ConnectedChildren();
                        break;
                    case SetupTabItems.System:
                        // Shows the System group's three child tabs and hides the others;
                        // selecting DateTime raises SelectionChanged again, and that second pass
                        // refreshes the time display.
                        foreach (TabItem ti in logTabControl.Items)
                        {
                            SetupTabItems ci = (SetupTabItems)Enum.Parse(typeof(SetupTabItems), (string)ti.Tag);

                            if (ci == SetupTabItems.Ethernet || ci == SetupTabItems.Email || ci == SetupTabItems.DDNS || ci == SetupTabItems.LocalStorage || ci == SetupTabItems.CloudStorage)
                                ti.Visibility = Visibility.Collapsed;

                            if (ci == SetupTabItems.DateTime || ci == SetupTabItems.Event || ci == SetupTabItems.UPs)
                                ti.Visibility = Visibility.Visible;

                            if (ci == SetupTabItems.DateTime)
                                ti.IsSelected = true;
                        }

                        break;
                    case SetupTabItems.Network:
                        // Shows the Network group's three child tabs and selects Ethernet, which
                        // loads the adapter panels on the next pass.
                        foreach (TabItem ti in logTabControl.Items)
                        {
                            SetupTabItems ci = (SetupTabItems)Enum.Parse(typeof(SetupTabItems), (string)ti.Tag);

                            if (ci == SetupTabItems.LocalStorage || ci == SetupTabItems.CloudStorage || ci == SetupTabItems.DateTime || ci == SetupTabItems.Event || ci == SetupTabItems.UPs)
                                ti.Visibility = Visibility.Collapsed;

                            if (ci == SetupTabItems.Ethernet || ci == SetupTabItems.Email || ci == SetupTabItems.DDNS)
                                ti.Visibility = Visibility.Visible;

                            if (ci == SetupTabItems.Ethernet)
                                ti.IsSelected = true;
                        }
                        break;
                    case SetupTabItems.DateTime:
                        // Copies the application clock into the hour, minute and second boxes each
                        // time the page opens.
                        DateTime oTestTime = DigitalClock.Instance.CurTime;
                        this.CalendarDate = oTestTime;
                  
                        UpdateTimeBar(this.CalendarDate);
                        break;
                    case SetupTabItems.Event:
                        // The stored pop-up flag is copied into the check box only once;
                        // EventCB_initialized keeps later visits from overwriting what the user
                        // changed.
                        if (EventSetupDataGrid.EventCB_initialized == false)
                        {
                            EventFullScreen_EnableCB.IsChecked = EventSetupDataGrid.EventPopUp_Enable;
                            EventSetupDataGrid.EventCB_initialized = true;
                        }
                        break;
                    case SetupTabItems.Ethernet:
                        // Reloads the adapter details into NetworkList, whose change events
                        // rebuild the panels.
                        NetworkConfig.Instance.NetcardInfo_Loaded(NetworkList);

                        // The Apply button is added only on the first visit, since the panel keeps
                        // it afterwards.
                        if (this.Button_StackPanel.Children.Count == 0)
                        {
                            Button setNetworkConfigBtn = new Button()
                            {
                                Content = (string)this.FindResource("ApplyStr"),
                                Width = 65,
                                Height = 25,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                Margin = new System.Windows.Thickness(30, 10, 0, 0)
                            };
                            setNetworkConfigBtn.Click += new RoutedEventHandler(SetNcardbtn_Click);
                            this.Button_StackPanel.Children.Add(setNetworkConfigBtn);
                        }
                        break;
                    case SetupTabItems.Email:
                        // When the JSON file exists, it refills the boxes first; the channel list
                        // is rebuilt in both cases.
                        if (ReadJasonSMTPLayoutConfig())
                        {
                            SMTPSettingsFromJSON();
                            SetEmailBoxStatusList();
                        }
                        else
                        {
                            SetEmailBoxStatusList();
                        }
                        break;
                    case SetupTabItems.DDNS:

                        // Refreshes the DDNS boxes from the file each time the page opens; without
                        // the file they keep their current values.
                        if (this.ReadJasonDDNSConfig())
                            this.DDNSFromJSON();
                        break;
                    // Pages with no refresh work, such as Storage, Display and POE, end here.
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Clears the selected flag that the remote callbacks check and writes the general
        /// settings.
        /// </summary>
        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            _bSelected = false;
            {
                BaseConfig<VMSConfig>.Instance.SaveConfig();
            }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);

            _bSelected = true;

   
        }

        #region logSettings

        public TextBlock _SelectItem;

        private void LanguageSelCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EZLocalizeNS.EZLocalize ez = pMainWnd.MyEZLocalize;

            // While settings load (a tab restored by RestoreLayout), the box only shows the
            // language that LoadSetting has already applied.
            if (ez == null || MainWindow.Importing)
                return;

            // The display name is stored first so SaveLangSetting persists it; the dictionary maps
            // it to the value that ChangeLanguage and the caption rebuild take.
            string preSelLanguage = pMainWnd.CurSelLanguage;
            pMainWnd.CurSelLanguage = (LanguageSelCombo.SelectedItem as TextBlock).Text;
            ez.ChangeLanguage(pMainWnd.LanguageDict[pMainWnd.CurSelLanguage]);
            
            ((MainWindow)Application.Current.MainWindow).SaveLangSetting();
            // Captions built in code are rebuilt only once startup has finished.
            if (MainWindow.IsStartedUp)
            {
                ChangeLanguage_PropertyChanged(pMainWnd.LanguageDict[pMainWnd.CurSelLanguage]);
            }
        }

        /// <summary>
        /// Rebuilds texts that were copied out of resources, since those copies do not follow a
        /// language switch: the view tree caption, the Live View split combo and the playback
        /// event-type combo.
        /// </summary>
        private void ChangeLanguage_PropertyChanged(string Lang)
        {
            ViewConfig vc = ViewConfig.Instance;
            bool bSpaceLanguage = UIFunctions.SpaceLanguage(Lang);

            // SpaceLanguage decides whether a space joins the two resource words.
            ViewConfig.Instance.ViewList[0].ViewTreeShowingViewName = (string)Application.Current.TryFindResource("CameraStr") + (bSpaceLanguage ? " " : "") + (string)Application.Current.TryFindResource("ViewStr");
            // With the Live View closed there is no grid: one opened later builds its combo in
            // the current language (DisplayGrid Loaded).
            if (vc.pDisPlayGrid != null)
            {
                System.Windows.Controls.ComboBox cb = ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo;
                // CreateComboboxItems replaces the items, so the selected index is saved and put
                // back.
                int preIndex = cb.SelectedIndex;
                UIFunctions.CreateComboboxItems(cb, vc.ViewList[0].IsShowed, vc.ViewList[1].IsShowed, Lang);      //video groups
                cb.SelectedIndex = preIndex;
                UIFunctions.ChangeAddSplitpanelChildrenName();
            }
            LocalPbExpanderContent.Instance.EventSearchByTypeCombo.ItemsSource = null;
            var eventtype = Enum.GetNames(typeof(VMS.TabItems.Playback.EventType));
            List<ComboBoxItem> items = new List<ComboBoxItem>();
            // The loop stops one short, so the last EventType name gets no entry. Every other name
            // plus Str must exist as a resource, since FindResource throws when it is missing.
            for (int i = 0; i < eventtype.Length-1; i++)
            {
                string s = eventtype[i] + "Str";
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = (string)Application.Current.MainWindow.FindResource(s);
                items.Add(cbi);
            }

            LocalPbExpanderContent.Instance.EventSearchByTypeCombo.ItemsSource = items;

            // Selection returns to the first event type after the rebuild.
            LocalPbExpanderContent.Instance.EventSearchByTypeCombo.SelectedIndex = 0;
        }
        #endregion

        /// <summary>
        /// Writes the general settings and both JSON files whenever keyboard focus leaves the tab.
        /// </summary>
        void TabItemVMSConfig_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(false))
            {
                BaseConfig<VMSConfig>.Instance.SaveConfig();
                this.SmtplayoutConfig.Save(this.sLayoutPath, this);
                this.DDNSConfig.Save(this.sDDNSConfigPath, this);
            }
        }

        /// <summary>
        /// Writes the general settings once more when the tab leaves the visual tree.
        /// </summary>
        private void TabItemVMSConfig_Unloaded(object sender, RoutedEventArgs e)
        {
            BaseConfig<VMSConfig>.Instance.SaveConfig();
        }

        /// <summary>
        /// Reapplies the stream and decoder choice on the view now showing.
        /// </summary>
        private void AutoStream_Click(object sender, RoutedEventArgs e)
        {
            ViewConfig.Instance.ShowedView.SetLiveStreamAndDecoder();
        }

        /// <summary>
        /// Warns only for a change the user makes: not before startup ends, not while the control
        /// is still loading, and not while an import sets the box.
        /// </summary>
        private void SoftwareDecode_Checked(object sender, RoutedEventArgs e)
        {
            if (MainWindow.IsStartedUp && SoftwareDecode.IsLoaded && !MainWindow.Importing)
            {
                string sWarning = (string)Application.Current.FindResource("SoftwareDecodeWarning");
                VMS.CustomizeUtility.UIFunctions.WarningWindow(sWarning);
            }
        }

        private void SoftwareDecode_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainWindow.IsStartedUp && SoftwareDecode.IsLoaded && !MainWindow.Importing)
            {
                string sWarning = (string)Application.Current.FindResource("SoftwareDecodeWarning");
                VMS.CustomizeUtility.UIFunctions.WarningWindow(sWarning);
            }
        }

        /// <summary>
        /// Finds the path box from the button that raised the click; other sources do nothing. The
        /// dialog starts in the box's folder only when that path is rooted. A chosen folder whose
        /// access control cannot be read is rejected with a warning, and the box is changed and
        /// logged only when the path is valid and different.
        /// </summary>
        private void ChoosePath_Click(object sender, RoutedEventArgs e)
        {
            TextBox tb = null;
            string prefix = "";

            if (this.snapshotButton.Equals(e.Source))
            {
                tb = this.snapshotPath;
                prefix = "snapshot";

            }
            else if (this.logButton.Equals(e.Source))
            {
                tb = this.logPath;
                prefix = "log";
            }

            if (tb != null)
            {
                System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
                if (System.IO.Path.IsPathRooted(tb.Text))
                {
                    folderDlg.SelectedPath = tb.Text;
                }
                System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    bool bValide = System.IO.Path.IsPathRooted(folderDlg.SelectedPath);
                    if (bValide == false)
                        MessageBox.Show((string)this.FindResource("InvalidPathStr"), (string)this.FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);

                    try 
                    {
                        System.IO.Directory.GetAccessControl(folderDlg.SelectedPath); 
                    }
                    catch (Exception)
                    {
                       bValide = false;
                       MessageBox.Show((string)this.FindResource("NoPermissionStr"), (string)this.FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    if (bValide && tb.Text != folderDlg.SelectedPath)
                    {
                        VMS.VMSLog.Instance.AddOperatorLogItem(eTabName.VMSConfig, "--",  "--", string.Format((string)this.FindResource("ChangeDefaultX0PathFromX1toX2Str"), prefix, tb.Text, folderDlg.SelectedPath), false, "--", false);

                        tb.Text = folderDlg.SelectedPath;
                    }

                }
            }
        }


        /// <summary>
        /// The dialog runs first, and a cancel or an empty name ends the export. Then the layout is
        /// saved, an existing file at the target is deleted, and the settings folder is zipped. A
        /// failed delete ends quietly with a trace line; other failures show their message.
        /// </summary>
        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.SaveFileDialog sTestDialog = new System.Windows.Forms.SaveFileDialog();
            {
                sTestDialog.Filter = "zip files (*.zip)|*.zip|All files (*.*)|*.*";
                sTestDialog.Title = this.FindResource("Export_ConfigStr") as string;
                sTestDialog.RestoreDirectory = true;
                if (System.Windows.Forms.DialogResult.OK == sTestDialog.ShowDialog())
                {
                    if (string.IsNullOrEmpty(sTestDialog.FileName))
                        return;
                }
                else
                    return;
            }

            try
            {
                {
                    LayoutSetting layout = new LayoutSetting();
                    MainWindow w = (MainWindow)Application.Current.MainWindow;
                    layout.Save(w.MenuToolBar, w.EventLogExpander, w.ChromeTabControl);
                }

                string outputPath = string.Format("{0}", sTestDialog.FileName);
                if (File.Exists(outputPath))
                {
                    try
                    {
                        File.Delete(outputPath);
                    }
                    catch (Exception)
                    {
                        Trace.TraceError("Delete fail");
                        return;
                    }
                    
                }

                ZipFile zipT = new ZipFile(outputPath);

                // Entries carry a Settings prefix; import extracts into the install folder and
                // then requires MainWindow.sSettingFolder to exist.
                zipT.AddDirectory(MainWindow.sSettingFolder, "Settings");
             
                zipT.Save();
              
                VMS.VMSLog.Instance.AddOperatorLogItem(eTabName.MainWindow, "--", "--", string.Format((string)this.FindResource("ExportSettingToX0Str"), outputPath), false, "--", false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.FindResource("MainAppNameStr") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The dialog reopens after an invalid file when the user answers Yes, and the loop stops
        /// on a valid import, on No or on a cancel. bIsImporting is true from the first chosen file
        /// until the loop ends, and it is cleared even if an exception escapes.
        /// </summary>
        private void ImportBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = "zip files (*.zip)|*.zip|All files (*.*)|*.*",
                Title = this.FindResource("Import_ConfigStr") as string,
                RestoreDirectory = true
            };

            try
            {
                while (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_bIsImporting = true;

                    if (Do_Import(openDialog.FileName, false) == 0)
                        break;

                    if (MessageBox.Show((string)this.FindResource("SettingFileInvalidStr"), (string)this.FindResource("MainAppNameStr"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        break;
                }
            }
            catch (Exception)
            {
            }

            m_bIsImporting = false;
        }

        /// <summary>
        /// Opens the manual through the shell with a path relative to the working directory;
        /// failures show their message.
        /// </summary>
        private void ManualBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("..\\Document\\VMS User's Manual.pdf");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, (string)this.FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <returns>0, no err</returns>
        private int Do_Import(string dir, bool bRemote)
        {
            if (dir.Contains(".zip"))
            {
                try
                {
                    ZipFile zip = ZipFile.Read(dir);
                    foreach (ZipEntry entry in zip)
                    {
                        if (!IsEntryInsideFolder(MainWindow.sInstallPath, entry.FileName))
                            return -1;
                    }

                    ExtractSettings(zip);

                    // show notification in eventlogexpander
                    VMS.VMSLog.Instance.AddOperatorLogItem(eTabName.MainWindow, "--", "--", string.Format((string)this.FindResource("ImportSettingFromX0Str"), dir), bRemote, "--", false);
                    (Application.Current.MainWindow as MainWindow).LoadSetting(true);
                    return 0;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Extracts a settings archive into the install folder. The old Settings folder is moved
        /// aside first, so files missing from the archive do not survive the import. It is put
        /// back, and the error rethrown, when extraction fails or leaves no Settings folder.
        /// </summary>
        public static void ExtractSettings(ZipFile zip)
        {
            // The backup sits beside the folder with .bak added; a trailing backslash is trimmed
            // first, so a path ending in Settings\ gives Settings.bak rather than a name inside
            // the folder. A leftover backup is deleted first because Directory.Move fails when the
            // target exists.
            string sBackup = MainWindow.sSettingFolder.TrimEnd('\\') + ".bak";
            if (Directory.Exists(sBackup))
                Directory.Delete(sBackup, true);
            if (Directory.Exists(MainWindow.sSettingFolder))
                Directory.Move(MainWindow.sSettingFolder, sBackup);

            try
            {
                zip.ExtractAll(MainWindow.sInstallPath, ExtractExistingFileAction.OverwriteSilently);
                if (!Directory.Exists(MainWindow.sSettingFolder))
                    throw new DirectoryNotFoundException(MainWindow.sSettingFolder);
            }
            catch
            {
                if (Directory.Exists(MainWindow.sSettingFolder))
                    Directory.Delete(MainWindow.sSettingFolder, true);
                if (Directory.Exists(sBackup))
                    Directory.Move(sBackup, MainWindow.sSettingFolder);
                throw;
            }

            // Removing the backup is best effort; the new settings are already in place.
            try
            {
                if (Directory.Exists(sBackup))
                    Directory.Delete(sBackup, true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resolves the entry against the base folder and checks the prefix, with a separator
        /// appended so a sibling folder whose name shares the start does not pass. With base
        /// C:\App, Settings\a.json gives C:\App\Settings\a.json and passes, while ..\a.json gives
        /// C:\a.json and fails. The comparison ignores case, and an empty base means the current
        /// directory.
        /// </summary>
        private static bool IsEntryInsideFolder(string baseFolder, string entryName)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                root += System.IO.Path.DirectorySeparatorChar;
            string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns 0 at once. Saving the accounts and updating the remote configuration run on a
        /// worker task, and then the grid height and the remote web reload run on the UI thread. A
        /// new account adds one row of height, and a delete passes -1.
        /// </summary>
        private int AccountSetupFinishedDelegate(int type)
        {
            int result = 0;
            CMSSDK.REMOTE_ACCOUNT_SETUP cmdType = (CMSSDK.REMOTE_ACCOUNT_SETUP)type;

            Task.Factory.StartNew(() =>
            {
                UserManagement.Instance.SaveUserAccounts();
                UserManagement.Instance.UpdateRemoteConfig();

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (cmdType == CMSSDK.REMOTE_ACCOUNT_SETUP.REMOTE_ACCOUNT_SETUP_NEW)
                    {
                        Instance.Change_AccountGridViewHeight(1);
                    }
                    else if (cmdType == CMSSDK.REMOTE_ACCOUNT_SETUP.REMOTE_ACCOUNT_SETUP_DELETE)
                    {
                        Instance.Change_AccountGridViewHeight(-1);
                    }

                    MainWindow.ReloadRemoteWeb();
                }));
            });

            return result;
        }

        /// <summary>
        /// Answers SAME_TAB while the settings tab is selected and OK otherwise; the FAILED start
        /// value is always replaced.
        /// </summary>
        private int AccountCheckSelectedDelegate()
        {
            int result = 0;
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;

            if (bSelected)
            {
                res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_SAME_TAB;
            }
            else
            {
                res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
            }

            result = (int)res;

            return result;
        }

        /// <summary>
        /// Dispatcher.Invoke waits for the UI work, so res is set before it is returned. iFullScr 1
        /// or 0 sets the full-screen box; other values leave it as it is. Each list string holds
        /// one character per row, walked through EventDataList group by group: 1 turns the flag on,
        /// any other character turns it off, and rows past the string's end keep their value. So
        /// 101 sets the first and third rows and clears the second.
        /// </summary>
        private int EventSetupDelegate(IntPtr pmotionList, IntPtr paudioList, int iFullScr)
        {
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (iFullScr == 1)
                    EventFullScreen_EnableCB.IsChecked = true;
                else if (iFullScr == 0)
                    EventFullScreen_EnableCB.IsChecked = false;

                if (pmotionList != IntPtr.Zero)
                {
                    string motionlist = Marshal.PtrToStringAnsi(pmotionList);
                    int strindex = 0;
                    foreach (ObservableCollection<EventPopUpData> content in EventSetupDataGrid.EventDataList)
                    {
                        foreach (EventPopUpData data in content)
                        {
                            if (strindex == motionlist.Length) break;

                            if (motionlist[strindex] == '1')
                                data.Motion = true;
                            else
                                data.Motion = false;
                            strindex++;
                        }
                        if (strindex == motionlist.Length) break;
                    }
                }

                if (paudioList != IntPtr.Zero)
                {
                    string audiolist = Marshal.PtrToStringAnsi(paudioList);
                    int strindex = 0;
                    foreach (ObservableCollection<EventPopUpData> content in EventSetupDataGrid.EventDataList)
                    {
                        foreach (EventPopUpData data in content)
                        {
                            if (strindex == audiolist.Length) break;

                            if (audiolist[strindex] == '1')
                                data.Audio = true;
                            else
                                data.Audio = false;
                            strindex++;
                        }
                        if (strindex == audiolist.Length) break;
                    }
                }

                // Null sender and args make EventPopUp_Apply save without showing a message.
                EventPopUp_Apply(null, null);
                res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
            }));
            return (int)res;
        }

        /// <summary>
        /// Fills the e-mail boxes from a remote request on the UI thread, copies one byte per
        /// channel from Event_Notification into EmailChannelChecked (non-zero means checked), saves
        /// SMTPLayout.json and rebuilds the channel list. The provider index is set first because
        /// SMTP_selectionChanged, when it runs for a new index, clears the server, port, account
        /// and password boxes. An exception from the UI work comes back through Invoke and leaves
        /// FAILED.
        /// </summary>
        private int SetEmailSetupDelegate(int defaultserver, int smtpport, int smtpssl, string smtpAddr, string smtpAccount, string smtpPsw, string Email_Addr, IntPtr Event_Notification)
        {
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;

            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SMTPCombobox.SelectedIndex = defaultserver;
                    Account_TextBox.Text = smtpAccount;
                    ServerSite_TextBox.Text = smtpAddr;
                    Port_TextBox.Text = smtpport.ToString();
                    SSLcheckBox.IsChecked = Convert.ToBoolean(smtpssl);
                    PasswordBox_pwb.Password = smtpPsw;
                    EmailAddress_TextBox.Text = Email_Addr;


                    // Exactly EmailChannelChecked.Length bytes are read, so the native buffer must
                    // be at least that long.
                    byte[] ch = new byte[this.EmailChannelChecked.Length];
                    Marshal.Copy(Event_Notification, ch, 0, this.EmailChannelChecked.Length);

                    for (int i = 0; i < this.EmailChannelChecked.Length; i++)
                    {
                        if (ch[i] != 0)
                        {
                            this.EmailChannelChecked[i] = true;
                        }
                        else
                        {
                            this.EmailChannelChecked[i] = false;
                        }
                    }

                    if (SmtplayoutConfig != null)
                        this.SmtplayoutConfig.Save(this.sLayoutPath, this);
                    
                    SetEmailBoxStatusList();
                }));

                res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
            }
            catch (Exception)//thread problems
            {
                
            }
            return (int)res;
        }
        //Default settings use "DefaultSetting.zip"
        private int SetLoadDefaultDelegate()
        {
            CMSSDK.REMOTE_CONTROL_RESULT res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (bSelected)
                        {
                            res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_SAME_TAB;
                        }
                        else
                        {
                            m_bIsImporting = true;

                            if (Do_Import(MainWindow.sConfigBackupFolder + "\\DefaultSetting.zip", true) == 0)
                            {
                                res = CMSSDK.REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                            }

                            m_bIsImporting = false;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }));
            return (int)res;
        }
        //Update Domain status.
        private void DDNSUpdateDelegate(bool result, IntPtr RealDomainName)
        {
            lock (DDNSConfigLock)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    EnableDDNSUI();
                    if (result)
                    {
                        string domain = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(RealDomainName);
                        DDNSDomainNameTB.Text = domain;
                    }
                    else
                    {
                        DDNSDomainNameTB.Text = "";
                    }
                }));
            }
        }

        /// <summary>
        /// Hands the whole-second offset to the native library.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern void SetUserTimeOffSet(Int64 time_off_set);
        /// <summary>
        /// The result comes back through the given callback, which is why that delegate is kept in
        /// a field.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern void CheckUserTimeOffSet(Int64 nowTime, CMSSDK.CHECK_TIME_OFF_SET_CALLBACK callback);
        [DllImport("CMSSDK.dll")]
        static extern void SetNetWorkRetrieveInfoCallback(CMSSDK.GET_NETWORK_INFO_CALLBACK callback);
        [DllImport("CMSSDK.dll")]
        static extern void SetLoadDefaultCallback(CMSSDK.SET_LOAD_DEFAULT_CALLBACK callback);
        [DllImport("CMSSDK.dll")]
        static extern void SetEmailSetupCallback(CMSSDK.SET_EMAIL_SETUP_CALLBACK callback);
        [DllImport("CMSSDK.dll")]
        static extern void SetEventSetupCallback(CMSSDK.SET_EVENT_SETUP_CALLBACK callback);
        /// <summary>
        /// Called with fixed arguments after time zone and adapter changes.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern void RestartRTSPServer(ushort rtspport, int auth_type);
        /// <summary>
        /// Both DDNS calls take ANSI strings from Marshal.StringToHGlobalAnsi, which the caller
        /// frees after the call.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern void DDNSChangeIP(IntPtr HostName, IntPtr UserName, IntPtr Password, IntPtr DomainName, int Port);
        [DllImport("CMSSDK.dll")]
        static extern void DDNSNoIP(IntPtr HostName, IntPtr UserName, IntPtr Password, IntPtr DomainName, int Port);
        [DllImport("CMSSDK.dll")]
        static extern void SetDDNSUpdateCallback(CMSSDK.DDNS_UPDATE_CALLBACK callback);

        //high accuracy counter
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        [DllImport("CMSSDK.dll")]
        static extern void SetAccountCheckCallback(CMSSDK.ACCOUT_CHECK_SELECTED_CALLBACK callback);

        [DllImport("CMSSDK.dll")]
        static extern void SetAccountSetupFinishedCallback(CMSSDK.ACCOUNT_SETUP_FINISHED_CALLBACK callback);

        /// <summary>
        /// Created once from EmailControlsSetup, before any SendMail call.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern void CreateMailSender();

        [DllImport("CMSSDK.dll")]
        public static extern void DestroyMailSender();

        [DllImport("CMSSDK.dll")]
        public static extern void SendMail(ref stSendMailInfo info, IntPtr pParam, CMSSDK.SENDMAIL_CALLBACK callback);

    }
}
