using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Export window for NEW_NVR recorders. The recorder writes the export itself
    /// (CMD_REMOTE_EXPORT_START) and keeps the list of its exports; CMD_REMOTE_EXPORT_REMOVE
    /// deletes one, and with an empty name only reads the list. Every reply carries the list.
    /// </summary>
    public partial class RemoteNVRExport : Window
    {
        private static RemoteNVRExport instance;
        public static RemoteNVRExport Instance
        {
            get { return instance ?? (instance = new RemoteNVRExport()); }
        }

        // Kept in a static field so the collector leaves it while native code holds it.
        private static CMSSDK.SENDCOMMAND_CALLBACK cmdCallback = new CMSSDK.SENDCOMMAND_CALLBACK(SendCommandCallback);
        private int uid = -1;
        private List<CMSSDK.stRemoteExportList> files = new List<CMSSDK.stRemoteExportList>();

        public RemoteNVRExport()
        {
            InitializeComponent();
        }

        public void InitValue()
        {
            uid = -1;
            files.Clear();
            FileListView.Items.Clear();
            ChannelCombo.Items.Clear();
        }

        public void SetTimeRange(string start, string end)
        {
            StartTime.Text = start;
            EndTime.Text = end;
        }

        /// <summary>
        /// Called on a worker thread: fills the channels on the UI thread and asks the recorder
        /// for its list.
        /// </summary>
        public void UpdateFileList(int uid)
        {
            this.uid = uid;
            Dispatcher.Invoke(new Action(() =>
            {
                SiteInfo site = SiteManager.GetSitefromUID(uid);
                for (int i = 0; site != null && i < site.ChannelList.Count; i++)
                    ChannelCombo.Items.Add(i + 1);
                ChannelCombo.SelectedIndex = 0;
            }));
            Send(CMSSDK.COMMAND_TYPE.CMD_REMOTE_EXPORT_REMOVE, new CMSSDK.stRemoteExportRemove { sFileName = "" });
        }

        private void Send<T>(CMSSDK.COMMAND_TYPE cmd, T args)
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr p = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(args, p, false);
            try { SiteManager.SendCommand(IntPtr.Zero, (int)cmd, p, size, uid, cmdCallback, false); }
            catch (Exception e) { Console.WriteLine("SendCommand Exception"); }
            finally { Marshal.FreeHGlobal(p); }
        }

        /// <summary>
        /// The reply is iNumExport entries in a row, read here before the native side frees it.
        /// </summary>
        private static void SendCommandCallback(IntPtr pParam, int uid, int cmdType, bool bResult, IntPtr retInfo, int error_no)
        {
            List<CMSSDK.stRemoteExportList> list = new List<CMSSDK.stRemoteExportList>();
            if (bResult && retInfo != IntPtr.Zero)
            {
                int size = Marshal.SizeOf(typeof(CMSSDK.stRemoteExportList));
                int n = Marshal.PtrToStructure<CMSSDK.stRemoteExportList>(retInfo).iNumExport;
                for (int i = 0; i < n; i++)
                    list.Add(Marshal.PtrToStructure<CMSSDK.stRemoteExportList>(retInfo + i * size));
            }
            // A reply that comes after the window closed has nothing to show.
            RemoteNVRExport wnd = instance;
            if (wnd != null)
                wnd.Dispatcher.BeginInvoke(new Action(() => wnd.ShowFileList(bResult, list)));
        }

        private void ShowFileList(bool bResult, List<CMSSDK.stRemoteExportList> list)
        {
            if (!bResult)
            {
                MessageBox.Show(this, FindResource("ArchiveFailStr").ToString(), FindResource("MainAppNameStr").ToString());
                return;
            }
            files = list;
            FileListView.Items.Clear();
            foreach (CMSSDK.stRemoteExportList f in files)
                FileListView.Items.Add(new { Name = f.sExportName, Size = f.sFileSize, Remain = f.sRemainSize, Channels = f.iTotalChannel, Added = f.bAdd });
        }

        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            if (uid < 0 || ChannelCombo.SelectedIndex < 0)
                return;
            Send(CMSSDK.COMMAND_TYPE.CMD_REMOTE_EXPORT_START, new CMSSDK.stRemoteExportStart { sStartTime = StartTime.Text, sEndTime = EndTime.Text, iCH = ChannelCombo.SelectedIndex });
        }

        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FileListView.SelectedIndex < 0)
                return;
            Send(CMSSDK.COMMAND_TYPE.CMD_REMOTE_EXPORT_REMOVE, new CMSSDK.stRemoteExportRemove { sFileName = files[FileListView.SelectedIndex].sExportName });
        }

        // The window closes (a hidden one would pop up again when full screen ends, which shows
        // every window); the next export opens a new one.
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            instance = null;
        }
    }
}
