/*
 * A caption button that closes whichever Window contains it once the base click handling has run;
 * the static constructor makes WPF look up the theme style keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace VMS.Buttons.CaptionButtons
{
    public class CloseButton : CaptionButton
    {
        static CloseButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseButton), new FrameworkPropertyMetadata(typeof(CloseButton)));
        }

        protected override void OnClick()
        {
            base.OnClick();

            Window w = Window.GetWindow(this);
            if (w != null)
            {
                w.Close();
            }
        }
    }
}
