/*
 * Shows details of the camera selected in the playback display grid: site, channel, server
 * address, device type, stream formats, resolutions, bit rates and loss rates. Changing
 * LocalPbSelCam runs SetCurSelCamera. It finds the matching DisplayContent, clears the panel and,
 * for remote playback, fetches a native channel-info pointer from CMSSDK. While the control is
 * visible, a one-second DispatcherTimer calls GetCamInfo, which branches on curPbMode to copy
 * either the native structure (remote) or the display's local channel info (local) into the text
 * blocks through write-only setter properties. The frame-rate text is not polled but bound to the
 * selected display while the control is shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Runtime.InteropServices;     //DLLImport
using CMSSDK;
using VMS.CustomizeUtility.DisplayGrid;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Interaction logic for CameraInfo.xaml
    /// </summary>
    public partial class CameraInfo : UserControl
    {
        /// <summary>
        /// Native calls into CMSSDK.dll, each keyed by a site uid and a channel index.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern bool SetCountingBPS(int uid, int iCH, bool bIsBPSCounting);

        [DllImport("CMSSDK.dll")]
        private static extern bool GetChannelInfo(int uid, int iCH);

        [DllImport("CMSSDK.dll")]
        private static extern IntPtr GetChannelInfoPointer(int uid, int iCH);

        /// <summary>
        /// PbMode.Default means remote playback from a site, and any other value means local
        /// playback. Changing it does not refresh the panel; it is read at the next selection, tick
        /// or Loaded event.
        /// </summary>
        public static readonly DependencyProperty PbModeProperty =
            DependencyProperty.Register("curPbMode", typeof(PbMode), typeof(CameraInfo), new PropertyMetadata(PbMode.Default));

        public PbMode curPbMode
        {
            get { return (PbMode)GetValue(PbModeProperty); }
            set { SetValue(PbModeProperty, value); }
        }

        /// <summary>
        /// Holds the last constructed CameraInfo; the constructor overwrites it and ResetInstance
        /// sets it to null.
        /// </summary>
        public static CameraInfo instance = null;

        /// <summary>
        /// The display slot currently described; while it is null the timer tick and the frame-rate
        /// binding do nothing.
        /// </summary>
        private DisplayContent pDisplay;
        /// <summary>
        /// Copy of the native channel statistics from the latest successful read in
        /// GetCamInfo_Remote.
        /// </summary>
        private stChannelInfo m_stInfo;

        /// <summary>
        /// site name
        /// </summary>
        public string sSiteName { set { SiteNameTBlk.Text = value; } }

        /// <summary>
        /// channel name
        /// </summary>
        public string sChannelName { set { ChannelNameTBlk.Text = value; } }

        /// <summary>
        /// media server ip address
        /// </summary>
        public string sIP { set { IPTBlk.Text = value; } }

        /// <summary>
        /// Get/Set the device type name
        /// </summary>
        public string sDeviceType { set { DeviceTypeTBlk.Text = value; } }

        /// <summary>
        /// Shows the enum member name, for example the remote site's device type.
        /// </summary>
        public DeviceType eDeviceType { set { DeviceTypeTBlk.Text = value.ToString(); } }

        /// <summary>
        /// Get/Set the video format
        /// </summary>
        public ImageFormat eFormat { set { FormatTBlk.Text = Enum.GetName(typeof(ImageFormat), value); } }

        public int nFrameRate { set { FrameRateTBlk.Text = value.ToString(); } }

        /// <summary>
        /// Get/Set the width of video resolution
        /// </summary>
        public uint uWidth { set { VideoSizeTBlkWidth.Text = value.ToString(); } }

        /// <summary>
        /// Get/Set the height of video resolution
        /// </summary>
        public uint uHeight { set { VideoSizeTBlkHeight.Text = value.ToString(); } }

        /// <summary>
        /// Get/Set the video format
        /// </summary>
        public ImageFormat eSubFormat { set { SubFormatTBlk.Text = Enum.GetName(typeof(ImageFormat), value); } }

        /// <summary>
        /// Get/Set the width of video resolution
        /// </summary>
        public uint uSubWidth { set { SubVideoSizeTBlkWidth.Text = value.ToString(); } }

        /// <summary>
        /// Get/Set the height of video resolution
        /// </summary>
        public uint uSubHeight { set { SubVideoSizeTBlkHeight.Text = value.ToString(); } }

        public uint uMainBPS
        {
            // Treats the value as bytes per second and shows binary megabits: 1,310,720 * 8 / 1024
            // / 1024 gives "10.0 Mbps".
            set { MainBPSTBlk.Text = String.Format("{0:0.0} Mbps", value * 8 / 1024.0 / 1024); }
        }

        public double dMainLossRate
        {
            // The value is already a percentage, so 2.36 shows as "2.4 %".
            set { MainLossRateTBlk.Text = String.Format("{0:0.0} %", value); }
        }

        public uint uSubBPS
        {
            set { SubBPSTBlk.Text = String.Format("{0:0.0} Mbps", value * 8 / 1024.0 / 1024); }
        }

        public double dSubLossRate
        {
            set { SubLossRateTBlk.Text = String.Format("{0:0.0} %", value); }
        }

        private SiteInfo pSiteInfo
        { get; set; }

        /// <summary>
        /// Property-changed callback for LocalPbSelCam; it passes the new index to SetCurSelCamera
        /// as its argument.
        /// </summary>
        private static void OnSelectCameraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = d as CameraInfo;
            instance.SetCurSelCamera((int)e.NewValue);
        }

        /// <summary>
        /// Index into the playback grid's display list. The default -1 selects nothing, because
        /// ElementAtOrDefault returns null for a negative index.
        /// </summary>
        public static readonly DependencyProperty LocalPbSelCamProperty =
         DependencyProperty.Register("LocalPbSelCam", typeof(int), typeof(CameraInfo), new PropertyMetadata(-1, new PropertyChangedCallback(OnSelectCameraChanged)));

        public int LocalPbSelCam
        {
            get { return (int)GetValue(LocalPbSelCamProperty); }
            set { SetValue(LocalPbSelCamProperty, value); }
        }

        /// <summary>
        /// Runs GetCamInfo once per second on the UI thread; it is started only while the control
        /// is visible and a camera is selected.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Native channel-info pointer for the selected remote camera, fetched once per selection;
        /// while it is IntPtr.Zero, GetCamInfo_Remote skips the read.
        /// </summary>
        private IntPtr m_ChannelInfoPointer = IntPtr.Zero;

        public CameraInfo()
        {
            InitializeComponent();
            instance = this;
            ResetInfo();

            timer.Interval = TimeSpan.FromSeconds(1);
            // The timer is only configured here; SetCurSelCamera and the visibility handler start
            // it.
            timer.Tick += new EventHandler(GetCamInfo);
        }

        public void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Stops polling so the text blocks stay blank until SetCurSelCamera restarts the timer,
        /// then blanks every value and hides both resolution separators.
        /// </summary>
        public void ResetInfo()
        {
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
            sSiteName = sChannelName = sIP = "";
            SiteNameTBlk.Text = "";
            ChannelNameTBlk.Text = "";
            VideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
            VideoSizeTBlkHeight.Text = "";
            VideoSizeTBlkWidth.Text = "";
            SubVideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
            SubVideoSizeTBlkHeight.Text = "";
            SubVideoSizeTBlkWidth.Text = "";
            DeviceTypeTBlk.Text = "";
            FrameRateTBlk.Text = FormatTBlk.Text = SubFormatTBlk.Text = "";
            MainBPSTBlk.Text = MainLossRateTBlk.Text = "";
            SubBPSTBlk.Text = SubLossRateTBlk.Text = "";
        }

        public void SetCurSelCamera(int OldCam = -1)
        {

            // With an argument other than -1 and a display already selected, drops the frame-rate
            // binding of the display about to be replaced.
            if (OldCam != -1 && this.pDisplay != null)
            {
                SetCountFPS(false);
            }

            DisplayGrid displayGrid = TabItemPlayback.Instance.PlaybackDisplayGrid;
            // Looks up the slot named by LocalPbSelCam rather than by the argument; an
            // out-of-range index yields null.
            pDisplay = (DisplayContent)displayGrid.splitToolbar.GetDisplayContentList().ElementAtOrDefault(LocalPbSelCam);
            // Clearing happens after the lookup but before validation, so an empty or invalid slot
            // leaves a blank panel with the timer stopped.
            ResetInfo();

            if (pDisplay == null || pDisplay.IsChInfoValid == false)
            {
                return;
            }

            if (curPbMode == PbMode.Default)
            {
                // For remote playback the site must still be known to SiteManager; otherwise the
                // panel stays blank and the timer is not started.
                pSiteInfo = SiteManager.GetSitefromUID(pDisplay.GetSiteUid());
                if (pSiteInfo == null)
                {
                    return;
                }

                // Fetched once here and then read on every tick by GetCamInfo_Remote.
                m_ChannelInfoPointer = GetChannelInfoPointer(pDisplay.GetSiteUid(), pDisplay.GetChannlIdx());

                sSiteName = pSiteInfo.SiteName;
                sChannelName = pSiteInfo.ChannelList[pDisplay.GetChannlIdx()].ChannelName;
                sIP = pSiteInfo.sIP;
            }
            else
            {
                // Local playback shows the display's own site name and device type text; server
                // address and stream statistics are collapsed in UserControl_Loaded.
                sSiteName = pDisplay.LocalSiteName;
                sDeviceType = pDisplay.LocalDeviceType;
            }

            // Polling and the frame-rate binding begin only when the control is on screen;
            // otherwise CameraInfoDlgVisibleChanged starts them when it is shown.
            if (this.IsVisible)
            {
                if (!timer.IsEnabled)
                {
                    timer.Start();
                }

                if (pDisplay != null)
                {
                    SetCountFPS(this.IsVisible);
                }
            }
        }

        /// <summary>
        /// Looks up the display at OldCam and forwards the flag to the native SetCountingBPS. Any
        /// exception, including one from a null display, is logged to the console.
        /// </summary>
        private void SetCountingBPS(int OldCam, bool bBPSCounting)
        {
            if (pDisplay == null)
            {
                return;
            }

            DisplayGrid displayGrid = TabItemPlayback.Instance.PlaybackDisplayGrid;
            DisplayContent oldDisplay = (DisplayContent)displayGrid.splitToolbar.GetDisplayContentList().ElementAtOrDefault(OldCam);
            try
            {
                SetCountingBPS(oldDisplay.GetSiteUid(), oldDisplay.GetChannlIdx(), bBPSCounting);
            }
            catch (Exception)
            {
                System.Console.WriteLine("SetCountingBPS Exception");
            }
        }

        private void GetCamInfo(object sender, EventArgs e)
        {
            // Once the main window is closing, the timer stops itself and removes its handler, so
            // no further native reads happen.
            if (MainWindow.bIsVMSClosing)
            {
                DispatcherTimer tm = sender as DispatcherTimer;
                tm.Stop();
                tm.IsEnabled = false;
                tm.Tick -= new EventHandler(GetCamInfo);
                return;
            }

            if (pDisplay == null)
            {
                return;
            }

            if (curPbMode == PbMode.Default)
            {
                GetCamInfo_Remote();
            }
            else
            {
                GetCamInfo_Local();
            }
        }

        private void GetCamInfo_Remote()
        {
            if (pSiteInfo == null || pDisplay.IsChInfoValid == false)
            {
                return;
            }

            try
            {
                if (m_ChannelInfoPointer == IntPtr.Zero)
                {
                    return;
                }

                // PtrToStructure copies the native structure. If the read throws, the message is
                // logged, and the values from the previous successful read stay in m_stInfo and
                // are shown below.
                m_stInfo = (stChannelInfo)Marshal.PtrToStructure(m_ChannelInfoPointer, typeof(stChannelInfo));
            }
            catch (Exception)
            {
                System.Console.WriteLine("GetChannelInfo Exception");
            }

            // Names and address are rewritten on every tick, so changes to pSiteInfo appear within
            // a second.
            sSiteName = pSiteInfo.SiteName;
            sChannelName = pSiteInfo.ChannelList[pDisplay.GetChannlIdx()].ChannelName;
            sIP = pSiteInfo.sIP;
            eDeviceType = pSiteInfo.eType;
            eFormat = (ImageFormat)m_stInfo.iStreamFormat;
            uWidth = m_stInfo.iWidth;
            uHeight = m_stInfo.iHeight;
            eSubFormat = (ImageFormat)m_stInfo.iSubStreamFormat;
            uSubWidth = m_stInfo.iSubWidth;
            uSubHeight = m_stInfo.iSubHeight;
            uMainBPS = m_stInfo.iMainStreamBPS;
            dMainLossRate = m_stInfo.fMainStreamLossRate;
            uSubBPS = m_stInfo.iSubStreamBPS;
            dSubLossRate = m_stInfo.fSubStreamLossRate;

            // A zero width or height blanks both numbers and hides the separator, overriding the
            // values set above: 1920 by 0 shows nothing.
            if (m_stInfo.iWidth == 0 || m_stInfo.iHeight == 0)
            {
                VideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
                VideoSizeTBlkHeight.Text = "";
                VideoSizeTBlkWidth.Text = "";
            }
            else
            {
                // IsVisible reports rendered visibility, so this also sets Visible when only the
                // whole control is hidden.
                if (VideoSizeTBlkSeparate.IsVisible == false)
                {
                    VideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                }
            }

            if (m_stInfo.iSubWidth == 0 || m_stInfo.iSubHeight == 0)
            {
                SubVideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
                SubVideoSizeTBlkHeight.Text = "";
                SubVideoSizeTBlkWidth.Text = "";
            }
            else
            {
                if (SubVideoSizeTBlkSeparate.IsVisible == false)
                {
                    SubVideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                }
            }
        }

        private void GetCamInfo_Local()
        {
            // Local playback describes only the stream the display is set to. The other stream's
            // format text is cleared, and the format is always shown as H264.
            stLocalChInfo pInfo = pDisplay.LocalChInfo;
            sChannelName = pInfo.sChannelName;

            // A stream type other than sub or main leaves everything except the channel name
            // untouched.
            if (pDisplay.chSetStreamType == STREAM_TYPE.STREAM_SUB)
            {
                eSubFormat = ImageFormat.H264;
                FormatTBlk.Text = "";
                uSubWidth = pInfo.iWidth;
                uSubHeight = pInfo.iHeight;
                if (pInfo.iWidth == 0 || pInfo.iHeight == 0)
                {
                    SubVideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
                    SubVideoSizeTBlkHeight.Text = "";
                    SubVideoSizeTBlkWidth.Text = "";
                }
                else
                {
                    if (SubVideoSizeTBlkSeparate.IsVisible == false)
                    {
                        SubVideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                    }
                }
            }
            else if (pDisplay.chSetStreamType == STREAM_TYPE.STREAM_MAIN)
            {
                eFormat = ImageFormat.H264;
                SubFormatTBlk.Text = "";
                uWidth = pInfo.iWidth;
                uHeight = pInfo.iHeight;
                if (pInfo.iWidth == 0 || pInfo.iHeight == 0)
                {
                    VideoSizeTBlkSeparate.Visibility = Visibility.Hidden;
                    VideoSizeTBlkHeight.Text = "";
                    VideoSizeTBlkWidth.Text = "";
                }
                else
                {
                    if (VideoSizeTBlkSeparate.IsVisible == false)
                    {
                        VideoSizeTBlkSeparate.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void CameraInfoDlgVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing binds the frame rate before starting the timer; hiding stops the timer and
            // then unbinds, so no polling runs while hidden.
            if ((bool)e.NewValue == true) // Show
            {
                SetCountFPS(true);
                timer.Start();
            }
            else
            {
                timer.Stop();
                SetCountFPS(false);
            }
        }

        private void SetCountFPS(bool bStart)
        {
            if (this.pDisplay == null)
            {
                return;
            }

            if (bStart)
            {
                // Binds to the Text property of the display's frameRateText object, so the frame
                // rate updates without the timer.
                FrameRateTBlk.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = pDisplay.frameRateText });
            }
            else
            {
                // An empty Binding replaces the live one, detaching the text block from the
                // display's frame rate.
                FrameRateTBlk.SetBinding(TextBlock.TextProperty, new Binding());
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Local playback has no server address or stream statistics
            if (curPbMode != PbMode.Default)
            {
                // Collapsed rather than Hidden, so these rows take no layout space.
                IpPrefix.Visibility = Visibility.Collapsed;
                IPTBlk.Visibility = Visibility.Collapsed;

                MainBpsPrefix.Visibility = Visibility.Collapsed;
                MainBPSTBlk.Visibility = Visibility.Collapsed;

                MainLossPrefix.Visibility = Visibility.Collapsed;
                MainLossRateTBlk.Visibility = Visibility.Collapsed;

                SubBpsPrefix.Visibility = Visibility.Collapsed;
                SubBPSTBlk.Visibility = Visibility.Collapsed;

                SubLossPrefix.Visibility = Visibility.Collapsed;
                SubLossRateTBlk.Visibility = Visibility.Collapsed;
            }
        }
    }
}
