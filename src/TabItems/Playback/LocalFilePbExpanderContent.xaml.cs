/*
 * Builds the local-file playback list for a folder and switches the panel between playback and
 * convert layouts. SetPbInstance must run first: it stores the playback tab and its stack panel,
 * and the tree and toggle handlers return early until it has. Selecting a folder stops or resets
 * playback, then CreateFileListView reads fixed-size records from the folder's RecordDB file,
 * keeps those naming a .drv file present in the folder, and adds one item per valid record to both
 * the stack panel's list and the display grid's list. The remaining methods forward audio and
 * camera selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using CMSSDK;
using VMS.TabItems;
using VMS.Dialogs.CustomFolderBrowser;
using VMS.TabItems.Playback;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// LocalFilePbExpanderContent.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LocalFilePbExpanderContent : UserControl
    {
        /// <summary>
        /// The constructor overwrites this field, so Instance returns the most recently constructed
        /// control, or creates one on first use.
        /// </summary>
        static LocalFilePbExpanderContent instance;

        TabItemPlayback tabItemPlayback;
        LocalFilePbStackPanel localFilePbStackPanel;

        public static LocalFilePbExpanderContent Instance
        {
            get { return instance ?? (instance = new LocalFilePbExpanderContent()); }
        }

        /// <summary>
        /// Static, so every instance shares one folder view model and its selected folder.
        /// </summary>
        static BrowserViewModel _viewModel;
        public BrowserViewModel ViewModel
        {
            get { return _viewModel ?? (_viewModel = new BrowserViewModel()); }
        }

        double enableOpacity = 1.0;
        double disableOpacity = 0.3;

        public LocalFilePbExpanderContent()
        {
            InitializeComponent();
            instance = this;
        }

        #region 로컬 파일 Playback 관련 처리 함수들

        private int oldIndex = -1;
        private void LocalFilePbTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (tabItemPlayback == null)  // 초기화 하지 않았으면 리턴
                return;

            // Playback that still needs stopping goes through the stop button handler; otherwise
            // only the playback info is reset, before the list is rebuilt from the newly selected
            // folder.
            if (localFilePbStackPanel.IsNeedStop())
                localFilePbStackPanel.StopBtn_Click(sender, null);
            else
                localFilePbStackPanel.InitInfoAfterStop();
            
            DirectoryInfo selectedDir = new DirectoryInfo(ViewModel.SelectedFolder);
            CreateFileListView(selectedDir);
        }

        public void CreateFileListView(DirectoryInfo directory)
        {
            // A folder that no longer exists empties both lists and stops.
            if (Directory.Exists(directory.FullName) == false)
            {
                localFilePbStackPanel.LocalFilePbListView.Items.Clear();
                tabItemPlayback.PlaybackDisplayGrid.ListView.FilePbListView.Items.Clear();
                return;
            }
            localFilePbStackPanel.RemoveSortAdorner();

            // Each RecordDB record is 736 bytes: a 520-byte UTF-16 path at 0, a 128-byte site name
            // at 520, a 64-byte camera field at 584, and two 8-byte times at 720 and 728; bytes
            // 712 to 719 are not read.
            int SpecBinSize = 736;
            int SpecFileNameBinSize = 520;
            int SpecSiteNameBinSize = 128;
            int SpecCamNumBinSize = 64;
            int SpecTimeBinSize = 8;

            localFilePbStackPanel.LocalFilePbListView.Items.Clear();
            tabItemPlayback.PlaybackDisplayGrid.ListView.FilePbListView.Items.Clear();

            // Only file names are collected; a record is shown only if its stored path ends in one
            // of these names.
            FileInfo[] fileInfos = directory.GetFiles("*.drv");
            if (fileInfos.Length == 0)
                return;
            
            List<string> fileNameList = new List<string>();
            foreach (var fileInfo in fileInfos)
            {
                fileNameList.Add(fileInfo.Name);
            }

            FileStream fileStream;
            try
            {
                // Only a missing RecordDB ends the method quietly; other IO errors opening it are
                // not caught here.
                fileStream = new FileStream(directory.ToString() + "/RecordDB" , FileMode.Open, FileAccess.Read);
            }
            catch (FileNotFoundException e)
            {
                Trace.WriteLine(e.ToString());
                return;
            }

            long BytesCount = fileStream.Length;
            // Integer division drops a trailing partial record: a 1500-byte file gives two records
            // and 28 bytes left unread.
            int DBLineCount = (int)BytesCount / SpecBinSize;

            BinaryReader reader = new BinaryReader(fileStream);

            long lBinData;
            DateTime Jan1st1970 = new DateTime(1970, 1, 1);            

            for (int i = 0; i < DBLineCount; i++)
            {
                byte[] BinBuffer = reader.ReadBytes(SpecBinSize);

                byte[] TmpFilePath = new byte[SpecFileNameBinSize];
                Array.Copy(BinBuffer, 0, TmpFilePath, 0, SpecFileNameBinSize);
                string StringBuffer = System.Text.Encoding.Unicode.GetString(TmpFilePath);
                // Text ends at the first null char, and the file name is whatever follows the last
                // backslash in the stored path.
                string PathStr = StringBuffer.Split('\0').First();
                string filename = PathStr.Split('\\').Last();

                //RecordDB의 rdv file이 local의 rdv file과 동일하다면.
                if (fileNameList.Contains(filename))
                {
                    // The stored directory is replaced by the folder being browsed, so the item
                    // points at the local copy.
                    PathStr = directory.ToString() + "\\" + filename;

                    //카메라 번호 확인 & 삽입
                    byte[] TmpCamString = new byte[SpecCamNumBinSize];
                    Array.Copy(BinBuffer, SpecFileNameBinSize + SpecSiteNameBinSize, TmpCamString, 0, SpecCamNumBinSize);
                    string TmpCamValue = System.Text.Encoding.Unicode.GetString(TmpCamString);
                    string CamStr = TmpCamValue.Split('\0').First();

                    byte[] TmpSiteString = new byte[SpecSiteNameBinSize];
                    Array.Copy(BinBuffer, SpecFileNameBinSize, TmpSiteString, 0, SpecSiteNameBinSize);
                    string TmpSiteValue = System.Text.Encoding.Unicode.GetString(TmpSiteString);
                    string SiteStr = TmpSiteValue.Split('\0').First();

                    //Epoch Time 확인
                    // Little-endian 64-bit read of bytes 720 to 727, counted as seconds since 1970.
                    lBinData = BitConverter.ToInt64(BinBuffer, SpecBinSize - 2 * SpecTimeBinSize);
                    // The raw second counts are also kept, cast through UInt64 back to long, and
                    // passed to the list item alongside the DateTimes.
                    UInt64 StartTriggerTime = (UInt64)lBinData;

                    DateTime startTime = Jan1st1970.AddSeconds(lBinData);


                    //Epoch Time 확인

                    lBinData = BitConverter.ToInt64(BinBuffer, SpecBinSize - SpecTimeBinSize);

                    UInt64 EndTriggerTime = (UInt64)lBinData;

                    DateTime endTime = Jan1st1970.AddSeconds(lBinData);

                    // Records whose start or end is exactly the epoch are skipped, and so are
                    // spans of three seconds or less: start 100 and end 103 gives 3 s and is
                    // dropped, end 104 is kept.
                    if ((DateTime.Compare(Jan1st1970, startTime) != 0) && (DateTime.Compare(Jan1st1970, endTime) != 0))
                    {
                        if ((endTime - startTime).TotalSeconds > 3)
                        {
                            LocalFilePbListViewItem item = new LocalFilePbListViewItem(filename, PathStr, startTime, endTime, -1, SiteStr, CamStr, (long)StartTriggerTime, (long)EndTriggerTime);

                            // The same item object goes into both lists.
                            localFilePbStackPanel.LocalFilePbListView.Items.Add(item);
                            tabItemPlayback.PlaybackDisplayGrid.ListView.FilePbListView.Items.Add(item);
                        }
                    }

                }                 
            }

            // Closing the reader also closes the underlying FileStream.
            reader.Close();

            InitListView();

        }

        private void InitListView()  // LocalFilePlayback ListView 초기화
        {
             // Scroll 할때.. 맨 위로가면서 그림
            System.Windows.Controls.Decorator decorator = VisualTreeHelper.GetChild(localFilePbStackPanel.LocalFilePbListView, 0) as System.Windows.Controls.Decorator;
            // Reaches the ScrollViewer through the list view's template, expecting a Decorator as
            // its first visual child, then resets scrolling to the top.
            System.Windows.Controls.ScrollViewer scrollViewer = decorator.Child as ScrollViewer;
            scrollViewer.ScrollToTop();
        }


        #endregion

        #region 컨버트 관련 부분

        private void LocalFilePbToggleSwitchBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)  // 초기화 하지 않았으면 리턴
                return;

            ChangeUIMode();
        }

        private void LocalFilePbToggleSwitchBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)  // 초기화 하지 않았으면 리턴
                return;

            if (localFilePbStackPanel.LocalFilePbSpeedSlider == null)  // 버추얼 스택패널이 실행되지 않았으면 리턴
                return;

            // 초기화 
            try
            {
                // Only running, unpaused playback is stopped before switching to the convert
                // layout.
                if (tabItemPlayback.bPaused == false)
                    localFilePbStackPanel.StopBtn_Click(sender, null);
            }
            catch (NullReferenceException ex)
            {
                Trace.WriteLine(ex.ToString());
                // 아무것도 재생하지 않을 때는 null 이 뜨므로 걍 처리.
                // 초기화 용이다.
                // 왜냐하면 재생을 하지 않거나 초기화가 되지 않은 상태에서 이 부분이 호출되는 경우가 존재하기 때문에 일단 캐치
            }


            ChangeUIMode();
        }

        private void ChangeUIMode()
        {
            // Checked means playback layout: slider and time text shown, convert path, button and
            // export text hidden, and the control bar and bookmark button enabled at full opacity;
            // unchecked inverts each of these and dims the two controls to 0.3.
            if (LocalFilePbToggleSwitchBtn.IsChecked == true)
            {
                localFilePbStackPanel.LocalFilePbSlider.Visibility = Visibility.Visible;
                localFilePbStackPanel.LocalFilePbSliderTimeText.Visibility = Visibility.Visible;
                
                localFilePbStackPanel.ConvertPathPanel.Visibility = Visibility.Collapsed;
                localFilePbStackPanel.ConvertBtn.Visibility = Visibility.Collapsed;
                localFilePbStackPanel.ExportText.Visibility = Visibility.Collapsed;

                localFilePbStackPanel.PlayControlBarPanel.Opacity = enableOpacity;
                localFilePbStackPanel.PlayControlBarPanel.IsEnabled = true;

                localFilePbStackPanel.LocalFilePbBookmarkBtn.Opacity = enableOpacity;
                localFilePbStackPanel.LocalFilePbBookmarkBtn.IsEnabled = true;
            }
            else
            {
                localFilePbStackPanel.LocalFilePbSlider.Visibility = Visibility.Collapsed;
                localFilePbStackPanel.LocalFilePbSliderTimeText.Visibility = Visibility.Collapsed;
                
                localFilePbStackPanel.ConvertPathPanel.Visibility = Visibility.Visible;
                localFilePbStackPanel.ConvertBtn.Visibility = Visibility.Visible;
                localFilePbStackPanel.ExportText.Visibility = Visibility.Visible;

                localFilePbStackPanel.PlayControlBarPanel.Opacity = disableOpacity;
                localFilePbStackPanel.PlayControlBarPanel.IsEnabled = false;

                localFilePbStackPanel.LocalFilePbBookmarkBtn.Opacity = disableOpacity;
                localFilePbStackPanel.LocalFilePbBookmarkBtn.IsEnabled = false;
            }
        }

        #endregion


        #region Local Playback List에서 해당 아이템 클릭 시 그 시간대에 해당하는 이벤트 개체를 넘겨줌

        public void SetPbInstance(object obj)
        {
            // Both fields must be set before the list-building, audio and camera methods run, as
            // only the tree and toggle handlers check for null.
            tabItemPlayback = (TabItemPlayback)obj;
            localFilePbStackPanel = tabItemPlayback.LocalFilePbStackPanel;
        }

        #endregion

        public void EnableAudioStream(bool bEnable)
        {
            if (localFilePbStackPanel.IsPlaying == false)  //재생되지 않는 상태에서는 오디오재생을 제어하지 않는다.
            {
                return;
            }

            bool bRet = false;
            try
            {
                // Any exception leaves bRet false, so the audio output is not refreshed.
                bRet = LocalPbExpanderContent.SetAudio(0, bEnable);
                //오디오 On/Off를 실제 완료한 상태에서.
                //오디오 볼륨 UI 값대로 셋팅.
            }
            catch (Exception)
            {
                Console.WriteLine("SetAudio Exception");
            }

            if (bRet)
            {
                var displayGrid =tabItemPlayback.PlaybackDisplayGrid;
                if (displayGrid != null && displayGrid.PlayAudioDisplayContent != null)
                {
                    // After a successful switch, the current audio display is passed to PlayAudio
                    // again.
                    displayGrid.PlayAudio(displayGrid.PlayAudioDisplayContent, null); //오디오 출력 순서 교체. 
                }
            }
        }

        public void SetCurSelCamera(int nViewIdx, CameraInfo CamInfo)
        {
            // Maps the view slot to a channel through ViewDict. The camera's SetCurSelCamera is
            // called only when the same channel is chosen twice in a row, with oldIndex starting
            // at -1: channels 2 then 2 trigger it on the second call, 2 then 5 do not.
            var ChIdx = tabItemPlayback.ViewDict[nViewIdx];
            CamInfo.LocalPbSelCam = ChIdx;
            if (oldIndex == ChIdx)
            {
                CamInfo.SetCurSelCamera(ChIdx);
            }
            oldIndex = ChIdx;
        }


    }
}
