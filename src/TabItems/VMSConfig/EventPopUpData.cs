/*
 * Holds one channel's event pop-up settings for binding: a motion flag, four alarm flags, an
 * alarm-out flag, an audio flag and an audio file path. Each of these setters raises
 * PropertyChanged through OnPropertyChanged, while Channel is a plain auto-property and raises
 * nothing.
 */
using System;
using System.ComponentModel;


namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// Per-channel pop-up options; all but Channel raise change notifications.
    /// </summary>
    public class EventPopUpData: INotifyPropertyChanged
    {
        private bool _audio;
        private const bool DefaultMotion = true;
        private const string DefaultPath = "";
        /// <summary>
        /// Motion starts true and the path starts empty before any constructor runs, and Audio is
        /// set by neither constructor, so it stays false.
        /// </summary>
        private bool _motion = DefaultMotion;
        private string _audioFilepath = DefaultPath;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public String Channel { get; set; }

        public bool Motion
        {
            get { return _motion; }
            // Setters notify on every assignment, even when the value is unchanged.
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

        // The grid shows the alarm flags through one-way bindings, so they notify too.
        private bool _alarm1, _alarm2, _alarm3, _alarm4, _alarmOut;
        public bool Alarm1 { get { return _alarm1; } set { _alarm1 = value; OnPropertyChanged("Alarm1"); } }
        public bool Alarm2 { get { return _alarm2; } set { _alarm2 = value; OnPropertyChanged("Alarm2"); } }
        public bool Alarm3 { get { return _alarm3; } set { _alarm3 = value; OnPropertyChanged("Alarm3"); } }
        public bool Alarm4 { get { return _alarm4; } set { _alarm4 = value; OnPropertyChanged("Alarm4"); } }
        public bool AlarmOut { get { return _alarmOut; } set { _alarmOut = value; OnPropertyChanged("AlarmOut"); } }

        private void OnPropertyChanged(String info)
        {
            // With no subscriber the event is null and the call does nothing, which is always the
            // case while the constructors assign through the properties.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Parameters map in order to Channel, Motion, Alarm1 to Alarm4, AlarmOut and
        /// AudioFilePath.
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
        public EventPopUpData()
        {
            // Defaults to channel CH01 with motion on and every alarm flag off.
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
