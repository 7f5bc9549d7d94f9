/*
 * Code-behind for the playback list views. It forwards selections, double-clicks and page buttons
 * to the singleton local, local-file and remote playback panels, so those panels act on the rows
 * chosen here. Double-click starts playback when stopped, or stops it and restarts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Plain property holder with no behavior of its own.
    /// </summary>
    public class LocalCameraData
    {
        public CMSSDK.VIEW_PLAY_TYPE ViewType { get; set; }
        public Dictionary<int, LiveView.ChannelStreamInfo> ChSetDict { get; set; }
        public int iChIndex { get; set; }
        public string sCameraTitle { get; set; }
        public string sDeviceType { get; set; }
        public SiteInfo Info { get; set; }
        public int iChRecordIndex { get; set; }
        public int nViewIndx { get; set; }
    }
    /// <summary>
    /// MainListView.xaml 的交互逻辑
    /// </summary>
    public partial class MainListView : UserControl
    {
        public MainListView()
        {
            InitializeComponent();
        }


        private void EventListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors the selected row onto the local playback panel's list, including -1 when
            // nothing is selected.
            LocalPbStackPanel.Instance.EventListView.SelectedIndex = this.EventListView.SelectedIndex;
        }
        private void LocalFilePbListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LocalFilePbStackPanel.Instance.LocalFilePbListView.SelectedIndex = this.FilePbListView.SelectedIndex;
        }

        private void EventListView_ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LocalPbStackPanel.Instance.IsStop)
            {
                // Already stopped, so playback can start at once on the newly selected row.
                LocalPbStackPanel.Instance.ForwardPlayBtn_Click(sender, null);
            }
            else
            {
                LocalPbStackPanel.Instance.StopPlaying(false);
                // The wait for the stop to finish runs on a worker task, polling IsDoStopping
                // every 50 ms, so the UI thread is not blocked meanwhile.
                Task.Factory.StartNew(() =>
                {
                    while (LocalPbStackPanel.Instance.IsDoStopping)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    // ForwardPlayBtn_Click touches UI controls, so it is marshalled back to the UI
                    // thread rather than run on the worker.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LocalPbStackPanel.Instance.ForwardPlayBtn_Click(sender, null);
                    });
                });
            }
        }
        private void FileListView_ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LocalFilePbStackPanel.Instance.IsPlaying == false)
            {
                LocalFilePbStackPanel.Instance.ForwardPlayBtn_Click(sender, null);
            }
            else
            {
                // No restart is started here. The panel's bRestartPB flag is set before
                // StopPlaying so it is already true while the stop runs.
                LocalFilePbStackPanel.Instance.bRestartPB = true;
                LocalFilePbStackPanel.Instance.StopPlaying(false);
            }
        }

        private void EventPreviousPagetBtn_Click(object sender, RoutedEventArgs e)
        {
            // Any mode other than RemotePbMode is paged through the local playback panel.
            if (TabItemPlayback.Instance.currentPbMode == PbMode.RemotePbMode)
            {
                RemotePbStackPanel.Instance.EventPreviousPagetBtn_Click(sender, null);
            }
            else
            {
                LocalPbStackPanel.Instance.EventPreviousPagetBtn_Click(sender, null);
            }
        }

        private void EventNextPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (TabItemPlayback.Instance.currentPbMode == PbMode.RemotePbMode)
            {
                RemotePbStackPanel.Instance.EventNextPageBtn_Click(sender, null);
            }
            else
            {
                LocalPbStackPanel.Instance.EventNextPageBtn_Click(sender, null);
            }
        }

        private void RemoteListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RemotePbStackPanel.Instance.EventListView.SelectedIndex = this.RemoteListView.SelectedIndex;
        }

        private void RemoteListView_ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (RemotePbStackPanel.Instance.IsStop)
            {
                RemotePbStackPanel.Instance.ForwardPlayBtn_Click(sender, null);
            }
            else
            {
                // Same stop-then-restart pattern as the file list: the flag is set before the
                // stop, and all three StopPlaying flags are false.
                RemotePbStackPanel.Instance.bRestartPB = true;
                RemotePbStackPanel.Instance.StopPlaying(false, false, false);
            }
        }
        private void IPCamExportListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors the export list selection onto the remote panel's export list.
            RemotePbStackPanel.Instance.IPCamExportListView.SelectedIndex = this.IPCamExportListView.SelectedIndex;
        }
    }
}
