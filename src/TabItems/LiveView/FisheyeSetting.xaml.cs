/*
 * User control with no code beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace VMS.TabItems.LiveView
{
    public partial class FisheyeSetting : UserControl
    {
        public FisheyeSetting()
        {
            InitializeComponent();
        }
    }
}
