/*
 * Drives local (recorded) playback for the playback tab: native SDK calls via P/Invoke, a one-day
 * time slider kept in step with the engine, event-list playback, zoom, export selection and hover
 * previews. Play and rewind either start a session (StartLocalPlayback_Normal or
 * StartLocalPlayback_Event marshal arguments and call StartPlayback) or resume one already
 * running. The engine answers through StartLocalPbCallback, which switches to the UI thread, sets
 * bStop, fills listCameraData and starts the panes; later TIME_SLIDER_SYNC calls move the slider.
 * Seeks go through SetPlaybackTargetTime, which clears bSetPbTargetTimeValid so the next sync tick
 * is dropped. SetPbInstance must run before the handlers, since most return early while
 * tabItemPlayback is null; export progress returns through ConvertMP4Callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CMSSDK;
using VMS.Buttons;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;
using VMS.TabItems.LiveView;
using VMS.TabItems.Record;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Interaction logic for LocalPbStackPanel.xaml
    /// </summary>
    public partial class LocalPbStackPanel : UserControl
    {
        /// <summary>
        /// Length in seconds of an event export. ArchiveStartBtn_Click and IPCamExportStart end the
        /// range this long after the event's own start time (180 s after it), even when the range
        /// is made to start earlier by the pre-event duration.
        /// </summary>
        const long exportEventTime = 180;  //second

        #region Win32 API Define
        /// <summary>
        /// Native playback entry points. Every call site in this class runs on the UI thread,
        /// except StopPlayback, which StopPlaying runs on a background task.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern void StartPlayback(IntPtr pParam, int pbType, IntPtr stArgs, int sizeOfArgs, LOCAL_PLAYBACK_CALLBACK callback);

        [DllImport("CMSSDK.dll")]
        public static extern void StopPlayback(bool bCloseMainWindow);

        /// <summary>
        /// Takes a Unix-seconds timestamp. Within this class it is only reached through
        /// SetPlaybackTargetTime, which first snaps the time with AdaptTargetTime.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern void setPlaybackTargetTime(long tTargetTime);
        [DllImport("CMSSDK.dll")]
        public static extern bool playbackPause();

        [DllImport("CMSSDK.dll")]
        public static extern bool playbackResume();
        [DllImport("CMSSDK.dll")]
        public static extern bool playbackStepForward();

        [DllImport("CMSSDK.dll")]
        public static extern bool playbackStepBackward();
        /// <summary>
        /// Receives the factor from getUISpeed: 0.25, 0.5, 1, 2 or 4, or -1 when the speed slider
        /// is outside -2..2.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern int playbackSetSpeed(float set);

        [DllImport("CMSSDK.dll")]
        public static extern void playbackSetSlowMode(bool bSlowMode);

        /// <summary>
        /// Returns a pointer to a Bgr24 frame and reports its size through pSize.
        /// SetPreviewImageVisibility copies the pixels into a WriteableBitmap and then calls
        /// PreviewRelease.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern IntPtr GetPreviewImage(int uid, int ch, [Out] SIZE pSize, int type, long time);

        [DllImport("CMSSDK.dll")]
        public static extern void PreviewRelease();

        [DllImport("CMSSDK.dll")]
        public static extern void ChangeStreamType_Local(int siteUid, int chIdx, int type);

        /// <summary>
        /// Fills a three-element bitmask (3 x 64 = 192 channel bits) that parseChannelState
        /// decodes. The last argument is true when called while a session is starting.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern int GetPlaybackChannelState(long time_now, ulong[] channelstate, bool start);

        /// <summary>
        /// Maps a streaming index to a channel number. autoGetPBChannel skips any index that maps
        /// to 65535.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern int GetRealChannelLocalPB(int streamingIndx);

        [DllImport("CMSSDK.dll")]
        public static extern bool GetPBChannelState(long startTime, long endTime, int num, ulong[] channelstate);

        [DllImport("CMSSDK.dll")]
        public static extern void ConfigureLocalPbDecoders();

        /// <summary>
        /// Fills the 192-entry streaming index map. The sync callback compares each new map with
        /// the previous one to find out whether the set of channels has changed.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern int GetLocalStreamingIndxMap(ushort[] map);

        /// <summary>
        /// Used as a pair with GetExportedChannelList: this count sets the size of the array that
        /// the list call fills, so it must be called first for the same range.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern int GetExportedChannelNum(long startTime, long endTime);

        [DllImport("CMSSDK.dll")]
        public static extern void GetExportedChannelList(int[] chlist);
        #endregion

        #region Public - Variables
        /// <summary>
        /// True for timeline (day) playback and false for event-list playback. Only SetIsNormalPb
        /// changes it, and it chooses the path through almost every handler below.
        /// </summary>
        public bool IsNormalPb
        {
            get { return (bIsNormalPb); }
        }

        /// <summary>
        /// True until the engine reports START_PB_SUCCESS, and set true again by StopPlaying,
        /// START_PB_FAILED and InitInfoAfterStop.
        /// </summary>
        public bool IsStop
        {
            get { return (bStop); }
        }

        /// <summary>
        /// Read by the start callbacks and OnStartEventSuccess to send results back to
        /// BookmarkWindow. Both start methods set it to false just before they call StartPlayback.
        /// </summary>
        public bool IsReplayFromBk { get; set; }

        /// <summary>
        /// Split chosen by autoAdjustPBLayout in auto mode. Its integer value is used as the number
        /// of panes to fill.
        /// </summary>
        public eSpiltMode AutoPBSplitMode
        {
            get { return (_autoPBSplitMode); }
        }
        #endregion

        #region Public - Static
        /// <summary>
        /// Created lazily by Instance, but every constructor call also overwrites it, so the static
        /// callbacks always reach the most recently built control.
        /// </summary>
        private static LocalPbStackPanel instance = null;

        /// <summary>
        /// Static entry point used by the native callbacks and other panels. It creates a control
        /// only if none has been constructed yet.
        /// </summary>
        public static LocalPbStackPanel Instance
        {
            get { return (instance ?? (instance = new LocalPbStackPanel())); }
        }
        #endregion

        #region Public - Variable & Function
        /// <summary>
        /// Both delegates sit in static fields rather than being built at the call. A delegate made
        /// inline for a P/Invoke call can be garbage-collected while native code still holds the
        /// pointer.
        /// </summary>
        public static LOCAL_PLAYBACK_CALLBACK startLocalPbDelegate = new LOCAL_PLAYBACK_CALLBACK(StartLocalPbCallback);    // use for startPlayback
        public static CONVERTMP4_CALLBACK convertMP4Delegate = new CONVERTMP4_CALLBACK(ConvertMP4Callback);
        #endregion

        #region Private - Variables
        /// <summary>
        /// Null until SetPbInstance is called. Handlers that touch the tab either check it or are
        /// only reachable after that call.
        /// </summary>
        public TabItemPlayback tabItemPlayback;
        private LocalPbExpanderContent localPbExpanderContent;
        private bool bIsNormalPb = true;
        private bool bStop = true;
        /// <summary>
        /// Indices of the sites picked for the current day session. It is copied at start and read
        /// back by GetSiteIndexOfList for bookmarks.
        /// </summary>
        private List<int> listPlayingSiteIndex = new List<int>();   // for bookmark
        /// <summary>
        /// Row index of the event being played, or -1. Resume_Event compares it with the selected
        /// row to choose between resuming and restarting. CheckIsItemValid and
        /// StartLocalPlayback_Event set it.
        /// </summary>
        private int playingEventIndex = -1;
        /// <summary>
        /// Seconds in one day. The slider value counts seconds from midnight of the calendar's
        /// selected date, and Unix timestamps are split into a day part and a time-of-day part with
        /// this modulus.
        /// </summary>
        private int PB_SLIDER_SECONDS = 86400;
        // for Event Window  
        private double EVENT_LIST_VIEW_WIDTH = 760;
        private DispatcherTimer zoomTimer;     //for pbslider zoom in/out

        /// <summary>
        /// Cleared by SetPlaybackTargetTime. The next TIME_SLIDER_SYNC sees it false, sets it back
        /// to true and skips that slider update. Seek handlers only issue a seek while it is true,
        /// so one seek at a time is outstanding.
        /// </summary>
        private bool bSetPbTargetTimeValid = true;  // for client to use setPlaybackTargetTime carefully (see PbSlider_ValueChanged)
        private List<int> listUids = new List<int>();
        /// <summary>
        /// Last factor computed by getUISpeed and sent to playbackSetSpeed.
        /// </summary>
        private float iPlaySpeed = 1;
        /// <summary>
        /// Auto-repeat timer for the time up/down buttons. Each press makes a new one, and the
        /// matching MouseUp stops the latest.
        /// </summary>
        private DispatcherTimer pbTimeChangerTimer = null;
        /// <summary>
        /// Auto-repeat timer for holding the previous/next page buttons of the slider.
        /// </summary>
        private DispatcherTimer pbPageChangerTimer = null;
        /// <summary>
        /// One-second hover timer that decides when the slider preview frame appears. It is created
        /// in UserControl_Loaded and stays null if that setup fails.
        /// </summary>
        private DispatcherTimer imagePreviewTimer = null;
        /// <summary>
        /// Moment a page button was pressed. The repeat ticks do nothing for the first 500 ms after
        /// it, so a short click moves only once.
        /// </summary>
        private DateTime sliderPageChangeTime;
        /// <summary>
        /// Visible span divisor, equal to 2 to the power of ZoomSlider.Value (1, 2, 4, ... 128). It
        /// is also copied to tabItemPlayback so both draw the same scale.
        /// </summary>
        private int zoomRatio = 0;
        /// <summary>
        /// Pointer X in PbSliderCanvas coordinates at the last drag step, or -1 when no drag is in
        /// progress. Note that the Slider*ByCanvas methods use -1 as their "compute from mouse"
        /// marker.
        /// </summary>
        private double canvasMouseDown_X = -1;
        /// <summary>
        /// Pointer X over PbSliderBorder while hovering, or -1 after the pointer leaves.
        /// </summary>
        private double pbMouse_X = -1;
        private GridViewColumnHeader curSortCol = null;
        private SortAdorner curAdorner = null;
        /// <summary>
        /// Site names and device types gathered as panes are built. Bookmarks read them by index
        /// through GetSiteNameStr and GetDeviceTypeStr.
        /// </summary>
        private List<string> listSiteNameStr = new List<string>();    // for bookmark
        private List<string> listDeviceTypeStr = new List<string>();    // for bookmark
        /// <summary>
        /// One entry per display pane, in pane order. iChIndex -1 (or, in manual mode, a null Info)
        /// marks a pane with nothing to play. PlayDisplayContent walks this list.
        /// </summary>
        public List<LocalCameraData> listCameraData = new List<LocalCameraData>();
        /// <summary>
        /// Starting split for auto mode; autoAdjustPBLayout replaces it once the channels are
        /// known.
        /// </summary>
        private eSpiltMode _autoPBSplitMode = eSpiltMode.split_4;
        /// <summary>
        /// Seconds-of-day bounds of the playing event, set in OnStartEventSuccess. -1 means no
        /// event is playing.
        /// </summary>
        private int OnEventStart = -1;
        private int OnEventEnd = -1;
        /// <summary>
        /// UIDs of sites that IsPlayTomorrowData found to have a next interval.
        /// </summary>
        private List<int> preListUid;
        public bool IsContinuePlaying = false;
        #endregion

        #region Public - Variables

        /// <summary>
        /// True from the moment StopPlaying hands StopPlayback to a worker task until that call
        /// returns. Seeks and new starts are refused while it is set.
        /// </summary>
        private bool bDoStopping = false;
        /// <summary>
        /// True while the slider thumb or the ruler canvas is being dragged. TIME_SLIDER_SYNC
        /// callbacks are ignored meanwhile, so the engine does not move the slider under the
        /// pointer.
        /// </summary>
        public bool bDragging = false;
        /// <summary>
        /// Set when a day step crosses into another month. In that case DisplayDate is moved
        /// instead of SelectedDate.
        /// </summary>
        public bool IsChangeToLastMonth = false;
        public bool IsChangeToNextMonth = false;

        /// <summary>
        /// Guard for EventListView_SelectionChanged. Restoring the old row raises SelectionChanged
        /// again, and that nested call finds the flag already set.
        /// </summary>
        private bool bCancelSelect = false;
        /// <summary>
        /// Last playback position as Unix seconds. PbTimerShow uses it as the base for event-mode
        /// increments, and GetSliderTargetTime and AdaptTargetTime update it.
        /// </summary>
        private long preTargetTime = 0;
        /// <summary>
        /// Start time (Unix seconds) of the event last started, without the pre-event shift.
        /// PreviousBtn_Click seeks to it in event mode.
        /// </summary>
        private long eventStartTime = 0;
        #endregion

        #region Public - Functions
        public int ArchiveUid { get; set; }
        public DateTime ArchiveStartTime_Fix { get; set; }
        public DateTime ArchiveEndTime_Fix { get; set; }
        public bool bBackPlay = false;
        public bool bForwardPlay = false;
        public int iPercentage = 0;

        #endregion

        #region Private - Static Functions
        /// <summary>
        /// Static state shared with the static callback. It holds three 64-bit channel masks (192
        /// channels) and the matching streaming index map; InitInfoAfterStop zeroes both.
        /// </summary>
        private static double selectTimestamp = 0;
        private static ulong[] _channelstate = new ulong[3];
        private static ushort[] _streamingIndxMap = new ushort[192];
        #endregion
        
        /// <summary>
        /// Sets instance to itself, so the static Instance property and the native callbacks reach
        /// this control even when it was created from XAML.
        /// </summary>
        public LocalPbStackPanel()
        {
            InitializeComponent();

            this.PauseButton.Content = this.FindResource("_PausePress");
            this.PlayButton.Content = this.FindResource("_Play");
            this.RewindButton.Content = this.FindResource("_Rewind");

            instance = this;
            PbTimeText.IsEnabled = false;
            // handledEventsToo is true so ListView_DragDelta still sees column-resize drags after
            // the header thumb has marked them handled.
            this.EventListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ListView_DragDelta), true);
        }

        /// <summary>
        /// Sets up the grab cursors and the hover-preview timer when the control is loaded. A
        /// failure anywhere in the try block also skips the timer, which leaves imagePreviewTimer
        /// null; the hover handlers check for that.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grab cursor comes from the pack resource, as in the drag handlers.
                PlaybackBarStackPanel.Cursor = new System.Windows.Input.Cursor(Application.GetResourceStream(new System.Uri(@"/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream);
                PbSliderCanvasScroll.Cursor = new System.Windows.Input.Cursor(Application.GetResourceStream(new System.Uri(@"/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream);

                imagePreviewTimer = new DispatcherTimer();		// 滑鼠在 PbSlider 上 hover 時啟用的預覽圖 timer
                imagePreviewTimer.Tick += new EventHandler(ImagePreviewTimer_Tick);
                imagePreviewTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);

                // With this off, clicking the track does not jump the thumb to the pointer. The
                // slider only moves by dragging or through the code below.
                PbSlider.IsMoveToPointEnabled = false;
            }
            catch
            {
            }

            ArchiveClearBtn.Cursor = Cursors.Hand;
            ArchiveStartBtn.Cursor = Cursors.Hand;
            ArchiveStopBtn.Cursor = Cursors.Hand;
            helpBtn.Cursor = Cursors.Hand;
        }

        #region Stop Playback
        #region Public - Functions
        public bool IsDoStopping
        {
            get { return (bDoStopping); }
        }

        /// <summary>
        /// Stops native playback without blocking the UI. It returns at once when the tab is not
        /// attached or a stop is already running. Only a running session (bStop false) is stopped:
        /// panes are cleared, StopPlayback runs on a pool task, and bStop is set right away while
        /// bDoStopping stays true until the native call returns.
        /// </summary>
        public void StopPlaying(bool bCloseMainWindow = false)
        {
            if (tabItemPlayback == null || bDoStopping) { return; }

            DisplayGrid displayGrid = tabItemPlayback.PlaybackDisplayGrid;
            this.PauseButton.Content = this.FindResource("_PausePress");
            this.PlayButton.Content = this.FindResource("_Play");
            this.RewindButton.Content = this.FindResource("_Rewind");

            // PlayBtn is only unchecked when this tab is in local mode and not paused.
            if (tabItemPlayback.bPaused == false && tabItemPlayback.currentPbMode == PbMode.LocalPbMode)
            {
                this.PlayBtn.IsChecked = false;
            }

            if (bStop == false)
            {
                bDoStopping = true;

                // Re-applies the current split from first index 0 before every pane is muted and
                // reset.
                displayGrid.splitToolbar.SetSplit(displayGrid.splitToolbar.CurrentSplit, 0, false);
                foreach (DisplayContent displayContent in displayGrid.splitToolbar.GetDisplayContentList())
                {
                    displayContent.IsPlayAudio = false;
                    displayContent.Reset();
                }

                // The native stop runs off the UI thread. bDoStopping is cleared there even when
                // StopPlayback throws, because the exception is caught first.
                Task.Factory.StartNew(new Action(() =>
                {
                    try
                    {
                        StopPlayback(bCloseMainWindow);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("StopPlayback Exception");
                    }

                    bDoStopping = false;
                }));

                // bStop is set before the native stop finishes. Code that must wait for it, such
                // as Resume_Event, polls IsDoStopping instead.
                bStop = true;
                displayGrid.PlayAudioDisplayContent = null;
                tabItemPlayback.SetCamInfoVisual(PbMode.LocalPbMode, true);
                EventTimeText.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 清除 Local PB 的畫面顯示資訊。
        /// </summary>
        public void ClearDisplayInfo()
        {
            // Blanks the panes without stopping the engine (StopPlayback is not called). If
            // playback is running, the speed slider goes back to 0 (1x, which
            // SpeedSlider_ValueChanged sends on) and the tab is marked paused.
            if (tabItemPlayback == null) { return; }

            if (tabItemPlayback.bPaused == false)
            {
                this.SpeedSlider.Value = 0;

                tabItemPlayback.bPaused = true;
                this.PlayBtn.IsChecked = false;
            }

            foreach (DisplayContent displayContent in tabItemPlayback.PlaybackDisplayGrid.splitToolbar.GetDisplayContentList())
            {
                if (displayContent.IsChInfoValid)
                {
                    displayContent.SetInfoEmpty();
                    displayContent.SetDisconnectedUI();
                }
            }
        }

        /// <summary>
        /// Resets every per-session field once a session has ended: after PLAYBACK_FINISH, after a
        /// start in a tab that is no longer in local mode, or when an event start finds no selected
        /// row. It requires tabItemPlayback to be set.
        /// </summary>
        private void InitInfoAfterStop()
        {
            this.PlayBtn.IsChecked = false;
            tabItemPlayback.bPaused = true;

            listUids.Clear();
            listDeviceTypeStr.Clear();
            listSiteNameStr.Clear();
            listCameraData.Clear();
            tabItemPlayback.LocalCamInfo.ResetInfo();

            bStop = true;
            CurPbMaxChNum = 0;
            OnEventStart = -1;
            OnEventEnd = -1;

            // Only event mode rewinds the slider to 0. Day mode leaves it where playback ended.
            if (bIsNormalPb == false) { PbSlider.Value = 0; }    // for 事件
            if (bShowingPreview) { SetPreviewImageVisibility(Visibility.Collapsed); }

            // Zeroing the channel mask makes the next autoGetPBChannel query the engine again,
            // since it only queries when all three words are zero.
            Array.Clear(_channelstate, 0, 3);
            Array.Clear(_streamingIndxMap, 0, _streamingIndxMap.Length);
        }
        #endregion

        #endregion
        #region Playback Time Shift
        #region Event Handler
        /// <summary>
        /// Keyboard editing of the hour/minute/second box. It only acts in day mode with one of the
        /// three fields selected. Up and Down step the field, and Return commits a pending digit.
        /// Digits are typed in pairs: the first is shown and kept in inputTimeByKey, and the second
        /// is joined to it and applied. For example, with the hour field selected, keys 0 then 7
        /// write "07" and set the time to 7 x 3600 + min x 60 + sec.
        /// </summary>
        private void PbTimeText_KeyDown(object sender, KeyEventArgs e)
        {
            if ((HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
                || (bIsNormalPb == false)) { return; }

            Regex r = new Regex("^(D|NumPad)[0-9]$");
            if (e.Key == Key.Up) { e.Handled = true; ShowPbTimeUpBtn_Click(sender, e); inputTimeByKey = null; }
            if (e.Key == Key.Down) { e.Handled = true; ShowPbTimeDownBtn_Click(sender, e); inputTimeByKey = null; }
            if (e.Key == Key.Return) { e.Handled = true; PbTimeText_LostFocus(sender, e); inputTimeByKey = null; }
            if (r.IsMatch(e.Key.ToString()))
            {
                if (inputTimeByKey == null)
                {
                    inputTimeByKey = GetValueFromKey(e.Key);
                    ShowPbTimeByKeyInput(inputTimeByKey);
                }
                else
                {
                    string input = inputTimeByKey + GetValueFromKey(e.Key);
                    ShowPbTimeByKeyInput(input);
                    inputTimeByKey = null;
                }
            }
        }

        /// <summary>
        /// Pending first digit of a two-digit entry; null when none is pending.
        /// </summary>
        private string inputTimeByKey = null;
        /// <summary>
        /// Commits a pending single digit when the box loses focus or Return is pressed. The digit
        /// is zero-padded into each checked field, then the selected time is rebuilt from all three
        /// boxes. For example, a pending 5 with the minute field selected gives MinTxt "05", and
        /// PbTime = h x 3600 + 300 + s.
        /// </summary>
        private void PbTimeText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }
            if (inputTimeByKey == null) { return; }

            if (HrBtn.IsChecked == true)
            {
                if ((inputTimeByKey.ToString()).Length == 1)
                {
                    this.HrTxt.Text = "0" + (inputTimeByKey.ToString());
                }
                else
                {
                    this.HrTxt.Text = (inputTimeByKey.ToString());
                }
            }
            if (MinBtn.IsChecked == true)
            {
                if ((inputTimeByKey.ToString()).Length == 1)
                {
                    this.MinTxt.Text = "0" + (inputTimeByKey.ToString());
                }
                else
                {
                    this.MinTxt.Text = (inputTimeByKey.ToString());
                }
            }
            if (SecBtn.IsChecked == true)
            {
                if ((inputTimeByKey.ToString()).Length == 1)
                {
                    this.SecTxt.Text = "0" + (inputTimeByKey.ToString());
                }
                else
                {
                    this.SecTxt.Text = (inputTimeByKey.ToString());
                }
            }
            inputTimeByKey = null;

            // All three boxes must hold integer text here, or int.Parse throws.
            int iHr = int.Parse(this.HrTxt.Text);
            int iMin = int.Parse(this.MinTxt.Text);
            int iSec = int.Parse(this.SecTxt.Text);
            tabItemPlayback.selectPbTime_local.PbTime = (iHr * 60 * 60) + (iMin * 60) + iSec;
        }

        /// <summary>
        /// Steps the selected field up by one; the hour field is chosen when none is selected.
        /// Hours stop at 23 and minutes and seconds at 59. At the limit the method returns without
        /// changing anything, so values never wrap into the next field.
        /// </summary>
        private void ShowPbTimeUpBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null || bIsNormalPb == false) { return; }
            if (HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
            {
                HrBtn.IsChecked = true;
            }

            int time = 0;
            int iHr = int.Parse(this.HrTxt.Text);
            int iMin = int.Parse(this.MinTxt.Text);
            int iSec = int.Parse(this.SecTxt.Text);
            if (HrBtn.IsChecked == true)
            {
                if (iHr == 23) { return; }
                iHr = iHr + 1;
                time = time + (60 * 60);

                if (iHr.ToString().Length == 1)
                {
                    this.HrTxt.Text = "0" + iHr.ToString();
                }
                else { this.HrTxt.Text = iHr.ToString(); }
            }
            else if (MinBtn.IsChecked == true)
            {
                if (iMin == 59) { return; }
                iMin = iMin + 1;
                time = time + (60);
                if (iMin.ToString().Length == 1)
                {
                    this.MinTxt.Text = "0" + iMin.ToString();
                }
                else { this.MinTxt.Text = iMin.ToString(); }
            }
            else if (SecBtn.IsChecked == true)
            {
                if (iSec == 59) { return; }
                iSec = iSec + 1;
                time = time + (1);
                if (iSec.ToString().Length == 1)
                {
                    this.SecTxt.Text = "0" + iSec.ToString();
                }
                else { this.SecTxt.Text = iSec.ToString(); }
            }
            else if (AmPmBtn.IsChecked == true)
            {
                if (AmPmTxt.Text == "AM")
                { this.AmPmTxt.Text = "PM"; }
                else { this.AmPmTxt.Text = "AM"; }
            }
            if (tabItemPlayback.alignmentType_local == AlignmentType.Center)
            {
                tabItemPlayback.selectPbTime_local.PbTime += time;
                tabItemPlayback.selectPbTime_local.PbTime = PbSlider.Value;
            }
            else
            {
                // Left or right alignment: the selected time is rebuilt from the boxes as seconds
                // since midnight, for example 01:02:03 gives 3723.
                tabItemPlayback.selectPbTime_local.PbTime = (iHr * 60 * 60) + (iMin * 60) + iSec;
            }
        }

        /// <summary>
        /// Mirror of ShowPbTimeUpBtn_Click. Each field stops at 0 instead of wrapping.
        /// </summary>
        private void ShowPbTimeDownBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null || bIsNormalPb == false) { return; }

            if (HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
            {
                HrBtn.IsChecked = true;
            }

            int time = 0;
            int iHr = int.Parse(this.HrTxt.Text);
            int iMin = int.Parse(this.MinTxt.Text);
            int iSec = int.Parse(this.SecTxt.Text);
            if (HrBtn.IsChecked == true)
            {
                if (iHr == 0) { return; }
                iHr = iHr - 1;
                time = time - (60 * 60);

                if (iHr.ToString().Length == 1)
                {
                    this.HrTxt.Text = "0" + iHr.ToString();
                }
                else { this.HrTxt.Text = iHr.ToString(); }
            }
            else if (MinBtn.IsChecked == true)
            {
                if (iMin == 0) { return; }
                iMin = iMin - 1;
                time = time - (60);
                if (iMin.ToString().Length == 1)
                {
                    this.MinTxt.Text = "0" + iMin.ToString();
                }
                else { this.MinTxt.Text = iMin.ToString(); }
            }
            else if (SecBtn.IsChecked == true)
            {
                if (iSec == 0) { return; }
                iSec = iSec - 1;
                time = time - (1);
                if (iSec.ToString().Length == 1)
                {
                    this.SecTxt.Text = "0" + iSec.ToString();
                }
                else { this.SecTxt.Text = iSec.ToString(); }
            }
            else if (AmPmBtn.IsChecked == true)
            {
                if (AmPmTxt.Text == "AM")
                { this.AmPmTxt.Text = "PM"; }
                else { this.AmPmTxt.Text = "AM"; }
            }

            if (tabItemPlayback.alignmentType_local == AlignmentType.Center)
            {
                tabItemPlayback.selectPbTime_local.PbTime += time;
                tabItemPlayback.selectPbTime_local.PbTime = PbSlider.Value;
            }
            else
            {
                // Left or right alignment: the selected time is the boxes' value in seconds since
                // midnight, for example 00:10:00 gives 600.
                tabItemPlayback.selectPbTime_local.PbTime = (iHr * 60 * 60) + (iMin * 60) + iSec;
            }
        }

        /// <summary>
        /// Holding the up button repeats the step every 200 ms. A new timer is created on each
        /// press, and ShowPbTimeUpBtn_PreviewMouseUp stops it.
        /// </summary>
        private void ShowPbTimeUpBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            pbTimeChangerTimer = new DispatcherTimer();
            pbTimeChangerTimer.Tick += new EventHandler(ShowPbTimeUpBtn_Tick);
            pbTimeChangerTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            pbTimeChangerTimer.Start();
        }

        private void ShowPbTimeUpBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (pbTimeChangerTimer == null) { return; }

            pbTimeChangerTimer.Stop();
        }

        private void ShowPbTimeUpBtn_Tick(object sender, EventArgs e)
        {
            // Timer ticks reuse the click handler with null event args. InvalidateRequerySuggested
            // makes command-bound controls recheck whether they can run.
            ShowPbTimeUpBtn_Click(sender, null);
            CommandManager.InvalidateRequerySuggested();
        }

        private void ShowPbTimeDownBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same press-and-hold repeat as the up button, stepping down.
            pbTimeChangerTimer = new DispatcherTimer();
            pbTimeChangerTimer.Tick += new EventHandler(ShowPbTimeDownBtn_Tick);
            pbTimeChangerTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            pbTimeChangerTimer.Start();
        }

        private void ShowPbTimeDownBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (pbTimeChangerTimer == null) { return; }

            pbTimeChangerTimer.Stop();
        }

        private void ShowPbTimeDownBtn_Tick(object sender, EventArgs e)
        {
            ShowPbTimeDownBtn_Click(sender, null);
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
        /// <summary>
        /// Writes typed text into the selected field. Only a complete two-character entry is
        /// clamped and applied. Hours of 23 or more become 23, and minutes or seconds of 59 or more
        /// become 59; for example, typing 7 then 5 in the minute field shows "59". A one-digit
        /// entry changes only the display.
        /// </summary>
        private void ShowPbTimeByKeyInput(string input)
        {
            if (tabItemPlayback == null) { return; }

            double iTempPbSliderValue = 0;
            if (HrBtn.IsChecked == true)
            {
                this.HrTxt.Text = input.ToString();
            }
            if (MinBtn.IsChecked == true)
            {
                this.MinTxt.Text = input.ToString();
            }
            if (SecBtn.IsChecked == true)
            {
                this.SecTxt.Text = input.ToString();
            }
            int _Hr = int.Parse(this.HrTxt.Text);
            int _Min = int.Parse(this.MinTxt.Text);
            int _Sec = int.Parse(this.SecTxt.Text);

            if (input.ToString().Length == 2)
            {
                if (_Hr >= 23) { _Hr = 23; HrTxt.Text = "23"; }
                if (_Min >= 59) { _Min = 59; MinTxt.Text = "59"; }
                if (_Sec >= 59) { _Sec = 59; SecTxt.Text = "59"; }
                if (tabItemPlayback.alignmentType_local == AlignmentType.Center)
                {
                    // Center alignment: the difference between the typed time and the current
                    // selected time, in seconds.
                    iTempPbSliderValue = (_Hr * 60 * 60) + (_Min * 60) + _Sec - tabItemPlayback.selectPbTime_local.PbTime;
                    tabItemPlayback.selectPbTime_local.PbTime += iTempPbSliderValue;
                    tabItemPlayback.selectPbTime_local.PbTime = PbSlider.Value;
                }
                else
                {
                    tabItemPlayback.selectPbTime_local.PbTime = (_Hr * 60 * 60) + (_Min * 60) + _Sec;
                }
            }
        }

        /// <summary>
        /// Turns a top-row or numpad digit key into its digit text, relying on Key.D0..D9 and
        /// Key.NumPad0..9 each being contiguous in the enum; for example, NumPad7 - NumPad0 = 7.
        /// Any other key gives "0".
        /// </summary>
        private string GetValueFromKey(Key key)
        {
            int value = 0;
            if ((key >= Key.NumPad0) && (key <= Key.NumPad9)) { value = key - Key.NumPad0; }
            if ((key >= Key.D0) && (key <= Key.D9)) { value = key - Key.D0; }
            return value.ToString();
        }

        #endregion

        #region Playback Pause/Play
        #region Event Handler
        /// <summary>
        /// Runs on every slider change. In day mode a time later than the shared clock moves the
        /// calendar and slider back to now and stops playback. Setting PbSlider.Value there
        /// re-raises this handler with a time that is no longer in the future. Event mode only
        /// updates the time label. Otherwise the ruler is redrawn around the new time, and so is
        /// the export range when one is selected.
        /// </summary>
        private void PbSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tabItemPlayback == null) { return; }

            if (bIsNormalPb)
            {
                DateTime tempTime = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(PbSlider.Value);
                DateTime now = DigitalClock.Instance.CurTime;
                if (tempTime.CompareTo(now) > 0)
                {
                    localPbExpanderContent.LocalPbCalendar.SelectedDate = now.Date;
                    PbSlider.Value = (now.TimeOfDay.TotalSeconds);
                    StopPlaying();
                    return;
                }
            }
            else
            {
                int time = (int)(PbSlider.Value);
                tabItemPlayback.ShowPbBarTime(tabItemPlayback.GetSliderTime(time));
                return;
            }

            PbSlider_ByCanvas();

            if (bInTimeSelectState)
            {
                DrawExportAdorner();
            }
        }

        /// <summary>
        /// Redraws the time label and the tick ruler for the slider's current second, using the
        /// tab's drawing range, alignment and the current zoom.
        /// </summary>
        private void PbSlider_ByCanvas()
        {
            tabItemPlayback.ShowPbBarTime(tabItemPlayback.GetSliderTime((int)PbSlider.Value));
            tabItemPlayback.ClearAdorners(PbSlider, false);
            tabItemPlayback.DrawTickTimeText_local(tabItemPlayback.drawingRange, tabItemPlayback.alignmentType_local, zoomRatio, tabItemPlayback.GetSliderTime((int)PbSlider.Value));
        }

        public bool IsDragging
        {
            get { return (bDragging); }
        }

        public void PbSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            bDragging = true;
        }

        /// <summary>
        /// When a thumb drag ends during a session, the slider time is turned into a timestamp.
        /// GetSliderTargetTime also updates preTargetTime. A seek is sent only while paused, not
        /// stopping, and with no seek outstanding. Dragging during unpaused playback therefore only
        /// moves the slider, and clearing bDragging lets sync updates resume.
        /// </summary>
        public void PbSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            if (bStop == false)
            {
                long tTargetTime = GetSliderTargetTime();
                if (!bDoStopping
                    && bSetPbTargetTimeValid
                    && tabItemPlayback.bPaused)
                {
                    SetPlaybackTargetTime(tTargetTime);
                }
            }
            bDragging = false;
        }

        /// <summary>
        /// Seeks to the slider's second on a press during a session. A press at the last second of
        /// the day (86399) stops playback instead of seeking.
        /// </summary>
        private void PbSlider_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            if (bStop) { return; }

            DateTime dt = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value;
            int time = (int)(PbSlider.Value);

            // A press at the position already recorded in preTargetTime is ignored.
            if (preTargetTime == time) { return; }

            if (time == PB_SLIDER_SECONDS - 1)
            {
                StopPlaying();
                return;
            }

            long tTargetTime = tabItemPlayback.ConvertToUnixTimestamp(dt.AddSeconds(time));
            preTargetTime = time;
            if (!bDoStopping
                && bSetPbTargetTimeValid
                && tabItemPlayback.bPaused)
            {
                SetPlaybackTargetTime(tTargetTime);
            }
        }

        /// <summary>
        /// Marking the wheel event handled keeps it from bubbling on from the slider border.
        /// </summary>
        private void PbSliderBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region Public - Functions

        /// <summary>
        /// Steps the ruler back. A press on the button whose Uid is "PreBtn" moves one page
        /// (GetSliderBtnShiftScale) and seeks if paused. Calls from canvas drags pass a sender
        /// without that Uid, so offset_X stays -1, SliderPreByCanvas measures the pointer's travel
        /// instead, and no seek is sent.
        /// </summary>
        private void SliderPreBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            double offset_X = -1;
            if (((FrameworkElement)sender).Uid.Equals("PreBtn"))
            {
                offset_X = (-1) * GetSliderBtnShiftScale();
            }

            SliderPreByCanvas(offset_X);

            if (!bStop && bSetPbTargetTimeValid && ((FrameworkElement)sender).Uid.Equals("PreBtn"))
            {
                long tTargetTime = GetSliderTargetTime();
                if (tabItemPlayback.bPaused)
                {
                    SetPlaybackTargetTime(tTargetTime);
                }
            }
        }

        /// <summary>
        /// Moves the slider back by offset_X seconds, or, when offset_X is -1, by the drag distance
        /// scaled to seconds. The scale is the pixel distance over (slider width - 10) times the
        /// visible seconds. For example, with PB_SLIDER_DAYS 1, a width of 1010 and zoomRatio 4, a
        /// 50 px drag is 50/1000 x 21600 = 1080 s. Nothing happens while the expander shows its
        /// loading animation.
        /// </summary>
        private void SliderPreByCanvas(double offset_X)
        {
            if (localPbExpanderContent.IsShowingLoadAni) { return; }

            double offset = 0;
            if (offset_X == -1)
            {
                offset_X = canvasMouseDown_X - Mouse.GetPosition(PbSliderCanvas).X;
                offset = offset_X / (PbSlider.Width - 10) * (PB_SLIDER_SECONDS * tabItemPlayback.PB_SLIDER_DAYS / zoomRatio);
            }
            else
            {
                offset = offset_X;
            }

            if (offset == 0) { return; }

            // Going below 0 moves to the previous day and wraps by adding 86400. For example, 300
            // - 1080 gives 85620 on the previous day. When that day is in another month,
            // DisplayDate is moved and IsChangeToLastMonth is set instead of SelectedDate.
            if (PbSlider.Value + offset < 0)
            {
                tabItemPlayback.bChangeDayByCanvas = true;
                int mon = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(-1).Month;
                if (mon != localPbExpanderContent.LocalPbCalendar.DisplayDate.Month)
                {
                    IsChangeToLastMonth = true;
                    localPbExpanderContent.LocalPbCalendar.DisplayDate = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(-1);
                }
                else
                {
                    localPbExpanderContent.LocalPbCalendar.SelectedDate = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(-1);
                }

                PbSlider.Value = PbSlider.Value + offset + PB_SLIDER_SECONDS;

                if (bInTimeSelectState) { DrawExportAdorner(); }
            }
            else
            {
                PbSlider.Value += offset;
            }
        }

        /// <summary>
        /// Forward counterpart of SliderPreBtn_Click. The fixed page step and the seek apply only
        /// to the button whose Uid is "NextBtn".
        /// </summary>
        public void SliderNextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }
            double offset_X = -1;
            if (((FrameworkElement)sender).Uid.Equals("NextBtn"))
            {
                offset_X = GetSliderBtnShiftScale();
            }

            SliderNextByCanvas(offset_X);

            if (!bStop && bSetPbTargetTimeValid && ((FrameworkElement)sender).Uid.Equals("NextBtn"))
            {
                long tTargetTime = GetSliderTargetTime();
                if (tabItemPlayback.bPaused)
                {
                    SetPlaybackTargetTime(tTargetTime);
                }
            }
        }

        /// <summary>
        /// Moves the slider forward by offset_X seconds, or by the scaled drag distance when
        /// offset_X is -1. It uses the same pixel-to-second scale as SliderPreByCanvas.
        /// </summary>
        private void SliderNextByCanvas(double offset_X)
        {
            if (localPbExpanderContent.IsShowingLoadAni) { return; }

            double offset = 0;
            if (offset_X == -1)
            {
                offset_X = canvasMouseDown_X - Mouse.GetPosition(PbSliderCanvas).X;
                offset = offset_X / (PbSlider.Width - 10) * (PB_SLIDER_SECONDS / zoomRatio) * tabItemPlayback.PB_SLIDER_DAYS;
            }
            else
            {
                offset = offset_X;
            }

            if (offset == 0) { return; }

            // At the slider's maximum, a step smaller than one second is raised to 1, so it still
            // rolls over into the next day.
            if (PbSlider.Value == PbSlider.Maximum && offset < 1) { offset = 1; }

            // Reaching 86400 or more wraps into the next day. For example, 85800 + 1080 gives 480.
            // The slider is set before the calendar moves, and DisplayDate is moved instead when
            // the next day is in another month.
            if (PbSlider.Value + offset >= PB_SLIDER_SECONDS)
            {
                PbSlider.Value = PbSlider.Value + offset - PB_SLIDER_SECONDS;

                tabItemPlayback.bChangeDayByCanvas = true;

                int mon = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(1).Month;
                if (mon != localPbExpanderContent.LocalPbCalendar.DisplayDate.Month)
                {
                    IsChangeToNextMonth = true;
                    localPbExpanderContent.LocalPbCalendar.DisplayDate = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(1);
                }
                else
                {
                    localPbExpanderContent.LocalPbCalendar.SelectedDate = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(1);
                }

                if (bInTimeSelectState) { DrawExportAdorner(); }
            }
            else
            {
                PbSlider.Value += offset;
            }
        }

        /// <summary>
        /// Holding the page button repeats the step every 70 ms once 500 ms have passed since the
        /// press, measured with the shared DigitalClock.
        /// </summary>
        private void SliderPreBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            sliderPageChangeTime = DigitalClock.Instance.CurTime;
            pbPageChangerTimer = new DispatcherTimer();
            pbPageChangerTimer.Tick += new EventHandler(SliderPreBtnTimer_Tick);
            pbPageChangerTimer.Interval = new TimeSpan(0, 0, 0, 0, 70);
            pbPageChangerTimer.Start();
        }

        private void SliderPreBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (pbPageChangerTimer != null) { pbPageChangerTimer.Stop(); }
        }

        private void SliderPreBtnTimer_Tick(object sender, EventArgs e)
        {
            if (DigitalClock.Instance.CurTime.Subtract(sliderPageChangeTime).TotalMilliseconds < 500)
            {
                return;
            }

            double offset_X = (-1) * GetSliderBtnShiftScale();
            SliderPreByCanvas(offset_X);
            CommandManager.InvalidateRequerySuggested();
        }

        private void SliderNextBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            sliderPageChangeTime = DigitalClock.Instance.CurTime;
            pbPageChangerTimer = new DispatcherTimer();
            pbPageChangerTimer.Tick += new EventHandler(SliderNextBtnTimer_Tick);
            pbPageChangerTimer.Interval = new TimeSpan(0, 0, 0, 0, 70);
            pbPageChangerTimer.Start();
        }

        private void SliderNextBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (pbPageChangerTimer != null) { pbPageChangerTimer.Stop(); }
        }

        private void SliderNextBtnTimer_Tick(object sender, EventArgs e)
        {
            if (DigitalClock.Instance.CurTime.Subtract(sliderPageChangeTime).TotalMilliseconds < 500)
            {
                return;
            }

            double offset_X = GetSliderBtnShiftScale();
            SliderNextByCanvas(offset_X);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Seconds moved by one page step at the current zoom: 1 gives 14400 (4 h), 2 gives 7200, 4
        /// gives 3600, 8 gives 1800, 16 gives 900, 32 and 64 both give 600, and 128 gives 300. Any
        /// other ratio returns -1.
        /// </summary>
        private double GetSliderBtnShiftScale()
        {
            double shiftScale = -1;
            switch (zoomRatio)
            {
                case 1:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 6;
                    break;
                case 2:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 12;
                    break;
                case 4:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 24;
                    break;
                case 8:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 48;
                    break;
                case 16:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 96;
                    break;
                case 32:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 144;
                    break;
                case 64:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 144;
                    break;
                case 128:
                    shiftScale = (double)(PB_SLIDER_SECONDS) / 288;
                    break;
                default: break;
            }
            return (shiftScale);
        }
        #endregion
        #endregion
        #region Event List
        #region Event Handler
        /// <summary>
        /// Sizes the first six columns in proportion to the list width minus a vertical scrollbar.
        /// For example, an ActualWidth of 777 with a 17 px scrollbar leaves 760, so the first
        /// column gets 70 x 760 / 760 = 70. The proportions add up to 740 of the 760 reference, and
        /// the GridView must have at least six columns.
        /// </summary>
        private void EventListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GridView gridView = EventListView.View as GridView;
            double width = EventListView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            // set column width by proportion
            double[] tempProp = { 70, 80, 190, 190, 135, 75 };
            for (int i = 0; i < tempProp.Count(); i++)
            {
                gridView.Columns[i].Width = (width * tempProp[i]) / EVENT_LIST_VIEW_WIDTH;
            }
        }

        /// <summary>
        /// Nothing is done while PbFunctionToggleSwitch is on. Otherwise, while a file conversion
        /// runs, the selection is put back to the row that was just left, or cleared when there was
        /// none. The nested SelectionChanged that this raises sees bCancelSelect already set and
        /// changes nothing; the flag is cleared after both passes.
        /// </summary>
        private void EventListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 如果是不開放點選項目，就直接略過這一次的重設點選項目

            if (localPbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
            {
                return;
            }

            if (bCancelSelect == false)
            {
                // 切斷此次的換選項

                bCancelSelect = true;

                if (FileConverter.Instance.IsConverting)
                {
                    EventListView.SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                }
            }

            bCancelSelect = false;
        }

        /// <summary>
        /// Sorts the event list by the property named in the clicked header's Tag. Clicking the
        /// same header flips an ascending sort to descending, and any other click starts ascending.
        /// The old arrow adorner and sort are removed first, so at most one sort description and
        /// one arrow exist.
        /// </summary>
        private void EventSortClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader curHeader = sender as GridViewColumnHeader;
            string sortBy = curHeader.Tag as string;
            if (curSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(curSortCol).Remove(curAdorner);
                EventListView.Items.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            if (curSortCol == curHeader && curAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            curSortCol = curHeader;
            curAdorner = new SortAdorner(curSortCol, newDir);
            AdornerLayer.GetAdornerLayer(curSortCol).Add(curAdorner);
            EventListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
        }

        /// <summary>
        /// Goes to the previous event page. While a conversion runs, the user is asked whether to
        /// stop it. Yes stops the export and still leaves the page unchanged, and No leaves
        /// everything as it was. The page index never goes below 0.
        /// </summary>
        public void EventPreviousPagetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            if (FileConverter.Instance.IsConverting)
            {
                // 如果正在轉換檔案中 StopConvertQuestionStr

                if (System.Windows.MessageBox.Show((string)this.FindResource("StopConvertQuestionStr"), (string)this.FindResource("MainAppNameStr"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }

                FileConverter.Instance.StopExport();
                return;
            }

            if (tabItemPlayback.eventPageIndex - 1 < 0) { return; }
            tabItemPlayback.eventPageIndex -= 1;
            localPbExpanderContent.GetLocalEventList(false);
        }

        /// <summary>
        /// Goes to the next page. The highest allowed page index is totalNum / eventNumPerPage with
        /// integer division; for example, 45 events at 20 per page allow indices 0 to 2. A
        /// conversion in progress is handled as in the previous-page button.
        /// </summary>
        public void EventNextPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            if (FileConverter.Instance.IsConverting)
            {
                // 如果正在轉換檔案中

                if (System.Windows.MessageBox.Show((string)this.FindResource("StopConvertQuestionStr"), (string)this.FindResource("MainAppNameStr"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }

                FileConverter.Instance.StopExport();
                return;
            }

            int totalNum = localPbExpanderContent.GetTotalEventNum();
            if (tabItemPlayback.eventPageIndex + 1 > totalNum / tabItemPlayback.eventNumPerPage) { return; }
            tabItemPlayback.eventPageIndex += 1;
            localPbExpanderContent.GetLocalEventList(false);
        }

        /// <summary>
        /// Enforces a minimum width per column, chosen by the header text, after each resize step.
        /// Headers that are not listed get a minimum of 0. Thumbs whose templated parent is not a
        /// column header are ignored.
        /// </summary>
        private void ListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb senderThumb = e.OriginalSource as Thumb;
            GridViewColumnHeader gh = senderThumb.TemplatedParent as GridViewColumnHeader;
            if (gh == null)
            {
                return;
            }
            //Get the minimum width of the column
            int minWidth = 0;
            switch (gh.Content.ToString())
            {
                case "NO":
                    minWidth = 30;
                    break;
                case "Start Date/Time":
                case "End Data/Time":
                    minWidth = 130;
                    break;
                case "Event Type":
                    minWidth = 90;
                    break;
                case "Channel Num":
                    minWidth = 110;
                    break;
            }

            if (gh.Column.Width < minWidth)
            {
                //Cancel the sizing of the GridViewColumn
                gh.Column.Width = minWidth;
            }
        }

        /// <summary>
        /// A double-click starts forward playback only while PbFunctionToggleSwitch is on, which is
        /// the same state in which selection changes are ignored.
        /// </summary>
        private void EventListView_ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (localPbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
            {
                ForwardPlayBtn_Click(sender, null);
            }
        }
        #endregion
        #endregion
        #region PbSlider Zoom
        #region Event Handler
        /// <summary>
        /// The zoom buttons move ZoomSlider one level; its own minimum and maximum bound the zoom.
        /// </summary>
        private void ZoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value += 1;
        }

        private void ZoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value -= 1;
        }

        /// <summary>
        /// Clears the ruler adorners and flags the event highlight to redraw before the new zoom is
        /// applied.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tabItemPlayback == null) { return; }

            tabItemPlayback.ClearAdorners(PbSlider, true);

            EventHighlight.Instance.zoomChanged = true;

            ZoomSliderChangedByCanvas(sender, e);
        }

        /// <summary>
        /// Zoom level n gives a ratio of 2^n, for example level 3 gives 8, which divides the
        /// visible span. The ruler is redrawn, and so is the export range because its pixel width
        /// depends on the ratio.
        /// </summary>
        private void ZoomSliderChangedByCanvas(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int zoomlevel = (int)ZoomSlider.Value;
            zoomRatio = (int)(Math.Pow(2, zoomlevel));
            tabItemPlayback.zoomRatio = zoomRatio;

            tabItemPlayback.DrawTickTimeText_local(tabItemPlayback.drawingRange, tabItemPlayback.alignmentType_local, zoomRatio, null);

            if (bInTimeSelectState) { DrawExportAdorner(); }
        }

        /// <summary>
        /// Holding a zoom button repeats the step every 500 ms until the button is released.
        /// </summary>
        private void ZoomOutBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            zoomTimer = new DispatcherTimer();
            zoomTimer.Tick += new EventHandler(ZoomOutTimer_Tick);
            zoomTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            zoomTimer.Start();
        }

        private void ZoomOutBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (zoomTimer != null)
            {
                zoomTimer.Stop();
            }
        }

        private void ZoomOutTimer_Tick(object sender, EventArgs e)
        {
            ZoomSlider.Value -= 1;
            CommandManager.InvalidateRequerySuggested();
        }

        private void ZoomInBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            zoomTimer = new DispatcherTimer();
            zoomTimer.Tick += new EventHandler(ZoomInTimer_Tick);
            zoomTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            zoomTimer.Start();
        }

        private void ZoomInBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (zoomTimer == null) { return; }

            zoomTimer.Stop();
        }

        private void ZoomInTimer_Tick(object sender, EventArgs e)
        {
            ZoomSlider.Value += 1;
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
        #endregion
        #region Playback Archive
        /// <summary>
        /// When the tab requires a selection for bookmarks, day mode needs at least one selected
        /// site and event mode needs a selected row. Otherwise nothing is bookmarked.
        /// </summary>
        private void BookmarkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback.IsMustSelectItemForBk)
            {
                if (bIsNormalPb) { if (tabItemPlayback.GetLocalPbSelecetedSiteNum() == 0) { return; } }
                else { if (EventListView.SelectedItem == null) { return; } }
            }

            tabItemPlayback.StartLocalPbBookmark();
        }

        /// <summary>
        /// Jumps to the start. Event mode seeks to eventStartTime. Day mode moves the slider to 0,
        /// and when midnight is at or before the earliest recorded start it jumps to that start
        /// instead; for example, with a minimum start of 3600, the seek is to 01:00 of the selected
        /// day. The seek is only sent while paused with no seek outstanding.
        /// </summary>
        private void PreviousBtn_Click(object sender, RoutedEventArgs e)
        {
            if (bStop) { return; }

            if (bDoStopping) { return; }

            tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_BEGIN, PbMode.LocalPbMode, GetCurrentPbType());

            long targetTime = 0;
            if (bIsNormalPb == false)
            {
                targetTime = eventStartTime;
            }
            else
            {
                PbSlider.Value = 0;
                targetTime = GetSliderTargetTime();

                int minStartTime = localPbExpanderContent.GetPbMinStartTime();
                if ((targetTime % PB_SLIDER_SECONDS) <= minStartTime)
                {
                    targetTime = (targetTime + minStartTime - (targetTime % PB_SLIDER_SECONDS));
                }
            }

            if (bSetPbTargetTimeValid && tabItemPlayback.bPaused)
            {
                SetPlaybackTargetTime(targetTime);
            }
        }

        /// <summary>
        /// Lowers the speed one slider step and sends it; nothing happens at the minimum step.
        /// Changing SpeedSlider.Value also raises SpeedSlider_ValueChanged, which sends the same
        /// speed again. A log entry is written only while playback is unpaused.
        /// </summary>
        public void BackwardBtn_Click(object sender, RoutedEventArgs e)
        {
            if (bStop) { return; }

            if (SpeedSlider.Value == SpeedSlider.Minimum) { return; }

            SpeedSlider.Value = SpeedSlider.Value - 1;

            iPlaySpeed = getUISpeed();

            try
            {
                playbackSetSpeed(iPlaySpeed);
            }
            catch (Exception)
            {
                Console.WriteLine("playbackSetSpeed Exception");
            }

            if (tabItemPlayback.bPaused == false)
            {
                if (iPlaySpeed != 0)
                {
                    //Log
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_BACKWARD, PbMode.LocalPbMode, GetCurrentPbType());
                }
                else
                {
                    Trace.WriteLine("Local Playback Slow Down Failed.");
                }
            }
        }

        /// <summary>
        /// Guard that makes a second press of PlayBtn return while the first is still being
        /// handled.
        /// </summary>
        bool bClickPlayBtn = false;
        /// <summary>
        /// Despite its name, this pauses. It clears both direction flags, shows the idle button
        /// images and calls playbackPause. If the pause fails or throws, the session is stopped.
        /// The tab is marked paused in every case once the guards pass. It is refused while the
        /// file-playback panel is stopping.
        /// </summary>
        public void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null
                || localPbExpanderContent.LocalPbCalendar.SelectedDate == null)
            {
                return;
            }

            if (LocalFilePbStackPanel.Instance.IsDoStopping)
            {
                this.PlayBtn.IsChecked = false;
                return;
            }
            if (bClickPlayBtn == true)
            {
                return;
            }

            bClickPlayBtn = true;
            bool resResult = false;

            try
            {
                bForwardPlay = false;
                bBackPlay = false;
                this.PauseButton.Content = this.FindResource("_PausePress");
                this.PlayButton.Content = this.FindResource("_Play");
                this.RewindButton.Content = this.FindResource("_Rewind");
                resResult = playbackPause();
            }
            catch (Exception)
            {
                Console.WriteLine("LocalPbStackPanel.playbackPause Exception");
            }

            if (resResult == false)
            {
                // Local PB 影像暫停功能無法正常使用。

                StopPlaying();
                Trace.WriteLine("Local Playback Pause Failed.");
            }

            tabItemPlayback.bPaused = true;

            bClickPlayBtn = false;
        }

        /// <summary>
        /// Starts day playback only when paused with no session, so an existing session is never
        /// restarted here.
        /// </summary>
        private void Play_Normal()
        {
            if (tabItemPlayback.bPaused && bStop == true)
            {
                StartLocalPlayback_Normal();
            }
        }

        /// <summary>
        /// When a different row is selected during playback, the current event is stopped and the
        /// new one starts once the native stop has finished. The same row resumes where it paused.
        /// </summary>
        private void Resume_Event()
        {
            // A different row during a session: the current event is stopped only if a row is
            // selected. A pool task then checks IsDoStopping every 100 ms and hands Play_Event
            // back to the UI thread. Because StopPlaying sets bStop at once, Play_Event then takes
            // its start branch. With no row selected, the session keeps running and Play_Event
            // resumes it.
            if (bStop == false && playingEventIndex != EventListView.SelectedIndex)
            {
                if (EventListView.SelectedItem != null)
                {
                    StopPlaying();
                }

                Task.Factory.StartNew(() =>
                {
                    while (IsDoStopping) { Thread.Sleep(100); }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Play_Event();
                    }));
                });
            }
            else if (bStop == false)
            {
                Play_Event();
            }
        }

        /// <summary>
        /// During a session, resumes and sends the direction chosen by bForwardPlay or bBackPlay;
        /// when neither or both are set, the session is stopped. With no session, the selected
        /// event is started.
        /// </summary>
        private void Play_Event()
        {
            if (bStop == false)
            {
                if (bForwardPlay && !bBackPlay)
                {
                    playbackResume();
                    playbackStepForward();
                }
                else if (!bForwardPlay && bBackPlay)
                {
                    playbackResume();
                    playbackStepBackward();
                }
                else
                {
                    StopPlaying();
                }
                return;
            }

            StartLocalPlayback_Event();
        }

        public long PreTargetTime
        {
            get { return (preTargetTime); }
            set { preTargetTime = value; }
        }

        public long EventStartTime
        {
            get { return (eventStartTime); }
            set { eventStartTime = value; }
        }

        #region Private - Functions
        /// <summary>
        /// Starts day playback. It shows the loading animation and disables both panels; the
        /// START_PB_SUCCESS or START_PB_FAILED callback enables them again. The start time sent is
        /// the slider time snapped by AdaptTargetTime, which can also move the slider forward into
        /// recorded data. The end time is midnight at the end of the clock's current day. In manual
        /// mode a view with no sites stops the loading animation and returns.
        /// </summary>
        private void StartLocalPlayback_Normal()
        {
            localPbExpanderContent.ShowCanvasLoading();
            listPlayingSiteIndex = new List<int>(tabItemPlayback.GetListLocalPbSiteIndex());
            localPbExpanderContent.MainPanel.IsEnabled = false;
            MainPanel.IsEnabled = false;

            stLocalPlayback stArgs = new stLocalPlayback();
            stArgs.iCMSNo = 0;
            stArgs.iGroupNo = 0;

            //Get the sync time right now and the timestamp at start of day 
            DateTime dtToday = DigitalClock.Instance.CurTime.Date;
            long pbSSValue = GetSliderTargetTime();

            stArgs.tPlaybackTime = AdaptTargetTime(pbSSValue); 
            stArgs.bForward = bForwardPlay ? 1 : 0;

            VMS.TabItems.LiveView.View showedView = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
            listUids = showedView.GetSiteUIDList();
            if (!ViewConfig.Instance.bAutoMode && listUids.Count == 0)
            {
                localPbExpanderContent.StopCanvasLoading();
                return;
            }

            this.PauseButton.Content = this.FindResource("_Pause");
            if (bForwardPlay)
            {
                this.PlayButton.Content = this.FindResource("_PlayPress");
                this.RewindButton.Content = this.FindResource("_Rewind");
            }
            else
            {
                this.PlayButton.Content = this.FindResource("_Play");
                this.RewindButton.Content = this.FindResource("_RewindPress");
            }

            // preTargetTime becomes the (possibly snapped) slider position as seconds since 1970.
            // This replaces the value GetSliderTargetTime set moments before.
            preTargetTime = Convert.ToInt64((Instance.localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddSeconds(Instance.PbSlider.Value).Subtract(new DateTime(1970, 1, 1, 0, 0, 0))).TotalSeconds);
            long timeStamp = 0;

            stArgs.tStartTime = timeStamp;

            timeStamp = tabItemPlayback.ConvertToUnixTimestamp(dtToday.AddSeconds(PB_SLIDER_SECONDS));

            stArgs.tEndTime = timeStamp;

            // The argument block is copied to unmanaged memory and freed in finally as soon as
            // StartPlayback returns, whether or not it threw.
            int iArgsSize = Marshal.SizeOf(stArgs);
            IntPtr args = Marshal.AllocHGlobal(iArgsSize);
            Marshal.StructureToPtr(stArgs, args, false);

            IsReplayFromBk = false;
            try
            {
                StartPlayback(IntPtr.Zero, 1, args, Marshal.SizeOf(stArgs), startLocalPbDelegate);
            }
            catch (Exception)
            {
                Console.WriteLine("StartPlayback Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(args);
            }
        }

        /// <summary>
        /// Starts playback of the selected event row. With no row selected, a message is shown and
        /// the session state is reset. When the record configuration enables a pre-event duration,
        /// both the engine's start and preTargetTime move earlier by that length, while
        /// eventStartTime keeps the event's own start. For example, an event at T with 10 s of
        /// pre-event starts at T - 10.
        /// </summary>
        private void StartLocalPlayback_Event()
        {
            LocalEventItem item = EventListView.SelectedItem as LocalEventItem;
            if (item == null)
            {
                System.Windows.MessageBox.Show((string)this.FindResource("SelectAtLeaseOneStr"),
                    (string)this.FindResource("MainAppNameStr"));

                InitInfoAfterStop();
                return;
            }

            localPbExpanderContent.MainPanel.IsEnabled = false;
            MainPanel.IsEnabled = false;

            // Set EventInfo

            stLocalEvent stEvent = item.stEvent;
            stEvent.bForward = bForwardPlay ? 1 : 0;

            eventStartTime = item.lStartTime;

            this.PauseButton.Content = this.FindResource("_Pause");
            if (bForwardPlay)
            {
                this.PlayButton.Content = this.FindResource("_PlayPress");
                this.RewindButton.Content = this.FindResource("_Rewind");
            }
            else
            {
                this.PlayButton.Content = this.FindResource("_Play");
                this.RewindButton.Content = this.FindResource("_RewindPress");
            }

            int iArgsSize = Marshal.SizeOf(stEvent);

            if (BaseConfig<RecordConfig>.Instance.PreEventDuration.IsEnable)
            {
                preTargetTime = (item.lStartTime - BaseConfig<RecordConfig>.Instance.PreEventDuration.Length);
                stEvent.lStartTime = (stEvent.lStartTime - BaseConfig<RecordConfig>.Instance.PreEventDuration.Length);
            }
            else
            {
                preTargetTime = item.lStartTime;
            }

            IntPtr args = Marshal.AllocHGlobal(iArgsSize);
            Marshal.StructureToPtr(stEvent, args, false);

            IsReplayFromBk = false;
            try
            {
                StartPlayback(IntPtr.Zero, 2, args, iArgsSize, startLocalPbDelegate);
            }
            catch (Exception)
            {
                Console.WriteLine("StartPlayback Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(args);
            }

            // The playing row is recorded after StartPlayback returns; Resume_Event later compares
            // the selected row with it.
            playingEventIndex = EventListView.SelectedIndex;
        }

        /// <summary>
        /// Returns the slider position as a timestamp (midnight of the selected date plus slider
        /// seconds) and also stores it in preTargetTime, so every caller updates the playback base.
        /// </summary>
        private long GetSliderTargetTime()
        {
            DateTime today = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.Date;
            int time = (int)(PbSlider.Value);

            preTargetTime = tabItemPlayback.ConvertToUnixTimestamp(today.AddSeconds(time));
            return tabItemPlayback.ConvertToUnixTimestamp(today.AddSeconds(time));
        }

        /// <summary>
        /// 用來調整時間的函式。
        /// </summary>
        /// <param name="offsetTime">單位：秒。</param>
        private void PbTimer_Tick(int offsetTime)
        {
            // Shifts the slider by offsetTime seconds. Day mode wraps within the same day without
            // changing the date; for example, 86300 + 200 gives 100. Event mode adds the offset
            // without wrapping and shows selectTimestamp as the event time.
            if (tabItemPlayback == null) { return; }

            if (bIsNormalPb == true)
            {
                if (PbSlider.Value + offsetTime >= PB_SLIDER_SECONDS)
                {
                    PbSlider.Value = PbSlider.Value + offsetTime - PB_SLIDER_SECONDS;
                }
                else if (PbSlider.Value + offsetTime < 0)
                {
                    PbSlider.Value = PbSlider.Value + offsetTime + PB_SLIDER_SECONDS;
                }
                else
                {
                    PbSlider.Value += offsetTime;
                }
            }

            // 事件不需時間向量
            if (bIsNormalPb == false)
            {
                PbSlider.Value += offsetTime;
                DateTime dt = new DateTime(1970, 1, 1).AddSeconds(selectTimestamp);
                EventTimeText.Text = dt.ToString("yyyy/MM/dd HH:mm:ss");
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Moves the slider to the engine's reported Unix-seconds timestamp. Day mode sets it to
        /// that timestamp's seconds since midnight and moves the calendar when the date differs, so
        /// playback across midnight changes the selected day. Event mode adds the seconds elapsed
        /// since the last report, taken modulo 86400; for example, reports of 1000 then 1003 add 3.
        /// The timestamp then becomes the new base.
        /// </summary>
        private void PbTimerShow(long timeStamp)
        {
            LocalPbStackPanel instancePb = instance;
            long timeDif = timeStamp - instancePb.preTargetTime;
            int nDiff = (int)(timeDif) % PB_SLIDER_SECONDS;
            TabItemPlayback instancePlaybackTab = TabItemPlayback.Instance;
            if (bIsNormalPb == true)
            {
                var start = new DateTime(1970, 1, 1);
                var timestamp = start.AddSeconds(timeStamp);
                PbSlider.Value = (instancePlaybackTab.ConvertToUnixTimestamp(timestamp) - (instancePlaybackTab.ConvertToUnixTimestamp(timestamp.Date)));
                if (instancePb.localPbExpanderContent.LocalPbCalendar.SelectedDate == null ||
                    instancePb.localPbExpanderContent.LocalPbCalendar.SelectedDate != timestamp.Date)
                {
                    instancePb.localPbExpanderContent.LocalPbCalendar.SelectedDate = timestamp.Date;
                }
            }

            // 事件顯示並不需時間向量
            if (bIsNormalPb == false)
            {
                PbSlider.Value += nDiff;
                DateTime dt = new DateTime(1970, 1, 1).AddSeconds(timeStamp);
                EventTimeText.Text = dt.ToString("yyyy/MM/dd HH:mm:ss");
            }

            instancePb.preTargetTime = timeStamp;

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Raises the speed one slider step and sends it; nothing happens at the maximum step. The
        /// slider change also triggers SpeedSlider_ValueChanged. A log entry is written only while
        /// unpaused.
        /// </summary>
        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            if (bStop) { return; }

            if (SpeedSlider.Value == SpeedSlider.Maximum) { return; }

            SpeedSlider.Value = SpeedSlider.Value + 1;

            iPlaySpeed = getUISpeed();

            try
            {
                playbackSetSpeed(iPlaySpeed);
            }
            catch (Exception)
            {
                Console.WriteLine("playbackSetSpeed Exception");
            }

            if (tabItemPlayback.bPaused == false)
            {
                if (iPlaySpeed != 0)
                {
                    // Log
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_FORWARD, PbMode.LocalPbMode, GetCurrentPbType());
                }
                else
                {
                    Trace.WriteLine("Local Playback Spped Up Failed.");
                }
            }
        }

        /// <summary>
        /// Jumps to the end. Event mode stops the session. Day mode moves the slider to its maximum
        /// and stops when that second is at or past the latest recorded end; otherwise it seeks
        /// there while paused with no seek outstanding.
        /// </summary>
        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (bStop || bDoStopping) { return; }

            tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_END, PbMode.LocalPbMode, GetCurrentPbType());

            if (bIsNormalPb == false)
            {
                StopPlaying();
            }
            else
            {
                PbSlider.Value = PbSlider.Maximum;
                long targetTime = GetSliderTargetTime();
                if ((targetTime % PB_SLIDER_SECONDS) >= localPbExpanderContent.GetPbMaxEndTime())
                {
                    StopPlaying();
                    return;
                }

                if (bSetPbTargetTimeValid && tabItemPlayback.bPaused)
                {
                    SetPlaybackTargetTime(targetTime);
                }
            }
        }
        #endregion
        /// <summary>
        /// Speed step count: any negative slider value gives 1, otherwise the value plus 1, so 0
        /// gives 1 and 2 gives 3.
        /// </summary>
        private int realSpeed
        {
            get
            {
                if (SpeedSlider.Value < 0)
                {
                    return 1;
                }
                else
                {
                    return Math.Abs((int)SpeedSlider.Value) + 1;
                }
            }
        }

        /// <summary>
        /// Rewind. Manual day mode with no sites in the view is ignored, as is a press while either
        /// playback panel is stopping. A paused session resumes backward: day mode sends
        /// stepBackward and then resume, and event mode goes through Resume_Event. A session
        /// playing forward only switches direction. Otherwise the direction flags are set, and a
        /// new session starts if none is running.
        /// </summary>
        public void BackPlay_Click(object sender, RoutedEventArgs e)
        {
            if (ViewConfig.Instance.bAutoMode == false && ViewConfig.Instance.ShowedView.GetSiteUIDList().Count == 0 && bIsNormalPb) { return; }
            if (bDoStopping || LocalFilePbStackPanel.Instance.IsDoStopping) { return; }

            iPlaySpeed = getUISpeed();

            if (bStop == false && tabItemPlayback.bPaused)
            {
                tabItemPlayback.bPaused = false;
                bBackPlay = true;
                bForwardPlay = false;

                this.PauseButton.Content = this.FindResource("_Pause");
                this.PlayButton.Content = this.FindResource("_Play");
                this.RewindButton.Content = this.FindResource("_RewindPress");

                if (bIsNormalPb)
                {
                    // In day mode the direction is sent before resume. Event mode goes through
                    // Resume_Event, which restarts when a different row is selected.
                    playbackStepBackward();
                    playbackResume();
                }
                else
                {
                    Resume_Event();
                }
                return;
            }
            else if (bBackPlay == false && bForwardPlay == true)
            {
                bBackPlay = true;
                bForwardPlay = false;
                this.PauseButton.Content = this.FindResource("_Pause");
                this.PlayButton.Content = this.FindResource("_Play");
                this.RewindButton.Content = this.FindResource("_RewindPress");

                try
                {
                    playbackStepBackward();
                }
                catch (Exception)
                {
                    Console.WriteLine("playbackStepForward Exception");
                }
                return;
            }
            else
            {
                bBackPlay = true;
                bForwardPlay = false;
            }

            if (bIsNormalPb && bStop == true)
            {
                Play_Normal();
            }
            else if (!bIsNormalPb && bStop == true)
            {
                Play_Event();
            }
        }

        /// <summary>
        /// Maps the rounded speed slider step to a playback factor: 2 gives 4, 1 gives 2, 0 gives
        /// 1, -1 gives 0.5 and -2 gives 0.25. Any other step gives -1. Convert.ToInt32 rounds
        /// halves to the even integer, so 1.5 gives 2.
        /// </summary>
        private float getUISpeed()
        {
            float iPlaySpeed;
            switch (System.Convert.ToInt32(SpeedSlider.Value))
            {
                case 2:
                    iPlaySpeed = 4.0f;
                    break;
                case 1:
                    iPlaySpeed = 2.0f;
                    break;
                case 0:
                    iPlaySpeed = 1.0f;
                    break;
                case -1:
                    iPlaySpeed = 0.5f;
                    break;
                case -2:
                    iPlaySpeed = 0.25f;
                    break;
                default:
                    iPlaySpeed = -1.0f;
                    break;
            }
            return iPlaySpeed;
        }

        /// <summary>
        /// Forward play, mirroring BackPlay_Click. A paused session resumes forward with
        /// stepForward before resume in day mode, or through Resume_Event in event mode. A
        /// rewinding session only switches direction. Otherwise the flags are set and, if no
        /// session is running, one is started.
        /// </summary>
        public void ForwardPlayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewConfig.Instance.bAutoMode == false && ViewConfig.Instance.ShowedView.GetSiteUIDList().Count == 0 && bIsNormalPb) { return; }
            if (bDoStopping || LocalFilePbStackPanel.Instance.IsDoStopping) { return; }

            iPlaySpeed = getUISpeed();
            if (bStop == false && tabItemPlayback.bPaused == true)
            {
                tabItemPlayback.bPaused = false;
                bBackPlay = false;
                bForwardPlay = true;

                this.PauseButton.Content = this.FindResource("_Pause");
                this.PlayButton.Content = this.FindResource("_PlayPress");
                this.RewindButton.Content = this.FindResource("_Rewind");

                if (bIsNormalPb)
                {
                    playbackStepForward();
                    playbackResume();
                }
                else
                {
                    Resume_Event();
                }
                return;
            }
            else if (bBackPlay == true && bForwardPlay == false)
            {
                bBackPlay = false;
                bForwardPlay = true;
                try
                {
                    this.PauseButton.Content = this.FindResource("_Pause");
                    this.PlayButton.Content = this.FindResource("_PlayPress");
                    this.RewindButton.Content = this.FindResource("_Rewind");
                    playbackStepForward();
                }
                catch (Exception)
                {
                    Console.WriteLine("playbackStepForward Exception");
                }
                return;
            }
            else
            {
                bBackPlay = false;
                bForwardPlay = true;
            }

            if (bIsNormalPb && bStop == true)
            {
                Play_Normal();
            }
            else if (!bIsNormalPb && bStop == true)
            {
                Play_Event();
            }
        }

        /// <summary>
        /// Sends the speed on every slider change, including during the automatic resets and while
        /// no session is running.
        /// </summary>
        private void SpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            iPlaySpeed = getUISpeed();
            try
            {
                playbackSetSpeed(iPlaySpeed);
            }
            catch (Exception)
            {
                Console.WriteLine("playbackSetSpeed Exception");
            }
        }
        #endregion

        #region Event Type Filter, Archive Handlers
        #region Event Handler
        /// <summary>
        /// Each filter box copies its current IsChecked state into the tab's filter array: index 1
        /// for motion, 2 for video loss and 3 for alarm.
        /// </summary>
        private void MotionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            tabItemPlayback.bEventFilterByType_local[1] = MotionCheckBox.IsChecked.Value;
        }

        private void AlarmCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            tabItemPlayback.bEventFilterByType_local[3] = AlarmCheckBox.IsChecked.Value;
        }

        private void VideoLossCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            tabItemPlayback.bEventFilterByType_local[2] = VideoLossCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Opens the export dialog. Day mode requires a selected time range. The dialog lists the
        /// channels the engine reports for that range; the count call must come before the list
        /// call that fills the array. Event mode offers only the selected row's channel and a range
        /// from the event start (less any pre-event duration) to 180 s after the start. On OK the
        /// path and format are stored, the checked channel indices are exported, and the progress
        /// UI is reset.
        /// </summary>
        private void ArchiveStartBtn_Click(object sender, RoutedEventArgs e)
        {
            ExportParamWindow paramWindow;
            if (bIsNormalPb == true && bInTimeSelectState == false)
            {
                MessageBox.Show((string)this.FindResource("PleaseSelectTimeStr"), (string)this.FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            iPercentage = 0;
            StatusText.Text = "0%";
            ExportProgressValue.Content = "0%";

            // The archive folder falls back to the main window's folder when none has been chosen
            // yet.
            if (sArchivePath == null || sArchivePath.Length == 0)
            {
                sArchivePath = MainWindow.sArchiveFolder;
            }

            paramWindow = new ExportParamWindow(sArchivePath, false) { Owner = Window.GetWindow(this) };
            if (bIsNormalPb)
            {
                List<int> showIndex = new List<int>();
                long startTime = tabItemPlayback.ConvertToUnixTimestamp(localPbExpanderContent.PlaybackArchiveStartTime.Value.Value);
                long endTime = tabItemPlayback.ConvertToUnixTimestamp(localPbExpanderContent.PlaybackArchiveEndTime.Value.Value);
                int iChNum = GetExportedChannelNum(startTime, endTime);
                if (iChNum > 0)
                {
                    int[] chList = new int[iChNum];
                    GetExportedChannelList(chList);
                    showIndex.AddRange(chList);
                }
                else
                {
                    showIndex.Clear();
                }
                paramWindow.SetInfo(showIndex, localPbExpanderContent.PlaybackArchiveStartTime.Value.Value, localPbExpanderContent.PlaybackArchiveEndTime.Value.Value, "Export", bIsNormalPb);
            }
            else
            {
                LocalEventItem item = EventListView.SelectedItem as LocalEventItem;
                if (item == null) { return; }

                long startTime = -1;
                if (BaseConfig<RecordConfig>.Instance.PreEventDuration.IsEnable)
                {
                    startTime = item.lStartTime - BaseConfig<RecordConfig>.Instance.PreEventDuration.Length;
                }
                else
                {
                    startTime = item.lStartTime;
                }

                List<int> showIndex = new List<int>();
                LocalEventItem EventItem = null;
                EventItem = Instance.EventListView.SelectedItem as LocalEventItem;
                showIndex.Add(EventItem.iCH);

                paramWindow.SetInfo(showIndex, new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(startTime),
                    new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(item.lStartTime).AddSeconds(exportEventTime), "Export", bIsNormalPb);

            }
            if (paramWindow.ShowDialog() == true)
            {
                this.eExportFormat = (EXPORT_FORMAT)paramWindow.ExportFormtCb.SelectedIndex;
                ArchiveStartBtn.Visibility = Visibility.Hidden;
                ArchiveStopBtn.Visibility = Visibility.Visible;
                // sArchiveFullPath is rebuilt on every export as the chosen file's directory plus
                // a backslash. If GetDirectoryName returns null, the file name itself is used.
                // IPCamExportStart then appends the time-range folder.
                sArchivePath = System.IO.Path.GetDirectoryName(paramWindow.FileName);
                if (sArchivePath == null)
                {
                    sArchiveFullPath = paramWindow.FileName;
                }
                else
                {
                    sArchiveFullPath = sArchivePath+"\\";
                }

                List<int> listIpcamIdx = new List<int>();

                // Each checked box's Tag must hold an int channel index; the cast throws
                // otherwise.
                foreach (System.Windows.Controls.CheckBox checkBox in paramWindow.listCheckBox)
                {
                    if (checkBox.IsChecked == true)
                    {
                        listIpcamIdx.Add((int)checkBox.Tag);
                    }
                }

                IPCamExportStart(listIpcamIdx);

                VMSLog.Instance.AddOperatorLogItem(ChromeTab.eTabName.Playback, "--", "--", (bIsNormalPb ? (string)this.FindResource("StartConvertStr") : (string)this.FindResource("StartConvertEventStr")), false, "--", false);

                CleanExportUI();
            }
        }

        /// <summary>
        /// Cancels an export: restores the Start button, zeroes the progress shown on both the
        /// timeline adorner and the event row, and tells the converter to stop.
        /// </summary>
        private void ArchiveStopBtn_Click(object sender, RoutedEventArgs e)
        {
            ArchiveStartBtn.Visibility = Visibility.Visible;
            ArchiveStopBtn.Visibility = Visibility.Hidden;

            iPercentage = 0;
            ExportProgressValue.Content = "0%";
            StatusText.Text = "0%";
            SetExportProgress();
            FileConverter.Instance.StopExport();
        }

        /// <summary>
        /// Stops the converter and turns off the archiving state of the export adorner on
        /// PlaybackBarStackPanel. It takes the first adorner there as the ExportAdorner;
        /// DrawExportAdorner clears the layer before adding one, so there is at most one.
        /// GetAdorners returns null when the element has none, which the check covers.
        /// </summary>
        private void SetArchiveAdornerStop()
        {
            FileConverter.Instance.StopExport();
            exportAdornerLayer = AdornerLayer.GetAdornerLayer(PlaybackBarStackPanel);
            if (exportAdornerLayer != null)
            {
                exportAdornerLayer.UpdateLayout();

                if (exportAdornerLayer.GetAdorners(PlaybackBarStackPanel) != null)
                {
                    System.Windows.Documents.Adorner[] adorners = exportAdornerLayer.GetAdorners(PlaybackBarStackPanel);
                    ExportAdorner exportAdorner = (ExportAdorner)(adorners.First());
                    exportAdorner.SetIsArchiving(false);
                    iPercentage = 0;
                    StatusText.Text = "0.0%";
                    exportAdorner.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Starts a ruler drag: grabbing cursor, drag flags and the starting X. bDragging stops
        /// sync updates from moving the slider during the drag. It is ignored while a conversion
        /// runs.
        /// </summary>
        public void PbSliderCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    System.IO.Stream s = Application.GetResourceStream(new System.Uri(@"/Resources/grabbing.cur", UriKind.RelativeOrAbsolute)).Stream;
                    PbSliderCanvasScroll.Cursor = new System.Windows.Input.Cursor(s);
                }
                catch
                {
                }

                bCanvasMouseDown = true;
                bDragging = true;
                canvasMouseDown_X = Mouse.GetPosition(PbSliderCanvas).X;
            }
        }

        /// <summary>
        /// Ends a ruler drag: restores the cursor, releases mouse capture and resets the drag X to
        /// -1. Unlike PlaybackBarStackPanel_MouseUp, it sends no seek.
        /// </summary>
        public void PbSliderCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            try
            {
                System.IO.Stream s = Application.GetResourceStream(new System.Uri(@"/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream;
                PbSliderCanvasScroll.Cursor = new System.Windows.Input.Cursor(s);
            }
            catch
            {
            }

            bCanvasMouseDown = false;
            bDragging = false;
            Mouse.Capture(null);
            canvasMouseDown_X = -1;
        }

        /// <summary>
        /// Captures the mouse so the drag continues outside the canvas. Dragging left moves to a
        /// later time (the Next path) and dragging right to an earlier one. Each move applies only
        /// the distance since the previous event, because the stored X is rebased afterwards. These
        /// calls pass a sender without the button Uid, so the offset comes from the pointer and no
        /// seek is sent.
        /// </summary>
        public void PbSliderCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.Capture(sender as IInputElement);

                if (!PbSliderCanvas.IsEnabled || !bCanvasMouseDown)
                {
                    return;
                }
                Point nowMouse = Mouse.GetPosition(PbSliderCanvas);
                if (nowMouse.X - canvasMouseDown_X < 0)
                {
                    SliderNextBtn_Click(sender, null);
                }
                else
                {
                    SliderPreBtn_Click(sender, null);
                }
                canvasMouseDown_X = Mouse.GetPosition(PbSliderCanvas).X;
            }
        }

        /// <summary>
        /// The wheel zooms by one level per notch direction and is marked handled so it goes no
        /// further.
        /// </summary>
        public void PbSliderCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            e.Handled = true;
            if (e.Delta > 0)
            {
                ZoomSlider.Value += 1;
            }
            else
            {
                ZoomSlider.Value -= 1;
            }
        }

        /// <summary>
        /// Same drag start as PbSliderCanvas_MouseDown, for presses on the playback bar panel.
        /// </summary>
        private void PlaybackBarStackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    System.IO.Stream s = Application.GetResourceStream(new System.Uri(@"/Resources/grabbing.cur", UriKind.RelativeOrAbsolute)).Stream;
                    PlaybackBarStackPanel.Cursor = new System.Windows.Input.Cursor(s);
                }
                catch
                {
                }

                bCanvasMouseDown = true;
                bDragging = true;
                canvasMouseDown_X = Mouse.GetPosition(PbSliderCanvas).X;
            }
        }

        /// <summary>
        /// Ends a drag on the bar panel. During a session with no seek outstanding, a paused
        /// session is stopped and an unpaused one seeks to the slider time.
        /// </summary>
        private void PlaybackBarStackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            try
            {
                System.IO.Stream s = Application.GetResourceStream(new System.Uri(@"/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream;
                PlaybackBarStackPanel.Cursor = new System.Windows.Input.Cursor(s);
            }
            catch
            {
            }

            Mouse.Capture(null);
            canvasMouseDown_X = -1;

            if (!bStop && bSetPbTargetTimeValid)
            {
                long tTargetTime = GetSliderTargetTime();
                if (tabItemPlayback.bPaused)
                {
                    StopPlaying();
                }
                else
                {
                    SetPlaybackTargetTime(tTargetTime);
                }
            }
            bDragging = false;
        }

        /// <summary>
        /// Same per-move drag stepping as PbSliderCanvas_MouseMove, for the bar panel.
        /// </summary>
        private void PlaybackBarStackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.Capture(sender as IInputElement);

                if (!PbSliderCanvas.IsEnabled || !bCanvasMouseDown)
                {
                    return;
                }
                Point nowMouse = Mouse.GetPosition(PbSliderCanvas);
                if (nowMouse.X - canvasMouseDown_X < 0)
                {
                    SliderNextBtn_Click(sender, null);
                }
                else
                {
                    SliderPreBtn_Click(sender, null);
                }
                canvasMouseDown_X = Mouse.GetPosition(PbSliderCanvas).X;
            }
        }

        #endregion
        #endregion

        #region Static
        /// <summary>
        /// Entry point for native playback notifications. Dispatcher.Invoke runs the handling on
        /// the UI thread and blocks the caller until it finishes. After the switch, start results
        /// and unknown types re-enable the panels. After PLAYBACK_FINISH, a pending bookmark replay
        /// continues for this panel or for the file panel.
        /// </summary>
        public static void StartLocalPbCallback(IntPtr pParam, int iCallbackType, IntPtr callbackInfo)
        {
            LocalPbStackPanel LocalPb = Instance;
            LocalPb.Dispatcher.Invoke(new Action(() =>
            {
                TabItemPlayback tabItemPb = LocalPb.tabItemPlayback;

                LOCAL_PB_CALLBACK_TYPE type = (LOCAL_PB_CALLBACK_TYPE)iCallbackType;
                bool resetAllUI = true;

                switch (type)
                {
                    // Start failed: the session stays stopped and the buttons return to idle. A
                    // bookmark replay is told it failed.
                    case LOCAL_PB_CALLBACK_TYPE.START_PB_FAILED:
                        LocalPb.localPbExpanderContent.StopCanvasLoading();
                        Trace.WriteLine("START PB FAILED");
                        LocalPb.bForwardPlay = false;
                        LocalPb.bBackPlay = false;
                        LocalPb.PauseButton.Content = LocalPb.FindResource("_PausePress");
                        LocalPb.PlayButton.Content = LocalPb.FindResource("_Play");
                        LocalPb.RewindButton.Content = LocalPb.FindResource("_Rewind");

                        if (LocalPb.IsReplayFromBk)
                        {
                            BookmarkWindow.Instance.TryReplayFail();
                            LocalPb.IsReplayFromBk = false;
                        }

                        LocalPb.bStop = true;
                        break;
                    // Start succeeded: the session is marked running and unpaused, and panes are
                    // built for day or event mode. If the tab has left local mode meanwhile, the
                    // new session is stopped and reset at once.
                    case LOCAL_PB_CALLBACK_TYPE.START_PB_SUCCESS:
                        LocalPb.bStop = false; 
                        LocalPb.tabItemPlayback.bPaused = false;
                        LocalPb.PlayBtn.IsChecked = true;
                        if (LocalPb.bIsNormalPb)
                        {
                            LocalPb.OnStartPbSuccess(callbackInfo);
                        }
                        else
                        {
                            LocalPb.OnStartEventSuccess(callbackInfo);
                        }
                        if (tabItemPb.currentPbMode != PbMode.LocalPbMode)
                        {
                            LocalPb.StopPlaying(true);
                            LocalPb.InitInfoAfterStop();
                        }
                        else
                        {
                            tabItemPb.SetCamInfoVisual(PbMode.LocalPbMode, false);
                            tabItemPb.LocalCamInfo.SetCurSelCamera(-1);
                        }

                        LocalPb.IsReplayFromBk = false;
                        break;
                    // The payload's iPbType is 0 for day playback and anything else for an event.
                    // For an event with PbTypeToggleSwitch on, the event list is reloaded through
                    // the calendar handler and resetAllUI is cleared.
                    case LOCAL_PB_CALLBACK_TYPE.PLAYBACK_FINISH:
                        stLocalPbFinishInfo finishInfo = (stLocalPbFinishInfo)Marshal.PtrToStructure(callbackInfo, typeof(stLocalPbFinishInfo));
                        if (finishInfo.iPbType == 0)
                        {
                            LocalPb.PrintOperatorLog(OperatorLog.STOP_PB_LOCAL, PbType.Playback);
                        }
                        else
                        {
                            LocalPb.PrintOperatorLog(OperatorLog.STOP_PB_LOCAL, PbType.Event);

                            if (LocalPbExpanderContent.Instance.PbTypeToggleSwitch.IsChecked == true)
                            {
                                resetAllUI = false;
                                LocalPbExpanderContent.Instance.LocalPbCalendar_DisplayDateChanged(null, null);
                            }
                        }
                        LocalPb.InitInfoAfterStop();
                        break;
                    // Sync ticks are ignored while dragging, stopped, stopping or paused. The
                    // payload is a 64-bit Unix-seconds position. The first tick after a seek only
                    // restores bSetPbTargetTimeValid.
                    case LOCAL_PB_CALLBACK_TYPE.TIME_SLIDER_SYNC:
                        if (LocalPb.bDragging || LocalPb.bStop ||
                            LocalPb.bDoStopping || Instance.tabItemPlayback.bPaused) { break; }
                        long timeStamp = Marshal.ReadInt64(callbackInfo);

                        if (!LocalPb.IsChangeTimeValid())
                        {
                            LocalPb.bSetPbTargetTimeValid = true;
                            break;
                        }

                        LocalPb.PbTimerShow(timeStamp);

                        // Receive stream state information of each channel
                        ulong[] oldState = new ulong[3];
                        // Snapshots of the channel state and index map before they are refreshed,
                        // so the old and new maps can be compared.
                        ushort[] oldIndxMap = new ushort[192];
                        Array.Copy(_channelstate, 0, oldState, 0, 3);
                        Array.Copy(_streamingIndxMap, 0, oldIndxMap, 0, _streamingIndxMap.Length);

                        try
                        {
                            GetPlaybackChannelState(timeStamp, _channelstate, false);
                            GetLocalStreamingIndxMap(_streamingIndxMap);
                        }
                        catch
                        {
                            Console.WriteLine("GetPlaybackChannelState Exception");
                        }

                        // Only auto-mode day playback rebuilds its layout when the channels
                        // change. Every other combination just keeps the refreshed state.
                        if (ViewConfig.Instance.bAutoMode == false || Instance.bIsNormalPb == false)
                        {
                            break;
                        }

                        // Compare the streaming index map with the previous one. If there is an inconsistency
                        // then reset the channels.
                        bool check = !oldIndxMap.SequenceEqual(_streamingIndxMap);

                        // When the new index map differs from the old one, the camera data and
                        // split are rebuilt and every pane is reset. The decoders are then
                        // reconfigured and the panes replayed on the sub stream.
                        if (check == false) { break; }

                        Instance.autoGetPBChannel(timeStamp, false);
                        Instance.autoAdjustPBLayout();
                        DisplayGrid displayGrid = Instance.tabItemPlayback.PlaybackDisplayGrid;

                        if (displayGrid.PlayAudioDisplayContent != null)
                        {
                            displayGrid.PlayAudioDisplayContent.ChangeAudioStatus();
                        }

                        foreach (DisplayContent content in displayGrid.splitToolbar.GetDisplayContentList())
                        {
                            content.Reset();
                        }
                        ConfigureLocalPbDecoders();
                        Instance.PlayDisplayContent(0, (int)Instance.AutoPBSplitMode, STREAM_TYPE.STREAM_SUB);
                        break;
                    case LOCAL_PB_CALLBACK_TYPE.CAMERATITLE_CHANGE:
                        break;
                    default:
                        Trace.WriteLine("Unknown type of LOCAL_PB_CALLBACK_TYPE");
                        break;
                }

                // Start results and unknown types re-enable both panels. resetAllUI can only be
                // false after PLAYBACK_FINISH, which this block excludes.
                if (type != LOCAL_PB_CALLBACK_TYPE.PLAYBACK_FINISH &&
                    type != LOCAL_PB_CALLBACK_TYPE.TIME_SLIDER_SYNC &&
                    type != LOCAL_PB_CALLBACK_TYPE.CAMERATITLE_CHANGE)
                {
                    LocalPb.MainPanel.IsEnabled = true;
                    if (resetAllUI == true)
                    {
                        LocalPbExpanderContent.Instance.MainPanel.IsEnabled = true;
                        LocalPbExpanderContent.Instance.LocalPbCalendar.IsEnabled = true;
                    }
                }

                if (type == LOCAL_PB_CALLBACK_TYPE.PLAYBACK_FINISH)
                {
                    if (LocalPb.IsReplayFromBk)
                    {
                        BookmarkWindow.Instance.Replay_LocalPb();
                    }

                    if (LocalFilePbStackPanel.Instance.IsReplayFromBk)
                    {
                        BookmarkWindow.Instance.Replay_LocalFilePb();
                    }
                }
            }));
        }
        #endregion

        #region Private Library
        #region StartLocalPbCallback Related Function
        /// <summary>
        /// Query the local playback channel state based on the given time.
        /// Store the state in a private static variable. Then build the camera data
        /// of the channels that have a state. ONLY APPLY TO AUTO MODE.
        /// </summary>
        /// <param name="time_now">The given time.</param>
        /// <param name="start">If the callback is start playback or not.</param>
        private void autoGetPBChannel(long time_now, bool start)
        {
            // The engine is only queried when the cached mask is all zero. If it is still zero
            // afterwards, listCameraData is left empty.
            listCameraData.Clear();

            if (_channelstate[0] == 0 && _channelstate[1] == 0 && _channelstate[2] == 0)
            {
                GetPlaybackChannelState(time_now, _channelstate, start);
            }
            if (_channelstate[0] == 0 && _channelstate[1] == 0 && _channelstate[2] == 0){ return; }
            List<int> list = new List<int>(); //儲存目前channel有狀態的indx
            parseChannelState(list, _channelstate);

            // Each active streaming index becomes one camera entry, titled CH(n+1) after the
            // channel that GetRealChannelLocalPB returns and set to the sub stream. Indices
            // mapping to 65535 get no entry. The list ends sorted by channel number.
            for (int count1 = 0; count1 < list.Count; count1++)
            {
                //取得相應的streaming server uid
                LocalCameraData data = new LocalCameraData();
                data.ViewType = VIEW_PLAY_TYPE.VIEW_LOCAL_PB;
                int temp = GetRealChannelLocalPB(list[count1]);
                if (temp != 65535)
                {
                    data.sCameraTitle = string.Format("CH{0}", (temp + 1));
                    data.sDeviceType = DeviceType.IPcam.ToString();
                    listDeviceTypeStr.Add(data.sDeviceType);
                    data.ChSetDict = new Dictionary<int, ChannelStreamInfo>()
                    {
                        { list[count1], new ChannelStreamInfo(STREAM_TYPE.STREAM_SUB, 1) }
                    };
                    data.iChIndex = temp;
                    listCameraData.Add(data);
                }
            }

            listCameraData.Sort((x, y) => { return x.iChIndex.CompareTo(y.iChIndex); });
        }

        /// <summary>
        /// Builds pane data after a day start. Manual mode walks the live-view grid's panes up to
        /// the current layout's pane count. Each pane takes the camera whose nViewIndx matches its
        /// nViewOrder and that has a site and a channel; otherwise it gets a placeholder with
        /// iChIndex -1. Auto mode derives the entries from the channel mask and picks a split. Both
        /// then configure decoders, fill page 0 and start audio.
        /// </summary>
        private void OnStartPbSuccess(IntPtr callbackInfo)
        {
            localPbExpanderContent.StopCanvasLoading();

            if (!ViewConfig.Instance.bAutoMode)
            {
                int count = 0;
                List<LocalCameraData> listTempDatas = new List<LocalCameraData>();
                foreach (CameraData camera in VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.CameraList)
                {
                    LocalCameraData data = new LocalCameraData();
                    data.ViewType = VIEW_PLAY_TYPE.VIEW_LOCAL_PB;
                    data.Info = SiteManager.GetSitefromUID(camera.nSiteUID);
                    if (data.Info != null)
                    {
                        data.sCameraTitle = string.Format("CH{0}", (camera.ChannelInfo.IndStreamServer + 1));
                        data.sDeviceType = data.Info.eType.ToString();
                        listDeviceTypeStr.Add(data.sDeviceType);
                        data.ChSetDict = new Dictionary<int, ChannelStreamInfo>()
                        {
                            { camera.nChannelIdxInSite, new ChannelStreamInfo(STREAM_TYPE.STREAM_SUB, 1) }
                        };
                        if (data.Info.ChannelList.Count != 0)
                        {
                            data.iChIndex = camera.ChannelInfo.IndStreamServer;
                        }
                        else
                        {
                            data.iChIndex = -1;
                        }
                        data.nViewIndx = camera.nViewIdx;
                    }
                    listTempDatas.Add(data);
                    count++;
                }

                count = 0;
                foreach (DisplayContent displayContent in VMS.TabItems.LiveView.ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList())
                {
                    VMS.TabItems.LiveView.View view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
                    List<SplitSpan> layoutSpans = view.GetLayoutSpans(VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.ModeComboIdx);
                    if (count >= layoutSpans[view.SpanPreviousIndex[view.ModeComboIdx]].span.Count) { break; }
                    bool isExist = false;
                    foreach (LocalCameraData cameraData in listTempDatas)
                    {
                        if (cameraData.Info != null && cameraData.iChIndex != -1 && cameraData.nViewIndx == displayContent.nViewOrder)
                        {
                            isExist = true;
                            listCameraData.Add(cameraData);
                            break;
                        }
                    }
                    // 若某display content 沒有對應資料則建立一個 iChIndex = -1 的假資料。
                    if (!isExist)
                    {
                        LocalCameraData data = new LocalCameraData();
                        data.ViewType = VIEW_PLAY_TYPE.VIEW_LOCAL_PB;
                        data.iChIndex = -1;
                        listCameraData.Add(data);
                    }
                    count++;
                }
                listTempDatas.Clear();
                // The channel state is queried at the snapped slider time with the start flag set.
                GetPlaybackChannelState(AdaptTargetTime(GetSliderTargetTime()), _channelstate, true);
            }
            else
            {
                //Automode
                autoGetPBChannel(AdaptTargetTime(GetSliderTargetTime()), true);
                autoAdjustPBLayout();
            }
            ConfigureLocalPbDecoders();
            SwitchPlayPage(0);
            PlayAudio();
        }

        /// <summary>
        /// Turns the three 64-bit masks into channel indices, where bit b of word k becomes 64k +
        /// b, in ascending order. For example, word 1 equal to 0x5 yields 64 and 66.
        /// </summary>
        private void parseChannelState(List<int> list, ulong[] channelstate)
        {
            for (int count = 0; count < 64; count++)
            {
                if ((channelstate[0] & (((ulong)0x01) << count)) != 0)
                {
                    list.Add(count);
                }
            }
            for (int count = 0; count < 64; count++)
            {
                if ((channelstate[1] & (((ulong)0x01) << count)) != 0)
                {
                    list.Add(count + 64);
                }
            }
            for (int count = 0; count < 64; count++)
            {
                if ((channelstate[2] & (((ulong)0x01) << count)) != 0)
                {
                    list.Add(count + 128);
                }
            }
        }

        /// <summary>
        /// Counts entries with a real channel, asks SplitToolBar for a suitable split and applies
        /// it. Placeholders with iChIndex -1 are then appended until the list is as long as the
        /// split's integer value; for example, a split worth 9 with 5 entries gets 4. A list
        /// already that long gets none.
        /// </summary>
        private void autoAdjustPBLayout()
        {
            int displayCount = 0;
            foreach (LocalCameraData cameradata in listCameraData)
            {
                if (cameradata.iChIndex != -1) { displayCount++; }
            }
            _autoPBSplitMode = SplitToolBar.GetSuitableSplitMode(displayCount, eSpiltMode.split_4);
            tabItemPlayback.PlaybackDisplayGrid.splitToolbar.SetSplit(_autoPBSplitMode, 0, true);

            // Check the listCameraData size to ensure that the size of listCameraData is suitable for
            // the screen size. If not then add unused camera.
            int emptydata = (int)_autoPBSplitMode - listCameraData.Count;
            for (int count = 0; count < emptydata; count++)
            {
                LocalCameraData cameraData = new LocalCameraData();
                cameraData.ViewType = CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB;
                listCameraData.Add(cameraData);
                cameraData.iChIndex = -1;
            }
        }
        #endregion
        #region SwitchPlayPage Related Function
        /// <summary>
        /// 根據傳入的值開始指定的 channel。
        /// </summary>
        /// <param name="firstIndex">channel 的起始值。</param>
        /// <param name="display_num">要播放多少個 channel。</param>
        public void PlayDisplayContent(int firstIndex, int display_num, STREAM_TYPE streamtype = STREAM_TYPE.STREAM_SUB)
        {
            // Fills panes in display order from listCameraData[firstIndex] onward and stops after
            // display_num panes. A placeholder (auto mode: iChIndex -1; manual mode: null Info)
            // marks its pane as empty. Otherwise the pane gets site, title and device type and
            // plays the channel. Panes beyond the data are reset if they held a channel. For
            // example, firstIndex 4 and display_num 4 with 6 entries fill panes 0 and 1 and reset
            // panes 2 and 3.
            int count = 0;
            DisplayGrid pGrid = Instance.tabItemPlayback.PlaybackDisplayGrid;
            foreach (DisplayContent content in pGrid.splitToolbar.GetDisplayContentList())
            {
                if (firstIndex + count < listCameraData.Count)
                {
                    content.Stop(true);
                    LocalCameraData data = listCameraData[firstIndex + count];
                    content.SetCurrentType(data.ViewType);

                    if (ViewConfig.Instance.bAutoMode == true)
                    {
                        if (data.iChIndex == -1)
                        {
                            content.ChangeStatus(true, true);
                            count++;
                            continue;
                        }
                    }
                    else
                    {
                        if (data.Info == null)
                        {
                            content.ChangeStatus(true, true);
                            count++; continue;
                        }
                    }
                    content.SetSiteInfo(data.Info);
                    content.SetConnectedUI("", data.sCameraTitle);
                    content.SetLocalPbInfo("", data.sDeviceType);
                    content.Play(data.iChIndex, 0, streamtype);
                }
                else
                {
                    if (content.IsChInfoValid) { content.Reset(); }
                }
                count++;
                if (count == display_num) { break; }
            }
        }

        /// <summary>
        /// Plays one page of panes. It is refused while this panel is stopped or stopping, unless
        /// the caller is file playback. The pane count comes from the view's current layout span in
        /// manual mode, or from the auto split.
        /// </summary>
        public void SwitchPlayPage(int firstIndex, bool bLocalFilePb = false, STREAM_TYPE streamtype = STREAM_TYPE.STREAM_SUB)
        {
            if (bStop == true || bDoStopping == true)
            {
                // LocalPb在結束狀態，LocalFilePb不能結束，回傳
                if (bLocalFilePb == false)
                    return;
            }

            int display_num = -1;
            if (ViewConfig.Instance.bAutoMode == false)
            {
                VMS.TabItems.LiveView.View view = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
                List<SplitSpan> layoutSpans = view.GetLayoutSpans(view.CurrentLayout);
                display_num = layoutSpans[view.SpanPreviousIndex[view.ModeComboIdx]].span.Count;
            }
            else
            {
                display_num = (int)_autoPBSplitMode;
            }
            PlayDisplayContent(firstIndex, display_num, streamtype);
            tabItemPlayback.LocalCamInfo.Visibility = Visibility.Hidden;
        }
        #endregion
        #region StartLocalPlayback_Event Related Function
        /// <summary>
        /// Builds pane data after an event start. It does nothing without a payload. The payload
        /// gives channel count, device type and site UID. Every entry points at that site (iChIndex
        /// and the title both use the UID), keyed by its own index on the main stream. The site
        /// name comes from the bookmark being replayed, which also restores the UI, or from the
        /// selected row.
        /// </summary>
        private void OnStartEventSuccess(IntPtr callbackInfo)
        {
            if (callbackInfo == IntPtr.Zero) { return; }
            
            DisplayGrid pGrid = tabItemPlayback.PlaybackDisplayGrid;
            
            stEventStartInfo info = (stEventStartInfo)Marshal.PtrToStructure(callbackInfo, typeof(stEventStartInfo));
            CurPbMaxChNum = info.iChNum;

            string deviceTypeStr = ((LocalPbDeviceType)info.iDeviceType).ToString();
            listDeviceTypeStr.Add(deviceTypeStr);
            
            SiteInfo temp = new SiteInfo();
            
            if (IsReplayFromBk)
            {
                BookmarkConfig.BookmarkConfigJson.Bookmark item = BookmarkWindow.Instance.BookmarkListView.SelectedItem as BookmarkConfig.BookmarkConfigJson.Bookmark;
                temp.SiteName = item.SiteName;
                InitUIfromBkInfo(true, item);
            }
            else
            {
                temp.SiteName = (EventListView.SelectedItem as LocalEventItem).SiteName;
            }
            temp.UID = info.iUid;
            listSiteNameStr.Add(temp.SiteName);

            for (int count = 0; count < info.iChNum; count++)// 建立此event假資料給PB
            {
                LocalCameraData cameraData = new LocalCameraData();
                int siteuid = info.iUid;
                int idx = count;
                cameraData.ViewType = VIEW_PLAY_TYPE.VIEW_LOCAL_PB;
                cameraData.Info = temp;
                cameraData.sCameraTitle = string.Format("CH{0}", (siteuid + 1));
                cameraData.sDeviceType = listDeviceTypeStr.Last();
                cameraData.ChSetDict = new Dictionary<int, ChannelStreamInfo>()
                {
                    { idx, new ChannelStreamInfo(STREAM_TYPE.STREAM_MAIN, 1) }
                };
                cameraData.iChIndex = info.iUid;
                listCameraData.Add(cameraData);
            }

            if (pGrid.splitToolbar.CurrentSplit == eSpiltMode.split_1)
            {
                pGrid.splitToolbar.ResetPreFirstIdx(0);
            }

            // With a row selected, the slider is placed at the event's time of day, the decoders
            // are set for both streams, and page 0 is played. The event bounds are stored as
            // seconds of day; for example, a start 3661 s after a multiple of 86400 gives
            // OnEventStart 3661.
            LocalEventItem lvItem = EventListView.SelectedItem as LocalEventItem;
            if (lvItem != null)
            {
                DateTime dt = tabItemPlayback.ConvertFromUnixTimestamp(lvItem.lStartTime);
                PbSlider.Value = dt.TimeOfDay.TotalSeconds;
                GetPlaybackChannelState(lvItem.lStartTime, _channelstate, true);
                ConfigureLocalPbDecoders();
                SwitchPlayPage(0, false, STREAM_TYPE.STREAM_BOTH);
                
                OnEventStart = (int)(lvItem.lStartTime % PB_SLIDER_SECONDS);
                OnEventEnd = (int)(lvItem.lEndTime % PB_SLIDER_SECONDS);
                
                PlayAudio();
                PrintOperatorLog(OperatorLog.START_PB_LOCAL, PbType.Event);
                EventTimeText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Audio is only enabled through the expander when the playback grid has audio turned on.
        /// </summary>
        private void PlayAudio()
        {
            DisplayGrid pGrid = tabItemPlayback.PlaybackDisplayGrid;
            if (pGrid.EnableAudio)
            {
                localPbExpanderContent.EnableAudioStream(true);
            }
        }
        #endregion

        #region Others
        /// <summary>
        /// Restores the slider to a bookmark and closes the bookmark window. item.Time must match
        /// "yyyy/MM/dd HH:mm:ss", or ParseExact throws. Zoom is reset, then the slider is set to
        /// the bookmark's time of day.
        /// </summary>
        private void InitUIfromBkInfo(bool bEvent, BookmarkConfig.BookmarkConfigJson.Bookmark item)
        {
            BookmarkWindow.Instance.Close();

            DateTime time = DateTime.ParseExact(item.Time, "yyyy/MM/dd HH:mm:ss", null);
            ZoomSlider.Value = 0;
            PbSlider.Value = time.TimeOfDay.TotalSeconds;
            if (bEvent == false)
            {
                var borderCollect = CameraTitlePanel.Children.OfType<Border>();
                int Idx = 0;
                // Day bookmarks: the title border whose Uid equals the first site UID is
                // highlighted and the first border un-highlighted, unless it is the first one. If
                // no border matches, Idx is left at the last border's index.
                foreach (Border border in borderCollect)
                {
                    Idx = CameraTitlePanel.Children.IndexOf(border);
                    if (int.Parse(border.Uid) == listUids[0])
                    {
                        if (Idx == 0) { break; }
                        Border firstBorder = borderCollect.First();
                        (firstBorder.Child as TextBlock).Foreground = new SolidColorBrush(Colors.Black);
                        (firstBorder.Child as TextBlock).Background = null;
                        (border.Child as TextBlock).Foreground = new SolidColorBrush(Colors.Red);
                        (border.Child as TextBlock).Background = new SolidColorBrush(Colors.LightBlue);
                        break;
                    }
                }
                tabItemPlayback.InitLocalPbSiteIndex(Idx);
                InitListPlayingSiteIndex(Idx);
            }
            else
            {
                // 設定成 EventPage 在播放中的 page
                int EventIdx = playingEventIndex;
                // Event bookmarks: the page is playingEventIndex divided by the page size and the
                // row is the remainder. For example, index 45 at 20 per page selects row 5 on page
                // 2.
                tabItemPlayback.eventPageIndex = playingEventIndex / tabItemPlayback.eventNumPerPage;
                tabItemPlayback.ShowEventListView_local();
                EventListView.SelectedIndex = EventIdx % (tabItemPlayback.eventNumPerPage);
                EventListView.ScrollIntoView(EventListView.SelectedItem);
            }
        }
        #endregion
        #endregion

        #region LocalPb Archive CallBack
        /// <summary>
        /// Native conversion progress callback. BeginInvoke queues the handling on the UI thread
        /// without blocking the converter's thread. Percentage and result are passed as invoke
        /// arguments.
        /// </summary>
        public static void ConvertMP4Callback(IntPtr pParam, IntPtr pTarget, int iPercentage, int iResult)
        {

            Instance.Dispatcher.BeginInvoke(new Action<int, int>((percentage, Result) =>
            {
                Instance.OnConvertMP4Process(percentage, Result);
            }), iPercentage, iResult);

        }

        /// <summary>
        /// Handles one conversion report. Percentage reports only update the progress and return
        /// without logging. Success shows an information popup and stops the archiving display, and
        /// its log entry is written with the clean flag off. Failure and break also stop the
        /// display, and failure shows a popup. Every result other than success brings back the
        /// Start button. Confirming or dismissing a popup clears the progress.
        /// </summary>
        public void OnConvertMP4Process(int iPercent, int iResult)
        {
            string messageContent = "";
            iPercentage = iPercent;
            bool bClean = true, bPopupMsg = false;
            string sSeverity = "--", sEvent = "--", sDetail = "--";
            System.Drawing.Icon icon = null;

            switch ((CONVERT_RESULT)iResult)
            {
                case CONVERT_RESULT.CONVERT_SUCCESS:
                    bPopupMsg = true;
                    bClean = false;

                    if (bIsNormalPb)
                    {
                        SetExportProgress();
                        StatusText.Text = iPercent + "%";
                    }
                    else
                    {
                        ExportProgressValue.Content = iPercent + "%";
                    }

                    icon = System.Drawing.SystemIcons.Information;
                    messageContent = "Convert success";

                    SetArchiveAdornerStop();

                    break;
                case CONVERT_RESULT.CONVERT_ALREADYWORK:
                    messageContent = (string)this.FindResource("ConverterIsWorkingStr");
                    bPopupMsg = false;
                    break;
                case CONVERT_RESULT.CONVERT_FAILED:
                    messageContent = (string)this.FindResource("ConvertFailStr");
                    bPopupMsg = true;
                    ArchiveStartBtn.Visibility = Visibility.Visible;
                    ArchiveStopBtn.Visibility = Visibility.Hidden;
                    SetArchiveAdornerStop();
                    break;
                case CONVERT_RESULT.CONVERT_PERCENTAGE:
                    if (bIsNormalPb)
                    {
                        SetExportProgress();
                        StatusText.Text = iPercent + "%";
                    }
                    else
                    {
                        ExportProgressValue.Content = iPercent + "%";
                    }

                    return;
                case CONVERT_RESULT.CONVERT_BREAK:
                    bClean = true;
                    messageContent = (string)this.FindResource("BreakConvertStr");
                    SetArchiveAdornerStop();
                    break;
                default:
                    break;
            }

            if (iResult != (int)CONVERT_RESULT.CONVERT_SUCCESS)
            {
                ArchiveStartBtn.Visibility = Visibility.Visible;
                ArchiveStopBtn.Visibility = Visibility.Hidden;
            }

            VMSLog.Instance.AddOperatorLogItem(ChromeTab.eTabName.Playback, sSeverity, sEvent, messageContent, false, sDetail, bClean);

            if (bPopupMsg)
            {
                bool? bConfirmed = tabItemPlayback.ShowMessageBox(messageContent, icon);
                if (bConfirmed.HasValue == false || bConfirmed.Value == true)
                {
                    iPercentage = 0;
                    SetExportProgress();
                }
            }
        }

        /// <summary>
        /// Zeroes both progress displays and clears the percentage text right after an export has
        /// been started.
        /// </summary>
        private void CleanExportUI()
        {
            iPercentage = 0;
            SetExportProgress();
            ExportProgressValue.Content = "0%";
            StatusText.Text = "";
        }

        /// <summary>
        /// Returns true when any selected site has a list_Interval_T entry other than -1. The UID
        /// of each such site is collected from the title border at the same index, when that border
        /// exists.
        /// </summary>
        private bool IsPlayTomorrowData()
        {
            preListUid = new List<int>();
            bool check = false;
            List<int> list = tabItemPlayback.GetListLocalPbSiteIndex();
            foreach (var Head in list)
            {
                if (localPbExpanderContent.list_Interval_T[Head] != -1)
                {
                    check = true;
                    Border borderCollect = CameraTitlePanel.Children.OfType<Border>().ElementAtOrDefault(Head);
                    if (borderCollect != null)
                    {
                        preListUid.Add(int.Parse(borderCollect.Uid));
                    }
                }
            }
            return check;
        }

        /// <summary>
        /// Continues on the following day: the slider goes to 0 and the calendar moves one day
        /// ahead, or DisplayDate moves with IsChangeToNextMonth set when the next day is in another
        /// month.
        /// </summary>
        private void PlayTomorrowData()
        {
            IsContinuePlaying = true;
            PbSlider.Value = 0;
            if (localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(1).Month != localPbExpanderContent.LocalPbCalendar.DisplayDate.Month)
            {
                IsChangeToNextMonth = true;
                localPbExpanderContent.LocalPbCalendar.DisplayDate = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(1);
            }
            else
            {
                localPbExpanderContent.LocalPbCalendar.SelectedDate = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddDays(1);
            }
        }

        #region IPCamFileConvert

        /// <summary>
        /// Set from the dialog's format combo by casting its SelectedIndex, so the combo's item
        /// order must follow the EXPORT_FORMAT values.
        /// </summary>
        private CMSSDK.EXPORT_FORMAT eExportFormat;

        /// <summary>
        /// sArchivePath is the last chosen export directory. sArchiveFullPath is the target path,
        /// which ends in the per-export folder once IPCamExportStart has run.
        /// </summary>
        public string sArchivePath;
        public string sArchiveFullPath;

        /// <summary>
        /// Starts the converter for the chosen channels. Day mode needs both archive times. Event
        /// mode exports from the event start (less any pre-event duration) to 180 s after it. A
        /// folder named "startstamp_endstamp" (each yyyyMMddHHmmss) is appended to the target path
        /// and created if missing; in event mode its start is the event's own start.
        /// </summary>
        private void IPCamExportStart(List<int> listIdx)
        {
            // get start and end time

            if (localPbExpanderContent.PlaybackArchiveStartTime.Value == null || localPbExpanderContent.PlaybackArchiveEndTime.Value == null)
            {
                if (bIsNormalPb)
                {
                    System.Windows.MessageBox.Show((string)this.FindResource("SelectStartAndEndTimeStr"), (string)this.FindResource("MainAppNameStr"));
                    return;
                }
            }

            DateTime startTimeDt = new DateTime();
            DateTime endTimeDt = new DateTime();
            long startTime = -1, endTime = -1;

            if (IsNormalPb)
            {
                startTimeDt = localPbExpanderContent.PlaybackArchiveStartTime.Value.Value;
                endTimeDt = localPbExpanderContent.PlaybackArchiveEndTime.Value.Value;

                startTime = tabItemPlayback.ConvertToUnixTimestamp(startTimeDt);
                endTime = tabItemPlayback.ConvertToUnixTimestamp(endTimeDt);
            }
            else
            {
                LocalEventItem item = EventListView.SelectedItem as LocalEventItem;
                if (item == null) { return; }

                if (BaseConfig<RecordConfig>.Instance.PreEventDuration.IsEnable)
                {
                    startTime = item.lStartTime - BaseConfig<RecordConfig>.Instance.PreEventDuration.Length;
                }
                else
                {
                    startTime = item.lStartTime;
                }
                endTime = item.lStartTime + exportEventTime;

                startTimeDt = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(item.lStartTime);
                endTimeDt = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(item.lStartTime).AddSeconds(exportEventTime);
            }

            string folderName = startTimeDt.ToString("yyyyMMddHHmmss") + "_" + endTimeDt.ToString("yyyyMMddHHmmss") + "\\";
            // 將資料夾的名字設為時間區段的名稱。
            sArchiveFullPath += folderName;

            // 建立存取路徑。
            if (!Directory.Exists(sArchiveFullPath))
            {
                Directory.CreateDirectory(sArchiveFullPath);
            }

            // The path and the channel indices (4 bytes each) are copied to unmanaged memory and
            // freed as soon as StartExport returns.
            IntPtr szPath = Marshal.StringToHGlobalUni(sArchiveFullPath);
            IntPtr dw_aryChIdx = Marshal.AllocHGlobal(4 * listIdx.Count);
            Marshal.Copy(listIdx.ToArray(), 0, dw_aryChIdx, listIdx.Count);
            FileConverter.Instance.StartExport(VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.SiteUid, startTime, endTime, szPath, IntPtr.Zero, convertMP4Delegate, dw_aryChIdx, listIdx.Count, (int)eExportFormat);

            Marshal.FreeHGlobal(szPath);
            Marshal.FreeHGlobal(dw_aryChIdx);
        }

        /// <summary>
        /// Day-range export into sArchiveFullPath as it stands, with no time-range folder, under
        /// the same unmanaged copy-and-free pattern.
        /// </summary>
        private void NotIPCamExportStart(List<int> listIdx)
        {
            if (localPbExpanderContent.PlaybackArchiveStartTime.Value == null
            || localPbExpanderContent.PlaybackArchiveEndTime.Value == null)
            {
                System.Windows.MessageBox.Show((string)this.FindResource("SelectStartAndEndTimeStr"), (string)this.FindResource("MainAppNameStr"));
                return;
            }

            DateTime startTimeDt = localPbExpanderContent.PlaybackArchiveStartTime.Value.Value;
            DateTime endTimeDt = localPbExpanderContent.PlaybackArchiveEndTime.Value.Value;
            long startTime = tabItemPlayback.ConvertToUnixTimestamp(startTimeDt);
            long endTime = tabItemPlayback.ConvertToUnixTimestamp(endTimeDt);

            IntPtr szPath = Marshal.StringToHGlobalUni(sArchiveFullPath);
            IntPtr dw_aryChIdx = Marshal.AllocHGlobal(4 * listIdx.Count);
            Marshal.Copy(listIdx.ToArray(), 0, dw_aryChIdx, listIdx.Count);
            FileConverter.Instance.StartExport(VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView.SiteUid, startTime, endTime, szPath, IntPtr.Zero, convertMP4Delegate, dw_aryChIdx, listIdx.Count, (int)eExportFormat);

            Marshal.FreeHGlobal(szPath);
            Marshal.FreeHGlobal(dw_aryChIdx);
        }

        private void EventDataArchiveStart()
        {

        }

        /// <summary>
        /// Shows iPercentage. Day exports draw it on the export adorner and mark it as archiving.
        /// Event exports set it on the selected row's item.
        /// </summary>
        private void SetExportProgress()
        {
            // 假如是一般的備份
            if (bIsNormalPb)
            {
                exportAdornerLayer = AdornerLayer.GetAdornerLayer(PlaybackBarStackPanel);
                if (exportAdornerLayer != null)
                {
                    exportAdornerLayer.UpdateLayout();

                    if (exportAdornerLayer.GetAdorners(PlaybackBarStackPanel) != null)
                    {
                        System.Windows.Documents.Adorner[] adorners = exportAdornerLayer.GetAdorners(PlaybackBarStackPanel);
                        var exportAdorner = (ExportAdorner)(adorners.First());
                        exportAdorner.SetExportProgress(iPercentage);
                        exportAdorner.SetIsArchiving(true);
                        //	绘制进度条
                        exportAdorner.InvalidateVisual();
                    }
                }
            }
            else
            {
                if (EventListView.SelectedItem != null)
                {
                    LocalEventItem item = EventListView.SelectedItem as LocalEventItem;
                    if (item == null) { return; }
                    item.Percent = iPercentage;
                }
            }
        }
        #endregion
        #region Slider Preview
        /// <summary>
        /// Shows the preview when the pointer has stayed on one x for a whole tick within the valid
        /// range, or at once while dragging. The range is 5 px in from each border edge at zoom
        /// level 0. At other levels the edges open up according to the ruler alignment. Once shown,
        /// nothing changes until the pointer moves.
        /// </summary>
        private void ImagePreviewTimer_Tick(object sender, EventArgs e)
        {
            if (bShowingPreview == false)
            {
                if (bDragging == false)
                {
                    leftValidX = 5;
                    rightValidX = PbSliderBorder.Width - 5;

                    if (ZoomSlider.Value != 0)
                    {
                        switch (tabItemPlayback.alignmentType_local)
                        {
                            case AlignmentType.Left:
                                rightValidX = PbSliderBorder.Width;
                                break;
                            case AlignmentType.Right:
                                leftValidX = 0;
                                break;
                            case AlignmentType.Center:
                                leftValidX = 0;
                                rightValidX = PbSliderBorder.Width;
                                break;
                        }
                    }

                    if (Mouse.GetPosition(PbSliderBorder).X == pbMouse_X && pbMouse_X >= leftValidX && pbMouse_X <= rightValidX)
                    {
                        StartImagePreview();
                    }
                }
                else
                {
                    StartImagePreview();
                }
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private double leftValidX, rightValidX;
        private Point preMousePos;

        /// <summary>
        /// Repeated MouseMove events at the same position are ignored. A real move hides the
        /// preview and records the new x, so the timer has to see the pointer still again.
        /// </summary>
        private void PbSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.GetPosition(PbSliderBorder) == preMousePos) { return; }

            bShowingPreview = false;
            pbMouse_X = e.GetPosition(PbSliderBorder).X;
            SetPreviewImageVisibility(Visibility.Collapsed);
            preMousePos = e.GetPosition(PbSliderBorder);
        }

        /// <summary>
        /// Hover tracking runs only while the pointer is over the slider: entering starts the
        /// timer, and leaving stops it and hides the preview.
        /// </summary>
        private void PbSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imagePreviewTimer == null) { return; }

            imagePreviewTimer.Start();
            pbMouse_X = e.GetPosition(PbSliderBorder).X;
        }

        private void PbSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imagePreviewTimer == null) { return; }

            imagePreviewTimer.Stop();
            pbMouse_X = -1;
            bShowingPreview = false;
            SetPreviewImageVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// Marks every button press on the slider as handled, so the press goes no further along
        /// its route.
        /// </summary>
        private void PbSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void StartImagePreview()
        {
            bShowingPreview = true;
            SetPreviewImageVisibility(Visibility.Visible);
        }

        /// <summary>
        /// As in LocalFilePbStackPanel: the preview adorner over MainPlaybackGrid shows the frame of
        /// the selected view at the hovered slider time (the thumb's time while dragging).
        /// </summary>
        private void SetPreviewImageVisibility(Visibility vState)
        {
            // Showing is refused with no session, while hiding always works. The preview adorner
            // is created on demand. Its time is the slider value plus the pointer's offset from
            // the border centre scaled to seconds. For example, a width of 1010, x = 755,
            // zoomRatio 4 and PB_SLIDER_DAYS 1 give 250/1000 x 21600 = 5400 s after the slider
            // time. The frame is taken from the selected pane's site and channel.
            if (bStop && vState != Visibility.Collapsed) { return; }

            AdornerLayer al = AdornerLayer.GetAdornerLayer(tabItemPlayback.MainPlaybackGrid);
            if (al == null) { return; }
            if (al.GetAdorners(tabItemPlayback.MainPlaybackGrid) == null) { tabItemPlayback.AddImagePreviewAdorner(); }

            ImagePreviewAdorner p = al.GetAdorners(tabItemPlayback.MainPlaybackGrid)?.FirstOrDefault(a => a.Uid.StartsWith("ImagePreview")) as ImagePreviewAdorner;
            if (p == null) { return; }
            if (vState == Visibility.Visible)
            {
                // As on the ruler (and SliderPreByCanvas, DrawTimeSelectAdorner): its centre is the
                // slider's time and its width (less 5 px each end) spans PB_SLIDER_DAYS days over the
                // zoom. While dragging, the preview follows the centre.
                double x = bDragging ? PbSliderBorder.Width / 2 : pbMouse_X;
                double sec = PbSlider.Value + (x - PbSliderBorder.Width / 2) / (PbSlider.Width - 10) * (PB_SLIDER_SECONDS * tabItemPlayback.PB_SLIDER_DAYS / zoomRatio);
                long Timestamp = tabItemPlayback.ConvertToUnixTimestamp(localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(sec));
                DisplayContent selDisplayContent = tabItemPlayback.PlaybackDisplayGrid.SelectedDisplayContent;
                if (selDisplayContent == null) { return; }

                SIZE CaptureSize = new SIZE(0, 0);
                try
                {
                    IntPtr Img = GetPreviewImage(selDisplayContent.SiteUid, selDisplayContent.GetChannlIdx(), CaptureSize, (int)VIEW_PLAY_TYPE.VIEW_LOCAL_PB, Timestamp);
                    p.SetUIfromValidFrame(Img != IntPtr.Zero);
                    if (Img != IntPtr.Zero)
                    {
                        // Bgr24 rows; released once WritePixels has copied them.
                        WriteableBitmap CaptureBitmap = new WriteableBitmap(CaptureSize.cx, CaptureSize.cy, 96, 96, PixelFormats.Bgr24, null);
                        // WritePixels copies the native frame into the bitmap, so the buffer can
                        // be released afterwards. The stride is the bitmap's row stride and the
                        // buffer length is stride times height.
                        CaptureBitmap.WritePixels(new Int32Rect(0, 0, CaptureBitmap.PixelWidth, CaptureBitmap.PixelHeight), Img,
                            CaptureBitmap.BackBufferStride * CaptureSize.cy, CaptureBitmap.BackBufferStride);
                        p.SetShowingImage(CaptureBitmap);
                        PreviewRelease();
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("LocalPbStackPanel.GetPreviewImage Exception");
                }

                // Placed as in the file version, above the slider at the hovered x.
                p.SetShowingPosition(new Point(p.PreviewWidth / 2 + PbSliderBorder.TranslatePoint(new Point(x, 0), tabItemPlayback.MainPlaybackGrid).X,
                    tabItemPlayback.PlaybackDisplayGrid.ActualHeight + 15));
                p.SetShowingTime(Timestamp);
            }
            // Visibility only changes on a hide, or on a show while bShowingPreview is set.
            if (vState == Visibility.Collapsed || bShowingPreview) { p.Visibility = vState; }
            p.InvalidateVisual();
        }
        #endregion

        private void PrintOperatorLog(OperatorLog logType, PbType type)
        {
            tabItemPlayback.PrintOperatorLog(logType, PbMode.LocalPbMode, type);
        }
        
        /// <summary>
        /// Applies a stream type's decoder to every pane showing the given site. A site UID of -1
        /// or STREAM_NONE is ignored.
        /// </summary>
        public void SetPBStreamAndDecoder(int siteUid, int channelIdx, STREAM_TYPE streamType)
        {
            if (siteUid == -1 || streamType == STREAM_TYPE.STREAM_NONE)
            {
                return;
            }
            DisplayGrid pGrid = Instance.tabItemPlayback.PlaybackDisplayGrid;
            int count = 0;

            foreach (DisplayContent content in pGrid.splitToolbar.GetDisplayContentList())
            {
                if (content.SiteUid == siteUid)
                {
                    content.SetDecoder(streamType);
                    count++;
                }
            }
        }

        /// <summary>
        /// Returns null while no device types have been collected. Otherwise the index must be
        /// within the list, or the indexer throws.
        /// </summary>
        public string GetDeviceTypeStr(int index)
        {
            if (listDeviceTypeStr.Count == 0 || listDeviceTypeStr[index] == null) { return null; }
            return listDeviceTypeStr[index];
        }

        private PbType GetCurrentPbType()
        {
            if (bIsNormalPb)
                return PbType.Playback;
            else
                return PbType.Event;
        }

        // for bookmark
        public int GetSiteNum()
        {
            return listUids.Count;
        }

        public List<int> GetListUid()
        {
            return listUids;
        }

        public string GetSiteNameStr(int index)
        {
            if (listSiteNameStr.Count == 0 || listSiteNameStr[index] == null) { return null; }
            return listSiteNameStr[index];
        }

        /// <summary>
        /// Current slider position as a date and time. Day mode adds the slider seconds to the
        /// selected date. Event mode adds them to the selected row's start date, parsed with
        /// "yyyy/MM/dd HH:mm:ss". With no row, it returns the default DateTime.
        /// </summary>
        public DateTime GetSliderDateTime()
        {
            DateTime? dt = default(DateTime?);
            if (bIsNormalPb)
            {
                dt = localPbExpanderContent.LocalPbCalendar.SelectedDate;
                int time = (int)(PbSlider.Value);
                dt = dt.Value.Date.AddSeconds(time);
            }
            else
            {
                if (EventListView.SelectedItem == null) { return new DateTime(); }
                var EventItem = EventListView.SelectedItem as LocalEventItem;
                dt = DateTime.ParseExact(EventItem.sStartTime, "yyyy/MM/dd HH:mm:ss", null);
                dt = dt.Value.Subtract(dt.Value.TimeOfDay);
                dt = dt.Value.AddSeconds((int)PbSlider.Value);
            }
            return dt.Value;
        }

        /// <summary>
        /// ElementAt throws when the index is beyond the current site list.
        /// </summary>
        public int GetSiteIndexOfList(int index)
        {
            return listPlayingSiteIndex.ElementAt(index);
        }

        public void InitListPlayingSiteIndex(int index)
        {
            listPlayingSiteIndex.Clear();
            listPlayingSiteIndex.Add(index);
        }


        /// <summary>
        /// Attaches this control to its playback tab and expander and takes over the tab's zoom
        /// ratio. It must run before the handlers can do anything.
        /// </summary>
        public void SetPbInstance(object obj)
        {
            tabItemPlayback = (TabItemPlayback)obj;
            localPbExpanderContent = tabItemPlayback.LocalPbExpanderContent;
            zoomRatio = tabItemPlayback.zoomRatio;
        }

        public void SetIsNormalPb(bool b)
        {
            bIsNormalPb = b;
        }

        /// <summary>
        /// Replaces the list reference itself, so later changes by either holder are seen by both.
        /// </summary>
        public void SetListCameraDate(List<LocalCameraData> listData)
        {
            listCameraData = listData;
        }

        /// <summary>
        /// Clears bSetPbTargetTimeValid before calling the engine, even if the call then throws.
        /// The time is snapped into recorded data first, which may also move the slider.
        /// </summary>
        public void SetPlaybackTargetTime(long targetTime)
        {
            bSetPbTargetTimeValid = false;
            try
            {
                setPlaybackTargetTime(AdaptTargetTime(targetTime));
            }
            catch (Exception)
            {
                Console.WriteLine("setPlaybackTargetTime Exception");
            }
        }
        public int CurPbMaxChNum { get; set; }

        /// <summary>
        /// Finds an entry in the tab's event list equal to the given item in start, end, site,
        /// channel and type. The first match sets playingEventIndex to its 1-based Index minus 1.
        /// </summary>
        public bool CheckIsItemValid(LocalEventItem item)
        {
            bool check = false;
            foreach (LocalEventItem eventItem in tabItemPlayback.GetListEventItem_local())
            {
                if (eventItem.lStartTime == item.lStartTime
                    && eventItem.lEndTime == item.lEndTime
                    && eventItem.iUid == item.iUid
                    && eventItem.iCH == item.iCH
                    && (eventItem.EventType).Equals(item.EventType))
                {
                    playingEventIndex = eventItem.Index - 1;
                    check = true;
                    break;
                }
            }

            return check;
        }

        /// <summary>
        /// Snaps a timestamp into recorded data. The time of day is checked against each selected
        /// site's intervals (or the bookmark's site when bEnterFromBk is set). A hit in any
        /// interval keeps it unchanged. Otherwise the earliest later interval start across the
        /// sites is used, and the slider and preTargetTime move by the same shift. For example,
        /// 3000 with intervals 0-2000 and 3600-7200 becomes 3600, moving the slider +600. With no
        /// later start anywhere, the time is returned unchanged.
        /// </summary>
        public long AdaptTargetTime(long targetTime, bool bEnterFromBk = false)
        {
            long offset = (targetTime % PB_SLIDER_SECONDS);
            bool bRunning = false;
            List<int> listNearestStart = new List<int>();

            foreach (int index in tabItemPlayback.GetListLocalPbSiteIndex())
            {
                int siteIndex = index;
                if (bEnterFromBk)
                {
                    // For a bookmark, the site index is the position of the title border whose Uid
                    // matches the bookmark's site. It is 0 when none matches and is the same on
                    // every pass.
                    var borderCollect = CameraTitlePanel.Children.OfType<Border>();
                    int Idx = 0;
                    foreach (Border border in borderCollect)
                    {
                        if (int.Parse(border.Uid) == BookmarkWindow.Instance.LocalSiteUid)
                        {
                            Idx = CameraTitlePanel.Children.IndexOf(border);
                            break;
                        }
                    }
                    siteIndex = Idx;
                }

                var list = localPbExpanderContent.LListPbTime;
                List<Time> temp = list.ElementAt(siteIndex).GetListTime();

                int nearestStart = PB_SLIDER_SECONDS;

                foreach (Time time in temp)
                {
                    int startTime = time.GetStartTime();
                    int endTime = time.GetEndTime();
                    if (offset >= startTime && offset <= endTime)
                    {
                        bRunning = true;
                        break;
                    }
                    // Keeps the nearest start after the target for this site. PB_SLIDER_SECONDS
                    // means none was found.
                    if (startTime > offset && startTime < nearestStart) { nearestStart = startTime; }
                }

                if (nearestStart != PB_SLIDER_SECONDS) { listNearestStart.Add(nearestStart); }

                if (bRunning == true) { break; }
            }

            if (bRunning == false && listNearestStart.Count != 0)
            {
                offset = listNearestStart.Min();
                PbSlider.Value = PbSlider.Value + (offset - (targetTime % PB_SLIDER_SECONDS));
                preTargetTime = preTargetTime + (int)(offset - (targetTime % PB_SLIDER_SECONDS));
            }

            return offset + (targetTime - (targetTime % PB_SLIDER_SECONDS));
        }

        private bool IsChangeTimeValid()
        {
            return (bSetPbTargetTimeValid);
        }
        #endregion

        #region Image Preview

        /// <summary>
        /// Shows the timeline help image in a message box. Width x DpiX / 96 turns the image's DIP
        /// width back into its pixel width; for example, a 400 px image at 192 dpi has Width 200
        /// and is shown 400 wide.
        /// </summary>
        private void helpBtn_Click(object sender, RoutedEventArgs e)
        {
            CustomizeMessageBox msg = new CustomizeMessageBox("", null);
            msg.Title = "Time Line Help";
            msg.MessageText.Visibility = Visibility.Hidden;

            BitmapImage img = new BitmapImage(new Uri("/Images/pb_help_info.png", UriKind.RelativeOrAbsolute));
            msg.ImageIcon.Source = img;
            msg.ImageIcon.Width = img.Width * img.DpiX / 96;
            msg.ImageIcon.Height = img.Height * img.DpiY / 96;

            msg.ShowDialog();
        }

        bool bCanvasMouseDown = false;
        bool bShowingPreview = false;
        private AdornerLayer timeSelectAdornerLayer, exportAdornerLayer;

        /// <summary>
        /// While the time-select button is held, every move redraws the selection around the
        /// pointer. Releasing clears the selection overlay and leaves the export range.
        /// </summary>
        private void TimeSelectBtn_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            if (bClickTimeSelectBtn)
            {
                DrawTimeSelectAdorner();
            }
        }

        private void TimeSelectBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            TimeSelectBtn.Cursor = Cursors.None;
            bClickTimeSelectBtn = true;
            DrawTimeSelectAdorner();
        }

        private void TimeSelectBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (FileConverter.Instance.IsConverting) { return; }

            TimeSelectBtn.Cursor = Cursors.Arrow;
            bClickTimeSelectBtn = false;
            ClearTimeSelectAdorner();
        }

        bool bClickTimeSelectBtn = false;
        public bool bInTimeSelectState = false;

        /// <summary>
        /// Replaces both overlays and, when the pointer is inside the allowed area, sets an export
        /// range centred on the pointer's time. The centre is the offset from the display grid's
        /// middle over its width, times the visible seconds, plus the slider value. The range spans
        /// 1/8 of the visible seconds. For example, with PB_SLIDER_DAYS 1, zoom 1, width 1000 and x
        /// = 750, the centre is slider + 21600 and the range is ±5400 s. Out-of-day values fall on
        /// adjacent dates.
        /// </summary>
        private void DrawTimeSelectAdorner()
        {
            ClearTimeSelectAdorner();
            ClearExportAdorner();
            timeSelectAdornerLayer = AdornerLayer.GetAdornerLayer(tabItemPlayback.MainPlaybackGrid);
            if (timeSelectAdornerLayer != null)
            {
                TimeSelectAdorner timeSelectAdorner = new TimeSelectAdorner(tabItemPlayback.MainPlaybackGrid);
                timeSelectAdornerLayer.Add(timeSelectAdorner);
            }

            if (Mouse.GetPosition(this.PlaybackBarStackPanel).X - 15 >= 0 && Mouse.GetPosition(this.PlaybackBarStackPanel).Y + 25 >= 0)
            {
                PlaybackBarStackPanel.UpdateLayout();

                double totalCircleSecond = tabItemPlayback.PB_SLIDER_DAYS * PB_SLIDER_SECONDS;
                double actualWidth = (double)tabItemPlayback.PlaybackDisplayGrid.ActualWidth;

                double mouse_X = (Mouse.GetPosition(this.PlaybackBarStackPanel).X - 15);
                double centerTime = ((double)((mouse_X - actualWidth / 2.0) / actualWidth) * totalCircleSecond) / zoomRatio + (double)PbSlider.Value;

                double startTime = centerTime - totalCircleSecond / zoomRatio / 2.0 / 8.0;
                double endTime = centerTime + totalCircleSecond / zoomRatio / 2.0 / 8.0;

                localPbExpanderContent.PlaybackArchiveStartTime.Value = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(startTime);
                localPbExpanderContent.PlaybackArchiveEndTime.Value = localPbExpanderContent.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(endTime);

                DrawExportAdorner();
                bInTimeSelectState = true;

                return;
            }
            bInTimeSelectState = false;
        }

        /// <summary>
        /// Replaces the export adorner with one drawn from the archive start and end times. Both
        /// must be set, because their .Value is read directly.
        /// </summary>
        public void DrawExportAdorner()
        {
            ClearExportAdorner();
            exportAdornerLayer = AdornerLayer.GetAdornerLayer(PlaybackBarStackPanel);
            if (exportAdornerLayer != null)
            {
                ExportAdorner exportAdorner = new ExportAdorner(PlaybackBarStackPanel, localPbExpanderContent.PlaybackArchiveStartTime.Value.Value, localPbExpanderContent.PlaybackArchiveEndTime.Value.Value, zoomRatio);
                exportAdornerLayer.Add(exportAdorner);
            }
        }

        /// <summary>
        /// Removes every adorner that the time-select layer holds for the main playback grid.
        /// </summary>
        private void ClearTimeSelectAdorner()
        {
            if (timeSelectAdornerLayer != null)
            {
                System.Windows.Documents.Adorner[] adorners = timeSelectAdornerLayer.GetAdorners(tabItemPlayback.MainPlaybackGrid);
                if (adorners != null)
                {
                    for (int i = 0; i < adorners.Count(); i++)
                    {
                        var adorner = adorners[i];
                        timeSelectAdornerLayer.Remove(adorner);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every adorner that the export layer holds for the playback bar panel.
        /// </summary>
        public void ClearExportAdorner()
        {
            if (exportAdornerLayer != null)
            {
                System.Windows.Documents.Adorner[] adorners = exportAdornerLayer.GetAdorners(PlaybackBarStackPanel);
                if (adorners != null)
                {
                    for (int i = 0; i < adorners.Count(); i++)
                    {
                        var adorner = adorners[i];
                        exportAdornerLayer.Remove(adorner);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selected export range and leaves selection state, unless a conversion is
        /// running.
        /// </summary>
        private void ArchiveClearBtn_Click(object sender, RoutedEventArgs e)
        {
            if (bInTimeSelectState && FileConverter.Instance.IsConverting == false) { ClearExportAdorner(); bInTimeSelectState = false; }
        }
        #endregion
    }
}
