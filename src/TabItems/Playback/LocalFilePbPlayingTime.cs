/*
 * Wraps a local-file playback time so that bindings see changes to PbTime.
 */
using System;
using System.ComponentModel;

namespace VMS.TabItems.Playback
{
    public class LocalFilePbPlayingTime : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private DateTime _pbTime;

        /// <summary>
        /// The starting time is set without a change notification.
        /// </summary>
        public LocalFilePbPlayingTime(DateTime dT)
        {
            _pbTime = dT;
        }

        public DateTime PbTime
        {
            get
            {
                return _pbTime;
            }
            set
            {
                _pbTime = value;
                OnPropertyChanged("PbTime");
            }
        }
        public void OnPropertyChanged(string s)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(s));
            }
        }
    }
}
