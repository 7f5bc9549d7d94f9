/*
 * Carries the settings tab's page logic: time zone and 12-hour system time editing, NTP lookup,
 * adapter setup, the e-mail notification page, DDNS registration, user accounts and event pop-up
 * options. Operating-system changes are made by writing short commands into a batch file in the
 * startup folder and launching it. Mail and DDNS requests go to the native library through
 * unmanaged strings that are freed right after each call. EmailChannelChecked links the channel
 * check boxes, the JSON loader, the remote callback and EventNotification, which sends mail only
 * for checked channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VMS.ChromeTab;
using System.ComponentModel;
using System.IO;
using System.Collections.ObjectModel;
using VMS.TabItems.Playback;
using Ionic.Zip;
using Ionic.Crc;
using System.Diagnostics;
using VMS.CustomizeUtility;
using VMS.TabItems.LiveView;
using fastJSON;
using Ionic.Zlib;

using System.Drawing;
using System.Management;
using System.Security.AccessControl;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Threading;


namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// TabItemVMSConfig.xaml 的互動邏輯
    /// </summary>
    public partial class TabItemVMSConfig : ChromeTabItem
    {

        

        /// <summary>
        /// Passed by ref to SendMail. Each IntPtr is an unmanaged string from
        /// Marshal.StringToHGlobalAuto that is freed as soon as SendMail returns, so the native
        /// side cannot keep these pointers.
        /// </summary>
        public struct stSendMailInfo
        {
            public IntPtr sSubject;
            public IntPtr sMailMessage;
            public IntPtr sSMTPPort;
            public IntPtr sSMTPAccount;
            public IntPtr sSMTPPassWord;
            public IntPtr sSMTPServer;
            public IntPtr sEmail;
            public bool bEmailSSL;
        }

        #region log/Hide

        public List<string> TimeZones;
        public List<string> TimeZone_offset;
        /// <summary>
        /// First digit typed while an hour, minute or second part is chosen; null means the next
        /// digit starts a new entry.
        /// </summary>
        private string inputTimeByKey;

        #endregion

        /// <summary>
        /// Created anew on each press of an up or down arrow; it repeats the step every 200 ms
        /// until the button is released.
        /// </summary>
        public DispatcherTimer SystemTimeChangeTimer;

        public int previousTimeZoneIdx;

        #region TimeZone

        /// <summary>
        /// The handler is removed while the starting index is set, so showing the current zone does
        /// not reapply it, log it or restart the stream server.
        /// </summary>
        private void TimeZoneCBox_loaded(object sender, RoutedEventArgs e)
        {
            TimeZoneComboBox.ItemsSource = GetSystemTimeZonesStrings();
            TimeZoneComboBox.SelectionChanged -= new SelectionChangedEventHandler(TimeZone_SelectionChanged);
            TimeZoneComboBox.SelectedIndex = GetTimeZoneIndex(GetSystemTimeZonesStrings());
            TimeZoneComboBox.SelectionChanged += new SelectionChangedEventHandler(TimeZone_SelectionChanged);
        }

        /// <summary>
        /// Builds one label per installed zone from its base offset and Id. TimeSpan text such as
        /// 05:30:00 is cut at its last colon to 05:30 and gets a plus, giving (UTC +05:30) Id;
        /// -03:00:00 gives (UTC -03:00) Id, and zero gives (UTC +00:00). The Id always follows the
        /// first closing parenthesis and a space, which TimeZone_SelectionChanged relies on.
        /// </summary>
        public List<string> GetSystemTimeZonesStrings()
        {
            List<string> zones = new List<string>();
            ReadOnlyCollection<TimeZoneInfo> infos = TimeZoneInfo.GetSystemTimeZones();

            foreach (TimeZoneInfo info in infos)
            {
                string offset = info.BaseUtcOffset.ToString();
                string hourMin = offset.Substring(0, offset.LastIndexOf(':'));

                if (hourMin[0] == '-')
                    zones.Add("(UTC " + hourMin + ") " + info.Id);
                else
                    zones.Add("(UTC +" + hourMin + ") " + info.Id);
            }

            return zones;
        }

        /// <summary>
        /// Runs tzutil /g through a batch file and reads its output to find the current zone's Id,
        /// then returns the index of the first label containing that Id. Index 1 is returned when
        /// no output is read or nothing matches.
        /// </summary>
        public int GetTimeZoneIndex(List<string> TZStrList)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(this.GetTimeZoneBatPath, false))
                {
                    sw.WriteLine("tzutil /g");
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }

            string output = null;
            try
            {
                using (Process pro = new Process())
                {
                    // UseShellExecute is off so that standard output can be redirected and read to
                    // the end.
                    ProcessStartInfo proc = new ProcessStartInfo(this.GetTimeZoneBatPath);
                    proc.UseShellExecute = false;
                    proc.RedirectStandardOutput = true;
                    proc.CreateNoWindow = true;
                    proc.Verb = "runas";
                    pro.StartInfo = proc;
                    pro.Start();
                    output = pro.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            if (output == null)
                return 1;

            output = ParseTimeZone(output);

            bool bFound = false;
            int idx = 0;
            for (; idx < TZStrList.Count; idx++)
            {
                if (TZStrList[idx].Contains(output))
                {
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
                return 1;

            return idx;
        }

        /// <summary>
        /// Keeps only the text after the last CRLF and cuts a _dstoff suffix at the first
        /// underscore, so Zone Name_dstoff becomes Zone Name.
        /// </summary>
        private string ParseTimeZone(string str)
        {
            string[] lines = Regex.Split(str, "\r\n", RegexOptions.IgnoreCase);
            string last = lines[lines.Length - 1];

            if (last.Contains("_dstoff"))
            {
                last = last.Substring(0, last.IndexOf('_'));
                lines[lines.Length - 1] = last;
            }

            return lines[lines.Length - 1];
        }

        /// <summary>
        /// The handler is attached only after a starting index exists, so RemovedItems holds the
        /// previous label. The Id is everything after the closing parenthesis and the space that
        /// follows it.
        /// </summary>
        private void TimeZone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string previous = e.RemovedItems[0] as string;
            string previousId = previous.Substring(previous.IndexOf(")") + 2);
            string selected = (string)TimeZoneComboBox.SelectedValue;
            string selectedId = selected.Substring(selected.IndexOf(")") + 2);

            try
            {
                using (StreamWriter sw = new StreamWriter(this.SetTimeZoneBatPath, false))
                {
                    sw.WriteLine("tzutil /s \"" + selectedId + "\"");
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }

            try
            {
                using (Process pro = new Process())
                {
                    // The batch is started and not waited for.
                    ProcessStartInfo proc = new ProcessStartInfo(this.SetTimeZoneBatPath);
                    proc.UseShellExecute = false;
                    proc.CreateNoWindow = true;
                    proc.Verb = "runas";
                    pro.StartInfo = proc;
                    pro.Start();
                }
            }
            catch (Exception)
            {
            }

            // Converting UTC with the chosen zone shows the new local time directly; the cached
            // local zone is then cleared so later local conversions in this process can see the
            // change.
            UpdateTimeBar(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(selectedId)));
            TimeZoneInfo.ClearCachedData();
            // The log names both Ids, the remote time zone file is written with the new index, and
            // the stream server is restarted.
            PrintOperatorLog(string.Format(this.FindResource("TimeZoneFromX0toX1Str") as string, previousId, selectedId));
            EventHighlight.Instance.SystemTimeChange = true;
            (Application.Current.MainWindow as MainWindow).WriteRemoteTimeZoneJSON(false, true, TimeZoneComboBox.SelectedIndex);

            try
            {
                RestartRTSPServer(554, 0);
            }
            catch { }
        }

        public ComboBox GetTimeZoneCombobox()
        {
            return TimeZoneComboBox;
        }

        #endregion

        #region logSettings
      
        /// <summary>
        /// Works only while an hour, minute or second part is chosen. Up and Down step the chosen
        /// part, and Return commits a pending digit. Digit keys from either row or the keypad,
        /// matched by the key names D0 to D9 or NumPad0 to NumPad9, build a two-digit entry: with
        /// minutes chosen, typing 4 shows 4 and waits, then 5 shows 45 and starts over.
        /// </summary>
        private void SystemTimeText_KeyDown(object sender, KeyEventArgs e)
        {
            if (HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
                return;

            Regex validIndex = new Regex("^(D|NumPad)[0-9]$");
          
            string k = e.Key.ToString();
            if (e.Key == Key.Up)
            {
                e.Handled = true;
                SystemTimeUpBtn_Click(sender, e);
                inputTimeByKey = null;
            }

            if (e.Key == Key.Down)
            {
                e.Handled = true;
                SystemTimeDownBtn_Click(sender, e);
                inputTimeByKey = null;
            }

            if(e.Key == Key.Return)
            {
                e.Handled = true;
                SystemTimeText_LostFocus(sender, e);
                inputTimeByKey = null;
            }
            if (validIndex.IsMatch(e.Key.ToString()))
            {
                if (inputTimeByKey == null)
                {
                    inputTimeByKey = GetValueFromKey(e.Key);
                    ShowSystemTimeByKeyInput(inputTimeByKey);
                }
                else
                {
                    string tem = inputTimeByKey + GetValueFromKey(e.Key);
                    ShowSystemTimeByKeyInput(tem);
                    inputTimeByKey = null;
                }
            }
        }

        /// <summary>
        /// Key values are consecutive within each digit row, so subtraction gives the digit:
        /// NumPad7 minus NumPad0 is 7. Other keys give 0.
        /// </summary>
        private string GetValueFromKey(Key key)
        {
            int result = 0;
            if (key >= Key.D0 && key <= Key.D9)
            {
                result = key - Key.D0;
            }
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                result = key - Key.NumPad0;
            }
            return result.ToString();
        }
        /// <summary>
        /// Writes the input into the chosen box. A two-digit entry is clamped, the hour to 11 and a
        /// minute or second to 59, so typing 1 then 7 for the hour shows 11. A single digit is
        /// shown as typed and padded only on commit.
        /// </summary>
        private void ShowSystemTimeByKeyInput(string input)
        {
            if (HrBtn.IsChecked == true)
            {
                HrTxt.Text = input.ToString();
            }
            if (MinBtn.IsChecked == true)
            {
                MinTxt.Text = input.ToString();
            }
            if (SecBtn.IsChecked == true)
            {
                SecTxt.Text = input.ToString();
            }

            // All three boxes must hold whole numbers here, since int.Parse throws otherwise.
            int Hr = int.Parse(HrTxt.Text);
            int Min = int.Parse(MinTxt.Text);
            int Sec = int.Parse(SecTxt.Text);
            
            if (input.ToString().Length == 2)
            {
                if (Hr >= 12)
                {
                    Hr = 11;
                    HrTxt.Text = "11";
                }
                if (Min >= 59)
                {
                    Min = 59;
                    MinTxt.Text = "59";
                }
                if (Sec >= 59)
                {
                    Sec = 59;
                    SecTxt.Text = "59";
                }
            }
        }

        /// <summary>
        /// Commits a pending single digit padded to two characters, so 7 becomes 07; a two-digit
        /// entry is written as it is. Nothing happens when no digit is pending.
        /// </summary>
        private void SystemTimeText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (inputTimeByKey == null) return;

            if (HrBtn.IsChecked == true)
            {
                if (inputTimeByKey.ToString().Length == 1)
                {
                    HrTxt.Text = "0" + inputTimeByKey.ToString();
                }
                else
                {
                    HrTxt.Text = inputTimeByKey.ToString();
                }
            }
            if (MinBtn.IsChecked == true)
            {
                if (inputTimeByKey.ToString().Length == 1)
                {
                    MinTxt.Text = "0" + inputTimeByKey.ToString();
                }
                else
                {
                    MinTxt.Text = inputTimeByKey.ToString();
                }
            }
            if (SecBtn.IsChecked == true)
            {
                if (inputTimeByKey.ToString().Length == 1)
                {
                    SecTxt.Text = "0" + inputTimeByKey.ToString();
                }
                else
                {
                    SecTxt.Text = inputTimeByKey.ToString();
                }
            }
            inputTimeByKey = null;
            int Hr = int.Parse(HrTxt.Text);
            int Min = int.Parse(MinTxt.Text);
            int Sec = int.Parse(SecTxt.Text);
        }

        /// <summary>
        /// Each press starts a new 200 ms repeating timer that steps the time up until the release
        /// handler stops it.
        /// </summary>
        private void SystemTimeUpBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SystemTimeChangeTimer = new DispatcherTimer();
            SystemTimeChangeTimer.Tick += new EventHandler(ShowSystemTimeUpBtn_Tick);
            SystemTimeChangeTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            SystemTimeChangeTimer.Start();
        }

        private void ShowSystemTimeUpBtn_Tick(object sender, EventArgs e)
        {
            SystemTimeUpBtn_Click(sender, null);
            // Asks WPF to re-query command availability after each repeated step.
            CommandManager.InvalidateRequerySuggested();
        }

        private void SystemTimeUpBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SystemTimeChangeTimer == null)
                return;
            // Unhooks the step and stops the timer; a release without an earlier press finds no
            // timer and returns.
            SystemTimeChangeTimer.Tick -= new EventHandler(ShowSystemTimeUpBtn_Tick);
            SystemTimeChangeTimer.Stop();
        }

        private void SystemTimeDownBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SystemTimeChangeTimer = new DispatcherTimer();
            SystemTimeChangeTimer.Tick += new EventHandler(ShowSystemTimeDownBtn_Tick);
            SystemTimeChangeTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            SystemTimeChangeTimer.Start();
        }

        private void ShowSystemTimeDownBtn_Tick(object sender, EventArgs e)
        {
            SystemTimeDownBtn_Click(sender, null);
            CommandManager.InvalidateRequerySuggested();
        }

        private void SystemTimeDownBtn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SystemTimeChangeTimer == null)
                return;
            SystemTimeChangeTimer.Tick -= new EventHandler(ShowSystemTimeDownBtn_Tick);
            SystemTimeChangeTimer.Stop();
        }

        /// <summary>
        /// Chooses the hour part when none is chosen, then steps the chosen part down. Hours run 0
        /// to 11 and wrap from 0 to 11 with AM and PM swapped, so 00 PM becomes 11 AM. Minutes and
        /// seconds wrap from 0 to 59 without borrowing from the next part. Values are written back
        /// with two digits.
        /// </summary>
        private void SystemTimeDownBtn_Click(object sender, RoutedEventArgs e)
        {
            if (HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
            {
                HrBtn.IsChecked = true;
            }
            int Hr = int.Parse(HrTxt.Text);
            int Min = int.Parse(MinTxt.Text);
            int Sec = int.Parse(SecTxt.Text);

            if (HrBtn.IsChecked == true)
            {
                if (Hr == 0)
                {
                    Hr = 11;
                    if (AmPmTxt.Text == "PM")
                        AmPmTxt.Text = "AM";
                    else if (AmPmTxt.Text == "AM")
                        AmPmTxt.Text = "PM";
                }
                else
                    Hr = Hr - 1;
                if (Hr.ToString().Length == 1)
                {
                    HrTxt.Text = "0" + Hr.ToString();
                }
                else
                {
                    HrTxt.Text = Hr.ToString();
                }
            }
            else if (MinBtn.IsChecked == true)
            {
                if (Min == 0)
                    Min = 59;
                else
                    Min = Min - 1;
                if (Min.ToString().Length == 1)
                {
                    MinTxt.Text = "0" + Min.ToString();
                }
                else
                {
                    MinTxt.Text = Min.ToString();
                }
            }
            else if (SecBtn.IsChecked == true)
            {
                if (Sec == 0)
                    Sec = 59;
                else
                    Sec = Sec - 1;
                if (Sec.ToString().Length == 1)
                {
                    SecTxt.Text = "0" + Sec.ToString();
                }
                else
                {
                    SecTxt.Text = Sec.ToString();
                }
            }
        }

        /// <summary>
        /// Mirror of the down step: 11 AM steps to 00 PM, and 59 minutes or seconds wrap to 0
        /// without carrying.
        /// </summary>
        private void SystemTimeUpBtn_Click(object sender, RoutedEventArgs e)
        {
            if (HrBtn.IsChecked == false && MinBtn.IsChecked == false && SecBtn.IsChecked == false)
            {
                HrBtn.IsChecked = true;
            }
            int Hr = int.Parse(HrTxt.Text);
            int Min = int.Parse(MinTxt.Text);
            int Sec = int.Parse(SecTxt.Text);

            if (HrBtn.IsChecked == true)
            {
                if (Hr == 11)
                {
                    Hr = 0;
                    if (AmPmTxt.Text == "PM")
                        AmPmTxt.Text = "AM";
                    else if (AmPmTxt.Text == "AM")
                        AmPmTxt.Text = "PM";
                }
                else
                    Hr = Hr + 1;
                if (Hr.ToString().Length == 1)
                {
                    HrTxt.Text = "0" + Hr.ToString();
                }
                else
                {
                    HrTxt.Text = Hr.ToString();
                }
            }
            else if (MinBtn.IsChecked == true)
            {
                if (Min == 59)
                    Min = 0;
                else
                    Min = Min + 1;
                if (Min.ToString().Length == 1)
                {
                    MinTxt.Text = "0" + Min.ToString();
                }
                else
                {
                    MinTxt.Text = Min.ToString();
                }
            }
            else if (SecBtn.IsChecked == true)
            {
                if (Sec == 59)
                    Sec = 0;
                else
                    Sec = Sec + 1;
                if (Sec.ToString().Length == 1)
                {
                    SecTxt.Text = "0" + Sec.ToString();
                }
                else
                {
                    SecTxt.Text = Sec.ToString();
                }
            }
        }

        /// <summary>
        /// Unchecks the other two toggles so that only one time part is chosen at a time.
        /// </summary>
        private void TimeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (HrBtn.Equals(e.Source))
            {
                MinBtn.IsChecked = false;
                SecBtn.IsChecked = false;
            }
            if (MinBtn.Equals(e.Source))
            {
                HrBtn.IsChecked = false;
                SecBtn.IsChecked = false;
            }
            if (SecBtn.Equals(e.Source))
            {
                MinBtn.IsChecked = false;
                HrBtn.IsChecked = false;
            }
        }

        /// <summary>
        /// Clears the part choice and builds CalendarDate from the calendar and the boxes; an
        /// unselected calendar uses its display date. PM adds 12 to the hour, so 03 PM becomes 15
        /// and 00 PM becomes 12, while 00 AM stays 0. If the AM/PM text is neither value,
        /// CalendarDate keeps its previous value. The system time changes only after the user
        /// confirms.
        /// </summary>
        private void SetSystemTime_Cilck(object sender, RoutedEventArgs e)
        {
            HrBtn.IsChecked = false;
            MinBtn.IsChecked = false;
            SecBtn.IsChecked = false;
            if (ChangeSysTimeCalendar.SelectedDate == null)
            {
                ChangeSysTimeCalendar.SelectedDate = ChangeSysTimeCalendar.DisplayDate;
            }

            if (this.AmPmTxt.Text == "AM")
                CalendarDate = new DateTime(ChangeSysTimeCalendar.SelectedDate.Value.Year, ChangeSysTimeCalendar.SelectedDate.Value.Month, ChangeSysTimeCalendar.SelectedDate.Value.Day, Convert.ToInt32(HrTxt.Text), Convert.ToInt32(MinTxt.Text), Convert.ToInt32(SecTxt.Text));
            else if (this.AmPmTxt.Text == "PM")
                CalendarDate = new DateTime(ChangeSysTimeCalendar.SelectedDate.Value.Year, ChangeSysTimeCalendar.SelectedDate.Value.Month, ChangeSysTimeCalendar.SelectedDate.Value.Day, Convert.ToInt32(HrTxt.Text) + 12, Convert.ToInt32(MinTxt.Text), Convert.ToInt32(SecTxt.Text));

            MessageBoxResult result = MessageBox.Show(this.FindResource("ChangeSystemTimeWarningStr").ToString(), "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                UpdateTime_Bat(CalendarDate);
                this.PrintOperatorLog(this.FindResource("SystemTimeChangedStr") as string);
            }
        }

        /// <summary>
        /// Orders the date command's fields like the culture's short date pattern. The pattern is
        /// lowercased and the first y, m and d are found; sorting by position decides where {0}
        /// year, {1} month and {2} day go. M/d/yyyy gives m at 0, d at 2 and y at 4, so the result
        /// is date {1}-{2}-{0}. A letter missing from the pattern has position -1 and comes first.
        /// </summary>
        private string GetTheDateFormat()
        {
            string tem = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            tem = tem.ToLower();

            Dictionary<string, int> YMD = new Dictionary<string, int>();
            int temSpotY = tem.IndexOf("y");
            int temSpotM = tem.IndexOf("m");
            int temSpotD = tem.IndexOf("d");

            YMD.Add("y", temSpotY);
            YMD.Add("m", temSpotM);
            YMD.Add("d", temSpotD);

            string output = "date ";

            var items = YMD.OrderBy(kv => kv.Value).ToList();

            int idx = 0;
            foreach (var i in items)
            {
                if (idx == 0)
                {
                    switch (i.Key)
                    {
                        case "y":
                            output += "{0}";
                            break;
                        case "m":
                            output += "{1}";
                            break;
                        case "d":
                            output += "{2}";
                            break;
                    }
                }
                else
                {
                    switch (i.Key)
                    {
                        case "y":
                            output += "-{0}";
                            break;
                        case "m":
                            output += "-{1}";
                            break;
                        case "d":
                            output += "-{2}";
                            break;
                    }
                }
                idx++;
            }

            return output;
        }

        /// <summary>
        /// Writes a date line and a time line into the batch file, overwriting it whether or not it
        /// exists, then runs the batch and waits for it. Numbers are not padded, so 09:05:07 is
        /// written as time 9:5:7.00.
        /// </summary>
        private void UpdateTime_Bat(DateTime NewDate)
        {
            string apply = GetTheDateFormat();
            if (File.Exists(this.ChangeSystemTimeBatPath))
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(this.ChangeSystemTimeBatPath, false))
                    {
                        // The date template's placeholders take year, month and day, in that
                        // order.
                        sw.WriteLine(apply, NewDate.Year, NewDate.Month, NewDate.Day);
                        sw.WriteLine("time {0}:{1}:{2}.00", NewDate.Hour, NewDate.Minute, NewDate.Second);
                        sw.Close();
                    }
                }
                catch (Exception)
                {

                }
            }
            else
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(this.ChangeSystemTimeBatPath, false))
                    {
                        sw.WriteLine(apply, NewDate.Year, NewDate.Month, NewDate.Day);
                        sw.WriteLine("time {0}:{1}:{2}.00", NewDate.Hour, NewDate.Minute, NewDate.Second);
                        sw.Close();
                    }
                }
                catch (Exception)
                {

                }
            }

            ProcessStartInfo proc = new ProcessStartInfo(this.ChangeSystemTimeBatPath);
            proc.WindowStyle = ProcessWindowStyle.Hidden;
            proc.Verb = "runas";

            try
            {
                DateTime nPre = DateTime.Now;
                watchChangeTime.Reset();
                watchChangeTime.Start();
                Process pro = Process.Start(proc);
                pro.WaitForExit();
                DateTime nAfter = DateTime.Now;
                watchChangeTime.Stop();
                // How far the clock jumped: the wall-clock change minus the time the batch took.
                // Going from 10:00:00 to a new 10:05:00 with a 0.2 s run, DateTime.Now moves 300.2
                // s and the stopwatch 0.2 s, so 300 s is added to the stored offset.
                double diffTimeStamp = (nAfter - nPre).TotalSeconds - (watchChangeTime.ElapsedMilliseconds * 1.0 / 1000);
                updateSysTimebaseFile(diffTimeStamp);
                Console.WriteLine(diffTimeStamp);
            }
            catch (Exception)
            {
            }

            // Setting MinValue first forces the calendar to register a change, so it moves to the
            // new date even when it already showed it.
            ChangeSysTimeCalendar.SelectedDate = DateTime.MinValue;
            ChangeSysTimeCalendar.DisplayDate = DateTime.MinValue;
            ChangeSysTimeCalendar.SelectedDate = NewDate;
            ChangeSysTimeCalendar.DisplayDate = NewDate;
            EventHighlight.Instance.SystemTimeChange = true;
        }

        /// <summary>
        /// Sends a 48-byte client request to port 123 of the first address the name resolves to and
        /// reads the reply into the same buffer. Bytes 40 to 43 hold whole seconds since 1900 and
        /// bytes 44 to 47 the fraction, both big-endian. Any failure, including the five-second
        /// receive timeout, returns the application clock's time instead.
        /// </summary>
        public DateTime GetNetworkTime()
        {
            string ntpServer2 = NTPserverTextbox.Text;
            var ntpData = new byte[48];
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

            try
            {
                var addresses = Dns.GetHostEntry(ntpServer2).AddressList;
                var ipEndPoint = new IPEndPoint(addresses[0], 123);

                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(ipEndPoint);

                    // Stops code hang if NTP is blocked
                    socket.ReceiveTimeout = 5000;

                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                    socket.Close();
                }

                ulong intPart = BitConverter.ToUInt32(ntpData, 40);
                ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                // The fraction counts units of 1/2^32 second, so multiplying by 1000 and dividing
                // by 2^32 gives milliseconds: a fraction of 0x80000000 adds 500 ms.
                var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

                return networkDateTime.ToLocalTime();
            }
            catch
            {
                return DigitalClock.Instance.CurTime;
            }
        }

        

        /// <summary>
        /// Reverses the byte order of the low 32 bits, which on a little-endian machine turns the
        /// big-endian field BitConverter read back into its value: 0x11223344 becomes 0x44332211.
        /// </summary>
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        /// <summary>
        /// After confirmation, an empty server name shows a warning. Otherwise the fetched time is
        /// set through the same batch as a manual change; when the fetch fails, the application
        /// clock's time is set instead.
        /// </summary>
        private void NTPTimeUpdate_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(this.FindResource("ChangeSystemTimeWarningStr").ToString(), "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                if (this.NTPserverTextbox.Text != null && this.NTPserverTextbox.Text != "")
                {
                    DateTime toUpdate = GetNetworkTime();
                    UpdateTime_Bat(toUpdate);
                    UpdateTimeBar(toUpdate);
                    PrintOperatorLog(this.FindResource("NTPServerSetupStr") as string);
                }
                else
                {
                    UIFunctions.WarningWindow(Application.Current.FindResource("PleaseEnterNTPStr") as string);
                }
            }
        }

        /// <summary>
        /// Shows a 24-hour time as 12-hour text. Afternoon hours lose 12 and get two digits, so
        /// 15:07:09 shows 03, 07, 09, PM and noon shows 00 PM. Morning hours are written as they
        /// are, so 9 shows 9 and midnight shows 0 AM.
        /// </summary>
        private void UpdateTimeBar(DateTime dt)
        {
            int Hr = dt.Hour;
            int Min = dt.Minute;
            int Sec = dt.Second;
            if (dt.Hour >= 12)
            {
                if ((dt.Hour - 12).ToString().Length == 1)
                {
                    HrTxt.Text = "0" + (dt.Hour - 12).ToString();
                }
                else
                {
                    HrTxt.Text = (dt.Hour - 12).ToString();
                }
            }
            else
            {
                HrTxt.Text = dt.Hour.ToString();
            }
            if (dt.Minute.ToString().Length == 1)
            {
                MinTxt.Text = "0" + dt.Minute.ToString();
            }
            else
            {
                MinTxt.Text = dt.Minute.ToString();
            }
            if (dt.Second.ToString().Length == 1)
            {
                SecTxt.Text = "0" + dt.Second.ToString();
            }
            else
            {
                SecTxt.Text = dt.Second.ToString();
            }
            if (dt.Hour >= 12)
                AmPmTxt.Text = "PM";
            else
                AmPmTxt.Text = "AM";
        }
        #endregion

        #region NetworkSetting
        /// <summary>
        /// Detaches SetNcardbtn_Click from every button placed directly in the adapter panel.
        /// </summary>
        private void ClearNetCardButtonClick()
        {
            foreach (Object child in NetworkInfoStackPanel.Children)
            {
                if (child is Button)
                {
                    Button bt = child as Button;
                    bt.Click -= SetNcardbtn_Click;
                }
            }
        }

        /// <summary>
        /// Builds a panel for each added or changed item: a name TextBlock followed by a
        /// NetworkConfig for that index, inserted at the top, so panels end up in reverse order of
        /// addition. A changed item gets a new panel rather than an updated one. SetNcardbtn_Click
        /// reads each panel as exactly these two children, and a reset clears every panel.
        /// </summary>
        private void NetworkList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged || e.ListChangedType == ListChangedType.ItemAdded)
            {
                BindingList<NetworkInfo> list = sender as BindingList<NetworkInfo>;
                NetworkInfo node = list[e.NewIndex];

                StackPanel stackPanel = new StackPanel() { };
                TextBlock tb = new TextBlock() { Margin = new System.Windows.Thickness(5, 10, 0, 0), Foreground = new SolidColorBrush(Colors.Black), Text = node.Name };

                stackPanel.Children.Add(tb);

                NetworkConfig nc = new NetworkConfig(e.NewIndex) { Margin = new System.Windows.Thickness(10, 0, 0, 0) };
                nc.SetNetWorkInfo(node);
                stackPanel.Children.Add(nc);

                this.NetworkInfoStackPanel.Children.Insert(0, stackPanel);
            }
            if (e.ListChangedType == ListChangedType.Reset)
            {
                this.NetworkInfoStackPanel.Children.Clear();
            }
        }

        private void NetworkConfig_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private string GetDNSArgument(NetworkConfig nc, string NetName, bool IP_DHCP_Flag)
        {

            string cmnd = null;

            if (nc.MainDNSTextBox.GetIPAddress() == "0.0.0.0" && nc.SecondDNSTextBox.GetIPAddress() == "0.0.0.0")
                return cmnd;

            if (IP_DHCP_Flag) // enable dhcp
            {
                if (nc.EnableAutoDNSCheckBox.IsChecked == true)
                {
                    cmnd += "netsh interface ip set dnsservers \"" + NetName + "\" dhcp";
                    return cmnd;
                }
                else
                {
                    cmnd += "netsh interface ip set dnsservers \"" + NetName + "\" static " + nc.MainDNSTextBox.GetIPAddress() + " primary";
                    if (cmnd != null) cmnd += " && ";
                    cmnd += "netsh interface ip add dns \"" + NetName + "\" " + nc.SecondDNSTextBox.GetIPAddress() + " index=2";
                }

            }
            else
            {
                cmnd += "netsh interface ip set dnsservers \"" + NetName + "\" static " + nc.MainDNSTextBox.GetIPAddress() + " primary";
                if (cmnd != null) cmnd += " && ";
                cmnd += "netsh interface ip add dns \"" + NetName + "\" " + nc.SecondDNSTextBox.GetIPAddress() + " index=2";
            }

            return cmnd;
        }

        /// <summary>
        /// True for null or for text free of quotes, &amp;, |, &lt;, &gt;, ^, %, CR and LF, which
        /// cmd treats specially or as line ends inside the batch line.
        /// </summary>
        private static bool IsSafeCommandValue(string value)
        {
            return value == null || value.IndexOfAny(new char[] { '"', '&', '|', '<', '>', '^', '%', '\r', '\n' }) < 0;
        }

        /// <summary>
        /// Walks every adapter panel and starts one batch per adapter. A panel whose name or any
        /// address contains a character rejected by IsSafeCommandValue is skipped without a
        /// message. After the walk, the change is logged and the stream server restarted, even when
        /// every panel was skipped or showed a warning.
        /// </summary>
        public void SetNcardbtn_Click(object sender, RoutedEventArgs e)
        {
            UIElementCollection elements = this.NetworkInfoStackPanel.Children;

            for (int i = 0; i < elements.Count; i++)
            {
                StackPanel stackPanel = elements[i] as StackPanel;
                TextBlock n = stackPanel.Children[0] as TextBlock;

                NetworkConfig nc = stackPanel.Children[1] as NetworkConfig;
                string NetName = n.Text;

                if (!IsSafeCommandValue(NetName) || !IsSafeCommandValue(nc.IPAddressTextBox.GetIPAddress()) || !IsSafeCommandValue(nc.SubnetMaskTextBox.GetIPAddress()) ||
                    !IsSafeCommandValue(nc.DefaultGatewayTextBox.GetIPAddress()) || !IsSafeCommandValue(nc.MainDNSTextBox.GetIPAddress()) || !IsSafeCommandValue(nc.SecondDNSTextBox.GetIPAddress()))
                    continue;

                if (nc.EnableDHCPCheckBox.IsChecked == true)
                {
                    // DHCP address plus the DNS command when there is one; a null DNS argument
                    // adds nothing, because concatenating null gives an empty string.
                    string argument = String.Format("netsh interface ip set address name=\"{0}\" {1}", NetName, "dhcp");

                    string dns_argument = GetDNSArgument(nc, NetName, nc.EnableDHCPCheckBox.IsChecked.Value);
                    SetNetworkProcessStart(argument + ((dns_argument != null) ? " && " : "") + dns_argument);
                }
                else//static ip
                {
                    // Slots 0 and 1 become empty strings when the IP or the mask is missing, and
                    // slot 2 becomes none when the gateway is missing; null means the value is
                    // present.
                    List<string> args = new List<string> { null, null, null };

                    GetIPArguments(eNetworkInfoType.IP, nc, args);

                    //apply static ip and dns, check if subnetmask and local IP are there
                    if (args[0] == null && args[1] == null)
                    {
                        // Static address with its mask, followed by either none for no gateway or
                        // the gateway with metric 1.
                        string argument = String.Format("netsh interface ip set address name=\"{0}\" {1} {2} {3}", NetName, "static", nc.IPAddressTextBox.GetIPAddress(), nc.SubnetMaskTextBox.GetIPAddress());
                        if (args[2] == "none")
                        {
                            argument += " none";
                        }
                        else
                        {
                            argument += " " + nc.DefaultGatewayTextBox.GetIPAddress() + " 1";
                        }

                        string dns_argument = GetDNSArgument(nc, NetName, nc.EnableDHCPCheckBox.IsChecked.Value);
                        SetNetworkProcessStart(argument + ((dns_argument != null) ? " && " : "") + dns_argument);
                    }
                    else if (args[0] != null || args[1] != null)
                    {
                        // Names each missing field; with both missing, the list reads IP address,
                        // Submask.
                        string missingInput = "";
                        if (args[0] == "")
                        {
                            missingInput += " IP address";
                        }
                        if (args[1] == "")
                        {
                            missingInput += (missingInput != "" ? "," : "") + " Submask";
                        }

                        ShowWaringWindow_IPAddress(missingInput);
                    }
                }
            }

            this.PrintOperatorLog(this.FindResource("NetworkCardItemChangedStr") as string);

            try
            {
                RestartRTSPServer(554, 0);
            }
            catch { }
        }

       
        /// <summary>
        /// StreamWriter writes UTF-8 by default, so the batch first switches the console code page
        /// to 65001 and cmd reads the following line as UTF-8. The shell launches it with the runas
        /// verb, and the call does not wait for the batch to finish.
        /// </summary>
        private void SetNetworkProcessStart(string argument)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(this.ChangeNetWorkBatPath, false))
                {
                    sw.WriteLine("chcp 65001");
                    sw.WriteLine(argument);
                    sw.Close();
                }
            }
            catch (Exception)
            {

            }
            ProcessStartInfo proc = new ProcessStartInfo(this.ChangeNetWorkBatPath);
            proc.WindowStyle = ProcessWindowStyle.Hidden;
            proc.CreateNoWindow = true;
            proc.UseShellExecute = true;
            proc.Verb = "runas";
            try
            {
                using (Process pro = new Process())
                {
                    pro.StartInfo = proc;
                    pro.Start();
                }
            }
            catch (Exception)
            {

            }
        }

        enum eNetworkInfoType { IP, DNS }
        /// <summary>
        /// Marks missing fields in args. An IP or mask box that reads null, an empty string or
        /// three dots gets an empty string, and such a gateway gets none. The DNS case does
        /// nothing.
        /// </summary>
        private void GetIPArguments(eNetworkInfoType war, NetworkConfig nc, List<string> args)
        {
            switch (war)
            {
                case eNetworkInfoType.IP:
                    {
                        //subnet mask cannot be null, or local ip
                        if (nc.IPAddressTextBox.GetIPAddress() == null || nc.IPAddressTextBox.GetIPAddress() == "" || nc.IPAddressTextBox.GetIPAddress() == "...")
                        {
                            args[0] = "";
                        }
                        if (nc.SubnetMaskTextBox.GetIPAddress() == null || nc.SubnetMaskTextBox.GetIPAddress() == "" || nc.SubnetMaskTextBox.GetIPAddress() == "...")
                        {
                            args[1] = "";
                        }
                        //check if default gateway is none, otherwise add
                        if (nc.DefaultGatewayTextBox.GetIPAddress() == null || nc.DefaultGatewayTextBox.GetIPAddress() == "" || nc.DefaultGatewayTextBox.GetIPAddress() == "...")
                        {
                            args[2] = "none";
                        }
                        break;
                    }
                case eNetworkInfoType.DNS:

                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Modal message with only an OK button, naming the missing fields.
        /// </summary>
        private void ShowWaringWindow_IPAddress(string missingInput)
        {
            CustomizeMessageBox wWindow = new CustomizeMessageBox("Icon.ico", null)
            {
                ImageIconGrid = { Visibility = Visibility.Collapsed },
                ButtonPanel = { HorizontalAlignment = System.Windows.HorizontalAlignment.Center },
                OkButton = { Width = 90, Content = "OK", IsDefault = false },
                CancelButton = { Width = 90, Visibility = Visibility.Collapsed, IsDefault = true },
                MessageText = { Visibility = Visibility.Visible, Text = "Please enter " + missingInput + "." }
            };
            bool? result = wWindow.ShowDialog();
        }
        #endregion

        #region log/SummerTime
        public ICollectionView DSTDay_CollectionView { get; set; }
        private void DSTComboboxSetup()
        {
           
        }

        private void DSTMonthSelection_changed(object sender, SelectionChangedEventArgs e)
        {
        }
        
        #endregion

        #region SMTPconfig

        /// <summary>
        /// Copies the loaded JSON values into the e-mail boxes. The provider index goes first
        /// because changing it resets the other boxes. The stored password bytes are decoded as
        /// ASCII. Channel flags are copied only for indexes both arrays share, so a shorter stored
        /// list leaves the later channels unchanged.
        /// </summary>
        private void SMTPSettingsFromJSON()
        {
            SMTPCombobox.SelectedIndex = SmtplayoutConfig.SMTPServerIdx;
            Account_TextBox.Text = SmtplayoutConfig.SMTPAccount;
            ServerSite_TextBox.Text = SmtplayoutConfig.SMTPServerSite;
            Port_TextBox.Text = SmtplayoutConfig.SMTPPort;
            SSLcheckBox.IsChecked = SmtplayoutConfig.bIsSSL;
            if (SmtplayoutConfig.Encodingbytes != null)
            {
                System.Text.Encoding enc = System.Text.Encoding.ASCII;
                PasswordBox_pwb.Password = enc.GetString(SmtplayoutConfig.Encodingbytes);
            }
            else
                PasswordBox_pwb.Password = "";

            EmailAddress_TextBox.Text = SmtplayoutConfig.SMTPEmailAddress;

            for (int i = 0; i < this.EmailChannelChecked.Length; i++)
            {
                if (i < SmtplayoutConfig.EmailNotificationCB.Length)
                    this.EmailChannelChecked[i] = SmtplayoutConfig.EmailNotificationCB[i];
            }
        }

        /// <summary>
        /// Walks each Grid inside gInner and sets its check boxes in order from
        /// EmailChannelChecked, one index per box across all grids, then hooks EventCH_UnChecked to
        /// each box.
        /// </summary>
        public void EnableCheckboxes()
        {

            int i = 0;
            foreach (object child in gInner.Children)
            {
                if (child is Grid)
                {
                    Grid grid = child as Grid;

                    foreach (CheckBox cb in grid.Children)
                    {
                        if (this.EmailChannelChecked[i])
                            cb.IsChecked = true;
                        else
                            cb.IsChecked = false;

                        cb.Unchecked += EventCH_UnChecked;

                        i++;
                    }
                }
            }
        }
        /// <summary>
        /// Creates the default list of UIViewNum labels, CH01 to CH09 and then CH10 onwards, when
        /// none exists, then matches it to the camera count. With 16 views and 20 cameras it adds
        /// CH17 to CH20 and grows EmailChannelChecked to 20 with false. If cameras later drop to
        /// 18, it removes 20 minus the larger of 18 and 16, which is two labels, and shrinks the
        /// array to 18. The check flags are copied in only when the list holds exactly UIViewNum
        /// labels.
        /// </summary>
        public void SetEmailBoxStatusList()
        {
            if (EmailBox.EmailStatus_List == null || EmailBox.EmailStatus_List.Count == 0)
            {
                EmailBox.EmailStatus_List = new ObservableCollection<EmailBoxStaus>();
                for (int i=1;i<=MainWindow.UIViewNum;i++)
                {
                    if (i < 10)
                    {
                        EmailBox.EmailStatus_List.Add(new EmailBoxStaus("CH0" + i.ToString(), false));
                    }
                    else
                    {
                        EmailBox.EmailStatus_List.Add(new EmailBoxStaus("CH" + i.ToString(), false));
                    }
                }
            }

            int totalcamcount = ViewConfig.Instance.GetTotalCamCount();
            if (totalcamcount > MainWindow.UIViewNum && totalcamcount > EmailBox.EmailStatus_List.Count)//add
            {
                Array.Resize(ref this.EmailChannelChecked, totalcamcount);
                for (int i = EmailBox.EmailStatus_List.Count + 1; i <= totalcamcount; i++)
                {
                    EmailBox.EmailStatus_List.Add(new EmailBoxStaus("CH" + (i).ToString(), false));
                    this.EmailChannelChecked[i - 1] = false;
                }
            }
            else if (EmailBox.EmailStatus_List.Count > totalcamcount && EmailBox.EmailStatus_List.Count > MainWindow.UIViewNum)//remove
            {
                int totalcount = EmailBox.EmailStatus_List.Count - Math.Max(totalcamcount, MainWindow.UIViewNum);
                for (int i = 0; i < totalcount; i++)
                    EmailBox.EmailStatus_List.RemoveAt(EmailBox.EmailStatus_List.Count - 1);
                Array.Resize(ref this.EmailChannelChecked, Math.Max(totalcamcount, MainWindow.UIViewNum));
            }
            else if (EmailBox.EmailStatus_List.Count == MainWindow.UIViewNum)       //only modify checked status
            {
                for (int i = 0; i < MainWindow.UIViewNum; i++)
                {
                    EmailBox.EmailStatus_List[i].BoxChecked = this.EmailChannelChecked[i];
                }
            }

            (gInner.Children[0] as EmailBox).SetEmail_dg_ItemsSource();
        }
        #endregion

        /// <summary>
        /// Starts the e-mail page on the first provider with its server, port 465 and SSL, and
        /// clears every channel. The static mail callback is created once for all instances, before
        /// the native mail sender is created.
        /// </summary>
        void EmailControlsSetup()
        {
            List<string> items = new List<string>();

            items.Add("Gmail");
            items.Add("Yahoo Mail");
            items.Add("Custom");
            SMTPCombobox.ItemsSource = items;
            SMTPCombobox.SelectedIndex = 0;

            ServerSite_TextBox.Text = "smtp.gmail.com";
            Port_TextBox.Text = "465";
            SSLcheckBox.IsChecked = true;

            for (int i = 0; i < this.EmailChannelChecked.Length; i++)
            {
                this.EmailChannelChecked[i] = false;
            }

            if (sendmail_callback == null)
            {
                sendmail_callback = new CMSSDK.SENDMAIL_CALLBACK(SendMailCallback);
            }
            
            try
            {
                CreateMailSender();
            }
            catch (Exception)
            {
                Console.WriteLine("CreateMailSender Exception");
            }
            InitialDataGridMailBoxDynamic();
        }


        #region SendMail
        /// <summary>
        /// The EmailBox becomes the first child of gInner, which SetEmailBoxStatusList reads as
        /// Children[0].
        /// </summary>
        private void InitialDataGridMailBoxDynamic()
        {
            EmailBox mailBox = new EmailBox();
            gInner.Children.Add(mailBox);
        }
        /// <summary>
        /// Builds eight rows of check boxes, eight per row up to 64 views or sixteen beyond that,
        /// plus a last row holding the select and unselect buttons. Boxes are labelled with a space
        /// before one-digit numbers, so 7 gives CH 7, and boxes numbered past UIViewNum are
        /// disabled.
        /// </summary>
        private void InitCheckboxesDynamic()
        {
            int rows = 8;
            int cols = 8;
            double colwidth = 45;
            double rowwidth = 75;

            if (MainWindow.UIViewNum <= 64)
            {
                rows = 8;
                cols = 8;
                colwidth = 45;
                rowwidth = 75;
            }
            else
            {
                rows = 8;
                cols = 16;
                colwidth = 45;
                rowwidth = 65;
            }

            int counter = 1;
            for (int i = 0; i <= rows; i++)
            {
                if (i != rows)
                {
                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(colwidth);
                    gInner.RowDefinitions.Add(row);

                    Grid innergrid = new Grid();

                    for (int j = 0; j < cols; j++)
                    {
                        ColumnDefinition col = new ColumnDefinition();
                        col.Width = new GridLength(rowwidth);
                        innergrid.ColumnDefinitions.Add(col);

                        CheckBox cb = new CheckBox() { Content = " CH" + ((counter < 10) ? " " + counter.ToString() : counter.ToString()), Margin = j == 0 ? new System.Windows.Thickness(0, 0, 0, 0) : new System.Windows.Thickness(5, 0, 0, 0) };
                        cb.IsEnabled = counter > MainWindow.UIViewNum ? false : true;
                        cb.Checked += EventCH_Checked;
                        innergrid.Children.Add(cb);

                        Grid.SetColumn(cb, j);
                        counter++;
                    }
                    gInner.Children.Add(innergrid);
                    Grid.SetRow(innergrid, i);
                }
                else if (i == rows)
                {
                    RowDefinition row = new RowDefinition();
                    row.Height = new GridLength(60);
                    gInner.RowDefinitions.Add(row);
                    StackPanel sp = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
                    sp.Visibility = System.Windows.Visibility.Visible;
                    Button selectAllButton = new Button() { Content = "Select All", Width = 100, Height = 25, Margin = new System.Windows.Thickness(0,0,15,0)};
                    selectAllButton.Click += new RoutedEventHandler(SelectAllCB);
                    Button unselectAllButton = new Button() { Content = "UnSelect All", Width = 100, Height = 25, Margin = new System.Windows.Thickness(6, 0, 15, 0) };
                    unselectAllButton.Click += new RoutedEventHandler(UnSelectAllCB);
                    sp.Children.Add(selectAllButton);
                    sp.Children.Add(unselectAllButton);
                    gInner.Children.Add(sp);
                    Grid.SetRow(sp, 8);
                }
            }
        }

        /// <summary>
        /// Indexes 0 and 1 fill the server, port 465 and SSL and lock those boxes against clicks;
        /// index 1 also seeds the account with its provider suffix. Index 2 clears everything and
        /// unlocks the boxes. Every change clears the password.
        /// </summary>
        private void SMTP_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (SMTPCombobox.SelectedIndex)
            {
                case 0://GMAIL
                    ServerSite_TextBox.Text = "smtp.gmail.com";
                    ServerSite_TextBox.IsHitTestVisible = false;
                    Port_TextBox.Text = "465";
                    Port_TextBox.IsHitTestVisible = false;
                    Account_TextBox.Text = "";
                    PasswordBox_pwb.Password = "";
                    SSLcheckBox.IsChecked = true;
                    SSLcheckBox.IsHitTestVisible = false;
                    break;
                case 1://YAHOO
                    ServerSite_TextBox.Text = "smtp.mail.yahoo.com";
                    ServerSite_TextBox.IsHitTestVisible = false;
                    Port_TextBox.Text = "465";
                    Port_TextBox.IsHitTestVisible = false;
                    PasswordBox_pwb.Password = "";
                    Account_TextBox.Text = "@yahoo.com";
                    SSLcheckBox.IsChecked = true;
                    SSLcheckBox.IsHitTestVisible = false;
                    break;
                case 2://CUSTOM
                    ServerSite_TextBox.Text = "";
                    Port_TextBox.Text = "";
                    PasswordBox_pwb.Password = "";
                    Account_TextBox.Text = "";
                    SSLcheckBox.IsChecked = false;
                    SSLcheckBox.IsHitTestVisible = true;
                    ServerSite_TextBox.IsHitTestVisible = true;
                    Port_TextBox.IsHitTestVisible = true;
                    break;
            }
        }

        /// <summary>
        /// Sends with the values in the boxes, not the saved file. Each string is copied to
        /// unmanaged memory, handed to SendMail with the static callback, and freed in the finally
        /// block whether or not the call throws. The result arrives later through SendMailCallback.
        /// </summary>
        private void SendEventNotificationMail(string mSubject, string mContent)
        {
            stSendMailInfo info = new stSendMailInfo();
            info.sSubject = Marshal.StringToHGlobalAuto(mSubject);
            info.sMailMessage = Marshal.StringToHGlobalAuto(mContent);
            info.sSMTPPort = Marshal.StringToHGlobalAuto(this.Port_TextBox.Text);
            info.sSMTPAccount = Marshal.StringToHGlobalAuto(this.Account_TextBox.Text);
            info.sSMTPPassWord = Marshal.StringToHGlobalAuto(this.PasswordBox_pwb.Password);
            info.sSMTPServer = Marshal.StringToHGlobalAuto(this.ServerSite_TextBox.Text);
            info.sEmail = Marshal.StringToHGlobalAuto(this.EmailAddress_TextBox.Text);
            info.bEmailSSL = this.SSLcheckBox.IsChecked.Value;

            IntPtr pParam=new IntPtr(8888);
            try
            {
                SendMail(ref info, pParam, sendmail_callback);
            }
            catch (Exception)
            {
                Console.WriteLine("SendMail Exception");
            }
            finally
            {
                foreach (IntPtr p in new[] { info.sSubject, info.sMailMessage, info.sSMTPPort, info.sSMTPAccount, info.sSMTPPassWord, info.sSMTPServer, info.sEmail })
                    Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Static, so one delegate serves every call and stays referenced for as long as the native
        /// side may call it.
        /// </summary>
        private static CMSSDK.SENDMAIL_CALLBACK sendmail_callback = null;

        /// <summary>
        /// Queues the result onto the UI thread without waiting, since the native side may call
        /// from another thread.
        /// </summary>
        public static void SendMailCallback(IntPtr pParam, int iSendResult)
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                performSendMailCallback(pParam, iSendResult);
            }), null);
        }

        public static void performSendMailCallback(IntPtr pParam, int iSendResult)
        {
        }
        #endregion

        /// <summary>
        /// Maps a box to its channel as the row grid's position times the boxes per row, plus the
        /// column. With eight per row, the third box of the second row gives 1 × 8 + 2 = 10, the
        /// eleventh channel.
        /// </summary>
        public void EventCH_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            Grid currentGrid = VisualTreeHelper.GetParent(checkbox) as Grid;
            Grid parentGrid = VisualTreeHelper.GetParent(currentGrid) as Grid;

            int checkboxindex = currentGrid.Children.IndexOf(checkbox);
            int gridindex = parentGrid.Children.IndexOf(currentGrid);

            this.EmailChannelChecked[gridindex * currentGrid.Children.Count + checkboxindex] = true;
        }
        private void EventCH_UnChecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            Grid currentGrid = VisualTreeHelper.GetParent(checkbox) as Grid;
            Grid parentGrid = VisualTreeHelper.GetParent(currentGrid) as Grid;

            int checkboxindex = currentGrid.Children.IndexOf(checkbox);
            int gridindex = parentGrid.Children.IndexOf(currentGrid);

            this.EmailChannelChecked[gridindex * currentGrid.Children.Count + checkboxindex] = false;
        }

        /// <summary>
        /// Checks the account, password and address boxes and names every empty one in a single
        /// warning, joined by commas. At least one channel must also be checked. Apply then sets
        /// ApplyEmailNotification and logs; the box values reach SMTPLayout.json when focus leaves
        /// the tab.
        /// </summary>
        private void EmailApply_Click(object sender, RoutedEventArgs e)//Write down channels, smtp, account
        {
            List<bool> hasDefault = new List<bool>();
            hasDefault.Add(false);
            hasDefault.Add(false);
            hasDefault.Add(false);
            string PleaseEnterString = Application.Current.FindResource("PleaseEnterStr") as string;
            if (Account_TextBox.Text == "")
            {
                hasDefault[0] = true;
            }
            if (PasswordBox_pwb.Password == "")
            {
                hasDefault[1] = true;
            }
            if (EmailAddress_TextBox.Text == "")
            {
                hasDefault[2] = true;
            }
            if (hasDefault[0] == true)
            {
                PleaseEnterString = PleaseEnterString + Application.Current.FindResource("AccountManagementStr");
            }
            if (hasDefault[1] == true)
            {
                if (hasDefault[0] == true)
                {
                    PleaseEnterString = PleaseEnterString + ", ";
                }
                PleaseEnterString = PleaseEnterString  + Application.Current.FindResource("PasswordStr");
            }
            if (hasDefault[2] == true)
            {
                if (hasDefault[0] == true || hasDefault[1] == true)
                {
                    PleaseEnterString = PleaseEnterString + ", ";
                }
                PleaseEnterString = PleaseEnterString + Application.Current.FindResource("EmailAddressStr");
            }
            PleaseEnterString = PleaseEnterString + ".";
            if (hasDefault[0] == true || hasDefault[1] == true || hasDefault[2] == true)
            {
                UIFunctions.WarningWindow(PleaseEnterString);
                return;
            }

            bool hasNoCheck = true;
            for (int i = 0; i < this.EmailChannelChecked.Length;i++ )
            {
                if (this.EmailChannelChecked[i])
                {
                    hasNoCheck = false;
                }
            }
            if (hasNoCheck)
            {
                UIFunctions.WarningWindow(Application.Current.FindResource("PleaseSelChannelStr") as string);
                return;
            }
            this.ApplyEmailNotification = true;
            UIFunctions.WarningWindow(Application.Current.FindResource("EmailNotifyStr") as string);
            PrintOperatorLog(this.FindResource("EmailNotificationTriggeredStr") as string);

        }
        /// <summary>
        /// Clears ApplyEmailNotification and logs the cancel.
        /// </summary>
        public void EmailCancel_Click(object sender, RoutedEventArgs e)
        {
            bool flag = false;
            if (flag == true && this.ApplyEmailNotification == true)
            UIFunctions.WarningWindow(Application.Current.FindResource("EmailNotifyStopsStr") as string);
            this.ApplyEmailNotification = false;
            PrintOperatorLog(this.FindResource("EmailNotificationCancelStr") as string);
        }


        /// <summary>
        /// Set by Apply and cleared by Cancel.
        /// </summary>
        public bool ApplyEmailNotification;

        /// <summary>
        /// Only enabled boxes change. Each change goes through the boxes' Checked or Unchecked
        /// handlers, which update EmailChannelChecked.
        /// </summary>
        private void SelectAllCB(object sender, RoutedEventArgs e)
        {
            foreach (object child in gInner.Children)
            {
                if (child is Grid)
                {
                    Grid grid = child as Grid;

                    foreach (CheckBox cb in grid.Children)
                    {
                        if (cb.IsEnabled)
                            cb.IsChecked = true;
                    }
                }
            }
        }
        private void UnSelectAllCB(object sender, RoutedEventArgs e)
        {
            foreach (object child in gInner.Children)
            {
                if (child is Grid)
                {
                    Grid grid = child as Grid;

                    foreach (CheckBox cb in grid.Children)
                    {
                        if (cb.IsEnabled)
                            cb.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// For provider index 1, an account that ends with a dot or with a provider domain gets a
        /// warning listing sample address forms.
        /// </summary>
        private void Account_TextboxLostFocus(object sender, RoutedEventArgs e)
        {
            if (SMTPCombobox.SelectedIndex == 1 && Account_TextBox.Text.Length > 0 && (Account_TextBox.Text[Account_TextBox.Text.Length - 1] == '.' || Account_TextBox.Text.EndsWith("@yahoo.com") || Account_TextBox.Text.EndsWith("@ymail.com")))      //yahoo
            {
                    string WaringMessage = Application.Current.FindResource("YahooAccountWarnStr") as string;
                    string emailEx = "\n\texample.user@yahoo.com.xx\n\texample.user@yahoo.com\n\texample.user@ymail.com";
                    UIFunctions.WarningWindow(WaringMessage + emailEx);
            }
        }
            
        /// <summary>
        /// chIdx is zero-based and shown one higher: an alarm on channel 0 gives Camera
        /// CH1:[Alarm], and every other event type is labelled Motion. Mail goes out only when that
        /// channel is checked.
        /// </summary>
        public void EventNotification(int chIdx, CMSSDK.EVENT_TYPE type, string CamTypeStr)
        {
            if (EmailChannelChecked[chIdx])
            {
                string subject = CamTypeStr + " Event Notification [ Importance : High ]";
                string alarminfo = "An event has been triggered on " + CamTypeStr + " at " + VMS.CustomizeUtility.DigitalClock.Instance.CurTime.ToString("yyyy/MM/dd HH:mm:ss") + "\n";
                string CH0 = "Camera CH" + (chIdx + 1).ToString() + ":[" + (type == CMSSDK.EVENT_TYPE.EVENT_TYPE_ALARM ? "Alarm" : "Motion") + "]";
                string content = alarminfo + CH0 + "\nPlease check your " + CamTypeStr + " to confirm the alarm and take appropriate actions.";
                SendEventNotificationMail(subject, content);
            }
        }

        /// <summary>
        /// Clears every channel flag and redraws the check boxes.
        /// </summary>
        public void ResetEmailCheckBoxes()
        {
            for (int i = 0; i < this.EmailChannelChecked.Length; i++)
            {
                this.EmailChannelChecked[i] = false;
            }

            EnableCheckboxes();
        }

        /// <summary>
        /// Clears the flag of each channel in the site, using the IndStreamServer of the channel
        /// that GetChIdx points to, then redraws.
        /// </summary>
        public void ResetEmailCheckBoxes(SiteInfo site)
        {
            foreach (var ch in site.ChannelList)
            {
                this.EmailChannelChecked[site.ChannelList[ch.GetChIdx()].IndStreamServer] = false;
            }

            EnableCheckboxes();
        }

        #region LoadSetting

        /// <summary>
        /// Returns false only when the file is missing. Fields found in the file are written onto
        /// the existing object, and a parse error is not caught here.
        /// </summary>
        private bool ReadJasonSMTPLayoutConfig()
        {
            if (!System.IO.File.Exists(this.sLayoutPath))
                return false;

            if (this.SmtplayoutConfig == null)
                this.SmtplayoutConfig = new SMTPLayoutConfig();

            fastJSON.JSON.FillObject(this.SmtplayoutConfig, System.IO.File.ReadAllText(this.sLayoutPath));

            return true;
        }

        /// <summary>
        /// Registers with the stored DDNS provider without touching the boxes. It reads DDNS.json
        /// into a fresh object, decodes the ASCII password bytes, and under DDNSConfigLock calls
        /// the native routine chosen by the server index, passing a fixed domain string instead of
        /// the stored domain. Nothing is sent unless DDNS is enabled and a domain name is stored,
        /// and each unmanaged string is freed after the call.
        /// </summary>
        public void DDNS_Update()
        {
            if (!System.IO.File.Exists(this.sDDNSConfigPath))
                return;

            DDNSConfig ddnsconfig = new DDNSConfig();
            // The file is read on each call, so box values not yet saved are not used.
            fastJSON.JSON.FillObject(ddnsconfig, System.IO.File.ReadAllText(MainWindow.sSettingFolder + "\\DDNS.json"));
            string pwd = "";
            string domaintype = "NOCALLBACK";
            if (ddnsconfig.Encodingbytes != null)
            {
                System.Text.Encoding enc = System.Text.Encoding.ASCII;
                pwd = enc.GetString(ddnsconfig.Encodingbytes);
            }

            lock (DDNSConfigLock)
            {
                if (ddnsconfig.bIsEnabled == true && ddnsconfig.DDNSDomainName.Length > 0)
                {
                    IntPtr HostName = Marshal.StringToHGlobalAnsi(ddnsconfig.DDNSHostName);
                    IntPtr UserName = Marshal.StringToHGlobalAnsi(ddnsconfig.DDNSUserName);
                    IntPtr Password = Marshal.StringToHGlobalAnsi(pwd);
                    IntPtr DomainName = Marshal.StringToHGlobalAnsi(domaintype);
                    switch (ddnsconfig.DDNSServerName)
                    {
                        case 0:
                            try
                            {
                                DDNSChangeIP(HostName, UserName, Password, DomainName, Convert.ToInt32(ddnsconfig.DDNSPort));
                            }
                            catch { }
                            break;
                        case 1:
                            try
                            {
                                DDNSNoIP(HostName, UserName, Password, DomainName, Convert.ToInt32(ddnsconfig.DDNSPort));
                            }
                            catch { }
                            break;
                        default:
                            break;
                    }
                    if (HostName != IntPtr.Zero)
                        Marshal.FreeHGlobal(HostName);

                    if (UserName != IntPtr.Zero)
                        Marshal.FreeHGlobal(UserName);

                    if (Password != IntPtr.Zero)
                        Marshal.FreeHGlobal(Password);

                    if (DomainName != IntPtr.Zero)
                        Marshal.FreeHGlobal(DomainName);
                }
            }
        }

        #endregion

        #region DDNS
        /// <summary>
        /// Copies the loaded settings into the DDNS boxes, decoding the stored password bytes as
        /// ASCII.
        /// </summary>
        private void DDNSFromJSON()
        {
            DDNSEanbleBox.IsChecked = this.DDNSConfig.bIsEnabled;
            DDNSServerNameCombo.SelectedIndex = this.DDNSConfig.DDNSServerName;
            DDNSHostNameTB.Text = this.DDNSConfig.DDNSHostName;
            DDNSUserNameTB.Text = this.DDNSConfig.DDNSUserName;
            DDNSPortTb.Text = this.DDNSConfig.DDNSPort.ToString();
            DDNSDomainNameTB.Text = this.DDNSConfig.DDNSDomainName;
            if (this.DDNSConfig.Encodingbytes != null)
            {
                System.Text.Encoding enc = System.Text.Encoding.ASCII;
                DDNSPasswordTB.Password = enc.GetString(this.DDNSConfig.Encodingbytes);
            }
            else
                DDNSPasswordTB.Password = "";
        }

        /// <summary>
        /// When DDNS is enabled, the controls are disabled until DDNSUpdateDelegate re-enables
        /// them, and the native call for the chosen server index runs with the box values; other
        /// indexes send nothing. The settings are saved whether or not DDNS is enabled.
        /// </summary>
        private void DDNSApply_Click(object sender, RoutedEventArgs e)//Write DDNS.json
        {
            lock (DDNSConfigLock)
            {
                if (DDNSEanbleBox.IsChecked == true)
                {
                    DisableDDNSUI();

                    IntPtr HostName = Marshal.StringToHGlobalAnsi(DDNSHostNameTB.Text);
                    IntPtr UserName = Marshal.StringToHGlobalAnsi(DDNSUserNameTB.Text);
                    IntPtr Password = Marshal.StringToHGlobalAnsi(DDNSPasswordTB.Password);
                    IntPtr DomainName = Marshal.StringToHGlobalAnsi(DDNSDomainNameTB.Text);

                    switch (DDNSServerNameCombo.SelectedIndex)
                    {
                        case 0:
                            try
                            {
                                DDNSChangeIP(HostName, UserName, Password, DomainName, Convert.ToInt32(DDNSPortTb.Text));
                            }
                            catch { }
                            break;
                        case 1:
                            try
                            {
                                DDNSNoIP(HostName, UserName, Password, DomainName, Convert.ToInt32(DDNSPortTb.Text));
                            }
                            catch { }
                            break;
                        default:
                            break;
                    }

                    if (HostName != IntPtr.Zero)
                        Marshal.FreeHGlobal(HostName);

                    if (UserName != IntPtr.Zero)
                        Marshal.FreeHGlobal(UserName);

                    if (Password != IntPtr.Zero)
                        Marshal.FreeHGlobal(Password);

                    if (DomainName != IntPtr.Zero)
                        Marshal.FreeHGlobal(DomainName);
                }

                this.DDNSConfig.Save(this.sDDNSConfigPath, this);
            }
        }

        /// <summary>
        /// Returns false only when the file is missing. An empty display-name list gets the two
        /// provider names, in the order of server indexes 0 and 1.
        /// </summary>
        private bool ReadJasonDDNSConfig()
        {
            if (!System.IO.File.Exists(this.sDDNSConfigPath))
                return false;

            if (this.DDNSConfig == null)
                this.DDNSConfig = new DDNSConfig();

            fastJSON.JSON.FillObject(this.DDNSConfig, System.IO.File.ReadAllText(this.sDDNSConfigPath));

            if (this.DDNSConfig.DDNSDisplayTypeString.Count == 0)
            {
                this.DDNSConfig.DDNSDisplayTypeString.Add("ChangeIP");
                this.DDNSConfig.DDNSDisplayTypeString.Add("no-ip");
            }

            return true;
        }

        /// <summary>
        /// The port and domain boxes are not changed here.
        /// </summary>
        private void DisableDDNSUI()
        {
            DDNSEanbleBox.IsEnabled = false;
            DDNSServerNameCombo.IsEnabled = false;
            DDNSHostNameTB.IsEnabled = false;
            DDNSUserNameTB.IsEnabled = false;
            DDNSPasswordTB.IsEnabled = false;
        }

        private void EnableDDNSUI()
        {
            DDNSEanbleBox.IsEnabled = true;
            DDNSServerNameCombo.IsEnabled = true;
            DDNSHostNameTB.IsEnabled = true;
            DDNSUserNameTB.IsEnabled = true;
            DDNSPasswordTB.IsEnabled = true;
        }
        #endregion

        /// <summary>
        /// Writes a settings-tab entry to the operator log with -- in each unused column.
        /// </summary>
        public void PrintOperatorLog(string sAction)
        {
            string sEmpty = "--";
            VMS.VMSLog.Instance.AddOperatorLogItem(eTabName.VMSConfig, sEmpty, sEmpty, sAction, false, sEmpty, false);
        }

        #region UserManagement

        public ObservableCollection<User> UserAccountList { get; set; }

        bool UserManagement_initialed = false;
        /// <summary>
        /// Rebuilds the grid's list from the shared user list on every load. The grid height grows
        /// only once, by the user count less two rows, so five users add three rows of 35 pixels.
        /// The tab shows only for an administrator.
        /// </summary>
        private void UserManagement_Loaded(object sender, RoutedEventArgs e)
        {
            if (UserManagement.Instance.userList == null)
                return;

            UserAccountList = new ObservableCollection<User>(UserManagement.Instance.userList);
            AccountGridView.ItemsSource = UserAccountList;

            if (UserManagement_initialed == false)
            {
                Instance.Change_AccountGridViewHeight(UserAccountList.Count - 2);
                UserManagement_initialed = true;
            }

            if (UserManagement.Instance.CurrentAccount._Type == UserType.Admin)
            {
                (sender as TabItem).Visibility = Visibility.Visible;
            }
            else
            {
                (sender as TabItem).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// After the checks, the account is removed from the native side, from the shared list by
        /// account name and from the grid. Then the list is saved and the remote side reloaded.
        /// </summary>
        private void AccountDelete_Click(object sender, RoutedEventArgs e)
        {
            if (AccountGridView.SelectedIndex == -1)
            {
                UIFunctions.WarningWindow((string)Application.Current.FindResource("SelectAccountWarnStr"));
                return;
            }
            User wow = AccountGridView.SelectedItem as User;
            // The built-in accounts stay: Admin, and Guest, whose rights the login fixes and to
            // whom LoginControl falls back.
            if (wow._Type == UserType.Admin || wow._Type == UserType.Guest)
            {
                UIFunctions.WarningWindow((string)Application.Current.FindResource("CantDeleteThisAccStr"));
                return;
            }

            UserManagement.Instance.CMSSDK_DeleteAcount(UserManagement.Instance.TransferData(wow));
            UserManagement.Instance.userList.RemoveAll(u => u.Account == wow.Account);
            UserAccountList.Remove(wow);
            Instance.Change_AccountGridViewHeight(-1);

            UserManagement.Instance.SaveUserAccounts();
            UserManagement.Instance.UpdateRemoteConfig();
            MainWindow.ReloadRemoteWeb();
        }

        /// <summary>
        /// Only checks that a row is chosen; ChangeAccountWindow opens without being given that
        /// row.
        /// </summary>
        private void AccountEdit_Click(object sender, RoutedEventArgs e)
        {
            if (AccountGridView.SelectedIndex == -1)
            {
                UIFunctions.WarningWindow((string)Application.Current.FindResource("SelectAccountWarnStr"));
                return;
            }
            ChangeAccountWindow wow = new ChangeAccountWindow();
            wow.Show();
        }

        /// <summary>
        /// Above eight users, the grid scrolls and keeps its height. Otherwise it changes by 35
        /// pixels per row, but a negative num counts one row less: -1 leaves the height unchanged
        /// and -3 takes off 70 pixels.
        /// </summary>
        public void Change_AccountGridViewHeight(int num)
        {
            if (UserManagement.Instance.userList.Count > 8)
            {
                AccountGridView.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else
            {
                AccountGridView.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

                if (num < 0)
                {
                    AccountGridView.Height += (35 * (num + 1));
                }
                else
                {
                    AccountGridView.Height += (35 * (num));
                }
            }
        }

        /// <summary>
        /// Opens the account creation window without blocking.
        /// </summary>
        private void AddAccount_Click(object sender, RoutedEventArgs e)
        {
            CreateAccountWindow wow = new CreateAccountWindow();
            wow.Show();
        }

        /// <summary>
        /// Clicking a right's column toggles that right for an ordinary account; Admin and Guest
        /// rows never change. For any other account, every cell click, even on the name column,
        /// sends the edit to the native side, saves and reloads the remote web.
        /// </summary>
        private void AccountGrid_CellSelectinChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            User wow = AccountGridView.CurrentItem as User;
            if (wow == null)
                return;
            bool IsAdmin = false;
            if (wow._Type == UserType.Admin || wow._Type == UserType.Guest)
            {
                IsAdmin = true;
            }
            switch (AccountGridView.Columns.IndexOf(AccountGridView.CurrentCell.Column))
            {
                case 0://account
                    AccountGridView.SelectedIndex = UserAccountList.IndexOf(wow);
                    break;
                case 1://device
                    if (IsAdmin == false)
                        UserAccountList[UserAccountList.IndexOf(wow)].Device = !UserAccountList[UserAccountList.IndexOf(wow)].Device;
                    break;
                case 2://ptz
                    if (IsAdmin == false)
                        UserAccountList[UserAccountList.IndexOf(wow)].PTZ = !UserAccountList[UserAccountList.IndexOf(wow)].PTZ;
                    break;
                case 3://playback
                    if (IsAdmin == false)
                        UserAccountList[UserAccountList.IndexOf(wow)].Playback = !UserAccountList[UserAccountList.IndexOf(wow)].Playback;
                    break;
                case 4://setup
                    if (IsAdmin == false)
                        UserAccountList[UserAccountList.IndexOf(wow)].Setup = !UserAccountList[UserAccountList.IndexOf(wow)].Setup;
                    break;
                default:
                    break;
            }
            if (IsAdmin == false)
            {
                UserManagement.Instance.CMSSDK_EditAcount(UserManagement.Instance.TransferData(wow));

                UserManagement.Instance.SaveUserAccounts();
                UserManagement.Instance.UpdateRemoteConfig();
                MainWindow.ReloadRemoteWeb();
            }
        }
        #endregion

        private void ShowFunctionBar_checked(object sender, RoutedEventArgs e)
        {
            // The Live View tab's Close sets the grid to null.
            if (ViewConfig.Instance.pDisPlayGrid == null)
                return;

            // Shows each pane's bottom bar; every item in the list is taken to be a
            // DisplayContent.
            ReadOnlyCollection<UIElement> displayContent = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();

            if (displayContent != null)
                foreach (UIElement item in displayContent)
                {
                    VMS.CustomizeUtility.DisplayGrid.DisplayContent temp = item as VMS.CustomizeUtility.DisplayGrid.DisplayContent;
                    temp.bottomGrid.Visibility = System.Windows.Visibility.Visible;
                }
        }
        private void ShowFunctionBar_Unchecked(object sender, RoutedEventArgs e)
        {
            // The Live View tab's Close sets the grid to null.
            if (ViewConfig.Instance.pDisPlayGrid == null)
                return;

            ReadOnlyCollection<UIElement> displayContent = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();

            if (displayContent != null)
                foreach (UIElement item in displayContent)
                {
                    VMS.CustomizeUtility.DisplayGrid.DisplayContent temp = item as VMS.CustomizeUtility.DisplayGrid.DisplayContent;
                    temp.bottomGrid.Visibility = System.Windows.Visibility.Collapsed;
                }

        }
        

        /// <summary>
        /// Copies the full-screen box into EventPopUp_Enable, turns audio on when any row of any
        /// group has Audio set, and saves. The remote path passes null arguments and stops there; a
        /// click goes on to show one message, for pop-up and audio, pop-up only, or audio only.
        /// </summary>
        private void EventPopUp_Apply(object sender, RoutedEventArgs e)
        {
            if (EventFullScreen_EnableCB.IsChecked == true)
                EventSetupDataGrid.EventPopUp_Enable = true;
            else
                EventSetupDataGrid.EventPopUp_Enable = false;

            bool hasAudio = false;
            foreach (ObservableCollection<EventPopUpData> content in EventSetupDataGrid.EventDataList)
            {
                foreach (EventPopUpData data in content)
                {
                    if (data.Audio == true)
                    {
                        hasAudio = true;
                        break;
                    }
                }

                if (hasAudio == true)
                    break;
            }

            EventSetupDataGrid.EventAudio_Enable = hasAudio;

            Event_datagrid.SaveEventPopUp_Config();

            if (sender == null || e == null)
                return;

            if (EventSetupDataGrid.EventPopUp_Enable == true && EventSetupDataGrid.EventAudio_Enable == true)
                UIFunctions.WarningWindow(Application.Current.FindResource("EventAndAudioStr") as string);
            else if (EventSetupDataGrid.EventPopUp_Enable == true)
                UIFunctions.WarningWindow(Application.Current.FindResource("EventStartsStr") as string);
            else if (EventSetupDataGrid.EventAudio_Enable == true)
                UIFunctions.WarningWindow(Application.Current.FindResource("EventAudioStr") as string);
        }

        /// <summary>
        /// Turns both features off and saves; each row's Motion and Audio flags are left as they
        /// are.
        /// </summary>
        private void EventPopUp_Cancel(object sender, RoutedEventArgs e)
        {
            EventSetupDataGrid.EventPopUp_Enable = false;
            EventSetupDataGrid.EventAudio_Enable = false;

            EventFullScreen_EnableCB.IsChecked = false;

            Event_datagrid.SaveEventPopUp_Config();
        }

    }
}
