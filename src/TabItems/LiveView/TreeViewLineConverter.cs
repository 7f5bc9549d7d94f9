/*
 * A value converter that reports whether a TreeViewItem is the last container in its parent
 * ItemsControl, for example so a tree's connecting line can end there. With three items, only the
 * one at index 2 returns true.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using VMS;
namespace VMS.TabItems.LiveView
{
    public class TreeViewLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(item);
            return ic.ItemContainerGenerator.IndexFromContainer(item) == ic.Items.Count - 1;
        }

        /// <summary>
        /// Conversion is one-way; this always returns false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
