/*
 * Minimizes the window that hosts this caption button when it is clicked.
 */
using System.Windows;

namespace VMS.Buttons.CaptionButtons
{
    public class MinimizeButton : CaptionButton
    {
        static MinimizeButton()
        {
            // Points the default style key at this type, so the theme lookup uses the style keyed
            // by MinimizeButton rather than CaptionButton.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MinimizeButton), 
                new FrameworkPropertyMetadata(typeof(MinimizeButton)));            
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Runs after the base click handling; Window.GetWindow finds the window that contains
            // this button.
            Window.GetWindow(this).WindowState = WindowState.Minimized;            
        }
    }
}
