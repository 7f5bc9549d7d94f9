/*
 * Keeps the application's account list in step with three stores: the native CMSSDK account table
 * reached through P/Invoke, a local JSON file of accounts, and two files read by the remote web
 * side (an authority JSON and a digest password file). At startup LoadUserAccount either builds a
 * Guest and Admin pair or restores the saved list, decodes the passwords and registers each
 * account with the SDK. SaveUserAccounts treats the SDK as the source of truth and rebuilds
 * userList from it before writing JSON, so an account must be registered with the SDK before a
 * save. Login_ThisAccount grays or restores tabs and device-setting panels by account type,
 * records the current account and saves.
 */
using VMS.ChromeTab;
using fastJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using VMS.TabItems.LiveView;
using VMS.TabItems.VMSConfig;

namespace VMS
{
    /// <summary>
    /// 此类别管理所有账号，使用单例模式，为家让所有访问同一实例
    /// </summary>
    public class UserManagement
    {
        //將user的資料傳送給remote的指令
        [DllImport("CMSSDK.dll", EntryPoint = "AddUserAccount")]
        public extern static bool AddUserAccount(IntPtr UserData);

        [DllImport("CMSSDK.dll", EntryPoint = "EditUserAccount")]
        public extern static void EditUserAccount(IntPtr UserData);

        [DllImport("CMSSDK.dll", EntryPoint = "DeleteUserAccount")]
        public extern static void DeleteUserAccount(string TargetAccount);

        /// <summary>
        /// GetAccountCount and GetAccount work as a pair: indexes run from 0 to count minus one,
        /// and each returned pointer is read as a CMSSDK_USER structure.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "GetAccountCount")]
        public extern static int GetAccountCount();

        [DllImport("CMSSDK.dll", EntryPoint = "GetAccount")]
        public extern static IntPtr GetAccount(int AccountIndex);

        [DllImport("CMSSDK.dll", EntryPoint = "GetAccountList")]
        public extern static IntPtr GetAccountList(ref int ListCount);

        [DllImport("CMSSDK.dll", EntryPoint = "ClearAccount")]
        public extern static void ClearAccount();

        /// <summary>
        /// Per-account permission queries keyed by account name; in this class only the NewCreated
        /// branch of Login_ThisAccount consults them, while Admin and Guest follow fixed rules.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "GetAccountDevicePermission")]
        public extern static bool GetAccountDevicePermission(string account);

        [DllImport("CMSSDK.dll", EntryPoint = "GetAccountPTZPermission")]
        public extern static bool GetAccountPTZPermission(string account);

        [DllImport("CMSSDK.dll", EntryPoint = "GetAccountPlaybackPermission")]
        public extern static bool GetAccountPlaybackPermission(string account);

        [DllImport("CMSSDK.dll", EntryPoint = "GetAccountSetupPermission")]
        public extern static bool GetAccountSetupPermission(string account);

        /// <summary>
        /// Working copy of the accounts; SaveUserAccounts clears and refills it from the SDK, and
        /// LoadUserAccount replaces it with the list parsed from JSON.
        /// </summary>
        public List<User> userList { get; set; }
        /// <summary>
        /// Stored in the JSON config next to the list, so LoadUserAccount restores the account that
        /// was logged in at the last save.
        /// </summary>
        public User CurrentAccount;
        /// <summary>
        /// Set to true only by the first Guest login; the Admin branch of Login_ThisAccount reads
        /// it to decide whether the LiveView tab is also recovered.
        /// </summary>
        public bool InitialLogined = false;

        private static UserManagement _instance = null;
        private static readonly object _lock = new object();
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static UserManagement Instance
        {
            get
            {
                if (_instance == null) lock (_lock)
                    {
                        _instance = (_instance == null ? (new UserManagement()) : _instance);
                    }

                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get an object; the list stays empty until
        /// LoadUserAccount or CreateDefaultAccounts fills it.
        /// </summary>
        private UserManagement()
        {
            userList = new List<User>();
        }

        public void CreateDefaultAccounts()
        {
            // Guest is added first and so becomes index 0, the account made current below.
            userList.Add(User.NewUserByType(UserType.Guest));
            userList.Add(User.NewUserByType(UserType.Admin));
            // Registration with the SDK matters because SaveUserAccounts discards userList and
            // rebuilds it from the SDK, so an account only in the list would be lost on the next
            // save.
            CMSSDK_AddAcount(TransferData(userList[0]));
            CMSSDK_AddAcount(TransferData(userList[1]));
            this.CurrentAccount = userList[0];
            // Writes the remote authority and digest files for the two new accounts.
            UpdateRemoteConfig();
        }

        /// <summary>
        /// Copies the managed structure into unmanaged memory sized by Marshal.SizeOf and hands the
        /// pointer to the SDK; the SDK's boolean reply is returned, and any exception during
        /// marshalling or the call is logged and reported as false.
        /// </summary>
        public bool CMSSDK_AddAcount(CMSSDK_USER _user)
        {
            try
            {
                IntPtr AccountData = IntPtr.Zero;
                AccountData = Marshal.AllocHGlobal(Marshal.SizeOf(_user));
                Marshal.StructureToPtr(_user, AccountData, true);
                return AddUserAccount(AccountData);
            }
            catch (Exception ex)
            {
                Console.WriteLine("CMSSDK_AddAccount error: {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Deleting needs only the account name, so no structure is marshalled; exceptions are
        /// logged and the caller gets no result.
        /// </summary>
        public void CMSSDK_DeleteAcount(CMSSDK_USER _user)
        {
            try
            {
                DeleteUserAccount(_user.Account);
            }
            catch (Exception ex)
            {
                Console.WriteLine("CMSSDK_DeleteAccount error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Same marshalling as CMSSDK_AddAcount, but the SDK call returns nothing, so the caller
        /// cannot tell whether the edit was accepted.
        /// </summary>
        public void CMSSDK_EditAcount(CMSSDK_USER _user)
        {
            try
            {
                IntPtr AccountData = IntPtr.Zero;
                AccountData = Marshal.AllocHGlobal(Marshal.SizeOf(_user));
                Marshal.StructureToPtr(_user, AccountData, true);
                EditUserAccount(AccountData);
            }
            catch (Exception ex)
            {
                Console.WriteLine("CMSSDK_EditAccount error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// 轉換需傳送到remote 的 CMSSDK_USER 結構
        /// </summary>
        /// <param name="cmsu"></param>
        /// <returns></returns>
        public User TransferData(CMSSDK_USER cmsu)
        {
            // Builds a User from an SDK record, passing name, password, type and the four
            // permission flags positionally to the User constructor.
            User tmpUser = new User(cmsu.Account.ToString(), cmsu.Password.ToString(), cmsu.Type, cmsu.IsDeviceEnable, cmsu.IsPTZEnable, cmsu.IsPlaybackEnable, cmsu.IsSetupEnable);
            return tmpUser;
        }

        public CMSSDK_USER TransferData(User u)
        {
            // The password comes from GetPassword, so the SDK receives the value last given to
            // SetPassword (after DecodePWD, the decoded one), not EncodedPWD.
            CMSSDK_USER tmpUser = new CMSSDK_USER() { Account = u.Account, Password = u.GetPassword(), IsDeviceEnable = u.Device, IsPTZEnable = u.PTZ, IsPlaybackEnable = u.Playback, IsSetupEnable = u.Setup, Type = u._Type };
            return tmpUser;
        }

        /// <summary>
        /// 会将当前的userList的账户和密码记录到本地文件中
        /// </summary>
        public void SaveUserAccounts()
        {
            // The list is emptied and refilled from the SDK table, so the file written below
            // reflects the SDK rather than earlier edits to userList.
            userList.Clear();
            try
            {
                int accountCount = GetAccountCount();
                // get the remote accounts
                for (var i = 0; i < accountCount; ++i)
                {
                    IntPtr AccountPtr = GetAccount(i);
                    // Each pointer from GetAccount is copied into a managed CMSSDK_USER before
                    // conversion to User.
                    CMSSDK_USER remoteUser = (CMSSDK_USER)Marshal.PtrToStructure(AccountPtr, typeof(CMSSDK_USER));
                    userList.Add(TransferData(remoteUser));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            //transfer to userconfig and save the config into json files.
            UserAccountConfig config = new UserAccountConfig(userList, this.CurrentAccount);
            // The config carries both the rebuilt list and CurrentAccount, so callers set
            // CurrentAccount before saving if it should be recorded.
            config.SaveUserAccounts(config);
        }

        /// <summary>
        /// Resolved once, when the singleton is constructed, from the value of
        /// MainWindow.sUserAccountFolder at that moment.
        /// </summary>
        private string UserAccountFileJSONPath = MainWindow.sUserAccountFolder + "\\UserAccount.json";

        public void LoadUserAccount()
        {
            // First run: with no file yet, defaults are created and registered, then saved at once
            // so the next start takes the load path.
            if (!File.Exists(UserAccountFileJSONPath))
            {
                CreateDefaultAccounts();
                SaveUserAccounts();
                return;
            }

            string fileContent = null;
            using (StreamReader sr = new StreamReader(UserAccountFileJSONPath))
            {
                fileContent = sr.ReadToEnd();
            }

            // recover the JSON config.
            UserAccountConfig config = new UserAccountConfig();
            // If parsing throws, the error is only logged and the freshly constructed config is
            // kept, so the list and current account come from its defaults.
            try
            {
                config = fastJSON.JSON.ToObject<UserAccountConfig>(fileContent);
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
            }
            this.userList = config.ConfigUserList;
            this.CurrentAccount = config.ConfigCurrentAcount;
            // Decoding must precede registration, because TransferData sends GetPassword to the
            // SDK.
            DecodePWD();
            // Each loaded account is added to the SDK so that a later SaveUserAccounts, which
            // reads the SDK table, sees the same set.
            foreach (User u in this.userList)
            {
                CMSSDK_AddAcount(TransferData(u));
            }
        }

        /// <summary>
        /// 加载userAccount之后，需要将账户中的加密password进行decode
        /// </summary>
        public void DecodePWD()
        {
            foreach (User u in this.userList)
            {
                // Each stored EncodedPWD is passed through
                // CustomizeUtility.UIFunctions.DecodeXorBase64 and the result kept with
                // SetPassword.
                string tmpPwd = CustomizeUtility.UIFunctions.DecodeXorBase64(u.EncodedPWD);
                u.SetPassword(tmpPwd);
            }
        }

        /// <summary>
        /// Applies the UI rules for the account's type, then makes it current, shows its name,
        /// notifies the login control, saves and resets the log tab to its first page. Every
        /// eTabName loop skips MainWindow, and a type not listed in the switch changes no tabs or
        /// panels.
        /// </summary>
        public void Login_ThisAccount(User _user)
        {
            ChromeTabControl chromeTabControl = ((MainWindow)System.Windows.Application.Current.MainWindow).ChromeTabControl;
            switch (_user._Type)
            {
                case UserType.Admin:
                    // Re-login administrator, recovering any lighted tab.
                    if (!this.InitialLogined)
                    {
                        // Until the first Guest login has set InitialLogined, every tab but
                        // MainWindow is recovered, LiveView included; afterwards LiveView is left
                        // as it is.
                        foreach (eTabName _tabName in Enum.GetValues(typeof(eTabName)))
                        {
                            if (!_tabName.Equals(eTabName.MainWindow))
                            {
                                chromeTabControl.RecoverTab(_tabName);
                            }
                        }
                    }
                    else
                    {
                        foreach (eTabName _tabName in Enum.GetValues(typeof(eTabName)))
                        {
                            if (!_tabName.Equals(eTabName.MainWindow) && !_tabName.Equals(eTabName.LiveView))
                            {
                                chromeTabControl.RecoverTab(_tabName);
                            }
                        }
                    }

                    // Admin shows both split buttons and makes every device-setting expander
                    // clickable and fully opaque, and enables the e-map component.
                    if (ViewConfig.Instance.pDisPlayGrid != null)
                        ViewConfig.Instance.pDisPlayGrid.splitToolbar.SetSplitButtonVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Visible);
                    DeviceContent deviceSetting_admin = DeviceContent.Instance;
                    if(deviceSetting_admin != null)
                    {
                        deviceSetting_admin.DomeControlExp.IsHitTestVisible = true;
                        deviceSetting_admin.DomeControlExp.Opacity = 1;
                        deviceSetting_admin.VideoFormatExp.IsHitTestVisible = true;
                        deviceSetting_admin.VideoFormatExp.Opacity = 1;
                        deviceSetting_admin.FisheyeSettingExp.IsHitTestVisible = true;
                        deviceSetting_admin.FisheyeSettingExp.Opacity = 1;
                        deviceSetting_admin.MotionSetupExp.IsHitTestVisible = true;
                        deviceSetting_admin.MotionSetupExp.Opacity = 1;
                        deviceSetting_admin.ImageSetupExp.IsHitTestVisible = true;
                        deviceSetting_admin.ImageSetupExp.Opacity = 1;

                        if (ViewConfig.Instance.GetViewManagement() != null)
                            ViewConfig.Instance.GetViewManagement().EnableEmapComponent(true);
                    }                    
                    break;
                case UserType.Guest:
                    // Re-login guest need light grey all tab (except main-window).
                    if (this.InitialLogined)
                    {
                        foreach (eTabName _tabName in Enum.GetValues(typeof(eTabName)))
                        {
                            if (!_tabName.Equals(eTabName.MainWindow) && !_tabName.Equals(eTabName.LiveView))
                            {
                                chromeTabControl.LightGreyTab(_tabName);
                            }
                        }
                    }
                    else
                    {
                        foreach (eTabName _tabName in Enum.GetValues(typeof(eTabName)))
                        {
                            if (!_tabName.Equals(eTabName.MainWindow) && !_tabName.Equals(eTabName.LiveView))
                            {
                                chromeTabControl.LightGreyTab(_tabName);
                            }
                        }
                        this.InitialLogined = true;
                    }
                    DeviceContent deviceSetting = DeviceContent.Instance;
                    if (deviceSetting != null)
                    {
                        // Guest turns off interaction on all five expanders but leaves their
                        // Opacity as it was.
                        deviceSetting.DomeControlExp.IsHitTestVisible = false;
                        deviceSetting.VideoFormatExp.IsHitTestVisible = false;
                        deviceSetting.FisheyeSettingExp.IsHitTestVisible = false;
                        deviceSetting.MotionSetupExp.IsHitTestVisible = false;
                        deviceSetting.ImageSetupExp.IsHitTestVisible = false;
                        if (ViewConfig.Instance.GetViewManagement() != null)
                            ViewConfig.Instance.GetViewManagement().EnableEmapComponent(false);
                    }
                    // Split buttons are collapsed for Guest, the opposite of the Visible pair set
                    // for Admin.
                    if (ViewConfig.Instance.pDisPlayGrid != null)
                        ViewConfig.Instance.pDisPlayGrid.splitToolbar.SetSplitButtonVisibility(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Collapsed);
                    break;
                // the permission of newly create account must be determined by data qureied from remote.
                case UserType.NewCreated:
                    DeviceContent deviceSetting2 = DeviceContent.Instance;
                    // Each control follows one SDK query by account name: Device decides the
                    // DeviceSetting tab, Playback the Playback tab, Setup the Record, VMSConfig
                    // and VMSLog tabs plus four expanders and the e-map, and PTZ the dome
                    // expander. Opacity is never touched here.
                    if (UserManagement.GetAccountDevicePermission(_user.Account))
                    {
                        chromeTabControl.RecoverTab(eTabName.DeviceSetting);
                    }
                    else
                    {
                        chromeTabControl.LightGreyTab(eTabName.DeviceSetting);
                    }
                    if (UserManagement.GetAccountPlaybackPermission(_user.Account))
                    {
                        chromeTabControl.RecoverTab(eTabName.Playback);
                    }
                    else
                    {
                        chromeTabControl.LightGreyTab(eTabName.Playback);
                    }
                    if (UserManagement.GetAccountSetupPermission(_user.Account))
                    {
                        chromeTabControl.RecoverTab(eTabName.Record);
                        chromeTabControl.RecoverTab(eTabName.VMSConfig);
                        chromeTabControl.RecoverTab(eTabName.VMSLog);

                        // Expanders are changed only when a DeviceContent instance exists; tab
                        // changes happen regardless.
                        if (deviceSetting2 != null)
                        {
                            deviceSetting2.VideoFormatExp.IsHitTestVisible = true;
                            deviceSetting2.FisheyeSettingExp.IsHitTestVisible = true;
                            deviceSetting2.MotionSetupExp.IsHitTestVisible = true;
                            deviceSetting2.ImageSetupExp.IsHitTestVisible = true;
                        }
                        if (ViewConfig.Instance.GetViewManagement() != null)
                            ViewConfig.Instance.GetViewManagement().EnableEmapComponent(true);
                    }
                    else
                    {
                        chromeTabControl.LightGreyTab(eTabName.Record);
                        chromeTabControl.LightGreyTab(eTabName.VMSConfig);
                        chromeTabControl.LightGreyTab(eTabName.VMSLog);

                        if (deviceSetting2 != null)
                        {
                            deviceSetting2.VideoFormatExp.IsHitTestVisible = false;
                            deviceSetting2.FisheyeSettingExp.IsHitTestVisible = false;
                            deviceSetting2.MotionSetupExp.IsHitTestVisible = false;
                            deviceSetting2.ImageSetupExp.IsHitTestVisible = false;
                        }
                        if (ViewConfig.Instance.GetViewManagement() != null)
                            ViewConfig.Instance.GetViewManagement().EnableEmapComponent(false);
                    }
                    if (UserManagement.GetAccountPTZPermission(_user.Account))
                    {
                        if (deviceSetting2 != null) deviceSetting2.DomeControlExp.IsHitTestVisible = true;
                    }
                    else
                    {
                        if (deviceSetting2 != null) deviceSetting2.DomeControlExp.IsHitTestVisible = false;
                    }
                    // Instead of setting split button visibility directly, the toolbar's loaded
                    // handler is re-run with null sender and arguments.
                    if (ViewConfig.Instance.pDisPlayGrid != null)
                        ViewConfig.Instance.pDisPlayGrid.splitToolbar.splitToolBar_loaded(null, null);
                    break;
            }
            // Set before SaveUserAccounts so the saved config records this login.
            this.CurrentAccount = _user;

            // change account name
            System.Windows.Controls.TextBlock tbAccount = CustomizeUtility.UIFunctions.FindAccountTB();
            tbAccount.Text = _user.Account;
            // SaveUserAccounts follows, rebuilding userList from the SDK and writing it with the
            // new CurrentAccount.
            TabItems.LoginPage.LoginControl.OnAccountLogined();

            // save the state of user account
            SaveUserAccounts();


            // change the selected tab page
            VMS.TabItems.VMSConfig.TabItemVMSConfig.Instance.logTabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// 将当前的账户信息的账户名和密码更新到remote web端
        /// </summary>
        public void UpdateRemoteConfig()
        {
            // Update plugins/sp/account_config.json for Account Authority
            string sAccountConfgFile = MainWindow.sRemoteJsonFilesFolder + "\\account_config.json";
            // The authority JSON is built by concatenation: this opening text, one entry per
            // account, then the closing braces.
            string sAccountConfgString = null;
            sAccountConfgString += "{ \"Account_Setting\" : {";
            // Append is false, so the file is rewritten completely on each call; the digest file
            // below is opened the same way.
            using (StreamWriter s = new StreamWriter(sAccountConfgFile, false))
            {
                string tmpContent = null;
                int counter = 0;
                // UserManagement.Instance is this same object, so this loop and the digest loop
                // below read the same list.
                foreach (User u in UserManagement.Instance.userList)
                {
                    // Authority is a bit mask: Playback 0x1, Device 0x2, PTZ 0x4, live view 0x8
                    // for everyone, Setup 0x10. A user with only Device and Setup gets 0x2 + 0x10
                    // + 0x8 = 26.
                    int sAuthority = 0;
                    if (u.Device)   sAuthority += 0x2;
                    if (u.Playback) sAuthority += 0x1;
                    if (u.PTZ)      sAuthority += 0x4;
                    if (u.Setup)    sAuthority += 0x10;
                    sAuthority += 0x8;  //enable Live view.
                    // An entry reads "name" : { "Account_Authority" : 26 } for the example above.
                    tmpContent += "\"" + u.Account + "\" : { \"Account_Authority\" : " + sAuthority + " }";
                    counter++;
                    // A comma follows every entry but the last, found by comparing the running
                    // counter with the list count. With no users, null concatenates as empty and
                    // the file holds { "Account_Setting" : { } }.
                    if (counter != UserManagement.Instance.userList.Count)
                        tmpContent += ", ";
                }
                tmpContent += " } }";
                sAccountConfgString += tmpContent;
                s.Write(sAccountConfgString);
            }

            //update passwd.digest
            string sPasswdFile = MainWindow.sRemoteWebFolder + "\\conf\\passwd.digest";
            using (StreamWriter s = new StreamWriter(sPasswdFile, false))
            {
                string sPasswdString = null;
                string sStrPrefix = null;
                string sStrMD5 = null;
                int counter = 0;
                foreach (User u in this.userList)
                {
                    // Each line is account:VMS:hash, where hash is the MD5 of
                    // account:VMS:password, the user:realm:hash layout of HTTP Digest password
                    // files with VMS as the realm.
                    sPasswdString = u.Account + ":VMS:" + u.GetPassword();
                    sStrPrefix = u.Account + ":VMS:";
                    sStrMD5 = sStrMD5 + sStrPrefix + EncodeMd5(sPasswdString);
                    counter++;
                    // Lines are joined with a newline and the last has none; with no users sStrMD5
                    // stays null and the rewritten file is empty.
                    if (counter != this.userList.Count)
                        sStrMD5 += "\n";

                    sPasswdString = null;
                    sStrPrefix = null;
                }
                s.Write(sStrMD5);
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input, so each non-ASCII character is hashed as '?'. The
        /// 16-byte digest becomes 32 hex digits, formatted upper case by X2 and then lowered, so
        /// byte 0xAB ends up as ab.
        /// </summary>
        public string EncodeMd5(string str)
        {
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.ASCII.GetBytes(str));
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("X2"));
                
            }
            return sBuilder.ToString().ToLower();
        }
    }
}
