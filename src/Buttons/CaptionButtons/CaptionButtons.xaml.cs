/*
 * Code-behind for the caption-button user control; the constructor only loads the content defined
 * in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VMS.Buttons.CaptionButtons
{
    /// <summary>
    /// Interaction logic for CaptionButtons.xaml
    /// </summary>
    public partial class CaptionButtons : UserControl
    {
        public CaptionButtons()
        {
            InitializeComponent();
        }
    }
}
