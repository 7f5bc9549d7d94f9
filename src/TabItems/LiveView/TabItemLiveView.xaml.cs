/*
 * Hosts the live-view tab. Its constructor registers the tab's display grid and Emap elements with
 * the ViewConfig singleton and restores expander state from a JSON layout file, which is written
 * back whenever keyboard focus leaves the tab. Selecting and unselecting the tab hands video
 * decoding back and forth with the playback tab. On selection it asks playback to close its
 * decoders, and a background task polls a flag set by PlaybackCloseDecoderOKDelegate before
 * turning decoding on for the shown view. On unselection a task turns decoding off for every view
 * and then invokes LiveViewCloseDecoderOKCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VMS.ChromeTab;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows.Shapes;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Data;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// Serialized layout state: whether the device expander is open, and the open state kept for
    /// each device window type.
    /// </summary>
    public class LiveViewLayoutConfig
    {
        public bool bDeviceExpanderExpanded;
        public Dictionary<DEVICE_WINDOW_TYPE, bool> dictExpanderWindow;

        public LiveViewLayoutConfig()
        {
            this.dictExpanderWindow = new Dictionary<DEVICE_WINDOW_TYPE, bool>();
        }
        /// <summary>
        /// Takes the tab's expander dictionary by reference, serializes this object with fastJSON
        /// and writes the text to sPath.
        /// </summary>
        public void Save(string sPath, TabItemLiveView LiveViewLayout)
        {
            this.dictExpanderWindow = LiveViewLayout.DeviceContent.DefaultExpanderStatus;
            this.bDeviceExpanderExpanded = LiveViewLayout.DeviceExpander.IsExpanded;
            string json = fastJSON.JSON.ToJSON(this);
            MainWindow.WriteToFile(sPath, json);
        }
    }

    /// <summary>
    /// Interaction logic for TabItemLiveView.xaml
    /// </summary>
    public partial class TabItemLiveView : ChromeTabItem
    {
        #region DLL of ipcamera
        [System.Runtime.InteropServices.DllImport("CMSSDK.dll")]
        private static extern IntPtr GetIPCamConfig(int uid, int ch);
        [System.Runtime.InteropServices.DllImport("CMSSDK.dll")]
        private static extern int SetIPCamConfig(int uid, int ch, ref CMSSDK.stIPCamconfig config_new);
        #endregion DLL of ipcamera

        /// <summary>
        /// Static, so it is shared by every instance; OnSelected sets it to true and OnUnselected
        /// sets it to false.
        /// </summary>
        public static bool bSelected = false;
        public static bool Selected
        {
            get { return TabItemLiveView.bSelected; }
        }

        /// <summary>
        /// Path of the saved layout settings.
        /// </summary>
        private readonly String sLayoutPath = MainWindow.sSettingFolder + "\\LiveViewSettingLayout.json";
        private bool _isInitialed;

        #region Hybrid Seperate Change Tab Setting

        /// <summary>
        /// Set when the tab is left in hybrid mode, so OnSelected can check the hybrid box again
        /// and then clear this flag.
        /// </summary>
        public bool PreviousHybrid = false;
        /// <summary>
        /// Polled by the task started in OnSelected. OnSelected resets it to false, and
        /// PlaybackCloseDecoderOKDelegate sets it to true.
        /// </summary>
        private bool isPbCloseDecoder = false;

        #endregion Hybrid Seperate Change Tab Setting

        #region 解碼關閉回傳panel解碼關閉完成

        public delegate void LIVEVIEW_CLOSE_DECODER_OK_CALLBACK();

        /// <summary>
        /// Static, and called from the background task in OnUnselected after every view's decoding
        /// has been switched off; when null, no one is notified.
        /// </summary>
        public static LIVEVIEW_CLOSE_DECODER_OK_CALLBACK LiveViewCloseDecoderOKCallback;

        #endregion

        #region Constructor

        public TabItemLiveView()
        {
            this.InitializeComponent();
            ViewConfig.Instance.pDisPlayGrid = displayGrid;
            // Marks this grid as the live one (the playback grid leaves it false); its cells take
            // sites and cameras dropped from the device list.
            DisplayGridDragDrop.SetIsIntegrateWithView(displayGrid, true);
            DisplayGridDragDrop.SetIsDropTarget(displayGrid.splitGrid, true);
            ViewConfig.Instance.EmapControl = EmapBorder;
            ViewConfig.Instance.EmapPicView = MapPictureBorder;
            ViewConfig.Instance.EmapCanvas = MapCanvas;
            // Registers this tab as the target of playback's static close-decoder callback; a
            // later instance replaces it.
            TabItems.Playback.TabItemPlayback.PlaybackCloseDecoderOKCallback = PlaybackCloseDecoderOKDelegate;
            // Runs before Loaded, so the restored expander state is in place when the tab first
            // shows. A missing file keeps the defaults.
            this.LoadSetting();
            displayGrid.splitToolbar.SetBinding(SplitToolBar.ShowedViewProperty,
                                                new Binding { Source = ViewConfig.Instance, Path = new PropertyPath("ShowedView") });
            this._isInitialed = false;
        }

        #endregion
        private void LiveViewTab_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the tab re-enters the visual tree. The flag keeps the
            // view management from being loaded, and the split layout from being rebuilt, a second
            // time.
            if (this._isInitialed)
                return;
            this.DeviceContent.ViewManagement.LoadViewManagement();
            var view = ViewConfig.Instance.ShowedView;
            List<SplitSpan> spans = view.GetLayoutSpans(view.ModeComboIdx);
            // The span list and the previously chosen span index both come from the shown view's
            // current mode index.
            displayGrid.splitToolbar.SetSplit(spans, view.SpanPreviousIndex[view.ModeComboIdx], view.SplitMode, 0);

            ViewConfig.Instance.RefreshShowView();
            _isInitialed = true;
            // The login limited the panel and grid that existed then; a tab built later (opened
            // again after a Guest or limited login) takes the current account's limits too.
            if (UserManagement.Instance.CurrentAccount != null)
                UserManagement.Instance.Login_ThisAccount(UserManagement.Instance.CurrentAccount);
        }

        /// <summary>
        /// load last setting when initialle.
        /// </summary>
        /// <returns></returns>
        private bool LoadSetting()
        {

            if (!File.Exists(this.sLayoutPath))
                return false;
            var str = File.ReadAllText(this.sLayoutPath);
            var var = fastJSON.JSON.ToObject<LiveViewLayoutConfig>(str);
            this.DeviceContent.DefaultExpanderStatus = var.dictExpanderWindow;
            this.DeviceExpander.IsExpanded = var.bDeviceExpanderExpanded;
            return true;
        }
        /// <summary>
        /// Save setting when focus changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // Writes the layout each time keyboard focus leaves the tab, so the file holds the
            // state last seen before focus moved elsewhere.
            if (e.NewValue.Equals(false))
            {
                LiveViewLayoutConfig var = new LiveViewLayoutConfig();
                var.Save(this.sLayoutPath, this);
            }
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        public override void Close()
        {
            base.Close();
            // Detaches the grid registered in the constructor from the ViewConfig singleton.
            ViewConfig.Instance.pDisPlayGrid = null;
            this.DeviceContent.ViewManagement.UnloadViewManagement();
        }

        /// <summary>
        /// On tabItem unSelected.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnUnselected(RoutedEventArgs e)
        {

            base.OnUnselected(e);
            if (this.displayGrid.PlayAudioDisplayContent != null)
            {
                this.displayGrid.PlayAudioDisplayContent.ChangeAudioStatus();
            }
            bSelected = false;
            ViewConfig.Instance.pDisPlayGrid.WarningAudioPlay(false, null);

            #region Hybrid Seperate Change Tab Handle
            // In hybrid mode the separate box is checked while another tab is active, and
            // PreviousHybrid records that hybrid must be restored on return.
            if (ViewConfig.Instance.bIsHybrid)
            {
                ViewConfig.Instance.ChangeTabInHybrid = true;
                ViewConfig.Instance.GetViewManagement().seperateCB.IsChecked = true;
                this.PreviousHybrid = true;
            }

            #endregion

            #region 解碼關閉OK, 回傳TabPlaybackCloseDecoderOK
            VMS.TabItems.Playback.TabItemPlayback.Instance.SetIsLiveCloseDecoder(false);
            #endregion 解碼關閉OK, 回傳TabPlaybackCloseDecoderOK
            // Decoding is switched off on a worker thread so the UI thread is not held while every
            // view stops. The callback fires only after the loop has finished.
            Task.Factory.StartNew(() =>
            {
                ViewConfig.Instance.pDisPlayGrid.splitToolbar.CtrlAnimationUIThread(false);
                for (int i = 0; i < ViewConfig.Instance.ViewList.Count; i++)
                {
                    ViewConfig.Instance.ViewList[i].SetAllDecodeOnOff(false);
                }
                #region 解碼關閉OK, 回傳TabPlaybackCloseDecoderOK
                if (LiveViewCloseDecoderOKCallback != null)
                {
                    LiveViewCloseDecoderOKCallback();
                }
                #endregion 解碼關閉OK, 回傳TabPlaybackCloseDecoderOK
            });
        }

        /// <summary>
        /// On tabItem selected.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            bSelected = true;

            //CallbackOperator Action to Panel
            this.isPbCloseDecoder = false;
            VMS.TabItems.Playback.TabItemPlayback.Instance.CloseDecoder();
            //Task Action
            Task.Factory.StartNew(() =>
            {
                // Polls every 100 ms until playback reports its decoders closed, so live decoding
                // does not start before that.
                while (!this.isPbCloseDecoder)
                {
                    Thread.Sleep(100);
                }
                // Invoke blocks this task until the hybrid box is restored on the UI thread, so
                // decoding resumes under the restored mode.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.PreviousHybrid)
                    {
                        ViewConfig.Instance.ChangeTabInHybrid = false;
                        ViewConfig.Instance.GetViewManagement().hybridCB.IsChecked = true;
                        this.PreviousHybrid = false;
                    }
                }));
                // Only the view currently shown is decoded again, not every view in the list.
                int index = ViewConfig.Instance.ViewList.IndexOf(ViewConfig.Instance.ShowedView);
                ViewConfig.Instance.ViewList[index].SetAllDecodeOnOff(true);
                ViewConfig.Instance.pDisPlayGrid.splitToolbar.CtrlAnimationUIThread(true);
            });
            // Runs on the UI thread right away, without waiting for the background task, and
            // recomputes the shown view's spans from the combo's selected mode.
            ViewConfig.Instance.ShowedView.CurrentSpans = ViewConfig.Instance.ShowedView.GetLayoutSpans(ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex);
        }

        private void PlaybackCloseDecoderOKDelegate()
        {
            isPbCloseDecoder = true;
        }
    }
}
