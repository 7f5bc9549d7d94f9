using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VMS.TextItems
{
    /// <summary>
    /// TextBox that takes digits only. ValueChanged follows a change of Text made by code at once;
    /// text typed by the user is passed on when the box loses keyboard focus, so the handlers'
    /// clamping does not fight each keystroke.
    /// </summary>
    public class NumberTextBox : TextBox
    {
        public event RoutedEventHandler ValueChanged;

        private bool bTyped;
        private int minValue = 0;
        private int maxValue = Int32.MaxValue;

        /// <summary>
        /// Setting a bound pulls a number outside it back in.
        /// </summary>
        public int MinValue
        {
            get { return minValue; }
            set { minValue = value; ClampText(); }
        }

        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; ClampText(); }
        }

        /// <summary>
        /// The number shown, kept within MinValue..MaxValue; MinValue when the box holds none.
        /// </summary>
        public int GetValue()
        {
            int value;
            if (!int.TryParse(Text, out value))
                return minValue;
            return Math.Min(Math.Max(value, minValue), maxValue);
        }

        public void SetValue(int value)
        {
            Text = value.ToString();
        }

        private void ClampText()
        {
            int value;
            if (int.TryParse(Text, out value) && value != GetValue())
                Text = GetValue().ToString();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (e.Text.All(c => c >= '0' && c <= '9'))
                base.OnPreviewTextInput(e);
            else
                e.Handled = true;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (IsKeyboardFocused)
                bTyped = true;
            else
                ValueChanged?.Invoke(this, new RoutedEventArgs());
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (bTyped)
            {
                bTyped = false;
                ValueChanged?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
