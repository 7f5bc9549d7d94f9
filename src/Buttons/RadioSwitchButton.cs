using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VMS.Buttons
{
    /// <summary>
    /// One part of a two-part switch: a RadioButton with the look of a ToggleButton (pressed when
    /// checked). Location tells which part it is (Left or Right).
    /// </summary>
    public class RadioSwitchButton : RadioButton
    {
        public HorizontalAlignment Location { get; set; }

        public RadioSwitchButton()
        {
            SetResourceReference(StyleProperty, typeof(ToggleButton));
        }
    }
}
