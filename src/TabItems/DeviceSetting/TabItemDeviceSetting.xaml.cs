/*
 * Models the devices listed in a device-settings tab and saves that tab's layout. DeviceInfo wraps
 * a SiteInfo record and forwards most properties to it, raising PropertyChanged so bound views
 * refresh; it also re-raises the SiteInfo's own notifications while subscribed. It classifies
 * discovered devices from their project, name and model strings, reads firmware over HTTP on a
 * background thread, holds a snapshot bitmap, and keeps a countdown that callers decrement and
 * reset to judge whether a device is still present. DeviceLayoutConfig copies the tab's current
 * view settings and account list into itself and writes them as JSON, and DeviceInfoComparer
 * matches devices by MAC and type.
 */
namespace VMS.TabItems.DeviceSetting
{
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
    using ContextMenu = System.Windows.Controls.ContextMenu;
    using List = System.Collections.Generic.List<System.String>;
    using TextBox = System.Windows.Controls.TextBox;
    using MenuItem = System.Windows.Controls.MenuItem;
    using CheckBox = System.Windows.Controls.CheckBox;
    using System.Windows.Controls.Primitives;

    using System;
    using System.IO;
    using System.Net;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Management;

    using System.Collections;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using Microsoft.Win32;

    using fastJSON;


    using CMSSDK;



    /// <summary>
    /// Holds the credentials and connection settings for one device type; its auto-property setters
    /// never call OnPropertyChanged, so the event is not raised by any shown code.
    /// </summary>
    public class DeviceAccountInfo : INotifyPropertyChanged
    {
        public String sDeviceType { get; set; }
        public String sUsername { get; set; }
        public String sPassword { get; set; }

        public String sProtocol { get; set; }
        public int sStreamPort { get; set; }

        // Declare the PropertyChanged event
        public event PropertyChangedEventHandler PropertyChanged;

        // NotifyPropertyChanged will raise the PropertyChanged event passing the
        // source property that is being updated.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local before the null test means a handler removed on
            // another thread between the test and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// View model for one device row; property writes go into the wrapped SiteInfo, and each setter
    /// raises a notification under its own property name.
    /// </summary>
    public class DeviceInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// GetSiteInfo returns this same instance, so writes made here are seen by every holder of
        /// that SiteInfo and the reverse.
        /// </summary>
        private SiteInfo m_stSiteInfo;

        private String model;
        /// <summary>
        /// Kept only in this object, not in SiteInfo, so it is lost when just the SiteInfo is
        /// passed on.
        /// </summary>
        private String proj;
        private bool bUseDefault;

        private bool bFirmwareThreadWork;

        private bool bSelected;
        private bool bInBothList;
        /// <summary>
        /// Set by the SiteName setter on a real rename and cleared only through
        /// SetNeedPrintLogFlag.
        /// </summary>
        private bool bNeedPrintToLog;
        private bool bManuallyAdded;
        private bool bDisabled;
        /// <summary>
        /// Public backing field for bShowLoadingAgain; writing it directly raises no notification.
        /// </summary>
        public bool _bShowLoadingAgain;

        private bool _showLoadingImage;

        private BitmapImage snapshotImage;
        private Stretch _snapshotStrech = Stretch.Uniform;


        // Declare the PropertyChanged event
        public event PropertyChangedEventHandler PropertyChanged;

        public String SiteName
        {
            set
            {
                // Assigning the same name leaves the flag as it was; the setter raises no
                // PropertyChanged.
                if (m_stSiteInfo.SiteName != value)
                    bNeedPrintToLog = true;
                m_stSiteInfo.SiteName = value;
            }
            get
            {
                return m_stSiteInfo.SiteName;
            }
        }
        public String sModel
        {
            set
            {
                model = value;
                m_stSiteInfo.sModel = value;
                OnPropertyChanged("sModel");
            }
            get
            {
                return m_stSiteInfo.sModel;
            }
        }
        public String sProj
        {
            set
            {
                proj = value;
                OnPropertyChanged("sProj");
            }
            get
            {
                return proj;
            }
        }
        public String MAC
        {
            set
            {
                m_stSiteInfo.sMAC = value;
                OnPropertyChanged("MAC");
            }
            get
            {
                return m_stSiteInfo.sMAC;
            }
        }
        public int Port
        {
            set
            {
                m_stSiteInfo.nPort = value;
                OnPropertyChanged("Port");
            }
            get
            {
                return m_stSiteInfo.nPort;
            }
        }

        public ProtocolConnection Protocol
        {
            get
            {
                return m_stSiteInfo.protocolType;
            }

            set
            {
                m_stSiteInfo.protocolType = value;
                OnPropertyChanged("Protocol");
            }
        }

        public int StreamPort
        {
            get
            {
                return m_stSiteInfo.sStreamPort;
            }

            set
            {
                m_stSiteInfo.sStreamPort = value;
                OnPropertyChanged("StreamPort");
            }
        }

        public bool UseDefault
        {
            set
            {
                bUseDefault = value;
                OnPropertyChanged("UseDefault");
            }
            get
            {
                return bUseDefault;
            }
        }
        public String Username
        {
            set
            {
                m_stSiteInfo.sUsername = value;
                OnPropertyChanged("Username");
            }
            get
            {
                return m_stSiteInfo.sUsername;
            }
        }
        public String Password
        {
            set
            {
                m_stSiteInfo.sPassword = value;
                OnPropertyChanged("Password");
            }
            get
            {
                return m_stSiteInfo.sPassword;
            }
        }

        public String IP
        {
            set
            {
                // A new address makes the firmware read from the old one stale, so it is reset to
                // the placeholder; on the first assignment, while sIP is still null, nothing is
                // reset.
                if (null != m_stSiteInfo.sIP && !m_stSiteInfo.sIP.Equals(value))
                    Firmware = "------------";
                m_stSiteInfo.sIP = value;
                OnPropertyChanged("IP");
            }
            get
            {
                return m_stSiteInfo.sIP;
            }
        }
        public DeviceType Type
        {
            set
            {
                m_stSiteInfo.eType = value;
                OnPropertyChanged("Type");
            }
            get
            {
                return m_stSiteInfo.eType;
            }
        }


        public String Firmware
        {
            set
            {

                // Only a change from a non-null value counts: null to "1.0" marks nothing, while
                // "1.0" to "------------" does.
                if (null != m_stSiteInfo.sFirmware && !m_stSiteInfo.sFirmware.Equals(value))
                    m_stSiteInfo.SetInfoChanged(true);    // true, if the firmware changed
                m_stSiteInfo.sFirmware = value;
                OnPropertyChanged("Firmware");
            }
            get
            {
                return m_stSiteInfo.sFirmware;
            }
        }
 
        /// <summary>
        /// True from GetFirmwareThreadStart until GetFirmware finishes, so views can show that a
        /// read is in progress.
        /// </summary>
        public bool FirmwareThreadWrodk
        {
            set
            {
                bFirmwareThreadWork = value;
                OnPropertyChanged("FirmwareThreadWrodk");
            }
            get
            {
                return bFirmwareThreadWork;
            }
        }


        public bool IsConnected
        {
            get { return m_stSiteInfo.IsConnected; }
        }

        public bool IsSelected
        {
            set
            {
                // While selected, the SiteInfo's own notifications are re-raised here under the
                // same name; a delegate made from the same method and target compares equal, so -=
                // removes a matching earlier +=.
                if (value)
                    m_stSiteInfo.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                else
                    m_stSiteInfo.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);

                bSelected = value;
                OnPropertyChanged("IsSelected");
                // IsNotSelected is computed from bSelected and has no setter, so its notification
                // must be raised here.
                OnPropertyChanged("IsNotSelected");
            }
            get
            {
                return bSelected;
            }
        }
        public bool IsNotSelected
        {
            get
            {
                return !bSelected;
            }
        }
        public bool IsInBothList
        {
            set
            {
                bInBothList = value;
                OnPropertyChanged("IsInBothList");
            }
            get
            {
                return bInBothList;
            }
        }

        /// <summary>
        /// Writes both SiteInfo flags but reads back only the need-reconnect one, and raises no
        /// PropertyChanged.
        /// </summary>
        public bool bInfoChanged
        {
            set
            {
                m_stSiteInfo.SetInfoChangedWithNeedReconnect(value);
                m_stSiteInfo.SetInfoChanged(value);
            }
            get
            {
                return m_stSiteInfo.IsInfoChangedWithNeedReconnect();
            }
        }

        public bool IsManuallyAdded
        {
            set
            {
                 bManuallyAdded = value;
                 OnPropertyChanged("IsManuallyAdded");
            }
            get
            {
                return  bManuallyAdded;
            }
        }

         public bool IsDisabled
        {
            set
            {
                 bDisabled=value;
                 OnPropertyChanged("IsDisabled");
            }
            get
            {
                return  bDisabled;
            }
        }

        public bool IsIPcam
        {
            // Derived from Type; the Type setter raises only "Type", so a binding on IsIPcam does
            // not refresh on its own.
            get { return this.Type == DeviceType.IPcam; }
        }

        public NVRType nvrType
        {
            get { return m_stSiteInfo.nvrType; }

            set
            {
                  // Raises no notification, unlike most setters here.
                  m_stSiteInfo.nvrType = value;
            }
        }

        public ObservableCollection<int> SelectedListNVR
        {
            get
            {
                return m_stSiteInfo.sSelectedListNVR;
            }

            set
            {
                m_stSiteInfo.sSelectedListNVR = value;
                OnPropertyChanged("SelectedListNVR");
            }
        }

        public bool bShowLoadingAgain
        {
            get
            {
                return _bShowLoadingAgain;
            }

            set
            {
                _bShowLoadingAgain = value;
                OnPropertyChanged("bShowLoadingAgain");
            }

        }

        public Stretch SnapshotStrech
        {
            get
            {
                return _snapshotStrech;
            }

            set
            {
                _snapshotStrech = value;
                OnPropertyChanged("SnapshotStrech");
            }
        }

        public bool ShowLoadingImage
        {
            get
            {
                return _showLoadingImage;
            }

            set
            {
                _showLoadingImage = value;

                // Hiding the loading image also clears bShowLoadingAgain, so a later show has to
                // set it again explicitly.
                if (!_showLoadingImage && bShowLoadingAgain)
                    bShowLoadingAgain = false;

                OnPropertyChanged("ShowLoadingImage");
            }
        }

        public ImageSource SnapshotImageSource
        {
            get { return snapshotImage; }
        }

        private static int WDOG_DEFAULT_CNT = 20;
        /// <summary>
        /// ResetCnt restores 20, minusCnt subtracts one and IsNotExist turns true below zero: after
        /// a reset, 20 decrements reach 0 and still count as present, and the 21st gives -1 and
        /// absent.
        /// </summary>
        private int WatchDogCounter = WDOG_DEFAULT_CNT;

        /// <summary>
        /// Wraps an existing SiteInfo and keeps its values; if sFirmware was "" the placeholder
        /// write marks info changed, and the later bInfoChanged = false clears both flags again.
        /// </summary>
        public DeviceInfo(SiteInfo stInfo)
        {
            m_stSiteInfo = stInfo;

            this.bInBothList = false;
            this.IsSelected = false;
            this.bUseDefault = false;
            if (string.IsNullOrEmpty(Firmware))
                Firmware = "------------";
            this.bInfoChanged = false;

            // IP cameras start expecting a loading image; other types do not.
            bShowLoadingAgain = (this.IsIPcam);

            if (IsIPcam)
                this.snapshotImage = new BitmapImage(new Uri("/Images/NoSnapshot.png", UriKind.RelativeOrAbsolute));
            else
                this.snapshotImage = new BitmapImage(new Uri("/Images/NotSupportedSnapShot.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Builds a fresh SiteInfo from a discovery result; sProj, SiteName and sModel must be
        /// non-null for the classification below.
        /// </summary>
        public DeviceInfo(stDeviceInfo stInfo)
        {
            m_stSiteInfo = new SiteInfo();

            // Set while sFirmware is still null, so it marks nothing changed; likewise the IP
            // setter below resets nothing because sIP is still null.
            Firmware = "------------";
            SiteName = stInfo.sName;
            sModel = stInfo.sModel;
            IP = stInfo.sIP;
            Port = stInfo.nPort;
            StreamPort = 554;
            sProj = stInfo.sProj;
            MAC = stInfo.sMAC;
            // Project checks run before name and model checks, and VSS is tested before NVR
            // because "WindowsNVR" also contains "NVR"; a value that matches nothing leaves Type
            // as SiteInfo had it.
            if (sProj.Contains("ONVIF"))
                Type = DeviceType.ONVIF;
            else if (sProj.Contains("VSS") || sProj.Contains("WindowsNVR"))
                Type = DeviceType.VSS;
            else if (sProj.Contains("NVR"))
                Type = DeviceType.NVR;
            else if (sProj.Contains("DVR"))
                Type = DeviceType.DVR;
            else if (SiteName.IndexOf("camera", 0, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                    SiteName.IndexOf("ptz", 0, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                    sModel.Contains("NH") || sModel.Contains("NA") || sModel.Contains("NV") || sModel.Contains("PTZ") ||
                    sModel.Contains("DH") || sModel.Contains("VS201") || sModel.Contains("X0S") || sModel.Contains("W3S") || sModel.Contains("W1V") ||
                    sModel.Contains("W2V") || sModel.Contains("W3V") || sModel.Contains("Z4S") || sModel.Contains("CM")
                    )
                Type = DeviceType.IPcam;

            // Only DVRs use HTTP; every other type, including unmatched ones, gets UDP.
            if (DeviceType.DVR == Type)
                Protocol = ProtocolConnection.HTTP;
            else
                Protocol = ProtocolConnection.UDP;

            // A newly discovered device is marked as changed and needing reconnect.
            bInfoChanged = true;

            // Unlike the other constructor, forwarding of SiteInfo notifications starts here
            // whether or not the device is selected.
            m_stSiteInfo.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);

            bShowLoadingAgain = (this.IsIPcam);

            // Created through the application dispatcher so the bitmap belongs to the UI thread,
            // since WPF objects are usable only on their creating thread unless frozen; until this
            // runs snapshotImage is null, and no SnapshotImageSource notification follows.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                   () =>
                   {
                       if (IsIPcam)
                           this.snapshotImage = new BitmapImage(new Uri("/Images/NoSnapshot.png", UriKind.RelativeOrAbsolute));
                       else
                           this.snapshotImage = new BitmapImage(new Uri("/Images/NotSupportedSnapShot.png", UriKind.RelativeOrAbsolute));
                   }
                );
        }

        public SiteInfo GetSiteInfo()
        {
            return m_stSiteInfo;
        }

        /// <summary>
        /// Re-raises under the SiteInfo's own property name, so bindings on matching names here
        /// refresh.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Devices match by MAC alone; a null MAC never matches, not even another null-MAC device.
        /// The argument must be non-null.
        /// </summary>
        public bool IsEqualDevice(DeviceInfo info)
        {
            if (MAC == null)
                return false;

            return MAC.Equals(info.MAC);
        }

        /// <summary>
        /// Same rule plus equal Type; DeviceInfoComparer relies on this.
        /// </summary>
        public bool IsEqualDeviceIncludeType(DeviceInfo info)
        {
            if (MAC == null)
                return false;

            return MAC.Equals(info.MAC) && this.Type == info.Type;
        }

        /// <summary>
        /// Runs on the thread from GetFirmwareThreadStart: it builds the base URL from IP and port,
        /// fills empty credentials, probes the NVR series, picks the endpoint and text markers by
        /// type, fetches, and extracts the text between the markers. Firmware ends as the version,
        /// "Timeout" or "Failure", and Firmware's notification is raised from this thread.
        /// </summary>
        private void GetFirmware()
        {
            string url = string.Format("http://{0}:{1}", m_stSiteInfo.sIP, m_stSiteInfo.nPort);
            string web_cotent = null;
            string firmware_header = "SW_VER=[";
            string firmware_tailer = "]";

            HttpWebRequest WebRequester = null;
            WebResponse response = null;

            // An unrecognised device has no default-account row; a throw here would end the process.
            if (m_stSiteInfo.eType == DeviceType.UNKNOWN)
            {
                Firmware = "Failure";
                FirmwareThreadWrodk = false;
                return;
            }

            string strUsername = this.m_stSiteInfo.sUsername;
            string strPassword = this.m_stSiteInfo.sPassword;

          

            // Empty credentials come from the default account table, looked up with the DeviceType
            // value minus one.
            if (strUsername == null || strUsername == "")
            {
                int nType = (int)this.m_stSiteInfo.eType;
                strUsername = TabItemDeviceSetting.GetDefaultAccount(nType - 1).sUsername;
            }
            if (strPassword == null || strPassword == "")
            {
                int nType = (int)this.m_stSiteInfo.eType;
                strPassword = TabItemDeviceSetting.GetDefaultAccount(nType - 1).sPassword;
            }

            // Probed only while still NOT_NVR; the stored result lets later reads skip the probe.
            if (m_stSiteInfo.eType == DeviceType.NVR && m_stSiteInfo.nvrType == NVRType.NOT_NVR)//GetCheckIsNVRHSeries
            {
                m_stSiteInfo.nvrType = (NVRType)TabItemDeviceSetting.GetCheckIsNVRHSeries(m_stSiteInfo.sIP, strUsername, strPassword, m_stSiteInfo.nPort);
            }

            // nvrType reads the same SiteInfo field just updated above.
            if (m_stSiteInfo.eType == DeviceType.NVR && nvrType == NVRType.NEW_NVR)
            {
                url += "/config_file/general_config.json";
                firmware_header = "\"AP_Version\" : \"";
                firmware_tailer = "\"";
            }
            else if (m_stSiteInfo.eType == DeviceType.NVR && (nvrType == 0) || m_stSiteInfo.eType == DeviceType.DVR || m_stSiteInfo.eType == DeviceType.VSS)
            {
                url += "/info.get?SW_VER";
            }
            else if (m_stSiteInfo.eType == DeviceType.IPcam)
            {
                url += "/cgi-bin/admin/param.cgi?action=list&group=Properties.Firmware.Version";
                firmware_header = "root.Properties.Firmware.Version=";
                firmware_tailer = "\n";
            }
            else if (m_stSiteInfo.eType == DeviceType.ONVIF)
            {
                Firmware = "Failure";
                FirmwareThreadWrodk = false;
                return;
            }

            try
            {
				#region HTTPDigest Authentication
 				// Basic credentials with PreAuthenticate, a 5-second timeout, and no keep-alive.
 				WebRequester = (HttpWebRequest)WebRequest.Create(url);
                WebRequester.Timeout = 5000;
                WebRequester.Method = "GET";
				WebRequester.KeepAlive = false;
                WebRequester.PreAuthenticate = true;
                WebRequester.Credentials = new NetworkCredential(strUsername, strPassword);
                
                response = WebRequester.GetResponse();

                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                web_cotent = reader.ReadToEnd();

                // A NEW_NVR without a session ends up on its login page: log in with query-string
                // credentials, keep the session cookie in the container, and request the config
                // URL again with it.
                if (m_stSiteInfo.nvrType == NVRType.NEW_NVR && response.ResponseUri.AbsolutePath.ToString() == "/login.html")
                {
                    CookieContainer cookieContainer = new CookieContainer();

                    string loginUrl = string.Format("http://{0}:{1}", m_stSiteInfo.sIP, m_stSiteInfo.nPort);
                    loginUrl += "/login?username=";
                    // Escaping stops an & or = in a credential from splitting the query string.
                    loginUrl += Uri.EscapeDataString(strUsername ?? "");
                    loginUrl += "&password=";
                    loginUrl += Uri.EscapeDataString(strPassword ?? "");

                    HttpWebRequest myHttpWebRequest2 = (HttpWebRequest)WebRequest.Create(loginUrl);
                    myHttpWebRequest2.Timeout = 5000;
                    myHttpWebRequest2.CookieContainer = cookieContainer;
                    HttpWebResponse myHttpWebResponse2 = (HttpWebResponse)myHttpWebRequest2.GetResponse();
                    myHttpWebResponse2.Close();

                    HttpWebRequest WebRequester2 = (HttpWebRequest)WebRequest.Create(url);
                    WebRequester2.Timeout = 5000;
                    WebRequester2.CookieContainer = cookieContainer;
                    // The first response is closed before being replaced, because finally closes
                    // only the last one.
                    response.Close();
                    response = WebRequester2.GetResponse();

                    Stream stream2 = response.GetResponseStream();
                    StreamReader reader2 = new StreamReader(stream2);
                    web_cotent = reader2.ReadToEnd();
                } 
 
				#endregion
            }

            catch (WebException ex)
            {
                // Timeout is detected from the status enum name; any other web error is reported
                // as Failure.
                if (ex.Status.ToString().Contains("Timeout"))
                    Firmware = "Timeout";
                else
                    Firmware = "Failure";
                FirmwareThreadWrodk = false;
                return;
            }
            catch (Exception)
            {
                Firmware = "Failure";
                FirmwareThreadWrodk = false;
                return;
            }
            finally
            {
                WebRequester = null;
                // Closing the response also closes its stream, which releases the connection.
                if (response != null)
                    response.Close();
            }

            // IndexOf gives -1 when the header is missing, so pos_header is one below its length
            // and Failure follows. With "SW_VER=[1.2.3]" the header of length 8 is found at 0,
            // pos_header is 8, the tail is at 13, and Substring(8, 5) gives "1.2.3".
            int pos_header = web_cotent.IndexOf(firmware_header) + firmware_header.Length;
            if (pos_header >= firmware_header.Length)
            {
                int pos_tail = web_cotent.IndexOf(firmware_tailer, pos_header);
                // A missing tailer takes the rest of the reply.
                if (pos_tail < 0)
                    pos_tail = web_cotent.Length;
                Firmware = web_cotent.Substring(pos_header, pos_tail - pos_header);
            }
            else
                Firmware = "Failure";
            FirmwareThreadWrodk = false;
            return;
        }

        public void GetFirmwareThreadStart()
        {
            // Set before the thread starts so views already see it true; a background thread does
            // not keep the process alive at exit.
            FirmwareThreadWrodk = true;
            Thread myThread = new Thread(new ThreadStart(GetFirmware));
            myThread.IsBackground = true;
            myThread.Start();
        }

        public void SetNeedPrintLogFlag(bool value)
        {
            bNeedPrintToLog = value;
        }
        public bool IsNeedToPrintToLog()
        {
            return bNeedPrintToLog;
        }
        /// <summary>
        /// Hides the loading image even when given null bytes; null leaves the current image and
        /// raises nothing.
        /// </summary>
        public void SetSnapshotImage(byte[] byteArray)
        {
            ShowLoadingImage = false;

            if (byteArray != null)
            {
                try
                {
                    snapshotImage = new BitmapImage();
                    MemoryStream ms = new MemoryStream(byteArray);
                    snapshotImage.BeginInit();
                    snapshotImage.StreamSource = ms;
                    snapshotImage.EndInit();

                    // Reached only after a successful decode; on failure the new, empty
                    // BitmapImage stays assigned and the notification below is still raised.
                    SnapshotStrech = Stretch.Fill;
                }
                catch (Exception)
                {
                    System.Console.WriteLine("SetSnapshotImage Exception");
                }

                OnPropertyChanged("SnapshotImageSource");
            }
        }

        public void ResetCnt()
        {
            this.WatchDogCounter = WDOG_DEFAULT_CNT;
        }
        public void minusCnt()
        {
            this.WatchDogCounter--;
        }
        public bool IsNotExist()
        {
            return this.WatchDogCounter < 0;
        }

        // NotifyPropertyChanged will raise the PropertyChanged event passing the
        // source property that is being updated.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }  

    /// <summary>
    /// View settings for the device tab, written as JSON by Save; the initializers give the values
    /// used before any Save.
    /// </summary>
    public class DeviceLayoutConfig
    {
        public ListDeviceMode DisplayMode = ListDeviceMode.DetailsView;
        public bool bShowAllSnapshot = true;
        public int nRefreshTimer = 120;
        public bool bExpandDefaultAccount = true;
        public bool bEnableAutoRefreshTimer = true;
        public bool bAutoAdd;
        public DeviceTypeForFilter FilterSelect;
        public ObservableCollection<DeviceAccountInfo> DeviceAccountCollection;

        public DeviceLayoutConfig()
        {
            DeviceAccountCollection = new ObservableCollection<DeviceAccountInfo>();
        }
        /// <summary>
        /// Reads properties of WPF controls, so it must run on the tab's UI thread;
        /// DeviceAccountCollection then refers to the caller's collection, not a copy.
        /// </summary>
        public void Save(string sPath, TabItemDeviceSetting DeviceSettingLayout, ObservableCollection<DeviceAccountInfo> AccountCollection)
        {
           
            DeviceAccountCollection = AccountCollection;
            DisplayMode = DeviceSettingLayout.DisplayMode;
            bShowAllSnapshot = DeviceSettingLayout.ShowAllSnapshot;
            nRefreshTimer = DeviceSettingLayout.RefreshTime.GetValue();
            bExpandDefaultAccount = DeviceSettingLayout.DeviceSettingExpander.IsExpanded;
            // An indeterminate (null) check state is saved as false.
            bEnableAutoRefreshTimer = DeviceSettingLayout.AutoRefresh.IsChecked.GetValueOrDefault() && DeviceSettingLayout.AutoRefresh.IsChecked.HasValue;
            // Stored as the combo's index cast to the enum, so the combo's item order must match
            // the enum's order; no selection gives -1.
            FilterSelect = (DeviceTypeForFilter)DeviceSettingLayout.FilterCombo.SelectedIndex;
            bAutoAdd = DeviceSettingLayout.AutoAdd.IsChecked.GetValueOrDefault() && DeviceSettingLayout.AutoAdd.IsChecked.HasValue;

            string settings = JSON.ToJSON(this);
            MainWindow.WriteToFile(sPath, settings);
        }
    }

    /// <summary>
    /// Lets set operations such as LINQ's Distinct and Except treat devices with equal MAC and type
    /// as one.
    /// </summary>
    internal class DeviceInfoComparer : IEqualityComparer<DeviceInfo>
    {
        #region IEqualityComparer<DeviceInfo> Members

        public bool Equals(DeviceInfo Info1, DeviceInfo Info2)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(Info1, Info2))
                return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(Info1, null) || Object.ReferenceEquals(Info2, null))
                return false;

            //Check whether the DeviceInfos' properties are equal.
            return Info1.IsEqualDeviceIncludeType(Info2);
        }

        /// <summary>
        /// Built from the same MAC and Type that Equals compares, so devices Equals calls equal
        /// always hash alike.
        /// </summary>
        public int GetHashCode(DeviceInfo Info)
        {
            //Check whether the object is null
            if (Object.ReferenceEquals(Info, null)) return 0;

            //Get hash code for the MAC field if it is not null.
            int hashMAC = Info.MAC == null ? 0 : Info.MAC.GetHashCode();

            //Get hash code for the Type field.
            int hashType = Info.Type.GetHashCode();

            //Calculate the hash code for the device from the fields Equals compares.
            return hashMAC ^ hashType;
        }
        #endregion
    }
}
