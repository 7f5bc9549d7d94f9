using System.Windows;

namespace VMS
{
    /// <summary>
    /// Interaction logic for SubWindow.xaml
    /// </summary>
    public partial class SubWindow
    {
        /// <summary>
        /// Closing the window passes its Closed event to the tab control it hosts.
        /// </summary>
        public SubWindow()
        {
            InitializeComponent();
            this.Closed += ChromeTabControl.Closed;
        }
    }
}
