/*
 * Captures the current window layout and persists it. Save copies the toolbar menu check states,
 * the event log expander state and the first-time flag, then builds one TabLayout per MainWindow
 * or SubWindow from Application.Current.Windows. It then writes this object as JSON to the layout
 * path and saves the view and site settings.
 */
using System.Collections.Generic;
using System.Windows;
using VMS.CustomizeUtility;
using VMS.TabItems.LiveView;
using VMS.ChromeTab;

namespace VMS
{
    /// <summary>
    /// Save Current Layout Setting, Restore Layout Setting
    /// </summary>
    public class LayoutSetting
    {
        /// <summary>
        /// One entry per main or sub window. After Save, index 0 holds the main window and sub
        /// windows follow in enumeration order.
        /// </summary>
        public List<TabLayout> WindowList;
        public int nSelectTab;
        public bool bPerfMonitorCheck, bDomeControlCheck, bCamInfoCheck, bEventLogCheck, IsEventLogExpanded, IsFirstTime;

        public LayoutSetting()
        {
            WindowList = new List<TabLayout>();
            bPerfMonitorCheck = false;
            bDomeControlCheck = false;
            bCamInfoCheck = false;
            bEventLogCheck = false;
            IsEventLogExpanded = false;  
            IsFirstTime = false;
        }
        public void Save(MenuToolBar stToolBar, CustomizeExpander LogExpander, ChromeTabControl stTabControl)
        {
            bPerfMonitorCheck = stToolBar.IsCheckPerfMonitorMenuItem;
            bDomeControlCheck = stToolBar.IsCheckDomeControlMenuItem;
            bCamInfoCheck = stToolBar.IsCheckCamInfoMenuItem;
            bEventLogCheck = stToolBar.IsCheckEventLogMenuItem;
            IsEventLogExpanded = LogExpander.IsExpanded;
            IsFirstTime = MainWindow._FirstTime;

            foreach (Window wndWindow in Application.Current.Windows)
            {
                // Only the main window and its SubWindows hold tabs; message boxes, dialogs and
                // the like are not part of the layout.
                if (!(wndWindow is MainWindow || wndWindow is SubWindow))
                    continue;

                ChromeTabControl ChromeTabControl = null;
                TabLayout wndLayout = new TabLayout();
                // RestoreBounds gives the normal-size position of a maximized window, so restoring
                // it and then un-maximizing lands somewhere sensible.
                if(wndWindow.WindowState == WindowState.Maximized)
                {
                    wndLayout.dTop = wndWindow.RestoreBounds.Top;
                    wndLayout.dLeft = wndWindow.RestoreBounds.Left;
                    wndLayout.dWidth = wndWindow.RestoreBounds.Width;
                    wndLayout.dHeight = wndWindow.RestoreBounds.Height;
                    wndLayout.eWindowState = WindowState.Maximized;
                }
                else
                {
                    // A minimized window's Top/Left/Width/Height don't describe its normal
                    // placement, so RestoreBounds is used, and the state is recorded as Normal, so
                    // it comes back unminimized.
                    bool bMinimized = wndWindow.WindowState == WindowState.Minimized;
                    wndLayout.dTop = bMinimized ? wndWindow.RestoreBounds.Top : wndWindow.Top;
                    wndLayout.dLeft = bMinimized ? wndWindow.RestoreBounds.Left : wndWindow.Left;
                    wndLayout.dWidth = bMinimized ? wndWindow.RestoreBounds.Width : wndWindow.Width;
                    wndLayout.dHeight = bMinimized ? wndWindow.RestoreBounds.Height : wndWindow.Height;
                    wndLayout.eWindowState = WindowState.Normal;
                }
                if (wndWindow is MainWindow)
                {
                    // Inserting at 0 keeps the main window first even when sub windows are
                    // enumerated before it.
                    WindowList.Insert(0, wndLayout); //Main Window is always first;
                    ChromeTabControl = (wndWindow as MainWindow).ChromeTabControl;
                }
                else
                {
                    WindowList.Add(wndLayout);
                    ChromeTabControl = (wndWindow as SubWindow).ChromeTabControl;
                }
                  
                // Only the selected index and each tab's eTabType, in tab order, are kept, not the
                // tab contents.
                wndLayout.nSelectIdx = ChromeTabControl.SelectedIndex;
                foreach (ChromeTabItem tabItem in ChromeTabControl.Items)
                {
                    wndLayout.TabList.Add(tabItem.eTabType);
                }
            }

            // Serializes the whole object, flags and WindowList together, before the view and site
            // settings are saved.
            MainWindow.WriteToFile(MainWindow.sLayoutSettingPath, fastJSON.JSON.ToJSON(this));
            ViewConfig.Instance.SaveSetting();
            SiteManager.WriteAllSiteInfoToFile();
        }
    }
}
