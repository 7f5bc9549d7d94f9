using System.Windows;

namespace VMS.ChromeWindow
{
    /// <summary>
    /// Base of the client's borderless windows (SubWindow, FullScreenWindow): no system title bar,
    /// so the window's own content draws the caption (tab strip, caption buttons). The thin frame
    /// still resizes the window; a press on a bare tab strip moves it (ChromeTabControl).
    /// </summary>
    public class BasicChromeWindow : Window
    {
        public BasicChromeWindow()
        {
            this.WindowStyle = WindowStyle.None;
        }
    }
}
