/*
 * Links one camera channel of a site to one display cell for the live and map views. SetReference
 * attaches to a SiteInfo and, when the channel at nChannelIdxInSite is connected, to its
 * ChannelInfo; it copies their names and type and subscribes to their change events.
 * item_PropertyChanged then mirrors later changes into this object, raises them again for
 * bindings, redraws the cell when this object is in the shown view, and renames the matching
 * record entry. ResetReference drops the cell and the subscriptions, while Play and Pause forward
 * to the cell.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using VMS.TabItems.Record;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;

namespace VMS.TabItems.LiveView
{
    //this object is related to EMAP and LIVEVIEW
    public class CameraData : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by SetReference and cleared by ResetReference; null means the object is
        /// detached, which makes IsIPcamDevice false and getSiteRealChannel return -1.
        /// </summary>
        private SiteInfo pParent = null;
        /// <summary>
        /// Assigned only when the channel index is in range and that channel's type is not
        /// NoConnectCamera.
        /// </summary>
        private ChannelInfo pChannelInfo = null;
        public int nSiteUID = -1;
        public int nChannelIdxInSite = -1;//在site下的Channel index (從data base讀進來的時候）
        private string _ChName = string.Empty;

        //channel camera
        private string _camModelName = string.Empty;
        private CMSSDK.CAMERA_TYPE _CamType = CMSSDK.CAMERA_TYPE.NoConnectCamera;
        /// <summary>
        /// Copied from the display cell's nViewOrder each time SetReference gets a non-null
        /// display.
        /// </summary>
        public int nViewIdx = -1;//已經離開site目前選中的ViewIdx, 用以記錄在那個ViewIdx一起destroy

        private DisplayContent pDisplayContent = null;//目前這個 CameraData 指向哪一格 DisplayContent 
        /// <summary>
        /// Kept after pParent is cleared, so GetDeviceType still answers for a detached object; the
        /// eType event keeps it current while attached.
        /// </summary>
        private CMSSDK.DeviceType _DeviceType;//要用來記錄如果SiteInfo如果指向NULL時，紀錄原本的type是什麼

        private string _EmapShowingName = string.Empty;//For EMAP view show channel name with this also.

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Written by Play and copied by Clone; playback itself uses the stream type passed to
        /// Play.
        /// </summary>
        public CMSSDK.STREAM_TYPE StreamType = CMSSDK.STREAM_TYPE.STREAM_SUB;

        //we need to record this stay on which SiteList index
        //used when while watching, delete data on leaveSite
        public SiteInfo GetCamSiteInfo()
        {
            return this.pParent;
        }

        public string SiteName
        {
            get;
            set;
        }

        

        public ChannelInfo ChannelInfo
        {
            get { return pChannelInfo; }
        }

        public string ChannelName
        {
            get { return _ChName; }
            set 
            { 
                _ChName = value; 
                OnPropertyChanged("ChannelName");
            }
        }

        public string ToolTip
        {
            get;
            set;
        }

        public string CameraModelName
        {
            get { return _camModelName; }
            set 
            { 
                _camModelName = value; 
                OnPropertyChanged("CameraModelName");
            }
        }
        public CMSSDK.CAMERA_TYPE CamType
        {
            get { return _CamType; }
            set
            {
                    _CamType = value;
                    OnPropertyChanged("CamType");
            }
        }
        public bool IsIPcamDevice
        {
            get { return (pParent != null && pParent.eType == CMSSDK.DeviceType.IPcam); }
        }

        [DllImport("CMSSDK.dll")]
        static extern bool GetChannelInfo(int uid, int iCH);

        public string EmapShowingName
        {
            get { return _EmapShowingName; }
            set
            {
                _EmapShowingName = value;
            }
        }

        public CameraData() //for LiveView
        {
            _CamType = CMSSDK.CAMERA_TYPE.NoConnectCamera;
        }

        /// <summary>
        /// The site UID and channel index are stored before SetReference, because SetReference uses
        /// nChannelIdxInSite to pick the channel.
        /// </summary>
        public CameraData(ImageTextBlock imageTextBlock, DisplayContent DisplayObject)
        {
            nSiteUID = imageTextBlock.pParent.UID;
            nChannelIdxInSite = imageTextBlock.nChIdx;
            SetReference(imageTextBlock.pParent, DisplayObject, false);
        }

        /// <summary>
        /// Maps the in-site index through the site's selected NVR list: -1 when detached or the
        /// index is out of range, 0 when the list is empty. For a list of [4, 7], index 1 gives 7
        /// and index 2 gives -1.
        /// </summary>
        public int getSiteRealChannel
        {
            get
            {
                if(pParent == null)
                    return -1;
                if (pParent.sSelectedListNVR.Count == 0)
                    return 0;
                else
                {
                    if (nChannelIdxInSite < pParent.sSelectedListNVR.Count && nChannelIdxInSite >= 0)
                        return pParent.sSelectedListNVR[nChannelIdxInSite];
                }
                return -1;
            }
        }

		internal CameraData Clone()
        {
            // nViewIdx and the two references are not copied here; the SetReference call below
            // sets them and gives the copy its own event subscriptions.
            CameraData newData = new CameraData
            {
                nSiteUID = this.nSiteUID,
                SiteName = this.SiteName,
                ToolTip = this.ToolTip,
                nChannelIdxInSite = this.nChannelIdxInSite,
                ChannelName = this.ChannelName,
                CameraModelName = this.CameraModelName,
                CamType = this.CamType,
                StreamType = this.StreamType,
				_DeviceType = this._DeviceType,
            };

			// If the channel is connected, this also reloads the names and type from the current
			// ChannelInfo, replacing the copied values.
			newData.SetReference(this.pParent, this.pDisplayContent, false);
			
            return newData;
        }
       
        #region Reference
        /// <summary>
        /// A null site makes the whole call do nothing, so the display cell is not stored either.
        /// </summary>
        public void SetReference(SiteInfo pSite, DisplayContent pDisplay = null, bool bUpdateDisplayUI = false)
        {
            if (pSite == null)
                return;

            this.pParent = pSite;
            this.SiteName = pSite.SiteName;

            this._DeviceType = pSite.eType;
            // CancelReference for Property change event, avoiding TosafeZone case
            pParent.PropertyChanged -= item_PropertyChanged;
            pParent.PropertyChanged += item_PropertyChanged;

            // For an unconnected or out-of-range channel, no channel subscription is made and the
            // copied name, model and type stay as they were.
            if (nChannelIdxInSite < pSite.ChannelList.Count && pSite.ChannelList[nChannelIdxInSite].CamType != CMSSDK.CAMERA_TYPE.NoConnectCamera)
            {
                pChannelInfo = pSite.ChannelList[nChannelIdxInSite];
                this.ChannelName = pChannelInfo.ChannelName;
                this.CameraModelName = pChannelInfo.CameraModelName;
                this.CamType = pChannelInfo.CamType;
                // CancelReference for Property change event, avoiding TosafeZone case
                pChannelInfo.PropertyChanged -= item_PropertyChanged;
                pChannelInfo.PropertyChanged += item_PropertyChanged;

            }
            if (pDisplay != null)
            {
                nViewIdx = pDisplay.nViewOrder;

                pDisplayContent = pDisplay;
                
                //如果是levaeSite的時候需更新對應的DISPLAY, reference to site may be NULL
                if (bUpdateDisplayUI)
                    UpdateDisplayContent();
            }
        }

        /// <summary>
        /// The display link is dropped first in every case; unsubscribing happens only when both
        /// the site and the channel are set.
        /// </summary>
        public void ResetReference(bool isInShowedView)
        {
            // When property changed, updating display (ViewConfig.Instance.ShowedView.CameraList.Contains(vData) and UpdateDisplayContent)
            RestDisplayContent(isInShowedView);

            if (pParent == null || pChannelInfo == null)
                return;

            pParent.PropertyChanged -= item_PropertyChanged;
            pChannelInfo.PropertyChanged -= item_PropertyChanged;

            pParent = null;
            pChannelInfo = null;

        }
        #endregion
        

        #region display content
        //SetDisplayContentSelection() 和UpdateDisplayContent()通常只有這兩種情形：
        //1. 當ViewUI在切Page的時候會呼叫 -- 由Player.player_PlayStatusUpdate()
        //2. ViewConfig.HandlerAfterPlayStatusUpdate()
        public void SetDisplayContentSelection()
        {
            if (pDisplayContent == null)
                return;            

            pDisplayContent.SetDisplayContentSelection();

        }

        /// <summary>
        /// 在displaycontent的畫面上顯示channel name頁面訊息
        /// </summary>
        public void UpdateDisplayContent(bool bReset=false)
        {
            if (pDisplayContent == null)
                return;
           
            // A reset request, NoConnectCamera or MaxCamera blanks the cell; any other type shows
            // the site and channel names.
            if (bReset || CamType == CMSSDK.CAMERA_TYPE.NoConnectCamera || CamType == CMSSDK.CAMERA_TYPE.MaxCamera)
            {
                if (pDisplayContent != null)
                    pDisplayContent.Reset();
            }
            else
            {
                if(pDisplayContent != null)
                    pDisplayContent.SetConnectedUI(SiteName, ChannelName);
            }
        }

        /// <summary>
        /// The cell is blanked only when it belongs to the shown view, but the link to it is
        /// dropped either way.
        /// </summary>
        public void RestDisplayContent(bool isInShowedView)
        {
            if (pDisplayContent == null)
                return;
            if (isInShowedView)
                pDisplayContent.Reset();
            pDisplayContent = null;
        }

        public DisplayContent GetDisplayContent()
        {
            return pDisplayContent;
        }
        

        #endregion
        #region device type
        public CMSSDK.DeviceType GetDeviceType()
        {
            return this._DeviceType;
        }
        #endregion
        #region Play
        /// <summary>
        /// Does nothing without a display cell; the cell is told to play currentStreamType, while
        /// streamType is only recorded.
        /// </summary>
        public void Play(CMSSDK.STREAM_TYPE streamType, CMSSDK.STREAM_TYPE currentStreamType)
        {
            if (pDisplayContent == null)
                return;

            this.StreamType = streamType;
            pDisplayContent.Play(nSiteUID, nChannelIdxInSite, currentStreamType);
        }

        public void Pause()
        {
            if (pDisplayContent == null)
                return;
            pDisplayContent.Pause();
        }
        #endregion
        /// <summary>
        /// Handles events from both the site and the channel, chosen only by property name, so
        /// channel cases read pChannelInfo and site cases read pParent.
        /// </summary>
        private void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ChannelName":
                    // Assigning through the setter already raises ChannelName, so the call below
                    // raises it a second time.
                    this.ChannelName = pChannelInfo.ChannelName;

                    if (ViewConfig.Instance.ShowedView.CameraList.Contains(this))
                        UpdateDisplayContent();

                    OnPropertyChanged(e.PropertyName);
                    // The tooltip reads as the channel name followed by the site's sIP in
                    // parentheses, and is rebuilt for both name and sIP changes.
                    ToolTip = string.Format("{0} ( {1} )", ChannelName, this.pParent.sIP);
                    OnPropertyChanged("ToolTip");
                    break;
                case "CameraModelName":
                    this.CameraModelName = pChannelInfo.CameraModelName;
                    OnPropertyChanged(e.PropertyName);

                    // Under the record config lock, the first record site whose UID and real
                    // channel match gets the camera model name as its channel name.
                    RecordConfig recordConfig = BaseConfig<RecordConfig>.Instance;
                    lock (recordConfig.RecordConnfigLock)
                    {
                        for (int i = 0; i < recordConfig.Sites.Count; i++)
                        {
                            if (recordConfig.Sites[i].SiteUID == nSiteUID && recordConfig.Sites[i].RealChannelIndex == getSiteRealChannel)
                            {
                                recordConfig.Sites[i].ChannelName = pChannelInfo.CameraModelName;
                                break;
                            }
                        }
                    }
                    break;
                case "sIP":
                    ToolTip = string.Format("{0} ( {1} )", ChannelName, this.pParent.sIP);
                    OnPropertyChanged("ToolTip");
                    break;
                case "CamType":
                    // When the types differ, the setter raises CamType, and the call below raises
                    // it again; the cell is redrawn only for the shown view.
                    if (CamType != pChannelInfo.CamType)
                    {
                        CamType = pChannelInfo.CamType;
                    }

                    if (ViewConfig.Instance.ShowedView.CameraList.Contains(this))
                        UpdateDisplayContent();

                    OnPropertyChanged(e.PropertyName);
                    break;
                // A disconnected site forces NoConnectCamera, but the cell is not redrawn in this
                // case.
                case "IsConnected":
                    if (pParent != null && !pParent.IsConnected)
                        CamType = CMSSDK.CAMERA_TYPE.NoConnectCamera;
                    break;
                case "eType":
                    this._DeviceType = pParent.eType;
                    break;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Pairs a stream type with a count of display cells; the default is STREAM_NONE with a count
    /// of 0.
    /// </summary>
    public class ChannelStreamInfo
    {        
        public CMSSDK.STREAM_TYPE StreamType { get; set; }
        public Int32 DisplayContentCount { get; set; }

        public ChannelStreamInfo() : this(CMSSDK.STREAM_TYPE.STREAM_NONE, 0)
        {}
        public ChannelStreamInfo(CMSSDK.STREAM_TYPE streamType, Int32 displayContentCount) 
        {
            StreamType = streamType;
            DisplayContentCount = displayContentCount;
        }
    }
}
