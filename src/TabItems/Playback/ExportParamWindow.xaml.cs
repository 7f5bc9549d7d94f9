/*
 * Dialog that gathers export settings: a destination folder picked from a folder tree, a file
 * name, the channels to export as checkboxes, the time range and an output format. The caller
 * constructs it with a starting folder and remote flag, then calls SetInfo or SetInfo_Remote to
 * fill the time labels and channel boxes before showing it. Window_Loaded binds the tree and
 * re-selects the starting folder segment by segment. PathText is a shared label that the
 * constructor, tree selection and file-name edits all rewrite as folder plus name, and FileName
 * reads it back.
 */
using VMS.Dialogs.CustomFolderBrowser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using CMSSDK;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using VMS.TabItems;
using Ionic.Zip;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Interaction logic for ExportParamWindow.xaml
    /// </summary>
    public partial class ExportParamWindow : Window, INotifyPropertyChanged
    {
        private BrowserViewModel _viewModel;
        /// <summary>
        /// Builds a new list on each read from the CheckBox children of ChannelPanel, in panel
        /// order; other child types are skipped.
        /// </summary>
        public List<CheckBox> listCheckBox
        {
            get
            {
                return ChannelPanel.Children.OfType<CheckBox>().ToList();
            }
        }
        public BrowserViewModel ViewModel
        {
            get { return _viewModel ?? (_viewModel = new BrowserViewModel()); }
        }
        /// <summary>
        /// Returns the whole path label, not just the typed name: the folder, a backslash and the
        /// file name as assembled by the handlers below.
        /// </summary>
        public string FileName 
        {
            get 
            {
                
                return PathText.Text;
            }
        }
        public string SelectedFolder 
        {
            get { return ViewModel.SelectedFolder; }
            // In both modes the label becomes the folder plus a trailing backslash, so C:\Export
            // shows as C:\Export\, while the view model keeps the bare value that later handlers
            // join with the file name.
            set 
            {
                if (!IsRemote)
                {
                    PathText.Text = string.Format("{0}\\", value);
                }
                else
                {
                    // 로컬 영역이 아닐때 해당 디바이스 영역이므로 그냥 경로만 표시만 해줘서 해당 디바이스에 파일명 경로을 넘겨주고 파일명에 대한 처리 및 다운로드를 한다.
                    PathText.Text = string.Format("{0}\\", value);
                }
                ViewModel.SelectedFolder = value;
            }
        }
        public DateTime startTime
        {
            set
            {
                StartTime.Text = value.ToString();
            }
        }
        public DateTime endTime
        {
            set
            {
                EndTime.Text = value.ToString();
            }
        }
        /// <summary>
        /// Backs the export format combo box; ExportFormtCb_Loaded appends to it and nothing here
        /// clears it.
        /// </summary>
        public ObservableCollection<string> list = new ObservableCollection<string>();
        private bool IsRemote;
        public ExportParamWindow(string sPath, bool bRemote = false)
        {
            InitializeComponent();
            // IsRemote has to be set before SelectedFolder, because the setter branches on it.
            IsRemote = bRemote;

            SelectedFolder = sPath;

            //Export 기본값 AVI;
            ExportFormtCb.SelectedIndex = 1;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foldersTree.ItemsSource = ViewModel.Folders;

            // Splitting on backslash turns D:\Video\Cam into D:, Video and Cam, which
            // GetSelectedFolder matches level by level in the tree.
            GetSelectedFolder(ViewModel.Folders, ViewModel.SelectedFolder.Split('\\'));

            if (IsRemote)
            {
                // Remote 시에는 Folder Name 이 아니라
                // File Name 부분
                FileNameHeader.Text = (string)FindResource("FolderNameSemicolonStr");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event Method to fire when value Changes
        /// </summary>
        /// <param name="propertyName">Property that got changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void TreeViewItemSelectedChanged(object sender, RoutedEventArgs e)
        {
            var item = sender as TreeViewItem;
            // Reads ViewModel.SelectedFolder rather than the item, so the view model must already
            // hold the new folder when this runs.
            if (item != null)
            {
                item.BringIntoView();
                // Marking the event handled stops it bubbling on to ancestor TreeViewItems.
                e.Handled = true;

                // PathText 값변경
                if (!IsRemote)
                {
                    // The label is rebuilt from the selected folder and the typed file name.
                    PathText.Text = string.Format("{0}\\{1}", ViewModel.SelectedFolder, FilenameText.Text);
                }
                else
                {
                    PathText.Text = string.Format("{0}\\{1}", ViewModel.SelectedFolder, FilenameText.Text);
                }

                // 원격으로 받을 때는.. 별도의 아무런 처리를 해줄필요가 없음
                // 디바이스에서 파일명 처리 및 폴더생성 다 해줌
            }
        }

        private void FilenameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsRemote)
            {
                // For folder C:\Export and typed name clip the label becomes C:\Export\clip; an
                // empty name leaves a trailing backslash.
                PathText.Text = string.Format("{0}\\{1}", ViewModel.SelectedFolder, FilenameText.Text);
            }
            else
            {
                // 로컬 재생을 제외한 전부 Remote Device 로부터 받기 때문에 파일명에 대한 수정권한만 줌.
                PathText.Text = string.Format("{0}\\{1}", ViewModel.SelectedFolder, FilenameText.Text);
            }
        }

        private void ChannelSelectAll(object sender, RoutedEventArgs e)
        {
            List<CheckBox> cBoxes = ChannelPanel.Children.OfType<CheckBox>().ToList();
            // bIsChecked is true when any enabled box is still unchecked: one unchecked box of
            // three makes the click check all, and a click with all checked clears them; disabled
            // boxes keep their state.
            bool bIsChecked = (cBoxes.FirstOrDefault(x => x.IsChecked == false && x.IsEnabled == true) == null) ? false : true;

            foreach (CheckBox cb in cBoxes)
            {
                if (cb.IsEnabled == true)
                {
                    cb.IsChecked = bIsChecked;
                }
            }

            SelectAllCheckBox.IsChecked = bIsChecked;
        }

        private void StartExportBtn_Click(object sender, RoutedEventArgs e)
        {
            // A true DialogResult is what the caller's ShowDialog returns, marking that export
            // should go ahead.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Recursive walk: at level i the first folder whose name exactly equals segment i is
        /// selected and its children are searched with i + 1; it ends when segments run out or
        /// nothing matches.
        /// </summary>
        private void GetSelectedFolder(ObservableCollection<FolderViewModel> folders, string[] selectedFolders, int i = 0)
        {
            if (selectedFolders.Length > i)
            {
                foreach (var item in folders)
                {
                    if (item.FolderName.Equals(selectedFolders[i]))
                    {
                        item.DoFolderSelecting();
                        GetSelectedFolder(item.Folders, selectedFolders, i + 1);
                        break;
                    }
                }
            }
        }

        public void SetInfo(List<int> ch, DateTime start, DateTime end, string DefulatName = "", bool bIsNormalPB = true)
        {
            startTime = start;
            endTime = end;

            LocalEventItem item = null;
            // For event playback the channel comes from the event list's selected item instead of
            // ch; with no selection the method returns after setting the times, adding no
            // checkbox.
            if (bIsNormalPB == false)
            {
                item = LocalPbStackPanel.Instance.EventListView.SelectedItem as LocalEventItem;
                if (item == null)
                {
                    return;
                }

                //체크박스 생성, 추가
                CheckBox CB = new CheckBox() { Content = string.Format("(CH{0:##}) {1}", item.iCH, item.SiteName) };
                CB.IsChecked = true;
                CB.Tag = item.iCH - 1;
                ChannelPanel.Children.Add(CB);
            }
            else
            {
                CheckBox CB;
                foreach (var channel in ch)
                {
                    //체크박스 생성, 추가
                    CB = new CheckBox() { Content = (string.Format("(CH{0:##})", channel+1)) };
                    CB.IsChecked = true;
                    CB.Tag = channel;
                    ChannelPanel.Children.Add(CB);
                }
            }

            SelectAllCheckBox.IsChecked = true;
        }

        public void SetInfo_Remote(int channelNum, DateTime start, DateTime end, string DefulatName = "")
        {
            startTime = start;
            endTime = end;

            if (DefulatName.Length == 0)
            {
                FilenameText.Text = (string)FindResource("ArchiveStr");
            }
            else
            {
                FilenameText.Text = DefulatName;
            }

            for (int i = 0; i < channelNum; i++)
            {
                // These boxes get no Tag, unlike those from SetInfo, so code reading Tag finds
                // null here.
                CheckBox CB = new CheckBox() { Content = string.Format("Channel {0}", i + 1) };
                CB.IsChecked = true;
                ChannelPanel.Children.Add(CB);
            }

            SelectAllCheckBox.IsChecked = true;
        }

        private void ExportFormtCb_Loaded(object sender, RoutedEventArgs e)
        {            
            if (IsRemote == true)
            {
                var siteid = RemotePbExpanderContent.Instance.GetSiteUid();
                var site = SiteManager.GetSitefromUID(siteid);
                // Only DVR sites and old-type NVR sites can take the AVI-only path; other remote
                // sites and local export get all five formats, where index 1 is AVI.
                if(site.eType == DeviceType.DVR || (site.eType == DeviceType.NVR && site.nvrType == NVRType.OLD_NVR))
                {
                    if(ExportFormtCb.ToString() != "EXPORT_FORMAT_AVI")
                    {
                        list.Add("AVI");

                        ExportFormtCb.ItemsSource = list;
                        ExportFormtCb.SelectedIndex = 0;

                        return;
                    }
                }
            }

            list.Add("RAW");
            list.Add("AVI");
            list.Add("MKV");
            list.Add("MOV");
            list.Add("MP4");

            ExportFormtCb.ItemsSource = list;
            ExportFormtCb.SelectedIndex = 1;
        }
    }
}
