using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Month calendar that highlights the days that have a text in HighlightedDateText (index
    /// day - 1); its day style is in Resources/Styles.xaml. The owner redraws the days by moving DisplayDate away and back.
    /// </summary>
    public class MyCalendar : Calendar
    {
        /// <summary>
        /// Bound to the DataContext's HighlightedDateText, two-way by default: assigning the array
        /// here writes it to the view model, so the binding stays.
        /// </summary>
        public static readonly DependencyProperty HighlightedDateTextProperty =
            DependencyProperty.Register("HighlightedDateText", typeof(string[]), typeof(MyCalendar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string[] HighlightedDateText
        {
            get { return (string[])GetValue(HighlightedDateTextProperty); }
            set { SetValue(HighlightedDateTextProperty, value); }
        }

        public bool ShowDateHighlighting { get; set; } = true;

        public MyCalendar()
        {
            SetBinding(HighlightedDateTextProperty, new Binding("HighlightedDateText"));
        }
    }
}
