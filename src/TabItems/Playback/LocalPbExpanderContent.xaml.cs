/*
 * Drives the local playback panel. A toggle switches it between a day timeline and a paged event
 * list, and a second toggle switches it between normal playback and archive export. Moving through
 * the calendar sends a month query (GetDataInInterval) whose reply marks the days that have data.
 * Selecting a day starts a chain of three GetDetailDailyPBTime requests: the chosen day, then the
 * day before, then the day after. The replies fill per-site lists of time ranges, held as seconds
 * of the day, and then the camera titles are drawn. Native replies arrive through static callbacks
 * on the singleton Instance and reach the UI thread through its Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using VMS.Buttons;
using VMS.CustomizeUtility;
using VMS.TabItems;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Interaction logic for LocalPbExpanderContent.xaml
    /// </summary>
    public partial class LocalPbExpanderContent : UserControl
    {
        /// <summary>
        /// Set by SetPbInstance together with localPbStackPanel. Most handlers return early while
        /// it is null, and the rest assume it is set.
        /// </summary>
        private TabItemPlayback tabItemPlayback = null;
        private LocalPbStackPanel localPbStackPanel = null;
        /// <summary>
        /// Site uids in the order of the selected day's reply. The same index is used for
        /// LocalPbSiteCombo items, the LList* lists, list_Interval_Y/T and the camera title
        /// borders.
        /// </summary>
        public List<int> listUid;

        /// <summary>
        /// The delegates are kept in static fields so they stay referenced for as long as the
        /// native library may call them. A delegate that the garbage collector has collected cannot
        /// be called back.
        /// </summary>
        public static CMSSDK.LOCAL_PB_TIME_DETAILED getPbInfoDelegate = new CMSSDK.LOCAL_PB_TIME_DETAILED(GetPbInfoCallback);
        public static CMSSDK.LOCAL_GETEVENT_CALLBACK getLocalPbEventdelegate = new CMSSDK.LOCAL_GETEVENT_CALLBACK(GetLocalPbEventCallback);
        public static CMSSDK.LOCAL_DETAIL_DAILY_PBTIME_CALLBACK getDailyPbTimeDelegate = new CMSSDK.LOCAL_DETAIL_DAILY_PBTIME_CALLBACK(GetDailyPbTimeCallback);

        /// <summary>
        /// Set by the PbTypeToggleSwitch handlers. GetLocalPbEventCallback ignores replies unless
        /// this is PbType.Event.
        /// </summary>
        public PbType currentType;
        /// <summary>
        /// Filled by SearchEventBtn_Click. GetLocalEventList reuses it for later pages and changes
        /// only the list range and the total-count flag.
        /// </summary>
        CMSSDK.stEventFilter stEventFilter;

        /// <summary>
        /// One Time per site: the start of the first normal range and the end of the last one on
        /// the selected day. It is handed to InitLocalPbDailyIntervalTime when the daily chain
        /// ends.
        /// </summary>
        private List<Time> listIntervalTime = new List<Time>();

        /// <summary>
        /// Per site, the second of the previous day at which recording from noon on begins, or -1
        /// when none exists. It is filled by OnGetPbDailyInfo_Yesterday.
        /// </summary>
        public List<int> list_Interval_Y = new List<int>();
        public int Interval_Y
        {
            get
            {
                // Returns -1 when no playback tab is set or when the daily chain has not yet added
                // an entry for the current site.
                if (tabItemPlayback != null && list_Interval_Y.Count > tabItemPlayback.currentSiteIndex)
                    return list_Interval_Y[tabItemPlayback.currentSiteIndex];
                return -1;
            }
        }
        /// <summary>
        /// Per site, the end second of next-day recording that starts before noon, capped at 43200,
        /// or -1. It is filled by OnGetPbDailyInfo_Tomorrow.
        /// </summary>
        public List<int> list_Interval_T = new List<int>();
        public int Interval_T
        {
            get
            {
                if (tabItemPlayback != null && list_Interval_T.Count > tabItemPlayback.currentSiteIndex)
                    return list_Interval_T[tabItemPlayback.currentSiteIndex];
                return -1;
            }
        }

        /// <summary>
        /// The number of seconds in a day. Each SDK timestamp is reduced modulo this value, so
        /// every stored range is a second of the day from 0 to 86400.
        /// </summary>
        private int PB_SLIDER_SECONDS = 86400;

        /// <summary>
        /// Ranges for the selected day, one ListTime per site in listUid order: normal recording,
        /// then motion, alarm and video-loss events.
        /// </summary>
        public List<ListTime> LListPbTime = new List<ListTime>();
        public List<ListTime> LListEventTime_motion = new List<ListTime>();
        public List<ListTime> LListEventTime_alarm = new List<ListTime>();
        public List<ListTime> LListEventTime_videoLoss = new List<ListTime>();

        /// <summary>
        /// The same four kinds of range for the day before the selected day. Each site in listUid
        /// gets an entry, and it stays empty if that day's reply lacks the site.
        /// </summary>
        public List<ListTime> LListPbTime_Y = new List<ListTime>();
        public List<ListTime> LListEventTime_motion_Y = new List<ListTime>();
        public List<ListTime> LListEventTime_alarm_Y = new List<ListTime>();
        public List<ListTime> LListEventTime_videoLoss_Y = new List<ListTime>();

        /// <summary>
        /// The same four kinds of range for the day after, kept index-aligned with listUid in the
        /// same way.
        /// </summary>
        public List<ListTime> LListPbTime_T = new List<ListTime>();
        public List<ListTime> LListEventTime_motion_T = new List<ListTime>();
        public List<ListTime> LListEventTime_alarm_T = new List<ListTime>();
        public List<ListTime> LListEventTime_videoLoss_T = new List<ListTime>();

        /// <summary>
        /// Each newly constructed control replaces Instance, which the static native callbacks use
        /// to find the live control.
        /// </summary>
        public LocalPbExpanderContent()
        {
            InitializeComponent();
            instance = this;
        }

        private static LocalPbExpanderContent instance = null;

        /// <summary>
        /// Creates a control only when none has been constructed yet. Otherwise it returns the most
        /// recently constructed one.
        /// </summary>
        public static LocalPbExpanderContent Instance
        {
            get
            {
                if (instance == null)
                    instance = new LocalPbExpanderContent();
                return instance;
            }
        }

        /// <summary>
        /// The camera index seen by the previous SetCurSelCamera call. Only a repeat of the same
        /// index reaches CamInfo.SetCurSelCamera.
        /// </summary>
        private int oldIndex = -1;

        /// <summary>
        /// Checked means timeline playback. Playback is stopped before the layout changes, and the
        /// time-select, archive start/clear and help buttons come back.
        /// </summary>
        private void PbTypeToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (localPbStackPanel == null)
                return;
            localPbStackPanel.StopPlaying();
            currentType = PbType.Playback;
            ChangeLocalPbUI(PbType.Playback);
            localPbStackPanel.TimeSelectBtn.Visibility = System.Windows.Visibility.Visible;
            localPbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Visible;
            localPbStackPanel.ArchiveClearBtn.Visibility = System.Windows.Visibility.Visible;
            localPbStackPanel.helpBtn.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Unchecked means event-list mode. The current normal or archive settings are saved first,
        /// depending on PbFunctionToggleSwitch, so that ChangeLocalPbUI can restore them when the
        /// timeline comes back.
        /// </summary>
        private void PbTypeToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;
            localPbStackPanel.StopPlaying();
            if (PbFunctionToggleSwitch.IsChecked == true)
                tabItemPlayback.SavePreLocalPbSettings();
            else
                tabItemPlayback.SavePreLocalPbArchiveSettings();
            currentType = PbType.Event;
            ChangeLocalPbUI(PbType.Event);
            localPbStackPanel.TimeSelectBtn.Visibility = System.Windows.Visibility.Collapsed;
            localPbStackPanel.ArchiveStartBtn.Visibility = System.Windows.Visibility.Visible;
            localPbStackPanel.ArchiveClearBtn.Visibility = System.Windows.Visibility.Collapsed;
            localPbStackPanel.ArchiveStopBtn.Visibility = System.Windows.Visibility.Collapsed;
            localPbStackPanel.helpBtn.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Swaps the visible parts between the timeline and the event list. It does nothing until
        /// SetPbInstance has run and the calendar element exists.
        /// </summary>
        private void ChangeLocalPbUI(PbType pbType)
        {
            if (tabItemPlayback == null || LocalPbCalendar == null)
                return;

            if (pbType == PbType.Playback)
            {
                // The main panel stays disabled until the month reply or StopCanvasLoading enables
                // it again. A month query is sent only when playback is fully stopped and no
                // bookmark replay is running.
                MainPanel.IsEnabled = false;
                if (!localPbStackPanel.IsReplayFromBk && localPbStackPanel.IsStop && !localPbStackPanel.IsDoStopping)
                    LocalPbCalendar_DisplayDateChanged(null, null);

                localPbStackPanel.StatusText.Text = "";
                localPbStackPanel.iPercentage = 0;
                LocalPbCalendar.Visibility = Visibility.Visible;
                localPbStackPanel.PlaybackBarStackPanel.Visibility = Visibility.Visible;
                localPbStackPanel.PlaybackCanvasStackPanel.Visibility = Visibility.Visible;
                localPbStackPanel.EventTypeSelectStackPanel.Visibility = Visibility.Visible;
                localPbStackPanel.SliderPreBtn.Visibility = Visibility.Visible;
                localPbStackPanel.SliderNextBtn.Visibility = Visibility.Visible;
                EventFilterBorder.Visibility = Visibility.Collapsed;
                localPbStackPanel.EventListView.Visibility = Visibility.Collapsed;
                tabItemPlayback.PlaybackDisplayGrid.ListView.EventPreviousPagetBtn.Visibility = Visibility.Collapsed;
                tabItemPlayback.PlaybackDisplayGrid.ListView.EventNextPageBtn.Visibility = Visibility.Collapsed;

                // In archive mode (the function toggle unchecked), the archive settings and range
                // panels come back. Otherwise the saved normal settings are restored.
                if (PbFunctionToggleSwitch.IsChecked == false) // archive mode
                {
                    tabItemPlayback.RestorePreLocalPbArchiveSettings();
                    ArchiveValidTimeStackPanel.Visibility = Visibility.Visible;
                    PlaybackArchiveStackPanel.Visibility = Visibility.Visible;
                }
                else
                    tabItemPlayback.RestorePreLocalPbSettings();

                localPbStackPanel.ExportProgressBar.Visibility = Visibility.Collapsed;
                localPbStackPanel.ExportProgressValue.Visibility = Visibility.Collapsed;
            }

            if (pbType == PbType.Event)
            {
                // Entering event mode resets the slider and clears the site selection. The filter
                // panel is enabled and its combos are filled, except during a bookmark replay.
                localPbStackPanel.PbSlider.Value = 0;
                tabItemPlayback.ClearListSelectedSiteIndex();
                if (!localPbStackPanel.IsReplayFromBk)
                {
                    MainPanel.IsEnabled = true;
                    EventFilterStackPanel.IsEnabled = true;
                    tabItemPlayback.InitLocalPbEventFilterCombo();
                }
                tabItemPlayback.zoomRatio = 1;
                ClearAdorners();
                LocalPbCalendar.Visibility = Visibility.Collapsed;
                localPbStackPanel.PlaybackBarStackPanel.Visibility = Visibility.Collapsed;
                localPbStackPanel.PlaybackCanvasStackPanel.Visibility = Visibility.Collapsed;
                localPbStackPanel.EventTypeSelectStackPanel.Visibility = Visibility.Collapsed;
                ChannelSelectBorder.Visibility = Visibility.Collapsed;
                localPbStackPanel.SliderPreBtn.Visibility = Visibility.Collapsed;
                localPbStackPanel.SliderNextBtn.Visibility = Visibility.Collapsed;
                EventFilterBorder.Visibility = Visibility.Visible;
                localPbStackPanel.EventListView.Visibility = Visibility.Visible;
                tabItemPlayback.PlaybackDisplayGrid.ListView.EventPreviousPagetBtn.Visibility = Visibility.Visible;
                tabItemPlayback.PlaybackDisplayGrid.ListView.EventNextPageBtn.Visibility = Visibility.Visible;

                // The archive range panels exist only in archive mode, so they are hidden only
                // then.
                if (PbFunctionToggleSwitch.IsChecked == false)
                {
                    ArchiveValidTimeStackPanel.Visibility = Visibility.Collapsed;
                    PlaybackArchiveStackPanel.Visibility = Visibility.Collapsed;
                }

                // The export progress controls are shown again with 0% while in event mode.
                localPbStackPanel.ExportProgressBar.Visibility = Visibility.Visible;
                localPbStackPanel.ExportProgressValue.Visibility = Visibility.Visible;
                localPbStackPanel.ExportProgressValue.Content = String.Format("{0}%", 0);
            }

            // Calling the splitter handler with a zero delta makes the tab lay out again after the
            // visibility changes above.
            tabItemPlayback.PbGridSplitter_DragDelta(null, new DragDeltaEventArgs(0, 0));

            localPbStackPanel.SetIsNormalPb((bool)PbTypeToggleSwitch.IsChecked);
            ClearAdorners();
        }

        /// <summary>
        /// The total event count. It is reset when a search starts and is set by the callback when
        /// a reply carries a count but no event array.
        /// </summary>
        int totalEventNum = 0;
        /// <summary>
        /// bInit starts a new search at page 0 and asks for the total count. Otherwise it fetches
        /// the page at eventPageIndex. For example, with 50 events per page and page index 2, the
        /// range is 100 to 150. The panels stay disabled until the callback's non-init branch
        /// enables them again.
        /// </summary>
        public void GetLocalEventList(bool bInit)
        {
            MainPanel.IsEnabled = false;
            EventFilterStackPanel.IsEnabled = false;

            if (bInit)
            {
                localPbStackPanel.EventListView.Items.Clear();
                tabItemPlayback.PlaybackDisplayGrid.ListView.EventListView.Items.Clear();
                totalEventNum = 0;
                tabItemPlayback.InitEventListSearch();
                stEventFilter.iListStart = 0;
                stEventFilter.iListEnd = tabItemPlayback.eventNumPerPage;
            }
            else
            {
                stEventFilter.iListStart = tabItemPlayback.eventPageIndex * tabItemPlayback.eventNumPerPage;
                stEventFilter.iListEnd = (tabItemPlayback.eventPageIndex + 1) * tabItemPlayback.eventNumPerPage;
            }

            // The total count is requested only on the first query of a search. The callback then
            // uses count for the page display.
            stEventFilter.bGetTotalEventNum = bInit;
            try
            {
                // Passes 0 as the first argument and the static delegate. Rows arrive in
                // GetLocalPbEventCallback. An exception is only written to the console.
                GetLocalEventList(0, stEventFilter, getLocalPbEventdelegate);
            }
            catch (Exception e)
            {
                Console.WriteLine("GetLocalEventList Exception");
            }
        }

        /// <summary>
        /// The filter struct is passed by value. The native side answers through the given
        /// callback.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        private static extern bool GetLocalEventList(uint uCMS, CMSSDK.stEventFilter filter, CMSSDK.LOCAL_GETEVENT_CALLBACK callback);

        /// <summary>
        /// Checked means normal playback. Full opacity is used, and the splitter layout is
        /// refreshed after the change.
        /// </summary>
        private void PbFunctionToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null || PlaybackArchiveStackPanel == null)
                return;
            localPbStackPanel.StopPlaying();
            ChangeUIOnNormalMode(1);
            tabItemPlayback.PbGridSplitter_DragDelta(null, new DragDeltaEventArgs(0, 0));
        }

        /// <summary>
        /// Unchecked means archive export. The timeline controls are dimmed to 0.2 opacity, and the
        /// splitter layout is refreshed.
        /// </summary>
        private void PbFunctionToggleSwitch_UnChecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null || PlaybackArchiveStackPanel == null)
                return;

            localPbStackPanel.StopPlaying();
            ChangeUIOnArchiveMode(0.2);
            tabItemPlayback.PbGridSplitter_DragDelta(null, new DragDeltaEventArgs(0, 0));
        }

        /// <summary>
        /// The archive settings are saved before the normal settings are restored, so a later
        /// switch back to archive mode can restore its range.
        /// </summary>
        private void ChangeUIOnNormalMode(double opacity)
        {
            ArchiveValidTimeStackPanel.Visibility = Visibility.Collapsed;
            PlaybackArchiveStackPanel.Visibility = Visibility.Collapsed;
            localPbStackPanel.PbTimeText.Visibility = Visibility.Visible;
            localPbStackPanel.ExportText.Visibility = Visibility.Collapsed;
            ClearAdorners();

            tabItemPlayback.SavePreLocalPbArchiveSettings();
            tabItemPlayback.RestorePreLocalPbSettings();

            // Tick labels are drawn only while the timeline is shown. In event mode the adorners
            // stay cleared.
            if (PbTypeToggleSwitch.IsChecked == true)
                DrawTickTimeText_local();
            else
                ClearAdorners();

            // Re-enables the slider, playback controls, bookmark, canvas and zoom controls at the
            // given opacity.
            localPbStackPanel.ArchiveStopBtn.Visibility = Visibility.Collapsed;
            localPbStackPanel.PbSlider.Opacity = opacity;
            localPbStackPanel.PbSlider.IsEnabled = true;
            localPbStackPanel.PlayControlBarPanel.Opacity = opacity;
            localPbStackPanel.PlayControlBarPanel.IsEnabled = true;
            localPbStackPanel.BookmarkBtn.Opacity = opacity;
            localPbStackPanel.BookmarkBtn.IsEnabled = true;
            localPbStackPanel.PlaybackCanvasStackPanel.Opacity = opacity;
            localPbStackPanel.PlaybackCanvasStackPanel.IsEnabled = true;
            localPbStackPanel.ZoomControlStackPanel.Opacity = opacity;
            localPbStackPanel.ZoomControlStackPanel.IsEnabled = true;

            // The current site's title becomes black. Then every selected site is shown red on
            // light blue, so a selected current site ends up highlighted.
            int curCamIdx = tabItemPlayback.GetCurrentSiteIndex();

            IEnumerable<Border> borders = localPbStackPanel.CameraTitlePanel.Children.OfType<Border>();

            // ElementAtOrDefault yields null for an index past the end or below zero, so a missing
            // title is skipped.
            Border curBorder = borders.ElementAtOrDefault(curCamIdx);
            if (curBorder != null)
                (curBorder.Child as TextBlock).Foreground = new SolidColorBrush(Colors.Black);

            List<int> indexList = tabItemPlayback.GetListLocalPbSiteIndex();
            foreach (int idx in indexList)
            {
                Border border = borders.ElementAtOrDefault(idx);
                if (border != null)
                {
                    (border.Child as TextBlock).Background = new SolidColorBrush(Colors.LightBlue);
                    (border.Child as TextBlock).Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Normal settings are saved only after the tab has finished initialising. The slider is
        /// set to half of the tab's day length before the ticks are redrawn.
        /// </summary>
        private void ChangeUIOnArchiveMode(double opacity)
        {
            if (tabItemPlayback.IsInitialCompelte())
                tabItemPlayback.SavePreLocalPbSettings();

            localPbStackPanel.PbSlider.Value = tabItemPlayback.PB_SLIDER_SECONDS / 2;
            ClearAdorners();
            DrawTickTimeText_local();

            if (PbTypeToggleSwitch.IsChecked == true)
            {
                ArchiveValidTimeStackPanel.Visibility = Visibility.Visible;
                PlaybackArchiveStackPanel.Visibility = Visibility.Visible;
            }
            else
                ClearAdorners();

            // In archive mode the slider, play controls and bookmark are dimmed and disabled, and
            // the export text takes the place of the time text.
            localPbStackPanel.ArchiveStartBtn.Visibility = Visibility.Visible;
            localPbStackPanel.PbTimeText.Visibility = Visibility.Collapsed;
            localPbStackPanel.ExportText.Visibility = Visibility.Visible;
            localPbStackPanel.PbSlider.Opacity = opacity;
            localPbStackPanel.PbSlider.IsEnabled = false;
            localPbStackPanel.PlayControlBarPanel.Opacity = opacity;
            localPbStackPanel.PlayControlBarPanel.IsEnabled = false;
            localPbStackPanel.BookmarkBtn.Opacity = opacity;
            localPbStackPanel.BookmarkBtn.IsEnabled = false;

            tabItemPlayback.RestorePreLocalPbArchiveSettings();

            // All titles are reset to black on no background, because archive mode shows no site
            // selection.
            IEnumerable<Border> borders = localPbStackPanel.CameraTitlePanel.Children.OfType<Border>();
            foreach (var border in borders)
            {
                (border.Child as TextBlock).Foreground = new SolidColorBrush(Colors.Black);
                (border.Child as TextBlock).Background = null;
            }

            // The archive interval is recomputed only when a title exists for the current site.
            // This means the daily chain has produced titles.
            int curCamIdx = tabItemPlayback.GetCurrentSiteIndex();
            Border curBorder = borders.ElementAtOrDefault(curCamIdx);
            if (curBorder != null)
            {
                tabItemPlayback.ResetArchiveIntervalTime(curCamIdx);
                InitArchiveIntervalTime();
            }
        }


        /// <summary>
        /// Each picker is set to default before its real value. That way the second assignment
        /// always differs from the current value and raises the change, even when the range is
        /// unchanged.
        /// </summary>
        public void InitArchiveIntervalTime()
        {
            PlaybackArchiveStartTime.Value = default(DateTime);
            PlaybackArchiveEndTime.Value = default(DateTime);
            PlaybackArchiveStartTime.Value = tabItemPlayback.archiveMinDateTime_local;
            PlaybackArchiveEndTime.Value = tabItemPlayback.archiveMaxDateTime_local;

            // Requires list_Interval_Y and list_Interval_T to hold an entry for currentSiteIndex.
            // With -1, the tab's current minimum is shown unchanged.
            int idx = tabItemPlayback.currentSiteIndex;
            if (list_Interval_Y[idx] == -1)
                ArchiveValidStartTimeText.Text = tabItemPlayback.archiveMinDateTime_local.ToString("yyyy/MM/dd-HH:mm:ss");
            else
            {
                // The value counts seconds into the previous day, so the day length is subtracted
                // from the selected midnight. For example, 43200 gives noon of the day before the
                // selected date. The archive minimum moves there too.
                ArchiveValidStartTimeText.Text = LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(list_Interval_Y[idx] - PB_SLIDER_SECONDS).ToString("yyyy/MM/dd-HH:mm:ss");
                tabItemPlayback.archiveMinDateTime_local = LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(list_Interval_Y[idx] - PB_SLIDER_SECONDS);
            }

            // With -1 the tab's maximum is kept. Otherwise the value is a second of the next day.
            if (list_Interval_T[idx] == -1)
                ArchiveValidEndTimeText.Text = tabItemPlayback.archiveMaxDateTime_local.ToString("yyyy/MM/dd-HH:mm:ss");
            else
            {
                // Adding the day length moves into the next day. For example, 43200 gives noon of
                // the day after the selected date, and the archive maximum moves there too.
                ArchiveValidEndTimeText.Text = LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(list_Interval_T[idx] + PB_SLIDER_SECONDS).ToString("yyyy/MM/dd-HH:mm:ss");
                tabItemPlayback.archiveMaxDateTime_local = LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(list_Interval_T[idx] + PB_SLIDER_SECONDS);
            }
        }

        /// <summary>
        /// Checks every channel checkbox in the wrap panel.
        /// </summary>
        private void ChannelSelectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            var checkBoxes = ChannelSelectWrapPanel.Children.OfType<CheckBox>();
            foreach (var checkBox in checkBoxes)
                checkBox.IsChecked = true;
        }

        /// <summary>
        /// Unchecks every channel checkbox in the wrap panel.
        /// </summary>
        private void ChannelClearAllBtn_Click(object sender, RoutedEventArgs e)
        {
            var checkBoxes = ChannelSelectWrapPanel.Children.OfType<CheckBox>();
            foreach (var checkBox in checkBoxes)
                checkBox.IsChecked = false;
        }

        /// <summary>
        /// Empty or default start and end pickers are both filled with filterMaxDateTime_local
        /// before the time filter flag is raised.
        /// </summary>
        private void SearchByTimeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            if (EventSearchByStartDatePicker.Value == null || EventSearchByStartDatePicker.Value.Value == default(DateTime))
                EventSearchByStartDatePicker.Value = tabItemPlayback.filterMaxDateTime_local;
            if (EventSearchByEndDatePicker.Value == null || EventSearchByEndDatePicker.Value.Value == default(DateTime))
                EventSearchByEndDatePicker.Value = tabItemPlayback.filterMaxDateTime_local;
            if (EventSearchByStartDatePicker.Value != null || EventSearchByEndDatePicker.Value != null)
                tabItemPlayback.bEventListFiltByTime_local = true;
        }

        private void SearchByTimeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            tabItemPlayback.bEventListFiltByTime_local = false;
        }

        /// <summary>
        /// Selects the first channel when none is chosen, so the enabled filter always has a value.
        /// </summary>
        private void SearchByChannelCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            if (EventSearchByChannelCombo.SelectedItem == null)
                EventSearchByChannelCombo.SelectedIndex = 0;
            tabItemPlayback.bEventListFiltByChannel_local = true;
        }

        private void SearchByChannelCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            tabItemPlayback.bEventListFiltByChannel_local = false;
        }

        /// <summary>
        /// Selects the first event type when none is chosen before enabling the type filter.
        /// </summary>
        private void SearchByTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            if (EventSearchByTypeCombo.SelectedItem == null)
                EventSearchByTypeCombo.SelectedIndex = 0;
            tabItemPlayback.bEventListFiltByType_local = true;
        }

        private void SearchByTypeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            tabItemPlayback.bEventListFiltByType_local = false;
        }

        /// <summary>
        /// Besides choosing the first site, this shows the site panel that the unchecked handler
        /// hides.
        /// </summary>
        private void SearchBySiteCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            if (EventSearchBySiteCombo.SelectedItem == null)
                EventSearchBySiteCombo.SelectedIndex = 0;
            EventSearchBySiteStackPanel.Visibility = Visibility.Visible;
            tabItemPlayback.bEventListFiltBySite_local = true;
        }

        private void SearchBySiteCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tabItemPlayback == null)
                return;

            EventSearchBySiteStackPanel.Visibility = Visibility.Collapsed;
            tabItemPlayback.bEventListFiltBySite_local = false;
        }

        /// <summary>
        /// IsChecked != false also accepts an indeterminate (null) box, which re-raises the flag on
        /// any new selection.
        /// </summary>
        private void EventSearchByChannelCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabItemPlayback != null && SearchByChannelCheckBox.IsChecked != false)
                tabItemPlayback.bEventListFiltByChannel_local = true;
        }

        private void EventSearchByTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabItemPlayback != null && SearchByTypeCheckBox.IsChecked != false)
                tabItemPlayback.bEventListFiltByType_local = true;
        }

        /// <summary>
        /// The site flag is raised again only while the combo has items, so clearing the combo does
        /// not set it.
        /// </summary>
        private void EventSearchBySiteCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabItemPlayback != null && SearchBySiteCheckBox.IsChecked != false && EventSearchBySiteCombo.Items.Count != 0)
                tabItemPlayback.bEventListFiltBySite_local = true;
        }

        /// <summary>
        /// The month query runs only in timeline mode and local playback mode. &amp;&amp; binds
        /// before ||, so a real event is ignored only when its AddedDate is default. Callers in
        /// this class pass null arguments.
        /// </summary>
        public void LocalPbCalendar_DisplayDateChanged(object sender, CalendarDateChangedEventArgs e)
        {
            if (e != null && e.AddedDate == default(DateTime) ||
                PbTypeToggleSwitch.IsChecked != true) // for replay
                return;

            if (tabItemPlayback == null || tabItemPlayback.currentPbMode != PbMode.LocalPbMode)
                return;

            // bGetInfo is true only while GetPbInfoCallback refreshes the calendar. This stops
            // that refresh from sending another month query.
            if (!bGetInfo)
            {
                var firstDate = LocalPbCalendar.DisplayDate;
                // Goes back to day 1 of the displayed month and keeps its time of day. For
                // example, from the 15th of a 30-day month it subtracts 14 days, and the end is 30
                // days later, at the first of the next month.
                DateTime firstDayOfMonth = LocalPbCalendar.DisplayDate.AddDays(-(firstDate.Day) + 1);

                int numberOfDays = DateTime.DaysInMonth(firstDate.Year, firstDate.Month);
                DateTime lastDayOfMonth = firstDayOfMonth.AddDays(numberOfDays);
                long tEndTime = tabItemPlayback.ConvertToUnixTimestamp(lastDayOfMonth);
                long tStartTime = tabItemPlayback.ConvertToUnixTimestamp(firstDayOfMonth);
                try
                {
                    // The reply arrives in GetPbInfoCallback. Until then the loading adorner is
                    // shown and IsGettingMonthInfo stays true.
                    GetDataInInterval(0, tStartTime, tEndTime, firstDayOfMonth.Year, firstDayOfMonth.Month, getPbInfoDelegate);
                }
                catch (Exception ec)
                {
                    Console.WriteLine("GetDataInInterval Exception");
                }
                ShowCanvasLoading();

                IsGettingMonthInfo = true;
            }
        }

        /// <summary>
        /// Cleared by GetPbInfoCallback when the month reply is handled.
        /// </summary>
        public bool IsGettingMonthInfo = false;
        /// <summary>
        /// Set when a day is selected and cleared when the third daily reply is handled.
        /// </summary>
        public bool IsGettingDailyInfo = false;
        /// <summary>
        /// Set when InitialLocalPbCalendar skips the month query because the daily chain runs; the
        /// chain's end sends it.
        /// </summary>
        public bool bGetMonthAfterDaily = false;

        /// <summary>
        /// The year and month are passed alongside the range. The callback receives them back to
        /// match the reply against the selected date.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern void GetDataInInterval(uint uCMS, long tStartTime, long tEndTime, int year, int monoth, CMSSDK.LOCAL_PB_TIME_DETAILED callback);

        /// <summary>
        /// Asks for one day's ranges. The reply reaches GetDailyPbTimeCallback without a date, so
        /// getDailyType tells which day it is.
        /// </summary>
        [DllImport("CMSSDK.dll")]
        public static extern void GetDetailDailyPBTime(uint uCMS, int year, int month, int day, CMSSDK.LOCAL_DETAIL_DAILY_PBTIME_CALLBACK callback);

        public bool bGetInfo = false; // avoid getting infinite info 
        private bool bCurDateHavePb = false;
        public bool IsCurDateHavePb // to check if the date has record
        {
            get { return bCurDateHavePb; }
        }

        private DateTime oldSelectDate;
        /// <summary>
        /// Rebuilds the timeline for the chosen day. A future date is replaced with today, which
        /// raises this handler again for today. The lists, titles and site combo are emptied before
        /// the daily chain starts, and running playback is moved to the new day.
        /// </summary>
        public void LocalPbCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ctrl+click on the selected day clears the selection.
            if (LocalPbCalendar.SelectedDate == null)
                return;
            DateTime selectedDate = (DateTime)LocalPbCalendar.SelectedDate;
            DateTime localTime = VMS.CustomizeUtility.DigitalClock.Instance.CurTime;
            // The selected midnight is compared with the full current time, so today passes and
            // only later dates are replaced.
            if (selectedDate.Date.CompareTo(localTime) > 0) // skip future time
            {
                LocalPbCalendar.SelectedDate = localTime.Date;
                return;
            }


            ClearAdorners();

            DrawTickTimeText_local();

            // An open export selection is drawn again on the new tick layout.
            if (localPbStackPanel.bInTimeSelectState)
                localPbStackPanel.DrawExportAdorner();

            // The day's timeline is refilled: the lists, titles and site choice are emptied and the
            // daily chain (today, yesterday, tomorrow; see OnGetPbDailyInfo) starts with this day.
            InitAllListTime();
            ClearCanvas();
            LocalPbSiteCombo.Items.Clear();
            listUid = new List<int>();
            listIntervalTime = new List<Time>();
            list_Interval_Y = new List<int>();
            list_Interval_T = new List<int>();
            IsGettingDailyInfo = true;
            getDailyType = GetDailyInfo.Today;
            GetPbDailyInfo(selectedDate.Date);

            if (!localPbStackPanel.IsStop && !localPbStackPanel.IsDragging)
            {
                // Keeps the playback position's time of day. For example, a slider value of 3600
                // targets 01:00 on the newly chosen day.
                DateTime pbTime = ((DateTime)LocalPbCalendar.SelectedDate).Date.AddSeconds(localPbStackPanel.PbSlider.Value);
                long unixTimestamp = tabItemPlayback.ConvertToUnixTimestamp(pbTime);
                localPbStackPanel.SetPlaybackTargetTime(unixTimestamp);
            }
            oldSelectDate = ((DateTime)LocalPbCalendar.SelectedDate).Date;
        }

        /// <summary>
        /// Must run before the handlers that use tabItemPlayback or localPbStackPanel. The argument
        /// is cast to TabItemPlayback.
        /// </summary>
        public void SetPbInstance(object obj)
        {
            tabItemPlayback = (TabItemPlayback)obj;
            localPbStackPanel = tabItemPlayback.LocalPbStackPanel;
        }

        /// <summary>
        /// Does nothing while playback is stopped. listUid is replaced by the stack panel's uids.
        /// After each successful SetAudio call, the display grid replays audio for its current
        /// audio content.
        /// </summary>
        public void EnableAudioStream(bool bEnable)
        {
            if (localPbStackPanel.IsStop)
                return;
            listUid = localPbStackPanel.GetListUid();
            for (int i = 0; i < listUid.Count; i++)
            {
                bool result = false;
                try
                {
                    result = SetAudio(listUid[i], bEnable);
                }
                catch (Exception e)
                {
                    Console.WriteLine("SetAudio Exception");
                }
                if (result)
                {
                    VMS.CustomizeUtility.DisplayGrid.DisplayGrid displayGrid = tabItemPlayback.PlaybackDisplayGrid;
                    if (displayGrid != null && displayGrid.PlayAudioDisplayContent != null)
                        displayGrid.PlayAudio(displayGrid.PlayAudioDisplayContent, null);
                }
            }
        }

        [DllImport("CMSSDK.dll")]
        public static extern bool SetAudio(int uid, bool bEnable);

        /// <summary>
        /// checkStart is true when the archive start lies before the selected day's midnight.
        /// checkEnd is true when the archive end lies after that midnight. The zoom slider is reset
        /// to 0 before stepping.
        /// </summary>
        public void AutoScaleExportRange()
        {
            DateTime startTime = (DateTime)PlaybackArchiveStartTime.Value;
            DateTime endTime = (DateTime)PlaybackArchiveEndTime.Value;
            bool checkStart = false;
            bool checkEnd = false;
            if (((DateTime)LocalPbCalendar.SelectedDate).Date.CompareTo(startTime) > 0)
                checkStart = true;
            if (((DateTime)LocalPbCalendar.SelectedDate).Date.CompareTo(endTime) < 0)
                checkEnd = true;

            if (tabItemPlayback.bAutoScaleArchiveRange)
            {
                localPbStackPanel.ZoomSlider.Value = 0;
                // The export span in whole seconds. For example, a range from 10:00 to 11:00 gives
                // 3600.
                int spanTime = (int)(endTime - startTime).TotalSeconds;
                // Zooms in one step at a time from 0, up to the slider's maximum. It stops before
                // the visible range would be less than twice the export span. For example, a span
                // of 3600 s needs a range of at least 7200 s.
                while (localPbStackPanel.ZoomSlider.Value < localPbStackPanel.ZoomSlider.Maximum)
                {
                    int sliderRange = tabItemPlayback.PB_SLIDER_SECONDS / tabItemPlayback.zoomRatio;
                    double curValue = localPbStackPanel.PbSlider.Value;
                    int t = sliderRange / 2;
                    if (spanTime * 2 > sliderRange)
                        break;
                    // With a start on the previous day at 23:00 (82800 s), the limit is (86400 -
                    // 82800) * 2 = 7200, and zooming stops once half the range is at most 7200.
                    // Break and return both end the method, since nothing follows the loop.
                    if (checkStart && t <= (PB_SLIDER_SECONDS - startTime.TimeOfDay.TotalSeconds) * 2)
                        break;
                    else if (checkEnd && t <= endTime.TimeOfDay.TotalSeconds * 2)
                        return;
                    else
                        localPbStackPanel.ZoomSlider.Value++;
                }
            }
        }

        /// <summary>
        /// Maps the view index to a camera index through ViewDict and stores it in CamInfo.
        /// CamInfo.SetCurSelCamera runs only when the same camera is chosen twice in a row.
        /// </summary>
        public void SetCurSelCamera(int nViewIdx, CameraInfo CamInfo)
        {
            int nCameraIdx = tabItemPlayback.ViewDict[nViewIdx];
            CamInfo.LocalPbSelCam = nCameraIdx;
            if (oldIndex == nCameraIdx)
                CamInfo.SetCurSelCamera(nCameraIdx);
            oldIndex = nCameraIdx;
        }

        /// <summary>
        /// The native buffer holds count 32-bit values, one per day of the month. A value of 1
        /// marks a day with data. For example, a 1 in the third value sets highlightDate[2], and
        /// the other days stay null.
        /// </summary>
        public static void GetPbInfoCallback(IntPtr dailyInfo, int count, int year, int month)
        {
            string[] highlightDate = new string[31];
            // Called on an SDK thread, so the resource is looked up once on the UI thread.
            string dataAvailable = Instance.Dispatcher.Invoke(() => Instance.FindResource("DataAvailableStr") as string);

            for (int i = 0; i < count; i++)
            {
                int hasPbForThatDay = Marshal.ReadInt32(dailyInfo);
                dailyInfo += 4;

                if (hasPbForThatDay == 1)
                    highlightDate[i] = dataAvailable;
            }

            LocalPbExpanderContent LocalPb = LocalPbExpanderContent.Instance;

            // The rest runs on the UI thread. bGetInfo is raised around RefreshCalendar so that
            // the display-date changes it causes do not send another month query.
            LocalPb.Dispatcher.Invoke(new Action(() =>
            {
                if (LocalPb.bShowingLoadAni)
                    LocalPb.StopCanvasLoading();

                LocalPb.CalendarViewModel.HighlightedDateText = highlightDate;
                LocalPb.bGetInfo = true;
                LocalPb.RefreshCalendar();
                LocalPb.bGetInfo = false;
                if (!LocalPb.bGetInfo)
                {
                    LocalPb.MainPanel.IsEnabled = true;
                    LocalPb.IsGettingMonthInfo = false;
                    // During a bookmark replay the highlight array goes to BookmarkWindow, and no
                    // day is loaded here.
                    if (LocalPbStackPanel.Instance.IsReplayFromBk)
                    {
                        BookmarkWindow.Instance.OnGetMonthInfo_Local(highlightDate);
                        return;
                    }
                    if (LocalPb.LocalPbCalendar.SelectedDate != null)
                    {
                        DateTime cur = (DateTime)LocalPb.LocalPbCalendar.SelectedDate;
                        // When the selected day lies in the returned month, has data and was not
                        // changed from the canvas, the day handler runs to load its ranges. For
                        // example, day 5 checks highlightDate[4].
                        if (cur.Month == month && cur.Year == year && highlightDate[cur.Day - 1] != null && TabItemPlayback.Instance.bChangeDayByCanvas == false)
                        {
                            LocalPb.LocalPbCalendar_SelectedDatesChanged(null, null);
                            return;
                        }

                        // Moving to the next or previous month moves the selected date by one day.
                        // That raises SelectedDatesChanged, which loads the new day.
                        if (LocalPbStackPanel.Instance.IsChangeToNextMonth)
                        {
                            LocalPbStackPanel.Instance.IsChangeToNextMonth = false;
                            LocalPb.LocalPbCalendar.SelectedDate = ((DateTime)LocalPb.LocalPbCalendar.SelectedDate).AddDays(1);
                            return;
                        }

                        if (LocalPbStackPanel.Instance.IsChangeToLastMonth)
                        {
                            LocalPbStackPanel.Instance.IsChangeToLastMonth = false;
                            LocalPb.LocalPbCalendar.SelectedDate = ((DateTime)LocalPb.LocalPbCalendar.SelectedDate).AddDays(-1);
                            return;
                        }
                        // If nothing above took over, the loading adorner is removed and the ticks
                        // are drawn again.
                        if (LocalPb.bShowingLoadAni)
                        {
                            LocalPb.StopCanvasLoading();
                            LocalPb.DrawTickTimeText_local();
                        }

                    }

                }
            }));
        }

        /// <summary>
        /// Which of the three chained daily replies is expected next. It is set to Today before the
        /// first request.
        /// </summary>
        private GetDailyInfo getDailyType = GetDailyInfo.Today;

        /// <summary>
        /// Passes 0 as the first argument and the static delegate. An exception is only written to
        /// the console.
        /// </summary>
        private void GetPbDailyInfo(DateTime day)
        {
            try
            {
                GetDetailDailyPBTime(0, day.Year, day.Month, day.Day, getDailyPbTimeDelegate);
            }
            catch (Exception e)
            {
                Console.WriteLine("GetDetailDailyPBTime Exception");
            }
        }

        /// <summary>
        /// Called on an SDK thread. Invoke blocks it until the UI thread has read the native data.
        /// </summary>
        public static void GetDailyPbTimeCallback(IntPtr allSitePBTime)
        {
            LocalPbExpanderContent LocalPb = LocalPbExpanderContent.Instance;
            LocalPb.Dispatcher.Invoke(new Action(() => LocalPb.OnGetPbDailyInfo(allSitePBTime)));
        }

        /// <summary>
        /// Daily info comes from three chained requests, as on the remote side: the reply for the
        /// selected day asks for the day before, that reply for the day after, and the third
        /// reply draws. getDailyType records which reply is expected, since the reply has no date.
        /// </summary>
        private void OnGetPbDailyInfo(IntPtr allSitePbTime)
        {
            // Requires a selected date. The day before and the day after are taken from it.
            DateTime curDay = LocalPbCalendar.SelectedDate.Value.Date;
            if (getDailyType == GetDailyInfo.Today)
            {
                OnGetPbDailyInfo_Today(allSitePbTime);
                getDailyType = GetDailyInfo.Yesterday;
                GetPbDailyInfo(curDay.AddDays(-1));
                return;
            }
            if (getDailyType == GetDailyInfo.Yesterday)
            {
                OnGetPbDailyInfo_Yesterday(allSitePbTime);
                getDailyType = GetDailyInfo.Tomorrow;
                GetPbDailyInfo(curDay.AddDays(1));
                return;
            }
            OnGetPbDailyInfo_Tomorrow(allSitePbTime);
            IsGettingDailyInfo = false;
            // Only the third reply finishes the chain: the interval times go to the tab, and the
            // titles and selection are built.
            tabItemPlayback.InitLocalPbDailyIntervalTime(listIntervalTime);

            // One title per site, in listUid order, its Uid the site's uid; the first site is
            // chosen and shown red on light blue.
            for (int i = 0; i < listUid.Count; i++)
            {
                // The title text is the combo item at the same index. Both the combo and listUid
                // are filled together in OnGetPbDailyInfo_Today.
                TextBlock title = new TextBlock { Text = ((ComboBoxItem)LocalPbSiteCombo.Items[i]).Content.ToString(), Foreground = new SolidColorBrush(Colors.Black) };
                localPbStackPanel.CameraTitlePanel.Children.Add(new Border { Uid = listUid[i].ToString(), Child = title });
            }
            if (listUid.Count > 0)
            {
                LocalPbSiteCombo.SelectedIndex = 0;
                tabItemPlayback.InitLocalPbSiteIndex(0);
                TextBlock first = (TextBlock)((Border)localPbStackPanel.CameraTitlePanel.Children[0]).Child;
                first.Foreground = new SolidColorBrush(Colors.Red);
                first.Background = new SolidColorBrush(Colors.LightBlue);

                // In archive mode the range follows the new day.
                if (PbFunctionToggleSwitch.IsChecked == false && tabItemPlayback.currentSiteIndex < listUid.Count)
                {
                    tabItemPlayback.ResetArchiveIntervalTime(tabItemPlayback.currentSiteIndex);
                    InitArchiveIntervalTime();
                }
            }
            // The canvas day-change flag is cleared so that a later month reply may load days
            // again.
            tabItemPlayback.bChangeDayByCanvas = false;
            ClearAdorners();
            DrawTickTimeText_local();

            if (bShowingLoadAni)
                StopCanvasLoading();

            // A bookmark replay receives the loaded uids once the day is complete.
            if (localPbStackPanel.IsReplayFromBk)
                BookmarkWindow.Instance.OnGetDailyInfo_Local(listUid);

            if (bGetMonthAfterDaily)
            {
                // The flag is cleared before the month query is sent.
                bGetMonthAfterDaily = false;
                LocalPbCalendar_DisplayDateChanged(null, null);
            }
        }

        /// <summary>
        /// Parses the selected day's reply. Site records lie one after another, as do the time
        /// items within each list. A reply with no sites clears the site selection. The site lists
        /// are recreated here, so an empty reply keeps the ones the day handler already emptied.
        /// </summary>
        private void OnGetPbDailyInfo_Today(IntPtr allSitePbTime)
        {
            if (allSitePbTime == IntPtr.Zero) return;
            CMSSDK.stALLSitePBTime sitePBTime = (CMSSDK.stALLSitePBTime)Marshal.PtrToStructure(allSitePbTime, typeof(CMSSDK.stALLSitePBTime));

            if (sitePBTime.nCountOfSites == 0)
                tabItemPlayback.ClearListSelectedSiteIndex();

            IntPtr perSiteTime = sitePBTime.pSitePBTime;
            if (perSiteTime == IntPtr.Zero) return;
            listUid = new List<int>();
            listIntervalTime = new List<Time>();
            list_Interval_Y = new List<int>();
            list_Interval_T = new List<int>();

            for (int i = 0; i < sitePBTime.nCountOfSites; i++)
            {
                CMSSDK.stRetSitePBTime stRetTime = (CMSSDK.stRetSitePBTime)Marshal.PtrToStructure(perSiteTime, typeof(CMSSDK.stRetSitePBTime));
                
                ComboBoxItem item = new ComboBoxItem();
                item.Content = Marshal.PtrToStringUni(stRetTime.sSiteName);
                // The item's Uid holds the site address in parentheses, and its Content holds the
                // site name.
                item.Uid = " ( " + Marshal.PtrToStringUni(stRetTime.sIP) + " )";
                LocalPbSiteCombo.Items.Add(item);

                listUid.Add(stRetTime.iUid);

                List<Time> myListTime = new List<Time>();
                int firstTime = 0, lastTime = 0;
                for (int j = 0; j < stRetTime.nCountOfNormal; j++)
                {
                    // Item j is read at pNormalItems + j * sizeof(stPBTimeItem).
                    CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pNormalItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                    int specialMark = 0;
                    // An end at the day's last second, 86399, is stored as 86400 so the range
                    // reaches the end of the timeline. An end of 3600 stays 3600.
                    if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                        specialMark = 1;
                    myListTime.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                    // firstTime is the first item's start and lastTime the last item's end,
                    // without the 86399 adjustment. A site with no normal items gets Time(0, 0).
                    if (j == 0)
                        firstTime = (int)(timeItem.tStartTime % PB_SLIDER_SECONDS);
                    if (j == stRetTime.nCountOfNormal - 1)
                        lastTime = (int)(timeItem.tEndTime % PB_SLIDER_SECONDS);
                }
                listIntervalTime.Add(new Time(firstTime, lastTime));
                LListPbTime.Add(new ListTime(myListTime));

                List<Time> myListTimeMotion = new List<Time>();
                for (int j = 0; j < stRetTime.nCountOfMotion; j++)
                {
                    CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pMotionItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                    int specialMark = 0;
                    if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                        specialMark = 1;
                    myListTimeMotion.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                }
                LListEventTime_motion.Add(new ListTime(myListTimeMotion));

                List<Time> myListTimeAlarm = new List<Time>();
                for (int j = 0; j < stRetTime.nCountOfAlarm; j++)
                {
                    CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pAlarmItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                    int specialMark = 0;
                    if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                        specialMark = 1;
                    myListTimeAlarm.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                }
                LListEventTime_alarm.Add(new ListTime(myListTimeAlarm));

                List<Time> myListTimeVLoss = new List<Time>();
                for (int j = 0; j < stRetTime.nCountOfVLoss; j++)
                {
                    CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pVLossItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                    int specialMark = 0;
                    if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                        specialMark = 1;
                    myListTimeVLoss.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                }
                LListEventTime_videoLoss.Add(new ListTime(myListTimeVLoss));

                // Moves to the next site record by the marshalled struct size.
                perSiteTime += Marshal.SizeOf(typeof(CMSSDK.stRetSitePBTime));
            }
        }

        /// <summary>
        /// Parses the previous day's reply. Every known site first gets empty lists and -1, so
        /// indexes match listUid even for sites missing from the reply. Uids that are not in
        /// listUid are skipped, but the pointer still advances.
        /// </summary>
        private void OnGetPbDailyInfo_Yesterday(IntPtr allSitePbTime)
        {
            if (allSitePbTime == IntPtr.Zero) return;
            CMSSDK.stALLSitePBTime sitePBTime = (CMSSDK.stALLSitePBTime)Marshal.PtrToStructure(allSitePbTime, typeof(CMSSDK.stALLSitePBTime));

            for (int i = 0; i < listUid.Count; i++)
            {
                List<Time> listTime = new List<Time>();
                List<Time> listTimeMotion = new List<Time>();
                List<Time> listTimeAlarm = new List<Time>();
                List<Time> listTimeVLoss = new List<Time>();
                LListPbTime_Y.Add(new ListTime(listTime));
                LListEventTime_motion_Y.Add(new ListTime(listTimeMotion));
                LListEventTime_alarm_Y.Add(new ListTime(listTimeAlarm));
                LListEventTime_videoLoss_Y.Add(new ListTime(listTimeVLoss));
                list_Interval_Y.Add(-1);
            }

            IntPtr perSiteTime = sitePBTime.pSitePBTime;
            if (perSiteTime == IntPtr.Zero) return;
            for (int i = 0; i < sitePBTime.nCountOfSites; i++)
            {
                CMSSDK.stRetSitePBTime stRetTime = (CMSSDK.stRetSitePBTime)Marshal.PtrToStructure(perSiteTime, typeof(CMSSDK.stRetSitePBTime));
                List<Time> listTime = new List<Time>();
                List<Time> listTimeMotion = new List<Time>();
                List<Time> listTimeAlarm = new List<Time>();
                List<Time> listTimeVLoss = new List<Time>();
                if (listUid.Contains(stRetTime.iUid))
                {
                    int idx = listUid.IndexOf(stRetTime.iUid);
                    int biggestStartTimeItem = -1; 
                    for (int j = 0; j < stRetTime.nCountOfNormal; j++)
                    {
                        if (stRetTime.pNormalItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pNormalItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        int specialMark = 0;
                        if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                            specialMark = 1;
                        listTime.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                        // The first item ending after noon supplies its start, raised to 43200
                        // when it began earlier. For example, with items 10000-20000, 40000-50000
                        // and 60000-70000, the second item gives 43200. An item 50000-60000 would
                        // give 50000.
                        if (biggestStartTimeItem == -1 && timeItem.tEndTime % PB_SLIDER_SECONDS > 43200) // 12:00
                        {
                            biggestStartTimeItem = (int)(timeItem.tStartTime % PB_SLIDER_SECONDS);
                            if (biggestStartTimeItem < 43200)
                                biggestStartTimeItem = 43200; // 12:00
                        }
                    }
                    list_Interval_Y[idx] = biggestStartTimeItem;

                    for (int j = 0; j < stRetTime.nCountOfMotion; j++)
                    {
                        if (stRetTime.pMotionItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pMotionItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        int specialMark = 0;
                        if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                            specialMark = 1;
                        listTimeMotion.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                    }

                    for (int j = 0; j < stRetTime.nCountOfAlarm; j++)
                    {
                        if (stRetTime.pAlarmItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pAlarmItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        int specialMark = 0;
                        if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                            specialMark = 1;
                        listTimeAlarm.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                    }

                    for (int j = 0; j < stRetTime.nCountOfVLoss; j++)
                    {
                        if (stRetTime.pVLossItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pVLossItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        int specialMark = 0;
                        if (timeItem.tEndTime % PB_SLIDER_SECONDS == 86399)
                            specialMark = 1;
                        listTimeVLoss.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS + specialMark)));
                    }

                    LListPbTime_Y[idx] = new ListTime(listTime);
                    LListEventTime_motion_Y[idx] = new ListTime(listTimeMotion);
                    LListEventTime_alarm_Y[idx] = new ListTime(listTimeAlarm);
                    LListEventTime_videoLoss_Y[idx] = new ListTime(listTimeVLoss);
                }
                perSiteTime += Marshal.SizeOf(typeof(CMSSDK.stRetSitePBTime));
            }
        }

        /// <summary>
        /// Parses the next day's reply, kept aligned with listUid in the same way as the previous
        /// day's. Ends of 86399 are stored unchanged here.
        /// </summary>
        private void OnGetPbDailyInfo_Tomorrow(IntPtr allSitePbTime)
        {
            if (allSitePbTime == IntPtr.Zero) return;
            CMSSDK.stALLSitePBTime sitePBTime = (CMSSDK.stALLSitePBTime)Marshal.PtrToStructure(allSitePbTime, typeof(CMSSDK.stALLSitePBTime));


            for (int i = 0; i < listUid.Count; i++)
            {
                List<Time> listTime = new List<Time>();
                List<Time> listTimeMotion = new List<Time>();
                List<Time> listTimeAlarm = new List<Time>();
                List<Time> listTimeVLoss = new List<Time>();
                LListPbTime_T.Add(new ListTime(listTime));
                LListEventTime_motion_T.Add(new ListTime(listTimeMotion));
                LListEventTime_alarm_T.Add(new ListTime(listTimeAlarm));
                LListEventTime_videoLoss_T.Add(new ListTime(listTimeVLoss));
                list_Interval_T.Add(-1);
            }

            IntPtr perSiteTime = sitePBTime.pSitePBTime;
            if (perSiteTime == IntPtr.Zero) return;
            for (int i = 0; i < sitePBTime.nCountOfSites; i++)
            {
                CMSSDK.stRetSitePBTime stRetTime = (CMSSDK.stRetSitePBTime)Marshal.PtrToStructure(perSiteTime, typeof(CMSSDK.stRetSitePBTime));

                List<Time> listTime = new List<Time>();
                List<Time> listTimeMotion = new List<Time>();
                List<Time> listTimeAlarm = new List<Time>();
                List<Time> listTimeVLoss = new List<Time>();
                if (listUid.Contains(stRetTime.iUid))
                {
                    int idx = listUid.IndexOf(stRetTime.iUid);
                    int smallestEndTimeItem  = -1;
                    for (int j = 0; j < stRetTime.nCountOfNormal; j++)
                    {
                        if (stRetTime.pNormalItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pNormalItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        listTime.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS)));
                        // Among items starting before noon, the largest end is kept, capped at
                        // 43200. For example, with items 0-3600, 7200-9000 and 40000-50000, the
                        // value goes 3600, then 9000, then 43200.
                        if (timeItem.tStartTime % PB_SLIDER_SECONDS < 43200 && timeItem.tEndTime % PB_SLIDER_SECONDS > smallestEndTimeItem)
                        {
                            smallestEndTimeItem = (int)(timeItem.tEndTime % PB_SLIDER_SECONDS);
                            if (smallestEndTimeItem > 43200)
                                smallestEndTimeItem = 43200; // 12:00
                        }
                    }
                    list_Interval_T[idx] = smallestEndTimeItem;

                    for (int j = 0; j < stRetTime.nCountOfMotion; j++)
                    {
                        if (stRetTime.pMotionItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pMotionItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        listTimeMotion.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS)));
                    }

                    for (int j = 0; j < stRetTime.nCountOfAlarm; j++)
                    {
                        if (stRetTime.pAlarmItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pAlarmItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        listTimeAlarm.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS)));
                    }

                    for (int j = 0; j < stRetTime.nCountOfVLoss; j++)
                    {
                        if (stRetTime.pVLossItems == IntPtr.Zero) break;
                        CMSSDK.stPBTimeItem timeItem = (CMSSDK.stPBTimeItem)Marshal.PtrToStructure((IntPtr)((Int64)stRetTime.pVLossItems + j * (Int64)Marshal.SizeOf(typeof(CMSSDK.stPBTimeItem))), typeof(CMSSDK.stPBTimeItem));
                        listTimeVLoss.Add(new Time((int)(timeItem.tStartTime % PB_SLIDER_SECONDS), (int)(timeItem.tEndTime % PB_SLIDER_SECONDS)));
                    }

                    LListPbTime_T[idx] = new ListTime(listTime);
                    LListEventTime_motion_T[idx] = new ListTime(listTimeMotion);
                    LListEventTime_alarm_T[idx] = new ListTime(listTimeAlarm);
                    LListEventTime_videoLoss_T[idx] = new ListTime(listTimeVLoss);
                }
                perSiteTime += Marshal.SizeOf(typeof(CMSSDK.stRetSitePBTime));
            }
        }

        /// <summary>
        /// Moving DisplayDate away and back makes the calendar redraw its days with the new
        /// highlights. The first change carries a default AddedDate and the second meets bGetInfo,
        /// so neither sends a month query.
        /// </summary>
        private void RefreshCalendar()
        {
            DateTime currentDate = LocalPbCalendar.DisplayDate;
            LocalPbCalendar.DisplayDate = default(DateTime);
            LocalPbCalendar.DisplayDate = currentDate;
        }

        /// <summary>
        /// Empties all twelve range lists before the daily chain refills them.
        /// </summary>
        private void InitAllListTime()
        {
            LListPbTime.Clear();
            LListEventTime_motion.Clear();
            LListEventTime_alarm.Clear();
            LListEventTime_videoLoss.Clear();

            LListPbTime_Y.Clear();
            LListEventTime_motion_Y.Clear();
            LListEventTime_alarm_Y.Clear();
            LListEventTime_videoLoss_Y.Clear();

            LListPbTime_T.Clear();
            LListEventTime_motion_T.Clear();
            LListEventTime_alarm_T.Clear();
            LListEventTime_videoLoss_T.Clear();
        }

        
        /// <summary>
        /// Returns -1 for a null reply, or when event mode is not active or the tab is not
        /// selected, and 0 otherwise. UI work is posted with BeginInvoke, so the callback returns
        /// without waiting for the UI thread.
        /// </summary>
        public static int GetLocalPbEventCallback(IntPtr eventInfo, bool isInit)
        {
            if (eventInfo == IntPtr.Zero)
                return -1;
            CMSSDK.stLocalEventList eventList = (CMSSDK.stLocalEventList)Marshal.PtrToStructure(eventInfo, typeof(CMSSDK.stLocalEventList));

            LocalPbExpanderContent LocalPb = LocalPbExpanderContent.Instance;

            if (LocalPb.currentType != PbType.Event || !TabItemPlayback.Instance.IsTabSelected())
                return -1;

            long beginTime = 0;
            long endTime = 0;

            List<LocalEventItem> events = new List<LocalEventItem>();
            List<String> listSiteName = new List<String>();

            if (eventList.pEventList != IntPtr.Zero)
            {
                for (int i = 0; i < eventList.count; i++)
                {
                    // Event i is read from a contiguous array at pEventList + i *
                    // sizeof(stLocalEvent). beginTime and endTime follow the earliest start and
                    // the latest end.
                    CMSSDK.stLocalEvent myEvent = (CMSSDK.stLocalEvent)Marshal.PtrToStructure((IntPtr)((Int64)eventList.pEventList + i * (Int64)Marshal.SizeOf(typeof(CMSSDK.stLocalEvent))), typeof(CMSSDK.stLocalEvent));

                    if (myEvent.lEndTime > endTime)
                        endTime = myEvent.lEndTime;

                    if (i == 0)
                        beginTime = endTime;

                    if (myEvent.lStartTime < beginTime)
                        beginTime = myEvent.lStartTime;

                    // Row numbers continue across pages. For example, with page index 2 and 50
                    // events per page, the first row is 101.
                    events.Add(new LocalEventItem(myEvent, i + 1 + TabItemPlayback.Instance.eventPageIndex * TabItemPlayback.Instance.eventNumPerPage));

                    // Site names are collected without duplicates, in first-seen order.
                    if (!listSiteName.Contains(events[i].SiteName))
                        listSiteName.Add(events[i].SiteName);
                }
            }
            else
                LocalPb.totalEventNum = eventList.count;

            // The first reply of a search updates the page display and passes the count to a
            // bookmark replay. Later pages enable the filter panels again and show the rows.
            if (isInit)
            {
                LocalPb.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LocalPb.tabItemPlayback.ShowEventListPageNum(eventList.count);

                    if (LocalPbStackPanel.Instance.IsReplayFromBk)
                        BookmarkWindow.Instance.OnGetEventList_Local(eventList.count);
                }));
            }
            else
            {
                LocalPb.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LocalPb.MainPanel.IsEnabled = true;
                    LocalPb.EventFilterStackPanel.IsEnabled = true;
                    LocalPb.tabItemPlayback.AssignListEventData(events, listSiteName);
                    LocalPb.tabItemPlayback.ShowEventListView_local();
                }));
            }

            // Checked again after posting, so a mode or tab change made in the meantime is
            // reported with -1.
            if (LocalPb.currentType != PbType.Event || !TabItemPlayback.Instance.IsTabSelected())
                return -1;

            return 0;
        }

        public int GetTotalEventNum() { return totalEventNum; }

        /// <summary>
        /// Requires a site index present in LListPbTime with at least one range. Enumerable.First
        /// and Last throw on an empty list.
        /// </summary>
        public int GetStartTimeByIndex(int index)
        {
            List<Time> timeList = LListPbTime.ElementAt(index).GetListTime();
            int firstStartTime = timeList.First().GetStartTime();
            return firstStartTime;
        }
        public int GetEndTimeByIndex(int index)
        {
            List<Time> timeList = LListPbTime.ElementAt(index).GetListTime();
            int lastEndTime = timeList.Last().GetEndTime();
            return lastEndTime;
        }

        /// <summary>
        /// The minimum over the selected sites' first starts. With no selected site it returns
        /// 86400, and each selected site needs at least one normal range.
        /// </summary>
        public int GetPbMinStartTime()
        {
            int min = PB_SLIDER_SECONDS;
            List<int> listPbSiteIdx = tabItemPlayback.GetListLocalPbSiteIndex();
            foreach (int index in listPbSiteIdx)
            {
                List<Time> timeList = LListPbTime.ElementAt(index).GetListTime();
                int firstStartTime = timeList.First().GetStartTime();
                if(firstStartTime < min) 
                    min = firstStartTime;
            }
            return min;
        }
     
        /// <summary>
        /// The maximum over the selected sites' last ends. With no selected site it returns 0.
        /// </summary>
        public int GetPbMaxEndTime()
        {
            int max = 0;
            List<int> listPbSiteIdx = tabItemPlayback.GetListLocalPbSiteIndex();
            foreach (int index in listPbSiteIdx)
            {
                List<Time> timeList = LListPbTime.ElementAt(index).GetListTime();
                int lastEndTime = timeList.Last().GetEndTime();
                if(lastEndTime > max)
                    max = lastEndTime;
            }
            return max;
        }

        /// <summary>
        /// Draws ticks with the tab's current drawing range, alignment and zoom ratio.
        /// </summary>
        private void DrawTickTimeText_local()
        {
            tabItemPlayback.DrawTickTimeText_local(tabItemPlayback.drawingRange, tabItemPlayback.alignmentType_local, tabItemPlayback.zoomRatio);
        }
        
        /// <summary>
        /// Removes the camera titles and the site selection, then clears every slider adorner.
        /// </summary>
        private void ClearCanvas()
        {
            localPbStackPanel.CameraTitlePanel.Children.Clear();
            tabItemPlayback.ClearListSelectedSiteIndex();
            ClearAdorners();
        }

        private void ClearAdorners(bool bClearAll = true)
        {
            tabItemPlayback.ClearAdorners(localPbStackPanel.PbSlider, bClearAll);
        }

        public bool IsShowingLoadAni { get { return bShowingLoadAni; } }

        /// <summary>
        /// Replaces the calendar's adorners with a collapsed LoadingAdorner tagged
        /// "LoadingAnimation". It is made visible only when the expander is open in local mode. The
        /// calendar and main panel stay disabled until StopCanvasLoading.
        /// </summary>
        public void ShowCanvasLoading()
        {
            AdornerLayer aly = AdornerLayer.GetAdornerLayer(LocalPbCalendar);
            if (aly != null)
            {
                tabItemPlayback.ClearAdorners(LocalPbCalendar);

                LoadingAdorner adorner = new LoadingAdorner(LocalPbCalendar);
                adorner.Uid = "LoadingAnimation";
                adorner.Visibility = Visibility.Collapsed;
                aly.Add(adorner);
            }
            LocalPbCalendar.IsEnabled = false;
            MainPanel.IsEnabled = false;
            bShowingLoadAni = true;
            if (tabItemPlayback.LocalPbExpander.IsExpanded && tabItemPlayback.currentPbMode == PbMode.LocalPbMode)
                SetLoadingVisibility(Visibility.Visible);
        }

        /// <summary>
        /// Enables both main panels and the calendar again, and hides the loading adorner without
        /// removing it.
        /// </summary>
        public void StopCanvasLoading()
        {
            LocalPbCalendar.IsEnabled = true;
            MainPanel.IsEnabled = true;
            localPbStackPanel.MainPanel.IsEnabled = true;
            bShowingLoadAni = false;
            SetLoadingVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// Changes only the first adorner whose Uid starts with "LoadingAnimation". GetAdorners
        /// yields null when the calendar has none.
        /// </summary>
        public void SetLoadingVisibility(Visibility vState)
        {
            AdornerLayer aly = AdornerLayer.GetAdornerLayer(LocalPbCalendar);
            if (aly != null && aly.GetAdorners(LocalPbCalendar) != null)
            {
                Adorner[] adorners = aly.GetAdorners(LocalPbCalendar);
                foreach (var adorner in adorners)
                {
                    if (adorner.Uid.StartsWith("LoadingAnimation"))
                    {
                        LoadingAdorner loadingAdorner = (LoadingAdorner)adorner;
                        loadingAdorner.Visibility = vState;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True from ShowCanvasLoading until StopCanvasLoading. The callbacks use it to decide
        /// whether to stop the animation.
        /// </summary>
        private bool bShowingLoadAni = false;

        /// <summary>
        /// Keeps the current time of day and replaces the date. For example, a value at 13:45:10
        /// moves to the picked date at 13:45:10. With no value the time is midnight. Requires a
        /// selected date.
        /// </summary>
        private void ArchiveStartPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double TimeInDay = 0;
            if (PlaybackArchiveStartTime.Value != null)
            {
                var archiveStartTime = (DateTime)PlaybackArchiveStartTime.Value;
                TimeInDay = archiveStartTime.TimeOfDay.TotalSeconds;
            }
            PlaybackArchiveStartTime.Value = ((DateTime)ArchiveStartPicker.SelectedDate).Date.AddSeconds(TimeInDay);
        }

        /// <summary>
        /// Same as the start picker: the picked date with the end value's time of day kept.
        /// </summary>
        private void ArchiveEndPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double TimeInDay = 0;
            if (PlaybackArchiveEndTime.Value != null)
            {
                var archiveEndTime = (DateTime)PlaybackArchiveEndTime.Value;
                TimeInDay = archiveEndTime.TimeOfDay.TotalSeconds;
            }
            PlaybackArchiveEndTime.Value = ((DateTime)ArchiveEndPicker.SelectedDate).Date.AddSeconds(TimeInDay);
        }

        /// <summary>
        /// Same date-only replacement for the event filter start picker.
        /// </summary>
        private void FilterStartPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double TimeInDay = 0;
            if (EventSearchByStartDatePicker.Value != null)
            {
                var filterStartTime = (DateTime)EventSearchByStartDatePicker.Value;
                TimeInDay = filterStartTime.TimeOfDay.TotalSeconds;
            }
            EventSearchByStartDatePicker.Value = ((DateTime)FilterStartPicker.SelectedDate).Date.AddSeconds(TimeInDay);
        }

        /// <summary>
        /// Same date-only replacement for the event filter end picker.
        /// </summary>
        private void FilterEndPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            double TimeInDay = 0;
            if (EventSearchByEndDatePicker.Value != null)
            {
                var filterEndTime = (DateTime)EventSearchByEndDatePicker.Value;
                TimeInDay = filterEndTime.TimeOfDay.TotalSeconds;
            }
            EventSearchByEndDatePicker.Value = ((DateTime)FilterEndPicker.SelectedDate).Date.AddSeconds(TimeInDay);
        }

        /// <summary>
        /// Builds a fresh filter from the checkboxes and starts a new search at page 0. Type and
        /// channel are sent one-based, so the first combo entry becomes 1. Time values are read
        /// from the pickers as Unix timestamps.
        /// </summary>
        private void SearchEventBtn_Click(object sender, RoutedEventArgs e)
        {
            stEventFilter = default(CMSSDK.stEventFilter);

            if (SearchByTimeCheckBox.IsChecked == true)
            {
                stEventFilter.bTimeFilterEnable = true;
                stEventFilter.lStartTime = tabItemPlayback.ConvertToUnixTimestamp((DateTime)EventSearchByStartDatePicker.Value);
                stEventFilter.lEndTime = tabItemPlayback.ConvertToUnixTimestamp((DateTime)EventSearchByEndDatePicker.Value);
            }
            else
                stEventFilter.bTimeFilterEnable = false;

            if (SearchByTypeCheckBox.IsChecked == true)
            {
                stEventFilter.bTypeFilterEnable = true;
                stEventFilter.iType = EventSearchByTypeCombo.SelectedIndex + 1;
            }
            else
                stEventFilter.bTypeFilterEnable = false;

            if (SearchByChannelCheckBox.IsChecked == true)
            {
                stEventFilter.bChannelFilterEnable = true;
                stEventFilter.iCh = EventSearchByChannelCombo.SelectedIndex + 1;
            }
            else
                stEventFilter.bChannelFilterEnable = false;

            GetLocalEventList(true);
        }
    }
}
