using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using VMS.CustomizeUtility;
using System.IO;
using System.Windows.Markup;
using fastJSON;
using CMSSDK;
using VMS.CustomizeUtility.DisplayGrid;
using Rectangle = System.Drawing.Rectangle;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// Device content panel that holds the view management and the camera setting windows.
    /// </summary>
    public partial class DeviceContent : DockPanel
    {
        /// <summary>
        /// Queue has a Limit for the number of motion value.
        /// Adding beyond the limit drops the oldest value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class LimitedQueue<T> : Queue<T>
        {
            /// <summary>
            /// Largest count that Enqueue keeps; the constructor also passes it to Queue&lt;T&gt;
            /// as the initial capacity. Raising it lets the queue grow further, but lowering it
            /// below the current Count trims nothing: each later Enqueue removes just one item
            /// before adding one, so the count stays where it was.
            /// </summary>
            public int Limit { get; set; }

            /// <summary>
            /// Initialize a new instance of <see cref="LimitedQueue" />.
            /// </summary>
            /// <param name="limit">
            /// The max length of motion value.
            /// </param>
            public LimitedQueue(int limit) : base(limit) 
            {
                // Only the limit is stored and the queue starts empty, so the first timer tick in
                // drawGraphicLine holds one value and draws nothing until the second tick.
                this.Limit = limit;
            }

            /// <summary>
            /// Adds an item to the end of the queue.
            /// 
            /// <para>If the queue has already reached it's limit, it dequeues 
            /// the item at the top to make room for the new item
            /// being queued.</para>
            /// </summary>
            /// <param name="item"></param>
            public void Enqueue(T item)
            {
                // This Enqueue hides Queue<T>.Enqueue rather than overriding it, so the limit
                // applies only when the call goes through a LimitedQueue<T> reference, as it does
                // in drawGraphicLine. With Limit 40 and 40 items queued, the oldest is dequeued
                // first and the count is 40 again after the add; below the limit the item is
                // simply appended.
                if (this.Count >= this.Limit)
                {
                    this.Dequeue();
                }
                base.Enqueue(item);
            }
        }

        /// <summary>
        /// Struct displayConfig
        /// </summary>
        /// <param name="displayL_Brightness">
        /// The string of brightness range in view.
        /// </param>
        /// <param name="displayBrightness">
        /// The string of brightness value in view.
        /// </param>
        /// <param name="displayL_Sharpness">
        /// The string of sharpness range in view.
        /// </param>
        /// <param name="displaySharpness">
        /// The string of sharpness value in view.
        /// </param>
        /// <param name="displayL_Contrast">
        /// The string of contrast range in view.
        /// </param>
        /// <param name="displayContrast">
        /// The string of contrast value in view.
        /// </param>
        /// <param name="displayL_ColorLevel">
        /// The string of colorLevel range in view.
        /// </param>
        /// <param name="displayColorLevel">
        /// The string of colorLevel value in view.
        /// </param>
        /// <param name="displayL_Hue">
        /// The string of hue range in view.
        /// </param>
        /// <param name="displayHue">
        /// The string of hue value in view.
        /// </param>
        public struct displayConfig
        {
            /// <summary>
            /// EnableIPcamConfigInfo builds the range strings as "min~max" from the class
            /// constants, for example "0~25", which sends them down the "~" branch of
            /// SetIPconfig_UIElement. The value strings hold the position on that 0–25 scale,
            /// produced by mappingToDisplayValue or, after Apply, by the user's selection with
            /// "Default" already turned back into a number. An empty string means the camera
            /// reported no option list or no value for that level, and the matching combo box then
            /// stays disabled.
            /// </summary>
            public string displayL_Brightness;
            public string displayBrightness;
            public string displayL_Sharpness;
            public string displaySharpness;
            public string displayL_Contrast;
            public string displayContrast;
            public string displayL_ColorLevel;
            public string displayColorLevel;
            public string displayL_Hue;
            public string displayHue;
        }
        /// <summary>
        /// Cache of display ranges and values keyed by (site UID, channel index), shared by every
        /// instance because it is static. EnableIPcamConfigInfo adds an entry the first time the
        /// image section is filled for a camera and afterwards reads that entry instead of
        /// remapping the camera's current values; ApplyClick replaces it with the applied
        /// selection. Nothing else removes entries, and ApplyClick indexes the dictionary directly,
        /// so the image section must have been filled for that camera before its Apply runs.
        /// </summary>
        private static Dictionary<Tuple<int, int>, displayConfig> displayDict = new Dictionary<Tuple<int, int>, displayConfig>();

        /// <summary>
        /// Variables defined Brightness minimum
        /// </summary>
        private const int minBrightness = 0;
        /// <summary>
        /// Variables defined Brightness maximum
        /// </summary>
        private const int maxBrightness = 25;
        /// <summary>
        /// Variables defined Sharpness minimum
        /// </summary>
        private const int minSharpness = 0;
        /// <summary>
        /// Variables defined Sharpness maximum
        /// </summary>
        private const int maxSharpness = 25;
        /// <summary>
        /// Variables defined Contrast minimum
        /// </summary>
        private const int minContrast = 0;
        /// <summary>
        /// Variables defined Contrast maximum
        /// </summary>
        private const int maxContrast = 25;
        /// <summary>
        /// Variables defined Saturation minimum
        /// </summary>
        private const int minSaturation = 0;
        /// <summary>
        /// Variables defined Saturation maximum
        /// </summary>
        private const int maxSaturation = 25;
        /// <summary>
        /// Variables defined Hue minimum
        /// </summary>
        private const int minHue = 0;
        /// <summary>
        /// Variables defined Hue maximum
        /// </summary>
        private const int maxHue = 25;
        /// <summary>
        /// Variables defined Sampling Interval minimum
        /// </summary>
        private const int minSamplingInterval = 1;
        /// <summary>
        /// Variables defined Sampling Interval maximum
        /// </summary>
        private const int maxSamplingInterval = 10;
        /// <summary>
        /// Variables defined Detection Level minimum
        /// </summary>
        private const int minDetectionLevel = 1;
        /// <summary>
        /// Variables defined Detection Level maximum
        /// </summary>
        private const int maxDetectionLevel = 100;
        /// <summary>
        /// Variables defined Sensitivity minimum
        /// </summary>
        private const int minSensitivity = 1;
        /// <summary>
        /// Variables defined Sensitivity maximum
        /// </summary>
        private const int maxSensitivity = 100;
        /// <summary>
        /// Variables defined Time Interval minimum
        /// </summary>
        private const int minTimeInterval = 0;
        /// <summary>
        /// Variables defined Time Interval maximum
        /// </summary>
        private const int maxTimeInterval = 7200;

        /// <summary>
        /// Dome collapse minimum height
        /// </summary>
        private const int cnCollapseMinHeight = 26;
        /// <summary>
        /// Definition dome expanded constant height size
        /// </summary>
        private const int cnExpandedConstHright = 236;

        /// <summary>
        /// Dependency property of IsCheckDomeControl
        /// </summary>
        public static readonly DependencyProperty IsCheckDomeControlProperty =
            DependencyProperty.Register("IsCheckDomeControl", typeof(bool), typeof(DeviceContent),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnChangeDomeControlItem)));
        /// <summary>
        /// Property Callback when IsCheckDomeControl changed
        /// </summary>
        /// <param name="d">
        /// The object of a dependency property.
        /// </param>
        /// <param name="e">
        /// The e of a dependency property.
        /// </param>
        private static void OnChangeDomeControlItem(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool IsCheckDomeControl = (bool)e.NewValue;
        }
        /// <summary>
        /// CLR wrapper over IsCheckDomeControlProperty, default false; a changed value runs
        /// OnChangeDomeControlItem.
        /// </summary>
        public bool IsCheckDomeControl
        {
            get { return (bool)GetValue(IsCheckDomeControlProperty); }
            set { SetValue(IsCheckDomeControlProperty, value); }
        }

        /// <summary>
        /// Dependency property of IsCheckCamInfo
        /// </summary>
        public static readonly DependencyProperty IsCheckCamInfoProperty =
            DependencyProperty.Register("IsCheckCamInfo", typeof(bool), typeof(DeviceContent),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnChangeCamInfoItem)));
        /// <summary>
        /// Property Callback when IsCheckCamInfo changed
        /// </summary>
        /// <param name="d">
        /// The object of a dependency property.
        /// </param>
        /// <param name="e">
        /// The e of a dependency property.
        /// </param>
        private static void OnChangeCamInfoItem(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool IsCheckCamInfo = (bool)e.NewValue;
        }
        /// <summary>
        /// CLR wrapper over IsCheckCamInfoProperty, default false; a changed value runs
        /// OnChangeCamInfoItem.
        /// </summary>
        public bool IsCheckCamInfo
        {
            get { return (bool)GetValue(IsCheckCamInfoProperty); }
            set { SetValue(IsCheckCamInfoProperty, value); }
        }

        /// <summary>
        /// DispatcherTimer motionTimer as a tag of motionValuesQueue(for update). 
        /// </summary>
        public DispatcherTimer motionTimer;
        /// <summary>
        /// Site UID and channel that the retry timer waits for. ShowCameraConfig stores them before
        /// starting showConfigTimer, and checkCameraConfig refreshes a section only while the
        /// selected camera still matches both, so after a switch to another camera the pending
        /// ticks skip the refresh.
        /// </summary>
        private int tempOpenUid;
        private int tempOpenChIdx;

        /// <summary>
        /// Worker thread started by the last Apply. ApplyClick returns at once while it is still
        /// alive, so this panel never runs two SDK writes at the same time; a click during a write
        /// is dropped, not queued.
        /// </summary>
        Thread applyClickThread;

        /// <summary>
        /// The length of motion value is 40.
        /// </summary>
        public LimitedQueue<int> motionValuesQueue;

        /// <summary>
        /// Get the IP camera configuration from the SDK.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern IntPtr GetIPCamConfig(int uid, int ch);

        /// <summary>
        /// Set the IP camera configuration through the SDK.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern int SetIPCamConfig(int uid, int ch, ref CMSSDK.stIPCamconfig config_new);

        /// <summary>
        /// Per-site reconnect flag, 0 or 1. ShowCameraConfig adds a 0 the first time it reads a
        /// connected site, ApplyClick sets 1 when a site other than an NVR, DVR or VSS turns dual
        /// streaming on, and SetCamConfigThread then asks the site to reconnect and sets the flag
        /// back to 0. SetCamConfigThread reads it through the indexer, so the UID must already be
        /// present or the worker thread throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, int> dictForceReconnect = new Dictionary<int, int>();

        /// <summary>
        /// Ticks of showConfigTimer in the current retry cycle. checkCameraConfig stops the timer
        /// on the 15th tick, so at 4 seconds a tick a camera is polled for about a minute; a
        /// nonzero count also tells ShowCameraConfig that a cycle is running and must be stopped
        /// before a new one starts.
        /// </summary>
        public int countCameraInfo;

        /// <summary>
        /// One retry timer shared by every setting section; ShowCameraConfig sets its interval to 4
        /// seconds each time it starts it.
        /// </summary>
        public DispatcherTimer showConfigTimer = new DispatcherTimer();

        /// <summary>
        /// Expander that AddWindow built for each window type, used to refuse a second window of
        /// the same type.
        /// </summary>
        private Dictionary<DEVICE_WINDOW_TYPE, Expander> dictDeviceWindow = new Dictionary<DEVICE_WINDOW_TYPE, Expander>();
        /// <summary>
        /// Remembered expanded state per window type, all false after construction.
        /// ExpandedOrCollapsed writes it whenever an added window opens or closes, and AddWindow
        /// applies it to a newly built window.
        /// </summary>
        public Dictionary<DEVICE_WINDOW_TYPE, /*IsExpanded*/bool> DefaultExpanderStatus = new Dictionary<DEVICE_WINDOW_TYPE, bool>();
        /// <summary>
        /// Title resource keys indexed in AddWindow by the integer value of DEVICE_WINDOW_TYPE, so
        /// this order has to follow the enum's declaration order.
        /// </summary>
        public string[] Device_Window_Key = new string[] { "DeviceContentStr", "View_ManagementStr", "Dome_ControlStr", "Camera_InfoStr" };
        /// <summary>
        /// Stream mode options of VideoFormat.
        /// </summary>
        public static string StreamMode = "H264,H264+H264";
        /// <summary>
        /// Camera resolution values and their NTSC and PAL display strings.
        /// </summary>
        public static string[] realResolution = 
        {
            "3840x2160", "3072x2048", "2688x1512", "5m", "2560x144015", "2560x1440", "2304x1296", "2048x2048", "3m", "1080p", "1080p50", "1080p60", "uxga", "sxga", "sxga50", "sxga60", "720p", "720p50", "720p60",
            "3840x216020", "3072x2048", "2688x1512", "5m", "2560x144015", "2560x1440", "2304x1296", "2048x204820", "3m", "1080p", "1080p50", "1080p60", "1408x1408", "sxga", "sxga50", "sxga60", "720p", "720p50", "720p60",
            "960x96020", "960x960", "960x72020", "960x720", "960x54420", "960x544", "d120", "d1", "d150", "d160", "vga20", "vga", "vga50", "vga60", "cif", "cif60"
        };
        /// <summary>
        /// NTSC labels: entry i labels realResolution[i], and every lookup here relies on the three
        /// resolution tables having the same length and order. Lookups stop at the first match, so
        /// a raw string listed twice, such as "3072x2048" at indices 1 and 20, takes the label at
        /// index 1. Some labels look alike but differ in characters, for instance a multiplication
        /// sign instead of x, and the label-to-raw loops compare exact strings.
        /// </summary>
        public static string[] displayResolutionNTSC = 
        {
            "3840x2160 (30fps)", "3072x2048 (30fps)", "2688x1512 (30fps)", "2592x1944 (12fps)", "2560x1440 (15fps)", "2560x1440 (30fps)", "2304x1296 (30fps)", "2048x2048 (30fps)", "2048x1536 (30fps)", 
            "1920x1080 (30fps)", "1920x1080 (50fps)", "1920x1080 (60fps)", "1600x1200 (30fps)", "1280x1024 (30fps)", "1280x1024 (50fps)", "1280x1024 (60fps)", "1280x720 (30fps)", "1280x720 (50fps)", "1280x720 (60fps)",
            "3840x2160 (20fps)", "3072x2048 (30fps)", "2688x1512 (30fps)", "2592x1944 (12fps)", "2560x1440 (15fps)", "2560x1440 (30fps)", "2304x1296 (30fps)", "2048x2048 (20fps)", "2048x1536 (30fps)",
            "1920×1080 (30fps)", "1920x1080 (50fps)", "1920×1080 (60fps)", "1408x1408 (30fps)", "1280x1024 (30fps)", "1280x1024 (50fps)", "1280×1024 (60fps)", "1280x720 (30fps)", "1280x720 (50fps)",
            "1280×720 (60fps)", "960x960 (20fps)", "960x960 (30fps)", "960x720 (20fps)", "960x720 (30fps)", "960x544 (20fps)", "960x544 (30fps)", "720x480 (20fps)", "720x480 (30fps)", "720x480 (50fps)",
            "720x480 (60fps)", "640x480 (20fps)", "640x480 (30fps)", "640x480 (50fps)", "640x480 (60fps)", "352x240 (30fps)", "352x240 (60fps)"
        };
        /// <summary>
        /// PAL counterpart of displayResolutionNTSC, aligned with realResolution the same way and
        /// chosen when the detected video type contains "pal". Several labels end in a space, which
        /// keeps "1920x1080 (50fps) " at index 10 distinct from "1920x1080 (50fps)" at index 11, so
        /// SetIPConfig_Property maps them back to different raw entries, "1080p50" and "1080p60".
        /// </summary>
        public static string[] displayResolutionPAL =
        {
            "3840x2160 (25fps)", "3072x2048 (25fps)", "2688x1512 (25fps)", "2592x1944 (12fps)", "2560x1440 (15fps)","2560x1440 (25fps)", "2304x1296 (25fps)", "2048x2048 (25fps)", "2048x1536 (25fps)",
            "1920x1080 (25fps)", "1920x1080 (50fps) ", "1920x1080 (50fps)", "1600x1200 (25fps)", "1280x1024 (25fps)", "1280x1024 (50fps) ", "1280x1024 (50fps)", "1280x720 (25fps)", "1280x720 (50fps) ", "1280x720 (50fps)",
            "3840x2160 (20fps)", "3072x2048 (25fps)", "2688x1512 (25fps)", "2592x1944 (12fps)", "2560x1440 (15fps)", "2560x1440 (25fps)", "2304x1296 (25fps)", "2048x2048 (20fps)", "2048x1536 (25fps)",
            "1920×1080 (25fps)", "1920x1080 (50fps) ", "1920×1080 (50fps)", "1408x1408 (25fps)", "1280x1024 (25fps)", "1280x1024 (50fps) ", "1280×1024 (50fps)", "1280x720 (25fps)", "1280x720 (50fps) ", "1280×720 (50fps)",
            "960x960 (20fps)", "960x960 (25fps)", "960x720 (20fps)", "960x720 (25fps)", "960x544 (20fps)", "960x544 (25fps)", "720x576 (20fps)", "720x576 (25fps)", "720x576 (50fps) ", "720x576 (50fps)",
            "640x480 (20fps)", "640x480 (25fps)", "640x480 (50fps) ", "640x480 (50fps)", "352x288 (30fps)", "352x288 (60fps)"
        };
        /// <summary>
        /// Storage selected camera's NoiseReductionSetting of ImageSetup.
        /// </summary>
        public static string[] realNoiseReduction = { "off", "low", "middle", "high", "spq", "spq,3dnrlow", "spq,3dnrmiddle", "spq,3dnrhigh" };
        /// <summary>
        /// Labels for realNoiseReduction matched by index: raw "spq,3dnrlow" shows as "SPQ+3DNR
        /// Low". Several raw values contain a comma, so a camera option list holding them must use
        /// '&amp;' between entries, the separator SetIPconfig_UIElement picks when a list contains
        /// both ',' and '&amp;'.
        /// </summary>
        public static string[] displayNoiseReduction = { "Off", "3DNR Low", "3DNR Mid", "3DNR Hi", "SPQ", "SPQ+3DNR Low", "SPQ+3DNR Mid", "SPQ+3DNR Hi" };
        /// <summary>
        /// Storage selected camera's WDR of ImageSetup.
        /// </summary>
        public static string[] realWDR = { "off", "1", "2", "3" };
        /// <summary>
        /// Labels for realWDR by index: raw "2" shows as "Mid", and SetIPConfig_Property and
        /// SetCamConfigThread turn "Mid" back into "2".
        /// </summary>
        public static string[] displayWDR = { "Off", "Low", "Mid", "Hi" };

        /// <summary>
        /// Current instance of the device content.
        /// </summary>
        internal static DeviceContent Instance = null;
        /// <summary>
        /// Last configuration marshalled by ShowCameraConfig and exposed through DeviceConfig.
        /// ApplyClick does not read it; it fetches a fresh copy from the SDK, so its comparisons
        /// are against the camera's current state.
        /// </summary>
        private stIPCamconfig m_deviceConfig = new stIPCamconfig();

        /// <summary>
        /// Site UID of the camera whose motion graph is running, -1 when none. Expanders_Expanded
        /// and the finalizer reset it to -1, which makes the next ShowCameraConfig for the motion
        /// section rebuild the timer and queue even for the same camera.
        /// </summary>
        public int tempDisplayContentUID = -1;
        /// <summary>
        /// Channel index of the camera whose motion graph is running; -1 means none.
        /// </summary>
        private int tempDisplayContentChIdx = -1;

        /// <summary>
        /// Inclusive range check on typed text: "0" against 1–10 is false, "7200" against 0–7200 is
        /// true, and empty, null or non-numeric text is false because TryParse fails.
        /// </summary>
        private static bool IsInRange(string text, int min, int max)
        {
            int v;
            return int.TryParse(text, out v) && v >= min && v <= max;
        }

        /// <summary>
        /// Builds the panel in order: XAML controls first so the named expanders and placeholders
        /// exist, then the window-state defaults, the static Instance pointer, the camera bindings
        /// and finally the initial site tree with its change subscription.
        /// </summary>
        public DeviceContent()
        {
            InitializeComponent();

            // Seeds a false state for every window type so the dictionary lookup in AddWindow
            // finds a value for any type it builds.
            foreach (DEVICE_WINDOW_TYPE item in Enum.GetValues(typeof(DEVICE_WINDOW_TYPE)))
            {
                DefaultExpanderStatus[item] = false;
            }
            
            // Instance points at the most recently constructed panel; constructing another panel
            // replaces it.
            Instance = this;

            // Both placeholders follow ViewConfig.Instance.SelectedCamera through bindings, so
            // selecting another camera updates them with no code in this class.
            CameraInfoPlace.SetBinding
            (
                CameraInfoDlg.SelectedCameraProperty,
                new Binding("SelectedCamera") { Source = ViewConfig.Instance }
            );
            DomeControlPlace.SetBinding
            (
                DomeControlDlg.SelectedCameraProperty,
                new Binding("SelectedCamera") { Source = ViewConfig.Instance }
            );

            // A single chained assignment makes all five setting expanders visible.
            this.ImageSetupExp.Visibility = this.DomeControlExp.Visibility = this.VideoFormatExp.Visibility = this.FisheyeSettingExp.Visibility = this.MotionSetupExp.Visibility = System.Windows.Visibility.Visible;

            // The device list: one TreeItem per site, kept in step with the site list; its sites
            // and cameras are dragged onto the display grid.
            foreach (SiteInfo site in SiteManager.GetSiteList())
            {
                DeviceTree.Items.Add(new TreeItem(site, this));
            }
            // Subscribes after the initial fill; later additions and removals reach the tree
            // through OnSiteListChanged.
            SiteManager.RegisterEventToSiteList(OnSiteListChanged);
            DisplayGridDragDrop.SetIsDragSource(DeviceTree, true);
        }

        #region Device list
        /// <summary>
        /// Device tree item under the last right click; TreeItem opens the site menu only for a site.
        /// </summary>
        public TreeViewItem CurSelTreeViewItem { get; private set; }

        private void DeviceTree_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Walks up from the element actually hit, so a right click on an item's text or icon
            // still finds the item. A click on empty tree space leaves CurSelTreeViewItem null and
            // the selection unchanged.
            CurSelTreeViewItem = UIFunctions.FindVisualParent<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (null != CurSelTreeViewItem)
            {
                // Right-clicking also selects the item, since WPF selects tree items only on a
                // left click.
                CurSelTreeViewItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Applies one site-list change to the tree. For Reset the event carries no item lists, so
        /// the tree is cleared and stays empty until new items are reported. Removed sites are
        /// matched by reference against each TreeItem's site, and added sites are appended at the
        /// end whatever their index in the list. A Replace runs both loops, removing the old site
        /// and appending the new one.
        /// </summary>
        private void OnSiteListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                DeviceTree.Items.Clear();
            }
            foreach (SiteInfo site in e.OldItems ?? new SiteInfo[0])
            {
                DeviceTree.Items.Remove(DeviceTree.Items.OfType<TreeItem>().FirstOrDefault(t => t.GetSiteInfo() == site));
            }
            foreach (SiteInfo site in e.NewItems ?? new SiteInfo[0])
            {
                DeviceTree.Items.Add(new TreeItem(site, this));
            }
        }

        /// <summary>
        /// A site renamed in the tree is written to its file.
        /// </summary>
        public void SitenameChanged(object sender, RoutedEventArgs e)
        {
            // The sender must be a FrameworkElement whose logical Parent is a TreeItem; any other
            // layout gives a NullReferenceException here.
            SiteInfo site = ((sender as FrameworkElement).Parent as TreeItem).GetSiteInfo();
            site.SetInfoChanged(true);
            SiteManager.WriteSiteInfoToFile(site);
        }

        /// <summary>
        /// Shows a site only while its name contains the filter text.
        /// </summary>
        public void FilterText(TreeItem item)
        {
            // Case-insensitive substring match on the site name. An empty filter matches every
            // name because IndexOf with an empty string returns 0, so clearing the box shows all
            // sites again.
            item.Visibility = item.SiteName.IndexOf(DeviceFilterBox.Text, StringComparison.OrdinalIgnoreCase) >= 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DeviceFilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each item is cast to TreeItem; the tree holds nothing else because the constructor
            // and OnSiteListChanged add only TreeItems.
            foreach (TreeItem item in DeviceTree.Items)
            {
                FilterText(item);
            }
        }
        #endregion // Device list

        /// <summary>
        /// Finalizer that tears the motion graph down: it stops and drops the timer, empties and
        /// drops the value queue and resets the graph's site UID, the same teardown
        /// Expanders_Expanded performs when the motion section is closed.
        /// </summary>
        ~DeviceContent()
        {
            if (motionTimer != null)
            {
                if (ViewConfig.Instance.SelectedCamera != null)
                {
                    DisplayContent _displayContent = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
                    motionTimer.Tick -= (_sender, _e) => { drawGraphicLine(_sender, _e, _displayContent, motionValuesQueue); };
                    motionTimer.Stop();
                    motionTimer = null;
                }
                else
                {
                    motionTimer.Stop();
                    motionTimer = null;
                }
            }
            if (motionValuesQueue != null)
            {
                motionValuesQueue.Clear();
                motionValuesQueue = null;
            }
            tempDisplayContentUID = -1;
        }

        #region SetIPCamConfig
        /// <summary>
        /// Set IP camerar Configuration
        /// </summary>
        /// <param name="uid">
        /// The uid of camera in site.
        /// </param>
        /// <param name="nch">
        /// The channel of a uid in site.
        /// </param>
        /// <param name="config">
        /// The configure of IP camera.
        /// </param>
        public static int SetIPCamConfiguration(int uid, int nch, ref stIPCamconfig config)
        {
            int ret = 0;
            try
            {
                // Exceptions from the native call, such as a missing DLL or entry point, are
                // caught and logged to the console instead of reaching the caller.
                SetIPCamConfig(uid, nch, ref config);
            }
            catch (Exception e)
            {
                Console.WriteLine("SetIPCamConfig Exception");
            }
            return ret;
        }
        #endregion // SetIPCamConfig

        #region ViewManagement
        /// <summary>
        /// Process when view management loaded
        /// </summary>
        /// <param name="s">
        /// The s of a device management.
        /// </param>
        /// <param name="e">
        /// The e of a device management.
        /// </param>
        private void ViewManagement_Loaded(object s, RoutedEventArgs e)
        {
            // Hands the view-management control to ViewConfig first; the loop then expands each
            // view that has children and collapses the rest.
            ViewConfig.Instance.SetViewManagePtr(this.ViewManagement);
            foreach (View vw in ViewConfig.Instance.ViewList)
            {
                // ContainerFromItem returns null while the tree has not yet generated a container
                // for the view.
                TreeViewItem tvi = ViewConfig.Instance.GetViewManagement().ViewTree.ItemContainerGenerator.ContainerFromItem(vw) as TreeViewItem;

                // The loop stops at the first view without a container, so views after it keep
                // their current expanded state.
                if (tvi == null)
                {
                    return;
                }

                if (tvi != null && tvi.HasItems)
                {
                    tvi.IsExpanded = true;
                }
                else
                {
                    tvi.IsExpanded = false;
                }
            }
        }
        #endregion // View management

        #region Device Windows API
        /// <summary>
        /// Builds a titled expander for one optional window. Duplicate types and the two list types
        /// are ignored. Dome control and camera info get a panel bound to the selected camera; any
        /// other type gets an empty body. The window starts expanded and takes the remembered state
        /// from DefaultExpanderStatus once it is in the panel.
        /// </summary>
        public void AddWindow(DEVICE_WINDOW_TYPE wtType)
        {
            if (dictDeviceWindow.ContainsKey(wtType) || wtType == DEVICE_WINDOW_TYPE.DeviceList || wtType == DEVICE_WINDOW_TYPE.ViewList)
                return;

            CustomizeExpander custExp = new CustomizeExpander();
            // Set before the Expanded and Collapsed handlers are attached, so this first state
            // change records nothing.
            custExp.IsExpanded = true;
            custExp.Tag = wtType;
            custExp.TitleSize = 26;
            // 236 for every window plus 40 for camera info, which gives that window 276.
            custExp.Height = cnExpandedConstHright + (wtType == DEVICE_WINDOW_TYPE.CamInfo ? 40 : 0);
            custExp.Style = FindResource("ExpanderToWindowStyle") as Style;
            custExp.Expanded += ExpandedOrCollapsed;
            custExp.Collapsed += ExpandedOrCollapsed;
            custExp.SetValue(DockPanel.DockProperty, Dock.Top);

            TextBlock tb = new TextBlock() { VerticalAlignment = System.Windows.VerticalAlignment.Center, Foreground = Brushes.White };
            // The title is a dynamic resource reference, so replacing the resource updates the
            // text.
            tb.SetResourceReference(TextBlock.TextProperty, Device_Window_Key[(int)wtType]);
            tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            tb.SetValue(DockPanel.DockProperty, Dock.Left);
            tb.Foreground = Brushes.White;

            ToggleButton tgb = new ToggleButton();
            tgb.SetResourceReference(ToggleButton.StyleProperty, "ExpanderUpDownBtnStyle");
            tgb.SetValue(DockPanel.DockProperty, Dock.Right);
            // IsChecked binds two-way by default, so the arrow button both shows and changes the
            // expander's state.
            tgb.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsExpanded") { Source = custExp });

            DockPanel dp = new DockPanel() { Margin = new Thickness(0, 0, 3, 0) };
            // The toggle is docked right and added first; the title is added last and fills the
            // rest of the header, because a DockPanel's last child fills by default.
            dp.Children.Add(tgb);
            dp.Children.Add(tb);

            custExp.Header = dp;
            switch (wtType)
            {
                case DEVICE_WINDOW_TYPE.DomeControl:
                    DomeControlDlg domePanel = new DomeControlDlg();
                    domePanel.SetBinding(DomeControlDlg.SelectedCameraProperty, new Binding("SelectedCamera") { Source = ViewConfig.Instance });
                    custExp.Content = domePanel;
                    break;
                case DEVICE_WINDOW_TYPE.CamInfo:
                    CameraInfoDlg infoPanel = new CameraInfoDlg();
                    infoPanel.SetBinding(CameraInfoDlg.SelectedCameraProperty, new Binding("SelectedCamera") { Source = ViewConfig.Instance });
                    custExp.Content = infoPanel;
                    break;
            }
            this.Children.Add(custExp);
            // Applying the remembered state after adding raises Collapsed when it is false;
            // ExpandedOrCollapsed then stores the same false it was read from.
            custExp.IsExpanded = DefaultExpanderStatus[wtType];
            dictDeviceWindow.Add(wtType, custExp);
            custExp.Focus();
        }

        /// <summary>
        /// Stores the new expanded state of an added window. Events from expanders without a Tag,
        /// and any event before DeviceContentPanel has been laid out, are ignored.
        /// </summary>
        private void ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if (exp.Tag == null || this.DeviceContentPanel.ActualHeight == 0)
            {
                return;
            }
            // Parsing Tag.ToString() accepts either the enum value AddWindow stores or its name as
            // a string.
            DEVICE_WINDOW_TYPE wType = (DEVICE_WINDOW_TYPE)Enum.Parse(typeof(DEVICE_WINDOW_TYPE), exp.Tag.ToString());
            DefaultExpanderStatus[wType] = exp.IsExpanded;
        }
        #endregion // Device Windows API

        #region MotionSetup
        /// <summary>
        /// Process when MotionSetup Collapsed
        /// </summary>
        /// <param name="sender">
        /// The sender of a motion setup.
        /// </param>
        /// <param name="e">
        /// The e of a motion setup.
        /// </param>
        private void MotionSetup_Collapsed(object sender, RoutedEventArgs e)
        {
            // Removes the motion-window overlays from every display in the split toolbar's list.
            // SetMotionWindows builds overlays only on an empty canvas, so this clearing is what
            // lets the next opening of the section draw them afresh. The foreach casts each
            // element to DisplayContent, so the list must hold only DisplayContents or nulls.
            ReadOnlyCollection<UIElement> displayContentVisibleList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();

            foreach (DisplayContent dct in displayContentVisibleList)
            {
                if (dct != null)
                {
                    dct.MotionWindowCanvas.Children.Clear();
                }
            }
        }
        #endregion // MotionSetup

        #region Expander IsExpanded
        /// <summary>
        /// Collapse the other setting expanders and show the camera configuration in the expanded one.
        /// </summary>
        /// <param name="sender">
        /// The expander that is expanded.
        /// </param>
        /// <param name="e">
        /// The e of the expanded event.
        /// </param>
        private void Expanders_Expanded(object sender, RoutedEventArgs e)
        {
            // Runs when any setting expander opens. It collapses the other sections, tears the
            // motion graph down if the motion section is not the one left open, and then fills the
            // opened section from the selected camera, or empties and disables it when no camera
            // is selected.
            CustomizeExpander clickExp = sender as CustomizeExpander;
            // Opening the view list changes nothing else.
            if (clickExp == ViewListExp)
                return;

            // Accordion behaviour: opening one section collapses every other one except the device
            // and view lists. This relies on every child of the panel being a CustomizeExpander.
            foreach (var item in DeviceContentPanel.Children)
            {
                CustomizeExpander exp = item as CustomizeExpander;

                if (exp == clickExp)
                    continue;
                if (exp == this.ViewListExp || exp == this.DeviceListExp)
                    continue;
                // Both list expanders keep their state; every other section closes.
                exp.IsExpanded = false;
            }

            // Checked after the loop above, so opening any other section has just collapsed the
            // motion section and its graph is stopped here.
            if (!this.MotionSetupExp.IsExpanded)
            {
                if (motionTimer != null)
                {
                    motionTimer.Tick -= (_sender, _e) => { drawGraphicLine(_sender, _e, null, motionValuesQueue); };
                    motionTimer.Stop();
                    motionTimer = null;
                }
                if (motionValuesQueue != null)
                {
                    motionValuesQueue.Clear();
                    motionValuesQueue = null;
                }
                // -1 makes the next ShowCameraConfig for the motion section start a fresh graph
                // even for the same camera.
                this.tempDisplayContentUID = -1;
                this.motionValueText.Text = "";
            }

            {
                // Site and channel come from the current selection; a selection whose site is no
                // longer known returns without touching the section.
                int siteUID = -1;
                {
                    SiteInfo site;
                    int channelIndex = -1;
                    if (ViewConfig.Instance.SelectedCamera != null)
                    {
                        siteUID = ViewConfig.Instance.SelectedCamera.nSiteUID;
                        site = SiteManager.GetSitefromUID(ViewConfig.Instance.SelectedCamera.nSiteUID);
                        channelIndex = ViewConfig.Instance.SelectedCamera.nChannelIdxInSite;
                        if (site == null) return;
                    }
                    else
                    {
                        // No camera selected: the opened section is emptied and disabled.
                        DisableElements(clickExp);
                        return;
                    }
                    // Each branch hooks its section's Apply button to ApplyClick and then loads
                    // the configuration into that section only.
                    if (clickExp == this.ImageSetupExp)  // For ImageSetupExp 
                    {
                        ImageSetupPlace.ImageSetupApply.Click += ApplyClick;
                        ShowCameraConfig(siteUID, channelIndex, this.ImageSetupExp);
                    }

                    if (clickExp == this.VideoFormatExp)  // For VideoFormatExp 
                    {
                        VideoFormatPlace.VideoFormatApply.Click += ApplyClick;
                        ShowCameraConfig(siteUID, channelIndex, this.VideoFormatExp);
                    }

                    if (clickExp == this.MotionSetupExp)  // For MotionSetupExp 
                    {
                        this.motionSetupPlace.MotionSetupApply.Click += ApplyClick;
                        ShowCameraConfig(siteUID, channelIndex, this.MotionSetupExp);
                        if (ViewConfig.Instance.SelectedCamera == null)
                            return;
                    }

                    if (clickExp == this.FisheyeSettingExp)  // For FisheyeSettingExp 
                    {
                        FisheyeSettingPlace.FisheyeSettingApply.Click += ApplyClick;
                        ShowCameraConfig(siteUID, channelIndex, this.FisheyeSettingExp);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Disable all ComboBox Items in ImageSetup,VideoFormat, MoitionSetup and
        /// FisheyeSetting.
        /// </summary>
        /// <param name="exp">
        /// exp is which Expander is expanded.
        /// </param>
        private void DisableElements(CustomizeExpander exp)
        {
            // Empties and disables the section named by exp. The image and fisheye sections touch
            // only their combo boxes; the video-format and motion sections also blank every text
            // box and disable every child of their grid, labels included. The section's Apply
            // button is disabled in each case.
            if (exp == this.ImageSetupExp) //ForImageSetup
            {
                foreach (ComboBox cb in ImageSetupPlace.ImageSetupGrid.Children.OfType<ComboBox>())
                {
                    if (cb != null)
                    {
                        cb.ItemsSource = null;
                    }
                    cb.IsEnabled = false;
                }
                ImageSetupPlace.ImageSetupApply.IsEnabled = false;
            }

            if (exp == this.VideoFormatExp) //ForVideoFormat
            {
                foreach (var child in VideoFormatPlace.VideoFormatGrid.Children)
                {
                    if (child is ComboBox)
                    {
                        if (child != null)
                        {
                            (child as ComboBox).ItemsSource = null;
                        }
                    }
                    if (child is TextBox)
                    {
                        if (child != null)
                        {
                            (child as TextBox).Text = "";
                        }
                    }
                    (child as UIElement).IsEnabled = false;
                }
                VideoFormatPlace.VideoFormatApply.IsEnabled = false;
            }

            if (exp == this.MotionSetupExp) //ForMotionSetup
            {
                foreach (var child in motionSetupPlace.MotionSetupGrid.Children)
                {

                    if (child is ComboBox)
                    {
                        if (child != null)
                        {
                            (child as ComboBox).ItemsSource = null;
                        }
                    }
                    if (child is TextBox)
                    {
                        if (child != null)
                        {
                            (child as TextBox).Text = "";
                        }
                    }
                    (child as UIElement).IsEnabled = false;
                }
                motionSetupPlace.MotionSetupApply.IsEnabled = false;
            }

            if (exp == this.FisheyeSettingExp) //ForFisheyeSetting
            {
                foreach (ComboBox cb in FisheyeSettingPlace.FisheyeSettingGrid.Children.OfType<ComboBox>())
                {
                    if (cb != null)
                    {
                        cb.ItemsSource = null;
                    }
                    cb.IsEnabled = false;
                }
                FisheyeSettingPlace.FisheyeSettingApply.IsEnabled = false;
            }
        }

        /// <summary>
        /// To get IP camera configure
        /// </summary>
        public CMSSDK.stIPCamconfig DeviceConfig
        {
            // get the IPCamconfig
            get { return m_deviceConfig; }
        }

        /// <summary>
        /// The arguments timer that'll draw the line graph.
        /// </summary>
        /// <param name="sender">
        /// The sender of the timer tick.
        /// </param>
        /// <param name="e">
        /// The e of a DrawGraphicLine.
        /// </param>
        /// <param name="_displayContent">
        /// The display content whose motion value is drawn.
        /// </param>
        /// <param name="motionValuesQueue">
        /// The queue of recent motion values.
        /// </param>
        private void drawGraphicLine(object sender, EventArgs e, DisplayContent _displayContent, LimitedQueue<int> motionValuesQueue)
        {
            // Runs once per motionTimer tick: appends the display's current motion value to the
            // queue, clears the canvas and redraws one segment per pair of neighbouring samples
            // plus a threshold line. A null display returns before sampling and leaves the graph
            // as it was. The queue parameter shadows the field of the same name; the lambda in
            // ShowCameraConfig reads the field at each tick.
            if (_displayContent == null)
                return;
            int currMotionValue = _displayContent.motionValue;
            motionValuesQueue.Enqueue(currMotionValue);

            // Cleared on every tick, including the first, when a single sample means nothing is
            // redrawn.
            motionCanvas.Children.Clear();

            if (motionValuesQueue.Count > 1)
            {
                Int32[] intValues = new Int32[motionValuesQueue.Count];
                motionValuesQueue.CopyTo(intValues, 0);

                // Right-aligns the history: with n samples, segment i runs from slot 40 − n + i to
                // the next slot, so the newest sample sits at slot 39, the right edge, and a full
                // queue of 40 starts at slot 0. This 40 and horizontalLineCount must match the
                // queue limit set in ShowCameraConfig.
                int startPointX = 40 - motionValuesQueue.Count;

                for (int i = 0; i < motionValuesQueue.Count - 1; i++)
                {
                    Line lines = new Line();

                    int horizontalLineCount = 40;
                    int verticalBoxCount = 100;

                    lines.Stroke = Brushes.LightGreen;
                    // Slot s maps to Width × s / 39: with Width 195 and three samples, slots 37,
                    // 38 and 39 land at 185, 190 and 195.
                    lines.X1 = (motionCanvas.Width * (startPointX + i) / (horizontalLineCount - 1));
                    // Values are percentages of 100 vertical units measured up from the bottom:
                    // with Height 80, a value of 25 gives y = 80 − 80 × 25 / 100 = 60, and 100
                    // reaches the top.
                    lines.Y1 = (motionCanvas.Height - motionCanvas.Height * intValues[i] / verticalBoxCount);
                    lines.X2 = (motionCanvas.Width * (startPointX + i + 1) / (horizontalLineCount - 1));
                    lines.Y2 = (motionCanvas.Height - motionCanvas.Height * intValues[i + 1] / verticalBoxCount);
                    lines.SnapsToDevicePixels = true;
                    lines.StrokeThickness = 1.0;
                    motionCanvas.Children.Add(lines);
                }

                Line motionThresholdLine = new Line();
                motionThresholdLine.Stroke = Brushes.White;
                motionThresholdLine.X1 = 0;
                motionThresholdLine.X2 = motionCanvas.Width;
                // A horizontal line across the full width at the display's threshold, on the same
                // 0–100 scale as the samples.
                motionThresholdLine.Y1 = motionThresholdLine.Y2 = motionCanvas.Height - motionCanvas.Height * _displayContent.motionThreshold / 100d;
                motionThresholdLine.SnapsToDevicePixels = true;
                motionThresholdLine.StrokeThickness = 1.0;
                motionCanvas.Children.Add(motionThresholdLine);

                // The text shows the newest value but is updated only once at least two samples
                // exist.
                this.motionValueText.Text = string.Format("  {0} %", currMotionValue);
            }
        }

        public void ShowCameraConfig(int uid, int channelIndx, Expander exp)
        {
            // Loads the given site and channel into section exp. For the motion section it first
            // restarts the graph when the selected camera changed; it then marshals the SDK
            // configuration and either fills the section or clears it and starts the retry timer.
            // Nothing happens without a selected camera, and the graph follows the selected camera
            // while the configuration read uses the uid and channel passed in.
            if (ViewConfig.Instance.SelectedCamera == null)
                return;
            int siteUID = ViewConfig.Instance.SelectedCamera.nSiteUID;
            if (exp == this.MotionSetupExp)
            {
                // The graph is rebuilt only when the selected site or channel changes, so reopening
                // the same camera keeps its history.
                if (tempDisplayContentUID != siteUID || tempDisplayContentChIdx != ViewConfig.Instance.SelectedCamera.nChannelIdxInSite)
                {
                    tempDisplayContentUID = siteUID;
                    tempDisplayContentChIdx = ViewConfig.Instance.SelectedCamera.nChannelIdxInSite;
                    DisplayContent _displayContent = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
                    if (motionTimer != null)
                    {
                        motionTimer.Tick -= (_sender, _e) => { drawGraphicLine(_sender, _e, _displayContent, motionValuesQueue); };
                        motionTimer.Stop();
                        motionTimer = null;
                    }
                    if (motionValuesQueue != null)
                    {
                        motionValuesQueue.Clear();
                        motionValuesQueue = null;
                    }

                    this.motionValueText.Text = "";
                    this.motionCanvas.Children.Clear();

                    // The 40 here is the width of the graph's history in drawGraphicLine.
                    motionValuesQueue = new LimitedQueue<int>(40);

                    motionTimer = new DispatcherTimer();
                    // One sample per second.
                    motionTimer.Interval = new TimeSpan(0, 0, 1);
                    motionTimer.Tick += (_sender, _e) => { drawGraphicLine(_sender, _e, _displayContent, motionValuesQueue); };
                    motionTimer.Start();
                }
            }

            // Asks the SDK for this site's and channel's configuration; a null pointer returns
            // before anything is cleared, so the section keeps what it showed.
            IntPtr ptr = GetIPCamConfig(uid, channelIndx);

            if (ptr == IntPtr.Zero) { return; }
            SiteInfo pSite = SiteManager.GetSitefromUID(uid);
            if (pSite == null) { return; }
            // Copies the native struct into the managed field; every field read below comes from
            // this copy.
            m_deviceConfig = (stIPCamconfig)Marshal.PtrToStructure(ptr, typeof(stIPCamconfig));
            if (pSite != null && pSite.IsConnected)
            {
                // Seeds the reconnect flag at 0 the first time a connected site is read, which the
                // indexer read in SetCamConfigThread depends on.
                if (!dictForceReconnect.ContainsKey(pSite.UID))
                    dictForceReconnect.Add(pSite.UID, 0);

                // The configuration counts as ready when dual-resolution options are present, or
                // when an ONVIF device reports a main resolution. Fisheye support is taken from
                // the site's first channel, not from channelIndx.
                if (m_deviceConfig.L_MainDualResolution != "" ||  ( (pSite.eType == DeviceType.ONVIF) && (m_deviceConfig.MainResolution != "")))
                {
                    ClearCameraInfo(exp);
                    EnableIPcamConfigInfo(pSite.eType, true, pSite.ChannelList[0].CamType == CAMERA_TYPE.FishEye, m_deviceConfig, pSite.UID, channelIndx, exp);
                }
                else
                {
                    // Not ready yet: the section is emptied, and checkCameraConfig calls back into
                    // this method once the site is connected and the same camera is still
                    // selected.
                    ClearCameraInfo(exp);
                    tempOpenUid = uid;
                    tempOpenChIdx = channelIndx;
                    // A nonzero count means a retry cycle is running; it is stopped and
                    // unsubscribed first so that the handler stays attached once.
                    if (countCameraInfo != 0)
                    {
                        showConfigTimer.Tick -= new EventHandler(checkCameraConfig);
                        showConfigTimer.Stop();
                        countCameraInfo = 0;
                    }
                    // 4 seconds per tick; checkCameraConfig gives up after 15 ticks.
                    showConfigTimer.Interval = new TimeSpan(0, 0, 4);
                    showConfigTimer.Tick += new EventHandler(checkCameraConfig);
                    showConfigTimer.Start();
                }
            }
            else
            {
                // The site is not connected: the same clearing and retry as above.
                ClearCameraInfo(exp);
                tempOpenUid = uid;
                tempOpenChIdx = channelIndx;
                if (countCameraInfo != 0)
                {
                    showConfigTimer.Tick -= new EventHandler(checkCameraConfig);
                    showConfigTimer.Stop();
                    countCameraInfo = 0;
                }
                showConfigTimer.Interval = new TimeSpan(0, 0, 4);
                showConfigTimer.Tick += new EventHandler(checkCameraConfig);
                showConfigTimer.Start();
            }
        }

        private void checkCameraConfig(object sender, EventArgs e)
        {
            // While the application is closing, the ticking timer is stopped and unsubscribed; the
            // rest of this tick still runs.
            if (MainWindow.bIsVMSClosing)
            {
                DispatcherTimer _timer = sender as DispatcherTimer;
                _timer.Stop();
                _timer.IsEnabled = false;
                _timer.Tick -= new EventHandler(checkCameraConfig);
            }

            // Counts this tick; the 15th stops the cycle but still makes the one check below.
            countCameraInfo++;
            if (countCameraInfo >= 15)
            {
                showConfigTimer.Tick -= new EventHandler(checkCameraConfig);
                showConfigTimer.Stop();
                countCameraInfo = 0;
            }
            // Only a connected site is retried. For each open section other than the view list,
            // the refresh runs only while the selection still names the waited-for site and
            // channel.
            SiteInfo pSite = SiteManager.GetSitefromUID(tempOpenUid);
            if (pSite != null && pSite.IsConnected)
            {
                foreach (var item in DeviceContentPanel.Children)
                {
                    CustomizeExpander exp = item as CustomizeExpander;
                    if (ViewConfig.Instance.SelectedCamera != null && exp != this.ViewListExp)
                    {
                        if (exp.IsExpanded)
                        {
                            if (ViewConfig.Instance.SelectedCamera.nSiteUID == tempOpenUid && ViewConfig.Instance.SelectedCamera.nChannelIdxInSite == tempOpenChIdx)
                            {
                                showConfigTimer.Tick -= new EventHandler(checkCameraConfig);
                                showConfigTimer.Stop();
                                countCameraInfo = 0;
                                // The timer is stopped and the count reset before calling back,
                                // because ShowCameraConfig may start a new cycle if the
                                // configuration is still not ready.
                                ShowCameraConfig(tempOpenUid, tempOpenChIdx, exp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear Information
        /// </summary>
        /// <param name="exp">
        /// The expanded of a ImageSetup.
        /// </param>
        private void ClearCameraInfo(Expander exp)
        {
            // Empties and disables every control of the section exp, plus its Apply button, so
            // values from the previous camera do not stay on screen while another configuration
            // loads.
            if (exp == this.ImageSetupExp)
            {
                ImageSetup imageSetup = ImageSetupPlace;
                imageSetup.BrightnessCBox.ItemsSource = null;
                imageSetup.BrightnessCBox.IsEnabled = false;
                imageSetup.SharpnessCBox.ItemsSource = null;
                imageSetup.SharpnessCBox.IsEnabled = false;
                imageSetup.ContrastCBox.ItemsSource = null;
                imageSetup.ContrastCBox.IsEnabled = false;
                imageSetup.ColorLevelCBox.ItemsSource = null;
                imageSetup.ColorLevelCBox.IsEnabled = false;
                imageSetup.HueCBox.ItemsSource = null;
                imageSetup.HueCBox.IsEnabled = false;
                imageSetup.WDRCBox.ItemsSource = null;
                imageSetup.WDRCBox.IsEnabled = false;
                imageSetup.NoiseReductionCBox.ItemsSource = null;
                imageSetup.NoiseReductionCBox.IsEnabled = false;
                imageSetup.NoiseReduction3DCBox.ItemsSource = null;
                imageSetup.NoiseReduction3DCBox.IsEnabled = false;
                imageSetup.NoiseReduction2DCBox.ItemsSource = null;
                imageSetup.NoiseReduction2DCBox.IsEnabled = false;
                imageSetup.NoiseReductionColorCBox.ItemsSource = null;
                imageSetup.NoiseReductionColorCBox.IsEnabled = false;
                imageSetup.VedioTypeCBox.ItemsSource = null;
                imageSetup.VedioTypeCBox.IsEnabled = false;
                imageSetup.WhiteBalanceCBox.ItemsSource = null;
                imageSetup.WhiteBalanceCBox.IsEnabled = false;
                imageSetup.ImageSetupApply.IsEnabled = false;
                // The red and blue gain controls are hidden; SetIPconfig_UIElement shows them
                // again only when white balance is set to manual.
                imageSetup.RGainCBox.Visibility = System.Windows.Visibility.Hidden;
                imageSetup.BGainCBox.Visibility = System.Windows.Visibility.Hidden;
                imageSetup.RGainText.Visibility = System.Windows.Visibility.Hidden;
                imageSetup.BGainText.Visibility = System.Windows.Visibility.Hidden;
            }

            if (exp == this.VideoFormatExp)
            {
                VideoFormat videoFormat = VideoFormatPlace;
                videoFormat.StreamModeCBox.ItemsSource = null;
                videoFormat.StreamModeCBox.IsEnabled = false;
                videoFormat.H264_1_ResolutionCBox.ItemsSource = null;
                videoFormat.H264_1_ResolutionCBox.IsEnabled = false;
                videoFormat.H264_2_ResolutionCBox.ItemsSource = null;
                videoFormat.H264_2_ResolutionCBox.IsEnabled = false;
                videoFormat.H264ProfileCBox.ItemsSource = null;
                videoFormat.H264ProfileCBox.IsEnabled = false;
                videoFormat.H264_2ProfileCBox.ItemsSource = null;
                videoFormat.H264_2ProfileCBox.IsEnabled = false;
                videoFormat.H264_1_BitrateTBox.Text = null;
                videoFormat.H264_1_BitrateTBox.IsEnabled = false;
                videoFormat.H264_2_BitrateTBox.Text = null;
                videoFormat.H264_2_BitrateTBox.IsEnabled = false;
                videoFormat.H264_1_FPSTBox.Text = null;
                videoFormat.H264_1_FPSTBox.IsEnabled = false;
                videoFormat.H264_2_FPSTBox.Text = null;
                videoFormat.H264_2_FPSTBox.IsEnabled = false;
                videoFormat.RotateCBox.ItemsSource = null;
                videoFormat.RotateCBox.IsEnabled = false;
                videoFormat.H264_1ModeCBox.ItemsSource = null;
                videoFormat.H264_1ModeCBox.IsEnabled = false;
                videoFormat.H264_2ModeCBox.ItemsSource = null;
                videoFormat.H264_2ModeCBox.IsEnabled = false;
                videoFormat.VideoFormatApply.IsEnabled = false;
            }

            if (exp == this.MotionSetupExp)
            {
                MotionSetup motionSetup = motionSetupPlace;
                motionSetup.SamplingIntervalTBox.Text = null;
                motionSetup.SamplingIntervalTBox.IsEnabled = false;
                motionSetup.DetectionLevelTBox.Text = null;
                motionSetup.DetectionLevelTBox.IsEnabled = false;
                motionSetup.SensitivityTBox.Text = null;
                motionSetup.SensitivityTBox.IsEnabled = false;
                motionSetup.TimeIntervalTBox.Text = null;
                motionSetup.TimeIntervalTBox.IsEnabled = false;
                motionSetup.MotionSetupApply.IsEnabled = false;
            }

            if (exp == this.FisheyeSettingExp)
            {
                FisheyeSetting fisheyeSetting = FisheyeSettingPlace;
                fisheyeSetting.FisheyeDewarpingCBox.ItemsSource = null;
                fisheyeSetting.FisheyeDewarpingCBox.IsEnabled = false;
                fisheyeSetting.FisheyeInstallationCBox.ItemsSource = null;
                fisheyeSetting.FisheyeInstallationCBox.IsEnabled = false;
                fisheyeSetting.FisheyeSettingApply.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mapping IPCam display value to real value
        /// </summary>
        /// <param name="OptionValue"> Device Option Value </param>
        /// <param name="value"> Device value </param>
        /// <param name="minValue">Minimum in system</param>
        /// <param name="maxValue">Max in system</param>
        /// <returns></returns>
        private String mappingToRealValue(String OptionValue, String value, int minValue, int maxValue)
        {
            // Converts a value on the panel's scale (minValue to maxValue) back to the camera's
            // scale read from its option string "camMin-camMax", rounding to the nearest integer
            // with ties to even. With option "0-100" and range 0–25, "10" becomes 10 × 100 / 25 =
            // "40"; with option "0-255", "13" gives 132.6, which becomes "133". An empty option or
            // value returns an empty string.
            string optionVal = OptionValue;
            if (optionVal == "" || value == "")
                return "";
            // A leading '-' belongs to a negative minimum, so the separator search then starts
            // after it: "-10-10" splits at index 3 into −10 and 10. The option must contain a
            // separator, or Substring throws.
            int seperator = 0;
            // find '-'
            if (optionVal[0] == '-')
                seperator = optionVal.IndexOf('-', 1);
            else
                seperator = optionVal.IndexOf("-");

            int camMin = Convert.ToInt32(optionVal.Substring(0, seperator));
            int camMax = Convert.ToInt32(optionVal.Substring(seperator + 1, optionVal.Length - seperator - 1));

            // Linear map: (value − minValue) × (camMax − camMin) / (maxValue − minValue) + camMin.
            // With "-10-10" and range 0–25, "5" gives 5 × 20 / 25 − 10 = −6.
            value = String.Format("{0}", Math.Round((double.Parse(value) - minValue) * (camMax - camMin) / (maxValue - minValue) + camMin, MidpointRounding.ToEven));
            return value;
        }

        /// <summary>
        /// Mapping IPCam real value to display value
        /// </summary>
        /// <param name="OptionValue"> Device Option Value </param>
        /// <param name="value"> Device value </param>
        /// <param name="minValue">Minimum in system</param>
        /// <param name="maxValue">Max in system</param>
        /// <returns></returns>
        private String mappingToDisplayValue(String OptionValue, String value, int minValue, int maxValue)
        {
            // Inverse of mappingToRealValue: maps a camera value onto the panel's scale, with the
            // same option parsing and the same empty-input rule.
            string optionVal = OptionValue;
            if (optionVal == "" || value == "")
                return "";
            int seperator = 0;
            // find '-'
            if (optionVal[0] == '-')
                seperator = optionVal.IndexOf('-', 1);
            else
                seperator = optionVal.IndexOf("-");

            int camMin = Convert.ToInt32(optionVal.Substring(0, seperator));
            int camMax = Convert.ToInt32(optionVal.Substring(seperator + 1, optionVal.Length - seperator - 1));

            // Scales, then rounds to the nearest half by doubling, rounding with ties to even and
            // halving; the next rounding turns the half into an integer, again ties to even. With
            // option "0-100" and range 0–25, value 43 gives 10.75, doubled 21.5, rounded 22,
            // halved 11, result "11"; value 50 gives 12.5, kept by the half rounding, then rounded
            // to 12.
            double origValue = Math.Round(((double.Parse(value) - camMin) * (maxValue - minValue)) / (camMax - camMin) * 2, MidpointRounding.ToEven);
            origValue = origValue / 2;
            // minValue is added after rounding; with the constants used in this class it is 0.
            String rounded_value = String.Format("{0}", Math.Round(origValue, MidpointRounding.ToEven) + minValue);

            return rounded_value;
        }

        /// <summary>
        /// Fill and enable the setting elements of the expanded window from the IP camera configuration.
        /// </summary>
        /// <param name="DeviceType">
        /// The type of device.
        /// </param>
        private void EnableIPcamConfigInfo(CMSSDK.DeviceType DeviceType, Boolean bFlag, Boolean bFisheye, CMSSDK.stIPCamconfig ipcfg, int UID, int nch, Expander exp)
        {
            // Fills and enables section exp from the configuration ShowCameraConfig has just read,
            // after it cleared that section. Raw values become items through
            // SetIPconfig_UIElement; brightness, sharpness, contrast, colour level and hue go
            // through displayDict on the 0–25 scale.
            bool isPAL = false;

            // PAL labels are used when the detected type contains lowercase "pal"; any other value
            // uses the NTSC labels.
            if (ipcfg.Video_DetectedType.Contains("pal"))
                isPAL = true;

            if (exp == this.ImageSetupExp) //ForImageSetup
            {
                ImageSetup imageSetup = ImageSetupPlace;

                imageSetup.ImageSetupApply.IsEnabled = true;

                // The cache key; Tuple compares by value, so a new tuple with the same UID and
                // channel finds the stored entry.
                Tuple<int, int> tuple = new Tuple<int, int>(UID, nch);

                // Find if the tuple key is in the displayDict or not.
                if (!displayDict.ContainsKey(tuple))
                {
                    // First visit for this camera: a display range and value are built for each
                    // level the camera reports. Non-ONVIF devices get all five levels; the ONVIF
                    // branch below fills only brightness, sharpness and contrast and leaves colour
                    // level and hue empty.
                    if (DeviceType != DeviceType.ONVIF)
                    {
                        displayConfig _displayConfig = new displayConfig();
                        _displayConfig.displayBrightness = "";
                        _displayConfig.displayL_Brightness = "";
                        _displayConfig.displayContrast = "";
                        _displayConfig.displayL_Contrast = "";
                        _displayConfig.displaySharpness = "";
                        _displayConfig.displayL_Sharpness = "";
                        _displayConfig.displayColorLevel = "";
                        _displayConfig.displayL_ColorLevel = "";
                        _displayConfig.displayHue = "";
                        _displayConfig.displayL_Hue = "";

                        // A level is cached only when both its option list and its value exist.
                        // Example: option "0-100" and value "40" store range "0~25" and display
                        // value "10".
                        if (ipcfg.L_Brightness != "" && ipcfg.Brightness != "")
                        {
                            _displayConfig.displayL_Brightness = String.Format("{0}", minBrightness) + "~" + String.Format("{0}", maxBrightness);
                            _displayConfig.displayBrightness = mappingToDisplayValue(ipcfg.L_Brightness, ipcfg.Brightness, minBrightness, maxBrightness);
                        }
                        if (ipcfg.L_Sharpness != "" && ipcfg.Sharpness != "")
                        {
                            _displayConfig.displayL_Sharpness = String.Format("{0}", minSharpness) + "~" + String.Format("{0}", maxSharpness);
                            _displayConfig.displaySharpness = mappingToDisplayValue(ipcfg.L_Sharpness, ipcfg.Sharpness, minSharpness, maxSharpness);
                        }
                        if (ipcfg.L_Contrast != "" && ipcfg.Contrast != "")
                        {
                            _displayConfig.displayL_Contrast = String.Format("{0}", minContrast) + "~" + String.Format("{0}", maxContrast);
                            _displayConfig.displayContrast = mappingToDisplayValue(ipcfg.L_Contrast, ipcfg.Contrast, minContrast, maxContrast);
                        }
                        if (ipcfg.L_ColorLevel != "" && ipcfg.ColorLevel != "")
                        {
                            _displayConfig.displayL_ColorLevel = String.Format("{0}", minSaturation) + "~" + String.Format("{0}", maxSaturation);
                            _displayConfig.displayColorLevel = mappingToDisplayValue(ipcfg.L_ColorLevel, ipcfg.ColorLevel, minSaturation, maxSaturation);
                        }
                        if (ipcfg.L_Hue != "" && ipcfg.Hue != "")
                        {
                            _displayConfig.displayL_Hue = String.Format("{0}", minHue) + "~" + String.Format("{0}", maxHue);
                            _displayConfig.displayHue = mappingToDisplayValue(ipcfg.L_Hue, ipcfg.Hue, minHue, maxHue);
                        }
                        // Stored even when every string is empty, so the next visit reads this
                        // entry instead of mapping again.
                        displayDict.Add(tuple, _displayConfig);
                    }
                    else if (DeviceType == CMSSDK.DeviceType.ONVIF)
                    {
                        displayConfig _displayConfig = new displayConfig();
                        _displayConfig.displayBrightness = "";
                        _displayConfig.displayL_Brightness = "";
                        _displayConfig.displayContrast = "";
                        _displayConfig.displayL_Contrast = "";
                        _displayConfig.displaySharpness = "";
                        _displayConfig.displayL_Sharpness = "";
                        _displayConfig.displayColorLevel = "";
                        _displayConfig.displayL_ColorLevel = "";
                        _displayConfig.displayHue = "";
                        _displayConfig.displayL_Hue = "";

                        if (ipcfg.L_Brightness != "" && ipcfg.Brightness != "")
                        {
                            _displayConfig.displayL_Brightness = String.Format("{0}", minBrightness) + "~" + String.Format("{0}", maxBrightness);
                            _displayConfig.displayBrightness = mappingToDisplayValue(ipcfg.L_Brightness, ipcfg.Brightness, minBrightness, maxBrightness);
                        }
                        if (ipcfg.L_Sharpness != "" && ipcfg.Sharpness != "")
                        {
                            _displayConfig.displayL_Sharpness = String.Format("{0}", minSharpness) + "~" + String.Format("{0}", maxSharpness);
                            _displayConfig.displaySharpness = mappingToDisplayValue(ipcfg.L_Sharpness, ipcfg.Sharpness, minSharpness, maxSharpness);
                        }
                        if (ipcfg.L_Contrast != "" && ipcfg.Contrast != "")
                        {
                            _displayConfig.displayL_Contrast = String.Format("{0}", minContrast) + "~" + String.Format("{0}", maxContrast);
                            _displayConfig.displayContrast = mappingToDisplayValue(ipcfg.L_Contrast, ipcfg.Contrast, minContrast, maxContrast);
                        }

                        displayDict.Add(tuple, _displayConfig);
                    }
                }

                // Find if the tuple key is in the displayDict or not.
                if (!displayDict.ContainsKey(tuple))
                    return;

                // ONVIF devices: colour level, hue, the noise-reduction boxes and video type stay
                // disabled, and since ShowCameraConfig cleared them first they also stay empty.
                if (DeviceType == CMSSDK.DeviceType.ONVIF)
                {
                    imageSetup.ColorLevelCBox.IsEnabled = false;
                    imageSetup.HueCBox.IsEnabled = false;
                    imageSetup.NoiseReductionCBox.IsEnabled = false;
                    imageSetup.NoiseReduction3DCBox.IsEnabled = false;
                    imageSetup.NoiseReduction2DCBox.IsEnabled = false;
                    imageSetup.NoiseReductionColorCBox.IsEnabled = false;
                    imageSetup.VedioTypeCBox.IsEnabled = false;
                }
                else
                {
                    // Cached levels come in "min~max" form, so these combo boxes get the labelled
                    // 0–25 list; the other settings pass the camera's own option strings.
                    SetIPconfig_UIElement(imageSetup.ColorLevelCBox, displayDict[tuple].displayL_ColorLevel, displayDict[tuple].displayColorLevel, false);
                    SetIPconfig_UIElement(imageSetup.HueCBox, displayDict[tuple].displayL_Hue, displayDict[tuple].displayHue, false);
                    SetIPconfig_UIElement(imageSetup.NoiseReductionCBox, ipcfg.L_NoiseReduction, ipcfg.NoiseReduction, false);
                    SetIPconfig_UIElement(imageSetup.NoiseReduction3DCBox, ipcfg.L_NoiseReduction3D, ipcfg.NoiseReduction3D, false);
                    SetIPconfig_UIElement(imageSetup.NoiseReduction2DCBox, ipcfg.L_NoiseReduction2D, ipcfg.NoiseReduction2D, false);
                    SetIPconfig_UIElement(imageSetup.NoiseReductionColorCBox, ipcfg.L_NoiseReductionColor, ipcfg.NoiseReductionColor, false);
                    SetIPconfig_UIElement(imageSetup.VedioTypeCBox, ipcfg.L_Video_DetectedType, ipcfg.Video_DetectedType, false);
                }
                // Brightness, sharpness and contrast come from the cache for every device type.
                SetIPconfig_UIElement(imageSetup.BrightnessCBox, displayDict[tuple].displayL_Brightness, displayDict[tuple].displayBrightness, false);
                SetIPconfig_UIElement(imageSetup.SharpnessCBox, displayDict[tuple].displayL_Sharpness, displayDict[tuple].displaySharpness, false);
                SetIPconfig_UIElement(imageSetup.ContrastCBox, displayDict[tuple].displayL_Contrast, displayDict[tuple].displayContrast, false);
                SetIPconfig_UIElement(imageSetup.WDRCBox, ipcfg.L_Wdr, ipcfg.Wdr, false);
                SetIPconfig_UIElement(imageSetup.RGainCBox, ipcfg.L_WhiteBalance_Rgain, ipcfg.WhiteBalance_Rgain, false);
                SetIPconfig_UIElement(imageSetup.BGainCBox, ipcfg.L_WhiteBalance_Bgain, ipcfg.WhiteBalance_Bgain, false);

                // The camera's "fixed_outdoor" and "fixed_indoor" are shown as "outdoor" and
                // "indoor"; SetIPConfig_Property puts the prefix back on Apply.
                if (ipcfg.WhiteBalance == "fixed_outdoor")
                {
                    SetIPconfig_UIElement(imageSetup.WhiteBalanceCBox, ipcfg.L_WhiteBalance, "outdoor", false);
                }
                else if (ipcfg.WhiteBalance == "fixed_indoor")
                {
                    SetIPconfig_UIElement(imageSetup.WhiteBalanceCBox, ipcfg.L_WhiteBalance, "indoor", false);
                }
                else
                {
                    SetIPconfig_UIElement(imageSetup.WhiteBalanceCBox, ipcfg.L_WhiteBalance, ipcfg.WhiteBalance, false);
                }
            }

            if (exp == this.VideoFormatExp) //ForVideoFormat
            {
                VideoFormat videoFormat = VideoFormatPlace;
                videoFormat.VideoFormatApply.IsEnabled = true;

                // DualResolution "disable" means a single stream: the stream mode shows "H264" and
                // the main resolution uses the single-stream option list. Otherwise both streams
                // are shown, and the second list is narrowed to the group keyed by the current
                // main resolution.
                if (ipcfg.DualResolution == "disable")
                {
                    // StreamMode offers "H264" and "H264+H264" and goes through the comma branch
                    // of SetIPconfig_UIElement, which also shows or hides the second-resolution
                    // controls from the stream-mode selection.
                    SetIPconfig_UIElement(videoFormat.StreamModeCBox, StreamMode, "H264", false);
                    SetIPconfig_UIElement(videoFormat.H264_1_ResolutionCBox, ipcfg.L_OnlyMainResolution, ipcfg.MainResolution, isPAL);
                }
                else
                {
                    SetIPconfig_UIElement(videoFormat.StreamModeCBox, StreamMode, "H264+H264", false);
                    SetIPconfig_UIElement(videoFormat.H264_1_ResolutionCBox, ipcfg.L_MainResolution, ipcfg.MainResolution, isPAL);
                    // MainResolution is the additionValue that picks one group out of a
                    // "key,opt,opt;key,opt" option list.
                    SetIPconfig_UIElement(videoFormat.H264_2_ResolutionCBox, ipcfg.L_MainDualResolution, ipcfg.DualResolution, isPAL, ipcfg.MainResolution);
                }

                SetIPconfig_UIElement(videoFormat.H264_1_BitrateTBox, ipcfg.L_H264Bitrate, ipcfg.H264Bitrate, false);
                SetIPconfig_UIElement(videoFormat.H264_2_BitrateTBox, ipcfg.L_H264_2Bitrate, ipcfg.H264_2Bitrate, false);
                SetIPconfig_UIElement(videoFormat.H264_1_FPSTBox, ipcfg.L_H264Framerate, ipcfg.H264Framerate, false);
                SetIPconfig_UIElement(videoFormat.H264_2_FPSTBox, ipcfg.L_H264_2Framerate, ipcfg.H264_2Framerate, false);
                SetIPconfig_UIElement(videoFormat.RotateCBox, ipcfg.L_Rotation, ipcfg.Rotation, false);

                // Profile and mode boxes stay disabled for ONVIF devices.
                if (DeviceType == CMSSDK.DeviceType.ONVIF)
                {
                    videoFormat.H264ProfileCBox.IsEnabled = false;
                    videoFormat.H264_2ProfileCBox.IsEnabled = false;
                    videoFormat.H264_1ModeCBox.IsEnabled = false;
                    videoFormat.H264_2ModeCBox.IsEnabled = false;
                }
                else
                {
                    SetIPconfig_UIElement(videoFormat.H264ProfileCBox, ipcfg.L_H264Profile, ipcfg.H264Profile, false);
                    SetIPconfig_UIElement(videoFormat.H264_2ProfileCBox, ipcfg.L_H264_2Profile, ipcfg.H264_2Profile, false);
                    SetIPconfig_UIElement(videoFormat.H264_1ModeCBox, ipcfg.L_H264Mode, ipcfg.H264Mode, false);
                    SetIPconfig_UIElement(videoFormat.H264_2ModeCBox, ipcfg.L_H264_2Mode, ipcfg.H264_2Mode, false);
                }

            }

            if (exp == this.MotionSetupExp) //ForMotionSetup
            {
                MotionSetup motionSetup = motionSetupPlace;
                motionSetup.MotionSetupApply.IsEnabled = true;

                // Motion limits come from this class, not from the camera, as "min-max" strings
                // such as "1-10" and "0-7200"; in the '-' branch of SetIPconfig_UIElement a text
                // box simply receives the camera's value.
                string SamplingInterval_Range = String.Format("{0}-{1}", Convert.ToInt32(minSamplingInterval), Convert.ToInt32(maxSamplingInterval));
                string DetectionLevel_Range = String.Format("{0}-{1}", Convert.ToInt32(minDetectionLevel), Convert.ToInt32(maxDetectionLevel));
                string Sensitivity_Range = String.Format("{0}-{1}", Convert.ToInt32(minSensitivity), Convert.ToInt32(maxSensitivity));
                string TimeInterval_Range = String.Format("{0}-{1}", Convert.ToInt32(minTimeInterval), Convert.ToInt32(maxTimeInterval));

                SetIPconfig_UIElement(motionSetup.SamplingIntervalTBox, SamplingInterval_Range, ipcfg.SamplingInterval, false);
                SetIPconfig_UIElement(motionSetup.DetectionLevelTBox, DetectionLevel_Range, ipcfg.DetectionLevel, false);
                SetIPconfig_UIElement(motionSetup.SensitivityTBox, Sensitivity_Range, ipcfg.Sensitivity, false);
                SetIPconfig_UIElement(motionSetup.TimeIntervalTBox, TimeInterval_Range, ipcfg.TimeInterval, false);

                // Draws the camera's motion rectangles on the selected display as editable
                // overlays.
                if (ViewConfig.Instance.SelectedCamera != null)
                {
                    SetMotionWindows(ViewConfig.Instance.SelectedCamera.GetDisplayContent(), ipcfg);
                }
            }

            if (exp == this.FisheyeSettingExp) //ForFisheyeSetting
            {
                FisheyeSetting fisheyeSetting = FisheyeSettingPlace;
                // Fisheye controls are filled only for fisheye cameras; for any other camera they
                // are emptied and disabled together with Apply.
                if (bFisheye)
                {
                    fisheyeSetting.FisheyeSettingApply.IsEnabled = true;
                    SetIPconfig_UIElement(fisheyeSetting.FisheyeDewarpingCBox, ipcfg.L_Fisheye_Correction, ipcfg.Fisheye_Correction, false);
                    SetIPconfig_UIElement(fisheyeSetting.FisheyeInstallationCBox, ipcfg.L_Fisheye_Location, ipcfg.Fisheye_Location, false);
                }
                else
                {
                    fisheyeSetting.FisheyeDewarpingCBox.ItemsSource = null;
                    fisheyeSetting.FisheyeDewarpingCBox.IsEnabled = false;
                    fisheyeSetting.FisheyeInstallationCBox.ItemsSource = null;
                    fisheyeSetting.FisheyeInstallationCBox.IsEnabled = false;
                    fisheyeSetting.FisheyeSettingApply.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Get rectangle width and high that set in motion setup window and decide the area motion set.
        /// </summary>
        /// <param name="dc">To decide video rotation.</param>
		/// <param name="config">Get IP Camera rotation form config.</param>
        public void SetMotionWindows(DisplayContent dc, stIPCamconfig config)
        {
            // Builds the motion-window overlays on dc from the camera's rectangles. Nothing is
            // drawn for a null display, or for a dewarped display unless the grid shows a single
            // split in normal view mode.
            if (dc == null)
            {
                return;
            }

            if (dc.IsDewarping || dc.DewarpMode != CMSSDK.DEWARP_MODE.DEWARP_MODE_NONE)
            {
                // Returns when the split is not single, or when it is single and the view mode is
                // not normal; a dewarping display therefore gets overlays only in a single split
                // with normal view.
                if (ViewConfig.Instance.pDisPlayGrid.splitToolbar.CurrentSplit != eSpiltMode.split_1 ||
                    (ViewConfig.Instance.pDisPlayGrid.splitToolbar.CurrentSplit == eSpiltMode.split_1 && dc.ViewMode != CMSSDK.VIEW_MODE.VIEW_MODE_NORMAL))
                {
                    return;
                }
            }

            // Overlays are built only on an empty canvas, so an already drawn set is kept;
            // MotionSetup_Collapsed empties the canvas, which lets the next opening rebuild them.
            if (dc.MotionWindowCanvas.Children.Count == 0)
            {

                dc.MotionWindowCanvas.Children.Clear();
                // The rectangle list is cleared with the canvas, keeping list entry i and canvas
                // child i for the same window, as ApplyClick expects.
                dc.Get_mwGridNumber().Clear();

                // The camera's rotation and a neutral action are handed to the display before any
                // rectangle is added.
                dc.SetVideoRotaitonEnum(config.Rotation);
                dc.SetMotionSetupAction(DisplayContent.MotionAction.Non);

                // One overlay per RectMotion entry, in order, so the overlay order follows
                // RectMotion when ApplyClick writes the rectangles back.
                for (int i = 0; i < config.RectMotion.Length; i++)
                {
                    RectCoordinate Camera_mwGridRectangle = config.RectMotion[i];
                    if (Camera_mwGridRectangle.Left == "" || Camera_mwGridRectangle.Right == "" || Camera_mwGridRectangle.Top == "" ||
                        Camera_mwGridRectangle.Bottom == "" || Camera_mwGridRectangle.Enabled == "")
                    {
                        // An entry with any empty field still gets an overlay, at fixed
                        // coordinates (3, 7, 3, 7) and marked "no", so no RectMotion index is
                        // skipped.
                        dc.AddContentControl(3, 7, 3, 7, "no");
                    }
                    else
                    {
                        // Coordinates are parsed with Convert.ToInt32, so a non-numeric field
                        // throws FormatException.
                        dc.AddContentControl(Convert.ToInt32(Camera_mwGridRectangle.Left), Convert.ToInt32(Camera_mwGridRectangle.Right),
                                         Convert.ToInt32(Camera_mwGridRectangle.Top), Convert.ToInt32(Camera_mwGridRectangle.Bottom),
                                         Camera_mwGridRectangle.Enabled);
                    }
                }

                dc.SetMotionWindowsVisible(dc, true);
            }
        }


        /// <summary>
        /// set UI element from Device config info
        /// </summary>
        /// <param name="uelement">Input UI element to set</param>
        /// <param name="LValue">Device Option of uelement, a setting1,setting2,setting3 or range1-range2</param>
        /// <param name="Value">Device value</param>
        /// <param name="isPAL">Whether the camera video type is PAL</param>
        /// <param name="additionValue">In some case, the additon information is needed</param>
        private void SetIPconfig_UIElement(UIElement uelement, String LValue, String Value, bool isPAL = false, String additionValue = null)
        {
            // Fills one control from an option string LValue and a current value. The format of
            // LValue picks the branch: "a~b" for a labelled display range, ',' with ';' for option
            // groups keyed by additionValue, ',' or '&' for a plain list, "a-b" for a numeric
            // range, and anything else as a single option. An empty option or value leaves the
            // control disabled with its items untouched.
            uelement.IsEnabled = true;
            if (LValue == "" || Value == "")
            {
                uelement.IsEnabled = false;
            }
            else if (LValue.Contains("~"))
            {
                List<string> clist = new List<string>();

                // Display-range branch, used for the cached 0–25 levels. With "0~25" and value
                // "10" the list is "Default", "1" … "25" and index 10 is selected.
                int seperator = LValue.IndexOf("~");
                int camMin = Convert.ToInt32(LValue.Substring(0, seperator));
                int camMax = Convert.ToInt32(LValue.Substring(seperator + 1, LValue.Length - seperator - 1));

                // The item at 0 is labelled "Default" for brightness, contrast, colour level and
                // hue, and the item at 4 for sharpness; ApplyClick converts these labels back to 0
                // and 4.
                for (int i = camMin; i <= camMax; i++)
                {
                    if (uelement as ComboBox == ImageSetupPlace.BrightnessCBox)
                    {
                        if (i == 0)
                            clist.Add("Default");
                        else
                            clist.Add(i.ToString());
                    }
                    else if (uelement as ComboBox == ImageSetupPlace.SharpnessCBox)
                    {
                        if (i == 4)
                            clist.Add("Default");
                        else
                            clist.Add(i.ToString());
                    }
                    else if (uelement as ComboBox == ImageSetupPlace.ContrastCBox)
                    {
                        if (i == 0)
                            clist.Add("Default");
                        else
                            clist.Add(i.ToString());
                    }
                    else if (uelement as ComboBox == ImageSetupPlace.ColorLevelCBox)
                    {
                        if (i == 0)
                            clist.Add("Default");
                        else
                            clist.Add(i.ToString());
                    }
                    else if (uelement as ComboBox == ImageSetupPlace.HueCBox)
                    {
                        if (i == 0)
                            clist.Add("Default");
                        else
                            clist.Add(i.ToString());
                    }
                    else
                        clist.Add(i.ToString());
                }

                if (uelement is ComboBox)
                {
                    ComboBox uElem = uelement as ComboBox;
                    uElem.ItemsSource = clist;
                    // Convert.ToInt32 needs a numeric value here; the values ApplyClick caches
                    // have already had "Default" turned back into numbers.
                    uElem.SelectedIndex = Convert.ToInt32(Value) - camMin;
                }
                // A text box in this branch only receives the value; the built list is used by
                // combo boxes alone.
                if (uelement is TextBox)
                {
                    TextBox uElem = uelement as TextBox;
                    uElem.Text = Value;
                }
            }
            else
            {
                // Grouped-options branch: LValue holds groups separated by ';', each a key
                // followed by options, and the group whose key equals additionValue supplies the
                // items. The only call passing additionValue gives the main resolution, for the
                // second-resolution box.
                bool isNotSetting = true;
                if (LValue.Contains(",") && LValue.Contains(";"))
                {
                    int settingCount = 0, count = 0, index = 0;
                    List<string> SettingList = new List<string>();
                    List<string> DynamicList = new List<string>();
                    char a = ';';
                    char b = ',';

                    foreach (string setting in LValue.Split(a))
                    {
                        if (!(setting == null || setting == ""))
                        {
                            SettingList.Add(setting);
                            settingCount++;
                        }
                    }

                    // Example: LValue "1080p,720p,vga;720p,vga", additionValue "720p", Value
                    // "vga". The first group's key does not match; the second gives the list
                    // ["vga"] with index 0, which then shows as "640x480 (30fps)" for NTSC.
                    for (int j = 0; j < settingCount; j++)
                    {
                        int innerIndex = 0;
                        // Inside a group an empty item ends it, a first item different from
                        // additionValue skips the group, and later items are added while the
                        // position of the one equal to Value is remembered.
                        foreach (string item in SettingList[j].Split(b))
                        {
                            if (item == null || item == "")
                                break;
                            else if (innerIndex == 0 && item != additionValue)
                                break;
                            else if (innerIndex != 0)
                            {
                                DynamicList.Add(item);
                                if (Value == item)
                                {
                                    index = count;
                                    isNotSetting = false;
                                }
                                else
                                    count++;
                            }
                            innerIndex++;
                        }
                        // After the first group whose key matched, the outer loop stops, so later
                        // groups with the same key are ignored.
                        if (innerIndex > 0)
                            break;
                    }
                    // No group matched or the value was absent: "Not Supported" is appended and
                    // selected, and ApplyClick skips a resolution left on that item.
                    if (isNotSetting)
                    {
                        DynamicList.Add("Not Supported");
                        index = DynamicList.Count - 1;
                    }

                    if (uelement is ComboBox)
                    {
                        ComboBox uElem = uelement as ComboBox;
                        // In this branch only the second-resolution box translates raw names to
                        // labels.
                        if (uElem == VideoFormatPlace.H264_2_ResolutionCBox)
                        {
                            for (int i = 0; i < DynamicList.Count; i++)
                            {
                                for (int j = 0; j < realResolution.Count(); j++)
                                {
                                    if (DynamicList[i] == realResolution[j])
                                    {
                                        if (isPAL)
                                        {
                                            DynamicList[i] = displayResolutionPAL[j];
                                            break;
                                        }
                                        else
                                        {
                                            DynamicList[i] = displayResolutionNTSC[j];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        uElem.ItemsSource = DynamicList;
                        uElem.SelectedIndex = index;
                    }
                    if (uelement is TextBox)
                    {
                        TextBox uElem = uelement as TextBox;
                        uElem.Text = Value;
                    }
                }
                else
                {
                    isNotSetting = true;
                    // Plain-list branch. Rotation "0,90,180" with value "270" finds no match, so
                    // "270" is appended and selected; a resolution box would get "Not Supported"
                    // instead.
                    if (LValue.Contains(",") || LValue.Contains("&"))
                    {
                        int count = 0, index = 0;
                        List<string> DynamicList = new List<string>();
                        char SeperateChar;
                        // A list holding both ',' and '&' is split at '&', so entries may
                        // themselves contain commas, as the raw noise-reduction values do.
                        if (LValue.Contains(",") && LValue.Contains("&"))
                            SeperateChar = '&';
                        else
                            SeperateChar = LValue.Contains(",") ? ',' : '&';
                        foreach (string item in LValue.Split(SeperateChar))
                        {
                            if (!(item == null || item == ""))
                            {
                                DynamicList.Add(item);
                                if (Value == item)
                                {
                                    index = count;
                                    isNotSetting = false;
                                }
                                else
                                    count++;
                            }
                        }
                        // The appended item is selected, so the box still shows something for a
                        // value the list lacks.
                        if (isNotSetting)
                        {
                            if (uelement as ComboBox == VideoFormatPlace.H264_1_ResolutionCBox ||
                                uelement as ComboBox == VideoFormatPlace.H264_2_ResolutionCBox)
                                DynamicList.Add("Not Supported");
                            else
                                DynamicList.Add(Value);
                            index = DynamicList.Count - 1;
                        }

                        if (uelement is ComboBox)
                        {
                            ComboBox uElem = uelement as ComboBox;
                            // Whether the second-resolution box and its label are shown follows
                            // the stream-mode box's SelectedItem as it stands when this check
                            // runs: "H264" hides them, "H264+H264" shows them.
                            if (uElem == VideoFormatPlace.StreamModeCBox && uElem.SelectedItem != null)
                            {
                                string modeStr = uElem.SelectedItem.ToString();
                                if (modeStr == "H264")
                                {
                                    VideoFormatPlace.H264_2_ResolutionCBox.Visibility = System.Windows.Visibility.Hidden;
                                    VideoFormatPlace.H264_2_ResolutionText.Visibility = System.Windows.Visibility.Hidden;
                                }
                                else if (modeStr == "H264+H264")
                                {
                                    VideoFormatPlace.H264_2_ResolutionCBox.Visibility = System.Windows.Visibility.Visible;
                                    VideoFormatPlace.H264_2_ResolutionText.Visibility = System.Windows.Visibility.Visible;
                                }
                            }

                            // Raw names become labels in place, after the matching above, so the
                            // computed index still points at the right item.
                            if (uElem == VideoFormatPlace.H264_1_ResolutionCBox ||
                                uElem == VideoFormatPlace.H264_2_ResolutionCBox)
                            {
                                for (int i = 0; i < DynamicList.Count; i++)
                                {
                                    for (int j = 0; j < realResolution.Count(); j++)
                                    {
                                        if (DynamicList[i] == realResolution[j])
                                        {
                                            if (isPAL)
                                            {
                                                DynamicList[i] = displayResolutionPAL[j];
                                                break;
                                            }
                                            else
                                            {
                                                DynamicList[i] = displayResolutionNTSC[j];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (uElem == ImageSetupPlace.NoiseReductionCBox)
                            {
                                for (int i = 0; i < DynamicList.Count; i++)
                                {
                                    for (int j = 0; j < realNoiseReduction.Count(); j++)
                                    {
                                        if (DynamicList[i] == realNoiseReduction[j])
                                        {
                                            DynamicList[i] = displayNoiseReduction[j];
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (uElem == ImageSetupPlace.WDRCBox)
                            {
                                for (int i = 0; i < DynamicList.Count; i++)
                                {
                                    for (int j = 0; j < realWDR.Count(); j++)
                                    {
                                        if (DynamicList[i] == realWDR[j])
                                        {
                                            DynamicList[i] = displayWDR[j];
                                            break;
                                        }
                                    }
                                }
                            }

                            // Items are replaced before the selection is set, so index refers to
                            // the new list.
                            uElem.ItemsSource = DynamicList;
                            uElem.SelectedIndex = index;

                            // Checked after the selection is set: "manual" white balance shows the
                            // red and blue gain controls, anything else hides them.
                            if (uElem == ImageSetupPlace.WhiteBalanceCBox && uElem.SelectedItem != null)
                            {
                                string wbStr = uElem.SelectedItem.ToString();
                                if (wbStr == "manual")
                                {
                                    ImageSetupPlace.RGainCBox.Visibility = System.Windows.Visibility.Visible;
                                    ImageSetupPlace.BGainCBox.Visibility = System.Windows.Visibility.Visible;
                                    ImageSetupPlace.RGainText.Visibility = System.Windows.Visibility.Visible;
                                    ImageSetupPlace.BGainText.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    ImageSetupPlace.RGainCBox.Visibility = System.Windows.Visibility.Hidden;
                                    ImageSetupPlace.BGainCBox.Visibility = System.Windows.Visibility.Hidden;
                                    ImageSetupPlace.RGainText.Visibility = System.Windows.Visibility.Hidden;
                                    ImageSetupPlace.BGainText.Visibility = System.Windows.Visibility.Hidden;
                                }
                            }
                        }

                        if (uelement is TextBox)
                        {
                            TextBox uElem = uelement as TextBox;
                            uElem.Text = Value;
                        }
                    }
                    else
                    {
                        // Numeric-range branch: "1-10" with value "5" lists "1" to "10" and
                        // selects index 4, while a text box just receives the value. The first '-'
                        // is taken as the separator.
                        if (LValue.Contains("-"))
                        {
                            List<string> clist = new List<string>();

                            int seperator = LValue.IndexOf("-");
                            int camMin = Convert.ToInt32(LValue.Substring(0, seperator));
                            int camMax = Convert.ToInt32(LValue.Substring(seperator + 1, LValue.Length - seperator - 1));

                            for (int i = camMin; i <= camMax; i++)
                            {
                                clist.Add(i.ToString());
                            }

                            if (uelement is ComboBox)
                            {
                                ComboBox uElem = uelement as ComboBox;
                                uElem.ItemsSource = clist;
                                uElem.SelectedIndex = Convert.ToInt32(Value) - camMin;
                            }
                            if (uelement is TextBox)
                            {
                                TextBox uElem = uelement as TextBox;
                                uElem.Text = Value;
                            }
                        }
                        else
                        {
                            // Single-option branch: the option is the only item, translated to its
                            // label for resolution, noise-reduction and WDR boxes. This branch
                            // treats the control as a ComboBox.
                            List<string> clist = new List<string>();
                            clist.Add(LValue);
                            if (uelement as ComboBox == VideoFormatPlace.H264_1_ResolutionCBox ||
                                uelement as ComboBox == VideoFormatPlace.H264_2_ResolutionCBox)
                            {
                                for (int i = 0; i < realResolution.Count(); i++)
                                {
                                    if (clist[0] == realResolution[i])
                                    {
                                        if (isPAL)
                                        {
                                            clist[0] = displayResolutionPAL[i];
                                            break;
                                        }
                                        else
                                        {
                                            clist[0] = displayResolutionNTSC[i];
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (uelement as ComboBox == ImageSetupPlace.NoiseReductionCBox)
                            {
                                for (int i = 0; i < realNoiseReduction.Count(); i++)
                                {
                                    if (clist[0] == realNoiseReduction[i])
                                    {
                                        clist[0] = displayNoiseReduction[i];
                                        break;
                                    }
                                }
                            }
                            else if (uelement as ComboBox == ImageSetupPlace.WDRCBox)
                            {
                                for (int i = 0; i < realWDR.Count(); i++)
                                {
                                    if (clist[0] == realWDR[i])
                                    {
                                        clist[0] = displayWDR[i];
                                        break;
                                    }
                                }
                            }

                            (uelement as ComboBox).ItemsSource = clist;
                            // A value equal to the option selects it. Otherwise the
                            // main-resolution box adds and selects "Not Supported" and stays
                            // enabled, while any other box is left without a selection and
                            // disabled.
                            if (Value == LValue)
                            {
                                (uelement as ComboBox).SelectedIndex = 0;
                            }
                            else
                            {
                                if (uelement as ComboBox == this.VideoFormatPlace.H264_1_ResolutionCBox)
                                {
                                    clist.Add("Not Supported");
                                    (uelement as ComboBox).SelectedIndex = 1;
                                    uelement.IsEnabled = true;
                                }
                                else
                                {
                                    (uelement as ComboBox).SelectedIndex = -1;
                                    uelement.IsEnabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert display values back to camera values, set the IP camera configuration
        /// <para>and enable the setting elements again on the UI thread.</para>
        /// </summary>
        /// <param name="UID">
        /// The UID of camera in site.
        /// </param>
        /// <param name="nch">
        /// The channel UID in site.
        /// </param>
        /// <param name="new_ipcfg">
        /// The configure of IP camera.
        /// </param>
        /// <param name="isPAL">
        /// The value to check camera type is NTSC or PAL.
        /// </param>
        public void SetCamConfigThread(int UID, int nch, CMSSDK.stIPCamconfig new_ipcfg, bool isPAL)
        {
            // Runs on the Apply worker thread. It turns any remaining labels back into raw values,
            // writes the configuration through the SDK, requests a reconnect if ApplyClick flagged
            // one, and then re-enables the greyed controls on the UI thread.
            CMSSDK.stIPCamconfig temp_new_ipcfg = new_ipcfg;
            // Resolution labels are looked up in the table for the camera's video standard; a
            // value that is already raw matches no label and passes through unchanged.
            if (isPAL)
            {
                for (int i = 0; i < displayResolutionPAL.Count(); i++)
                {
                    if (temp_new_ipcfg.MainResolution == displayResolutionPAL[i])
                    {
                        temp_new_ipcfg.MainResolution = realResolution[i];
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < displayResolutionNTSC.Count(); i++)
                {
                    if (temp_new_ipcfg.MainResolution == displayResolutionNTSC[i])
                    {
                        temp_new_ipcfg.MainResolution = realResolution[i];
                        break;
                    }
                }
            }

            if (isPAL)
            {
                for (int i = 0; i < displayResolutionPAL.Count(); i++)
                {
                    if (temp_new_ipcfg.DualResolution == displayResolutionPAL[i])
                    {
                        temp_new_ipcfg.DualResolution = realResolution[i];
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < displayResolutionNTSC.Count(); i++)
                {
                    if (temp_new_ipcfg.DualResolution == displayResolutionNTSC[i])
                    {
                        temp_new_ipcfg.DualResolution = realResolution[i];
                        break;
                    }
                }
            }

            // Noise reduction and WDR follow the same rule; their raw and display strings differ
            // in case or wording, so a raw value is never mistaken for a label.
            for (int i = 0; i < displayNoiseReduction.Count(); i++)
            {
                if (temp_new_ipcfg.NoiseReduction == displayNoiseReduction[i])
                {
                    temp_new_ipcfg.NoiseReduction = realNoiseReduction[i];
                    break;
                }
            }

            for (int i = 0; i < displayWDR.Count(); i++)
            {
                if (temp_new_ipcfg.Wdr == displayWDR[i])
                {
                    temp_new_ipcfg.Wdr = realWDR[i];
                    break;
                }
            }

            // SDK exceptions are logged to the console, and the reconnect check and UI re-enabling
            // below still run.
            try
            {
                SetIPCamConfig(UID, nch, ref temp_new_ipcfg);
            }
            catch (Exception e)
            {
                Console.WriteLine("SetIPCamConfig Exception");
            }
            // The indexer requires that ShowCameraConfig seeded this UID; the flag is cleared
            // after the request, so a later Apply does not repeat the reconnect.
            if (dictForceReconnect[UID] == 1)
            {
                SiteInfo Site = SiteManager.GetSitefromUID(UID);
                if (Site != null)
                {
                    Site.setForceReconnect(1);
                }
                dictForceReconnect[UID] = 0;
            }

            // Controls belong to the UI thread, so re-enabling is posted to the dispatcher. Each
            // control ApplyClick may have greyed is enabled and painted black again when its
            // option list is non-empty, or, for the motion and video fields, its value.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (temp_new_ipcfg.L_WhiteBalance != "")
                {
                    ImageSetupPlace.WhiteBalanceCBox.IsEnabled = true;
                    ImageSetupPlace.WhiteBalanceCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.WhiteBalanceText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_Brightness != "")
                {
                    ImageSetupPlace.BrightnessCBox.IsEnabled = true;
                    ImageSetupPlace.BrightnessCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.BrightnessText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_Sharpness != "")
                {
                    ImageSetupPlace.SharpnessCBox.IsEnabled = true;
                    ImageSetupPlace.SharpnessCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.SharpnessText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_Contrast != "")
                {
                    ImageSetupPlace.ContrastCBox.IsEnabled = true;
                    ImageSetupPlace.ContrastCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.ContrastText.Foreground = Brushes.Black;
                }

                if (temp_new_ipcfg.L_ColorLevel != "")
                {
                    ImageSetupPlace.ColorLevelCBox.IsEnabled = true;
                    ImageSetupPlace.ColorLevelCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.ColorLevelText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_Hue != "")
                {
                    ImageSetupPlace.HueCBox.IsEnabled = true;
                    ImageSetupPlace.HueCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.HueText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_Wdr != "")
                {
                    ImageSetupPlace.WDRCBox.IsEnabled = true;
                    ImageSetupPlace.WDRCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.WDRText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_NoiseReduction != "")
                {
                    ImageSetupPlace.NoiseReductionCBox.IsEnabled = true;
                    ImageSetupPlace.NoiseReductionCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.NoiseReductionText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_NoiseReduction3D != "")
                {
                    ImageSetupPlace.NoiseReduction3DCBox.IsEnabled = true;
                    ImageSetupPlace.NoiseReduction3DCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.NoiseReduction3DText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_NoiseReduction2D != "")
                {
                    ImageSetupPlace.NoiseReduction2DCBox.IsEnabled = true;
                    ImageSetupPlace.NoiseReduction2DCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.NoiseReduction2DText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_NoiseReductionColor != "")
                {
                    ImageSetupPlace.NoiseReductionColorCBox.IsEnabled = true;
                    ImageSetupPlace.NoiseReductionColorCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.NoiseReductionColorText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_WhiteBalance_Rgain != "")
                {
                    ImageSetupPlace.RGainCBox.IsEnabled = true;
                    ImageSetupPlace.RGainCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.RGainText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_WhiteBalance_Bgain != "")
                {
                    ImageSetupPlace.BGainCBox.IsEnabled = true;
                    ImageSetupPlace.BGainCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.BGainText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.L_Video_DetectedType != "")
                {
                    ImageSetupPlace.VedioTypeCBox.IsEnabled = true;
                    ImageSetupPlace.VedioTypeCBox.Foreground = Brushes.Black;
                    ImageSetupPlace.VedioTypeText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.SamplingInterval != "")
                {
                    motionSetupPlace.SamplingIntervalTBox.IsEnabled = true;
                    motionSetupPlace.SamplingIntervalTBox.Foreground = Brushes.Black;
                    motionSetupPlace.SamplingIntervalText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.DetectionLevel != "")
                {
                    motionSetupPlace.DetectionLevelTBox.IsEnabled = true;
                    motionSetupPlace.DetectionLevelTBox.Foreground = Brushes.Black;
                    motionSetupPlace.DetectionLevelText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.Sensitivity != "")
                {
                    motionSetupPlace.SensitivityTBox.IsEnabled = true;
                    motionSetupPlace.SensitivityTBox.Foreground = Brushes.Black;
                    motionSetupPlace.SensitivityText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.TimeInterval != "")
                {
                    motionSetupPlace.TimeIntervalTBox.IsEnabled = true;
                    motionSetupPlace.TimeIntervalTBox.Foreground = Brushes.Black;
                    motionSetupPlace.TimeIntervalText.Foreground = Brushes.Black;
                }
                // Both resolution boxes depend on the dual-resolution option list.
                if (temp_new_ipcfg.L_MainDualResolution != "")
                {
                    VideoFormatPlace.H264_1_ResolutionCBox.IsEnabled = true;
                    VideoFormatPlace.H264_1_ResolutionCBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_1_ResolutionText.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_2_ResolutionCBox.IsEnabled = true;
                    VideoFormatPlace.H264_2_ResolutionCBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_2_ResolutionText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.H264Profile != "")
                {
                    VideoFormatPlace.H264ProfileCBox.IsEnabled = true;
                    VideoFormatPlace.H264ProfileCBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264ProfileText.Foreground = Brushes.Black;
                }
                if(temp_new_ipcfg.H264_2Profile != "")
                {
                    VideoFormatPlace.H264_2ProfileCBox.IsEnabled = true;
                    VideoFormatPlace.H264_2ProfileCBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_2ProfileText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.H264Bitrate != "")
                {
                    VideoFormatPlace.H264_1_BitrateTBox.IsEnabled = true;
                    VideoFormatPlace.H264_1_BitrateTBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_1_BitrateText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.H264_2Bitrate != "")
                {
                    VideoFormatPlace.H264_2_BitrateTBox.IsEnabled = true;
                    VideoFormatPlace.H264_2_BitrateTBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_2_BitrateText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.H264Framerate != "")
                {
                    VideoFormatPlace.H264_1_FPSTBox.IsEnabled = true;
                    VideoFormatPlace.H264_1_FPSTBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_1_FPSText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.H264_2Framerate != "")
                {
                    VideoFormatPlace.H264_2_FPSTBox.IsEnabled = true;
                    VideoFormatPlace.H264_2_FPSTBox.Foreground = Brushes.Black;
                    VideoFormatPlace.H264_2_FPSText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.Rotation != "")
                {
                    VideoFormatPlace.RotateCBox.IsEnabled = true;
                    VideoFormatPlace.RotateCBox.Foreground = Brushes.Black;
                    VideoFormatPlace.RotateText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.H264Mode != "")
                {
                    this.VideoFormatPlace.H264_1ModeCBox.IsEnabled = true;
                    this.VideoFormatPlace.H264_1ModeCBox.Foreground = Brushes.Black;
                    this.VideoFormatPlace.H264_1ModeText.Foreground = Brushes.Black;
                }
                if (temp_new_ipcfg.H264_2Mode != "")
                {
                    this.VideoFormatPlace.H264_2ModeCBox.IsEnabled = true;
                    this.VideoFormatPlace.H264_2ModeCBox.Foreground = Brushes.Black;
                    this.VideoFormatPlace.H264_2ModeText.Foreground = Brushes.Black;
                }
            }));
        }



        /// <summary>
        /// Apply dynamic settings as a raw datatype of null value to addition Thread.
        /// </summary>
        /// <param name="sender">
        /// The sender of a video format.
        /// </param>
        /// <param name="e">
        /// The e of a video format.
        /// </param>
        public void ApplyClick(object sender, RoutedEventArgs e)
        {
            // Entry point for every Apply button. It reads a fresh configuration, copies it,
            // overwrites the copy with the opened section's controls, greys the changed controls
            // and starts the worker thread; while a previous worker is still running the click is
            // ignored.
            if (applyClickThread != null)
            {
                if (applyClickThread.IsAlive)
                {
                    return;
                }
            }
            List<string> siteNameList = new List<string>();

            SiteInfo pSite;
            int channelIdx = -1;
            // The target is the selected camera, not necessarily the one the section was filled
            // for.
            if (ViewConfig.Instance.SelectedCamera != null)
            {
                pSite = SiteManager.GetSitefromUID(ViewConfig.Instance.SelectedCamera.nSiteUID);
                channelIdx = ViewConfig.Instance.SelectedCamera.nChannelIdxInSite;
                if (pSite == null) { return; }
            }
            else
                return;

            CMSSDK.stIPCamconfig temp_ipcfg;
            // A fresh read from the SDK; temp_ipcfg keeps the camera's values for comparison and
            // new_ipcfg receives the user's choices.
            IntPtr ptr = GetIPCamConfig(pSite.UID, channelIdx);

            if (ptr == IntPtr.Zero) { return; }

            temp_ipcfg = new CMSSDK.stIPCamconfig();
            // get the IPCamconfig
            temp_ipcfg = (stIPCamconfig)Marshal.PtrToStructure(ptr, typeof(stIPCamconfig));
            CMSSDK.stIPCamconfig new_ipcfg = temp_ipcfg;

            bool isPAL = false;
            // The same lowercase "pal" test as EnableIPcamConfigInfo, so labels are translated
            // back with the table they were shown from.
            if (temp_ipcfg.Video_DetectedType.Contains("pal"))
                isPAL = true;

            // Walks up the visual tree from the button to the first Grid, whose identity tells
            // which section was applied. The button must sit inside its section's grid with no
            // other Grid between them; without any Grid above it, GetParent eventually receives
            // null and throws.
            DependencyObject d = sender as Button;
            while (true)
            {
                d = VisualTreeHelper.GetParent(d);
                if (d is Grid) { break; }
            }

            Tuple<int, int> tuple = new Tuple<int, int>(pSite.UID, channelIdx);

            if (d as Grid == this.ImageSetupPlace.ImageSetupGrid) //ForImageSetup
            {
                #region GetUIinfo
                // Disabled or empty combo boxes leave their field untouched, so a control still
                // greyed from an earlier Apply keeps the camera's value.
                SetIPConfig_Property(ImageSetupPlace.VedioTypeCBox, ref new_ipcfg.Video_DetectedType);
                SetIPConfig_Property(ImageSetupPlace.WhiteBalanceCBox, ref new_ipcfg.WhiteBalance);
                SetIPConfig_Property(ImageSetupPlace.BrightnessCBox, ref new_ipcfg.Brightness);
                SetIPConfig_Property(ImageSetupPlace.SharpnessCBox, ref new_ipcfg.Sharpness);
                SetIPConfig_Property(ImageSetupPlace.ContrastCBox, ref new_ipcfg.Contrast);
                SetIPConfig_Property(ImageSetupPlace.ColorLevelCBox, ref new_ipcfg.ColorLevel);
                SetIPConfig_Property(ImageSetupPlace.HueCBox, ref new_ipcfg.Hue);
                SetIPConfig_Property(ImageSetupPlace.WDRCBox, ref new_ipcfg.Wdr);
                SetIPConfig_Property(ImageSetupPlace.NoiseReductionCBox, ref new_ipcfg.NoiseReduction);
                SetIPConfig_Property(ImageSetupPlace.NoiseReduction3DCBox, ref new_ipcfg.NoiseReduction3D);
                SetIPConfig_Property(ImageSetupPlace.NoiseReduction2DCBox, ref new_ipcfg.NoiseReduction2D);
                SetIPConfig_Property(ImageSetupPlace.NoiseReductionColorCBox, ref new_ipcfg.NoiseReductionColor);
                SetIPConfig_Property(ImageSetupPlace.RGainCBox, ref new_ipcfg.WhiteBalance_Rgain);
                SetIPConfig_Property(ImageSetupPlace.BGainCBox, ref new_ipcfg.WhiteBalance_Bgain);

                // Get display value of config.
                temp_ipcfg.Brightness = mappingToDisplayValue(temp_ipcfg.L_Brightness, temp_ipcfg.Brightness, minBrightness, maxBrightness);
                // The camera's levels are mapped onto the 0–25 scale with the "Default" labels
                // applied, so they compare like for like with the combo selections. Colour level
                // and hue are left raw on ONVIF devices, where their boxes stay disabled.
                temp_ipcfg.Sharpness = mappingToDisplayValue(temp_ipcfg.L_Sharpness, temp_ipcfg.Sharpness, minSharpness, maxSharpness);
                temp_ipcfg.Contrast = mappingToDisplayValue(temp_ipcfg.L_Contrast, temp_ipcfg.Contrast, minContrast, maxContrast);
                if (pSite.eType != CMSSDK.DeviceType.ONVIF)
                {
                    temp_ipcfg.ColorLevel = mappingToDisplayValue(temp_ipcfg.L_ColorLevel, temp_ipcfg.ColorLevel, minSaturation, maxSaturation);
                    temp_ipcfg.Hue = mappingToDisplayValue(temp_ipcfg.L_Hue, temp_ipcfg.Hue, minHue, maxHue);
                }

                if (temp_ipcfg.Brightness == "0")
                {
                    temp_ipcfg.Brightness = "Default";
                }
                if (temp_ipcfg.Sharpness == "4")
                {
                    temp_ipcfg.Sharpness = "Default";
                }
                if (temp_ipcfg.Contrast == "0")
                {
                    temp_ipcfg.Contrast = "Default";
                }
                if (temp_ipcfg.ColorLevel == "0")
                {
                    temp_ipcfg.ColorLevel = "Default";
                }
                if (temp_ipcfg.Hue == "0")
                {
                    temp_ipcfg.Hue = "Default";
                }

                // Each changed field with a known old value is greyed and disabled until the
                // worker's dispatcher callback enables it again, which also blocks edits while the
                // write is in progress.
                if (temp_ipcfg.WhiteBalance != new_ipcfg.WhiteBalance && temp_ipcfg.WhiteBalance != "")
                {
                    ImageSetupPlace.WhiteBalanceCBox.IsEnabled = false;
                    ImageSetupPlace.WhiteBalanceCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.WhiteBalanceText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.Brightness != new_ipcfg.Brightness && temp_ipcfg.Brightness != "")
                {
                    ImageSetupPlace.BrightnessCBox.IsEnabled = false;
                    ImageSetupPlace.BrightnessCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.BrightnessText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.Sharpness != new_ipcfg.Sharpness && temp_ipcfg.Sharpness != "")
                {
                    ImageSetupPlace.SharpnessCBox.IsEnabled = false;
                    ImageSetupPlace.SharpnessCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.SharpnessText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.Contrast != new_ipcfg.Contrast && temp_ipcfg.Contrast != "")
                {
                    ImageSetupPlace.ContrastCBox.IsEnabled = false;
                    ImageSetupPlace.ContrastCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.ContrastText.Foreground = Brushes.Gray;
                }

                if (temp_ipcfg.ColorLevel != new_ipcfg.ColorLevel && temp_ipcfg.ColorLevel != "")
                {
                    ImageSetupPlace.ColorLevelCBox.IsEnabled = false;
                    ImageSetupPlace.ColorLevelCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.ColorLevelText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.Hue != new_ipcfg.Hue && temp_ipcfg.Hue != "")
                {
                    ImageSetupPlace.HueCBox.IsEnabled = false;
                    ImageSetupPlace.HueCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.HueText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.Wdr != new_ipcfg.Wdr && temp_ipcfg.Wdr != "")
                {
                    ImageSetupPlace.WDRCBox.IsEnabled = false;
                    ImageSetupPlace.WDRCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.WDRText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.NoiseReduction != new_ipcfg.NoiseReduction && temp_ipcfg.NoiseReduction != "")
                {
                    ImageSetupPlace.NoiseReductionCBox.IsEnabled = false;
                    ImageSetupPlace.NoiseReductionCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.NoiseReductionText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.NoiseReduction3D != new_ipcfg.NoiseReduction3D && temp_ipcfg.NoiseReduction3D != "")
                {
                    ImageSetupPlace.NoiseReduction3DCBox.IsEnabled = false;
                    ImageSetupPlace.NoiseReduction3DCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.NoiseReduction3DText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.NoiseReduction2D != new_ipcfg.NoiseReduction2D && temp_ipcfg.NoiseReduction2D != "")
                {
                    ImageSetupPlace.NoiseReduction2DCBox.IsEnabled = false;
                    ImageSetupPlace.NoiseReduction2DCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.NoiseReduction2DText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.NoiseReductionColor != new_ipcfg.NoiseReductionColor && temp_ipcfg.NoiseReductionColor != "")
                {
                    ImageSetupPlace.NoiseReductionColorCBox.IsEnabled = false;
                    ImageSetupPlace.NoiseReductionColorCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.NoiseReductionColorText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.WhiteBalance_Rgain != new_ipcfg.WhiteBalance_Rgain && temp_ipcfg.WhiteBalance_Rgain != "")
                {
                    ImageSetupPlace.RGainCBox.IsEnabled = false;
                    ImageSetupPlace.RGainCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.RGainText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.WhiteBalance_Bgain != new_ipcfg.WhiteBalance_Bgain && temp_ipcfg.WhiteBalance_Bgain != "")
                {
                    ImageSetupPlace.BGainCBox.IsEnabled = false;
                    ImageSetupPlace.BGainCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.BGainText.Foreground = Brushes.Gray;
                }

                if (temp_ipcfg.Video_DetectedType != new_ipcfg.Video_DetectedType && temp_ipcfg.Video_DetectedType != "")
                {
                    ImageSetupPlace.VedioTypeCBox.IsEnabled = false;
                    ImageSetupPlace.VedioTypeCBox.Foreground = Brushes.Gray;
                    ImageSetupPlace.VedioTypeText.Foreground = Brushes.Gray;
                }

                // The "Default" labels turn back into the numbers they stand for on the display
                // scale: 0, or 4 for sharpness.
                if (new_ipcfg.Brightness == "Default")
                {
                    new_ipcfg.Brightness = "0";
                }
                if (new_ipcfg.Sharpness == "Default")
                {
                    new_ipcfg.Sharpness = "4";
                }
                if (new_ipcfg.Contrast == "Default")
                {
                    new_ipcfg.Contrast = "0";
                }
                if (new_ipcfg.ColorLevel == "Default")
                {
                    new_ipcfg.ColorLevel = "0";
                }
                if (new_ipcfg.Hue == "Default")
                {
                    new_ipcfg.Hue = "0";
                }

                // The cache entry is rebuilt from the applied display values while keeping its
                // range strings; the indexer requires the entry that EnableIPcamConfigInfo
                // created.
                displayConfig _displayConfig = new displayConfig();
                _displayConfig.displayBrightness = new_ipcfg.Brightness;
                _displayConfig.displaySharpness = new_ipcfg.Sharpness;
                _displayConfig.displayContrast = new_ipcfg.Contrast;
                _displayConfig.displayColorLevel = new_ipcfg.ColorLevel;
                _displayConfig.displayHue = new_ipcfg.Hue;

                _displayConfig.displayL_Brightness = displayDict[tuple].displayL_Brightness;
                _displayConfig.displayL_Sharpness = displayDict[tuple].displayL_Sharpness;
                _displayConfig.displayL_Contrast = displayDict[tuple].displayL_Contrast;
                _displayConfig.displayL_ColorLevel = displayDict[tuple].displayL_ColorLevel;
                _displayConfig.displayL_Hue = displayDict[tuple].displayL_Hue;

                // Remove then Add replaces the entry under the same key.
                displayDict.Remove(tuple);
                displayDict.Add(tuple, _displayConfig);

                // All five values are converted back to camera scale when every field and its
                // option list are present; otherwise brightness, sharpness and contrast are
                // converted when theirs are present.
                if (new_ipcfg.L_Brightness != "" && new_ipcfg.Brightness != "" && new_ipcfg.L_Sharpness != "" && new_ipcfg.Sharpness != "" && new_ipcfg.L_Contrast != "" && new_ipcfg.Contrast != "" && new_ipcfg.L_ColorLevel != "" && new_ipcfg.ColorLevel != "" && new_ipcfg.L_Hue != "" && new_ipcfg.Hue != "")
                {
                    // Get real value of config.
                    new_ipcfg.Brightness = mappingToRealValue(new_ipcfg.L_Brightness, new_ipcfg.Brightness, minBrightness, maxBrightness);
                    // Example: option "0-100" with selection 12 sends 48 to the camera; a
                    // "Default" selection, already turned into 0, sends 0.
                    new_ipcfg.Sharpness = mappingToRealValue(new_ipcfg.L_Sharpness, new_ipcfg.Sharpness, minSharpness, maxSharpness);
                    new_ipcfg.Contrast = mappingToRealValue(new_ipcfg.L_Contrast, new_ipcfg.Contrast, minContrast, maxContrast);
                    new_ipcfg.ColorLevel = mappingToRealValue(new_ipcfg.L_ColorLevel, new_ipcfg.ColorLevel, minSaturation, maxSaturation);
                    new_ipcfg.Hue = mappingToRealValue(new_ipcfg.L_Hue, new_ipcfg.Hue, minHue, maxHue);
                }
                else if (new_ipcfg.L_Brightness != "" && new_ipcfg.Brightness != "" && new_ipcfg.L_Sharpness != "" && new_ipcfg.Sharpness != "" && new_ipcfg.L_Contrast != "" && new_ipcfg.Contrast != "")
                {
                    // Get real value of config.
                    new_ipcfg.Brightness = mappingToRealValue(new_ipcfg.L_Brightness, new_ipcfg.Brightness, minBrightness, maxBrightness);
                    new_ipcfg.Sharpness = mappingToRealValue(new_ipcfg.L_Sharpness, new_ipcfg.Sharpness, minSharpness, maxSharpness);
                    new_ipcfg.Contrast = mappingToRealValue(new_ipcfg.L_Contrast, new_ipcfg.Contrast, minContrast, maxContrast);

                }
                #endregion
            }

            if (d as Grid == this.VideoFormatPlace.VideoFormatGrid) //ForVideoFormat
            {
                #region GetUIinfo
                // A resolution left on "Not Supported" is not read back, so the camera's current
                // value is kept.
                if (VideoFormatPlace.H264_1_ResolutionCBox.SelectedItem != null &&
                    VideoFormatPlace.H264_1_ResolutionCBox.SelectedItem.ToString() !=
                    "Not Supported")
                {
                    SetIPConfig_Property(VideoFormatPlace.H264_1_ResolutionCBox, ref new_ipcfg.MainResolution, isPAL);
                }
                // With stream mode "H264" the second resolution becomes "disable", which turns
                // dual streaming off.
                if (VideoFormatPlace.H264_2_ResolutionCBox.SelectedItem != null &&
                    VideoFormatPlace.H264_2_ResolutionCBox.SelectedItem.ToString() !=
                    "Not Supported")
                {
                    SetIPConfig_Property(VideoFormatPlace.H264_2_ResolutionCBox, ref new_ipcfg.DualResolution, isPAL);
                    if (VideoFormatPlace.StreamModeCBox.SelectedItem.ToString() == "H264")
                        new_ipcfg.DualResolution = "disable";
                }
                SetIPConfig_Property(VideoFormatPlace.H264_1_BitrateTBox, ref new_ipcfg.H264Bitrate);
                SetIPConfig_Property(VideoFormatPlace.H264_2_BitrateTBox, ref new_ipcfg.H264_2Bitrate);
                SetIPConfig_Property(VideoFormatPlace.RotateCBox, ref new_ipcfg.Rotation);
                SetIPConfig_Property(VideoFormatPlace.H264ProfileCBox, ref new_ipcfg.H264Profile);
                SetIPConfig_Property(VideoFormatPlace.H264_2ProfileCBox, ref new_ipcfg.H264_2Profile);
                SetIPConfig_Property(VideoFormatPlace.H264_1ModeCBox, ref new_ipcfg.H264Mode);
                SetIPConfig_Property(VideoFormatPlace.H264_2ModeCBox, ref new_ipcfg.H264_2Mode);
                SetIPConfig_Property(VideoFormatPlace.H264_1_FPSTBox, ref new_ipcfg.H264Framerate);
                SetIPConfig_Property(VideoFormatPlace.H264_2_FPSTBox, ref new_ipcfg.H264_2Framerate);

                if (temp_ipcfg.MainResolution != "")
                {
                    // The main resolution is greyed when it changed, or when dual streaming is
                    // being turned off.
                    if (temp_ipcfg.MainResolution != new_ipcfg.MainResolution || (temp_ipcfg.DualResolution != new_ipcfg.DualResolution && new_ipcfg.DualResolution == "disable"))
                    {
                        VideoFormatPlace.H264_1_ResolutionCBox.IsEnabled = false;
                        VideoFormatPlace.H264_1_ResolutionCBox.Foreground = Brushes.Gray;
                        VideoFormatPlace.H264_1_ResolutionText.Foreground = Brushes.Gray;
                    }
                }
                if (temp_ipcfg.DualResolution != new_ipcfg.DualResolution && temp_ipcfg.DualResolution != "")
                {
                    VideoFormatPlace.H264_2_ResolutionCBox.IsEnabled = false;
                    VideoFormatPlace.H264_2_ResolutionCBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_2_ResolutionText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264Profile != new_ipcfg.H264Profile && temp_ipcfg.H264Profile != "")
                {
                    VideoFormatPlace.H264ProfileCBox.IsEnabled = false;
                    VideoFormatPlace.H264ProfileCBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264ProfileText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264_2Profile != new_ipcfg.H264_2Profile && temp_ipcfg.H264_2Profile != "")
                {
                    VideoFormatPlace.H264_2ProfileCBox.IsEnabled = false;
                    VideoFormatPlace.H264_2ProfileCBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_2ProfileText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264Bitrate != new_ipcfg.H264Bitrate && temp_ipcfg.H264Bitrate != "")
                {
                    VideoFormatPlace.H264_1_BitrateTBox.IsEnabled = false;
                    VideoFormatPlace.H264_1_BitrateTBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_1_BitrateText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264_2Bitrate != new_ipcfg.H264_2Bitrate && temp_ipcfg.H264_2Bitrate != "")
                {
                    VideoFormatPlace.H264_2_BitrateTBox.IsEnabled = false;
                    VideoFormatPlace.H264_2_BitrateTBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_2_BitrateText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264Framerate != new_ipcfg.H264Framerate && temp_ipcfg.H264Framerate != "")
                {
                    VideoFormatPlace.H264_1_FPSTBox.IsEnabled = false;
                    VideoFormatPlace.H264_1_FPSTBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_1_FPSText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264_2Framerate != new_ipcfg.H264_2Framerate && temp_ipcfg.H264_2Framerate != "")
                {
                    VideoFormatPlace.H264_2_FPSTBox.IsEnabled = false;
                    VideoFormatPlace.H264_2_FPSTBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_2_FPSText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.Rotation != new_ipcfg.Rotation && temp_ipcfg.Rotation != "")
                {
                    VideoFormatPlace.RotateCBox.IsEnabled = false;
                    VideoFormatPlace.RotateCBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.RotateText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264Mode != new_ipcfg.H264Mode && temp_ipcfg.H264Mode != "")
                {
                    VideoFormatPlace.H264_1ModeCBox.IsEnabled = false;
                    VideoFormatPlace.H264_1ModeCBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_1ModeText.Foreground = Brushes.Gray;
                }
                if (temp_ipcfg.H264_2Mode != new_ipcfg.H264_2Mode && temp_ipcfg.H264_2Mode != "")
                {
                    VideoFormatPlace.H264_2ModeCBox.IsEnabled = false;
                    VideoFormatPlace.H264_2ModeCBox.Foreground = Brushes.Gray;
                    VideoFormatPlace.H264_2ModeText.Foreground = Brushes.Gray;
                }

                // Turning dual streaming on, that is moving the second resolution away from
                // "disable", flags the site for a reconnect after the write unless it is an NVR,
                // DVR or VSS site.
                if (temp_ipcfg.DualResolution != new_ipcfg.DualResolution && temp_ipcfg.DualResolution == "disable" && pSite.eType != DeviceType.NVR && pSite.eType != DeviceType.DVR && pSite.eType != DeviceType.VSS)
                {
                    dictForceReconnect[pSite.UID] = 1;
                }
                #endregion
            }

            if (d as Grid == this.motionSetupPlace.MotionSetupGrid) //ForMotionSetup
            {
                #region GetUIinfo
                SetIPConfig_Property(this.motionSetupPlace.SamplingIntervalTBox, ref new_ipcfg.SamplingInterval);
                SetIPConfig_Property(this.motionSetupPlace.DetectionLevelTBox, ref new_ipcfg.DetectionLevel);
                SetIPConfig_Property(this.motionSetupPlace.SensitivityTBox, ref new_ipcfg.Sensitivity);
                SetIPConfig_Property(this.motionSetupPlace.TimeIntervalTBox, ref new_ipcfg.TimeInterval);

                // A motion value is accepted only if it changed and lies within its range.
                // Otherwise the old value is restored in both the config and the text box.
                // Non-numeric text counts as out of range.
                if (temp_ipcfg.SamplingInterval != new_ipcfg.SamplingInterval && IsInRange(new_ipcfg.SamplingInterval, minSamplingInterval, maxSamplingInterval))
                {
                    this.motionSetupPlace.SamplingIntervalTBox.IsEnabled = false;
                    this.motionSetupPlace.SamplingIntervalTBox.Foreground = Brushes.Gray;
                    this.motionSetupPlace.SamplingIntervalText.Foreground = Brushes.Gray;
                }
                else
                {
                    new_ipcfg.SamplingInterval = temp_ipcfg.SamplingInterval;
                    this.motionSetupPlace.SamplingIntervalTBox.Text = new_ipcfg.SamplingInterval;
                }

                if (temp_ipcfg.DetectionLevel != new_ipcfg.DetectionLevel && IsInRange(new_ipcfg.DetectionLevel, minDetectionLevel, maxDetectionLevel))
                {
                    this.motionSetupPlace.DetectionLevelTBox.IsEnabled = false;
                    this.motionSetupPlace.DetectionLevelTBox.Foreground = Brushes.Gray;
                    this.motionSetupPlace.DetectionLevelText.Foreground = Brushes.Gray;
                }
                else
                {
                    new_ipcfg.DetectionLevel = temp_ipcfg.DetectionLevel;
                    this.motionSetupPlace.DetectionLevelTBox.Text = new_ipcfg.DetectionLevel;
                }

                if (temp_ipcfg.Sensitivity != new_ipcfg.Sensitivity && IsInRange(new_ipcfg.Sensitivity, minSensitivity, maxSensitivity))
                {
                    this.motionSetupPlace.SensitivityTBox.IsEnabled = false;
                    this.motionSetupPlace.SensitivityTBox.Foreground = Brushes.Gray;
                    this.motionSetupPlace.SensitivityText.Foreground = Brushes.Gray;
                }
                else
                {
                    new_ipcfg.Sensitivity = temp_ipcfg.Sensitivity;
                    this.motionSetupPlace.SensitivityTBox.Text = new_ipcfg.Sensitivity;
                }

                if (temp_ipcfg.TimeInterval != new_ipcfg.TimeInterval && IsInRange(new_ipcfg.TimeInterval, minTimeInterval, maxTimeInterval))
                {
                    this.motionSetupPlace.TimeIntervalTBox.IsEnabled = false;
                    this.motionSetupPlace.TimeIntervalTBox.Foreground = Brushes.Gray;
                    this.motionSetupPlace.TimeIntervalText.Foreground = Brushes.Gray;
                }
                else
                {
                    new_ipcfg.TimeInterval = temp_ipcfg.TimeInterval;
                    this.motionSetupPlace.TimeIntervalTBox.Text = new_ipcfg.TimeInterval;
                }

                // Rectangles are written back only when the selected camera has a display.
                if (ViewConfig.Instance.SelectedCamera != null)
                {
                    DisplayContent dc = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
                    if (dc != null)
                    {
                        // Rectangles come from the display in its on-screen orientation; each is
                        // turned back into camera coordinates in two steps, first undoing the
                        // overlay's rotate transform and then the camera's own rotation or mirror.
                        List<Rectangle> mwRecList = dc.Get_mwGridNumber();
                        // The display is told Apply was clicked before its rectangles are
                        // converted.
                        dc.SetMotionSetupAction(DisplayContent.MotionAction.ApplyClicked);

                        // To cover the rectangle offset when using rotate transform(rotate clockwise axis form oriGinal point(0,0))
                        for (int mwRecIdx = 0; mwRecIdx < mwRecList.Count; mwRecIdx++)
                        {
                            // The angle is read as an integer; only 90, 180 and 270 change the
                            // rectangle here.
                            int rotateDegree = (int)dc.GetThisRotateTransform().Angle;
                            switch (rotateDegree)
                            {
                                // Example with MotionH 120: X 10, Y 20, width 30, height 40
                                // becomes X 20, Y 120 − 10 − 30 = 80, width 40, height 30.
                                case 90:
                                    Rectangle mwRec90 = new Rectangle();
                                    mwRec90.X = mwRecList[mwRecIdx].Y;
                                    mwRec90.Y = dc.MotionH - mwRecList[mwRecIdx].X - mwRecList[mwRecIdx].Width;
                                    mwRec90.Width = mwRecList[mwRecIdx].Height;
                                    mwRec90.Height = mwRecList[mwRecIdx].Width;
                                    mwRecList[mwRecIdx] = mwRec90;
                                    break;

                                // A half turn reflects both axes: with MotionW 160 and MotionH
                                // 120, X 10 and width 30 give X 120, and Y 20 and height 40 give Y
                                // 60.
                                case 180:
                                    Rectangle mwRec180 = new Rectangle();
                                    mwRec180.X = dc.MotionW - mwRecList[mwRecIdx].X - mwRecList[mwRecIdx].Width;
                                    mwRec180.Y = dc.MotionH - mwRecList[mwRecIdx].Height - mwRecList[mwRecIdx].Y;
                                    mwRec180.Width = mwRecList[mwRecIdx].Width;
                                    mwRec180.Height = mwRecList[mwRecIdx].Height;
                                    mwRecList[mwRecIdx] = mwRec180;
                                    break;

                                // A quarter turn the other way: X = MotionW − Y − height and Y =
                                // X, with width and height swapped.
                                case 270:
                                    Rectangle mwRec270 = new Rectangle();
                                    mwRec270.X = dc.MotionW - mwRecList[mwRecIdx].Y - mwRecList[mwRecIdx].Height;
                                    mwRec270.Y = mwRecList[mwRecIdx].X;
                                    mwRec270.Width = mwRecList[mwRecIdx].Height;
                                    mwRec270.Height = mwRecList[mwRecIdx].Width;
                                    mwRecList[mwRecIdx] = mwRec270;
                                    break;
                            }

                            // The camera's own rotation is undone after the overlay transform, on
                            // the already adjusted rectangle.
                            switch (dc.GetThisVideoRotation())
                            {
                                // Mirror flips only horizontally: X = MotionW − X − width.
                                case DisplayContent.ImageRotation.mirror:

                                    Rectangle tempRec = mwRecList[mwRecIdx];
                                    Rectangle rec = new Rectangle();
                                    rec.X = dc.MotionW - tempRec.X - tempRec.Width;
                                    rec.Y = tempRec.Y;
                                    rec.Width = tempRec.Width;
                                    rec.Height = tempRec.Height;
                                    mwRecList[mwRecIdx] = rec;
                                    break;

                                // Rotation plus rescaling between the width and height axes,
                                // halves rounded away from zero. With MotionW 160 and MotionH 120,
                                // X 10, Y 30, width 40, height 60 becomes X 40, Y 120 − 37.5 =
                                // 82.5 → 83, width 80, height 30.
                                case DisplayContent.ImageRotation.degrees_90:

                                    Rectangle tempRec90 = mwRecList[mwRecIdx];
                                    Rectangle rec90 = new Rectangle();
                                    rec90.X = (int)Math.Round(tempRec90.Y * dc.MotionW / (double)dc.MotionH, 0, MidpointRounding.AwayFromZero);
                                    rec90.Y = (int)Math.Round(dc.MotionH - ((tempRec90.X + tempRec90.Width) * dc.MotionH / (double)dc.MotionW), 0, MidpointRounding.AwayFromZero);
                                    rec90.Width = (int)Math.Round(tempRec90.Height * dc.MotionW / (double)dc.MotionH, 0, MidpointRounding.AwayFromZero);
                                    rec90.Height = (int)Math.Round(tempRec90.Width * dc.MotionH / (double)dc.MotionW, 0, MidpointRounding.AwayFromZero);
                                    mwRecList[mwRecIdx] = rec90;

                                    break;
                                // Same reflection as the 180-degree overlay case above.
                                case DisplayContent.ImageRotation.degrees_180:

                                    Rectangle tempRec180 = mwRecList[mwRecIdx];
                                    Rectangle rec180 = new Rectangle();
                                    rec180.X = dc.MotionW - tempRec180.X - tempRec180.Width;
                                    rec180.Y = dc.MotionH - tempRec180.Y - tempRec180.Height;
                                    rec180.Width = tempRec180.Width;
                                    rec180.Height = tempRec180.Height;
                                    mwRecList[mwRecIdx] = rec180;

                                    break;
                                case DisplayContent.ImageRotation.degrees_270:

                                    Rectangle tempRec270 = mwRecList[mwRecIdx];
                                    Rectangle rec270 = new Rectangle();
                                    rec270.X = (int)Math.Round((dc.MotionH - tempRec270.Y - tempRec270.Height) * dc.MotionW / (double)dc.MotionH, 0, MidpointRounding.AwayFromZero);
                                    rec270.Y = (int)Math.Round((tempRec270.X * dc.MotionH) / (double)dc.MotionW, 0, MidpointRounding.AwayFromZero);
                                    rec270.Width = (int)Math.Round(tempRec270.Height * dc.MotionW / (double)dc.MotionH, 0, MidpointRounding.AwayFromZero);
                                    // The height here is floored rather than rounded.
                                    rec270.Height = (int)Math.Floor(tempRec270.Width * dc.MotionH / (double)dc.MotionW);
                                    mwRecList[mwRecIdx] = rec270;

                                    break;
                                case DisplayContent.ImageRotation.Non:
                                    break;
                            }

                            // The Tag of overlay i's inner rectangle sets the enabled flag: 0 or 2
                            // write "yes", anything else "no". Canvas child i, list entry i and
                            // RectMotion[i] must be the same window, as SetMotionWindows built
                            // them.
                            if ((int)((dc.MotionWindowCanvas.Children[mwRecIdx] as ContentControl).Content as System.Windows.Shapes.Rectangle).Tag == 0 ||
                                (int)((dc.MotionWindowCanvas.Children[mwRecIdx] as ContentControl).Content as System.Windows.Shapes.Rectangle).Tag == 2)
                            {
                                new_ipcfg.RectMotion[mwRecIdx].Enabled = "yes";
                            }
                            else
                            {
                                new_ipcfg.RectMotion[mwRecIdx].Enabled = "no";
                            }
                            // Stored as left, right, top and bottom edges, the same four fields
                            // SetMotionWindows reads: Right = X + width and Bottom = Y + height.
                            new_ipcfg.RectMotion[mwRecIdx].Left = mwRecList[mwRecIdx].X.ToString();
                            new_ipcfg.RectMotion[mwRecIdx].Right = (mwRecList[mwRecIdx].X + mwRecList[mwRecIdx].Width).ToString();
                            new_ipcfg.RectMotion[mwRecIdx].Top = mwRecList[mwRecIdx].Y.ToString();
                            new_ipcfg.RectMotion[mwRecIdx].Bottom = (mwRecList[mwRecIdx].Y + mwRecList[mwRecIdx].Height).ToString();
                        }
                    }
                }
                #endregion
            }

            if (d as Grid == this.FisheyeSettingPlace.FisheyeSettingGrid) //ForFisheyeSetting
            {
                #region GetUIinfo
                SetIPConfig_Property(FisheyeSettingPlace.FisheyeDewarpingCBox, ref new_ipcfg.Fisheye_Correction);
                SetIPConfig_Property(FisheyeSettingPlace.FisheyeInstallationCBox, ref new_ipcfg.Fisheye_Location);
                #endregion
            }

            // The worker receives the site UID, channel, filled configuration and video standard
            // as they are now.
            applyClickThread = new Thread(
                    new ThreadStart(() =>
                    {
                        SetCamConfigThread(pSite.UID, channelIdx, new_ipcfg, isPAL);
                    }
                )
            );
            applyClickThread.Start();
            // Marks the click handled so the routed event does not bubble further.
            e.Handled = true;
        }

        /// <summary>
        /// Check cell configure information and bind control element setting value.
        /// </summary>
        /// <param name="ue">
        /// The ue of a device window control.
        /// </param>
        /// <param name="property">
        /// The value to set.
        /// </param>
        /// <param name="isPAL">
        /// The value of a camera type is PAL or NTSC.
        /// </param>
        private void SetIPConfig_Property(UIElement ue, ref string property, bool isPAL = false)
        {
            // Reads one control back into a configuration field, translating labels into raw
            // values. Disabled controls and empty combo boxes leave the field untouched. A combo
            // box with items is expected to have a selection, because SelectedItem is
            // dereferenced.
            if (ue is ComboBox)
            {
                if (!ue.IsEnabled)
                    return;
                ComboBox uElem = ue as ComboBox;
                if (uElem.Items.Count == 0)
                    return;
                // Main resolution: the label is mapped back through the table for the camera's
                // standard; ApplyClick does not call this for a "Not Supported" selection.
                if (uElem == VideoFormatPlace.H264_1_ResolutionCBox)
                {
                    property = uElem.SelectedItem.ToString();
                    if (isPAL)
                    {
                        for (int i = 0; i < displayResolutionPAL.Count(); i++)
                        {
                            if (property == displayResolutionPAL[i])
                            {
                                property = realResolution[i];
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < displayResolutionNTSC.Count(); i++)
                        {
                            if (property == displayResolutionNTSC[i])
                            {
                                property = realResolution[i];
                                break;
                            }
                        }
                    }
                }
                else if (uElem == VideoFormatPlace.H264_2_ResolutionCBox)
                {
                    // In single-stream mode the field becomes "disable" whatever the box shows.
                    if (VideoFormatPlace.StreamModeCBox.SelectedItem.ToString() == "H264")
                    {
                        property = "disable";
                    }
                    else
                    {
                        property = uElem.SelectedItem.ToString();
                    }
                    if (isPAL)
                    {
                        for (int i = 0; i < displayResolutionPAL.Count(); i++)
                        {
                            if (property == displayResolutionPAL[i])
                            {
                                property = realResolution[i];
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < displayResolutionNTSC.Count(); i++)
                        {
                            if (property == displayResolutionNTSC[i])
                            {
                                property = realResolution[i];
                                break;
                            }
                        }
                    }
                }
                else if (uElem == ImageSetupPlace.NoiseReductionCBox)
                {
                    // Noise-reduction labels map back by index, for example "SPQ+3DNR Low" to
                    // "spq,3dnrlow".
                    property = uElem.SelectedItem.ToString();
                    for (int i = 0; i < displayNoiseReduction.Count(); i++)
                    {
                        if (property == displayNoiseReduction[i])
                        {
                            property = realNoiseReduction[i];
                            break;
                        }
                    }
                }
                else if (uElem == ImageSetupPlace.WDRCBox)
                {
                    property = uElem.SelectedItem.ToString();
                    for (int i = 0; i < displayWDR.Count(); i++)
                    {
                        if (property == displayWDR[i])
                        {
                            property = realWDR[i];
                            break;
                        }
                    }
                }

                else if (uElem == ImageSetupPlace.WhiteBalanceCBox)
                {
                    // Indoor and outdoor regain the "fixed_" prefix that EnableIPcamConfigInfo
                    // removed.
                    if (uElem.SelectedItem.ToString() == "indoor" || uElem.SelectedItem.ToString() == "outdoor")
                    {
                        property = "fixed_" + uElem.SelectedItem.ToString();
                    }
                    else
                    {
                        property = uElem.SelectedItem.ToString();
                    }
                }
                else
                {
                    property = uElem.SelectedItem.ToString();
                }
            }
            if (ue is TextBox)
            {
                if (!ue.IsEnabled)
                    return;
                TextBox uElem = ue as TextBox;
                // Text is copied as typed; range checks for the motion fields happen in
                // ApplyClick.
                property = uElem.Text;
            }
        }
    }
}
