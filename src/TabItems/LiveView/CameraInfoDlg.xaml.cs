/*
 * Shows details for the camera held in SelectedCamera: site name, IP, channel name, device type,
 * stream format, main and sub resolutions, frame rates and bit rates. Setting SelectedCamera runs
 * SetCurSelCamera, which looks up the site and caches a native pointer to the channel's info
 * record and the camera's display content. If the control is visible, it then binds the frame-rate
 * and bit-rate text blocks to that display and reads the record once. GetCamInfo re-reads the
 * record from the pointer, either when called directly or on each timer tick. ResetInfo unbinds
 * everything and clears the labels whenever there is no usable camera, and visibility changes turn
 * the live bindings on and off.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using VMS.CustomizeUtility.DisplayGrid;
using VMS.CustomizeUtility;
using System.Windows.Controls.Primitives;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// Interaction logic for CameraInfoDlg.xaml
    /// </summary>
    /// 
    public partial class CameraInfoDlg : UserControl
    {
        #region Instance Dependency Property
        
        /// <summary>
        /// Set by each constructor call to the newest control and cleared only through
        /// ResetInstance, giving other code a static way to reach it.
        /// </summary>
        public static CameraInfoDlg instance = null;
        /// <summary>
        /// A change calls OnSelectCameraChanged, which hands the previous camera to SetCurSelCamera
        /// so the old display's counters are unbound before the new camera is read.
        /// </summary>
        public static readonly DependencyProperty SelectedCameraProperty = DependencyProperty.Register("SelectedCamera"
                                                                                , typeof(CameraData), typeof(CameraInfoDlg), new PropertyMetadata(null
                                                                                    , new PropertyChangedCallback(OnSelectCameraChanged)));
        
        static void OnSelectCameraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CameraInfoDlg dlg = d as CameraInfoDlg;
            dlg.SetCurSelCamera(e.OldValue as CameraData);
        }

        public CameraData SelectedCamera
        {
            get { return (CameraData)GetValue(SelectedCameraProperty); }
            set { SetValue(SelectedCameraProperty, value); }
        }

        #region User Control Display Items Dependency Property
        /// <summary>
        /// These write-only properties push values straight into their text blocks; nothing is
        /// stored, so the values cannot be read back from them.
        /// </summary>
        public string sSiteName
        {
            set
            {
                SiteNameTBlk.Text = value; 
            }
        }
        public string sChannelName
        {
            set
            {
                ChannelNameTBlk.Text = value;
            }
        }
        public string sIP
        {
            set
            {
                IPTBlk.Text = value;
            }
        }
        public CMSSDK.DeviceType eDeviceType
        {
            set
            {
                DeviceTypeTBlk.Text = value.ToString();
            }
        }
        public CMSSDK.ImageFormat eFormat
        {
            set
            {
                FormatTBlk.Text = Enum.GetName(typeof(CMSSDK.ImageFormat), value);
            }
        }
        public int nFrameRate
        {
            set
            {
                MainFrameRateTBlk.Text = value.ToString();
            }
        }
        public uint uWidth
        {
            set
            {
                VideoSizeTBlkWidth.Text = value.ToString();
            }
        }
        public uint uHeight
        {
            set
            {
                VideoSizeTBlkHeight.Text = value.ToString();
            }
        }

        public uint uSubWidth
        {
            set
            {
                SubVideoSizeTBlkWidth.Text = value.ToString();
            }
        }
        public uint uSubHeight
        {
            set
            {
                SubVideoSizeTBlkHeight.Text = value.ToString();
            }
        }
        /// <summary>
        /// Treats the value as bytes, multiplying by 8 and dividing by 1024 twice; e.g. 262144
        /// gives 2097152 bits and shows 2.0 Mbps.
        /// </summary>
        public uint uMainBPS
        {
            set
            {
                MainBPSTBlk.Text = string.Format("{0:0.0} Mbps", value * 8.0 / 1024.0 / 1024.0);
            }
        }
        public uint uSubBPS
        {
            set
            {
                SubBPSTBlk.Text = string.Format("{0:0.0} Mbps", value * 8.0 / 1024.0 / 1024.0);
            }
        }
        #endregion
                
        #endregion

        #region Private Value
        private SiteInfo pSiteInfo { get; set; } = null;

        /// <summary>
        /// -1 marks that no channel is chosen; ResetInfo restores it.
        /// </summary>
        private Int32 nChannelIdx = -1;
        private VMS.CustomizeUtility.DisplayGrid.DisplayContent pDisplay = null;
        /// <summary>
        /// Last record read from the native pointer; if a later read throws, these old values stay
        /// and are shown again.
        /// </summary>
        private CMSSDK.stChannelInfo m_stInfo;

        /// <summary>
        /// Ticks once a second into the GetCamInfo event overload while enabled; ResetInfo stops
        /// it.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        #endregion

        #region DLL Import
        [DllImport("CMSSDK.dll")]
        public static extern bool SetCountingBPS(Int32 uid, Int32 iCH, bool bIsBPSCounting);

        [DllImport("CMSSDK.dll")]
        static extern bool GetChannelInfo(Int32 uid, Int32 iCH);

        #region GetChannelInfoPointer
        [DllImport("CMSSDK.dll")]
        static extern IntPtr GetChannelInfoPointer(Int32 uid, Int32 iCH);
        #endregion
        #endregion

        /// <summary>
        /// Address returned by GetChannelInfoPointer for the current camera, kept and re-read on
        /// every refresh; IntPtr.Zero makes both GetCamInfo overloads return early.
        /// </summary>
        IntPtr m_ChannelInfoPointer = IntPtr.Zero;

        #region Constructor
        /// <summary>
        /// Registers itself as instance and starts from the cleared state; pDisplay is still null
        /// here, so the unbind calls inside ResetInfo return at once.
        /// </summary>
        public CameraInfoDlg()
        {
            this.InitializeComponent();
            instance = this;
            this.ResetInfo();

            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(this.GetCamInfo);
        }

        public void ResetInstance()
        {
            instance = null;
        }

        #endregion


        
        #region Methods
        public void ResetInfo()
        {
            if(timer.IsEnabled)
            {
                timer.Stop();
            }
            
            // These unbinds must run before pDisplay is set to null, because both return early
            // without a display and would leave the text blocks bound to the old one.
            this.SetCountFPS(false);
            this.SetCountBPS(false);
            this.pDisplay = null;
            this.pSiteInfo = null;
            nChannelIdx = -1;

            // Each separator is hidden as its size texts are cleared, so an empty resolution shows
            // no stray separator.
            VideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
            VideoSizeTBlkHeight.Text = "";
            VideoSizeTBlkWidth.Text = "";

            SubVideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
            SubVideoSizeTBlkHeight.Text = "";
            SubVideoSizeTBlkWidth.Text = "";

            this.sSiteName = this.sChannelName = this.sIP = "";
            this.DeviceTypeTBlk.Text = "";
            this.MainFrameRateTBlk.Text = "";
            this.SubFrameRateTBlk.Text = "";
            this.FormatTBlk.Text = "";

            MainBPSTBlk.Text = "";
            SubBPSTBlk.Text = "";
        }
        /// <summary>
        /// Steps run in order. It first unbinds the old display while pDisplay still points to it,
        /// and drops to the reset state if there is no camera or its site is missing or
        /// disconnected. Only then does it fetch the native info pointer, fill the static labels
        /// and swap in the new display.
        /// </summary>
        public void SetCurSelCamera(CameraData OldCam = null)
        {
            // change selected display while camerainfodlg is visible
            if ((OldCam != null) && (this.pDisplay != null))
            {
                this.SetCountFPS(false);
                this.SetCountBPS(false);
            }
            if (this.SelectedCamera == null)
            {
                this.ResetInfo();
                return;
            }

            this.pSiteInfo = SiteManager.GetSitefromUID(this.SelectedCamera.nSiteUID);
            if (this.pSiteInfo == null || !this.pSiteInfo.IsConnected)
            {
                this.ResetInfo();
                return;
            }

            m_ChannelInfoPointer = GetChannelInfoPointer(this.SelectedCamera.nSiteUID, this.SelectedCamera.nChannelIdxInSite);

            this.sSiteName = this.SelectedCamera.SiteName;
            this.sIP = this.pSiteInfo.sIP;
            this.sChannelName = this.SelectedCamera.ChannelName;
            this.nChannelIdx = this.SelectedCamera.nChannelIdxInSite;
            this.eDeviceType = this.pSiteInfo.eType;
            this.pDisplay = this.SelectedCamera.GetDisplayContent();

            // Live bindings and the first read happen only while visible; otherwise
            // CameraInfoDlgVisibleChanged does them once the control is shown.
            if (this.IsVisible)
            {
                if (this.pDisplay != null)
                {
                    this.SetCountFPS(this.IsVisible);
                    this.SetCountBPS(this.IsVisible);
                }
                GetCamInfo();
             }
        }

        /// <summary>
        /// Public way to refresh from outside; it reads the record without touching the bit-rate
        /// labels.
        /// </summary>
        public void autoChangeResolutionInfo()
        {
            GetCamInfo();
        }

        /// <summary>
        /// Reads the native record and refreshes every label except the bit rates; it returns
        /// silently when the camera, display, site or pointer is missing.
        /// </summary>
        private void GetCamInfo()
        {
            //Check Null
            if (this.SelectedCamera == null || this.pDisplay == null || this.pSiteInfo == null)
                return;

            if (m_ChannelInfoPointer == IntPtr.Zero)
                return;

            // If marshalling throws, the exception is only logged, and the labels below are filled
            // from the previous contents of m_stInfo.
            try
            {
                m_stInfo = (CMSSDK.stChannelInfo)Marshal.PtrToStructure(m_ChannelInfoPointer, typeof(CMSSDK.stChannelInfo));
            }
            catch (Exception)
            {
                Console.WriteLine("GetChannelInfo Exception");
            }

            this.sSiteName = this.SelectedCamera.SiteName;
            this.sIP = this.pSiteInfo.sIP;
            this.sChannelName = this.SelectedCamera.ChannelName;
            this.eDeviceType = this.pSiteInfo.eType;
            this.eFormat = (CMSSDK.ImageFormat)m_stInfo.iStreamFormat;
            this.uWidth = m_stInfo.iWidth;
            this.uHeight = m_stInfo.iHeight;
            this.uSubWidth = m_stInfo.iSubWidth;
            this.uSubHeight = m_stInfo.iSubHeight;

            // A zero width or height counts as no resolution: the separator is hidden and the
            // texts the setters just wrote are cleared again, so 0 never appears.
            if ((m_stInfo.iWidth == 0) || (m_stInfo.iHeight == 0))
            {
                this.VideoSizeTBlkSeparate.Visibility = System.Windows.Visibility.Hidden;
                this.VideoSizeTBlkHeight.Text = "";
                this.VideoSizeTBlkWidth.Text = "";
            }
            else
            {
                if (!this.VideoSizeTBlkSeparate.IsVisible)
                {
                    this.VideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                }
            }

            if ((m_stInfo.iSubWidth == 0) || (m_stInfo.iSubHeight == 0))
            {
                this.SubVideoSizeTBlkSeparate.Visibility = System.Windows.Visibility.Hidden;
                this.SubVideoSizeTBlkHeight.Text = "";
                this.SubVideoSizeTBlkWidth.Text = "";
            }
            else
            {
                if (!this.SubVideoSizeTBlkSeparate.IsVisible)
                {
                    this.SubVideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                }
            }

        }
        /// <summary>
        /// Timer-tick version of GetCamInfo that also writes the main and sub bit rates. When
        /// MainWindow.bIsVMSClosing is set, it stops the timer and unhooks itself instead; removing
        /// a newly created delegate works because delegates compare equal by target and method.
        /// </summary>
        private void GetCamInfo(object sender, EventArgs e)
        {
            
            if (MainWindow.bIsVMSClosing)
            {
                DispatcherTimer dispatcherTimer = sender as DispatcherTimer;
                dispatcherTimer.Stop();
                dispatcherTimer.IsEnabled = false;
                dispatcherTimer.Tick -= new EventHandler(this.GetCamInfo);
                return;
            }
            //Check Null
            if (this.SelectedCamera == null || this.pDisplay == null || this.pSiteInfo == null)
                return;
            if (m_ChannelInfoPointer == IntPtr.Zero)
                return;

            try
            {
                m_stInfo = (CMSSDK.stChannelInfo)Marshal.PtrToStructure(m_ChannelInfoPointer, typeof(CMSSDK.stChannelInfo));
            }
            catch (Exception)
            {
                Console.WriteLine("GetChannelInfo Exception");
            }

            this.sSiteName = this.SelectedCamera.SiteName;
            this.sIP = this.pSiteInfo.sIP;
            this.sChannelName = this.SelectedCamera.ChannelName;
            this.eDeviceType = this.pSiteInfo.eType;
            this.eFormat = (CMSSDK.ImageFormat)m_stInfo.iStreamFormat;
            this.uWidth = m_stInfo.iWidth;
            this.uHeight = m_stInfo.iHeight;
            this.uSubWidth = m_stInfo.iSubWidth;
            this.uSubHeight = m_stInfo.iSubHeight;
            // Bit rates are set only here, on ticks, and pass through the Mbps conversion in
            // uMainBPS and uSubBPS.
            this.uMainBPS = m_stInfo.iMainStreamBPS;
            this.uSubBPS = m_stInfo.iSubStreamBPS;

            if((m_stInfo.iWidth == 0 || m_stInfo.iHeight == 0))
            {
               
                this.VideoSizeTBlkSeparate.Visibility = System.Windows.Visibility.Hidden;
                this.VideoSizeTBlkHeight.Text = "";
                this.VideoSizeTBlkWidth.Text = "";
            }
            else
            {
                if(!this.VideoSizeTBlkSeparate.IsVisible)
                {
                    this.VideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                }
            }

            if((m_stInfo.iSubWidth == 0) || (m_stInfo.iSubHeight == 0))
            {
                this.SubVideoSizeTBlkSeparate.Visibility = System.Windows.Visibility.Hidden;
                this.SubVideoSizeTBlkHeight.Text = "";
                this.SubVideoSizeTBlkWidth.Text = "";
            }
            else
            {
                if (!this.SubVideoSizeTBlkSeparate.IsVisible)
                {
                    this.SubVideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Does nothing until a display is chosen. Becoming visible binds the counters and reads
        /// the record once; hiding unbinds them so the labels stop following the display.
        /// </summary>
        private void CameraInfoDlgVisibleChanged(object sender,DependencyPropertyChangedEventArgs e)
        {
            if (this.pDisplay == null)
                return;

            bool bIsVisible = (bool)e.NewValue;
            if (bIsVisible)
            {
                this.SetCountFPS(true);
                this.SetCountBPS(true);
                GetCamInfo();
            }
            else
            {
                this.SetCountFPS(false);
                this.SetCountBPS(false);
            }
        }

        /// <summary>
        /// Binds each label to the Text property of the display's BitRateText or SubBitRateText
        /// object, so the label shows that value. The stop branch replaces both with empty
        /// bindings, detaching the labels from the display.
        /// </summary>
        private void SetCountBPS(bool bStart)
        {
            if (this.pDisplay == null)
                return;

            DisplayGrid displayGrid = UIFunctions.FindVisualParent<DisplayGrid>(this.pDisplay);

            if (bStart)
            {
                Binding MainBinding = new Binding("Text");
                MainBinding.Source = this.pDisplay.BitRateText;
                MainBPSTBlk.SetBinding(TextBlock.TextProperty, MainBinding);

                Binding SubBinding = new Binding("Text");
                SubBinding.Source = this.pDisplay.SubBitRateText;
                SubBPSTBlk.SetBinding(TextBlock.TextProperty, SubBinding);
            }
            else
            {
                Binding MainBinding = new Binding();
                MainBPSTBlk.SetBinding(TextBlock.TextProperty, MainBinding);

                Binding SubBinding = new Binding();
                SubBPSTBlk.SetBinding(TextBlock.TextProperty, SubBinding);
            }
        }
        /// <summary>
        /// Same pattern as SetCountBPS for the main and sub frame-rate labels, sourced from
        /// frameRateText and SubframeRateText.
        /// </summary>
        private void SetCountFPS(bool bStart)
        {
            if (this.pDisplay == null)
                return;

            DisplayGrid displayGrid = UIFunctions.FindVisualParent<DisplayGrid>(this.pDisplay);

            if (bStart)
            {
                Binding MainBinding = new Binding("Text");
                MainBinding.Source = this.pDisplay.frameRateText;
                this.MainFrameRateTBlk.SetBinding(TextBlock.TextProperty, MainBinding);

                Binding SubBinding = new Binding("Text");
                SubBinding.Source = this.pDisplay.SubframeRateText;
                this.SubFrameRateTBlk.SetBinding(TextBlock.TextProperty, SubBinding);
            }
            else
            {
                Binding MainBinding = new Binding();
                this.MainFrameRateTBlk.SetBinding(TextBlock.TextProperty, MainBinding);

                Binding SubBinding = new Binding();
                this.SubFrameRateTBlk.SetBinding(TextBlock.TextProperty, SubBinding);
            }
        }
        #endregion
    }
}
