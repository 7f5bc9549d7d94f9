using System.Windows;
using System.Windows.Controls;
using VMS.CustomizeUtility;

namespace VMS.TabItems.VMSConfig
{
    /// <summary> 
    /// Interaction logic for ChangeAccountWindow.xaml 
    /// </summary>
    public partial class ChangeAccountWindow : Window
    {
        private User _user;

        public ChangeAccountWindow()
        {
            InitializeComponent();
            ChangeAccountUserNameTB.Text = (TabItemVMSConfig.Instance.AccountGridView.SelectedItem as User).Account;
            ChangeAccountPWDTB.Password = (TabItemVMSConfig.Instance.AccountGridView.SelectedItem as User).GetPassword();
            ChangeAccountPWDTB.IsHitTestVisible = false;
            _user = (TabItemVMSConfig.Instance.AccountGridView.SelectedItem as User);
            // Built-in names stay; a renamed Guest would also move from userList[0], where
            // LoginControl expects it.
            if (_user._Type == UserType.Admin || _user._Type == UserType.SuperAdmin || _user._Type == UserType.Guest)
            {
                ChangeAccountUserNameTB.IsHitTestVisible = false;
            }
        }
        private void ChangeAccountWin_CancelClick(object sender, RoutedEventArgs e)            //----------------ChangeAccountWin Cancel Button
        {
            foreach(Window w in Application.Current.Windows)
            {
                if(w is NewPwdWindow)
                {
                    w.Close();
                }
            }
            this.Close();
        }
        private void Change_Click(object sender, RoutedEventArgs e)                     //-----------------Change Password button for Change Account Window
        {
            if (_user._Type != UserType.SuperAdmin)
            {
                NewPwdWindow newPwdWindow = new NewPwdWindow();
                newPwdWindow.Show();
            }
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (_user._Type == UserType.Admin)
            {
                ChangeAccountUserNameTB.Text = "Admin";
            }
            // A changed name must pass the rules CreateAccountWindow applies to a new one.
            string newAccount = ChangeAccountUserNameTB.Text;
            if (newAccount != _user.Account && (newAccount.Length <= 2 || newAccount[0] == '_' || newAccount.Length > 31
                || UserManagement.Instance.userList.Exists(u => u.Account == newAccount)))
            {
                UIFunctions.WarningWindow((string)Application.Current.FindResource("UserNameInvalidStr"));
                return;
            }
            // The SDK keys accounts by name, so a renamed account is added under the new name and,
            // once the SDK has taken it, deleted under the old one; a name it refuses (taken) is
            // not kept, nor the password typed with it.
            string oldAccount = _user.Account;
            string oldPassword = _user.GetPassword();
            _user.Account = ChangeAccountUserNameTB.Text;
            _user.SetPassword(ChangeAccountPWDTB.Password);
            if (oldAccount == _user.Account)
                UserManagement.Instance.CMSSDK_EditAcount(UserManagement.Instance.TransferData(_user));
            else if (UserManagement.Instance.CMSSDK_AddAcount(UserManagement.Instance.TransferData(_user)))
                UserManagement.Instance.CMSSDK_DeleteAcount(new CMSSDK_USER { Account = oldAccount });
            else
            {
                _user.Account = oldAccount;
                _user.SetPassword(oldPassword);
            }
            UserManagement.Instance.SaveUserAccounts();
            UserManagement.Instance.UpdateRemoteConfig();
            MainWindow.ReloadRemoteWeb();
            this.Close();
        }
    }
}
