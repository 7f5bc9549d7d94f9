using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VMS.ChromeTab
{
    /// <summary>
    /// Helpers shared by the drag and drop code of tabs, panes and labels.
    /// </summary>
    public static class DragDropUtilities
    {
        /// <summary>
        /// True once the mouse has moved at least the system drag distance in either direction.
        /// </summary>
        public static bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
        {
            return Math.Abs(currentPosition.X - initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                   Math.Abs(currentPosition.Y - initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// True when the containers are stacked vertically, i.e. their panel is a vertical
        /// StackPanel. A tab strip's TabPanel counts as horizontal.
        /// </summary>
        public static bool HasVerticalOrientation(FrameworkElement itemContainer)
        {
            StackPanel panel = VisualTreeHelper.GetParent(itemContainer) as StackPanel;
            return panel != null && panel.Orientation == Orientation.Vertical;
        }

        /// <summary>
        /// True when the point (relative to the container) lies in its top half, or its left half
        /// for horizontal items.
        /// </summary>
        public static bool IsInFirstHalf(FrameworkElement container, Point clickedPoint, bool hasVerticalOrientation)
        {
            if (hasVerticalOrientation)
            {
                return clickedPoint.Y < container.ActualHeight / 2;
            }
            return clickedPoint.X < container.ActualWidth / 2;
        }

        /// <summary>
        /// Removes the item and returns the index it had, or -1 when it was not in the control.
        /// </summary>
        public static int RemoveItemFromItemsControl(ItemsControl itemsControl, object itemToRemove)
        {
            int index = itemsControl.Items.IndexOf(itemToRemove);
            if (index != -1)
            {
                itemsControl.Items.RemoveAt(index);
            }
            return index;
        }

        public static void InsertItemInItemsControl(ItemsControl itemsControl, object itemToInsert, int insertionIndex)
        {
            itemsControl.Items.Insert(insertionIndex, itemToInsert);
        }
    }
}
