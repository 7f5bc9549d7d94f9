using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VMS.TabItems.DeviceSetting;
using VMS.TabItems.LiveView;
using VMS.TabItems.Playback;
using VMS.TabItems.Record;
using VMS.TabItems.UserSetting;
using VMS.TabItems.VMSConfig;

// Default styles of the client's own controls are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace VMS.ChromeTab
{
    /// <summary>
    /// The tab strip of the main window and of each SubWindow. Tabs can be dragged to reorder
    /// them, moved to another strip or torn off into a new SubWindow (ChromeTabDragDrop).
    /// </summary>
    public class ChromeTabControl : TabControl
    {
        /// <summary>
        /// The recorder model the SDK runs on.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        internal static extern CMSSDK.DYNA_NVR_TYPE get_dyna_nvr_type();

        /// <summary>
        /// Every live tab control, in the main window and in SubWindows. A control leaves it when
        /// its window closes (Closed).
        /// </summary>
        private static readonly List<ChromeTabControl> _tabControls = new List<ChromeTabControl>();

        /// <summary>
        /// Names greyed by LightGreyTab: their tabs are disabled and dimmed, and AddTab does not
        /// open them, until RecoverTab.
        /// </summary>
        private static readonly HashSet<eTabName> _greyTabs = new HashSet<eTabName>();

        /// <summary>
        /// A dragged tab is shown under the cursor as its header text.
        /// </summary>
        private static readonly DataTemplate _draggedItemTemplate = CreateDraggedItemTemplate();

        /// <summary>
        /// Shared "tool panel expanded" state, bound two-way by the playback tab.
        /// </summary>
        public static readonly DependencyProperty bExpandedProperty =
            DependencyProperty.Register("bExpanded", typeof(bool), typeof(ChromeTabControl), new PropertyMetadata(true));

        public bool bExpanded
        {
            get { return (bool)GetValue(bExpandedProperty); }
            set { SetValue(bExpandedProperty, value); }
        }

        static ChromeTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromeTabControl), new FrameworkPropertyMetadata(typeof(ChromeTabControl)));
        }

        public ChromeTabControl()
        {
            _tabControls.Add(this);
            ChromeTabDragDrop.SetIsDragSource(this, true);
            ChromeTabDragDrop.SetIsDropTarget(this, true);
            ChromeTabDragDrop.SetDraggedItemTemplate(this, _draggedItemTemplate);
        }

        /// <summary>
        /// The tabs of all live tab controls.
        /// </summary>
        public static List<ChromeTabItem> GetItemList()
        {
            return _tabControls.SelectMany(c => c.Items.OfType<ChromeTabItem>()).ToList();
        }

        /// <summary>
        /// Opens the tab of that name in this control, or, when it is already open in any window,
        /// uses that one. A greyed name opens nothing.
        /// </summary>
        public void AddTab(eTabName tabName, string header, bool select, bool focus)
        {
            if (_greyTabs.Contains(tabName))
            {
                return;
            }
            ChromeTabItem item = GetItemList().FirstOrDefault(x => x.eTabType == tabName);
            if (item == null)
            {
                switch (tabName)
                {
                    case eTabName.LiveView:
                        item = new TabItemLiveView();
                        break;
                    case eTabName.Playback:
                        item = TabItemPlayback.Instance;
                        break;
                    case eTabName.DeviceSetting:
                        item = new TabItemDeviceSetting();
                        break;
                    case eTabName.Record:
                        // The tab and RecordConfig share one cap on recorded channels: as many as
                        // the client shows at once. VMS models are the ones RecordConfig counts:
                        // unknown and H100 to H216.
                        BaseConfig<RecordConfig>.Instance.SetMaxRecordNumber(MainWindow.UIViewNum);
                        item = new TabItemRecord(MainWindow.UIViewNum, get_dyna_nvr_type() < CMSSDK.DYNA_NVR_TYPE.DYNA_NVR_TYPE_MAX);
                        break;
                    case eTabName.VMSConfig:
                        item = TabItemVMSConfig.Instance;
                        break;
                    case eTabName.VMSLog:
                        item = new LogTabItem();
                        break;
                    case eTabName.UserSetting:
                        item = TabItemUserSetting.Instance;
                        break;
                    default:
                        return;
                }
                item.Header = header;
                item.eTabType = tabName;
                this.Items.Add(item);
            }
            if (select)
            {
                item.IsSelected = true;
            }
            if (focus)
            {
                item.Focus();
            }
        }

        /// <summary>
        /// Enables the tabs of that name again and lets AddTab open it.
        /// </summary>
        public void RecoverTab(eTabName tabName)
        {
            _greyTabs.Remove(tabName);
            SetTabEnabled(tabName, true);
        }

        /// <summary>
        /// Disables and dims the tabs of that name (open or not) and keeps AddTab from opening it.
        /// </summary>
        public void LightGreyTab(eTabName tabName)
        {
            _greyTabs.Add(tabName);
            SetTabEnabled(tabName, false);
        }

        /// <summary>
        /// The host window closed: each tab is closed and the control leaves the list of live
        /// tab controls.
        /// </summary>
        public void Closed(object sender, EventArgs e)
        {
            foreach (ChromeTabItem item in this.Items.OfType<ChromeTabItem>().ToList())
            {
                item.Close();
            }
            _tabControls.Remove(this);
        }

        /// <summary>
        /// A press on the bare tab strip (not on a tab or a button) moves the borderless window.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.OriginalSource == GetTemplateChild("TabStrip"))
            {
                Window.GetWindow(this).DragMove();
            }
        }

        private static void SetTabEnabled(eTabName tabName, bool enabled)
        {
            foreach (ChromeTabItem item in GetItemList().Where(x => x.eTabType == tabName))
            {
                item.IsEnabled = enabled;
                item.Opacity = enabled ? 1.0 : 0.5;
                // A selected tab's content sits in the control's content host, which disabling the
                // tab does not reach: the selection moves to an enabled tab, or to none.
                TabControl owner = ItemsControl.ItemsControlFromItemContainer(item) as TabControl;
                if (!enabled && item.IsSelected && owner != null)
                    owner.SelectedItem = owner.Items.OfType<ChromeTabItem>().FirstOrDefault(x => x.IsEnabled);
            }
        }

        private static DataTemplate CreateDraggedItemTemplate()
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Content.Header") { RelativeSource = RelativeSource.TemplatedParent });
            text.SetValue(TextBlock.BackgroundProperty, System.Windows.Media.Brushes.White);
            text.SetValue(TextBlock.PaddingProperty, new Thickness(8, 2, 8, 2));
            DataTemplate template = new DataTemplate { VisualTree = text };
            template.Seal();
            return template;
        }

        /// <summary>
        /// The log tab. The one log viewer, VMSLog.Instance, is the content of the main window's
        /// log expander; the tab takes it from there while open and gives it back on Close.
        /// </summary>
        private class LogTabItem : ChromeTabItem
        {
            private readonly ContentControl _host = (ContentControl)VMSLog.Instance.Parent;

            public LogTabItem()
            {
                _host.Content = null;
                this.Content = VMSLog.Instance;
            }

            public override void Close()
            {
                base.Close();
                this.Content = null;
                _host.Content = VMSLog.Instance;
            }
        }
    }
}
