using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VMS.CustomizeUtility
{
    /// <summary>
    /// Text box for a date and time: shows Value in CustomFormat, and text typed in that format
    /// becomes Value when the box loses keyboard focus (other text is put back).
    /// </summary>
    public class CustomizeDateTimePicker : TextBox
    {
        /// <summary>
        /// A dependency property, so callers can watch it through TypeDescriptor.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(CustomizeDateTimePicker),
            new PropertyMetadata(null, (d, e) => ((CustomizeDateTimePicker)d).ShowValue()));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private string customFormat = "yyyy/MM/dd HH:mm:ss";

        public string CustomFormat
        {
            get { return customFormat; }
            set { customFormat = value; ShowValue(); }
        }

        /// <summary>
        /// Seconds from 1970-01-01 to Value, fractions cut off.
        /// </summary>
        public long ValueToUnixTime
        {
            get { return (long)(Value.Value - new DateTime(1970, 1, 1)).TotalSeconds; }
        }

        /// <summary>
        /// Value in CustomFormat; empty when there is none.
        /// </summary>
        public string ToStringFormat()
        {
            return Value.HasValue ? Value.Value.ToString(customFormat) : "";
        }

        private void ShowValue()
        {
            Text = ToStringFormat();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            DateTime typed;
            if (Text != ToStringFormat() && DateTime.TryParseExact(Text, customFormat, null, DateTimeStyles.None, out typed))
                Value = typed;
            else
                ShowValue();
        }
    }
}
