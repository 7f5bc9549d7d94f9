using System;
using System.Collections.Generic;
using System.Text;
using fastJSON;
using VMS.CustomizeUtility;

namespace VMS
{
    /// <summary>
    /// The content of UserAccount.json: the accounts and the one logged in.
    /// </summary>
    public class UserAccountConfig
    {
        public List<User> ConfigUserList { get; set; }
        public User ConfigCurrentAcount { get; set; }

        public UserAccountConfig()
        {
            ConfigUserList = new List<User>();
        }

        public UserAccountConfig(List<User> users, User current)
        {
            ConfigUserList = users;
            ConfigCurrentAcount = current;
        }

        /// <summary>
        /// Writes the config to UserAccount.json. Each listed account's password goes in only as
        /// EncodedPWD, the inverse of UIFunctions.DecodeXorBase64: XOR, UTF-8, Base64.
        /// </summary>
        public void SaveUserAccounts(UserAccountConfig config)
        {
            foreach (User u in config.ConfigUserList)
                u.EncodedPWD = Convert.ToBase64String(Encoding.UTF8.GetBytes(UIFunctions.XorData(u.GetPassword())));
            MainWindow.WriteToFile(MainWindow.sUserAccountFolder + "\\UserAccount.json", JSON.ToJSON(config));
        }
    }
}
