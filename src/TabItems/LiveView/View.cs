/*
 * Keeps one live view's camera list and layout state, and drives the native SDK so each site
 * streams and decodes only the channels the view needs. Cameras arrive through InsertCamera or the
 * site channel-list handler, and each insertion adds to a per-site, per-channel reference count in
 * SiteStreamInfoList through AddSiteKey; RemoveSiteKey takes the count back down. SetLiveStream
 * turns that dictionary into a "chN=value&" string sent as CMD_SET_VIDEO_CH, and SetDecoder picks
 * a per-channel stream type from display state, paging and layout and passes it to the native
 * decoder. Page and layout switches sort cameras by stream-server index, resend the live command,
 * release displays and rebind the visible cameras. A 20-second timer runs only while the view is
 * showed; it disconnects stalled sites and starts their reconnect timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

using fastJSON;

using CMSSDK;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;
using VMS.TabItems.VMSConfig;
using VMS.TabItems.Playback;

namespace VMS.TabItems.LiveView
{
	//This is the view
	public class View : INotifyPropertyChanged
	{
        /// <summary>
        /// Takes the decoder setting as an ANSI "chN=value&amp;" string in unmanaged memory. The
        /// public SetDecoder overload allocates it with StringToHGlobalAnsi and frees it in a
        /// finally block after this call.
        /// </summary>
        [DllImport("CMSSDK.dll")]
		private static extern void SetDecoderStreamType(int uid, IntPtr chSet, bool bIsLive);
        /// <summary>
        /// The state argument is the 0/1 open flag worked out in SetDecoder, with a one-based
        /// channel in the string call and a zero-based index here.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern void SetDecoderOnOffByChannel(int uid, int ch, int state, bool bIsLive);
        /// <summary>
        /// Polled from the detection timer's thread pool callback. An exception is caught there and
        /// treated as "not connected".
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern bool GetConnectionState(int uid);
        /// <summary>
        /// Internal so other classes can query it too. SetLiveStream and GetDisplayLiveStreamType
        /// use it to choose between STREAM_BOTH/STREAM_MAIN and between auto main and sub.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        internal static extern bool IsChannelSupportDual(int uid, int ch);
        /// <summary>
        /// The stream-server imports use the Cdecl calling convention, unlike the CMSSDK imports
        /// above, which use the platform default.
        /// </summary>
        [DllImport("StreamServerDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int register_streaming_index(int real_ch);
        [DllImport("StreamServerDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_register_streaming_index(int real_ch);
        /// <summary>
        /// Called only from ReconnectCmd on a worker task. The config is passed by reference with
        /// only its protocol type filled, and a return of 0 is the case that is followed by
        /// resending the live command.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern int ReconnectSite(int uid, ref stReconnectConfig config);

        /// <summary>
        /// In seconds. The timer uses it for both the first due time and the period, so the first
        /// check comes 20 seconds after the view is showed.
        /// </summary>
        private static readonly int nDetectConnectStatusTime = 20;
        /// <summary>
        /// The two callback delegates are stored in fields so the same instances stay referenced
        /// for the View's lifetime while native code may call them back. Every constructor builds
        /// them, so each View has its own pair.
        /// </summary>
        public START_LIVE_CALLBACK startLiveCallback;
        public SENDCOMMAND_CALLBACK sendCommandCallback;
        /// <summary>
        /// Null whenever connection detection is off. Only EnableConnectStatusDetection creates or
        /// disposes it.
        /// </summary>
        private Timer DetectConnectionTimer;
        /// <summary>
        /// While true, IsDisplay returns false for every display content. SetDecoder then falls
        /// back to STREAM_NONE for all channels of this view.
        /// </summary>
        internal bool isMinimized = false;
        /// <summary>
        /// Maps site UID to channel index to ChannelStreamInfo, which holds the stream type and a
        /// DisplayContentCount of the cameras using that channel. Each inner dictionary doubles as
        /// the lock object for its site, and the outer dictionary is locked while it is iterated.
        /// </summary>
        private Dictionary <int, Dictionary<int, ChannelStreamInfo>> SiteStreamInfoList;
        #region Properites for MVVM
        private BindingList<CameraData> _cameraList;
        /// <summary>
        /// Assigning a list hooks its ListChanged event to CameraList_ListChanged. Removing the
        /// handler before adding it keeps a single subscription when the same list is assigned
        /// again.
        /// </summary>
        public BindingList<CameraData> CameraList
        {
            get
            {
                return _cameraList;
            }
            set
            {
                _cameraList = value;
                // ListChanged must be raised for the expand-state and tree-refresh logic in
                // CameraList_ListChanged to run.
                _cameraList.RaiseListChangedEvents = true;
                _cameraList.ListChanged -= CameraList_ListChanged;
                _cameraList.ListChanged += CameraList_ListChanged;
            }
        }

        private bool _isShowed = false;
        /// <summary>
        /// Setting it to true starts the connection-detection timer and setting it to false stops
        /// it. While false, CheckInPage and IsDisplay return false, so every decoder decision for
        /// this view falls to STREAM_NONE.
        /// </summary>
        public bool IsShowed
        {
            get
            {
                return _isShowed;
            }
            set
            {
                _isShowed = value;
                EnableConnectStatusDetection(value);
                OnPropertyChanged("IsShowed");
            }
        }

        private bool _isExpanded;
        /// <summary>
        /// Set back to false by CameraList_ListChanged when a delete leaves the camera list empty.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public bool bAudio = false;

        private string _ViewName = "";
        /// <summary>
        /// ViewName and ViewTreeShowingViewName share one backing field, so setting either changes
        /// both. Each setter raises only its own property name.
        /// </summary>
        public string ViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; OnPropertyChanged("ViewName"); }
        }
        public String ViewTreeShowingViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; OnPropertyChanged("ViewTreeShowingViewName"); }
        }

        /// <summary>
        /// Page index for auto layout. CheckInPage uses it with curNumCamInOnePage, and
        /// SwitchSplitMode and ChangeAutoPage set it.
        /// </summary>
        public int curAutoModePage = 0;

        /// <summary>
        /// Stays -1 for views not tied to a single DVR/NVR-type site, such as an IP-camera site
        /// view or a name-built view. In that case the rename handler and the per-site channel sync
        /// in SiteChannelListChanged both skip this view.
        /// </summary>
        public int SiteUid = -1;
        /// <summary>
        /// Starts at -1, and CheckInPage's range is then empty. For example, with page 0 the test
        /// is i &gt;= 0 and i &lt; -1, so no camera counts as in the auto page until a page size is
        /// set.
        /// </summary>
        public int curNumCamInOnePage = -1;

        /// <summary>
        /// Null means the layout has not been resolved yet; the CurrentLayout getter fills it in
        /// and caches it.
        /// </summary>
        public int? _currentlayout = null;

        private DisplayGrid.LayoutMode _lastMode;
        public DisplayGrid.LayoutMode LastMode
        {
            set { _lastMode = value; OnPropertyChanged("LastMode"); }
            get
            {
                return _lastMode;
            }
        }

        private int _modeComboIdx;
        /// <summary>
        /// Used as the index into SpanPreviousIndex by the browse-mode methods, by
        /// SiteChannelListChanged and by IsDisplay for live content.
        /// </summary>
        public int ModeComboIdx
        {
            get { return _modeComboIdx; }
            set { _modeComboIdx = value; OnPropertyChanged("_modeComboIdx"); }
        }

        /// <summary>
        /// The getter caches its first answer, so later changes of the combo's selection are not
        /// picked up until something assigns CurrentLayout. A combo selection of -1 resolves to 0,
        /// and a missing display grid also forces and caches 0.
        /// </summary>
        public int CurrentLayout
        {
            set
            {
                _currentlayout = value;
            }
            get
            {
                if (ViewConfig.Instance.pDisPlayGrid != null)
                {
                    if (_currentlayout != null)
                        return _currentlayout.Value;
                    if (ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex == -1)
                        _currentlayout = 0;
                    else
                        _currentlayout = ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex;

                    return _currentlayout.Value;
                }
                else
                {
                    _currentlayout = 0;
                    return 0;
                }
            }
        }

        /// <summary>
        /// One entry per layout number, each holding the index of the span currently in use within
        /// that layout's span, map and start-interval lists. The constructors set it to three
        /// zeros.
        /// </summary>
        List<int> _SpanPreviousIndex = new List<int>();
        public List<int> SpanPreviousIndex
        {
            get { return _SpanPreviousIndex; }
            set { _SpanPreviousIndex = value; OnPropertyChanged("SpanPreviousIndex"); }
        }

        /// <summary>
        /// The span list IsDisplay checks for display contents playing live.
        /// </summary>
        List<SplitSpan> _currentSpans = new List<SplitSpan>();
        public List<SplitSpan> CurrentSpans
        {
            get { return _currentSpans; }
            set { _currentSpans = value; OnPropertyChanged("CurrentSpans"); }
        }

        /// <summary>
        /// Auto, Browse and Custom each have a parallel set of span list, key-to-index maps and
        /// (for Browse and Custom) start intervals. GetLayoutSpans, GetUidMap, GetAllSpans and
        /// GetAllMaps choose among the sets.
        /// </summary>
        List<SplitSpan> _autosplitSpans = new List<SplitSpan>();
        public List<SplitSpan> AutoSplitSpans
        {
            get { return _autosplitSpans; }
            set { _autosplitSpans = value; OnPropertyChanged("AutoSplitSpans"); }
        }
        /// <summary>
        /// Each dictionary maps a "siteUid,channelIdx" key to a display-grid slot for one span.
        /// SwitchNonAutoLayout builds keys in that format, and
        /// AddUidIndexMap_FromAutoLyaout_ShowedView slices entry 0 of this list.
        /// </summary>
        List<Dictionary<String, int>> _autouidIndexMap = new List<Dictionary<String, int>>();
        internal List<Dictionary<String, int>> AutoUidIndexMap
        {
            get { return _autouidIndexMap; }
            set { _autouidIndexMap = value; OnPropertyChanged("AutoUidIndexMap"); }
        }
        List<String> _autouidIndexMapString = new List<String>();
        public List<String> AutoUidIndexMapString
        {
            get
            {
                return _autouidIndexMapString;
            }
            set
            {
                _autouidIndexMapString = value;
                OnPropertyChanged("AutoUidIndexMapString");
            }
        }

        /// <summary>
        /// Per custom span, the lowest stream-server index shown. GetStartCamIntervalValue reads it
        /// for layout 1, and SwitchNonAutoLayout(int) uses it as the window start.
        /// </summary>
        List<int> _customStartCamInterval = new List<int>();
        public List<int> CustomStartCamInterval
        {
            get { return _customStartCamInterval; }
            set { _customStartCamInterval = value; OnPropertyChanged("CustomStartCamInterval"); }
        }
        List<String> _customcamintervalStr = new List<String>();
        public List<String> CustomCamIntervalStr
        {
            get { return _customcamintervalStr; }
            set { _customcamintervalStr = value; OnPropertyChanged("CustomCamIntervalStr"); }
        }

        List<SplitSpan> _customsplitSpans = new List<SplitSpan>();
        public List<SplitSpan> CustomSplitSpans
        {
            get { return _customsplitSpans; }
            set { _customsplitSpans = value; OnPropertyChanged("CustomSplitSpans"); }
        }
        List<Dictionary<String, int>> _customuidIndexMap = new List<Dictionary<String, int>>();
        internal List<Dictionary<String, int>> CustomUidIndexMap
        {
            get { return _customuidIndexMap; }
            set { _customuidIndexMap = value; OnPropertyChanged("CustomUidIndexMap"); }
        }
        List<String> _customuidIndexMapString = new List<String>();
        public List<String> CustomUidIndexMapString
        {
            get
            {
                return _customuidIndexMapString;
            }
            set
            {
                _customuidIndexMapString = value;
                OnPropertyChanged("CustomUidIndexMapString");
            }
        }

        /// <summary>
        /// Per browse span, the lowest stream-server index shown. GetStartCamIntervalValue reads it
        /// for layout 2.
        /// </summary>
        List<int> _browseStartCamIndx = new List<int>();
        public List<int> BrowseStartCamInterval
        {
            get { return _browseStartCamIndx; }
            set { _browseStartCamIndx = value; OnPropertyChanged("BrowseStartCamInterval"); }
        }
        List<String> _browsecamintervalStr = new List<String>();
        public List<String> BrowseCamIntervalStr
        {
            get { return _browsecamintervalStr; }
            set { _browsecamintervalStr = value; OnPropertyChanged("BrowseCamIntervalStr"); }
        }

        /// <summary>
        /// Its entries carry the browse state read by the browse methods below: BrowseDC_idx is the
        /// main display slot, preBrowseIdx the last clicked slot, and PreviousDisplayContent the
        /// slot that holds a browse button.
        /// </summary>
        List<SplitSpan> _browsplitSpans = new List<SplitSpan>();
        public List<SplitSpan> BrowseSplitSpans
        {
            get { return _browsplitSpans; }
            set { _browsplitSpans = value; OnPropertyChanged("BrowseSplitSpans"); }
        }
        List<Dictionary<String, int>> _browseuidIndexMap = new List<Dictionary<String, int>>();
        internal List<Dictionary<String, int>> BrowseUidIndexMap
        {
            get { return _browseuidIndexMap; }
            set { _browseuidIndexMap = value; OnPropertyChanged("BrowseUidIndexMap"); }
        }
        List<String> _browseuidIndexMapString = new List<String>();
        public List<String> BrowseUidIndexMapString
        {
            get
            {
                return _browseuidIndexMapString;
            }
            set
            {
                _browseuidIndexMapString = value;
                OnPropertyChanged("BrowseUidIndexMapString");
            }
        }

        int _splitSpanIndex;
        public int SplitSpanIndex
        {
            get { return _splitSpanIndex; }
            set { _splitSpanIndex = value; OnPropertyChanged("SplitSpanIndex"); }
        }

        eSpiltMode _splitMode;
        public eSpiltMode SplitMode
        {
            get { return _splitMode; }
            set { _splitMode = value; OnPropertyChanged("SplitMode"); }
        }

        /// <summary>
        /// IsDisplay measures each display content's nViewOrder from this index, so slots before it
        /// never count as displayed.
        /// </summary>
        int _splitFirstIndex;
        public int SplitFirstIndex
        {
            get { return _splitFirstIndex; }
            set { _splitFirstIndex = value; OnPropertyChanged("SplitFirstIndex"); }
        }
        /// <summary>
        /// Saved split state. Clone copies the current and Previous sets but not the Before1 set.
        /// </summary>
        int _previousSplitSpanIndex;
        public int PreviousSplitSpanIndex
        {
            get { return _previousSplitSpanIndex; }
            set { _previousSplitSpanIndex = value; OnPropertyChanged("PreviousSplitSpanIndex"); }
        }
        eSpiltMode _previousSplitMode;
        public eSpiltMode PreviousSplitMode
        {
            get { return _previousSplitMode; }
            set { _previousSplitMode = value; OnPropertyChanged("PreviousSplitMode"); }
        }
        int _previousSplitFirstIndex;
        public int PreviousSplitFirstIndex
        {
            get { return _previousSplitFirstIndex; }
            set { _previousSplitFirstIndex = value; OnPropertyChanged("PreviousSplitFirstIndex"); }
        }

        int _splitSpanIndexBefore1;
        public int SplitSpanIndexBefore1
        {
            get { return _splitSpanIndexBefore1; }
            set { _splitSpanIndexBefore1 = value; OnPropertyChanged("SplitSpanIndexBefore1"); }
        }
        eSpiltMode _splitModeBefore1;
        public eSpiltMode SplitModeBefore1
        {
            get { return _splitModeBefore1; }
            set { _splitModeBefore1 = value; OnPropertyChanged("SplitModeBefore1"); }
        }
        int _splitFirstIndexBefore1;
        public int SplitFirstIndexBefore1
        {
            get { return _splitFirstIndexBefore1; }
            set { _splitFirstIndexBefore1 = value; OnPropertyChanged("SplitFirstIndexBefore1"); }
        }

        /// <summary>
        /// Defaults to split_36 and raises no change notification. SiteChannelListChanged
        /// recomputes it, and SwitchSplitMode compares nViewIdx against the showed view's value.
        /// </summary>
        eSpiltMode _pageSplitMode = eSpiltMode.split_36;
        public eSpiltMode PageSplitMode
        {
            get { return _pageSplitMode; }
            set { _pageSplitMode = value; }
        }

        /// <summary>
        /// No change notification is raised for it.
        /// </summary>
        int _previousPage;
        public int PreviousPage
        {
            get { return _previousPage; }
            set { _previousPage = value; }
        }
        #endregion

        /// <summary>
        /// This constructor leaves SplitMode at its default, never touches IsShowed, and registers
        /// no site events.
        /// </summary>
        public View()
        {
            SiteStreamInfoList = new Dictionary<int, Dictionary<int, ChannelStreamInfo>>();
            CameraList = new BindingList<CameraData>();

            startLiveCallback = new START_LIVE_CALLBACK(OnStartLiveReturn);
            sendCommandCallback = new SENDCOMMAND_CALLBACK(OnCommandSent);
            SpanPreviousIndex = new List<int> { 0, 0, 0 };

        }

        /// <summary>
        /// Clone uses this constructor, so a clone starts with no site subscriptions, SiteUid -1
        /// and no detection timer. Setting IsShowed to false here only runs the disable branch,
        /// which has no timer to dispose.
        /// </summary>
        public View(string name)
        {
            this.ViewName = name;

            SiteStreamInfoList = new Dictionary<int, Dictionary<int, ChannelStreamInfo>>();
            CameraList = new BindingList<CameraData>();

            this.SplitMode = eSpiltMode.split_36;
            this.IsShowed = false;
            IsExpanded = false;
            startLiveCallback = new START_LIVE_CALLBACK(OnStartLiveReturn);
            sendCommandCallback = new SENDCOMMAND_CALLBACK(OnCommandSent);

            SpanPreviousIndex = new List<int> { 0, 0, 0 };
        }

        /// <summary>
        /// DVR and NVR views get "name - IP" as their name. A later rename through
        /// Site_PropertyChanged sets just the site name.
        /// </summary>
        public View(SiteInfo site)
        {
            if (site.eType == DeviceType.DVR || site.eType == DeviceType.NVR)
                this.ViewName = site.SiteName + " - " + site.sIP;
            else
                this.ViewName = site.SiteName;

            SiteStreamInfoList = new Dictionary<int, Dictionary<int, ChannelStreamInfo>>();
            CameraList = new BindingList<CameraData>();

            this.SplitMode = eSpiltMode.split_36;
            this.IsShowed = false;
            IsExpanded = false;
            startLiveCallback = new START_LIVE_CALLBACK(OnStartLiveReturn);
            sendCommandCallback = new SENDCOMMAND_CALLBACK(OnCommandSent);

            // An IP-camera site keeps SiteUid at -1, so its view skips the DVR/NVR-style channel
            // sync and the rename handling.
            if (DeviceType.IPcam != site.eType)
                SiteUid = site.UID;

            // Subscribes to the site's property and channel-list events, so this view adds or
            // drops cameras as channels change.
            RegisteSiteEvent(site);

            SpanPreviousIndex = new List<int> { 0, 0, 0 };
        }

        /// <summary>
        /// Stops the detection timer if the view is finalized while it was still showed.
        /// </summary>
        ~View()
        {
            EnableConnectStatusDetection(false);
        }

        /// <summary>
        /// Does work only for the view currently showed. The refresh is posted to the UI dispatcher
        /// at Send priority, and cameras without a display content are skipped.
        /// </summary>
        private void refreshTicked(Object sender, EventArgs e)
        {
            if (this == ViewConfig.Instance.ShowedView)
            {
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (CameraData it in CameraList)
                    {
                        ChannelInfo chInfo = it.ChannelInfo;
                        DisplayContent dc = it.GetDisplayContent();
                        if (dc != null)
                            dc.RefreshRenderTarget();
                    }
                }), DispatcherPriority.Send);
            }
        }

        #region CPT.BindingList Callback

        /// <summary>
        /// Collapses the tree node when a delete empties the list. The "CameraListChanged"
        /// notification is raised for every list change type, adds and moves included.
        /// </summary>
        private void CameraList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (ListChangedType.ItemDeleted == e.ListChangedType)
            {
                BindingList<CameraData> cameralist = sender as BindingList<CameraData>;
                if (cameralist != null && cameralist.Count == 0 && IsExpanded)
                    IsExpanded = false;
            }
            OnPropertyChanged("CameraListChanged"); // Let treeview's source get binding CameraList again
        }

        /// <summary>
        /// Handles channels being added to or removed from a subscribed site. IP camera and ONVIF
        /// sites add one camera per event to a free slot. Sites bound to this view (SiteUid set)
        /// grow or trim the camera list to match the channel list. The path that gets past the
        /// empty-list and missing-site checks ends by recomputing the split mode and saving
        /// settings.
        /// </summary>
        private void SiteChannelListChanged(object sender, ListChangedEventArgs e)
        {
            // Item changes, moves and resets are ignored; only adds and deletes resync the
            // cameras.
            if (e.ListChangedType != ListChangedType.ItemDeleted && e.ListChangedType != ListChangedType.ItemAdded)            
                return;            
            if (ViewConfig.Instance.DictViewCamIdx == null)            
                ViewConfig.Instance.DictViewCamIdx = new Dictionary<View, Dictionary<CameraData, int>>();
            int nCameraIdx = 0;
            View SelectedView = ViewConfig.Instance.ShowedView;
            // Spans of the showed view's current layout, indexed below by
            // SpanPreviousIndex[ModeComboIdx] to learn whether a browse display is active.
            List < SplitSpan > ssp = SelectedView.GetLayoutSpans(SelectedView.CurrentLayout);
            // The first entry in ViewList is where IP-camera additions are also recorded in
            // DictViewCamIdx.
            View first_view = ViewConfig.Instance.ViewList[0];
            // Assumes the sender is the site's ChannelInfo binding list. An empty list returns at
            // once without recomputing the split mode or saving.
            BindingList<ChannelInfo> blist = sender as BindingList<ChannelInfo>;
            if (0 < blist.Count)
            {
                // The owning site is read from the first channel. If it is null the handler
                // returns without saving.
                SiteInfo cam = blist[0].GetParenet();
                if (cam == null)
                {
                    return;
                }
                // IP camera and ONVIF sites have one camera per site, so each event adds a single
                // camera on channel 0.
                if (DeviceType.IPcam == cam.eType || DeviceType.ONVIF == cam.eType)
                {
                    ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
                    // When this view already has a camera for every display content, it asks the
                    // toolbar for UIViewNum more display contents and returns without adding the
                    // camera.
                    if (this.CameraList.Count >= dgList.Count)
                    {
                        ViewConfig.Instance.pDisPlayGrid.splitToolbar.AddDisplayContentList(MainWindow.UIViewNum);
                        return;
                    }
                    
                    CameraData obj = new CameraData();
                    obj.nSiteUID = cam.UID;
                    obj.nChannelIdxInSite = 0;
                    DisplayContent dc = null;
                    int nSpareIdx = -1;
                    int tmpIdx = 0;
                    // Without a browse display, the spare slot is the first gap in the nViewIdx
                    // sequence, which assumes the list is ordered by slot. For example, slots
                    // 0,1,3 give tmpIdx 2 at the third camera, so the spare is 2. Slots 0,1,2
                    // leave it at -1.
                    if(!ssp[SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx]].HasBrowseDisplay)
                    {
                        foreach (CameraData d in this.CameraList)
                        {
                            if (tmpIdx != d.nViewIdx)
                            {
                                nSpareIdx = tmpIdx;
                                break;
                            }
                            ++tmpIdx;
                        }
                    }
                    else
                    {
                        // With a browse display, the spare slot is the first display content that
                        // is not valid and is not the browse main slot.
                        int IdxinOldMode = SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx];
                        int browSelectDCIdx = SelectedView.BrowseSplitSpans[IdxinOldMode].BrowseDC_idx.Value;
                        foreach (DisplayContent d in dgList)
                        {
                            if (d.nViewOrder != browSelectDCIdx && !d.IsValid)
                            {
                                nSpareIdx = d.nViewOrder;
                                break;
                            }
                        }
                    }
                    // Both branches pick the same slot: the spare one, or else the camera count.
                    // The branches differ only in nCameraIdx, which is set to the count only when
                    // showed and stays 0 otherwise.
                    if (IsShowed)
                    {
                        if (nSpareIdx != -1)
                        {
                            // nViewIdx assignments in this handler are made under CamViewidxLock.
                            lock (CamViewidxLock)
                            {
                                obj.nViewIdx = nSpareIdx;
                                nCameraIdx = CameraList.Count;
                            }
                            
                        }
                        else
                        {
                            lock (CamViewidxLock)
                            {
                                obj.nViewIdx = CameraList.Count;
                                nCameraIdx = CameraList.Count;
                            }
                        }
                        // The slot is below the display-content count, because the earlier guard
                        // keeps the camera count below it and a spare slot comes from the same
                        // list.
                        dc = dgList[obj.nViewIdx] as DisplayContent;
                    }
                    else
                    {
                        if (nSpareIdx != -1)
                        {
                            lock (CamViewidxLock)
                            {
                                obj.nViewIdx = nSpareIdx;
                            }
                        }
                        else
                        {
                            lock (CamViewidxLock)
                            {
                                obj.nViewIdx = CameraList.Count;
                            }
                        }
                        dc = dgList[obj.nViewIdx] as DisplayContent;
                    }
                    obj.SetReference(cam, dc, false);
                    // Without a browse display, the list position equals the view slot. With one,
                    // the camera goes to nCameraIdx, which is the end of the list when showed and
                    // the head when not.
                    if (!ssp[SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx]].HasBrowseDisplay)
                    {
                        InsertCamera(obj.nViewIdx, obj);
                    }
                    else
                    {
                        InsertCamera(nCameraIdx, obj);
                    }
                    // The first time, the camera is recorded at the first view's last list
                    // position. Later entries record its view slot. Add would throw on a duplicate
                    // key, but the camera object is new.
                    if (!ViewConfig.Instance.DictViewCamIdx.ContainsKey(first_view))
                    {
                        var x = new Dictionary<CameraData, int>();
                        x.Add(obj, (first_view.CameraList.Count - 1));
                        ViewConfig.Instance.DictViewCamIdx.Add(first_view, x);
                    }
                    else
                    {
                        ViewConfig.Instance.DictViewCamIdx[first_view].Add(obj, obj.nViewIdx);
                    }
                    // When this view is the hybrid view, the camera is also recorded there at the
                    // hybrid list's last position.
                    if (this == ViewConfig.Instance.HybridView)
                    {
                        View hybridView = ViewConfig.Instance.HybridView;
                        if (!ViewConfig.Instance.DictViewCamIdx.ContainsKey(hybridView))
                        {
                            var x = new Dictionary<CameraData, int>();
                            x.Add(obj, (hybridView.CameraList.Count - 1));
                            ViewConfig.Instance.DictViewCamIdx.Add(hybridView, x);
                        }
                        else
                        {
                            ViewConfig.Instance.DictViewCamIdx[hybridView].Add(obj, (hybridView.CameraList.Count - 1));
                        }
                    }
                }
                else if (SiteUid != -1)
                {
                    if (CameraList.Count > blist.Count)
                    {
                        for (int i = CameraList.Count - 1; i >= blist.Count; --i)
                        {
                            this.CameraList.RemoveAt(i);
                        }
                    }
                    else if (CameraList.Count < blist.Count)
                    {
                        // When showed, each new channel gets a camera whose view slot equals its
                        // channel index and which is bound to that display content. So a channel
                        // index must be below the display-content count.
                        if(IsShowed)
                        {
                            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
                            for (int i = CameraList.Count; i < blist.Count; ++i)
                            {
                                CameraData obj = new CameraData();
                                obj.nSiteUID = cam.UID;
                                obj.nChannelIdxInSite = blist[i].GetChIdx();
                                lock (CamViewidxLock)
                                {
                                    obj.nViewIdx = obj.nChannelIdxInSite;
                                }
                                DisplayContent dc = dgList[obj.nViewIdx] as DisplayContent;
                                obj.SetReference(cam, dc, false);
                                InsertCamera(this.CameraList.Count, obj);
                            }
                        }
                        else
                        {
                            // When not showed, the existing cameras are renumbered 0..n-1 first.
                            // New cameras then take their channel index as slot and get no display
                            // content until they are shown.
                            if (!ViewConfig.Instance.bIsHybrid)
                            {
                                for (int i = 0; i < CameraList.Count; ++i)
                                {
                                    lock (CamViewidxLock)
                                    {
                                        CameraList[i].nViewIdx = i;
                                    }
                                }

                                for (int i = CameraList.Count; i < blist.Count; ++i)
                                {
                                    CameraData obj = new CameraData();
                                    obj.nSiteUID = cam.UID;
                                    obj.nChannelIdxInSite = blist[i].GetChIdx();
                                    lock (CamViewidxLock)
                                    {
                                        obj.nViewIdx = obj.nChannelIdxInSite;
                                    }
                                    obj.SetReference(cam, null, false);
                                    InsertCamera(this.CameraList.Count, obj);
                                }
                            }
                            else
                            {
                                // In hybrid mode each new channel's camera is inserted into the
                                // hybrid view's list at its current end. It is recorded in
                                // DictViewCamIdx for both the matching site view (at its channel
                                // position) and the hybrid view, and then added to this view too.
                                View view = ViewConfig.Instance.HybridView;
                                View CurrentSite = ViewConfig.Instance.ViewList.FirstOrDefault(v => v.ViewName == ViewName);
                                ViewConfig.Instance.insertPos = view.CameraList.Count;
                                int tmpHybridViewNum = ViewConfig.Instance.insertPos;
                                for (int i = CameraList.Count; i < blist.Count; ++i)
                                {
                                    CameraData objFS = new CameraData();
                                    objFS.nSiteUID = cam.UID;
                                    objFS.nChannelIdxInSite = blist[i].GetChIdx();
                                    lock (CamViewidxLock)
                                    {
                                        objFS.nViewIdx = objFS.nChannelIdxInSite;
                                    }
                                    ReadOnlyCollection<UIElement> dgListFS = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
                                    lock (CamViewidxLock)
                                    {
                                        objFS.nViewIdx = tmpHybridViewNum;
                                    }
                                    view.InsertCamera(tmpHybridViewNum, objFS);
                                    if (!ViewConfig.Instance.DictViewCamIdx.ContainsKey(CurrentSite))
                                    {
                                        var ssd = new Dictionary<CameraData, int>();
                                        ssd.Add(objFS, i);
                                        ViewConfig.Instance.DictViewCamIdx.Add(CurrentSite, ssd);
                                    }
                                    else
                                    {
                                        ViewConfig.Instance.DictViewCamIdx[CurrentSite].Add(objFS, i);
                                    }
                                    if (!ViewConfig.Instance.DictViewCamIdx.ContainsKey(view))
                                    {
                                        var tmpDic = new Dictionary<CameraData, int>();
                                        tmpDic.Add(objFS, view.CameraList.Count - 1);
                                        ViewConfig.Instance.DictViewCamIdx.Add(view, tmpDic);
                                    }
                                    else
                                    {
                                        ViewConfig.Instance.DictViewCamIdx[view].Add(objFS, view.CameraList.Count - 1);
                                    }
                                    // Once the slot reaches the display-content count, the handler
                                    // returns. The camera is then already in the hybrid view but
                                    // not bound or added here, and settings are not saved.
                                    if (tmpHybridViewNum >= dgListFS.Count)
                                        return;
                                    objFS.SetReference(cam, dgListFS[tmpHybridViewNum] as DisplayContent, true);
                                    InsertCamera(this.CameraList.Count, objFS);
                                }
                            }
                        }
                        
                    }
                }
                // Views other than the one named "Camera View" recompute their page split mode
                // from the new camera count and then apply a suitable split mode.
                if (ViewName != "Camera View")
                {
                    this.PageSplitMode = SplitToolBar.GetSuitableSplitMode(CameraList.Count, eSpiltMode.split_36);
                    this.SetSuitableSplitMode();
                }
                ViewConfig.Instance.SaveSetting();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A site rename renames this view, but only for a site-bound view (SiteUid set) whose site
        /// still exists. Every other property change is ignored.
        /// </summary>
        void Site_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SiteName":
                    if (SiteUid != -1)
                    {
                        SiteInfo si = SiteManager.GetSitefromUID(SiteUid);
                        if (si == null)
                            return;
                        ViewName = si.SiteName;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Makes a copy with cloned cameras and deep copies of every span list and key-to-index
        /// map. SpanPreviousIndex restarts at zeros, the start-interval and string lists start
        /// empty, and the clone gets no site subscription of its own beyond what AddSiteKey adds.
        /// </summary>
        public View Clone()
        {
            View view = new View(this.ViewName)
            {
                ViewName = this.ViewName,
                SplitSpanIndex = this.SplitSpanIndex,
                SplitMode = this.SplitMode,
                SplitFirstIndex = this.SplitFirstIndex,
                PreviousSplitSpanIndex = this.PreviousSplitSpanIndex,
                PreviousSplitMode = this.PreviousSplitMode,
                PreviousSplitFirstIndex = this.PreviousSplitFirstIndex,
                IsExpanded = this.IsExpanded,
            };
            foreach (CameraData item in this.CameraList)
            {
                view.CameraList.Add(item.Clone());
                // AddSiteKey is given the source camera, whose site, channel and stream type match
                // the clone's. It builds the clone's reference counts and may register site events
                // and reconfigure the decoder.
                view.AddSiteKey(item);
            }

            //Clone the List<SplitSpan>
            List<List<SplitSpan>> srcSpans = this.GetAllSpans();
            // Copying by position relies on GetAllSpans and GetAllMaps returning the live lists of
            // both views in the same Auto, Browse, Custom order.
            List<List<SplitSpan>> dstSpans = view.GetAllSpans();
            for (int i = 0; i < srcSpans.Count; i++)
            {
                foreach (SplitSpan ss in srcSpans[i])
                {
                    dstSpans[i].Add(new SplitSpan(ss));
                }
            }

            List<List<Dictionary<String, int>>> srcMaps = this.GetAllMaps();
            List<List<Dictionary<String, int>>> dstMaps = view.GetAllMaps();
            for (int i = 0; i < srcMaps.Count; i++)
            {
                foreach (Dictionary<String, int> dictii in srcMaps[i])
                {
                    dstMaps[i].Add(new Dictionary<String, int>(dictii));
                }
            }
            return view;
        }

        /// <summary>
        /// Only forgets the counts. No live command or decoder change is sent, and no site event is
        /// unsubscribed.
        /// </summary>
        public void RemoveAllSiteKey()
        {
            SiteStreamInfoList.Clear();
        }

        /// <summary>
        /// Counts one more use of the camera's site and channel and reapplies its decoder. A new
        /// site is created with count 1 and the camera's stream type and gets its events
        /// registered. A known site adds the channel or increments it: for example, two cameras on
        /// site 5 channel 2 give count 2. setLive false means no live command is sent here.
        /// </summary>
        public void AddSiteKey(CameraData obj)
        {
            if (!SiteStreamInfoList.ContainsKey(obj.nSiteUID))
            {
                SiteStreamInfoList.Add(obj.nSiteUID, new Dictionary<int, ChannelStreamInfo>());
                SiteStreamInfoList[obj.nSiteUID].Add(obj.nChannelIdxInSite, new ChannelStreamInfo(obj.StreamType, 1));

                SiteInfo si = SiteManager.GetSitefromUID(obj.nSiteUID);
                if (si != null)
                {
                    RegisteSiteEvent(si);
                    SetLiveStreamAndDecoder(obj.nSiteUID, obj.nChannelIdxInSite, obj.StreamType, false);
                }
            }
            else
            {
                // The increment is done under the site's inner-dictionary lock. The decoder call
                // after it rereads the stored type, which a new channel takes from the camera.
                lock (SiteStreamInfoList[obj.nSiteUID])
                {
                    if (!SiteStreamInfoList[obj.nSiteUID].ContainsKey(obj.nChannelIdxInSite))
                    {
                        SiteStreamInfoList[obj.nSiteUID].Add(obj.nChannelIdxInSite, new ChannelStreamInfo(obj.StreamType, 1));
                    }
                    else
                    {
                        SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].DisplayContentCount += 1;
                    }
                }
                SetLiveStreamAndDecoder(obj.nSiteUID, obj.nChannelIdxInSite, SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].StreamType, false);
            }
        }

        /// <summary>
        /// Undoes one AddSiteKey and chooses among three cases. For example, with a site at {ch3:
        /// 1, ch4: 2}, removing ch3 is case 0 (entry dropped). Removing ch4 is case 1 (count
        /// becomes 1). Removing ch4 again is case 2, which drops the site and its channel-list
        /// subscription.
        /// </summary>
        public void RemoveSiteKey(CameraData obj)
        {
            if (!SiteStreamInfoList.ContainsKey(obj.nSiteUID))
            {
                Trace.TraceError("Some Error with Site List");
                return;
            }
            int nCase = -1;
            STREAM_TYPE setType = STREAM_TYPE.STREAM_NONE;
            lock (SiteStreamInfoList[obj.nSiteUID])
            {
                if (!SiteStreamInfoList[obj.nSiteUID].ContainsKey(obj.nChannelIdxInSite))
                {
                    Trace.TraceError("Some Error with Site List");
                    return;
                }
                // The site stays when it has other channels or this channel has more than one
                // user. Only the very last reference to the site reaches case 2.
                if (SiteStreamInfoList[obj.nSiteUID].Count > 1 || SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].DisplayContentCount > 1)
                {
                    if (1 == SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].DisplayContentCount)
                    {
                        nCase = 0;
                        setType = STREAM_TYPE.STREAM_NONE;
                    }
                    else
                    {
                        nCase = 1;
                        SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].DisplayContentCount -= 1;
                        setType = SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].StreamType;
                    }
                }
                else
                {
                    nCase = 2;
                    SiteStreamInfoList.Remove(obj.nSiteUID);
                }
            }
            // Decoder calls are made after the lock is released. SetLiveStreamAndDecoder takes the
            // same per-site lock itself.
            switch(nCase)
            {
                case 0:
                    {
                        // Stores STREAM_NONE for the channel and reapplies the decoder before the
                        // entry is removed, and only while showed.
                        if (IsShowed)
                            SetLiveStreamAndDecoder(obj.nSiteUID, obj.nChannelIdxInSite, setType, false);
                        lock (SiteStreamInfoList[obj.nSiteUID])
                        {
                            SiteStreamInfoList[obj.nSiteUID].Remove(obj.nChannelIdxInSite);
                        }
                    }
                    break;
                case 1:
                    {
                        if (IsShowed)
                            SetLiveStreamAndDecoder(obj.nSiteUID, obj.nChannelIdxInSite, setType, false);
                    }
                    break;
                case 2:
                    {
                        // Case 2 unsubscribes only the channel-list handler. The site's
                        // PropertyChanged handler stays attached.
                        SiteInfo si = SiteManager.GetSitefromUID(obj.nSiteUID);
                        if (si != null)
                            si.ChannelList.ListChanged -= SiteChannelListChanged;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves a camera from its current channel to the channel of the dragged source, within one
        /// per-site lock. The old channel loses one use, the camera is rebound, and the new channel
        /// gains one use, starting as STREAM_SUB when it is new. The decoder is reconfigured only
        /// while showed.
        /// </summary>
        public void ReplaceSiteKey(CameraData obj, ImageTextBlock source, DisplayContent display)
        {
            if (!SiteStreamInfoList.ContainsKey(obj.nSiteUID))
            {
                Trace.TraceError("Some Error with Site List");
                return;
            }
            STREAM_TYPE setType = STREAM_TYPE.STREAM_NONE;
            lock (SiteStreamInfoList[obj.nSiteUID])
            {
                if (!SiteStreamInfoList[obj.nSiteUID].ContainsKey(obj.nChannelIdxInSite))
                {
                    Trace.TraceError("Some Error with Site List");
                    return;
                }
                // The old display content is released before any count changes, so the camera
                // stops rendering the old channel first.
                obj.RestDisplayContent(true);

                if (1 == SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].DisplayContentCount)
                    SiteStreamInfoList[obj.nSiteUID].Remove(obj.nChannelIdxInSite);
                else
                    SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].DisplayContentCount -= 1;

                obj.nChannelIdxInSite = source.nChIdx;
                obj.SetReference(source.pParent, display, true);

                if (!SiteStreamInfoList[obj.nSiteUID].ContainsKey(obj.nChannelIdxInSite))
                    SiteStreamInfoList[obj.nSiteUID].Add(obj.nChannelIdxInSite, new ChannelStreamInfo(STREAM_TYPE.STREAM_SUB, 1));
                else
                    SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].DisplayContentCount += 1;

                setType = SiteStreamInfoList[obj.nSiteUID][obj.nChannelIdxInSite].StreamType;
            }
            if (IsShowed)
                SetLiveStreamAndDecoder(obj.nSiteUID, obj.nChannelIdxInSite, setType, false);
        }

        /// <summary>
        /// The camera is inserted before AddSiteKey so that SetDecoder's search of CameraList finds
        /// it when the decoder is reapplied. NoConnectCamera entries skip the display-content
        /// update.
        /// </summary>
        public void InsertCamera(int idx, CameraData obj)
        {
            _cameraList.Insert(idx, obj);

            if(obj.CamType != CAMERA_TYPE.NoConnectCamera)
                obj.UpdateDisplayContent(false);
            AddSiteKey(obj);
        }

        /// <summary>
        /// Looks the camera up by list position and passes it to RemoveCamera.
        /// </summary>
        public void RemoveCameraAt(int idx)
        {
            RemoveCamera(_cameraList[idx]);
        }

        /// <summary>
        /// A null camera is ignored. The display content is released only while showed. The list
        /// itself is changed on the main thread, using Dispatcher.Invoke when called from another
        /// thread, because the list is bound to the UI.
        /// </summary>
        public void RemoveCamera(CameraData obj)
        {
            if (obj == null)
                return;
            if(IsShowed)
                obj.RestDisplayContent(true);

            if (Thread.CurrentThread.ManagedThreadId != MainWindow.MainThreadID)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _cameraList.Remove(obj);
                }));
            }
            else
                _cameraList.Remove(obj);
        }

        /// <summary>
        /// Returns a copy of the keys, so callers such as the timer can loop while sites are added
        /// or removed.
        /// </summary>
        public List<int> GetSiteUIDList()
        {
            if (SiteStreamInfoList.Count == 0)
                return new List<int>();
            return SiteStreamInfoList.Keys.ToList();
        }

        /// <summary>
        /// Repeated enables keep the existing timer. A disable disposes it and sets it back to
        /// null, so a later enable makes a fresh timer. Ticks run DetectConnectionStatus on the
        /// thread pool.
        /// </summary>
        public void EnableConnectStatusDetection(bool bFlag)
        {
            if (bFlag)
            {
                if(DetectConnectionTimer == null)
                    DetectConnectionTimer = new Timer(this.DetectConnectionStatus, null, TimeSpan.FromSeconds(nDetectConnectStatusTime), TimeSpan.FromSeconds(nDetectConnectStatusTime));
            }
            else
            {// Disable the timer!
                if (DetectConnectionTimer != null)
                {
                    DetectConnectionTimer.Dispose();
                    DetectConnectionTimer = null;
                }
            }
        }

        /// <summary>
        /// Rebinds an auto-layout page. Cameras are sorted by stream-server index (each needs
        /// ChannelInfo), every decoder is first set with defaults (which yields STREAM_NONE), and
        /// the live command is resent per site. Sorted positions then bind to display slots with
        /// the same number. With 4 cameras per page, for instance, positions 0..3 get their
        /// decoders turned on.
        /// </summary>
        public void SwitchSplitMode(int curPage, int numCam)
        {
            List<CameraData> tmpCameraList = CameraList.ToList();
            tmpCameraList.Sort((x, y) => {
                return x.ChannelInfo.IndStreamServer.CompareTo(y.ChannelInfo.IndStreamServer);
            });

            int nCnt = 0;
            curAutoModePage = curPage;
            curNumCamInOnePage = numCam;
            foreach (CameraData camera in tmpCameraList)
            {
                //Rearrange the nViewIdx !
                camera.nViewIdx = camera.nChannelIdxInSite;
                // Before rebinding, each slot is reset to the camera's channel index, and the
                // decoder is recomputed without the render-target flag, so it falls to
                // STREAM_NONE.
                SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite);
            }

            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
            // The outer dictionary is locked so the iteration is not disturbed by other threads
            // that lock it.
            lock (SiteStreamInfoList)
            {
                foreach (KeyValuePair<int, Dictionary<int, ChannelStreamInfo>> entry in SiteStreamInfoList)
                {
                    SetLiveStream(entry.Key, entry.Value);
                }
            }
            
            nCnt = 0;
            // nCnt counts every sorted camera, including those skipped because their slot is
            // beyond UIViewNum or the showed view's page split, so display slot and sorted
            // position stay equal.
            foreach (CameraData camera in tmpCameraList)
            {
                if (camera.nViewIdx < MainWindow.UIViewNum)
                {
                    if (camera.nViewIdx < (int)ViewConfig.Instance.ShowedView.PageSplitMode)
                    {
                        camera.SetReference(camera.GetCamSiteInfo(), dgList[nCnt] as DisplayContent, true);
                        if (nCnt < curNumCamInOnePage)
                            SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite, true);
                        else
                            SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite);
                    }
                }
                nCnt++;
            }
        }

        /// <summary>
        /// Finds the start interval of the layout's current span and switches to it. Layouts other
        /// than Browse and Custom do nothing.
        /// </summary>
        public void SwitchNonAutoLayout(DisplayGrid.LayoutMode layout)
        {
            View SelectedView = ViewConfig.Instance.ShowedView;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[(int)layout];

            switch (layout)
            {
                case DisplayGrid.LayoutMode.Browse:
                    int browseIdx = SelectedView.BrowseStartCamInterval[nIdxinOldMode];
                    SwitchNonAutoLayout(browseIdx);
                    break;
                case DisplayGrid.LayoutMode.Custom:
                    int customIdx = SelectedView.CustomStartCamInterval[nIdxinOldMode];
                    SwitchNonAutoLayout(customIdx);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the window of cameras whose stream-server index is at least start, capped at
        /// UIViewNum cameras. For example, with sorted indexes 0..5, start 2 and UIViewNum 3,
        /// positions 2..4 are shown and the rest have their decoders turned off. Nothing happens if
        /// any camera still lacks ChannelInfo.
        /// </summary>
        public void SwitchNonAutoLayout(int start)
        {
            foreach (VMS.TabItems.LiveView.CameraData d in CameraList)
            {
                if(d.ChannelInfo == null)
                    return;
            }

            List<CameraData> tmpCameraList = CameraList.ToList();
            tmpCameraList.Sort((x, y) => {
                return x.ChannelInfo.IndStreamServer.CompareTo(y.ChannelInfo.IndStreamServer);
            });

            lock (SiteStreamInfoList)
            {
                foreach (KeyValuePair<int, Dictionary<int, ChannelStreamInfo>> entry in SiteStreamInfoList)
                {
                    SetLiveStream(entry.Key, entry.Value);
                }
            }

            int nFirstViewIdx = 0;
            int nLastViewIdx = 0;
            int nCnt = 0;

            // Because the list is sorted ascending, the cameras that pass the test sit together,
            // so the first and last matching positions bound the window. Every display content is
            // released in the same pass.
            foreach (CameraData camera in tmpCameraList)
            {
                if (start <= camera.ChannelInfo.IndStreamServer && nCnt < MainWindow.UIViewNum)
                {
                    if(nCnt == 0)
                        nFirstViewIdx = tmpCameraList.IndexOf(camera);
                    if (nCnt < MainWindow.UIViewNum)
                        nLastViewIdx = tmpCameraList.IndexOf(camera);
                    nCnt++;
                }
                camera.RestDisplayContent(true);
            }

            for(int i = 0; i < tmpCameraList.Count; ++i)
            {
                CameraData camera = tmpCameraList[i];

                if (i < nFirstViewIdx || i > nLastViewIdx)
                {
                     // Passing false as the non-auto flag makes CheckInPage fail, so these cameras
                     // get STREAM_NONE.
                     SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite, false, false);
                }
            }

            nCnt = 0;
            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
            View SelectedView = ViewConfig.Instance.ShowedView;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[SelectedView.CurrentLayout];
            Dictionary<String, int> UIdxIndexMapOld = SelectedView.GetUidMap()[nIdxinOldMode];

            // When the current span's key-to-index map is empty, it is seeded with each camera's
            // list position, so the window can be bound below.
            if(UIdxIndexMapOld.Count == 0 && CameraList.Count != 0)
            {
                foreach(CameraData camera in CameraList)
                {
                    String key = String.Format("{0},{1}", camera.nSiteUID, camera.nChannelIdxInSite);
                    UIdxIndexMapOld.Add(key, CameraList.IndexOf(camera));
                }
            }

            foreach (CameraData camera in tmpCameraList)
            {
                if (start <= camera.ChannelInfo.IndStreamServer && nCnt < MainWindow.UIViewNum)
                {
                    String key = String.Format("{0},{1}", camera.nSiteUID, camera.nChannelIdxInSite);

                    // A camera whose key is not in the map gets no display content. Its decoder
                    // call below then finds nothing displayed and sends STREAM_NONE.
                    if(UIdxIndexMapOld.ContainsKey(key))
                        camera.SetReference(camera.GetCamSiteInfo(), dgList[UIdxIndexMapOld[key]] as DisplayContent, true);
                    nCnt++;
                    SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite, true, true);
                }
            }
        }

        /// <summary>
        /// Builds a key-to-index map for a browse or custom span from the auto layout's first map.
        /// It skips the first start entries and numbers the rest from 0. For example, keys A,B,C,D
        /// with start 2 give {C:0, D:1}. Init appends it to the current layout's map list;
        /// otherwise it replaces the entry at that layout's span index.
        /// </summary>
        public void AddUidIndexMap_FromAutoLyaout_ShowedView(int _currentlayout, bool Init, int _Start = -1)
        {
            Dictionary<String, int> _uidIndexmap = new Dictionary<String, int>();
            int _start = 0;
            if (_Start != -1)
                _start = _Start;
            else
                _start = GetStartCamIntervalValue(_currentlayout, SpanPreviousIndex[_currentlayout]);
            int tmpStart = 0;
            int tmpIndex = 0;
            // Entries are taken in the dictionary's enumeration order, which is what "first start
            // entries" refers to here.
            foreach (KeyValuePair<String, int> ii in AutoUidIndexMap[0])
            {
                if (tmpStart >= _start)
                {
                    _uidIndexmap.Add(ii.Key, tmpIndex);
                    tmpIndex++;
                }
                tmpStart++;
            }
            // GetUidMap picks the list from CurrentLayout, while the replace index comes from the
            // layout passed in.
            if (Init)
                GetUidMap().Add(_uidIndexmap);
            else
                GetUidMap()[SpanPreviousIndex[_currentlayout]] = _uidIndexmap;
        }

        /// <summary>
        /// Moves the auto layout from one page to another. The page size is capped at UIViewNum.
        /// Cameras on the previous page get their decoders recomputed without the render-target
        /// flag, which turns them off. The current page is bound to display slots from 0 up. For
        /// example, page 2 with 9 per page binds sorted positions 18..26 to slots 0..8.
        /// </summary>
        public void ChangeAutoPage(int prevPage, int curPage, int nCamerasInView)
        {
            if (nCamerasInView > MainWindow.UIViewNum)
            {
                nCamerasInView = MainWindow.UIViewNum;
            }
            curAutoModePage = curPage;
            curNumCamInOnePage = nCamerasInView;
            // The page fields are stored before this check, so an early return still leaves the
            // new page recorded.
            foreach (VMS.TabItems.LiveView.CameraData d in CameraList)
            {
                if(d.ChannelInfo == null)
                {
                    return;
                }
            }

            List<CameraData> tmpCameraList = CameraList.ToList<CameraData>();

            tmpCameraList.Sort((x, y) => {
                return x.ChannelInfo.IndStreamServer.CompareTo(y.ChannelInfo.IndStreamServer);
            });

            lock (SiteStreamInfoList)
            {
                foreach (KeyValuePair<int, Dictionary<int, ChannelStreamInfo>> entry in SiteStreamInfoList)
                {
                    SetLiveStream(entry.Key, entry.Value);
                }
            }
            int nCnt = 0;
            foreach (var camera in tmpCameraList)
            {
                // Every camera's display content is released, not only those on the previous page.
                camera.RestDisplayContent(true);
                if (nCnt >= prevPage * nCamerasInView && nCnt < (prevPage + 1) * nCamerasInView)
                {
                    SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite);
                }
                nCnt++;
            }

            nCnt = 0;
            int nCameraIdx = 0;
            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();

            foreach (CameraData camera in tmpCameraList)
            {
                if (nCnt >= curPage * nCamerasInView && nCnt < (curPage + 1) * nCamerasInView)
                {
                    camera.SetReference(camera.GetCamSiteInfo(), dgList[nCameraIdx] as DisplayContent, true);
                    nCameraIdx++;
                    // In auto layout the non-auto flag stays null. Other layouts pass true so
                    // CheckInPage accepts the camera.
                    if(ViewConfig.Instance.ShowedView.CurrentLayout == 0)
                        SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite, true);
                    else
                        SetDecoder(camera.nSiteUID, camera.nChannelIdxInSite, true, true);
                }
                nCnt++;
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. During shutdown it stops the sites' reconnect
        /// timers, and a missing site stops that loop early. Otherwise it marks a connected,
        /// non-playback site as stalled when no displayed camera shows frames and the SDK reports
        /// no connection, or when a forced reconnect is set. It then disconnects that site and
        /// starts its reconnect timer.
        /// </summary>
        private void DetectConnectionStatus(Object state)
        {
            List<int> siteIDs = GetSiteUIDList();

            if (MainWindow.bIsVMSClosing)
            {
                for (int i = 0; i < siteIDs.Count; i++)
                {
                    SiteInfo site = SiteManager.GetSitefromUID(siteIDs[i]);
                    if (site == null)
                        return;
                    site.StopReconnectTimer();
                }
                return;
            }
            for (int i = 0; i < siteIDs.Count; i++)
            {
                bool bVideoStreamingAlive = false;
                SiteInfo site = SiteManager.GetSitefromUID(siteIDs[i]);
                DisplayGrid grid = ViewConfig.Instance.pDisPlayGrid;
                if (site != null)
                {
                    // The first camera of this site with a positive sub frame rate decides the
                    // result. DVR/NVR/VSS count as alive from that rate alone; other types also
                    // need a positive frame rate. For example, an IP camera with sub rate 12 and
                    // frame rate 0 that is in page stays not alive, and one off page counts as
                    // alive.
                    for (int j = 0; grid != null && j < CameraList.Count; j++)
                    {
                        CameraData camera = CameraList[j];
                        DisplayContent dc = camera.GetDisplayContent();
                        if (dc == null)
                            continue;
                        if (dc.GetSiteUid() == siteIDs[i] && dc.SubFrameRate > 0)
                        {
                            if (site.eType == DeviceType.DVR || site.eType == DeviceType.NVR || site.eType == DeviceType.VSS)
                            {
                                bVideoStreamingAlive = true;
                            }
                            else if (dc.frameRate > 0)
                            {
                                bVideoStreamingAlive = true;
                            }
                            // Cameras outside the current page are counted as alive, so the site
                            // is not disconnected because of them.
                            if (CheckInPage(dc.GetSiteUid(), camera.nChannelIdxInSite, true))
                            {
                                break;
                            }
                            else
                            {
                                bVideoStreamingAlive = true;
                                break;
                            }
                        }
                    }
                    bool bIsConnected = false;
                    try
                    {
                        bIsConnected = GetConnectionState(siteIDs[i]);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("GetConnectionState Exception!");
                    }
                    if (site != null && site.IsConnected && !site.IsPbPlaying)
                    {
                        // && binds tighter than ||, so the test is (not alive and not connected)
                        // or forced. A forced reconnect is cleared before it is acted on.
                        if (!bVideoStreamingAlive && !bIsConnected 
                            || (site.getForceReconnect() == 1))
                        {
                            if (site.getForceReconnect() == 1)
                                site.setForceReconnect(0);

                            VMSLog.Instance.AddOperatorLogItem(ChromeTab.eTabName.LiveView, site.SiteName, site.eType.ToString(), "Disconnect by VMS", false, site.sIP);

                            // DVR, VSS and old-type NVR sites disconnect with true, and all other
                            // types with false.
                            if (DeviceType.DVR == site.eType || DeviceType.VSS == site.eType
                                || (DeviceType.NVR == site.eType && NVRType.OLD_NVR == site.nvrType))
                            {
                                SiteManager.DisConnectSite(site, true);
                            }
                            else
                            {
                                SiteManager.DisConnectSite(site, false);
                            }

                            // Start Reconnect Timer
                            site.TriggerReconnectTimer(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the native reconnect on a default-scheduler task. When it returns 0 and the site
        /// still exists in this view's counts, the view's live command for that site is resent.
        /// </summary>
        public void ReconnectCmd(int uid)
        {
            int tmpUid = uid;
            Task.Factory.StartNew(() =>
            {
                SiteInfo site = SiteManager.GetSitefromUID(tmpUid);
                stReconnectConfig tmp;
                tmp.iProtocolType = (int)site.protocolType;
                int ret = ReconnectSite(tmpUid, ref tmp);
                if (ret == 0)
                {
                    site = SiteManager.GetSitefromUID(tmpUid);
                    if (site != null && SiteStreamInfoList.ContainsKey(tmpUid))
                    {
                        SetLiveStream(tmpUid, SiteStreamInfoList[tmpUid]);
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Unsubscribing first makes repeated registrations leave exactly one handler of each kind.
        /// </summary>
        internal void RegisteSiteEvent(SiteInfo site)
        {
            UnregisteSiteEvent(site);
            site.PropertyChanged += Site_PropertyChanged;
            site.ChannelList.ListChanged += SiteChannelListChanged;
        }

        internal void UnregisteSiteEvent(SiteInfo site)
        {
            site.PropertyChanged -= Site_PropertyChanged;
            site.ChannelList.ListChanged -= SiteChannelListChanged;
        }

        /// <summary>
        /// Steps to the next larger grid. split_144 and modes not listed come back unchanged.
        /// </summary>
        public eSpiltMode GetNextSplitMode(eSpiltMode esp)
        {
            switch (esp)
            {
                case eSpiltMode.split_4: return eSpiltMode.split_9;
                case eSpiltMode.split_9: return eSpiltMode.split_16;
                case eSpiltMode.split_16: return eSpiltMode.split_25;
                case eSpiltMode.split_25: return eSpiltMode.split_36;
                case eSpiltMode.split_36: return eSpiltMode.split_49;
                case eSpiltMode.split_49: return eSpiltMode.split_64;
                case eSpiltMode.split_64: return eSpiltMode.split_81;
                case eSpiltMode.split_81: return eSpiltMode.split_100;
                case eSpiltMode.split_100: return eSpiltMode.split_121;
                case eSpiltMode.split_121: return eSpiltMode.split_144;
                default: return esp;
            }
        }

        /// <summary>
        /// Applies only in auto layout. When showed, the toolbar applies the split; otherwise the
        /// mode is stored and the camera slots are renumbered 0..n-1 for when the view is shown.
        /// </summary>
        internal void SetSuitableSplitMode()
        {
            if (this.CurrentLayout != 0)
                return;
            eSpiltMode esp = GetSuitableSplitMode();
            if (IsShowed)
            {
                ViewConfig.Instance.pDisPlayGrid.splitToolbar.SetSplit(esp, 0, true);
            }
            else
            {
                this.SplitMode = esp;
                for (int i = 0; i < CameraList.Count; i++)
                    CameraList[i].nViewIdx = i;
            }
        }

        /// <summary>
        /// Derived from the camera count, with split_4 passed as the second argument to the toolbar
        /// helper.
        /// </summary>
        public eSpiltMode GetSuitableSplitMode()
        {
            int num = CameraList.Count;
            return SplitToolBar.GetSuitableSplitMode(num, eSpiltMode.split_4);
        }

        // VideoCH Command
        public void SetLiveStream(int siteUid, int channelIdx)
        {
            // The command is rebuilt for every registered channel of the site, not only
            // channelIdx. It is sent only when that channel is registered, and the site lock is
            // held while the command is built.
            Dictionary<int, ChannelStreamInfo> chStream;
            if (SiteStreamInfoList.ContainsKey(siteUid))
            {
                lock (SiteStreamInfoList[siteUid])
                {
                    if (!SiteStreamInfoList[siteUid].ContainsKey(channelIdx))
                    {
                        return;
                    }
                    chStream = SiteStreamInfoList[siteUid];
                    SetLiveStream(siteUid, chStream);
                }
            }
        }

        /// <summary>
        /// Stores the requested type for the channel. Then, only if the site is playing, it
        /// optionally resends the site's live command and recomputes the decoder with the
        /// render-target flag set. The stored type is what GetDisplayLiveStreamType starts from.
        /// </summary>
        public void SetLiveStreamAndDecoder(int siteUid, int channelIdx, STREAM_TYPE setType, bool setLive = false)
        {
            if (SiteStreamInfoList.ContainsKey(siteUid))
            {
                lock (SiteStreamInfoList[siteUid])
                {
                    if (!SiteStreamInfoList[siteUid].ContainsKey(channelIdx))
                    {
                        Trace.TraceError("Some Error with Site List");
                        return;
                    }
                    SiteStreamInfoList[siteUid][channelIdx].StreamType = setType;
                    //Restart setVideoCH
                    SiteInfo si = SiteManager.GetSitefromUID(siteUid);
                    if (si != null && si.IsPlayed)
                    {
                        if (setLive)
                        {
                            SetLiveStream(siteUid, SiteStreamInfoList[siteUid]);
                        }
                        SetDecoder(siteUid, channelIdx, true);
                    }
                }
            }
        }

        /// <summary>
        /// Changes one channel's stream type only when it differs from the stored one. For VSS, NVR
        /// and DVR sites it also rebuilds and sends a live command for the site, then sets the
        /// decoder directly and restarts each matching camera's playback. The site lock is held
        /// throughout, with the SiteInfo lock nested inside.
        /// </summary>
        public void SetStreamDecoder(int siteUid, int channelIdx, STREAM_TYPE stream_type)
        {
            if (SiteStreamInfoList.ContainsKey(siteUid))
            {
                lock (SiteStreamInfoList[siteUid])
                {
                    if (SiteStreamInfoList[siteUid].ContainsKey(channelIdx))
                    {
                        if (stream_type != SiteStreamInfoList[siteUid][channelIdx].StreamType)
                        {
                            SiteStreamInfoList[siteUid][channelIdx].StreamType = stream_type;
                            var send_stream_type = stream_type;

                            // Both queries are deferred, so each foreach below re-reads CameraList
                            // as it is at that moment.
                            var viewsWithShowingCamera = CameraList.Where(x => x.nChannelIdxInSite == channelIdx && x.nSiteUID == siteUid);
                            var viewsWithNonShowingCamera = CameraList.Where(x => (! (x.nChannelIdxInSite == channelIdx)) || (! (x.nSiteUID == siteUid)));

                            //like IP camera 1 main and Camera 2 sub.
                            SiteInfo si = SiteManager.GetSitefromUID(siteUid);
                            if (null == si)
                                return;
                            // On DVR, VSS and old-type NVR sites, an analog camera on the channel
                            // forces the decoder to main, and an IP camera uses the requested
                            // type. When several cameras match, the last one decides.
                            if (si.eType == DeviceType.DVR || si.eType == DeviceType.VSS
                                || (si.eType == DeviceType.NVR && NVRType.OLD_NVR == si.nvrType))
                            {
                                foreach (var camera in viewsWithShowingCamera)
                                {
                                    if (CAMERA_TYPE.Camera == camera.CamType)
                                    {
                                        send_stream_type = STREAM_TYPE.STREAM_MAIN;
                                    }
                                    else
                                    {
                                        if (CAMERA_TYPE.IPCamera == camera.CamType)
                                        {
                                            send_stream_type = stream_type;
                                        }
                                    }
                                }
                            }
                            //like NVR 1 main , 8 sub or DVR Camera 1 Main. IP Camera 2 sub. 
                            {
                                String vcmd = "";
                                // Other site types send no live command from here and only get the
                                // decoder change and replay.
                                if (si.eType == DeviceType.VSS || si.eType == DeviceType.NVR || si.eType == DeviceType.DVR)
                                {
                                    lock (si)
                                    {
                                        var strm_tp = stream_type;
                                        // A new-type NVR gets one entry for this channel, with
                                        // main promoted to both streams.
                                        if (si.eType == DeviceType.NVR && si.nvrType == NVRType.NEW_NVR)
                                        {
                                            if (strm_tp == STREAM_TYPE.STREAM_MAIN)
                                                strm_tp = STREAM_TYPE.STREAM_BOTH;///because new nvr 
                                            vcmd += String.Format("ch{0}={1}&", channelIdx + 1, (int)(strm_tp));
                                        }
                                        else
                                        {
                                            // DVR, VSS and old-type NVR rebuild entries for every
                                            // camera of the site in this view, numbered from
                                            // getSiteRealChannel plus one. Analog cameras get
                                            // main; the requested IP camera gets both or sub, and
                                            // the site's other IP cameras get sub. A requested
                                            // type outside main, both and sub leaves the command
                                            // empty.
                                            if (strm_tp == STREAM_TYPE.STREAM_MAIN || strm_tp == STREAM_TYPE.STREAM_BOTH)
                                            {
                                                foreach (var camera in viewsWithShowingCamera)
                                                {
                                                    if (CAMERA_TYPE.Camera == camera.CamType)
                                                    {//no ch idx
                                                        strm_tp = STREAM_TYPE.STREAM_MAIN;
                                                        vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp));
                                                    }
                                                    else
                                                    {
                                                        if (CAMERA_TYPE.IPCamera == camera.CamType)
                                                        {
                                                            strm_tp = STREAM_TYPE.STREAM_BOTH;
                                                            vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp));
                                                        }
                                                    }
                                                }
                                                foreach (var camera in viewsWithNonShowingCamera)
                                                {
                                                    if (camera.nSiteUID == siteUid)
                                                    {
                                                        if (CAMERA_TYPE.Camera == camera.CamType)
                                                        {
                                                            strm_tp = STREAM_TYPE.STREAM_MAIN;
                                                            vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp)); 
                                                        }
                                                        else
                                                        {
                                                            if (CAMERA_TYPE.IPCamera == camera.CamType)
                                                            {
                                                                strm_tp = STREAM_TYPE.STREAM_SUB;
                                                                vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp));
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                            else if (strm_tp == STREAM_TYPE.STREAM_SUB)
                                            {
                                                foreach (var camera in viewsWithShowingCamera)
                                                {
                                                    if (CAMERA_TYPE.Camera == camera.CamType)
                                                    {//no ch idx
                                                        strm_tp = STREAM_TYPE.STREAM_MAIN;
                                                        vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp));
                                                    }
                                                    else
                                                    {
                                                        if (CAMERA_TYPE.IPCamera == camera.CamType)
                                                        {
                                                            strm_tp = STREAM_TYPE.STREAM_SUB;
                                                            vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp));
                                                        }
                                                    }
                                                }
                                                foreach (var camera in viewsWithNonShowingCamera)
                                                {
                                                    if (camera.nSiteUID == siteUid)
                                                    {
                                                        if (CAMERA_TYPE.Camera == camera.CamType)
                                                        {
                                                            strm_tp = STREAM_TYPE.STREAM_MAIN;
                                                            vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp));
                                                        }
                                                        else if (CAMERA_TYPE.IPCamera == camera.CamType)
                                                        {
                                                            strm_tp = STREAM_TYPE.STREAM_SUB;
                                                            vcmd += String.Format("ch{0}={1}&", camera.getSiteRealChannel + 1, (int)(strm_tp));
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    // Sent even when no entry was added.
                                    SetLiveStream(siteUid, vcmd, false);
                                }
                                SetDecoder(siteUid, channelIdx, send_stream_type);
                            }
                            // Each matching camera is restarted with the stored type and the type
                            // sent to the decoder.
                            foreach (var camera in viewsWithShowingCamera)
                            {
                                camera.Play(SiteStreamInfoList[siteUid][channelIdx].StreamType, send_stream_type);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a site in this view that is playing, the live command and every channel's decoder
        /// are reapplied. A site not in this view gets a pause for all its channels instead.
        /// </summary>
        public void SetLiveStreamAndDecoder(int siteUid, bool bSetRenderTargetSize = false)
        {
            if (SiteStreamInfoList.ContainsKey(siteUid))
            {
                lock (SiteStreamInfoList[siteUid])
                {
                    SiteInfo si = SiteManager.GetSitefromUID(siteUid);
                    if (si != null && si.IsPlayed)
                    {
                        SetLiveStream(siteUid, SiteStreamInfoList[siteUid]);
                        SetDecoder(siteUid, SiteStreamInfoList[siteUid], bSetRenderTargetSize);
                    }
                }
            }
            else
            {
                PauseLiveStream(siteUid, -1);
            }
        }

        /// <summary>
        /// Passing false for the render-target flag makes SetDecoder choose STREAM_NONE. So this
        /// resends each site's live command and switches its decoders off.
        /// </summary>
        public void SetLiveStreamAndDecoder()
        {
            List<int> siteIDs = GetSiteUIDList();
            for (int i = 0; i < siteIDs.Count; i++)
            {
                SetLiveStreamAndDecoder(siteIDs[i] ,false);
            }
        }

        /// <summary>
        /// True when the camera is on the current page. In auto layout, a camera's sorted position
        /// must fall in the range from page times page size up to the next page. For example, page
        /// 1 with 4 per page accepts positions 4..7. In layouts 1 and 2 the caller's flag decides,
        /// with null treated as false, and other layouts give false.
        /// </summary>
        private bool CheckInPage(int uid, int channelIdx, bool? NonAutoLayoutValue = true)
        {
            if(!IsShowed)
                return false;
            int layout = ViewConfig.Instance.ShowedView.CurrentLayout;
            if (layout == 0)
            {
                // A camera of a site whose login has not yet bound its channel (another site's
                // live start comes first) has none to sort by: it is left out until then.
                var tmpCameraList = CameraList.Where(c => c.ChannelInfo != null).ToList();
                tmpCameraList.Sort((x, y) => {
                    return x.ChannelInfo.IndStreamServer.CompareTo(y.ChannelInfo.IndStreamServer);
                });

                int i = 0;
                foreach (CameraData camera in tmpCameraList)
                {
                    if (camera.nSiteUID == uid && camera.nChannelIdxInSite == channelIdx)
                        break;
                    ++i;
                }
                if (i >= curAutoModePage * curNumCamInOnePage && i < (curAutoModePage + 1) * curNumCamInOnePage)
                {
                    return true;
                }
            }
            else if (layout == 1 || layout == 2)
            {
                if (NonAutoLayoutValue.HasValue)
                    return NonAutoLayoutValue.Value;
            }
            return false;
        }

        /// <summary>
        /// Builds one "chN=value&amp;" entry per registered channel and sends it, except while the
        /// hybrid tab switch is in progress. Channels off the page and not selected for recording
        /// get STREAM_NONE. The default CheckInPage flag of true means browse and custom layouts
        /// treat every channel as in page.
        /// </summary>
        private void SetLiveStream(int siteUid, Dictionary<int, ChannelStreamInfo> chSetDict)
        {
            if (ViewConfig.Instance.ChangeTabInHybrid)
                return;

            String vcmd = "";
            SiteInfo si = SiteManager.GetSitefromUID(siteUid);
            if (si == null)
                return;
            lock (si)
            {
                foreach (int chIdx in chSetDict.Keys)
                {
                    var viewswithCertainCamera = CameraList.Where(c => c.nSiteUID == siteUid && c.nChannelIdxInSite == chIdx);
                    STREAM_TYPE send_strm_tp = STREAM_TYPE.STREAM_NONE;
                    // && binds tighter than ||, so this branch is old-type NVR or DVR. VSS and
                    // other types fall to the dual-stream branch below. Channels here are numbered
                    // through sSelectedListNVR.
                    if (si.eType == DeviceType.NVR && si.nvrType == NVRType.OLD_NVR || si.eType == DeviceType.DVR)
                    {
                        // With no camera of this channel in the view, the type stays STREAM_NONE.
                        // Otherwise the last matching camera sets main for analog and sub for IP.
                        foreach (var camera in viewswithCertainCamera)
                        {
                            if (CAMERA_TYPE.Camera == camera.CamType)
                                send_strm_tp = STREAM_TYPE.STREAM_MAIN;
                            else if (CAMERA_TYPE.IPCamera == camera.CamType)
                                send_strm_tp = STREAM_TYPE.STREAM_SUB;

                            if (!CheckInPage(siteUid, chIdx) && !RecordManager.Instance.IsRecordingSelected(siteUid, si.sSelectedListNVR[chIdx]))
                            {
                                send_strm_tp = STREAM_TYPE.STREAM_NONE;
                            }
                        }
                        vcmd += String.Format("ch{0}={1}&", si.sSelectedListNVR[chIdx] + 1, (int)(send_strm_tp));
                    }
                    else if (si.eType == DeviceType.NVR && si.nvrType == NVRType.NEW_NVR)
                    {
                        // New-type NVR channels request sub whenever shown or recorded.
                        send_strm_tp = STREAM_TYPE.STREAM_SUB;
                        if (!CheckInPage(siteUid, chIdx) && !RecordManager.Instance.IsRecordingSelected(siteUid, si.sSelectedListNVR[chIdx]))
                        {
                            send_strm_tp = STREAM_TYPE.STREAM_NONE;
                        }
                        vcmd += String.Format("ch{0}={1}&", chIdx + 1, (int)(send_strm_tp));
                    }
                    else
                    {
                        // Other site types request both streams when the channel supports dual
                        // streams, and main otherwise. A failing SDK query counts as no dual
                        // support. The recording check here always uses channel 0.
                        bool bIsChDual = false;
                        try
                        {
                            bIsChDual = IsChannelSupportDual(siteUid, chIdx);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("IsChannelSupportDual Exception!");
                        }

                        if (bIsChDual)
                            send_strm_tp = STREAM_TYPE.STREAM_BOTH;
                        else
                            send_strm_tp = STREAM_TYPE.STREAM_MAIN;

                        if (!CheckInPage(siteUid, chIdx) && !RecordManager.Instance.IsRecordingSelected(siteUid, 0))
                        {
                            send_strm_tp = STREAM_TYPE.STREAM_NONE;
                        }
                        vcmd += String.Format("ch{0}={1}&", chIdx + 1, (int)(send_strm_tp));
                    }
                }
            }
            SetLiveStream(siteUid, vcmd, false);
        }

        // Example : ch1=3&ch2=1&ch3=2&ch4=3&ch5=-1& ..... ch16=-1&
        private void PauseLiveStream(int siteUid, int nch)
        {
            // Old-type NVR and DVR sites get a zero entry for one selected channel, or for every
            // selected channel when nch is -1. Other types get a single "ch1=0&". This class calls
            // it only with -1.
            String vcmd = "";
            SiteInfo si = SiteManager.GetSitefromUID(siteUid);
            if (si == null)
                return;
            lock (si)
            {
                if (si.eType == DeviceType.NVR && si.nvrType == NVRType.OLD_NVR || si.eType == DeviceType.DVR)
                {
                    // Old NVR
                    if(nch != -1)
                        vcmd += String.Format("ch{0}={1}&", si.sSelectedListNVR[nch] + 1, 0);
                    else
                    {
                        for (int i = 0; i < si.sSelectedListNVR.Count; ++i)
                        {
                            vcmd += String.Format("ch{0}={1}&", si.sSelectedListNVR[i] + 1, 0);
                        }
                    }
                }
                else
                {
                    vcmd = "ch1=0&";
                }
            }
            SetLiveStream(siteUid, vcmd, false);
        }

        /// <summary>
        /// Sends a prepared channel string as CMD_SET_VIDEO_CH. Nothing is sent for a missing site,
        /// a failed login, or a command that ViewConfig declines to record as pending.
        /// </summary>
        private void SetLiveStream(int siteUid, String chSet = "", bool bBlocking = false)
        {
            SiteInfo si = SiteManager.GetSitefromUID(siteUid);
            // Bug 91: if the site login failed, we will not create liveview tab page and not start live thread
            if (si == null || !si.bLoginSuccess)
            {
                return;
            }

            if (!ViewConfig.Instance.AddSentLiveCmd(siteUid, chSet))
            {
                return;
            }
            // Paired with ChgiSentLiveCont(false) in OnCommandSent when the command's callback
            // arrives.
            ViewConfig.Instance.ChgiSentLiveCont(true);
            stSetVideoCH s = default(stSetVideoCH);
            s.sCHSet = chSet;
            s.isLive = true;

            // The struct is marshalled into unmanaged memory for the native call. That memory is
            // freed as soon as SendCommand returns, including for non-blocking sends.
            int size = Marshal.SizeOf(s);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(s, ptr, false);

            try
            {
                SiteManager.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_SET_VIDEO_CH, ptr, size, siteUid, sendCommandCallback, bBlocking);
            }
            catch (Exception e)
            {
                Console.WriteLine("SendCommand Exception");
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Goes straight to the typed overload, so every channel is closed without the display or
        /// page checks.
        /// </summary>
        private void PauseDecoder(int siteUid, Dictionary<int, ChannelStreamInfo> chSetDict)
        {
            foreach (int chIdx in chSetDict.Keys)
            {
                SetDecoder(siteUid, chIdx, STREAM_TYPE.STREAM_NONE);
            }
        }

        /// <summary>
        /// Recomputes the decoder for each registered channel of the site, passing on the
        /// render-target flag.
        /// </summary>
        private void SetDecoder(int siteUid, Dictionary<int, ChannelStreamInfo> chSetDict, bool bSetRenderTargetSize = false)
        {            
            foreach (int chIdx in chSetDict.Keys)
            {
                SetDecoder(siteUid, chIdx, bSetRenderTargetSize);
            }
        }

        /// <summary>
        /// Chooses the decoder type for one channel. It starts from the stored or auto type. Analog
        /// cameras on DVR/VSS/old-type NVR force main. It falls to STREAM_NONE when nothing is
        /// displayed, the render-target flag is off, the playback tab is selected, or the channel
        /// is off the page. The result is sent, stored, and used to restart each matching camera.
        /// </summary>
        private void SetDecoder(int siteUid, int channelIdx, bool bSetRenderTargetSize = false, bool? NonAutoLayoutValue = null)
        {
            bool bDisplay = false;
            bool bIsAutoMainStream = false;
            bool bIsChanging = false;
            IEnumerable<CameraData> cameraDatas = this.CameraList.Where(c => c.nSiteUID == siteUid && c.nChannelIdxInSite == channelIdx);
            // Any matching camera that is displayed, or is the auto main stream, sets the flag for
            // the whole channel. The auto-main check runs only when the auto-stream setting is on.
            foreach(CameraData d in cameraDatas)
            {
                DisplayContent dc = null;
                if(d != null)
                    dc = d.GetDisplayContent();
                if (!bDisplay)
                {
                    if (dc != null)
                        bDisplay = IsDisplay(dc);
                }
                if (BaseConfig<VMSConfig.VMSConfig>.Instance.IsAutoStream && !bIsAutoMainStream)
                {
                    if (dc != null)
                        bIsAutoMainStream = IsAutoMainStream(dc);
                }
                if (!bIsChanging)
                {
                    if(dc != null)
                        bIsChanging = dc._isChanging;
                }
            }
            //URO#479 Channel 1 of exit site still show 3840 if site login failed and video size is 3840
            //With this change, we will leave it STREAM_NONE until we get the new site
            STREAM_TYPE setType = GetDisplayLiveStreamType(siteUid, channelIdx, bIsAutoMainStream);
            // During shutdown or an import, no native decoder call is made and nothing is stored.
            if (MainWindow.bIsVMSClosing || TabItemVMSConfig.Instance.bIsImporting)
            {
                return;
            }
            SiteInfo si = SiteManager.GetSitefromUID(siteUid);

            if (si == null)
            {
                setType = STREAM_TYPE.STREAM_NONE;
            }
            else if (si.eType == DeviceType.DVR || si.eType == DeviceType.VSS
                || (si.eType == DeviceType.NVR && NVRType.OLD_NVR == si.nvrType))
            {
                foreach (var camera in cameraDatas)
                {//no ch idx
                    if (CAMERA_TYPE.Camera == camera.CamType)
                    {
                        setType = STREAM_TYPE.STREAM_MAIN;
                    }
                }
            }
            if (!bDisplay || !bSetRenderTargetSize || TabItemPlayback.Instance.IsTabSelected())
            {
                setType = STREAM_TYPE.STREAM_NONE;
            }
            if (!CheckInPage(siteUid, channelIdx, NonAutoLayoutValue))
            {
                setType = STREAM_TYPE.STREAM_NONE;
            }
            // The typed overload is skipped silently when the site is not registered or no longer
            // exists.
            SetDecoder(siteUid, channelIdx, setType);
            {
                if (SiteStreamInfoList.ContainsKey(siteUid))
                {
                    lock (SiteStreamInfoList[siteUid])
                    {
                        // The chosen type becomes the stored type, so a later
                        // GetDisplayLiveStreamType starts from it.
                        if (SiteStreamInfoList[siteUid][channelIdx].StreamType != setType)
                            SiteStreamInfoList[siteUid][channelIdx].StreamType = setType;
                    }
                }
                foreach (var camera in cameraDatas)
                {
                    camera.Play(SiteStreamInfoList[siteUid][channelIdx].StreamType, setType);
                }
            }
        }

        /// <summary>
        /// Applies an on or off decision to every registered channel of every site. Off recomputes
        /// without the render-target flag, so decoders close. On sets the flag, and outside auto
        /// layout also marks the channel as in page. A missing site ends the whole loop.
        /// </summary>
        public void SetAllDecodeOnOff(bool onoff)
        {
            SiteInfo si;
            foreach (int siteid in GetSiteUIDList())
            {
                si = SiteManager.GetSitefromUID(siteid);
                if (si == null)
                    return;
                foreach (int chIdx in SiteStreamInfoList[siteid].Keys)
                {
                    if (!onoff)
                    {
                        if (this.CurrentLayout == 0)
                            SetDecoder(siteid, chIdx);
                        else
                            SetDecoder(siteid, chIdx, false, false);
                    }
                    else
                    {
                        if (this.CurrentLayout == 0)
                            SetDecoder(siteid, chIdx, true);
                        else
                            SetDecoder(siteid, chIdx, true, true);
                    }
                }

            }
        }

        /// <summary>
        /// Sends the type to the native decoder as a one-based channel entry. A type whose value is
        /// 0 is sent as -1 and leaves the decoder closed. Any other type is sent as its value minus
        /// one and opens it: for example, a type of value 2 on channel 0 becomes "ch1=1&amp;".
        /// </summary>
        public void SetDecoder(int siteUid, int channelIdx, STREAM_TYPE setType)
        {
            if (!SiteStreamInfoList.ContainsKey(siteUid))
                return;
            SiteInfo si = SiteManager.GetSitefromUID(siteUid);
            if (si == null)
                return;
            string decode = "";
            int bOpen = 0;
            //Lock prevent 2 or more change decoder at once this will cause lib crash.
            lock (SetDecoderlock)
            {
                if (setType == 0)
                    decode = string.Format("ch{0}={1}&", channelIdx + 1, -1);
                else
                {
                    decode = string.Format("ch{0}={1}&", channelIdx + 1, (int)(setType - 1));
                    bOpen = 1;
                }

                IntPtr s1 = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(decode);
                try
                {
                    SetDecoderStreamType(siteUid, s1, true);
                }
                catch (Exception e)
                {
                    Console.WriteLine("View SetDecoderStreamType Exception!");
                }
                finally
                {
                    Marshal.FreeHGlobal(s1);
                }
                // DVR and old-type NVR sites keep the per-channel decoder open even when the type
                // is none.
                if (si.eType == DeviceType.DVR || (si.eType == DeviceType.NVR && NVRType.OLD_NVR == si.nvrType))
                {
                    bOpen = 1;
                }

                // SDK exceptions are only written to the console; the lock is released either way.
                try
                {   //For NVR DVR VSS new implement 
                    SetDecoderOnOffByChannel(siteUid, channelIdx, bOpen, true); 
                }
                catch (Exception e)
                {
                    Console.WriteLine("View SetDecoderOnOffByChannel Exception!");
                }
           }
        }

        /// <summary>
        /// Works out the type to decode. If the channel supports dual streams and auto stream is
        /// on, it gives main for the auto main camera and sub otherwise. If dual is supported
        /// without auto stream, the stored type stays. A channel without dual support keeps main
        /// and otherwise gets none: for example, a stored sub on a single-stream channel gives
        /// STREAM_NONE.
        /// </summary>
        private STREAM_TYPE GetDisplayLiveStreamType(int siteUid, int channelIdx, bool AutoMainStream)
        {
            // An empty site dictionary gives STREAM_NONE before any lookup.
            if (SiteStreamInfoList.Count == 0)
                return STREAM_TYPE.STREAM_NONE;

            STREAM_TYPE strType = SiteStreamInfoList[siteUid][channelIdx].StreamType;
            bool bIsDual = false;
            try
            {
                bIsDual = IsChannelSupportDual(siteUid, channelIdx);
            }
            catch (Exception e)
            {
                Console.WriteLine("IsChannelSupportDual Exception!");
            }
            if(bIsDual)
            {
                if (BaseConfig<VMSConfig.VMSConfig>.Instance.IsAutoStream)
                {
                    if (AutoMainStream)
                    {// Only 1 video, set main stream
                        strType = STREAM_TYPE.STREAM_MAIN;
                    }
                    else
                    {// set sub stream
                        strType = STREAM_TYPE.STREAM_SUB;
                    }
                }
            }
            else
            {
                if (strType == STREAM_TYPE.STREAM_MAIN)
                {// Only 1 video, set main stream
                    strType = STREAM_TYPE.STREAM_MAIN;
                }
                else
                {
                    strType = STREAM_TYPE.STREAM_NONE;
                }
            }
            return strType;
        }

        #endregion

        /// <summary>
        /// Taken around the nViewIdx assignments in SiteChannelListChanged.
        /// </summary>
        private object CamViewidxLock = new object();

        /// <summary>
        /// Each View instance has its own lock object, so it orders the decoder calls made through
        /// one view.
        /// </summary>
        private object SetDecoderlock = new object();

        /// <summary>
        /// True when the display content's slot lies inside the showed span. Live content is
        /// checked against CurrentSpans. Other content is checked against the hybrid or showed
        /// view's layout spans, which are read on the UI thread and block the caller. Auto layout
        /// counts every such content as shown.
        /// </summary>
        public bool IsDisplay(DisplayContent dc)
        {
            if (dc == null)
                return false;

            // A hidden view has nothing displayed, so every decoder of the view falls to
            // STREAM_NONE through SetDecoder.
            if (!IsShowed)
                return false;

            List<SplitSpan> ssp = null;
            if (dc._currentType == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE)
                ssp = this.CurrentSpans;
            else
            {
                if(ViewConfig.Instance.ChangeTabInHybrid)
                {
                    if (ViewConfig.Instance.HybridView.CurrentLayout == 0)
                        return true;
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ssp = ViewConfig.Instance.HybridView.GetLayoutSpans(ViewConfig.Instance.HybridView.CurrentLayout);
                    }));
                }
                else
                {
                    if (ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex == 0)
                        return true;
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ssp = ViewConfig.Instance.ShowedView.GetLayoutSpans(ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex);
                    }));
                }
            }
            if (ssp == null || 0 == ssp.Count)
                return false;
            // A content type equal to 0 picks the span through ModeComboIdx; any other type uses
            // the first SpanPreviousIndex entry.
            int nIndexMode = (dc._currentType == 0) ? this.ModeComboIdx : 0;
           
            // The slot is measured from SplitFirstIndex. For example, with first index 4 and a
            // 9-cell span, slots 4..12 are displayed. In split_1 only slot 4 would be. A minimized
            // view displays nothing.
            if(!isMinimized && dc.nViewOrder >= this.SplitFirstIndex)
                return (dc.nViewOrder - this.SplitFirstIndex < (eSpiltMode.split_1 == this.SplitMode ? 1 : ssp[SpanPreviousIndex[nIndexMode]].span.Count));
            return false;
        }

        /// <summary>
        /// A content is the auto main stream only in single-split mode, and only when it is
        /// displayed.
        /// </summary>
        public bool IsAutoMainStream(DisplayContent dc)
        {
            if (dc == null)
                return false;

            return ((eSpiltMode.split_1 == this.SplitMode) && this.IsDisplay(dc));
        }

        /// <summary>
        /// Passes the playback flag to the display content of every camera from that site that has
        /// one.
        /// </summary>
        public void ChangeSiteStatus(int siteUid, bool bPbPlaying)
        {
            var cameraDatas = _cameraList.Where(c => c.nSiteUID == siteUid);
            foreach (var camera in cameraDatas)
            {
                DisplayContent dc = null;
                if(camera != null)
                    dc = camera.GetDisplayContent();
                if(dc != null)
                    dc.ChangeStatus(bPbPlaying); 
            }
        }
        /// <summary>
        /// Maps a layout number to its span list. -1 is treated as auto, and any other unknown
        /// value gives null.
        /// </summary>
        public List<SplitSpan> GetLayoutSpans(int layout)
        {
            switch((DisplayGrid.LayoutMode)layout)
            {
                case DisplayGrid.LayoutMode.Auto:
                    return this.AutoSplitSpans;
                case DisplayGrid.LayoutMode.Browse:
                    return this.BrowseSplitSpans;
                case DisplayGrid.LayoutMode.Custom:
                    return this.CustomSplitSpans;
                default:
                    if (layout == -1)
                        return this.AutoSplitSpans;
                    return null;
            }
        }

        /// <summary>
        /// Uses the cached CurrentLayout, and unknown layouts give null.
        /// </summary>
        public List<SplitSpan> GetLayoutSpans()
        {
            switch ((DisplayGrid.LayoutMode)this.CurrentLayout)
            {
                case DisplayGrid.LayoutMode.Auto:
                    return this.AutoSplitSpans;
                case DisplayGrid.LayoutMode.Browse:
                    return this.BrowseSplitSpans;
                case DisplayGrid.LayoutMode.Custom:
                    return this.CustomSplitSpans;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The key-to-index maps for the cached CurrentLayout. Unknown layouts give null.
        /// </summary>
        public List< Dictionary<String, int> > GetUidMap()
        {
            switch ((DisplayGrid.LayoutMode)this.CurrentLayout)
            {
                case DisplayGrid.LayoutMode.Auto:
                    return this.AutoUidIndexMap;
                case DisplayGrid.LayoutMode.Browse:
                    return this.BrowseUidIndexMap;
                case DisplayGrid.LayoutMode.Custom:
                    return this.CustomUidIndexMap;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Returns the view's own lists in Auto, Browse, Custom order, so adding to them changes
        /// the view. Clone relies on this.
        /// </summary>
        public List<List< Dictionary<String, int> > > GetAllMaps()
        {
            List<List<Dictionary<String, int> > > _UiMaps = new List<List<Dictionary<String, int> >>()
            {
            this.AutoUidIndexMap,
            this.BrowseUidIndexMap,
            this.CustomUidIndexMap
            };
            return _UiMaps;
        }

        /// <summary>
        /// The span lists themselves in Auto, Browse, Custom order, not copies.
        /// </summary>
        public List<List<SplitSpan> > GetAllSpans()
        {
            List<List<SplitSpan> > _spans = new List<List<SplitSpan> >() {
                this.AutoSplitSpans,
                this.BrowseSplitSpans,
                this.CustomSplitSpans
            };
            return _spans;
        }
        /// <summary>
        /// Layout 2 reads the browse intervals and layout 1 the custom intervals. Any other layout
        /// starts at 0, which is how the auto layout shows from its first camera.
        /// </summary>
        public int GetStartCamIntervalValue(int layout, int idx)
        {
            switch (layout)
            {
                case 2:
                    return this.BrowseStartCamInterval[idx];
                case 1:
                    return this.CustomStartCamInterval[idx];
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Removes the interval for that span index in browse (2) or custom (1) only.
        /// </summary>
        public void RemoveCamStartInterval(int layout, int sIdx)
        {
            switch (layout)
            {
                case 2:
                    this.BrowseStartCamInterval.RemoveAt(sIdx);
                    break;
                case 1:
                    this.CustomStartCamInterval.RemoveAt(sIdx);
                    break;
                default:
                    break;
            }
        }

        //Browse button / grid mouse down Methods--------
        public void BrowseDisplayUIElements(DisplayContent dc)
        {
            // Puts browse-control buttons on a display content. The button on the previously
            // marked content is removed first. With no browse display yet, a "set as browse"
            // button is added. On the current browse main slot a cancel button replaces it. The
            // content is always recorded as the one holding the button.
            View SelectedView = ViewConfig.Instance.ShowedView;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx];
            SplitSpan ssp = SelectedView.BrowseSplitSpans[nIdxinOldMode];
            if (ssp.PreviousDisplayContent != null)
            {
                ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
                foreach (DisplayContent dc_tmp in ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList())
                {
                    if (dc_tmp.nViewOrder == ssp.PreviousDisplayContent && ssp.PreviousDisplayContent != null)
                    {
                        Button btn_tmp = UIFunctions.FindVisualChild<Button>(dc_tmp.MotionWindowCanvas);
                        if (btn_tmp != null)
                            dc_tmp.MotionWindowCanvas.Children.Remove(btn_tmp);
                    }
                }
            }
            if (!ssp.HasBrowseDisplay)
            {

                Button btn = new Button();
                // Button size and font follow the space on the content. It is placed at 1.8/5 of
                // the content's width, so a 500-wide content puts it 180 from the left.
                if (dc.IsEnoughSplace())
                {
                    btn.Height = dc.GetBigSize();
                    btn.FontSize = 12.0;
                }
                else
                {
                    btn.Height = dc.GetSmallSize();
                    btn.FontSize = 9.0;
                }

                // The label and tooltip come from the "SetAsBrowseStrStr" application resource.
                btn.ToolTip = Application.Current.FindResource("SetAsBrowseStrStr") as string;
                btn.Content = Application.Current.FindResource("SetAsBrowseStrStr") as string;
                btn.Click += dc.SetBrowseDisplay;
                btn.HorizontalAlignment = HorizontalAlignment.Center;
                dc.MotionWindowCanvas.Children.Add(btn);
                Canvas.SetLeft(btn, dc.ActualWidth / 5 * 1.8);
            }
            else if (dc.nViewOrder == ssp.BrowseDC_idx.Value)
            {
                Button btn_tmp = UIFunctions.FindVisualChild<Button>(dc.MotionWindowCanvas);
                if (btn_tmp != null)
                    dc.MotionWindowCanvas.Children.Remove(btn_tmp);
                Button btn = new Button();
                if (dc.IsEnoughSplace())
                {
                    btn.Height = dc.GetBigSize();
                    btn.FontSize = 12.0;
                }
                else
                {
                    btn.Height = dc.GetSmallSize();
                    btn.FontSize = 9.0;
                }
                btn.Content = "Cancel browse display";

                btn.Click += dc.CancelBrowseDisplay;
                btn.HorizontalAlignment = HorizontalAlignment.Center;
                dc.MotionWindowCanvas.Children.Add(btn);
                Canvas.SetLeft(btn, dc.ActualWidth / 5 * 1.8);
            }
            ssp.PreviousDisplayContent = dc.nViewOrder;
        }

        /// <summary>
        /// Handles a click in browse mode. The main slot is reset. A click on a camera returns the
        /// previously clicked cell to its sub stream, requests both streams for new-type NVR or
        /// IP-camera sites, and plays the clicked channel's main stream in the main slot. A click
        /// on an empty cell only restores the previous cell. Either way the clicked slot is
        /// remembered.
        /// </summary>
        public void PlayBrowse_MouseDownOnDisplayGrid(DisplayContent dc)
        {
            View SelectedView = ViewConfig.Instance.ShowedView;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx];
            SplitSpan slsp = SelectedView.BrowseSplitSpans[nIdxinOldMode];
            int? nMainStreamNo = slsp.BrowseDC_idx;
            int? nSubStreamNo = slsp.preBrowseIdx;
            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();

            //drag the camera to browse principal , or release the camera
            if (dc == null)
                return;
            // Reset runs before the new choice, so the main slot never shows the old and new
            // camera together.
            if (nMainStreamNo != null)
            {
                ((dgList[nMainStreamNo.Value] as DisplayContent)).Reset();
            }
            if (dc.GetSiteInfo() != null)
            {
                DisplayContent nowMDC = nMainStreamNo != null ? dgList[nMainStreamNo.Value] as DisplayContent : null;

                if (nSubStreamNo != null)
                {
                    DisplayContent prevSDC = dgList[nSubStreamNo.Value] as DisplayContent;
                    SiteInfo si_tmp = prevSDC.GetSiteInfo();
                    if (si_tmp != null)
                    {
                        ViewConfig.Instance.ShowedView.SetStreamDecoder(prevSDC.SiteUid, prevSDC.ChannelIdx, STREAM_TYPE.STREAM_SUB);
                        prevSDC.Play(si_tmp.UID, prevSDC.GetChannlIdx(), prevSDC.chSetStreamType);
                    }
                }

                SiteInfo si = SiteManager.GetSitefromUID(dc.SiteUid);
                if (si == null)
                {
                    return;
                }

                if ((si.eType == DeviceType.NVR && si.nvrType == NVRType.NEW_NVR) || si.eType == DeviceType.IPcam)
                {
                    //new NVR need both stream also IP
                    ViewConfig.Instance.ShowedView.SetStreamDecoder(dc.SiteUid, dc.ChannelIdx, STREAM_TYPE.STREAM_BOTH);
                }
                // Move camera dc to Principal_DC view
                if (nowMDC != null)
                {
                    // The clicked cell gives up its main-stream render target before the main slot
                    // takes that stream.
                    dc.ReleaseRenderTarget(STREAM_TYPE.STREAM_MAIN);
                    nowMDC.Play(dc.GetSiteInfo().UID, dc.GetChannlIdx(), STREAM_TYPE.STREAM_MAIN);
                }
                slsp.preBrowseIdx = dc.nViewOrder;
                return;
            }
            else
            {
                if (nSubStreamNo != null)
                {
                    DisplayContent prevSDC = dgList[nSubStreamNo.Value] as DisplayContent;
                    if (prevSDC.GetSiteInfo() != null)
                    {
                        ViewConfig.Instance.ShowedView.SetStreamDecoder(prevSDC.SiteUid, prevSDC.ChannelIdx, STREAM_TYPE.STREAM_SUB);
                        prevSDC.Play(prevSDC.GetSiteInfo().UID, prevSDC.GetChannlIdx(), prevSDC.chSetStreamType);
                    }
                }
            }
            slsp.preBrowseIdx = dc.nViewOrder;
        }
        //Play the DC in "Browse" mode
        public void PlayBrowse(DisplayContent tmp)
        {
            // Plays the given content's channel main stream in the browse main slot. A main slot
            // must already be set, because the nullable index is read with Value.
            View SelectedView = ViewConfig.Instance.ShowedView;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx];
            int? nMainStreamNo = SelectedView.BrowseSplitSpans[nIdxinOldMode].BrowseDC_idx;
            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
            DisplayContent nowMDC = dgList[nMainStreamNo.Value] as DisplayContent;

            nowMDC.Play(tmp.SiteUid, tmp.GetChannlIdx(), STREAM_TYPE.STREAM_MAIN);
        }

        public void BrowseMode_BackToSplit1(DisplayContent MouseDownDC)
        {
            // Needs both a main slot and a last clicked cell. The main slot is reset and then
            // replays that cell's channel on main, while the cell itself plays sub. Both streams
            // are requested first for new-type NVR and IP-camera sites.
            View SelectedView = ViewConfig.Instance.ShowedView;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx];
            int? nMainStreamNo = SelectedView.BrowseSplitSpans[nIdxinOldMode].BrowseDC_idx;
            int? nSubStreamNo = SelectedView.BrowseSplitSpans[nIdxinOldMode].preBrowseIdx;
            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
            if (nMainStreamNo == null || nSubStreamNo == null)
                return;

            DisplayContent mdc = (dgList[nMainStreamNo.Value] as DisplayContent);
            mdc.Reset();
            DisplayContent sdc = dgList[nSubStreamNo.Value] as DisplayContent;

            if (sdc.GetSiteInfo() == null)
                return;
            SiteInfo si = SiteManager.GetSitefromUID(sdc.SiteUid);
            if ((si.eType == DeviceType.NVR && si.nvrType == NVRType.NEW_NVR) || si.eType == DeviceType.IPcam)
            {
                SetStreamDecoder(sdc.SiteUid, sdc.ChannelIdx, STREAM_TYPE.STREAM_BOTH);
            }
            mdc.Play(sdc.GetSiteInfo().UID, sdc.GetChannlIdx(), STREAM_TYPE.STREAM_MAIN);
            sdc.Play(sdc.GetSiteInfo().UID, sdc.GetChannlIdx(), STREAM_TYPE.STREAM_SUB);
        }

        //action of btn "BrwClearAll"
        public void BrowseModeClearAll()
        {
            // The span is chosen through the Browse entry of SpanPreviousIndex. Nothing happens
            // when there are no browse spans or no main slot.
            View SelectedView = ViewConfig.Instance.ShowedView;
            if (SelectedView.BrowseSplitSpans == null || SelectedView.BrowseSplitSpans.Count == 0)
                return;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[(int)DisplayGrid.LayoutMode.Browse];
            int? nMainStreamNo = SelectedView.BrowseSplitSpans[nIdxinOldMode].BrowseDC_idx;
            if (nMainStreamNo == null)
                return;
            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
            var mdc = (dgList[nMainStreamNo.Value] as DisplayContent);
            mdc.Reset();
        }

        public void BrowseModeReplay()
        {
            // Restarts the browse main slot on whatever channel it holds, using the sub stream.
            // The span is picked through the Browse entry of SpanPreviousIndex.
            View SelectedView = ViewConfig.Instance.ShowedView;
            int nIdxinOldMode = SelectedView.SpanPreviousIndex[SelectedView.ModeComboIdx];
            int? nMainStreamNo = SelectedView.BrowseSplitSpans[SelectedView.SpanPreviousIndex[(int)DisplayGrid.LayoutMode.Browse]].BrowseDC_idx;
            if (nMainStreamNo == null)
                return;
            ReadOnlyCollection<UIElement> dgList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
            var mdc = (dgList[nMainStreamNo.Value] as DisplayContent);

            mdc.Play(mdc.SiteUid, mdc.GetChannlIdx(), STREAM_TYPE.STREAM_SUB);
        }
        //-------------------------

        #region StartLive Callback
        private void OnStartLiveReturn(int uid, int iRet)
        {
            //Connect success call OnStartLiveReturn(uid , iRet = 1);
            //Connect fail OnStartLiveReturn(uid , iRet = -1);
            //Disconnect OnStartLiveReturn(uid , iRet = 0);
            // In hybrid mode the hybrid view's camera list is rewritten on the UI thread
            // (ViewManagement.RefillHybridView), so the readers below run there too.
            if (ViewConfig.Instance.bIsHybrid && !Application.Current.Dispatcher.CheckAccess())
            {
                // The call is re-posted asynchronously and this invocation returns at once, so the
                // body runs only on the UI thread in hybrid mode.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => OnStartLiveReturn(uid, iRet)));
                return;
            }
            SiteInfo si = SiteManager.GetSitefromUID(uid);
            if (si != null)
            {
                // Only a positive result marks the site as playing. Zero and negative results
                // clear the flag, and SetLiveStreamAndDecoder then skips the site.
                si.IsPlayed = (0 < iRet);
                if (si.IsPlayed && !MainWindow.bIsVMSClosing)
                {
                    // The full reapply passes the render-target flag, so displayed, in-page
                    // channels get real stream types after connecting.
                    SetLiveStreamAndDecoder(uid, true);
                    if (ViewConfig.Instance.bIsHybrid && ViewName != "Hybrid View")
                    {
                        // In hybrid mode the same result is forwarded to the ViewList entry at
                        // index 1, unless this view is named "Hybrid View". The name check means
                        // that view does not forward again.
                        ViewConfig.Instance.ViewList[1].OnStartLiveReturn(uid, iRet);
                    }
                }
            }
        }
        #endregion

        #region SendCommand Callback
        /// <summary>
        /// Only CMD_SET_VIDEO_CH is acted on. It clears the pending entry using the channel string
        /// the SDK echoes back, and lowers the pending count whether or not the command succeeded.
        /// A success also queues a recording schedule check.
        /// </summary>
        private void OnCommandSent(IntPtr pParam, int uid, int cmdType, bool bResult, IntPtr retInfo, int error_no)
        {
            COMMAND_TYPE cmd = (COMMAND_TYPE)cmdType;
            if (bResult == false && cmd != COMMAND_TYPE.CMD_SET_VIDEO_CH)//is set live will forbid false.
                return;

            stSetVideoCH setVCh;
            switch (cmd)
            {
                case COMMAND_TYPE.CMD_SET_VIDEO_CH:
                    {
                        if (retInfo != IntPtr.Zero)
                        {
                            setVCh = (stSetVideoCH)Marshal.PtrToStructure(retInfo, typeof(stSetVideoCH));
                            ViewConfig.Instance.RemoveSentLiveCmd(uid, setVCh.sCHSet);
                        }
                        ViewConfig.Instance.ChgiSentLiveCont(false);
                        if (bResult)
                            RecordManager.Instance.PushRecordTask(RecordManager.WorkingType.CheckSchedule);
                    }
                    break;
            }
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Raised for the bound properties, including the "CameraListChanged" notification that has
        /// no matching property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot make it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        

    }
}
