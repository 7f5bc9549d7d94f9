/*
 * Lets the user pick an account from UserManagement's user list and log in with its password. The
 * constructor fills the combo box and preselects the current account. Confirming compares the
 * typed password with the selected user's GetPassword. On a match it makes that user current,
 * calls Login_ThisAccount and closes the window; otherwise it shows a warning.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VMS.CustomizeUtility;


namespace VMS.TabItems.LoginPage
{
    /// <summary>
    /// LoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();

            AccountCombo.ItemsSource = UserManagement.Instance.userList;
            // If no user's Account matches the current one, FirstOrDefault returns null, IndexOf
            // gives -1, and the combo box starts with nothing selected.
            AccountCombo.SelectedIndex = UserManagement.Instance.userList.IndexOf(UserManagement.Instance.userList.FirstOrDefault(acc => acc.Account == UserManagement.Instance.CurrentAccount.Account));
            AccountCombo.DisplayMemberPath = "Account";
        }

        private void LoginCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LoginConfirm(object sender, RoutedEventArgs e)
        {
            if (LoginPasswordBox.Password != null)
            {
                User selectedAccount = AccountCombo.SelectedItem as User;
                if (selectedAccount != null && LoginPasswordBox.Password == selectedAccount.GetPassword())
                {
                    // CurrentAccount is assigned before Login_ThisAccount runs for the same user.
                    UserManagement.Instance.CurrentAccount = selectedAccount;
                    UserManagement.Instance.Login_ThisAccount(selectedAccount);
                    this.Close();
                }
                else
                {
                    // A wrong password or an empty selection leaves the current account unchanged
                    // and the window open.
                    UIFunctions.WarningWindow(Application.Current.FindResource("WarWrongpwdStr") as string);
                }
            }
        }

        private void AccountCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the box stops a password typed for one account from being submitted for
            // another.
            LoginPasswordBox.Clear();
        }


    }
}
