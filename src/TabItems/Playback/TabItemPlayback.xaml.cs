/*
 * Hosts the playback tab, where one instance coordinates four modes: remote recorder playback,
 * remote IP camera download, local playback with its event and export panes, and local file
 * playback. Expanding a mode's expander sets currentPbMode, lays out the dock rows through
 * InitialPbModeUI and sizes that mode's time-bar slider from the grid width. Site additions and
 * removals arrive through OnCollectionChanged and fill two combo lists, one for NVR and DVR sites
 * and one for IP cameras. Settings live in PlaybackLayoutConfig: the Initial*Settings methods read
 * them on load, and the Save* methods write them back on unload, focus change, unselect and
 * expander collapse. Decoder shutdown runs on a background task that waits for the stack panels to
 * stop before it calls PlaybackCloseDecoderOKCallback.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VMS.Buttons;
using VMS.ChromeTab;
using VMS.CustomizeUtility;
using VMS.TabItems.LiveView;

#endregion

namespace VMS.TabItems.Playback
{
          
  public partial class TabItemPlayback : ChromeTabItem
  {
    /// <summary>
    /// Read from the application's main window when the tab is constructed. Loaded uses it to bind
    /// bToolExpanded to the tab control's bExpanded.
    /// </summary>
    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
    /// <summary>
    /// InitArchiveFormatCombo adds these in order, so a saved SelectedArchiveFormatIndex of 2
    /// selects the third remote entry and 0 selects the single local one.
    /// </summary>
    string[] aOutputFormat_remote = new string[] { "DRV", "MP4", "DRV+MP4" };
    string[] aOutputFormat_local = new string[] { "MP4" };
    /// <summary>
    /// NVR and DVR sites are kept apart from IP cameras. OnCollectionChanged and InitialSiteList
    /// route each SiteInfo by eType, and each list feeds its own expander's site combo.
    /// </summary>
    ObservableCollection<SiteComboItem> SiteList = new ObservableCollection<SiteComboItem>();
    ObservableCollection<SiteComboItem> IPCamSiteList = new ObservableCollection<SiteComboItem>();

    /// <summary>
    /// Channel count of the selected remote site. It is set from the site's ChannelList in
    /// InitRemoteChannelSelectWrapPanel or by EnableRemotePb, and it bounds the channel checkbox
    /// loops and the remote channel combo.
    /// </summary>
    public int MaxChannelNum = 0;
    /// <summary>
    /// Number of view slots. It sizes the saved channel selection list and the identity view
    /// dictionary.
    /// </summary>
    int SupportMaxChNum = MainWindow.UIViewNum;
    static TabItemPlayback instance = null;

    public static TabItemPlayback Instance
    {
      // Creates a tab only when none exists yet. The constructor also stores itself here, so the
      // most recently built tab is the one returned.
      get { return instance ?? (instance = new TabItemPlayback()); }
    }

    public int buttonHeight = 25;
    /// <summary>
    /// One day in seconds (86400). The playback slider value counts seconds into the selected day,
    /// and GetSliderTime splits that value back into hours, minutes and seconds.
    /// </summary>
    public int PB_SLIDER_SECONDS = 60 * 60 * 24;
    public int PB_SLIDER_DAYS = 2;
    /// <summary>
    /// Reference width for slider sizing. Each slider is its base width plus how far the grid
    /// exceeds 1024; for example, a 1280-wide grid gives a slider of 710 + 256 = 966.
    /// </summary>
    int MAIN_WINDOW_WIDTH = 1024;
    int MAIN_WINDOW_HEIGHT = 768;

    int PB_SLIDER_WIDTH = 710;				//playback barSlider width
    int PB_SLIDER_CANVAS_WIDTH = 735;	//playback barCavansScrollline width
    bool bMustSelectItemForBk = false;		//select tem for bookmark replay

    /// <summary>
    /// Bound two-way to the main tab control's bExpanded in Loaded. Each change runs
    /// ToolExpanded_Changed, which narrows or widens the visible sliders.
    /// </summary>
    public static readonly DependencyProperty bToolExpandedProperty = DependencyProperty.Register("bToolExpanded", typeof(bool), typeof(TabItemPlayback), new PropertyMetadata(true, OnToolExpand_Changed));

    public bool bToolExpanded
    {
      get { return (bool)this.GetValue(bToolExpandedProperty); }
      set { this.SetValue(bToolExpandedProperty, value); }
    }

    private static void OnToolExpand_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      TabItemPlayback itemPb = d as TabItemPlayback;

      // d is always this owner type, because the property is registered on TabItemPlayback only.
      itemPb.ToolExpanded_Changed();
    }

    /// <summary>
    /// Bound into the split toolbar's ShowedView by the constructor. The change callback does
    /// nothing, so a new View reaches the toolbar only through that binding.
    /// </summary>
    public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(VMS.TabItems.LiveView.View), typeof(TabItemPlayback), new PropertyMetadata(null, OnViewChanged));

    public VMS.TabItems.LiveView.View View
    {
      get { return (VMS.TabItems.LiveView.View)this.GetValue(ViewProperty); }
      set { this.SetValue(ViewProperty, value); }
    }

    private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    public bool IsMustSelectItemForBk
    {
      get { return bMustSelectItemForBk; }
      set { bMustSelectItemForBk = value; }
    }

    /// <summary>
    /// Set at the end of Loaded's setup. The focus, select and unselect handlers skip saving and
    /// toolbar work until it is true, because those steps read controls that Loaded wires up.
    /// </summary>
    private bool bIsInitialComplete = false;
    public bool bAutoScaleArchiveRange = true;

    /// <summary>
    /// Width of MainPlaybackGrid at the last resize. The size handler adds the difference to the
    /// slider widths and then moves this baseline to the new width, so every resize changes the
    /// widths by exactly the change.
    /// </summary>
    double preWindowWidth = 0;
    double currentWindowWidth = 0;
    /// <summary>
    /// Signed width the main expander adds to the sliders on its next toggle.
    /// MainPbExpander_Expanded flips its sign after each use, so an expand and a collapse cancel
    /// each other.
    /// </summary>
    public double mainPbExpanderWidthOffset = 0;
    /// <summary>
    /// Stays 0 until Loaded sets it to -140. ToolExpanded_Changed returns at once while it is 0,
    /// and after that it alternates between -140 and +140.
    /// </summary>
    double toolExpanderWidthOffset = 0;

    /// <summary>
    /// Set in InitUI to the remote camera title border width plus 10.
    /// </summary>
    double Canvas_Start_Offset = 0;
    public int Canvas_Start_Time_Offset = 0;

    SolidColorBrush pbDataColor = new SolidColorBrush(Color.FromRgb(0, 160, 232));
    SolidColorBrush eventDataColor_motion = new SolidColorBrush(Color.FromRgb(234, 83, 18));
    SolidColorBrush eventDataColor_alarm = new SolidColorBrush(Color.FromRgb(34, 172, 56));
    SolidColorBrush eventDataColor_videoLoss = new SolidColorBrush(Color.FromRgb(23, 29, 97));

    /// <summary>
    /// Backs eventPageIndex. The local page count divides by eventNumPerPage, while
    /// ShowEventListView_remote compares the remote list against eventNumPerPage_remote to find its
    /// last page.
    /// </summary>
    int _eventPageIndex = 0;		// event item page index
    public int eventNumPerPage = 100;		// event item number per page
    public int eventNumPerPage_remote = 120;		//event item number per page for remote event

    string[] cameraTitle;
    /// <summary>
    /// Zoom factor shared by the remote and local time bars. The playback restore methods reset it
    /// to 1, and the archive restore methods set it to 2 raised to the zoom slider value; for
    /// example, a slider value of 3 gives 8.
    /// </summary>
    public int zoomRatio = 1;		// Zoom index for playback time bar
    public AlignmentType alignmentType_remote = AlignmentType.Left;
    public AlignmentType alignmentType_local = AlignmentType.Left;
    /// <summary>
    /// Span of day seconds drawn on the time bar. The calendar and channel setup methods reset it
    /// to 0..PB_SLIDER_SECONDS, and the save methods store its ends.
    /// </summary>
    public Time drawingRange = new Time(0, 86399);
    /// <summary>
    /// Set by the size handler to how far the tab height is below 164, or 0 at 164 and above.
    /// </summary>
    double thumbLineLengthOffset = 0;
    /// <summary>
    /// Each instance is bound two-way to its stack panel's slider value and to its hour, minute and
    /// second text blocks in InitShowPbTime_*. Writing the object therefore updates the visible
    /// time.
    /// </summary>
    public SelectPbTime selectPbTime_remote;
    public SelectPbTime selectPbTime_local;

    /// <summary>
    /// The filter bounds clamp the event search date pickers in the ValueChanged handlers. The
    /// archive bounds record the playable range.
    /// </summary>
    public DateTime archiveMinDateTime_remote;		// Archive data min time for remote pb
    public DateTime archiveMaxDateTime_remote;		// Archive data max time for remote pb
    public DateTime filterMinDateTime_remote;		// Event search min time for remote pb
    public DateTime filterMaxDateTime_remote;		// Event search max time for remote pb
    public DateTime archiveMinDateTime_local;		// Archive data min time for local pb
    public DateTime archiveMaxDateTime_local;		// Archive data max time for local pb
    public DateTime filterMinDateTime_local;		// Event search min time for local pb
    public DateTime filterMaxDateTime_local;		// Event search max time for local pb
    /// <summary>
    /// App clock time when this tab last started a local calendar refresh.
    /// </summary>
    private DateTime localCalendarUpdateTime = new DateTime();		// Calendar update time for local pb
    
    /// <summary>
    /// Number of entries the local event channel combo lists, numbered from 1.
    /// </summary>
    readonly int maxChannel = MainWindow.UIViewNum;
    
    /// <summary>
    /// Layer last fetched by one of the DrawTickTimeText methods. ClearAdorners works only on this
    /// layer and does nothing until a draw call has set it.
    /// </summary>
    public AdornerLayer myAdornerLayer;
    public bool bAudio = false;

    /// <summary>
    /// Height of a collapsed expander header row in MainDockPanel. A mode's row gets Auto height or
    /// twice this value, depending on the mode.
    /// </summary>
    double leftGridExpanderHeight = 26;

    #region remote pb tool panel view

    public bool[] bEventFilterByType_remote = new bool[4] { true, true, true, true };
    public bool bEventListFiltByTime_remote = false;		// Event filter condition(date) for remote pb
    public bool bEventListFiltByChannel_remote = false;		// Event filter condition(channel) for remote pb
    public bool bEventListFiltByType_remote = false;		// Event filter condition(type) for remote pb
    /// <summary>
    /// Shortcuts to controls inside RemotePbStackPanel, filled by InitRemotePbStackPanel during
    /// InitialSettings. They are null before Loaded, which is why the focus handler tests
    /// PbSlider_remote before saving.
    /// </summary>
    CircleButton AlarmCheckBox_remote;
    CircleButton MotionCheckBox_remote;
    CircleButton VideoLossCheckBox_remote;
    Border PbSliderBorder_remote;
    Slider PbSlider_remote;
    Slider ZoomSlider_remote;
    Slider SpeedSlider_remote;
    ScrollViewer PbSliderCanvasScroll_remote;
    ListView EventListView_remote;
    Canvas PbSliderCanvas_remote;
    TextBlock HrTxt_remote;
    TextBlock MinTxt_remote;
    TextBlock SecTxt_remote;
    TextBlock AmPmTxt_remote;
    ToggleButton HrBtn_remote;
    ToggleButton MinBtn_remote;
    ToggleButton SecBtn_remote;
    ToggleButton AmPmBtn_remote;

    #endregion

    #region local pb tool panel view

    public bool[] bEventFilterByType_local = new bool[4] { true, true, true, true };
    public bool bEventListFiltByTime_local = false;         // Event filter condition(date) for local pb
    public bool bEventListFiltByChannel_local = false;      // Event filter condition(channel) for local pb
    public bool bEventListFiltByType_local = false;         // Event filter condition(type) for local pb
    public bool bEventListFiltBySite_local = false;			// Event filter condition(site) for local pb
    /// <summary>
    /// Local counterparts of the remote shortcuts, filled by InitLocalPbStackPanel.
    /// </summary>
    CircleButton AlarmCheckBox_local;
    CircleButton MotionCheckBox_local;
    CircleButton VideoLossCheckBox_local;
    Border PbSliderBorder_local;
    Slider PbSlider_local;
    Slider ZoomSlider_local;
    Slider SpeedSlider_local;
    ScrollViewer PbSliderCanvasScroll_local;
    ListView EventListView_local;
    Canvas PbSliderCanvas_local;
    TextBlock HrTxt_local;
    TextBlock MinTxt_local;
    TextBlock SecTxt_local;
    TextBlock AmPmTxt_local;
    ToggleButton HrBtn_local;
    ToggleButton MinBtn_local;
    ToggleButton SecBtn_local;
    ToggleButton AmPmBtn_local;

    #endregion

    #region local file pb tool panel view

    ListView LocalFilePbListView;

    #endregion

    /// <summary>
    /// Combo indices of the sites picked for local playback. StartLocalPbBookmark pairs each index
    /// with the camera title border at the same position.
    /// </summary>
    List<int> listSelectedSiteIndex = new List<int>();

    #region current site

    /// <summary>
    /// Index into SiteList that SaveLocalPbSettings uses to store a recorder UID for local
    /// playback.
    /// </summary>
    public int currentSiteIndex = 0;

    #endregion

    public bool bPaused = true;

    #region Top tool move controls

    /// <summary>
    /// The single message box kept by ShowMessageBox. A new box opens only when this one is missing
    /// or closed.
    /// </summary>
    internal CustomizeMessageBox MsgBox;

    /// <summary>
    /// Sections of the shared PlaybackLayoutConfig singleton. Changes made here are what
    /// PlaybackLayoutConfig.Instance.SaveConfig later writes.
    /// </summary>
    PlaybackLayoutConfig.PlaybackLayoutConfigJson.SundryConfig sundryConfig = PlaybackLayoutConfig.Instance.SundryConfig;
    /// <summary>
    /// InitialSettings expands the expander that matches this value at load. Each expander handler
    /// overwrites it, and CheckAllExpander_Expanded sets Default once every expander is closed.
    /// </summary>
    public PbMode currentPbMode = PbMode.LocalPbMode;
    PlaybackLayoutConfig.PlaybackLayoutConfigJson.RemotePbConfig remotePbConfig = PlaybackLayoutConfig.Instance.RemotePbConfig;
    PlaybackLayoutConfig.PlaybackLayoutConfigJson.LocalPbConfig localPbConfig = PlaybackLayoutConfig.Instance.LocalPbConfig;
    PlaybackLayoutConfig.PlaybackLayoutConfigJson.LocalFilePbConfig localFilePbConfig = PlaybackLayoutConfig.Instance.LocalFilePbConfig;
    #endregion

    /// <summary>
    /// Set by the live view's close-decoder callback. The task started in OnSelected polls it
    /// before it restarts the split toolbar animation.
    /// </summary>
    bool IsLiveCloseDecoder = false;
    object lockSetDecoders = new object();
    public delegate void PLAYBACK_CLOSE_DECODER_OK_CALLBACK();
    /// <summary>
    /// Called from the background task in CloseDecoder after both stack panels have finished
    /// stopping and the remote replay authorization is returned.
    /// </summary>
    public static PLAYBACK_CLOSE_DECODER_OK_CALLBACK PlaybackCloseDecoderOKCallback;

    public bool bChangeDayByCanvas;
    /// <summary>
    /// Guards the four picker handlers. They write picker values themselves, and this flag makes
    /// the change notifications those writes raise return without clamping again.
    /// </summary>
    bool bEventTimeChanged = false;
    /// <summary>
    /// While false, the Restore* methods reset zoom and slider to their starting values and skip
    /// the saved ones.
    /// </summary>
    bool bRestoreZoomAndSlider = false;

    /// <summary>
    /// Registers this tab as the singleton and as the live view's close-decoder callback. It then
    /// creates a View bound into the split toolbar, hooks the date picker handlers and builds the
    /// combo entries and time bindings in InitUI. Controls that need saved settings are set up
    /// later, in Loaded.
    /// </summary>
    public TabItemPlayback()
    {
        this.InitializeComponent();

        // Insert code required on object creation below this point.
        instance = this;
        // The live view calls this when its decoders have closed, which releases the wait in the
        // task started by OnSelected.
        VMS.TabItems.LiveView.TabItemLiveView.LiveViewCloseDecoderOKCallback = new VMS.TabItems.LiveView.TabItemLiveView.LIVEVIEW_CLOSE_DECODER_OK_CALLBACK(this.LiveViewCloseDecoderOKDelegate);
        View = new VMS.TabItems.LiveView.View();
        PlaybackDisplayGrid.splitToolbar.SetBinding(CustomizeUtility.DisplayGrid.SplitToolBar.ShowedViewProperty, new Binding("View") { Source = this });

        // Subscribes through property descriptors to changes of each search picker's Value. The
        // finalizer detaches the same four handlers.
        HookUpDateTimePickerEventHandlers();
        InitUI();

    }

    ~TabItemPlayback()
    {
        // Detaches the four descriptor handlers that the constructor attached.
        RemoveDateTimePickerEventHandlers();
    }

    # region Used Member Functions
    #region Initialize

    /// <summary>
    /// Runs the one-time setup in an order that matters. The site lists are filled before
    /// InitialSettings, because restoring the saved remote site searches SiteList. The width
    /// offsets are recorded last, because the size and expander handlers rely on them.
    /// </summary>
    private void tabItemPlayback_Loaded(object sender, RoutedEventArgs e)
    {
      // From here on, site additions, removals and resets reach OnCollectionChanged. Close
      // unregisters the handler.
      SiteManager.RegisterEventToSiteList(OnCollectionChanged);

      InitialSiteList();
      InitialSettings();
      bIsInitialComplete = true;

      var window = Window.GetWindow(this);
      double titleBarHeight = window.ActualHeight;
      // Baseline for the size handler, which ignores resizes while this is still 0.
      preWindowWidth = MainPlaybackGrid.ActualWidth;
      // Positive when the main expander is open now, so its next toggle (a collapse) widens the
      // sliders by its width. The sign then flips for the following expand.
      if (MainPbExpander.IsExpanded)
      {
        mainPbExpanderWidthOffset = MainPbExpander.Width;
      }
      else
      {
        mainPbExpanderWidthOffset = -1 * MainPbExpander.Width;
      }
      // The main tab control's expand state now drives bToolExpanded, and each change runs
      // ToolExpanded_Changed.
      this.SetBinding(TabItemPlayback.bToolExpandedProperty, new Binding("bExpanded") { Source = mainWindow.ChromeTabControl, Mode = BindingMode.TwoWay });
      // Arms ToolExpanded_Changed. Its first run narrows the sliders by 140, and the next run
      // widens them back.
      toolExpanderWidthOffset = -140;
      // The binding raises no change for an already-expanded panel, so the narrowing is applied
      // once here; later toggles then stay paired.
      if (mainWindow.ChromeTabControl.bExpanded)
      {
        ToolExpanded_Changed();
      }
      // Lays out the rows for the no-mode state when nothing is expanded, and saves settings.
      CheckAllExpander_Expanded();

      InitAdorners();

      // Put the view display setting to pb
      VMS.TabItems.LiveView.View CopyView = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
      // Copies the live view's current layout and split mode onto the playback split toolbar.
      PlaybackDisplayGrid.splitToolbar.SetSplit(CopyView.GetLayoutSpans(CopyView.CurrentLayout), CopyView.SpanPreviousIndex[CopyView.ModeComboIdx], CopyView.SplitMode);
    }

    private void tabItemPlayback_Unloaded(object sender, RoutedEventArgs e)
    {
      // Stores the settings into the config, writes the config to its store and releases the MP4
      // converter.
      SaveInitialSettings();
      PlaybackLayoutConfig.Instance.SaveConfig();
      FileConverter.Instance.DestroyMP4Converter();
    }

    private void tabItemPlayback_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Saving reads the cached stack panel controls, so it waits until setup has completed and
      // the remote slider shortcut exists.
      if (!bIsInitialComplete)
        return;

      if (PbSlider_remote == null)
        return;

      SaveInitialSettings();
      PlaybackLayoutConfig.Instance.SaveConfig();
    }

    /// <summary>
    /// Collection changed, and handle event to add/delete/reset site combobox item.
    /// </summary>
    /// <param name="ob"></param>
    /// <param name="e">NotifyCollectionChangedEventArgs</param>
    private void OnCollectionChanged(object ob, NotifyCollectionChangedEventArgs e)
    {
      // Add: NVR and DVR sites join SiteList and IP cameras join IPCamSiteList, unless an entry
      // with the same UID is already listed. Other device types are not added. The first entry
      // added to an empty list becomes the selected item of its combo.
      if (e.Action == NotifyCollectionChangedAction.Add)
      {
        // Update remote playback site combo when site list changed                
        foreach (SiteInfo newSiteInfo in e.NewItems)
        {
          bool bAdd = true;

          if (newSiteInfo.eType == CMSSDK.DeviceType.NVR ||
              newSiteInfo.eType == CMSSDK.DeviceType.DVR)
          {
            foreach (var item in SiteList)
            {
              if (item.GetSiteInfo().UID == newSiteInfo.UID)
              {
                bAdd = false;
              }
            }
            if (bAdd)
            {
              SiteComboItem newSiteItem = new SiteComboItem(newSiteInfo, this);
              newSiteItem.ToolTip = newSiteInfo.sIP;
              SiteList.Add(newSiteItem);

              // Only the first entry selects itself, so later additions leave the user's current
              // choice alone.
              if (SiteList.Count == 1)
              {
                this.RemotePbExpanderContent.SetSiteComboAtFirst();
              }
            }
          }
          else if (newSiteInfo.eType == CMSSDK.DeviceType.IPcam)
          {
            bAdd = true;
            foreach (var item in IPCamSiteList)
            {
              if (item.GetSiteInfo().UID == newSiteInfo.UID)
              {
                bAdd = false;
              }
            }
            if (bAdd)
            {
              SiteComboItem ipcamSiteItem = new SiteComboItem(newSiteInfo, this);
              ipcamSiteItem.ToolTip = newSiteInfo.sIP;
              IPCamSiteList.Add(ipcamSiteItem);
              if (IPCamSiteList.Count == 1)
              {
                this.RemoteIPCamExpanderContent.SetSiteComboAtFirst();
              }
            }
          }
        }
      }
      // Reset empties both lists, clears both combo selections and disables remote playback until
      // sites arrive again.
      if (e.Action == NotifyCollectionChangedAction.Reset)
      {
        SiteList.Clear();
        IPCamSiteList.Clear();
        RemotePbExpanderContent.RemoteSiteCombo.SelectedIndex = -1;
        RemoteIPCamExpanderContent.RemoteSiteCombo.SelectedIndex = -1;

        DisableRemotePb();
      }
      else if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        // Update remote playback site combo when site deleted
        foreach (SiteInfo newSiteInfo in e.OldItems)
        {            
          // Remove matches the very same SiteInfo object. If the combo then has no selection it
          // falls back to the first entry, and an emptied recorder list disables remote playback.
          if (newSiteInfo.eType != CMSSDK.DeviceType.IPcam)
          {
            foreach (var item in SiteList)
            {
              if (item.GetSiteInfo() == newSiteInfo)
              {
                SiteList.Remove(item);

                SiteComboItem item_selected = (SiteComboItem)this.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
                if (item_selected == null)
                {
                  this.RemotePbExpanderContent.SetSiteComboAtFirst();
                }
                if (SiteList.Count() == 0)
                {
                  DisableRemotePb();
                }
                // Leaves the foreach right after Remove, so the loop never continues over the
                // collection it just changed.
                break;
              }
            }
          }
          else
          {
            foreach (var item in IPCamSiteList)
            {
              if (item.GetSiteInfo() == newSiteInfo)
              {
                IPCamSiteList.Remove(item);

                var item_selected = this.RemoteIPCamExpanderContent.RemoteSiteCombo.SelectedItem as SiteComboItem;
                if (item_selected == null)
                {
                  this.RemoteIPCamExpanderContent.SetSiteComboAtFirst();
                }
                break;
              }
            }
          }
        }
      }
    }
    #endregion

    #region Others

    /// <summary>
    /// On activation: checks the user time, starts a background wait before the split toolbar
    /// animation restarts, refreshes the local calendar when local playback is open, reapplies the
    /// live view layout and sets the main expander arrow image.
    /// </summary>
    protected override void OnSelected(RoutedEventArgs e)
    {
      base.OnSelected(e);

      VMS.TabItems.VMSConfig.TabItemVMSConfig.Instance.CheckUserTime(DigitalClock.Instance.CurTime);
      // when tabitem Playback activate, create thread call CtrlAnimationUIThread until close decoder OK
      bIsTabSelected = true;
      // Runs on a pool thread and polls every 100 ms. It waits for the remote panel to stop, then
      // the local panel, then the live view's decoder close, and only then turns the animation on.
      Task.Factory.StartNew(() =>
          {
              while (this.RemotePbStackPanel.bDoStopping)
                  Thread.Sleep(100);
              while (this.LocalPbStackPanel.IsDoStopping)
                  Thread.Sleep(100);
              while (!IsLiveCloseDecoder)
                  Thread.Sleep(100);
              PlaybackDisplayGrid.splitToolbar.CtrlAnimationUIThread(true);
          });

      this.LocalPbStackPanel.SetIsNormalPb(true);

      if (currentPbMode == PbMode.LocalPbMode && LocalPbExpander.IsExpanded)
      {
        // While a month or daily query is still running, only the loading view is shown. Otherwise
        // the refresh time is recorded and, in date mode, the calendar's date handler runs again
        // to fetch fresh data.
        if (this.LocalPbExpanderContent.IsGettingMonthInfo || this.LocalPbExpanderContent.IsGettingDailyInfo)
          this.LocalPbExpanderContent.ShowCanvasLoading();
        else
        {
          localCalendarUpdateTime = DigitalClock.Instance.CurTime;
          if (this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked == true)
            this.LocalPbExpanderContent.LocalPbCalendar_DisplayDateChanged(null, null);
        }
      }
      else if (PbSliderBorder_local != null)
      {
        LocalPbExpander.IsExpanded = true;
      }

      // Put the display setting to tabpb
      VMS.TabItems.LiveView.View ShowedView = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
      PlaybackDisplayGrid.splitToolbar.SetSplit(ShowedView.GetLayoutSpans(ShowedView.ModeComboIdx), ShowedView.SpanPreviousIndex[ShowedView.ModeComboIdx], ShowedView.SplitMode);

      if (bIsInitialComplete)
      {
        // The first toolbar child is the main expander toggle. Its template border shows a left
        // arrow while the main expander is open and a right arrow while it is closed.
        var toggleBtn = PlaybackDisplayGrid.toolbarPanel.Children[0] as ToggleButton;
        var template = toggleBtn.Template;
        var img = template.FindName("BtnBorder", toggleBtn) as Border;
        if (img == null) return;

        if (MainPbExpander.IsExpanded)
          img.Background = (ImageBrush)FindResource("Expander_Arrow_Left");
        else
          img.Background = (ImageBrush)FindResource("Expander_Arrow_Right");
      }
      // Resets the time bar highlight state to the current zoom factor.
      EventHighlight.Instance.ResetVariables(zoomRatio);  		// For playback time bar
    }

    bool bIsTabSelected;
    /// <summary>
    /// Saves settings once setup has completed, then closes every decoder. IsTabSelected reports
    /// false from here until the tab is selected again.
    /// </summary>
    protected override void OnUnselected(RoutedEventArgs e)
    {
      base.OnUnselected(e);

      if (bIsInitialComplete)
      {
        SaveInitialSettings();
        PlaybackLayoutConfig.Instance.SaveConfig();
      }
      CloseDecoder();
      bIsTabSelected = false;
    }  

    public bool IsTabSelected()
    {
        return bIsTabSelected;
    }

    #endregion
    #region Window size changed

    public bool IsToolExpanderChanging = false;
    /// <summary>
    /// Applies width changes to the active mode's slider, slider border and canvas scroll by the
    /// difference from preWindowWidth, and height changes to that mode's scroll viewer MaxHeight.
    /// Only the element whose Uid is playback counts. The event that follows a tool expander toggle
    /// is dropped once, because ToolExpanded_Changed has already moved the widths and the baseline.
    /// </summary>
    private void tabItemPlayback_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      String sUid = (sender as FrameworkElement).Uid;
      if (!sUid.Equals("playback") || IsToolExpanderChanging)
      {
        IsToolExpanderChanging = false;
        return;
      }
      // Before Loaded records a baseline there is nothing to take a difference against.
      if (preWindowWidth == 0)
        return;

      this.UpdateLayout();

      // For example, a new height of 150 gives an offset of 14, and a height of 164 or more gives
      // 0.
      if (e.NewSize.Height < 164)
        thumbLineLengthOffset = 164 - e.NewSize.Height;
      else
        thumbLineLengthOffset = 0;

      currentWindowWidth = MainPlaybackGrid.ActualWidth;
      // For example, when the grid grows from 1024 to 1200, 176 is added to each width below and
      // the baseline becomes 1200. A shrink adds a negative amount the same way.
      double widthOffset = currentWindowWidth - preWindowWidth;
      double heightOffset = e.NewSize.Height - e.PreviousSize.Height;

      if (currentPbMode == PbMode.RemotePbMode)
      {
        PbSliderBorder_remote.Width += widthOffset;
        PbSlider_remote.Width += widthOffset;
        PbSliderCanvasScroll_remote.Width += widthOffset;

        RemotePbScrollViewer.MaxHeight = RemotePbScrollViewer.MaxHeight + heightOffset;
        // An open export time selection is redrawn so that it matches the new slider width.
        if (this.RemotePbStackPanel.bInTimeSelectState)
        {
          RemotePbStackPanel.DrawExportAdorner();
        }
      }
      else if (currentPbMode == PbMode.LocalPbMode)
      {
        PbSliderBorder_local.Width += widthOffset;
        PbSlider_local.Width += widthOffset;
        PbSliderCanvasScroll_local.Width += widthOffset;

        LocalPbScrollViewer.MaxHeight = LocalPbScrollViewer.MaxHeight + heightOffset;
        // This branch also moves the time bar highlight's reference width by the same amount.
        EventHighlight.Instance.SliderWidth_Reference += widthOffset;		// For playback time bar
        if (this.LocalPbStackPanel.bInTimeSelectState)
        {
          LocalPbStackPanel.DrawExportAdorner();
        }
      }
      else
      {
        // File playback has no time bar, so only the height is applied.
        LocalFilePbScrollViewer.MaxHeight = LocalFilePbScrollViewer.MaxHeight + heightOffset;
      }
      preWindowWidth = currentWindowWidth;
    }  
    
    void InitAdorners()
    {
      AddImagePreviewAdorner();
    }

    /// <summary>
    /// Adds a hidden adorner tagged ImagePreview over the main grid. ClearAdorners skips any
    /// adorner whose Uid starts with that tag. Nothing is added while the grid has no adorner
    /// layer.
    /// </summary>
    public void AddImagePreviewAdorner()
    {
      AdornerLayer layer = AdornerLayer.GetAdornerLayer(MainPlaybackGrid);
      if (layer != null)
      {
        ImagePreviewAdorner adn = new ImagePreviewAdorner(MainPlaybackGrid);
        adn.Uid = "ImagePreview";
        adn.Visibility = Visibility.Hidden;
        layer.Add(adn);
      }
    }

    /// <summary>
    /// Rebuilds both site lists from SiteManager, routing every site that is not an IP camera to
    /// SiteList. Each list is then handed to its expander's site combo.
    /// </summary>
    void InitialSiteList()
    {
      SiteList.Clear();
      IPCamSiteList.Clear();
      foreach (SiteInfo siteInfo in SiteManager.GetSiteList())
      {
        if (siteInfo.eType != CMSSDK.DeviceType.IPcam)
        {
          SiteComboItem item = new SiteComboItem(siteInfo, this);
          item.ToolTip = siteInfo.sIP;
          SiteList.Add(item);
        }
        else
        {
          SiteComboItem ipcamItem = new SiteComboItem(siteInfo, this);
          ipcamItem.ToolTip = siteInfo.sIP;
          IPCamSiteList.Add(ipcamItem);
        }
      }
      this.RemotePbExpanderContent.InitRemoteSiteCombo(SiteList);
      this.RemoteIPCamExpanderContent.InitRemoteSiteCombo(IPCamSiteList);
    }

    /// <summary>
    /// Points the seven child panels back at this tab, caches the stack panel controls, restores
    /// the saved settings and then expands the expander for currentPbMode. The controls are cached
    /// first because the restore methods set values on them.
    /// </summary>
    void InitialSettings()
    {
      // Set singleton instance object.
      this.RemotePbExpanderContent.SetPbInstance(this);
      this.RemotePbStackPanel.SetPbInstance(this);
      this.LocalPbExpanderContent.SetPbInstance(this);
      this.LocalPbStackPanel.SetPbInstance(this);
      this.LocalFilePbExpanderContent.SetPbInstance(this);
      this.LocalFilePbStackPanel.SetPbInstance(this);
      this.RemoteIPCamExpanderContent.SetPbInstance(this);

      // Control shortcuts must exist before the Initial*Settings calls below write to them.
      InitRemotePbStackPanel();
      InitLocalPbStackPanel();
      InitLocalFilePbStackPanel();

      InitialRemotePbSettings();
      InitialLocalPbSettings();
      InitialLocalFilePbSettings();

      // Expanding an expander runs its Expanded handler, which does the full setup for that mode.
      switch (currentPbMode)
      {
        case PbMode.RemotePbMode:
          RemotePbExpander.IsExpanded = true;
          break;
        case PbMode.LocalPbMode:
          LocalPbExpander.IsExpanded = true;
          break;
        case PbMode.LocalFilePbMode:
          LocalFilePbExpander.IsExpanded = true;
          break;
        default:
          // Default mode: every expander row shows only its header and all three stack panels are
          // hidden.
          MainDockPanel.RowDefinitions[0].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[1].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[2].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[3].Height = new GridLength(leftGridExpanderHeight);

          RemotePbStackPanel.Visibility = Visibility.Collapsed;
          LocalPbStackPanel.Visibility = Visibility.Collapsed;
          LocalFilePbStackPanel.Visibility = Visibility.Collapsed;
          break;
      }
    }

    /// <summary>
    /// Makes one mode exclusive. It collapses the other expanders (their Collapsed handlers run),
    /// shows only the matching stack panel, clears time bar adorners from the sliders the mode does
    /// not use, and gives the mode's row Auto height. Outside local mode, row 0 gets twice the
    /// header height and the rest one header height.
    /// </summary>
    void InitialPbModeUI(PbMode pbMode)
    {
      switch (pbMode)
      {
        case PbMode.RemotePbMode:

          LocalPbExpander.IsExpanded = false;
          LocalEventExpander.IsExpanded = false;
          LocalExportExpander.IsExpanded = false;
          LocalFilePbExpander.IsExpanded = false;
          RemoteIPCamExpander.IsExpanded = false;

          RemotePbStackPanel.Visibility = Visibility.Visible;
          LocalPbStackPanel.Visibility = Visibility.Collapsed;
          LocalFilePbStackPanel.Visibility = Visibility.Collapsed;

          ClearAdorners(PbSlider_local);

          MainDockPanel.RowDefinitions[0].Height = new GridLength(leftGridExpanderHeight * 2);
          MainDockPanel.RowDefinitions[1].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[2].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[3].Height = new GridLength(1, System.Windows.GridUnitType.Auto);
          break;
        case PbMode.LocalPbMode:

          RemotePbExpander.IsExpanded = false;
          LocalFilePbExpander.IsExpanded = false;
          RemoteIPCamExpander.IsExpanded = false;

          RemotePbStackPanel.Visibility = Visibility.Collapsed;
          LocalPbStackPanel.Visibility = Visibility.Visible;
          LocalFilePbStackPanel.Visibility = Visibility.Collapsed;

          ClearAdorners(PbSlider_remote);

          MainDockPanel.RowDefinitions[0].Height = new GridLength(1, System.Windows.GridUnitType.Auto);
          MainDockPanel.RowDefinitions[1].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[2].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[3].Height = new GridLength(leftGridExpanderHeight);
          break;
        case PbMode.LocalFilePbMode:

          RemotePbExpander.IsExpanded = false;
          LocalPbExpander.IsExpanded = false;
          LocalEventExpander.IsExpanded = false;
          LocalExportExpander.IsExpanded = false;
          RemoteIPCamExpander.IsExpanded = false;

          RemotePbStackPanel.Visibility = Visibility.Collapsed;
          LocalPbStackPanel.Visibility = Visibility.Collapsed;
          LocalFilePbStackPanel.Visibility = Visibility.Visible;

          ClearAdorners(PbSlider_remote);
          ClearAdorners(PbSlider_local);

          MainDockPanel.RowDefinitions[0].Height = new GridLength(leftGridExpanderHeight * 2);
          MainDockPanel.RowDefinitions[1].Height = new GridLength(1, System.Windows.GridUnitType.Auto);
          MainDockPanel.RowDefinitions[2].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[3].Height = new GridLength(leftGridExpanderHeight);
          break;
        case PbMode.RemoteIPCamMode:
          RemotePbExpander.IsExpanded = false;
          LocalPbExpander.IsExpanded = false;
          LocalEventExpander.IsExpanded = false;
          LocalExportExpander.IsExpanded = false;
          LocalFilePbExpander.IsExpanded = false;

          RemotePbStackPanel.Visibility = Visibility.Visible;
          LocalPbStackPanel.Visibility = Visibility.Collapsed;
          LocalFilePbStackPanel.Visibility = Visibility.Collapsed;

          ClearAdorners(PbSlider_remote);
          ClearAdorners(PbSlider_local);
          MainDockPanel.RowDefinitions[0].Height = new GridLength(leftGridExpanderHeight * 2);
          MainDockPanel.RowDefinitions[1].Height = new GridLength(leftGridExpanderHeight);
          MainDockPanel.RowDefinitions[2].Height = new GridLength(1, System.Windows.GridUnitType.Auto);
          MainDockPanel.RowDefinitions[3].Height = new GridLength(leftGridExpanderHeight);
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Show the information of remote event item list
    /// </summary>
    public void ShowEventListView_remote()
    {
      // Refills the stack panel list and the display grid's remote list from listEventItem_remote,
      // keeping only items with a positive serial number and channel. It then sets the pager: page
      // 0 with fewer than 120 items hides the pager, page 0 hides Previous, and a later page with
      // fewer than 120 items hides Next because it is the last page.
      if (listEventItem_remote == null)
      {
        return;
      }

      EventListView_remote.Items.Clear();
      PlaybackDisplayGrid.ListView.RemoteListView.Items.Clear();
      for (int i = 0; i < listEventItem_remote.Count; i++)
      {
        RemoteEventItem eventItem = listEventItem_remote[i];
        if (eventItem.SerialNo > 0 && eventItem.Channel > 0)
        {
          EventListView_remote.Items.Add(eventItem);
          PlaybackDisplayGrid.ListView.RemoteListView.Items.Add(eventItem);
        }
      }

      // The page index comes from the expander content, and the per-page count here is
      // eventNumPerPage_remote (120).
      int currentEventPageIndex = this.RemotePbExpanderContent.PageIndex;
      if (currentEventPageIndex == 0 && listEventItem_remote.Count < eventNumPerPage_remote)
      {
        PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Collapsed;
      }
      else
      {
        PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Visible;
      }

      if (currentEventPageIndex == 0)
      {
        PlaybackDisplayGrid.ListView.EventPreviousPagetBtn.Visibility = Visibility.Collapsed;
      }
      else
      {
        PlaybackDisplayGrid.ListView.EventPreviousPagetBtn.Visibility = Visibility.Visible;
      }
      if (currentEventPageIndex != 0 && listEventItem_remote.Count < eventNumPerPage_remote)
      {
        PlaybackDisplayGrid.ListView.EventNextPageBtn.Visibility = Visibility.Collapsed;
      }
      else
      {
        PlaybackDisplayGrid.ListView.EventNextPageBtn.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Prepares for a new local search: the total count goes to 0 and the local event list is
    /// emptied, or created on first use.
    /// </summary>
    public void InitEventListSearch()
    {
      totalEventListCount = 0;
      if (listEventItem_local == null)
      {
        listEventItem_local = new List<LocalEventItem>();
      }
      else
      {
        listEventItem_local.Clear();
      }
    }

    int totalEventListCount = 0;
    /// <summary>
    /// Assigning a page index always refreshes the page label. ShowEventListPageNum sets it to 0
    /// after a new total arrives.
    /// </summary>
    public int eventPageIndex
    {
      get { return _eventPageIndex; }
      set
      {
        _eventPageIndex = value;
        if (totalEventListCount / eventNumPerPage != 0)
        {
          PlaybackDisplayGrid.ListView.EventPageIdx.Visibility = Visibility.Visible;
        }
        else
        {
          PlaybackDisplayGrid.ListView.EventPageIdx.Visibility = Visibility.Visible;
        }
        updateEventPageIndex();
      }
    }

    /// <summary>
    /// Page count is total divided by eventNumPerPage, rounded up, with at least one page. For
    /// example, 250 items give 3 pages, 200 give 2 and 0 give 1. The label then reads like 1/3.
    /// </summary>
    void updateEventPageIndex()
    {
      int totalPageNumber = 0;
      if (totalEventListCount % eventNumPerPage != 0)
      {
        totalPageNumber = totalEventListCount / eventNumPerPage + 1;
      }
      else
      {
        if (totalEventListCount == 0)
        {
          totalPageNumber = 1;
        }
        else
        {
          totalPageNumber = totalEventListCount / eventNumPerPage;
        }
      }
      PlaybackDisplayGrid.ListView.EventPageIdx.Content = string.Format("{0}/{1}", eventPageIndex + 1, totalPageNumber);
    }

    /// <summary>
    /// Stores the new total and returns to the first page, which refreshes the label.
    /// </summary>
    public void ShowEventListPageNum(int totalEventNum)
    {
      totalEventListCount = totalEventNum;
      this.eventPageIndex = 0;
    }

    public void ShowEventListView_local()
    {
      // An empty or missing list only hides the pager and returns, so the rows already shown stay
      // in place.
      if (listEventItem_local == null || listEventItem_local.Count == 0)
      {
        PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Collapsed;
        return;
      }
      PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Visible;

      LocalPbStackPanel.EventListView.Items.Clear();
      PlaybackDisplayGrid.ListView.EventListView.Items.Clear();

      TimeSpan t = new TimeSpan();
      if (bEventListFiltByTime_local)
      {
        if (this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value.HasValue)
        {
          t = this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value.Value - new DateTime(1970, 1, 1);
          double startTimestamp = t.TotalSeconds;
        }

        if (this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.HasValue)
        {
          t = this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.Value - new DateTime(1970, 1, 1);
          double endTimestamp = t.TotalSeconds;
        }
      }

      // Each item is added to both the stack panel list and the display grid list, in list order.
      for (int i = 0; i < listEventItem_local.Count; i++)
      {
        LocalEventItem item = listEventItem_local[i];
        EventListView_local.Items.Add(item);
        PlaybackDisplayGrid.ListView.EventListView.Items.Add(item);
      }
      updateEventPageIndex();
    }

    #endregion
    #region Expander Event

    /// <summary>
    /// Applies toolExpanderWidthOffset to the visible stack panel's slider, border, canvas scroll
    /// and highlight reference width, then flips the offset's sign, so alternate calls narrow and
    /// widen by 140. IsToolExpanderChanging makes the size handler drop the size event this toggle
    /// causes.
    /// </summary>
    public void ToolExpanded_Changed()
    {
      if (toolExpanderWidthOffset == 0)
        return;

      IsToolExpanderChanging = true;
      // The baseline moves with the toggle, so a grid resize caused by the tool panel is not
      // counted a second time.
      preWindowWidth += toolExpanderWidthOffset;

      if (this.RemotePbStackPanel != null && this.RemotePbStackPanel.Visibility == Visibility.Visible)
      {
        PbSliderBorder_remote.Width += toolExpanderWidthOffset;
        PbSliderCanvasScroll_remote.Width += toolExpanderWidthOffset;
        PbSlider_remote.Width += toolExpanderWidthOffset;
        EventHighlight.Instance.SliderWidth_Reference += toolExpanderWidthOffset;
        if (this.RemotePbStackPanel.bInTimeSelectState)
        {
          // Only the remote panel is adjusted when both are visible, because the local branch is
          // an else.
          RemotePbStackPanel.DrawExportAdorner();   // callback to re-draw export adorner
        }
      }
      else if (this.LocalPbStackPanel != null && this.LocalPbStackPanel.Visibility == Visibility.Visible)
      {
        PbSliderBorder_local.Width += toolExpanderWidthOffset;
        PbSliderCanvasScroll_local.Width += toolExpanderWidthOffset;
        PbSlider_local.Width += toolExpanderWidthOffset;
        EventHighlight.Instance.SliderWidth_Reference += toolExpanderWidthOffset;
        if (this.LocalPbStackPanel.bInTimeSelectState)
        {
          LocalPbStackPanel.DrawExportAdorner();   // callback to re-draw export adorner
        }
      }

      // After a narrowing the offset is +140, ready to widen on the next toggle.
      toolExpanderWidthOffset = -1 * toolExpanderWidthOffset;
    }

    /// <summary>
    /// Handles both expand and collapse of the main expander, reading IsExpanded. The highlight
    /// reference shrinks by the expander width on expand and grows by it on collapse, the visible
    /// sliders take the signed offset, and the sign then flips.
    /// </summary>
    private void MainPbExpander_Expanded(object sender, RoutedEventArgs e)
    {
      // Before Loaded records the offset it is 0, so early toggles change nothing.
      if (mainPbExpanderWidthOffset == 0)
        return;

      if ((sender as Expander).IsExpanded)
        EventHighlight.Instance.SliderWidth_Reference -= (mainPbExpanderWidthOffset > 0 ? mainPbExpanderWidthOffset : mainPbExpanderWidthOffset * (-1));		// For playback time bar
      else
        EventHighlight.Instance.SliderWidth_Reference += (mainPbExpanderWidthOffset > 0 ? mainPbExpanderWidthOffset : mainPbExpanderWidthOffset * (-1));		// For playback time bar

      if (this.RemotePbStackPanel != null && this.RemotePbStackPanel.Visibility == Visibility.Visible)
      {
        PbSliderBorder_remote.Width += mainPbExpanderWidthOffset;
        PbSliderCanvasScroll_remote.Width += mainPbExpanderWidthOffset;
        PbSlider_remote.Width += mainPbExpanderWidthOffset;
      }
      else if (this.LocalPbStackPanel != null && this.LocalPbStackPanel.Visibility == Visibility.Visible)
      {
        PbSliderBorder_local.Width += mainPbExpanderWidthOffset;
        PbSliderCanvasScroll_local.Width += mainPbExpanderWidthOffset;
        PbSlider_local.Width += mainPbExpanderWidthOffset;
      }
      mainPbExpanderWidthOffset = -1 * mainPbExpanderWidthOffset;
    }

    /// <summary>
    /// Enters remote recorder mode. With no sites it disables playback. It selects the first site
    /// if none is selected, lays out the mode, sizes the sliders from the grid, restores the
    /// calendar and logs in unless a bookmark replay is running. It then minimizes the splitter and
    /// shows only the remote event list.
    /// </summary>
    private void RemotePbExpander_Expanded(object sender, RoutedEventArgs e)
    {
      // Marking the event handled keeps it from reaching enclosing expanders.
      e.Handled = true;
      if (SiteList.Count() == 0)
      {
        this.RemotePbExpanderContent.RemoteSiteCombo.SelectedIndex = -1;
        DisableRemotePb();
      }
      if (this.RemotePbExpanderContent.RemoteSiteCombo.SelectedIndex == -1)
      {
        this.RemotePbExpanderContent.SetSiteComboAtFirst();
      }
      currentPbMode = PbMode.RemotePbMode;
      InitialPbModeUI(currentPbMode);
      ShowPbBarTime(default(DateTime));
      this.RemotePbStackPanel.Visibility = Visibility.Visible;
      if (MainPlaybackGrid.ActualWidth != 0)
      {
        // For example, a grid 1224 wide gives a border and slider of 710 + 200 = 910 and a canvas
        // scroll of 735 + 200 = 935. A zero width means the grid has not been laid out, so the
        // widths are left as they are.
        PbSliderBorder_remote.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
        PbSlider_remote.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
        PbSliderCanvasScroll_remote.Width = PB_SLIDER_CANVAS_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
      }

      InitialRemotePbCalendar();

      // A bookmark replay supplies its own site and time, so the normal login is skipped.
      if (!this.RemotePbStackPanel.IsReplayFromBk)
        this.RemotePbExpanderContent.RemoteSiteLogin();

      PbGridSplitterHeightAdjust();

      ClearAdorners(PbSlider_remote);
      this.RemotePbExpanderContent.ChangeToRemotePbMode();
      PlaybackDisplayGrid.SetDisplayContentSelection(null);
      RemoteCamInfo.Visibility = Visibility.Collapsed;

      // The scroll viewer may use the grid height minus 140.
      RemotePbScrollViewer.MaxHeight = MainPlaybackGrid.ActualHeight - 140;

      // The double-click handler toggles, so calling it only when the splitter is not minimized
      // always leaves it minimized. The splitter is then locked.
      if (!bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = false;

      PlaybackDisplayGrid.ListView.ListViewGrid.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.EventListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.FilePbListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.RemoteListView.Visibility = Visibility.Visible;
      PlaybackDisplayGrid.ListView.IPCamExportListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Visible;

      this.RemotePbExpanderContent.RemoteNormal.IsExpanded = true;

      EventHighlight.Instance.ResetVariables(zoomRatio);		// For playback time bar
    }

    /// <summary>
    /// Saves the remote time bar state for the active function (playback or archive), clears every
    /// remote slider adorner, stops playback and restores the splitter from its minimized state.
    /// </summary>
    private void RemotePbExpander_Collapsed(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      CheckAllExpander_Expanded();
      if (this.RemotePbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
      {
        SavePreRemotePbSettings();
      }
      else
      {
        SavePreRemotePbArchiveSettings();
      }

      ClearAdorners(PbSlider_remote, true);

      // IP camera mode shares RemotePbStackPanel, so the panel stays visible when the collapse
      // came from switching to that mode.
      if(currentPbMode != PbMode.RemoteIPCamMode)
        this.RemotePbStackPanel.Visibility = Visibility.Collapsed;

      this.RemotePbStackPanel.StopPlaying(false, true);
      if (bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = true;
    }

    /// <summary>
    /// Enters local date playback. It docks the event expander at the bottom, selects the first
    /// site if none is selected, turns both toggles on, closes the event and export panes, sizes
    /// the sliders, refreshes the calendar, minimizes the splitter and copies the live layout.
    /// </summary>
    private void LocalPbExpander_Expanded(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      LocalEventExpander.SetValue(DockPanel.DockProperty, Dock.Bottom);
      if (this.LocalPbExpanderContent.LocalPbSiteCombo.SelectedIndex == -1)
      {
        this.LocalPbExpanderContent.LocalPbSiteCombo.SelectedIndex = 0;
      }
      currentPbMode = PbMode.LocalPbMode;
      InitialPbModeUI(currentPbMode);

      // Type on means the date time bar and function on means playback. The event pane turns type
      // off, and the export pane turns function off.
      this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked = true;
      this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked = true;
      LocalEventExpander.IsExpanded = false;
      LocalExportExpander.IsExpanded = false;

      ShowPbBarTime(default(DateTime));
      this.LocalPbStackPanel.Visibility = Visibility.Visible;
      if (MainPlaybackGrid.ActualWidth != 0)
      {
        PbSliderBorder_local.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
        PbSlider_local.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
        PbSliderCanvasScroll_local.Width = PB_SLIDER_CANVAS_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
      }
      InitialLocalPbCalendar();
      PbGridSplitterHeightAdjust();

      PlaybackDisplayGrid.SetDisplayContentSelection(null);
      LocalCamInfo.Visibility = Visibility.Collapsed;

      // The scroll viewer shrinks only when the grid is taller than 140, which keeps the maximum
      // height positive.
      if (MainPlaybackGrid.ActualHeight > 140)
        LocalPbScrollViewer.MaxHeight = MainPlaybackGrid.ActualHeight - 140;

      if (!bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = false;
      this.LocalPbStackPanel.TimeLineTriangleImg.Visibility = Visibility.Visible;
      // Clears the camera data the local panel held from earlier playback.
      this.LocalPbStackPanel.listCameraData.Clear();

      // Put the display setting to tabpb
      VMS.TabItems.LiveView.View CopyView = VMS.TabItems.LiveView.ViewConfig.Instance.ShowedView;
      PlaybackDisplayGrid.splitToolbar.SetSplit(CopyView.GetLayoutSpans(CopyView.CurrentLayout), CopyView.SpanPreviousIndex[CopyView.ModeComboIdx], CopyView.SplitMode);

      EventHighlight.Instance.ResetVariables(zoomRatio);		// For playback time bar
    }

    /// <summary>
    /// The local view is torn down only when another mode's expander has already changed
    /// currentPbMode. Collapsing toward the local event or export pane keeps local mode, so that
    /// teardown is skipped.
    /// </summary>
    private void LocalPbExpander_Collapsed(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      LocalEventExpander.SetValue(DockPanel.DockProperty, Dock.Top);

      if (bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = true;

      CheckAllExpander_Expanded();

      if (currentPbMode != PbMode.LocalPbMode)
      {
        SetUIofLocalExpanderCollapse();
      }

      this.LocalPbStackPanel.TimeLineTriangleImg.Visibility = Visibility.Hidden;
      // Leaves any export time selection and removes its adorner.
      this.LocalPbStackPanel.bInTimeSelectState = false;

      this.LocalPbStackPanel.ClearExportAdorner();
    }

    /// <summary>
    /// Enters file playback. It binds the tree view to the expander content's ViewModel, minimizes
    /// the splitter and shows only the file list. It then shows the file expander, hides
    /// FakeFileExpander and the local export expander, and marks both file expanders expanded.
    /// </summary>
    private void LocalFilePbExpander_Expanded(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      currentPbMode = PbMode.LocalFilePbMode;
      InitialPbModeUI(currentPbMode);
      this.LocalFilePbStackPanel.Visibility = Visibility.Visible;
      Binding binding = new Binding();
      binding.Source = this.LocalFilePbExpanderContent;
      binding.Path = new PropertyPath("ViewModel");
      this.LocalFilePbExpanderContent.LocalFilePbTreeView.SetBinding(FrameworkElement.DataContextProperty, binding);
      PbGridSplitterHeightAdjust();

      PlaybackDisplayGrid.SetDisplayContentSelection(null);
      LocalFileCamInfo.Visibility = Visibility.Collapsed;

      // File mode keeps 195 pixels of the grid for other content, where the local and remote modes
      // keep 140.
      LocalFilePbScrollViewer.MaxHeight = MainPlaybackGrid.ActualHeight - 195;

      if (!bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = false;

      PlaybackDisplayGrid.ListView.ListViewGrid.Visibility = Visibility.Visible;
      PlaybackDisplayGrid.ListView.EventListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.FilePbListView.Visibility = Visibility.Visible;
      PlaybackDisplayGrid.ListView.RemoteListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.IPCamExportListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Collapsed;

      this.LocalFilePbExpander.Visibility = Visibility.Visible;
      this.FakeFileExpander.Visibility = Visibility.Collapsed;
      this.LocalExportExpander.Visibility = Visibility.Collapsed;
      this.LocalFilePbExpander.IsExpanded = true;
      this.FakeFileExpander.IsExpanded = true;
    }

    /// <summary>
    /// Stops file playback as if the stop button had been clicked, and hides the file camera info.
    /// </summary>
    private void LocalFilePbExpander_Collapsed(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      CheckAllExpander_Expanded();
      this.LocalFilePbStackPanel.Visibility = Visibility.Collapsed;
      this.LocalFilePbStackPanel.SetIsClickStopBtn(true);
      this.LocalFilePbStackPanel.StopPlaying(false);

      PlaybackDisplayGrid.SetDisplayContentSelection(null);
      LocalFileCamInfo.Visibility = Visibility.Collapsed;
      this.FakeFileExpander.IsExpanded = false;
    }

    /// <summary>
    /// Enters IP camera mode, which shares RemotePbStackPanel with remote mode. It selects the
    /// first camera if none is selected, always logs in and switches the remote expander content to
    /// its IP camera archive layout.
    /// </summary>
    private void RemoteIPCamExpander_Expanded(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      if (IPCamSiteList.Count() == 0)
      {
        this.RemoteIPCamExpanderContent.RemoteSiteCombo.SelectedIndex = -1;
      }
      if (this.RemoteIPCamExpanderContent.RemoteSiteCombo.SelectedIndex == -1)
      {
        this.RemoteIPCamExpanderContent.SetSiteComboAtFirst();
      }
      currentPbMode = PbMode.RemoteIPCamMode;
      InitialPbModeUI(currentPbMode);

      double toolOffset = 0;
      // While the tool panel is expanded the offset holds +140, so subtracting it keeps the
      // sliders narrowed. For example, a 1224 grid gives 710 + 200 - 140 = 770.
      if (bToolExpanded)
        toolOffset = toolExpanderWidthOffset;

      if (MainPlaybackGrid.ActualWidth != 0)
      {
        PbSliderBorder_remote.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
        PbSlider_remote.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
        PbSliderCanvasScroll_remote.Width = PB_SLIDER_CANVAS_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
      }

      this.RemoteIPCamExpanderContent.RemoteSiteLogin();

      PbGridSplitterHeightAdjust();

      this.RemotePbExpanderContent.ChangeToArchiveIPCamMode();

      if (!bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = false;

      PlaybackDisplayGrid.ListView.ListViewGrid.Visibility = Visibility.Visible;
      PlaybackDisplayGrid.ListView.EventListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.FilePbListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.RemoteListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.IPCamExportListView.Visibility = Visibility.Visible;
      PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The shared stack panel is hidden only when the new mode is not remote recorder playback.
    /// </summary>
    private void RemoteIPCamExpander_Collapsed(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      CheckAllExpander_Expanded();
      if (currentPbMode != PbMode.RemotePbMode)
      {
        this.RemotePbStackPanel.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// A left click on any mode expander first asks about a running archive or conversion.
    /// Answering No marks the click handled, so the expander does not toggle.
    /// </summary>
    private void RemotePbExpander_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        ChangeExpanderWhileArchving(e);
      }
    }

    private void LocalPbExpander_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        ChangeExpanderWhileArchving(e);
      }
    }

    private void LocalFilePbExpander_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        ChangeExpanderWhileArchving(e);
      }
    }

    private void RemoteIPCamExpander_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        ChangeExpanderWhileArchving(e);
      }
    }
    /// <summary>
    /// Opens the local event pane. It takes the top dock slot, closes the playback and export panes
    /// and sets type off and function on. Only when entering from another mode does it run the
    /// local mode setup, sizing from the window width instead of the grid. The display is forced to
    /// one split and the bar time panel is hidden.
    /// </summary>
    private void LocalEventExpander_Expanded(object sender, RoutedEventArgs e)
    {
      e.Handled = true;

      LocalEventExpander.SetValue(DockPanel.DockProperty, Dock.Top);
      LocalExportExpander.SetValue(DockPanel.DockProperty, Dock.Bottom);
      LocalPbExpander.IsExpanded = false;
      LocalExportExpander.IsExpanded = false;
      this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked = false;		// For playback time bar
      this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked = true;
      if (currentPbMode != PbMode.LocalPbMode)
      {
        if (this.LocalPbExpanderContent.LocalPbSiteCombo.SelectedIndex == -1)
        {
          this.LocalPbExpanderContent.LocalPbSiteCombo.SelectedIndex = 0;
        }
        currentPbMode = PbMode.LocalPbMode;
        InitialPbModeUI(currentPbMode);
        ShowPbBarTime(default(DateTime));
        this.LocalPbStackPanel.Visibility = Visibility.Visible;
        Window window = Window.GetWindow(this);

        double toolOffset = 0;
        if (this.bToolExpanded)
            toolOffset = toolExpanderWidthOffset;

        // For example, a 1280-wide window with the tool panel expanded gives 710 + 256 - 140 =
        // 826.
        PbSliderBorder_local.Width = PB_SLIDER_WIDTH + (window.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset; 
        PbSlider_local.Width = PB_SLIDER_WIDTH + (window.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
        PbSliderCanvasScroll_local.Width = PB_SLIDER_CANVAS_WIDTH + (window.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
        InitialLocalPbCalendar();
        PbGridSplitterHeightAdjust();

        ClearAdorners(PbSlider_local);
        PlaybackDisplayGrid.SetDisplayContentSelection(null);
        LocalCamInfo.Visibility = Visibility.Collapsed;

        if (MainPlaybackGrid.ActualHeight > 140)
          LocalPbScrollViewer.MaxHeight = MainPlaybackGrid.ActualHeight - 140;
      }

      if (PlaybackDisplayGrid.splitToolbar.CurrentSplit != CustomizeUtility.DisplayGrid.eSpiltMode.split_1)
          PlaybackDisplayGrid.splitToolbar.SetSplit(CustomizeUtility.DisplayGrid.eSpiltMode.split_1);    // Local mode only show 1 channel
      
      if (!bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = false;

      this.LocalPbStackPanel.BarTimePanel.Visibility = Visibility.Collapsed;

      PlaybackDisplayGrid.ListView.ListViewGrid.Visibility = Visibility.Visible;
      PlaybackDisplayGrid.ListView.EventListView.Visibility = Visibility.Visible;
      PlaybackDisplayGrid.ListView.FilePbListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.RemoteListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.IPCamExportListView.Visibility = Visibility.Collapsed;
      PlaybackDisplayGrid.ListView.SwitchListPagePanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Stops local playback on every collapse, then tears down local mode only when another mode
    /// has taken over. The splitter is restored and the bar time panel shown again.
    /// </summary>
    private void LocalEventExpander_Collapsed(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      this.LocalPbStackPanel.StopPlaying(false);

      CheckAllExpander_Expanded();

      if (currentPbMode != PbMode.LocalPbMode)
      {
        SetUIofLocalExpanderCollapse();
      }
      if (bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);
      PbGridSplitter.IsEnabled = true;

      this.LocalPbStackPanel.BarTimePanel.Visibility = Visibility.Visible;
    }

    private void LocalEventExpander_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        ChangeExpanderWhileArchving(e);
      }
    }

    /// <summary>
    /// Opens the export pane with type on and function off, so later saves go to the archive zoom
    /// slot. The valid range text runs from one month before the app clock's time to that time. Row
    /// 2 drops to 0 and row 4 gets a header height, and FakeFileExpander replaces the file
    /// expander.
    /// </summary>
    private void LocalExportExpander_Expanded(object sender, RoutedEventArgs e)
    {
      e.Handled = true;

      LocalEventExpander.SetValue(DockPanel.DockProperty, Dock.Top);
      LocalExportExpander.SetValue(DockPanel.DockProperty, Dock.Top);
      LocalPbExpander.IsExpanded = false;
      LocalEventExpander.IsExpanded = false;
      this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked = true;		// For playback time bar
      this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked = false;
      
      if (currentPbMode != PbMode.LocalPbMode)
      {
        if (this.LocalPbExpanderContent.LocalPbSiteCombo.SelectedIndex == -1)
        {
          this.LocalPbExpanderContent.LocalPbSiteCombo.SelectedIndex = 0;
        }
        currentPbMode = PbMode.LocalPbMode;
        InitialPbModeUI(currentPbMode);
        ShowPbBarTime(default(DateTime));
        this.LocalPbStackPanel.Visibility = Visibility.Visible;
        Window window = Window.GetWindow(this);

        double toolOffset = 0;
        if (this.bToolExpanded)
            toolOffset = toolExpanderWidthOffset;

        PbSliderBorder_local.Width = PB_SLIDER_WIDTH + (window.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
        PbSlider_local.Width = PB_SLIDER_WIDTH + (window.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
        PbSliderCanvasScroll_local.Width = PB_SLIDER_CANVAS_WIDTH + (window.ActualWidth - MAIN_WINDOW_WIDTH) - toolOffset;
        InitialLocalPbCalendar();
        PbGridSplitterHeightAdjust();

        ClearAdorners(PbSlider_local);
        // Draws the tick labels at once, because this path skips the calendar's own redraw.
        DrawTickTimeText_local(drawingRange, alignmentType_local, zoomRatio);
        PlaybackDisplayGrid.SetDisplayContentSelection(null);
        LocalCamInfo.Visibility = Visibility.Collapsed;

        if (MainPlaybackGrid.ActualHeight > 140)
          LocalPbScrollViewer.MaxHeight = MainPlaybackGrid.ActualHeight - 140;
      }
      
      if (!bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = false;

      this.LocalPbStackPanel.BarTimePanel.Visibility = Visibility.Collapsed;

      // Both ends come from the app clock rather than the system clock, so they follow the user
      // time used elsewhere in this tab.
      this.LocalPbExpanderContent.ArchiveValidStartTimeText.Text = DigitalClock.Instance.CurTime.AddMonths(-1).ToString("yyyy/MM/dd HH:mm:ss");
      this.LocalPbExpanderContent.ArchiveValidEndTimeText.Text = DigitalClock.Instance.CurTime.ToString("yyyy/MM/dd HH:mm:ss");

      LocalFilePbExpander.Visibility = Visibility.Collapsed;
      FakeFileExpander.Visibility = Visibility.Visible;
      this.LocalExportExpander.Visibility = Visibility.Visible;

      MainDockPanel.RowDefinitions[0].Height = new GridLength(1, System.Windows.GridUnitType.Auto);
      MainDockPanel.RowDefinitions[1].Height = new GridLength(leftGridExpanderHeight);
      MainDockPanel.RowDefinitions[2].Height = new GridLength(0);
      MainDockPanel.RowDefinitions[3].Height = new GridLength(leftGridExpanderHeight);
      MainDockPanel.RowDefinitions[4].Height = new GridLength(leftGridExpanderHeight);

      this.LocalExportExpander.IsExpanded = true;
      this.FakeLocalExpander.IsExpanded = true;
    }

    /// <summary>
    /// Undoes the export layout. The file expander comes back, FakeFileExpander and the export
    /// expander are hidden, and both export expanders are marked closed.
    /// </summary>
    private void LocalExportExpander_Collapsed(object sender, RoutedEventArgs e)
    {
      e.Handled = true;
      CheckAllExpander_Expanded();
      if (currentPbMode != PbMode.LocalPbMode)
      {
        SetUIofLocalExpanderCollapse();
      }
      if (bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);

      PbGridSplitter.IsEnabled = true;
      this.LocalPbStackPanel.BarTimePanel.Visibility = Visibility.Visible;

      LocalFilePbExpander.Visibility = Visibility.Visible;
      FakeFileExpander.Visibility = Visibility.Collapsed;
      this.LocalExportExpander.Visibility = Visibility.Collapsed;

      this.LocalExportExpander.IsExpanded = false;
      this.FakeLocalExpander.IsExpanded = false;
    }

    private void LocalExportExpander_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        ChangeExpanderWhileArchving(e);
      }
    }

    /// <summary>
    /// Leaves local mode. It saves the playback or archive state per the function toggle, clears
    /// every local adorner and camera title, hides and stops the local panel and forgets the
    /// selected sites.
    /// </summary>
    private void SetUIofLocalExpanderCollapse()
    {
      if (this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
      {
        SavePreLocalPbSettings();
      }
      else
      {
        SavePreLocalPbArchiveSettings();
      }

      ClearAdorners(PbSlider_local, true);
      this.LocalPbStackPanel.CameraTitlePanel.Children.Clear();
      this.LocalPbStackPanel.Visibility = Visibility.Collapsed;
      this.LocalPbStackPanel.StopPlaying(false);
      listSelectedSiteIndex.Clear();

      PlaybackDisplayGrid.SetDisplayContentSelection(null);
      LocalCamInfo.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Asks before leaving a busy state, and both prompts can appear for one click. For archiving
    /// on the selected remote site, No cancels the click and Yes stops that archive. For a running
    /// conversion, No cancels and returns, and Yes stops the export.
    /// </summary>
    public void ChangeExpanderWhileArchving(MouseButtonEventArgs e)
    {
      SiteInfo selectedSiteInfo = SiteManager.GetSitefromUID(RemotePbExpanderContent.Instance.GetSiteUid());
      if (selectedSiteInfo != null && selectedSiteInfo.IsArchiving)
      {
        if (MessageBox.Show((string)this.FindResource("StopArchiveQuestionStr"),
                            (string)this.FindResource("MainAppNameStr"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation) == MessageBoxResult.No)
        {
          e.Handled = true;
        }
        else
        {
          // Archiving executing on remote pb will be terminated when enter local pb or other function
          RemotePbStackPanel.Instance.StopRemoteArchive(selectedSiteInfo.UID);
        }
      }

      if (FileConverter.Instance.IsConverting)
      {
        if (MessageBox.Show((string)this.FindResource("StopConvertQuestionStr"),
                            (string)this.FindResource("MainAppNameStr"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation) == MessageBoxResult.No)
        {
          e.Handled = true;
          return;
        }
        FileConverter.Instance.StopExport();
      }
    }

    /// <summary>
    /// Called from every collapse handler. When no mode expander is open, it resets the row
    /// heights, sets Default mode and locks the splitter. It un-minimizes the splitter and
    /// remembers in bSplitterMinimize_Old that it was minimized, then shrinks the main playback row
    /// to zero. Settings are saved and the list grid hidden on every call.
    /// </summary>
    private void CheckAllExpander_Expanded()
    {
      CloseLoadingAnimation();

      if (!RemotePbExpander.IsExpanded && !LocalPbExpander.IsExpanded && !LocalFilePbExpander.IsExpanded && !RemoteIPCamExpander.IsExpanded && !LocalEventExpander.IsExpanded && !LocalExportExpander.IsExpanded)
      {
        MainDockPanel.RowDefinitions[0].Height = new GridLength(leftGridExpanderHeight * 2);
        MainDockPanel.RowDefinitions[1].Height = new GridLength(leftGridExpanderHeight);
        MainDockPanel.RowDefinitions[2].Height = new GridLength(leftGridExpanderHeight);
        MainDockPanel.RowDefinitions[3].Height = new GridLength(leftGridExpanderHeight);

        currentPbMode = PbMode.Default;

        PbGridSplitter.IsEnabled = false;
        if (bSplitterMinimize)
        {
          // PbGridSplitterHeightAdjust minimizes the splitter again when a mode next opens.
          bSplitterMinimize_Old = bSplitterMinimize;
          PbGridSplitter_MouseDoubleClick(null, null);
        }
        MainPbRow.MinHeight = 0;
        MainPbRow.Height = new GridLength(0);
        MainPbRow.MaxHeight = 0;
      }

      SaveInitialSettings();
      PlaybackLayoutConfig.Instance.SaveConfig();

      PlaybackDisplayGrid.ListView.ListViewGrid.Visibility = Visibility.Collapsed;
    }

    bool bSplitterMinimize_Old = false;
    /// <summary>
    /// Re-enables the splitter and recomputes every height through a zero-length drag. It then
    /// restores the minimized state that was remembered when all expanders closed.
    /// </summary>
    private void PbGridSplitterHeightAdjust()
    {
      PbGridSplitter.IsEnabled = true;
      PbGridSplitter_DragDelta(null, new System.Windows.Controls.Primitives.DragDeltaEventArgs(0, 0));
      if (bSplitterMinimize_Old)
      {
        bSplitterMinimize_Old = false;
        PbGridSplitter_MouseDoubleClick(null, null);
      }
    }
    #endregion

    private void InitUI()
    {
      // One calendar view model is shared by the remote and local calendars.
      MainWindowViewModel pbCalendarModel = new MainWindowViewModel();
      this.RemotePbExpanderContent.MyCalendarViewBox.DataContext = pbCalendarModel;
      this.LocalPbExpanderContent.MyCalendarViewBox.DataContext = pbCalendarModel;

      Canvas_Start_Offset = this.RemotePbStackPanel.CameraTitleBorder.Width + 10;
      this.RemotePbStackPanel.Visibility = Visibility.Collapsed;

      InitPathSelectBox();
      InitArchiveFormatCombo();
      InitShowPbTime_remote();
      InitShowPbTime_local();
    }

    /// <summary>
    /// Adds the conversion path box to the file panel, with its width bound to the second grid
    /// column's actual width through NumberConverter. InitialLocalFilePbSettings and
    /// SaveLocalFilePbSettings find the box by its type.
    /// </summary>
    private void InitPathSelectBox()
    {
      ArchivePathSelectBox selecBox = new ArchivePathSelectBox();
      selecBox.Name = "ConvertSelectBox";
      selecBox.Width = 150;
      Binding binding = new Binding();
      binding.Source = this.LocalFilePbStackPanel.SecondGridColumn;
      binding.Path = new PropertyPath("ActualWidth");
      binding.Converter = new NumberConverter();
      binding.ConverterParameter = new string(new char[] { '-', ',', '5', '0' });
      binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
      selecBox.SetBinding(Button.WidthProperty, binding);
      this.LocalFilePbStackPanel.ConvertPathStackPanel.Children.Add(selecBox);
    }

    private void InitArchiveFormatCombo()
    {
      for (int i = 0; i < aOutputFormat_remote.Length; i++)
      {
        ComboBoxItem item = new ComboBoxItem();
        item.Content = aOutputFormat_remote[i];
        this.RemotePbExpanderContent.ArchiveFormatCombo.Items.Add(item);
      }

      for (int i = 0; i < aOutputFormat_local.Length; i++)
      {
        ComboBoxItem item = new ComboBoxItem();
        item.Content = aOutputFormat_local[i];
        this.LocalPbExpanderContent.ArchiveFormatCombo.Items.Add(item);
      }
    }

    /// <summary>
    /// Shares one SelectPbTime between the remote slider and its hour, minute and second text
    /// blocks. ShowPbBarTime writes the text parts through this object.
    /// </summary>
    void InitShowPbTime_remote()
    {
      selectPbTime_remote = new SelectPbTime();

      Binding valBind = new Binding();
      valBind.Source = selectPbTime_remote;
      valBind.Path = new System.Windows.PropertyPath("PbTime");
      valBind.Mode = BindingMode.TwoWay;
      this.RemotePbStackPanel.PbSlider.SetBinding(Slider.ValueProperty, valBind);

      Binding hrBind = new Binding();
      hrBind.Source = selectPbTime_remote;
      hrBind.Path = new System.Windows.PropertyPath("PbTimeHr");
      hrBind.Mode = BindingMode.TwoWay;
      this.RemotePbStackPanel.HrTxt.SetBinding(TextBlock.TextProperty, hrBind);

      Binding minBind = new Binding();
      minBind.Source = selectPbTime_remote;
      minBind.Path = new System.Windows.PropertyPath("PbTimeMin");
      minBind.Mode = BindingMode.TwoWay;
      this.RemotePbStackPanel.MinTxt.SetBinding(TextBlock.TextProperty, minBind);

      Binding secBind = new Binding();
      secBind.Source = selectPbTime_remote;
      secBind.Path = new System.Windows.PropertyPath("PbTimeSec");
      secBind.Mode = BindingMode.TwoWay;
      this.RemotePbStackPanel.SecTxt.SetBinding(TextBlock.TextProperty, secBind);
    }

    void InitShowPbTime_local()
    {
      selectPbTime_local = new SelectPbTime();

      Binding valBind = new Binding();
      valBind.Source = selectPbTime_local;
      valBind.Path = new System.Windows.PropertyPath("PbTime");
      valBind.Mode = BindingMode.TwoWay;
      this.LocalPbStackPanel.PbSlider.SetBinding(Slider.ValueProperty, valBind);

      Binding hrBind = new Binding();
      hrBind.Source = selectPbTime_local;
      hrBind.Path = new System.Windows.PropertyPath("PbTimeHr");
      hrBind.Mode = BindingMode.TwoWay;
      this.LocalPbStackPanel.HrTxt.SetBinding(TextBlock.TextProperty, hrBind);

      Binding minBind = new Binding();
      minBind.Source = selectPbTime_local;
      minBind.Path = new System.Windows.PropertyPath("PbTimeMin");
      minBind.Mode = BindingMode.TwoWay;
      this.LocalPbStackPanel.MinTxt.SetBinding(TextBlock.TextProperty, minBind);

      Binding secBind = new Binding();
      secBind.Source = selectPbTime_local;
      secBind.Path = new System.Windows.PropertyPath("PbTimeSec");
      secBind.Mode = BindingMode.TwoWay;
      this.LocalPbStackPanel.SecTxt.SetBinding(TextBlock.TextProperty, secBind);
    }

    public List<RemoteEventItem> listEventItem_remote = null;
    private List<LocalEventItem> listEventItem_local;
    /// <summary>
    /// Stores the caller's list itself, without copying it. ShowEventListView_remote reads this
    /// list.
    /// </summary>
    public void InitListEventItem_remote(List<RemoteEventItem> listItem)
    {
      listEventItem_remote = listItem;
    }

    // Different filter condition
    public void InitEventFilterTime(Int64 minTime, Int64 maxTime)
    {
      // minTime and maxTime are Unix seconds; for example, 86400 is one day after the epoch. The
      // archive range and the filter range start out equal.
      archiveMinDateTime_remote = new DateTime(1970, 1, 1).AddSeconds(minTime);
      archiveMaxDateTime_remote = new DateTime(1970, 1, 1).AddSeconds(maxTime);

      filterMinDateTime_remote = new DateTime(1970, 1, 1).AddSeconds(minTime);
      filterMaxDateTime_remote = new DateTime(1970, 1, 1).AddSeconds(maxTime);
    }

    public void InitRemotePbEventFilterCombo()		// for remote pb event search
    {
      // Fills the channel combo only while it is empty, numbering channels from 1. With
      // MaxChannelNum still 0 it stays empty, and a later call fills it.
      if (this.RemotePbExpanderContent.EventSearchByChannelCombo.Items.Count == 0)
      {
        for (int i = 0; i < MaxChannelNum; i++)
        {
          ComboBoxItem item = new ComboBoxItem();
          item.Content = (i + 1).ToString();
          this.RemotePbExpanderContent.EventSearchByChannelCombo.Items.Add(item);
          this.RemotePbExpanderContent.EventSearchByChannelCombo.SelectedIndex = 0;
        }
      }

      if (this.RemotePbExpanderContent.EventSearchByTypeCombo.Items.Count == 0)
      {
        // Listed in CMSSDK.EVENT_TYPE order, as StartGetEventList casts the index to it.
        foreach (EventType type in new EventType[] { EventType.Alarm, EventType.Motion, EventType.VideoLoss })
        {
          ComboBoxItem item = new ComboBoxItem();
          item.Content = type.ToString();
          this.RemotePbExpanderContent.EventSearchByTypeCombo.Items.Add(item);
        }
        this.RemotePbExpanderContent.EventSearchByTypeCombo.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Rebuilds the remote channel checkboxes for the selected site. Each channel gets one checked
    /// box whose Uid is its zero-based index, and both check events go to
    /// ChannelSelectBoxCheckChanged_remote. It returns early when there is no site or no selection.
    /// </summary>
    public void InitRemoteChannelSelectWrapPanel()
    {
      if (this.RemotePbExpanderContent.RemoteSiteCombo.Items.Count == 0)
      {
        return;
      }
      this.RemotePbExpanderContent.ChannelSelectWrapPanel.Children.Clear();
      SiteComboItem item = (SiteComboItem)this.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
      if (item == null)
        return;

      MaxChannelNum = item.GetSiteInfo().ChannelList.Count;
      RemotePbStackPanel.CurPbMaxChNum = MaxChannelNum;
      cameraTitle = new string[MaxChannelNum];
      for (int i = 0; i < MaxChannelNum; i++)
      {
        // Indexes 0 to 8 get a leading zero (CH01 to CH09), and index 9 onward gives CH10 and up.
        if (i <= 8)
          cameraTitle[i] = "CH0" + (i + 1).ToString();
        else
          cameraTitle[i] = "CH" + (i + 1).ToString();
      }

      drawingRange = new Time(0, PB_SLIDER_SECONDS);  		// For playback time bar  
      for (int i = 0; i < MaxChannelNum; i++)
      {
        CheckBox selectCameraBox = new CheckBox();
        selectCameraBox.IsChecked = true;
        if (i <= 8)
          selectCameraBox.Content = "CH0" + (i + 1).ToString();
        else
          selectCameraBox.Content = "CH" + (i + 1).ToString();

        // The first box of each group of three gets an 8-pixel left margin and the other two get
        // 20.
        switch (i % 3)
        {
          case 0:
            selectCameraBox.Margin = new Thickness(8, 3, 0, 5);
            break;
          case 1:
            selectCameraBox.Margin = new Thickness(20, 3, 0, 5);
            break;
          case 2:
            selectCameraBox.Margin = new Thickness(20, 3, 0, 5);
            break;
        }
        selectCameraBox.Uid = i.ToString();
        selectCameraBox.Checked += new RoutedEventHandler(ChannelSelectBoxCheckChanged_remote);
        selectCameraBox.Unchecked += new RoutedEventHandler(ChannelSelectBoxCheckChanged_remote);
        this.RemotePbExpanderContent.ChannelSelectWrapPanel.Children.Add(selectCameraBox);
      }

      // Put the display setting to tabpb 
      if (currentPbMode == PbMode.RemotePbMode)
      {
        int nChanum = this.RemotePbStackPanel.CurPbMaxChNum;
        var SplitMode = CustomizeUtility.DisplayGrid.SplitToolBar.GetSuitableSplitMode(nChanum, CustomizeUtility.DisplayGrid.eSpiltMode.split_1);
        if (PlaybackDisplayGrid.splitToolbar.CurrentSplit != SplitMode)
            PlaybackDisplayGrid.splitToolbar.SetSplit(SplitMode);

      }
    }

    /// <summary>
    /// Replaces the contents in place, so holders of the list from GetListEventItem_local see the
    /// new items. InitEventListSearch must have created the list first.
    /// </summary>
    public void AssignListEventData(List<LocalEventItem> listItem, List<String> listSiteName)
    {
      listEventItem_local.Clear();
      listEventItem_local.AddRange(listItem);
    }

    public void InitLocalPbEventFilterCombo()		// for local event search
    {
      // The local search range runs from the epoch to the app clock's time.
      filterMinDateTime_local = new DateTime(1970, 1, 1);
      filterMaxDateTime_local = DigitalClock.Instance.CurTime;

      this.LocalPbExpanderContent.EventSearchByChannelCombo.Items.Clear();
      for (int i = 0; i < maxChannel; i++)
      {
        ComboBoxItem item = new ComboBoxItem();
        item.Content = (i + 1).ToString();
        this.LocalPbExpanderContent.EventSearchByChannelCombo.Items.Add(item);
      }
      this.LocalPbExpanderContent.EventSearchByChannelCombo.SelectedIndex = 0;

      TabItems.Playback.LocalPbExpanderContent.Instance.EventSearchByTypeCombo.ItemsSource = null;
      var eventTypeStrArray = Enum.GetNames(typeof(EventType));
      List<ComboBoxItem> list = new List<ComboBoxItem>();
      // Stops before the last EventType name; for example, four names give three entries. Each
      // label is the resource named after the enum name plus Str.
      for (int i = 0; i < (eventTypeStrArray.Length - 1); i++)
      {
        var resourceStr = eventTypeStrArray[i] + "Str";
        var comboItem = new ComboBoxItem();
        comboItem.Content = (string)Application.Current.MainWindow.FindResource(resourceStr);
        list.Add(comboItem);
      }
      TabItems.Playback.LocalPbExpanderContent.Instance.EventSearchByTypeCombo.ItemsSource = list;

      TabItems.Playback.LocalPbExpanderContent.Instance.EventSearchByTypeCombo.SelectedIndex = 0;

      // Goes back to the first page, which also refreshes the page label.
      eventPageIndex = 0;
    }

    /// <summary>
    /// Like the overload above, except the filter starts at Unix second minTime and a site combo is
    /// filled from listSiteName. The page index is left unchanged.
    /// </summary>
    public void InitLocalPbEventFilterCombo(long minTime, long maxTime, List<LocalEventItem> listItem, List<String> listSiteName)		// for local event search
    {
      filterMinDateTime_local = new DateTime(1970, 1, 1).AddSeconds(minTime);
      filterMaxDateTime_local = DigitalClock.Instance.CurTime;

      this.LocalPbExpanderContent.EventSearchByChannelCombo.Items.Clear();
      for (int i = 0; i < maxChannel; i++)
      {
        ComboBoxItem item = new ComboBoxItem();
        item.Content = (i + 1).ToString();
        this.LocalPbExpanderContent.EventSearchByChannelCombo.Items.Add(item);
      }
      this.LocalPbExpanderContent.EventSearchByChannelCombo.SelectedIndex = 0;

      this.LocalPbExpanderContent.EventSearchBySiteCombo.Items.Clear();
      for (int i = 0; i < listSiteName.Count; i++)
      {
        ComboBoxItem item = new ComboBoxItem();
        item.Content = listSiteName[i];
        this.LocalPbExpanderContent.EventSearchBySiteCombo.Items.Add(item);
      }
      this.LocalPbExpanderContent.EventSearchBySiteCombo.SelectedIndex = 0;

      // In order to update resource string from combobox item
      TabItems.Playback.LocalPbExpanderContent.Instance.EventSearchByTypeCombo.ItemsSource = null;
      var eventTypeStrArray = Enum.GetNames(typeof(EventType));
      List<ComboBoxItem> list = new List<ComboBoxItem>();
      for (int i = 0; i < (eventTypeStrArray.Length - 1); i++)
      {
        var resourceStr = eventTypeStrArray[i] + "Str";
        var comboItem = new ComboBoxItem();
        comboItem.Content = (string)Application.Current.MainWindow.FindResource(resourceStr);
        list.Add(comboItem);
      }
      TabItems.Playback.LocalPbExpanderContent.Instance.EventSearchByTypeCombo.ItemsSource = list;

      TabItems.Playback.LocalPbExpanderContent.Instance.EventSearchByTypeCombo.SelectedIndex = 0;
    }

    /// <summary>
    /// Caches the remote stack panel controls that resizing, saving and drawing use throughout this
    /// tab.
    /// </summary>
    void InitRemotePbStackPanel()
    {
      MotionCheckBox_remote = this.RemotePbStackPanel.MotionCheckBox;
      AlarmCheckBox_remote = this.RemotePbStackPanel.AlarmCheckBox;
      VideoLossCheckBox_remote = this.RemotePbStackPanel.VideoLossCheckBox;
      PbSliderBorder_remote = this.RemotePbStackPanel.PbSliderBorder;
      PbSlider_remote = this.RemotePbStackPanel.PbSlider;
      ZoomSlider_remote = this.RemotePbStackPanel.ZoomSlider;
      SpeedSlider_remote = this.RemotePbStackPanel.SpeedSlider;
      PbSliderCanvasScroll_remote = this.RemotePbStackPanel.PbSliderCanvasScroll;
      EventListView_remote = this.RemotePbStackPanel.EventListView;
      PbSliderCanvas_remote = this.RemotePbStackPanel.PbSliderCanvas;
      HrTxt_remote = this.RemotePbStackPanel.HrTxt;
      MinTxt_remote = this.RemotePbStackPanel.MinTxt;
      SecTxt_remote = this.RemotePbStackPanel.SecTxt;
      AmPmTxt_remote = this.RemotePbStackPanel.AmPmTxt;
      HrBtn_remote = this.RemotePbStackPanel.HrBtn;
      MinBtn_remote = this.RemotePbStackPanel.MinBtn;
      SecBtn_remote = this.RemotePbStackPanel.SecBtn;
      AmPmBtn_remote = this.RemotePbStackPanel.AmPmBtn;
    }

    void InitLocalPbStackPanel()
    {
      MotionCheckBox_local = this.LocalPbStackPanel.MotionCheckBox;
      AlarmCheckBox_local = this.LocalPbStackPanel.AlarmCheckBox;
      VideoLossCheckBox_local = this.LocalPbStackPanel.VideoLossCheckBox;
      PbSliderBorder_local = this.LocalPbStackPanel.PbSliderBorder;
      PbSlider_local = this.LocalPbStackPanel.PbSlider;
      ZoomSlider_local = this.LocalPbStackPanel.ZoomSlider;
      SpeedSlider_local = this.LocalPbStackPanel.SpeedSlider;
      PbSliderCanvasScroll_local = this.LocalPbStackPanel.PbSliderCanvasScroll;
      EventListView_local = this.LocalPbStackPanel.EventListView;
      PbSliderCanvas_local = this.LocalPbStackPanel.PbSliderCanvas;
      HrTxt_local = this.LocalPbStackPanel.HrTxt;
      MinTxt_local = this.LocalPbStackPanel.MinTxt;
      SecTxt_local = this.LocalPbStackPanel.SecTxt;
      AmPmTxt_local = this.LocalPbStackPanel.AmPmTxt;
      HrBtn_local = this.LocalPbStackPanel.HrBtn;
      MinBtn_local = this.LocalPbStackPanel.MinBtn;
      SecBtn_local = this.LocalPbStackPanel.SecBtn;
      AmPmBtn_local = this.LocalPbStackPanel.AmPmBtn;
    }

    void InitLocalFilePbStackPanel()
    {
      LocalFilePbListView = this.LocalFilePbStackPanel.LocalFilePbListView;
    }
    /// <summary>
    /// Initialize remote pb calendar 
    /// </summary>
    void InitialRemotePbCalendar()
    {
      // Remote pb calendar initial
      if (this.RemotePbExpanderContent.PbTypeToggleSwitch.IsChecked == true)
      {
        // Date mode shows the whole day on the time bar, then resets or restores zoom and slider
        // per the function toggle.
        drawingRange = new Time(0, PB_SLIDER_SECONDS);  		// For playback time bar  
        if (this.RemotePbExpanderContent.PbFunctionToggleSwitch.IsChecked == false)
        {
          RestorePreRemotePbArchiveSettings();
        }
        else
        {
          RestorePreRemotePbSettings();
        }
      }

      if (!this.RemotePbStackPanel.IsReplayFromBk)
      {
        // A DisplayDate equal to its current value raises no change, so the handler is called
        // directly in that case. With no saved date, the calendar moves to the app clock's time.
        if(DateTime.Compare(this.RemotePbExpanderContent.RemotePbCalendar.DisplayDate, remotePbConfig.SelectCalendarDate) == 0)
          this.RemotePbExpanderContent.RemotePbCalendar_DisplayDateChanged(null, null);
        else if (DateTime.Compare(remotePbConfig.SelectCalendarDate, default(DateTime)) == 0)
          this.RemotePbExpanderContent.RemotePbCalendar.DisplayDate = DigitalClock.Instance.CurTime;
        else
          this.RemotePbExpanderContent.RemotePbCalendar.DisplayDate = remotePbConfig.SelectCalendarDate;
      }
    }

    /// <summary>
    /// Initialize local pb calendar 
    /// </summary>
    void InitialLocalPbCalendar()
    {
      // Local pb calendar initial
      if (this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked == true)
      {
        // Same flow as the remote calendar, except that a bookmark replay skips restoring
        // entirely.
        drawingRange = new Time(0, PB_SLIDER_SECONDS);  		// For playback time bar 
        if (!this.LocalPbStackPanel.IsReplayFromBk)
        {
          if (this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked == false)
          {
            RestorePreLocalPbArchiveSettings();
          }
          else
          {
            RestorePreLocalPbSettings();
          }
          // A query still running only shows the loading view, and no new one starts; a month
          // query skipped for the daily chain is sent when the chain ends.
          if (this.LocalPbExpanderContent.IsGettingMonthInfo || this.LocalPbExpanderContent.IsGettingDailyInfo)
          {
            this.LocalPbExpanderContent.ShowCanvasLoading();
            this.LocalPbExpanderContent.bGetMonthAfterDaily = !this.LocalPbExpanderContent.IsGettingMonthInfo;
          }
          else
          {
            localCalendarUpdateTime = DigitalClock.Instance.CurTime;

            // Uses the date part of the refresh time when no date was saved, where the remote
            // version uses the full time.
            if (DateTime.Compare(this.LocalPbExpanderContent.LocalPbCalendar.DisplayDate, localPbConfig.SelectCalendarDate) == 0)
              this.LocalPbExpanderContent.LocalPbCalendar_DisplayDateChanged(null, null);
            else if (DateTime.Compare(localPbConfig.SelectCalendarDate, default(DateTime)) == 0)
              this.LocalPbExpanderContent.LocalPbCalendar.DisplayDate = localCalendarUpdateTime.Date;
            else
              this.LocalPbExpanderContent.LocalPbCalendar.DisplayDate = localPbConfig.SelectCalendarDate;
          }
        }
      }
    }

    #region Adorners Control

    /// <summary>
    /// Adds one tick label adorner over the remote slider, only in remote date mode with a recorder
    /// selected. Each call adds another adorner, so callers clear the old ones first. The TimeTick_
    /// Uid lets ClearAdorners with bClearAll false remove only tick labels.
    /// </summary>
    public void DrawTickTimeText_remote(Time drawingRange, AlignmentType alignmentType = AlignmentType.Left, int zoomRation = 1)		// For playback time bar
    {
      if (currentPbMode != PbMode.RemotePbMode)
        return;

      if (SiteList.Count() == 0 || this.RemotePbExpanderContent.PbTypeToggleSwitch.IsChecked == false)
        return;

      SiteComboItem item = (SiteComboItem)this.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
      if (item != null && item.GetSiteInfo().eType == CMSSDK.DeviceType.IPcam)
      {
        return;
      }

      // Updates the layout first, so the adorner measures the slider at its current size.
      RemotePbAdornerDecorator.UpdateLayout();

      myAdornerLayer = AdornerLayer.GetAdornerLayer(PbSlider_remote);
      if (myAdornerLayer != null)
      {
        PbSliderTickTimeAdorner pstt = new PbSliderTickTimeAdorner(PbSlider_remote, drawingRange, alignmentType, zoomRatio, null);		// Add zoom ratio argument 
        pstt.Uid = "TimeTick_" + zoomRatio.ToString();						// Mark drawing ratio
        myAdornerLayer.Add(pstt);
      }
    }

    List<Time> listIntervalTime_local;
    public void InitLocalPbDailyIntervalTime(List<Time> listTime)
    {
      listIntervalTime_local = listTime;
    }

    /// <summary>
    /// Sets the local archive bounds to the chosen interval's start and end seconds on the selected
    /// calendar day. For example, interval 3600..7200 gives 01:00 to 02:00 on that day. A calendar
    /// date and a valid index are required.
    /// </summary>
    public void ResetArchiveIntervalTime(int index)
    {
      if (listIntervalTime_local == null)
        return;

      archiveMinDateTime_local = this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddSeconds(listIntervalTime_local[index].GetStartTime());
      archiveMaxDateTime_local = this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate.Value.AddSeconds(listIntervalTime_local[index].GetEndTime());
    }

    public void ClearListSelectedSiteIndex()
    {
      listSelectedSiteIndex.Clear();
    }

    /// <summary>
    /// Local version of the tick drawing. It has no site checks and hands BarTime to the adorner.
    /// </summary>
    public void DrawTickTimeText_local(Time drawingRange, AlignmentType alignmentType = AlignmentType.Left, int zoomRation = 1, DateTime? BarTime = default(DateTime?))		// For playback time bar
    {
        if (currentPbMode != PbMode.LocalPbMode)
            return;

      LocalPbAdornerDecorator.UpdateLayout();

      myAdornerLayer = AdornerLayer.GetAdornerLayer(PbSlider_local);
      if (myAdornerLayer != null)
      {
        PbSliderTickTimeAdorner pstt = new PbSliderTickTimeAdorner(PbSlider_local, drawingRange, alignmentType, zoomRatio, BarTime);		// Add zoom ratio argument 
        pstt.Uid = "TimeTick_" + zoomRatio.ToString();						// Mark drawing ratio
        myAdornerLayer.Add(pstt);
      }
    }

    /// <summary>
    /// Writes the hour, minute and second of the given time into the active mode's SelectPbTime.
    /// default(DateTime) shows 00 00 00, which the expander handlers use as a reset. Other modes
    /// write nothing.
    /// </summary>
    public void ShowPbBarTime(DateTime date)
    {
      DateTime dt = date;
      string hr = dt.ToString("HH");
      string min = dt.ToString("mm");
      string sec = dt.ToString("ss");

      if (currentPbMode == PbMode.RemotePbMode)
      {
        selectPbTime_remote.PbTimeHr = hr;
        selectPbTime_remote.PbTimeMin = min;
        selectPbTime_remote.PbTimeSec = sec; ;
      }
      else if (currentPbMode == PbMode.LocalPbMode)
      {
        selectPbTime_local.PbTimeHr = hr;
        selectPbTime_local.PbTimeMin = min;
        selectPbTime_local.PbTimeSec = sec; ;
      }
    }

    /// <summary>
    /// Get the Slider value as time
    /// </summary>
    /// <param name="sec">Time value as seconds</param>
    /// <returns>DateTime value of a slider value</returns>
    public DateTime GetSliderTime(int sec)
    {
      // Negative seconds count as 0. With the function toggle off (archive), it returns midnight
      // of year 1. Otherwise the seconds become a time of day in year 1; for example, 3725 gives
      // 01:02:05. sec must stay below 86400.
      if (sec < 0)
      {
        sec = 0;
      }
      if (currentPbMode == PbMode.RemotePbMode)
      {
        if (this.RemotePbExpanderContent.PbFunctionToggleSwitch.IsChecked == false)
        {
          return new DateTime(1, 1, 1, 0, 0, 0);
        }
      }
      else if (currentPbMode == PbMode.LocalPbMode)
      {
        if (this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked == false)
        {
          return new DateTime(1, 1, 1, 0, 0, 0);
        }
      }
      DateTime date = new DateTime(1, 1, 1, sec / 3600, (sec % 3600) / 60, sec % 60);

      return date;
    }

    /// <summary>
    /// Removes adorners on the element from the last fetched layer, always sparing ImagePreview
    /// ones. With bClearAll false, only TimeTick adorners go. It does nothing before a draw method
    /// has set myAdornerLayer.
    /// </summary>
    public void ClearAdorners(UIElement element, bool bClearAll = true)
    {
      if (myAdornerLayer == null)
      {
        return;
      }
      Adorner[] ads = myAdornerLayer.GetAdorners(element);
      if (ads != null)
      {
        for (int i = 0; i < ads.Count(); i++)
        {
          Adorner a = ads[i];
          if (!a.Uid.StartsWith("ImagePreview"))
          {
            if (!bClearAll)
            {
              if (a.Uid.StartsWith("TimeTick"))
              {
                myAdornerLayer.Remove(a);
              }
            }
            else
            {
              myAdornerLayer.Remove(a);
            }
          }
        }
      }
    }
    #endregion

    #region Bookmark
    /// <summary>
    /// Opens the bookmark dialog with at most one item for the selected site, and only while it is
    /// connected. Date mode bookmarks the selected day plus the slider seconds, if that day is
    /// highlighted. Event mode bookmarks the selected event's trigger time after copying the site's
    /// connection details onto the event.
    /// </summary>
    public void StartRemotePbBookmark()
    {
      SiteComboItem item = (SiteComboItem)this.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
      SiteInfo siteInfo = item.GetSiteInfo();

      BookmarkWindow dlg = new BookmarkWindow();
      List<BookmarkItem> listItem = new List<BookmarkItem>();

      if (siteInfo.IsConnected)
      {
        if (this.RemotePbExpanderContent.PbTypeToggleSwitch.IsChecked == true)		// Date mode
        {
          DateTime date = this.RemotePbExpanderContent.RemotePbCalendar.SelectedDate.Value;
          // HighlightedDateText is indexed by day of month minus one; for example, the 5th is
          // index 4.
          if (this.RemotePbExpanderContent.RemotePbCalendar.HighlightedDateText[date.Day - 1] != null)
          {
            DateTime recordTime = date.AddSeconds((int)(PbSlider_remote.Value));
            string name = siteInfo.SiteName; ;
            listItem.Add(new BookmarkItem(name, recordTime, false, null, PbMode.RemotePbMode, siteInfo));
          }
        }
        else				// Event search mode
        {
          RemoteEventItem eventItem = EventListView_remote.SelectedItem as RemoteEventItem;
          if (eventItem != null)
          {
            // The trigger time text must match yyyy/MM/dd HH:mm:ss exactly, or ParseExact throws.
            DateTime recordTime = DateTime.ParseExact(eventItem.sTriggerTime, "yyyy/MM/dd HH:mm:ss", null);
            string name = siteInfo.SiteName;
            string eventChannel = eventItem.Channel.ToString();

            eventItem.eType = siteInfo.eType;
            eventItem.sIP = siteInfo.sIP;
            eventItem.nPort = siteInfo.nPort;
            eventItem.UID = siteInfo.UID;
            listItem.Add(new BookmarkItem(name, recordTime, true, eventChannel, PbMode.RemotePbMode, eventItem));
          }
        }
      }
      dlg.AddNewBookmark(listItem);

      dlg.ShowDialog();
    }

    /// <summary>
    /// Date mode adds one bookmark per site combo entry whose index is selected and that has a
    /// camera title border at the same position; the border's Uid becomes the channel number. Event
    /// mode adds one per selected event row.
    /// </summary>
    public void StartLocalPbBookmark()
    {
      BookmarkWindow dlg = new BookmarkWindow();
      List<BookmarkItem> listItem = new List<BookmarkItem>();

      if (this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked == true)		//Date mode
      {
        foreach (ComboBoxItem itemSite in this.LocalPbExpanderContent.LocalPbSiteCombo.Items)
        {
          int index = this.LocalPbExpanderContent.LocalPbSiteCombo.Items.IndexOf(itemSite);
          Border cameraTitleBorder = this.LocalPbStackPanel.CameraTitlePanel.Children.OfType<Border>().ElementAtOrDefault(index);
          if (listSelectedSiteIndex.Contains(index) && (cameraTitleBorder != null))
          {
            DateTime date = this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate.Value;
            DateTime recordTime = date.AddSeconds((int)(PbSlider_local.Value));
            string name = itemSite.Content.ToString();
            listItem.Add(new BookmarkItem(name, recordTime, false, null, PbMode.LocalPbMode, int.Parse(cameraTitleBorder.Uid)));
          }
        }
      }
      else		// Event search mode
      {
        foreach (LocalEventItem item in EventListView_local.SelectedItems)
        {
          DateTime recordTime = DateTime.ParseExact(item.sStartTime, "yyyy/MM/dd HH:mm:ss", null);
          string name = item.SiteName;
          string eventChannel = item.iCH.ToString();
          listItem.Add(new BookmarkItem(name, recordTime, true, eventChannel, PbMode.LocalPbMode, item));
        }
      }

      dlg.AddNewBookmark(listItem);

      dlg.ShowDialog();
    }

    /// <summary>
    /// Adds one bookmark per selected file row, starting at the row's start time.
    /// </summary>
    public void StartLocalFilePbBookmark()
    {
      BookmarkWindow dlg = new BookmarkWindow();
      List<BookmarkItem> listItem = new List<BookmarkItem>();
      foreach (LocalFilePbListViewItem item in this.LocalFilePbListView.SelectedItems)
      {
        DateTime recordTime = DateTime.ParseExact(item.StartTime, "yyyy/MM/dd HH:mm:ss", null);
        string name = item.SiteName;
        listItem.Add(new BookmarkItem(name, recordTime, false, null, PbMode.LocalFilePbMode, item));
      }
      dlg.AddNewBookmark(listItem);
      dlg.ShowDialog();
    }
    #endregion

    #region SearchPanel event
    /// <summary>
    /// Clamps the start picker. Below the filter minimum it snaps up. Above the maximum it snaps
    /// down only while the end picker holds a non-default value. After the end it snaps to the end.
    /// The tests use the value read on entry, so a later snap wins; for example, range days 1..10,
    /// end day 8 and selection day 12 end on day 8.
    /// </summary>
    private void EventSearchByStartDatePicker_ValueChanged_remote(object sender, EventArgs e)
    {
      if (this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value == null)
        return;

      if (!bEventTimeChanged)
      {
        bEventTimeChanged = true;

        DateTime selectedTime = this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value.Value;
        if (DateTime.Compare(selectedTime, filterMinDateTime_remote) < 0)
        {
          this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value = filterMinDateTime_remote;
        }
        if (DateTime.Compare(selectedTime, filterMaxDateTime_remote) > 0)
        {
          if (this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.HasValue
              && this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value != default(DateTime))
          {
            this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value = filterMaxDateTime_remote;
          }
        }
        if (this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.HasValue)
        {
          if (DateTime.Compare(selectedTime, this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.Value) > 0)
          {
            if (this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value != default(DateTime))
            {
              this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value = this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.Value;
            }
          }
        }
        // A date-filtered search runs again, and the plain filter picker takes the date part.
        if (this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value.HasValue)
        {
          if (bEventListFiltByTime_remote)
          {
            this.RemotePbExpanderContent.StartGetEventList();
          }
        }
        this.RemotePbExpanderContent.FilterStartPicker.SelectedDate = this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value.Value.Date;

        bEventTimeChanged = false;
      }
    }

    /// <summary>
    /// Mirror of the start handler. Above the maximum it snaps down only while the filter maximum
    /// is non-default, and before the start it snaps to the start.
    /// </summary>
    private void EventSearchByEndDatePicker_ValueChanged_remote(object sender, EventArgs e)
    {
      if (this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value == null)
        return;

      if (!bEventTimeChanged)
      {
        bEventTimeChanged = true;

        DateTime selectedTime = this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.Value;
        if (DateTime.Compare(selectedTime, filterMinDateTime_remote) < 0)
        {
          this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value = filterMinDateTime_remote;
        }
        if (DateTime.Compare(selectedTime, filterMaxDateTime_remote) > 0)
        {
          if (this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.HasValue)
          {
            if (filterMaxDateTime_remote != default(DateTime))
            {
              this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value = filterMaxDateTime_remote;
            }
          }
        }
        if (this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value.HasValue)
        {
          if (DateTime.Compare(selectedTime, this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value.Value) < 0)
          {
            this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value = this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value.Value;
          }
        }
        if (this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.HasValue)
        {
          if (bEventListFiltByTime_remote)
          {
            this.RemotePbExpanderContent.StartGetEventList();
          }
        }
        this.RemotePbExpanderContent.FilterEndPicker.SelectedDate = this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value.Value.Date;

        bEventTimeChanged = false;
      }
    }

    /// <summary>
    /// Local pickers get the same clamping, but both must hold values, and no search is started
    /// here.
    /// </summary>
    private void EventSearchByStartDatePicker_ValueChanged_local(object sender, EventArgs e)
    {
      if (this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value == null || this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value == null)
        return;

      if (!bEventTimeChanged)
      {
        bEventTimeChanged = true;

        DateTime selectedTime = this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value.Value;
        if (DateTime.Compare(selectedTime, filterMinDateTime_local) < 0)
        {
          this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value = filterMinDateTime_local;
        }
        if (DateTime.Compare(selectedTime, filterMaxDateTime_local) > 0)
        {
          if (this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.HasValue
              && this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value != default(DateTime))
          {
            this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value = filterMaxDateTime_local;
          }
        }
        if (this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.HasValue)
        {
          if (DateTime.Compare(selectedTime, this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.Value) > 0)
          {
            if (this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value != default(DateTime))
            {
              this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value = this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.Value;
            }
          }
        }
        this.LocalPbExpanderContent.FilterStartPicker.SelectedDate = this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value.Value.Date;

        bEventTimeChanged = false;
      }
    }

    private void EventSearchByEndDatePicker_ValueChanged_local(object sender, EventArgs e)
    {
      if (this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value == null || this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value == null)
        return;

      if (!bEventTimeChanged)
      {
        bEventTimeChanged = true;

        DateTime selectedTime = this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.Value;
        if (DateTime.Compare(selectedTime, filterMinDateTime_local) < 0)
        {
          this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value = filterMinDateTime_local;
        }
        if (DateTime.Compare(selectedTime, filterMaxDateTime_local) > 0)
        {
          if (this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.HasValue)
          {
            if (filterMaxDateTime_local != default(DateTime))
            {
              this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value = filterMaxDateTime_local;
            }
          }
        }
        if (this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value.HasValue)
        {
          if (DateTime.Compare(selectedTime, this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value.Value) < 0)
          {
            this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value = this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value.Value;
          }
        }

        this.LocalPbExpanderContent.FilterEndPicker.SelectedDate = this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value.Value.Date;
        bEventTimeChanged = false;
      }
    }

    #region event search filter for remote pb
    /// <summary>
    /// A channel toggle in remote mode redraws the tick labels. If playback is running, it stops
    /// and restarts normal playback so the new channel set takes effect.
    /// </summary>
    private void ChannelSelectBoxCheckChanged_remote(object sender, RoutedEventArgs e)
    {
      if (currentPbMode != PbMode.RemotePbMode)
          return;
      
      // Use to update the adorner and calendar
      ClearAdorners(PbSlider_remote, true);
      DrawTickTimeText_remote(drawingRange, alignmentType_remote, zoomRatio);
      // Restart display when playback is executing
      if (!this.RemotePbStackPanel.IsStop)
      {
          // Pass parameter for discriminating close decoder action
          this.RemotePbStackPanel.StopPlaying(true);
          this.RemotePbStackPanel.StartRemotePlayback_Normal();
      }
    }
    #endregion

    #endregion

    #region Resize PbGridSplitter

    /// <summary>
    /// Recomputes the panel heights from the dock height. Each list is capped at the dock height
    /// minus 60 and its own margin, the remote canvas and event list move by the drag, both are
    /// clamped together, and the main row becomes canvas height plus 95. Local and file lists copy
    /// these heights, and the active date mode's ticks are redrawn. For example, a dock height of
    /// 700 caps the canvas at 545 and the list at 580.
    /// </summary>
    public void PbGridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      if (MainDockPanel.ActualHeight == 0)
        return;

      // Dragging a minimized splitter restores it instead of resizing.
      if (bSplitterMinimize)
      {
        PbGridSplitter_MouseDoubleClick(sender, null);
        return;
      }
      double heightOffset = -60;

      MainPbRow.MaxHeight = MainDockPanel.ActualHeight + heightOffset;
      PbSliderCanvasScroll_remote.MaxHeight = MainDockPanel.ActualHeight - 95 + heightOffset;
      EventListView_remote.MaxHeight = MainDockPanel.ActualHeight - 60 + heightOffset;
      this.RemotePbStackPanel.IPCamExportListView.MaxHeight = MainDockPanel.ActualHeight - 60 +heightOffset;
      PbSliderCanvasScroll_local.MaxHeight = MainDockPanel.ActualHeight - 95 + heightOffset;
      EventListView_local.MaxHeight = MainDockPanel.ActualHeight - 60 + heightOffset;
      LocalFilePbListView.MaxHeight = MainDockPanel.ActualHeight - 70 + heightOffset;     

      double heightBarSlider = PbSliderCanvasScroll_remote.Height - e.VerticalChange;
      double heightEventListView = EventListView_remote.Height - e.VerticalChange;
      double heightLocalFilePbListView = LocalFilePbListView.Height - e.VerticalChange;        

      // If either height passes its limit, all three heights go to their limits together, which
      // keeps the panels in step.
      if(heightBarSlider > PbSliderCanvasScroll_remote.MaxHeight || 
        heightEventListView > EventListView_remote.MaxHeight)
      {
        heightBarSlider = PbSliderCanvasScroll_remote.MaxHeight;
        heightEventListView = EventListView_remote.MaxHeight;
        heightLocalFilePbListView = LocalFilePbListView.MaxHeight;
      }
      else if (heightBarSlider < PbSliderCanvasScroll_remote.MinHeight || 
        heightEventListView < EventListView_remote.MinHeight)
      {
        heightBarSlider = PbSliderCanvasScroll_remote.MinHeight;
        heightEventListView = EventListView_remote.MinHeight;
        heightLocalFilePbListView = LocalFilePbListView.MinHeight;
      }
      MainPbRow.Height = new GridLength(heightBarSlider + 95);
      PbSliderCanvasScroll_remote.Height = heightBarSlider;
      EventListView_remote.Height = heightEventListView;
      this.RemotePbStackPanel.IPCamExportListView.Height = heightEventListView;
      PbSliderCanvasScroll_local.Height = heightBarSlider;
      EventListView_local.Height = heightEventListView;
      LocalFilePbListView.Height = heightLocalFilePbListView;

      if (this.RemotePbStackPanel.IsNormalPb())
      {
        if (this.RemotePbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
        {
          if (currentPbMode == PbMode.RemotePbMode)
          {
            ClearAdorners(PbSlider_remote, true);
            DrawTickTimeText_remote(drawingRange, alignmentType_remote, zoomRatio);
          }
        }
      }
      if (this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked == true)
      {
        if (this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
        {
          if (currentPbMode == PbMode.LocalPbMode)
          {
            ClearAdorners(PbSlider_local, true);
            DrawTickTimeText_local(drawingRange, alignmentType_local, zoomRatio);
          }
        }
      }
    }

    public bool bSplitterMinimize = false;
    int originSplitterHeight = 0;
    /// <summary>
    /// Toggles minimized. Minimizing stores the row height, drops the minimums to zero and pins the
    /// row to 49, or to 105 when the active mode shows the date time bar, whose ticks are redrawn.
    /// Restoring sets the minimums back and returns to the stored height. Other methods toggle it
    /// by passing null arguments.
    /// </summary>
    public void PbGridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      bSplitterMinimize = !bSplitterMinimize;
      int heightRefine;
      if (bSplitterMinimize)
      {
        heightRefine = 49;
        if (currentPbMode == PbMode.RemotePbMode)
        {
          if (this.RemotePbExpanderContent.PbTypeToggleSwitch.IsChecked == true)
          {
            ClearAdorners(PbSlider_remote, true);
            heightRefine = 105;

            DrawTickTimeText_remote(drawingRange, alignmentType_remote, zoomRatio);		// For playback time bar
          }
        }
        else if (currentPbMode == PbMode.LocalPbMode)
        {
          if (this.LocalPbExpanderContent.PbTypeToggleSwitch.IsChecked == true)
          {
            ClearAdorners(PbSlider_local, true);
            heightRefine = 105;

            DrawTickTimeText_local(drawingRange, alignmentType_local, zoomRatio);		// For playback time bar
          }
        }
        // Kept so that the restore branch can return to this height.
        originSplitterHeight = (int)MainPbRow.Height.Value;
        MainPbRow.MinHeight = 0;
        PbSliderCanvasScroll_remote.MinHeight = 0;
        EventListView_remote.MinHeight = 0;
        this.RemotePbStackPanel.IPCamExportListView.MinHeight = 0;
        PbSliderCanvasScroll_local.MinHeight = 0;
        EventListView_local.MinHeight = 0;
        LocalFilePbListView.MinHeight = 0;

        MainPbRow.MinHeight = heightRefine;
        MainPbRow.Height = new GridLength(heightRefine);
        MainPbRow.MaxHeight = heightRefine;

        CloseLoadingAnimation();
      }
      else
      {
        MainPbRow.MinHeight = 200;

        PbSliderCanvasScroll_remote.MinHeight = 105;
        EventListView_remote.MinHeight = 140;
        this.RemotePbStackPanel.IPCamExportListView.MinHeight = 140;

        PbSliderCanvasScroll_local.MinHeight = 105;
        EventListView_local.MinHeight = 140;

        LocalFilePbListView.MinHeight = 130;

        double heightPb = -60;
        MainPbRow.MaxHeight = MainDockPanel.ActualHeight + heightPb;
        MainPbRow.Height = new GridLength(originSplitterHeight);
      }
    }

    private void PbGridSplitter_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Swallows key presses, so the splitter cannot be moved with the keyboard.
      e.Handled = true;
    }

    public bool IsSplitterMinimize()
    {
      return bSplitterMinimize;
    }
    #endregion
    #region Help Functions

    /// <summary>
    /// Observes the Value of the four search pickers, giving the remote and local pairs their own
    /// clamping handlers.
    /// </summary>
    void HookUpDateTimePickerEventHandlers()
    {
      TypeDescriptor.GetProperties(this.RemotePbExpanderContent.EventSearchByStartDatePicker)["Value"].AddValueChanged(this.RemotePbExpanderContent.EventSearchByStartDatePicker, EventSearchByStartDatePicker_ValueChanged_remote);
      TypeDescriptor.GetProperties(this.RemotePbExpanderContent.EventSearchByEndDatePicker)["Value"].AddValueChanged(this.RemotePbExpanderContent.EventSearchByEndDatePicker, EventSearchByEndDatePicker_ValueChanged_remote);
      TypeDescriptor.GetProperties(this.LocalPbExpanderContent.EventSearchByStartDatePicker)["Value"].AddValueChanged(this.LocalPbExpanderContent.EventSearchByStartDatePicker, EventSearchByStartDatePicker_ValueChanged_local);
      TypeDescriptor.GetProperties(this.LocalPbExpanderContent.EventSearchByEndDatePicker)["Value"].AddValueChanged(this.LocalPbExpanderContent.EventSearchByEndDatePicker, EventSearchByEndDatePicker_ValueChanged_local);
    }

    void RemoveDateTimePickerEventHandlers()
    {
        TypeDescriptor.GetProperties(this.RemotePbExpanderContent.EventSearchByStartDatePicker)["Value"].RemoveValueChanged(this.RemotePbExpanderContent.EventSearchByStartDatePicker, EventSearchByStartDatePicker_ValueChanged_remote);
        TypeDescriptor.GetProperties(this.RemotePbExpanderContent.EventSearchByEndDatePicker)["Value"].RemoveValueChanged(this.RemotePbExpanderContent.EventSearchByEndDatePicker, EventSearchByEndDatePicker_ValueChanged_remote);
        TypeDescriptor.GetProperties(this.LocalPbExpanderContent.EventSearchByStartDatePicker)["Value"].RemoveValueChanged(this.LocalPbExpanderContent.EventSearchByStartDatePicker, EventSearchByStartDatePicker_ValueChanged_local);
        TypeDescriptor.GetProperties(this.LocalPbExpanderContent.EventSearchByEndDatePicker)["Value"].RemoveValueChanged(this.LocalPbExpanderContent.EventSearchByEndDatePicker, EventSearchByEndDatePicker_ValueChanged_local);       
    }

    #region Settings

    #region Remote

    /// <summary>
    /// Saves only after one restore has run (bInitRemotePb), so the config keeps its saved values
    /// until then. The slider value is kept only while the slider is enabled. With Center
    /// alignment, the bias is the distance from midday; for example, slider 50400 gives 50400 -
    /// 43200 = 7200.
    /// </summary>
    public void SavePreRemotePbSettings()
    {
      if (!bInitRemotePb)
        return;

      remotePbConfig.DrawingRangeStart = drawingRange.GetStartTime();
      remotePbConfig.DrawingRangeEnd = drawingRange.GetEndTime();
      remotePbConfig.AlignmentType = alignmentType_remote;
      if (this.RemotePbStackPanel.PbSlider.IsEnabled)
      {
        remotePbConfig.PbSliderValue = PbSlider_remote.Value;
      }
      remotePbConfig.ZoomSliderValue = ZoomSlider_remote.Value;
      if (alignmentType_remote == AlignmentType.Center)
      {
        remotePbConfig.TimeBias = (PbSlider_remote.Value - PB_SLIDER_SECONDS / 2);
      }
    }

    /// <summary>
    /// Resets to left alignment, zoom 0, zoom factor 1 and slider 0. With bRestoreZoomAndSlider, it
    /// restores the saved slider and zoom; for Center it puts the slider at the saved range's
    /// middle plus the bias, for example 43200 + 7200 = 50400. It then marks remote as initialized,
    /// so later saves write.
    /// </summary>
    public void RestorePreRemotePbSettings()
    {
      // Add bias
      alignmentType_remote = AlignmentType.Left;
      ZoomSlider_remote.Value = 0;
      zoomRatio = 1;
      PbSlider_remote.Value = 0;
      Canvas_Start_Time_Offset = 0;

      if (bRestoreZoomAndSlider)
      {
        switch (remotePbConfig.AlignmentType)
        {
          case AlignmentType.Left:
            PbSlider_remote.Value = remotePbConfig.PbSliderValue;
            ZoomSlider_remote.Value = remotePbConfig.ZoomSliderValue;
            break;
          case AlignmentType.Right:
            PbSlider_remote.Value = remotePbConfig.PbSliderValue;
            ZoomSlider_remote.Value = remotePbConfig.ZoomSliderValue;
            break;
          case AlignmentType.Center:
            PbSlider_remote.Value = (remotePbConfig.DrawingRangeStart + remotePbConfig.DrawingRangeEnd) / 2;
            ZoomSlider_remote.Value = remotePbConfig.ZoomSliderValue;
            PbSlider_remote.Value += remotePbConfig.TimeBias;
            break;
        }
      }
      if (!bInitRemotePb)
        bInitRemotePb = true;
    }

    /// <summary>
    /// The archive function stores only its zoom value.
    /// </summary>
    public void SavePreRemotePbArchiveSettings()
    {
      remotePbConfig.ArchiveZoomSliderValue = ZoomSlider_remote.Value;
    }

    public void RestorePreRemotePbArchiveSettings()
    {
      ZoomSlider_remote.Value = 0;
      alignmentType_remote = AlignmentType.Left;
      if (bRestoreZoomAndSlider)
      {
        ZoomSlider_remote.Value = remotePbConfig.ArchiveZoomSliderValue;
        // The zoom factor is 2 to the zoom value; for example, a saved 2 gives 4. It is recomputed
        // only on this restore path.
        zoomRatio = (int)Math.Pow(2.0f, ZoomSlider_remote.Value);
      }
    }

    #endregion

    #region Local

    /// <summary>
    /// Local counterpart of the remote save, gated by bInitLocalPb. The local and remote time bars
    /// share zoomRatio and Canvas_Start_Time_Offset.
    /// </summary>
    public void SavePreLocalPbSettings()
    {
      if (!bInitLocalPb)
        return;

      localPbConfig.DrawingRangeStart = drawingRange.GetStartTime();
      localPbConfig.DrawingRangeEnd = drawingRange.GetEndTime();
      localPbConfig.AlignmentType = alignmentType_local;
      if (this.LocalPbStackPanel.PbSlider.IsEnabled)
      {
        localPbConfig.PbSliderValue = PbSlider_local.Value;
      }
      localPbConfig.ZoomSliderValue = ZoomSlider_local.Value;
      if (alignmentType_local == AlignmentType.Center)
      {
        localPbConfig.TimeBias = (PbSlider_local.Value - PB_SLIDER_SECONDS / 2);
      }
    }

    /// <summary>
    /// Local counterpart of the remote restore. It marks local as initialized for
    /// SavePreLocalPbSettings.
    /// </summary>
    public void RestorePreLocalPbSettings()
    {
      // Add bias
      alignmentType_local = AlignmentType.Left;
      ZoomSlider_local.Value = 0;
      zoomRatio = 1;
      PbSlider_local.Value = 0;
      Canvas_Start_Time_Offset = 0;

      if (bRestoreZoomAndSlider)
      {
        switch (localPbConfig.AlignmentType)
        {
          case AlignmentType.Left:
            PbSlider_local.Value = localPbConfig.PbSliderValue;
            ZoomSlider_local.Value = localPbConfig.ZoomSliderValue;
            break;
          case AlignmentType.Right:
            PbSlider_local.Value = localPbConfig.PbSliderValue;
            ZoomSlider_local.Value = localPbConfig.ZoomSliderValue;
            break;
          case AlignmentType.Center:
            PbSlider_local.Value = (localPbConfig.DrawingRangeStart + localPbConfig.DrawingRangeEnd) / 2;
            ZoomSlider_local.Value = localPbConfig.ZoomSliderValue;
            PbSlider_local.Value += localPbConfig.TimeBias;
            break;
        }
      }
      if (!bInitLocalPb)
        bInitLocalPb = true;
    }

    public void SavePreLocalPbArchiveSettings()
    {
      localPbConfig.ArchiveZoomSliderValue = ZoomSlider_local.Value;
    }

    public void RestorePreLocalPbArchiveSettings()
    {
      ZoomSlider_local.Value = 0;
      alignmentType_local = AlignmentType.Left;
      if (bRestoreZoomAndSlider)
      {
        ZoomSlider_local.Value = localPbConfig.ArchiveZoomSliderValue;
        zoomRatio = (int)Math.Pow(2.0f, ZoomSlider_local.Value);
      }
    }

    #endregion

    /// <summary>
    /// Copies the mode and all three modes' settings into the config sections. Callers follow with
    /// SaveConfig to write them out.
    /// </summary>
    private void SaveInitialSettings()
    {
      sundryConfig.PbMode = currentPbMode;
      SaveRemotePbSettings();
      SaveLocalPbSettings();
      SaveLocalFilePbSettings();
    }

    /// <summary>
    /// Restores the remote choices: the site with the saved UID, the calendar date (the app clock's
    /// date if none was saved), channel checks, archive range, format, path, canvas filters and
    /// event search filters.
    /// </summary>
    private void InitialRemotePbSettings()
    {
      // Remote pb other config initial
      foreach (SiteComboItem item in SiteList)
      {
        if (item.GetSiteInfo().UID == remotePbConfig.SiteSelectedUid)
        {
          this.RemotePbExpanderContent.RemoteSiteCombo.SelectedIndex = SiteList.IndexOf(item);
        }
      }
      // With no saved date, the remote calendar selects today.
      if (remotePbConfig.SelectCalendarDate != default(DateTime))
      {
        this.RemotePbExpanderContent.RemotePbCalendar.SelectedDate = remotePbConfig.SelectCalendarDate;
      }
      else
      {
        this.RemotePbExpanderContent.RemotePbCalendar.SelectedDate = DigitalClock.Instance.CurTime.Date;
      }
      var listChannelSelect = this.RemotePbExpanderContent.ChannelSelectWrapPanel.Children.OfType<CheckBox>();

      // A saved list shorter than SupportMaxChNum is replaced by all true, so both the restore and
      // the save loops can index it by channel.
      if (remotePbConfig.ChannelSelect.Count < SupportMaxChNum)
      {
        remotePbConfig.ChannelSelect = new System.Collections.Generic.List<bool>(SupportMaxChNum);
        for (int i = 0; i < SupportMaxChNum; i++)
        {
          remotePbConfig.ChannelSelect.Add(true);
        }
      }
      // Channel boxes are built per site and may not exist yet. The loop stops at once when there
      // are none.
      for (int i = 0; i < MaxChannelNum; i++)
      {
        if (listChannelSelect.Count() == 0)
          break;

        listChannelSelect.ElementAt(i).IsChecked = remotePbConfig.ChannelSelect[i];
      }
      if (remotePbConfig.RemotePbArchiveStartDate.HasValue)
      {
        this.RemotePbExpanderContent.PlaybackArchiveStartTime.Value = remotePbConfig.RemotePbArchiveStartDate;
      }
      if (remotePbConfig.RemotePbArchiveEndDate.HasValue)
      {
        this.RemotePbExpanderContent.PlaybackArchiveEndTime.Value = remotePbConfig.RemotePbArchiveEndDate;
      }
      this.RemotePbExpanderContent.ArchiveFormatCombo.SelectedIndex = remotePbConfig.SelectedArchiveFormatIndex;
      this.RemotePbStackPanel.sArchivePath = remotePbConfig.SelectedArchivePath;
      MotionCheckBox_remote.IsChecked = remotePbConfig.IsPbCanvasFilter_motion;
      AlarmCheckBox_remote.IsChecked = remotePbConfig.IsPbCanvasFilter_alarm;
      VideoLossCheckBox_remote.IsChecked = remotePbConfig.IsPbCanvasFilter_videoLoss;
      this.RemotePbExpanderContent.SearchByTimeCheckBox.IsChecked = remotePbConfig.IsEventFilter_date;
      this.RemotePbExpanderContent.SearchByTypeCheckBox.IsChecked = remotePbConfig.IsEventFilter_type;
      this.RemotePbExpanderContent.SearchByChannelCheckBox.IsChecked = remotePbConfig.IsEventFilter_channel;
      if (remotePbConfig.EventFilterStartDate.HasValue)
      {
        // Setting picker values here also runs the clamping handlers that the constructor hooked
        // up.
        this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value = remotePbConfig.EventFilterStartDate;
      }
      if (remotePbConfig.EventFilterEndDate.HasValue)
      {
        this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value = remotePbConfig.EventFilterEndDate;
      }
      this.RemotePbExpanderContent.EventSearchByTypeCombo.SelectedIndex = remotePbConfig.EventFilterTypeIndex;
      this.RemotePbExpanderContent.EventSearchByChannelCombo.SelectedIndex = remotePbConfig.EventFilterChIndex;
    }


    /// <summary>
    /// Restores the local choices. The calendar falls back to the app clock's date, and archive
    /// dates that are missing or default are skipped.
    /// </summary>
    private void InitialLocalPbSettings()
    {
      DateTime nowTime = DigitalClock.Instance.CurTime;
      // Local pb other config initial
      if (localPbConfig.SelectCalendarDate != default(DateTime))
      {
        this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate = localPbConfig.SelectCalendarDate;
      }
      else
      {
        this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate = nowTime.Date;
      }

      if (localPbConfig.LocalPbArchiveStartDate.HasValue)
      {
        if (localPbConfig.LocalPbArchiveStartDate != default(DateTime))
        {
          this.LocalPbExpanderContent.PlaybackArchiveStartTime.Value = localPbConfig.LocalPbArchiveStartDate;
        }
      }
      if (localPbConfig.LocalPbArchiveEndDate.HasValue)
      {
        if (localPbConfig.LocalPbArchiveEndDate != default(DateTime))
        {
          this.LocalPbExpanderContent.PlaybackArchiveEndTime.Value = localPbConfig.LocalPbArchiveEndDate;
        }
      }
      this.LocalPbExpanderContent.ArchiveFormatCombo.SelectedIndex = localPbConfig.SelectedArchiveFormatIndex;
      this.LocalPbStackPanel.sArchivePath = localPbConfig.SelectedArchivePath;
      MotionCheckBox_local.IsChecked = localPbConfig.IsPbCanvasFilter_motion;
      AlarmCheckBox_local.IsChecked = localPbConfig.IsPbCanvasFilter_alarm;
      VideoLossCheckBox_local.IsChecked = localPbConfig.IsPbCanvasFilter_videoLoss;
      if (localPbConfig.EventFilterStartDate.HasValue)
      {
        this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value = localPbConfig.EventFilterStartDate;
      }
      if (localPbConfig.EventFilterEndDate.HasValue)
      {
        this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value = localPbConfig.EventFilterEndDate;
      }
      this.LocalPbExpanderContent.EventSearchByTypeCombo.SelectedIndex = localPbConfig.EventFilterTypeIndex;
      this.LocalPbExpanderContent.EventSearchByChannelCombo.SelectedIndex = localPbConfig.EventFilterChIndex;
    }

    /// <summary>
    /// Puts the saved conversion path into each path box the file panel holds.
    /// </summary>
    private void InitialLocalFilePbSettings()
    {
      var listPathSelectBox = this.LocalFilePbStackPanel.ConvertPathStackPanel.Children.OfType<ArchivePathSelectBox>();
      foreach (ArchivePathSelectBox selectBox in listPathSelectBox)
      {
        selectBox.PathTextBox.Text = localFilePbConfig.ConvertAviPath;
      }
    }

    /// <summary>
    /// Save current setting to the layout config
    /// </summary>
    private void SaveRemotePbSettings()
    {
      // The time bar state goes to the playback or archive slot, per the function toggle.
      if (this.RemotePbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
      {
        SavePreRemotePbSettings();
      }
      else
      {
        SavePreRemotePbArchiveSettings();
      }

      SiteComboItem selectItem = (SiteComboItem)this.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
      if (selectItem != null)
      {
        remotePbConfig.SiteSelectedUid = selectItem.GetSiteInfo().UID;
      }

      // A missing or default calendar date saves the app clock's time instead.
      if (this.RemotePbExpanderContent.RemotePbCalendar.SelectedDate != null && this.RemotePbExpanderContent.RemotePbCalendar.SelectedDate != default(DateTime))
      {
        remotePbConfig.SelectCalendarDate = this.RemotePbExpanderContent.RemotePbCalendar.SelectedDate.Value;
      }
      else
      {
        remotePbConfig.SelectCalendarDate = DigitalClock.Instance.CurTime;
      }

      var listChannelSelect = this.RemotePbExpanderContent.ChannelSelectWrapPanel.Children.OfType<CheckBox>();
      // Writes the check states by index into ChannelSelect, which InitialRemotePbSettings sized
      // to at least SupportMaxChNum.
      for (int i = 0; i < MaxChannelNum; i++)
      {
        if (listChannelSelect.Count() == 0)
          break;

        remotePbConfig.ChannelSelect[i] = listChannelSelect.ElementAt(i).IsChecked.Value;
      }
      remotePbConfig.RemotePbArchiveStartDate = this.RemotePbExpanderContent.PlaybackArchiveStartTime.Value;
      remotePbConfig.RemotePbArchiveEndDate = this.RemotePbExpanderContent.PlaybackArchiveEndTime.Value;
      remotePbConfig.SelectedArchiveFormatIndex = this.RemotePbExpanderContent.ArchiveFormatCombo.SelectedIndex;
      remotePbConfig.SelectedArchivePath = this.RemotePbStackPanel.sArchivePath;
      // Reading IsChecked.Value requires each box to hold a definite checked or unchecked state.
      remotePbConfig.IsPbCanvasFilter_motion = MotionCheckBox_remote.IsChecked.Value;
      remotePbConfig.IsPbCanvasFilter_alarm = AlarmCheckBox_remote.IsChecked.Value;
      remotePbConfig.IsPbCanvasFilter_videoLoss = VideoLossCheckBox_remote.IsChecked.Value;
      remotePbConfig.IsEventFilter_date = this.RemotePbExpanderContent.SearchByTimeCheckBox.IsChecked.Value;
      remotePbConfig.IsEventFilter_type = this.RemotePbExpanderContent.SearchByTypeCheckBox.IsChecked.Value;
      remotePbConfig.IsEventFilter_channel = this.RemotePbExpanderContent.SearchByChannelCheckBox.IsChecked.Value;
      remotePbConfig.EventFilterStartDate = this.RemotePbExpanderContent.EventSearchByStartDatePicker.Value;
      remotePbConfig.EventFilterEndDate = this.RemotePbExpanderContent.EventSearchByEndDatePicker.Value;
      remotePbConfig.EventFilterTypeIndex = this.RemotePbExpanderContent.EventSearchByTypeCombo.SelectedIndex;
      remotePbConfig.EventFilterChIndex = this.RemotePbExpanderContent.EventSearchByChannelCombo.SelectedIndex;
    }

    private void SaveLocalPbSettings()
    {
      if (this.LocalPbExpanderContent.PbFunctionToggleSwitch.IsChecked == true)
      {
        SavePreLocalPbSettings();
      }
      else
      {
        SavePreLocalPbArchiveSettings();
      }
      // Stores the local site combo index and, when currentSiteIndex lies within SiteList, that
      // recorder's UID.
      localPbConfig.SiteSelectedIndex = this.LocalPbExpanderContent.LocalPbSiteCombo.SelectedIndex;

      if (this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate != null && this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate != default(DateTime))
      {
        localPbConfig.SelectCalendarDate = this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate.Value;
      }
      else
      {
        localPbConfig.SelectCalendarDate = DigitalClock.Instance.CurTime;
      }

      if (SiteList.ElementAtOrDefault(currentSiteIndex) != null)
      {
        SiteComboItem selectSite = SiteList.ElementAt(currentSiteIndex);
        localPbConfig.SelectedSiteUid = selectSite.GetSiteInfo().UID;
      }

      localPbConfig.LocalPbArchiveStartDate = this.LocalPbExpanderContent.PlaybackArchiveStartTime.Value;
      localPbConfig.LocalPbArchiveEndDate = this.LocalPbExpanderContent.PlaybackArchiveEndTime.Value;
      localPbConfig.SelectedArchiveFormatIndex = this.LocalPbExpanderContent.ArchiveFormatCombo.SelectedIndex;
      localPbConfig.SelectedArchivePath = this.LocalPbStackPanel.sArchivePath;
      localPbConfig.IsPbCanvasFilter_motion = MotionCheckBox_local.IsChecked.Value;
      localPbConfig.IsPbCanvasFilter_alarm = AlarmCheckBox_local.IsChecked.Value;
      localPbConfig.IsPbCanvasFilter_videoLoss = VideoLossCheckBox_local.IsChecked.Value;
      localPbConfig.IsEventFilter_date = this.LocalPbExpanderContent.SearchByTimeCheckBox.IsChecked.Value;
      localPbConfig.IsEventFilter_type = this.LocalPbExpanderContent.SearchByTypeCheckBox.IsChecked.Value;
      localPbConfig.IsEventFilter_site = this.LocalPbExpanderContent.SearchBySiteCheckBox.IsChecked.Value;
      localPbConfig.IsEventFilter_channel = this.LocalPbExpanderContent.SearchByChannelCheckBox.IsChecked.Value;
      localPbConfig.EventFilterStartDate = this.LocalPbExpanderContent.EventSearchByStartDatePicker.Value;
      localPbConfig.EventFilterEndDate = this.LocalPbExpanderContent.EventSearchByEndDatePicker.Value;
      localPbConfig.EventFilterTypeIndex = this.LocalPbExpanderContent.EventSearchByTypeCombo.SelectedIndex;
      localPbConfig.EventFilterChIndex = this.LocalPbExpanderContent.EventSearchByChannelCombo.SelectedIndex;
    }

    private void SaveLocalFilePbSettings()
    {
      var listPathSelectBox = this.LocalFilePbStackPanel.ConvertPathStackPanel.Children.OfType<ArchivePathSelectBox>();
      foreach (ArchivePathSelectBox selectBox in listPathSelectBox)
      {
        localFilePbConfig.ConvertAviPath = selectBox.PathTextBox.Text;
      }
    }
    #endregion
    #endregion

    bool bInitRemotePb = false, bInitLocalPb = false;
    public bool IsInitialCompelte()
    {
      return bIsInitialComplete;
    }

    /// <summary>
    /// Runs its body on the application dispatcher with Invoke, so a caller on another thread waits
    /// until the panels are enabled. It does nothing once the application is gone or while
    /// bArchiveAfterStop is set.
    /// </summary>
    public void EnableRemotePb(int channelNum, bool bHaveLogin = false)
    {
		if (Application.Current == null)
			return;

		Application.Current.Dispatcher.Invoke(new Action(() =>     
		{
        if (this.RemotePbStackPanel.bArchiveAfterStop)
          return;
        MaxChannelNum = channelNum;
        this.RemotePbExpanderContent.SetSiteComboAtFirst();
        this.RemotePbStackPanel.MainPanel.IsEnabled = true;
        this.RemotePbExpanderContent.EnableAllExpander();       
		}));
    }

    /// <summary>
    /// Clears the date highlight, disables both remote panels and their expanders and removes the
    /// camera titles. The content returns to recorder mode unless it is connected to an IP camera.
    /// </summary>
    public void DisableRemotePb()
    {
      this.RemotePbExpanderContent.ClearDateBk(false);
      this.RemotePbExpanderContent.MainPanel.IsEnabled = false;
      this.RemotePbStackPanel.MainPanel.IsEnabled = false;
      this.RemotePbStackPanel.CameraTitlePanel.Children.Clear();
      if (!this.RemotePbExpanderContent.IsConnectToIPCam())
      {
        this.RemotePbExpanderContent.ChangeToRemotePbMode();
      }
      this.RemotePbExpanderContent.DisableAllExpander();            
    }

    #region EnableLocalPb//Enable function when one or more sites be connected

    public void EnableLocalPb()
    {
      this.LocalPbExpanderContent.MainPanel.IsEnabled = true;
      this.LocalPbStackPanel.MainPanel.IsEnabled = true;
    }

    /// <summary>
    /// Also forgets the selected sites and removes every local slider adorner.
    /// </summary>
    public void DisableLocalPb()
    {
      this.LocalPbExpanderContent.MainPanel.IsEnabled = false;
      this.LocalPbStackPanel.MainPanel.IsEnabled = false;
      this.LocalPbStackPanel.CameraTitlePanel.Children.Clear();
      ClearListSelectedSiteIndex();
      ClearAdorners(PbSlider_local, true);
    }
    #endregion

    /// <summary>
    /// Shows at most one box at a time. A caller that cannot take the monitor right away, or that
    /// finds a box still open, gets null and no box. The box shown returns its window result.
    /// </summary>
    public System.Nullable<bool> ShowMessageBox(String sMsg, System.Drawing.Icon icon = null)
    {
      Boolean? ret;
      try
      {
        if (Monitor.TryEnter(this))
        {
          if (this.MsgBox == null || this.MsgBox.IsClose())
          {
            this.MsgBox = new CustomizeMessageBox("", null);
            this.MsgBox.SetInfo(sMsg, icon);
            ret = this.MsgBox.ShowWindow(true);
            return ret;
          }
          Monitor.Exit(this);
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex.ToString());
      }
      return null;
    }

    /// <summary>
    /// String keys of each OperatorLog entry's words, in the enum's order.
    /// </summary>
    private static readonly string[] operatorLogText =
    {
      "PbLogStartRemoteStr", "PbLogStopRemoteStr", "PbLogStartLocalStr", "PbLogStopLocalStr",
      "PbLogStartFileStr", "PbLogStopFileStr", "PbLogStartIPCamDownloadStr", "PbLogStopIPCamDownloadStr",
      "PbLogIPCamDownloadOkStr", "PbLogIPCamDownloadFailStr", "PbLogGoToBeginStr", "PbLogGoToEndStr",
      "PbLogBackwardStr", "PbLogForwardStr", "PbLogBookmarkRemoteStr", "PbLogBookmarkLocalStr",
      "PbLogBookmarkFileStr"
    };

    /// <summary>
    /// Writes one operator log entry per device the action concerns. A start adds the time played
    /// from, and a speed step the speed.
    /// </summary>
    public void PrintOperatorLog(OperatorLog log, PbMode mode, PbType type = PbType.Playback, bool bBookmark = false)
    {
      // For example, START_PB_LOCAL with two named local sites writes two entries. Each action
      // reads as the localized words, the type in parentheses, then " - " and the play date and
      // time. A missing device type shows as --.
      List<string> listName = GetDeviceName(mode, type, bBookmark);
      List<string> listType = GetDeviceType(mode, type, bBookmark);
      string sAction = string.Format("{0} ({1})", (string)this.FindResource(operatorLogText[(int)log]), type);
      if (log == OperatorLog.START_PB_REMOTE || log == OperatorLog.START_PB_LOCAL || log == OperatorLog.START_PB_FILE)
      {
        sAction += GetPlayTime(mode);
      }
      else if (log == OperatorLog.VIDEO_BACKWARD || log == OperatorLog.VIDEO_FORWARD)
      {
        sAction += GetSpeedText(mode);
      }
      for (int i = 0; i < listName.Count; i++)
      {
        VMSLog.Instance.AddOperatorLogItem(eTabName.Playback, listName[i], listType.ElementAtOrDefault(i) ?? "--", sAction, false, "--");
      }
    }

    /// <summary>
    /// Names for the log. Remote mode gives the selected site. Local playback gives each named site
    /// of the stack panel, and local events only the first. Bookmarks take the bookmark window
    /// title or the selected event's site. File mode takes the file panel's name.
    /// </summary>
    private List<string> GetDeviceName(PbMode mode, PbType type, bool bBookmark)
    {
      List<string> listDeviceName = new List<string>();
      SiteComboItem itemSite = null;
      switch (mode)
      {
        case PbMode.RemotePbMode:
          itemSite = (SiteComboItem)this.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
          listDeviceName.Add(itemSite.GetSiteInfo().SiteName);
          break;
        case PbMode.LocalPbMode:
          if (!bBookmark)
          {
            if (type == PbType.Playback)
            {
              for (int i = 0; i < this.LocalPbStackPanel.GetSiteNum(); i++)
              {
                var deviceNameStr = this.LocalPbStackPanel.GetSiteNameStr(i);
                if (!string.IsNullOrEmpty(deviceNameStr))
                {
                  listDeviceName.Add(string.Format("{0}", deviceNameStr));
                }
              }
            }
            else
            {
              var deviceNameStr = this.LocalPbStackPanel.GetSiteNameStr(0);
              if (!string.IsNullOrEmpty(deviceNameStr))
              {
                listDeviceName.Add(deviceNameStr);
              }
            }
          }
          else
          {
            if (type == PbType.Playback)
            {
              var deviceNameStr = BookmarkWindow.Instance.BookmarkCameraTitle.Text;
              if (!string.IsNullOrEmpty(deviceNameStr))
              {
                listDeviceName.Add(deviceNameStr);
              }
            }
            else
            {
              var item = this.LocalPbStackPanel.EventListView.SelectedItem as LocalEventItem;
              var deviceNameStr = item.SiteName;
              if (!string.IsNullOrEmpty(deviceNameStr))
              {
                listDeviceName.Add(deviceNameStr);
              }
            }
          }
          break;
        case PbMode.LocalFilePbMode:
          if (!bBookmark)
          {
            var deviceNameStr = this.LocalFilePbStackPanel.GetSiteNameStr();
            listDeviceName.Add(deviceNameStr);
          }
          else
          {
            var deviceNameStr = BookmarkWindow.Instance.BookmarkCameraTitle.Text;
            listDeviceName.Add(deviceNameStr);
          }
          break;
        default:
          listDeviceName.Add("--");
          break;
      }

      return listDeviceName;
    }

    /// <summary>
    /// Parallel to GetDeviceName. Local and file bookmarks always give --, and empty types are
    /// dropped, so the two lists can differ in length.
    /// </summary>
    private List<string> GetDeviceType(PbMode mode, PbType type, bool bBookmark)
    {
      List<string> listDeviceType = new List<string>();
      SiteComboItem itemSite = null;
      switch (mode)
      {
        case PbMode.RemotePbMode:
          itemSite = (SiteComboItem)this.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
          listDeviceType.Add(itemSite.GetSiteInfo().eType.ToString());
          break;
        case PbMode.LocalPbMode:
          if (!bBookmark)
          {
            if (type == PbType.Playback)
            {
              for (int i = 0; i < this.LocalPbStackPanel.GetSiteNum(); i++)
              {
                var deviceTypeStr = this.LocalPbStackPanel.GetDeviceTypeStr(i);
                if (!string.IsNullOrEmpty(deviceTypeStr))
                {
                  listDeviceType.Add(deviceTypeStr);
                }
              }
            }
            else
            {
              var deviceTypeStr = this.LocalPbStackPanel.GetDeviceTypeStr(0);
              if (!string.IsNullOrEmpty(deviceTypeStr))
              {
                listDeviceType.Add(deviceTypeStr);
              }
            }
          }
          else
          {
            if (type == PbType.Playback)
            {
              var deviceTypeStr = "--";
              if (!string.IsNullOrEmpty(deviceTypeStr))
              {
                listDeviceType.Add(deviceTypeStr);
              }
            }
            else
            {
              var deviceTypeStr = "--";
              if (!string.IsNullOrEmpty(deviceTypeStr))
              {
                listDeviceType.Add(deviceTypeStr);
              }
            }
          }
          break;
        case PbMode.LocalFilePbMode:
          if (!bBookmark)
          {
            listDeviceType.Add(this.LocalFilePbStackPanel.GetDeviceTypeStr());
          }
          else
          {
            var deviceTypeStr = "--";
            if (!string.IsNullOrEmpty(deviceTypeStr))
            {
              listDeviceType.Add(deviceTypeStr);
            }
          }
          break;
        default:
          listDeviceType.Add("--");
          break;
      }

      return listDeviceType;
    }

    /// <summary>
    /// Remote mode gives the name of the first live view marked as shown, or null if there is none.
    /// Other modes give --.
    /// </summary>
    private string GetViewGroup(PbMode mode)
    {
      string getViewName = null;
      switch (mode)
      {
        case PbMode.RemotePbMode:
          foreach (VMS.TabItems.LiveView.View view in VMS.TabItems.LiveView.ViewConfig.Instance.ViewList)
          {
            if (view.IsShowed)
            {
              getViewName = view.ViewName;
              break;
            }
          }
          break;
        case PbMode.LocalPbMode:
          getViewName = "--";
          break;
        case PbMode.LocalFilePbMode:
          getViewName = "--";
          break;
        default:
          getViewName = "--";
          break;
      }
      return getViewName;
    }

    /// <summary>
    /// Play time is the selected date plus the slider seconds; for example, slider 3661 adds
    /// 01:01:01. An underscore joins the date and time. File mode uses the file's date as is, and a
    /// date is required.
    /// </summary>
    private string GetPlayTime(PbMode mode)
    {
      string linkName = " - ";
      DateTime? date = null;
      int sec = 0;
      switch (mode)
      {
        case PbMode.RemotePbMode:
          date = this.RemotePbExpanderContent.RemotePbCalendar.SelectedDate;
          sec = (int)RemotePbStackPanel.PbSlider.Value;
          break;
        case PbMode.LocalPbMode:
          date = this.LocalPbExpanderContent.LocalPbCalendar.SelectedDate;
          sec = (int)LocalPbStackPanel.PbSlider.Value;
          break;
        case PbMode.LocalFilePbMode:
          date = this.LocalFilePbStackPanel.GetCurrentFileDate();
          break;
      }
      linkName += date.Value.AddSeconds(sec).ToString("yyyy/MM/dd_HH:mm:ss");

      return linkName;
    }

    private string GetSpeedText(PbMode mode)
    {
      string nameSpeed = null;
      // Remote and local sliders step -2..2 for x0.25..x4; the file slider's size is the speed
      // it sets, its sign the direction.
      switch (mode)
      {
        case PbMode.RemotePbMode:
          // For example, a slider value of -1 gives x0.5 and 2 gives x4.
          nameSpeed = " x" + Math.Pow(2, SpeedSlider_remote.Value);
          break;
        case PbMode.LocalPbMode:
          nameSpeed = " x" + Math.Pow(2, SpeedSlider_local.Value);
          break;
        case PbMode.LocalFilePbMode:
          nameSpeed = " x" + Math.Abs(this.LocalFilePbStackPanel.LocalFilePbSpeedSlider.Value);
          break;
      }
      return nameSpeed;
    }

    public int GetCurrentSiteIndex()
    {
      return currentSiteIndex;
    }

    public int GetLocalPbSelecetedSiteNum()
    {
      return listSelectedSiteIndex.Count;
    }

    public List<int> GetListLocalPbSiteIndex()
    {
      return listSelectedSiteIndex;
    }

    public void InitLocalPbSiteIndex(int index)
    {
      listSelectedSiteIndex.Clear();
      listSelectedSiteIndex.Add(index);
    }

    public int GetLocalPbSelecetedSiteIndex(int index)
    {
      return listSelectedSiteIndex.ElementAt(index);
    }

    public List<LocalEventItem> GetListEventItem_local()
    {
      return listEventItem_local;
    }

    /// <summary>
    /// Logs an operator entry only when the flag actually changes, then stores it.
    /// </summary>
    public void SetAudio(bool bFlag)
    {
      if (bAudio != bFlag)
      {
        string actionDisplayStr = (string)this.FindResource(bFlag ? "EnablePlaybackAudioStr" : "DisablePlaybackAudioStr");
        VMSLog.Instance.AddOperatorLogItem(eTabName.Playback, "--", "--", actionDisplayStr, false, "--");
      }
      bAudio = bFlag;
    }

    // Enable audio stream
    public void EnableAudio(bool bEnable)
    {
      // Passes the audio choice to the active mode's expander content; IP camera and Default modes
      // do nothing.
      switch (currentPbMode)
      {
        case PbMode.RemotePbMode:
          this.RemotePbExpanderContent.EnableAudioStream(bEnable);
          break;
        case PbMode.LocalPbMode:
          this.LocalPbExpanderContent.EnableAudioStream(bEnable);
          break;
        case PbMode.LocalFilePbMode:
          this.LocalFilePbExpanderContent.EnableAudioStream(bEnable);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// The origin has no time zone kind, so results carry none either.
    /// </summary>
    public DateTime ConvertFromUnixTimestamp(long timestamp)
    {
      var origin = new DateTime(1970, 1, 1);
      return origin.AddSeconds(timestamp);
    }

    /// <summary>
    /// The cast drops fractional seconds; for example, 1.9 seconds past the epoch gives 1.
    /// </summary>
    public long ConvertToUnixTimestamp(DateTime date)
    {
      DateTime origin = new DateTime(1970, 1, 1);
      TimeSpan diff = date - origin;
      return (long)diff.TotalSeconds;
    }

    public long ConvertStringToUnixTime(string sTime, string format)
    {
      DateTime t = DateTime.ParseExact(sTime, format, null);
      return ConvertToUnixTimestamp(t);
    }

    /// <summary>
    /// Ignored in Default mode. It shows the mode's camera info panel when a tile is selected, then
    /// has the mode's expander content fill that panel for view nViewIdx. IP camera mode has no
    /// case.
    /// </summary>
    public void SetCurSelCamera(int nViewIdx, VMS.TabItems.LiveView.View NewShowView = null)
    {
      if (currentPbMode == PbMode.Default)
          return;

      SetCamInfoVisual(currentPbMode);
      // The mode's expander hands the tile's camera to its camera info panel.
      switch (currentPbMode)
      {
          case PbMode.RemotePbMode:
              this.RemotePbExpanderContent.SetCurSelCamera(nViewIdx, RemoteCamInfo);
              break;
          case PbMode.LocalPbMode:
              this.LocalPbExpanderContent.SetCurSelCamera(nViewIdx, LocalCamInfo);
              break;
          case PbMode.LocalFilePbMode:
              this.LocalFilePbExpanderContent.SetCurSelCamera(nViewIdx, LocalFileCamInfo);
              break;
      }
    }

    /// <summary>
    /// Returns without change when no tile is selected, unless bClose asks for the panel to
    /// collapse.
    /// </summary>
    public void SetCamInfoVisual(PbMode mode, bool bClose = false)
    {
      if (!bClose)
      {
        if (PlaybackDisplayGrid.SelectedDisplayContent == null)
          return;
      }
      // The mode's camera info panel shows for the selected tile and collapses on close.
      Visibility visibility = bClose ? Visibility.Collapsed : Visibility.Visible;
      switch (mode)
      {
        case PbMode.RemotePbMode:
          RemoteCamInfo.Visibility = visibility;
          break;
        case PbMode.LocalPbMode:
          LocalCamInfo.Visibility = visibility;
          break;
        case PbMode.LocalFilePbMode:
          LocalFileCamInfo.Visibility = visibility;
          break;
      }
    }

    Dictionary<int, int> viewDict = new Dictionary<int, int>();
    public Dictionary<int, int> ViewDict
    {
      get
      {
        // Filled on first read with the identity mapping 0 to 0, 1 to 1 and so on, up to
        // SupportMaxChNum entries.
        if (viewDict.Count == 0)
          InitViewDict();
        return viewDict;
      }
    }

    public void SwapViewIndex(int viewIndex1, int viewIndex2)
    {
      // Two panes swapped by drag keep their cameras, so their view-to-camera entries trade places.
      Dictionary<int, int> dict = ViewDict;
      // For example, swapping views 0 and 3 in the identity map leaves 0 mapped to 3 and 3 mapped
      // to 0.
      int camIdx = dict[viewIndex1];
      dict[viewIndex1] = dict[viewIndex2];
      dict[viewIndex2] = camIdx;
    }

    void InitViewDict()
    {
      viewDict.Clear();
      for (int ViewIdx = 0; ViewIdx < SupportMaxChNum; ViewIdx++)
        viewDict.Add(ViewIdx, ViewIdx);
    }

    /// <summary>
    /// Does nothing before setup completes, and remote mode has no page to switch.
    /// </summary>
    public void ResetRenderTarget(int firstIndex)
    {
      if (!bIsInitialComplete)
          return;

      // Local and file playback show the page from firstIndex again (file playback plays through
      // the local panel).
      switch (currentPbMode)
      {
        case PbMode.RemotePbMode:
            break;
        case PbMode.LocalPbMode:
            this.LocalPbStackPanel.SwitchPlayPage(firstIndex);
            break;
        case PbMode.LocalFilePbMode:
            this.LocalPbStackPanel.SwitchPlayPage(firstIndex, true);
            break;
      }
    }

    /// <summary>
    /// Asks to stop a running archive and then a running conversion, and No on either keeps the tab
    /// open. Otherwise it closes the tab, stops the active mode's playback, unregisters the site
    /// handler, clears remote info and logs the IP camera content out.
    /// </summary>
    public override void Close()
    {
      SiteInfo selectedSiteInfo = SiteManager.GetSitefromUID(this.RemotePbExpanderContent.GetSiteUid());
      if (selectedSiteInfo != null && selectedSiteInfo.IsArchiving)
      {
        // Archiving executing on remote pb will be terminated when close tab pb
        if (MessageBox.Show((string)this.FindResource("StopArchiveQuestionStr"),
                            (string)this.FindResource("MainAppNameStr"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation) == MessageBoxResult.No)
        {
          return;
        }
        else
        {
          RemotePbStackPanel.Instance.StopRemoteArchive(selectedSiteInfo.UID);
        }
      }
      if (FileConverter.Instance.IsConverting)
      {
        if (MessageBox.Show((string)this.FindResource("StopConvertQuestionStr"),
                            (string)this.FindResource("MainAppNameStr"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation) == MessageBoxResult.No)
        {
          return;
        }
        FileConverter.Instance.StopExport();
      }

      // Close Tabpb
      base.Close();

      switch (currentPbMode)
      {
        case PbMode.RemotePbMode:
          this.RemotePbStackPanel.StopPlaying(false, true);
          break;
        case PbMode.LocalPbMode:
          this.LocalPbStackPanel.StopPlaying(false);
          break;
        case PbMode.LocalFilePbMode:
          this.LocalFilePbStackPanel.SetIsClickStopBtn(true);
          this.LocalFilePbStackPanel.StopPlaying(false);
          break;
        default:
          System.Diagnostics.Trace.WriteLine("Unknow PbMode when close pb tab.");
          break;
      }


      SiteManager.UnRegisterEventToSiteList(OnCollectionChanged);
      this.RemotePbExpanderContent.ClearInfoRemotePB(false, false);
      this.RemoteIPCamExpanderContent.LogOut();
    }

    /// <summary>
    /// Hides the loading animation of the active remote or local expander content if it is showing;
    /// other modes have none.
    /// </summary>
    void CloseLoadingAnimation()
    {
      switch (currentPbMode)
      {
        case PbMode.RemotePbMode:
          if (this.RemotePbExpanderContent.IsShowingLoadAni)
          {
            this.RemotePbExpanderContent.SetLoadingVisibility(Visibility.Collapsed);
          }
          break;
        case PbMode.LocalPbMode:
          if (this.LocalPbExpanderContent.IsShowingLoadAni)
          {
            this.LocalPbExpanderContent.SetLoadingVisibility(Visibility.Collapsed);
          }
          break;
        case PbMode.LocalFilePbMode:
          break;
      }
    }

    /// <summary>
    /// On load, sizes the local sliders from the grid width and records the resize baseline. It
    /// then redraws the ticks (they appear only in local mode) and minimizes and locks the
    /// splitter.
    /// </summary>
    void LocalPbExpander_Loaded(object sender, RoutedEventArgs e)
    {
      if (MainPlaybackGrid.ActualHeight > 150)
      {
          LocalPbScrollViewer.MaxHeight = MainPlaybackGrid.ActualHeight - 150;
          LocalCamInfo.Visibility = Visibility.Collapsed;
      }
      if (MainPlaybackGrid.ActualWidth != 0)
      {
        PbSliderBorder_local.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
        PbSlider_local.Width = PB_SLIDER_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
        PbSliderCanvasScroll_local.Width = PB_SLIDER_CANVAS_WIDTH + (MainPlaybackGrid.ActualWidth - MAIN_WINDOW_WIDTH);
      }
      preWindowWidth = MainPlaybackGrid.ActualWidth;

      ClearAdorners(PbSlider_local, true);
      DrawTickTimeText_local(drawingRange, alignmentType_local, zoomRatio);
      if (!bSplitterMinimize)
        PbGridSplitter_MouseDoubleClick(null, null);
      PbGridSplitter.IsEnabled = false;
    }

    /// <summary>
    /// Marks the toolbar's shown view as shown once the display grid has loaded.
    /// </summary>
    void pbDisplayGrid_Loaded(object sender, RoutedEventArgs e)
    {
      // Rearrange splittoolbar display icon when initial complete
      PlaybackDisplayGrid.splitToolbar.ShowedView.IsShowed = true;
    }

    /// <summary>
    /// Stops all playback: remote info is cleared, local playback stopped with its zoom reset, file
    /// stop clicked and any export selection cleared. A background task then stops the animation,
    /// waits in 100 ms steps for both stack panels to finish stopping, returns the remote replay
    /// authorization and calls PlaybackCloseDecoderOKCallback if one is set.
    /// </summary>
    public void CloseDecoder()
    {
      // Close remote pb
      this.RemotePbExpanderContent.ClearInfoRemotePB(false, false);
      this.LocalPbStackPanel.StopPlaying(false);
      this.LocalPbStackPanel.SetIsNormalPb(true);
      this.LocalPbStackPanel.ZoomSlider.Value = 0;
      this.LocalFilePbStackPanel.StopBtn_Click(null, null); // Stop local file pb
      if (this.RemotePbStackPanel.bInTimeSelectState)
      {
        this.RemotePbStackPanel.bInTimeSelectState = false;
        this.RemotePbStackPanel.ClearExportAdorner();
      }
      if (this.LocalPbStackPanel.bInTimeSelectState)
      {
        this.LocalPbStackPanel.bInTimeSelectState = false;
        this.LocalPbStackPanel.ClearExportAdorner();
      }
      // The close order will affect the decoder close animation
      Task.Factory.StartNew(() =>
          {
              // Close Animation
              PlaybackDisplayGrid.splitToolbar.CtrlAnimationUIThread(false);

              // Wait stop function
              while (this.RemotePbStackPanel.bDoStopping)
                  Thread.Sleep(100);
              while (this.LocalPbStackPanel.IsDoStopping)
                  Thread.Sleep(100);

              // Return replay authorize
              VMS.TabItems.Playback.RemotePbExpanderContent.Instance.ReturnRemotePBAuth();
              if (TabItemPlayback.PlaybackCloseDecoderOKCallback != null)
                  TabItemPlayback.PlaybackCloseDecoderOKCallback();
          });
    }

    void LiveViewCloseDecoderOKDelegate()
    {
        // Lets OnSelected's waiting task go on to restart the animation.
        IsLiveCloseDecoder = true;
    }

    /// <summary>
    /// Lets callers reset the flag, so the next selection waits for a fresh close from the live
    /// view.
    /// </summary>
    public void SetIsLiveCloseDecoder(bool state)
    {
        IsLiveCloseDecoder = state;
    }
    #endregion
  }
}
