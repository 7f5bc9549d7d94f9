/*
 * Runs a WPF log viewer with four grids (operator, event, alert and NVR event) that are paged by
 * day through LogPageCombo. New entries come in through the Add*LogItem methods. Each one first
 * opens a new day page if the clock has passed latestDate and fixes the session's cut index on the
 * first entry. Then, on the UI thread, it takes the next running index and adds the item both to a
 * live collection and to the shared VMSLogConfig singleton, which an hourly timer saves. Choosing
 * an older day reloads that day's file into a separate VMSLogConfig, and on the oldest page
 * entries below the cut index are hidden. Backup writes the current tab's older pages and then the
 * live items to a chosen file on a worker thread, while DoLogExpired deletes log files older than
 * the configured expiry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using VMS.CustomizeUtility;
using VMS.TabItems.VMSConfig;
using VMS.ChromeTab;
using CMSSDK;

namespace VMS
{
    /// <summary>
    /// VMSLog.xaml 的互動邏輯
    /// </summary>
    public partial class VMSLog : UserControl
    {
        /// <summary>
        /// Pattern for each item's PC timestamp; ConvertStringToDate parses with this same pattern
        /// when the date-only flag is off, so the two stay in step.
        /// </summary>
        private static readonly string timeStringFormat = "yyyy/MM/dd   HH:mm:ss";
        /// <summary>
        /// Text shown for each day page in LogPageCombo; that text is parsed back into a date with
        /// this same pattern when a page is chosen, when backing up and when pages expire.
        /// </summary>
        private static readonly string comboStringFormat = "yyyy/MM/dd";
        /// <summary>
        /// Day key passed to ReloadDateOfPath to pick a day's log file, and the pattern
        /// DoLogExpired parses from matching file names: eight digits, year first.
        /// </summary>
        internal static readonly string pathStringFormat = "yyyyMMdd";

        /// <summary>
        /// Set by the constructor to the most recently created control, giving other code a static
        /// handle to it.
        /// </summary>
        public static VMSLog Instance = null;

        /// <summary>
        /// Day of the page currently shown; while null, UpdateLogPage does nothing.
        /// </summary>
        DateTime? pageIndexDate = null;

        /// <summary>
        /// Day of the oldest page still in the combo; only that page's entries are filtered by
        /// cutIndex.
        /// </summary>
        DateTime firstDate = DateTime.Today;
        /// <summary>
        /// Day (at midnight) of the newest page, whose entries live in the in-memory collections
        /// and the shared config.
        /// </summary>
        DateTime latestDate = DateTime.Today;
        /// <summary>
        /// Running index of the first entry written in this session; entries on the firstDate page
        /// with a lower index were already in the file when the session began. It is set to 1 when
        /// old pages expire, which lets every entry pass.
        /// </summary>
        int cutIndex;
        /// <summary>
        /// Index for the next item. All four log kinds share it, so indexes are unique across them
        /// within a day page, and it restarts at 1 when a new day page begins.
        /// </summary>
        int currentIndex;

        /// <summary>
        /// One hour expressed in seconds (3600), used as the save timer period.
        /// </summary>
        int SaveLogIntervalTime = (int)TimeSpan.FromHours(1).TotalSeconds; //secs

        System.Windows.Threading.DispatcherTimer saveTimer;
        /// <summary>
        /// Toggled by the auto-scroll button; while true, each new entry switches to the newest
        /// page and scrolls its grid to that entry.
        /// </summary>
        bool bAutoScroll = true;
        /// <summary>
        /// Stays false until the first entry after start or after a clear; page selection changes
        /// are ignored while it is false.
        /// </summary>
        bool bGetFirstLog = false;

        /// <summary>
        /// Set from the tab control's index; it picks which list the backup writes and names the
        /// default backup file.
        /// </summary>
        LogTab currentLogTab;

        /// <summary>
        /// Live collections for the latest day, bound to the grids while that day is shown.
        /// ClearLogItems replaces these instances instead of clearing them, so the grids must be
        /// rebound afterwards.
        /// </summary>
        ObservableCollection<VMSLogConfig.OperatorLogItem> OperatorItems = new ObservableCollection<VMSLogConfig.OperatorLogItem>();
        ObservableCollection<VMSLogConfig.EventLogItem> EventItems = new ObservableCollection<VMSLogConfig.EventLogItem>();
        ObservableCollection<VMSLogConfig.AlertLogItem> AlertItems = new ObservableCollection<VMSLogConfig.AlertLogItem>();
        ObservableCollection<VMSLogConfig.EventLogItem> NvrEventItems = new ObservableCollection<VMSLogConfig.EventLogItem>();
        /// <summary>
        /// Filtered default views, assigned only when the firstDate page is shown from a reloaded
        /// file.
        /// </summary>
        ICollectionView cvOperatorItems;
        ICollectionView cvEventItems;
        ICollectionView cvAlertItems;
        ICollectionView cvNvrEventItems;

        public VMSLog()
        {
            InitializeComponent();
            VMSLog.Instance = this;
            // Runs before the grids are bound and creates the first day page, which also loads the
            // latest day's file into the shared config. Selecting that page here does not redraw,
            // because bGetFirstLog is still false.
            this.ResetLogPageCombo();
            this.OperatorLogGrid.ItemsSource = this.OperatorItems;
            this.EventLogGrid.ItemsSource = this.EventItems;
            this.AlertLogGrid.ItemsSource = this.AlertItems;
            this.NvrEventLogGrid.ItemsSource = this.NvrEventItems;

            // The timer saves the latest day every hour, and a save also runs once at
            // construction.
            this.saveTimer = new System.Windows.Threading.DispatcherTimer();
            this.saveTimer.Tick += SaveTimer_Tick;
            this.saveTimer.Interval = TimeSpan.FromSeconds(this.SaveLogIntervalTime);
            this.saveTimer.Start();
            this.SaveLatestDateLog();
        }

        /// <summary>
        /// Ignored when nothing is selected or before the first entry of the session; otherwise the
        /// chosen entry's text is parsed back into a day and the grids are redrawn for it.
        /// </summary>
        private void LogPageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.LogPageCombo.SelectedIndex == -1 || !this.bGetFirstLog)
                return;
            this.pageIndexDate = ConvertStringToDate((this.LogPageCombo.SelectedItem as ComboBoxItem).Content.ToString(), true);
            this.UpdateLogPage();
        }

        private void ResetLogPageCombo()
        {
            // Saving first means the reload inside AddLatestDateLogPage reads a file that already
            // holds every entry logged so far.
            this.SaveLatestDateLog();
            this.LogPageCombo.Items.Clear();
            // With the combo emptied, AddLatestDateLogPage accepts the same date again, because
            // its early return needs a non-empty combo. It swaps in empty live collections and
            // reloads the day's file, so clearing empties the grids but not the file.
            this.firstDate = this.latestDate;
            //Add latest log page
            this.AddLatestDateLogPage(this.latestDate);
            this.LogPageCombo.SelectedIndex = 0;
            this.pageIndexDate = this.latestDate;
            // Reset last, so the next entry recomputes cutIndex and currentIndex from the file
            // that was just reloaded.
            this.bGetFirstLog = false;
        }
        /// <summary>
        /// Moves one page toward older days, and the SelectionChanged handler does the redraw; it
        /// does nothing on the first page or when no page is selected.
        /// </summary>
        private void LogPreviousPagetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.LogPageCombo.SelectedIndex == 0 || this.LogPageCombo.SelectedItem == null)
                return;
            this.LogPageCombo.SelectedIndex--;
        }

        /// <summary>
        /// Moves one page toward newer days; it does nothing on the last page or when no page is
        /// selected.
        /// </summary>
        private void LogNextPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.LogPageCombo.SelectedIndex == this.LogPageCombo.Items.Count - 1 || this.LogPageCombo.SelectedItem == null)
                return;
            this.LogPageCombo.SelectedIndex++;
        }

        private void AutoScrollBtn_Click(object sender, RoutedEventArgs e)
        {
            this.bAutoScroll = !this.bAutoScroll;
        }


        /// <summary>
        /// Redraws the grids for pageIndexDate when it is set.
        /// </summary>
        private void UpdateLogPage()
        {
            if (this.pageIndexDate == null)
                return;

            this.ShowItems();
        }

        /// <summary>
        /// Decides between the live data and a file snapshot for the chosen day.
        /// </summary>
        private void ShowItems()
        {
            //current log
            if (this.latestDate.CompareTo(this.pageIndexDate.Value.Date) == 0)
            {
                // For the latest day the live collections are rebound, so new entries keep
                // appearing in the grids.
                this.OperatorLogGrid.ItemsSource = this.OperatorItems;
                this.EventLogGrid.ItemsSource = this.EventItems;
                this.AlertLogGrid.ItemsSource = this.AlertItems;
                this.NvrEventLogGrid.ItemsSource = this.NvrEventItems;
                return;
            }
            else
            {
                // Any older day is read into a fresh VMSLogConfig and bound as list copies. The
                // view is a snapshot that later entries do not change, and only the firstDate page
                // is then filtered.
                VMSLogConfig tempConfig = new VMSLogConfig();
                tempConfig.ReloadDateOfPath(this.pageIndexDate.Value.ToString(pathStringFormat));
                this.OperatorLogGrid.ItemsSource = tempConfig.OperatorLogList.ToList();
                this.EventLogGrid.ItemsSource = tempConfig.EventLogList.ToList();
                this.AlertLogGrid.ItemsSource = tempConfig.AlertLogList.ToList();
                this.NvrEventLogGrid.ItemsSource = tempConfig.NvrEventLogList.ToList();
                this.LogPageFilter();
            }
        }

        /// <summary>
        /// Called by every adder before the item is built. When the clock's date is later than
        /// latestDate, a new day page is opened on the UI thread; Invoke blocks until that is done,
        /// so the following item lands in the new day.
        /// </summary>
        private void ValidateLogPage(DateTime currentPcTime)
        {
            if (this.latestDate.CompareTo(currentPcTime.Date) < 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.AddLatestDateLogPage(currentPcTime.Date);
                });
            }
        }

        private void AddLatestDateLogPage(DateTime? date)
        {
            // Returns on null, and on any date not later than latestDate unless the combo is
            // empty, which is the start and clear case.
            if (date == null || (this.latestDate.CompareTo(date.Value) >= 0 && this.LogPageCombo.Items.Count != 0))
                return;
            // The finished day is saved before the live collections are replaced and the shared
            // config is pointed at the new day's file.
            this.SaveLatestDateLog();
            this.ClearLogItems();

            this.latestDate = ((DateTime)date).Date;
            ComboBoxItem item = new ComboBoxItem();
            item.Content = this.latestDate.ToString(comboStringFormat);
            this.LogPageCombo.Items.Add(item);

            // From here on, saves and new entries go to the new day's file.
            BaseConfig<VMSLogConfig>.Instance.ReloadDateOfPath(latestDate.ToString(VMSLog.pathStringFormat));
            // Numbering restarts at 1 for the new day page.
            currentIndex = 1;
            // Drops pages that are now seven or more days older than the new latestDate.
            CheckLogExpired();
        }

        private void LogPageFilter()
        {
            // Only the firstDate page can hold entries from before the session's cut, so the other
            // older pages show every entry. NVR events reuse EventPageFilter because they are the
            // same item type.
            if (this.firstDate.CompareTo(this.pageIndexDate.Value.Date) == 0)
            {
                cvOperatorItems = CollectionViewSource.GetDefaultView(OperatorLogGrid.ItemsSource);
                cvOperatorItems.Filter = new Predicate<object>(OperatorPageFilter);
                cvEventItems = CollectionViewSource.GetDefaultView(EventLogGrid.ItemsSource);
                cvEventItems.Filter = new Predicate<object>(EventPageFilter);
                cvAlertItems = CollectionViewSource.GetDefaultView(AlertLogGrid.ItemsSource);
                cvAlertItems.Filter = new Predicate<object>(AlertPageFilter);
                cvNvrEventItems = CollectionViewSource.GetDefaultView(NvrEventLogGrid.ItemsSource);
                cvNvrEventItems.Filter = new Predicate<object>(EventPageFilter);
            }
        }

        /// <summary>
        /// Keeps an item when its Index is at least cutIndex; with cutIndex 7, index 6 is hidden
        /// and index 7 is shown, and with cutIndex 1 everything passes.
        /// </summary>
        private bool OperatorPageFilter(object obj)
        {
            VMSLogConfig.OperatorLogItem item = obj as VMSLogConfig.OperatorLogItem;
            // Items below the cut are the ones loaded before this session's first log.
            if (item.Index < this.cutIndex)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Same cutIndex test for event and NVR event items.
        /// </summary>
        private bool EventPageFilter(object obj)
        {
            VMSLogConfig.EventLogItem item = obj as VMSLogConfig.EventLogItem;
            if (item.Index < this.cutIndex)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Same cutIndex test for alert items.
        /// </summary>
        private bool AlertPageFilter(object obj)
        {
            VMSLogConfig.AlertLogItem item = obj as VMSLogConfig.AlertLogItem;
            if (item.Index < this.cutIndex)
                return false;
            else
                return true;
        }

        private void SaveTimer_Tick(object sender, EventArgs e)
        {
            this.SaveLatestDateLog();
            // Once the main window has flagged that it is closing, this save is the last one: the
            // timer stops and unhooks its own handler.
            if (MainWindow.bIsVMSClosing)
            {
                System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
                timer.Stop();
                timer.IsEnabled = false;
                timer.Tick -= SaveTimer_Tick;
            }
        }

        public void SaveLatestDateLog()
        {
            // Does nothing while the combo has no page, as happens during construction and right
            // after a clear, before the shared config has been reloaded for a day.
            if (this.LogPageCombo.Items.Count == 0)
                return;
            BaseConfig<VMSLogConfig>.Instance.SaveConfig();
        }

        private void OnFirstLogCome()
        {
            if (!this.bGetFirstLog)
            {
                // The cut is 1 plus the total number of entries already in the shared config. For
                // example, 3 operator, 2 event, 0 alert and 1 NVR entries give a cutIndex of 7,
                // and the first new entry gets index 7, so older entries fall below the cut.
                this.cutIndex = 1 + BaseConfig<VMSLogConfig>.Instance.OperatorLogList.Count + BaseConfig<VMSLogConfig>.Instance.EventLogList.Count + BaseConfig<VMSLogConfig>.Instance.AlertLogList.Count + BaseConfig<VMSLogConfig>.Instance.NvrEventLogList.Count;
                this.currentIndex = this.cutIndex;
                // Points the page at the oldest day, which is the page the cut applies to.
                this.pageIndexDate = this.firstDate;
                this.bGetFirstLog = true;
            }
        }

        //24 Operator Log
        public void AddOperatorLogItem(ChromeTab.eTabName logType, string name, string type,
            string description, bool bRemote, string ip = "--", bool iswarning = false)
        {
            // The time is read once, so the day check and the item's timestamp use the same
            // instant.
            DateTime currentPcTime = DigitalClock.Instance.CurTime;
            this.ValidateLogPage(currentPcTime);
            this.OnFirstLogCome();
            // Without a running Application the entry is dropped and nothing is stored.
            if (Application.Current != null)
            {
                // Operator entries are queued with BeginInvoke at Send priority and do not wait,
                // unlike the other kinds, which block with Invoke. The index is still taken and
                // incremented inside the UI-thread callback.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    VMSLogConfig.OperatorLogItem item = new VMSLogConfig.OperatorLogItem(this.currentIndex, currentPcTime.ToString(timeStringFormat),
                        logType.ToString(), name, ip, type, description, iswarning, bRemote);
                    this.currentIndex++;
                    this.OperatorItems.Add(item);
                    BaseConfig<VMSLogConfig>.Instance.OperatorLogList.Add(item);
                    // Jumping to the last page rebinds the live collections through
                    // SelectionChanged before the item is scrolled into view.
                    if (this.bAutoScroll)
                    {
                        this.LogPageCombo.SelectedIndex = this.LogPageCombo.Items.Count - 1;
                        this.OperatorLogGrid.ScrollIntoView(item);
                    }
                }, DispatcherPriority.Send);
            }
        }

        public void AddEventLogItem(string time, string name, string channel, string ip, CMSSDK.DeviceType type, string description)
        {
            // Same steps as operator entries, but the UI work blocks the caller until the item is
            // stored.
            DateTime currentPcTime = DigitalClock.Instance.CurTime;
            this.ValidateLogPage(currentPcTime);
            this.OnFirstLogCome();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    VMSLogConfig.EventLogItem item = new VMSLogConfig.EventLogItem(this.currentIndex, currentPcTime.ToString(timeStringFormat), time,
                        name, channel, ip, type.ToString(), description);
                    this.currentIndex++;
                    // Camera types (IPcam and ONVIF) go to the event list and grid; every other
                    // device type goes to the NVR event list and grid. The index is consumed
                    // either way.
                    if (CMSSDK.DeviceType.IPcam == type || CMSSDK.DeviceType.ONVIF == type)
                    {
                        this.EventItems.Add(item);
                        BaseConfig<VMSLogConfig>.Instance.EventLogList.Add(item);
                        if (this.bAutoScroll)
                        {
                            this.LogPageCombo.SelectedIndex = this.LogPageCombo.Items.Count - 1;
                            this.EventLogGrid.ScrollIntoView(item);
                        }
                    }
                    else
                    {
                        this.NvrEventItems.Add(item);
                        BaseConfig<VMSLogConfig>.Instance.NvrEventLogList.Add(item);
                        if (this.bAutoScroll)
                        {
                            this.LogPageCombo.SelectedIndex = this.LogPageCombo.Items.Count - 1;
                            this.NvrEventLogGrid.ScrollIntoView(item);
                        }
                    }
                });
            }
        }
        public void AddAlertLogItem(string index, string dateTimePC, string time, string siteName,
            string unitName, string ch, string state, string ip)
        {
            // Same steps as event entries; alerts are stored in the alert list and shown in the
            // alert grid.
            DateTime currentPcTime = DigitalClock.Instance.CurTime;
            this.ValidateLogPage(currentPcTime);
            this.OnFirstLogCome();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    VMSLogConfig.AlertLogItem item = new VMSLogConfig.AlertLogItem(this.currentIndex, currentPcTime.ToString(timeStringFormat), time,
                            siteName, unitName, ch, state, ip);
                    this.currentIndex++;
                    this.AlertItems.Add(item);
                    BaseConfig<VMSLogConfig>.Instance.AlertLogList.Add(item);
                    if (this.bAutoScroll)
                    {
                        this.LogPageCombo.SelectedIndex = this.LogPageCombo.Items.Count - 1;
                        this.AlertLogGrid.ScrollIntoView(item);
                    }
                });
            }

        }

        public void AddDisconnectLogItem(string time, string name, string channel, string ip, CMSSDK.DeviceType type, string description)
        {
            // Builds the same item type as AddEventLogItem and routes it by device type in the
            // same way, so disconnects appear among the events or the NVR events.
            DateTime currentPcTime = DigitalClock.Instance.CurTime;
            this.ValidateLogPage(currentPcTime);
            this.OnFirstLogCome();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    VMSLogConfig.EventLogItem item = new VMSLogConfig.EventLogItem(this.currentIndex, currentPcTime.ToString(timeStringFormat), time,
                        name, channel, ip, type.ToString(), description);
                    this.currentIndex++;
                    if (CMSSDK.DeviceType.IPcam == type || CMSSDK.DeviceType.ONVIF == type)
                    {
                        this.EventItems.Add(item);
                        BaseConfig<VMSLogConfig>.Instance.EventLogList.Add(item);
                        if (this.bAutoScroll)
                        {
                            this.LogPageCombo.SelectedIndex = this.LogPageCombo.Items.Count - 1;
                            this.EventLogGrid.ScrollIntoView(item);
                        }
                    }
                    else
                    {
                        this.NvrEventItems.Add(item);
                        BaseConfig<VMSLogConfig>.Instance.NvrEventLogList.Add(item);
                        if (this.bAutoScroll)
                        {
                            this.LogPageCombo.SelectedIndex = this.LogPageCombo.Items.Count - 1;
                            this.NvrEventLogGrid.ScrollIntoView(item);
                        }
                    }
                });
            }
        }

        private void ClearLogBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clearing rebuilds the combo from the latest day only, which removes older pages from
            // both the viewer and the backup.
            this.ResetLogPageCombo();
        }

        private void BackupLogBtn_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            // The default file name is the current tab's LogTab name.
            saveFileDialog.FileName = this.currentLogTab.ToString();
            saveFileDialog.Filter = "csv file (*.csv)|*.csv|txt file (*.txt)|*.txt";
            saveFileDialog.Title = this.FindResource("SaveAsStr") as string;
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = BaseConfig<VMSConfig>.Instance.DefaultLogPath;

            if (saveFileDialog.ShowDialog() == true)
            {
                // The chosen path is written on a new thread, so the UI is not blocked while the
                // file is opened.
                System.Threading.Thread thread = new System.Threading.Thread(new ParameterizedThreadStart(this.BackupLog));
                thread.Start(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// The file is opened on the worker thread, but all the writing runs inside
        /// Dispatcher.Invoke because it reads the grid columns, the combo and the live collections,
        /// which belong to the UI thread. An exception raised there or while opening the file
        /// reaches the catch and is shown in a warning window.
        /// </summary>
        private void BackupLog(object fileName)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter((string)fileName))
                {
                    this.Dispatcher.Invoke(() =>
                   {
                       switch (this.currentLogTab)
                       {
                           case LogTab.OperatorLog:
                               this.BackupOperatorLog(writer);
                               break;
                           case LogTab.EventLog:
                               this.BackupEventLog(writer);
                               break;
                           case LogTab.AlertLog:
                               this.BackupAlertLog(writer);
                               break;
                           case LogTab.NvrEventLog:
                               this.BackupNvrEventLog(writer);
                               break;
                       }
                       writer.Flush();
                       writer.Close();
                   });
                }
            }
            catch (Exception exp)
            {
                // The file could not be opened or written, so no backup was made.
                this.Dispatcher.Invoke(() => UIFunctions.WarningWindow(exp.Message));
            }
        }

        private void BackupOperatorLog(StreamWriter writer)
        {
            var columns = this.OperatorLogGrid.Columns.ToArray();
            // The header row puts the first seven column headers in brackets, using the item's
            // SavingFormat, so the grid needs at least seven columns.
            string colString = string.Format(VMSLogConfig.OperatorLogItem.SavingFormat,
                "[" + columns[0].Header.ToString() + "]", "[" + columns[1].Header.ToString() + "]", "[" + columns[2].Header.ToString() + "]", "[" + columns[3].Header.ToString() + "]",
                "[" + columns[4].Header.ToString() + "]", "[" + columns[5].Header.ToString() + "]", "[" + columns[6].Header.ToString() + "]");
            try
            {
                writer.WriteLine(colString);
            }
            catch (Exception exp)
            {
            }

            VMSLogConfig searchConfig = new VMSLogConfig();
            // Stops before the last page, which is the latest day; that day is written below from
            // the live collection instead of from its file.
            for (int i = 0; i < this.LogPageCombo.Items.Count - 1; i++)
            {
                DateTime pageDate = DateTime.ParseExact((this.LogPageCombo.Items[i] as ComboBoxItem).Content.ToString(), comboStringFormat, null);
                searchConfig.ReloadDateOfPath(pageDate.ToString(pathStringFormat));
                // Older pages keep every entry with an index of 1 or more, while the firstDate
                // page drops entries below cutIndex, matching what the grid filter hides.
                int cut = 1;
                if (pageDate.Date.CompareTo(this.firstDate) == 0)
                    cut = this.cutIndex;
                foreach (VMSLogConfig.OperatorLogItem item in searchConfig.OperatorLogList)
                {
                    if (item.Index >= cut)
                    {
                        string logString = string.Format(VMSLogConfig.OperatorLogItem.SavingFormat,
                            item.Index, item.PcTime, item.LogType, item.Name, item.Ip, item.DeviceType, item.Description);
                        try
                        {
                            writer.WriteLine(logString);
                        }
                        catch (Exception exp)
                        {
                        }
                    }
                }
            }
            // For the latest day, only entries held in the live collection are written, meaning
            // those added since the collection was last replaced.
            foreach (VMSLogConfig.OperatorLogItem item in this.OperatorItems)
            {
                string lastLogString = string.Format(VMSLogConfig.OperatorLogItem.SavingFormat,
                            item.Index, item.PcTime, item.LogType, item.Name, item.Ip, item.DeviceType, item.Description);
                try
                {
                    writer.WriteLine(lastLogString);
                }
                catch (Exception exp)
                {
                }
            }
        }
        private void BackupEventLog(StreamWriter writer)
        {
            var columns = this.EventLogGrid.Columns.ToArray();
            // Same layout as the operator backup but with eight columns, drawing the older pages
            // from EventLogList.
            string colString = string.Format(VMSLogConfig.EventLogItem.SavingFormat,
                "[" + columns[0].Header.ToString() + "]", "[" + columns[1].Header.ToString() + "]", "[" + columns[2].Header.ToString() + "]", "[" + columns[3].Header.ToString() + "]",
                "[" + columns[4].Header.ToString() + "]", "[" + columns[5].Header.ToString() + "]", "[" + columns[6].Header.ToString() + "]", "[" + columns[7].Header.ToString() + "]");
            try
            {
                writer.WriteLine(colString);
            }
            catch (Exception exp)
            {
            }

            VMSLogConfig searchConfig = new VMSLogConfig();
            for (int i = 0; i < this.LogPageCombo.Items.Count - 1; i++)
            {
                DateTime pageDate = DateTime.ParseExact((this.LogPageCombo.Items[i] as ComboBoxItem).Content.ToString(), comboStringFormat, null);
                searchConfig.ReloadDateOfPath(pageDate.ToString(pathStringFormat));
                int cut = 1;
                if (pageDate.Date.CompareTo(this.firstDate) == 0)
                    cut = this.cutIndex;
                foreach (VMSLogConfig.EventLogItem item in searchConfig.EventLogList)
                {
                    if (item.Index >= cut)
                    {
                        string logString = string.Format(VMSLogConfig.EventLogItem.SavingFormat,
                            item.Index, item.PcTime, item.DeviceTime, item.SiteName, item.ChannelName, item.Ip, item.DeviceType, item.Description);
                        try
                        {
                            writer.WriteLine(logString);
                        }
                        catch (Exception exp)
                        {
                        }
                    }
                }
            }
            foreach (VMSLogConfig.EventLogItem item in this.EventItems)
            {
                string lastLogString = string.Format(VMSLogConfig.EventLogItem.SavingFormat,
                            item.Index, item.PcTime, item.DeviceTime, item.SiteName, item.ChannelName, item.Ip, item.DeviceType, item.Description);
                try
                {
                    writer.WriteLine(lastLogString);
                }
                catch (Exception exp)
                {
                }
            }
        }
        private void BackupAlertLog(StreamWriter writer)
        {
            var columns = this.AlertLogGrid.Columns.ToArray();
            // Eight bracketed headers, then AlertLogList from older pages, then the live alert
            // items.
            string colString = string.Format(VMSLogConfig.AlertLogItem.SavingFormat,
                "[" + columns[0].Header.ToString() + "]", "[" + columns[1].Header.ToString() + "]", "[" + columns[2].Header.ToString() + "]", "[" + columns[3].Header.ToString() + "]",
                "[" + columns[4].Header.ToString() + "]", "[" + columns[5].Header.ToString() + "]", "[" + columns[6].Header.ToString() + "]", "[" + columns[7].Header.ToString() + "]");
            try
            {
                writer.WriteLine(colString);
            }
            catch (Exception exp)
            {

            }

            VMSLogConfig searchConfig = new VMSLogConfig();
            for (int i = 0; i < this.LogPageCombo.Items.Count - 1; i++)
            {
                DateTime pageDate = DateTime.ParseExact((this.LogPageCombo.Items[i] as ComboBoxItem).Content.ToString(), comboStringFormat, null);
                searchConfig.ReloadDateOfPath(pageDate.ToString(pathStringFormat));
                int cut = 1;
                if (pageDate.Date.CompareTo(this.firstDate) == 0)
                    cut = this.cutIndex;
                foreach (VMSLogConfig.AlertLogItem item in searchConfig.AlertLogList)
                {
                    if (item.Index >= cut)
                    {
                        string logString = string.Format(VMSLogConfig.AlertLogItem.SavingFormat,
                            item.Index, item.PcTime, item.DeviceTime, item.SiteName, item.UnitName, item.Channel, item.State, item.Ip);
                        try
                        {
                            writer.WriteLine(logString);
                        }
                        catch (Exception exp)
                        {
                        }

                    }
                }
            }
            foreach (VMSLogConfig.AlertLogItem item in this.AlertItems)
            {
                string lastLogString = string.Format(VMSLogConfig.AlertLogItem.SavingFormat,
                            item.Index, item.PcTime, item.DeviceTime, item.SiteName, item.UnitName, item.Channel, item.State, item.Ip);
                try
                {
                    writer.WriteLine(lastLogString);
                }
                catch (Exception exp)
                {
                }
            }
        }
        private void BackupNvrEventLog(StreamWriter writer)
        {
            var columns = this.NvrEventLogGrid.Columns.ToArray();
            // NVR events share EventLogItem's SavingFormat, with older pages drawn from
            // NvrEventLogList.
            string colString = string.Format(VMSLogConfig.EventLogItem.SavingFormat,
                "[" + columns[0].Header.ToString() + "]", "[" + columns[1].Header.ToString() + "]", "[" + columns[2].Header.ToString() + "]", "[" + columns[3].Header.ToString() + "]",
                "[" + columns[4].Header.ToString() + "]", "[" + columns[5].Header.ToString() + "]", "[" + columns[6].Header.ToString() + "]", "[" + columns[7].Header.ToString() + "]");
            try
            {
                writer.WriteLine(colString);
            }
            catch (Exception exp)
            {
            }

            VMSLogConfig searchConfig = new VMSLogConfig();
            for (int i = 0; i < this.LogPageCombo.Items.Count - 1; i++)
            {
                DateTime pageDate = DateTime.ParseExact((this.LogPageCombo.Items[i] as ComboBoxItem).Content.ToString(), comboStringFormat, null);
                searchConfig.ReloadDateOfPath(pageDate.ToString(pathStringFormat));
                int cut = 1;
                if (pageDate.Date.CompareTo(this.firstDate) == 0)
                    cut = this.cutIndex;
                foreach (VMSLogConfig.EventLogItem item in searchConfig.NvrEventLogList)
                {
                    if (item.Index >= cut)
                    {
                        string logString = string.Format(VMSLogConfig.EventLogItem.SavingFormat,
                            item.Index, item.PcTime, item.DeviceTime, item.SiteName, item.ChannelName, item.Ip, item.DeviceType, item.Description);
                        try
                        {
                            writer.WriteLine(logString);
                        }
                        catch (Exception exp)
                        {
                        }
                    }
                }
            }
            foreach (VMSLogConfig.EventLogItem item in this.NvrEventItems)
            {
                string lastLogString = string.Format(VMSLogConfig.EventLogItem.SavingFormat,
                            item.Index, item.PcTime, item.DeviceTime, item.SiteName, item.ChannelName, item.Ip, item.DeviceType, item.Description);
                try
                {
                    writer.WriteLine(lastLogString);
                }
                catch (Exception exp)
                {
                }
            }
        }

        /// <summary>
        /// New instances are created instead of clearing the old ones, and the grids are rebound to
        /// them. Views that were filtered over older snapshot lists are left untouched.
        /// </summary>
        private void ClearLogItems()
        {
            this.OperatorItems = new ObservableCollection<VMSLogConfig.OperatorLogItem>();
            this.EventItems = new ObservableCollection<VMSLogConfig.EventLogItem>();
            this.AlertItems = new ObservableCollection<VMSLogConfig.AlertLogItem>();
            this.NvrEventItems = new ObservableCollection<VMSLogConfig.EventLogItem>();
            this.OperatorLogGrid.ItemsSource = this.OperatorItems;
            this.EventLogGrid.ItemsSource = this.EventItems;
            this.AlertLogGrid.ItemsSource = this.AlertItems;
            this.NvrEventLogGrid.ItemsSource = this.NvrEventItems;
            GC.Collect();
        }

        /// <summary>
        /// Parses exactly, with the day-only or the full timestamp pattern; text in any other shape
        /// throws a FormatException.
        /// </summary>
        private DateTime? ConvertStringToDate(string s, bool bOnlyDate = false)
        {
            if (bOnlyDate)
                return DateTime.ParseExact(s, VMSLog.comboStringFormat, null);
            else
                return DateTime.ParseExact(s, VMSLog.timeStringFormat, null);
        }

        /// <summary>
        /// Removes pages from the front while the oldest one is seven or more days before
        /// latestDate. If latestDate is day 10, expireDate is day 3, so a day-3 page is removed and
        /// a day-4 page ends the loop.
        /// </summary>
        private void CheckLogExpired()
        {
            DateTime expireDate = latestDate.Subtract(TimeSpan.FromDays(7));
            while (0 < this.LogPageCombo.Items.Count)
            {
                if (0 < firstDate.CompareTo(expireDate))
                    return;
                this.LogPageCombo.Items.RemoveAt(0);
                // After each removal firstDate moves to the new front page, and cutIndex becomes 1
                // because that day's file was never cut.
                firstDate = ConvertStringToDate((this.LogPageCombo.Items[0] as ComboBoxItem).Content.ToString(), true).Value;
                cutIndex = 1;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves the latest day whenever the control is unloaded.
            BaseConfig<VMSLogConfig>.Instance.SaveConfig();
        }

        private void LogTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast requires the tab order in LogTabControl to match the order of the LogTab
            // values.
            this.currentLogTab = (LogTab)this.LogTabControl.SelectedIndex;
        }

        /// <summary>
        /// Returns the day of the newest page.
        /// </summary>
        internal DateTime GetLastestDate()
        {
            return this.latestDate;
        }

        /// <summary>
        /// Deletes each file in the configured log folder whose name matches the JSON log pattern
        /// and whose first captured date is on or before latestDate minus LogExpiredTime days. With
        /// a 30-day setting and latestDate on day 31, a day-1 file is deleted and a day-2 file is
        /// kept. A file whose date does not parse or that cannot be deleted is skipped. This works
        /// on files, while CheckLogExpired only trims combo pages.
        /// </summary>
        internal void DoLogExpired()
        {
            DateTime expireDate = latestDate.Subtract(TimeSpan.FromDays((int)BaseConfig<VMSConfig>.Instance.LogExpiredTime));
            var files = Directory.GetFiles(BaseConfig<VMSConfig>.Instance.DefaultLogPath);
            foreach(string file in files)
            {
                var match = System.Text.RegularExpressions.Regex.Match(Path.GetFileName(file), VMSLogConfig.jsonFileNameRegex);
                if (match.Success)
                {
                    try
                    {
                        DateTime logDate = DateTime.ParseExact(match.Groups[1].Value, pathStringFormat, null);
                        if (0 < logDate.CompareTo(expireDate))
                            continue;
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }
    }


}
