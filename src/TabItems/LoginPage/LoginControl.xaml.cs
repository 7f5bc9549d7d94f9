/*
 * Shows the logged-in account's name in a toggle button with a popup, and opens the login window
 * from that popup. Each loaded control subscribes ShowAccount to the static AccountLogined event,
 * which copies the name of UserManagement's current account into LoginedAccount. LoginedAccount
 * then raises PropertyChanged, so bindings to it refresh. Checking the toggle opens the popup.
 * Clicking inside the popup closes it, may switch the session to the first user, and opens a
 * LoginWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;


namespace VMS.TabItems.LoginPage
{
    /// <summary>
    /// LoginControl.xaml 的互動邏輯
    /// </summary>
    public partial class LoginControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds "Guest" only until the control loads and ShowAccount replaces it.
        /// </summary>
        private string _loginedAccount = "Guest";
        public string LoginedAccount
        {
            get
            {
                return _loginedAccount;
            }
            set
            {
                _loginedAccount = value;
                // Without this notification, anything bound to LoginedAccount would keep showing
                // the previous name.
                OnPropertyChanged("LoginedAccount");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a call through null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Raised by each login, so the login control of every window, not only the main
        /// window's, shows the account.
        /// </summary>
        internal static event Action AccountLogined;

        /// <summary>
        /// Calls ShowAccount on every loaded control; with no subscribers the null-conditional
        /// makes this a no-op.
        /// </summary>
        internal static void OnAccountLogined()
        {
            AccountLogined?.Invoke();
        }

        public LoginControl()
        {
            InitializeComponent();
            // A control on screen (a SubWindow's too, one opened after the login included) shows
            // the current account and follows the next logins until its window closes.
            Loaded += (s, e) => { ShowAccount(); AccountLogined -= ShowAccount; AccountLogined += ShowAccount; };
            // The event is static, so without this it would keep the control reachable after its
            // window closes.
            Unloaded += (s, e) => AccountLogined -= ShowAccount;
        }

        private void ShowAccount()
        {
            // Reads through the UserManagement singleton and assumes CurrentAccount is set.
            LoginedAccount = UserManagement.Instance.CurrentAccount.Account;
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggle = sender as ToggleButton;
            // IsChecked is a nullable bool, so both false and null close the popup.
            if (toggle.IsChecked == true)
            {
                LoginPopup.IsOpen = true;
            }
            else
            {
                LoginPopup.IsOpen = false;
            }
        }

        #region UI events
        private void PopUpBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            var parent = sender as Border;
            parent.Background = new SolidColorBrush(Colors.Black);
            // Relies on the popup layout: the Border's child must be a StackPanel whose second
            // child is a TextBlock, or a cast yields null and the next line throws.
            var imgaccess = ((parent.Child as StackPanel).Children[1]) as TextBlock;
            imgaccess.Foreground = new SolidColorBrush(Colors.White);
        }

        private void PopUpBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            var parent = sender as Border;
            parent.Background = new SolidColorBrush(Colors.White);
            var imgaccess = ((parent.Child as StackPanel).Children[1]) as TextBlock;
            imgaccess.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void PopUp_Click(object sender, MouseButtonEventArgs e)
        {
            var p = sender as System.Windows.Controls.Primitives.Popup;
            p.IsOpen = false;
            // A non-admin session is first switched to userList[0]; an admin session stays logged
            // in while the login window is open.
            if (UserManagement.Instance.CurrentAccount._Type != UserType.Admin)
            {
                UserManagement.Instance.Login_ThisAccount(UserManagement.Instance.userList[0]);
            }

            LoginWindow win = new LoginWindow();
            win.Show();
            // Unchecking keeps the toggle in step with the popup closed above, so the next click
            // opens it again.
            LoginToggle.IsChecked = false;
        }

        private void LoginToggle_MouseEnter(object sender, MouseEventArgs e)
        {
            // Built on each hover, so the tooltip shows the account current at that moment, not at
            // load.
            ToolTip tooltip = new ToolTip();
            tooltip.Content = UserManagement.Instance.CurrentAccount.Account;
            LoginToggle.ToolTip = tooltip;
        }
        #endregion
    }
}
