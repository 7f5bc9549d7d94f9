/*
 * Keeps the user accounts and their permission flags in a JSON file in the settings folder,
 * written through MainWindow.WriteToFile. A single instance, made on first access to Instance,
 * reads the file in its private constructor and uses an empty list if the file is missing, fails
 * to parse or has no list. It then writes the file back at once in the form fastJSON produces.
 * SaveConfig serializes again and writes only when the text differs from the last text kept.
 * Reload builds a fresh instance but keeps the same BindingList object, so controls bound to Users
 * see the new contents.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using fastJSON;

namespace VMS.TabItems.UserSetting
{
    public sealed class UserSettingConfig
    {
        #region Variables
        private static readonly string _settingsFolder = MainWindow.sSettingFolder;
        /// <summary>
        /// The path is joined with a backslash, the Windows separator.
        /// </summary>
        private static readonly string _jsonPath = _settingsFolder + "\\UserSetting.json";
        #endregion

        #region Properties
        /// <summary>
        /// This hands out the live list inside _json, so edits to it are picked up by the next
        /// SaveConfig.
        /// </summary>
        public BindingList<UserConfigJson.User> Users { get { return _json.Users; } }
        #endregion


        #region Json Structure
        [Serializable]
        public class UserConfigJson
        {
            public BindingList<User> Users { get; set; }

            public UserConfigJson()
            {
                Users = new BindingList<User>();

            }

            public class User : INotifyPropertyChanged
            {
                public string UserName { get; set; }
                public UserType UserType { get; set; }
                public string Password { get; set; }

                public bool IsAll { get; set; }

                public bool IsLiveView { get; set; }
                public bool IsViewManagement_Live { get; set; }
                public bool IsCameraInfo_Live { get; set; }
                public bool IsDomeControl_Live { get; set; }
                public bool IsSnapshot_Live { get; set; }
                public bool IsAudio_Live { get; set; }
                public bool IsZoom_Live { get; set; }

                public bool IsPlayback { get; set; }
                public bool IsRemotePb { get; set; }
                public bool IsLocalPb { get; set; }
                public bool IsLocalFilePb { get; set; }
                public bool IsSnapshot_Pb { get; set; }
                public bool IsAudio_Pb { get; set; }
                public bool IsZoom_Pb { get; set; }

                public bool IsRecord { get; set; }
                public bool IsRecordPath { get; set; }
                public bool IsRecordTemplate { get; set; }

                public User()
                {
                }

                /// <summary>
                /// Copies the edit form into a new record. IsChecked.Value throws if a checkbox is
                /// left in its indeterminate (null) state. The UserType cast takes the combo's
                /// index as the enum value, so the item order must match the enum's order.
                /// </summary>
                public User(AccountEditWindow window)
                {
                    UserName = window.UserNameText.Text;
                    UserType = (UserType)window.UserTypeCombo.SelectedIndex;
                    Password = window.PwText.Text;

                    IsAll = window.AllPermitCheckBox.IsChecked.Value;

                    IsLiveView = window.LivePermitCheckBox.IsChecked.Value;
                    IsViewManagement_Live = window.ViewManagement_Live.IsChecked.Value;
                    IsCameraInfo_Live = window.CameraInfo_Live.IsChecked.Value;
                    IsDomeControl_Live = window.DomeControl_Live.IsChecked.Value;
                    IsSnapshot_Live = window.Snapshot_Live.IsChecked.Value;
                    IsAudio_Live = window.Audio_Live.IsChecked.Value;
                    IsZoom_Live = window.ImageZoom_Live.IsChecked.Value;

                    IsPlayback = window.PbPermitCheckBox.IsChecked.Value;
                    IsRemotePb = window.RemotePb.IsChecked.Value;
                    IsLocalPb = window.LocalPb.IsChecked.Value;
                    IsLocalFilePb = window.LocalFilePb.IsChecked.Value;
                    IsSnapshot_Pb = window.Snapshot_Pb.IsChecked.Value;
                    IsAudio_Pb = window.Audio_Pb.IsChecked.Value;
                    IsZoom_Pb = window.ImageZoom_Pb.IsChecked.Value;

                    IsRecord = window.RecordPermitCheckBox.IsChecked.Value;
                    IsRecordPath = window.RecordPath.IsChecked.Value;
                    IsRecordTemplate = window.RecordTemplate.IsChecked.Value;
                }

                /// <summary>
                /// Builds a SuperAdmin with the fixed password and every permission flag set to
                /// true.
                /// </summary>
                public User(string name)
                {
                    UserName = name;
                    UserType = UserType.SuperAdmin;
                    Password = "1234";

                    IsAll = true;

                    IsLiveView = true;
                    IsViewManagement_Live = true;
                    IsCameraInfo_Live = true;
                    IsDomeControl_Live = true;
                    IsSnapshot_Live = true;
                    IsAudio_Live = true;
                    IsZoom_Live = true;

                    IsPlayback = true;
                    IsRemotePb = true;
                    IsLocalPb = true;
                    IsLocalFilePb = true;
                    IsSnapshot_Pb = true;
                    IsAudio_Pb = true;
                    IsZoom_Pb = true;

                    IsRecord = true;
                    IsRecordPath = true;
                    IsRecordTemplate = true;
                }

                public event PropertyChangedEventHandler PropertyChanged;
                protected virtual void OnPropertyChanged(string propertyName)
                {
                    // The handler is copied to a local first, so an unsubscribe between the null
                    // check and the call cannot cause a null call.
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion

        #region Save and Read Config Method
        private static UserSettingConfig _instance;
        private string _jsonString;
        private UserConfigJson _json;

        public static UserSettingConfig Instance
        {
            get { return _instance ?? (_instance = new UserSettingConfig()); }
        }

        private UserSettingConfig()
        {
            try
            {
                Directory.CreateDirectory(_settingsFolder);
                if (File.Exists(_jsonPath))
                {
                    // If ReadAllText or ToObject throws, control jumps to the catch block below
                    // and _json stays null there.
                    _json = fastJSON.JSON.ToObject<UserConfigJson>(File.ReadAllText(_jsonPath));
                }

                if (_json == null)
                {
                    _json = new UserConfigJson();
                }

                if (_json.Users == null)
                {
                    _json.Users = new BindingList<UserConfigJson.User>();
                }

                // This text is the baseline that SaveConfig compares against, so a load with no
                // later edits causes no second write.
                _jsonString = fastJSON.JSON.ToJSON(_json);
                SaveJson(_jsonString);
            }

            catch (Exception)
            {
                // When the read, parse or write fails, _jsonString is still null. The next
                // SaveConfig then always writes, because no string equals null.
                if (_json == null)
                {
                    _json = new UserConfigJson();
                }
            }
        }

        /// <summary>
        /// Reads UserSetting.json again after an import, into the list the User Setting tab shows.
        /// </summary>
        public static void Reload()
        {
            // The old list is taken before _instance is replaced. If no instance existed yet, this
            // line creates one, so the file is read twice.
            BindingList<UserConfigJson.User> users = Instance.Users;
            _instance = new UserSettingConfig();
            // The old list is cleared and refilled item by item, and not replaced, so its bindings
            // get change events and stay attached.
            users.Clear();
            foreach (UserConfigJson.User user in _instance.Users)
                users.Add(user);
            // The new instance is pointed back at the old list, so Users and SaveConfig work on
            // the list the tab shows.
            _instance._json.Users = users;
        }

        private void SaveJson(string json)
        {
            MainWindow.WriteToFile(_jsonPath, json);
        }

        public void SaveConfig()
        {
            // These fastJSON parameters are global and stay set after this call.
            JSON.Parameters.UseExtensions = false;
            JSON.Parameters.UseUTCDateTime = false;
            var json = fastJSON.JSON.ToJSON(_json);
            // Example: if a checkbox edit flips one flag from true to false, the text differs, so
            // it becomes the new baseline and is written. With no edits the text matches and
            // nothing is written.
            if (!json.Equals(_jsonString))
            {
                _jsonString = json;
                SaveJson(_jsonString);
            }
        }
        #endregion
    }
}
