/*
 * Wraps a SiteInfo as a combo box entry for the playback tab, whose content is bound to its own
 * SiteName so it shows the site name with its address in brackets. Changes raised by the SiteInfo
 * are queued onto the remote playback panel's dispatcher and handled there. A connection change on
 * the site selected in the combo of the current playback mode starts either the IP camera storage
 * list or the remote site login. A disconnect clears the live-start flag. The constructor
 * dereferences both arguments, so neither may be null.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using CMSSDK;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;

namespace VMS.TabItems.Playback
{
    public class SiteComboItem : ComboBoxItem, INotifyPropertyChanged
    {
        private TabItemPlayback _tabItemPlayback;

        public string SiteName
        {
            get
            {
                return string.Format("{0}({1})", m_SiteInfo.SiteName, m_SiteInfo.sIP);
            }

            set
            {
                // Only the name part is stored, so reading SiteName back after a set still returns
                // the combined name and address form.
                m_SiteInfo.SiteName = value;
                OnPropertyChanged("SiteName");
            }
        }

        public bool IsConnected
        {
            get { return m_SiteInfo.IsConnected; }
            set
            {
                m_SiteInfo.IsConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        private SiteInfo m_SiteInfo;

        public SiteComboItem(SiteInfo Info,TabItemPlayback tabItemPlayback)
        {
            _tabItemPlayback = tabItemPlayback;

            m_SiteInfo = Info;
            // Content follows SiteName because each OnPropertyChanged("SiteName") makes the
            // binding reread the getter.
            Binding binding1 = new Binding("SiteName") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            SetBinding(ContentControl.ContentProperty, binding1);
            // The SiteInfo keeps a reference to this item through the handler for as long as the
            // subscription stands.
            m_SiteInfo.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
        }

        public SiteInfo GetSiteInfo()
        {
            return m_SiteInfo;
        }

        private void item_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // The event's arguments are read later, when the queued action runs on the panel's
            // dispatcher thread.
            _tabItemPlayback.RemotePbExpanderContent.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A change to sIP also refreshes the name and tooltip, because the display text
                // includes the address.
                if (e.PropertyName.Equals("SiteName") || e.PropertyName.Equals("sIP"))
                {
                    OnPropertyChanged("SiteName");
                    this.ToolTip = SiteName;
                }

                if (e.PropertyName.Equals("IsConnected"))
                {
                    SiteComboItem scItem = null;
                    // The selected entry is read from the combo belonging to the active playback
                    // mode.
                    if (_tabItemPlayback.currentPbMode == PbMode.RemoteIPCamMode)
                    {
                        scItem = (SiteComboItem)RemoteIPCamExpanderContent.Instance.RemoteSiteCombo.SelectedItem;
                    }
                    else
                    {
                        scItem = (SiteComboItem)_tabItemPlayback.RemotePbExpanderContent.RemoteSiteCombo.SelectedItem;
                    }
                    if (scItem != null)
                    {
                        if (IsConnected)
                        {
                            // Only the selected site reacts to connecting, and other connected
                            // sites just pass the IsConnected change on.
                            if (scItem.GetSiteInfo().UID == m_SiteInfo.UID)
                            {
                                if (scItem.GetSiteInfo().eType == DeviceType.IPcam)
                                {
                                    _tabItemPlayback.RemotePbExpanderContent.GetIPCamStorageList();
                                }
                                else
                                {
                                    // The login path sets the panel's site, asks for the month and the
                                    // recorded range and enables the panel.
                                    _tabItemPlayback.RemotePbExpanderContent.RemoteSiteLogin();
                                    
                                    // Bookmark replay is run only after a login of a site that is
                                    // not an IP camera.
                                    if (RemotePbStackPanel.Instance.IsReplayFromBk == true)
                                    {
                                        BookmarkWindow.Instance.Replay_RemotePb();
                                    }

                                }
                            }

                        }
                        else
                        {
                            // The flag is cleared whenever there is a selection, whichever site
                            // disconnected.
                            RemotePbStackPanel.Instance.IsStartingLive = false;
                        }
                    }

                    // IsConnected is passed on to listeners whether or not a site is selected.
                    OnPropertyChanged(e.PropertyName);
                }
            }));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
