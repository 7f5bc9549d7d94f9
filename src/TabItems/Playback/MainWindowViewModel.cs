using System.ComponentModel;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// DataContext of a MyCalendar: the texts of the days to highlight, index day - 1 (null for none).
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string[] highlightedDateText = new string[31];

        public string[] HighlightedDateText
        {
            get { return highlightedDateText; }
            set
            {
                highlightedDateText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HighlightedDateText"));
            }
        }
    }
}
