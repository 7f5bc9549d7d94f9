using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Linq;
using VMS.TabItems.VMSConfig;
using VMS.ChromeTab;
using VMS.CustomizeUtility;
using VMS.TabItems.LiveView;
using VMS.CustomizeUtility.DisplayGrid;
using CMSSDK;
using VMS.Buttons;

namespace VMS.TabItems.Playback
{
    public partial class RemotePbStackPanel : UserControl
    {
        /// <summary>
        /// Owning playback tab, set by SetPbInstance; until then it is null, and the handlers that
        /// check it return at once.
        /// </summary>
        private TabItemPlayback tabItemPlayback;
        /// <summary>
        /// Side panel supplying the calendar, site combo, archive start and end pickers, search
        /// filters and function switch; taken from the tab in SetPbInstance and used by many
        /// methods without a null check.
        /// </summary>
        private RemotePbExpanderContent remotePbExpanderContent;
        /// <summary>
        /// The native entry points below use the stdcall convention with ANSI strings, and each
        /// takes the site uid first.
        /// </summary>
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void cancelDownlodIPCFiles(int uid);
        /// <summary>
        /// chSet points to an ANSI string of "chN=value&amp;" pairs built by SetPbDecoder; bIsLive
        /// false marks the setting as one for playback.
        /// </summary>
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void SetDecoderStreamType(int uid, IntPtr chSet, Boolean bIsLive);
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void SetDecoderOnOffByChannel(int uid, int ch, int state, Boolean bIsLive);
        /// <summary>
        /// StartArchive and StartEventArchive below take a pointer to a marshalled parameter
        /// structure plus a callback; the callback reports progress and a RECORD_CALLBACK_RESULT
        /// code, which ArchiveResult interprets.
        /// </summary>
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern bool isPBEnd(int uid);
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void StartArchive(int uid, IntPtr param, ARCHIVE_CALLBACK callback);
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void StartEventArchive(int uid, IntPtr param, ARCHIVE_CALLBACK callback);
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void CancelArchive(int uid);
        /// <summary>
        /// SetRemotePBInfo polls this once a second for each channel, and SetSliderTime reads the
        /// result as seconds since 1970.
        /// </summary>
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern Int64 GetCurRTSPTime(int uid, int ch);
        /// <summary>
        /// Called on every pause in DoPbControl, so no channel's audio keeps playing while the
        /// session is paused.
        /// </summary>
        [DllImport("CMSSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void muteAllCHAudio(int uid);
        public bool IsStop { get { return bStop; } }
        /// <summary>
        /// True for day playback on the time bar, false for event playback; it picks the archive
        /// routine, the progress target (bar adorner or list row), the slider text and whether
        /// device time moves the slider.
        /// </summary>
        private Boolean bIsNormalPb = true;
        /// <summary>
        /// True while no remote session runs; only a successful start reply (OnStartPlayback_Normal
        /// or OnStartPlayback_Event) sets it false, and InitStopInfo sets it true again.
        /// </summary>
        private Boolean bStop = true;
        /// <summary>
        /// When set, a start reply reports failure to BookmarkWindow or closes it on success, and
        /// OnReturnLive hands control to BookmarkWindow.Replay_RemotePb; the start methods clear it
        /// before sending.
        /// </summary>
        public Boolean IsReplayFromBk{get;set;}

        /// <summary>
        /// Chosen stream type per zero-based channel index; ResetStreamInfoList rebuilds it, and
        /// its keys drive the channel loops in SetPbStream, SetPbDecoder and PausePbDecoder.
        /// </summary>
        Dictionary<int, ChannelStreamInfo> StreamInfoList = new Dictionary<int, ChannelStreamInfo>();
        /// <summary>
        /// Output format of the running archive; it decides whether ArchiveResult halves the
        /// progress and which converter CheckConvertFile starts.
        /// </summary>
        ARCHIVE_OUTPUTFORMAT eAechiveOuputFomat = ARCHIVE_OUTPUTFORMAT.AVI;
        /// <summary>
        /// Full path of the .drv file of a day archive, or empty when none is set;
        /// PbDataArchiveStart fills it only when empty, and every ending result resets it to empty.
        /// </summary>
        String archiveFileName = "";
        /// <summary>
        /// Kept as a field so that ArchiveStartBtn_Click can set the channel mask before
        /// PbDataArchiveStart fills in path and times.
        /// </summary>
        private stArchiveParam ArchiveParam = default(stArchiveParam);
        private stArchiveEventParam ArchiveEventParam = default(stArchiveEventParam);
        /// <summary>
        /// Serial numbers of the first event on the page that was left, set by ChangeEventPage; -1
        /// means no check for that direction.
        /// </summary>
        public int bPreEventSerial = -1;
        public int bNextEventSerial = -1;
        /// <summary>
        /// X position where the current drag step began; -1 when no drag is under way.
        /// </summary>
        private double canvasMouseDown_X = -1;

        /// <summary>
        /// Save dialog of the last camera download; the finalizer reads its FileName to remove an
        /// unfinished file.
        /// </summary>
        private Microsoft.Win32.SaveFileDialog dialog;
        /// <summary>
        /// Parent folder offered to the export dialog next time; sArchiveFolderPath below is the
        /// folder actually chosen and created, which receives the archive files.
        /// </summary>
        public string sArchivePath;
        public string sArchiveFolderPath;
        /// <summary>
        /// Last device time pushed to the slider by SetRemotePBInfo; 0 means none yet, so the next
        /// reading is taken whatever its value.
        /// </summary>
        private long lCurTime;
        /// <summary>
        /// Slider second last sent as a start target (GetSliderTargetTime) or last set from device
        /// time (SetSliderTime); PbSlider_PreviewMouseDown compares against it.
        /// </summary>
        private int preTargetTime;
        /// <summary>
        /// While true, SetSliderTime ignores device times so a time the user is searching for is
        /// not overwritten; start replies and StopPlaying clear it.
        /// </summary>
        public bool IsUserSearchTime;
        /// <summary>
        /// True from IPCamExportStart until SetDownloadStatus receives a value outside 0..100; it
        /// also blocks a second download from starting.
        /// </summary>
        private bool bIsIPCamArchiving;
        /// <summary>
        /// Requested playing direction; after a pause reply OnDoPbControl restarts playback in
        /// whichever direction is flagged, which is how a seek resumes.
        /// </summary>
        public bool bBackPlay;
        public bool bForwardPlay;

        /// <summary>
        /// The slider spans one day: 24 × 60 × 60 = 86400 seconds, and slider values are seconds
        /// after midnight of the calendar date.
        /// </summary>
        private int PB_SLIDER_SECONDS = 24 * 60 * 60;

        /// <summary>
        /// Read from the expander on every use, so it always follows the site currently selected
        /// there.
        /// </summary>
        int SiteUid
        {
            get
            {
                return remotePbExpanderContent.GetSiteUid();
            }
        }
        /// <summary>
        /// List index of the event last started; PreviousBtn_Click selects it again to replay that
        /// event.
        /// </summary>
        private int playingEventIndex = -1;
        public int PlayingEventIndex
        {
            get
            {
                return playingEventIndex;
            }
            set
            {
                playingEventIndex = value;
            }
        }
        /// <summary>
        /// The single panel the static native callbacks reach through Instance; the constructor
        /// writes it too, so the most recently constructed panel is the one addressed.
        /// </summary>
        private static RemotePbStackPanel instance = null;
        public static RemotePbStackPanel Instance
        {
            get { return instance ?? (instance = new RemotePbStackPanel()); }
        }
        public int CurPbMaxChNum { get; set; }
        /// <summary>
        /// Builds the control and registers it as the shared instance; the button images start in
        /// the paused state.
        /// </summary>
        public RemotePbStackPanel()
        {
            InitializeComponent();
            PauseButton.Content = FindResource("_PausePress");
            PlayButton.Content = FindResource("_Play");
            RewindButton.Content = FindResource("_Rewind");

            instance = this;
            PbTimeText.IsEnabled = false;
            // The third argument true lets these handlers see drag deltas that the column gripper
            // has already marked handled, so the minimum column widths are applied.
            EventListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ListView_DragDelta), true);
            IPCamExportListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(IPCamExportListView_DragDelta), true);
        }
        //for archiving
        ~RemotePbStackPanel()
        {
            // If the object is collected while a camera download is still running, the partly
            // written target file is removed.
            if(bIsIPCamArchiving)
            {
                File.Delete(dialog.FileName);
            }
        }
    
        private void RemotePbStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grab cursor comes from the pack resource, as in the drag handlers.
                byte[] data1;
                // The cursor resource is copied once into a byte array so each of the three Cursor
                // objects below gets its own fresh MemoryStream over the same bytes.
                using (MemoryStream ms = new MemoryStream())
                {
                    Application.GetResourceStream(new Uri(@"/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream.CopyTo(ms);
                    data1 = ms.ToArray();
                }

                PlaybackBarStackPanel.Cursor = new Cursor(new MemoryStream(data1));
                PbSliderCanvasScroll.Cursor = new Cursor(new MemoryStream(data1));
                TimeSelectBtn.Cursor = new Cursor(new MemoryStream(data1));

                // The thumb is disabled and click-to-point is off: time moves by dragging the bar
                // or canvas, which runs through SliderPreByCanvas and SliderNextByCanvas.
                PbSlider.IsEnabled = false;
                PbSlider.IsMoveToPointEnabled = false;
            }
            catch
            {
            }

            // These hand cursors are set even when loading the grab cursor above failed, since
            // that failure is swallowed by the empty catch.
            ArchiveClearBtn.Cursor = Cursors.Hand;
            ArchiveStartBtn.Cursor = Cursors.Hand;
            ArchiveStopBtn.Cursor = Cursors.Hand;
            helpBtn.Cursor = Cursors.Hand;
        }

        private void RemotePbStackPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the view cancels a running camera download; its end is then reported to
            // SetDownloadStatus.
            if (bIsIPCamArchiving)
            {
                IPCamStopBtn_Click(null, null);
            }
        }
        /// <summary>
        /// Stops the remote session. If it is playing, PB_PAUSE is sent and bDoStopping stays true
        /// until OnDoPbControl receives the reply. bOnlyClearDC true only blanks the tiles and
        /// leaves streams and decoders set, while false also turns every valid channel's decoder
        /// off and drops audio; bStopAudio clears the tile selection. It always ends in
        /// InitStopInfo, so the panel counts as stopped before the pause reply arrives.
        /// </summary>
        public void StopPlaying(Boolean bOnlyClearDC = false, Boolean bStopAudio = false, bool bChange = false)
        {
            if (tabItemPlayback == null)
            {
                return;
            }

            // bChangeSite is taken from the caller only while the tab is shown; when it is true,
            // the commands that follow go to the previous site's uid.
            if (tabItemPlayback.IsTabSelected())
            {
                bChangeSite = bChange;
            }
            

            // During a seek (bSetTargetTime) the button images and direction flags are left alone,
            // so the pause reply can restart playback in the same direction.
            if (!bSetTargetTime)
            {
                PauseButton.Content = FindResource("_PausePress");
                PlayButton.Content = FindResource("_Play");
                RewindButton.Content = FindResource("_Rewind");
            }

            if (!tabItemPlayback.bPaused && !bStop)
            {
                if (!bSetTargetTime)
                {
                    bBackPlay = false;
                    bForwardPlay = false;
                }
                // Raised before the pause is sent; PreviousBtn_Click, NextBtn_Click, the slider
                // press and Play_Event all wait for OnDoPbControl to clear it.
                bDoStopping = true;
                DoPbControl(PB_CONTROL.PB_PAUSE);
                
                
                // Back to normal speed (step 0); if the value actually changes,
                // SpeedSlider_ValueChanged sends that speed to the device.
                SpeedSlider.Value = 0;
                tabItemPlayback.bPaused = true;                
            }
            if (bStopAudio)
            {
                DisplayGrid grid = tabItemPlayback.PlaybackDisplayGrid;
                grid.SetDisplayContentSelection(null);

                tabItemPlayback.RemoteCamInfo.Visibility = Visibility.Collapsed;
            }
            // Streams and tiles are touched only while a session runs; a second call after
            // stopping only repeats InitStopInfo.
            if (!bStop)
            {
                DisplayGrid grid = tabItemPlayback.PlaybackDisplayGrid;
                if (!bOnlyClearDC)
                {
                    remotePbExpanderContent.EnableAudioStream(false, bChangeSite);
                }
                foreach (DisplayContent dc in grid.splitToolbar.GetDisplayContentList())
                {
                    if (dc.IsChInfoValid)
                    {
                        if (!bOnlyClearDC)
                        {
                            // STREAM_NONE switches this channel's decoder off. The list is then
                            // rebuilt with every channel back on the sub stream, and this runs
                            // once per valid tile within the loop.
                            SetPbStreamAndDecoder(dc.GetChannlIdx(), STREAM_TYPE.STREAM_NONE);
                            ResetStreamInfoList();
                            dc.IsPlayAudio = false;
                            dc.Reset();
                            
                        }
                        else
                        {
                            // Only the tile's UI is blanked; stream and decoder settings stay in
                            // place for the restart that follows a seek.
                            dc.SetInfoEmpty();
                            dc.SetDisconnectedUI();
                        }
                    }
                }
                if (!bOnlyClearDC)
                {
                    grid.PlayAudioDisplayContent = null;
                }
                tabItemPlayback.PrintOperatorLog(OperatorLog.STOP_PB_REMOTE, PbMode.RemotePbMode, GetCurrentPbType());
            }
            
            // Runs even when no pause was sent, so repeated calls always leave the panel stopped,
            // paused and at normal speed.
            InitStopInfo();
            IsUserSearchTime = false;
            return;
        }
        /// <summary>
        /// Sends the site back to live view. bStartingLive blocks a second request until
        /// OnReturnLive clears it, and startLiveUid remembers the target so the reply can find that
        /// site when bChangeSite sent it to the previous site.
        /// </summary>
        public void DoReturnLive(bool bChangeSite = false)
        {
            if (!bStartingLive)
            {
                bStartingLive = true;
                int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
                startLiveUid = uid;
                // The command needs no parameters, so the pointer stays IntPtr.Zero, for which
                // FreeHGlobal does nothing.
                int param_len = 0;
                IntPtr param_arr = IntPtr.Zero;
                try
                {
                    RemotePbExpanderContent.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_RETURN_LIVE,
                    param_arr, param_len, uid, cmdCallback, false);
                }
                catch (Exception)
                {
                    Console.WriteLine(" RemotePbExpanderContent.SendCommand Exception");
                }
                finally
                {
                    Marshal.FreeHGlobal(param_arr);
                }
            }
        }

#region PLAYBACK_TIME
        /// <summary>
        /// First digit of a two-digit keyboard entry, or null when no digit is pending.
        /// </summary>
        private string inputTimeByKey = null;
        /// <summary>
        /// As on the local panel: keyboard entry works in normal playback with the hour, minute or
        /// second field toggled. Digits are taken in pairs; Up, Down and Return act at once and drop
        /// a half-typed digit.
        /// </summary>
        private void PbTimeText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
                || (bIsNormalPb == false)) { return; }

            if (e.Key == Key.Up) { e.Handled = true; ShowPbTimeUpBtn_Click(sender, e); inputTimeByKey = null; }
            if (e.Key == Key.Down) { e.Handled = true; ShowPbTimeDownBtn_Click(sender, e); inputTimeByKey = null; }
            if (e.Key == Key.Return) { e.Handled = true; PbTimeText_LostFocus(sender, e); inputTimeByKey = null; }
            // D0..D9 and NumPad0..NumPad9 are contiguous ranges of the Key enumeration, which
            // GetValueFromKey relies on to get the digit.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                // The first digit is shown alone and kept; the second is appended and the pair is
                // applied.
                if (inputTimeByKey == null)
                {
                    inputTimeByKey = GetValueFromKey(e.Key);
                    ShowPbTimeByKeyInput(inputTimeByKey);
                }
                else
                {
                    // Example: with the hour field toggled, pressing 7 then 9 shows "7" and then
                    // "79", which ShowPbTimeByKeyInput clamps to 23.
                    ShowPbTimeByKeyInput(inputTimeByKey + GetValueFromKey(e.Key));
                    inputTimeByKey = null;
                }
            }
        }
        /// <summary>
        /// Commits a single pending digit padded to two places, then sets PbTime (and so the
        /// slider) to h×3600 + m×60 + s.
        /// </summary>
        private void PbTimeText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Nothing to commit when no single digit is pending; a completed pair was already
            // applied by ShowPbTimeByKeyInput.
            if (tabItemPlayback == null || inputTimeByKey == null) { return; }

            // A lone digit such as "7" is stored as "07" so the field keeps two places.
            string text = inputTimeByKey.Length == 1 ? "0" + inputTimeByKey : inputTimeByKey;
            if (HrBtn.IsChecked == true) { HrTxt.Text = text; }
            if (MinBtn.IsChecked == true) { MinTxt.Text = text; }
            if (SecBtn.IsChecked == true) { SecTxt.Text = text; }
            inputTimeByKey = null;

            // Example: fields 01, 30, 15 give 1 × 3600 + 30 × 60 + 15 = 5415 seconds.
            tabItemPlayback.selectPbTime_remote.PbTime = int.Parse(HrTxt.Text) * 3600 + int.Parse(MinTxt.Text) * 60 + int.Parse(SecTxt.Text);
        }
        /// <summary>
        /// Steps the toggled field up by one; with no field toggled the hour field is toggled first
        /// and stepped.
        /// </summary>
        private void ShowPbTimeUpBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null || bIsNormalPb == false) { return; }
            if (HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
            {
                HrBtn.IsChecked = true;
            }

            int time = 0;
            int iHr = int.Parse(HrTxt.Text);
            int iMin = int.Parse(MinTxt.Text);
            int iSec = int.Parse(SecTxt.Text);
            if (HrBtn.IsChecked == true)
            {
                // Fields stop at their bounds without carrying over, as on the local panel.
                if (iHr == 23) { return; }
                iHr += 1;
                // time is the change in seconds, used only for centre alignment below.
                time = 60 * 60;
                HrTxt.Text = iHr.ToString("00");
            }
            else if (MinBtn.IsChecked == true)
            {
                if (iMin == 59) { return; }
                iMin += 1;
                time = 60;
                MinTxt.Text = iMin.ToString("00");
            }
            else if (SecBtn.IsChecked == true)
            {
                if (iSec == 59) { return; }
                iSec += 1;
                time = 1;
                SecTxt.Text = iSec.ToString("00");
            }
            else if (AmPmBtn.IsChecked == true)
            {
                AmPmTxt.Text = AmPmTxt.Text == "AM" ? "PM" : "AM";
            }
            // With centre alignment PbTime is shifted by the change and then written back from
            // PbSlider.Value, so it ends equal to the slider; otherwise the three fields give the
            // absolute second of the day.
            if (tabItemPlayback.alignmentType_remote == AlignmentType.Center)
            {
                tabItemPlayback.selectPbTime_remote.PbTime += time;
                tabItemPlayback.selectPbTime_remote.PbTime = PbSlider.Value;
            }
            else
            {
                // Example: hour up from 09:05:00 gives 10 × 3600 + 5 × 60 + 0 = 36300.
                tabItemPlayback.selectPbTime_remote.PbTime = (iHr * 60 * 60) + (iMin * 60) + iSec;
            }
        }
        /// <summary>
        /// Mirror of the up button: steps the toggled field down by one and stops at 0 instead of
        /// carrying into the next field.
        /// </summary>
        private void ShowPbTimeDownBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null || bIsNormalPb == false) { return; }
            if (HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
            {
                HrBtn.IsChecked = true;
            }

            int time = 0;
            int iHr = int.Parse(HrTxt.Text);
            int iMin = int.Parse(MinTxt.Text);
            int iSec = int.Parse(SecTxt.Text);
            if (HrBtn.IsChecked == true)
            {
                // At 0 nothing changes, so 00:00:00 is the lower bound of each field.
                if (iHr == 0) { return; }
                iHr -= 1;
                time = -60 * 60;
                HrTxt.Text = iHr.ToString("00");
            }
            else if (MinBtn.IsChecked == true)
            {
                if (iMin == 0) { return; }
                iMin -= 1;
                time = -60;
                MinTxt.Text = iMin.ToString("00");
            }
            else if (SecBtn.IsChecked == true)
            {
                if (iSec == 0) { return; }
                iSec -= 1;
                time = -1;
                SecTxt.Text = iSec.ToString("00");
            }
            else if (AmPmBtn.IsChecked == true)
            {
                AmPmTxt.Text = AmPmTxt.Text == "AM" ? "PM" : "AM";
            }
            if (tabItemPlayback.alignmentType_remote == AlignmentType.Center)
            {
                tabItemPlayback.selectPbTime_remote.PbTime += time;
                tabItemPlayback.selectPbTime_remote.PbTime = PbSlider.Value;
            }
            else
            {
                // Example: minute down from 10:05:00 gives 10 × 3600 + 4 × 60 = 36240.
                tabItemPlayback.selectPbTime_remote.PbTime = (iHr * 60 * 60) + (iMin * 60) + iSec;
            }
        }

        /// <summary>
        /// Shared by the up and down buttons; each press replaces it with a new timer.
        /// </summary>
        private DispatcherTimer pbTimeChangerTimer = null;
        /// <summary>
        /// Holding a time button repeats it every 200 ms; mouse-up stops the timer.
        /// </summary>
        private void ShowPbTimeUpBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A fresh timer is built on every press; mouse-up stops whichever timer the field
            // holds at that moment.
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
            ShowPbTimeUpBtn_Click(sender, null);
            // A timer tick is not input, so command states are asked to be re-queried explicitly
            // after the change.
            CommandManager.InvalidateRequerySuggested();
        }

        private void ShowPbTimeDownBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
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

        /// <summary>
        /// Shows the typed digits in the toggled field. Once two digits are in, the fields are
        /// clamped (23 h, 59 min, 59 s) and PbTime follows.
        /// </summary>
        private void ShowPbTimeByKeyInput(string input)
        {
            if (tabItemPlayback == null) { return; }

            if (HrBtn.IsChecked == true) { HrTxt.Text = input; }
            if (MinBtn.IsChecked == true) { MinTxt.Text = input; }
            if (SecBtn.IsChecked == true) { SecTxt.Text = input; }
            // All three fields are parsed even though only one changed, so a single typed digit
            // such as "7" is read as 7 in the sum.
            int _Hr = int.Parse(HrTxt.Text);
            int _Min = int.Parse(MinTxt.Text);
            int _Sec = int.Parse(SecTxt.Text);

            // One digit only updates the display; the time moves once the second digit completes
            // the pair.
            if (input.Length == 2)
            {
                // Values at or above the bound are replaced by it, e.g. "75" minutes becomes "59".
                if (_Hr >= 23) { _Hr = 23; HrTxt.Text = "23"; }
                if (_Min >= 59) { _Min = 59; MinTxt.Text = "59"; }
                if (_Sec >= 59) { _Sec = 59; SecTxt.Text = "59"; }
                if (tabItemPlayback.alignmentType_remote == AlignmentType.Center)
                {
                    // Adding the difference leaves PbTime at the typed time: PbTime 3600 with
                    // 02:00:00 typed gives 3600 + (7200 - 3600) = 7200; it is then read back from
                    // the slider.
                    tabItemPlayback.selectPbTime_remote.PbTime += (_Hr * 60 * 60) + (_Min * 60) + _Sec - tabItemPlayback.selectPbTime_remote.PbTime;
                    tabItemPlayback.selectPbTime_remote.PbTime = PbSlider.Value;
                }
                else
                {
                    tabItemPlayback.selectPbTime_remote.PbTime = (_Hr * 60 * 60) + (_Min * 60) + _Sec;
                }
            }
        }

        /// <summary>
        /// Returns the digit as text; Key.NumPad7 gives NumPad7 - NumPad0 = 7, so "7", and any key
        /// outside both ranges gives "0".
        /// </summary>
        private string GetValueFromKey(Key key)
        {
            int value = 0;
            if ((key >= Key.NumPad0) && (key <= Key.NumPad9)) { value = key - Key.NumPad0; }
            if ((key >= Key.D0) && (key <= Key.D9)) { value = key - Key.D0; }
            return value.ToString();
        }

        /// <summary>
        /// Keeps the time texts in step with the slider. In event mode the full date and time is
        /// shown; in day mode a value past the current clock time sends the calendar to today, puts
        /// the slider on the current second and stops playback. That slider write raises this
        /// handler again, which then finds the time not in the future and redraws the ticks.
        /// </summary>
        private void PbSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tabItemPlayback == null)
            {
                return;
            }
            tabItemPlayback.ShowPbBarTime(tabItemPlayback.GetSliderTime((int)(PbSlider.Value)));
            if (!bIsNormalPb)
            {
                // Example: slider 3661 shows the selected date at 01:01:01.
                EventTimeText.Text =
                    remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds((int)(PbSlider.Value)).
                    ToString("yyyy/MM/dd HH:mm:ss");
            }
            else
            {
                DateTime calSelect = remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(PbSlider.Value);
                DateTime now = DigitalClock.Instance.CurTime;
                // DigitalClock's current time is the limit, so playback cannot be positioned after
                // now.
                if (calSelect.CompareTo(now) > 0)
                {
                    remotePbExpanderContent.RemotePbCalendar.SelectedDate = now.Date;
                    PbSlider.Value = now.TimeOfDay.TotalSeconds;
                    StopPlaying();
                    return;
                }
                else
                    PbSlider_ByCanvas();
            }
            // The export range is drawn against the bar, so it is redrawn whenever the bar's time
            // moves.
            if (bInTimeSelectState)
            {
                DrawExportAdorner();
            }
        }

        /// <summary>
        /// Redraws the tick labels for the tab's drawing range, alignment and current zoom;
        /// ClearAdorners removes the previous labels first.
        /// </summary>
        private void PbSlider_ByCanvas()
        {
            tabItemPlayback.ClearAdorners(PbSlider);
            tabItemPlayback.DrawTickTimeText_remote(tabItemPlayback.drawingRange, tabItemPlayback.alignmentType_remote, zoomRatio);
        }

        public void PbSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            bDragging = true;//PbSlider will raise PbSlider_ValueChanged at the end of drag. (Onetime)
        }
        public void PbSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            bDragging = false;
        }

        /// <summary>
        /// While playing, a press passes only when the slider still sits on preTargetTime; if it
        /// has moved without a new start or device update, the press is consumed.
        /// </summary>
        private void PbSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (bStop || bDoStopping)
            {
                return;
            }
            int currentTime = (int)PbSlider.Value;
            if (preTargetTime != currentTime)
            {
                e.Handled = true;
                
            }
        }
        private void PbSliderBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Consuming the wheel here stops it from bubbling to parent scroll areas; zoom by
            // wheel is handled on the canvas.
            e.Handled = true;
        }
        #endregion
    

        /// <summary>
        /// Archive range copied and adjusted when the bar crosses into another day in archive mode;
        /// SliderPreByCanvas and SliderNextByCanvas set them.
        /// </summary>
        public DateTime ArchiveStartTime_Fix { get; set; }
        public DateTime ArchiveEndTime_Fix { get; set; }
           
        /// <summary>
        /// The button whose Uid is "PreBtn" steps back by one page for the zoom; any other sender
        /// keeps -1, which SliderPreByCanvas reads as a drag to be measured from the mouse.
        /// </summary>
        private void SliderPreBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
            {
                return;
            }
            
            double offset_X = -1;
            if (null != sender && (sender as FrameworkElement).Uid.Equals("PreBtn"))
            {
                offset_X = -1 * GetSliderBtnShiftScale();
            }
            SliderPreByCanvas(offset_X);
        }

        /// <summary>
        /// Mirror of SliderPreBtn_Click: Uid "NextBtn" steps forward by a page, other senders
        /// request a measured drag.
        /// </summary>
        private void SliderNextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
            {
                return;
            }          
            double offset_X = -1;
            if (null != sender && (sender as FrameworkElement).Uid.Equals("NextBtn"))
            {
                offset_X = GetSliderBtnShiftScale();
            }
            SliderNextByCanvas(offset_X);
        }
        /// <summary>
        /// Moves the slider back in time by a drag distance or a page, changing the calendar to the
        /// previous day when the result falls before midnight. Nothing moves while the expander
        /// shows its loading animation.
        /// </summary>
        public void SliderPreByCanvas(double offset_X)
        {
            if (remotePbExpanderContent.IsShowingLoadAni)
            {
                return;
            }
            double shift = 0;
            if (offset_X == -1)//drag
            {
                // Pixels become seconds: offset / (width - 10) × 86400 / zoom. Example: width
                // 1010, zoom 4, mouse moved 100 px right gives -100 / 1000 × 86400 / 4 = -2160 s.
                offset_X = canvasMouseDown_X - Mouse.GetPosition(PbSliderCanvas).X;
                shift = offset_X / (PbSlider.Width - 10) * PB_SLIDER_SECONDS / zoomRatio;
            }
            else//click
            {
                shift = offset_X;
            }

            // A zero step leaves the slider and date unchanged.
            if (shift == 0)
            {
                return;
            }

            // Example: slider 600 with shift -3600 gives -3000, so the previous day is selected
            // and the slider becomes -3000 + 86400 = 83400.
            if ((PbSlider.Value + shift) < 0)//PrevDay
            {
                // Tells the tab that this date change comes from the bar rather than from the
                // calendar.
                tabItemPlayback.bChangeDayByCanvas = true;
                //fix ArchiveTime
                if(remotePbExpanderContent.PbFunctionToggleSwitch.IsChecked.HasValue && 
                    !remotePbExpanderContent.PbFunctionToggleSwitch.IsChecked.Value)
                {
                    ArchiveStartTime_Fix = remotePbExpanderContent.PlaybackArchiveStartTime.Value.Value;
                    ArchiveEndTime_Fix = remotePbExpanderContent.PlaybackArchiveEndTime.Value.Value;

                    int startTime = (int)ArchiveEndTime_Fix.TimeOfDay.TotalSeconds;
                    if (startTime > PB_SLIDER_SECONDS / 2)
                    {
                        ArchiveEndTime_Fix = ArchiveEndTime_Fix.AddSeconds(PB_SLIDER_SECONDS / 2 - startTime);
                    }
                }
                
                // When the previous day lies in another month than the one displayed, only
                // DisplayDate moves and IsChangeToLastMonth is raised; SelectedDate is not written
                // on that path.
                if ((remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.AddDays(-1)).Month
                    != remotePbExpanderContent.RemotePbCalendar.DisplayDate.Month)
                {
                    IsChangeToLastMonth = true;
                    remotePbExpanderContent.RemotePbCalendar.DisplayDate = remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.AddDays(-1);
                }
                else
                {
                    remotePbExpanderContent.RemotePbCalendar.SelectedDate = remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.AddDays(-1);
                }
                PbSlider.Value = PbSlider.Value + shift + PB_SLIDER_SECONDS;
                
                if (bInTimeSelectState)
                {
                    //fix for canvas drag action
                    DrawExportAdorner();
                }
                return;
            }
            PbSlider.Value = PbSlider.Value + shift;
        }
        /// <summary>
        /// Moves the slider forward by a drag distance or a page, changing the calendar to the next
        /// day when the result reaches midnight. Nothing moves while the loading animation shows.
        /// </summary>
        public void SliderNextByCanvas(double offset_X)
        {
            if (remotePbExpanderContent.IsShowingLoadAni)
            {
                return;
            }
            double shift = 0;
            if (offset_X == -1)//drag
            {
                // Here the mouse moved left, so canvasMouseDown_X minus the current X is positive
                // and the shift moves forward in time.
                offset_X = canvasMouseDown_X - Mouse.GetPosition(PbSliderCanvas).X;
                shift = offset_X / (PbSlider.Width - 10) * PB_SLIDER_SECONDS / zoomRatio;//unit is s
            }
            else//click
            {
                shift = offset_X;
            }

            if (shift == 0)
            {
                return;
            }

            // At the slider's maximum a step below one second is raised to 1 s so the bar can
            // still move past the end of the day.
            if (PbSlider.Value == PbSlider.Maximum && shift < 1)
            {
                shift = 1;
            }

            // Example: slider 86000 with shift 1000 gives 87000, which is at least 86400, so the
            // next day is selected with the slider at 600.
            if ((PbSlider.Value + shift) >= PB_SLIDER_SECONDS)//NextDay
            {
                PbSlider.Value = PbSlider.Value + shift - PB_SLIDER_SECONDS;
                tabItemPlayback.bChangeDayByCanvas = true;
                // In archive mode a start earlier than noon is pushed forward to noon: a start at
                // 06:00 (21600 s) moves by 43200 - 21600 = 21600 s.
                if(remotePbExpanderContent.PbFunctionToggleSwitch.IsChecked.HasValue &&
                    !remotePbExpanderContent.PbFunctionToggleSwitch.IsChecked.Value)
                {
                    ArchiveStartTime_Fix = remotePbExpanderContent.PlaybackArchiveStartTime.Value.Value;
                    ArchiveEndTime_Fix = remotePbExpanderContent.PlaybackArchiveEndTime.Value.Value;

                    int endTime = (int)ArchiveStartTime_Fix.TimeOfDay.TotalSeconds;
                    if (endTime < PB_SLIDER_SECONDS / 2)
                    {
                        ArchiveStartTime_Fix = ArchiveStartTime_Fix.AddSeconds(PB_SLIDER_SECONDS / 2 - endTime);
                    }
                }
                
                

                // As for the previous day: a day in another month moves only DisplayDate and
                // raises IsChangeToNextMonth.
                if ((remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.AddDays(1)).Month
                    != remotePbExpanderContent.RemotePbCalendar.DisplayDate.Month)
                {
                    IsChangeToNextMonth = true;
                    remotePbExpanderContent.RemotePbCalendar.DisplayDate = remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.AddDays(1);
                }
                else
                {
                    remotePbExpanderContent.RemotePbCalendar.SelectedDate = remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.AddDays(1);
                }

                //fix for canvas drag action
                if (bInTimeSelectState)
                {
                    DrawExportAdorner();
                }
                return;
            }
            PbSlider.Value = PbSlider.Value + shift;
        }
      
        /// <summary>
        /// Repeat timer of the page buttons; sliderPageChangeTime holds when the button went down.
        /// </summary>
        private DispatcherTimer pbPageChangerTimer = null;
        private DateTime sliderPageChangeTime;
        /// <summary>
        /// Holding a page button repeats the page step every 70 ms once it has been held for 500
        /// ms, so a short click steps only once (by its Click).
        /// </summary>
        private void SliderPreBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Press time from the application clock; ticks within 500 ms of it do nothing.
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
            // Page step backwards, the same step a Click on the button makes.
            SliderPreByCanvas(-1 * GetSliderBtnShiftScale());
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
            SliderNextByCanvas(GetSliderBtnShiftScale());
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Page size in seconds for the current zoom: ratio 1 gives 14400 (four hours), 16 gives
        /// 900 and 128 gives 300. The zoom slider's 0..7 give the listed ratios 1..128; any other
        /// ratio returns -1.
        /// </summary>
        private double GetSliderBtnShiftScale()
        {
            double shift = -1;
            switch (zoomRatio)
            {
                case 1:
                    shift = 14400;
                    break;
                case 2:
                    shift = 7200;
                    break;
                case 4:
                    shift = 3600;
                    break;
                case 8:
                    shift = 1800;
                    break;
                case 16:
                    shift = 900;
                    break;
                case 32:
                    shift = 600;
                    break;
                case 64:
                    shift = 600;
                    break;
                case 128:
                    shift = 300;
                    break;
                default:
                    break;
            }
            return shift;
        }

        /// <summary>
        /// Sum of the column proportions below plus 20, so the columns use about 96% of the width.
        /// </summary>
        private double EVENT_LIST_VIEW_WIDTH = 500;
        private void EventListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width available to the columns: the list width without the vertical scroll bar.
            GridView gridView = EventListView.View as GridView;
            double width = EventListView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            // Channel, Type, Date, Percent keep these proportions of the width.
            double[] tempProp = { 135, 80, 190, 75 };
            for (int i = 0; i < tempProp.Count(); i++)
            {
                // Example: 800 px available gives Channel 800 × 135 / 500 = 216 px and Date 800 ×
                // 190 / 500 = 304 px; columns past the fourth keep their width.
                gridView.Columns[i].Width = (width * tempProp[i]) / EVENT_LIST_VIEW_WIDTH;
            }
        }

        private GridViewColumnHeader eventSortCol = null;
        private SortAdorner eventSortAdorner = null;
        /// <summary>
        /// Sorts the event list by the clicked header's Tag, which names the property to sort by;
        /// only one sort and one arrow adorner exist at a time.
        /// </summary>
        private void EventSortClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader curHeader = sender as GridViewColumnHeader;
            string sortBy = curHeader.Tag as string;
            // The arrow and the sort of the previously clicked column are removed before the new
            // ones are added.
            if (eventSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(eventSortCol).Remove(eventSortAdorner);
                EventListView.Items.SortDescriptions.Clear();
            }

            System.ComponentModel.ListSortDirection newDir = System.ComponentModel.ListSortDirection.Ascending;
            // A second click on the ascending column sorts it descending; anything else starts
            // ascending.
            if (eventSortCol == curHeader && eventSortAdorner.Direction == newDir)
                newDir = System.ComponentModel.ListSortDirection.Descending;

            eventSortCol = curHeader;
            eventSortAdorner = new SortAdorner(eventSortCol, newDir);
            AdornerLayer.GetAdornerLayer(eventSortCol).Add(eventSortAdorner);
            EventListView.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(sortBy, newDir));
        }

        private bool bCancelEventSelect = false;
        private void EventListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In playback mode (function switch on) any row may be chosen.
            if (remotePbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
            {
                return;
            }

            // Writing SelectedItem below raises this handler again. bCancelEventSelect makes that
            // nested call fall through to the reset without reverting a second time.
            if (bCancelEventSelect == false)
            {
                bCancelEventSelect = true;

                // While an event archive or its conversion runs, its progress goes into the
                // selected row (SetExportProgress), so the selection is put back on the row that
                // was just left.
                SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
                if (e.RemovedItems.Count > 0 && ((site != null && site.IsArchiving) || FileConverter.Instance.IsConverting))
                {
                    EventListView.SelectedItem = e.RemovedItems[0];
                }
            }

            // Runs after both the nested and the outer call, so the flag is false again once the
            // revert is finished.
            bCancelEventSelect = false;
        }
        /// <summary>
        /// Shows the previous page of events. While a conversion runs, the press instead offers to
        /// stop it, and stopping uses up the press without changing page.
        /// </summary>
        public void EventPreviousPagetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            if (FileConverter.Instance.IsConverting)
            {
                if (System.Windows.MessageBox.Show((string)this.FindResource("StopConvertQuestionStr"), (string)this.FindResource("MainAppNameStr"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }

                FileConverter.Instance.StopExport();
                return;
            }

            // Page 0 is the first page, so there is nothing before it.
            if (remotePbExpanderContent.PageIndex - 1 < 0) { return; }
            ChangeEventPage(GET_EVENT_PAGE.EVENT_PREV_PAGE);
        }
        /// <summary>
        /// Shows the next page of events, with the same conversion guard as the previous-page
        /// button.
        /// </summary>
        public void EventNextPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            if (FileConverter.Instance.IsConverting)
            {
                if (System.Windows.MessageBox.Show((string)this.FindResource("StopConvertQuestionStr"), (string)this.FindResource("MainAppNameStr"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }

                FileConverter.Instance.StopExport();
                return;
            }

            // A page shorter than a full one is the last.
            if (tabItemPlayback.listEventItem_remote == null || tabItemPlayback.listEventItem_remote.Count < tabItemPlayback.eventNumPerPage_remote) { return; }
            ChangeEventPage(GET_EVENT_PAGE.EVENT_NEXT_PAGE);
        }

        /// <summary>
        /// The device keeps the page position, so only the direction is sent, with the same filter
        /// as StartGetEventList. PageIndex moves at once, and the serial of the current page's first
        /// event is remembered: if the reply starts with that serial, the device stayed on the page,
        /// and OnGetEventList moves PageIndex back.
        /// </summary>
        private void ChangeEventPage(GET_EVENT_PAGE pageType)
        {
            RemotePbExpanderContent c = remotePbExpanderContent;
            // Only the marker of this request is set, so one left from an earlier request cannot
            // match this reply.
            int firstSerial = tabItemPlayback.listEventItem_remote.Count > 0 ? tabItemPlayback.listEventItem_remote[0].SerialNo : -1;
            bool bPrev = pageType == GET_EVENT_PAGE.EVENT_PREV_PAGE;
            c.PageIndex += bPrev ? -1 : 1;
            bPreEventSerial = bPrev ? firstSerial : -1;
            bNextEventSerial = bPrev ? -1 : firstSerial;

            bool bTime = c.SearchByTimeCheckBox.IsChecked == true;
            bool bType = c.SearchByTypeCheckBox.IsChecked == true;
            bool bCH = c.SearchByChannelCheckBox.IsChecked == true;
            // Filter times are sent as Unix timestamps, and -1 marks an unused bound.
            long filterStart = bTime ? tabItemPlayback.ConvertToUnixTimestamp(c.EventSearchByStartDatePicker.Value.Value) : -1;
            long filterEnd = bTime ? tabItemPlayback.ConvertToUnixTimestamp(c.EventSearchByEndDatePicker.Value.Value) : -1;
            // Equal bounds are widened by one second so the range is not empty: 10:00:00 to
            // 10:00:00 becomes 10:00:00 to 10:00:01.
            if (bTime && filterStart == filterEnd)
            {
                filterEnd++;
            }
            // The filter applies when any of the three boxes is checked; an unchecked type sends
            // EVENT_TYPE_NONE and an unchecked channel sends -1.
            c.GetEventList(pageType, bTime || bType || bCH, filterStart, filterEnd,
                bType ? (EVENT_TYPE)c.EventSearchByTypeCombo.SelectedIndex : EVENT_TYPE.EVENT_TYPE_NONE,
                bCH ? c.EventSearchByChannelCombo.SelectedIndex : -1);
        }

        private void ListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The thumb is a column header's gripper, and its templated parent is that header;
            // drags of other thumbs give no header and are ignored.
            Thumb senderThumb = e.OriginalSource as Thumb;
            GridViewColumnHeader gh = senderThumb.TemplatedParent as GridViewColumnHeader;
            if (gh == null)
            {
                return;
            }
            // Columns are matched on the header text, so these strings must stay identical to the
            // XAML headers. Percent has no minimum width.
            int minWidth = 0;
            switch (gh.Content.ToString())
            {
                case "Channel":
                    minWidth = 110;
                    break;
                case "Type":
                    minWidth = 90;
                    break;
                case "Date":
                    minWidth = 130;
                    break;
            }

            // A narrower width is overwritten at once, so the column cannot shrink below its
            // minimum while dragging.
            if (gh.Column.Width < minWidth)
            {
                //Cancel the sizing of the GridViewColumn
                gh.Column.Width = minWidth;
            }
        }

        /// <summary>
        /// When true, control, stream and decoder commands go to the previous site's uid so the
        /// site being left gets its stop commands; InitPlayParam and a successful OnReturnLive
        /// clear it.
        /// </summary>
        private Boolean bChangeSite = false;
        /// <summary>
        /// True from sending PB_PAUSE until its reply, during which restarts, seeks and the
        /// previous and next buttons wait.
        /// </summary>
        public Boolean bDoStopping = false;

        /// <summary>
        /// True while a CMD_PB_START sent by StartRemotePlayback_Normal awaits its reply.
        /// </summary>
        private Boolean bStartNormal = false;
        /// <summary>
        /// Marks a seek: StopPlaying keeps the direction flags, SetSliderTime leaves slider and
        /// calendar alone, and a start reply clears it.
        /// </summary>
        public Boolean bSetTargetTime = false;
        /// <summary>
        /// True while a CMD_RETURN_LIVE awaits its reply; DoReturnLive sends nothing more until
        /// then.
        /// </summary>
        private Boolean bStartingLive = false;
        private int startLiveUid;
        /// <summary>
        /// True while the bar or canvas is dragged; SetSliderTime then leaves the slider and
        /// calendar to the user.
        /// </summary>
        public Boolean bDragging = false;
        /// <summary>
        /// Raised when a drag across midnight changes the displayed month instead of the selected
        /// date.
        /// </summary>
        public Boolean IsChangeToLastMonth = false;
        public Boolean IsChangeToNextMonth = false;
        public bool IsStartingLive
        {
            get { return bStartingLive; }
            set{bStartingLive = value;}
        }
      

        /// <summary>
        /// When set in event mode, a successful return to live restarts playback through
        /// ForwardPlayBtn_Click; InitStopInfo clears it.
        /// </summary>
        public Boolean bRestartPB = false;
        /// <summary>
        /// When set, a successful return to live starts the day archive half a second later;
        /// PbDataArchiveStart clears it.
        /// </summary>
        public Boolean bArchiveAfterStop = false;
        /// <summary>
        /// One-second timer that moves the slider with device time; created on a normal start reply
        /// and dropped on every pause.
        /// </summary>
        System.Windows.Threading.DispatcherTimer SetInfo_Timer = null;
        /// <summary>
        /// Overall archive progress 0..100, shown on the export adorner in day mode or in the
        /// selected event row.
        /// </summary>
        public int iPercentage = 0;
        /// <summary>
        /// True between a press and release on the bar or canvas; mouse moves only drag while it is
        /// set.
        /// </summary>
        private bool bCanvasMouseDown = false;
        /// <summary>
        /// While true, releasing the canvas does not mark a seek.
        /// </summary>
        public Boolean IsDragNail = false;

        /// <summary>
        /// Double click plays the event under the selection in playback mode; in archive mode it
        /// only selects.
        /// </summary>
        private void EventListView_ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only in playback mode (function switch on); in archive mode a double click selects.
            if (remotePbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
            {
                Play_Event();
            }
        }

        private void ZoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            // The zoom slider's own range keeps the value within bounds, so extra presses at the
            // ends do nothing.
            ZoomSlider.Value += 1;
        }

        private void ZoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value -= 1;
        }
        /// <summary>
        /// Zoom factor 2^ZoomSlider.Value; 0 until SetPbInstance copies the tab's value.
        /// </summary>
        int zoomRatio = 0;
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tabItemPlayback == null)
            {
                return;
            }
            // Old tick adorners are removed and EventHighlight is told the zoom changed before the
            // bar is redrawn.
            tabItemPlayback.ClearAdorners(PbSlider, true);
            EventHighlight.Instance.zoomChanged = true;
            ZoomSliderChangedByCanvas(sender, e);
        }
        private void ZoomSliderChangedByCanvas(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
                int sliderValue = (int)ZoomSlider.Value;                
                // Example: slider 3 gives ratio 8, so the bar's width covers 86400 / 8 = 10800 s,
                // as the drag conversion in SliderPreByCanvas assumes.
                zoomRatio = (int)(Math.Pow(2, sliderValue));
                tabItemPlayback.zoomRatio = zoomRatio;
                tabItemPlayback.DrawTickTimeText_remote(tabItemPlayback.drawingRange, tabItemPlayback.alignmentType_remote, zoomRatio);
                if (bInTimeSelectState)
                {
                    DrawExportAdorner();
                }
        }

        /// <summary>
        /// Repeat timer of the zoom buttons; a new one replaces it on every press.
        /// </summary>
        private DispatcherTimer zoomTimer;
        /// <summary>
        /// Holding a zoom button steps the zoom every 500 ms until mouse-up; the slider keeps it
        /// within 0..7.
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
            if (zoomTimer != null) { zoomTimer.Stop(); }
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
            if (zoomTimer != null) { zoomTimer.Stop(); }
        }
        private void ZoomInTimer_Tick(object sender, EventArgs e)
        {
            ZoomSlider.Value += 1;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Starts a bookmark for the current remote playback. A site must be selected, and in event
        /// mode the tab may require a selected event row.
        /// </summary>
        private void BookmarkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (remotePbExpanderContent.RemoteSiteCombo.SelectedItem == null)
                return;
            if (tabItemPlayback.IsMustSelectItemForBk && !bIsNormalPb && EventListView.SelectedItem == null)
                return;

            tabItemPlayback.StartRemotePbBookmark();
        }

        /// <summary>
        /// Goes back to the beginning: in event mode the playing event starts again, in day mode
        /// playback seeks to the day's first recorded second, the same way a drag on the bar does.
        /// </summary>
        private void PreviousBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while stopped or while a pause is still pending.
            if (bStop || bDoStopping) { return; }

            tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_BEGIN, PbMode.RemotePbMode, GetCurrentPbType());

            if (!bIsNormalPb)
            {
                // The event that was playing is selected again and started from its beginning
                // through Play_Event.
                EventListView.SelectedIndex = playingEventIndex;
                Play_Event();
            }
            else
            {
                // The pause reply restarts playback at the slider, since bSetTargetTime keeps the
                // direction flags.
                bSetTargetTime = true;
                PbSlider.Value = remotePbExpanderContent.drawStartDateTime.TimeOfDay.TotalSeconds;
                // bOnlyClearDC keeps streams and decoders set for the restart from the new slider
                // position.
                StopPlaying(true);
            }
        }
        /// <summary>
        /// Signed speed level from the last control reply; its sign decides which fast-play command
        /// the speed buttons resend.
        /// </summary>
        int iPlaySpeed = 1;
        /// <summary>
        /// Slows playback one step. The speed itself goes out through SpeedSlider_ValueChanged;
        /// while playing, the direction command matching iPlaySpeed's sign is sent again.
        /// </summary>
        private void BackwardBtn_Click(object sender, RoutedEventArgs e)
        {
            bBackPlay = false;
            bForwardPlay = false;
            if (bStop)
            {
                return;
            }
            // Already at the slowest step: nothing changes.
            if(SpeedSlider.Value == SpeedSlider.Minimum)
            {
                return;
            }
            SpeedSlider.Value = SpeedSlider.Value - 1;
            // A negative new value (0.5× or 0.25×) sends only the speed, with no direction
            // command.
            if(SpeedSlider.Value < 0)
            {
                return;
            }
            if (!tabItemPlayback.bPaused)
            {
                if(iPlaySpeed > 0)
                {
                    DoPbControl(PB_CONTROL.PB_FASTFORWARD);
                }
                else
                {
                    DoPbControl(PB_CONTROL.PB_FASTBACKFORWARD);
                }
            }
        }      
        /// <summary>
        /// Pauses playback from the play button: a running session is stopped with tiles kept, and
        /// both direction flags are cleared afterwards so the pause reply does not restart
        /// playback.
        /// </summary>
        public void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Without a calendar date there is no day to play, so nothing happens.
            if (tabItemPlayback == null || !remotePbExpanderContent.RemotePbCalendar.SelectedDate.HasValue)
            {
                return;
            }
            
            PauseButton.Content = FindResource("_PausePress");
            PlayButton.Content = FindResource("_Play");
            RewindButton.Content = FindResource("_Rewind");

            if (!tabItemPlayback.bPaused)
            {
                bDoStopping = true;
                StopPlaying(true);
                tabItemPlayback.bPaused = true;

                bBackPlay = false;
                bForwardPlay = false;
            }
        }
        
        /// <summary>
        /// Plays the selected event. A running session is paused first, and the event starts once
        /// the pause reply has cleared bDoStopping.
        /// </summary>
        private void Play_Event()
        {
            if (!bStop)
            {
                StopPlaying();
                Task.Factory.StartNew(() =>
                {
                    // Polls off the UI thread, since the pause reply is handled on it.
                    while (bDoStopping) { Thread.Sleep(100); }

                    // Dispatcher.Invoke returns to the UI thread to start the event once the pause
                    // reply has been handled.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        StartRemotePlayback_Event();
                    }));
                });
                return;
            }

            StartRemotePlayback_Event();
        }
        public Boolean IsStartNormal { get { return bStartNormal; } set { bStartNormal = value; } }
        /// <summary>
        /// Maps the slider step to a speed factor: -2 → 0.25, -1 → 0.5, 0 → 1, 1 → 2, 2 → 4, each
        /// step doubling; any other value gives -1.
        /// </summary>
        private double GetSpeedSliderValue()
        {
            if (SpeedSlider.Value == -2)
            {
                return 0.25;
            }
            else if (SpeedSlider.Value == -1)
            {
                return 0.5;
            }
            else if (SpeedSlider.Value == 0)
            {
                return 1;
            }
            else if (SpeedSlider.Value == 1)
            {
                return 2;
            }
            else if (SpeedSlider.Value == 2)
            {
                return 4;
            }
            return -1;
        }
        /// <summary>
        /// Starts day playback at the slider position on the calendar date. The expander shows its
        /// loading animation and both panels are disabled until the reply reaches
        /// OnStartPlayback_Normal through SendCommandCallback.
        /// </summary>
        public void StartRemotePlayback_Normal()
        {
            remotePbExpanderContent.ShowCanvasLoading();

            InitPlayParam();
            bStartNormal = true;
            stStartRemotePB startRemotePB = new stStartRemotePB();

            // Target time is the calendar date plus the slider second, as a Unix timestamp;
            // endTime 0 sets no end.
            long lTargetTime = GetSliderTargetTime();
            startRemotePB.startTime = lTargetTime;
            startRemotePB.endTime = 0;
            // Backward only when just bBackPlay is set; every other combination, including neither
            // flag, plays forward.
            if (bForwardPlay && !bBackPlay)
            {
                startRemotePB.dir = 1;
            }
            else if (!bForwardPlay && bBackPlay)
            {
                startRemotePB.dir = -1;
            }
            else
            {
                startRemotePB.dir = 1;
            }
            startRemotePB.speed = GetSpeedSliderValue();
            
            // The structure is copied into unmanaged memory for the SDK and freed in the finally
            // block after SendCommand returns.
            int param_len = Marshal.SizeOf(startRemotePB);
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.StructureToPtr(startRemotePB, param_arr, false);

            IsReplayFromBk = false;
            if (tabItemPlayback.IsTabSelected())
            {
                try
                {
                    RemotePbExpanderContent.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_PB_START,
                    param_arr, param_len, SiteUid, cmdCallback, false);
                }
                catch (Exception)
                {
                    Console.WriteLine("RemotePbExpanderContent.SendCommand Exception");
                }
                finally
                {
                    Marshal.FreeHGlobal(param_arr);
                }
            }
        }
        /// <summary>
        /// Sends the selected row to the device. The reply goes to OnStartPlayback_Event, and
        /// both panels stay disabled until it arrives.
        /// </summary>
        private void StartRemotePlayback_Event()
        {
            RemoteEventItem item = EventListView.SelectedItem as RemoteEventItem;
            if (item == null)
            {
                MessageBox.Show(FindResource("SelectAtLeaseOneStr").ToString(), FindResource("MainAppNameStr").ToString());
                return;
            }

            InitPlayParam();
            // An event plays forward only.
            bBackPlay = false;
            bForwardPlay = true;
            PauseButton.Content = FindResource("_Pause");
            PlayButton.Content = FindResource("_PlayPress");
            RewindButton.Content = FindResource("_Rewind");

            // The device identifies the event by serial number, trigger time, channel and play
            // index, all copied from the list item.
            stEvent playEvent = new stEvent();
            playEvent.serialNo = item.SerialNo;
            playEvent.triggerTime = item.TriggerTime;
            playEvent.channel = item.Channel;
            playEvent.playIndex = item.PlayIndex;
            // Type holds the EventType mapped from the SDK's number; it is mapped back here.
            playEvent.type = RemoteEventItem.ToDeviceEventType(item.Type);

            int param_len = Marshal.SizeOf(playEvent);
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.StructureToPtr(playEvent, param_arr, false);

            IsReplayFromBk = false;
            if (tabItemPlayback.IsTabSelected())
            {
                try
                {
                    RemotePbExpanderContent.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_PLAY_EVENT,
                    param_arr, param_len, SiteUid, cmdCallback, false);
                }
                catch (Exception)
                {
                    Console.WriteLine("RemotePbExpanderContent.SendCommand Exception");
                }
                finally
                {
                    Marshal.FreeHGlobal(param_arr);
                }
            }
            // Recorded after sending so PreviousBtn_Click can select this row again.
            playingEventIndex = EventListView.SelectedIndex;
        }

        /// <summary>
        /// Prepares a start: commands go to the current site again, and both main panels stay
        /// disabled until SendCommandCallback re-enables them for the reply.
        /// </summary>
        public void InitPlayParam()
        {
           
            bChangeSite = false;
            remotePbExpanderContent.MainPanel.IsEnabled = false;
            MainPanel.IsEnabled = false;
        }
        public void ChangeLiveSiteStatus(Boolean bPbPlaying)
        {
           
        }
        /// <summary>
        /// Returns the Unix time for the slider position and records that second in preTargetTime.
        /// Example: slider 37800 gives the selected date at 10:30:00.
        /// </summary>
        private long GetSliderTargetTime()
        {
            DateTime date = remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value;
            int time = (int)PbSlider.Value;
            preTargetTime = time;
            return tabItemPlayback.ConvertToUnixTimestamp(date.AddSeconds(time));
        }

        /// <summary>
        /// Only day playback moves the slider with device time; in event mode the slider keeps the
        /// trigger time set by OnStartPlayback_Event.
        /// </summary>
        private void PbTimer_Tick(int offsetTime)
        {
            if (tabItemPlayback == null)
            {
                return;
            }
            if (bIsNormalPb)
            {
                PbSlider.Value = offsetTime;
            }
        }

        /// <summary>
        /// Speeds playback up one step; the speed goes out through SpeedSlider_ValueChanged and,
        /// while playing, the direction command matching iPlaySpeed's sign is sent again.
        /// </summary>
        private void ForwardBtn_Click(object sender, RoutedEventArgs e)
        {
            bBackPlay = false;
            bForwardPlay = false;
            if (bStop)
            {
                return;
            }

            // Already at the fastest step: nothing changes.
            if(SpeedSlider.Value == SpeedSlider.Maximum)
            {
                return;
            }
            SpeedSlider.Value = SpeedSlider.Value + 1;
            // A new value of 0 or below (normal speed or slower) sends only the speed, with no
            // direction command.
            if(SpeedSlider.Value -1 < 0)
            {
                return;
            }
            if (!tabItemPlayback.bPaused)
            {
                if(iPlaySpeed < 0)
                {
                    DoPbControl(PB_CONTROL.PB_FASTBACKFORWARD);
                }
                else
                {
                    DoPbControl(PB_CONTROL.PB_FASTFORWARD);
                }
            }
        }

        /// <summary>
        /// Goes to the end: playback stops, in day mode with the slider on the day's last
        /// recorded second.
        /// </summary>
        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (bStop || bDoStopping) { return; }

            tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_END, PbMode.RemotePbMode, GetCurrentPbType());

            StopPlaying();
            // In day mode the slider then shows the day's last recorded second.
            if (bIsNormalPb)
            {
                PbSlider.Value = remotePbExpanderContent.drawEndDateTime.TimeOfDay.TotalSeconds;
            }
        }
        /// <summary>
        /// Sends a playback control code to the site. The code is written into two 4-byte blocks:
        /// param_arr is the command parameter and is freed here, while ret_info travels with the
        /// command and comes back to OnDoPbControl as pParam, where the code is read again and the
        /// block is freed.
        /// </summary>
        private void DoPbControl(PB_CONTROL controlType)
        {
            int param_len = 4;
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.WriteInt32(param_arr, (int)controlType);

            IntPtr ret_info = Marshal.AllocHGlobal(param_len);
            Marshal.WriteInt32(ret_info, (int)controlType);

            // While changing site, the control goes to the site being left.
            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            switch (controlType)
            {
                case PB_CONTROL.PB_PAUSE:
                    // A pause stops device-time polling and resets lCurTime so the next start
                    // takes its first reading fresh.
                    if (SetInfo_Timer != null)
                    {
                        SetInfo_Timer.Stop();
                        SetInfo_Timer.Tick -= SetRemotePBInfo;
                        lCurTime = 0;
                        SetInfo_Timer = null;
                    }
                    muteAllCHAudio(uid);

                    RemotePbStackPanel stacPanel = RemotePbStackPanel.Instance;
                    DisplayGrid grid = stacPanel.tabItemPlayback.PlaybackDisplayGrid;
                    // The tile playing audio updates its audio status after all channels were
                    // muted above.
                    if (grid.PlayAudioDisplayContent != null)
                    {
                        grid.PlayAudioDisplayContent.ChangeAudioStatus();
                    }
                    break;
                default:
                    break;
            }
            try
            {
                RemotePbExpanderContent.SendCommand(
                    ret_info, (int)COMMAND_TYPE.CMD_PB_CONTROL,
                    param_arr, param_len, uid, cmdCallback, false);
            }
            catch (Exception)
            {
                Console.WriteLine("RemotePbExpanderContent.SendCommand Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(param_arr);
            }
          
        }

        private void StartPbEndTimer()
        {
        }

        private void IsPbEnd_Tick(object sender, EventArgs e)
        {
        }

        private void StopPbEndTimer()
        {
        }

        /// <summary>
        /// Sends the slider's speed step to the device. The slider is disabled until
        /// OnReturnSetSpeed writes back the device's value; if that value differs, the write raises
        /// this handler once more.
        /// </summary>
        private void SpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            if(remotePbExpanderContent.RemoteSiteCombo.SelectedItem == null)
            {
                return;
            }
            SiteInfo s = ((SiteComboItem)remotePbExpanderContent.RemoteSiteCombo.SelectedItem).GetSiteInfo();
            // NVR's speedslider can't go left range.
            if(s != null)
            {
                // Example: on a DVR, moving to -1 writes 0 and returns; that write raises this
                // handler again with 0, which passes the check and is sent.
                if(s.eType == CMSSDK.DeviceType.DVR || (s.eType == CMSSDK.DeviceType.NVR && s.nvrType == NVRType.OLD_NVR))
                {
                    if (SpeedSlider.Value == -2 || SpeedSlider.Value == -1)
                    {
                        SpeedSlider.Value = 0;
                        return ;
                    }
                }
            }
            
           
            CMSSDK.stSetSpeedRemotePB speedModify;
            speedModify = new CMSSDK.stSetSpeedRemotePB();
            speedModify.isForwardPlay = bForwardPlay;
            // The step value (-2..2) is sent, not the factor from GetSpeedSliderValue, together
            // with the forward flag.
            speedModify.speed = (int)SpeedSlider.Value;

            int param_len = Marshal.SizeOf(speedModify);
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.StructureToPtr(speedModify, param_arr, false);
            SpeedSlider.IsEnabled = false;
            try
            {
                RemotePbExpanderContent.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_PB_SET_SPEED,
                    param_arr, param_len, uid, cmdCallback, false);
            }
            catch (Exception)
            {
                Console.WriteLine("SendCommand Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(param_arr);
            }
        }

        /// <summary>
        /// Filter slots are 1 for motion, 2 for video loss and 3 for alarm, as on the local panel.
        /// </summary>
        private void MotionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Each checkbox writes its state into the tab's type filter slot; all three handlers
            // return while no tab is set.
            if (tabItemPlayback == null) { return; }

            tabItemPlayback.bEventFilterByType_remote[1] = MotionCheckBox.IsChecked.Value;
        }

        private void AlarmCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            tabItemPlayback.bEventFilterByType_remote[3] = AlarmCheckBox.IsChecked.Value;
        }

        private void VideoLossCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null) { return; }

            tabItemPlayback.bEventFilterByType_remote[2] = VideoLossCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Starts an export. DVR and old NVR sites need a selected time range, then an export
        /// dialog chooses folder and channels before the day or event archive starts; new NVR sites
        /// instead open a separate export window and load its file list on a pool thread.
        /// </summary>
        private void ArchiveStartBtn_Click(object sender, RoutedEventArgs e)
        {
            int _uid = SiteUid;
            SiteInfo site = SiteManager.GetSitefromUID(_uid);
            if(site == null)
            {
                return;
            }
            // && binds tighter than ||, so this reads (NVR and old NVR) or DVR.
            if (site.eType == DeviceType.NVR && site.nvrType == NVRType.OLD_NVR || site.eType == DeviceType.DVR)
            {
                if (!bInTimeSelectState)
                {
                    MessageBox.Show(FindResource("PleaseSelectTimeStr").ToString(), FindResource("MainAppNameStr").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                iPercentage = 0;
                if (sArchivePath == null || sArchivePath.Length == 0)
                {
                    sArchivePath = MainWindow.sArchiveFolder;
                }
                ExportParamWindow exportParamWindow = new ExportParamWindow(sArchivePath,true);//true normal, false event
                exportParamWindow.Owner = Window.GetWindow(this);
                exportParamWindow.SetInfo_Remote(CurPbMaxChNum, remotePbExpanderContent.PlaybackArchiveStartTime.Value.Value, remotePbExpanderContent.PlaybackArchiveEndTime.Value.Value, "");
                if (exportParamWindow.ShowDialog() == true)
                {
                    ArchiveStartBtn.Visibility = Visibility.Collapsed;
                    ArchiveStopBtn.Visibility = Visibility.Visible;
                    // The dialog's FileName is used as a folder: it is created and receives the
                    // archive files, and its parent becomes the folder offered next time.
                    sArchivePath = Path.GetDirectoryName(exportParamWindow.FileName);
                    sArchiveFolderPath = exportParamWindow.FileName;
                    Directory.CreateDirectory(sArchiveFolderPath);
                    // The panel's format combo lists DRV, MP4 and DRV+MP4 in ARCHIVE_OUTPUTFORMAT
                    // order; with none chosen the archive becomes AVI, the dialog's format here.
                    int format = remotePbExpanderContent.ArchiveFormatCombo.SelectedIndex;
                    eAechiveOuputFomat = format >= 0 ? (ARCHIVE_OUTPUTFORMAT)format : ARCHIVE_OUTPUTFORMAT.AVI;
                    
                    // Channel mask: checkbox i sets bit i. Example: first and third boxes checked
                    // give 0b101 = 5.
                    ArchiveParam.iEnableCH = 0;
                    int used_ch_count = 0;
                    foreach (System.Windows.Controls.CheckBox cb in exportParamWindow.listCheckBox)
                    {
                        int this_val = ((cb.IsChecked == true) ? (1) : (0));
                        ArchiveParam.iEnableCH |= this_val << used_ch_count;
                        ++used_ch_count;
                    }

                    // A running playback is stopped with streams released before the archive
                    // starts.
                    if (!bStop)
                    {
                        StopPlaying(false);
                    }

                    if(bIsNormalPb)
                    {
                        PbDataArchiveStart();
                    }
                    else
                    {
                        EventDataArchiveStart();
                    }
              
                }
            }
            else if(site.eType == DeviceType.NVR && site.nvrType == NVRType.NEW_NVR)
            {
                // Only one export window is opened; a second press while it shows does nothing.
                if(RemoteNVRExport.Instance.IsVisible)
                {
                    return;
                }
                RemoteNVRExport.Instance.InitValue();
                RemoteNVRExport.Instance.SetTimeRange(remotePbExpanderContent.PlaybackArchiveStartTime.ToStringFormat(), remotePbExpanderContent.PlaybackArchiveEndTime.ToStringFormat());
                RemoteNVRExport.Instance.Topmost = false;
                RemoteNVRExport.Instance.Show();
                // The file list is fetched on the default task scheduler so the UI does not wait
                // on the device.
                Task.Factory.StartNew(() => 
                    {
                        RemoteNVRExport.Instance.UpdateFileList(_uid);
                    },System.Threading.CancellationToken.None,TaskCreationOptions.None,TaskScheduler.Default);   
            }
        }
        /// <summary>
        /// Starts archiving the range of the expander's start and end pickers to .drv files. The
        /// site is marked archiving, and the expander, site combo and menu bar stay disabled until
        /// ArchiveResult or ConvertCallback frees them.
        /// </summary>
        private void PbDataArchiveStart()
        {
            if(remotePbExpanderContent.PlaybackArchiveStartTime.Value == null
                || remotePbExpanderContent.PlaybackArchiveEndTime.Value == null)
            {
                MessageBox.Show(FindResource("SelectStartAndEndTimeStr").ToString(), FindResource("MainAppNameStr").ToString());
                return;
            }
            SiteInfo site = ((SiteComboItem)remotePbExpanderContent.RemoteSiteCombo.SelectedItem).GetSiteInfo();
            // IsArchiving blocks bar drags, wheel zoom and time selection in this panel until
            // ArchiveResult clears it.
            site.IsArchiving = true;

            remotePbExpanderContent.MainPanel.IsEnabled = false;
            remotePbExpanderContent.RemoteSiteCombo.IsEnabled = false;
            VMSLog.Instance.AddOperatorLogItem(eTabName.Playback, site.SiteName, site.eType.ToString(), FindResource(bIsNormalPb ? "StartArchiveStr" : "StartEventArchiveStr").ToString(), false, site.sIP);

            // The folder path gets a trailing backslash and goes to the SDK as an ANSI string,
            // freed after StartArchive returns.
            ArchiveParam.sArchivePath = Marshal.StringToHGlobalAnsi(sArchiveFolderPath + "\\");
           
          
            ArchiveParam.tStartTime = remotePbExpanderContent.PlaybackArchiveStartTime.ValueToUnixTime;
            ArchiveParam.tEndTime = remotePbExpanderContent.PlaybackArchiveEndTime.ValueToUnixTime;
            // nowTime is the local clock at start, as a Unix timestamp.
            DateTime now = DateTime.Now;
            ArchiveParam.nowTime = TabItemPlayback.Instance.ConvertToUnixTimestamp(now);
            
            
            String str_now = String.Format("{0:yyyyMMddHmmss}", now);
            if (archiveFileName == "")
            {
                // Example: site uid 3 gives Arc_Site03_<timestamp>.drv in the chosen folder;
                // ConvertToAVI later reads this name.
                archiveFileName = Path.Combine(sArchiveFolderPath, String.Format("Arc_Site{0:00}_{1}.drv", site.UID, str_now));
            }

            ((MainWindow)Application.Current.MainWindow).MenuToolBar.IsEnabled = false;
            int param_len = Marshal.SizeOf(typeof(stArchiveParam));
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.StructureToPtr(ArchiveParam, param_arr, false);
            
            try
            {
                StartArchive(SiteUid, param_arr, archiveresultCallBack);
                
            }
            catch (Exception)
            {
                Console.WriteLine("StartArchive Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(ArchiveParam.sArchivePath);
                Marshal.FreeHGlobal(param_arr);                
            }

            ArchiveStartBtn.Visibility = Visibility.Collapsed; 
            ArchiveStopBtn.Visibility = Visibility.Visible;
            // Cleared so OnReturnLive does not start this archive a second time.
            bArchiveAfterStop = false;
        }
        /// <summary>
        /// Starts archiving the selected event into the chosen folder; the SDK takes a zero-based
        /// channel, hence Channel - 1.
        /// </summary>
        private void EventDataArchiveStart()
        {
            if(EventListView.SelectedItem == null)
            {
                MessageBox.Show(FindResource("SelectAtLeaseOneStr").ToString(), FindResource("MainAppNameStr").ToString());
                return;
            }
            RemoteEventItem item = EventListView.SelectedItem as RemoteEventItem;
            ArchiveEventParam.iCH = item.Channel - 1;
            ArchiveEventParam.iEventIdx = item.PlayIndex;
            ArchiveEventParam.tTriggerTime = item.TriggerTime;
            ArchiveEventParam.sArchivePath = Marshal.StringToHGlobalAnsi(sArchiveFolderPath + "\\");
            int param_len = Marshal.SizeOf(typeof(stArchiveEventParam));
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.StructureToPtr(ArchiveEventParam, param_arr, false);

            try
            {
                StartEventArchive(SiteUid, param_arr, archiveresultCallBack);
            }
            catch (Exception)
            {
                Console.WriteLine("StartEventArchive Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(ArchiveEventParam.sArchivePath);
                Marshal.FreeHGlobal(param_arr);                
            }

            ArchiveStartBtn.Visibility = Visibility.Collapsed;
            ArchiveStopBtn.Visibility = Visibility.Visible;
        }
      

        /// <summary>
        /// Stops an archive from the stop button; progress resets to 0 and the device and converter
        /// are told to cancel.
        /// </summary>
        private void ArchiveStopBtn_Click(object sender, RoutedEventArgs e)
        {
            iPercentage = 0;
            StopRemoteArchive(SiteUid);
        }

        /// <summary>
        /// Puts the panel back after an archive or conversion ends: a pause is sent, the converter
        /// stops, the expander and site combo are enabled again and the progress drawn returns to
        /// 0.
        /// </summary>
        private void SetArchiveAdornerStop()
        {
            DoPbControl(PB_CONTROL.PB_PAUSE);
            FileConverter.Instance.StopExport();
            remotePbExpanderContent.MainPanel.IsEnabled = true;
            remotePbExpanderContent.RemoteSiteCombo.IsEnabled = true;
            iPercentage = 0;
            SetExportProgress();
        }
        /// <summary>
        /// Restores the start button, asks the SDK to cancel the archive of the given site and
        /// stops any conversion.
        /// </summary>
        public void StopRemoteArchive(int uid)
        {           
            ArchiveStartBtn.Visibility = Visibility.Visible;
            ArchiveStopBtn.Visibility = Visibility.Collapsed;
           
            try
            {
                CancelArchive(uid);
            }
            catch (Exception)
            {
                Console.WriteLine("CancelArchive Exception");
            }

            FileConverter.Instance.StopExport();
        }
        /// <summary>
        /// Shows iPercentage on the export adorner in day mode or on the selected event row in
        /// event mode; with no selected row nothing is shown.
        /// </summary>
        private void SetExportProgress()
        {
            if (bIsNormalPb)
            {
                exportAdornerLayer = AdornerLayer.GetAdornerLayer(PlaybackBarStackPanel);
                if (exportAdornerLayer != null)
                {
                    exportAdornerLayer.UpdateLayout();
                    if (exportAdornerLayer.GetAdorners(PlaybackBarStackPanel) != null)
                    {
                        Adorner[] adList = exportAdornerLayer.GetAdorners(PlaybackBarStackPanel);

                        // The first adorner on the bar is taken as the export adorner, which
                        // DrawExportAdorner placed there.
                        ExportAdorner exportAdorner = (ExportAdorner)adList.First();
                        exportAdorner.SetExportProgress(iPercentage);
                        exportAdorner.SetIsArchiving(true);
                        exportAdorner.InvalidateVisual();
                    }
                }
            }
            else
            {
               RemoteEventItem item = EventListView.SelectedItem as RemoteEventItem;
               if(item == null)
               {
                   return;
               }
               item.Percent = iPercentage;
            }
        }
       
       
        /// <summary>
        /// Starts the conversion the output format needs. Returns false for DRV, which needs none;
        /// otherwise true, and the end of the conversion is then reported to ConvertCallback.
        /// </summary>
        private Boolean CheckConvertFile()
        {
            switch (eAechiveOuputFomat)
            {
                case ARCHIVE_OUTPUTFORMAT.DRV:
                    return false;
                    
                case ARCHIVE_OUTPUTFORMAT.MP4:
                case ARCHIVE_OUTPUTFORMAT.DRV_PLUS_MP4:    
                    ConvertToMP4();
                    break;

                case ARCHIVE_OUTPUTFORMAT.AVI:
                case ARCHIVE_OUTPUTFORMAT.DRV_PLUS_AVI:                    

                    ConvertToAVI();
                    break;                
            }
            return true;
        }

        /// <summary>
        /// Converts the archived .drv file to AVI; the output name is the archive path without its
        /// last four characters, so "Arc_Site03_T.drv" becomes "Arc_Site03_T". Both ANSI strings
        /// are freed after the call returns.
        /// </summary>
        void ConvertToAVI()
        {
            FileConverter.Instance.CreateAVIConverter();
            string archiveFile = archiveFileName;

            string wsFileName;
            wsFileName = archiveFile.Remove(archiveFile.Length - 4);

            IntPtr ptr_AVI_fileName;
            ptr_AVI_fileName = IntPtr.Zero;
            IntPtr ptr_wsFileName = Marshal.StringToHGlobalAnsi(wsFileName);
            ptr_AVI_fileName = Marshal.StringToHGlobalAnsi(archiveFile);
            FileConverter.Instance.ConvertFromDRVToAVI(ptr_AVI_fileName, 1, ptr_wsFileName, IntPtr.Zero, convertavi_callback);
            Marshal.FreeHGlobal(ptr_AVI_fileName);
            Marshal.FreeHGlobal(ptr_wsFileName);
        }
        /// <summary>
        /// Converts every .drv file in the archive folder to MP4 in that folder; each path is
        /// passed as an ANSI string, and all are freed after the call returns.
        /// </summary>
        void ConvertToMP4()
        {
            FileConverter.Instance.CreateMP4Converter();
            String[] sfilenames = Directory.GetFiles(sArchiveFolderPath,"*.drv");
            IntPtr[] ptrfileNames = new IntPtr[sfilenames.Length];
            IntPtr sArchiveFolderPtr = Marshal.StringToHGlobalAnsi(sArchiveFolderPath);
            for(int i=0; i<sfilenames.Length; ++i)
            {
                ptrfileNames[i] = Marshal.StringToHGlobalAnsi(sfilenames[i]);
            }
            FileConverter.Instance.ConvertFromDRVToMP4(ptrfileNames, sfilenames.Length, sArchiveFolderPtr, IntPtr.Zero, convertmp4_callback);
            for (int i = 0; i < sfilenames.Length; ++i)
            {
                Marshal.FreeHGlobal(ptrfileNames[i]);
            }
            Marshal.FreeHGlobal(sArchiveFolderPtr);
           
        }
        
        /// <summary>
        /// The callback delegates live in static fields, which keeps them from being collected
        /// while the SDK may still call them; each static handler reaches the panel through
        /// Instance.
        /// </summary>
        public static CMSSDK.SENDCOMMAND_CALLBACK cmdCallback = new CMSSDK.SENDCOMMAND_CALLBACK(SendCommandCallback);
        public static CMSSDK.ARCHIVE_CALLBACK archiveresultCallBack = new CMSSDK.ARCHIVE_CALLBACK(ArchiveResultCallback);
        private static CMSSDK.CONVERTMP4_CALLBACK convertmp4_callback = new CMSSDK.CONVERTMP4_CALLBACK(ConvertMP4Callback);
        private static CMSSDK.CONVERTAVI_CALLBACK convertavi_callback = new CMSSDK.CONVERTAVI_CALLBACK(ConvertAVICallback);

        /// <summary>
        /// Starts a drag on the canvas unless the site is archiving: the grabbing cursor is shown
        /// and the press position is recorded in the sender's coordinates.
        /// </summary>
        public void PbSliderCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null && !site.IsArchiving && e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    Stream cursorStream = Application.GetResourceStream(
                       new Uri("/Resources/grabbing.cur", UriKind.RelativeOrAbsolute)).Stream;
                    PbSliderCanvasScroll.Cursor = new Cursor(cursorStream);
                }
                catch
                {
                }
                bCanvasMouseDown = true;
                bDragging = true;
                canvasMouseDown_X = e.GetPosition(sender as IInputElement).X;
            }
        }
        /// <summary>
        /// Ends a canvas drag: cursor, capture and anchor are reset, and while playing the drag is
        /// marked as a seek unless a nail was dragged.
        /// </summary>
        public void PbSliderCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null && !site.IsArchiving)
            {
                try
                {
                    Stream cursorStream = Application.GetResourceStream(
                       new Uri("/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream;
                    PbSliderCanvasScroll.Cursor = new Cursor(cursorStream);
                }
                catch
                {
                }
                bCanvasMouseDown = false;
                bDragging = false;
                Mouse.Capture(null);
                canvasMouseDown_X = -1;
                if (!IsDragNail)
                {
                    IsDragNail = false;
                    if (!bStop)
                    {
                        bSetTargetTime = true;
                    }
                }
            }
        }
        /// <summary>
        /// Drags the bar with the mouse. Moving left calls the next handler (later times), moving
        /// right the previous one (earlier times); each move steps by the distance since the last
        /// move and then re-anchors there.
        /// </summary>
        public void PbSliderCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null && !site.IsArchiving && e.LeftButton == MouseButtonState.Pressed)
            {
                // Capturing the mouse keeps the drag going when the pointer leaves the canvas.
                Mouse.Capture(sender as IInputElement);
                if (!PbSliderCanvas.IsEnabled || !bCanvasMouseDown)
                {

                    return;
                }
                Point newPos = e.GetPosition(sender as IInputElement);
                if (newPos.X - canvasMouseDown_X < 0)
                {
                    SliderNextBtn_Click(sender, null);
                }
                else
                {
                    SliderPreBtn_Click(sender, null);
                }

                canvasMouseDown_X = e.GetPosition(sender as IInputElement).X;
             }
           

        }
        /// <summary>
        /// Wheel up zooms in and wheel down zooms out by one step; the event is consumed so it does
        /// not scroll anything else.
        /// </summary>
        public void PbSliderCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null && !site.IsArchiving)
            {
                e.Handled = true;
                if (!PbSliderCanvas.IsEnabled)
                {
                    return;
                }
                if (e.Delta > 0)
                {
                    ZoomSlider.Value += 1;
                }
                else
                {
                    ZoomSlider.Value -= 1;
                }
            }
        }

        private void PbSliderCanvasScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private PbType GetCurrentPbType()
        {
            if (bIsNormalPb)
            {
                return PbType.Playback;
            }
            else
            {
                return PbType.Event;
            }
        }

        /// <summary>
        /// Binds the panel to its tab and expander and copies the tab's zoom; must run before the
        /// handlers that use tabItemPlayback or remotePbExpanderContent.
        /// </summary>
        public void SetPbInstance(Object obj)
        {
            tabItemPlayback = (TabItemPlayback)obj;
            remotePbExpanderContent = tabItemPlayback.RemotePbExpanderContent;
            zoomRatio = tabItemPlayback.zoomRatio;
        }

        /// <summary>
        /// Polled each second during day playback. Going forward, the first channel reporting a
        /// time later than lCurTime moves the slider; going backward, the first non-zero time
        /// earlier than lCurTime (or any non-zero time when none was taken yet). Example: forward
        /// with lCurTime 1000 and channels reporting 999 and 1001, the second channel's 1001 is
        /// used.
        /// </summary>
        public void SetRemotePBInfo(object sender, EventArgs e)
        {
            SiteInfo si = SiteManager.GetSitefromUID(SiteUid);
            if (si != null)
            {
                Int64 lTime;
                foreach (ChannelInfo chInfo in si.ChannelList)
                {
                    lTime = GetCurRTSPTime(si.UID, chInfo.GetChIdx());
                    if (bForwardPlay)
                    {
                        if (lTime > lCurTime)
                        {
                            lCurTime = lTime;
                            SetSliderTime(lTime);
                            break;
                        }
                        
                    }
                    else
                    {
                        if (lTime != 0)
                        {
                            if (lTime < lCurTime || lCurTime == 0)
                            {
                                lCurTime = lTime;
                                SetSliderTime(lTime);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void SetIsNormalPb(bool b)
        {
            bIsNormalPb = b;
        }
        public bool IsNormalPb()
        {
            return bIsNormalPb;
        }
        /// <summary>
        /// Splits device seconds since 1970 into a day and a second of that day: 90061 gives 90061
        /// % 86400 = 3661 (01:01:01) on the day starting 86400 s after 1970.
        /// </summary>
        public void SetSliderTime(Int64 deviceTime)
        {
            if(IsUserSearchTime)
            {
                return;
            }
            int time = (int)(deviceTime % PB_SLIDER_SECONDS) ;
            DateTime date = new System.DateTime(1970, 1, 1).AddSeconds(deviceTime - time);
            DateTime curDate = remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value;
            // The calendar follows the device's day unless the user is dragging or seeking.
            if (DateTime.Compare(date, curDate) != 0 && !bDragging && !bSetTargetTime)
            {
                remotePbExpanderContent.RemotePbCalendar.SelectedDate = date;
            }

            // The slider follows only a running, unpaused playback; preTargetTime is re-synced so
            // PbSlider_PreviewMouseDown lets presses through.
            if(!bDragging && !bStop && !bDoStopping && !bSetTargetTime)
            {
                PbTimer_Tick(time);
                preTargetTime = (int)(PbSlider.Value);
            }

        }
        /// <summary>
        /// Marks the session stopped and paused, clears a pending restart, resets speed, button
        /// images and camera info, and hides the event time text.
        /// </summary>
        private void InitStopInfo()
        {
            if (bSetTargetTime)
            {
                SpeedSlider.Value = 0;
            }
            else
            {
                SpeedSlider.Value = 0;
            }

            bStop = true;
            tabItemPlayback.bPaused = true;
            bRestartPB = false;

            PauseButton.Content = FindResource("_PausePress");
            PlayButton.Content = FindResource("_Play");
            RewindButton.Content = FindResource("_Rewind");

            tabItemPlayback.RemoteCamInfo.ResetInfo();
            EventTimeText.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Rebuilds the per-channel list with one sub-stream entry for each channel index from 0 to
        /// MaxChannelNum - 1; an exception is written to the console and leaves the list as filled
        /// so far.
        /// </summary>
        public void ResetStreamInfoList()
        {
            StreamInfoList.Clear();
            try
            {
                if (tabItemPlayback != null)
                {
                    for (int i = 0; i < tabItemPlayback.MaxChannelNum; i++)
                    {
                        StreamInfoList.Add(i, new ChannelStreamInfo(CMSSDK.STREAM_TYPE.STREAM_SUB, 1));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
                     
        }
        /// <summary>
        /// Sets one channel's stream type and, if the site is connected, applies it: any real
        /// stream resends the whole channel set, sets this channel's decoder and starts its tile,
        /// while STREAM_NONE only switches its decoder off. A channel not in the list is traced and
        /// ignored.
        /// </summary>
        public void SetPbStreamAndDecoder(Int32 chIdx, CMSSDK.STREAM_TYPE setType)
        {
            if (!StreamInfoList.ContainsKey(chIdx))
            {
                Trace.TraceError("Some Error with StreamInfoList");
                return;
            }

            StreamInfoList[chIdx].StreamType = setType;
            try
            {
                int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
                SiteInfo s = SiteManager.GetSitefromUID(uid);
                if (s != null && s.IsConnected)
                {
                    if (setType != STREAM_TYPE.STREAM_NONE)
                    {
                        SetPbStream(false);
                        SetPbDecoder(chIdx);
                    }
                    else if (setType == STREAM_TYPE.STREAM_NONE)
                    {
                        SetPbDecoder(chIdx, STREAM_TYPE.STREAM_NONE);
                    }

                }
            }
            catch
            { }
        }
        /// <summary>
        /// Reapplies the channel set, and with bChangeDecoder every channel's decoder, while a
        /// remote session is playing on a connected site in remote mode; exceptions are swallowed.
        /// </summary>
        public void SetPbStreamAndDecoder(Boolean bChangeDecoder = true)
        {
            try
            {
                if (remotePbExpanderContent.OldSiteItem != null && !bStop)
                {
                    int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
                    SiteInfo s = SiteManager.GetSitefromUID(uid);
                    if (s != null && s.IsConnected && tabItemPlayback.currentPbMode == PbMode.RemotePbMode)
                    {
                        SetPbStream(false);
                        if(bChangeDecoder)
                        {
                            SetPbDecoder();
                        }
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Builds the "chN=value&amp;" list with 1-based channel numbers and sends it. The
        /// parameter bStop hides the field of the same name; when true every channel gets 0, e.g.
        /// three channels give "ch1=0&amp;ch2=0&amp;ch3=0&amp;".
        /// </summary>
        public void SetPbStream(Boolean bStop = false)
        {
            String chSet = "";

            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            SiteInfo s = SiteManager.GetSitefromUID(uid);
            // Checkboxes are read by position, so checkbox i stands for channel index i.
            System.Windows.Controls.CheckBox[] cbList = remotePbExpanderContent.ChannelSelectWrapPanel.Children.OfType<System.Windows.Controls.CheckBox>().ToArray<System.Windows.Controls.CheckBox>(); 
            if (s == null)
            {
                return;
            }
            
            // The site object is locked while the list is built.
            lock (s)
            {
                
                if (bStop)
                {
                    foreach (int chidx in StreamInfoList.Keys)
                    {
                        chSet += string.Format("ch{0}={1}&", (chidx + 1), 0);
                    }
                    SetPbStream(chSet);
                    return;
                }
              
                foreach (int chidx in StreamInfoList.Keys)
                {
                    Boolean isDisplay = false;
                    Boolean bAutoMainStream = false;
                    // Tiles are looked up by channel index in the grid's list.
                    DisplayContent displayContent = ((DisplayContent)tabItemPlayback.PlaybackDisplayGrid.splitToolbar.GetDisplayContentList()[chidx]);
                    if (displayContent != null )
                    {
                        isDisplay = IsDisplay(displayContent);
                        bAutoMainStream = IsAutoMainStream(displayContent);
                    }

                    STREAM_TYPE setType = GetDisplayLiveStreamType(chidx, bAutoMainStream);

                    // An unchecked channel is sent with the STREAM_NONE value whatever its tile
                    // shows.
                    if (cbList[chidx].IsChecked == false)
                    {
                        setType = STREAM_TYPE.STREAM_NONE;
                        chSet += string.Format("ch{0}={1}&", chidx + 1, (int)setType);
                    }
                    else
                    {
                        // A hidden tile turns the computed type into STREAM_NONE; that type
                        // reaches the string only in the last branch below, since DVR, old NVR and
                        // new NVR sites send 2 for every checked channel.
                        if(setType == STREAM_TYPE.STREAM_NONE || !isDisplay)
                        {
                            if(!isDisplay)
                                setType = STREAM_TYPE.STREAM_NONE;
                        }
                        
                        if ((s.eType == DeviceType.NVR && s.nvrType == NVRType.OLD_NVR) || s.eType == DeviceType.DVR)
                        {
                            // The device's own channel number comes from sSelectedListNVR: an
                            // entry of 4 for index 0 gives "ch5=2&".
                            chSet += string.Format("ch{0}={1}&", s.sSelectedListNVR[chidx] + 1, 2);
                        }
                        else if(s.eType == DeviceType.NVR && s.nvrType == NVRType.NEW_NVR)
                        {
                            chSet += string.Format("ch{0}={1}&", chidx + 1, 2);
                        }
                        else
                        {
                            chSet += string.Format("ch{0}={1}&", chidx + 1, (int)setType);
                        }
                    }
                }
            }
            SetPbStream(chSet);

        }
        /// <summary>
        /// Sends a prepared channel list as CMD_SET_VIDEO_CH with isLive false; SendCommandCallback
        /// does not re-enable the panels for this reply.
        /// </summary>
        private void SetPbStream(String chSet = "")
        {
            stSetVideoCH setVideoCH;
            setVideoCH = new stSetVideoCH();
            setVideoCH.sCHSet = chSet;
            setVideoCH.isLive = false;
            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;

            int param_len = Marshal.SizeOf(setVideoCH);
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.StructureToPtr(setVideoCH, param_arr, false);

            try
            {
                RemotePbExpanderContent.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_SET_VIDEO_CH,
                    param_arr, param_len, uid, cmdCallback, false);
            }
            catch (Exception)
            {
                Console.WriteLine("RemotePbExpanderContent.SendCommand Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(param_arr);
            }                                          
        }
        /// <summary>
        /// Sets the decoder of every channel in the list and restarts its tile.
        /// </summary>
        private void SetPbDecoder()
        {
            foreach(int chIdx in StreamInfoList.Keys)
            {
                SetPbDecoder(chIdx);
            }
        }
        /// <summary>
        /// Turns the channel's decoder on with the sub stream when its tile is shown and off
        /// otherwise, then restarts the tile's playback through RemotePbPlay.
        /// </summary>
        private void SetPbDecoder(Int32 chIdx)
        {
            Boolean isDisplay = false;
           
            DisplayContent displayContent = ((DisplayContent)tabItemPlayback.PlaybackDisplayGrid.splitToolbar.GetDisplayContentList()[chIdx]);
            if (displayContent != null )
            {
                isDisplay = IsDisplay(displayContent);
                Boolean autoMainStream = IsAutoMainStream(displayContent);
            }
            SetPbDecoder(chIdx, isDisplay ? STREAM_TYPE.STREAM_SUB : STREAM_TYPE.STREAM_NONE);
            if (displayContent != null )
            {
                RemotePbPlay(displayContent, chIdx);
            }
       }

        /// <summary>
        /// Chooses the stream to request. A stored STREAM_NONE stays; a channel without dual
        /// streams, or whose check throws, gets MAIN; a dual channel with automatic streams gets
        /// MAIN only for a tile shown alone, otherwise SUB; a dual channel without automatic
        /// streams keeps the stored type.
        /// </summary>
        private STREAM_TYPE GetDisplayLiveStreamType(Int32 channelIdx, Boolean AutoMainStream)
        {
            STREAM_TYPE streamType = StreamInfoList[channelIdx].StreamType;

            //NONE is just stop streaming                    
            if (streamType == STREAM_TYPE.STREAM_NONE)
                return streamType;
            
            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            bool bIsDual = false;
            try
            {
                bIsDual = View.IsChannelSupportDual(uid, channelIdx);
            }
            catch
            {
                Console.WriteLine("IsChannelSupportDual Exception");
            }
            if(bIsDual)
            {
                if (VMSConfig.VMSConfig.Instance.IsAutoStream)
                {
                    /*
                        1.MainStream if this DisplayContent is AutoMainStream

                        2.SubStream if this DisplayContent is NOT AutoMainStream
                     */
                    if (AutoMainStream)
                        streamType = STREAM_TYPE.STREAM_MAIN;
                    else
                        streamType = STREAM_TYPE.STREAM_SUB;
                }
            }
            else
            {
                streamType = STREAM_TYPE.STREAM_MAIN;
            }
            
            return streamType;
        }
        
        /// <summary>
        /// Restarts one tile as remote playback of the selected site: the tile is stopped, switched
        /// to VIEW_REMOTE_PB, bound to the site and played with the chosen stream.
        /// </summary>
        private void RemotePbPlay(DisplayContent dc, Int32 chIdx)
        {

            int uid = bChangeSite ? remotePbExpanderContent.GetSiteUid() : SiteUid;
            SiteInfo selectedSite = SiteManager.GetSitefromUID(uid);
            if (selectedSite == null)
            {
                return;
            }

            dc.Stop(true);
            dc.SetCurrentType(VIEW_PLAY_TYPE.VIEW_REMOTE_PB);
            dc.SetSiteInfo(selectedSite);
            
            STREAM_TYPE streamType = StreamInfoList[chIdx].StreamType;
            if (VMSConfig.VMSConfig.Instance.IsAutoStream)
            {
                // With automatic streams, a tile shown alone on an old NVR plays the main stream;
                // every other tile shows the "CH<n>" label and plays the sub stream.
                if (IsAutoMainStream(dc) && selectedSite.nvrType == NVRType.OLD_NVR)
                {
                    dc.Play(uid, chIdx, STREAM_TYPE.STREAM_MAIN);
                    return;
                }
                else
                {
                    dc.SetConnectedUI("", string.Format("CH{0}", chIdx + 1));
                    dc.Play(uid, chIdx, STREAM_TYPE.STREAM_SUB);
                }
            }
            else
            {
                dc.Play(uid, chIdx, streamType);
            }            
        }

        /// <summary>
        /// Sets one channel's decoder from a "chN=value&amp;" string: STREAM_NONE gives -1 (channel
        /// index 2 gives "ch3=-1&amp;"), DVR and old NVR sites use their mapped channel number with
        /// 2, and other sites send the stream type's value minus 1. DVR and old NVR sites also get
        /// the decoder switched on (1) or off (0) by channel.
        /// </summary>
        private void SetPbDecoder(int chIdx, CMSSDK.STREAM_TYPE setType)
        {
            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            SiteInfo s = SiteManager.GetSitefromUID(uid);
            if (s == null)
            {
                return;
            }

            string s_4decoder = "";
            int w8 = 0;
            if (setType == STREAM_TYPE.STREAM_NONE)
            {
                s_4decoder = string.Format("ch{0}={1}&", (chIdx + 1), -1);
            }
            else
            {
                if ((s.eType == DeviceType.NVR && s.nvrType == NVRType.OLD_NVR) || s.eType == DeviceType.DVR)
                {
                    s_4decoder += string.Format("ch{0}={1}&", s.sSelectedListNVR[chIdx] + 1, 2);
                }
                else
                {
                    s_4decoder += string.Format("ch{0}={1}&", (chIdx + 1), (int)setType - 1);
                }
                w8 = 1;
            }
            IntPtr decoderStream_ptr = Marshal.StringToHGlobalAnsi(s_4decoder);
            try
            {
                SetDecoderStreamType(uid, decoderStream_ptr, false);
                if ((s.eType == DeviceType.NVR && s.nvrType == NVRType.OLD_NVR) || s.eType == DeviceType.DVR)
                {
                    SetDecoderOnOffByChannel(uid, chIdx, w8, false);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("SetDecoderStreamType, SetDecoderOnOffByChannel Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(decoderStream_ptr);
            }
        }

        /// <summary>
        /// Switches every listed channel's decoder off.
        /// </summary>
        public void PausePbDecoder()
        {
            foreach (int chIdx in StreamInfoList.Keys)
            {
                SetPbDecoder(chIdx, STREAM_TYPE.STREAM_NONE);
            }
        }
        /// <summary>
        /// While true, no tile counts as displayed, so stream and decoder settings turn every
        /// channel off.
        /// </summary>
        public  bool IsMinimized {get;set;}
        /// <summary>
        /// A tile is displayed when its view order falls on the current page, from
        /// CurrentFirstIndex up to but not including that index plus the split's numeric value;
        /// with first index 4 and a value of 4, orders 4 to 7 count.
        /// </summary>
        public bool IsDisplay(DisplayContent dc)
        {
            if (dc == null)
            {
                return false;
            }
            SplitToolBar splitToobar = tabItemPlayback.PlaybackDisplayGrid.splitToolbar;
            int firstIdx = splitToobar.CurrentFirstIndex;
            return !IsMinimized && (dc.nViewOrder >= firstIdx) && (dc.nViewOrder - firstIdx < (int)splitToobar.CurrentSplit);
        }
        /// <summary>
        /// True only for a displayed tile while the grid shows a single tile.
        /// </summary>
        public bool IsAutoMainStream(DisplayContent dc)
        {
            if (dc == null)
            {
                return false;
            }
            SplitToolBar splitToobar = tabItemPlayback.PlaybackDisplayGrid.splitToolbar;
            return (eSpiltMode.split_1 == splitToobar.CurrentSplit) && IsDisplay(dc);
        }
#region IPCamDownload Event
        /// <summary>
        /// The four columns (name, start, end, size) share the width left of the vertical scroll
        /// bar equally.
        /// </summary>
        private void IPCamExportListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each column gets an equal share: 420 px with a 20 px scroll bar gives 100 px each.
            GridView gridView = IPCamExportListView.View as GridView;
            double width = IPCamExportListView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            foreach (GridViewColumn column in gridView.Columns)
            {
                column.Width = width / gridView.Columns.Count;
            }
        }

        private GridViewColumnHeader ipcamSortCol = null;
        private SortAdorner ipcamSortAdorner = null;
        /// <summary>
        /// As the event lists: the header's Tag names the sorted property; a second click on an
        /// ascending column sorts it descending, any other click ascending.
        /// </summary>
        private void IPCamExportListViewSortClick(object sender, RoutedEventArgs e)
        {
            // Only one sort and one arrow adorner exist at a time; the previous ones are removed
            // first.
            GridViewColumnHeader curHeader = sender as GridViewColumnHeader;
            string sortBy = curHeader.Tag as string;
            if (ipcamSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(ipcamSortCol).Remove(ipcamSortAdorner);
                IPCamExportListView.Items.SortDescriptions.Clear();
            }

            System.ComponentModel.ListSortDirection newDir = System.ComponentModel.ListSortDirection.Ascending;
            if (ipcamSortCol == curHeader && ipcamSortAdorner.Direction == newDir)
                newDir = System.ComponentModel.ListSortDirection.Descending;

            ipcamSortCol = curHeader;
            ipcamSortAdorner = new SortAdorner(ipcamSortCol, newDir);
            AdornerLayer.GetAdornerLayer(ipcamSortCol).Add(ipcamSortAdorner);
            IPCamExportListView.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(sortBy, newDir));
        }

        private void IPCamExportListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabItemPlayback == null)
            {
                return;
            }
            // The tab's list shows the same files and follows this selection, as this one follows
            // it (MainListView).
            tabItemPlayback.PlaybackDisplayGrid.ListView.IPCamExportListView.SelectedIndex = IPCamExportListView.SelectedIndex;
        }
        private void IPCamExportListView_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            Thumb senderThumb = e.OriginalSource as Thumb;
            GridViewColumnHeader gh = senderThumb.TemplatedParent as GridViewColumnHeader;
            if (gh == null)
            {
                return;
            }
            // Minimum widths as in the event lists: 130 for the date/time columns, 30 otherwise.
            int minWidth = ("StartTime".Equals(gh.Tag) || "EndTime".Equals(gh.Tag)) ? 130 : 30;
            if (gh.Column.Width < minWidth)
            {
                //Cancel the sizing of the GridViewColumn
                gh.Column.Width = minWidth;
            }
        }

        /// <summary>
        /// Asks the expander to reload the camera's storage list.
        /// </summary>
        private void IPCamRefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            remotePbExpanderContent.GetIPCamStorageList();
        }

        /// <summary>
        /// Asks the SDK to stop the download; it ends by reporting DWONLOAD_USER_CANCELED.
        /// </summary>
        private void IPCamStopBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                cancelDownlodIPCFiles(SiteUid);
            }
            catch (Exception)
            {
                Console.WriteLine("cancelDownlodIPCFiles Exception");
            }
        }
        /// <summary>
        /// Deletes a partly downloaded file if it exists.
        /// </summary>
        private void DeleteIncompleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        /// <summary>
        /// Asks where to save the file selected in the list, then downloads it there. The dialog
        /// is kept in its field: the finalizer deletes its file if a download is unfinished.
        /// </summary>
        private void IPCamStartBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only one download runs at a time, and a row must be selected.
            IPCamExportListViewItem item = IPCamExportListView.SelectedItem as IPCamExportListViewItem;
            if (item == null || bIsIPCamArchiving)
            {
                return;
            }
            // The camera file's name is proposed; RestoreDirectory puts the working directory back
            // after the dialog closes.
            dialog = new Microsoft.Win32.SaveFileDialog { FileName = Path.GetFileName(item.FileName), RestoreDirectory = true };
            SetFileExtension(dialog);
            if (dialog.ShowDialog() == true)
            {
                IPCamExportStart(dialog.FileName);
            }
        }
        /// <summary>
        /// The saved file keeps the extension of the file on the camera.
        /// </summary>
        private void SetFileExtension(Microsoft.Win32.SaveFileDialog dialog)
        {
            // Example: ".mp4" gives the filter ".mp4 files (*.mp4)|*.mp4"; a name without
            // extension offers all files.
            string ext = Path.GetExtension(dialog.FileName);
            dialog.DefaultExt = ext;
            dialog.Filter = string.IsNullOrEmpty(ext) ? "All files (*.*)|*.*" : string.Format("{0} files (*{0})|*{0}", ext);
        }

        private string ipcamFilePath;
        /// <summary>
        /// Downloads the file selected in the list from the camera's storage to filePath
        /// (CMD_DOWNLOAD_IPCAM_STORAGE_ITEMS); OnDownloadFileCallback reports its progress and end.
        /// </summary>
        private void IPCamExportStart(string filePath)
        {
            IPCamExportListViewItem item = IPCamExportListView.SelectedItem as IPCamExportListViewItem;
            if (item == null)
            {
                return;
            }
            stDownloadFiles downloadFiles = new stDownloadFiles();
            downloadFiles.selectedFiles = item.FileName;
            downloadFiles.saveFilePath = filePath;
            // Remembered so a cancel or a failure can delete the partial file.
            ipcamFilePath = filePath;
            bIsIPCamArchiving = true;
            IPCamProgressBar.Value = 0;
            PrintIPCamDownloadLog(OperatorLog.START_IPCAM_DOWNLOAD);

            int param_len = Marshal.SizeOf(downloadFiles);
            IntPtr param_arr = Marshal.AllocHGlobal(param_len);
            Marshal.StructureToPtr(downloadFiles, param_arr, false);
            try
            {
                // The reply is routed to OnDownloadFileCallback by the expander's callback.
                RemotePbExpanderContent.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_DOWNLOAD_IPCAM_STORAGE_ITEMS,
                    param_arr, param_len, SiteUid, RemotePbExpanderContent.cmdCallback, false);
            }
            catch (Exception)
            {
                Console.WriteLine("RemotePbExpanderContent.SendCommand Exception");
            }
            finally
            {
                // Frees the two marshalled strings as well as the block.
                Marshal.DestroyStructure(param_arr, typeof(stDownloadFiles));
                Marshal.FreeHGlobal(param_arr);
            }
        }

        private void IPCamProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The status text shows the whole percent: 42.7 shows as "42%".
            RemoteIPCamExpanderContent.Instance.IPCamExportStatus.Text = ((int)e.NewValue).ToString() + "%";
        }

        //Callback
        public void OnDownloadFileCallback(IntPtr pParam, Int32 index, IntPtr retInfo)
        {
            // retInfo holds an int: the progress 0..100 or a DOWNLOAD_FILE_RESULT.
            SetDownloadStatus(retInfo == IntPtr.Zero ? (int)DOWNLOAD_FILE_RESULT.DOWNLOAD_UNKNOWN_ERR : Marshal.ReadInt32(retInfo));
        }
        /// <summary>
        /// 0..100 moves the progress bar. DOWNLOAD_FINISH, a cancel or an error ends the
        /// download; a download that did not finish leaves no partial file.
        /// </summary>
        private void SetDownloadStatus(int downloadResult)
        {
            if (downloadResult >= 0 && downloadResult <= 100)
            {
                IPCamProgressBar.Value = downloadResult;
                return;
            }
            // Any value outside 0..100 ends the download, so the flag is cleared before the result
            // is read.
            bIsIPCamArchiving = false;
            switch ((DOWNLOAD_FILE_RESULT)downloadResult)
            {
                case DOWNLOAD_FILE_RESULT.DOWNLOAD_FINISH:
                    IPCamProgressBar.Value = 100;
                    PrintIPCamDownloadLog(OperatorLog.SUCCESS_IPCAM_DOWNLOAD);
                    break;
                case DOWNLOAD_FILE_RESULT.DWONLOAD_USER_CANCELED:
                    DeleteIncompleteFile(ipcamFilePath);
                    PrintIPCamDownloadLog(OperatorLog.STOP_IPCAM_DOWNLOAD);
                    break;
                default:
                    DeleteIncompleteFile(ipcamFilePath);
                    PrintIPCamDownloadLog(OperatorLog.FAIL_IPCAM_DOWNLOAD);
                    break;
            }
        }
        //Log
        private void PrintIPCamDownloadLog(OperatorLog log)
        {
            tabItemPlayback.PrintOperatorLog(log, PbMode.RemoteIPCamMode);
        }

        #endregion

        /// <summary>
        /// Receives every SendCommand reply of this panel on the SDK's thread and runs it
        /// synchronously on the UI thread through Dispatcher.Invoke. Each reply refreshes the
        /// camera info of the selected tile, passes start, control, return-live and speed replies
        /// to their handlers, and re-enables both main panels for all command types except
        /// CMD_RETURN_LIVE and CMD_SET_VIDEO_CH.
        /// </summary>
        public static void SendCommandCallback(IntPtr pParam, int index, int cmdType, bool bResult, IntPtr retInfo, int error_no)
        {
            RemotePbStackPanel stacPanel = Instance;
            stacPanel.Dispatcher.Invoke(() =>
            {
                DisplayGrid grid = stacPanel.tabItemPlayback.PlaybackDisplayGrid;
                if (grid.SelectedDisplayContent != null)
                {
                    RemotePbExpanderContent.Instance.SetCurSelCamera(grid.SelectedDisplayContent.nViewOrder, TabItemPlayback.Instance.RemoteCamInfo);
                }
                COMMAND_TYPE commandType = (COMMAND_TYPE)cmdType;
                switch (commandType)
                {
                    case COMMAND_TYPE.CMD_PB_START:
                        // The whole panel is enabled again after start and control replies.
                        instance.IsEnabled = true;
                        stacPanel.OnStartPlayback_Normal(pParam, index, bResult, retInfo, error_no);
                        RemotePbExpanderContent.Instance.IsChangeDateByMouse = false;
                        stacPanel.IsUserSearchTime = false;
                        stacPanel.tabItemPlayback.SetCamInfoVisual(PbMode.RemotePbMode, false);
                        break;
                    case COMMAND_TYPE.CMD_PLAY_EVENT:
                        stacPanel.OnStartPlayback_Event(pParam, index, bResult, retInfo, error_no);
                        stacPanel.tabItemPlayback.SetCamInfoVisual(PbMode.RemotePbMode, false);
                        break;
                    case COMMAND_TYPE.CMD_PB_CONTROL:
                        instance.IsEnabled = true;
                        stacPanel.OnDoPbControl(pParam, index, bResult, retInfo, error_no);
                        break;
                    case COMMAND_TYPE.CMD_RETURN_LIVE:
                        stacPanel.OnReturnLive(pParam, index, bResult, retInfo, error_no);
                        break;
                    case COMMAND_TYPE.CMD_PB_SET_SPEED:
                        stacPanel.OnReturnSetSpeed(pParam, index, bResult, retInfo, error_no);
                        break;
                }
                if (commandType != COMMAND_TYPE.CMD_RETURN_LIVE && commandType != COMMAND_TYPE.CMD_SET_VIDEO_CH)
                {
                    RemotePbExpanderContent.Instance.MainPanel.IsEnabled = true;
                    stacPanel.MainPanel.IsEnabled = true;
                }
            });
        }
        /// <summary>
        /// Handles the day-playback start reply. If the tab was left meanwhile, the site is sent
        /// back to live; a failure restores the stopped state and tells a bookmark replay it
        /// failed. On success the site is marked playing, streams and decoders are set, and the
        /// one-second device-time polling starts if it is not running.
        /// </summary>
        private void OnStartPlayback_Normal(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            remotePbExpanderContent.StopCanvasLoading();
            bStartNormal = false;
            if (!tabItemPlayback.IsTabSelected())
            {
                DoReturnLive();
                return;
            }
            if (!bResult)
            {
                if (IsReplayFromBk)
                {
                    BookmarkWindow.Instance.TryReplayFail();
                }
                InitStopInfo();
                return;
            }
            if (IsReplayFromBk)
            {
                // A successful bookmark replay resets zoom to 0 and the slider to 0, then closes
                // the bookmark window.
                ZoomSlider.Value = 0;
                PbSlider.Value = 0;
                IsReplayFromBk = false;
                BookmarkWindow.Instance.Close();
            }
            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            SiteInfo site = SiteManager.GetSitefromUID(uid);
            if (site != null)
            {
                site.IsPbPlaying = true;
            }
            // From here the session counts as running and unpaused, and any seek is complete.
            tabItemPlayback.bPaused = false;
            bStop = false;
            bSetTargetTime = false;
            SetPbStreamAndDecoder(true);
            tabItemPlayback.PrintOperatorLog(OperatorLog.START_PB_REMOTE, PbMode.RemotePbMode, GetCurrentPbType());
            if (SetInfo_Timer == null)
            {
                SetInfo_Timer = new System.Windows.Threading.DispatcherTimer();
                SetInfo_Timer.Interval = TimeSpan.FromSeconds(1);
                SetInfo_Timer.Tick += SetRemotePBInfo;
                lCurTime = 0;
                SetInfo_Timer.Start();
            }
        }
        /// <summary>
        /// Handles the event-playback start reply; it mirrors OnStartPlayback_Normal but starts no
        /// time polling, turns on audio and shows the event time text.
        /// </summary>
        private void OnStartPlayback_Event(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            // If the user left the tab while the event was starting, the device is sent back to
            // live instead.
            if (!tabItemPlayback.IsTabSelected())
            {
                DoReturnLive();
                return;
            }
            if (!bResult)
            {
                if (IsReplayFromBk)
                {
                    BookmarkWindow.Instance.TryReplayFail();
                }
                InitStopInfo();
                return;
            }
            if (IsReplayFromBk)
            {
                IsReplayFromBk = false;
                BookmarkWindow.Instance.Close();
            }
            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            SiteInfo site = SiteManager.GetSitefromUID(uid);
            if (site != null)
            {
                site.IsPbPlaying = true;
            }
            tabItemPlayback.bPaused = false;
            bStop = false;
            bSetTargetTime = false;

            // The calendar date and the slider show the event's trigger time, which
            // EventTimeText reads (PbSlider_ValueChanged).
            RemoteEventItem item = EventListView.SelectedItem as RemoteEventItem;
            if (item != null)
            {
                DateTime dt = tabItemPlayback.ConvertFromUnixTimestamp(item.TriggerTime);
                remotePbExpanderContent.RemotePbCalendar.SelectedDate = dt.Date;
                PbSlider.Value = dt.TimeOfDay.TotalSeconds;
            }
            SetPbStreamAndDecoder(true);
            PlayAudio();
            tabItemPlayback.PrintOperatorLog(OperatorLog.START_PB_REMOTE, PbMode.RemotePbMode, GetCurrentPbType());
            EventTimeText.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Mutes every channel of the site, then plays audio on the tile the grid marks as its
        /// audio tile, if any.
        /// </summary>
        private void PlayAudio()
        {
            int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
            DisplayGrid grid = tabItemPlayback.PlaybackDisplayGrid;
            if (grid != null && grid.PlayAudioDisplayContent != null)
            {
                grid.MuteAllAudio(uid);
                grid.PlayAudioDisplayContent.IsPlayAudio = true;
                grid.PlayAudio(grid.PlayAudioDisplayContent, null);
            }
        }
        /// <summary>
        /// Handles replies to DoPbControl. pParam is the block DoPbControl filled with the control
        /// code; a failed pause only clears bDoStopping. A successful pause stops the tiles, marks
        /// the site not playing and restarts playback in the flagged direction, while fast-play
        /// replies set the direction flags and log.
        /// </summary>
        private void OnDoPbControl(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            PB_CONTROL controlType = (PB_CONTROL)Marshal.ReadInt32(pParam);
            if (!bResult)
            {
                if (controlType == PB_CONTROL.PB_PAUSE)
                {
                    bDoStopping = false;
                }
                return;
            }
            // retInfo holds the device's signed speed. The log maps 1, 2, 4 to 1, 2, 3 and -1, -2,
            // -4 to -1, -2, -3; its sign keeps the speed buttons in the playing direction. A pause
            // sets it back to 1.
            int speed = Marshal.ReadInt32(retInfo);
            // Example: speed 4 gives (int)log2(4) + 1 = 3; speed -2 gives -(int)log2(2) - 1 = -2.
            if (speed >= 0)
            {
                iPlaySpeed = (int)Math.Log(speed, 2) + 1;
            }
            else
            {
                iPlaySpeed = -1 * (int)Math.Log(-1 * speed, 2) - 1;
            }
            switch (controlType)
            {
                case PB_CONTROL.PB_PAUSE:
                    iPlaySpeed = 1;
                    foreach (DisplayContent dc in tabItemPlayback.PlaybackDisplayGrid.splitToolbar.GetDisplayContentList())
                    {
                        dc.Stop(true);
                    }
                    int uid = bChangeSite ? remotePbExpanderContent.GetPreSiteUid() : SiteUid;
                    SiteInfo site = SiteManager.GetSitefromUID(uid);
                    if (site != null)
                    {
                        site.IsPbPlaying = false;
                    }
                    // Clearing this releases the wait in Play_Event.
                    bDoStopping = false;
                    // For a seek, StopPlaying kept the flags and InitStopInfo already set bStop,
                    // so these calls start a new session at the slider; in event mode the forward
                    // call plays the selected event.
                    if (bBackPlay)
                    {
                        BackPlay_Click(null, null);
                    }
                    if (bForwardPlay)
                    {
                        ForwardPlayBtn_Click(null, null);
                    }
                    break;
                case PB_CONTROL.PB_FASTBACKFORWARD:
                    bBackPlay = true;
                    bForwardPlay = false;
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_BACKWARD, PbMode.RemotePbMode, GetCurrentPbType());
                    break;
                case PB_CONTROL.PB_FASTFORWARD:
                    bBackPlay = false;
                    bForwardPlay = true;
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_FORWARD, PbMode.RemotePbMode, GetCurrentPbType());
                    break;
            }
            // Frees the code block allocated as ret_info in DoPbControl.
            Marshal.FreeHGlobal(pParam);
            // Fast-play replies leave the session unpaused; a pause keeps it paused.
            if (controlType != PB_CONTROL.PB_PAUSE)
            {
                tabItemPlayback.bPaused = false;
            }
        }
        /// <summary>
        /// Handles the return-to-live reply. The uid is the one DoReturnLive stored when it
        /// targeted the previous site. A failure marks the site not playing and tells the shown
        /// live view about the site; success continues a bookmark replay, restarts an event when
        /// bRestartPB asks for it, redraws the export range and starts a pending archive.
        /// </summary>
        private void OnReturnLive(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            int uid = bChangeSite ? startLiveUid : SiteUid;
            SiteInfo site = SiteManager.GetSitefromUID(uid);
            // Cleared for every reply so DoReturnLive can send again.
            bStartingLive = false;
            if (!bResult)
            {
                if (site != null)
                {
                    site.IsPbPlaying = false;
                }
                View showedView = ViewConfig.Instance.ShowedView;
                if (showedView != null)
                {
                    ViewConfig.Instance.ShowedView.SetLiveStreamAndDecoder(uid, false);
                    showedView.ChangeSiteStatus(uid, false);
                }
                return;
            }
            if (IsReplayFromBk)
            {
                BookmarkWindow.Instance.Replay_RemotePb();
                return;
            }
            if (bRestartPB && !bIsNormalPb)
            {
                bRestartPB = false;
                if (tabItemPlayback.IsTabSelected())
                {
                    ForwardPlayBtn_Click(null, null);
                }
            }
            bChangeSite = false;
            if (bInTimeSelectState)
            {
                DrawExportAdorner();
            }
            if (bArchiveAfterStop)
            {
                // The UI thread waits half a second before the archive starts.
                Thread.Sleep(500);
                PbDataArchiveStart();
            }
        }
        /// <summary>
        /// The device's speed step goes back into the slider, which becomes usable again.
        /// </summary>
        private void OnReturnSetSpeed(IntPtr pParam, int index, bool bResult, IntPtr retInfo, int error_no)
        {
            int speed = Marshal.ReadInt32(retInfo);
            SpeedSlider.Value = speed;
            SpeedSlider.IsEnabled = true;
        }
        /// <summary>
        /// Called by the SDK during archiving; BeginInvoke queues the values to the UI thread
        /// without waiting.
        /// </summary>
        public static void ArchiveResultCallback(int uid, int iPercentage, int result)
        {
            Instance.Dispatcher.BeginInvoke(new Action<int, int, int>((UID, Percent, Result) =>
            {
                Instance.ArchiveResult(UID, Percent, Result);
            }), uid, iPercentage, result);
        }
        /// <summary>
        /// Interprets archive progress and results. When a conversion follows the archive (MP4, AVI
        /// or DRV+ formats), archiving covers 0..50 of the shared progress: 80% from the SDK shows
        /// as 40, and ConvertCallback covers 50..100.
        /// </summary>
        public void ArchiveResult(int uid, int iPercentage, int result)
        {
            bool bLogError = true;
            bool bShowMessage = true;
            string sTitle = string.Format("Site {0} :\n", uid);
            string sMessage = "";
            string sSiteName = "--";
            string sType = "--";
            string sIP = "--";
            System.Drawing.Icon icon = null;
            SiteInfo site = SiteManager.GetSitefromUID(uid);
            if (site != null)
            {
                sIP = site.sIP;
                sSiteName = site.SiteName;
                // With a known site the title names it and its IP; otherwise it shows only the
                // uid.
                sTitle = string.Format("{0}( {1} ) :\n\n", sSiteName, sIP);
                sType = site.eType.ToString();
            }
            if (eAechiveOuputFomat == ARCHIVE_OUTPUTFORMAT.MP4 || eAechiveOuputFomat == ARCHIVE_OUTPUTFORMAT.AVI ||
                eAechiveOuputFomat == ARCHIVE_OUTPUTFORMAT.DRV_PLUS_AVI || eAechiveOuputFomat == ARCHIVE_OUTPUTFORMAT.DRV_PLUS_MP4)
            {
                iPercentage /= 2;
            }
            this.iPercentage = iPercentage;
            switch ((RECORD_CALLBACK_RESULT)result)
            {
                // An archive already running on the device: only the message is logged and shown,
                // nothing is reset.
                case RECORD_CALLBACK_RESULT.RECORD_ARCHIVE_ALREADY:
                    sMessage = (string)FindResource("ArchiveIsWorkingStr");
                    break;
                case RECORD_CALLBACK_RESULT.RECORD_ARCHIVE_FAILED:
                    sMessage = (string)FindResource("ArchiveFailStr");
                    ArchiveStartBtn.Visibility = Visibility.Visible;
                    ArchiveStopBtn.Visibility = Visibility.Collapsed;
                    archiveFileName = "";
                    SetArchiveAdornerStop();
                    break;
                case RECORD_CALLBACK_RESULT.RECORD_ARCHIVE_CONNECTIONFULL:
                    sMessage = (string)FindResource("ArchiveFailConFullStr");
                    ArchiveStartBtn.Visibility = Visibility.Visible;
                    ArchiveStopBtn.Visibility = Visibility.Collapsed;
                    archiveFileName = "";
                    SetArchiveAdornerStop();
                    break;
                // Completion of the archive: with DRV only, the success message and reset follow
                // at once; otherwise a conversion starts and ConvertCallback reports the end.
                case RECORD_CALLBACK_RESULT.RECORD_ARCHIVE_FINISH:
                    bShowMessage = false;
                    SetExportProgress();
                    StatusText.Text = iPercentage.ToString() + "%";
                    if (!CheckConvertFile())
                    {
                        sMessage = (string)FindResource(bIsNormalPb ? "FinishArchiveStr" : "FinishEventArchiveStr");
                        bLogError = false;
                        bShowMessage = true;
                        icon = System.Drawing.SystemIcons.Information;
                        ArchiveStartBtn.Visibility = Visibility.Visible;
                        ArchiveStopBtn.Visibility = Visibility.Collapsed;
                        archiveFileName = "";
                        SetArchiveAdornerStop();
                    }
                    break;
                // Progress only updates the display and returns before the site's archiving state
                // is touched.
                case RECORD_CALLBACK_RESULT.RECORD_ARCHIVE_STARTED:
                case RECORD_CALLBACK_RESULT.RECORD_ARCHIVE_PERCENTAGE:
                    SetExportProgress();
                    StatusText.Text = iPercentage.ToString() + "%";
                    return;
                // A break is logged without a dialog; what was archived is still converted when
                // the format asks for it.
                case RECORD_CALLBACK_RESULT.RECORD_ARCHIVE_BREAK:
                    bShowMessage = false;
                    sMessage = (string)FindResource("BreakArchiveStr");
                    if (!CheckConvertFile())
                    {
                        ArchiveStartBtn.Visibility = Visibility.Visible;
                        ArchiveStopBtn.Visibility = Visibility.Collapsed;
                        archiveFileName = "";
                        SetArchiveAdornerStop();
                    }
                    break;
                default:
                    bShowMessage = false;
                    break;
            }
            // Every result that gets here clears the site's archiving mark and re-enables the menu
            // bar, even when a conversion has just started.
            if (site != null)
            {
                site.IsArchiving = false;
                ((MainWindow)Application.Current.MainWindow).MenuToolBar.IsEnabled = true;
            }
            // Only results with a message are logged, so unknown result codes leave no log entry.
            if (sMessage.Length != 0)
            {
                VMSLog.Instance.AddOperatorLogItem(eTabName.Playback, sSiteName, sType, sMessage, false, sIP, bLogError);
            }
            if (bShowMessage)
            {
                tabItemPlayback.ShowMessageBox(sTitle + sMessage, icon);
            }
        }
        /// <summary>
        /// pTarget's integer value is passed on as the site uid; there is no file name for MP4.
        /// </summary>
        public static void ConvertMP4Callback(IntPtr pParam, IntPtr pTarget, int iPercentage, int iResult)
        {
            Instance.Dispatcher.BeginInvoke(new Action<int, int, int>((UID, percentage, Result) =>
            {
                Instance.ConvertCallback(UID, percentage, Result, null);
            }), pTarget.ToInt32(), iPercentage, iResult);
        }
        /// <summary>
        /// The ANSI file name is copied into a managed string while the callback is still running,
        /// so the queued work does not read the native pointer later.
        /// </summary>
        public static void ConvertAVICallback(IntPtr pParam, IntPtr pTarget, int iPercentage, int iResult, IntPtr fileName)
        {
            Instance.Dispatcher.BeginInvoke(new Action<int, int, int, string>((UID, percentage, Result, fName) =>
            {
                Instance.ConvertCallback(UID, percentage, Result, fName);
            }), pTarget.ToInt32(), iPercentage, iResult, Marshal.PtrToStringAnsi(fileName));
        }
        /// <summary>
        /// Interprets conversion progress and results: conversion covers the upper half of the
        /// progress, so 40% converted shows as 50 + 40 / 2 = 70. Success and failure of an AVI
        /// conversion delete the .drv and .idx sources; success, failure and break all reset the
        /// panel through SetArchiveAdornerStop.
        /// </summary>
        public void ConvertCallback(int UID, int iPercent, int iResult, string fileName)
        {
            bool bLogError = true;
            bool bShowMessage = false;
            string sTitle = string.Format("Site {0} :\n", UID);
            string sMessage = "";
            string sSiteName = "--";
            string sType = "--";
            string sIP = "--";
            System.Drawing.Icon icon = null;
            SiteInfo site = SiteManager.GetSitefromUID(UID);
            if (site != null)
            {
                sIP = site.sIP;
                sSiteName = site.SiteName;
                sTitle = string.Format("{0}( {1} ) :\n\n", sSiteName, sIP);
                sType = site.eType.ToString();
            }
            iPercentage = 50 + iPercent / 2;
            switch ((CONVERT_RESULT)iResult)
            {
                case CONVERT_RESULT.CONVERT_SUCCESS:
                    if (site != null)
                    {
                        site.IsArchiving = false;
                        ((MainWindow)Application.Current.MainWindow).MenuToolBar.IsEnabled = true;
                    }
                    if (eAechiveOuputFomat == ARCHIVE_OUTPUTFORMAT.AVI)
                    {
                        DeleteConvertedSourceFiles(fileName);
                    }
                    SetExportProgress();
                    StatusText.Text = iPercentage.ToString() + "%";
                    bLogError = false;
                    bShowMessage = true;
                    icon = System.Drawing.SystemIcons.Information;
                    sMessage = string.Format((string)FindResource("ConvertOkAndCreateX0Str"), "AVI");
                    archiveFileName = "";
                    SetArchiveAdornerStop();
                    break;
                // A converter already working: the message is only logged.
                case CONVERT_RESULT.CONVERT_ALREADYWORK:
                    sMessage = (string)FindResource("ConverterIsWorkingStr");
                    bShowMessage = false;
                    break;
                case CONVERT_RESULT.CONVERT_FAILED:
                    sMessage = (string)FindResource("ConvertFailStr");
                    bShowMessage = true;
                    if (eAechiveOuputFomat == ARCHIVE_OUTPUTFORMAT.AVI)
                    {
                        DeleteConvertedSourceFiles(fileName);
                    }
                    archiveFileName = "";
                    SetArchiveAdornerStop();
                    break;
                // Progress updates the display and returns before logging.
                case CONVERT_RESULT.CONVERT_PERCENTAGE:
                    SetExportProgress();
                    StatusText.Text = iPercentage.ToString() + "%";
                    return;
                case CONVERT_RESULT.CONVERT_BREAK:
                    bLogError = true;
                    sMessage = (string)FindResource("BreakConvertStr");
                    archiveFileName = "";
                    SetArchiveAdornerStop();
                    break;
            }
            if (iResult != 1)
            {
                ArchiveStartBtn.Visibility = Visibility.Visible;
                ArchiveStopBtn.Visibility = Visibility.Collapsed;
            }
            // Unlike ArchiveResult, every result reaching here is logged, even with an empty
            // message.
            VMSLog.Instance.AddOperatorLogItem(eTabName.Playback, sSiteName, sType, sMessage, false, sIP, bLogError);
            if (bShowMessage)
            {
                tabItemPlayback.ShowMessageBox(sTitle + sMessage, icon);
            }
        }
        /// <summary>
        /// Removes the archive's database files and the .drv and .idx files whose names contain the
        /// converted file's name, ignoring case. Attributes are reset to Normal first so read-only
        /// files can be deleted, and a file that cannot be deleted is skipped.
        /// </summary>
        private void DeleteConvertedSourceFiles(string fileName)
        {
            File.Delete(Path.Combine(sArchiveFolderPath, ".DB"));
            File.Delete(Path.Combine(sArchiveFolderPath, "RecordDB"));
            DirectoryInfo folder = new DirectoryInfo(sArchiveFolderPath);
            foreach (string extension in new string[] { ".drv", ".idx" })
            {
                string ext = extension;
                // A three-letter pattern such as "*.drv" also matches longer extensions that start
                // with it, so the exact extension is checked again.
                FileInfo[] files = folder.GetFiles("*" + ext).Where(p => p.Extension == ext).ToArray();
                foreach (FileInfo file in files)
                {
                    try
                    {
                        string name = Path.GetFileNameWithoutExtension(file.FullName);
                        if (name.IndexOf(fileName, 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            file.Attributes = FileAttributes.Normal;
                            File.Delete(file.FullName);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    
        /// <summary>
        /// Starts a drag on the bar like the canvas handler, but records the position relative to
        /// PbSliderCanvas.
        /// </summary>
        private void PlaybackBarStackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null && !site.IsArchiving && e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    Stream cursorStream = Application.GetResourceStream(
                       new Uri("/Resources/grabbing.cur", UriKind.RelativeOrAbsolute)).Stream;
                    PlaybackBarStackPanel.Cursor = new Cursor(cursorStream);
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
        /// Ends a bar drag. While playing, the drag becomes a seek at once: bSetTargetTime is
        /// raised, the session is paused with tiles kept, and the pause reply restarts playback at
        /// the slider. bDragging is cleared last so device time cannot move the slider in between.
        /// </summary>
        private void PlaybackBarStackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null && !site.IsArchiving)
            {
                try
                {
                    Stream cursorStream = Application.GetResourceStream(
                       new Uri("/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream;
                    PlaybackBarStackPanel.Cursor = new Cursor(cursorStream);
                }
                catch
                {
                }
                Mouse.Capture(null);

                canvasMouseDown_X = -1;

                if (!bStop)
                {
                    bSetTargetTime = true;
                    StopPlaying(true);
                }
                bDragging = false;
            }
        }

        /// <summary>
        /// Drags the bar: moving left shows later times, moving right earlier ones, measured
        /// against PbSliderCanvas and re-anchored after each step.
        /// </summary>
        private void PlaybackBarStackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null && !site.IsArchiving && e.LeftButton == MouseButtonState.Pressed)
            {
                Mouse.Capture(sender as IInputElement);
                if (!PbSliderCanvas.IsEnabled || !bCanvasMouseDown)
                {
                    return;
                }
                Point newPos = Mouse.GetPosition(PbSliderCanvas);
                if (newPos.X - canvasMouseDown_X < 0)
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
        /// Shows the time-line help image in a message box.
        /// </summary>
        private void helpBtn_Click(object sender, RoutedEventArgs e)
        {
            CustomizeMessageBox CMB = new CustomizeMessageBox("");
            CMB.Title = "Time Line Help";
            CMB.MessageText.Visibility = Visibility.Collapsed;
            BitmapImage bi = new BitmapImage(new Uri("/Images/pb_help_info.png", UriKind.RelativeOrAbsolute));
            CMB.ImageIcon.Source = bi;
            // BitmapImage reports its size in 1/96-inch units; multiplying by DPI / 96 sizes the
            // image at one unit per image pixel.
            CMB.ImageIcon.Width = bi.Width * bi.DpiX / 96.0;
            CMB.ImageIcon.Height = bi.Height * bi.DpiY / 96.0;
            CMB.ShowDialog();
        }
        /// <summary>
        /// Plays backward in day mode: from a stop it starts a new session from the slider, and
        /// while playing forward it sends the fast-backward command. In event mode only the button
        /// images change.
        /// </summary>
        public void BackPlay_Click(object sender, RoutedEventArgs e)
        {
            PauseButton.Content = FindResource("_Pause");
            PlayButton.Content = FindResource("_Play");
            RewindButton.Content = FindResource("_RewindPress");
            if(bIsNormalPb)
            {
                if(bStop)
                {
                    bBackPlay = true;
                    bForwardPlay = false;
                    StartRemotePlayback_Normal();
                }
                else
                {
                    if((!bBackPlay) && bForwardPlay)
                    {
                        DoPbControl(PB_CONTROL.PB_FASTBACKFORWARD);
                    }
                }
            }
           
        }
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
                    return (int)Math.Abs(SpeedSlider.Value) + 1;
                }
            }
        }

        private float getUISpeed()
        {
            float fSpeed = -1;
            switch (Convert.ToInt32(SpeedSlider.Value)) 
            {
                case 2:
                    fSpeed = 4;
                    break;
                case 1:
                    fSpeed = 2;
                    break;
                case 0:
                    fSpeed = 1;
                    break;
                case -1:
                    fSpeed = 0.5f;
                    break;
                case -2:
                    fSpeed = 0.25f;
                    break;
                default:
                    fSpeed = -1;
                    break;
            }
            
            
            return fSpeed;
        }
        /// <summary>
        /// Plays forward: in day mode it starts from the slider when stopped or switches a backward
        /// playback to forward; in event mode it plays the selected event when stopped.
        /// </summary>
        public void ForwardPlayBtn_Click(object sender, RoutedEventArgs e)
        {
            PauseButton.Content = FindResource("_Pause");
            PlayButton.Content = FindResource("_PlayPress");
            RewindButton.Content = FindResource("_Rewind");
            if(bIsNormalPb)
            {
                if(bStop)
                {
                    bBackPlay = false;
                    bForwardPlay = true;
                    StartRemotePlayback_Normal();
                }
                else
                {
                    if(bBackPlay && !bForwardPlay)
                    {
                        DoPbControl(PB_CONTROL.PB_FASTFORWARD);
                    }
                }
            }
            else if (bStop)
            {
                // Event mode plays the event selected in the list.
                Play_Event();
            }
        }

        private void TimeSelectBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            TimeSelectBtn.Cursor = Cursors.Hand;
        }
         /// <summary>
         /// True between press and release of the time-select button; mouse moves then redraw the
         /// selection.
         /// </summary>
         bool bClickTimeSelectBtn = false;
        /// <summary>
        /// True while an export range is drawn on the bar; DVR and old NVR archives need it, and
        /// slider, zoom and day changes redraw the range while it is set.
        /// </summary>
        public bool bInTimeSelectState = false;

        private void TimeSelectBtn_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Ignored while archiving, so the selected range cannot change during an export.
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if(site != null)
            {
                if (!site.IsArchiving && bClickTimeSelectBtn)
                {
                    DrawTimeSelectAdorner();
                }
            }
        }

        private void TimeSelectBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null)
            {
                if (!site.IsArchiving)
                {
                    // The cursor is hidden while the selector follows the mouse.
                    TimeSelectBtn.Cursor = Cursors.None;
                    bClickTimeSelectBtn = true;
                    DrawTimeSelectAdorner();
                }
            }
        }

        private void TimeSelectBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if (site != null)
            {
                if (!site.IsArchiving)
                {
                    TimeSelectBtn.Cursor = Cursors.Hand;
                    bClickTimeSelectBtn = false;
                    // Releasing removes the time-select marker but keeps the export range and its
                    // adorner.
                    ClearTimeSelectAdorner();
                }
            }
        }
        /// <summary>
        /// Layers the two adorners were last added to; the clear methods remove every adorner of
        /// their element from them.
        /// </summary>
        System.Windows.Documents.AdornerLayer timeSelectAdornerLayer;
        System.Windows.Documents.AdornerLayer exportAdornerLayer;

        /// <summary>
        /// Draws the time-select marker and derives the export range from the pointer: the
        /// pointer's offset from the middle of the display grid's width, scaled by the span shown
        /// at this zoom, is added to the slider time, and the range reaches one sixteenth of that
        /// span on either side. Example with PB_SLIDER_DAYS 1, width 1000, zoom 1, pointer 750 and
        /// slider 43200: centre 0.25 × 86400 + 43200 = 64800 (18:00), range 16:30 to 19:30.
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

            // convert mouse position to time
            if ((Mouse.GetPosition(PlaybackBarStackPanel).X - 15) >= 0)
            {
                if ((Mouse.GetPosition(PlaybackBarStackPanel).Y + 25) >= 0)
                {
                    double PboneDayTotalSecs = tabItemPlayback.PB_SLIDER_DAYS * PB_SLIDER_SECONDS;
                    double PbBarWidth = tabItemPlayback.PlaybackDisplayGrid.ActualWidth;
                    double adornerCenterX = Mouse.GetPosition(PlaybackBarStackPanel).X - 15;
                    double adornerCenterSec = (adornerCenterX - PbBarWidth / 2) / PbBarWidth * PboneDayTotalSecs / zoomRatio + PbSlider.Value;
                    double adornerStartSec = (adornerCenterSec - PboneDayTotalSecs / zoomRatio / 2 / 8);
                    double adornerEndSec = (adornerCenterSec + PboneDayTotalSecs / zoomRatio / 2 / 8);
                    remotePbExpanderContent.PlaybackArchiveStartTime.Value =
                        remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(adornerStartSec);
                    remotePbExpanderContent.PlaybackArchiveEndTime.Value =
                        remotePbExpanderContent.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(adornerEndSec);
                    DrawExportAdorner();
                    bInTimeSelectState = true;
                }
                else
                {
                    bInTimeSelectState = false;
                }
            }
            else
            {
                bInTimeSelectState = false;
            }
        }
        /// <summary>
        /// Draws the export range from the expander's start and end times at the current zoom,
        /// replacing any earlier one, so at most one export adorner exists.
        /// </summary>
        public void DrawExportAdorner()
        {
            ClearExportAdorner();
            exportAdornerLayer = AdornerLayer.GetAdornerLayer(PlaybackBarStackPanel);
            if (exportAdornerLayer != null)
            {
                ExportAdorner ExportAdorner = new ExportAdorner(PlaybackBarStackPanel ,
                    remotePbExpanderContent.PlaybackArchiveStartTime.Value.Value,
                    remotePbExpanderContent.PlaybackArchiveEndTime.Value.Value, zoomRatio);
                exportAdornerLayer.Add(ExportAdorner);
            }
        }
        private void ClearTimeSelectAdorner()
        {
            if (timeSelectAdornerLayer != null)
            {
                //see if this adorner is in this layer
                Adorner[] adornerList = timeSelectAdornerLayer.GetAdorners(tabItemPlayback.MainPlaybackGrid);
                if (adornerList != null)
                {                    
                    foreach (Adorner ada in adornerList)
                    {
                        timeSelectAdornerLayer.Remove(ada);
                    }
                }
            }
        }
        public void ClearExportAdorner()
        {
            if (exportAdornerLayer != null)
            {
                //see if this adorner is in this layer
                Adorner[] adornerList = exportAdornerLayer.GetAdorners(PlaybackBarStackPanel);
                if (adornerList != null)
                {
                    foreach (Adorner ada in adornerList)
                    {
                        exportAdornerLayer.Remove(ada);
                    }
                }
            }
        }

        /// <summary>
        /// These preview handlers pass the press to the tab before the button's Click runs.
        /// </summary>
        private void BackwardBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            tabItemPlayback.ChangeExpanderWhileArchving(e);
        }

        private void BackPlayBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            tabItemPlayback.ChangeExpanderWhileArchving(e);
        }

        private void PreviousBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            tabItemPlayback.ChangeExpanderWhileArchving(e);
        }

        private void ForwardPlayBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            tabItemPlayback.ChangeExpanderWhileArchving(e);
        }

        private void ForwardBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            tabItemPlayback.ChangeExpanderWhileArchving(e);
        }

        /// <summary>
        /// Removes the selected export range, only while the site is not archiving.
        /// </summary>
        private void ArchiveClearBtn_Click(object sender, RoutedEventArgs e)
        {
            SiteInfo site = SiteManager.GetSitefromUID(SiteUid);
            if(site != null)
            {
                if(!site.IsArchiving)
                {
                    if(bInTimeSelectState)
                    {
                        ClearExportAdorner();
                        bInTimeSelectState = false;
                    }
                }
            }
        }
    }
}
