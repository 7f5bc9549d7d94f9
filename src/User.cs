using System.ComponentModel;

namespace VMS
{
    /// <summary>
    /// A login account of the program and its rights. The password itself is not saved: the
    /// account file keeps it only as EncodedPWD.
    /// </summary>
    public class User : INotifyPropertyChanged
    {
        private string _account;
        private string _password;
        private bool _device;
        private bool _ptz;
        private bool _playback;
        private bool _setup;

        public UserType _Type;

        public event PropertyChangedEventHandler PropertyChanged;

        public User()
        {
        }

        public User(string account, string password, UserType type, bool device, bool ptz, bool playback, bool setup)
        {
            _account = account;
            _password = password;
            _Type = type;
            _device = device;
            _ptz = ptz;
            _playback = playback;
            _setup = setup;
        }

        /// <summary>
        /// The built-in accounts: "Admin" with every right and "Guest" with none, both with an
        /// empty password.
        /// </summary>
        public static User NewUserByType(UserType type)
        {
            bool bAdmin = type == UserType.Admin;
            return new User(type.ToString(), "", type, bAdmin, bAdmin, bAdmin, bAdmin);
        }

        public string Account
        {
            get { return _account; }
            set { _account = value; OnPropertyChanged("Account"); }
        }

        public bool Device
        {
            get { return _device; }
            set { _device = value; OnPropertyChanged("Device"); }
        }

        public bool PTZ
        {
            get { return _ptz; }
            set { _ptz = value; OnPropertyChanged("PTZ"); }
        }

        public bool Playback
        {
            get { return _playback; }
            set { _playback = value; OnPropertyChanged("Playback"); }
        }

        public bool Setup
        {
            get { return _setup; }
            set { _setup = value; OnPropertyChanged("Setup"); }
        }

        /// <summary>
        /// The password XOR'd and Base64-encoded, set by UserAccountConfig when it saves and
        /// decoded by UserManagement.DecodePWD after loading.
        /// </summary>
        public string EncodedPWD { get; set; }

        public string GetPassword()
        {
            return _password;
        }

        public void SetPassword(string password)
        {
            _password = password;
        }

        public override string ToString()
        {
            return Account;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
