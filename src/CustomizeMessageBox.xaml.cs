using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace VMS
{
    /// <summary>
    /// The client's message box: a picture, a message and OK (Cancel is there for callers that
    /// show it). Callers reach the named parts directly to fit it to their message.
    /// </summary>
    public partial class CustomizeMessageBox : Window
    {
        private bool _isClosed;

        /// <summary>
        /// iconPath is the window icon, a resource path such as "Icon.ico" ("" keeps the default);
        /// icon is the picture beside the message.
        /// </summary>
        public CustomizeMessageBox(string iconPath, System.Drawing.Icon icon = null)
        {
            InitializeComponent();
            if (iconPath != "")
            {
                this.Icon = new BitmapImage(new Uri(iconPath, UriKind.Relative));
            }
            SetInfo("", icon);
            this.Closed += (sender, e) => _isClosed = true;
        }

        /// <summary>
        /// Sets the message and the picture beside it (none when icon is null).
        /// </summary>
        public void SetInfo(string msg, System.Drawing.Icon icon)
        {
            MessageText.Text = msg;
            ImageIcon.Source = icon == null ? null :
                Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Shows the box modally, above all other windows when topmost is true, and returns its
        /// result: true for OK, false for Cancel or the close box.
        /// </summary>
        public bool? ShowWindow(bool topmost)
        {
            this.Topmost = topmost;
            return ShowDialog();
        }

        /// <summary>
        /// True once the box has been closed.
        /// </summary>
        public bool IsClose()
        {
            return _isClosed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
