/*
 * Plays recorded local DRV files picked in a list view through the native playback layer reached
 * via LocalPbStackPanel, and exports selected files to MP4 through FileConverter. Play starts at
 * the lowest selected index. StartDrvPlayback copies a one-file list into unmanaged memory and
 * starts playback with a static callback, and StartLocalFilePbCallback moves each native event
 * onto the UI thread. There, START_PB_SUCCESS sets up channels and the display, TIME_SLIDER_SYNC
 * moves the position slider, and PLAYBACK_FINISH either resets to idle or starts the next or
 * previous selected file. Shared flags such as bDoStopping, bChangeFile, bFileToEnd, bClickStopBtn
 * and bChangeToNext carry the user's intent from button handlers, across the asynchronous stop, to
 * that finish event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;
using VMS.ChromeTab;
using VMS.CustomizeUtility.DisplayGrid;

namespace VMS.TabItems.Playback
{
	public partial class LocalFilePbStackPanel : UserControl
	{
		/// <summary>
		/// Backing field for Instance; the constructor overwrites it with each new panel, and the
		/// static native callbacks reach the panel only through it.
		/// </summary>
		private static LocalFilePbStackPanel instance = null;
		/// <summary>
		/// When true, OnStartPbSuccess fills the UI from the bookmark selected in BookmarkWindow;
		/// both start outcomes clear it again.
		/// </summary>
		public bool IsReplayFromBk { get; set; }

		public static LocalFilePbStackPanel Instance
		{
			get
			{
				// Creates a panel only when none has been constructed yet.
				return instance ?? (instance = new LocalFilePbStackPanel());
			}
		}

		/// <summary>
		/// Channel count reported by the native start info; it picks the split mode and is reset to
		/// 0 by InitInfoAfterStop.
		/// </summary>
		public int CurPbMaxChNum { get; set; }

		public bool IsPlaying
		{
			get { return this.bIsPlaying; }
            set { this.bIsPlaying = value; }
		}
		TabItemPlayback tabItemPlayback;
		LocalFilePbExpanderContent localFilePbExpanderContent;
		/// <summary>
		/// Reference width that the fixed column widths in LocalFilePbListView_SizeChanged are
		/// scaled against.
		/// </summary>
		double EVENT_LIST_VIEW_WIDTH = 760.0d;
		string deviceTypeStr;
		string siteNameStr;
		/// <summary>
		/// Header and adorner of the current sort; both are null until the first header click and
		/// are always set together.
		/// </summary>
		GridViewColumnHeader curSortCol = null;
		SortAdorner curAdorner = null;
		/// <summary>
		/// Holds the structs built during export so their unmanaged Filename strings can be freed
		/// once the converter call returns.
		/// </summary>
		List<CMSSDK.stFileInfo> FileInfoList = new List<CMSSDK.stFileInfo>();
		//Display Mouse Position
		private DispatcherTimer imagePreviewTimer;
		/// <summary>
		/// Last mouse X over the position slider; -1 while the mouse is outside it.
		/// </summary>
		private double pbMouse_X = -1;
		private DateTime selectDateTime;
		/// <summary>
		/// Bound to the time text; LocalFilePbSlider_ValueChanged advances it by each slider delta,
		/// and it is null until the first InitPlayTimeUI.
		/// </summary>
		LocalFilePbPlayingTime curPlayTime = null;
		/// <summary>
		/// Guard that makes a repeated PlayBtn_Click return while one is still running.
		/// </summary>
		bool bClickPlayBtn = false;
		bool bIsPlaying = false;
		/// <summary>
		/// Set when Back or Forward play is pressed during a stop; the PLAYBACK_FINISH handler then
		/// clears it and calls ForwardPlayBtn_Click.
		/// </summary>
		public bool bRestartPB = false;

		int curPlayIndex = 0; // What the index in Local File List(ListView)
		int selectedItemCount = 0; // How many items are selected in Local File List(ListView).
		/// <summary>
		/// Lowest and highest selected list indices at play start; sequential stepping never goes
		/// past them.
		/// </summary>
		int firstItemIndex = 0;
		int lastItemIndex = 0;
		/// <summary>
		/// True from StopPlaying until InitInfoAfterStop or the file-switch branch of
		/// PLAYBACK_FINISH clears it; it blocks repeated stops, new plays and the Forward button.
		/// </summary>
		bool bDoStopping = false;

		/// <summary>
		/// Unmanaged file array handed to the native start; START_PB_FAILED frees it.
		/// </summary>
		IntPtr pFileList = IntPtr.Zero;
		/// <summary>
		/// Unix seconds of the current file's start; a seek target is this plus the slider's whole
		/// seconds.
		/// </summary>
		long tFileStartTime = 0;
		/// <summary>
		/// Set by the Stop button so PLAYBACK_FINISH resets to idle instead of moving to another
		/// file.
		/// </summary>
		bool bClickStopBtn = false;
		/// <summary>
		/// Set when the slider reaches the end, or the start while reversing, so PLAYBACK_FINISH
		/// treats the stop as the end of the file and moves on.
		/// </summary>
		bool bFileToEnd = false;
		/// <summary>
		/// Whether another selected file was found and should be started after the current one
		/// stops.
		/// </summary>
		bool bChangeFile = false;
		/// <summary>
		/// Direction for the next automatic file change, captured in ClearDisplayInfo from the
		/// speed slider's sign.
		/// </summary>
		bool bChangeToNext = false;
		bool bDragging = false;
		/// <summary>
		/// Whole second of the last seek or sync; a mouse press on the slider at this same second
		/// sends no seek.
		/// </summary>
		long preTargetTime = 0;

		List<LocalCameraData> listCameraData = new List<LocalCameraData>();
		/// <summary>
		/// Last signed speed taken from the speed slider; positive plays forward and negative plays
		/// backward.
		/// </summary>
		int iPlaySpeed = 1;
		/// <summary>
		/// True while the hover preview is shown; mouse movement clears it so the next timer tick
		/// can show the preview again.
		/// </summary>
		bool bShowingPreview = false;
		double leftValidX;
		double rightValidX;
		Point preMousePos = new Point();

		public IntPtr PFileList
		{
			get { return this.pFileList; }
			set { this.pFileList = value; }
		}

		/// <summary>
		/// The slider's press handler is registered with handledEventsToo set, so it runs even for
		/// presses the slider has already marked handled.
		/// </summary>
		public LocalFilePbStackPanel()
		{
			InitializeComponent();
			LocalFilePbStackPanel.instance = this;

			//Init MousePosition Bar
			LocalFilePbSlider.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(PbSlider_PreviewMouseDown), true);
		}

		/// <summary>
		/// Fills an empty export path with the default archive folder and creates the one-second
		/// preview timer. The timer is only started by PbSlider_MouseEnter, and the enter and leave
		/// handlers do nothing until it exists.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			ArchivePathSelectBox archivePathSelectBox = ConvertPathStackPanel.Children.OfType<ArchivePathSelectBox>().FirstOrDefault();

			if (archivePathSelectBox != null)
			{
				string path = archivePathSelectBox.PathTextBox.Text;
				if (string.IsNullOrEmpty(path))
				{
					archivePathSelectBox.PathTextBox.Text = MainWindow.sArchiveFolder;
				}
			}

			this.imagePreviewTimer = new System.Windows.Threading.DispatcherTimer();
			this.imagePreviewTimer.Tick += new EventHandler(ImagePreviewTimer_Tick);
			this.imagePreviewTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
		}

		public bool IsDoStopping
		{
			get { return bDoStopping; }
		}

		/// <summary>
		/// Does nothing without a playback tab or while a stop is already running. It unchecks the
		/// play button unless playback is paused or the main window is closing. Only when playing
		/// does it blank every valid display and ask the native layer to stop; the rest of the
		/// teardown happens in the PLAYBACK_FINISH callback.
		/// </summary>
		public void StopPlaying(bool bCloseMainWindow = false)
		{
			if (tabItemPlayback == null) return;
			if (bDoStopping) return;

			if (!tabItemPlayback.bPaused && !bCloseMainWindow)
			{
				LocalFilePbPlayBtn.IsChecked = false;
			}

			if (bIsPlaying == true)
			{
				// Set before the native call so any nested call returns early at the guard above.
				bDoStopping = true;
				foreach (DisplayContent item in tabItemPlayback.PlaybackDisplayGrid.splitToolbar.GetDisplayContentList())
				{
					if (item.IsChInfoValid)
					{
						item.IsPlayAudio = false;
						item.Reset();
					}
				}
				tabItemPlayback.PlaybackDisplayGrid.PlayAudioDisplayContent = null;
				try
				{
					LocalPbStackPanel.StopPlayback(bCloseMainWindow);
				}
				catch (Exception)
				{
					Console.WriteLine("LocalPbStackPanel.StopPlayback Exception");
				}
				this.BarTimePanel.Visibility = Visibility.Hidden;
				tabItemPlayback.SetCamInfoVisual(PbMode.LocalFilePbMode, true);
			}
		}

		/// <summary>
		/// Pauses playback if it is running and blanks every display that holds channel info.
		/// PLAYBACK_FINISH calls it before ChangePlayingFile, which relies on the direction it
		/// stores.
		/// </summary>
		public void ClearDisplayInfo()
		{
			if (tabItemPlayback == null) return;
			{
				// The direction must be read before the speed slider is set to 0 below. A speed of
				// zero or more means move to the next file; negative means move to the previous
				// one.
				if (LocalFilePbSpeedSlider.Value >= 0)
					bChangeToNext = true;
				else
					bChangeToNext = false;
			}

			if (!tabItemPlayback.bPaused)
			{
				LocalFilePbSpeedSlider.Value = 0;
				tabItemPlayback.bPaused = true;
				LocalFilePbPlayBtn.IsChecked = false;
			}
			foreach (DisplayContent item in tabItemPlayback.PlaybackDisplayGrid.splitToolbar.GetDisplayContentList())
			{
				if (item.IsChInfoValid)
				{
					item.SetInfoEmpty();
					item.SetDisconnectedUI();
				}
			}

		}

		/// <summary>
		/// Returns every control and flag to the idle state. It is called on start failure, on
		/// finish with no further file, and when another playback mode has taken over.
		/// tabItemPlayback must be set, since it is dereferenced below.
		/// </summary>
		public void InitInfoAfterStop()
		{
			LocalFilePbSlider.Value = 0;
			LocalFilePbSlider.IsEnabled = false;
			LocalFilePbSliderTimeText.Text = "";
			LocalFilePbPlayBtn.IsChecked = false;
			LocalFilePbSpeedSlider.Value = 0;
			bFileToEnd = false;
			bIsPlaying = false;
			bDoStopping = false;
			bChangeFile = false;
			bClickStopBtn = false;
			tabItemPlayback.bPaused = true;
			CurPbMaxChNum = 0;
			LocalFilePbStopBtn.IsEnabled = false;
			LocalFilePbStopBtn.Opacity = 0.5;
			LocalFilePbListView.Background = null;
			LocalFilePbListView.SelectionMode = SelectionMode.Single;
			LocalFilePbListView.IsEnabled = true;
			tabItemPlayback.LocalFileCamInfo.ResetInfo();
			listCameraData.Clear();
			try
			{
				// curPlayIndex can point past the end if the list was rebuilt, so any failure here
				// is only traced.
				if (0 != LocalFilePbListView.Items.Count)
				{
					((LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex]).Playing = false;
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.ToString());
			}
		}

		#region ListView changed

		/// <summary>
		/// Scales five fixed widths by the usable width. For example, a 1000-pixel list with a
		/// 17-pixel scrollbar gives 983, so the first column gets 983 × 160 / 760 ≈ 207. The view
		/// must be a GridView with at least five columns.
		/// </summary>
		private void LocalFilePbListView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			GridView gView = LocalFilePbListView.View as GridView;
			double totalWidth = LocalFilePbListView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
			double[] userWidth = new double[] { 160.0d, 130.0d, 200.0d, 140.0d, 140.0d };

			for (int i = 0; i < userWidth.Count(); ++i)
			{
				gView.Columns[i].Width = totalWidth * userWidth[i] / EVENT_LIST_VIEW_WIDTH;
			}
		}

		private void LocalFilePbListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		/// <summary>
		/// Sorting is refused while playing, because curPlayIndex, firstItemIndex and lastItemIndex
		/// are positions in the sorted Items view and would then point at other files.
		/// </summary>
		private void EventSortClick(object sender, RoutedEventArgs e)
		{
			if (bIsPlaying)
			{
				return;
			}

			GridViewColumnHeader header = sender as GridViewColumnHeader;

			string sortBy = header.Tag as string;
			if (curSortCol != null)
			{
				AdornerLayer.GetAdornerLayer(curSortCol).Remove(curAdorner);
				LocalFilePbListView.Items.SortDescriptions.Clear();
			}

			// A click on the header already sorted ascending turns it descending; any other click
			// sorts ascending. So clicking Name twice gives ascending, then descending, then
			// ascending again.
			ListSortDirection newDir = ListSortDirection.Ascending;
			if (curSortCol == header && curAdorner.Direction == newDir)
				newDir = ListSortDirection.Descending;

			curSortCol = header;
			curAdorner = new SortAdorner(curSortCol, newDir);
			AdornerLayer.GetAdornerLayer(curSortCol).Add(curAdorner);
			LocalFilePbListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
		}

		/// <summary>
		/// Clears the sort and its arrow, but keeps curSortCol, so the next header click still
		/// compares against it.
		/// </summary>
		public void RemoveSortAdorner()
		{
			if (curSortCol != null)
			{
				AdornerLayer.GetAdornerLayer(curSortCol).Remove(curAdorner);
				LocalFilePbListView.Items.SortDescriptions.Clear();
			}
		}

		#endregion

		/// <summary>
		/// The slider's sign is the direction and its size the speed; 0 (paused or stopped) sends
		/// nothing. START_PB_SUCCESS applies it again, for a start that was still pending.
		/// </summary>
		private void SpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The handler reads the slider itself rather than the event args, which is why the
			// start callback can call it with nulls.
			if (!bIsPlaying || LocalFilePbSpeedSlider.Value == 0)
				return;
			iPlaySpeed = (int)LocalFilePbSpeedSlider.Value;
			try
			{
				// Direction is sent first, then the magnitude; a value of -2 steps backward and
				// then sets speed 2.
				if (iPlaySpeed > 0)
					LocalPbStackPanel.playbackStepForward();
				else
					LocalPbStackPanel.playbackStepBackward();
				LocalPbStackPanel.playbackSetSpeed(Math.Abs(iPlaySpeed));
			}
			catch (Exception)
			{
				Console.WriteLine("LocalPbStackPanel.playbackSetSpeed Exception");
			}
		}

		/// <summary>
		/// When the tab requires a selected item for bookmarks, nothing happens without one.
		/// </summary>
		private void BookmarkBtn_Click(object sender, RoutedEventArgs e)
		{
			if (tabItemPlayback.IsMustSelectItemForBk && LocalFilePbListView.SelectedItem == null)
				return;

			tabItemPlayback.StartLocalFilePbBookmark();
		}

		/// <summary>
		/// Works only while playing and while the list is enabled, which it is not while a start or
		/// switch is still pending. It picks the nearest selected item below the current one, and
		/// the stop then makes PLAYBACK_FINISH start it.
		/// </summary>
		private void PreviousBtn_Click(object sender, RoutedEventArgs e)
		{
			if (bIsPlaying && LocalFilePbListView.IsEnabled)
			{
				tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_BEGIN, PbMode.LocalFilePbMode, PbType.Playback);

				LocalFilePbListView.IsEnabled = false; //Avoid single click on other file item to start new event.

				if (curPlayIndex != firstItemIndex)
				{
					bChangeFile = false;
					int pre = curPlayIndex;
					curPlayIndex = 0;
					foreach (LocalFilePbListViewItem Lfpbitem in LocalFilePbListView.SelectedItems)
					{
						// Accepts indices in [curPlayIndex, pre) with a rising lower bound, so the
						// nearest lower index wins in any order. For selected 1, 4, 6 with pre 6,
						// the result is 4.
						if(LocalFilePbListView.Items.IndexOf(Lfpbitem) < pre && LocalFilePbListView.Items.IndexOf(Lfpbitem)>= curPlayIndex)
						{
							curPlayIndex = LocalFilePbListView.Items.IndexOf(Lfpbitem);
							bChangeFile = true;
						}
					}

					((LocalFilePbListViewItem)LocalFilePbListView.Items[pre]).Playing = false;
					if (bChangeFile)
					{
						((LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex]).Playing = true;
						LocalFilePbListView.IsEnabled = false;
					}
				}
				else
				{
					// At the first file, the index is left unchanged, so PLAYBACK_FINISH restarts
					// that same file.
					bChangeFile = true;
				}
				StopPlaying();
			}
		}

		/// <summary>
		/// Lowers the speed slider by one step, and its ValueChanged handler sends the new speed.
		/// It stops at the slider minimum, and values below zero return before the logging.
		/// </summary>
		private void BackwardBtn_Click(object sender, RoutedEventArgs e)
		{
			if (!bIsPlaying)
				return;

			if (LocalFilePbSpeedSlider.Value == LocalFilePbSpeedSlider.Minimum)
			{
				return;
			}

			LocalFilePbSpeedSlider.Value--;

			if (LocalFilePbSpeedSlider.Value < 0)
			{
				return;
			}
            if (!tabItemPlayback.bPaused)
            {
                if (iPlaySpeed > 0)
                {
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_BACKWARD, PbMode.LocalFilePbMode, PbType.Playback);
                }
                else if (iPlaySpeed < 0)
                {
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_BACKWARD, PbMode.LocalFilePbMode, PbType.Playback);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Local File Playback Slow Down Failed.");
                }
            }
            else
            {
                --iPlaySpeed;
            }
		}

		/// <summary>
		/// Toggles between play and pause. From idle, it starts the lowest selected file. From
		/// pause, it resumes. While running, it pauses, and a failed pause stops playback. A play
		/// request during any stop, or with nothing selected, just unchecks the button.
		/// </summary>
		public void PlayBtn_Click(object sender, RoutedEventArgs e)
		{
			if (tabItemPlayback == null)
				return;

			if (LocalPbStackPanel.Instance.IsDoStopping)
			{
				LocalFilePbPlayBtn.IsChecked = false;
				return;
			}

			if (LocalFilePbListView.SelectedItems.Count == 0 || bDoStopping == true)
			{
				if (!bIsPlaying)
				{
					MessageBox.Show((string)this.FindResource("SelectAtLeaseOneStr"), (string)this.FindResource("MainAppNameStr"));
				}
				LocalFilePbPlayBtn.IsChecked = false;
				return;
			}
			// Check if we already invoked StartPlayback().
			if (bClickPlayBtn) return;
			bClickPlayBtn = true;

			// bPaused is true both when idle and when paused; bIsPlaying tells the two apart.
			if (tabItemPlayback.bPaused) //check if it's paused
			{
				tabItemPlayback.bPaused = false;
				this.LocalFilePbPlayBtn.IsChecked = true;
				if (!bIsPlaying)
				{
					 // Save the First File priority was high
					curPlayIndex = LocalFilePbListView.Items.Count;
					lastItemIndex = 0;
					foreach (LocalFilePbListViewItem Lfpbitem in LocalFilePbListView.SelectedItems)
					{
						if( LocalFilePbListView.Items.IndexOf(Lfpbitem) < curPlayIndex)
						{
							 curPlayIndex = LocalFilePbListView.Items.IndexOf(Lfpbitem);
						}
						if(LocalFilePbListView.Items.IndexOf(Lfpbitem)> lastItemIndex)
						{
							 lastItemIndex = LocalFilePbListView.Items.IndexOf(Lfpbitem);
						}
					}
					firstItemIndex = curPlayIndex;
					InitPlayTimeUI();
					selectedItemCount = LocalFilePbListView.SelectedItems.Count;

					// Set before the start so the speed slider change below is sent at once;
					// START_PB_SUCCESS applies it again.
					bIsPlaying = true;
					StartDrvPlayback();
				}
				else
				{
					try
					{
						LocalPbStackPanel.playbackResume();
					}
					catch (Exception)
					{
						Console.WriteLine("LocalPbStackPanel.playbackResume Exception");
					}
				}
				// Plain play goes forward at 1x, so sequential play moves on to the next file.
				LocalFilePbSpeedSlider.Value = 1;
			}
			else
			{
				bool bRet = false;
				try
				{
					bRet = LocalPbStackPanel.playbackPause();
				}
				catch (Exception)
				{
					Console.WriteLine("LocalPbStackPanel.playbackPause Exception");
				}
				if (!bRet)
				{
					this.StopPlaying();
					System.Diagnostics.Trace.WriteLine("Local Playback Pause Failed.");
				}

				// A speed of 0 makes SpeedSlider_ValueChanged send nothing while paused.
				LocalFilePbSpeedSlider.Value = 0;
				tabItemPlayback.bPaused = true;
				LocalFilePbPlayBtn.IsChecked = false;
			}

			// Finish checking. Set flag back to false.
			bClickPlayBtn = false;
		}

		/// <summary>
		/// Builds a one-entry stPlayDRVFile array for the file at curPlayIndex, copies it into
		/// unmanaged memory kept in pFileList, and wraps it in a list struct for StartPlayback. The
		/// list view stays disabled until START_PB_SUCCESS enables it again.
		/// </summary>
		void StartDrvPlayback()
		{
            LocalFilePbListView.IsEnabled = false;

			CMSSDK.stPlayDRVFileList stPBFileList = new CMSSDK.stPlayDRVFileList();

			stPBFileList.nCount = 1;

			IntPtr pFileInfo = IntPtr.Zero;

			// 請將DRV檔案轉成stPlayDRVFile的格式
			CMSSDK.stPlayDRVFile[] playingFiles = new CMSSDK.stPlayDRVFile[stPBFileList.nCount];
			int temp = 0;

			LocalFilePbListViewItem ChooseItem = (LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex];
			playingFiles[temp] = new CMSSDK.stPlayDRVFile();
			playingFiles[temp].tStartTime = tabItemPlayback.ConvertStringToUnixTime(ChooseItem.StartTime, "yyyy/MM/dd HH:mm:ss");
			playingFiles[temp].tEndTime = tabItemPlayback.ConvertStringToUnixTime(ChooseItem.EndTime, "yyyy/MM/dd HH:mm:ss");
			playingFiles[temp].sFileName = ChooseItem.FullPath;

			// One block holds all entries back to back; the loop writes each struct and moves the
			// address on by one struct size.
			int structSize = Marshal.SizeOf(typeof(CMSSDK.stPlayDRVFile)) * playingFiles.Length;
			pFileInfo = Marshal.AllocHGlobal(structSize);
            Int64 QQ = pFileInfo.ToInt64();
            IntPtr tempQQ;

			for (int i = 0; i < playingFiles.Length; i++)
			{
                tempQQ = new System.IntPtr(QQ);
				// fDeleteOld is false because the block comes fresh from AllocHGlobal and holds
				// nothing to release.
				Marshal.StructureToPtr(playingFiles[i], tempQQ, false);
                QQ += Marshal.SizeOf(typeof(CMSSDK.stPlayDRVFile));
			}
			PFileList = pFileInfo;
			stPBFileList.pFileList = PFileList;

			// 將stPlayDRVFileList結構轉成一塊記憶體
			int Size = Marshal.SizeOf(stPBFileList);
			IntPtr ptr = Marshal.AllocHGlobal(Size);
			Marshal.StructureToPtr(stPBFileList, ptr, false);

			LocalPbStackPanel.Instance.IsReplayFromBk = false;
			try
			{
				LocalPbStackPanel.StartPlayback(
					IntPtr.Zero,
					0,
					ptr,
					Size,
					startLocalFilePbDelegate
				);
			}
			catch (Exception)
			{
				Console.WriteLine("LocalPbStackPanel.StartPlayback Exception");
			}
			// Only the wrapper struct is freed here; the file array it points to stays in
			// pFileList.
			Marshal.FreeHGlobal(ptr);
		}

		/// <summary>
		/// Replaces the whole seconds with the native offset and keeps the fraction. A value of
		/// 12.37 with offset 15 becomes 15.37. Setting Value raises LocalFilePbSlider_ValueChanged,
		/// which advances the shown time by 3 seconds and checks for the end.
		/// </summary>
		private void PbTimer_Tick(int offsetTime)
		{
			// Refresh PbSlider 讓Timebar精確一點
			double temp_Value = Math.Round(LocalFilePbSlider.Value, 4) - Math.Floor(LocalFilePbSlider.Value);
			LocalFilePbSlider.Value = offsetTime + temp_Value;
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Marks the stop as user-requested so PLAYBACK_FINISH resets instead of moving on.
		/// </summary>
		public void StopBtn_Click(object sender, RoutedEventArgs e)
		{
			if (bIsPlaying)
			{
				bClickStopBtn = true;
				StopPlaying();
			}
		}

		public void SetIsClickStopBtn(bool b)
		{
			bClickStopBtn = b;
		}

		/// <summary>
		/// Raises the speed slider by one step up to its maximum. It is ignored while a start or
		/// switch is pending (list disabled) or a stop is running.
		/// </summary>
		private void ForwardBtn_Click(object sender, RoutedEventArgs e)
		{
			if (!LocalFilePbListView.IsEnabled || bDoStopping)
				return;

			if (!bIsPlaying)
				return;

			if (LocalFilePbSpeedSlider.Value == LocalFilePbSpeedSlider.Maximum)
			{
				return;
			}
			LocalFilePbSpeedSlider.Value++;
            if (!tabItemPlayback.bPaused)
            {
                if (this.iPlaySpeed > 0)
                {
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_FORWARD, PbMode.LocalFilePbMode, PbType.Playback);
                }
                else if (iPlaySpeed < 0)
                {
                    tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_FORWARD, PbMode.LocalFilePbMode, PbType.Playback);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Local File Playback Spped Up Failed.");
                }
            }
            else
            {
                ++iPlaySpeed;
            }
		}

		/// <summary>
		/// Picks the nearest selected item above the current one and stops, so PLAYBACK_FINISH
		/// starts it. If none is found, bChangeFile stays false and curPlayIndex is left at the
		/// last list index, so the finish resets to idle.
		/// </summary>
		private void NextBtn_Click(object sender, RoutedEventArgs e)
		{
			if (bIsPlaying && LocalFilePbListView.IsEnabled)
			{
				tabItemPlayback.PrintOperatorLog(OperatorLog.VIDEO_END, PbMode.LocalFilePbMode, PbType.Playback);

				bChangeFile = false;
				int pre = curPlayIndex;
				curPlayIndex = LocalFilePbListView.Items.Count - 1;
				foreach (LocalFilePbListViewItem Lfpbitem in LocalFilePbListView.SelectedItems)
				{
					// Accepts indices in (pre, curPlayIndex] with a falling upper bound. For
					// selected 1, 4, 6 with pre 1, the result is 4.
					if(LocalFilePbListView.Items.IndexOf(Lfpbitem) > pre && LocalFilePbListView.Items.IndexOf(Lfpbitem) <= curPlayIndex)
					{
					    curPlayIndex = LocalFilePbListView.Items.IndexOf(Lfpbitem);
						bChangeFile = true;
					}
				}

				((LocalFilePbListViewItem)LocalFilePbListView.Items[pre]).Playing = false;
				if (bChangeFile)
				{
					((LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex]).Playing = true;
					LocalFilePbListView.IsEnabled = false;
				}
				StopPlaying();
			}
		}

		/// <summary>
		/// Prepares the time bar for the file at curPlayIndex. The slider range becomes the file
		/// length in seconds, so 10:00:00 to 10:05:30 gives Maximum 330. The time text is bound to
		/// a new curPlayTime starting at the file's start.
		/// </summary>
		private void InitPlayTimeUI()
		{
			tabItemPlayback.bPaused = false;

			LocalFilePbListViewItem ChooseItem = (LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex];

			// Value is zeroed before Maximum is set, so a shorter file cannot pull the old value
			// down onto the new maximum and look like the end of the file.
			LocalFilePbSlider.Value = 0;
			LocalFilePbSlider.IsEnabled = true;
			LocalFilePbListView.Background = new SolidColorBrush(Colors.DimGray);

			DateTime tempStartTime = DateTime.ParseExact(ChooseItem.StartTime, "yyyy/MM/dd HH:mm:ss", null);
            tFileStartTime = tabItemPlayback.ConvertToUnixTimestamp(tempStartTime);
			DateTime tempEndTime = DateTime.ParseExact(ChooseItem.EndTime, "yyyy/MM/dd HH:mm:ss", null);

			int timeSpan = (int)(tempEndTime - tempStartTime).TotalSeconds;

			selectDateTime = tempStartTime;
			curPlayTime = new LocalFilePbPlayingTime(selectDateTime);
			siteNameStr = ChooseItem.SiteName;

			Binding timeBind = new Binding();
			timeBind.Source = curPlayTime;
			timeBind.Path = new PropertyPath("PbTime");
			timeBind.Converter = new ValueToDateConverter();
			LocalFilePbSliderTimeText.SetBinding(TextBlock.TextProperty, timeBind);

			LocalFilePbSlider.Maximum = timeSpan;
		}

		/// <summary>
		/// Moves the shown time by the slider delta, so going from 12.37 to 15.37 adds 3 seconds. A
		/// new value of 0 comes only from resets and is skipped.
		/// </summary>
		private void LocalFilePbSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (curPlayTime == null) return;

            if (e.NewValue != 0)
            {
                curPlayTime.PbTime = curPlayTime.PbTime.AddSeconds(e.NewValue - e.OldValue);

                int PbTime = (int)e.NewValue;

                // Fix video bug, at end of event, video will replay.
                if (PbTime == LocalFilePbSlider.Maximum || (PbTime <= 1 && LocalFilePbSpeedSlider.Value < 0))
                {
                    bFileToEnd = true;
                    StopPlaying();
                }
            }
		}

		/// <summary>
		/// Uses bChangeToNext to find the nearest selected item after or before the current one,
		/// with the same bounded search as the Next and Previous buttons. At lastItemIndex or
		/// firstItemIndex nothing changes and bChangeFile stays false, so the finish resets to
		/// idle.
		/// </summary>
		private void ChangePlayingFile()
		{
			bChangeFile = false;

			if (bChangeToNext)
			{
				if (curPlayIndex != lastItemIndex)
				{
					int pre = curPlayIndex;
					curPlayIndex = LocalFilePbListView.Items.Count - 1;
					foreach (LocalFilePbListViewItem Lfpbitem in LocalFilePbListView.SelectedItems)
					{
						if(LocalFilePbListView.Items.IndexOf(Lfpbitem) > pre && LocalFilePbListView.Items.IndexOf(Lfpbitem) <= curPlayIndex)
						{
						    curPlayIndex = LocalFilePbListView.Items.IndexOf(Lfpbitem);
							bChangeFile = true;
						}
					}
					((LocalFilePbListViewItem)LocalFilePbListView.Items[pre]).Playing = false;
					((LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex]).Playing = true;
				}
			}
			else
			{

				if (curPlayIndex != firstItemIndex)
				{
					int pre = curPlayIndex;
					curPlayIndex = 0;
					foreach (LocalFilePbListViewItem Lfpbitem in LocalFilePbListView.SelectedItems)
					{
						if(LocalFilePbListView.Items.IndexOf(Lfpbitem) < pre && LocalFilePbListView.Items.IndexOf(Lfpbitem)>= curPlayIndex)
						{
						    curPlayIndex = LocalFilePbListView.Items.IndexOf(Lfpbitem);
							bChangeFile = true;
						}
					}
					((LocalFilePbListViewItem)LocalFilePbListView.Items[pre]).Playing = false;
					((LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex]).Playing = true;
				}
			}
		}

		/// <summary>
		/// While dragging, the time sync from the native layer and the hover timing are held back.
		/// </summary>
		private void PbSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			bDragging = true;
		}

		/// <summary>
		/// Seeks to the file start plus the slider's whole seconds; a slider at 42.8 seeks to start
		/// + 42.
		/// </summary>
		private void PbSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (tabItemPlayback == null || !bIsPlaying)
				return;

			LocalFilePbSpeedSlider.Value = 0;
			LocalFilePbPlayBtn.IsChecked = true;
			tabItemPlayback.bPaused = false;

			long targetTick = tFileStartTime + (int)LocalFilePbSlider.Value;
			try
			{
				LocalPbStackPanel.setPlaybackTargetTime(targetTick);
			}
			catch (Exception)
			{
				Console.WriteLine("LocalPbStackPanel.setPlaybackTargetTime Exception");
			}
			bDragging = false;
		}

		/// <summary>
		/// Clicking the slider seeks and resumes at normal forward speed. Nothing is sent when the
		/// slider's whole second still equals preTargetTime, which time sync also updates.
		/// </summary>
		private void PbSlider_PreviewMouseDown(object sender, MouseEventArgs e)
		{
			if (!bIsPlaying)
				return;

			if (preTargetTime == (int)LocalFilePbSlider.Value)
				return;

			long targetTick = tFileStartTime + (int)LocalFilePbSlider.Value;
			LocalFilePbSpeedSlider.Value = 1;
			LocalFilePbPlayBtn.IsChecked = true;
			tabItemPlayback.bPaused = false;
			preTargetTime = (int)LocalFilePbSlider.Value;

			try
			{
				LocalPbStackPanel.setPlaybackTargetTime(targetTick);
			}
			catch (Exception)
			{
				Console.WriteLine("LocalPbStackPanel.setPlaybackTargetTime Exception");
			}
		}

		/// <summary>
		/// The stop button is enabled only between START_PB_SUCCESS and InitInfoAfterStop.
		/// </summary>
		public bool IsNeedStop()
		{
			if (this.LocalFilePbStopBtn.IsEnabled)
				return true;
			else
				return false;

		}

		/// <summary>
		/// Must be called before playback is used: most handlers return early, or dereference the
		/// tab, without it.
		/// </summary>
		public void SetPbInstance(object obj)
		{
			tabItemPlayback = (TabItemPlayback)obj;
			localFilePbExpanderContent = tabItemPlayback.LocalFilePbExpanderContent;
		}

		/// <summary>
		/// Exports every selected file to MP4 in start-time order. The yyyy/MM/dd text format makes
		/// string order chronological. Each file gets an unmanaged stFileInfo and an ANSI path. All
		/// buffers are freed once ConvertMultiDRVsToMP4s returns, and progress then arrives through
		/// convertmp4_callback.
		/// </summary>
		private void ConvertBtn_Click(object sender, RoutedEventArgs e)
		{
			int num = LocalFilePbListView.SelectedItems.Count;
			if (num == 0)
				return;

			var uids = ConvertPathStackPanel.Children.OfType<ArchivePathSelectBox>();
			string path = uids.FirstOrDefault().PathTextBox.Text;
			if (string.IsNullOrEmpty(path))
			{
				path = MainWindow.sArchiveFolder;
			}

			VMSLog.Instance.AddOperatorLogItem(eTabName.Playback, "--", "--", string.Format((string)this.FindResource("StartExportX0LocalFilesStr"), num), false, "--", false);

			FileConverter.Instance.CreateMP4Converter();
			// The expander is disabled and selection switched to Multiple until ConvertCallback
			// reports the end.
			localFilePbExpanderContent.LocalFilePbExpanderGrid.IsEnabled = false;
			LocalFilePbListView.SelectionMode = SelectionMode.Multiple;

            IntPtr[] FilePtrList = new IntPtr[num];

			int temp = 0;
			int structSize = Marshal.SizeOf(typeof(CMSSDK.stFileInfo));
			foreach (LocalFilePbListViewItem item in LocalFilePbListView.SelectedItems.Cast<LocalFilePbListViewItem>().OrderBy(item => item.StartTime))
			{
				// Percentage init
				item.Percent = 0;

				CMSSDK.stFileInfo FileInfo = new CMSSDK.stFileInfo();
				// Parses the two characters after the first "Site" in the path as the UID, so
				// "…Site03…" gives 3. Without them the UID is 0, as for a local file played here.
				int uid;
				Int32.TryParse(item.FullPath.Substring(item.FullPath.IndexOf("Site") + 4, 2), out uid);
				FileInfo.UID = uid;
				FileInfo.Filename = Marshal.StringToHGlobalAnsi(item.FullPath);
				FileInfo.lStartTime = item.GetStartTime();
				FileInfo.lEndTime = item.GetEndTime();

				FilePtrList[temp] = Marshal.AllocHGlobal(structSize);
				Marshal.StructureToPtr(FileInfo, FilePtrList[temp], true);

				// FileInfoList follows the same order as FilePtrList, so index i frees the
				// matching path and struct below.
				FileInfoList.Add(FileInfo);
				++temp;
			}

			IntPtr SavePath = Marshal.StringToHGlobalAnsi(path);
            FileConverter.Instance.ConvertMultiDRVsToMP4s(FilePtrList, num, SavePath, IntPtr.Zero, convertmp4_callback);

			for (int i = 0; i < num; ++i)
			{
                Marshal.FreeHGlobal(FileInfoList[i].Filename);
                Marshal.FreeHGlobal(FilePtrList[i]);
			}
			Marshal.FreeHGlobal(SavePath);
			FileInfoList.Clear();

			//Disable Convert Button and show Cancel Button
			ConvertBtn.Visibility = Visibility.Collapsed;
			ConvertStopBtn.Visibility = Visibility.Visible;
		}

		private void ConvertStopBtn_Click(object sender, RoutedEventArgs e)
		{
			ConvertBtn.Visibility = Visibility.Visible;
			ConvertStopBtn.Visibility = Visibility.Collapsed;
			FileConverter.Instance.StopExport();
		}

		/// <summary>
		/// True when every selected item is at 100 percent; an empty selection also gives true.
		/// </summary>
		private bool CheckAllFilesConvertSuccess()
		{
			foreach (LocalFilePbListViewItem item in LocalFilePbListView.SelectedItems.OfType<LocalFilePbListViewItem>())
			{
				if (item.Percent != 100)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Matches the converter's file name against FullPath exactly; a name with no match is
		/// ignored.
		/// </summary>
		private void SetExportProgress(string sfilename, int value)
		{
			LocalFilePbListViewItem item = LocalFilePbListView.SelectedItems.OfType<LocalFilePbListViewItem>().FirstOrDefault(item_ => item_.FullPath.Equals(sfilename));
			if (item == null)
			{
				return;
			}
			item.Percent = value;
		}

		private void PrintOperatorLog(OperatorLog logType)
		{
			tabItemPlayback.PrintOperatorLog(logType, PbMode.LocalFilePbMode, PbType.Playback);
		}

		/// <summary>
		/// Start time plus the slider position, so 10:00:00 with the slider at 42.5 gives
		/// 10:00:42.5.
		/// </summary>
		public DateTime GetCurrentFileDate()
		{
			LocalFilePbListViewItem ChooseItem = (LocalFilePbListViewItem)LocalFilePbListView.Items.GetItemAt(curPlayIndex);
			DateTime tempStartTime = DateTime.ParseExact(ChooseItem.StartTime, "yyyy/MM/dd HH:mm:ss", null);
			tempStartTime = tempStartTime.AddSeconds(LocalFilePbSlider.Value);
			return tempStartTime;
		}

		public string GetDeviceTypeStr()
		{
			if (this.deviceTypeStr == null)
			{
				this.deviceTypeStr = "";
			}
			return this.deviceTypeStr;
		}

		public string GetSiteNameStr()
		{
			if (this.siteNameStr == null)
			{
				this.siteNameStr = "";
			}
			return this.siteNameStr;
		}

		/// <summary>
		/// Only the text before the first NUL is used as the path, since FullPath can carry
		/// trailing NULs.
		/// </summary>
		public bool CheckIsItemValid(LocalFilePbListViewItem item)
		{
			string FilePath = item.FullPath.Split('\0').First();
			if (File.Exists(FilePath))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#region Display Mouse Position
		/// <summary>
		/// Runs every second while the mouse is over the slider. It shows the preview while
		/// dragging, or when the mouse X is unchanged since the last move and lies inside the
		/// 5-pixel margins; a 300-pixel slider accepts 5 to 295.
		/// </summary>
		private void ImagePreviewTimer_Tick(Object sender, EventArgs e)
		{
			if (!bShowingPreview)
			{
				if (bDragging) { StartImagePreview(); }
				else
				{
					if (!bDragging)
					{
						leftValidX = 5;
						rightValidX = LocalFilePbSlider.ActualWidth - 5;

						Point p = Mouse.GetPosition(LocalFilePbSlider);
						if (p.X == pbMouse_X && pbMouse_X >= leftValidX && pbMouse_X <= rightValidX)
							StartImagePreview();
					}
				}
			}
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Mouse moves that report the previous position are ignored. A real move hides the preview
		/// and records X, so the first tick after the pointer rests shows it again.
		/// </summary>
		private void PbSlider_MouseMove(object sender, MouseEventArgs e)
		{
			if (Mouse.GetPosition(LocalFilePbSlider) == preMousePos)
				return;

			bShowingPreview = false;
			pbMouse_X = e.GetPosition(LocalFilePbSlider).X;
			SetPreviewImageVisibility(Visibility.Collapsed);

			preMousePos = e.GetPosition(LocalFilePbSlider);
		}

		private void PbSlider_MouseEnter(object sender, MouseEventArgs e)
		{
			if (imagePreviewTimer == null) return;

			imagePreviewTimer.Start();

			pbMouse_X = e.GetPosition(LocalFilePbSlider).X;
		}

		private void PbSlider_MouseLeave(object sender, MouseEventArgs e)
		{
			if (imagePreviewTimer == null) return;

			imagePreviewTimer.Stop();
			pbMouse_X = -1;
			bShowingPreview = false;
			SetPreviewImageVisibility(Visibility.Collapsed);
		}

		private void StartImagePreview()
		{
			bShowingPreview = true;
			SetPreviewImageVisibility(Visibility.Visible);
		}

		/// <summary>
		/// Finds the adorner whose Uid starts with ImagePreview on the main playback grid, adding
		/// one first when the grid has none. When showing, it fetches a frame for the selected
		/// display at the hovered time and places the preview over that point of the slider.
		/// </summary>
		private void SetPreviewImageVisibility(Visibility vState)
		{
			System.Windows.UIElement pu = tabItemPlayback.MainPlaybackGrid;
			DisplayGrid displayGrid = tabItemPlayback.PlaybackDisplayGrid;

			// While not playing, hiding is still allowed but showing is not.
			if (!bIsPlaying && vState != Visibility.Collapsed)
				return;

			AdornerLayer al = System.Windows.Documents.AdornerLayer.GetAdornerLayer(pu);
			if (al != null)
			{
				if (al.GetAdorners(tabItemPlayback.MainPlaybackGrid) == null)
				{
					tabItemPlayback.AddImagePreviewAdorner();
				}

				if (al.GetAdorners(tabItemPlayback.MainPlaybackGrid) != null)
				{
					Adorner[] adorners = al.GetAdorners(tabItemPlayback.MainPlaybackGrid);
					foreach (Adorner a in adorners)
					{
						if (a.Uid.StartsWith("ImagePreview"))
						{
							ImagePreviewAdorner p = a as ImagePreviewAdorner;
							if (vState == Visibility.Visible)
							{
								long Timestamp = 0;

								LocalFilePbListViewItem CurrentFileItem = (LocalFilePbListViewItem)LocalFilePbListView.Items[curPlayIndex];

								long FileDuration = CurrentFileItem.GetEndTime() - CurrentFileItem.GetStartTime();

								if (bDragging)
								{
									Timestamp = tabItemPlayback.ConvertToUnixTimestamp(curPlayTime.PbTime);
								}
								else
								{
									// Maps the hover point linearly onto the file. With margins 5
									// and 295, X 150 and a 600-second file, (145 / 290) × 600
									// gives start + 300.
									Timestamp = (long)((pbMouse_X - leftValidX) / (rightValidX - leftValidX) * FileDuration) + CurrentFileItem.GetStartTime();
								}

								CustomizeUtility.DisplayGrid.DisplayContent selDisplayContent = displayGrid.SelectedDisplayContent;

								// Without a selected display, the loop ends and the preview's
								// visibility is left as it was.
								if (selDisplayContent == null)
									break;

								CMSSDK.SIZE CaptureSize = new CMSSDK.SIZE(0, 0);
								IntPtr Img = IntPtr.Zero;
								try
								{
									Img = LocalPbStackPanel.GetPreviewImage(
										selDisplayContent.SiteUid,
										selDisplayContent.GetChannlIdx(),
										CaptureSize,
										2,
										Timestamp
										);

									p.SetUIfromValidFrame(Img != IntPtr.Zero);

									//Show Preview Image
									if (Img != IntPtr.Zero)
									{
										WriteableBitmap CaptureBitmap = new WriteableBitmap(CaptureSize.cx, CaptureSize.cy, 96, 96, PixelFormats.Bgr24, null);

										// The bitmap is Bgr24, so the buffer size passed is the
										// stride times the row count.
										CaptureBitmap.WritePixels(new Int32Rect(0, 0, CaptureBitmap.PixelWidth, CaptureBitmap.PixelHeight), Img,
											CaptureBitmap.BackBufferStride * CaptureSize.cy, CaptureBitmap.BackBufferStride);
										p.SetShowingImage(CaptureBitmap);

										// The native frame is released only after it was returned
										// and copied into the bitmap.
										LocalPbStackPanel.PreviewRelease();
									}
								}
								catch (Exception)
								{
									Console.WriteLine("LocalPbStackPanel.GetPreviewImage Exception");
								}

								//Set Preview Image Position
								System.Windows.Point p_donothing = new System.Windows.Point(0, 0);
								p_donothing.X = p.PreviewWidth / 2 + 750.0 + leftValidX + (double)((Timestamp - CurrentFileItem.GetStartTime()) / (double)FileDuration) * LocalFilePbSlider.ActualWidth;
								p_donothing.Y = tabItemPlayback.PlaybackDisplayGrid.ActualHeight + 15;
								p.SetShowingPosition(p_donothing);

								//Set Line mark
								p.SetShowingTime(Timestamp);
							}
							// Showing takes effect only while bShowingPreview is still set; hiding
							// always applies.
							if (vState == Visibility.Collapsed || bShowingPreview)
							{
								p.Visibility = vState;
							}
							p.InvalidateVisual();
							break;
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Handles native playback events. Dispatcher.Invoke is synchronous, so callbackInfo is
		/// read on the UI thread before this method returns to the native caller. A zero
		/// callbackInfo is ignored for every event type.
		/// </summary>
		public static void StartLocalFilePbCallback(IntPtr pParam, int iCallbackType, IntPtr callbackInfo)
		{
			if (callbackInfo == IntPtr.Zero) return;

			LocalFilePbStackPanel LocalPb = Instance;
			LocalPb.Dispatcher.Invoke(new Action(
				delegate
				{
					CMSSDK.LOCAL_PB_CALLBACK_TYPE localFilePbCallback = (CMSSDK.LOCAL_PB_CALLBACK_TYPE)iCallbackType;

					switch (localFilePbCallback)
					{
						case CMSSDK.LOCAL_PB_CALLBACK_TYPE.START_PB_FAILED:
							System.Diagnostics.Trace.WriteLine("START PB FAILED");
							// The file array from StartDrvPlayback is released here, and the panel
							// returns to idle.
							System.Runtime.InteropServices.Marshal.FreeHGlobal(LocalPb.pFileList);

							if (LocalPb.IsReplayFromBk)
							{
								BookmarkWindow.Instance.TryReplayFail();
								LocalPb.IsReplayFromBk = false;
							}

							LocalPb.InitInfoAfterStop();
							break;
						// Enables the controls, reads the channel layout, and applies the speed
						// slider again. If the user has switched to another playback mode
						// meanwhile, it stops at once and resets.
						case CMSSDK.LOCAL_PB_CALLBACK_TYPE.START_PB_SUCCESS:
							LocalPb.bIsPlaying = true;
							LocalPb.tabItemPlayback.bPaused = false;
							LocalPb.LocalFilePbPlayBtn.IsChecked = true;
							LocalPb.LocalFilePbStopBtn.IsEnabled = true;
							LocalPb.LocalFilePbStopBtn.Opacity = 1;
							LocalPb.LocalFilePbListView.IsEnabled = true;

							LocalPb.OnStartPbSuccess(callbackInfo);
							LocalPb.SpeedSlider_ValueChanged(null, null);

							LocalPb.BarTimePanel.Visibility = Visibility.Visible;


							LocalPb.LocalFilePbListView.SelectionMode = SelectionMode.Single;

							if (LocalPb.tabItemPlayback.currentPbMode != PbMode.LocalFilePbMode)
							{
								LocalPb.StopPlaying(true);
								LocalPb.InitInfoAfterStop();
							}
							else
							{
								LocalPb.tabItemPlayback.SetCamInfoVisual(PbMode.LocalFilePbMode, false);
								LocalPb.tabItemPlayback.LocalFileCamInfo.SetCurSelCamera(-1);
							}

							LocalPb.IsReplayFromBk = false;
							break;
						// If another mode has taken over, it resets and may refresh the local
						// calendar. Otherwise a natural end, or bFileToEnd, changes the file in
						// the captured direction. A user stop from Next or Previous keeps the file
						// they chose. The Stop button or no chosen file resets to idle; otherwise
						// the chosen file is started.
						case CMSSDK.LOCAL_PB_CALLBACK_TYPE.PLAYBACK_FINISH:
							CMSSDK.stLocalPbFinishInfo LocalPbFinishInfo =
								(CMSSDK.stLocalPbFinishInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(callbackInfo, typeof(CMSSDK.stLocalPbFinishInfo));

							LocalPb.PrintOperatorLog(OperatorLog.STOP_PB_FILE);

							if (LocalPb.tabItemPlayback.currentPbMode != PbMode.LocalFilePbMode)
							{
								LocalPb.InitInfoAfterStop();
								if (LocalPb.tabItemPlayback.currentPbMode == PbMode.LocalPbMode)
								{
									if (LocalPbExpanderContent.Instance.PbTypeToggleSwitch.IsChecked == true
										&& !LocalPbStackPanel.Instance.IsReplayFromBk)
									{
										LocalPbExpanderContent.Instance.LocalPbCalendar_DisplayDateChanged(null, null);
									}
								}
								break;
							}

							if (!LocalPbFinishInfo.bForceStop || LocalPb.bFileToEnd)
							{
								LocalPb.ClearDisplayInfo();
								LocalPb.ChangePlayingFile();
								LocalPb.bFileToEnd = false;
							}
							if (!LocalPb.bChangeFile || LocalPb.bClickStopBtn)
							{
								LocalPb.InitInfoAfterStop();
							}
							else
							{
								// bDoStopping is cleared before the restart so later stops are
								// accepted. InitPlayTimeUI must run before StartDrvPlayback so the
								// time bar and tFileStartTime match the new file.
								LocalPb.bDoStopping = false;
								LocalPb.InitPlayTimeUI();
								// The next file plays on in the same direction.
								LocalPb.LocalFilePbSpeedSlider.Value = LocalPb.bChangeToNext ? 1 : -1;
								LocalPb.StartDrvPlayback();
							}

							// By now playback is either idle, so ForwardPlayBtn_Click starts it
							// fresh, or a new start is pending, so it only sets forward speed.
							if (LocalPb.bRestartPB)
							{
								LocalPb.bRestartPB = false;
								LocalPb.ForwardPlayBtn_Click(null, null);
							}

							break;
						// Reads a 64-bit second offset and truncates it to Int32. It is skipped
						// while dragging so the thumb stays under the user's hand, and any failure
						// is swallowed.
						case CMSSDK.LOCAL_PB_CALLBACK_TYPE.TIME_SLIDER_SYNC:
							try
							{
								if (!LocalPb.bDragging && LocalPb.bIsPlaying)
								{
									Int32 TimeOffset = (Int32)System.Runtime.InteropServices.Marshal.ReadInt64(callbackInfo);
									LocalPb.PbTimer_Tick(TimeOffset);
									LocalPb.preTargetTime = (int)LocalPb.LocalFilePbSlider.Value;
								}
							}
							catch { }
							break;
						case CMSSDK.LOCAL_PB_CALLBACK_TYPE.CAMERATITLE_CHANGE:
							break;
						default:
							System.Diagnostics.Trace.WriteLine("Unknown type of LOCAL_FILE_PB_CALLBACK_TYPE");
							break;
					}

					// Runs after the switch for every finish, including the other-mode branch, so
					// a pending bookmark replay continues for either panel.
					if (localFilePbCallback == CMSSDK.LOCAL_PB_CALLBACK_TYPE.PLAYBACK_FINISH)
					{
						if (LocalPb.IsReplayFromBk)
						{
							BookmarkWindow.Instance.Replay_LocalFilePb();
						}
						if (LocalPbStackPanel.Instance.IsReplayFromBk)
						{
							BookmarkWindow.Instance.Replay_LocalPb();
						}
					}
					return;
				}
			), new object[] { });
		}

		/// <summary>
		/// Kept in a static field so the delegate stays referenced while native code can still call
		/// it.
		/// </summary>
		public static CMSSDK.LOCAL_PLAYBACK_CALLBACK startLocalFilePbDelegate = new CMSSDK.LOCAL_PLAYBACK_CALLBACK(StartLocalFilePbCallback);

		/// <summary>
		/// Reads stFilePbStartInfo, builds camera data for each channel that has a title, picks a
		/// split mode that fits the channel count, and shows the first page on the sub stream.
		/// </summary>
		private void OnStartPbSuccess(IntPtr callbackInfo)
		{
			if (callbackInfo == IntPtr.Zero) return;

			listCameraData.Clear();

			bDragging = false;
			LocalFilePbPlayBtn.IsChecked = true;

			DisplayGrid PlaybackDisplayGrid = tabItemPlayback.PlaybackDisplayGrid;

			CMSSDK.stFilePbStartInfo startInfo = new CMSSDK.stFilePbStartInfo();
			startInfo = (CMSSDK.stFilePbStartInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(callbackInfo, typeof(CMSSDK.stFilePbStartInfo));
			CurPbMaxChNum = startInfo.iChNum;
			deviceTypeStr = ((LocalPbDeviceType)startInfo.iDeviceType).ToString();

			SiteInfo siteInfo = new SiteInfo();
			// Local file playback uses site UID 0.
			siteInfo.UID = 0;

			if (IsReplayFromBk)
			{
				BookmarkConfig.BookmarkConfigJson.Bookmark bkItem = BookmarkWindow.Instance.BookmarkListView.SelectedItem as BookmarkConfig.BookmarkConfigJson.Bookmark;
				siteInfo.SiteName = bkItem.SiteName;
				InitUIfromBkInfo(bkItem);
			}
			else
			{
				siteInfo.SiteName = GetSiteNameStr();
			}

			for (int i = 0; i < startInfo.iChNum; ++i)
			{
				LocalCameraData tempData = new LocalCameraData();
				int iTempIndex = i;
				Dictionary<int, VMS.TabItems.LiveView.ChannelStreamInfo> tempChSetDict = new Dictionary<int, VMS.TabItems.LiveView.ChannelStreamInfo>();
				tempChSetDict.Add(i, new VMS.TabItems.LiveView.ChannelStreamInfo(CMSSDK.STREAM_TYPE.STREAM_MAIN, 1));
				tempData.ViewType = CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_FILE_PB;
				tempData.Info = siteInfo;

				// Title pointers are read at 4-byte steps. A channel with a null title is skipped,
				// so listCameraData can hold fewer than iChNum entries while iChIndex keeps the
				// native index.
				IntPtr titlePtr = Marshal.ReadIntPtr(startInfo.sCameraTitle + 4 * i);
				if (titlePtr == IntPtr.Zero)
				{
					continue;
				}
				string sTitle = Marshal.PtrToStringUni(titlePtr);
				tempData.sCameraTitle = sTitle;
				tempData.sDeviceType = deviceTypeStr;
				tempData.ChSetDict = tempChSetDict;
				tempData.iChIndex = iTempIndex;
				listCameraData.Add(tempData);
			}
			LocalPbStackPanel.Instance.SetListCameraDate(listCameraData);

			eSpiltMode eSplit = eSpiltMode.split_1;
			eSplit = SplitToolBar.GetSuitableSplitMode(CurPbMaxChNum, eSplit);
			if (PlaybackDisplayGrid.splitToolbar.CurrentSplit != eSplit)
			{
                PlaybackDisplayGrid.splitToolbar.SetSplit(eSplit);
			}
			LocalPbStackPanel.Instance.SwitchPlayPage(0, true, CMSSDK.STREAM_TYPE.STREAM_SUB);
			PlayAudio();

			this.PrintOperatorLog(OperatorLog.START_PB_FILE);
		}

		void PlayAudio()
		{
			DisplayGrid PlaybackDisplayGrid = tabItemPlayback.PlaybackDisplayGrid;
			if (PlaybackDisplayGrid.EnableAudio)
			{
				localFilePbExpanderContent.EnableAudioStream(true);
			}
		}

		/// <summary>
		/// ItemInfo may be a string dictionary or the list item itself; a failed dictionary cast
		/// falls through to the direct cast. The list is rebuilt from the file's folder and the
		/// entry with the same FullPath is selected; the last match wins, and index 0 is used when
		/// none matches.
		/// </summary>
		private void InitUIfromBkInfo(BookmarkConfig.BookmarkConfigJson.Bookmark bkItem)
		{
			BookmarkWindow.Instance.Close();

			LocalFilePbListViewItem item = new LocalFilePbListViewItem();
			try
			{
				var tempInfo = (Dictionary<string, object>)bkItem.Item.ItemInfo;

				item.FileName = (string)tempInfo["FileName"];
				item.FullPath = (string)tempInfo["FullPath"];
				item.StartTime = (string)tempInfo["StartTime"];
				item.EndTime = (string)tempInfo["EndTime"];
				item.Channel = (string)tempInfo["Channel"];
			}
			catch
			{
				item = (LocalFilePbListViewItem)bkItem.Item.ItemInfo;
			}

			// NULs are removed before the path is split into its directory.
			string sStr = item.FullPath.Replace("\0", "");
			string path_temp = System.IO.Path.GetDirectoryName(sStr);
			DirectoryInfo FileDir = new DirectoryInfo(path_temp);
			localFilePbExpanderContent.CreateFileListView(FileDir);

			int iTargetIndex = 0;
			foreach (LocalFilePbListViewItem Lfpbitem in LocalFilePbListView.Items)
			{
				if (Lfpbitem.FullPath.Equals(item.FullPath))
				{
					iTargetIndex = LocalFilePbListView.Items.IndexOf(Lfpbitem);
				}
			}
			curPlayIndex = iTargetIndex;
            bIsPlaying = false;
			LocalFilePbListView.SelectedIndex = iTargetIndex;
			bIsPlaying = true;
			LocalFilePbListView.ScrollIntoView(LocalFilePbListView.SelectedItem);
            InitPlayTimeUI();

		}

		// Convert file to MP4 callback
		public static void ConvertMP4Callback(IntPtr pParam, IntPtr pTarget, int iPercentage, int iResult)
		{
			// BeginInvoke returns before the UI work runs, so the name is copied into a managed
			// string on the calling thread first.
			if (pTarget == IntPtr.Zero) return;

			string FileName = Marshal.PtrToStringAnsi(pTarget);
			Instance.Dispatcher.BeginInvoke(new Action<string, int, int>((Filename, percentage, Result) =>
			{

				Instance.ConvertCallback(Filename, percentage, Result);
			}), FileName, iPercentage, iResult);
		}

		/// <summary>
		/// A converter result of ALREADYWORK logs without recording. FAILED shows a popup and stops
		/// the export. SUCCESS ends the export only once every selected file is at 100, and
		/// otherwise updates progress. PERCENTAGE updates progress and returns without logging.
		/// BREAK logs with recording.
		/// </summary>
		public void ConvertCallback(string Filename, int iPercentage, int iResult)
		{
			bool bIsRecord = true;
			bool bPopMessage = false;
			string message1 = "";

			switch ((CMSSDK.CONVERT_RESULT)iResult)
			{
				case CMSSDK.CONVERT_RESULT.CONVERT_ALREADYWORK:
					message1 += (string)this.FindResource("ConverterIsWorkingStr");
					bIsRecord = false;
					break;
				case CMSSDK.CONVERT_RESULT.CONVERT_FAILED:
					message1 += string.Format((string)this.FindResource("ConvertX0FailStr"), Filename);
					bPopMessage = true;
					FileConverter.Instance.StopExport();
					break;
				case CMSSDK.CONVERT_RESULT.CONVERT_SUCCESS:
					bIsRecord = false;
					message1 += string.Format((string)this.FindResource("ConvertOkAndCreateX0Str"), Filename);
					if (CheckAllFilesConvertSuccess())
					{
						tabItemPlayback.ShowMessageBox((string)this.FindResource("ConvertAllFilesFinishStr"), System.Drawing.SystemIcons.Information);
						ConvertBtn.Visibility = Visibility.Visible;
						ConvertStopBtn.Visibility = Visibility.Collapsed;
						FileConverter.Instance.StopExport();
						localFilePbExpanderContent.LocalFilePbExpanderGrid.IsEnabled = true;
						LocalFilePbListView.SelectionMode = SelectionMode.Extended;
					}
					else
					{
						SetExportProgress(Filename, iPercentage);
						StatusText.Text = iPercentage.ToString() + "%";
					}

					break;
				case CMSSDK.CONVERT_RESULT.CONVERT_PERCENTAGE:
					SetExportProgress(Filename, iPercentage);
					StatusText.Text = iPercentage.ToString() + "%";
					return;
				case CMSSDK.CONVERT_RESULT.CONVERT_BREAK:
					bIsRecord = true;
					message1 += (string)this.FindResource("BreakConvertStr");
					break;
			}

			// Every result except ALREADYWORK and SUCCESS restores the convert button and the
			// expander; SUCCESS restores them only in its all-done branch.
			switch (iResult)
			{
				case (Int32)CMSSDK.CONVERT_RESULT.CONVERT_ALREADYWORK:
				case (Int32)CMSSDK.CONVERT_RESULT.CONVERT_SUCCESS:
					break;
				default:
					ConvertBtn.Visibility = Visibility.Visible;
					ConvertStopBtn.Visibility = Visibility.Collapsed;
					localFilePbExpanderContent.LocalFilePbExpanderGrid.IsEnabled = true;
					break;
			}
			if (message1.Length > 0)
			{
				VMSLog.Instance.AddOperatorLogItem(eTabName.Playback, "--", "--", message1, false, "--", bIsRecord);
			}
			if (bPopMessage)
			{
				tabItemPlayback.ShowMessageBox(message1, null);
			}
		}

		/// <summary>
		/// Kept in a static field so the delegate stays referenced while the converter can still
		/// call it.
		/// </summary>
		private static CMSSDK.CONVERTMP4_CALLBACK convertmp4_callback = new CMSSDK.CONVERTMP4_CALLBACK(ConvertMP4Callback);

		/// <summary>
		/// Any backward value gives 1, and otherwise the magnitude plus one, so 0 gives 1 and 2
		/// gives 3.
		/// </summary>
		private int realSpeed
		{
			get
			{
				if (LocalFilePbSpeedSlider.Value < 0)
				{
					return 1;
				}
				return (int)Math.Abs(LocalFilePbSpeedSlider.Value) + 1;
			}
		}

		/// <summary>
		/// Record which of the two play buttons was pressed last.
		/// </summary>
		public bool bBackPlay = false;
		public bool bForwardPlay = false;
		/// <summary>
		/// Plays backward at speed 1. During a stop it only sets bRestartPB, which later calls
		/// ForwardPlayBtn_Click. From idle it starts playback first. From pause it resumes, and a
		/// failed resume stops playback.
		/// </summary>
		public void BackPlay_Click(object sender, RoutedEventArgs e)
		{
            bBackPlay = true;
            bForwardPlay = false;
			if (bDoStopping || LocalPbStackPanel.Instance.IsDoStopping == true)
			{
				bRestartPB = true;
                return;
            }
			if (!this.IsPlaying)
			{
				this.PlayBtn_Click(sender, null);
				// Set after PlayBtn_Click has started playback forward; START_PB_SUCCESS applies it.
				LocalFilePbSpeedSlider.Value = -1;
				return;
			}
			if (tabItemPlayback.bPaused == true)
			{
				bool bRet = false;
				try
				{
					bRet = LocalPbStackPanel.playbackResume();
				}
				catch (Exception)
				{
					Console.WriteLine(" Exception");
				}

				if (!bRet)
				{
					this.StopPlaying();
					System.Diagnostics.Trace.WriteLine("Local Playback Resume Failed.");
					return;
				}

				tabItemPlayback.bPaused = false;
			}
			LocalFilePbSpeedSlider.Value = -1;
		}

		/// <summary>
		/// Plays forward at speed 1. During a stop it sets the slider and defers to the
		/// PLAYBACK_FINISH restart. From idle it starts through PlayBtn_Click. From pause it
		/// resumes, and a failed resume stops playback.
		/// </summary>
		public void ForwardPlayBtn_Click(object sender, RoutedEventArgs e)
		{
			bBackPlay = false;
			bForwardPlay = true;
			//Pause or Play
			if (bDoStopping || LocalPbStackPanel.Instance.IsDoStopping==true)
			{
				bRestartPB = true;
                LocalFilePbSpeedSlider.Value = 1;
                return;
			}
			if (!this.IsPlaying)
			{
				this.PlayBtn_Click(sender,null);
				return;
			}
			if (tabItemPlayback.bPaused == true)
			{
				bool bRet = false;
				try
				{
					bRet = LocalPbStackPanel.playbackResume();
				}
				catch (Exception)
				{
					Console.WriteLine(" Exception");
				}

				if (!bRet)
				{
					this.StopPlaying();
					System.Diagnostics.Trace.WriteLine("Local Playback Resume Failed.");
					return;
				}

				tabItemPlayback.bPaused = false;
			}
			LocalFilePbSpeedSlider.Value = 1;
		}

		/// <summary>
		/// bPaused is set before the native pause, and the slider goes to 0 so no speed is sent
		/// while paused; a failed pause stops playback.
		/// </summary>
		private void PauseBtn_Click(object sender, RoutedEventArgs e)
		{
			if (IsPlaying)
			{
				tabItemPlayback.bPaused = true;
				bool bRet = false;
				try
				{
					bRet = LocalPbStackPanel.playbackPause();
				}
				catch (Exception)
				{
					Console.WriteLine("LocalPbStackPanel.playbackPause Exception");
				}

				if (!bRet)
				{
					this.StopPlaying();
					System.Diagnostics.Trace.WriteLine("Local Playback Pause Failed.");
				}
				LocalFilePbSpeedSlider.Value = 0;
			}
		}
	}
}
