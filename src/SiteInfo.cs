using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using CMSSDK;

namespace VMS
{
    /// <summary>
    /// One device (DVR, VSS, NVR, IP camera or ONVIF camera) with its channels. SiteManager saves
    /// the public properties as "&lt;UID&gt;.json". The connection state is internal, so it is not
    /// saved, and a loaded site starts disconnected.
    /// </summary>
    public class SiteInfo : INotifyPropertyChanged
    {
        private string _siteName;
        private DeviceType _eType;
        private string _sIP;
        private bool _isConnected;
        private bool bInfoChanged;
        private bool bInfoChangedWithNeedReconnect;
        private int nForceReconnect;
        private Timer reconnectTimer;
        private readonly object reconnectLock = new object();

        public event PropertyChangedEventHandler PropertyChanged;

        public int UID { get; set; }

        public string SiteName
        {
            get { return _siteName; }
            set { _siteName = value; OnPropertyChanged("SiteName"); }
        }

        public DeviceType eType
        {
            get { return _eType; }
            set { _eType = value; OnPropertyChanged("eType"); }
        }

        public string sIP
        {
            get { return _sIP; }
            set { _sIP = value; OnPropertyChanged("sIP"); }
        }

        /// <summary>
        /// Command (HTTP) port.
        /// </summary>
        public int nPort { get; set; }

        /// <summary>
        /// RTSP port, an int despite its prefix.
        /// </summary>
        public int sStreamPort { get; set; } = 554;

        public string sUsername { get; set; }
        public string sPassword { get; set; }
        public ProtocolConnection protocolType { get; set; }
        public NVRType nvrType { get; set; } = NVRType.NOT_NVR;

        /// <summary>
        /// Device channel numbers picked for a DVR, NVR or VSS. Channel i of ChannelList shows
        /// device channel sSelectedListNVR[i].
        /// </summary>
        public ObservableCollection<int> sSelectedListNVR { get; set; } = new ObservableCollection<int>();

        public BindingList<ChannelInfo> ChannelList { get; set; } = new BindingList<ChannelInfo>();
        public string sFirmware { get; set; }
        public string sMAC { get; set; }
        public string sModel { get; set; }

        /// <summary>
        /// The site is in the live-view tree. UpdateLivingSite sets it and marks the info changed, so
        /// it is saved; LiveAllSite logs in such sites.
        /// </summary>
        public bool bInViewManagement { get; set; }

        internal bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; OnPropertyChanged("IsConnected"); }
        }

        internal bool IsConnecting { get; set; }
        internal bool IsPlayed { get; set; }
        internal bool IsPbPlaying { get; set; }
        internal bool IsArchiving { get; set; }
        internal bool bLoginSuccess { get; set; }
        internal int iVideoLossCount { get; set; }

        /// <summary>
        /// SiteManager.WriteSiteInfoToFile writes the file only while one of the two flags is set,
        /// and clears both.
        /// </summary>
        public void SetInfoChanged(bool bChanged)
        {
            bInfoChanged = bChanged;
        }

        public bool IsInfoChanged()
        {
            return bInfoChanged;
        }

        public void SetInfoChangedWithNeedReconnect(bool bChanged)
        {
            bInfoChangedWithNeedReconnect = bChanged;
        }

        public bool IsInfoChangedWithNeedReconnect()
        {
            return bInfoChangedWithNeedReconnect;
        }

        /// <summary>
        /// 1 asks the live view's connection check to disconnect and reconnect the site once.
        /// </summary>
        public int getForceReconnect()
        {
            return nForceReconnect;
        }

        public void setForceReconnect(int nForce)
        {
            nForceReconnect = nForce;
        }

        /// <summary>
        /// Appends a channel whose index in ChannelList is nIdx.
        /// </summary>
        public void AddChannel(string sName, int nIdx, CAMERA_TYPE type)
        {
            ChannelInfo ch = new ChannelInfo { ChannelName = sName, CamType = type };
            ch.SetReference(this, nIdx);
            ChannelList.Add(ch);
            SetInfoChanged(true);
        }

        /// <summary>
        /// Gives a site without channels its channels: one for a camera, one per selected device
        /// channel for a recorder. Each gets a stream-server slot, and the login that follows fills
        /// in their titles. Views listening to ChannelList get the channels as they are added.
        /// </summary>
        public void ActiveGetChannelTask()
        {
            int nCount = (eType == DeviceType.IPcam || eType == DeviceType.ONVIF) ? 1 : sSelectedListNVR.Count;
            lock (this)
            {
                for (int i = ChannelList.Count; i < nCount; i++)
                    AddChannel("ch " + (i + 1), i, CAMERA_TYPE.NoConnectCamera);
            }
            foreach (ChannelInfo ch in ChannelList)
                SiteManager.SetIndx(this, ch);
            SiteManager.ConnectSite(this);
        }

        /// <summary>
        /// After a drop, SiteManager.ConnectSite is tried every m_cReconnectTime seconds (the first
        /// time at once if bImmediately) until a login succeeds or the timer is stopped.
        /// </summary>
        public void TriggerReconnectTimer(bool bImmediately)
        {
            int nPeriod = SiteManager.m_cReconnectTime * 1000;
            lock (reconnectLock)
            {
                if (reconnectTimer == null)
                    reconnectTimer = new Timer(state => SiteManager.ConnectSite(this));
                reconnectTimer.Change(bImmediately ? 0 : nPeriod, nPeriod);
            }
        }

        public void StopReconnectTimer()
        {
            lock (reconnectLock)
            {
                if (reconnectTimer != null)
                {
                    reconnectTimer.Dispose();
                    reconnectTimer = null;
                }
            }
        }

        /// <summary>
        /// Called by the login callback. A successful login ends the reconnect attempts.
        /// </summary>
        public void SetConnectResult(bool bResult)
        {
            if (bResult)
                StopReconnectTimer();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
