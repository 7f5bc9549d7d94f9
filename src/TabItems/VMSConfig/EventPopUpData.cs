using System;
using System.ComponentModel;


namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// Per-channel pop-up options; only Motion, Audio and AudioFilePath raise change notifications.
    /// </summary>
    public class EventPopUpData: INotifyPropertyChanged
    {
        private bool _audio;
        private const bool DefaultMotion = true;
        private const string DefaultPath = "";
        private bool _motion = DefaultMotion;
        private string _audioFilepath = DefaultPath;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public String Channel { get; set; }

        public bool Motion
        {
            get { return _motion; }
            set
            {
                _motion = value;
                OnPropertyChanged("Motion");
            }
        }
        public string AudioFilePath
        {
            get { return _audioFilepath; }
            set
            {
                _audioFilepath = value;
                OnPropertyChanged("AudioFilePath");
            }
        }
        public bool Audio
        {
            get { return _audio; }
            set
            {
                _audio = value;
                OnPropertyChanged("Audio");
            }
        }

        /// <summary>
        /// These alarm flags raise no PropertyChanged, so bound views are not refreshed when they
        /// are set in code.
        /// </summary>
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
        public bool Alarm3 { get; set; }
        public bool Alarm4 { get; set; }
        public bool AlarmOut { get; set; }

        private void OnPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Audio is not a constructor parameter and keeps its default of false.
        /// </summary>
        public EventPopUpData(string ch, bool m, bool a1, bool a2, bool a3, bool a4, bool aout, string path)
        {
            this.Channel = ch;
            this.Motion = m;
            this.Alarm1 = a1;
            this.Alarm2 = a2;
            this.Alarm3 = a3;
            this.Alarm4 = a4;
            this.AlarmOut = aout;
            this.AudioFilePath = path;
        }
        /// <summary>
        /// Defaults to channel "CH01" with only motion enabled and no audio file.
        /// </summary>
        public EventPopUpData()
        {
            this.Channel = "CH01";
            this.Motion = true;
            this.Alarm1 = false;
            this.Alarm2 = false;
            this.Alarm3 = false;
            this.Alarm4 = false;
            this.AlarmOut = false;
            this.AudioFilePath = "";
        }
    }
}
