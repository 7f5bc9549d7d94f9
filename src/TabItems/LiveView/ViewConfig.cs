/*
 * Keeps the live-view layouts (View objects) as one shared list, tracks which of them is on
 * screen, and persists the list to ViewConfig.json through fastJSON. A view switch starts when a
 * View's IsShowed flag changes. The list's ListChanged handler then calls SetCurShowView, which
 * rebuilds the display panes, turns decoding off for the old view's sites and on for the new
 * one's, and updates ShowedView. Camera selection follows one of two paths: a normal path keyed by
 * pane index or site and channel, and a hybrid path that matches cameras by field values.
 * CreateDefaultView or LoadSetting must run before ShowedView or ViewList are read. Pending live
 * commands per site UID are tracked under their own lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using fastJSON;
using System.Windows.Controls;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;
using VMS.TextItems;
using static VMS.CustomizeUtility.UIFunctions;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// Accessed through Instance; the public constructor does not stop other instances, but
    /// GetTotalCamCount, bAutoMode and several selection paths read Instance rather than this.
    /// </summary>
    public class ViewConfig : INotifyPropertyChanged
    {
        #region [Property-related Variable]
        /// <summary>
        /// Captured when the object is built, so the instance must be created after the main window
        /// exists; FindResource below throws when a key is not found there.
        /// </summary>
        private readonly FrameworkElement ResourceObject = Application.Current.MainWindow;
        /// <summary>
        /// Store the location of ViewConfig.json
        /// </summary>
        private readonly string sSettingPath = string.Concat(MainWindow.sSettingFolder, @"\ViewConfig.json");
        #endregion

        /// <summary>
        /// Only the live-command bookkeeping is set up here; ViewList and ShowedView stay null
        /// until CreateDefaultView or LoadSetting runs.
        /// </summary>
        public ViewConfig()
        {
            _SentLiveLock = new object();
            sentLiveCmdCheckList = new Dictionary<int, List<string>>();
        }

        /// <summary>
        /// Dirty flag: ViewList_ListChanged sets it on every list change, and SaveSetting writes
        /// only while it is true and clears it first.
        /// </summary>
        private bool bInfoChanged;
        #region [Property]
        private static readonly object _lockObj = new object();
        private static ViewConfig _instance;
        /// <summary>
        /// Lazy creation with a check outside and inside the lock, so the lock is only taken while
        /// no instance exists yet.
        /// </summary>
        public static ViewConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        // Re-checked inside the lock so a thread that waited does not replace an
                        // instance another thread created meanwhile.
                        _instance = _instance ?? new ViewConfig();
                    }
                }
                return _instance;
            }
        }
        private string _defaultName = "";

        private BindingList<View> _viewList;
        /// <summary>
        /// The value is dereferenced at once, so assigning null throws; every new list gets the
        /// handler that drives view switching and the dirty flag.
        /// </summary>
        public BindingList<View> ViewList
        {
            get { return _viewList; }
            set
            {
                // The handler is detached from the previous list so edits to a discarded list no
                // longer switch views or mark the settings dirty.
                if(_viewList != null)
                {
                    _viewList.ListChanged -= ViewList_ListChanged;
                }
                _viewList = value;
                _viewList.RaiseListChangedEvents = true;
                _viewList.ListChanged += ViewList_ListChanged;    // *這一句會、要與 List 新增的那一項一起看，才會如預期地 event 被接往
                // A list read again (an import) brings its own Hybrid View entry.
                if (HybridView != null)
                    HybridView = _viewList.FirstOrDefault(x => x.ViewName == "Hybrid View");
            }
        }

        /// <summary>
        /// Changed only by SetCurShowView and RefreshShowView; ViewList_ListChanged compares
        /// against it to tell a real switch from its own echo.
        /// </summary>
        private View _showedView;
        /// <summary>
        /// Returns ShowedView
        /// </summary>
        public View ShowedView
        {
            get { return _showedView; }
        }
        private CameraData _SelectedCamera;
        /// <summary>
        /// Raises PropertyChanged on every assignment, including assigning the value already held.
        /// </summary>
        public CameraData SelectedCamera
        {
            set { _SelectedCamera = value; OnPropertyChanged("SelectedCamera"); }
            get { return _SelectedCamera; }
        }

        /// <summary>
        /// Assigned from outside; most uses here check it for null, so view logic can run before
        /// the grid exists.
        /// </summary>
        public DisplayGrid pDisPlayGrid;
        private ViewManagement pViewManagement; //*不需要監聽他
        public OrderedDictionary RecordNumber;
        public int ChangedViewIdx;
        public int insertPos;

        public string DefaultName
        {
            get { return _defaultName; }
            set { _defaultName = value; OnPropertyChanged("DefaultName"); }
        }

        /// <summary>
        /// The ViewList setter only replaces this when it is already non-null, looking the entry up
        /// by the exact name "Hybrid View".
        /// </summary>
        public View HybridView;
        /// <summary>
        /// Per view, maps each camera to its slot number; the hybrid selection path reads the
        /// HybridView entry to turn a pane and page into a camera.
        /// </summary>
        public Dictionary<View, Dictionary<CameraData, int>> DictViewCamIdx;
        /// <summary>
        /// Chooses the hybrid branches in SetCurShowView and the SetCurSelCamera overloads, which
        /// handle decoding and camera matching differently.
        /// </summary>
        public bool bIsHybrid;
        public bool bpreviousHybrid;
        /// <summary>
        /// When set, bAutoMode reads the layout of HybridView instead of ShowedView.
        /// </summary>
        public bool ChangeTabInHybrid;

        //For Emap import
        public Border EmapControl;
        public Border EmapPicView;
        public Canvas EmapCanvas;
        #endregion

        #region
        /// <summary>
        /// One lock guards both the sent-live counter and the pending-command map, so the counter
        /// and map methods never run at the same time.
        /// </summary>
        private object _SentLiveLock;
        private int _iSentLiveCount;
        private Dictionary<int, List<string>> sentLiveCmdCheckList;
        #endregion

        #region [Events]
        public event PropertyChangedEventHandler PropertyChanged;
        // Create the OnPropertyChanged method to raise the event
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// BindingList reports ItemChanged with a property descriptor when an item raises
        /// PropertyChanged, so this reacts only to a View's IsShowed changing; all other list
        /// changes just mark the settings dirty.
        /// </summary>
        public void ViewList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.PropertyDescriptor != null
                && "IsShowed".Equals(e.PropertyDescriptor.Name))
            {
                var viewList = sender as BindingList<View>;
                // Needs _showedView to be set. Clearing the old view's flag below fires this
                // handler again for the old view, which equals _showedView at that moment, so the
                // guard stops it from recursing.
                if(viewList != null && !_showedView.Equals(viewList[e.NewIndex]))
                {
                    _showedView.IsShowed = false;
                    View oldShowView = ShowedView;
                    oldShowView.SetAllDecodeOnOff(false); // 先把前一個 View 中的 camera decode 關掉
                    SetCurShowView(viewList[e.NewIndex]);
                    string oldView = null, newView = null;
                    // The log names the old view with a " View" suffix and the new one without it;
                    // for example, an old "Lobby" becomes "Lobby View".
                    if (!oldShowView.ViewName.Contains("View"))
                        oldView = oldShowView.ViewName + " View";
                    else
                        oldView = oldShowView.ViewName;

                    // Cuts at the first "View" and drops the character before it: "Hybrid View"
                    // gives IndexOf 7, a length of 6, and so "Hybrid"; a name starting with "View"
                    // gives an empty string because of Math.Max.
                    if (viewList[e.NewIndex].ViewName.Contains("View"))
                        newView = viewList[e.NewIndex].ViewName.Substring(0, Math.Max(0, viewList[e.NewIndex].ViewName.IndexOf("View") - 1));
                    else
                        newView = viewList[e.NewIndex].ViewName;

                    PrintOperatorLog(null, String.Format(FindResource("ChangeX0toX1ViewStr"), oldView, newView));
                }
            }
            // Set for any change, including additions, removals and the IsShowed echoes, so the
            // next SaveSetting writes.
            bInfoChanged = true;
        }
        public ViewManagement GetViewManagement()
        {
            return pViewManagement;
        }

        /// <summary>
        /// Counts cameras over every view except the one named exactly "Hybrid View", so cameras
        /// placed there are not counted twice.
        /// </summary>
        public int GetTotalCamCount()
        {
            int nCount = 0;
            foreach (var v in Instance.ViewList)
            {
                if (v.ViewName != "Hybrid View")
                    nCount += v.CameraList.Count;
            }
            return nCount;
        }

        #region[Set functions]
        /// <summary>
        /// return resource string
        /// </summary>
        /// <param name="sKey">key of the resource</param>
        /// <returns></returns>
        private string FindResource(string sKey)
        {
            // The cast throws when the resource exists but is not a string.
            return (string)ResourceObject.FindResource(sKey);
        }
        #endregion

        #region[Display - Run]
        /// <summary>
        /// True when the relevant view's CurrentLayout is 0; it reads HybridView while
        /// ChangeTabInHybrid is set and ShowedView otherwise.
        /// </summary>
        public bool bAutoMode
        {
            get
            {
                if (ChangeTabInHybrid)
                    return Instance.HybridView.CurrentLayout == 0;
                else
                    return Instance.ShowedView.CurrentLayout == 0;
            }
        }
        #endregion

        #region[ViewConfig initiation function]
        /// <summary>
        /// Builds a fresh list through the ViewList setter so the handler is attached, then adds
        /// the default view as shown and "Hybrid View" at index 1.
        /// </summary>
        public void CreateDefaultView()
        {
            ViewList = new BindingList<View>();
            // TryFindResource returns null for a missing key, and concatenating null adds nothing,
            // so a missing resource only shortens the name.
            DefaultName = (string)Application.Current.TryFindResource("CameraStr")
                + " " + (string)Application.Current.TryFindResource("ViewStr");
            ViewList.Add(new View(DefaultName) { IsShowed = true });
            // Adding raises ItemAdded rather than ItemChanged, so neither addition starts a view
            // switch; they do mark the settings dirty.
            ViewList.Add(new View("Hybrid View") { IsShowed = false });
            // bInitial skips the layout and decoding steps, which need a previous view that does
            // not exist yet.
            SetCurShowView(ViewList[0], true);
        }

        /// <summary>
        /// Re-derives the shown view from the flags after an import; First throws if no view has
        /// IsShowed set.
        /// </summary>
        public void RefreshShowView()
        {
            _showedView = _viewList.First(x => x.IsShowed);
            OnPropertyChanged("ShowedView");
            
            // Pane binding and the site refresh happen only once the display grid exists; the
            // stream reset and reference pass at the end run either way.
            if (pDisPlayGrid != null) 
            {
                ReadOnlyCollection<UIElement> displayContentList = this.pDisPlayGrid.splitToolbar.GetDisplayContentList();
                
                #region [Rebind site - display after import setting]
                foreach (var cam in ShowedView.CameraList)
                {
                    // A camera is bound to a pane only if its index is below both UIViewNum and
                    // the view's PageSplitMode; with a PageSplitMode of 4, a camera at index 5
                    // keeps no pane.
                    if(cam.nViewIdx < MainWindow.UIViewNum)
                        if(cam.nViewIdx<(int)ShowedView.PageSplitMode)
                            cam.SetReference(SiteManager.GetSitefromUID(cam.nSiteUID),
                            displayContentList[cam.nViewIdx] as DisplayContent, true);

                    ShowedView.AddSiteKey(cam);
                }
                #endregion

                // Marks every known site as living, not only the sites used by the shown view.
                foreach (SiteInfo site in SiteManager.GetSiteList())
                {
                    SiteManager.UpdateLivingSite(site.UID, true);
                }
                pDisPlayGrid.EnableAudio = _showedView.bAudio;
            }

            // The shown view's cameras get STREAM_NONE. Then every camera of every view, including
            // the shown one, goes through SetReference with no display content and is registered
            // with AddSiteKey.
            foreach (var view in _viewList)
            {
                if (view.IsShowed == true)
                    view.CameraList.ToList().ForEach(x => x.StreamType = CMSSDK.STREAM_TYPE.STREAM_NONE);
                foreach (CameraData cam in view.CameraList)
                {
                    cam.SetReference(SiteManager.GetSitefromUID(cam.nSiteUID), null, false);
                    view.AddSiteKey(cam);
                }
            }
        }
        #endregion

        #region[ View - Functions ]
        /// <summary>
        /// Set target ShowedView, than modify where changed.
        /// </summary>
        /// <param name="NewShowView">If set is true, modified to the specific~</param>
        public void SetCurShowView(View NewShowView, bool bInitial = false)
        {
            // Switches the screen to NewShowView. With bInitial false, it rebuilds the panes from
            // the view's last layout mode, binds cameras to panes and moves decoding from the old
            // view's sites to the new ones. Either way it then sets ShowedView and the mode combo.
            if (!bInitial)
            {
                #region [Layout Process]

                // LastMode selects the list of layout spans; SpanPreviousIndex at that mode picks
                // which span sets the pane count.
                List<SplitSpan> spanlist = NewShowView.GetLayoutSpans((int)NewShowView.LastMode);
                if (pDisPlayGrid != null)
                {
                    ReadOnlyCollection<UIElement> displayContentList;
                    pDisPlayGrid.EnableAudio = NewShowView.bAudio;

                    #region[Init new ViewConfig time0411]
                    // A view that has never had a layout gets one generated from its suitable
                    // split mode, so the span lookup below has something to index.
                    if (spanlist.Count == 0)
                        spanlist.Add(UIFunctions.CreateSplitSpan(NewShowView.GetSuitableSplitMode(), "New Layout"));

                    // Seeds an empty UID-to-index map so later map lookups on a new view find an
                    // entry.
                    if (NewShowView.GetUidMap().Count == 0)
                    {
                        Dictionary<string, int> item = new Dictionary<string, int>();
                        NewShowView.GetUidMap().Add(item);
                    }
                    #endregion

                    pDisPlayGrid.editBtn.IsChecked = false;
                    // The number of panes created equals the number of cells in the chosen span.
                    if (spanlist.Count != 0)
                        pDisPlayGrid.splitToolbar.AddDisplayContentList(spanlist[NewShowView.SpanPreviousIndex[(int)NewShowView.LastMode]].span.Count);

                    // clear selection and render icon
                    foreach (CameraData _cam in _showedView.CameraList)
                        _cam.UpdateDisplayContent(true);


                    #region [Set Reference]
                    displayContentList = pDisPlayGrid.splitToolbar.GetDisplayContentList();

                    // The break relies on CameraList being sorted by nViewIdx, which
                    // AddCameraToView and SwapView keep; every camera after the first one past the
                    // last pane is also past it.
                    foreach (CameraData cam in NewShowView.CameraList)
                    {
                        if (cam.nViewIdx >= displayContentList.Count)
                            break;
                        if (cam.nViewIdx < MainWindow.UIViewNum)
                            cam.SetReference(SiteManager.GetSitefromUID(cam.nSiteUID),
                            displayContentList[cam.nViewIdx] as DisplayContent, true);
                    }
                    #endregion
                }
                #endregion
                #region[Decoding Process]
                // Both lists are read while _showedView still refers to the old view, which is why
                // the assignment comes after this block.
                List<int> oldUIDList = _showedView.GetSiteUIDList();
                List<int> newUIDList = NewShowView.GetSiteUIDList();

                // clear selection and render icon
                foreach (CameraData _cam in _showedView.CameraList)
                    _cam.UpdateDisplayContent(true);

                // Clear Hybrid View CameraList for last Change Tab in Hybrid Mode
                if (!Instance.bIsHybrid && Instance.HybridView != null)
                {
                    Instance.HybridView.CameraList.Clear();
                }

                // Stop old decoding and start new decoding
                if (!bIsHybrid)
                {
                    foreach (int uid in oldUIDList)
                        NewShowView.SetLiveStreamAndDecoder(uid, false); // "decode off" process

                    foreach (int uid in newUIDList)
                        NewShowView.SetLiveStreamAndDecoder(uid, true); // "decode on" process
                }
                else // *hybrid
                {
                    foreach (int uid in newUIDList)
                        NewShowView.SetLiveStreamAndDecoder(uid, true); // "decode on" process
                }
                // Runs after decoding has started so the new view's panes are redrawn in their
                // final state.
                foreach (CameraData _cam in NewShowView.CameraList)
                    _cam.UpdateDisplayContent(false);
                #endregion
            }
            // Listeners are notified only after decoding and pane binding are done.
            _showedView = NewShowView;
            OnPropertyChanged("ShowedView");

            // A view that was never assigned a mode (index -1) starts at mode 0.
            if (ShowedView.ModeComboIdx == -1)
            {
                ShowedView.ModeComboIdx = 0;
                OnPropertyChanged("ModeComboIdx");
            }

            // Selecting the combo entry makes the toolbar show the view's LastMode.
            if (Instance.pDisPlayGrid != null)
            {
                Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex = (int)NewShowView.LastMode;
            }
        }

        /// <summary>
        /// Does nothing before a view is shown; after updating the site, it replays audio for the
        /// currently selected pane.
        /// </summary>
        public void ChangeSiteStatus(int siteUid, bool bPbPlaying)
        {
            if (ShowedView == null)
                return;

            ShowedView.ChangeSiteStatus(siteUid, bPbPlaying);
            // Replaying audio needs both the grid and a selected pane.
            if (pDisPlayGrid!=null && pDisPlayGrid.SelectedDisplayContent!=null)
                pDisPlayGrid.PlayAudio(pDisPlayGrid.SelectedDisplayContent, null);
        }

        /*Set by Site and nChIdx*/
        public void SetCurSelCamera(SiteInfo pSite,int nChIdx)
        {
            // An index of -1 clears the selection here and in ViewManagement; any other index
            // needs a non-null pSite.
            if(nChIdx==-1)
            {
                SelectedCamera = null;
                if (pViewManagement != null)
                    pViewManagement.SetCurSelCamera(null,null);
                return;
            }
            // Looks only in the shown view; the match is by site UID and channel index, not by
            // object reference.
            CameraData pCam = ShowedView.CameraList.FirstOrDefault(c => c.nSiteUID == pSite.UID 
            && c.nChannelIdxInSite == nChIdx);
            // Returns without changes when the camera is not in the shown view or the same site
            // and channel are already selected, so nothing is highlighted twice.
            if ( pCam == null || 
                (SelectedCamera!=null && SelectedCamera.nSiteUID ==pCam.nSiteUID
                && SelectedCamera.nChannelIdxInSite ==pCam.nChannelIdxInSite)
                )
            {
                return;
            }

            pCam.SetDisplayContentSelection();
            SelectedCamera = pCam;
            if (pViewManagement != null)
                pViewManagement.SetCurSelCamera(pCam, null);
        }

        /*Set by camera*/
        public void SetCurSelCamera(CameraData pCam,bool bSendToViewManagement = false)
        {
            // Selects a camera by object. An identical reference is a no-op. Outside hybrid mode,
            // the camera is highlighted only if it belongs to the shown view; otherwise the grid
            // selection is cleared.
            if (SelectedCamera == pCam)
                return;
            if (!Instance.bIsHybrid)
            {
                if (pCam != null && ShowedView.CameraList.Contains(pCam))
                    pCam.SetDisplayContentSelection();
                else
                {
                    if (pDisPlayGrid != null)
                        pDisPlayGrid.SetDisplayContentSelection(null);
                }
            }
            else
            {
                // just for HybridView
                if (pCam != null)
                {
                    // In hybrid mode the shown view's entry is matched on site name, stream type,
                    // site UID, channel name and channel info rather than by reference.
                    // pDisPlayGrid must be non-null on this path.
                    var findCamera = ShowedView.CameraList.FirstOrDefault(c => (c.SiteName == pCam.SiteName)
                && (c.StreamType == pCam.StreamType) && (c.nSiteUID == pCam.nSiteUID)
                && (c.ChannelName == pCam.ChannelName) && (c.ChannelInfo == pCam.ChannelInfo));
                    if (findCamera != null)
                        findCamera.SetDisplayContentSelection();
                    else
                    {
                        pDisPlayGrid.SetDisplayContentSelection(null);
                        return;
                    }
                }
                else
                    pDisPlayGrid.SetDisplayContentSelection(null);
            }

            // Expander visibility and the open configuration panels are refreshed after every
            // accepted selection change.
            SelectedCamera = pCam;
            HideExpanders();
            // ViewManagement is told only about a cleared selection, and only when the caller asks
            // for it.
            if (bSendToViewManagement == true && pCam == null && pViewManagement!=null)
            {
                pViewManagement.SetCurSelCamera(null,null);
                ShowIPCamConfig();
                return;
            }
            ShowIPCamConfig();
        }
        /// <summary>
        /// Shows or collapses the five device expanders for the selected camera's site, and leaves
        /// them unchanged when nothing is selected.
        /// </summary>
        public void HideExpanders()
        {
            if (Instance.SelectedCamera != null)
            {
                int nUid = Instance.SelectedCamera.nSiteUID;
                SiteInfo pInfo = SiteManager.GetSitefromUID(nUid);
                if (pInfo != null)
                {
                    // IPcam, ONVIF and NEW_NVR sites get all five expanders; any other known site
                    // keeps only dome control; a UID with no site collapses all five.
                    if (pInfo.eType == CMSSDK.DeviceType.IPcam ||
                        pInfo.eType == CMSSDK.DeviceType.ONVIF ||
                        (pInfo.eType == CMSSDK.DeviceType.NVR && pInfo.nvrType == CMSSDK.NVRType.NEW_NVR))
                    {
                        DeviceContent.Instance.ImageSetupExp.Visibility = System.Windows.Visibility.Visible;
                        DeviceContent.Instance.DomeControlExp.Visibility = System.Windows.Visibility.Visible;
                        DeviceContent.Instance.VideoFormatExp.Visibility = System.Windows.Visibility.Visible;
                        DeviceContent.Instance.FisheyeSettingExp.Visibility = System.Windows.Visibility.Visible;
                        DeviceContent.Instance.MotionSetupExp.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        DeviceContent.Instance.ImageSetupExp.Visibility = System.Windows.Visibility.Collapsed;
                        DeviceContent.Instance.DomeControlExp.Visibility = System.Windows.Visibility.Visible;
                        DeviceContent.Instance.VideoFormatExp.Visibility = System.Windows.Visibility.Collapsed;
                        DeviceContent.Instance.FisheyeSettingExp.Visibility = System.Windows.Visibility.Collapsed;
                        DeviceContent.Instance.MotionSetupExp.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    DeviceContent.Instance.ImageSetupExp.Visibility = System.Windows.Visibility.Collapsed;
                    DeviceContent.Instance.DomeControlExp.Visibility = System.Windows.Visibility.Collapsed;
                    DeviceContent.Instance.VideoFormatExp.Visibility = System.Windows.Visibility.Collapsed;
                    DeviceContent.Instance.FisheyeSettingExp.Visibility = System.Windows.Visibility.Collapsed;
                    DeviceContent.Instance.MotionSetupExp.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Selects by pane index, using the shown view when no view is given. In hybrid mode the
        /// pane is turned into a hybrid slot, and the matching camera is looked up in the other
        /// views.
        /// </summary>
        public void SetCurSelCamera(int nViewIdx,View NewShowView = null)
        {
            if(NewShowView==null)
                NewShowView = _showedView;

            if (!Instance.bIsHybrid)
            {
                // The last test is true whenever some camera sits at that pane, so the selection
                // is re-applied even when that pane is already selected.
                if (this.SelectedCamera == null || this.SelectedCamera.nViewIdx != nViewIdx
                    || NewShowView.CameraList.Contains(NewShowView.CameraList.FirstOrDefault(c => c.nViewIdx == nViewIdx)))
                {
                    // Takes the first camera at that pane that has a display content; null when
                    // the pane is empty, and that null is passed to ViewManagement too.
                    SelectedCamera = NewShowView.CameraList.FirstOrDefault(c => c.nViewIdx == nViewIdx && c.GetDisplayContent() != null);
                    if (pViewManagement != null)
                        pViewManagement.SetCurSelCamera(SelectedCamera, NewShowView);

                    View view = Instance.ShowedView;
                    List<SplitSpan> spanlist = view.GetLayoutSpans(view.CurrentLayout);
                    if (pDisPlayGrid.SplitSpanModeCombo.SelectedIndex == 2)
                        if(spanlist[view.SpanPreviousIndex[view.ModeComboIdx]].PreviousDisplayContent != null)
                            pDisPlayGrid.splitToolbar.GetDisplayContentList();
                }
            }
            else if (this.SelectedCamera == null || SelectedCamera.nViewIdx != nViewIdx)
            {
                // Both the slot map and HybridView's cameras must be non-empty; the map must also
                // contain HybridView as a key, or the lookup below throws.
                if (Instance.DictViewCamIdx.Count == 0 ||Instance.HybridView.CameraList.Count == 0)
                    return;

                // Without a page combo, page 0 is assumed.
                int nPageIndex = 0;
                if (UIFunctions.FindPageCombo() != null)
                {
                    nPageIndex = UIFunctions.FindPageCombo().SelectedIndex;
                }

                CameraData SelectCam = null;
                foreach (var cam in this.DictViewCamIdx[Instance.HybridView])
                {
                    // The slot is the pane plus the page times the panes per page; for example,
                    // pane 2 on page 1 with a PageSplitMode of 4 is slot 6.
                    if (cam.Value == nViewIdx + nPageIndex * (int)Instance.HybridView.PageSplitMode && cam.Key.GetDisplayContent() != null)
                    {
                        SelectCam = cam.Key;
                        break;
                    }
                }

                if (SelectCam == null)
                {
                    if (pViewManagement != null)
                        pViewManagement.SetCurSelCamera(null, Instance.HybridView);
                }
                else
                {
                    // For every non-hybrid view, the first camera with the same five field values
                    // is sent to ViewManagement. The break leaves only the inner loop, so several
                    // views can each report a match.
                    foreach (var view in Instance.DictViewCamIdx)
                    {
                        if ((Instance.bIsHybrid) && (view.Key.ViewName == ("Hybrid View")))
                        {
                            continue;
                        }
                        foreach (var cam in view.Value)
                        {
                            if ((cam.Key.nSiteUID == SelectCam.nSiteUID) && (cam.Key.SiteName == SelectCam.SiteName) 
                            && (cam.Key.StreamType == SelectCam.StreamType) && (cam.Key.ChannelName == SelectCam.ChannelName) 
                            && (cam.Key.ChannelInfo == SelectCam.ChannelInfo) && pViewManagement != null)
                            {
                                pViewManagement.SetCurSelCamera(cam.Key, view.Key);
                                break;
                            }
                        }
                    }
                }
            }
            ShowIPCamConfig();
        }
        /// <summary>
        /// For each open expander, attaches ApplyClick to its Apply button with += on every call,
        /// and loads the selected camera's settings into that panel.
        /// </summary>
        public void ShowIPCamConfig()
        {
            DeviceContent content = DeviceContent.Instance;
            if (content.ImageSetupExp.IsExpanded == true)
            {
                content.ImageSetupPlace.ImageSetupApply.Click += content.ApplyClick;
                if (SelectedCamera != null)
                    content.ShowCameraConfig(SelectedCamera.nSiteUID, SelectedCamera.nChannelIdxInSite, content.ImageSetupExp);
            }
            if (content.VideoFormatExp.IsExpanded == true)
            {
                content.VideoFormatPlace.VideoFormatApply.Click += content.ApplyClick;
                if (SelectedCamera != null)
                    content.ShowCameraConfig(SelectedCamera.nSiteUID, SelectedCamera.nChannelIdxInSite, content.VideoFormatExp);
            }
            if (content.MotionSetupExp.IsExpanded == true)
            {
                content.motionSetupPlace.MotionSetupApply.Click += content.ApplyClick;
                if (SelectedCamera != null)
                    content.ShowCameraConfig(SelectedCamera.nSiteUID, SelectedCamera.nChannelIdxInSite, content.MotionSetupExp);
            }
            if (content.FisheyeSettingExp.IsExpanded == true)
            {
                content.FisheyeSettingPlace.FisheyeSettingApply.Click += content.ApplyClick;
                if (SelectedCamera != null)
                    content.ShowCameraConfig(SelectedCamera.nSiteUID, SelectedCamera.nChannelIdxInSite, content.FisheyeSettingExp);
            }
        }
        #endregion

        #region [Settings Pointer for usage]

        /// <summary>
        /// Set ViewManagement Ptr
        /// </summary>
        /// <param name="Ptr"> If no assign parament in, set to null</param>
        public void SetViewManagePtr(ViewManagement Ptr = null)
        {
            // Called without an argument it detaches ViewManagement; the selection paths check for
            // null, but RemoveView uses it directly.
            pViewManagement = Ptr;
        }
        #endregion

        #region[View &  Camera Management functions]

        /// <summary>
        /// Add default name view to ViewList.
        /// </summary>
        public void AddNewView()
        {
            // Tries the default name and then appends " (2)", " (3)" and so on; with "Camera View"
            // and "Camera View (2)" taken, "Camera View (3)" is added.
            int i = 2;
            string sappendString = "";
            while (!AddView(DefaultName+ sappendString))
            {
                sappendString = " (" + i.ToString() +")";
                i++;
            }
        }

        /// <summary>
        /// Adds the view without checking its name against existing ones and logs it as a save-as;
        /// false only for null.
        /// </summary>
        public bool AddView(View view)
        {
            if(view != null)
            {
                ViewList.Add(view);
                PrintOperatorLog(null, String.Format(FindResource("SaveAsX0ViewStr"), view.ViewName));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when a view already has this exact, case-sensitive name, which drives the
        /// numbering loop in AddNewView.
        /// </summary>
        private bool AddView(string name)
        {
            if(_viewList.FirstOrDefault(v=>v.ViewName.Equals(name)) == null)
            {
                ViewList.Add(new View(name));
                PrintOperatorLog(null, FindResource("AddViewStr"), name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always keeps at least one view. If the removed view was shown, a neighbour becomes
        /// shown, and its IsShowed change makes ViewList_ListChanged switch away from the removed
        /// view.
        /// </summary>
        public void RemoveView(View view)
        {
            if (view != null && ViewList.Count > 1)
            {
                PrintOperatorLog(null, FindResource("DeleteViewStr"), view.ViewName);
                if (view != null && ViewList.Count > 1)
                {
                    bool IsDeletShowedView = view.IsShowed;
                    int index = ViewList.IndexOf(view);
                    ViewList.Remove(view);

                    // Removing the last item moves the index back onto the new last item.
                    if (ViewList.Count == index) index--;

                    if (IsDeletShowedView)
                    {
                        // The hybrid entry is never picked: with [Default, Hybrid, A], deleting
                        // the shown A gives index 2, then 1 (Hybrid), then 0, so Default is shown.
                        if (ViewList[index].ViewName == "Hybrid View") index = (index > 0) ? index - 1 : index + 1;
                        ViewList[index].IsShowed = true;
                    }

                    // Needs pViewManagement set; the tree selection follows the neighbour even
                    // when the removed view was not shown.
                    TreeViewItem tvi = pViewManagement.ViewTree.ItemContainerGenerator.ContainerFromItem(ViewList[index]) as TreeViewItem;
                    if (tvi != null) tvi.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Puts a dragged camera into the pane Display shows. Cameras are kept ordered by pane
        /// index, so an occupied pane means a replace and an empty pane means an insert at the
        /// first later position, or at the end.
        /// </summary>
        public void AddCameraToView(ImageTextBlock source, DisplayContent Display)
        {
            #region[Initiate and Link]
            BindingList<CameraData> viewCameraList = _showedView.CameraList;
            int nViewInsertIndex = 0;
            int nViewIndex = Display.nViewOrder;
            CameraData replaceView;
            CameraData CAM = new CameraData(source, Display);
            bool bIfIn = false;
            #endregion

            #region[Find the insert positon]
            // Stops at the first camera whose pane is at or after the target; when none is, the
            // index ends at Count and the new camera is appended.
            for (; nViewInsertIndex < viewCameraList.Count; nViewInsertIndex++)
            {
                if (viewCameraList[nViewInsertIndex].nViewIdx >= nViewIndex)
                {
                    // If no camera holds exactly the target pane, this one is inserted before the
                    // first camera with a larger index, which keeps the order.
                    if ((replaceView = viewCameraList.FirstOrDefault(cam => cam.nViewIdx == nViewIndex)) == null)
                        break;

                    bIfIn = true;

                    PrintOperatorLog(CAM, String.Format("{0} \"{1}_{2}\"", FindResource("ReplaceStr"), replaceView.SiteName, replaceView.ChannelName));

                    // Dropping a camera of the same connected site onto its pane swaps the channel
                    // in place through ReplaceSiteKey and returns without inserting CAM.
                    if (replaceView.nSiteUID == source.pParent.UID && source.pParent.IsConnected == true)
                    {
                        this._showedView.ReplaceSiteKey(replaceView, source, Display);
                        this.SetCurSelCamera(source.pParent, replaceView.nChannelIdxInSite);
                        return;
                    }

                    // Otherwise the old camera is removed, and the new one takes its list position
                    // and pane.
                    nViewInsertIndex = viewCameraList.IndexOf(replaceView);
                    if (nViewInsertIndex == -1)
                        break;

                    this._showedView.RemoveCameraAt(nViewInsertIndex);
                    break;
                }
            }
            #endregion

            #region[Change Selected Cam]
            // The selection is looked up by site and channel in the shown view after insertion, so
            // the new camera is found.
            this._showedView.InsertCamera(nViewInsertIndex, CAM);
            this.SetCurSelCamera(source.pParent, CAM.nChannelIdxInSite);
            #endregion
            // A replace was already logged with the old camera's name, so only a plain insertion
            // logs an add.
            if (!bIfIn)
                PrintOperatorLog(CAM, FindResource("AddCameraStr"));
        }

        /// <summary>
        /// Logs before delegating, so the entry is written even if the view's removal does nothing.
        /// </summary>
        public void RemoveCamera(CameraData pCam, View view)
        {
            PrintOperatorLog(pCam, FindResource("RemoveCameraStr"), view.ViewName);
            view.RemoveCamera(pCam);
        }

        /// <summary>
        /// Swap source and target view position
        /// </summary>
        /// <param name="nSourceIdx"></param>
        /// <param name="nTargetIdx"></param>
        public void SwapView(int nSourceIdx, int nTargetIdx)
        {
            // Get References
            BindingList<CameraData> viewCameraList = _showedView.CameraList;

            // Swaps the cameras at two pane indices while keeping the list sorted. For example,
            // for panes [0,2,5] and a swap of 2 and 5: the first pass sets the first index to 1
            // with bSmallIsIn, the second sets the second index to 2 with bLargeIsIn, and the
            // moves yield [0,2,5] with the two cameras exchanged.
            int nSmall, nLarge;
            int nFirstInsertIdx = -1;
            int nSecondInsertIdx = -1;
            bool bSmallIsIn = false;
            bool bLargeIsIn = false;

            if (nSourceIdx <= nTargetIdx)
            {
                nSmall = nSourceIdx;
                nLarge = nTargetIdx;
            }
            else
            {
                nSmall = nTargetIdx;
                nLarge = nSourceIdx;
            }

            // The first hit finds the first camera at or after the smaller pane. Switching the
            // target to the larger pane and stepping back one re-checks the same camera, so a
            // camera already at the larger pane is caught.
            for (int i = 0; i < viewCameraList.Count; i++)
            {
                if (nSmall <= viewCameraList[i].nViewIdx)
                {
                    // Store the Largest idx of list
                    if (nSmall == viewCameraList[i].nViewIdx)
                    {
                        if (nSmall != nLarge)
                            bSmallIsIn = true;
                        else
                            bLargeIsIn = true;
                    }

                    // When source equals target, only the second branch runs and the first index
                    // stays -1, so neither move below happens.
                    if (nSmall != nLarge)
                    {
                        nFirstInsertIdx = i;
                        nSmall = nLarge;
                        i--;
                    }
                    else
                    {
                        nSecondInsertIdx = i;
                        break;
                    }
                }
            }

            // The camera from the smaller pane takes the larger index and is re-inserted before
            // the second position, or appended when nothing lies beyond. Because that position is
            // after it, removing the original afterwards puts the larger-pane camera back at the
            // second index.
            if (bSmallIsIn)
            {
                viewCameraList[nFirstInsertIdx].nViewIdx = (nSourceIdx <= nTargetIdx) ? nTargetIdx : nSourceIdx;
                if (nSecondInsertIdx == -1)
                    viewCameraList.Add(viewCameraList[nFirstInsertIdx]);
                else
                    viewCameraList.Insert(nSecondInsertIdx, viewCameraList[nFirstInsertIdx]);
                viewCameraList.RemoveAt(nFirstInsertIdx);
            }

            // The camera from the larger pane takes the smaller index and goes to the first
            // position; its old slot has shifted up one because of that insert, hence the + 1.
            if (bLargeIsIn && nFirstInsertIdx != -1)
            {
                viewCameraList[nSecondInsertIdx].nViewIdx = (nSourceIdx > nTargetIdx) ? nTargetIdx : nSourceIdx;
                viewCameraList.Insert(nFirstInsertIdx, viewCameraList[nSecondInsertIdx]);
                viewCameraList.RemoveAt(nSecondInsertIdx + 1);
            }
        }
        #endregion

        #region[Save & Load Setting]
        /// <summary>
        /// Serializes saves so two callers cannot convert and write the maps at the same time.
        /// </summary>
        private object savingLock = new object();
        /// <summary>
        /// Serialize ViewList to de File ViewConfig.json.
        /// </summary>
        public void SaveSetting()
        {
            lock (savingLock)
            {
                // Nothing is written during an import or when no list change happened since the
                // last save.
                if (MainWindow.Importing == false && bInfoChanged == true)
                {
                    // Cleared before writing, so a failed write is not retried until the list
                    // changes again.
                    bInfoChanged = false;
                    for (int i = 0; i < _viewList.Count; ++i) // 替 fastJSON.JSON 作自訂型態轉換
                    {
                        // Each dictionary becomes its own JSON string in a parallel list;
                        // Setting_Viewconfig turns the three UID maps back after loading.
                        View view = _viewList[i];
                        view.AutoUidIndexMapString = new List<string>();
                        foreach (Dictionary<string, int> item in view.AutoUidIndexMap)
                        {
                            view.AutoUidIndexMapString.Add(fastJSON.JSON.ToJSON(item));
                        }
                        view.CustomUidIndexMapString = new List<string>();
                        foreach (Dictionary<string, int> item in view.CustomUidIndexMap)
                        {
                            view.CustomUidIndexMapString.Add(fastJSON.JSON.ToJSON(item));
                        }
                        view.BrowseUidIndexMapString = new List<string>();
                        foreach (Dictionary<string, int> item in view.BrowseUidIndexMap)
                        {
                            view.BrowseUidIndexMapString.Add(fastJSON.JSON.ToJSON(item));
                        }
                        // Interval entries are converted to text first, then JSON-encoded as
                        // strings.
                        view.CustomCamIntervalStr = new List<string>();
                        foreach (var tmp in view.CustomStartCamInterval)
                        {
                            string str = tmp.ToString();
                            view.CustomCamIntervalStr.Add(fastJSON.JSON.ToJSON(str));
                        }
                        view.BrowseCamIntervalStr = new List<string>();
                        foreach (var tmp in view.BrowseStartCamInterval)
                        {
                            string str = tmp.ToString();
                            view.BrowseCamIntervalStr.Add(fastJSON.JSON.ToJSON(str));
                        }
                    }
                    
                    // The whole list, including the string copies built above, is written as a
                    // single JSON array.
                    string sJson = fastJSON.JSON.ToJSON(_viewList.ToList<View>());
                    MainWindow.WriteToFile(sSettingPath, sJson);
                }
            }
        }
        /// <summary>
        /// Deserialize ViewList from the File ViewConfig.json.
        /// </summary>
        public bool LoadSetting()
        {
            // Clears the selection. A missing file gives a default list, unless a view is already
            // shown, and writes it: the default views' additions set the dirty flag, so
            // SaveSetting really writes. Returns true only when views were loaded from disk.
            SelectedCamera = null;
            if (!File.Exists(sSettingPath))
            {
                if (ShowedView == null) CreateDefaultView();
                SaveSetting();
                return false;
            }

            string json = null;

            using (StreamReader reader = new StreamReader(sSettingPath))
            {
                json = reader.ReadToEnd();
            }

            List<View> ViewConfigList = new List<View>();
            try
            {
                // If only Setting_Viewconfig throws, ViewConfigList already holds the parsed views
                // and is kept unless the backup path below replaces it.
                ViewConfigList = fastJSON.JSON.ToObject<List<View>>(json);
                Setting_Viewconfig(ViewConfigList);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try
                {
                    // Recovery copies the device backup and the ViewConfig.json backup into place,
                    // rebuilds the site list, and parses again; a second failure is only printed.
                    if (Directory.Exists(MainWindow.sViewConfigBackupFolder))
                    {
                        MainWindow.CopyFiles(MainWindow.sDeviceBackupFolder, MainWindow.sDeviceFolder, null);
                        MainWindow.CopyFiles(MainWindow.sViewConfigBackupFolder, MainWindow.sSettingFolder, "ViewConfig.json");
                        SiteManager.InitialSiteList(null);
                        string viewconfigjson = null;
                        using (StreamReader reader = new StreamReader(MainWindow.sSettingFolder + "\\ViewConfig.json"))
                        {
                            viewconfigjson = reader.ReadToEnd();
                        }
                        ViewConfigList = fastJSON.JSON.ToObject<List<View>>(viewconfigjson);
                        Setting_Viewconfig(ViewConfigList);
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("Re-read ViewConfig error: {0}.", e.Message);
                }
            }
            // An empty result, including a first parse that failed with no backup, falls back to
            // the default views and writes them.
            if (ViewConfigList.Count == 0)
            {
                CreateDefaultView();
                SaveSetting();
                return false;
            }
            
            // The old list's handler is still attached; this change echoes back with the old view
            // equal to _showedView, so it only marks the settings dirty.
            if(ShowedView != null)
            {
                ShowedView.IsShowed = false;
            }

            // The setter attaches the handler to the loaded list and picks up its "Hybrid View"
            // entry when HybridView was already set.
            ViewList = new BindingList<View>(ViewConfigList);
            // After loading, any camera not of type OnLineCamera is marked NoConnectCamera.
            foreach (View view in ViewList)
            {
                foreach (CameraData Cam in view.CameraList)
                {
                    if (Cam.CamType != CMSSDK.CAMERA_TYPE.OnLineCamera)
                    {
                        Cam.CamType = CMSSDK.CAMERA_TYPE.NoConnectCamera;
                    }
                }
            }
            // Needs at least one loaded view with IsShowed set, or First throws; bInitial skips
            // pane building and decoding.
            SetCurShowView(_viewList.First(x => x.IsShowed), true);

            return true;
        }
        /// <summary>
        /// Undoes SaveSetting's conversion for the Auto, Custom and Browse UID maps only, replacing
        /// each map with one rebuilt from its string list.
        /// </summary>
        private void Setting_Viewconfig(List<View> ViewConfigList)
        {
            for (int i = 0; i < ViewConfigList.Count; ++i) // 替 fastJSON.JSON 作自訂型態轉換
            {
                View view = ViewConfigList[i];
                view.AutoUidIndexMap = new List<Dictionary<string, int>>();
                foreach (string item in view.AutoUidIndexMapString)
                {
                    view.AutoUidIndexMap.Add(fastJSON.JSON.ToObject<Dictionary<string, int>>(item));
                }
                view.CustomUidIndexMap = new List<Dictionary<string, int>>();
                foreach (string item in view.CustomUidIndexMapString)
                {
                    view.CustomUidIndexMap.Add(fastJSON.JSON.ToObject<Dictionary<string, int>>(item));
                }
                view.BrowseUidIndexMap = new List<Dictionary<string, int>>();
                foreach (string item in view.BrowseUidIndexMapString)
                {
                    view.BrowseUidIndexMap.Add(fastJSON.JSON.ToObject<Dictionary<string, int>>(item));
                }
            }
        }
        private void Check_ViewConfigAndSiteTable(List<View> vclist)
        {
            string path = MainWindow.sDeviceFolder + "\\SiteTable.json";

            if (!File.Exists(path))
            {
                if (Directory.EnumerateFiles(MainWindow.sDeviceFolder).Any() != true)
                {
                    foreach (View view in vclist)
                    {
                        if(view.CameraList.Count != 0)
                        {
                            view.CameraList.Clear();
                        }
                    }
                    while(vclist.Count > 2)
                    {
                        vclist.RemoveAt(2);
                    }
                }
                return;
            }

            string sJson = File.ReadAllText(path);
            List<Int32> uidlist = fastJSON.JSON.ToObject<List<Int32>>(sJson);
            List<Int32> noinsitetable = new List<Int32>();
            for (int i = 0; i < vclist.Count; ++i) 
            {
                if (i == 1) continue; // hybrid view
                for (int j = 0; j < vclist[i].CameraList.Count; ++j)
                {
                    if (!uidlist.Contains(vclist[i].CameraList[j].nSiteUID)
                        && !noinsitetable.Contains(vclist[i].CameraList[j].nSiteUID))
                    {
                        noinsitetable.Add(vclist[i].CameraList[j].nSiteUID);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles a rename from an editable text item and logs the new name; sender must be an
        /// EditableTextItem.
        /// </summary>
        public void ViewNameChanged(object sender, RoutedEventArgs e)
        {
            EditableTextItem obj = sender as EditableTextItem;
            PrintOperatorLog(null, String.Format(FindResource("ModifyViewNameToX0Str"), obj.Text), obj.PreviousText);
        }
        /// <summary>
        /// Logs and stores the flag only when it changes; the grid takes bAudio from the view on
        /// the next SetCurShowView or RefreshShowView.
        /// </summary>
        public void SetAudio(bool bFlag)
        {
            if (_showedView.bAudio != bFlag)
            {
                PrintOperatorLog(null, String.Format(FindResource(bFlag? "EnableX0ViewAudioStr" : "DisableX0ViewAudioStr"), _showedView.ViewName));
                _showedView.bAudio = bFlag;
            }
        }

        /// <summary>
        /// Fields for which no camera is given stay "--".
        /// </summary>
        public void PrintOperatorLog(CameraData pCam,string sAction,string sViewName=null)
        {
            string sDefaultValue = "--";

            string sSiteName, sDeviceType, sModel;
            sModel = sSiteName = sDeviceType = sDefaultValue;
            if (pCam != null)
            {
                sSiteName = pCam.SiteName;
                sDeviceType = pCam.GetDeviceType().ToString();

                // The model is the text after the last '(' without the final character; for
                // example, "Gate (ABC-123)" gives "ABC-123". With no '(', the index is 0 and "--"
                // is kept.
                int idx = pCam.ToolTip.LastIndexOf('(')+1 ;
                if (idx != 0)
                    sModel = pCam.ToolTip.Substring(idx, pCam.ToolTip.Length - idx - 1).Trim();
            }
            // Every entry is filed under the LiveView tab.
            VMSLog.Instance.AddOperatorLogItem(ChromeTab.eTabName.LiveView, 
                sSiteName, sDeviceType, sAction, false, sModel);
        }

        /// <summary>
        /// Moves the counter by one under the shared lock.
        /// </summary>
        public void ChgiSentLiveCont(bool bAdd)
        {
            lock(_SentLiveLock)
            {
                if (bAdd)
                    _iSentLiveCount++;
                else
                    _iSentLiveCount--;
            }
        }
        /// <summary>
        /// Returns true when cmd is recorded for the UID. A command equal to the newest pending one
        /// is refused; for example, with pending ["play","stop"], "stop" is refused while "play" is
        /// added.
        /// </summary>
        public bool AddSentLiveCmd(int uid, string cmd)
        {
            bool bRet = false;
            lock (_SentLiveLock)
            {
                // A UID gets an entry only together with its first command, and RemoveSentLiveCmd
                // deletes entries that become empty, so each stored list has at least one item and
                // the [Count - 1] lookup below is valid.
                if(!sentLiveCmdCheckList.ContainsKey(uid))
                {
                    sentLiveCmdCheckList.Add(uid, new List<string>());
                    sentLiveCmdCheckList[uid].Add(cmd);
                    bRet = true;
                }
                else
                {
                    bRet = true;
                    //檢查之前發的 cmd 有沒有相同的還沒收到
                    if (cmd.Equals(sentLiveCmdCheckList[uid][sentLiveCmdCheckList[uid].Count - 1]))  // 不要重複加一樣的 cmd
                        bRet = false;

                    if (bRet)
                        sentLiveCmdCheckList[uid].Add(cmd); // Add the issued cmd
                }
            }
            return bRet;
        }
        /// <summary>
        /// Returns true when cmd was pending for the UID, and false for an unknown UID or an
        /// unknown command.
        /// </summary>
        public bool RemoveSentLiveCmd(int uid, string cmd)
        {
            bool bRet = false;
            lock (_SentLiveLock)
            {
                if (!sentLiveCmdCheckList.ContainsKey(uid))
                {
                    bRet = false;
                }
                else
                {
                    bRet = false;
                    // The search only decides whether to remove; the removal itself happens below,
                    // outside the loop.
                    foreach (string str in sentLiveCmdCheckList[uid])
                        if (cmd.Equals(str))
                        {
                            bRet = true;
                            break;
                        }

                    if (bRet)
                    {
                        // Drops every copy of the command: ["play","stop","play"] minus "play"
                        // leaves ["stop"], and an emptied list removes the UID.
                        sentLiveCmdCheckList[uid].RemoveAll(x => x.Equals(cmd));
                        if(sentLiveCmdCheckList[uid].Count == 0 )
                        {
                            sentLiveCmdCheckList.Remove(uid); // remove the key if cmd list is empty
                        }
                    }
                }
            }
            return bRet;
        }
    }
}
