/*
 * Bindable playback time picker state: a numeric PbTime and separate hour, minute and second
 * strings. Each setter raises PropertyChanged under its own property name. The class does not keep
 * the numeric time and the three strings in step, so whoever sets one must set the others.
 */
using System.ComponentModel;

namespace VMS.TabItems.Playback
{
    public class SelectPbTime : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double _pbTime;
        public double PbTime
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

        private string _pbTimeHr;
        public string PbTimeHr
        {
            get
            {
                return _pbTimeHr;
            }
            set
            {
                _pbTimeHr = value;
                OnPropertyChanged("PbTimeHr");
            }
        }

        private string _pbTimeMin;
        public string PbTimeMin
        {
            get
            {
                return _pbTimeMin;
            }
            set
            {
                _pbTimeMin = value;
                OnPropertyChanged("PbTimeMin");
            }
        }
        private string _pbTimeSec;
        public string PbTimeSec
        {
            get
            {
                return _pbTimeSec;
            }
            set
            {
                _pbTimeSec = value;
                OnPropertyChanged("PbTimeSec");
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
