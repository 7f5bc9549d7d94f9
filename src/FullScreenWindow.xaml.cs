/*
 * Moves a tab's content into a separate window for full screen and hands it back when that window
 * closes. The constructor wires the key and closing handlers and restores the pinned toolbar
 * layout from a static flag that every instance shares. Escape or F11 updates the split toolbar's
 * full-screen flags for live view and playback tabs, then closes the window. The closing handler
 * moves WorkBorder's child back into the tab, returns the toolbar panel to the display grid,
 * restores the expander from PreviousState and calls Show on every other application window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VMS.ChromeTab;
using VMS.ChromeWindow;

namespace VMS
{
    /// <summary>
    /// Interaction logic for FullScreenWindow.xaml
    /// </summary>
    public partial class FullScreenWindow : BasicChromeWindow
    {
        /// <summary>
        /// The tab whose content this window hosts, and which receives it back on close.
        /// </summary>
        private ChromeTabItem _tabItem;

        /// <summary>
        /// Copied onto the live view DeviceExpander or the playback MainPbExpander on close.
        /// Because it is static, whatever value was last assigned applies to the next window that
        /// closes.
        /// </summary>
        public static bool PreviousState;

        private FullScreenWindow() : this(null)
        {

        }

        /// <summary>
        /// Shared pin state, so once the toolbar is pinned, the next full-screen window starts with
        /// it shown.
        /// </summary>
        private static Boolean _isPined = false;

        public FullScreenWindow(ChromeTabItem tabItem)
        {
            this._tabItem = tabItem;
            this.InitializeComponent();
            // Topmost follows IsActive, so the window stays above others only while it has focus.
            this.SetBinding(Window.TopmostProperty, new Binding("IsActive") { Source = this });

            this.KeyDown += new KeyEventHandler(FullScreenWindow_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(FullScreenWindow_Closing);

            // Applies the same pinned layout as MouseoverBorder_MouseEnter: the toolbar is visible
            // and the hover strip is collapsed.
            if (_isPined)
            {   
                this.pinButton.IsChecked = _isPined;
                this.ToolbarGrid.Visibility = Visibility.Visible;
                this.MouseoverBorder.Visibility = Visibility.Collapsed;
            }
        }

        void FullScreenWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Either key leaves full screen. For tab types other than the two below, the window
            // simply closes.
            if (e.Key == Key.Escape || e.Key == Key.F11)
            {
                //exit full screen
                if (this._tabItem is VMS.TabItems.LiveView.TabItemLiveView)
                {
                    // Clears the open flag and sets the close flag on the grid's split toolbar
                    // before the window closes.
                    CustomizeUtility.DisplayGrid.DisplayGrid parent = (this._tabItem as VMS.TabItems.LiveView.TabItemLiveView).displayGrid;
                    parent.splitToolbar.InFullScreen_open = false; // set FullScreen Setting(Open)
                    parent.splitToolbar.InFullScreen_close = true; // close FullScreen
                }
                if (this._tabItem is VMS.TabItems.Playback.TabItemPlayback)
                {
                    CustomizeUtility.DisplayGrid.DisplayGrid parent = (this._tabItem as VMS.TabItems.Playback.TabItemPlayback).PlaybackDisplayGrid;
                    parent.splitToolbar.InFullScreen_open = false; // set FullScreen Setting(Open)
                    parent.splitToolbar.InFullScreen_close = true; // close FullScreen
                }
                
                // Close raises Closing, which returns the hosted content to the tab.
                this.Close();
            }
        }

        void FullScreenWindow_Closing(object sender, EventArgs e)
        {
            // Added to fix NVR will close exception window, when exit form fullscreen
            VMS.TabItems.Playback.EventHighlight.Instance.bIsFullScreen = false;

            // The element is detached from WorkBorder first because a WPF element can have only
            // one parent; assigning it to the tab while WorkBorder still held it would throw.
            UIElement mainUI = this.WorkBorder.Child;
            this.WorkBorder.Child = null;
            if (mainUI != null)
            {
                this._tabItem.Content = mainUI;
                if (this._tabItem is VMS.TabItems.LiveView.TabItemLiveView)
                {
                    CustomizeUtility.DisplayGrid.DisplayGrid liveViewDisplayGrid = (this._tabItem as VMS.TabItems.LiveView.TabItemLiveView).displayGrid;
                    DockPanel toolbarPanel = liveViewDisplayGrid.toolbarPanel;
                    // Resets the full-screen button's image and tooltip to the enter-full-screen
                    // state.
                    liveViewDisplayGrid.splitToolbar.splitFullScreenImage.Source = new BitmapImage(new Uri("/Images/split_FullScreen.png", UriKind.RelativeOrAbsolute));
                    liveViewDisplayGrid.splitToolbar.splitFullScreenImage.ToolTip = (string)this.FindResource("TooltipFullScreenStr");
                    // Empties ToolbarBorder before toolbarPanel is added back to mainGrid, for the
                    // same single-parent reason.
                    this.ToolbarBorder.Child = null;
                    toolbarPanel.Margin = new Thickness(0);
                    // The split-span panel is shown again only when a mode other than index 0 is
                    // selected.
                    if (liveViewDisplayGrid.SplitSpanModeCombo.SelectedIndex != 0)
                    {
                        liveViewDisplayGrid.AddSplitSpansPanel.Visibility = Visibility.Visible;
                    }
                    liveViewDisplayGrid.mainGrid.Children.Add(toolbarPanel);
                    toolbarPanel.Visibility = Visibility.Visible;
                    
                    (this._tabItem as VMS.TabItems.LiveView.TabItemLiveView).DeviceExpander.IsExpanded = PreviousState;


                }
                
                if (this._tabItem is VMS.TabItems.Playback.TabItemPlayback)
                {
                    CustomizeUtility.DisplayGrid.DisplayGrid playbackDisplayGrid = (this._tabItem as VMS.TabItems.Playback.TabItemPlayback).PlaybackDisplayGrid;
                    DockPanel toolbarPanel = playbackDisplayGrid.toolbarPanel;
                    playbackDisplayGrid.splitToolbar.splitFullScreenImage.Source = new BitmapImage(new Uri("/Images/split_FullScreen.png", UriKind.RelativeOrAbsolute));
                    playbackDisplayGrid.splitToolbar.splitFullScreenImage.ToolTip = (string)this.FindResource("TooltipFullScreenStr");
                    this.ToolbarBorder.Child = null;
                    toolbarPanel.Margin = new Thickness(0);
                    playbackDisplayGrid.mainGrid.Children.Add(toolbarPanel);
                    toolbarPanel.Visibility = Visibility.Visible;

                    // To set back the Playback expander status, also to resolve the first 
                    // PB_BackToView click issue
                    VMS.TabItems.Playback.TabItemPlayback PlaybackTabItem = ((this._tabItem as VMS.TabItems.Playback.TabItemPlayback));
                    PlaybackTabItem.MainPbExpander.IsExpanded = PreviousState;
                    // Treats the toolbar panel's first child as a toggle button and finds
                    // BtnBorder in its template, so the arrow matches the restored expander: a
                    // left arrow when expanded, a right arrow when collapsed.
                    System.Windows.Controls.Primitives.ToggleButton b = PlaybackTabItem.PlaybackDisplayGrid.toolbarPanel.Children[0] as System.Windows.Controls.Primitives.ToggleButton;
                    ControlTemplate template = b.Template;
                    Border GridBorder = template.FindName("BtnBorder", b) as Border;
                    if (PlaybackTabItem.MainPbExpander.IsExpanded)
                        GridBorder.Background = (ImageBrush)this.FindResource("Expander_Arrow_Left");
                    else
                        GridBorder.Background = (ImageBrush)this.FindResource("Expander_Arrow_Right");
                }
            }

            // Every other open window is shown again on exit. Null entries and this window are
            // skipped.
            foreach (Window win in Application.Current.Windows)
            {
                if (win != null && win != this)                  
                {
                    win.Show();
                }
            }
        }

        private void MouseoverBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ToolbarGrid.Visibility = Visibility.Visible;
            this.MouseoverBorder.Visibility = Visibility.Collapsed;
        }        

        private void ToolbarBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            // While pinned, moving the mouse off the toolbar leaves it visible.
            if(this.pinButton.IsChecked == true)
                return;
            this.ToolbarGrid.Visibility = Visibility.Collapsed;
            this.MouseoverBorder.Visibility = Visibility.Visible;
        }

        private void pinButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only true counts as pinned; false or null unpins.
            _isPined = this.pinButton.IsChecked == true;
        }
    }
}
