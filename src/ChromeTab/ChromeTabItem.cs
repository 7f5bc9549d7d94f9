using System.Windows.Controls;
using System.Windows.Input;

namespace VMS.ChromeTab
{
    /// <summary>
    /// A tab of a ChromeTabControl. Its header (Themes/Generic.xaml) carries a close button that
    /// sends ApplicationCommands.Close to the tab.
    /// </summary>
    public class ChromeTabItem : TabItem
    {
        static ChromeTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromeTabItem), new System.Windows.FrameworkPropertyMetadata(typeof(ChromeTabItem)));
        }

        public ChromeTabItem()
        {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, e) => Close()));
        }

        /// <summary>
        /// Which tab this is. Set by ChromeTabControl.AddTab; the window layout saves it.
        /// </summary>
        public eTabName eTabType { get; set; }

        /// <summary>
        /// Removes the tab from its tab control. Tabs override it to stop their work; an override
        /// that returns without calling base keeps the tab open.
        /// </summary>
        public virtual void Close()
        {
            (this.Parent as ItemsControl)?.Items.Remove(this);
        }
    }
}
