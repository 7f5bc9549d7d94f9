/*
 * Drives a WPF panel that sends pan, tilt, zoom, focus, iris, preset and tour commands for the
 * selected camera through SiteManager.SendCommand. Setting SelectedCamera resets the panel, writes
 * the camera's channel into each reusable command structure, decides from the site and camera type
 * whether the controls are enabled, and loads any saved preset names. Each command is marshalled
 * into an unmanaged buffer that exists only while the control is visible. Dragging the gray ball
 * inside the circular region turns its offset from the centre into throttled pan/tilt commands,
 * and releasing it animates the ball back and sends a stop. Preset names come from native
 * callbacks and are kept per site and channel in JSON files under the settings folder.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Ink;


namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// Interaction logic for DomeControlDlg.xaml
    /// </summary>
    public partial class DomeControlDlg : UserControl
    {
        
        /// <summary>
        /// Static handle that the static native callback uses to reach the panel; each constructor
        /// run overwrites it and ResetInstance clears it, after which callbacks return at once.
        /// </summary>
        public static DomeControlDlg instance = null;
        /// <summary>
        /// JSON file of preset names for the selected camera, rebuilt in SetCurSelCamera; empty
        /// until a camera is chosen.
        /// </summary>
        String CurSelFilePath;
        public static readonly string sSettingFolder = MainWindow.sSettingFolder + "\\DomeControl\\";
        /// <summary>
        /// Preset names keyed by the 1-based preset position; cleared on each camera change and
        /// refilled from the JSON file or from SetPesetName.
        /// </summary>
        Dictionary<int, string> m_dictPresetName = new Dictionary<int, string>();
        /// <summary>
        /// Site of the selected camera; while it is null the command handlers return without
        /// sending.
        /// </summary>
        private SiteInfo pSiteInfo { get; set; }
        /// <summary>
        /// Changing SelectedCamera, by binding or code, runs SetCurSelCamera through
        /// OnSelectCameraChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedCameraProperty = DependencyProperty.Register("SelectedCamera", typeof(CameraData), typeof(DomeControlDlg), new PropertyMetadata(null, OnSelectCameraChanged));

        /// <summary>
        /// Static to fit the PropertyMetadata callback signature; it forwards the change to the
        /// instance whose property changed.
        /// </summary>
        static void OnSelectCameraChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DomeControlDlg).SetCurSelCamera();
        }

        public CameraData SelectedCamera
        {
            get { return (CameraData)GetValue(SelectedCameraProperty); }
            set { SetValue(SelectedCameraProperty, value); }
        }

        /// <summary>
        /// Guards the press-and-hold buttons so a second press sends nothing until the release has
        /// sent its stop.
        /// </summary>
        bool m_bMouseDown = false;
        /// <summary>
        /// Set while SetCurSelCamera rebuilds state; SetPesetName stops copying names when it sees
        /// it.
        /// </summary>
        bool m_bSelectChanging = false;
        /// <summary>
        /// Byte sizes and unmanaged buffers for the six command structures, paired by name;
        /// DomeControl_IsVisibleChanged allocates and frees them together.
        /// </summary>
        int nDomeCtrlSize;
        IntPtr ptrDomeControl;
        int nDomePanTiltSize;
        IntPtr ptrDomePanTilt;
        int nDomeSetPresetSize;
        IntPtr ptrDomeSetPreset;
        int nDomeGoPresetSize;
        IntPtr ptrDomeGoPreset;
        int nDomeGoTourSize;
        IntPtr ptrDomeGoTour;
        int nDomeSetTourSize;
        IntPtr ptrDomeSetTour;
        /// <summary>
        /// Reusable command structures; SetCurSelCamera writes the channel index into each, and the
        /// handlers fill the remaining fields just before marshalling.
        /// </summary>
        CMSSDK.stDomeControl m_stDomeCtrl = new CMSSDK.stDomeControl();
        /// <summary>
        /// Action last started by a press-and-hold button; DomeControlMouseUp reads it to choose
        /// the matching stop.
        /// </summary>
        CMSSDK.DOME_CONTROL_ID m_eCtrlID = CMSSDK.DOME_CONTROL_ID.TOTAL_DOME_DIRECTION_CMD;
        CMSSDK.stDomePanTilt m_stDomePanTilt = new CMSSDK.stDomePanTilt();
        CMSSDK.stDomeSetPreset m_stDomeSetPreset = new CMSSDK.stDomeSetPreset();
        CMSSDK.stDomeGoPreset m_stDomeGoPreset = new CMSSDK.stDomeGoPreset();
        CMSSDK.stDomeGoTour m_stDomeGoTour = new CMSSDK.stDomeGoTour();
        CMSSDK.stDomeSetTour m_stDomeSetTour = new CMSSDK.stDomeSetTour();

        /// <summary>
        /// Drag state: whether the ball is held, whether the storyboard fields below are set up
        /// yet, and whether a pan/tilt log entry was written for the current drag.
        /// </summary>
        private bool bDragGrayBall = false, bInitialDomeStoryboradParam = false, bPrintPanTiltLog = false;
        /// <summary>
        /// Radii in pixels taken from the ball and region widths, and the millisecond component of
        /// the clock at the last pan/tilt send.
        /// </summary>
        private int BallRadius, MoveRegionRadius, nLastTriggerTime;
        /// <summary>
        /// Centre of the move region, where the ball rests, and the ball position sampled in
        /// GrayBallMove.
        /// </summary>
        Point ptOriginal, ptCur;
        /// <summary>
        /// Serves both as the minimum gap between drag commands and as the length of each ball
        /// animation, in milliseconds.
        /// </summary>
        private const double cSendCommandInterval = 100f;
        /// <summary>
        /// Scale from pixel offset to command value; set to 100 divided by the region radius so the
        /// rim maps to 100.
        /// </summary>
        double cIPcamPanTileScaleValue = 1d;
        PropertyPath CanvasLeft, CanvasTop;
        private Storyboard DomeControlStroyboard;
        /// <summary>
        /// Fills the tour list with 1 to 8 and the preset list with 1 to 16, registers this panel
        /// as the static instance and makes sure the settings folder exists. The preset list's
        /// selection is set later by ResetDomeControlInfo.
        /// </summary>
        public DomeControlDlg()
        {
            InitializeComponent();
            for (int i = 1; i <= 16; ++i)
            {
                if (i < 9)
                    this.GoTourNoCombobox.Items.Add(i.ToString());
                this.PresetNoCombobox.Items.Add(i.ToString());
            }
            this.GoTourNoCombobox.SelectedIndex = 0;

            instance = this;
            if (!Directory.Exists(sSettingFolder))
                Directory.CreateDirectory(sSettingFolder);

            CurSelFilePath = "";
        }

        /// <summary>
        /// Clears the static handle so native callbacks that arrive later find no panel and return.
        /// </summary>
        public void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// 視窗內控制及PresetName相關功能
        /// </summary>
        void ResetDomeControlInfo()
        {
            // Every camera change starts disabled, with no names and preset 1 chosen; the pan/tilt
            // layout is applied with the site's device type, or IPcam when no site is found, and
            // SetCurSelCamera may change it afterwards.
            DomeControlContent.IsEnabled = false;
            m_dictPresetName.Clear();
            PresetNoCombobox.SelectedIndex = 0;

            if (SelectedCamera == null || SelectedCamera.CamType == CMSSDK.CAMERA_TYPE.NoConnectCamera || SiteManager.GetSitefromUID(SelectedCamera.nSiteUID) == null)
            {
                SetDomeUI(CMSSDK.DomeType.P_T_cam, CMSSDK.DeviceType.IPcam);
            }
            else
            {
                SetDomeUI(CMSSDK.DomeType.P_T_cam, SiteManager.GetSitefromUID((SelectedCamera.nSiteUID)).eType);
            }
        }

        /// <summary>
        /// Recomputes panel state for SelectedCamera. No camera, an unconnected one or a fisheye
        /// leaves the panel disabled and the site null.
        /// </summary>
        public void SetCurSelCamera()
        {
            m_bSelectChanging = true;
            ResetDomeControlInfo();

            if (SelectedCamera == null || SelectedCamera.CamType == CMSSDK.CAMERA_TYPE.NoConnectCamera || SelectedCamera.CamType == CMSSDK.CAMERA_TYPE.FishEye)
            {
                pSiteInfo = null;
                return;
            }

            // Every later command targets this channel, so all six structures are updated
            // together.
            m_stDomeCtrl.iCH = SelectedCamera.nChannelIdxInSite;
            m_stDomePanTilt.iCH = SelectedCamera.nChannelIdxInSite;
            m_stDomeSetPreset.iCH = SelectedCamera.nChannelIdxInSite;
            m_stDomeGoPreset.iCH = SelectedCamera.nChannelIdxInSite;
            m_stDomeGoTour.iCH = SelectedCamera.nChannelIdxInSite;
            m_stDomeSetTour.iCH = SelectedCamera.nChannelIdxInSite;

            // Example: site UID 5, channel 2 gives "5-ch2.json" in the settings folder;
            // SendCommandCallback builds the same name when saving.
            CurSelFilePath = sSettingFolder + SelectedCamera.nSiteUID + "-ch" + SelectedCamera.nChannelIdxInSite + ".json";

            pSiteInfo = SiteManager.GetSitefromUID(SelectedCamera.nSiteUID);
            if (pSiteInfo == null)
                return;

            // IP camera sites enable only Dome and IPDome types, deferred to the dispatcher queue;
            // the queued work checks that the selection still belongs to the same site before
            // enabling, and an IPDome also gets its channel's dome layout.
            if (pSiteInfo.eType == CMSSDK.DeviceType.IPcam)
            {
                if (SelectedCamera.CamType == CMSSDK.CAMERA_TYPE.Dome || SelectedCamera.CamType == CMSSDK.CAMERA_TYPE.IPDome)
                {
                    if (instance != null)
                    {
                        DomeControlDlg pDlg = instance;
                        CameraData SelCam = null;
                        pDlg.Dispatcher.BeginInvoke(new Action<int>((id) =>
                        {
                            SelCam = pDlg.SelectedCamera;
                            if (SelCam != null && SelCam.nSiteUID == id)
                            {
                                pDlg.DomeControlContent.IsEnabled = true;

                                if (pDlg.pSiteInfo != null)
                                    if (SelCam.CamType == CMSSDK.CAMERA_TYPE.IPDome)
                                        pDlg.SetDomeUI(pDlg.pSiteInfo.ChannelList[SelCam.nChannelIdxInSite].domeType, pSiteInfo.eType);
                            }
                        }), SelectedCamera.nSiteUID);
                    }
                }
            }
            else if (pSiteInfo.eType != CMSSDK.DeviceType.ONVIF)
            {
                // Old NVRs and DVRs: an IP camera channel follows the site's connection state, and
                // an analog channel does so only when its dome ID is 1; other analog channels stay
                // disabled.
                if ((pSiteInfo.eType == CMSSDK.DeviceType.NVR && pSiteInfo.nvrType == CMSSDK.NVRType.OLD_NVR) || pSiteInfo.eType == CMSSDK.DeviceType.DVR)
                {
                    if (SelectedCamera.CamType == CMSSDK.CAMERA_TYPE.IPCamera)
                        DomeControlContent.IsEnabled = pSiteInfo.IsConnected;
                    else if (SelectedCamera.CamType == CMSSDK.CAMERA_TYPE.Camera)
                    {
                        BindingList <ChannelInfo> tmpChannelList = pSiteInfo.ChannelList;
                        if (tmpChannelList[SelectedCamera.nChannelIdxInSite].GetDomeID() == 1)
                            DomeControlContent.IsEnabled = pSiteInfo.IsConnected;
                    }
                }
                else
                {
                    // Remaining non-ONVIF sites load saved preset names for the tooltip. ONVIF
                    // sites skip this branch, so the panel stays disabled from the reset.
                    if (File.Exists(CurSelFilePath))
                    {
                        m_dictPresetName = fastJSON.JSON.ToObject<Dictionary<int, string>>(System.IO.File.ReadAllText(CurSelFilePath));
                        UpdatePresetName();
                    }

                    DomeControlContent.IsEnabled = pSiteInfo.IsConnected;
                }
            }

            m_bSelectChanging = false;
        }

        /// <summary>
        /// 發送命令callback
        /// </summary>
        public static void SendCommandCallback(IntPtr pParam,
            int uid,
            int cmdType,
            bool bResult,
            IntPtr retInfo,
            int error_no)
        {
            // Handles the native result of a command sent with SendCmdCallback. A failure with
            // error number 1450 is dropped before anything else, including the re-enable below.
            if (instance == null || (bResult == false && error_no == 1450))
                return;

            DomeControlDlg pDlg = instance;
            CameraData SelCam = null;
            // Invoke blocks until the UI thread has run the lambda, so SelCam is filled in before
            // the checks after it. This is where the panel disabled by SetPreset_BtnClick is
            // enabled again, but only while the selection is still on the responding site.
            pDlg.Dispatcher.Invoke(new Action<int>((id) =>
            {
                SelCam = pDlg.SelectedCamera;
                if (SelCam != null && SelCam.nSiteUID == id)
                {
                    pDlg.DomeControlContent.IsEnabled = true;

                    if (pDlg.pSiteInfo != null && SelCam.CamType == CMSSDK.CAMERA_TYPE.IPDome)
                        pDlg.SetDomeUI(pDlg.pSiteInfo.ChannelList[SelCam.nChannelIdxInSite].domeType, pDlg.pSiteInfo.eType);
                }
            }), uid);

            // Results for a site other than the current selection are ignored.
            if (SelCam == null || SelCam.nSiteUID != uid)
                return;

            // Failures stop here, except a failed set-preset from a device that is not an IP
            // camera, whose name is still stored.
            if (false == bResult && (cmdType != (int)CMSSDK.COMMAND_TYPE.CMD_DOME_SET_PRESET || SelCam.GetDeviceType() == CMSSDK.DeviceType.IPcam))
                return;

            if (retInfo == IntPtr.Zero)
                return;

            switch ((CMSSDK.COMMAND_TYPE)cmdType)
            {
                case CMSSDK.COMMAND_TYPE.CMD_DOME_SET_PRESET:
                    {
                        // Only set-preset results are handled; the returned structure carries the
                        // channel, the 1-based position and the name.
                        CMSSDK.stDomeSetPreset tmpSetPresetResult = (CMSSDK.stDomeSetPreset)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stDomeSetPreset));
                        String sFilePath = sSettingFolder + uid + "-ch" + tmpSetPresetResult.iCH + ".json";

                        Dictionary<int, string> dictTmp;

                        // For the selected channel the live dictionary is updated so the tooltip
                        // can show the name; for any other channel its file is read, or an empty
                        // map is used.
                        if (SelCam != null && SelCam.nSiteUID == uid && tmpSetPresetResult.iCH == SelCam.nChannelIdxInSite)
                            dictTmp = pDlg.m_dictPresetName;
                        else
                        {
                            if (File.Exists(sFilePath))
                                dictTmp = fastJSON.JSON.ToObject<Dictionary<int, string>>(System.IO.File.ReadAllText(sFilePath));
                            else
                                dictTmp = new Dictionary<int, string>();
                        }

                        dictTmp[tmpSetPresetResult.iPos] = tmpSetPresetResult.sName;
                        // The whole map is written back, so an older name at that position is
                        // replaced.
                        MainWindow.WriteToFile(sFilePath, fastJSON.JSON.ToJSON(dictTmp));
                    }
                    break;
            }
        }

        /// <summary>
        /// Kept in a field so the delegate handed to native code stays referenced as long as the
        /// panel does.
        /// </summary>
        private CMSSDK.SENDCOMMAND_CALLBACK SendCmdCallback = new CMSSDK.SENDCOMMAND_CALLBACK(SendCommandCallback);

        /// <summary>
        /// Gives other code this same delegate, so their preset results also reach
        /// SendCommandCallback.
        /// </summary>
        public CMSSDK.SENDCOMMAND_CALLBACK GetPresetCallback()
        {
            return SendCmdCallback;
        }

        /// <summary>
        /// Allocates one unmanaged buffer per command structure when the panel becomes visible and
        /// frees all six when it is hidden; every send handler writes into these buffers, so
        /// sending belongs between the two events.
        /// </summary>
        private void DomeControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                nDomeCtrlSize = Marshal.SizeOf(m_stDomeCtrl);
                ptrDomeControl = Marshal.AllocHGlobal(nDomeCtrlSize);

                nDomePanTiltSize = Marshal.SizeOf(m_stDomePanTilt);
                ptrDomePanTilt = Marshal.AllocHGlobal(nDomePanTiltSize);

                nDomeSetPresetSize = Marshal.SizeOf(m_stDomeSetPreset);
                ptrDomeSetPreset = Marshal.AllocHGlobal(nDomeSetPresetSize);

                nDomeGoPresetSize = Marshal.SizeOf(m_stDomeGoPreset);
                ptrDomeGoPreset = Marshal.AllocHGlobal(nDomeGoPresetSize);

                nDomeGoTourSize = Marshal.SizeOf(m_stDomeGoTour);
                ptrDomeGoTour = Marshal.AllocHGlobal(nDomeGoTourSize);

                nDomeSetTourSize = Marshal.SizeOf(m_stDomeSetTour);
                ptrDomeSetTour = Marshal.AllocHGlobal(nDomeSetTourSize);
            }
            else
            {
                Marshal.FreeHGlobal(ptrDomeControl);
                Marshal.FreeHGlobal(ptrDomePanTilt);
                Marshal.FreeHGlobal(ptrDomeSetPreset);
                Marshal.FreeHGlobal(ptrDomeGoPreset);
                Marshal.FreeHGlobal(ptrDomeGoTour);
                Marshal.FreeHGlobal(ptrDomeSetTour);
            }
        }
        /// <summary>
        /// Copies preset names from a native list: nPresetCount stPresetName entries laid out back
        /// to back from pPresetName, each holding a position and a string pointer. Entries with no
        /// string are skipped, and copying stops if a camera change starts. The tooltip is
        /// refreshed through the dispatcher, so this can run off the UI thread.
        /// </summary>
        public void SetPesetName(IntPtr retInfo)
        {
            if (SelectedCamera == null || retInfo == IntPtr.Zero)
                return;

            CMSSDK.stPresetNameList stPresetNameList =  (CMSSDK.stPresetNameList)Marshal.PtrToStructure(retInfo, typeof(CMSSDK.stPresetNameList));
            for (int i = 0; i < stPresetNameList.nPresetCount; i++)
            {
                if (m_bSelectChanging)
                    break;

                if (stPresetNameList.pPresetName + (i * Marshal.SizeOf(typeof(CMSSDK.stPresetName))) == IntPtr.Zero)
                    continue;

                // Entry i starts i structure sizes past the array start; with a 16-byte entry, for
                // example, entry 3 begins 48 bytes in.
                CMSSDK.stPresetName stPresetName = (CMSSDK.stPresetName)Marshal.PtrToStructure(stPresetNameList.pPresetName + (i * Marshal.SizeOf(typeof(CMSSDK.stPresetName))), typeof(CMSSDK.stPresetName));
                if(stPresetName.sPresetName == IntPtr.Zero)
                    continue;

                m_dictPresetName[stPresetName.pos] = Marshal.PtrToStringAuto(stPresetName.sPresetName);
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdatePresetName();
            }));
        }

        /// <summary>
        /// Shows the name saved for the selected preset as the combo's tooltip; runs on selection
        /// changes, after the file is loaded and after SetPesetName.
        /// </summary>
        public void UpdatePresetName()
        {
            if (SelectedCamera == null)
                return;

            int nPresetNo = PresetNoCombobox.SelectedIndex;
            // Names are filed under the 1-based position SetPreset_BtnClick sends; the combo's
            // tooltip shows the selected one's, or none.
            string sName;
            PresetNoCombobox.ToolTip = m_dictPresetName.TryGetValue(nPresetNo + 1, out sName) ? sName : null;
        }

        private void PresetNoChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePresetName();
        }

        /// <summary>
        /// Starts a drag of the gray ball; ignored while a drag is running or when there is no
        /// site.
        /// </summary>
        private void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (bDragGrayBall == true || pSiteInfo == null)
                return;

            // 初始化拖曳Storyboard需要的參數
            if (bInitialDomeStoryboradParam == false)
            {
                // Done once, on the first press, because the sizes come from the laid-out ball and
                // region. Example: a region 200 wide gives radius 100, origin (100,100) and scale
                // 1; a region 160 wide gives radius 80 and scale 1.25, so a drag to the rim sends
                // 100.
                bInitialDomeStoryboradParam = true;
                BallRadius = (int)GrayBall.Width / 2;
                ptOriginal.X = ptOriginal.Y = MoveRegionRadius = (int)MoveRegion.Width / 2;
                cIPcamPanTileScaleValue = 100d / MoveRegionRadius;
                DomeControlStroyboard = new Storyboard();
                DomeControlStroyboard.Name = "DomeControl";
                CanvasLeft = new PropertyPath("(Canvas.Left)");
                CanvasTop = new PropertyPath("(Canvas.Top)");
            }

            // 處理滑鼠拖曳
            bDragGrayBall = true;
            bPrintPanTiltLog = false;
            // Starts the send throttle from this press.
            nLastTriggerTime = DateTime.Now.Millisecond;

            //滑鼠移到所有需要移動的物件所在區域時,將MouseCapture 設置給 MoveRegion
            MoveRegion.CaptureMouse();

            //調換球球和圓圈顏色
            GrayBall.Fill = GrayBall.Stroke = FindResource("BlackrGradientBrush") as LinearGradientBrush;
            // A press farther from the centre than the ball's radius moves the ball there and
            // sends pan/tilt at once; a press on the ball only starts the drag and waits for
            // movement.
            if (Point.Subtract(ptOriginal, Mouse.GetPosition(MoveRegion)).Length > BallRadius)
            {
                bPrintPanTiltLog = true;
                StartAnimationMove(GrayBall, Mouse.GetPosition(MoveRegion));
            }
        }

        /// <summary>
        /// Ends a drag. Animating back to the origin makes StartAnimationMove send the zero
        /// pan/tilt stop, which is logged while bPrintPanTiltLog still holds this drag's value; the
        /// flag is reset only afterwards.
        /// </summary>
        private void Ellipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (bDragGrayBall == false)
                return;

            // 設定為拖曳結束的狀態
            bDragGrayBall = false;
            MoveRegion.ReleaseMouseCapture();

            // 清除動畫
            DomeControlStroyboard.Children.Clear();

            //調換球球和圓圈顏色
            GrayBall.Fill = GrayBall.Stroke = FindResource("WhiteGradientBrush") as LinearGradientBrush;
            StartAnimationMove(GrayBall, ptOriginal);
            bPrintPanTiltLog = false;
        }

        //當左鍵按鈕被按下狀態時移動滑鼠,呼叫GrayBallMove()函數使灰色球跟隨滑鼠
        private void Ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || bDragGrayBall == false)
                return;

            GrayBallMove();
        }

        /// <summary>
        /// Sends the command for a target point and animates the ball there over the send interval.
        /// The origin means stop, sent as pan, tilt and speed 0; any other point sends its scaled
        /// offset from the origin.
        /// </summary>
        private void StartAnimationMove(FrameworkElement target, Point MousePos)
        {
            if (target == null)
                return;

            TimeSpan tsTimeOfMove = TimeSpan.FromMilliseconds(cSendCommandInterval);
            if(MousePos.Equals(ptOriginal)==true)
            {
                SendDomeControlPanTilt(0, 0, 0);
                // A stop is logged only after a pan/tilt was logged for this drag.
                if (bPrintPanTiltLog)
                    PrintOperatorLog(FindResource("StopPanTiltStr") as string);
            }
            else
            {
                Vector Direction = Vector.Multiply(cIPcamPanTileScaleValue, Point.Subtract(MousePos, ptOriginal));
                SendDomeControlPanTilt(Direction.X, Direction.Y, Direction.Length);
                PrintOperatorLog(FindResource("PanTiltStr") as string);
            }

            // Canvas.Left and Top place the ball's top-left corner, so the centre point is moved
            // up and left by the radius.
            MousePos.Offset(-BallRadius, -BallRadius);

            DoubleAnimation StoryboardLeftPosition = new DoubleAnimation(Canvas.GetLeft(target), MousePos.X, tsTimeOfMove);
            Storyboard.SetTargetProperty(StoryboardLeftPosition, CanvasLeft);
            DoubleAnimation StoryboardTopPosition = new DoubleAnimation(Canvas.GetTop(target), MousePos.Y, tsTimeOfMove);
            Storyboard.SetTargetProperty(StoryboardTopPosition, CanvasTop);
            // The animations are added to the shared storyboard; Ellipse_MouseUp clears its
            // children before the return animation.
            DomeControlStroyboard.Children.Add(StoryboardLeftPosition);
            DomeControlStroyboard.Children.Add(StoryboardTopPosition);
            target.BeginStoryboard(DomeControlStroyboard);
        }

        /// <summary>
        /// Moves the ball to the cursor, kept inside the region, and sends pan/tilt at most once
        /// per interval. Removing the running animations first lets the Canvas.SetLeft and SetTop
        /// values below show, since an active animation would override them.
        /// </summary>
        private void GrayBallMove()
        {
            //停止明確指定的動畫和釋放指定屬性的動畫控制
            GrayBall.BeginAnimation(Canvas.LeftProperty, null);
            GrayBall.BeginAnimation(Canvas.TopProperty, null);

            //取得鼠標的當前位置
            Point MousePos = Mouse.GetPosition(MoveRegion);
            ptCur.X = Canvas.GetLeft(GrayBall)+8;
            ptCur.Y = Canvas.GetTop(GrayBall)+8;

            // Movements closer than the ball's radius to its sampled position are ignored, which
            // also skips the send.
            int period = (int)Point.Subtract(ptCur, MousePos).Length;
            if(period <= BallRadius)
            {
                return;
            }

            //取得鼠標的當前位置跟起點的的差值
            Vector MouseDistanceToBase = Point.Subtract(MousePos, ptOriginal);

            //判斷差值的大小以決定如何重設坐標座標
            if (MouseDistanceToBase.Length >= MoveRegionRadius)
            {
                //將當前位置的差值正規化
                MouseDistanceToBase.Normalize();
                //將當前位置差值的向量,乘以灰色球和圓圈的半徑之差以起到限制範圍的意義
                MouseDistanceToBase = Vector.Multiply(MoveRegionRadius, MouseDistanceToBase);
                //將上述計算結果加上起點緯度以得到需要重繪的灰色球坐標的鼠標當前位置
                MousePos = Point.Add(ptOriginal, MouseDistanceToBase);
            }

            //將灰色球現在的座標設定到鼠標移動到的位置
            MousePos.Offset(-BallRadius, -BallRadius);
            // Example: origin (100,100), region radius 100, ball radius 10, cursor at (300,100):
            // the offset of 200 is clamped to (100,0), the centre to (200,100), and the ball's
            // corner is set to (190,90).
            Canvas.SetLeft(GrayBall, (int)MousePos.X);
            Canvas.SetTop(GrayBall, (int)MousePos.Y);
            
            // 當拖曳超過設定時間, 送出Pantilt命令
            DateTime time = DateTime.Now;
            // The throttle compares only the millisecond part of the clock, 0 to 999, with the
            // value stored at the last send; for example 350 against 200 differs by 150, over 100,
            // so a command goes out.
            if (Math.Abs(time.Millisecond - nLastTriggerTime) > cSendCommandInterval)
            {
                nLastTriggerTime = DateTime.Now.Millisecond;

                // The clamped offset is used, so with the scale set from the radius the vector
                // length never exceeds 100.
                Vector Direction = Vector.Multiply(cIPcamPanTileScaleValue, MouseDistanceToBase);
                SendDomeControlPanTilt(Direction.X, Direction.Y, Direction.Length);

                // Only the first send of a drag is logged.
                if (bPrintPanTiltLog == false)
                {
                    bPrintPanTiltLog = true;
                    PrintOperatorLog(FindResource("PanTiltStr") as string);
                }
            }
        }

        /// <summary>
        /// Fills the pan/tilt structure and sends it without a callback. Values are truncated to
        /// int, and tilt is negated because screen Y grows downward, so dragging up gives a
        /// positive tilt. Example: offset (30,-40) sends pan 30, tilt 40, speed 50. Exceptions from
        /// SendCommand go to the console and are swallowed.
        /// </summary>
        private void SendDomeControlPanTilt(double Pan, double Tilt, double length)
        {
            m_stDomePanTilt.iPan = (int)Pan;
            m_stDomePanTilt.iTilt = (int)Tilt * -1;
            m_stDomePanTilt.iSpeed = (int)length; 
            Console.WriteLine("SendDomeCOntrolPanTilt:  " + m_stDomePanTilt.iPan + " , " + m_stDomePanTilt.iTilt + " , " + m_stDomePanTilt.iSpeed);

            Marshal.StructureToPtr(m_stDomePanTilt, ptrDomePanTilt, true);
            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)(CMSSDK.COMMAND_TYPE.CMD_DOME_PAN_TILT), ptrDomePanTilt, nDomePanTiltSize, pSiteInfo.UID, null, false);
            }
            catch (Exception)
            {
                Console.WriteLine("SendCommand Exception");
            }
        }

        /// <summary>
        /// Sends the action that the button handler has already placed in m_eCtrlID, then logs it
        /// with the button's tooltip; the guard limits it to one command per press.
        /// </summary>
        private void DomeControlMouseDown(String sMsg)
        {
            if (pSiteInfo == null || m_bMouseDown == true)
                return;
            m_bMouseDown = true;
            m_stDomeCtrl.iDomeControlID = (int)m_eCtrlID;
            Marshal.StructureToPtr(m_stDomeCtrl, ptrDomeControl, true);
            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)(CMSSDK.COMMAND_TYPE.CMD_DOME_CONTROL), ptrDomeControl, nDomeCtrlSize, pSiteInfo.UID, null, false);
            }
            catch (Exception)
            {
                Console.WriteLine("SendCommand Exception");
            }
            PrintOperatorLog(sMsg);
        }

        /// <summary>
        /// Sends the stop for the action started on press and logs it; nothing is sent unless a
        /// press was recorded.
        /// </summary>
        private void DomeControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_bMouseDown == false)
                return;
            m_bMouseDown = false;

            string sTip = (string)FindResource("StopPanTiltStr");
            m_stDomeCtrl.iDomeControlID = (int)CMSSDK.DOME_CONTROL_ID.PAN_TILT_STOP;
            // The stop must match the action started. Focus, zoom and iris each have their own
            // stop ID, and anything else gets PAN_TILT_STOP.
            switch (m_eCtrlID)
            {
                case CMSSDK.DOME_CONTROL_ID.FOCUS_FAR:
                case CMSSDK.DOME_CONTROL_ID.FOCUS_NEAR:
                    m_stDomeCtrl.iDomeControlID = (int)CMSSDK.DOME_CONTROL_ID.FOCUS_STOP;
                    sTip = (string)FindResource("FocusStopStr");
                    break;
                case CMSSDK.DOME_CONTROL_ID.ZOOMOUT:
                case CMSSDK.DOME_CONTROL_ID.ZOOMIN:
                    m_stDomeCtrl.iDomeControlID = (int)CMSSDK.DOME_CONTROL_ID.ZOOM_STOP;
                    sTip = (string)FindResource("ZoomStopStr");
                    break;
                case CMSSDK.DOME_CONTROL_ID.IRIS_CLOSE:
                case CMSSDK.DOME_CONTROL_ID.IRIS_OPEN:
                    m_stDomeCtrl.iDomeControlID = (int)CMSSDK.DOME_CONTROL_ID.IRIS_STOP;
                    sTip = (string)FindResource("IrisStr");
                    break;
            }

            Marshal.StructureToPtr(m_stDomeCtrl, ptrDomeControl, true);
            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)(CMSSDK.COMMAND_TYPE.CMD_DOME_CONTROL), ptrDomeControl, nDomeCtrlSize, pSiteInfo.UID, null, false);
            }
            catch (Exception)
            {
                Console.WriteLine("SendCommand Exception");
            }
            PrintOperatorLog(sTip);
        }

        /// <summary>
        /// Sends a single auto-focus command. It also marks a press, so the next DomeControlMouseUp
        /// sends the stop that matches the last m_eCtrlID.
        /// </summary>
        private void AutoFocus_BtnClick(object sender, RoutedEventArgs e)
        {
            if (pSiteInfo == null)
                return;
            m_bMouseDown = true;
            m_stDomeCtrl.iDomeControlID = (int)CMSSDK.DOME_CONTROL_ID.AUTO_FOCUS;
            Marshal.StructureToPtr(m_stDomeCtrl, ptrDomeControl, true);
            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)(CMSSDK.COMMAND_TYPE.CMD_DOME_CONTROL), ptrDomeControl, nDomeCtrlSize, pSiteInfo.UID, null, false);
            }
            catch (Exception)
            {
                Console.WriteLine("SendCommand Exception");
            }
            String sMsg = (String)(((ToggleButton)sender).ToolTip);
            PrintOperatorLog(sMsg);
        }

        /// <summary>
        /// Each press handler sets its action before calling DomeControlMouseDown, which reads it;
        /// swapping the two lines would send the previous action.
        /// </summary>
        private void Focus_Near_BtnDown(object sender, MouseButtonEventArgs e)
        {
            m_eCtrlID = CMSSDK.DOME_CONTROL_ID.FOCUS_NEAR;
            DomeControlMouseDown((String)(((ToggleButton)sender).ToolTip));
        }

        private void Focus_Far_BtnDown(object sender, MouseButtonEventArgs e)
        {
            m_eCtrlID = CMSSDK.DOME_CONTROL_ID.FOCUS_FAR;
            DomeControlMouseDown((String)(((ToggleButton)sender).ToolTip));
        }

        private void Iris_Close_BtnDown(object sender, MouseButtonEventArgs e)
        {
            m_eCtrlID = CMSSDK.DOME_CONTROL_ID.IRIS_CLOSE;
            DomeControlMouseDown((String)(((ToggleButton)sender).ToolTip));
        }

        private void Iris_Open_BtnDown(object sender, MouseButtonEventArgs e)
        {
            m_eCtrlID = CMSSDK.DOME_CONTROL_ID.IRIS_OPEN;
            DomeControlMouseDown((String)(((ToggleButton)sender).ToolTip));
        }

        private void Zoom_In_BtnDown(object sender, MouseButtonEventArgs e)
        {
            m_eCtrlID = CMSSDK.DOME_CONTROL_ID.ZOOMIN;
            DomeControlMouseDown((String)(((ToggleButton)sender).ToolTip));
        }
        
        private void Zoom_Out_BtnDown(object sender, MouseButtonEventArgs e)
        {
            m_eCtrlID = CMSSDK.DOME_CONTROL_ID.ZOOMOUT;
            DomeControlMouseDown((String)(((ToggleButton)sender).ToolTip));
        }

        /// <summary>
        /// Stores the current position as preset SelectedIndex + 1, so the first entry is preset 1.
        /// The panel stays disabled until SendCommandCallback answers for this site, and that
        /// callback also stores the returned preset name.
        /// </summary>
        private void SetPreset_BtnClick(object sender, RoutedEventArgs e)
        {
            if (pSiteInfo == null)
                return;

            m_stDomeSetPreset.iPos = PresetNoCombobox.SelectedIndex + 1;
            Marshal.StructureToPtr(m_stDomeSetPreset, ptrDomeSetPreset, false);
            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_DOME_SET_PRESET, ptrDomeSetPreset, nDomeSetPresetSize, pSiteInfo.UID, SendCmdCallback, false);
            }
            catch (Exception )
            {
                Console.WriteLine("SendCommand Exception");
            }
            DomeControlContent.IsEnabled = false;
        }

        /// <summary>
        /// Moves to preset SelectedIndex + 1, with no callback and no log entry.
        /// </summary>
        private void GoPreset_BtnClick(object sender, RoutedEventArgs e)
        {
            if (pSiteInfo == null)
                return;

            m_stDomeGoPreset.iPos = PresetNoCombobox.SelectedIndex + 1;
            Marshal.StructureToPtr(m_stDomeGoPreset, ptrDomeGoPreset, true);
            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_DOME_GO_PRESET, ptrDomeGoPreset, nDomeGoPresetSize, pSiteInfo.UID, null, false);
            }
            catch (Exception )
            {
                Console.WriteLine("SendCommand Exception");
            }
        }

        /// <summary>
        /// Starts tour SelectedIndex + 1, from 1 to 8, and logs the number through the
        /// GoTourWithNoX0Str format.
        /// </summary>
        private void GoTour_BtnClick(object sender, RoutedEventArgs e)
        {
            if (pSiteInfo == null)
                return;

            m_stDomeGoTour.iPos = GoTourNoCombobox.SelectedIndex + 1;
            Marshal.StructureToPtr(m_stDomeGoTour, ptrDomeGoTour, true);
            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_DOME_GO_TOUR, ptrDomeGoTour, nDomeGoTourSize, pSiteInfo.UID, null, false);
            }
            catch (Exception )
            {
                Console.WriteLine("SendCommand Exception");
            }
            PrintOperatorLog(String.Format((string)FindResource("GoTourWithNoX0Str"), m_stDomeGoTour.iPos));
        }

        /// <summary>
        /// Writes an operator log entry labelled site name, underscore, channel name; it reads both
        /// pSiteInfo and SelectedCamera, so call it only while a camera is selected and its site is
        /// known.
        /// </summary>
        private void PrintOperatorLog(string sAction)
        {
            VMSLog.Instance.AddOperatorLogItem(ChromeTab.eTabName.LiveView, pSiteInfo.SiteName + "_" + SelectedCamera.ChannelName, pSiteInfo.eType.ToString(), sAction, false, pSiteInfo.sIP, false);
        }

        /// <summary>
        /// Enables controls for the dome layout and device type. ONVIF ignores the layout:
        /// pan/tilt, presets and zoom are on, while tours, auto focus, focus and iris are off.
        /// </summary>
        public void SetDomeUI( CMSSDK.DomeType type, CMSSDK.DeviceType Type)
        {
            if (Type == CMSSDK.DeviceType.ONVIF)
            {
                GoTourNoCombobox.IsEnabled = false;
                EllipseContainer.IsEnabled = true;
                GoTourBtn.IsEnabled = false;
                PresetNoCombobox.IsEnabled = true;
                SetPrestBtn.IsEnabled = true;
                GoPresetBtn.IsEnabled = true;
                SetCruiseBtn.IsEnabled = false;
                AutoFocusBtn.IsEnabled = false;
                ZoomOutBtn.IsEnabled = true;
                ZoomInBtn.IsEnabled = true;
                IrisCloseBtn.IsEnabled = false;
                IrisOpenBtn.IsEnabled = false;
                FocusNearBtn.IsEnabled = false;
                FocusFarBtn.IsEnabled = false;
            }
            else
            {
                // P_T_cam and Z_F_cam enable their own controls and disable the others'. Tour
                // setting and iris keep their state there; the full dome enables every control.
                switch (type)
                {
                    case CMSSDK.DomeType.P_T_cam:
                        GoTourNoCombobox.IsEnabled = true;
                        EllipseContainer.IsEnabled = true;
                        GoTourBtn.IsEnabled = true;
                        PresetNoCombobox.IsEnabled = true;
                        SetPrestBtn.IsEnabled = true;
                        GoPresetBtn.IsEnabled = true;
                        AutoFocusBtn.IsEnabled = false;
                        ZoomOutBtn.IsEnabled = false;
                        ZoomInBtn.IsEnabled = false;
                        FocusNearBtn.IsEnabled = false;
                        FocusFarBtn.IsEnabled = false;
                        break;
                    case CMSSDK.DomeType.Z_F_cam:
                        GoTourNoCombobox.IsEnabled = false;
                            EllipseContainer.IsEnabled = false;
                            GoTourBtn.IsEnabled = false;
                            PresetNoCombobox.IsEnabled = false;
                            SetPrestBtn.IsEnabled = false;
                            GoPresetBtn.IsEnabled = false;
                        AutoFocusBtn.IsEnabled = true;
                        ZoomOutBtn.IsEnabled = true;
                        ZoomInBtn.IsEnabled = true;
                        FocusNearBtn.IsEnabled = true;
                        FocusFarBtn.IsEnabled = true;
                        break;
                    default:
                        GoTourNoCombobox.IsEnabled = true;
                        EllipseContainer.IsEnabled = true;
                        GoTourBtn.IsEnabled = true;
                        PresetNoCombobox.IsEnabled = true;
                        SetPrestBtn.IsEnabled = true;
                        GoPresetBtn.IsEnabled = true;
                        AutoFocusBtn.IsEnabled = true;
                        ZoomOutBtn.IsEnabled = true;
                        ZoomInBtn.IsEnabled = true;
                        FocusNearBtn.IsEnabled = true;
                        FocusFarBtn.IsEnabled = true;
                        SetCruiseBtn.IsEnabled = true;
                        IrisCloseBtn.IsEnabled = true;
                        IrisOpenBtn.IsEnabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a set-tour command for the selected tour number, with "start" when the toggle is
        /// checked and "end" when it is unchecked; an indeterminate toggle sends nothing. Both go
        /// through SendCmdCallback, which re-enables the panel but stores nothing for tours.
        /// </summary>
        private void SetCruise_BtnClick(object sender, RoutedEventArgs e)
        {
            if (pSiteInfo == null)
                return;

            m_stDomeSetTour.iPos = GoTourNoCombobox.SelectedIndex + 1;
            if (SetCruiseBtn.IsChecked == true)
            {
                m_stDomeSetTour.sState = "start";
                Marshal.StructureToPtr(m_stDomeSetTour, ptrDomeSetTour, false);
                try
                {
                    SiteManager.SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_DOME_SET_TOUR, ptrDomeSetTour, nDomeSetTourSize, pSiteInfo.UID, SendCmdCallback, false);
                }
                catch (Exception)
                {
                    Console.WriteLine("SendCommand Exception");
                }
                PrintOperatorLog(String.Format((string)FindResource("SetStartTourWithNoX0Str"), m_stDomeSetTour.iPos));
            }

            if (SetCruiseBtn.IsChecked == false)
            {
                m_stDomeSetTour.sState = "end";
                Marshal.StructureToPtr(m_stDomeSetTour, ptrDomeSetTour, false);
                try
                {
                    SiteManager.SendCommand(IntPtr.Zero, (int)CMSSDK.COMMAND_TYPE.CMD_DOME_SET_TOUR, ptrDomeSetTour, nDomeSetTourSize, pSiteInfo.UID, SendCmdCallback, false);
                }
                catch (Exception)
                {
                    Console.WriteLine("SendCommand Exception");
                }
                PrintOperatorLog(String.Format((string)FindResource("SetEndTourWithNoX0Str"), m_stDomeSetTour.iPos));
            }


        }

        /// <summary>
        /// Empty; the tour number is read only when a tour button is clicked.
        /// </summary>
        private void GoTourNoCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
