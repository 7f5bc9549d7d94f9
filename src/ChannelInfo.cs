using System.ComponentModel;
using CMSSDK;

namespace VMS
{
    /// <summary>
    /// One channel of a site, saved inside the site's JSON file. The parent site, the index and
    /// the dome id are not saved: SiteManager sets the first two again after loading, and the
    /// login reports the dome ids.
    /// </summary>
    public class ChannelInfo : INotifyPropertyChanged
    {
        private string _channelName;
        private string _cameraModelName;
        private CAMERA_TYPE _camType;
        private SiteInfo pParent;
        private int nChIdx;
        private int nDomeID;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ChannelName
        {
            get { return _channelName; }
            set { _channelName = value; OnPropertyChanged("ChannelName"); }
        }

        public string CameraModelName
        {
            get { return _cameraModelName; }
            set { _cameraModelName = value; OnPropertyChanged("CameraModelName"); }
        }

        public CAMERA_TYPE CamType
        {
            get { return _camType; }
            set { _camType = value; OnPropertyChanged("CamType"); }
        }

        /// <summary>
        /// The channel's stream-server slot, -1 while it has none. It is saved, so SiteManager.SetIndx
        /// gives a loaded channel its old slot again.
        /// </summary>
        public int IndStreamServer { get; set; } = -1;

        public DomeType domeType { get; set; }

        public void SetReference(SiteInfo parent, int nIdx)
        {
            pParent = parent;
            nChIdx = nIdx;
        }

        public SiteInfo GetParenet()
        {
            return pParent;
        }

        /// <summary>
        /// Index of the channel in its site's ChannelList.
        /// </summary>
        public int GetChIdx()
        {
            return nChIdx;
        }

        /// <summary>
        /// The dome id the device reports for the channel at login; 1 lets an analog channel use
        /// dome control.
        /// </summary>
        public void SetDomeID(int nID)
        {
            nDomeID = nID;
        }

        public int GetDomeID()
        {
            return nDomeID;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
