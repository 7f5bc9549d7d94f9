using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows.Media.Animation;
using VMS;
using Microsoft.Win32;

/*
 * 
 * EmailBoxStaus
 * SMTPLayoutConfig
 * DDNSConfig
 * 
 */

namespace VMS.TabItems.VMSConfig
{
    public class EmailBoxStaus : System.ComponentModel.INotifyPropertyChanged
    {

        private bool _boxChecked;
        public String Ch_Name { get; set; }

        /// <summary>
        /// Only BoxChecked raises PropertyChanged, so a binding to Ch_Name does not see later
        /// changes to it.
        /// </summary>
        public bool BoxChecked
        {
            get { return _boxChecked; }
            set
            {
                _boxChecked = value;
                // The event is raised on every set, even when the new value equals the old one.
                OnPropertyChanged("BoxChecked");
            }
        }

        public EmailBoxStaus()
        { }

        /// <summary>
        /// BoxChecked is set through its property, but a fresh object has no subscribers yet, so
        /// nothing is notified.
        /// </summary>
        public EmailBoxStaus(String ch, bool check)
        {
            Ch_Name = ch;
            BoxChecked = check;
        }
        #region INotifyPropertyChanged
        /// <summary>
        /// Delegate list behind the custom PropertyChanged accessors; null while nobody is
        /// subscribed.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;

        // The event that is fired when any child property changes its value
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: combine the handler into the last value read, then publish it
            // with CompareExchange only if the field still holds that value; if another thread
            // changed it meanwhile, the returned value differs and the loop retries with it.
            add
            {
                System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this.propertyChanged, newHandler, oldHandler);
                } while (handler != (object)oldHandler);
            }
            // Unsubscribe uses the same compare-and-retry loop, with Delegate.Remove in place of
            // Combine.
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(oldHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref this.propertyChanged, newHandler, oldHandler);
                } while (handler != (object)oldHandler);
            }
        }

        // Create the OnPropertyChanged method to raise the event
        private void OnPropertyChanged(string info)
        {
            // With no subscribers, the change is simply not reported.
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion 

    }

    /// <summary>
    /// fastJSON writes this object's public fields, including the fixed server name list, to the
    /// file given to Save.
    /// </summary>
    public class SMTPLayoutConfig
    {
        public int SMTPServerIdx;
        public string SMTPAccount;
        public string SMTPPort;
        public string SMTPServerSite;
        public bool? bIsSSL;
        public string SMTPEmailAddress;
        public byte[] Encodingbytes;
        public bool[] EmailNotificationCB;
        public List<string> SMTPServerStrings;
        public SMTPLayoutConfig()
        {
            // One flag per UI view; Save copies exactly UIViewNum entries from the tab.
            EmailNotificationCB = new bool[MainWindow.UIViewNum];
            SMTPServerStrings = new List<string>();
            SMTPServerStrings.Add("Gmail");
            SMTPServerStrings.Add("Yahoo Mail");
            SMTPServerStrings.Add("Custom");
        }

        /// <summary>
        /// Copies the current SMTP tab control values into the fields, then writes the whole object
        /// as JSON to sPath, replacing nothing else in memory.
        /// </summary>
        public void Save(string sPath, TabItemVMSConfig tvc)
        {
            // SelectedIndex is -1 when no item is selected, and that value is saved as-is.
            SMTPServerIdx = tvc.SMTPCombobox.SelectedIndex;
            SMTPAccount = tvc.Account_TextBox.Text;
            SMTPServerSite = tvc.ServerSite_TextBox.Text;
            SMTPPort = tvc.Port_TextBox.Text;
            bIsSSL = tvc.SSLcheckBox.IsChecked;
            string password = tvc.PasswordBox_pwb.Password;
            // The password is kept as bytes rather than text. ASCII gives one byte per character,
            // so "abc" becomes 3 bytes (97, 98, 99) and Count_1 equals the password length.
            Encoding encoding = Encoding.ASCII;
            int Count_1 = encoding.GetByteCount(password);
            Encodingbytes = new byte[Count_1];
            encoding.GetBytes(password, 0, password.Length, Encodingbytes, 0);
            SMTPEmailAddress = tvc.EmailAddress_TextBox.Text;
            // Assumes tvc.EmailChannelChecked has at least UIViewNum entries; a shorter array
            // throws IndexOutOfRangeException.
            for (int i = 0; i < MainWindow.UIViewNum; i++)
            {
                EmailNotificationCB[i] = tvc.EmailChannelChecked[i];
            }
            string pstrTemp = fastJSON.JSON.ToJSON(this);
            MainWindow.WriteToFile(sPath, pstrTemp);
        }
    }

    /// <summary>
    /// DDNS settings snapshot; Save fills it from the tab controls and serializes it the same way
    /// as SMTPLayoutConfig.
    /// </summary>
    public class DDNSConfig
    {
        public bool? bIsEnabled;
        public int DDNSServerName;
        public string DDNSHostName;
        public string DDNSUserName;
        public int DDNSPort;
        public string DDNSDomainName;
        public byte[] Encodingbytes;
        public List<string> DDNSDisplayTypeString;

        public DDNSConfig()
        {
            // Starts empty, and Save does not fill it, so it is serialized as an empty list unless
            // set elsewhere.
            DDNSDisplayTypeString = new List<string>();
        }

        public void Save(string sPath, TabItemVMSConfig tvc)
        {          
            bIsEnabled = tvc.DDNSEanbleBox.IsChecked;
            DDNSServerName = tvc.DDNSServerNameCombo.SelectedIndex;
            DDNSHostName = tvc.DDNSHostNameTB.Text;
            DDNSUserName = tvc.DDNSUserNameTB.Text;
            DDNSDomainName = tvc.DDNSDomainNameTB.Text;
            // Text that is not a valid int falls back to port 80. For example, "8080" gives 8080,
            // while "" or "abc" throws FormatException, and "99999999999" throws
            // OverflowException.
            try
            {
                DDNSPort = Convert.ToInt32(tvc.DDNSPortTb.Text);
            }
            catch
            {
                DDNSPort = 80;
            }           
            DDNSDomainName = tvc.DDNSDomainNameTB.Text;
            // Same ASCII byte encoding as the SMTP password.
            string password = tvc.DDNSPasswordTB.Password;
            Encoding encoding = Encoding.ASCII;
            int Count_1 = encoding.GetByteCount(password);
            Encodingbytes = new byte[Count_1];
            encoding.GetBytes(password, 0, password.Length, Encodingbytes, 0);
            // Serializes every public field, including the encoded password bytes.
            string pstrTemp = fastJSON.JSON.ToJSON(this);
            MainWindow.WriteToFile(sPath, pstrTemp);
        }

    }
}
