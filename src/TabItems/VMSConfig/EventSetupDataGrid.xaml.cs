/*
 * Keeps per-channel event pop-up settings in a static list of pages, each holding up to
 * CamInEventSetupPage rows. It shows one page at a time in a DataGrid and stores all rows as one
 * flat JSON list. The first constructor call builds the pages from the settings file, or from
 * defaults when the file is missing or has fewer rows than MainWindow.UIViewNum, and then writes
 * the file back. The paging buttons swap the grid's ItemsSource between pages, with CurPageTB
 * holding the 1-based page number and TotalPage the upper bound. Cell clicks and the bulk setters
 * change rows in place; these methods do not write the file, which is done by
 * SaveEventPopUp_Config.
 */
using fastJSON;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using VMS.TabItems.LiveView;

namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// Interaction logic for EventSetupDataGrid.xaml
    /// </summary>
    public partial class EventSetupDataGrid : Grid
    {
        /// <summary>
        /// Set on every constructor run, so the most recently built grid is the one Instance
        /// returns.
        /// </summary>
        private static EventSetupDataGrid _instance;

        // DataGrid
        public static int CamInEventSetupPage = 12;

        /// <summary>
        /// Page p holds flat rows starting at p * CamInEventSetupPage, so with 12 per page flat row
        /// 14 is page 1, slot 2. The list is static, so every instance shares it and only the first
        /// constructor fills it.
        /// </summary>
        public static List<ObservableCollection<EventPopUpData>> EventDataList { get; set; }


        /// <summary>
        /// Upper bound for the right arrow. It is set from UIViewNum in the constructor, raised
        /// when a larger file is loaded, and overwritten by UpdatePages.
        /// </summary>
        private int TotalPage;

        /// <summary>
        /// Largest channel count seen by CheckCameraListCount; 0 means it has not yet been read
        /// from ViewConfig.
        /// </summary>
        private int MaxCamNum;

    #region Setting Properties

        /// <summary>
        /// Both enable flags are taken from the file only when it parses, and SaveEventPopUp_Config
        /// writes them back with the rows.
        /// </summary>
        public static bool EventPopUp_Enable = false;

        public static bool EventAudio_Enable = false;

        public static bool EventCB_initialized = false;
        public static bool EventPopUping = false;
    #endregion

        public EventSetupDataGrid()
        {
            InitializeComponent();

            // For example, 20 views at 12 per page gives ceil(1.67) = 2 pages; zero views would
            // give 0, so the count is raised to 1.
            TotalPage = (int)Math.Ceiling(MainWindow.UIViewNum / (double)CamInEventSetupPage);
            if (TotalPage == 0)
            {
                TotalPage = 1;
            }

            _instance = this;
            // Initial: the list is static and shared, so it is built once
            if (EventDataList == null)
            {
                EventDataList = new List<ObservableCollection<EventPopUpData>>();
                // LoadEventPopUpSetting relies on the TotalPage computed above, so it must run
                // after that line.
                LoadEventPopUpSetting();
            }

            if (EventDataList.Count != 0)
            {
                // Shows the first page; the page number box is filled in datagrid_loaded.
                EventDataGrid.ItemsSource = EventDataList[0];
            }

            // Places the button panel so its right edge lines up with the grid's right edge.
            EventSetupGrid_ButtonPanel.Margin = new System.Windows.Thickness(EventDataGrid.Width - EventSetupGrid_ButtonPanel.Width, 0, 0, 0);
        }

        //单件模式实例化对象==========================================================================
        public static EventSetupDataGrid Instance
        {
            // Builds an instance only when none exists. Because the constructor stores itself in
            // _instance, a grid created by XAML or other code also becomes the one returned here.
            get
            {
                //正确访问了共享数据，做一次检查。然后锁定线程
                if (EventSetupDataGrid._instance == null)
                {

                    lock (new object())
                    {
                        //然后确认没有其他线程在等待锁定期间实例化这个对象
                        if (EventSetupDataGrid._instance == null)
                        {
                            _instance = new EventSetupDataGrid();
                        }
                    }
                }
                return _instance;
            }
        }
        //=========================================================================================================
        #region ============================== EventPopUp Load / Save Setting  ==============================

        String SavingPath = MainWindow.sSettingFolder + "\\EventPopUpSetting.json";

        /// <summary>
        /// Fills EventDataList in one of three ways: with defaults, with pages cut from the saved
        /// flat list, or not at all when the file exists and pages are already present. Every path
        /// that reads or builds pages ends by rewriting the file.
        /// </summary>
        private void LoadEventPopUpSetting()
        {
            // Default builder: TotalPage pages, each with min(CamInEventSetupPage, UIViewNum) rows
            // numbered upward from CH01, with the second constructor argument true and the rest
            // false or empty. With 20 views this yields two pages of 12, CH01 to CH24.
            Action initial = new Action(() =>
            {
                int idx = 1;
                for (int i = 0; i < TotalPage; i++)
                {
                    ObservableCollection<EventPopUpData> temp = new ObservableCollection<EventPopUpData>();
                    for (int j = 0; j < (CamInEventSetupPage <= MainWindow.UIViewNum ? CamInEventSetupPage : MainWindow.UIViewNum); j++)
                    {
                        // Pads one-digit numbers: 7 gives CH07, and 12 gives CH12.
                        if (idx < 10)
                        {
                            temp.Add(new EventPopUpData("CH0" + idx.ToString(), true, false, false, false, false, false, ""));
                        }
                        else
                        {
                            temp.Add(new EventPopUpData("CH" + idx.ToString(), true, false, false, false, false, false, ""));
                        }
                        idx++;
                    }
                    EventDataList.Add(temp);
                }
            });

            if (File.Exists(SavingPath))
            {
                // Early exit for a repeat call; ReloadEventPopUpSetting clears the list first so
                // its call gets past this.
                if (EventDataList.Count != 0)
                {
                    return;
                }
                string json = null;
                using (StreamReader reader = new StreamReader(SavingPath))
                {
                    json = reader.ReadToEnd();
                }
                try
                {
                    EventPopUpConfig evConfig = new EventPopUpConfig();
                    evConfig = JSON.ToObject<EventPopUpConfig>(json);


                    List<EventPopUpData> allConfig = new List<EventPopUpData>();
                    foreach (var config in evConfig.EventDataList_config)
                    {
                        allConfig.Add(config);
                    }

                        // A saved list shorter than the view count is dropped and replaced by
                        // defaults, but the two enable flags are still taken from the file.
                        if (allConfig.Count < MainWindow.UIViewNum)
                        {
                            initial.Invoke();
                        }
                        else
                        {
                            // Here the saved count is at least UIViewNum, so this makes TotalPage
                            // exactly ceil(count / 12); 30 saved rows give pages of 12, 12 and 6.
                            if ((int)Math.Ceiling(allConfig.Count / (double)(CamInEventSetupPage)) > TotalPage)
                            {
                                TotalPage = (int)Math.Ceiling(allConfig.Count / (double)(CamInEventSetupPage));
                            }
                            for (int i = 0; i < TotalPage; i++)
                            {
                                ObservableCollection<EventPopUpData> temp = new ObservableCollection<EventPopUpData>();
                                for (int j = 0; j < CamInEventSetupPage; j++)
                                {
                                    // Ends the last page short instead of reading past the saved
                                    // list.
                                    if (i * CamInEventSetupPage + j >= allConfig.Count)
                                        continue;
                                    temp.Add(allConfig[i * CamInEventSetupPage + j]);
                                }
                                EventDataList.Add(temp);
                            }
                        }


                    EventPopUp_Enable = evConfig.EventPopUpEnabled;
                    EventAudio_Enable = evConfig.EventPopUpAudioEnabled;
                }
                catch (Exception e)
                {
                    // A parse failure leaves the enable flags unchanged and keeps any pages added
                    // before the exception.
                    Console.WriteLine(e);
                }
                // Writes back the pages as they now stand, so the file takes on the in-memory
                // layout after loading.
                SaveEventPopUp_Config();
            }
            else
            {
                initial.Invoke();
                SaveEventPopUp_Config();
            }
        }

        /// <summary>
        /// Reads the pop-up settings again after an import and shows their first page; the enable
        /// box is set from them when the Event page is next shown.
        /// </summary>
        public void ReloadEventPopUpSetting()
        {
            // Emptying the list is needed because LoadEventPopUpSetting returns early when the
            // file exists and pages are present. TotalPage is not recomputed here, so the loader
            // starts from its current value.
            EventDataList.Clear();
            LoadEventPopUpSetting();
            EventDataGrid.ItemsSource = EventDataList.Count != 0 ? EventDataList[0] : null;
            CurPageTB.Text = "1";
            EventCB_initialized = false;
        }

        /// <summary>
        /// Flattens the pages in order into one list, which lets loading cut it back into pages by
        /// position.
        /// </summary>
        public void SaveEventPopUp_Config()
        {
            EventPopUpConfig evConfig = new EventPopUpConfig();
            foreach (var config in EventDataList)
            {
                foreach (var event_config in config)
                {
                    evConfig.EventDataList_config.Add(event_config);
                }
            }
            evConfig.EventPopUpEnabled = EventPopUp_Enable;
            evConfig.EventPopUpAudioEnabled = EventAudio_Enable;


            string json = null;
            json = JSON.ToJSON(evConfig);
            MainWindow.WriteToFile(SavingPath, json);
        }

        #endregion

        // DataGrid
        #region ============================== DataGrid Function ==============================

        public void datagrid_loaded(object sender, RoutedEventArgs e)
        {
            // Applies only on the first load, while the page total box is still empty, so pages
            // are counted from the view count.
            if (TotalPageTB.Text == null || TotalPageTB.Text == "")
            {
                UpdatePages(MainWindow.UIViewNum);
                CurPageTB.Text = "1";
            }
            // Passes the current row count. When CheckCameraListCount reports growth or a
            // mismatch, the page total is recomputed from the rows.
            if (CheckCameraListCount(GetTotalEventDataListCount()))
            {
                UpdatePages(GetTotalEventDataListCount());
            }
        }

        public void UpdatePages(int Count)
        {
            // For example, 30 rows gives 3 pages, and 0 rows still shows 1 page. The format prints
            // the whole number without decimals.
            double p = Math.Ceiling(Count / (double)CamInEventSetupPage);

            if (p == 0)
            {
                p = 1;
            }
            TotalPageTB.Text = string.Format("{0:0.##}", p);
            TotalPage = (int)p;
        }

        private void LeftTriangle_Click(object sender, RoutedEventArgs e)
        {
            if (CurPageTB.Text == "1")
            {
                return;
            }
            // CurPageTB is 1-based, so page n shows EventDataList[n - 1].
            CurPageTB.Text = (Convert.ToInt16(CurPageTB.Text) - 1).ToString();
            EventDataGrid.ItemsSource = EventDataList[Convert.ToInt16(CurPageTB.Text) - 1];
        }
        private void RightTriangle_Click(object sender, RoutedEventArgs e)
        {
            if (CurPageTB.Text == TotalPage.ToString())
            {
                return;
            }
            // The current 1-based number is also the 0-based index of the next page, so the grid
            // is switched before the number is increased.
            EventDataGrid.ItemsSource = EventDataList[Convert.ToInt16(CurPageTB.Text)];
            CurPageTB.Text = (Convert.ToInt16(CurPageTB.Text) + 1).ToString();
        }
        public void SetAllEventPopUp(bool val)
        {
            // Changes every row on every page in place; the file is not written here.
            foreach (var list in EventDataList)
            {
                foreach (var event_item in list)
                {
                    event_item.Motion = val;
                    event_item.Audio = val;
                    event_item.Alarm1 = val;
                    event_item.Alarm2 = val;
                    event_item.Alarm3 = val;
                    event_item.Alarm4 = val;
                    event_item.AlarmOut = val;
                }
            }
        }

        public void SetEventVar_ByIndex(int idx, EventPopUpData epd)
        {
            // Maps a flat row index to a page and slot; with 12 per page, 14 becomes page 1, slot
            // 2. The index must be below the total row count.
            EventDataList[idx / CamInEventSetupPage][idx % CamInEventSetupPage] = epd;

        }

        public void SetAllEventAudioPath(string path)
        {
            foreach (var list in EventDataList)
            {
                foreach (var event_item in list)
                {
                    event_item.AudioFilePath = path;
                }
            }
        }

        public void SetAllEventMotion(bool mot)
        {
            foreach (var list in EventDataList)
            {
                foreach (var event_item in list)
                {
                    event_item.Motion = mot;
                }
            }
        }

        private void EventPopUp_selectAll(object sender, RoutedEventArgs e)
        {
            SetAllEventPopUp(true);
        }

        private void EventPopUp_DeselectAll(object sender, RoutedEventArgs e)
        {
            SetAllEventPopUp(false);
        }

        /// <summary>
        /// Datagrid sell selection changed
        /// </summary>
        private void EventDataGrid_CellSelectionChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // These two early returns skip the selection clear at the end.
            if (EventDataGrid.SelectedItem == null)
            {
                return;
            }

            EventPopUpData item = this.EventDataGrid.CurrentItem as EventPopUpData;

            if (item == null)
            {
                return;
            }
            ObservableCollection<DataGridColumn> column = EventDataGrid.Columns;
            DataGridCellInfo cell = EventDataGrid.CurrentCell;
            // Position of the clicked column in the grid's column order. Column 0 and any column
            // past 7 change nothing.
            int CurrentCellPosition = (column.IndexOf(cell.Column));

            switch (CurrentCellPosition)
            {
                // Columns 3 to 7 toggle Alarm1 to AlarmOut. Each case changes only the first page
                // that holds the row, then leaves the loop.
                case 1:
                    // Searches every page for the clicked row and toggles the flag on the first
                    // match.
                    foreach (var epd in EventDataList)
                    {    
                        if (epd.Contains(item))
                        {
                            epd[epd.IndexOf(item)].Motion = !epd[epd.IndexOf(item)].Motion;
                            break;
                        }                    
                    }
                    break;
                case 2:
                    foreach (var epd in EventDataList)
                    {
                        if (epd.Contains(item))
                        {
                            epd[epd.IndexOf(item)].Audio = !epd[epd.IndexOf(item)].Audio;
                            break;
                        }
                    }
                    break;
                case 3:
                    foreach (var epd in EventDataList)
                    {
                        if (epd.Contains(item))
                        {
                            epd[epd.IndexOf(item)].Alarm1 = !epd[epd.IndexOf(item)].Alarm1;
                            break;
                        }
                    }
                    break;
                case 4:
                    foreach (var epd in EventDataList)
                    {
                        if (epd.Contains(item))
                        {
                            epd[epd.IndexOf(item)].Alarm2 = !epd[epd.IndexOf(item)].Alarm2;
                            break;
                        }
                    }
                    break;
                case 5:
                    foreach (var epd in EventDataList)
                    {
                        if (epd.Contains(item))
                        {
                            epd[epd.IndexOf(item)].Alarm3 = !epd[epd.IndexOf(item)].Alarm3;
                            break;
                        }
                    }
                    break;
                case 6:
                    foreach (var epd in EventDataList)
                    {
                        if (epd.Contains(item))
                        {
                            epd[epd.IndexOf(item)].Alarm4 = !epd[epd.IndexOf(item)].Alarm4;
                            break;
                        }
                    }
                    break;
                case 7:
                    foreach (var epd in EventDataList)
                    {
                        if (epd.Contains(item))
                        {
                            epd[epd.IndexOf(item)].AlarmOut = !epd[epd.IndexOf(item)].AlarmOut;
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Clearing the selection means a later click on the same row changes the selection
            // again and raises this handler once more.
            EventDataGrid.SelectedItem = null;

        }
        #endregion

        #region ============================== Audio ==============================

        /// <summary>
        /// For individual audio file --- browsing audio file
        /// </summary>
        private void EventPopUp_AudioBrowse(object sender, RoutedEventArgs e)
        {
            OpenFileDialog f = new OpenFileDialog();
            f.Title = (string)System.Windows.Application.Current.FindResource("SelectAudioTitle");
            f.Multiselect = false;
            f.RestoreDirectory = true;
            f.InitialDirectory = "" + (Environment.SpecialFolder.Desktop);
            f.Filter = "Audio (*.mp3)|*.mp3";
            f.Tag = "Selecting an audio file";

            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var ext = f.FileName.Substring(f.FileName.LastIndexOf("."));
                // The compare ignores case, so .MP3 is accepted as well.
                if (String.Compare(".mp3", ext, true) != 0)
                {
                    System.Windows.MessageBox.Show(new Window(), "Please Select a .mp3 File.");
                }
                else
                {
                    // Sets the path only on the grid's current row, whereas AudioFile_Click sets
                    // it on every row.
                    EventPopUpData item = EventDataGrid.CurrentItem as EventPopUpData;
                    if (item == null)
                    {
                        return;
                    }
                    item.AudioFilePath = f.FileName;
                }
            }
            EventDataGrid.SelectedItem = null;
        }

        private void AudioFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog f = new OpenFileDialog();
            f.Title = (string)System.Windows.Application.Current.FindResource("SelectAudioTitle");
            f.Multiselect = false;
            f.RestoreDirectory = true;
            f.InitialDirectory = "" + (Environment.SpecialFolder.Desktop);
            f.Filter = "Audio (*.mp3)|*.mp3";
            f.Tag = "Selecting an audio file";

            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var ext = f.FileName.Substring(f.FileName.LastIndexOf("."));
                if (String.Compare(".mp3", ext, true) != 0)
                {
                    System.Windows.MessageBox.Show(new Window(), "Please Select a .mp3 File.");
                    return;
                }
                // Applies the chosen file to every row on every page.
                SetAllEventAudioPath(f.FileName);
            }
        }
        #endregion

        public int GetTotalEventDataListCount()
        {
            // Sums the rows across all pages.
            int idx = 0;
            foreach (var list in EventDataList)
            {
                idx += list.Count;
            }
            return idx;
        }

        public Boolean CheckCameraListCount(int streamIdx)
        {
            // The first call reads the camera total from ViewConfig and ignores streamIdx. Later
            // calls can only raise MaxCamNum, never lower it.
            if (MaxCamNum == 0)
            {
                MaxCamNum = ViewConfig.Instance.GetTotalCamCount();
            }
            else if (streamIdx > MaxCamNum)
            {
                MaxCamNum = streamIdx;
            }

            // Adds rows only when there are more cameras than both the view count and the current
            // rows.
            if (MaxCamNum > MainWindow.UIViewNum && (MaxCamNum > GetTotalEventDataListCount()))
            {
                // Adds channels from rows + 1 up to MaxCamNum, filling the last page to
                // CamInEventSetupPage before starting a new one. For example, 24 rows and 30
                // cameras add CH25 to CH30 on a new third page.
                for (int i = GetTotalEventDataListCount() + 1; i <= MaxCamNum; i++)
                {
                    if (EventDataList.Count != 0 && EventDataList[EventDataList.Count - 1].Count != CamInEventSetupPage)
                    {
                        int idx1 = EventDataList.Count - 1;
                        EventDataList[idx1].Add(new EventPopUpData(i >= 10 ? "CH" + i.ToString() : "CH0" + i.ToString(), true, false, false, false, false, false, ""));
                    }
                    else
                    {
                        EventDataList.Add(new ObservableCollection<EventPopUpData>());
                        EventDataList[EventDataList.Count - 1].Add(new EventPopUpData(i >= 10 ? "CH" + i.ToString() : "CH0" + i.ToString(), true, false, false, false, false, false, ""));
                    }
                }
                // Returns false only when the row count equals MaxCamNum exactly. Growth and any
                // other mismatch return true, so the caller recounts pages.
                return true;
            }
            else if (GetTotalEventDataListCount() == MaxCamNum)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
