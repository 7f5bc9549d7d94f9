/*
 * A toggle button that exposes image brushes for its checked, unchecked, pressed and disabled
 * looks, and unset brushes fall back to UnCheckBrush or CheckBrush. The bToggle flag decides
 * whether the button stays checked or springs back like a push button, and bUseStroke sets the
 * Content value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace VMS.Buttons
{
    /// <summary>
    /// Interaction logic for CircleButton.xaml
    /// </summary>
    public partial class CircleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public CircleButton()
        {
            // These defaults are set before InitializeComponent, so any values the markup assigns
            // to the same properties replace them.
            bToggle = true;
            this.bUseStroke = true;
            this.bMouseOverFill = false;
            InitializeComponent();
        }


        private System.Windows.Media.ImageBrush _pressCheckBrush;
        public System.Windows.Media.ImageBrush CheckBrush { get; set; }
        public System.Windows.Media.ImageBrush UnCheckBrush { get; set; }
        /// <summary>
        /// When no pressed brush has been assigned, this falls back to CheckBrush, or to
        /// UnCheckBrush when CheckBrush is also null.
        /// </summary>
        public System.Windows.Media.ImageBrush PressCheckBrush
        {

            get
            {
                if (_pressCheckBrush == null)
                {
                    if (this.CheckBrush == null)
                        return this.UnCheckBrush;
                    else
                        return this.CheckBrush;
                }
                else return _pressCheckBrush;
            }
            set { _pressCheckBrush = value; }
        }

        private System.Windows.Media.ImageBrush _pressUnCheckBrush;
        public System.Windows.Media.ImageBrush PressUnCheckBrush
        {
            get
            {
                if (_pressUnCheckBrush == null)
                    return this.UnCheckBrush;
                else return _pressUnCheckBrush;
            }
            set { _pressUnCheckBrush = value; }
        }

        /// <summary>
        /// Reads the backing fields directly, so the fallbacks of the pressed-brush properties do
        /// not apply and the result is null when the chosen field is unset; any value assigned here
        /// is discarded.
        /// </summary>
        public System.Windows.Media.ImageBrush MouseOverBrush
        {
            get
            {
                if (bToggle && bMouseOverFill)
                    return _pressUnCheckBrush;
                else
                    return _pressCheckBrush;
            }
            set
            {
            }
        }

        private System.Windows.Media.ImageBrush _disabledBrush;
        public System.Windows.Media.ImageBrush DisabledBrush
        {
            get
            {
                if (_disabledBrush == null)
                    return this.UnCheckBrush;
                else return _disabledBrush;
            }
            set { _disabledBrush = value; }
        }

        public bool bMouseOverFill
        {
            get { return (bool)GetValue(bMouseOverFillProperty); }
            set { SetValue(bMouseOverFillProperty, value); }
        }

        public static readonly DependencyProperty bMouseOverFillProperty =
            DependencyProperty.Register("bMouseOverFill", typeof(bool), typeof(CircleButton), new PropertyMetadata(false));


        private bool bStroke;
        /// <summary>
        /// Content is the only outward effect: true stores the colour string in it and false
        /// empties it, while the getter reports the last value set.
        /// </summary>
        public bool bUseStroke
        {
            get { return bStroke; }
            set
            {
                if (value)
                    this.Content = "#FF888888";
                else
                    this.Content = null;
                bStroke = value;
            }
        }

        public bool bToggle { get; set; }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // When toggling is off, the check is undone at once, so the button never stays
            // checked.
            if (!bToggle)
                this.IsChecked = false;
            base.OnChecked(e);
        }
    }
}
