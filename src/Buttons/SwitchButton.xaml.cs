using System.Windows.Controls.Primitives;

namespace VMS.Buttons
{
    /// <summary>
    /// On/off switch: a ToggleButton drawn as a track with a knob (right when checked).
    /// </summary>
    public partial class SwitchButton : ToggleButton
    {
        public SwitchButton()
        {
            InitializeComponent();
        }
    }
}
