/*
 * Handles the main menu: it opens tabs by menu item name, imports and exports the settings as a
 * zip archive, switches the live view to full screen and opens the user's manual. The tab control
 * is taken from the application's main window on first use and cached, so handlers reach it only
 * once that window exists. Import checks every archive entry path against the install folder
 * before extracting anything, then logs and reloads the settings. Export saves the layout, zips
 * the settings folder and logs. Five dependency properties hold menu check states for binding.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using VMS.ChromeTab;
using VMS;


namespace VMS
{
    /// <summary>
    /// MenuToolBar.xaml 的互動邏輯
    /// </summary>
    public partial class MenuToolBar : Menu
    {
        /// <summary>
        /// Looked up lazily; while the main window is missing or not a MainWindow it returns null,
        /// and the lookup is retried on the next access.
        /// </summary>
        private VMS.ChromeTab.ChromeTabControl _chromeTabControl
        {
            get
            {
                if (_tabControl == null)
                {
                    MainWindow wnd = System.Windows.Application.Current.MainWindow as MainWindow;
                    if(wnd != null)
                        _tabControl = wnd.ChromeTabControl;
                }
                return _tabControl;
            }
        }

        /// <summary>
        /// Backing cache for _chromeTabControl; set once and never cleared.
        /// </summary>
        private VMS.ChromeTab.ChromeTabControl _tabControl;
        public MenuToolBar()
        {
            InitializeComponent();
        }

        #region public property
        public static readonly DependencyProperty IsCheckPerfMonitorMenuItemProperty = DependencyProperty.Register("IsCheckPerfMonitorMenuItem", typeof(bool), typeof(MenuToolBar), new UIPropertyMetadata(false));
        public bool IsCheckPerfMonitorMenuItem
        {
            get { return (bool)GetValue(IsCheckPerfMonitorMenuItemProperty); }
            set { SetValue(IsCheckPerfMonitorMenuItemProperty, value); }
        }

        /// <summary>
        /// The field name differs from the registered name, but bindings and XAML use the
        /// registered name "IsCheckLockMenuItem".
        /// </summary>
        public static readonly DependencyProperty IsCheckLockMenuItemPropertyProperty = DependencyProperty.Register("IsCheckLockMenuItem", typeof(bool), typeof(MenuToolBar), new UIPropertyMetadata(false));
        public bool IsCheckLockMenuItem
        {
            get { return (bool)GetValue(IsCheckLockMenuItemPropertyProperty); }
            set { SetValue(IsCheckLockMenuItemPropertyProperty, value); }
        }

        /// <summary>
        /// Defaults to true, as does IsCheckCamInfoMenuItem; the other three check states default
        /// to false.
        /// </summary>
        public static readonly DependencyProperty IsCheckDomeControlMenuItemProperty = DependencyProperty.Register("IsCheckDomeControlMenuItem", typeof(bool), typeof(MenuToolBar), new UIPropertyMetadata(true));
        public bool IsCheckDomeControlMenuItem
        {
            get { return (bool)GetValue(IsCheckDomeControlMenuItemProperty); }
            set { SetValue(IsCheckDomeControlMenuItemProperty, value); }
        }

        public static readonly DependencyProperty IsCheckCamInfoMenuItemProperty = DependencyProperty.Register("IsCheckCamInfoMenuItem", typeof(bool), typeof(MenuToolBar), new UIPropertyMetadata(true));
        public bool IsCheckCamInfoMenuItem
        {
            get { return (bool)GetValue(IsCheckCamInfoMenuItemProperty); }
            set { SetValue(IsCheckCamInfoMenuItemProperty, value); }
        }

        public static readonly DependencyProperty IsCheckEventLogMenuItemProperty = DependencyProperty.Register("IsCheckEventLogMenuItem", typeof(bool), typeof(MenuToolBar), new UIPropertyMetadata(false));
        public bool IsCheckEventLogMenuItem
        {
            get { return (bool)GetValue(IsCheckEventLogMenuItemProperty); }
            set { SetValue(IsCheckEventLogMenuItemProperty, value); }
        }
        #endregion

        #region public method
        private void AddTab_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            eTabName tabName;
            // The menu item's Name must spell an eTabName member exactly, because ignoreCase is
            // false; an item named "VMSConfig" opens the VMSConfig tab, and an unmatched name does
            // nothing.
            if (menuItem != null && Enum.TryParse<eTabName>(menuItem.Name, false, out tabName))
            {
                // The item's header text becomes the tab title.
                _chromeTabControl.AddTab(tabName, menuItem.Header.ToString(), true, true);
            }
        }
        #endregion

        private void ImportSetting(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            dlg.Filter = "zip files (*.zip)|*.zip|All files (*.*)|*.*";
            dlg.Title = FindResource("Import_ConfigStr") as string;
            dlg.RestoreDirectory = true;
            try
            {
                // The dialog is shown again after each failed attempt, so the loop ends only on
                // success, when the user cancels the dialog, or when the user answers No to the
                // retry prompt.
                while (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // This is a substring test on the whole path, so a name such as "settings.zip"
                    // passes; anything else goes straight to the retry prompt.
                    if (dlg.FileName.Contains(".zip"))
                    {
                        try
                        {                            
                            Ionic.Zip.ZipFile z = Ionic.Zip.ZipFile.Read(dlg.FileName);
                            foreach (Ionic.Zip.ZipEntry entry in z.Entries)
                            {
                                // All entries are checked before extraction starts, so one bad
                                // path rejects the whole archive. The throw is caught below,
                                // traced, and then leads to the retry prompt.
                                if (!IsEntryInsideFolder(MainWindow.sInstallPath, entry.FileName))
                                    throw new InvalidDataException("Invalid entry path in archive: " + entry.FileName);
                            }
                            // The old folder is moved aside first, so files missing from the archive
                            // do not survive the import, and put back if extraction fails.
                            VMS.TabItems.VMSConfig.TabItemVMSConfig.ExtractSettings(z);
                            // The import is logged and the settings reloaded only after extraction
                            // succeeds; the break then skips the failure prompt.
                            VMS.VMSLog.Instance.AddOperatorLogItem(VMS.ChromeTab.eTabName.VMSConfig, "--", "--", string.Format((string)FindResource("ImportSettingFromX0Str"), dlg.FileName), false, "--");
                            (System.Windows.Application.Current.MainWindow as MainWindow).LoadSetting(true);
                            break;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex.Message);
                        }
                    }
                    {// fail                    
                        // Reached after a caught import error or a non-zip name; answering Yes
                        // reopens the file dialog.
                        if (MessageBox.Show((string)FindResource("SettingFileInvalidStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                            break;
                        // retry
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors raised outside the per-file attempt, such as those from the
                // dialog or resource lookups.
                MessageBox.Show(ex.Message, (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Resolves the entry against the base folder and requires the result to stay under it.
        /// With base "C:\VMS", "Settings/a.xml" becomes "C:\VMS\Settings\a.xml" and is accepted,
        /// while "../x.xml" becomes "C:\x.xml" and is rejected.
        /// </summary>
        private static bool IsEntryInsideFolder(string baseFolder, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling such as "C:\VMS2\a" from matching the prefix
            // "C:\VMS".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // Zip entry names use forward slashes, so they are converted before combining; a
            // rooted entry name replaces the base in Path.Combine and then fails the prefix test
            // unless it lies inside the base folder.
            string target = Path.GetFullPath(Path.Combine(basePath, entryName.Replace('/', Path.DirectorySeparatorChar)));
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void ExportSetting(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

            // Configure save file dialog box
            dlg.Filter = "zip files (*.zip)|*.zip|All files (*.*)|*.*";
            dlg.Title = FindResource("Export_ConfigStr") as string;
            // As in ImportSetting: the manual path is relative to the current directory.
            dlg.RestoreDirectory = true;

            try
            {
                // Show save file dialog box
                if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog()
                    && string.IsNullOrEmpty(dlg.FileName) == false)
                {
                    // Save the setting first.
                    LayoutSetting layoutSetting = new LayoutSetting();
                    MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
                    // The layout is saved from the live menu, event log expander and tab control
                    // before the archive is written.
                    layoutSetting.Save(mw.MenuToolBar, mw.EventLogExpander, mw.ChromeTabControl);

                    // create file name string.
                    string fileName = string.Format("{0}", dlg.FileName);

                    // An existing target file is removed before writing; if removal fails, the
                    // export stops with only a trace entry and no message to the user.
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch (Exception)
                        {
                            System.Diagnostics.Trace.TraceError("Delete fail");
                            return;
                        }
                    }

                    Ionic.Zip.ZipFile z = new Ionic.Zip.ZipFile(fileName);
                    // The settings folder's contents are stored under "Settings" in the archive,
                    // and import later resolves these entry paths against the install folder.
                    z.AddDirectory(MainWindow.sSettingFolder, @"Settings");
                    z.Save();
                    // Write Log.
                    VMS.VMSLog.Instance.AddOperatorLogItem(VMS.ChromeTab.eTabName.VMSConfig, "--", "--", string.Format((string)FindResource("ExportSettingToX0Str"), fileName), false, "--");
                }
            }
            catch (Exception ex)
            {
                // Errors while saving the layout, writing the zip or logging are shown to the user
                // instead of escaping the handler.
                MessageBox.Show(ex.Message, (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void FullScreen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Acts only when the selected tab is a live view; on any other tab the command does
            // nothing.
            if (_chromeTabControl.SelectedItem is VMS.TabItems.LiveView.TabItemLiveView)
            {
                (_chromeTabControl.SelectedItem as VMS.TabItems.LiveView.TabItemLiveView).displayGrid.splitToolbar.FullScreen();
            }
        }

        private void Manual_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the document path to the shell, which opens it in the viewer
            // associated with PDF files.
            System.Diagnostics.Process.Start("..\\Document\\VMS User's Manual.pdf");
        }
    }
}
