/*
 * A dialog that takes a new password twice. When both boxes are filled, equal and pass CheckInput,
 * it writes the password into the password box of the first open ChangeAccountWindow and closes. A
 * failed check leaves the dialog open and shows the warning popup and image beside each box at
 * fault.
 */
using System.Windows;
using System.Windows.Controls;

using VMS.CustomizeUtility;

namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// NewPwdWindow.xaml 的互動邏輯
    /// </summary>
    public partial class NewPwdWindow : Window
    {
        public NewPwdWindow()
        {
            InitializeComponent();
        }

        private void NewPwd_CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 判斷輸入的密碼是否符合規則
        /// </summary>
        /// <returns>true 為符合規則</returns>
        private bool CheckInput()
        {
            // Both boxes are always checked, so both warnings can show at once. A password passes
            // when it is longer than five characters and holds at least one letter or digit: abc12
            // fails on length, !!!!!! fails for having neither, and abc!!1 passes. This method
            // only shows warnings; NewPwd_OKClick hides them.
            bool isCorrect = true;
            bool dontmatch = true;//是否輸入的密碼既沒有符合第一個跟第二個條件
            foreach (char tmp in ChangeAccountPWDTB.Password)
            {
                if (char.IsLetter(tmp) || char.IsNumber(tmp))
                {
                    dontmatch = false;
                }
            }
            if (ChangeAccountPWDTB.Password.Length <= 5 || dontmatch)
            {
                PwdPopUp.Visibility = System.Windows.Visibility.Visible;
                PwdImg.Visibility = System.Windows.Visibility.Visible;
                isCorrect = false;
            }
            dontmatch = true;
            foreach (char tmp in ChangeConfirmPWDTB.Password)
            {
                if (char.IsLetter(tmp) || char.IsNumber(tmp))
                {
                    dontmatch = false;
                }
            }
            if (ChangeConfirmPWDTB.Password.Length <= 5 || dontmatch)
            {
                ConfirmPwdPopUp.Visibility = System.Windows.Visibility.Visible;
                ConfirmPwdImg.Visibility = System.Windows.Visibility.Visible;
                isCorrect = false;
            }
            return isCorrect;
        }

        private void NewPwd_OKClick(object sender, RoutedEventArgs e)
        {
            if (ChangeAccountPWDTB.Password != "" && ChangeConfirmPWDTB.Password != "")
            {
                // Equality is tested before the rules, so mismatched passwords raise only the
                // warning window and CheckInput never runs.
                if (ChangeAccountPWDTB.Password != ChangeConfirmPWDTB.Password)
                {
                    UIFunctions.WarningWindow((string)Application.Current.FindResource("PwdNotMatchStr"));
                    return;
                }
                if (!CheckInput())
                {
                    return;
                }
                // Warnings are cleared only here, once every check has passed.
                PwdPopUp.Visibility = Visibility.Hidden;
                PwdImg.Visibility = Visibility.Hidden;
                ConfirmPwdPopUp.Visibility = Visibility.Hidden;
                ConfirmPwdImg.Visibility = Visibility.Hidden;
                // Only the first ChangeAccountWindow found receives the password. With none open,
                // the dialog still closes and the value is dropped.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is ChangeAccountWindow)
                    {
                        (window as ChangeAccountWindow).ChangeAccountPWDTB.Password = ChangeAccountPWDTB.Password;
                        break;
                    }
                }
                Close();
            }
            else if (ChangeAccountPWDTB.Password == "")
            {
                // Reached with the first box empty; the confirm warning shows or hides depending
                // on whether the second box is empty too.
                PwdImg.Visibility = Visibility.Visible;
                PwdPopUp.Visibility = Visibility.Visible;
                if (ChangeConfirmPWDTB.Password == "")
                {
                    ConfirmPwdPopUp.Visibility = Visibility.Visible;
                    ConfirmPwdImg.Visibility = Visibility.Visible;
                }
                else
                {
                    ConfirmPwdPopUp.Visibility = Visibility.Hidden;
                    ConfirmPwdImg.Visibility = Visibility.Hidden;
                }
            }
            else if (ChangeConfirmPWDTB.Password == "")
            {
                // Reached with the first box filled and the confirm box empty.
                ConfirmPwdPopUp.Visibility = Visibility.Visible;
                ConfirmPwdImg.Visibility = Visibility.Visible;
                if (ChangeAccountPWDTB.Password == "")
                {
                    PwdImg.Visibility = Visibility.Visible;
                    PwdPopUp.Visibility = Visibility.Visible;
                }
                else
                {
                    PwdImg.Visibility = Visibility.Hidden;
                    PwdPopUp.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
