/*
 * Wraps native NVR channel records in bindable row objects and lets the user pick which channels
 * to add. NVRSetup's constructor reads numCh consecutive stNVRChannelInfo structs from unmanaged
 * memory and turns each one into an NVRInfo. Most NVRInfo setters write straight into that row's
 * own struct copy and raise PropertyChanged. Once the window loads, the grid shows the list, and
 * the Select All checkbox and per-row IsSelected flags mark rows. OK or Cancel gathers the marked
 * rows into SelectedNVRList, closes the window and passes the list and the result string to
 * DialogFinished subscribers.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
namespace VMS.TabItems.DeviceSetting
{
    /// <summary>
    /// Row model for one NVR channel; most properties read and write fields of the private struct
    /// copy m_NVRInfo, so that copy holds the latest values set through them.
    /// </summary>
    public class NVRInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as a default struct value; the constructor fills it field by field through the
        /// property setters rather than assigning stInfo whole.
        /// </summary>
        private CMSSDK.stNVRChannelInfo m_NVRInfo;
        public string SiteName
        {
            get
            {
                return m_NVRInfo.sTitle;
            }
            set
            {
                m_NVRInfo.sTitle = value;
                OnPropertyChanged("SiteName");
            }
        }
        private string model;
        public string sModel
        {
            get { return m_NVRInfo.sModelName; }
            set { model = value; m_NVRInfo.sModelName = value; OnPropertyChanged("sModel"); }
        }
        private string MAC;
        public string sMAC
        {
            get { return m_NVRInfo.sMAC; }
            set { MAC = value; m_NVRInfo.sMAC = value; OnPropertyChanged("sMAC"); }
        }
        public int Port
        {
            get { return m_NVRInfo.mgePort; }
            set { m_NVRInfo.mgePort = value; OnPropertyChanged("Port"); }
        }
        public int ICH
        {
            get { return m_NVRInfo.iCh; }
            set { m_NVRInfo.iCh = value; OnPropertyChanged("ICH"); }
        }
        /// <summary>
        /// Kept outside the struct; the constructor gives every row the channel count of the whole
        /// buffer it came from, not a per-channel value.
        /// </summary>
        private int totalCH;
        public int TotalCh
        {
            get { return totalCH; }
            set { totalCH = value; OnPropertyChanged("TotalCh"); }
        }
        public string Protocol
        {
            get { return m_NVRInfo.sProtocol; }
            set { m_NVRInfo.sProtocol = value; OnPropertyChanged("Protocol"); }
        }
        public int StreamPort
        {
            get { return m_NVRInfo.RTSPPort; }
            set { m_NVRInfo.RTSPPort = value; OnPropertyChanged("StreamPort"); }
        }
        public string Username
        {
            get { return m_NVRInfo.sAccount; }
            set { m_NVRInfo.sAccount = value; OnPropertyChanged("Username"); }
        }
        public string Password
        {
            get { return m_NVRInfo.sPassword; }
            set { m_NVRInfo.sPassword = value; OnPropertyChanged("Password"); }
        }
        public string IP
        {
            get { return m_NVRInfo.sHost; }
            set { m_NVRInfo.sHost = value; OnPropertyChanged("IP"); }
        }
        public string Type
        {
            get { return m_NVRInfo.sModel; }
            set { m_NVRInfo.sModel = value; OnPropertyChanged("Type"); }
        }
        public int mainActive
        {
            get { return m_NVRInfo.MainActivated; }
            set { m_NVRInfo.MainActivated = value; OnPropertyChanged("mainActive"); }
        }
        public int subActive
        {
            get { return m_NVRInfo.SubActivated; }
            set { m_NVRInfo.SubActivated = value; OnPropertyChanged("subActive"); }
        }
        /// <summary>
        /// Derived on each read from mainActive and subActive, checked in this order: a -1 in
        /// either yields an empty string, then a 1 in either yields Connected, otherwise
        /// Disconnected. E.g. main 1 with sub -1 gives empty, and main 0 with sub 1 gives
        /// Connected.
        /// </summary>
        public string IsConnected
        {
            get
            {
                if(mainActive == -1 || subActive == -1)
                {
                    return "";
                }
                if (mainActive == 1 || subActive == 1)
                {
                    return "Connected";
                }
                else
                {
                    return "Disconnected";
                }
                    
            }
        }
        private bool bSelected;
        public bool IsSelected
        {
            get { return bSelected; }
            // Raises both names because IsNotSelected is computed from the same flag, so views
            // bound to it also need to refresh.
            set
            {
                bSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("IsNotSelected");
            }
        }
        public bool IsNotSelected
        {
            get { return !bSelected; }
        }
        private bool bInBothList;
        public bool IsInBothList
        {
            get { return bInBothList; }
            set
            {
                bInBothList = value;
                OnPropertyChanged("IsInBothList");
            }
        }
        /// <summary>
        /// The activation fields are set first because IsConnected, tested below, reads them.
        /// Connected channels keep title, host, model name and MAC. An unknown state (-1) keeps
        /// only the title, and disconnected channels have all four blanked.
        /// </summary>
        public NVRInfo(CMSSDK.stNVRChannelInfo stInfo, int totalCH)
        {
            mainActive = stInfo.MainActivated;
            subActive = stInfo.SubActivated;
            Port = stInfo.mgePort;
            ICH = stInfo.iCh;
            TotalCh = totalCH;
            Protocol = stInfo.sProtocol;
            StreamPort = stInfo.RTSPPort;
            Username =  stInfo.sAccount;
            Password = stInfo.sPassword;
            Type = stInfo.sModel;
            if (IsConnected == "Connected")
            {
                SiteName = stInfo.sTitle;
                IP = stInfo.sHost;
                sModel = stInfo.sModelName;
                sMAC = stInfo.sMAC;
            }
            else if (IsConnected == "")
            {
                SiteName = stInfo.sTitle;
                IP = "";
                sModel = "";
                sMAC = "";
            }
            else
            {
                SiteName = "";
                IP = "";
                sModel = "";
                sMAC = "";
            }
        }

       

        /// <summary>
        /// Re-raises a child object's property change under the same name as a change on this row.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// Interaction logic for NVRSetup.xaml
    /// </summary>
    public partial class NVRSetup : Window
    {
        public event EventHandler<WindowEventArgs> DialogFinished;
        /// <summary>
        /// Every row built from the native buffer, in buffer order; it becomes the grid's
        /// ItemsSource on load.
        /// </summary>
        ObservableCollection<NVRInfo> ShowNVRList = new ObservableCollection<NVRInfo>  ();
        /// <summary>
        /// Filled only when OK or Cancel is clicked, with the rows marked at that moment, and then
        /// passed to DialogFinished.
        /// </summary>
        ObservableCollection<NVRInfo> SelectedNVRList = new ObservableCollection<NVRInfo>();
        int m_numberChannel;
        /// <summary>
        /// pParam must point to numCh contiguous stNVRChannelInfo records. Each record is
        /// marshalled into a managed copy and the pointer is stepped by the struct's marshalled
        /// size, so a size that differs from the native layout would misread every later record.
        /// </summary>
        public NVRSetup( IntPtr pParam, int numCh)
        {
            InitializeComponent();
            for (int i = 0; i < numCh; ++i)
            {
                if (pParam != System.IntPtr.Zero)
                {
                    CMSSDK.stNVRChannelInfo info;
                    info = (CMSSDK.stNVRChannelInfo)Marshal.PtrToStructure(pParam,
                       typeof(CMSSDK.stNVRChannelInfo));
                    pParam += Marshal.SizeOf(info);
                    NVRInfo nvr = new NVRInfo(info, numCh);
                    ShowNVRList.Add(nvr);
                }
                else
                    pParam += Marshal.SizeOf(typeof(CMSSDK.stNVRChannelInfo));
            }
            m_numberChannel = numCh;
        }
        ~NVRSetup()
        {
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Centres the window in the desktop work area; e.g. a 1920x1040 work area and an 800x600
        /// window give Left 560 and Top 220. It then binds the grid.
        /// </summary>
        private void NVRDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            Left = (workingArea.Right - this.Width) / 2 ;
            Top = (workingArea.Bottom - this.Height) / 2;

            NVRListGrid.ItemsSource = ShowNVRList;
        }

        /// <summary>
        /// Collects the checked rows exactly as OK does; only the result string passed to
        /// DialogFinished differs, so subscribers decide what Cancel means. The window is closed
        /// before the event is raised.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            foreach(NVRInfo item in NVRListGrid.Items)
            {
                if(item.IsSelected)
                {
                    SelectedNVRList.Add(item);
                }
            }
            this.Close();
            OnDialogFinished("Cancel");
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {

            foreach (NVRInfo item in NVRListGrid.Items)
            {
                if (item.IsSelected)
                {
                    SelectedNVRList.Add(item);
                }
            }
            this.Close();
            OnDialogFinished("OK");
        }
        /// <summary>
        /// Raises DialogFinished with the collected rows and the result text; nothing happens when
        /// there are no subscribers.
        /// </summary>
        public void OnDialogFinished(string result)
        {
            if (DialogFinished != null)
            {
                DialogFinished(this, new WindowEventArgs(SelectedNVRList, result));
            }
        }

        /// <summary>
        /// Checking the box selects at most MainWindow.UIViewNum rows in grid order and leaves
        /// later rows as they were; e.g. with UIViewNum 16 and 20 rows, rows 0 to 15 are selected.
        /// Unchecking clears every row.
        /// </summary>
        private void AddAll_Click(object sender, RoutedEventArgs e)
        {
            int temp;
            if (((CheckBox)sender).IsChecked == true)
            {
                temp = 0;
                foreach (NVRInfo item in NVRListGrid.Items)
                {
                    if (temp < MainWindow.UIViewNum)
                    {
                        item.IsSelected = true;
                    }
                    ++temp;
                }
            }
            else
            {
                foreach (NVRInfo item in NVRListGrid.Items)
                {
                    item.IsSelected = false;
                }
            }
        }
    }
}
