/*
 * Drives one video tile of a display grid. It binds a site UID and channel index to native decoder
 * callbacks in CMSSDK.dll, shows the Direct3D surface those callbacks supply through d3dImage, and
 * overlays status placeholders, event icons, digital zoom and pan, rotation, fisheye dewarp
 * control and motion-window editing. Play, Pause and Stop register or pause the decoder, and the
 * private _status property moves the tile between states; every change of _status (and every
 * STOP_STREAM) goes through SetUI. Two CompositionTarget.Rendering handlers do work only while
 * SetUpdateAnimationUI has set isRendering: one asks the library to render each frame, and the
 * other polls statistics and channel events about once per second. Motion windows are kept as
 * ContentControls on MotionWindowCanvas and as grid rectangles in mwGridNumber at the same index,
 * so the two collections must change together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VMS.TabItems;

namespace VMS.CustomizeUtility.DisplayGrid
{
    public partial class DisplayContent : System.Windows.Controls.UserControl
    {
        #region Define

        /// <summary>
        /// Tile state that selects which placeholder, overlay controls and event icons are shown.
        /// Code outside this enum writes it only through the _status property, so each change also
        /// repaints. STOP_STREAM is 0 and is the state a new tile starts in.
        /// </summary>
        public enum DisplayContentStatus
        {
            STOP_STREAM = 0,
            NO_VIDEO,
            MAIN_STREAM,
            SUB_STREAM,
            PB_PLAYING,
            NO_CAMERA,
        }

        /// <summary>
        /// Delegate handed to the native library as the render notification function pointer in
        /// every SetDecoderRenderCallback call. Keeping it in a field means the same instance is
        /// passed each time and stays reachable for the garbage collector as long as this control
        /// is alive.
        /// </summary>
        private CMSSDK.RENDERERNOTIFY_CALLBACK renderNotifyCallback;

        public int nViewOrder;         // Lay-out current design no.
        /// <summary>
        /// Owning grid passed to the constructor. Its editBtn, splitToolbar and SplitSpanModeCombo
        /// are read by the mouse handlers, SetControl, the motion code and the browse-display code.
        /// </summary>
        private DisplayGrid _displayGrid;
        public CMSSDK.VIEW_PLAY_TYPE _currentType;     // live / remote pb / local pb
        private VMS.TabItems.Playback.PbType _pbType;

        /// <summary>
        /// Reused buffer that GetChannelInfoLiveStreamServer fills in OnSetFrameRate. Index 0 of
        /// avgVpps and avgVbitrate is read as the main stream and index 1 as the sub stream.
        /// </summary>
        private CMSSDK.stChannelInfoStreamServer ChannelInfoServer = new CMSSDK.stChannelInfoStreamServer();
        #endregion

        #region Member Variable

        // site info
        private bool isRendering = false;
        /// <summary>
        /// Seconds component of the last RenderingTime seen by GetChannelInfo_Render. Null means
        /// there is no baseline yet, so the first frame after rendering starts only records it. It
        /// is reset to null on every frame while rendering is off.
        /// </summary>
        private Nullable<int> SecondBase = null;
        public int motionValue { get { return _motionValue; } }
        public int motionThreshold { get { return _motionThreshold; } }

        public CMSSDK.STREAM_TYPE chSetStreamType { get { return _chSetStreamType; } }

        /// <summary>
        /// True only when a site is bound, both UID and channel differ from the -1 reset value, and
        /// a stream type other than STREAM_NONE is chosen. Play sets these values and Stop(true)
        /// and SetInfoEmpty clear them, so most native calls and button actions are gated on this
        /// property.
        /// </summary>
        public bool IsChInfoValid
        {
            get { return null != _siteInfo && -1 != _siteUid && -1 != _channelIdx && CMSSDK.STREAM_TYPE.STREAM_NONE != this._chSetStreamType; }
        }

        /// <summary>
        /// Only live tiles can be valid. The property is true when the shown live view has a camera
        /// whose nViewIdx equals this tile's nViewOrder, and every playback type returns false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (_currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                {
                    return (VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.CameraList.FirstOrDefault(c => c.nViewIdx == nViewOrder) != null);
                }
                else
                { return false; }
            }
        }

        /// <summary>
        /// Site bound by Play or SetSiteInfo. Live and remote playback look it up by UID, and local
        /// playback gets a fresh SiteInfo. Null means nothing is bound, and many handlers return
        /// early on it.
        /// </summary>
        private SiteInfo _siteInfo;
        /// <summary>
        /// Last snapshot copied from the native channel info pointer by GetChannelInfo. Its
        /// lDeviceTime counts seconds from the 1970 epoch and stamps snapshots and event log lines.
        /// </summary>
        private CMSSDK.stChannelInfo _channelInfo;
        /// <summary>
        /// Set by SetBrowseImage, cleared by CancelBrowseDisplay and read through isBrowse.
        /// </summary>
        private bool IsBrowseDisplay = false;

        public bool isBrowse()
        {
            return IsBrowseDisplay;
        }

        public DisplayGrid GetDisplayGrid()
        {
            return _displayGrid;
        }

        /// <summary>
        /// Main and sub resolutions seen on the previous GetChannelInfo pass. A change in any of
        /// the four runs the resolution-change handling there, and the four values are then
        /// overwritten with the new ones.
        /// </summary>
        uint _prevWidth;
        uint _prevHeight;
        uint _prevSubWidth;
        uint _prevSubHeight;
        public CMSSDK.stChannelInfo ChannelInfo
        {
            get { return _channelInfo; }
        }

        /// <summary>
        /// Event flags for local playback. GetChannelInfo_Local turns them into the alarm, motion
        /// and video-loss icons.
        /// </summary>
        private CMSSDK.stLocalChInfo _localChInfo;
        public CMSSDK.stLocalChInfo LocalChInfo
        {
            get { return _localChInfo; }
        }

        /// <summary>
        /// Site UID of the bound channel, or -1 when unbound. Play sets it, and Stop(true) and
        /// SetInfoEmpty reset it.
        /// </summary>
        private int _siteUid;
        public int SiteUid
        {
            get { return _siteUid; }
        }
        /// <summary>
        /// Channel index within the site, or -1 when unbound. For DVR, NVR and VSS sites
        /// OnSetFrameRate maps it through sSelectedListNVR before it queries stream statistics.
        /// </summary>
        private int _channelIdx;
        public int ChannelIdx
        {
            get { return _channelIdx; }
        }
        /// <summary>
        /// Copied from _channelInfo at the end of each GetChannelInfo pass that gets past that
        /// method's early returns.
        /// </summary>
        private int _motionValue;
        private int _motionThreshold;

        /// <summary>
        /// Backing store of the chosen stream type. Write through _chSetStreamType so that live
        /// main/sub switches are logged.
        /// </summary>
        private CMSSDK.STREAM_TYPE __chSetStreamType = CMSSDK.STREAM_TYPE.STREAM_NONE;

        /// <summary>
        /// The setter writes a Main/Sub operator log entry on a live switch. The stored value changes
        /// either way.
        /// </summary>
        private CMSSDK.STREAM_TYPE _chSetStreamType
        {
            get { return __chSetStreamType; }
            set
            {
                // Logging needs a real change on a bound live channel. IsChInfoValid reads the old
                // stream type here, so the first assignment on a tile still at STREAM_NONE never
                // logs.
                if (__chSetStreamType != value &&
                    IsChInfoValid &&
                    _currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                {
                    string strLog = null;
                    // Only the two direct switches produce a log text. Changes to or from
                    // STREAM_BOTH or STREAM_NONE leave strLog null and write nothing.
                    if (CMSSDK.STREAM_TYPE.STREAM_MAIN == __chSetStreamType &&
                        CMSSDK.STREAM_TYPE.STREAM_SUB == value)
                    {
                        strLog = "Main -> Sub";
                    }
                    if (CMSSDK.STREAM_TYPE.STREAM_SUB == __chSetStreamType &&
                             CMSSDK.STREAM_TYPE.STREAM_MAIN == value)
                    {
                        strLog = "Sub -> Main";
                    }
                    if (null != strLog)
                    {
                        // The event name joins the site and channel names with an underscore. For
                        // example, site "Lobby" and channel "Door" give "Lobby_Door".
                        ChannelInfo channelInfo = _siteInfo.ChannelList[_channelIdx];
                        string sEventName = string.Format("{0}_{1}", _siteInfo.SiteName, channelInfo.ChannelName);
                        string sCameraType = channelInfo.CamType.ToString();
                        string sIP = _siteInfo.sIP;

                        if (_currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                        {
                            string sViewGroup = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.ViewName;
                            // The operator log has no view group column; the switch is logged per camera.
                            VMSLog.Instance.AddOperatorLogItem(ChromeTab.eTabName.LiveView, sEventName, sCameraType, strLog, false, sIP);
                        }
                    }
                }
                __chSetStreamType = value;
            }
        }

        /// <summary>
        /// True while the digital zoom is above 1x or a dewarp view other than VIEW_MODE_NORMAL is
        /// selected.
        /// </summary>
        public bool IsZoomingOrDewarping
        {
            get { return _isZooming || _isDewarping; }
        }

        /// <summary>
        /// Stored in the Tag of each motion window's inner Rectangle. The numeric order matters:
        /// YES_Activated is 0, NO_Activated 1, YES_NonActivated 2 and NO_NonActivated 3, and
        /// SetMotionWindowsVisible and DeleteSelectedMotionWindow compare the Tag with 0 and 2.
        /// </summary>
        public enum MotionWindowStatus
        {
            YES_Activated,
            NO_Activated,
            YES_NonActivated,
            NO_NonActivated
        }

        public double GetBigSize()
        {
            return _bigImageSize;
        }

        public double GetSmallSize()
        {
            return _smallImageSize;
        }

        /// <summary>
        /// Site name and device type for local playback, both set together by SetLocalPbInfo.
        /// </summary>
        public string LocalSiteName { get; set; }
        public string LocalDeviceType { get; set; }

        private bool __isChanging;
        /// <summary>
        /// Set by ChangeStreamType before a user-requested stream switch. The next SetDecoder(bool)
        /// call reads it to show MAIN_STREAM or SUB_STREAM at once instead of NO_VIDEO, then clears
        /// it.
        /// </summary>
        internal bool _isChanging
        {
            get { return __isChanging; }
            set { __isChanging = value; }
        }

        /// <summary>
        /// _renderSize holds the tile size given to SetRenderTargetSize. _zoomedRenderSize is that
        /// size multiplied by the zoom factor in DoZoom, for example 640x480 at 3x gives 1920x1440,
        /// and it is the size passed to SetDecoderRenderCallback. Both start at 640x480.
        /// </summary>
        private CMSSDK.SIZE _zoomedRenderSize;
        private CMSSDK.SIZE _renderSize;
        /// <summary>
        /// Number of consecutive zero-frame-rate passes in OnSetFrameRate that a dual-stream
        /// channel may have before it shows NO_VIDEO. Those passes run at most once per second of
        /// rendering time, so this is about 30 seconds.
        /// </summary>
        private readonly int _noVideoThreshold = 30;
        /// <summary>
        /// Icon edge lengths in device-independent units. SetSuitableImage uses the big size only
        /// when _isEnoughSpace holds, meaning the render grid is over 180 units in both directions.
        /// </summary>
        private readonly double _bigImageSize = 36;
        private readonly double _smallImageSize = 18;

        /// <summary>
        /// Native Direct3D9 surface currently used as the D3DImage back buffer; IntPtr.Zero means
        /// none. OnRendererNotified replaces it, the front-buffer handler re-checks it with
        /// IsWorkingRenderTarget, and SetContent zeroes it for the stopped, no-video and
        /// playback-busy states.
        /// </summary>
        private IntPtr _pD3d9RenderTarget = IntPtr.Zero;
        private IntPtr pRenderTargetTmp = IntPtr.Zero;

        /// <summary>
        /// Main and sub frames per second from the last stream-server query, converted to int. Zero
        /// in either one is treated as missing video by OnSetFrameRate.
        /// </summary>
        private int _frameRate = 0;
        private int _subframerate = 0;

        public int frameRate { get { return _frameRate; } }
        public int SubFrameRate { get { return _subframerate; } }

        public Size RenderTargetSize
        {
            get { return new Size(_renderSize.cx, _renderSize.cy); }
        }

        /// <summary>
        /// Counts zero-frame-rate passes toward _noVideoThreshold. It is reset by any status change
        /// other than NO_VIDEO and by each frame presented in OnRendererNotified or
        /// RefreshRenderTarget.
        /// </summary>
        private int _noVideoCount = 0;
        /// <summary>
        /// Set after motion windows are laid out on a resize. For a single-stream channel it lets
        /// the next zero-frame-rate pass clear the flag instead of switching to NO_VIDEO.
        /// </summary>
        private bool _videoIsPlayingAtFirstTime = false;

        /// <summary>
        /// Split mode in use before a motion pop-up forced split_1. EventPopUp restores this mode
        /// when the pop-up ends.
        /// </summary>
        private eSpiltMode PrePopUpSplit;
        private Nullable<int> CurrentPopUpViewIdx = null;
        /// <summary>
        /// Motion windows as grid rectangles on a MotionW by MotionH cell grid, one entry per
        /// ContentControl on MotionWindowCanvas at the same index. FitImage and the delete handlers
        /// rely on that alignment. Entries are stored in the displayed orientation and remapped by
        /// mFitDisplayImage_Rotate.
        /// </summary>
        private List<System.Drawing.Rectangle> mwGridNumber = new List<System.Drawing.Rectangle>();

        private DisplayContentStatus __status = DisplayContentStatus.STOP_STREAM;

        /// <summary>
        /// NO_VIDEO is turned into PB_PLAYING on a live tile whose site reports IsPbPlaying. Any
        /// value other than NO_VIDEO resets _noVideoCount. SetUI runs on a real change, and also
        /// for every STOP_STREAM assignment, so stopping repaints even when the tile is already
        /// stopped.
        /// </summary>
        private DisplayContentStatus _status
        {
            get { return __status; }
            set
            {
                DisplayContentStatus _prevStatus = __status;
                if (DisplayContentStatus.NO_VIDEO == value)
                {
                    if (_siteInfo != null && _siteInfo.IsPbPlaying &&
                        this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                    {
                        __status = DisplayContentStatus.PB_PLAYING;
                    }
                    else
                    {
                        __status = value;
                    }
                }
                else
                {
                    _noVideoCount = 0;
                    __status = value;
                }
                if (_prevStatus != __status ||
                    DisplayContentStatus.STOP_STREAM == __status
                    )
                {
                    SetUI(this.__status);
                }
            }
        }
        public DisplayContentStatus GetStatus()
        {
            return __status;
        }

        /// <summary>
        /// More than 180 by 180 units of render area selects the big icons. For example, a 200x150
        /// grid fails on height and gets the small ones.
        /// </summary>
        private bool _isEnoughSpace
        {
            get { return renderGrid.ActualWidth > 180 && renderGrid.ActualHeight > 180; }
        }

        public bool IsEnoughSplace()
        {
            return _isEnoughSpace;
        }

        public System.Windows.UIElement DraggedDisplayContent
        {
            get { return contentGrid; }
        }

        /// <summary>
        /// Zoom is read from the current ScaleX value. While a scale animation is running this is
        /// the animated value, not the final one.
        /// </summary>
        bool _isZooming
        {
            get { return _scaleTransform.ScaleX > 1.0; }
        }

        #endregion

        #region Member Variable - Rotation

        public bool IsPlayAudio { get; set; }
        /// <summary>
        /// Mirrors renderImage.Stretch: true for Fill, false for Uniform. renderImage_SizeChanged
        /// reapplies it, which overrides the Uniform that SetControl sets on STOP_STREAM.
        /// </summary>
        public bool bIsStretched = true;
        /// <summary>
        /// The scale transform comes first and the translation second in the render image's
        /// RenderTransform. Because scaling happens before translating, DoZoom and DoPan treat the
        /// pan offset as being in zoomed pixels.
        /// </summary>
        private TransformGroup _transformGroup;
        private ScaleTransform _scaleTransform;
        private TranslateTransform _translateTransform;
        /// <summary>
        /// Used as renderBorder's LayoutTransform, so at 90 and 270 degrees layout swaps the width
        /// and height. The same instance is put in each motion window's LayoutTransform. The rotate
        /// button steps it by 90 degrees and wraps back to 0.
        /// </summary>
        RotateTransform _rotateTransform;
        bool _isMouseDown;
        /// <summary>
        /// _panStartPoint is where a press started, _startOffset is the translate offset at that
        /// moment, and _currentPanPoint is the last clamped offset applied by DoPan.
        /// </summary>
        Point _panStartPoint;
        Point _startOffset;
        Point _currentPanPoint;

        public RotateTransform GetThisRotateTransform()
        {
            return _rotateTransform;
        }

        #endregion

        #region Member Variable - Dewarp

        /// <summary>
        /// Reference directions for the dewarp arrow, chosen by rotation angle in the mouse-move
        /// handlers: 0 degrees uses upVector, 90 rightVector, 180 downVector and 270 leftVector.
        /// Vector.AngleBetween measures the drag offset against the chosen vector.
        /// </summary>
        private static Vector upVector = new Vector(0.0, 1.0);
        private static Vector rightVector = new Vector(1.0, 0.0);
        private static Vector downVector = new Vector(0.0, -1.0);
        private static Vector leftVector = new Vector(-1.0, 0.0);
        /// <summary>
        /// Fisheye dewarp mode read from the native library through GetDewarpMode or
        /// GetDewarpModeLocal. It decides which view-mode menu items SetDewarpImage shows.
        /// _viewMode is the selected view, and any value other than VIEW_MODE_NORMAL sends wheel
        /// and drag input to the native dewarp calls instead of digital zoom.
        /// </summary>
        private CMSSDK.DEWARP_MODE _dewarpMode;
        private CMSSDK.VIEW_MODE _viewMode;
        /// <summary>
        /// Native pointer taken from GetChannelInfoPointer in Play for live tiles. GetChannelInfo
        /// copies a stChannelInfo struct out of it and returns early while it is zero.
        /// </summary>
        private IntPtr m_ChannelInfoPointer = IntPtr.Zero;
        /// <summary>
        /// Arrow adorner on the display grid during a PTZ or quad dewarp drag. It is created lazily
        /// on the first move and detached on mouse up.
        /// </summary>
        private DewarpMoveAdorner _dewarpMoveAdorner;
        private bool _isMouseDrag;
        private bool _isDewarping { get { return _viewMode != CMSSDK.VIEW_MODE.VIEW_MODE_NORMAL; } }
        public CMSSDK.DEWARP_MODE DewarpMode { get { return _dewarpMode; } }
        public CMSSDK.VIEW_MODE ViewMode { get { return _viewMode; } }
        public bool IsDewarping { get { return _isDewarping; } }
        /// <summary>
        /// True while a SetDewarpPosition call is running. A non-clean call that arrives in the
        /// meantime returns early, so timer ticks do not pile up behind a slow native call.
        /// </summary>
        private bool _isDewarpPositionSetting;
        private readonly object _dewarpPositionSettingLock = new object();
        /// <summary>
        /// _currentOffset is the drag vector from _panStartPoint. The UI thread writes it and timer
        /// ticks read it, both under _currentOffsetLock. _previousOffset is the last vector sent
        /// and is written under _previousOffsetLock.
        /// </summary>
        private Vector _currentOffset = new Vector(0.0, 0.0);
        private Vector _previousOffset = new Vector(0.0, 0.0);
        private readonly object _previousOffsetLock = new object();
        private readonly object _currentOffsetLock = new object();
        /// <summary>
        /// Thread-pool timer created on the first qualifying drag move. It calls
        /// OnSetDewarpPosition every 33 ms until mouse up disposes it.
        /// </summary>
        private Timer _setDewarpPositionTimer;
        /// <summary>
        /// The callback is static, so the tile reaches it as the timer's state object.
        /// </summary>
        private TimerCallback _setDewarpPositionCallback = new TimerCallback(OnSetDewarpPosition);

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Sets unbound defaults (UID and channel -1, STREAM_NONE, a 640x480 render size) before
        /// InitializeComponent. It then creates the callback delegate, assigns STOP_STREAM to paint
        /// the idle UI, builds the scale-then-translate and rotate transforms, and subscribes the
        /// handlers. Both Rendering handlers return at once until SetUpdateAnimationUI(true) sets
        /// isRendering.
        /// </summary>
        public DisplayContent(DisplayGrid dg = null)
        {
            this.nViewOrder = 0;
            this._displayGrid = dg;

            this._siteInfo = null;
            this._siteUid = -1;
            this._channelIdx = -1;
            // Nothing is logged here, because IsChInfoValid is false while no site is bound.
            this._chSetStreamType = CMSSDK.STREAM_TYPE.STREAM_NONE;

            this._zoomedRenderSize = new CMSSDK.SIZE(640, 480);
            this._renderSize = new CMSSDK.SIZE(640, 480);
            this._pD3d9RenderTarget = IntPtr.Zero;
            this._frameRate = 0;
            this._noVideoCount = 0;

            this._isMouseDown = false;
            this._currentPanPoint = new Point(0, 0);
            this._localChInfo = new CMSSDK.stLocalChInfo();
            InitializeComponent();

            this.renderNotifyCallback = new CMSSDK.RENDERERNOTIFY_CALLBACK(OnRendererNotified);

            // _status already holds STOP_STREAM, but the setter runs SetUI for STOP_STREAM anyway.
            // This paints the default image and hides the controls.
            this._status = DisplayContentStatus.STOP_STREAM;

            this.d3dImage.IsFrontBufferAvailableChanged += d3dImage_IsFrontBufferAvailableChanged;
            this.renderGrid.SizeChanged += renderGrid_SizeChanged;
            this.timeText.SizeChanged += timeText_SizeChanged;

            this._scaleTransform = new ScaleTransform();
            this._translateTransform = new TranslateTransform();
            this._transformGroup = new TransformGroup();
            this._transformGroup.Children.Add(this._scaleTransform);
            this._transformGroup.Children.Add(this._translateTransform);
            this.renderImage.RenderTransform = this._transformGroup;

            this._rotateTransform = new RotateTransform();
            this._rotateTransform.CenterX = 0.0;
            this._rotateTransform.CenterY = 0.0;
            this._rotateTransform.Angle = 0.0;
            this.renderBorder.LayoutTransform = this._rotateTransform;

            // Both handlers run on every WPF frame. Each returns immediately unless isRendering is
            // true.
            CompositionTarget.Rendering += RenderingEvent;
            CompositionTarget.Rendering += GetChannelInfo_Render;
            this._rotateTransform.Changed += _rotateTransform_Changed;
        }

        ~DisplayContent()
        {
            Stop();
        }

        #endregion

        #region Control Event Handler

        /// <summary>
        /// Motion grid size in cells, MotionW columns by MotionH rows. The cell size in pixels is
        /// the render image size divided by these counts; for example, a 780x580 image gives 20x20
        /// cells.
        /// </summary>
        public int MotionW = 39;
        public int MotionH = 29;
        /// <summary>
        /// Polled once per second by GetChannelInfo_Render for live tiles. It reads per-stream
        /// frame and bit rates from the stream server and refreshes channel info. It counts toward
        /// NO_VIDEO while frames are missing, and it writes the statistics text when this tile's
        /// site is the selected camera's site.
        /// </summary>
        public void OnSetFrameRate(object sender, EventArgs e)
        {
            if (_siteInfo == null)
            {
                return;
            }

            // For DVR, NVR and VSS sites the channel index must fall inside sSelectedListNVR,
            // because it is mapped through that list below. For example, with three selected
            // channels, index 3 returns here.
            if (_channelIdx < 0 || (
                _siteInfo.sSelectedListNVR.Count <= _channelIdx && (
                _siteInfo.eType == CMSSDK.DeviceType.DVR ||
                _siteInfo.eType == CMSSDK.DeviceType.NVR ||
                _siteInfo.eType == CMSSDK.DeviceType.VSS)))
            {
                return;
            }
            bool bRes = false;

            try
            {

                // Recorder-type sites query by the mapped entry of sSelectedListNVR; other site
                // types pass the channel index directly.
                if (_siteInfo.eType == CMSSDK.DeviceType.NVR ||
               _siteInfo.eType == CMSSDK.DeviceType.DVR ||
               _siteInfo.eType == CMSSDK.DeviceType.VSS)
                {
                    bRes = GetChannelInfoLiveStreamServer(_siteUid, _siteInfo.sSelectedListNVR[_channelIdx], ref this.ChannelInfoServer);
                }
                else
                {
                    bRes = GetChannelInfoLiveStreamServer(_siteUid, _channelIdx, ref this.ChannelInfoServer);
                }
            }
            catch (System.Exception)
            {
                Console.WriteLine("GetChannelInfoLiveStreamServer Exception!");
            }

            // A failed or throwing query leaves bRes false, so the frame-rate fields keep their
            // previous values and no state changes.
            if (!bRes) return;
            _frameRate = (int)this.ChannelInfoServer.avgVpps[0];
            _subframerate = (int)this.ChannelInfoServer.avgVpps[1];

            if (IsChInfoValid)
            {
                this.GetChannelInfo();

                // A zero frame rate on either stream counts as no video. A dual-stream channel
                // switches to NO_VIDEO only after the counter has climbed from 0 to 30, on the
                // 31st consecutive pass. A single-stream live tile that is not set to main
                // switches at once, unless _videoIsPlayingAtFirstTime grants one pass of grace.
                if (this.frameRate == 0 || this.SubFrameRate == 0)
                {
                    this.GetChannelInfo();

                    if (IsChannelSupportDual(_siteUid, _channelIdx))
                    {
                        if (_noVideoThreshold > _noVideoCount)
                        {
                            _noVideoCount++;
                        }
                        else 
                        if (DisplayContentStatus.NO_VIDEO != _status )
                        {
                                _status = DisplayContentStatus.NO_VIDEO;
                        }
                    }
                    else
                    {
                        if (_currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE && 
                            _chSetStreamType != CMSSDK.STREAM_TYPE.STREAM_MAIN)
                        {
                            if (DisplayContentStatus.NO_VIDEO != _status)
                            {
                                if (!_videoIsPlayingAtFirstTime)
                                    _status = DisplayContentStatus.NO_VIDEO;
                                else
                                    _videoIsPlayingAtFirstTime = false;
                            }
                        }
                    }
                }
                else
                {
                    // Frames on both streams reset the count, so the threshold needs consecutive
                    // zero passes.
                    _noVideoCount = 0;
                }
            }

            // The statistics text is shared per site: any tile whose site is the selected camera's
            // site writes it. Bit rates are divided by 1024 and shown with two decimals; for
            // example, 4096 is shown as "4.00 Mbps".
            if (VMS.TabItems.LiveView.ViewConfig.Instance.SelectedCamera != null &&
                _siteInfo == VMS.TabItems.LiveView.ViewConfig.Instance.SelectedCamera.GetCamSiteInfo())
            {
                this.SubframeRateText.Text = string.Format("{0}", (int)this.ChannelInfoServer.avgVpps[1]);
                this.frameRateText.Text = string.Format("{0}", (int)this.ChannelInfoServer.avgVpps[0]);
                this.BitRateText.Text = string.Format("{0:F2} Mbps", ((float)this.ChannelInfoServer.avgVbitrate[0] / 1024));
                this.SubBitRateText.Text = string.Format("{0:F2} Mbps", ((float)this.ChannelInfoServer.avgVbitrate[1] / 1024));
            }
        }

        /// <summary>
        /// Runs when the D3DImage front buffer is lost or comes back. When it comes back, the
        /// current surface is attached again and fully invalidated if the native library still
        /// reports it as working. Otherwise the pointer is forgotten, so the next
        /// OnRendererNotified call attaches whatever surface it brings.
        /// </summary>
        void d3dImage_IsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // requires a full presentation cycle to be ready
            if (!this.d3dImage.IsFrontBufferAvailable)
                return;

            // SetBackBuffer and AddDirtyRect must be called between Lock and Unlock.
            this.d3dImage.Lock();
            bool isCurrentTargetValid = false;
            try
            {
                isCurrentTargetValid = IsWorkingRenderTarget(this._pD3d9RenderTarget);
            }
            catch (System.Exception)
            {
                Console.WriteLine("IsWorkingRenderTarget Exception!");
            }

            if (isCurrentTargetValid)
            {
                this.d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, this._pD3d9RenderTarget);

                this.d3dImage.AddDirtyRect(new Int32Rect(0, 0, this.d3dImage.PixelWidth, this.d3dImage.PixelHeight));
            }
            else
            {
                this._pD3d9RenderTarget = IntPtr.Zero;
            }

            this.d3dImage.Unlock();
        }

        /// <summary>
        /// One handler serves all overlay buttons and dispatches on the button that raised the
        /// event. The rotate button steps 0, 90, 180, 270 and back to 0, and each angle change
        /// fires _rotateTransform_Changed.
        /// </summary>
        private void controlButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = e.Source as Button;

            if (null == button)
            {
                return;
            }

            if (button == this.streamType)
            {
                ChangeStreamType();
            }
            else if (button == this.stretchType)
            {
                ChangeStretchType();
            }
            else if (button == this.snapshot)
            {
                OpenSnapshotDialog();
            }
            else if (button == this.audio)
            {
                ChangeAudioStatus();
            }
            else if (button == this.rotate) 
            {
                this._rotateTransform.Angle += 90;
                // Wrapping at 360 keeps the angle within the 0, 90, 180 and 270 cases that the
                // rotation switches handle.
                if (360 == this._rotateTransform.Angle)
                {
                    this._rotateTransform.Angle = 0;
                }
            }
        }

        /// <summary>
        /// Removes this slot's camera from the shown live view, but only if that camera entry still
        /// points to this tile. It then paints the stopped UI by calling SetUI directly rather than
        /// assigning _status, so _status keeps its previous value.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            VMS.TabItems.LiveView.View view;  

            view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;  

            if (null != view)
            {
                VMS.TabItems.LiveView.CameraData camData = view.CameraList.FirstOrDefault(c => c.nViewIdx == this.nViewOrder);  

                if (camData != null)
                {
                    if (this == camData.GetDisplayContent())
                    {
                        VMS.TabItems.LiveView.ViewConfig.Instance.RemoveCamera(camData, view);
                    }
                }

                SetUI(DisplayContentStatus.STOP_STREAM);
            }
        }

        /// <summary>
        /// Hover decides whether the overlay controls and the close button show. SetControl reads
        /// IsMouseOver itself, so entering and leaving make the same call.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.SetControl(_status);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.SetControl(_status);
        }

        /// <summary>
        /// Icon size depends on _isEnoughSpace, so a resize reloads the control and event images at
        /// the new size before the full SetUI refresh.
        /// </summary>
        void renderGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SetSuitableControlImage(this._status);
            this.SetTitleText(this._status);
            this.SetEventImage(this._status);
            this.SetUI(_status);
        }

        /// <summary>
        /// A change in the time text width decides again whether the text fits its column.
        /// </summary>
        void timeText_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetTitleText(this._status);
        }

        /// <summary>
        /// While dewarping, each wheel notch changes the native dewarp zoom by plus or minus 0.1 in
        /// the quadrant under the cursor. Otherwise, outside edit mode and only while a main or sub
        /// stream is shown, it steps digital zoom by one whole factor around the cursor.
        /// </summary>
        private void renderBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this._isDewarping)
            {
                double amount = e.Delta > 0 ? 0.1 : -0.1;
                int quadrant = GetQuadrantOnRenderImage(e.GetPosition(this.renderImage));

                try
                {
                    // Subtracting one from the stream enum gives the native stream argument. Every
                    // native call below that takes a stream type from _chSetStreamType uses the
                    // same conversion.
                    SetDewarpZoom(this._siteUid, this._channelIdx, (int)this._chSetStreamType - 1, (int)_currentType, quadrant, amount);
                }
                catch (System.Exception)
                {
                    Console.WriteLine("SetDewarpZoom Exception");
                }
            }
            else if (_displayGrid.editBtn.IsChecked != true &&
                (this._status == DisplayContentStatus.MAIN_STREAM || this._status == DisplayContentStatus.SUB_STREAM))
            {
                // 줌
                double amount = e.Delta > 0 ? 1 : -1;
                Point mousePosition = e.GetPosition(this.renderBorder);
                // The image is centred in the border, so half the size difference turns a border
                // position into an image position. For example, a border 800 wide around an image
                // 600 wide shifts X by 100.
                mousePosition.X -= Math.Abs(this.renderImage.ActualWidth - this.renderBorder.ActualWidth) / 2;
                mousePosition.Y -= Math.Abs(this.renderImage.ActualHeight - this.renderBorder.ActualHeight) / 2;
                DoZoom(amount, mousePosition);
            }
        }
        /// <summary>
        /// Starts a pan when zoomed, recording the translate offset, or starts a dewarp drag when
        /// dewarping outside 180 view, queueing a clean position reset on a worker task. Mouse
        /// capture keeps the move and up events coming when the pointer leaves the border.
        /// </summary>
        private void renderBorder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this._isZooming)
            {
                this._startOffset = new Point(this._translateTransform.X, this._translateTransform.Y);
                this._isMouseDown = true;
                this._panStartPoint = e.GetPosition(this.renderBorder);
                this.renderBorder.CaptureMouse();
            }
            else if (this._isDewarping && this._viewMode != CMSSDK.VIEW_MODE.VIEW_MODE_180)
            {
                this._isMouseDown = true;
                this._panStartPoint = e.GetPosition(this.renderImage);
                // The native dewarp call runs on a worker task. SetDewarpPosition returns to the
                // UI thread only to read layout sizes.
                Task.Factory.StartNew(() =>
                {
                    this.SetDewarpPosition(isMoving: false, isClean: true);
                });
                this.renderBorder.CaptureMouse();
            }
        }
        /// <summary>
        /// Ends a press. After a drag it stops the periodic timer, queues a clean reset and removes
        /// the arrow. A press without a drag while dewarping sends the press point once, as a
        /// non-moving position. The cursor and mouse capture are restored in both cases.
        /// </summary>
        private void renderBorder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._isMouseDown)
            {
                this._isMouseDown = false;
                if (this._isMouseDrag)
                {
                    this._isMouseDrag = false;
                    // Disposing the timer stops further ticks. The reset that follows passes
                    // isClean, which skips the in-progress guard in SetDewarpPosition, so that
                    // guard cannot drop it.
                    if (this._setDewarpPositionTimer != null)
                    {
                        this._setDewarpPositionTimer.Dispose();
                        this._setDewarpPositionTimer = null;
                    }
                    Task.Factory.StartNew(() =>
                    {
                        this.SetDewarpPosition(isMoving: false, isClean: true);
                    });
                    RemoveDewarpMoveAdorner();
                }
                else if (_isDewarping)
                {
                    Task.Factory.StartNew(() =>
                    {
                        this.SetDewarpPosition(isMoving: false, isClean: false);
                    });
                }
                this.Cursor = Cursors.Arrow;
                this.renderBorder.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// Acts only after the pointer has moved far enough from the press point with the button
        /// held. A dewarp drag updates _currentOffset: in 360 view with a backend dewarp mode the
        /// position is sent on each move, while PTZ and quad views show a direction arrow and leave
        /// the sending to the timer. A drag without dewarping pans the zoomed image.
        /// </summary>
        private void renderBorder_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Dewarp positions are measured on the render image and pan positions on the border,
            // matching where the press point was taken.
            Point position = this._isDewarping ? e.GetPosition(this.renderImage) : e.GetPosition(this.renderBorder);

            if (this._isMouseDown && e.LeftButton == MouseButtonState.Pressed &&
                VMS.ChromeTab.DragDropUtilities.IsMovementBigEnough(this._panStartPoint, position))
            {
                this._isMouseDrag = true;
                if (this._isDewarping)
                {
                    lock (this._currentOffsetLock)
                    {
                        this._currentOffset = Point.Subtract(position, this._panStartPoint);
                    }
                    if (CMSSDK.VIEW_MODE.VIEW_MODE_360 == this._viewMode)
                    {
                        if (CMSSDK.DEWARP_MODE.DEWARP_MODE_BACKEND_CEILING == this._dewarpMode ||
                            CMSSDK.DEWARP_MODE.DEWARP_MODE_BACKEND_WALL == this._dewarpMode)
                        {
                            // At 90 and 270 degrees the image is turned sideways, so horizontal
                            // panorama movement appears vertical and the cursor switches to
                            // north-south.
                            if (90 == this._rotateTransform.Angle ||
                                270 == this._rotateTransform.Angle)
                            {
                                this.Cursor = Cursors.ScrollNS;
                            }
                            else
                            {
                                this.Cursor = Cursors.ScrollWE;
                            }
                            this.SetDewarpPosition(isMoving: true, isClean: false);
                        }
                    }
                    else
                    {
                        int quadrant = GetQuadrantOnRenderImage(this._panStartPoint);
                        // Drag steering applies to ceiling PTZ (whose quadrant is always 0 because
                        // it has no quadrants), to the lower two quadrants, 2 and 3, of wall PTZ,
                        // and to any quadrant of quad view.
                        if ((CMSSDK.VIEW_MODE.VIEW_MODE_CEILING_PTZ == this._viewMode && 0 == quadrant) ||
                             (CMSSDK.VIEW_MODE.VIEW_MODE_WALL_PTZ == this._viewMode && 1 < quadrant) ||
                             CMSSDK.VIEW_MODE.VIEW_MODE_QUAD == this._viewMode)
                        {
                            Vector relativeMoveVector = upVector;
                            if (90 == this._rotateTransform.Angle)
                            {
                                relativeMoveVector = rightVector;
                            }
                            else if (180 == this._rotateTransform.Angle)
                            {
                                relativeMoveVector = downVector;
                            }
                            else if (270 == this._rotateTransform.Angle)
                            {
                                relativeMoveVector = leftVector;
                            }
                            // The arrow's angle is the signed angle in degrees from the reference
                            // vector for the current rotation to the drag offset.
                            ShowDewarpMoveAdorner(_displayGrid, e.GetPosition(this._displayGrid), Vector.AngleBetween(relativeMoveVector, this._currentOffset));
                            if (null == this._setDewarpPositionTimer)
                            {
                                // Created once per drag. The timer fires immediately and then
                                // every 33 ms, and each tick sends the latest offset.
                                this._setDewarpPositionTimer = new Timer(_setDewarpPositionCallback, this, 0, 33);
                            }
                        }
                    }
                }
                else
                {
                    this.Cursor = Cursors.ScrollAll;
                    // The requested offset is the start offset plus the pointer travel, and DoPan
                    // clamps it. For example, start offset (-100, -50) and a move of (30, -20)
                    // request (-70, -70).
                    DoPan(this._scaleTransform.ScaleX, new Point(
                        position.X - this._panStartPoint.X + this._startOffset.X,
                        position.Y - this._panStartPoint.Y + this._startOffset.Y)
                    );
                }
            }
        }

        /// <summary>
        /// A zero size means the image was laid out empty. Motion windows are then cleared on the
        /// other tiles and on this one, and the event icons are hidden. Afterwards stretch is
        /// reapplied, motion windows are rebuilt from the device config when there are none and
        /// motion setup is open in normal view, the pan offset is rescaled to the new size, and
        /// existing windows are fitted again.
        /// </summary>
        private void renderImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height == 0 && e.NewSize.Width == 0) 
            {
                DisplayContent DC = null;

                if (VMS.TabItems.LiveView.ViewConfig.Instance.SelectedCamera != null)
                {
                    DC = VMS.TabItems.LiveView.ViewConfig.Instance.SelectedCamera.GetDisplayContent();
                }

                ReadOnlyCollection<UIElement> Children = VMS.TabItems.LiveView.ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();

                foreach (DisplayContent dc in Children)
                {
                    if (dc == null) continue;
                    // With no selected camera every tile is cleared; otherwise the selected
                    // camera's tile keeps its windows. This tile is cleared regardless just below.
                    if (dc != DC || DC == null) 
                    {
                       dc.MotionWindowCanvas.Children.Clear();
                       dc.mwGridNumber.Clear();
                    }
                }

                this.MotionWindowCanvas.Children.Clear();
                this.mwGridNumber.Clear();

                recordingImage.Visibility = Visibility.Collapsed;
                motionImage.Visibility = Visibility.Collapsed;
                alarmImage.Visibility = Visibility.Collapsed;
            }

            if (bIsStretched)
                this.renderImage.Stretch = Stretch.Fill;
            else
                this.renderImage.Stretch = Stretch.Uniform;

            if (MotionWindowCanvas.Children.Count == 0)
            {
                if (e.NewSize.Width != 0 && e.NewSize.Height != 0)
                {
                    if (VMS.TabItems.LiveView.ViewConfig.Instance.SelectedCamera != null &&
                        VMS.TabItems.LiveView.DeviceContent.Instance.MotionSetupExp.IsExpanded &&
                        _viewMode == CMSSDK.VIEW_MODE.VIEW_MODE_NORMAL)
                    {
                        VMS.TabItems.LiveView.DeviceContent.Instance.SetMotionWindows(
                            VMS.TabItems.LiveView.ViewConfig.Instance.SelectedCamera.GetDisplayContent(),
                            VMS.TabItems.LiveView.DeviceContent.Instance.DeviceConfig
                            );

                        _videoIsPlayingAtFirstTime = true;
                    }
                }
            }

            // Pan offsets scale with the image so the same content stays in view. For example,
            // offset X -200 with the width going from 400 to 800 becomes -400, while a zero
            // previous size keeps the old offset. DoPan then clamps the result without animating.
            DoPan(this._scaleTransform.ScaleX, new Point(
                e.PreviousSize.Width != 0 ? this._currentPanPoint.X * e.NewSize.Width / e.PreviousSize.Width : this._currentPanPoint.X,
                e.PreviousSize.Height != 0 ? this._currentPanPoint.Y * e.NewSize.Height / e.PreviousSize.Height : this._currentPanPoint.Y), false
            );

            if (VMS.TabItems.LiveView.DeviceContent.Instance.MotionSetupExp.IsExpanded)
            {
                if (e.PreviousSize.Height != 0 && e.PreviousSize.Width != 0)
                {
                    if (e.NewSize.Height != 0 && e.NewSize.Width != 0)
                    {
                        // A pending rotation or apply remaps mwGridNumber once, and the action is
                        // then reset to Non so the next resize does not remap again.
                        if (msAction == MotionAction.Rotated ||
                            msAction == MotionAction.ApplyClicked)
                        {
                            mFitDisplayImage_Rotate();
                            this.msAction = MotionAction.Non;
                        }
                        if (mwGridNumber != null)
                        {
                            mFitDisplayImage_SizeChanged(this.renderImage, e.NewSize, e.PreviousSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the clicked view-mode item and parses its Tag, which names a VIEW_MODE value,
        /// into _viewMode. Entering a dewarp view resets digital zoom to 1x. The renderer is then
        /// registered again for live tiles, or local dewarping is started or stopped for local
        /// playback, before the view mode is sent to the library. With motion setup open in single
        /// split, windows are rebuilt for normal view and cleared for dewarp views.
        /// </summary>
        private void dewarpButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in this.dewarpButton.Items)
            {
                if (item == e.Source)
                {
                    item.IsChecked = true;
                    this._viewMode = (CMSSDK.VIEW_MODE)Enum.Parse(typeof(CMSSDK.VIEW_MODE), (string)item.Tag);
                }
                else
                {
                    item.IsChecked = false;
                }
            }
            if (this._isDewarping)
            {
                this.DoZoom(1.0, new Point(0, 0), false, false);
            }
            if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
            {
                // When dewarping, the zoom reset above has already set the zoomed size back to the
                // plain render size, and this registration uses that size.
                SetDecoderRenderCallback(_siteUid, _channelIdx, (int)this._chSetStreamType - 1, this._zoomedRenderSize, (int)_currentType, this.renderNotifyCallback);
            }
            else if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB)
            {
                if (CMSSDK.VIEW_MODE.VIEW_MODE_NORMAL == this._viewMode)
                {
                    StopDewarpLocal(this._siteUid);
                }
                else
                {
                    // StartDewarpLocal is told whether the main stream is the chosen one.
                    StartDewarpLocal(_siteUid, this._chSetStreamType == CMSSDK.STREAM_TYPE.STREAM_MAIN ? true : false);
                    SetLocalDewarpRenderCallback(_siteUid, _channelIdx, (int)this._chSetStreamType - 1, this._zoomedRenderSize, (int)_currentType, this.renderNotifyCallback);
                }
            }
            try
            {
                SetViewMode(_siteUid, _channelIdx, (int)this._chSetStreamType - 1, (int)_currentType, (int)this._viewMode);
                if (VMS.TabItems.LiveView.DeviceContent.Instance.MotionSetupExp.IsExpanded)
                {
                    if (_displayGrid.splitToolbar.CurrentSplit == eSpiltMode.split_1)
                    {
                        if (_viewMode == CMSSDK.VIEW_MODE.VIEW_MODE_NORMAL)
                        {
                            VMS.TabItems.LiveView.DeviceContent.Instance.SetMotionWindows(this, VMS.TabItems.LiveView.DeviceContent.Instance.DeviceConfig);
                        }
                        else
                        {
                            this.MotionWindowCanvas.Children.Clear();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                Console.WriteLine("SetViewMode Exception!");
            }
        }

        #endregion

        #region Method - Control

        /// <summary>
        /// Stops the tile and clears its binding, then blanks the title and resets dewarp to none.
        /// </summary>
        public void Reset()
        {
            this.Stop(true);
            this.SetDisconnectedUI();
        }

        /// <summary>
        /// Lets the owning grid mark this tile as selected; does nothing without a grid.
        /// </summary>
        public void SetDisplayContentSelection()
        {
            if (null != this._displayGrid)
            {
                this._displayGrid.SetDisplayContentSelection(this);
            }
        }

        public void SetFrameRateTimer(bool bstart)
        {
        }

        /// <summary>
        /// Fills the title bar for a connected channel and moves a stopped tile to NO_VIDEO, so the
        /// no-video placeholder shows until frames arrive. Off the main thread the same work is
        /// queued through BeginInvoke at Send priority, so it runs later but ahead of normal
        /// dispatcher work.
        /// </summary>
        public void SetConnectedUI(string siteName, string channelName)
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != MainWindow.MainThreadID)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.siteNameText.Text = siteName;
                    if (_currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                    {
                        // A channel index beyond the site's channel list blanks the channel label
                        // instead of indexing out of range.
                        if (_siteInfo != null && ChannelIdx < _siteInfo.ChannelList.Count)
                        {
                            // Live titles show a one-based channel number taken from the
                            // stream-server index; for example, IndStreamServer 0 shows "CH1". The
                            // channelName argument is used only for playback tiles.
                            this.channelNameText.Text = "CH" + (_siteInfo.ChannelList[ChannelIdx].IndStreamServer + 1).ToString();
                            this.cameraTitleMiddleText.Text = "-";
                        }
                        else
                        {
                            this.channelNameText.Text = "";
                            this.cameraTitleMiddleText.Text = "";
                        }
                    }
                    else
                    {
                        this.channelNameText.Text = channelName;
                    }

                    this.TitleBackgroundBorder.Background = (Brush)this.FindResource("TitleBorderLiveColor");

                    if (_status == DisplayContentStatus.STOP_STREAM)
                    {
                        this._status = DisplayContentStatus.NO_VIDEO;
                    }
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                this.siteNameText.Text = siteName;
                if (_currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                {
                    if (_siteInfo != null && ChannelIdx < _siteInfo.ChannelList.Count)
                    {
                        this.channelNameText.Text = "CH" + (_siteInfo.ChannelList[ChannelIdx].IndStreamServer + 1).ToString();
                        this.cameraTitleMiddleText.Text = "-";
                    }
                    else
                    {
                        this.channelNameText.Text = "";
                        this.cameraTitleMiddleText.Text = "";
                    }
                }
                else
                {
                    this.channelNameText.Text = channelName;
                }

                this.TitleBackgroundBorder.Background = (Brush)this.FindResource("TitleBorderLiveColor");

                if (_status == DisplayContentStatus.STOP_STREAM)
                {
                    this._status = DisplayContentStatus.NO_VIDEO;
                }
            }
        }

        /// <summary>
        /// Clears the title texts and colour, assigns STOP_STREAM (which always repaints) and
        /// resets dewarp so the normal view item is checked. Off the main thread the work is queued
        /// at Send priority.
        /// </summary>
        public void SetDisconnectedUI()
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != MainWindow.MainThreadID)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.siteNameText.Text = String.Empty;
                    this.cameraTitleMiddleText.Text = String.Empty;
                    this.channelNameText.Text = String.Empty;

                    this.TitleBackgroundBorder.Background = (Brush)this.FindResource("TitleBorderDefulatColor");

                    this._status = DisplayContentStatus.STOP_STREAM;
                    this.ResetDewarp();
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                this.siteNameText.Text = String.Empty;
                this.cameraTitleMiddleText.Text = String.Empty;
                this.channelNameText.Text = String.Empty;

                this.TitleBackgroundBorder.Background = (Brush)this.FindResource("TitleBorderDefulatColor");

                this._status = DisplayContentStatus.STOP_STREAM;
                this.ResetDewarp();
            }
        }

        /// <summary>
        /// Maps a stream type to a tile state. isInit true, meaning a fresh start, gives NO_VIDEO
        /// until the first frame arrives; otherwise the result is MAIN_STREAM or SUB_STREAM.
        /// STREAM_BOTH is shown as SUB_STREAM, and STREAM_NONE or any other value stops the tile.
        /// </summary>
        private void SetStatus(CMSSDK.STREAM_TYPE streamType, bool isInit)
        {
            switch (streamType)
            {
                case CMSSDK.STREAM_TYPE.STREAM_MAIN:
                    if (isInit)
                    {
                        this._status = DisplayContentStatus.NO_VIDEO;
                    }
                    else
                    {
                        this._status = DisplayContentStatus.MAIN_STREAM;
                    }
                    break;
                case CMSSDK.STREAM_TYPE.STREAM_SUB:
                    if (isInit)
                    {
                        this._status = DisplayContentStatus.NO_VIDEO;
                    }
                    else
                    {
                        this._status = DisplayContentStatus.SUB_STREAM;
                    }
                    break;
                case CMSSDK.STREAM_TYPE.STREAM_BOTH:
                    if (isInit)
                    {
                        this._status = DisplayContentStatus.NO_VIDEO;
                    }
                    else
                    {
                        this._status = DisplayContentStatus.SUB_STREAM;
                    }
                    break;
                default:
                    this._status = DisplayContentStatus.STOP_STREAM;
                    break;
            }
        }

        /// <summary>
        /// Applies a state to the placeholder images, the overlay controls and the title and event
        /// info. It can be called from any thread and moves the work to the UI thread when needed.
        /// </summary>
        private void SetUI(DisplayContentStatus status)
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != MainWindow.MainThreadID)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.SetContent(status);
                    this.SetControl(status);
                    this.SetInfo(status);
                }, System.Windows.Threading.DispatcherPriority.Send);
            }
            else
            {
                this.SetContent(status);
                this.SetControl(status);
                this.SetInfo(status);
            }
        }

        /// <summary>
        /// Shows one placeholder for the stopped, no-video, playback-busy and no-camera states, and
        /// none while a stream is shown. The stopped, no-video and playback-busy states also detach
        /// the Direct3D surface by setting a null back buffer, so the last frame does not stay on
        /// screen.
        /// </summary>
        private void SetContent(DisplayContentStatus status)
        {
            switch (status)
            {
                case DisplayContentStatus.STOP_STREAM:
                    this.defaultImage.Visibility = Visibility.Visible;
                    this.novideoImage.Visibility = Visibility.Hidden;
                    this.pbplayingImage.Visibility = Visibility.Hidden;
                    this.nocameraImage.Visibility = Visibility.Hidden;
                    this.d3dImage.Lock();
                    // Clearing the field as well makes OnRendererNotified treat the next surface
                    // as new and attach it again.
                    this._pD3d9RenderTarget = IntPtr.Zero;
                    this.d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, this._pD3d9RenderTarget);
                    this.d3dImage.Unlock();
                    recordingImage.Visibility = Visibility.Collapsed;
                    motionImage.Visibility = Visibility.Collapsed;
                    alarmImage.Visibility = Visibility.Collapsed;
                    break;
                case DisplayContentStatus.NO_VIDEO:
                    this.defaultImage.Visibility = Visibility.Hidden;
                    this.novideoImage.Visibility = Visibility.Visible;
                    this.pbplayingImage.Visibility = Visibility.Hidden;
                    this.nocameraImage.Visibility = Visibility.Hidden;
                    this.d3dImage.Lock();
                    this._pD3d9RenderTarget = IntPtr.Zero;
                    this.d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, this._pD3d9RenderTarget);
                    this.d3dImage.Unlock();
                    recordingImage.Visibility = Visibility.Collapsed; 
                    motionImage.Visibility = Visibility.Collapsed;
                    alarmImage.Visibility = Visibility.Collapsed;
                    break;
                case DisplayContentStatus.PB_PLAYING:
                    this.defaultImage.Visibility = Visibility.Hidden;
                    this.novideoImage.Visibility = Visibility.Visible;
                    this.pbplayingImage.Visibility = Visibility.Hidden;
                    this.nocameraImage.Visibility = Visibility.Hidden;

                    this.d3dImage.Lock();
                    this._pD3d9RenderTarget = IntPtr.Zero;
                    this.d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, this._pD3d9RenderTarget);
                    this.d3dImage.Unlock();

                    break;
                case DisplayContentStatus.NO_CAMERA:
                    this.defaultImage.Visibility = Visibility.Hidden;
                    this.novideoImage.Visibility = Visibility.Hidden;
                    this.pbplayingImage.Visibility = Visibility.Hidden;
                    this.nocameraImage.Visibility = Visibility.Visible;

                    recordingImage.Visibility = Visibility.Collapsed;
                    motionImage.Visibility = Visibility.Collapsed;
                    alarmImage.Visibility = Visibility.Collapsed;
                    break;
                case DisplayContentStatus.MAIN_STREAM:
                case DisplayContentStatus.SUB_STREAM:
                    this.defaultImage.Visibility = Visibility.Hidden;
                    this.novideoImage.Visibility = Visibility.Hidden;
                    this.pbplayingImage.Visibility = Visibility.Hidden;
                    this.nocameraImage.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Overlay buttons show only while the tile is hovered, not in grid edit mode and not
        /// stopped; a stopped tile also falls back to Uniform stretch. The close button shows only
        /// on hover and only when the shown view's camera for this slot is bound to this tile.
        /// </summary>
        private void SetControl(DisplayContentStatus status)
        {
            if (DisplayContentStatus.STOP_STREAM == status)
            {
                this.controlPanel.Visibility = Visibility.Hidden;
                this.renderImage.Stretch = System.Windows.Media.Stretch.Uniform;
            }
            else
            {
                if (!this.IsMouseOver || this._displayGrid.editBtn.IsChecked == true)
                {
                    this.controlPanel.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.controlPanel.Visibility = Visibility.Visible;
                    this.SetSuitableControlImage(status);
                }
            }
            this.closeButton.Visibility = Visibility.Hidden;

            VMS.TabItems.LiveView.View view;

            view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;

            if (this.IsMouseOver && view != null)
            {
                VMS.TabItems.LiveView.CameraData camData = view.CameraList.FirstOrDefault(c => c.nViewIdx == nViewOrder);

                if (camData != null && this == camData.GetDisplayContent())
                {
                    this.closeButton.Visibility = Visibility.Visible;
                }
            }
        }

        private void SetInfo(DisplayContentStatus status)
        {
            this.SetTitleText(status);
            this.SetEventImage(status);
        }

        private void SetTitleText(DisplayContentStatus status)
        {
            if (DisplayContentStatus.STOP_STREAM == status)
            {
                this.timeMiddleText.Text = string.Empty;
                this.timeText.Text = string.Empty;
            }
            else
            {
                // For a running tile the time text is enabled only when it fits its column; for
                // example, text 120 wide in a 100-wide column is disabled.
                this.timeText.IsEnabled = this.timeText.ActualWidth <= this.timeColumn.ActualWidth;
            }
        }


        /// <summary>
        /// In NO_VIDEO the stream button still shows the chosen stream type, so the user sees main
        /// or sub while waiting; other states are passed through unchanged. The stretch, snapshot,
        /// rotate, audio and dewarp buttons are refreshed as well.
        /// </summary>
        private void SetSuitableControlImage(DisplayContentStatus status)
        {
            if (DisplayContentStatus.NO_VIDEO == status)
            {
                switch (this._chSetStreamType)
                {
                    case CMSSDK.STREAM_TYPE.STREAM_MAIN:
                        SetStreamTypeImage(DisplayContentStatus.MAIN_STREAM);
                        break;
                    case CMSSDK.STREAM_TYPE.STREAM_SUB:
                        SetStreamTypeImage(DisplayContentStatus.SUB_STREAM);
                        break;
                    default:
                        SetStreamTypeImage(DisplayContentStatus.STOP_STREAM);
                        break;
                }
            }
            else
            {
                SetStreamTypeImage(status);
            }
            SetStretchTypeImage();
            SetSnapshotImage(status);
            SetRotateImage(status);
            SetAudioImage(status);
            SetDewarpImage();
        }

        /// <summary>
        /// Sets the stream button's tooltip and icon for the main or sub stream, choosing the big
        /// or small image from the available space.
        /// </summary>
        private void SetStreamTypeImage(DisplayContentStatus status)
        {

            switch (status)
            {
                case DisplayContentStatus.MAIN_STREAM:
                    this.streamType.ToolTip = FindResource("MainStreamStr");
                    SetSuitableImage(this.streamTypeImage, this._isEnoughSpace, "/Images/streamtype_main.png", "/Images/streamtype_main_small.png");
                    bool isSupportDual = false;
                    try
                    {
                        isSupportDual = !VMS.TabItems.LiveView.View.IsChannelSupportDual(this._siteUid, this._channelIdx);
                    }
                    catch
                    { Console.WriteLine("IsChannelSupportDual Exception!"); }

                    if (CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB == this._currentType ||
                        CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_FILE_PB == this._currentType ||
                        isSupportDual)
                    {
                        this.streamType.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.streamType.Visibility = Visibility.Visible;
                    }
                    break;
                case DisplayContentStatus.SUB_STREAM:
                    this.streamType.ToolTip = FindResource("SubStreamStr");
                    SetSuitableImage(this.streamTypeImage, this._isEnoughSpace, "/Images/streamtype_sub.png", "/Images/streamtype_sub_small.png");
                    this.streamType.Visibility = Visibility.Visible;

                    break;
                default:
                    this.streamType.Visibility = Visibility.Collapsed;
                    break;
            }

            // Manual switching is disabled while the configuration selects streams automatically.
            this.streamType.IsEnabled = !BaseConfig<VMS.TabItems.VMSConfig.VMSConfig>.Instance.IsAutoStream;
            this.streamType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The icon shows the mode a click would switch to: a Uniform image shows the fill icon,
        /// and a Fill image shows the uniform icon.
        /// </summary>
        private void SetStretchTypeImage()
        {
            switch (this.renderImage.Stretch)
            {
                case Stretch.Uniform:
                    this.stretchType.ToolTip = FindResource("VideoExpansionStr");
                    SetSuitableImage(this.stretchTypeImage, this._isEnoughSpace, "/Images/stretchtype_fill.png", "/Images/stretchtype_fill_small.png");
                    break;
                case Stretch.Fill:
                    this.stretchType.ToolTip = FindResource("OriginalAspecRatioStr");
                    SetSuitableImage(this.stretchTypeImage, this._isEnoughSpace, "/Images/stretchtype_uniform.png", "/Images/stretchtype_uniform_small.png");
                    break;
                default:
                    this.stretchType.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// The snapshot button is offered only while a main or sub stream is shown.
        /// </summary>
        private void SetSnapshotImage(DisplayContentStatus status)
        {
            switch (status)
            {
                case DisplayContentStatus.MAIN_STREAM:
                case DisplayContentStatus.SUB_STREAM:
                    this.snapshot.ToolTip = FindResource("SnapshotStr");
                    SetSuitableImage(this.snapshotImage, this._isEnoughSpace, "/Images/display_snapshot.png", "/Images/display_snapshot_small.png");
                    this.snapshot.Visibility = Visibility.Visible;
                    break;
                default:
                    this.snapshot.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Offered only while a stream is shown. The icon follows IsPlayAudio, which
        /// ChangeAudioStatus toggles.
        /// </summary>
        private void SetAudioImage(DisplayContentStatus status)
        {
            switch (status)
            {
                case DisplayContentStatus.MAIN_STREAM:
                case DisplayContentStatus.SUB_STREAM:
                    this.audio.ToolTip = FindResource("AudioStr");
                    if (!this.IsPlayAudio)
                    {
                        SetSuitableImage(this.audioImage, this._isEnoughSpace, "/Images/display_audio_off.png", "/Images/display_audio_off_small.png");
                    }
                    else
                    {
                        SetSuitableImage(this.audioImage, this._isEnoughSpace, "/Images/display_audio_on.png", "/Images/display_audio_on_small.png");
                    }
                    this.audio.Visibility = Visibility.Visible;
                    break;
                default:
                    this.audio.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Rotation is offered only while a main or sub stream is shown.
        /// </summary>
        private void SetRotateImage(DisplayContentStatus status)
        {
            switch (status)
            {
                case DisplayContentStatus.MAIN_STREAM:
                case DisplayContentStatus.SUB_STREAM:
                    this.rotate.ToolTip = FindResource("TooltipRotateStr");
                    SetSuitableImage(this.rotateImage, this._isEnoughSpace, "/Images/rotate.png", "/Images/rotate_small.png");
                    this.rotate.Visibility = Visibility.Visible;
                    break;
                default:
                    this.rotate.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Chooses the dewarp menu items by mode. Backend ceiling offers normal, ceiling PTZ, 360
        /// and quad; backend wall offers normal, 180 and wall PTZ. Front-end modes ask the native
        /// library through SetFrontEndDewarpUI, and no dewarp hides the button and every item.
        /// </summary>
        private void SetDewarpImage()
        {
            SetSuitableImage(this.dewarpImage, this._isEnoughSpace, "/Images/dewarp.png", "/Images/dewarp_small.png");
            if (CMSSDK.DEWARP_MODE.DEWARP_MODE_BACKEND_CEILING == this._dewarpMode)
            {
                this.dewarp.Visibility = Visibility.Visible;
                this.dewarpNormal.Visibility = Visibility.Visible;
                this.dewarpCeilingPtz.Visibility = Visibility.Visible;
                this.dewarp360.Visibility = Visibility.Visible;
                this.dewarpQuad.Visibility = Visibility.Visible;
                this.dewarp180.Visibility = Visibility.Collapsed;
                this.dewarpWallPtz.Visibility = Visibility.Collapsed;
            }
            else if (CMSSDK.DEWARP_MODE.DEWARP_MODE_BACKEND_WALL == this._dewarpMode)
            {
                this.dewarp.Visibility = Visibility.Visible;
                this.dewarpNormal.Visibility = Visibility.Visible;
                this.dewarpCeilingPtz.Visibility = Visibility.Collapsed;
                this.dewarp360.Visibility = Visibility.Collapsed;
                this.dewarpQuad.Visibility = Visibility.Collapsed;
                this.dewarp180.Visibility = Visibility.Visible;
                this.dewarpWallPtz.Visibility = Visibility.Visible;
            }
            else if (CMSSDK.DEWARP_MODE.DEWARP_MODE_FRONTEND_CEILING == this._dewarpMode ||
                     CMSSDK.DEWARP_MODE.DEWARP_MODE_FRONTEND_WALL == this._dewarpMode)
            {
                this.dewarp.Visibility = Visibility.Visible;
                SetFrontEndDewarpUI();
            }
            else if (CMSSDK.DEWARP_MODE.DEWARP_MODE_NONE == this._dewarpMode)
            {
                this.dewarp.Visibility = Visibility.Collapsed;
                this.dewarpNormal.Visibility = Visibility.Collapsed;
                this.dewarpCeilingPtz.Visibility = Visibility.Collapsed;
                this.dewarp360.Visibility = Visibility.Collapsed;
                this.dewarpQuad.Visibility = Visibility.Collapsed;
                this.dewarp180.Visibility = Visibility.Collapsed;
                this.dewarpWallPtz.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// While a stream is shown, loads the event icons with their tooltips at the current size;
        /// the big and small paths name the same file, so only the drawn size changes. Other states
        /// prepare the browse-display icon and hide the whole event panel.
        /// </summary>
        private void SetEventImage(DisplayContentStatus status)
        {
            switch (status)
            {
                case DisplayContentStatus.MAIN_STREAM:
                case DisplayContentStatus.SUB_STREAM:
                    
                    this.alarmImage.ToolTip = FindResource("AlarmStr");
                    SetSuitableImage(this.alarmImage, this._isEnoughSpace, "/Images/eventpanel_alarm.png", "/Images/eventpanel_alarm.png");
                  
                    this.motionImage.ToolTip = FindResource("MotionStr");
                    SetSuitableImage(this.motionImage, this._isEnoughSpace, "/Images/eventpanel_motion.png", "/Images/eventpanel_motion.png");
                   
                    this.videoLossImage.ToolTip = FindResource("VLossStr");
                    SetSuitableImage(this.videoLossImage, this._isEnoughSpace, "/Images/eventpanel_videoloss.png", "/Images/eventpanel_videoloss.png");
                 
                    this.fisheyeImage.ToolTip = FindResource("FisheyeStr");
                    SetSuitableImage(this.fisheyeImage, this._isEnoughSpace, "/Images/fisheye.png", "/Images/fisheye.png");
                 
                    this.recordingImage.ToolTip = FindResource("RecordingStr");
                    SetSuitableImage(this.recordingImage, this._isEnoughSpace, "/Images/Display_Recording.png", "/Images/Display_Recording.png");
                    
                    this.audioPlayingImage.ToolTip = FindResource("AudioStr");
                    SetSuitableImage(this.audioPlayingImage, this._isEnoughSpace, "/Images/Display_Audio.png", "/Images/Display_Audio.png");
                    break;
                default:
                    this.BrowseDisplayImage.ToolTip = FindResource("BrowseDisplayStr");
                    SetSuitableImage(this.BrowseDisplayImage, this._isEnoughSpace, "/Images/split_13_flip.png", "/Images/split_13_flip.png");
                    this.eventPanel.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Loads the big or the small image as a relative or absolute URI and sizes the Image
        /// square to 36 or 18 units. A new BitmapImage is created on every call.
        /// </summary>
        private void SetSuitableImage(Image target, bool isEnoughSpace, string bigSource, string smallSource)
        {
            if (isEnoughSpace)
            {
                target.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(bigSource, UriKind.RelativeOrAbsolute));
                target.Width = this._bigImageSize;
                target.Height = this._bigImageSize;
            }
            else
            {
                target.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(smallSource, UriKind.RelativeOrAbsolute));
                target.Width = this._smallImageSize;
                target.Height = this._smallImageSize;
            }
        }

        #endregion

        #region Method - Dewarp

        /// <summary>
        /// Clears the dewarp mode, checks only the normal view item and sets _viewMode from its
        /// Tag. Live tiles then send view mode 0 to the library; native exceptions are caught and
        /// written to the console.
        /// </summary>
        private void ResetDewarp()
        {
            this._dewarpMode = CMSSDK.DEWARP_MODE.DEWARP_MODE_NONE;
            foreach (MenuItem item in this.dewarpButton.Items)
            {
                if (item == this.dewarpNormal)
                {
                    item.IsChecked = true;
                    this._viewMode = (CMSSDK.VIEW_MODE)Enum.Parse(typeof(CMSSDK.VIEW_MODE), (string)item.Tag);
                }
                else
                {
                    item.IsChecked = false;
                }
            }
            try
            {
                if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                {
                    SetViewMode(_siteUid, _channelIdx, (int)this._chSetStreamType - 1, (int)_currentType, 0);
                }
                else if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB &&
                    CMSSDK.VIEW_MODE.VIEW_MODE_NORMAL == this._viewMode &&
                    this._isDewarping)
                {
                    StopDewarpLocal(this._siteUid);
                }
            }
            catch (System.Exception)
            {
                Console.WriteLine("SetViewMode Exception!");
            }
        }

        /// <summary>
        /// For front-end dewarp modes the library returns a bit mask of available views. Bit 0 is
        /// normal, 1 ceiling PTZ, 2 wall PTZ, 3 quad, 4 180 and 5 360, so mask 33 (binary 100001)
        /// shows only normal and 360. A zero mask also collapses the dewarp button. The checked
        /// item then follows the view mode the library reports.
        /// </summary>
        private void SetFrontEndDewarpUI()
        {
            if (CMSSDK.DEWARP_MODE.DEWARP_MODE_FRONTEND_CEILING == this._dewarpMode ||
               CMSSDK.DEWARP_MODE.DEWARP_MODE_FRONTEND_WALL == this._dewarpMode)
            {
                int viewMode = GetAvailableViewMode(this._siteUid, this._channelIdx, (int)_currentType);
                if (0 == viewMode)
                {
                    this.dewarp.Visibility = Visibility.Collapsed;
                    this.dewarpNormal.Visibility = Visibility.Visible;
                    this.dewarpCeilingPtz.Visibility = Visibility.Collapsed;
                    this.dewarp360.Visibility = Visibility.Collapsed;
                    this.dewarpQuad.Visibility = Visibility.Collapsed;
                    this.dewarp180.Visibility = Visibility.Collapsed;
                    this.dewarpWallPtz.Visibility = Visibility.Collapsed;
                }
                Action<int, int, MenuItem> setViewUI = new Action<int, int, MenuItem>(
                  (viewMode_action, index, item) =>
                  {
                      // Shifts the mask right by the item's bit index and tests the lowest bit.
                      // For example, mask 12 (binary 1100) at index 3 gives 1, so that item is
                      // visible.
                      item.Visibility = ((viewMode_action >> index) & 0x1) == 0 ? Visibility.Collapsed : Visibility.Visible;
                  }
                );
                setViewUI(viewMode, 0, this.dewarpNormal);
                setViewUI(viewMode, 1, this.dewarpCeilingPtz);
                setViewUI(viewMode, 5, this.dewarp360);
                setViewUI(viewMode, 3, this.dewarpQuad);
                setViewUI(viewMode, 4, this.dewarp180);
                setViewUI(viewMode, 2, this.dewarpWallPtz);

                try
                {
                    // Item Tags hold VIEW_MODE names, so parsing each Tag finds the item that
                    // matches the library's current mode.
                    CMSSDK.VIEW_MODE vMode = (CMSSDK.VIEW_MODE)GetViewMode(_siteUid, _channelIdx, (int)_currentType);
                    if (_viewMode != vMode)
                    {
                        _viewMode = vMode;
                        foreach (MenuItem item in this.dewarpButton.Items)
                        {
                            if ((CMSSDK.VIEW_MODE)Enum.Parse(typeof(CMSSDK.VIEW_MODE), (string)item.Tag) == _viewMode)
                            {
                                item.IsChecked = true;
                            }
                            else
                            {
                                item.IsChecked = false;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    Console.WriteLine("GetViewMode Exception!");
                }
            }
        }

        /// <summary>
        /// Sends a dewarp position to the native library, from the UI thread or from worker
        /// threads. A clean call resets the position to zero. A moving call sends the current drag
        /// offset relative to the centre of the view or quadrant. A non-moving call sends the press
        /// point. Non-clean calls are dropped while another call is running, and front-end modes
        /// also drop moving calls whose offset has barely changed since the last one sent.
        /// </summary>
        private void SetDewarpPosition(bool isMoving, bool isClean = false)
        {
            Vector vector = new Vector(0, 0);
            lock (this._currentOffsetLock)
            {
                // isClean skips this guard, so this check never drops releases and resets.
                if (this._isDewarpPositionSetting && false == isClean)
                {
                    return;
                }
                if (isMoving)
                {
                    if (!isClean)
                    {
                        if (CMSSDK.DEWARP_MODE.DEWARP_MODE_FRONTEND_CEILING == this._dewarpMode ||
                            CMSSDK.DEWARP_MODE.DEWARP_MODE_FRONTEND_WALL == _dewarpMode)
                        {
                            // IsMovementBigEnough is reused here as a minimum-change filter
                            // between the last offset sent and the current one, so tiny changes do
                            // not reach front-end dewarp.
                            if (!VMS.ChromeTab.DragDropUtilities.IsMovementBigEnough((Point)this._previousOffset, (Point)this._currentOffset))
                            {
                                return;
                            }
                        }
                    }
                    vector = this._currentOffset;
                }
                this._isDewarpPositionSetting = true;
            }

            int quadrant = 0;
            double width = 0.0;
            double height = 0.0;
            // Layout values belong to the UI thread, so they are read through a synchronous
            // Dispatcher.Invoke, which runs inline when the caller is already on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                quadrant = this.GetQuadrantOnRenderImage(this._panStartPoint);
                width = this.renderImage.ActualWidth;
                height = this.renderImage.ActualHeight;
            });

            lock (this._previousOffsetLock)
            {

                if (CMSSDK.VIEW_MODE.VIEW_MODE_QUAD == this._viewMode ||
                    CMSSDK.VIEW_MODE.VIEW_MODE_WALL_PTZ == this._viewMode)
                {
                    // Quad and wall-PTZ views are split in two each way, so the sizes are halved
                    // to one quadrant; for example, an 800x600 image gives 400x300.
                    width /= 2;
                    height /= 2;
                }

                if (isClean)
                {
                    try
                    {
                        SetDewarpPosition(_siteUid, _channelIdx, (int)this._chSetStreamType-1, (int)_currentType, quadrant, 0, 0, 0, 0, false);
                    }
                    catch (System.Exception)
                    {
                        Console.WriteLine("SetDewarpPosition Exception!");
                    }
                    this._previousOffset = new Vector(0.0, 0.0);
                }
                else if (isMoving)
                {
                    try
                    {
                        // The offset is sent relative to the view centre. With a 400x300 quadrant
                        // and a drag of (50, -20), x is 250 and y is 130.
                        SetDewarpPosition(_siteUid, _channelIdx, (int)this._chSetStreamType-1, (int)_currentType, quadrant, width, height, vector.X + width / 2, vector.Y + height / 2, isMoving);
                    }
                    catch (System.Exception)
                    {
                        Console.WriteLine("SetDewarPosition Exception");
                    }
                    this._previousOffset = vector;
                }
                else
                {
                    Point position = this._panStartPoint;
                    if (CMSSDK.VIEW_MODE.VIEW_MODE_QUAD == this._viewMode ||
                        CMSSDK.VIEW_MODE.VIEW_MODE_WALL_PTZ == this._viewMode)
                    {
                        // The press point is folded into its quadrant. For example, (520, 100) on
                        // an 800x600 image with 400x300 quadrants becomes (120, 100).
                        position.X = position.X < width ? position.X : position.X - width;
                        position.Y = position.Y < height ? position.Y : position.Y - height;
                    }

                    try
                    {
                        SetDewarpPosition(_siteUid, _channelIdx, (int)this._chSetStreamType-1, (int)_currentType, quadrant, width, height, position.X, position.Y, isMoving);
                    }
                    catch (System.Exception)
                    {
                        Console.WriteLine("SetSewarpPosition Exception");
                    }
                }
                // Released after the native call, so the next tick may send again.
                this._isDewarpPositionSetting = false;
            }
        }

        /// <summary>
        /// Only quad and wall-PTZ views have quadrants; other views return 0. The number is 0 or 1
        /// for the left or right half plus 0 or 2 for the top or bottom half, so top-left is 0 and
        /// bottom-right 3. For example, (500, 400) on an 800x600 image gives 1 + 2 = 3.
        /// </summary>
        private int GetQuadrantOnRenderImage(Point point)
        {
            if (CMSSDK.VIEW_MODE.VIEW_MODE_QUAD != this._viewMode &&
                CMSSDK.VIEW_MODE.VIEW_MODE_WALL_PTZ != this._viewMode)
            {
                return 0;
            }
            else
            {
                return (point.X < renderImage.ActualWidth / 2 ? 0 : 1) + (point.Y < renderImage.ActualHeight / 2 ? 0 : 2);
            }
        }

        #endregion

        #region Method - Executing

        /// <summary>
        /// Registers one stream again with a 0x0 render size, for a bound tile only. When both
        /// streams were chosen, the other stream becomes the chosen type; for example, releasing
        /// main leaves sub.
        /// </summary>
        public void ReleaseRenderTarget(CMSSDK.STREAM_TYPE stream_type)
        {
            if (!this.IsChInfoValid)
            {
                return;
            }

            try
            {
                SetDecoderRenderCallback(_siteUid, _channelIdx, (int)stream_type - 1, new CMSSDK.SIZE(0, 0), (int)_currentType, this.renderNotifyCallback);
            }
            catch (System.Exception)
            {
                Console.WriteLine("SetDecoderRenderCallback Exception!");
            }

            if (this._chSetStreamType == CMSSDK.STREAM_TYPE.STREAM_BOTH)
            {
                if (stream_type == CMSSDK.STREAM_TYPE.STREAM_MAIN)
                {
                    this._chSetStreamType = CMSSDK.STREAM_TYPE.STREAM_SUB;
                }
                else if (stream_type == CMSSDK.STREAM_TYPE.STREAM_SUB)
                {
                    this._chSetStreamType = CMSSDK.STREAM_TYPE.STREAM_MAIN;
                }
            }
        }

        /// <summary>
        /// Stores the tile's pixel size as both the base and the zoomed render size, overwriting
        /// any zoom-scaled size. When a channel is bound, the decoder callback is registered again
        /// at that size.
        /// </summary>
        public void SetRenderTargetSize(Size size)
        {
            this._renderSize = new CMSSDK.SIZE(size);
            this._zoomedRenderSize = new CMSSDK.SIZE(size);
            if (this.IsChInfoValid)
            {
                try
                {
                    SetDecoderRenderCallback(_siteUid, _channelIdx, (int)this._chSetStreamType - 1, this._zoomedRenderSize, (int)_currentType, this.renderNotifyCallback);
                }
                catch (System.Exception)
                {
                    Console.WriteLine("SetDecoderRenderCallback Exception!");
                }
            }
        }

        /// <summary>
        /// Applies only to local playback types. It registers the renderer for the given stream,
        /// tells the local playback panel to switch to that stream, and records it as the chosen
        /// type. Each native step catches its own exception, so a failing step does not prevent the
        /// later ones.
        /// </summary>
        public void SetDecoder(CMSSDK.STREAM_TYPE streamType)
        {
            if (this._currentType != CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB &&
                this._currentType != CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_FILE_PB)
            {
                return;
            }

            try
            {
                SetDecoderRenderCallback(_siteUid, _channelIdx, (int)streamType - 1, this._zoomedRenderSize, (int)_currentType, this.renderNotifyCallback);
            }
            catch (System.Exception)
            {
                Console.WriteLine("STREAM_SUB SetDecoderRenderCallback Exception!");
            }

            try
            {
                VMS.TabItems.Playback.LocalPbStackPanel.ChangeStreamType_Local(_siteUid, _channelIdx, (int)streamType);
            }
            catch (System.Exception)
            {
                Console.WriteLine("STREAM_MAIN ChangeStreamType_Local Exception!");
            }

            this._chSetStreamType = streamType;
        }

        /// <summary>
        /// Binds the tile to a site channel and starts decoding; a different site or channel first
        /// stops the tile and clears the old binding. Live tiles look up the site, take the native
        /// channel info pointer and register the decoder. Playback tiles use the playback tab's
        /// view. A live site that cannot be found stops the tile again.
        /// </summary>
        public void Play(int siteUid, int channelIdx, CMSSDK.STREAM_TYPE setStreamType)
        {
            if (this._siteUid != siteUid || this._channelIdx != channelIdx)
            {
                Stop(true);
            }

            this._siteUid = siteUid;
            this._channelIdx = channelIdx;
            this._chSetStreamType = setStreamType;

            VMS.TabItems.LiveView.View view = null;

            switch (this._currentType)
            {
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE:
                    view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
                    if (view != null)
                    {
                        this._siteInfo = SiteManager.GetSitefromUID(this._siteUid);
                        if (this._siteInfo != null)
                        {
                            this.m_ChannelInfoPointer = GetChannelInfoPointer(this._siteUid, this._channelIdx);
                            // A tile that the view does not display is registered in paused form,
                            // with a zero size and STREAM_NONE, and ends in STOP_STREAM through
                            // SetStatus.
                            SetDecoder(!view.IsDisplay(this));
                        }
                        else
                        {
                            Stop(true);
                        }
                    }
                    break;
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB:
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB:
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_FILE_PB:
                    view = VMS.TabItems.Playback.LocalPbStackPanel.Instance.tabItemPlayback.View;
                    if (view != null)
                    {
                        try
                        {
                            if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB)
                            {
                                this._siteInfo = SiteManager.GetSitefromUID(this._siteUid);
                            }
                            else
                            {
                                // Local playback has no managed site entry, so an empty SiteInfo
                                // keeps _siteInfo non-null and lets IsChInfoValid pass.
                                this._siteInfo = new SiteInfo();
                            }

                            if (setStreamType == CMSSDK.STREAM_TYPE.STREAM_SUB ||
                                setStreamType == CMSSDK.STREAM_TYPE.STREAM_MAIN)
                            {
                                SetDecoder(!view.IsDisplay(this));
                            }
                            else if (setStreamType == CMSSDK.STREAM_TYPE.STREAM_BOTH)
                            {
                                // With STREAM_BOTH the decoder is first registered for the
                                // combined type. The second call then registers main and makes it
                                // the chosen type for local playback types; remote playback
                                // returns early from that call and keeps STREAM_BOTH.
                                SetDecoder(!view.IsDisplay(this));
                                SetDecoder(CMSSDK.STREAM_TYPE.STREAM_MAIN);
                            }
                        }
                        catch
                        {
                            Stop(true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// A stopped tile is left alone. A bound tile is registered again in paused form, which
        /// ends in STOP_STREAM; an unbound tile is simply set to STOP_STREAM.
        /// </summary>
        public void Pause()
        {
            if (DisplayContentStatus.STOP_STREAM == this._status)
            {
                return;
            }

            if (this.IsChInfoValid)
            {
                SetDecoder(true);
            }
            else
            {
                this._status = DisplayContentStatus.STOP_STREAM;
            }
        }

        /// <summary>
        /// Queues a zoom reset on the UI thread and, if this tile held the live grid's audio slot,
        /// an audio reset; both run after Stop returns. The decoder is then paused synchronously.
        /// With ResetParam the binding is cleared, so IsChInfoValid becomes false and later native
        /// calls are skipped.
        /// </summary>
        public void Stop(bool ResetParam = true)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                DoZoom(1.0, new Point(0, 0), false, false);
            });

            this.Dispatcher.BeginInvoke(() =>
            {
                // The live tab's grid holds the single tile allowed to play audio; if that tile is
                // this one, the flag and the slot are cleared.
                DisplayGrid liveDisplayGrid = VMS.ChromeTab.ChromeTabControl.GetItemList()
                    .OfType<VMS.TabItems.LiveView.TabItemLiveView>().FirstOrDefault().displayGrid;

                if (liveDisplayGrid.PlayAudioDisplayContent == this)
                {
                    this.IsPlayAudio = false;
                    liveDisplayGrid.PlayAudioDisplayContent.IsPlayAudio = false;
                    liveDisplayGrid.PlayAudioDisplayContent = null;
                }
            });

            Pause();

            if (ResetParam)
            {
                this._siteUid = -1;
                this._channelIdx = -1;
                this._siteInfo = null;
                this._chSetStreamType = CMSSDK.STREAM_TYPE.STREAM_NONE;
            }
        }

        /// <summary>
        /// Turns the per-frame render and polling handlers on or off. Turning them off also pauses
        /// the decoder but keeps the binding, so rendering can resume on the same channel.
        /// </summary>
        public void SetUpdateAnimationUI(bool reg)
        {
            if (reg)
            {
                this.isRendering = true;
            }
            else
            {
                this.isRendering = false;
                Stop(false);
            }
        }

        /// <summary>
        /// Limits polling to one pass per change of RenderingTime's whole-seconds field. The first
        /// frame only records the second, frames within the same second return, and a new second
        /// triggers live statistics (unless the site is in the logout list) or the local event
        /// flags.
        /// </summary>
        public void GetChannelInfo_Render(object sendet, EventArgs e)
        {
            if (!this.isRendering)
            {
                this.SecondBase = null;
                return;
            }

            RenderingEventArgs renderingArgs = e as RenderingEventArgs;

            if (!this.SecondBase.HasValue)
            {
                this.SecondBase = renderingArgs.RenderingTime.Seconds;
                return;
            }

            if (this.SecondBase.Value == renderingArgs.RenderingTime.Seconds)
            {
                return;
            }

            this.SecondBase = renderingArgs.RenderingTime.Seconds;

            if (this._siteInfo == null)
            {
                return;
            }

            if (this.IsChInfoValid &&
                !SiteManager.logOutList.Contains(this._siteInfo.UID) &&
                this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
            {
                OnSetFrameRate(null, null);
            }
            else if (this.IsChInfoValid && this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB)
            {
                GetChannelInfo_Local();
            }
        }

        /// <summary>
        /// Asks the native library to render once per WPF frame while isRendering is set. Local
        /// playback uses LocalRender, or LocalDewarpRender per site and main/sub while dewarping;
        /// live and remote playback use Render with a live flag. Exceptions are caught so one
        /// failed frame does not end the loop. The surface is attached and invalidated in
        /// OnRendererNotified, the callback registered with the decoder.
        /// </summary>
        public void RenderingEvent(object sender, EventArgs e)
        {
            if (!this.isRendering)
            {
                return;
            }

            try
            {
                if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB ||
                    this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_FILE_PB)
                {
                    if (!this._isDewarping)
                    {
                        LocalRender(this._siteUid, this._channelIdx);
                    }
                    else
                    {
                        LocalDewarpRender(this._siteUid, this._chSetStreamType == CMSSDK.STREAM_TYPE.STREAM_MAIN);
                    }
                }
                else
                {
                    Render(this._siteUid, this._channelIdx, this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE);
                }
            }
            catch
            {
                Console.WriteLine("Render Exception!");
            }
        }

        /// <summary>
        /// Same dispatch as RenderingEvent, but without the isRendering check and without the local
        /// dewarp path, so it renders one frame on demand.
        /// </summary>
        public void RenderBehavior()
        {
            try
            {
                if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB ||
                    this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_FILE_PB)
                {
                    LocalRender(this._siteUid, this._channelIdx);
                }
                else
                {
                    Render(this._siteUid, this._channelIdx, this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE);
                }
            }
            catch
            {
                Console.WriteLine("Render Exception!");
            }
        }

        /// <summary>
        /// Toggles between main and sub only for a bound channel that the library reports as
        /// dual-stream; a failed check counts as not dual. _isChanging is set before the switch,
        /// and the next SetDecoder(bool) reads it to show MAIN_STREAM or SUB_STREAM at once instead
        /// of NO_VIDEO.
        /// </summary>
        private void ChangeStreamType()
        {
            bool isSupportDual = false;
            try
            {
                isSupportDual = VMS.TabItems.LiveView.View.IsChannelSupportDual(this._siteUid, this._channelIdx);
            }
            catch
            {
                Console.WriteLine("IsChannelSupportDual Exception!");
            }

            if (!this.IsChInfoValid || !isSupportDual)
            {
                return;
            }

            switch (this._currentType)
            {
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE:
                    this._isChanging = true;
                    ChangeStreamType_Live();
                    break;
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB:
                    this._isChanging = true;
                    ChangeStreamType_RemotePb();
                    break;
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB:
                    this._isChanging = true;
                    ChangeStreamType_LocalPb();
                    break;
            }
        }

        /// <summary>
        /// Asks the shown live view to change the channel to the other stream. STREAM_BOTH and
        /// STREAM_NONE fall through and do nothing.
        /// </summary>
        private void ChangeStreamType_Live()
        {
            VMS.TabItems.LiveView.View view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
            if (view == null)
            {
                return;
            }

            switch (this._chSetStreamType)
            {
                case CMSSDK.STREAM_TYPE.STREAM_MAIN:
                    view.SetLiveStreamAndDecoder(this._siteUid, this._channelIdx, CMSSDK.STREAM_TYPE.STREAM_SUB, false);
                    break;
                case CMSSDK.STREAM_TYPE.STREAM_SUB:
                    view.SetLiveStreamAndDecoder(this._siteUid, this._channelIdx, CMSSDK.STREAM_TYPE.STREAM_MAIN, false);
                    break;
            }
        }

        /// <summary>
        /// Remote playback switches through the remote playback panel, which is addressed by
        /// channel index only.
        /// </summary>
        private void ChangeStreamType_RemotePb()
        {
            VMS.TabItems.LiveView.View view = VMS.TabItems.Playback.LocalPbStackPanel.Instance.tabItemPlayback.View;
            if (view == null)
            {
                return;
            }

            switch (this._chSetStreamType)
            {
                case CMSSDK.STREAM_TYPE.STREAM_MAIN:
                    VMS.TabItems.Playback.RemotePbStackPanel.Instance.SetPbStreamAndDecoder(this._channelIdx, CMSSDK.STREAM_TYPE.STREAM_SUB);
                    break;
                case CMSSDK.STREAM_TYPE.STREAM_SUB:
                    VMS.TabItems.Playback.RemotePbStackPanel.Instance.SetPbStreamAndDecoder(this._channelIdx, CMSSDK.STREAM_TYPE.STREAM_MAIN);
                    break;
            }
        }

        /// <summary>
        /// Local playback switches by passing a numeric stream selector to ChangeStreamType_Local
        /// (2 when leaving main, 1 when leaving sub), then updates the stream icon directly.
        /// </summary>
        private void ChangeStreamType_LocalPb()
        {
            VMS.TabItems.LiveView.View view = VMS.TabItems.Playback.LocalPbStackPanel.Instance.tabItemPlayback.View;
            if (view == null)
            {
                return;
            }

            switch (this._chSetStreamType)
            {
                case CMSSDK.STREAM_TYPE.STREAM_MAIN:
                    try
                    {
                        VMS.TabItems.Playback.LocalPbStackPanel.ChangeStreamType_Local(this._siteUid, this._channelIdx, 2);
                        SetStreamTypeImage(DisplayContentStatus.SUB_STREAM);
                    }
                    catch (System.Exception)
                    {
                        Console.WriteLine("STREAM_MAIN ChangeStreamType_Local Exception");
                    }
                    break;
                case CMSSDK.STREAM_TYPE.STREAM_SUB:
                    try
                    {
                        VMS.TabItems.Playback.LocalPbStackPanel.ChangeStreamType_Local(this._siteUid, this._channelIdx, 1);
                        SetStreamTypeImage(DisplayContentStatus.MAIN_STREAM);
                    }
                    catch (System.Exception)
                    {
                        Console.WriteLine("STREAM_SUB ChangeStreamType_Local Exception");
                    }
                    break;
            }
        }

        /// <summary>
        /// Registers the decoder callback. The paused form uses STREAM_NONE with a 0x0 size and the
        /// fixed stream argument 2; otherwise the chosen stream is registered with the zoomed
        /// render size. SetStatus then sets the state: a normal start shows NO_VIDEO until frames
        /// arrive, and a user switch shows MAIN_STREAM or SUB_STREAM at once.
        /// </summary>
        private void SetDecoder(bool isPause)
        {
            CMSSDK.STREAM_TYPE streamType = this._chSetStreamType;
            if (isPause)
            {
                streamType = CMSSDK.STREAM_TYPE.STREAM_NONE;
            }

            try
            {
                if (CMSSDK.STREAM_TYPE.STREAM_NONE == streamType)
                {
                    SetDecoderRenderCallback(_siteUid, _channelIdx, 2, new CMSSDK.SIZE(0, 0), (int)_currentType, this.renderNotifyCallback);
                }
                else
                {
                    SetDecoderRenderCallback(_siteUid, _channelIdx, (int)streamType - 1, this._zoomedRenderSize, (int)_currentType, this.renderNotifyCallback);
                }
            }
            catch (System.Exception)
            {
                Console.WriteLine("STREAM_NONE SetDecoderRenderCallback Exception!");
            }

            SetStatus(streamType, !this._isChanging);
            if (this._isChanging)
            {
                this._isChanging = false;
            }
        }

        /// <summary>
        /// Toggles between Fill and Uniform for a bound channel, keeps bIsStretched in step and
        /// refreshes the button icon. The image's resulting size change can re-fit motion windows
        /// in renderImage_SizeChanged.
        /// </summary>
        private void ChangeStretchType()
        {
            if (!this.IsChInfoValid)
            {
                return;
            }

            switch (this.renderImage.Stretch)
            {
                case Stretch.Uniform:
                    this.renderImage.Stretch = Stretch.Fill;
                    this.msAction = MotionAction.renderImageStretch;
                    this.bIsStretched = true;
                    SetStretchTypeImage();
                    break;
                case Stretch.Fill:
                    this.renderImage.Stretch = Stretch.Uniform;
                    this.msAction = MotionAction.renderImageStretch;
                    this.bIsStretched = false;
                    SetStretchTypeImage();
                    break;
            }
        }

        /// <summary>
        /// Toggles this tile's audio and keeps one audio tile per grid: live tiles use the live
        /// tab's grid and playback tiles the playback grid. Turning audio on passes this tile and
        /// the previous audio tile to PlayAudio, clears the previous tile's flag and records this
        /// one. Turning it off mutes this channel and empties the slot.
        /// </summary>
        public void ChangeAudioStatus()
        {
            this.IsPlayAudio = !this.IsPlayAudio;
            SetAudioImage(this._status);

            DisplayGrid audioDisplayGrid = null;
            switch (this._currentType)
            {
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE:
                    audioDisplayGrid = VMS.ChromeTab.ChromeTabControl.GetItemList()
                        .OfType<VMS.TabItems.LiveView.TabItemLiveView>().FirstOrDefault().displayGrid;
                    break;
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB:
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB:
                case CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_FILE_PB:
                    audioDisplayGrid = VMS.TabItems.Playback.TabItemPlayback.Instance.PlaybackDisplayGrid;
                    break;
                default:
                    return;
            }

            if (audioDisplayGrid == null)
            {
                return;
            }

            if (this.IsPlayAudio)
            {
                audioDisplayGrid.PlayAudio(this, audioDisplayGrid.PlayAudioDisplayContent);
                if (audioDisplayGrid.PlayAudioDisplayContent != null)
                {
                    audioDisplayGrid.PlayAudioDisplayContent.IsPlayAudio = false;
                }
                audioDisplayGrid.PlayAudioDisplayContent = this;
            }
            else
            {
                audioDisplayGrid.MuteChAudio(this._siteUid, this._channelIdx, this._currentType);
                audioDisplayGrid.PlayAudioDisplayContent = null;
            }
        }

        /// <summary>
        /// Copies the current decoded frame into a WriteableBitmap while the native image is
        /// locked, then unlocks it. When zoomed, the bitmap is cropped to the visible area before
        /// the snapshot dialog opens. Live tiles and sub-stream playback read the regular decoded
        /// image, and main-stream playback reads the HD image. Any exception closes the attempt
        /// quietly.
        /// </summary>
        private void OpenSnapshotDialog()
        {
            if (!this.IsChInfoValid)
            {
                return;
            }

            CMSSDK.SIZE imageSize = new CMSSDK.SIZE(0, 0);
            IntPtr pImage = IntPtr.Zero;

            try
            {
                if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE ||
                    this._chSetStreamType == CMSSDK.STREAM_TYPE.STREAM_SUB)
                {
                    // An empty pointer or a zero size still unlocks before returning, so every
                    // lock is paired with an unlock.
                    pImage = LockDecodedImage(_siteUid, _channelIdx, imageSize, (int)_currentType);
                    if (IntPtr.Zero == pImage || imageSize.cx == 0 || imageSize.cy == 0)
                    {
                        UnlockDecodedImage(_siteUid, _channelIdx, (int)_currentType);
                        return;
                    }
                }
                else
                {
                    pImage = LockHDDecodedImage(_siteUid, _channelIdx, imageSize, (int)_currentType);
                    if (IntPtr.Zero == pImage || imageSize.cx == 0 || imageSize.cy == 0)
                    {
                        UnlockHDDecodedImage(_siteUid, _channelIdx, (int)_currentType);
                        return;
                    }
                }

                // The frame is read as 32-bit premultiplied BGRA using the bitmap's own stride, so
                // the source buffer must have the same row pitch. For example, a frame 1920 wide
                // gives 7680 bytes per row.
                WriteableBitmap bitmap = new WriteableBitmap(imageSize.cx, imageSize.cy, 96, 96, PixelFormats.Pbgra32, null);
                bitmap.WritePixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), pImage, bitmap.BackBufferStride * imageSize.cy, bitmap.BackBufferStride);
                if (this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE ||
                    this._chSetStreamType == CMSSDK.STREAM_TYPE.STREAM_SUB)
                {
                    UnlockDecodedImage(_siteUid, _channelIdx, (int)_currentType);
                }
                else
                {
                    UnlockHDDecodedImage(_siteUid, _channelIdx, (int)_currentType);
                }

                // Device time counts seconds from the 1970 epoch, so 86400 means one day after it;
                // a zero device time falls back to the application clock.
                DateTime snapshotTime = 0 != this._channelInfo.lDeviceTime ?
                    new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(this._channelInfo.lDeviceTime) :
                    DigitalClock.Instance.CurTime;

                VMS.TabItems.LiveView.View view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
                // Live snapshots need this slot's camera entry; playback can continue with a null
                // camera.
                if (view == null && this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                {
                    return;
                }

                VMS.TabItems.LiveView.CameraData camData = view != null ? view.CameraList.FirstOrDefault(c => c.nViewIdx == nViewOrder) : null;
                if (camData == null && this._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                {
                    return;
                }

                CroppedBitmap croppedBitmap = null;
                // Maps the visible viewport back to frame pixels. The ratio is frame pixels per
                // displayed unit at this zoom, and the origin is the pan offset plus the centring
                // margin, negated and scaled. For example, a frame 1920 wide, an image 960 wide
                // and zoom 2 give ratioX 1, so pan X -500 with no margin starts the crop at X 500.
                // The width is clipped to what remains of the frame.
                if (this._isZooming)
                {
                    double zoom = this._scaleTransform.ScaleX;
                    double ratioX = bitmap.PixelWidth / this.renderImage.ActualWidth / zoom;
                    double ratioY = bitmap.PixelHeight / this.renderImage.ActualHeight / zoom;
                    Vector margin = new Vector(
                        Math.Abs(this.renderImage.ActualWidth - this.renderBorder.ActualWidth) / 2,
                        Math.Abs(this.renderImage.ActualHeight - this.renderBorder.ActualHeight) / 2);
                    Point origin = new Point(
                        ratioX * -(this._currentPanPoint.X + margin.X),
                        ratioY * -(this._currentPanPoint.Y + margin.Y));
                    double cropWidth = ratioX * this.renderBorder.ActualWidth;
                    double cropHeight = ratioY * this.renderBorder.ActualHeight;
                    if (cropWidth > bitmap.PixelWidth - origin.X)
                    {
                        cropWidth = bitmap.PixelWidth - origin.X;
                    }
                    if (cropHeight > bitmap.PixelHeight - origin.Y)
                    {
                        cropHeight = bitmap.PixelHeight - origin.Y;
                    }
                    croppedBitmap = new CroppedBitmap(bitmap, new Int32Rect((int)origin.X, (int)origin.Y, (int)cropWidth, (int)cropHeight));
                }

                VMS.Dialogs.Snapshot.SnapshotDialog dialog = null;
                if (croppedBitmap != null)
                {
                    dialog = new VMS.Dialogs.Snapshot.SnapshotDialog(croppedBitmap, camData, snapshotTime);
                }
                else
                {
                    dialog = new VMS.Dialogs.Snapshot.SnapshotDialog(bitmap, camData, snapshotTime);
                }
                dialog.ShowDialog();
                // Focus returns to the owning window after the modal dialog closes.
                Window.GetWindow(this).Focus();
            }
            catch (System.Exception)
            {
                Console.WriteLine("SnapshotDialog Exception!");
            }
        }

        /// <summary>
        /// Clears the binding without calling the decoder and repaints the tile as stopped.
        /// </summary>
        public void SetInfoEmpty()
        {
            this._siteUid = -1;
            this._channelIdx = -1;
            this._siteInfo = null;
            this._chSetStreamType = CMSSDK.STREAM_TYPE.STREAM_NONE;
            this._status = DisplayContentStatus.STOP_STREAM;
        }

        public void SetCurrentType(CMSSDK.VIEW_PLAY_TYPE type) { this._currentType = type; }

        public void SetPbType(VMS.TabItems.Playback.PbType type)
        {
            _pbType = type;
        }
        public void SetSiteInfo(SiteInfo info)
        {
            this._siteInfo = info;
        }


        public SiteInfo GetSiteInfo()
        {
            return this._siteInfo;
        }

        public int GetChannelIdx()
        {
            return this._channelIdx;
        }

        public void SetLocalPbInfo(string siteName, string deviceType)
        {
            LocalSiteName = siteName;
            LocalDeviceType = deviceType;
        }

        /// <summary>
        /// Refreshes a bound channel's event state from native channel info. Video loss is updated
        /// first. Then, only when the device time has moved, it handles resolution changes, the
        /// channel name, the title, alarm, motion with pop-up and warning sound, recording, dewarp
        /// options and motion values. A begin event is logged only when its icon is hidden and the
        /// flag is now set, so the icons also serve as previous-state flags.
        /// </summary>
        public void GetChannelInfo()
        {
            SiteInfo siteInfo = this._siteInfo;

            if (siteInfo == null)
                return;
            
            var channelList = siteInfo.ChannelList;

            if (channelList == null)
                return;

            int current = this._channelIdx;     
            if (current < 0) 
                return;

            // Playback-busy tiles and indexes beyond the channel list are skipped.
            if (DisplayContentStatus.PB_PLAYING == this._status ||
                current >= channelList.Count())
                return;

            long prevDeviceTime = this._channelInfo.lDeviceTime;

            ChannelInfo ichannelInfo = channelList[current];

            try
            {
                if (m_ChannelInfoPointer == IntPtr.Zero)
                    return;

                // Each call copies the native struct, so _channelInfo is a snapshot. A throwing
                // copy leaves the previous snapshot in place and the checks below run on it.
                this._channelInfo = (CMSSDK.stChannelInfo)Marshal.PtrToStructure(m_ChannelInfoPointer, typeof(CMSSDK.stChannelInfo));
            }
            catch (System.Exception)
            {
                Console.WriteLine("GetChannelInfo Exception");
            }

            if (this.videoLossImage.Visibility == Visibility.Collapsed)
            {
                if (_channelInfo.isVideoLoss)
                {
                    AddEventLog("Event video loss begin");
                }
            }

            this.videoLossImage.Visibility = (this._channelInfo.isVideoLoss) ? Visibility.Visible : Visibility.Collapsed;

            // An unchanged or zero device time means no new data, so everything below waits for
            // the next tick; video loss above has still been updated.
            if (prevDeviceTime == this._channelInfo.lDeviceTime || 0 == this._channelInfo.lDeviceTime)
                return;

            if (siteInfo.eType == CMSSDK.DeviceType.IPcam ||
                siteInfo.eType == CMSSDK.DeviceType.ONVIF)
            {
                if (ichannelInfo.CamType == CMSSDK.CAMERA_TYPE.FishEye)
                {
                    // A fisheye IP or ONVIF camera whose main or sub resolution changed gets a
                    // site command. Any resolution change also refreshes the camera info dialog.
                    if (this._prevWidth != this._channelInfo.iWidth ||
                       this._prevHeight != this._channelInfo.iHeight ||
                       this._prevSubWidth != this._channelInfo.iSubWidth ||
                       this._prevSubHeight != this._channelInfo.iSubHeight)
                    {
                        try
                        {
                            SiteManager.SendCommand(IntPtr.Zero, 27, IntPtr.Zero, 0, _siteUid, null, false);
                        }
                        catch (System.Exception)
                        {
                            Console.WriteLine("SendCommand Exception");
                        }
                    }
                }
            }
            if (this._prevWidth != this._channelInfo.iWidth ||
               this._prevHeight != this._channelInfo.iHeight ||
               this._prevSubWidth != this._channelInfo.iSubWidth ||
               this._prevSubHeight != this._channelInfo.iSubHeight)
            {

                VMS.TabItems.LiveView.CameraInfoDlg.instance.autoChangeResolutionInfo();
            }

            this._prevWidth = this._channelInfo.iWidth;
            this._prevHeight = this._channelInfo.iHeight;
            this._prevSubWidth = this._channelInfo.iSubWidth;
            this._prevSubHeight = this._channelInfo.iSubHeight;

            // The device's channel name overwrites the stored one, so renames on the device show
            // up in the list.
            if (this._channelInfo.sChannelName != ichannelInfo.ChannelName)
            {
                ichannelInfo.ChannelName = this._channelInfo.sChannelName;
            }

            this.SetConnectedUI(siteInfo.SiteName, this._channelInfo.sChannelName);
            this.eventPanel.Visibility = Visibility.Visible;


            // Alarm begins on a rising edge, when the icon is hidden and the flag is set. That
            // edge is logged and, if enabled, sent as an e-mail notification once.
            if (this.alarmImage.Visibility == Visibility.Collapsed)
            {
                if (_channelInfo.isAlarm)
                {
                    AddEventLog("Event alarm begin");

                    if (VMS.TabItems.VMSConfig.TabItemVMSConfig.Instance.ApplyEmailNotification)
                        VMS.TabItems.VMSConfig.TabItemVMSConfig.Instance.EventNotification(
                            channelList[current].IndStreamServer, CMSSDK.EVENT_TYPE.EVENT_TYPE_ALARM,
                            UIFunctions.GetCamTypeString(siteInfo.eType, channelList[current].CamType));
                }
            }
            this.alarmImage.Visibility = ((this._channelInfo.isAlarm) ? Visibility.Visible : Visibility.Collapsed);

            // Motion begins on a rising edge. That edge is logged, optionally sent by e-mail,
            // raises a single-view pop-up when pop-ups are on and the grid is not in edit mode,
            // and plays the camera's warning sound when event audio is on and the camera has
            // audio.
            if (this.motionImage.Visibility == Visibility.Collapsed)
            {
                if (_channelInfo.isMotion)
                {
                    AddEventLog("Event motion begin");
                    if (VMS.TabItems.VMSConfig.TabItemVMSConfig.Instance.ApplyEmailNotification)
                        VMS.TabItems.VMSConfig.TabItemVMSConfig.Instance.EventNotification(
                            channelList[current].IndStreamServer, CMSSDK.EVENT_TYPE.EVENT_TYPE_MOTION,
                            UIFunctions.GetCamTypeString(siteInfo.eType, channelList[current].CamType));

                    if (VMS.TabItems.VMSConfig.EventSetupDataGrid.EventPopUp_Enable &&
                        _displayGrid.editBtn.IsChecked == false)
                    {
                        EventPopUp(channelList[current].IndStreamServer, true);
                    }

                    if (VMS.TabItems.VMSConfig.EventSetupDataGrid.EventAudio_Enable &&
                        GetEventData(channelList[current].IndStreamServer).Audio)
                    {
                        GetDisplayGrid().WarningAudioPlay(true, GetEventData(channelList[current].IndStreamServer).AudioFilePath);
                    }
                }
            }

            // On a falling edge of motion the pop-up layout is restored if pop-ups are on and the
            // view is in single split. The warning sound stops if this camera's event entry has
            // audio.
            if (this.motionImage.Visibility == Visibility.Visible && !_channelInfo.isMotion)
            {
                if (VMS.TabItems.VMSConfig.EventSetupDataGrid.EventPopUp_Enable &&
                    VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.SplitMode == eSpiltMode.split_1)
                {
                    EventPopUp(channelList[current].IndStreamServer, false);
                }

                if (GetEventData(channelList[current].IndStreamServer).Audio)
                {
                    GetDisplayGrid().WarningAudioPlay(false, null);
                }
            }
            // The motion icon appears only when the event setup enables motion for this camera.
            SetMotionImageVisibility(_channelInfo.isMotion, channelList[current].IndStreamServer);

            try
            {
                // Recording status is shown only while a main or sub stream is displayed.
                if (this._status == DisplayContentStatus.MAIN_STREAM ||
                    this._status == DisplayContentStatus.SUB_STREAM)
                {
                    this.recordingImage.Visibility = IsRecording(_siteUid, current) ?
                        Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    this.recordingImage.Visibility = Visibility.Collapsed;
                }
                
            }
            catch (System.Exception)
            {
                Console.WriteLine("IsRecording Exception");
            }

            // Fisheye cameras first show every view item. SetDewarpImage then narrows the items
            // according to the mode read from the library.
            if (CMSSDK.CAMERA_TYPE.FishEye == ichannelInfo.CamType)
            {
                this.dewarp.Visibility = Visibility.Visible;
                this.dewarpNormal.Visibility = Visibility.Visible;
                this.dewarpCeilingPtz.Visibility = Visibility.Visible;
                this.dewarp360.Visibility = Visibility.Visible;
                this.dewarpQuad.Visibility = Visibility.Visible;
                this.dewarp180.Visibility = Visibility.Visible;
                this.dewarpWallPtz.Visibility = Visibility.Visible;
                this.fisheyeImage.Visibility = Visibility.Collapsed;
                try
                {
                    int iDewarpMode = GetDewarpMode(_siteUid, current, (int)_currentType);
                    _dewarpMode = (CMSSDK.DEWARP_MODE)iDewarpMode;
                }
                catch (System.Exception)
                {
                    Console.WriteLine("GetDewarpMode Exception!");
                }
            }
            else
            {
                this.dewarp.Visibility = Visibility.Collapsed;
                this.fisheyeImage.Visibility = Visibility.Collapsed;
                this._dewarpMode = CMSSDK.DEWARP_MODE.DEWARP_MODE_NONE;
            }
            this.SetDewarpImage();
            this.audioPlayingImage.Visibility = (IsPlayAudio) ? Visibility.Visible : Visibility.Collapsed;
            // Remote playback never shows the recording icon.
            if (CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB == _currentType)
            {
                this.recordingImage.Visibility = Visibility.Collapsed;
            }

            this._motionValue = Convert.ToInt32(_channelInfo.motionValue);
            this._motionThreshold = Convert.ToInt32(_channelInfo.motionThreshold);
        }

        /// <summary>
        /// Event setup data is paged. A stream index gives page = index / CamInEventSetupPage and
        /// slot = index % CamInEventSetupPage; for example, 17 with 16 per page is page 1, slot 1.
        /// When motion is reported but this camera's entry has motion off, the icon keeps its
        /// current visibility.
        /// </summary>
        public void SetMotionImageVisibility(bool thisMotion, int StreamIdx)
        {
            if (thisMotion == false)
            {
                this.motionImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                int Zero = StreamIdx / VMS.TabItems.VMSConfig.EventSetupDataGrid.CamInEventSetupPage;
                int One = StreamIdx % VMS.TabItems.VMSConfig.EventSetupDataGrid.CamInEventSetupPage;

                VMS.TabItems.VMSConfig.EventSetupDataGrid.Instance.CheckCameraListCount(StreamIdx + 1);
                if (VMS.TabItems.VMSConfig.EventSetupDataGrid.EventDataList[Zero][One].Motion)
                {
                    this.motionImage.Visibility = Visibility.Visible;
                }
            }    
        }

        /// <summary>
        /// Looks up a camera's event settings with the same page and slot arithmetic as
        /// SetMotionImageVisibility, after updating the list size and the page count.
        /// </summary>
        public VMS.TabItems.VMSConfig.EventPopUpData GetEventData(int StreamIdx)
        {
            VMS.TabItems.VMSConfig.EventSetupDataGrid events = VMS.TabItems.VMSConfig.EventSetupDataGrid.Instance;
            events.CheckCameraListCount(StreamIdx + 1);
            VMS.TabItems.VMSConfig.EventSetupDataGrid.Instance.UpdatePages(events.GetTotalEventDataListCount());
            int Page = StreamIdx / VMS.TabItems.VMSConfig.EventSetupDataGrid.CamInEventSetupPage;
            int Cam = StreamIdx % VMS.TabItems.VMSConfig.EventSetupDataGrid.CamInEventSetupPage;
            return VMS.TabItems.VMSConfig.EventSetupDataGrid.EventDataList[Page][Cam];
        }

        /// <summary>
        /// Starting a pop-up for a camera with motion enabled saves the current split (unless it is
        /// already single) and switches the grid to single view on this tile. Ending it restores
        /// the layout spans and the saved split, and resets the saved indexes.
        /// </summary>
        public void EventPopUp(int StreamIdx, bool popup)
        {
            SplitToolBar st = VMS.TabItems.LiveView.ViewConfig.Instance.pDisPlayGrid.splitToolbar;
            VMS.TabItems.VMSConfig.EventPopUpData ChEventData = GetEventData(StreamIdx);

            if (popup == true)
            {
                if (ChEventData.Motion)
                {
                    VMS.TabItems.VMSConfig.EventSetupDataGrid.EventPopUping = true;
                    CurrentPopUpViewIdx = StreamIdx;

                    st.ShowedView.SplitSpanIndexBefore1 = 0;
                    st.ShowedView.SplitModeBefore1 = st.CurrentSplit;
                    st.ShowedView.SplitFirstIndexBefore1 = 0;

                    if (st.CurrentSplit != eSpiltMode.split_1)
                    {
                        PrePopUpSplit = st.CurrentSplit;
                    }

                    st.SetSplit(eSpiltMode.split_1, this.nViewOrder);
                }
            }
            else
            {
                VMS.TabItems.VMSConfig.EventSetupDataGrid.EventPopUping = false;

                DisplayGrid disPlayGrid = VMS.TabItems.LiveView.ViewConfig.Instance.pDisPlayGrid;
                List<SplitSpan> SpanList = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.GetLayoutSpans(disPlayGrid.SplitSpanModeCombo.SelectedIndex);
                st.SetSplit(SpanList, st.ShowedView.SplitSpanIndexBefore1, PrePopUpSplit, st.ShowedView.SplitFirstIndexBefore1);

                st.ShowedView.SplitMode = this.PrePopUpSplit;
                st.ShowedView.SplitSpanIndexBefore1 = 0;
                st.ShowedView.SplitModeBefore1 = eSpiltMode.split_0;
                st.ShowedView.SplitFirstIndexBefore1 = 0;
            }
        }

        #endregion

        #region Method - Util

        public int GetSiteUid()
        {
            return _siteUid;
        }

        public bool IsPbPlayingStatus()
        {
            return (_status == DisplayContentStatus.PB_PLAYING);
        }
        public int GetChannlIdx()
        {
            return _channelIdx;
        }

        public CMSSDK.VIEW_PLAY_TYPE GetCurrentType()
        {
            return _currentType;
        }

        public bool IsConnected()
        {
            if (_siteInfo == null)
                return false;


            return _siteInfo.IsConnected;
        }

        private void GetChannelInfo_Local()
        {

            this.eventPanel.Visibility = Visibility.Visible;

            this.alarmImage.Visibility = (this._localChInfo.isAlarm) ? Visibility.Visible : Visibility.Collapsed;
            this.motionImage.Visibility = (this._localChInfo.isMotion) ? Visibility.Visible : Visibility.Collapsed;
            this.videoLossImage.Visibility = (this._localChInfo.isVideoLoss) ? Visibility.Visible : Visibility.Collapsed;

            bool bIsFisheye = false;
            try
            {
                bIsFisheye = IsFisheyeLocal(_siteUid, _channelIdx, _chSetStreamType == CMSSDK.STREAM_TYPE.STREAM_MAIN ? true : false);
            }
            catch (System.Exception)
            {
                Console.WriteLine("IsFisheyeLocal Exception");
            }
            this.fisheyeImage.Visibility = (bIsFisheye) ? Visibility.Visible : Visibility.Collapsed;
            if (bIsFisheye)
            {
                int iDewarpMode = GetDewarpModeLocal(_siteUid, (int)_currentType, _chSetStreamType == CMSSDK.STREAM_TYPE.STREAM_MAIN ? true : false);
                _dewarpMode = (CMSSDK.DEWARP_MODE)iDewarpMode;
            }
            else
            {
                this._dewarpMode = CMSSDK.DEWARP_MODE.DEWARP_MODE_NONE;
            }
            this.SetDewarpImage();

            this.audioPlayingImage.Visibility = (IsPlayAudio) ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ChangeStatus(bool bPbPlaying, bool bNoCamera = false)
        {
            if (bNoCamera)
            {
                this._status = DisplayContentStatus.NO_CAMERA;
            }
            else if (bPbPlaying)
            {
                this._status = DisplayContentStatus.PB_PLAYING;
            }
            else
            {
                this._status = DisplayContentStatus.NO_VIDEO;
            }
        }

        /// <summary>
        /// Zooms about a point. The point is mapped back through the current transforms to image
        /// coordinates, the new factor is rounded and clamped to 1..10, and the pan is chosen so
        /// the same image point stays under the cursor. For example, from 1x with the cursor at
        /// (100, 50), zooming to 2x gives a pan of (100 - 200, 50 - 100) = (-100, -50).
        /// </summary>
        private void DoZoom(double zoomValue, Point physicalPoint, bool isDelta = true, bool doAnimation = true)
        {
            Point zoomSpot = _transformGroup.Inverse.Transform(physicalPoint);

            double currentZoom = this._scaleTransform.ScaleX;

            if (isDelta)
            {
                currentZoom += zoomValue;
            }
            else
            {
                currentZoom = zoomValue;
            }

            // Rounding keeps zoom at whole factors. A request below 1 becomes 1, and one above 10,
            // such as 11, becomes 10.
            currentZoom = Math.Round(currentZoom);
            if (currentZoom < 1) { currentZoom = 1; }
            else if (currentZoom > 10) { currentZoom = 10; }

            this.zoomRate.Text = "X" + currentZoom.ToString("0");
            // The zoom label reads like "X3" and is hidden at 1x.
            this.zoomRate.Visibility = (1 == currentZoom) ? Visibility.Collapsed : Visibility.Visible;
            // The requested decoder size grows with the zoom; for example, 640x480 at 2x becomes
            // 1280x960. It takes effect at the next registration that uses the zoomed size.
            this._zoomedRenderSize = new CMSSDK.SIZE((int)(this._renderSize.cx * currentZoom), (int)(this._renderSize.cy * currentZoom));

            if (doAnimation)
            {
                // Compose blends the new animation with any running one, so rapid wheel steps do
                // not jump.
                _scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, CreateAnimation(currentZoom), HandoffBehavior.Compose);
                _scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(currentZoom), HandoffBehavior.Compose);
            }
            else
            {
                // Existing animations are removed first, because an active animation would
                // override the local value set next.
                _scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                _scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                _scaleTransform.SetValue(ScaleTransform.ScaleXProperty, currentZoom);
                _scaleTransform.SetValue(ScaleTransform.ScaleYProperty, currentZoom);
            }

            DoPan(currentZoom, new Point(
                physicalPoint.X - zoomSpot.X * currentZoom,
                physicalPoint.Y - zoomSpot.Y * currentZoom), doAnimation
            );
        }

        /// <summary>
        /// Clamps the translation so the scaled image always covers the viewport: X stays between
        /// width - width * zoom and 0, and Y likewise. At 1x the pan is forced to 0. For example,
        /// width 400 at 3x allows X from -800 to 0, so -900 becomes -800.
        /// </summary>
        private void DoPan(double currentZoom, Point position, bool doAnimation = true)
        {
            if (1 == currentZoom)
            {
                position.X = position.Y = 0;
            }
            else
            {
                double maxWidthLimit = (this.renderImage.ActualWidth - this.renderImage.ActualWidth * currentZoom);
                double maxHeightLimit = (this.renderImage.ActualHeight - this.renderImage.ActualHeight * currentZoom);

                if (position.X > 0)
                {
                    position.X = 0;
                }
                else if (position.X < maxWidthLimit)
                {
                    position.X = maxWidthLimit;
                }

                if (position.Y > 0)
                {
                    position.Y = 0;
                }
                else if (position.Y < maxHeightLimit)
                {
                    position.Y = maxHeightLimit;
                }
            }
            if (doAnimation)
            {
                _translateTransform.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(position.X), HandoffBehavior.Compose);
                _translateTransform.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(position.Y), HandoffBehavior.Compose);
            }
            else
            {
                _translateTransform.BeginAnimation(TranslateTransform.XProperty, null);
                _translateTransform.BeginAnimation(TranslateTransform.YProperty, null);
                _translateTransform.SetValue(TranslateTransform.XProperty, position.X);
                _translateTransform.SetValue(TranslateTransform.YProperty, position.Y);
            }

            // Stored after clamping. renderImage_SizeChanged rescales it, and OpenSnapshotDialog
            // uses it to find the visible area.
            this._currentPanPoint = position;
        }

        /// <summary>
        /// A 100 ms animation that speeds up over its first tenth and slows down over the remaining
        /// nine tenths. It holds its end value and is frozen so it can be shared.
        /// </summary>
        private static DoubleAnimation CreateAnimation(double toValue)
        {
            DoubleAnimation da = new DoubleAnimation(toValue, new Duration(TimeSpan.FromMilliseconds(100)));
            da.AccelerationRatio = 0.1;
            da.DecelerationRatio = 0.9;
            da.FillBehavior = FillBehavior.HoldEnd;
            da.Freeze();
            return da;
        }

        private void AddOperatorLog(string name, string type, string ip, string viewGroup, string description)
        {
            // Entries go under the live-view tab when the grid is integrated with the view,
            // otherwise under the playback tab.
            VMS.ChromeTab.eTabName eTab = DisplayGridDragDrop.GetIsIntegrateWithView(this._displayGrid) ?
                    VMS.ChromeTab.eTabName.LiveView :
                    VMS.ChromeTab.eTabName.Playback;

            VMSLog.Instance.AddOperatorLogItem(
                eTab,
                name, type, description,
                false,
                ip, false
            );
        }

        /// <summary>
        /// Event log lines are stamped with device time formatted as year/month/day and 24-hour
        /// time, together with the tile's current title texts and the site's address and type.
        /// Unbound tiles log nothing.
        /// </summary>
        private void AddEventLog(string description)
        {
            if (!this.IsChInfoValid)
            {
                return;
            }

            string sEventTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(this._channelInfo.lDeviceTime).ToString("yyyy/MM/dd   HH:mm:ss");
            VMSLog.Instance.AddEventLogItem(sEventTime, this.siteNameText.Text, this.channelNameText.Text, this._siteInfo.sIP, this._siteInfo.eType, description);
        }

        /// <summary>
        /// Creates the arrow adorner on first use, then moves and turns it to the given point and
        /// angle.
        /// </summary>
        private void ShowDewarpMoveAdorner(UIElement source, Point location, double angle)
        {
            if (null == this._dewarpMoveAdorner)
            {
                System.Windows.Documents.AdornerLayer adornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(source);
                this._dewarpMoveAdorner = new DewarpMoveAdorner(source, adornerLayer);
            }
            this._dewarpMoveAdorner.SetPosition(location.X, location.Y, angle);
        }

        private void RemoveDewarpMoveAdorner()
        {
            if (null != this._dewarpMoveAdorner)
            {
                this._dewarpMoveAdorner.Detach();
                this._dewarpMoveAdorner = null;
            }
        }
        #endregion

        #region Method - MotionWindow

        /// <summary>
        /// MotionAction records the last action that affects motion-window layout. Rotated and
        /// ApplyClicked make the next non-zero resize remap mwGridNumber through
        /// mFitDisplayImage_Rotate. ImageRotation is the rotation the camera applies to its own
        /// video.
        /// </summary>
        public enum MotionAction { Non, Rotated, splitMode_1, ApplyClicked, VMSMaximize ,renderImageStretch}
        public enum ImageRotation { Non, mirror, Flip, degrees_90, degrees_180, degrees_270 }
        private MotionAction msAction = MotionAction.Non;

        public void SetMotionSetupAction(MotionAction msa) 
        {
            this.msAction = msa;
        }

        private ImageRotation thisVideoRotation;
        public ImageRotation GetThisVideoRotation()
        {
            return thisVideoRotation;
        }

        /// <summary>
        /// Maps a rotation setting string to ImageRotation. An unrecognised string leaves the
        /// previous value in place.
        /// </summary>
        public void SetVideoRotaitonEnum(string Rotation)
        {
            switch (Rotation)
            {
                case "0":
                    thisVideoRotation = ImageRotation.Non;
                    break;
                case "mirror":
                    thisVideoRotation = ImageRotation.mirror;
                    break;
                case "flip":
                    thisVideoRotation = ImageRotation.Flip;
                    break;
                case "clockwi":
                    thisVideoRotation = ImageRotation.degrees_90;
                    break;
                case "rotate":
                    thisVideoRotation = ImageRotation.degrees_180;
                    break;
                case "counter":
                    thisVideoRotation = ImageRotation.degrees_270;
                    break;
            }
        }

        /// <summary>
        /// Marks a rotation as pending unless an apply is already pending. It then switches each
        /// motion window's template between the upright and the sideways variant, based on the new
        /// angle.
        /// </summary>
        private void _rotateTransform_Changed(object sender, EventArgs e)
        {
            int thirdOffset = (int)this._rotateTransform.Angle - 90;

            if (this.msAction != MotionAction.ApplyClicked)
            {
                this.msAction = MotionAction.Rotated;
            }
            if (thirdOffset < 0)
            {
                thirdOffset = 270;
            }
            switch ((int)this._rotateTransform.Angle)
            {
                case 0:
                case 180:
                case 360:
                    foreach (ContentControl cc in this.MotionWindowCanvas.Children)
                    {
                        cc.Template = (ControlTemplate)FindResource("DesignerItemTemplate_0_180_360");
                    }
                    break;
                case 90:
                case 270:
                    foreach (ContentControl cc in this.MotionWindowCanvas.Children)
                    {
                        cc.Template = (ControlTemplate)FindResource("DesignerItemTemplate_90_270");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same behaviour as the render border's wheel handler, but digital zoom positions are
        /// measured relative to MotionWindowCanvas and centred against it.
        /// </summary>
        private void MotionWindowCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this._isDewarping)
            {
                double amount = e.Delta > 0 ? 0.1 : -0.1;
                int quadrant = GetQuadrantOnRenderImage(e.GetPosition(this.renderImage));

                try
                {
                    SetDewarpZoom(this._siteUid, this._channelIdx, (int)this._chSetStreamType - 1, (int)_currentType, quadrant, amount);
                }
                catch (System.Exception)
                {
                    Console.WriteLine("SetDewarpZoom Exception");
                }
            }
            else if (_displayGrid.editBtn.IsChecked != true &&
                (this._status == DisplayContentStatus.MAIN_STREAM || this._status == DisplayContentStatus.SUB_STREAM))
            {
                // 줌
                double amount = e.Delta > 0 ? 1 : -1;
                Point mousePosition = e.GetPosition(MotionWindowCanvas);
                
                mousePosition.X -= Math.Abs(this.renderImage.ActualWidth - this.MotionWindowCanvas.ActualWidth) / 2;
                mousePosition.Y -= Math.Abs(this.renderImage.ActualHeight - this.MotionWindowCanvas.ActualHeight) / 2;
                DoZoom(amount, mousePosition, true, true);
            }
        }

        /// <summary>
        /// A double click while dewarping resets to normal view. Otherwise the press starts a pan,
        /// capturing the mouse on the canvas, or a dewarp drag, just as on the render border.
        /// </summary>
        private void MotionWindowCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
           if (e.ClickCount == 2)
            {
                if (_isDewarping)
                    {
                        ResetDewarp();
                    }
            }  
            else if (this._isZooming)
            {
                this._startOffset = new Point(this._translateTransform.X, this._translateTransform.Y);
                this._isMouseDown = true;
                this._panStartPoint = e.GetPosition(MotionWindowCanvas);
                this.MotionWindowCanvas.CaptureMouse();
            }  
            else if (this._isDewarping && this._viewMode != CMSSDK.VIEW_MODE.VIEW_MODE_180)
            {
                this._isMouseDown = true;
                this._panStartPoint = e.GetPosition(this.renderImage);
                Task.Factory.StartNew(() =>
                {
                    this.SetDewarpPosition(isMoving: false, isClean: true);
                });
            }
        }

        /// <summary>
        /// Ends a press on the motion canvas, with the same steps as the render border's mouse-up
        /// handler.
        /// </summary>
        private void MotionWindowCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._isMouseDown)
            {
                this._isMouseDown = false;
                if (this._isMouseDrag)
                {
                    this._isMouseDrag = false;
                    if (this._setDewarpPositionTimer != null)
                    {
                        this._setDewarpPositionTimer.Dispose();
                        this._setDewarpPositionTimer = null;
                    }
                    Task.Factory.StartNew(() =>
                    {
                        this.SetDewarpPosition(isMoving: false, isClean: true);
                    });
                    RemoveDewarpMoveAdorner();
                }
                else if (_isDewarping)
                {
                    Task.Factory.StartNew(() =>
                    {
                        this.SetDewarpPosition(isMoving: false, isClean: false);
                    });
                }
                this.Cursor = Cursors.Arrow;
                this.MotionWindowCanvas.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Same drag handling as on the render border; when not dewarping, positions are measured
        /// on the canvas to match the press point.
        /// </summary>
        private void MotionWindowCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point position = this._isDewarping ? e.GetPosition(this.renderImage) : e.GetPosition(MotionWindowCanvas);

            if (this._isMouseDown && e.LeftButton == MouseButtonState.Pressed &&
                VMS.ChromeTab.DragDropUtilities.IsMovementBigEnough(this._panStartPoint, position))
            {
                this._isMouseDrag = true;
                if (this._isDewarping)
                {
                    lock (this._currentOffsetLock)
                    {
                        this._currentOffset = Point.Subtract(position, this._panStartPoint);
                    }
                    if (CMSSDK.VIEW_MODE.VIEW_MODE_360 == this._viewMode)
                    {
                        if (CMSSDK.DEWARP_MODE.DEWARP_MODE_BACKEND_CEILING == this._dewarpMode ||
                            CMSSDK.DEWARP_MODE.DEWARP_MODE_BACKEND_WALL == this._dewarpMode)
                        {
                            if (90 == this._rotateTransform.Angle ||
                                270 == this._rotateTransform.Angle)
                            {
                                this.Cursor = Cursors.ScrollNS;
                            }
                            else
                            {
                                this.Cursor = Cursors.ScrollWE;
                            }
                            this.SetDewarpPosition(isMoving: true, isClean: false);
                        }
                    }
                    else
                    {
                        int quadrant = GetQuadrantOnRenderImage(this._panStartPoint);
                        if ((CMSSDK.VIEW_MODE.VIEW_MODE_CEILING_PTZ == this._viewMode && 0 == quadrant) ||
                             (CMSSDK.VIEW_MODE.VIEW_MODE_WALL_PTZ == this._viewMode && 1 < quadrant) ||
                             CMSSDK.VIEW_MODE.VIEW_MODE_QUAD == this._viewMode)
                        {
                            Vector relativeMoveVector = upVector;
                            if (90 == this._rotateTransform.Angle)
                            {
                                relativeMoveVector = rightVector;
                            }
                            else if (180 == this._rotateTransform.Angle)
                            {
                                relativeMoveVector = downVector;
                            }
                            else if (270 == this._rotateTransform.Angle)
                            {
                                relativeMoveVector = leftVector;
                            }
                            ShowDewarpMoveAdorner(_displayGrid, e.GetPosition(this._displayGrid), Vector.AngleBetween(relativeMoveVector, this._currentOffset));
                            if (null == this._setDewarpPositionTimer)
                            {
                                this._setDewarpPositionTimer = new Timer(_setDewarpPositionCallback, this, 0, 33);
                            }
                        }
                    }
                }
                else
                {
                    this.Cursor = Cursors.ScrollAll;
                    DoPan(this._scaleTransform.ScaleX, new Point(
                        position.X - this._panStartPoint.X + this._startOffset.X,
                        position.Y - this._panStartPoint.Y + this._startOffset.Y)
                    );
                }
            }
        }
        /// <summary>
        /// A canvas resize only moves windows. Passing the canvas rather than an Image makes
        /// mFitDisplayImage_SizeChanged skip rescaling their sizes.
        /// </summary>
        private void MotionWindowCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize.IsEmpty == false)
            {
                if (e.NewSize.IsEmpty == false)
                {
                    mFitDisplayImage_SizeChanged(this.MotionWindowCanvas, e.NewSize, e.PreviousSize);
                }
            }
        }
        public List<System.Drawing.Rectangle> Get_mwGridNumber()
        {
            return mwGridNumber;
        }

        /// <summary>
        /// Places one motion window from its grid rectangle. Cell size is the image size divided by
        /// the grid size, offset by half of the canvas-minus-image margin. At 90 and 270 degrees
        /// the image is laid out sideways, so the margins use swapped dimensions. At 180 degrees
        /// the position is measured from the image's far edges. For example, at 0 degrees a 780x580
        /// image in an 800x600 canvas puts rect X 5, Y 5 at (10 + 100, 10 + 100).
        /// </summary>
        public void FitImage(Control designerItem)
        {
            Canvas fCanvas = this.MotionWindowCanvas;
            Image fDInputer = renderImage;
            double rectHeight = fDInputer.ActualHeight / MotionH;
            double rectWidth = fDInputer.ActualWidth / MotionW;
            List<System.Drawing.Rectangle> rectList = this.mwGridNumber;
            // Nothing is placed until windows exist, and a control whose index has no rectangle is
            // ignored.
            if (rectList.Count == 0)
            {
                return;
            }

            int rectIdx = fCanvas.Children.IndexOf(designerItem);
            if(rectIdx >= rectList.Count)
            {
                return;
            }

            double paddingX = 0.0, paddingY = 0.0;
            switch ((int)this._rotateTransform.Angle)
            {
                case 90:
                    paddingX = (fCanvas.ActualWidth-fDInputer.ActualHeight) / 2;                    
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualWidth) / 2;                    
                    Canvas.SetLeft(designerItem, paddingX + rectHeight * rectList[rectIdx].X);
                    Canvas.SetTop(designerItem, paddingY + rectWidth * rectList[rectIdx].Y);
                    break;
                case 180:
                    paddingX = (fCanvas.ActualWidth - fDInputer.ActualWidth) / 2;
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualHeight) / 2;
                    if (rectList[rectIdx].X + rectList[rectIdx].Width == MotionW)
                    {
                        Canvas.SetLeft(designerItem, paddingX + fDInputer.ActualWidth - rectWidth * rectList[rectIdx].Width);
                    }
                    else
                    {
                        Canvas.SetLeft(designerItem, paddingX + fDInputer.ActualWidth - rectWidth * (39 - rectList[rectIdx].X));
                    }
                    if (rectList[rectIdx].Y + rectList[rectIdx].Height == MotionH)
                    {
                        Canvas.SetTop(designerItem, paddingY + fDInputer.ActualHeight - rectHeight * rectList[rectIdx].Height);
                    }
                    else
                    {
                        Canvas.SetTop(designerItem, paddingY + fDInputer.ActualHeight - rectHeight * (29 - rectList[rectIdx].Y));
                    }
                    break;
                case 270:
                    paddingX = (fCanvas.ActualWidth - fDInputer.ActualHeight) / 2;
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualWidth) / 2;
                    Canvas.SetLeft(designerItem, paddingX + rectHeight * rectList[rectIdx].X);
                    Canvas.SetTop(designerItem, paddingY + rectWidth * rectList[rectIdx].Y);
                    break;
                case 0:
                case 360:
                    paddingX = (fCanvas.ActualWidth - fDInputer.ActualWidth) / 2;
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualHeight) / 2;
                    Canvas.SetLeft(designerItem, paddingX + rectWidth * rectList[rectIdx].X);
                    Canvas.SetTop(designerItem, paddingY + rectHeight * rectList[rectIdx].Y);
                    break;
            }

        }

        /// <summary>
        /// When the image is resized, each window is scaled by the width and height ratios (400 to
        /// 800 doubles the width) before FitImage places it again. A canvas resize only places the
        /// windows again.
        /// </summary>
        public void mFitDisplayImage_SizeChanged(UIElement cType, Size NewSize, Size PreviousSize)
        {
            foreach (object obj in this.MotionWindowCanvas.Children)
            {
                ContentControl cc = obj as ContentControl;
                if (cType is System.Windows.Controls.Image)
                {
                    cc.Width = cc.Width * (NewSize.Width / PreviousSize.Width);
                    cc.Height = cc.Height * (NewSize.Height / PreviousSize.Height);
                }
                FitImage(cc);
            }
        }
        /// <summary>
        /// Remaps the grid rectangles in two steps. First, when the camera rotates its own video
        /// and the pending action is not a user rotation, each rectangle is mirrored, flipped or
        /// rotated within the MotionW by MotionH grid, and rescaled by the aspect ratio for 90 and
        /// 270. Then the display angle is applied; after a user rotation the 180, 270 and 0 cases
        /// first undo the previous quarter turn and then apply the new one.
        /// </summary>
        public void mFitDisplayImage_Rotate()
        {
            int angle = (int)this._rotateTransform.Angle;
            if (thisVideoRotation != ImageRotation.Non && msAction != MotionAction.Rotated)
            {
                switch (thisVideoRotation)
                {
                    case ImageRotation.Non:
                        break;
                    case ImageRotation.mirror:
                        for (int i = 0; i < mwGridNumber.Count; i++)
                        {
                            System.Drawing.Rectangle rect = mwGridNumber[i];
                            // A mirror reflects X across the grid width: X' = MotionW - X - Width.
                            // For example, X 5 with width 3 becomes 31.
                            rect = new System.Drawing.Rectangle()
                            {
                                X = MotionW - rect.X - rect.Width,
                                Y = rect.Y,
                                Width = rect.Width,
                                Height = rect.Height
                            };
                            mwGridNumber[i] = rect;
                        }
                        break;
                    case ImageRotation.Flip:
                        for (int i = 0; i < mwGridNumber.Count; i++)
                        {
                            System.Drawing.Rectangle rect = mwGridNumber[i];
                            rect = new System.Drawing.Rectangle()
                            {
                                X = rect.X,
                                Y = MotionH - rect.Y - rect.Height,
                                Width = rect.Width,
                                Height = rect.Height
                            };
                            mwGridNumber[i] = rect;
                        }
                        break;
                    case ImageRotation.degrees_90:
                        for (int i = 0; i < mwGridNumber.Count; i++)
                        {
                            System.Drawing.Rectangle rect = mwGridNumber[i];
                            rect = new System.Drawing.Rectangle()
                            {
                                X = (int)Math.Round(MotionW - (rect.Y + rect.Height) * (double)MotionW / MotionH, 0, MidpointRounding.AwayFromZero),
                                Y = (int)Math.Round(((double)rect.X * MotionH / MotionW), 0, MidpointRounding.AwayFromZero),
                                Width = (int)Math.Round(((double)rect.Height * MotionW / MotionH), 0, MidpointRounding.AwayFromZero),
                                Height = (int)Math.Round(((double)rect.Width * MotionH / MotionW), 0, MidpointRounding.AwayFromZero)
                            };
                            mwGridNumber[i] = rect;
                        }
                        break;
                    case ImageRotation.degrees_180:
                        for (int i = 0; i < mwGridNumber.Count; i++)
                        {
                            System.Drawing.Rectangle rect = mwGridNumber[i];
                            rect = new System.Drawing.Rectangle()
                            {
                                X = MotionW - rect.X - rect.Width,
                                Y = MotionH - rect.Y - rect.Height,
                                Width = rect.Width,
                                Height = rect.Height
                            };
                            mwGridNumber[i] = rect;
                        }
                        break;
                    case ImageRotation.degrees_270:
                        for (int i = 0; i < mwGridNumber.Count; i++)
                        {
                            System.Drawing.Rectangle rect = mwGridNumber[i];
                            rect = new System.Drawing.Rectangle()
                            {
                                X = (int)Math.Round(((double)rect.Y * MotionW / MotionH), 0, MidpointRounding.AwayFromZero),
                                Y = (int)Math.Round(MotionH - (rect.X + rect.Width) * (double)MotionH / MotionW, 0, MidpointRounding.AwayFromZero),
                                Width = (int)Math.Round(((double)rect.Height * MotionW / MotionH), 0, MidpointRounding.AwayFromZero),
                                Height = (int)Math.Round(((double)rect.Width * MotionH / MotionW), 0, MidpointRounding.AwayFromZero)
                            };
                            mwGridNumber[i] = rect;
                        }
                        break;
                }
            }

            switch (angle)
            {
                // A quarter turn clockwise: X' = MotionH - Y - Height, Y' = X, and width and
                // height swap. For example, X 5, Y 5, W 3, H 3 becomes X 21, Y 5.
                case 90:
                    for (int i = 0; i < mwGridNumber.Count; i++)
                    {
                        System.Drawing.Rectangle rect = default(System.Drawing.Rectangle);
                        rect = mwGridNumber[i];
                        rect = mwGridNumber[i];
                        rect = new System.Drawing.Rectangle()
                        {
                            X = MotionH - rect.Y - rect.Height,
                            Y = rect.X,
                            Width = rect.Height,
                            Height = rect.Width
                        };
                        mwGridNumber[i] = rect;
                    }
                    break;
                case 180:
                    for (int i = 0; i < mwGridNumber.Count; i++)
                    {
                        System.Drawing.Rectangle rect = default(System.Drawing.Rectangle);
                        System.Drawing.Rectangle rect2;
                        // After a user rotation the rectangle is still in the 90-degree layout. It
                        // is first turned back into the unrotated layout, the inverse of the 90
                        // case, and then mirrored on both axes.
                        if (msAction == MotionAction.Rotated)
                        {
                            rect.X = (rect2 = mwGridNumber[i]).Y;
                            rect.Y = MotionH - rect2.Width - (rect2 = mwGridNumber[i]).X;
                            rect.Width = rect2.Height;
                            rect.Height = rect2.Width;
                            mwGridNumber[i] = rect;
                        }
                        rect2 = mwGridNumber[i];
                        rect.X = MotionW - rect2.X - rect2.Width;
                        rect.Y = MotionH - rect2.Y - rect2.Height;
                        rect.Width = rect2.Width;
                        rect.Height = rect2.Height;
                        mwGridNumber[i] = rect;
                    }
                    break;
                case 270:
                    for (int i = 0; i < mwGridNumber.Count; i++)
                    {
                        System.Drawing.Rectangle rect = default(System.Drawing.Rectangle);
                        System.Drawing.Rectangle rect2;
                        // After a user rotation the rectangle is still in the 180-degree layout.
                        // The 180 mapping is its own inverse, so applying it first gives the
                        // unrotated layout before the 270 mapping.
                        if (msAction == MotionAction.Rotated)
                        {
                            rect2 = mwGridNumber[i];
                            rect.X = MotionW - rect2.X - rect2.Width;
                            rect.Y = MotionH - rect2.Y - rect2.Height;
                            rect.Width = rect2.Width;
                            rect.Height = rect2.Height;
                            mwGridNumber[i] = rect;
                        }
                        rect2 = mwGridNumber[i];
                        rect.X = rect2.Y;
                        rect.Y = MotionW - rect2.X - rect2.Width;
                        rect.Width = rect2.Height;
                        rect.Height = rect2.Width;
                        mwGridNumber[i] = rect;
                    }
                    break;
                case 0:
                case 360:
                    for (int i = 0; i < mwGridNumber.Count; i++)
                    {
                        System.Drawing.Rectangle rect = default(System.Drawing.Rectangle);
                        System.Drawing.Rectangle rect2;
                        // After a user rotation from 270, the inverse of the 270 mapping brings
                        // the rectangle back to the unrotated layout.
                        if (msAction == MotionAction.Rotated)
                        {
                            rect.X = MotionW - (rect2 = mwGridNumber[i]).Y - rect2.Height;
                            rect.Y = (rect2 = mwGridNumber[i]).X;
                            rect.Width = rect2.Height;
                            rect.Height = rect2.Width;
                            mwGridNumber[i] = rect;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Showing makes visible only the windows whose Tag is YES_Activated (0) or
        /// YES_NonActivated (2); hiding collapses every window. It works on the given tile, which
        /// need not be this one.
        /// </summary>
        public void SetMotionWindowsVisible(VMS.CustomizeUtility.DisplayGrid.DisplayContent dc, bool SetVisible)
        {
            if (SetVisible)
            {
                foreach (ContentControl CCC in dc.MotionWindowCanvas.Children)
                {
                    System.Windows.Shapes.Rectangle rect = CCC.Content as System.Windows.Shapes.Rectangle;
                    if ((int)rect.Tag == 0 || (int)rect.Tag == 2)
                    {
                        CCC.Visibility = Visibility.Visible;
                    }
                }
            }
            else 
            {
                foreach (ContentControl CCC in dc.MotionWindowCanvas.Children)
                {
                    CCC.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The motion context menu opens only with motion setup expanded, this tile selected,
        /// outside playback and on a single click. A tile with a dewarp mode returns first unless
        /// the layout is single split.
        /// </summary>
        private void DisplayContentRenderGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this._dewarpMode != CMSSDK.DEWARP_MODE.DEWARP_MODE_NONE &&
                 _displayGrid.splitToolbar.CurrentSplit != eSpiltMode.split_1)
                return;

            VMS.TabItems.LiveView.DeviceContent dc = VMS.TabItems.LiveView.DeviceContent.Instance;

            if (dc.MotionSetupExp.IsExpanded && (Visibility.Visible == selectedBorder.Visibility) && !_displayGrid.IsPlayback && e.ClickCount == 1)
            {
                this.renderGrid.ContextMenu.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds one motion window from grid edges L, R, T and B, in cells, up to a limit of 10
        /// windows. The edges are first transformed by the camera's own video rotation. The control
        /// is then sized in pixels and placed for the display angle, and the rectangle in displayed
        /// orientation is appended to mwGridNumber so list and canvas indexes stay aligned.
        /// </summary>
        public void AddContentControl(int L, int R, int T, int B, string Enabled)
        {
            if (this.MotionWindowCanvas.Children.Count == 10)
            {
                return;
            }

            Canvas fCanvas = this.MotionWindowCanvas;
            Image fDInputer = renderImage;

            double rectWidth = fDInputer.ActualWidth / MotionW;
            double rectHeight = fDInputer.ActualHeight / MotionH;

            ContentControl rectControl = new ContentControl();
            rectControl.MinWidth = rectWidth;
            rectControl.MinHeight = rectHeight;

            // R and B both zero mean a default window four cells square; for example, (5, 0, 5, 0)
            // becomes L 5, R 9, T 5, B 9.
            if (R == 0 && B == 0)
            {
                R = L + 4;
                B = T + 4;
            }

            switch (thisVideoRotation)
            {
                case ImageRotation.mirror:
                    int mL = L;
                    L = MotionW - R;
                    R = MotionW - mL;
                    break;
                case ImageRotation.Flip:
                    int mT = T;
                    T = MotionH - B;
                    B = MotionH - mT;
                    break;
                case ImageRotation.degrees_90:
                    double mL2 = L;
                    double mR2 = R;
                    // The video is turned a quarter turn: the vertical edges become horizontal
                    // ones and are scaled by MotionW / MotionH. For example, T 0 and B 29 give R
                    // 39 and L 0.
                    R = (int)Math.Round(MotionW - (double)(T * MotionW) / MotionH, 0, MidpointRounding.AwayFromZero);
                    L = R - (int)Math.Round(((double)(B - T) * MotionW) / MotionH, 0, MidpointRounding.AwayFromZero);
                    T = (int)Math.Round(mL2 * MotionH / MotionW, 0, MidpointRounding.AwayFromZero);
                    B = (int)Math.Round(mR2 * MotionH / MotionW, 0, MidpointRounding.AwayFromZero);
                    break;
                case ImageRotation.degrees_180:
                    int mL3 = L;
                    int mT3 = T;
                    int mB3 = B;
                    L = MotionW - R;
                    R = MotionW - mL3;
                    T = MotionH - mB3;
                    B = MotionH - mT3;
                    break;
                case ImageRotation.degrees_270:
                    double mR4L = R;
                    double mL4L = L;
                    L = (int)Math.Round(((double)(T * MotionW) / MotionH), 0, MidpointRounding.AwayFromZero);
                    R = L + (int)Math.Ceiling((double)((B - T) * MotionW) / MotionH);
                    T = (int)Math.Round((double)((MotionW - mR4L) * MotionH) / MotionW, 0, MidpointRounding.AwayFromZero);
                    B = T + (int)Math.Round((double)(mR4L - mL4L) * MotionH / MotionW, 0, MidpointRounding.AwayFromZero);
                    break;
                case ImageRotation.Non:
                    break;
            }

            // The pixel size is the cell count times the cell size; for example, 4 cells of 20 px
            // give 80 px.
            rectControl.Width = (R - L) * rectWidth;
            rectControl.Height = (B - T) * rectHeight;

            double paddingX = 0.0, paddingY = 0.0;

            switch ((int)this._rotateTransform.Angle)
            {
                case 0:
                case 360:
                    paddingX = (fCanvas.ActualWidth - fDInputer.ActualWidth) / 2;
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualHeight) / 2;
                    rectControl.SetValue(Canvas.LeftProperty, paddingX + L * rectWidth);
                    rectControl.SetValue(Canvas.TopProperty, paddingY + T * rectHeight);
                    rectControl.Template = (ControlTemplate)FindResource("DesignerItemTemplate_0_180_360");
                    System.Drawing.Rectangle altNum_0360 = new System.Drawing.Rectangle()
                    {
                        X = L,
                        Y = T,
                        Width = R - L,
                        Height = B - T
                    };
                    mwGridNumber.Add(altNum_0360);
                    break;
                case 90:
                    paddingX = (fCanvas.ActualWidth - fDInputer.ActualHeight) / 2;
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualWidth) / 2;
                    // At 90 degrees the image is turned clockwise, so the window's left edge is
                    // measured back from the image's far side by T, and its top comes from L.
                    rectControl.SetValue(Canvas.LeftProperty, paddingX + fDInputer.ActualHeight - rectControl.Height - T * rectHeight);
                    rectControl.SetValue(Canvas.TopProperty, paddingY + L * rectWidth);
                    rectControl.Template = (ControlTemplate)FindResource("DesignerItemTemplate_90_270");
                    System.Drawing.Rectangle altNum_90270 = new System.Drawing.Rectangle()
                    {
                        X = MotionH - B,
                        Y = L,
                        Width = B - T,
                        Height = R - L
                    };
                    mwGridNumber.Add(altNum_90270);
                    break;
                case 180:
                    paddingX = (fCanvas.ActualWidth - fDInputer.ActualWidth) / 2;
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualHeight) / 2;
                    rectControl.SetValue(Canvas.LeftProperty, paddingX + (fDInputer.ActualWidth - L * rectWidth - rectControl.Width));
                    rectControl.SetValue(Canvas.TopProperty, paddingY + (fDInputer.ActualHeight - T * rectHeight - rectControl.Height));
                    rectControl.Template = (ControlTemplate)FindResource("DesignerItemTemplate_0_180_360");
                    System.Drawing.Rectangle altNum_0180 = new System.Drawing.Rectangle()
                    {
                        X = MotionW - R,
                        Y = MotionH - B,
                        Width = R - L,
                        Height = B - T
                    };
                    mwGridNumber.Add(altNum_0180);
                    break;
                case 270:
                    paddingX = (fCanvas.ActualWidth - fDInputer.ActualHeight) / 2;
                    paddingY = (fCanvas.ActualHeight - fDInputer.ActualWidth) / 2;
                    rectControl.SetValue(Canvas.LeftProperty, paddingX + T * rectHeight);
                    rectControl.SetValue(Canvas.TopProperty, paddingY + fDInputer.ActualWidth - L * rectWidth - rectControl.Width);
                    rectControl.Template = (ControlTemplate)FindResource("DesignerItemTemplate_90_270");
                    System.Drawing.Rectangle altNum270 = new System.Drawing.Rectangle()
                    {
                        X = T,
                        Y = MotionW - R,
                        Width = B - T,
                        Height = R - L
                    };
                    mwGridNumber.Add(altNum270);
                    break;
            }
            System.Windows.Shapes.Rectangle checkRect = new System.Windows.Shapes.Rectangle();

            // Only the exact string "yes" enables the window. The Tag records that state for the
            // later show, add and delete operations.
            if (Enabled == "yes")
            {
                checkRect.Tag = MotionWindowStatus.YES_Activated;
                rectControl.Visibility = Visibility.Visible;
            }
            else
            {
                checkRect.Tag = MotionWindowStatus.NO_Activated;
                rectControl.Visibility = Visibility.Collapsed;
            }
            checkRect.Stroke = new SolidColorBrush(Colors.White);
            checkRect.Opacity = 0.7;
            checkRect.StrokeThickness = 3.1;
            rectControl.Content = checkRect;
            // Every window uses the tile's _rotateTransform instance as its LayoutTransform, so
            // rotating the tile also turns each window's content.
            TransformGroup myTransformGroup = new TransformGroup();
            myTransformGroup.Children.Add(_rotateTransform);
            rectControl.LayoutTransform = myTransformGroup;
            this.MotionWindowCanvas.Children.Add(rectControl);
 
        }

        /// <summary>
        /// Below 10 windows, adds a default window over cells 5 to 8 in both directions. At 10
        /// windows, the first window whose Tag is a NO_ state is set to YES_NonActivated and shown
        /// instead.
        /// </summary>
        private void AddMotionWindow(Object sender, RoutedEventArgs e)
        {
            if (this.mwGridNumber == null)
            {
                this.mwGridNumber = new List<System.Drawing.Rectangle>();
            }

            if (this.MotionWindowCanvas.Children.Count != 10)
            {
                AddContentControl(5, 8, 5, 8, "yes");
            }
            else
            {
                for (int i = 0; i < this.MotionWindowCanvas.Children.Count; ++i)
                {
                    ContentControl cc = this.MotionWindowCanvas.Children[i] as ContentControl;
                    if ((int)(cc.Content as System.Windows.Shapes.Rectangle).Tag == (int)MotionWindowStatus.NO_Activated ||
                        (int)(cc.Content as System.Windows.Shapes.Rectangle).Tag == (int)MotionWindowStatus.NO_NonActivated)
                    {
                        (cc.Content as System.Windows.Shapes.Rectangle).Tag = MotionWindowStatus.YES_NonActivated;
                        cc.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }
            this.renderGrid.ContextMenu.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Deletes the first window whose Tag is YES_Activated (0), together with the rectangle at
        /// the same index. The loop stops right after the removal because the collection has
        /// changed.
        /// </summary>
        private void DeleteSelectedMotionWindow(Object sender, RoutedEventArgs e)
        {
            foreach (var cc in this.MotionWindowCanvas.Children)
            {
                System.Windows.Shapes.Rectangle cc2 = (cc as ContentControl).Content as System.Windows.Shapes.Rectangle;
                if ((int)cc2.Tag == 0)
                {
                    int number = this.MotionWindowCanvas.Children.IndexOf(cc as System.Windows.UIElement);
                    this.MotionWindowCanvas.Children.Remove(cc as System.Windows.UIElement);
                    this.mwGridNumber.RemoveAt(number);
                    break;
                }
            }
            this.renderGrid.ContextMenu.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clears both the canvas and mwGridNumber together, keeping them aligned.
        /// </summary>
        private void DeleteAllMotionWindow(Object sender, RoutedEventArgs e)
        {
            this.MotionWindowCanvas.Children.Clear();
            this.mwGridNumber.Clear();

            this.renderGrid.ContextMenu.Visibility = Visibility.Hidden;
        }
        private void renderGridContextMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            this.renderGrid.ContextMenu.Visibility = Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Native entry points in CMSSDK.dll. uid is the site UID and ch the channel index. Callers
        /// pass the stream enum minus one as streamType and the VIEW_PLAY_TYPE value as viewType.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern bool IsWorkingRenderTarget(IntPtr pRenderTarget);
        /// <summary>
        /// The SIZE argument is marked [Out]. Every call in OpenSnapshotDialog is paired with an
        /// UnlockDecodedImage, or with UnlockHDDecodedImage for the HD variant.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern IntPtr LockDecodedImage(int uid, int ch, [Out] CMSSDK.SIZE pSize, int type);

        [DllImport("CMSSDK.dll")]
        static extern void UnlockDecodedImage(int uid, int ch, int type);

        [DllImport("CMSSDK.dll")]
        static extern IntPtr LockHDDecodedImage(int uid, int ch, [Out] CMSSDK.SIZE pSize, int type);

        [DllImport("CMSSDK.dll")]
        static extern void UnlockHDDecodedImage(int uid, int ch, int type);

        /// <summary>
        /// The delegate is marshalled as a function pointer, and the renderNotifyCallback field
        /// keeps it reachable.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        static extern void SetDecoderRenderCallback(int uid, int ch, int streamType, [In] CMSSDK.SIZE pSize, int viewType,
                [MarshalAs(UnmanagedType.FunctionPtr)]
                CMSSDK.RENDERERNOTIFY_CALLBACK callback);

        [DllImport("CMSSDK.dll")]
        static extern void SetLocalDewarpRenderCallback(int uid, int ch, int streamType, [In] CMSSDK.SIZE pSize, int viewType,
                [MarshalAs(UnmanagedType.FunctionPtr)]
                CMSSDK.RENDERERNOTIFY_CALLBACK callback);


        #region Definition of External Notice Function Call

        [DllImport("CMSSDK.dll")]
        static extern int GetDewarpMode(int uid, int ch, int viewType);

        [DllImport("CMSSDK.dll")]
        static extern int StartDewarpLocal(int uid, Boolean bMain);

        [DllImport("CMSSDK.dll")]
        static extern int StopDewarpLocal(int uid);

        [DllImport("CMSSDK.dll")]
        static extern int GetDewarpModeLocal(int uid, int viewType, Boolean bMain);

        [DllImport("CMSSDK.dll")]
        static extern int GetAvailableViewMode(int uid, int ch, int viewType);

        [DllImport("CMSSDK.dll")]
        static extern int GetViewMode(int uid, int ch, int viewType);

        [DllImport("CMSSDK.dll")]
        static extern void SetViewMode(int uid, int ch, int streamType, int viewType, int mode);

        [DllImport("CMSSDK.dll")]
        static extern void SetDewarpPosition(int uid, int ch, int streamType, int viewType, int quadrant, double width, double height, double x, double y, Boolean isMoving);

        [DllImport("CMSSDK.dll")]
        static extern void SetDewarpZoom(int uid, int ch, int streamType, int viewType, int quadrant, double dZoom);

        [DllImport("CMSSDK.dll")]
        static extern bool GetChannelInfo(int uid, int iCH);
        [DllImport("CMSSDK.dll")]
        static extern IntPtr GetChannelInfoPointer(int uid, int iCH);

        [DllImport("CMSSDK.dll")]
        static extern bool GetChannelInfoLiveStreamServer(int uid, int iCH, ref CMSSDK.stChannelInfoStreamServer outInfo);

        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool GetLocalPbChInfo(int uid, int iCH, ref CMSSDK.stLocalChInfo outInfo);

        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool GetLocalHDPbChInfo(int uid, int iCH, ref CMSSDK.stLocalChInfo outInfo);

        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool IsFisheye(int uid, int ch);

        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool IsFisheyeLocal(int uid, int ch, Boolean bMain);

        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall)]
        static extern bool IsRecording(int uid, int ch);

        [DllImport("CMSSDK.dll")]
        static extern int Render(int uid, int ch, Boolean bIsLive);

        [DllImport("CMSSDK.dll")]
        static extern int LocalRender(int uid, int ch);

        [DllImport("CMSSDK.dll")]
        static extern int LocalDewarpRender(int uid, Boolean bMain);

        [DllImport("CMSSDK.dll")]
        internal static extern bool IsChannelSupportDual(int uid, int ch);

        #endregion

        #region Event Handler

        /// <summary>
        /// Presents the current surface again without a new notification. If a surface is attached,
        /// it is marked dirty, channel info is refreshed and NO_VIDEO is replaced by the stream's
        /// state. Without a surface the time texts and the event panel are cleared.
        /// </summary>
        public void RefreshRenderTarget()
        {
            if (!this.d3dImage.IsFrontBufferAvailable)
            {
                return;
            }

            bool result = false;
            this.d3dImage.Lock();
            if (IntPtr.Zero != this._pD3d9RenderTarget)
            {
                d3dImage.AddDirtyRect(new Int32Rect(0, 0, d3dImage.PixelWidth, d3dImage.PixelHeight));
                result = true;
            }
            this.d3dImage.Unlock();

            if (result)
            {
                this.GetChannelInfo();
                if (this._status == DisplayContentStatus.NO_VIDEO)
                {
                    this.SetStatus(this._chSetStreamType, false);
                }
                this._noVideoCount = 0;
            }
            else
            {
                this.timeMiddleText.Text = string.Empty;
                this.timeText.Text = string.Empty;
                this.eventPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Render callback from the native library. It is ignored while the tile is playback-busy,
        /// and an unbound tile that still holds a surface is stopped. Otherwise a new non-null
        /// surface is validated and set as the back buffer, the current surface is invalidated, and
        /// the first presented frame moves NO_VIDEO to MAIN_STREAM or SUB_STREAM. With no usable
        /// surface the time texts and the event panel are cleared.
        /// </summary>
        private void OnRendererNotified(IntPtr pRenderTarget, IntPtr ptr)
        {
            if (null == this.d3dImage ||
                _status == DisplayContentStatus.PB_PLAYING)
            {
                return;
            }

            if (false == this.IsChInfoValid)
            {
                if (IntPtr.Zero != this._pD3d9RenderTarget)
                {
                    _status = DisplayContentStatus.STOP_STREAM;
                }
                return;
            }

            if (this.d3dImage.IsFrontBufferAvailable)
            {
                bool result = false;
                this.d3dImage.Lock();
                // Only a different, non-null pointer is validated again. The same pointer is just
                // invalidated below, so SetBackBuffer is not repeated on every frame.
                if (IntPtr.Zero != pRenderTarget && pRenderTarget != this._pD3d9RenderTarget)
                {
                    this._pD3d9RenderTarget = pRenderTarget;
                    bool isCurrentTargetValid = false;
                    try
                    {
                        isCurrentTargetValid = IsWorkingRenderTarget(this._pD3d9RenderTarget);
                    }
                    catch (System.Exception)
                    {
                        Console.WriteLine("IsWorkingRenderTarget Exception!");
                    }

                    if (isCurrentTargetValid)
                    {
                        this.d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, this._pD3d9RenderTarget);
                    }
                    else
                    {
                        this._pD3d9RenderTarget = IntPtr.Zero;
                    }
                }
                if (IntPtr.Zero != this._pD3d9RenderTarget)
                {
                    d3dImage.AddDirtyRect(new Int32Rect(0, 0, d3dImage.PixelWidth, d3dImage.PixelHeight));
                    result = true;
                }
                this.d3dImage.Unlock();
                if (result)
                {
                    if (this._status == DisplayContentStatus.NO_VIDEO)
                    {
                        this.SetStatus(this._chSetStreamType, false);
                    }
                    this._noVideoCount = 0;
                }
                else
                {
                    this.timeMiddleText.Text = string.Empty;
                    this.timeText.Text = string.Empty;
                    this.eventPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It sends a moving, non-clean position, which
        /// SetDewarpPosition drops if the previous call has not finished.
        /// </summary>
        private static void OnSetDewarpPosition(object state)
        {
            DisplayContent _this = (DisplayContent)state;
            if (null != _this)
            {
                _this.SetDewarpPosition(isMoving: true);
            }
        }

        /// <summary>
        /// In span mode index 2, with motion windows present, moves the first Button found inside
        /// the motion canvas to 1.8/5, that is 36%, of the tile width. It also re-spaces the browse
        /// icon while that icon is visible.
        /// </summary>
        private void DisplayContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DisplayContent dc = sender as DisplayContent;
            DisplayGrid displaygrd = dc._displayGrid;

            if (displaygrd.SplitSpanModeCombo.SelectedIndex == 2 && dc.MotionWindowCanvas.Children.Count != 0)
            {
                System.Windows.Controls.Button clsBtn = UIFunctions.FindVisualChild<System.Windows.Controls.Button>(dc.MotionWindowCanvas);
                Canvas.SetLeft(clsBtn, dc.ActualWidth / 5 * 1.8);
            }

            if (Visibility.Visible == this.BrowseDisplayImage.Visibility)
            {
                SetSuitableMargin();
            }
        }

        /// <summary>
        /// Marks this tile as the browse tile and flags the current browse split span as having
        /// one. The span is picked through the view's mode combo index.
        /// </summary>
        public void SetBrowseImage()
        {
            this.IsBrowseDisplay = true;
            VMS.TabItems.LiveView.View view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
            int index = view.SpanPreviousIndex[view.ModeComboIdx];
            view.BrowseSplitSpans[index].HasBrowseDisplay = true;
        }

        /// <summary>
        /// Starting from the span's previous display slot, collects the consecutive tiles that have
        /// cameras and shifts each one slot later, working backwards from the last. It then applies
        /// the browse split again and marks the tile at the previous slot as the browse tile.
        /// </summary>
        public void SetBrowseDisplay(object sender, RoutedEventArgs e)
        {
            if (sender != null) (sender as Button).Visibility = Visibility.Collapsed;

            VMS.TabItems.LiveView.View view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
            int index = view.SpanPreviousIndex[view.ModeComboIdx];
            Int32 IDispPrev = view.BrowseSplitSpans[index].PreviousDisplayContent.Value;
            ReadOnlyCollection<UIElement> DisplayContentList = _displayGrid.splitToolbar.GetDisplayContentList();
            List<VMS.TabItems.LiveView.CameraData> camDataList = new List <VMS.TabItems.LiveView.CameraData>();
            view.BrowseSplitSpans[index].BrowseDC_idx = nViewOrder;
            
            for (int i = view.BrowseSplitSpans[index].PreviousDisplayContent.Value; i < DisplayContentList.Count; i++)
            {
                DisplayContent _dc = DisplayContentList[i] as DisplayContent;

                VMS.TabItems.LiveView.CameraData camData = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.CameraList.FirstOrDefault(x => x.nViewIdx == _dc.nViewOrder);
                if (camData == null) break;

                camDataList.Add(camData);
            }
            for (int i = camDataList.Count - 1; i >= 0; i--)
            {
                _displayGrid.splitToolbar.SwapDisplayContent(camDataList[i].nViewIdx, camDataList[i].nViewIdx + 1);
            }

            _displayGrid.splitToolbar.SetSplit(view.BrowseSplitSpans, index, view.SplitMode, 0);
            (DisplayContentList[IDispPrev] as DisplayContent).SetBrowseImage();
        }

        /// <summary>
        /// Hides the button and the browse icon, stops and clears this tile, and removes the browse
        /// marks from the current span.
        /// </summary>
        public void CancelBrowseDisplay(object sender, RoutedEventArgs e)
        {
            (sender as Button).Visibility = Visibility.Collapsed;
            this.IsBrowseDisplay = false;
            this.BrowseDisplayImage.Visibility = Visibility.Collapsed;
            Reset();
            VMS.TabItems.LiveView.View view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
            int index = view.SpanPreviousIndex[view.ModeComboIdx];
            view.BrowseSplitSpans[index].BrowseDC_idx = null;
            view.BrowseSplitSpans[index].HasBrowseDisplay = false;
        }

        /// <summary>
        /// Places the browse icon just to the right of the visible event icons: the left margin is
        /// the icon size times the visible count plus a tenth of an icon. For example, three big
        /// icons give 36 * 3 + 3.6 = 111.6.
        /// </summary>
        private void SetSuitableMargin()
        {
            int onImageCount = 0;
            foreach (Image eventImage in this.eventPanel.Children)
            {
                if (Visibility.Visible == eventImage.Visibility)
                {
                    ++onImageCount;
                }
            }
            if (this._isEnoughSpace)
            {
                this.BrowseDisplayImage.Margin = new Thickness((this._bigImageSize * onImageCount) + this._bigImageSize / 10.0, 0, 0, 0);
                this.BrowseDisplayImage.Width = this._bigImageSize;
                this.BrowseDisplayImage.Height = this._bigImageSize;
            }
            else
            {
                this.BrowseDisplayImage.Margin = new Thickness((this._smallImageSize * onImageCount) + this._smallImageSize / 10.0, 0, 0, 0);
                this.BrowseDisplayImage.Width = this._smallImageSize;
                this.BrowseDisplayImage.Height = this._smallImageSize;
            }
        }

        /// <summary>
        /// Any change in event icon visibility moves the browse icon, but only while that icon is
        /// shown.
        /// </summary>
        private void eventImage_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility.Collapsed == this.BrowseDisplayImage.Visibility)
            {
                return;
            }
            SetSuitableMargin();
        }
        #endregion
    }
}
