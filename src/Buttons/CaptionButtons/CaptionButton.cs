using System.Windows.Controls;

namespace VMS.Buttons.CaptionButtons
{
    /// <summary>
    /// Base of the caption buttons of a borderless window (CloseButton, MinimizeButton). Each one
    /// acts on its host window in OnClick and has its own default style in Themes/Generic.xaml.
    /// </summary>
    public class CaptionButton : Button
    {
    }
}
