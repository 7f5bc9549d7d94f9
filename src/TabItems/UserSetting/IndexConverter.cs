/*
 * Turns a ListViewItem into its one-based row number as text, for a running index column;
 * converting back is not supported.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace VMS.TabItems.UserSetting
{
    public class IndexConverter : IValueConverter
    {
        //value传入的是Item，返回序号（索引号加1）
        public object Convert(object value, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListViewItem item = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            // IndexFromContainer returns -1 for an item that is not a container of this list,
            // which gives the text "0".
            int index = listView.ItemContainerGenerator.IndexFromContainer(item);
            return (index + 1).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
