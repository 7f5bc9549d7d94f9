using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VMS.ChromeTab;
using VMS.ChromeWindow;
using VMS.TabItems.DeviceSetting;
using VMS.TabItems.LiveView;
using VMS.TabItems.Record;
using VMS.TabItems.UserSetting;
using VMS.TabItems.VMSConfig;

namespace VMS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml. It also holds the program's folders, flags and file
    /// helpers; the folders are set when the type loads, since other classes read them in their
    /// own static and field initialisers.
    /// </summary>
    public partial class MainWindow : BasicChromeWindow
    {
        #region static paths and flags
        /// <summary>
        /// The most channels or views shown at once: the largest pane count the split modes offer
        /// (eSpiltMode.split_144).
        /// </summary>
        public const int UIViewNum = 144;

        /// <summary>
        /// The install folder, ending with a separator.
        /// </summary>
        public static readonly string sInstallPath = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string sSettingFolder = sInstallPath + "Settings";
        public static readonly string sLayoutSettingPath = sSettingFolder + "\\Layout.json";
        public static readonly string sDeviceFolder = sSettingFolder + "\\Device";
        public static readonly string sUserAccountFolder = sSettingFolder + "\\Account";
        public static readonly string sEmapSettingFolder = sSettingFolder + "\\Emap";
        public static readonly string sConfigBackupFolder = sInstallPath + "ConfigBackup";
        public static readonly string sDeviceBackupFolder = sConfigBackupFolder + "\\Device_Backup";
        public static readonly string sViewConfigBackupFolder = sConfigBackupFolder + "\\ViewConfig_Backup";
        public static readonly string sRemoteWebFolder = sInstallPath + "RemoteWeb";
        public static readonly string sRemoteJsonFilesFolder = sRemoteWebFolder + "\\plugins\\sp";
        public static readonly string sEmapFolder = sInstallPath + "Emap";
        public static readonly string sArchiveFolder = sInstallPath + "Archive";
        public static readonly string sRecordFolder = sInstallPath + "Record";
        public static readonly string m_sAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private static readonly string sLanguagePath = sSettingFolder + "\\Language.txt";

        public static bool _FirstTime = true;
        public static bool IsStartedUp = false;
        public static bool Importing = false;
        public static bool bIsVMSClosing = false;
        public static int MainThreadID;
        #endregion

        /// <summary>
        /// Display name of each language to its code, the name of its strings dictionary.
        /// </summary>
        public Dictionary<string, string> LanguageDict = new Dictionary<string, string> { { "English", "en" } };
        public string CurSelLanguage = "English";
        public EZLocalizeNS.EZLocalize MyEZLocalize = new EZLocalizeNS.EZLocalize(Application.Current.Resources, "/VMS;component/Languages/{0}.xaml");

        /// <summary>
        /// Shows the progress of LoadSetting while the program starts; null afterwards.
        /// </summary>
        internal SplashScreenWindow Splash;

        public MainWindow()
        {
            InitializeComponent();
            this.Closed += ChromeTabControl.Closed;
        }

        /// <summary>
        /// Loads every setting from sSettingFolder: language, accounts, sites and views, the saved
        /// window layout; then logs in the current account. Called at start and again after an
        /// import (bReload), which also reads the configs again.
        /// </summary>
        public void LoadSetting(bool bReload)
        {
            Importing = true;
            foreach (string sFolder in new[] { sDeviceFolder, sUserAccountFolder, sEmapSettingFolder, sRemoteJsonFilesFolder, sRemoteWebFolder + "\\conf" })
                Directory.CreateDirectory(sFolder);
            Step("Loading language");
            string sSavedLanguage = File.Exists(sLanguagePath) ? File.ReadAllText(sLanguagePath) : null;
            if (sSavedLanguage != null && LanguageDict.ContainsKey(sSavedLanguage))
                CurSelLanguage = sSavedLanguage;
            MyEZLocalize.ChangeLanguage(LanguageDict[CurSelLanguage]);

            Step("Loading accounts");
            // The SDK keeps the accounts it holds and refuses to add a name twice, so an import
            // first takes them out for the imported ones to replace.
            if (bReload)
                foreach (User u in UserManagement.Instance.userList)
                    UserManagement.Instance.CMSSDK_DeleteAcount(UserManagement.Instance.TransferData(u));
            UserManagement.Instance.LoadUserAccount();

            // Read before the configs: RecordConfig matches its rows against these sites.
            Step("Loading devices");
            SiteManager.InitialSiteList();
            if (bReload)
            {
                BaseConfig<VMSConfig>.Instance.LoadConfig();
                BaseConfig<RecordConfig>.Instance.LoadConfig();
                TabItemVMSConfig.Instance.ReloadSetting();
                UserSettingConfig.Reload();
                EventSetupDataGrid.Instance.ReloadEventPopUpSetting();
            }

            ViewConfig.Instance.LoadSetting();

            // An import replaces Emap.json: the e-map tree reads it again, at once if it is loaded.
            if (bReload && ViewConfig.Instance.GetViewManagement() != null)
            {
                ViewConfig.Instance.GetViewManagement().EmapInitialed = false;
                if (ViewConfig.Instance.GetViewManagement().IsLoaded)
                    ViewConfig.Instance.GetViewManagement().EmapTreeView_Loaded(null, null);
            }
            if (bReload && ViewConfig.Instance.pDisPlayGrid != null)
            {
                // The open Live View shows the imported views as its Loaded handler does at start:
                // tree, split and tiles. Queued, so its logins run once the import flag is down.
                DeviceContent.Instance.ViewManagement.ViewTree.ItemsSource = ViewConfig.Instance.ViewList;
                // In hybrid mode the new list's views are indexed at once: RestoreLayout may leave
                // the tab, which restores their indexes, before the queued part runs.
                if (ViewConfig.Instance.bIsHybrid)
                    DeviceContent.Instance.ViewManagement.SaveCamViewIdx_NotHybrid();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    View view = ViewConfig.Instance.ShowedView;
                    ViewConfig.Instance.pDisPlayGrid?.splitToolbar.SetSplit(view.GetLayoutSpans(view.ModeComboIdx), view.SpanPreviousIndex[view.ModeComboIdx], view.SplitMode, 0);
                    ViewConfig.Instance.RefreshShowView();
                    // The new list's Hybrid View entry is hidden, as the tree's Loaded handler does.
                    DeviceContent.Instance.ViewManagement.ViewTree.UpdateLayout();
                    DeviceContent.Instance.ViewManagement.ViewTree_Loaded(null, null);
                    // In hybrid mode the new list's Hybrid View is filled.
                    if (ViewConfig.Instance.bIsHybrid)
                        DeviceContent.Instance.ViewManagement.RefillHybridView();
                }));
            }

            Step("Loading layout");
            RestoreLayout(bReload);
            Importing = false;

            // The login writes the account name into the tab strip's login control, whose templates
            // are not yet applied while this window has not been shown.
            ChromeTabControl.ApplyTemplate();
            ((TabItems.LoginPage.LoginControl)((Panel)ChromeTabControl.Template.FindName("ButtonsPanel", ChromeTabControl)).Children[0]).LoginToggle.ApplyTemplate();
            UserManagement.Instance.Login_ThisAccount(UserManagement.Instance.CurrentAccount);
            Step("Starting record");
            RecordManager.Instance.StartScheduleThread();
            VMSLog.Instance.DoLogExpired();
        }

        private void Step(string sText)
        {
            if (Splash == null)
                return;
            Splash.SetText(sText);
            Splash.AddProgressCount();
            // Lets the splash window draw before the next step runs on this thread.
            Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Reopens the windows and tabs saved by LayoutSetting.Save: the first entry is this
        /// window, each other one a SubWindow. The live view always opens, since the login and the
        /// views work through its display grid.
        /// </summary>
        private void RestoreLayout(bool bReload)
        {
            if (bReload)
            {
                foreach (SubWindow wnd in Application.Current.Windows.OfType<SubWindow>().ToList())
                    wnd.Close();
                // Built again below from the imported files: these tabs keep the lists they read.
                foreach (ChromeTabItem tab in ChromeTabControl.GetItemList().Where(t => t is TabItemRecord || t is TabItemDeviceSetting).ToList())
                    tab.Close();
            }

            LayoutSetting layout = null;
            if (File.Exists(sLayoutSettingPath))
            {
                try
                {
                    layout = fastJSON.JSON.ToObject<LayoutSetting>(File.ReadAllText(sLayoutSettingPath));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            if (layout == null || layout.WindowList.Count == 0)
            {
                ChromeTabControl.AddTab(eTabName.LiveView, TabHeader(eTabName.LiveView), true, true);
                return;
            }

            _FirstTime = layout.IsFirstTime;
            MenuToolBar.IsCheckPerfMonitorMenuItem = layout.bPerfMonitorCheck;
            MenuToolBar.IsCheckDomeControlMenuItem = layout.bDomeControlCheck;
            MenuToolBar.IsCheckCamInfoMenuItem = layout.bCamInfoCheck;
            MenuToolBar.IsCheckEventLogMenuItem = layout.bEventLogCheck;
            EventLogExpander.IsExpanded = layout.IsEventLogExpanded;

            for (int i = 0; i < layout.WindowList.Count; i++)
            {
                TabLayout wndLayout = layout.WindowList[i];
                Window wnd = this;
                ChromeTabControl tabControl = ChromeTabControl;
                if (i > 0)
                {
                    SubWindow sub = new SubWindow();
                    wnd = sub;
                    tabControl = sub.ChromeTabControl;
                }
                wnd.Top = wndLayout.dTop;
                wnd.Left = wndLayout.dLeft;
                wnd.Width = wndLayout.dWidth;
                wnd.Height = wndLayout.dHeight;
                foreach (eTabName tabName in wndLayout.TabList)
                    tabControl.AddTab(tabName, TabHeader(tabName), true, true);
                tabControl.SelectedIndex = wndLayout.nSelectIdx;
                if (i > 0)
                {
                    if (tabControl.Items.Count == 0)
                    {
                        wnd.Close();
                        continue;
                    }
                    wnd.Show();
                }
                wnd.WindowState = wndLayout.eWindowState;
            }
            // Checked once every window is back, so a Live View torn off into a SubWindow stays there.
            if (!ChromeTabControl.GetItemList().OfType<TabItemLiveView>().Any())
                ChromeTabControl.AddTab(eTabName.LiveView, TabHeader(eTabName.LiveView), ChromeTabControl.Items.Count == 0, false);
        }

        /// <summary>
        /// A tab's title is the header of the menu item that opens it.
        /// </summary>
        private string TabHeader(eTabName tabName)
        {
            MenuItem item = MenuToolBar.FindName(tabName.ToString()) as MenuItem;
            return item != null ? item.Header.ToString() : tabName.ToString();
        }

        public void SaveLangSetting()
        {
            WriteToFile(sLanguagePath, CurSelLanguage);
        }

        /// <summary>
        /// Writes the time zone chosen in the configuration tab for the remote web pages, and has
        /// the web server reload it when asked to. A change that came from the remote web is
        /// already in its file.
        /// </summary>
        public void WriteRemoteTimeZoneJSON(bool bRemote, bool bReloadWeb, int nTimeZoneIdx)
        {
            if (bRemote)
                return;
            WriteToFile(sRemoteJsonFilesFolder + "\\timezone_config.json",
                "{ \"TimeZone_Setting\" : { \"TimeZone_Index\" : " + nTimeZoneIdx + " } }");
            if (bReloadWeb)
                ReloadRemoteWeb();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            bIsVMSClosing = true;
            new LayoutSetting().Save(MenuToolBar, EventLogExpander, ChromeTabControl);
            VMSLog.Instance.SaveLatestDateLog();
            RecordManager.Instance.StopScheduleThread();
            foreach (TabItemDeviceSetting tab in ChromeTabControl.GetItemList().OfType<TabItemDeviceSetting>())
                tab.CloseDeviceSearch();
            SiteManager.DisconnectAll();
            foreach (SubWindow wnd in Application.Current.Windows.OfType<SubWindow>().ToList())
                wnd.Close();
        }

        #region static file helpers
        /// <summary>
        /// Writes the whole text to the file, creating its folder; the text goes to a temporary
        /// file first, so a failed write leaves the old file whole.
        /// </summary>
        public static void WriteToFile(string sPath, string sText)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            string sTemp = sPath + ".tmp";
            File.WriteAllText(sTemp, sText);
            if (File.Exists(sPath))
                File.Replace(sTemp, sPath, null);
            else
                File.Move(sTemp, sPath);
        }

        /// <summary>
        /// Copies every file of sSource into sTarget, or only sFileName when it is given.
        /// </summary>
        public static void CopyFiles(string sSource, string sTarget, string sFileName = null)
        {
            Directory.CreateDirectory(sTarget);
            foreach (string file in Directory.GetFiles(sSource, sFileName ?? "*"))
                File.Copy(file, Path.Combine(sTarget, Path.GetFileName(file)), true);
        }

        public static bool IsDirectoryEmpty(string sDir)
        {
            return DirectoryFileCount(sDir) == 0;
        }

        public static void EmptyDirectory(string sDir)
        {
            foreach (string file in Directory.GetFiles(sDir))
                File.Delete(file);
        }

        public static int DirectoryFileCount(string sDir)
        {
            return Directory.Exists(sDir) ? Directory.GetFiles(sDir).Length : 0;
        }

        /// <summary>
        /// The embedded web server is a program of its own, not part of this one; it reads
        /// account_config.json and passwd.digest again on its next request.
        /// </summary>
        public static void ReloadRemoteWeb()
        {
        }
        #endregion
    }
}
