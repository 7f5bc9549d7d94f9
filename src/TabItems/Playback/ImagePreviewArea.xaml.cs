using System.Windows;
using System.Windows.Controls;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// ImagePreviewArea.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ImagePreviewArea : UserControl
    {
        /// <summary>
        /// Layout only; all parts are defined in the XAML.
        /// </summary>
        public ImagePreviewArea()
        {
            InitializeComponent();
        }
    }
}
