/*
 * Validates a new account's name, password and retyped password when Apply is clicked, showing a
 * pop-up and icon beside each field that fails and hiding them for fields that pass. The three
 * checks run independently, so one click flags every problem. A User is created only when all
 * three pass and the passwords match. It is then added to both the config tab's grid list and
 * UserManagement, sent to the SDK, saved and pushed to the remote config. The window stays open on
 * failure and closes only after a successful create or Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using VMS.CustomizeUtility;

namespace VMS.TabItems.VMSConfig
{
    /// <summary> 
    /// Interaction logic for CreateAccountWindow.xaml 
    /// </summary>
    public partial class CreateAccountWindow : Window
    {
        public CreateAccountWindow()
        {
            InitializeComponent();
        }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            var AccountFlag = true;
            if (CreateAccountUserNameTB.Text != "")
            {
                // The loop does not stop at a match; any match marks the name taken. A successful
                // create adds to this same userList, so reusing the name later is caught here.
                foreach (User user in UserManagement.Instance.userList)
                {
                    if (user.Account == CreateAccountUserNameTB.Text)
                    {
                        //Username exist
                        UserNameExistPopUp.Visibility = Visibility.Visible;
                        UsernameImg.Visibility = Visibility.Visible;
                        UserNamePopUp.Visibility = Visibility.Collapsed;
                        AccountFlag = false;
                    }
                }
                // Names must be 3 to 31 characters and must not start with an underscore: "ab"
                // fails and "abc" passes. This message can appear alongside the taken-name one.
                if (CreateAccountUserNameTB.Text.Length <= 2 || CreateAccountUserNameTB.Text[0] == '_' || CreateAccountUserNameTB.Text.Length > 31)
                {
                    UserNamePopUp.Visibility = Visibility.Visible;
                    UsernameImg.Visibility = Visibility.Visible;
                    AccountFlag = false;
                }
            }
            else
            {
                // An empty name shows both name messages at once.
                UserNamePopUp.Visibility = Visibility.Visible;
                UserNameExistPopUp.Visibility = Visibility.Visible;
                UsernameImg.Visibility = Visibility.Visible;
                AccountFlag = false;
            }
            if (AccountFlag)
            {
                UserNamePopUp.Visibility = Visibility.Collapsed;
                UserNameExistPopUp.Visibility = Visibility.Collapsed;
                UsernameImg.Visibility = Visibility.Collapsed;
            }
            // The password must have at least 6 characters, including at least one letter and one
            // digit. "abc12" fails on length, "abcdef" fails for lacking a digit, and "abc123"
            // passes.
            var originalPwdFlag = true;
            {
                int Letter_flag = 0;
                int Digit_flag = 0;

                if (CreateAccountPWDTB.Password != "")
                {
                    // The scan stops once both kinds have been seen. char.IsLetter and
                    // char.IsNumber accept any Unicode letter or numeric character, not only ASCII
                    // ones.
                    foreach (char c in CreateAccountPWDTB.Password)
                    {
                        if (char.IsLetter(c))
                        {
                            Letter_flag = 1;
                            if (Letter_flag + Digit_flag == 2)
                            {
                                break;
                            }
                        }
                        if (char.IsNumber(c))
                        {
                            Digit_flag = 1;
                            if (Letter_flag + Digit_flag == 2)
                            {
                                break;
                            }
                        }
                    }
                    if (Letter_flag + Digit_flag != 2)
                    {
                        originalPwdFlag = false;
                    }
                    // Length is checked even after the letter/digit test has failed; either
                    // failure alone clears the flag.
                    if (CreateAccountPWDTB.Password.Length <= 5)
                    {
                        originalPwdFlag = false;
                    }
                    if (!originalPwdFlag)
                    {
                        PwdPopUp.Visibility = Visibility.Visible;
                        PwdImg.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    PwdPopUp.Visibility = Visibility.Visible;
                    PwdImg.Visibility = Visibility.Visible;
                    originalPwdFlag = false;
                }
                // The pop-up is hidden only here, so a message shown by an earlier Apply stays
                // until the password passes.
                if (originalPwdFlag)
                {
                    PwdPopUp.Visibility = Visibility.Collapsed;
                    PwdImg.Visibility = Visibility.Collapsed;
                }
            }
            {
                // The retyped password is checked on its own against the same rule, so its pop-up
                // reports format problems separately from the match check below.
                int Letter_flag = 0;
                int Digit_flag = 0;
                var retypePwdFlag = true;
                {
                    if (ConfirmPWDTB.Password != "")
                    {
                        foreach (char c in ConfirmPWDTB.Password)
                        {
                            if (char.IsLetter(c))
                            {
                                Letter_flag = 1;
                                if (Letter_flag + Digit_flag == 2)
                                {
                                    break;
                                }
                            }
                            if (char.IsNumber(c))
                            {
                                Digit_flag = 1;
                                if (Letter_flag + Digit_flag == 2)
                                {
                                    break;
                                }
                            }
                        }
                        if (Letter_flag + Digit_flag != 2)
                        {
                            retypePwdFlag = false;
                        }
                        if (ConfirmPWDTB.Password.Length <= 5)
                        {
                            retypePwdFlag = false;
                        }
                        if (!retypePwdFlag)
                        {
                            ConfirmPwdPopUp.Visibility = Visibility.Visible;
                            ConfirmPwdImg.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        ConfirmPwdPopUp.Visibility = Visibility.Visible;
                        ConfirmPwdImg.Visibility = Visibility.Visible;
                        retypePwdFlag = false;
                    }
                    if (retypePwdFlag)
                    {
                        ConfirmPwdPopUp.Visibility = Visibility.Collapsed;
                        ConfirmPwdImg.Visibility = Visibility.Collapsed;
                    }
                    // The two passwords are compared only when both pass the rule; a mismatch
                    // shows a warning and returns before any account is made.
                    if (originalPwdFlag)
                    {
                        if (retypePwdFlag)
                        {
                            if (CreateAccountPWDTB.Password != ConfirmPWDTB.Password)
                            {
                                UIFunctions.WarningWindow((string)Application.Current.FindResource("PwdNotMatchStr"));
                                return;
                            }
                        }
                    }
                    // All three flags must hold to reach the create path; otherwise the handler
                    // simply ends with the pop-ups showing.
                    if (AccountFlag)
                    {
                        if (originalPwdFlag)
                        {
                            if (retypePwdFlag)
                            {
                                UserNamePopUp.Visibility = Visibility.Collapsed;
                                UsernameImg.Visibility = Visibility.Collapsed;
                                UserNameExistPopUp.Visibility = Visibility.Collapsed;
                                UsernameImg.Visibility = Visibility.Collapsed;
                                PwdPopUp.Visibility = Visibility.Collapsed;
                                PwdImg.Visibility = Visibility.Collapsed;
                                ConfirmPwdPopUp.Visibility = Visibility.Collapsed;
                                ConfirmPwdImg.Visibility = Visibility.Collapsed;

                                // New accounts are created with UserType.NewCreated.
                                var user = new User(CreateAccountUserNameTB.Text, CreateAccountPWDTB.Password, UserType.NewCreated, false, false, false, false);
                                // The same User object goes into the tab's grid list and into
                                // UserManagement.userList; the grid height is adjusted by 1 after
                                // the one row is added.
                                TabItemVMSConfig.Instance.UserAccountList.Add(user);
                                TabItemVMSConfig.Instance.Change_AccountGridViewHeight(1);
                                UserManagement.Instance.userList.Add(user);
                                // The SDK receives the account in TransferData's form once the
                                // local lists hold it. Saving, the remote config update and the
                                // web reload follow, in that order, before the window closes.
                                UserManagement.Instance.CMSSDK_AddAcount(UserManagement.Instance.TransferData(user));
                                UserManagement.Instance.SaveUserAccounts();
                                UserManagement.Instance.UpdateRemoteConfig();
                                MainWindow.ReloadRemoteWeb();

                                Close();
                            }
                        }
                    }
                }
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
