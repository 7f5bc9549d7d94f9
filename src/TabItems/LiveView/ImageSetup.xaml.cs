/*
 * Image settings panel; its handler shows the red and blue gain combos and their labels only while
 * white balance is "manual".
 */
using System.Windows;
using System.Windows.Controls;

namespace VMS.TabItems.LiveView
{
    public partial class ImageSetup : UserControl
    {
        public ImageSetup()
        {
            InitializeComponent();
        }

        private void WhiteBalanceCBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The control visibility changes only when a camera is selected and its site can be
            // found; otherwise the panel stays as it was.
            if (ViewConfig.Instance.SelectedCamera != null)
            {
                SiteInfo info = SiteManager.GetSitefromUID(ViewConfig.Instance.SelectedCamera.nSiteUID);
                if (info != null)
                {
                    string indexLWhiteBalance = DeviceContent.Instance.DeviceConfig.L_WhiteBalance;
                    string indexWhiteBalance = DeviceContent.Instance.DeviceConfig.WhiteBalance;
                    // A null selection, such as while the items are being replaced, returns
                    // without changing the gain controls.
                    if (WhiteBalanceCBox.SelectedItem == null)
                        return;
                    string WhiteBalancetemp = WhiteBalanceCBox.SelectedItem.ToString();
                    // This is an exact, case-sensitive match on the item's ToString text; any
                    // other value collapses the gain controls.
                    if (WhiteBalancetemp == "manual")
                    {
                        RGainCBox.Visibility = System.Windows.Visibility.Visible;
                        BGainCBox.Visibility = System.Windows.Visibility.Visible;
                        RGainText.Visibility = System.Windows.Visibility.Visible;
                        BGainText.Visibility = System.Windows.Visibility.Visible;

                    }
                    else
                    {
                        // Collapsed, unlike Hidden, also frees the layout space the controls took.
                        RGainCBox.Visibility = System.Windows.Visibility.Collapsed;
                        BGainCBox.Visibility = System.Windows.Visibility.Collapsed;
                        RGainText.Visibility = System.Windows.Visibility.Collapsed;
                        BGainText.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

    }
}
