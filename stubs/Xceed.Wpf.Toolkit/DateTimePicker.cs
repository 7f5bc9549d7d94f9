// Stand-in for the Extended WPF Toolkit's DateTimePicker, which is not served: the one control
// BookmarkWindow.xaml uses, under the toolkit's XML namespace, with the members it sets and reads.
// A text box that shows Value in FormatString and reads a typed date back into Value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        ShortDate,
        LongDate,
        ShortTime,
        LongTime,
        Custom
    }

    /// <summary>
    /// In this stub it is only a text box, with neither the drop-down calendar nor the spin buttons
    /// that the toolkit's DateTimePicker has.
    /// </summary>
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimePicker)d).ShowValue()));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(DateTimeFormat), typeof(DateTimePicker),
            new PropertyMetadata(DateTimeFormat.FullDateTime, (d, e) => ((DateTimePicker)d).ShowValue()));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(DateTimePicker),
            new PropertyMetadata(null, (d, e) => ((DateTimePicker)d).ShowValue()));

        private bool showing;

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        private string Pattern
        {
            get
            {
                DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
                switch (Format)
                {
                    case DateTimeFormat.ShortDate: return info.ShortDatePattern;
                    case DateTimeFormat.LongDate: return info.LongDatePattern;
                    case DateTimeFormat.ShortTime: return info.ShortTimePattern;
                    case DateTimeFormat.LongTime: return info.LongTimePattern;
                    case DateTimeFormat.Custom: return FormatString ?? info.FullDateTimePattern;
                    default: return info.FullDateTimePattern;
                }
            }
        }

        /// <summary>
        /// The showing flag stops OnTextChanged from parsing the text that was set here back into
        /// Value.
        /// </summary>
        private void ShowValue()
        {
            showing = true;
            Text = Value.HasValue ? Value.Value.ToString(Pattern) : string.Empty;
            showing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (showing)
                return;
            // Text that does not parse in Pattern leaves Value unchanged.
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (DateTime.TryParseExact(Text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed))
                Value = parsed;
        }
    }
}
