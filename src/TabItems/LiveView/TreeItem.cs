using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VMS.CustomizeUtility;
using CMSSDK;
using System.ComponentModel;
using System.Windows.Data;
using VMS.TextItems;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// TreeViewItem, Each Site is parent SiteName.
    /// And below, there are cameras with names.
    /// </summary>
    public class TreeItem : TreeViewItem, INotifyPropertyChanged
    {
        private readonly SiteInfo m_SiteInfo;

        /// <summary>
        /// Device content that owns this tree item
        /// </summary>
        private readonly DeviceContent pParent;

        /// <summary>
        /// Site Name List property
        /// </summary>
        public String SiteName
        {
            get
            {
                return m_SiteInfo.SiteName;
            }
            set
            {
                m_SiteInfo.SiteName = value;
            }
        }

        /// <summary>
        /// Site Tooltip text property
        /// </summary>
        public String sToolTip
        {
            get { return String.Format("{0} ( {1} )", m_SiteInfo.SiteName, m_SiteInfo.sIP); }
        }

        /// <summary>
        /// Channel Info List of Each Nvr Device
        /// This Ch Info list is changed after loading NVR by sdk;
        /// </summary>
        public BindingList<ChannelInfo> ChannelList
        {
            get { return m_SiteInfo.ChannelList; }
            set
            {
                m_SiteInfo.ChannelList = value;
                OnPropertyChanged("ChannelList");
            }
        }

        /// <summary>
        /// CameraObject List that is binded to ApplicationWindow.
        /// when Device Browser Window is opened, TreeViewItem which is each NVR device has Cameraobject childs.
        /// </summary>
        private ObservableCollection<ImageTextBlock> Cameras = new ObservableCollection<ImageTextBlock>();

        /// <summary>
        /// TreeViewItem for NvrDevice.   
        /// </summary>
        /// <param name="stInfo"></param>
        /// <param name="pDevContent"></param>
        public TreeItem(SiteInfo stInfo, DeviceContent pDevContent)
        {
            pParent = pDevContent;
            m_SiteInfo = stInfo;
            var pHeader = new EditableTextItem();
            // With the PropertyChanged trigger, every keystroke in the editor writes straight
            // through to m_SiteInfo.SiteName.
            pHeader.SetBinding(EditableTextItem.TextProperty, new Binding("SiteName") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            //Bind ToolTip Text to This SiteName
            BindingOperations.ClearBinding(pHeader, ToolTipProperty);
            // sToolTip has no setter. The tooltip is refreshed only when item_PropertyChanged
            // raises "sToolTip" for an sIP or SiteName change.
            pHeader.SetBinding(ToolTipProperty, new Binding("sToolTip") { Source = this, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            //Bind Selected Property of EditableTextItem and This treeViewItem
            pHeader.SetBinding(EditableTextItem.IsSelectedProperty, new Binding("IsSelected") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            pHeader.ContextMenu = pDevContent.FindResource("SiteMenu") as ContextMenu;
            pHeader.ContextMenuOpening += SiteMenu_Opening;
            pHeader.EditModeChanged += pDevContent.SitenameChanged;
            Header = pHeader;
            IsExpanded = true;
            //Create Camera of Tree item
            for (var i = 0; i < ChannelList.Count; i++)
            {
                // nChIdx matches the position in ChannelList, so GetCamera(n) returns the camera
                // for channel n.
                var oCamera = new ImageTextBlock { pParent = m_SiteInfo, nChIdx = i };
                oCamera.SetBinding(ImageTextBlock.TextProperty, new Binding("ChannelName") { Source = m_SiteInfo.ChannelList[i], Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                oCamera.SetBinding(ImageTextBlock.CamTypeProperty, new Binding("CamType") { Source = m_SiteInfo.ChannelList[i], Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                Cameras.Add(oCamera);
            }
            //Bind With ObservableCollection of CameraObjectList
            ItemsSource = Cameras;

            m_SiteInfo.PropertyChanged += item_PropertyChanged;
            m_SiteInfo.ChannelList.ListChanged += ListChanged;
        }

        private void SiteMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            // The site menu opens only while the current selection in DeviceContent is a site
            // node. Otherwise the opening is cancelled.
            if (!(DeviceContent.Instance.CurSelTreeViewItem is TreeItem))
            {
                e.Handled = true;
                return;
            }
            var bIsVSS = (this.m_SiteInfo != null && m_SiteInfo.eType == DeviceType.VSS);

            // Index 10 of the SiteMenu resource is hidden for VSS sites and shown otherwise.
            // Reordering that menu changes which item this toggles.
            var mi = (((sender as EditableTextItem).ContextMenu.Items)[10] as MenuItem);
            if (bIsVSS)
            {
                mi.Visibility = Visibility.Collapsed;
            }
            else
            {
                mi.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Return SiteInfo Object
        /// </summary>
        /// <returns></returns>
        public SiteInfo GetSiteInfo()
        {
            return m_SiteInfo;
        }

        /// <summary>
        /// Return ImageTextBlock display Object
        /// </summary>
        /// <param name="nIdx"></param>
        /// <returns></returns>
        public ImageTextBlock GetCamera(int nIdx)
        {
            // Indices at or beyond Count give null instead of throwing.
            if (nIdx < Cameras.Count)
            {
                return Cameras[nIdx];
            }
            return null;
        }

        /// <summary>
        /// Callback for updating channel List ;
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.Reset)//Clear All ChannelList
            {

                // A reset empties the camera list on the UI thread. The call is
                // posted, so it can finish after this handler returns.
                Dispatcher.BeginInvoke(() => { Cameras.Clear(); }, null);
                return;
            }
            // Only adds and deletes change how many cameras there are. Edits within one channel
            // reach the display through the per-camera bindings.
            if (e.ListChangedType != ListChangedType.ItemDeleted && e.ListChangedType != ListChangedType.ItemAdded)
            {
                return;
            }
            BindingList<ChannelInfo> nNewList = m_SiteInfo.ChannelList;
            if (Cameras.Count > nNewList.Count)
            {
                // A deleted channel removes the camera at its index and renumbers the cameras after
                // it. Any remaining excess is dropped from the tail. The removal is posted at Send
                // priority and is not waited for.
                int nDelIdx = e.ListChangedType == ListChangedType.ItemDeleted ? e.NewIndex : -1;
                Dispatcher.BeginInvoke(() =>
                {
                    if (nDelIdx >= 0 && nDelIdx < Cameras.Count && Cameras.Count > nNewList.Count)
                    {
                        Cameras.RemoveAt(nDelIdx);
                        for (int i = nDelIdx; i < Cameras.Count; i++) Cameras[i].nChIdx = i;
                    }
                    for (int i = Cameras.Count - 1; i >= nNewList.Count; i--) Cameras.RemoveAt(i);
                }, System.Windows.Threading.DispatcherPriority.Send, null);
            }
            if (Cameras.Count < nNewList.Count)
            {
                // Invoke blocks until the new cameras exist. Each gets nChIdx equal to its
                // position and binds to the channel at that index. ElementAtOrDefault leaves the
                // binding source null if the list has shrunk in the meantime.
                Dispatcher.Invoke(() =>
                {
                    for (int i = Cameras.Count; i < nNewList.Count; i++)
                    {
                        ImageTextBlock newCamera = new ImageTextBlock { pParent = m_SiteInfo, nChIdx = i };
                        newCamera.SetBinding(ImageTextBlock.TextProperty, new Binding("ChannelName") { Source = m_SiteInfo.ChannelList.ElementAtOrDefault(i), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        newCamera.SetBinding(ImageTextBlock.CamTypeProperty, new Binding("CamType") { Source = m_SiteInfo.ChannelList.ElementAtOrDefault(i), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        Cameras.Add(newCamera);
                    }

                }, null);
            }
        }

        /// <summary>
        /// Callback for changing SiteInfo value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "sIP": OnPropertyChanged("sToolTip"); break;
                case "SiteName":
                    OnPropertyChanged("sToolTip");
                    OnPropertyChanged(e.PropertyName);
                    (Header as EditableTextItem).ReadPart.Inlines.Clear();
                    (Header as EditableTextItem).ReadPart.Inlines.Add(m_SiteInfo.SiteName);
                    // Filtering runs again after a rename, so the owner's filter is applied to the
                    // new name.
                    pParent.FilterText(this);
                    break;
                case "IsConnected":
                    // A disconnect marks every channel as NoConnectCamera. Nothing here sets the
                    // type back on reconnect.
                    if (!m_SiteInfo.IsConnected)
                    {
                        foreach (ChannelInfo oChInfo in ChannelList)
                        {
                            oChInfo.CamType = CAMERA_TYPE.NoConnectCamera;
                        }
                    }
                    
                    break;
            }
            
        }

        /// <summary>
        /// Property Changed Event Handling
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// OnPropertyChanged to Active PropertyChanged event 
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first stops a handler that unsubscribes between the check and
            // the call from causing a null invocation.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
