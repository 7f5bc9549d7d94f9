/*
 * Runs the remote site picker on the playback tab. When a site is chosen, it disconnects from the
 * previously chosen site's file list and connects to the new one. An already connected IP camera
 * gets its playback panel enabled and its storage list requested. The TabItemPlayback reference
 * must be supplied through SetPbInstance before a selection is made, because the login check reads
 * it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace VMS.TabItems.Playback
{
    public partial class RemoteIPCamExpanderContent : UserControl
    {
        #region Singleton
        private static RemoteIPCamExpanderContent instance;
        public static RemoteIPCamExpanderContent Instance
        {
            // The getter creates a control only if none has been constructed yet. Because the
            // constructor also assigns instance, a control created from XAML becomes the one
            // returned here.
            get { return instance ?? (instance = new RemoteIPCamExpanderContent()); }
        }

        #endregion

        private TabItemPlayback tabItemPlayback;

        private SiteComboItem oldSiteItem; // 切換至Remote時判斷SiteCombo是否已變動

        public SiteComboItem OldSiteItem
        {
            get { return oldSiteItem; }
            set { oldSiteItem = value; }
        }

        public RemoteIPCamExpanderContent()
        {
            InitializeComponent();
            // The most recently constructed control replaces any earlier one as the shared
            // Instance.
            instance = this;
        }
        /// <summary>
        /// 更新Site combobox可以選擇的Sites
        /// </summary>
        /// <param name="SiteList">AllDeviceUtility.GetSiteList()</param>
        public void InitRemoteSiteCombo(System.Collections.ObjectModel.ObservableCollection<SiteComboItem> SiteList)
        {
            RemoteSiteCombo.ItemsSource = null;    // 帶入最新值時須先清為Null才會更新，不然只會保持上次的資料。
            RemoteSiteCombo.ItemsSource = SiteList;
        }

        /// <summary>
        /// 預設第一顆選到第一個Site的index
        /// </summary>
        public void SetSiteComboAtFirst()
        {
            // The selection is set only when nothing is selected yet. Setting index 0 raises
            // SelectionChanged, which runs the logout and login sequence.
            if (RemoteSiteCombo.SelectedIndex != -1) return;

            RemoteSiteCombo.SelectedIndex = 0;
        }

        public void RemoteSiteLogin()
        {
            // Nothing happens until SetPbInstance has supplied the tab and that tab is showing.
            if (tabItemPlayback == null || !tabItemPlayback.IsTabSelected()) return;
            var selectItem = RemoteSiteCombo.SelectedItem as SiteComboItem;
            if (selectItem == null) return;
            var site = selectItem.GetSiteInfo();

            if (IsCurrentSiteNeedLogin())
            {
                Login();
            }
            else
            {
                // For a site that is already connected, only IP camera devices enable the panel
                // and load storage. Other device types get no further action here.
                if (site.eType == CMSSDK.DeviceType.IPcam)
                {
                    RemotePbStackPanel.Instance.MainPanel.IsEnabled = true;
                    RemotePbExpanderContent.Instance.GetIPCamStorageList();
                }
            }
        }

        public void Login()
        {
            var selectItem = RemoteSiteCombo.SelectedItem as SiteComboItem;
            if (selectItem != null)
            {
                SiteManager.ConnectSite(selectItem.GetSiteInfo());
                // Recording the item here lets a later LogOut know which site's file list to
                // clear.
                OldSiteItem = selectItem;
            }
        }

        public void LogOut()
        {
            if (OldSiteItem == null) return;

            // Clears the remote file list before the newly selected site logs in.
            RemotePbExpanderContent.Instance.ClearFileItemList();

            OldSiteItem.GetSiteInfo();
        }

        public void SetPbInstance(object obj)
        {
            // The direct cast throws InvalidCastException if obj is not a TabItemPlayback.
            tabItemPlayback = (TabItemPlayback)obj;
        }

        public bool IsCurrentSiteNeedLogin()
        {
            var needLogin = false;
            var item = RemoteSiteCombo.SelectedItem as SiteComboItem;
            if (item != null)
            {
                var site = item.GetSiteInfo();
                // Returns true only for a selected site that is not connected while the playback
                // tab is selected. Otherwise it returns false.
                if (!site.IsConnected && tabItemPlayback.IsTabSelected())
                {
                    needLogin = true;
                }
            }

            return needLogin;
        }

        private void RemoteSiteCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when InitRemoteSiteCombo sets ItemsSource to null. Returning here
            // avoids logging out and back in for that reset.
            if (RemoteSiteCombo.SelectedIndex == -1) return;

            LogOut();
            RemoteSiteLogin();
        }

        private void RemoteSiteCombo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (RemoteSiteCombo.IsFocused)
            {
                // Marking the wheel event handled while the combo has focus stops scrolling from
                // changing the selected site, and so from triggering a login.
                e.Handled = true;
            }
        }

    }
}
