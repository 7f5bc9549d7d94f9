/*
 * Lets a user drag a rectangular zone over a camera image on a canvas, keeping it inside the image
 * and snapping it to the motion grid when the drag ends. While dragging, MoveThumb_DragDelta reads
 * the image rotation from the cached DisplayContent. For 0, 90, 180 or 270 degrees it maps the
 * thumb's movement onto canvas axes and clamps the zone to the bounds of the centered image.
 * MoveThumb_DragCompleted rounds the final position to whole grid cells, moves the zone onto that
 * cell and passes cell position and size to SaveGridNumber, which writes them into the grid list
 * at the zone's canvas child index. Hovering highlights the zone and dims its siblings on the same
 * canvas.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System;
using VMS.TabItems.LiveView;
using System.Windows.Shapes;

namespace VMS.CustomizeUtility.DisplayGrid
{
    /// <summary>
    /// Thumb subclass that enables drag movement of the selected DesignerItem
    /// </summary>
    public class MoveThumb : Thumb
    {
        /// <summary>
        /// Display state of the camera selected when this thumb was built; both drag handlers read
        /// the image rotation from it, and DragCompleted also reads the motion grid size (MotionW,
        /// MotionH).
        /// </summary>
        private DisplayContent dc; 

        /// <summary>
        /// Constructor
        /// </summary>
        public MoveThumb()
        {
            DragDelta += new DragDeltaEventHandler(this.MoveThumb_DragDelta);
            this.DragCompleted += MoveThumb_DragCompleted;

            this.MouseEnter += MoveThumb_MouseEnter;

            // With no camera selected, dc stays null, and it is not refreshed later, unlike
            // SaveGridNumber, which looks the camera up again on each call.
            if (ViewConfig.Instance.SelectedCamera!= null)
                dc = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
        }

        /// <summary>
        /// event handler for DragDelta event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The thumb's DataContext is expected to be the zone control placed on the canvas; any
            // other DataContext makes the drag do nothing.
            Control designerItem = this.DataContext as Control;
            
            if (designerItem != null)
            {
                double left = Canvas.GetLeft(designerItem);
                double top = Canvas.GetTop(designerItem);

                // Expected layout: the zone sits in a Canvas inside a Grid whose second child is a
                // Border wrapping the camera Image, and that image's size defines the draggable
                // area.
                Canvas parentcav = VisualTreeHelper.GetParent(designerItem) as Canvas;
                Grid grid = VisualTreeHelper.GetParent(parentcav) as Grid;
                Image image = (grid.Children[1] as Border).Child as Image;
                // The angle is truncated to int and matched exactly, so only 0, 90, 180 and 270
                // move the zone; any other value, such as 360 or 89.9, falls through the switch
                // and the drag has no effect.
                int precessing = (int)this.dc.GetThisRotateTransform().Angle;

                double tempMinX = 0;
                double tempMinY = 0;
                switch (precessing)
                {
                    case 0:
                        // The image is centered in the canvas, so its left and top edges sit half
                        // the spare space in from the canvas edges. Example: a canvas 800 wide and
                        // an image 640 wide give tempMinX 80, so a 100-wide zone may have a left
                        // from 80 to 620.
                        tempMinX = (parentcav.ActualWidth - image.ActualWidth) / 2;
                        tempMinY = (parentcav.ActualHeight - image.ActualHeight) / 2;
                        if (left + e.HorizontalChange < tempMinX)
                        {
                            Canvas.SetLeft(designerItem, tempMinX);
                        }
                        else
                        {
                            Canvas.SetLeft(designerItem, left + e.HorizontalChange);
                        }
                        // Checked after the lower clamp and from the same starting left, so when
                        // the zone is wider than the image this upper clamp wins.
                        if (left + designerItem.Width + e.HorizontalChange > parentcav.ActualWidth - tempMinX)
                        {
                            Canvas.SetLeft(designerItem, parentcav.ActualWidth - tempMinX - designerItem.Width);
                        }
                        // For top the order is reversed: the upper clamp or the plain move is set
                        // first, then the lower-bound check that follows can overwrite it, so a
                        // zone taller than the image ends pinned to the top edge.
                        if (top + designerItem.Height + e.VerticalChange > parentcav.ActualHeight - tempMinY)
                        {
                            Canvas.SetTop(designerItem, parentcav.ActualHeight - tempMinY - designerItem.Height);
                        }
                        else
                        {
                            Canvas.SetTop(designerItem, top + e.VerticalChange);
                        }
                        if (top + e.VerticalChange < tempMinY)
                        {
                            Canvas.SetTop(designerItem, tempMinY);
                        }
                        break;
                    case 180:
                        tempMinX = (parentcav.ActualWidth - image.ActualWidth) / 2;
                        tempMinY = (parentcav.ActualHeight - image.ActualHeight) / 2;
                        // At 180 degrees the deltas are subtracted, so the zone's canvas position
                        // moves opposite to the pointer's reported change; the clamping bounds are
                        // the same as at 0.
                        if (left - e.HorizontalChange < tempMinX)
                        {
                            Canvas.SetLeft(designerItem, tempMinX);
                        }
                        else
                        {
                            Canvas.SetLeft(designerItem, left - e.HorizontalChange);
                        }
                        if (left + designerItem.Width - e.HorizontalChange > parentcav.ActualWidth - tempMinX)
                        {
                            Canvas.SetLeft(designerItem, parentcav.ActualWidth - tempMinX - designerItem.Width);
                        }
                        if (top + designerItem.Height - e.VerticalChange > parentcav.ActualHeight - tempMinY)
                        {
                            Canvas.SetTop(designerItem, parentcav.ActualHeight - tempMinY - designerItem.Height);
                        }
                        else
                        {
                            Canvas.SetTop(designerItem, top - e.VerticalChange);
                        }
                        if (top - e.VerticalChange < tempMinY)
                        {
                            Canvas.SetTop(designerItem, tempMinY);
                        }
                        break;
                    case 90:
                        // At 90 degrees the image's height spans the canvas width and its width
                        // spans the canvas height. Example: a canvas 800 by 600 and an image 640
                        // by 480 give tempMinX (800-480)/2 = 160 and tempMinY (600-640)/2 = -20.
                        tempMinX = (parentcav.ActualWidth - image.ActualHeight) / 2;
                        tempMinY = (parentcav.ActualHeight - (image.ActualWidth)) / 2;
                        // Axes are swapped here: the vertical drag change moves the zone's left
                        // (subtracted) and the horizontal change moves its top (added), while the
                        // zone's Height serves as its horizontal extent and its Width as its
                        // vertical one.
                        if (left - e.VerticalChange < tempMinX)
                        {
                            Canvas.SetLeft(designerItem, tempMinX);
                        }
                        else
                        {
                            Canvas.SetLeft(designerItem, left - e.VerticalChange);
                        }
                        if (left + designerItem.Height - e.VerticalChange > tempMinX + image.ActualHeight)
                        {
                            Canvas.SetLeft(designerItem, tempMinX + image.ActualHeight - designerItem.Height);
                        }
                        if (top + designerItem.Width + e.HorizontalChange > image.ActualWidth + tempMinY)
                        {
                            Canvas.SetTop(designerItem, image.ActualWidth + tempMinY - designerItem.Width);
                        }
                        else
                        {
                            Canvas.SetTop(designerItem, top + e.HorizontalChange);
                        }
                        if (top + e.HorizontalChange < tempMinY)
                        {
                            Canvas.SetTop(designerItem, tempMinY);
                        }
                        break;
                    case 270:
                        tempMinX = (parentcav.ActualWidth - image.ActualHeight) / 2;
                        tempMinY = (parentcav.ActualHeight - (image.ActualWidth)) / 2;
                        // At 270 degrees the same swapped axes and bounds apply as at 90, with the
                        // sign of each delta flipped.
                        if (left + e.VerticalChange < tempMinX)
                        {
                            Canvas.SetLeft(designerItem, tempMinX);
                        }
                        else
                        {
                            Canvas.SetLeft(designerItem, left + e.VerticalChange);
                        }
                        if (left + designerItem.Height + e.VerticalChange > tempMinX + image.ActualHeight)
                        {
                            Canvas.SetLeft(designerItem, tempMinX + image.ActualHeight - designerItem.Height);
                        }
                        if (top + designerItem.Width - e.HorizontalChange > image.ActualWidth + tempMinY)
                        {
                            Canvas.SetTop(designerItem, image.ActualWidth + tempMinY - designerItem.Width);
                        }
                        else
                        {
                            Canvas.SetTop(designerItem, top - e.HorizontalChange);
                        }
                        if (top - e.HorizontalChange < tempMinY)
                        {
                            Canvas.SetTop(designerItem, tempMinY);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// event handler for DragCompleted event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Control designerItem = this.DataContext as Control;

            if (designerItem == null)
                return;
            Canvas parentcav = VisualTreeHelper.GetParent(designerItem) as Canvas;
            Grid grid = VisualTreeHelper.GetParent(parentcav) as Grid;
            Image image = (grid.Children[1] as Border).Child as Image;
            int precessing = (int)dc.GetThisRotateTransform().Angle;

            // Pixels per grid cell are the image extent divided by the cell counts MotionH and
            // MotionW. Example: an image 640 wide with MotionW 32 gives 20 pixels per column.
            double realSourceHW = image.ActualHeight / dc.MotionH;
            double realSourceWW = image.ActualWidth / dc.MotionW;
            double tempMinX = 0;
            double tempMinY = 0;
            double _X = 0;
            double _Y = 0;
            // Unlike DragDelta, 360 is accepted here and treated like 0; any other angle leaves
            // the zone where it is and saves nothing.
            switch (precessing)
            {
                case 0:
                case 180:
                case 360:
                    tempMinX = (parentcav.ActualWidth - image.ActualWidth) / 2;
                    tempMinY = (parentcav.ActualHeight - image.ActualHeight) / 2;
                    // The offset from the image's left edge becomes a whole column, with halves
                    // rounding up. Example: left 185, tempMinX 80 and 20 px per cell give 105/20 =
                    // 5.25, so column 5, and the zone moves to 80 + 5*20 = 180; 5.5 would round to
                    // 6.
                    _X = Math.Round((Canvas.GetLeft(designerItem) - tempMinX) / realSourceWW, 0, MidpointRounding.AwayFromZero);
                    _Y = Math.Round((Canvas.GetTop(designerItem) - tempMinY) / realSourceHW, 0, MidpointRounding.AwayFromZero);
                    Canvas.SetLeft(designerItem, tempMinX + _X * realSourceWW);
                    Canvas.SetTop(designerItem, tempMinY + _Y * realSourceHW);

                    // Size is also converted to whole cells, but only the position is snapped on
                    // screen; the control's Width and Height stay as they were.
                    this.SaveGridNumber(designerItem, _X, _Y
                                       , (int)Math.Round((designerItem.Width / realSourceWW), 0, MidpointRounding.AwayFromZero)
                                       , (int)Math.Round((designerItem.Height / realSourceHW), 0, MidpointRounding.AwayFromZero));
                    break;
                case 90:
                case 270:
                    // After a quarter turn, canvas X runs along the image height and canvas Y
                    // along its width, so the divisors swap: X uses realSourceHW and Y uses
                    // realSourceWW.
                    tempMinX = (parentcav.ActualWidth - image.ActualHeight) / 2;
                    tempMinY = (parentcav.ActualHeight - (image.ActualWidth)) / 2;
                    _X = Math.Round((Canvas.GetLeft(designerItem) - tempMinX) / realSourceHW, 0, MidpointRounding.AwayFromZero);
                    _Y = Math.Round((Canvas.GetTop(designerItem) - tempMinY) / realSourceWW, 0, MidpointRounding.AwayFromZero);
                    Canvas.SetLeft(designerItem, tempMinX + _X * realSourceHW);
                    Canvas.SetTop(designerItem, tempMinY + _Y * realSourceWW);

                    // The zone's Height in cells is saved as the width and its Width in cells as
                    // the height, matching the swapped axes used while dragging.
                    this.SaveGridNumber(designerItem, _X, _Y
                                        , (int)Math.Round((designerItem.Height / realSourceHW), 0, MidpointRounding.AwayFromZero)
                                        , (int)Math.Round((designerItem.Width / realSourceWW), 0, MidpointRounding.AwayFromZero));
                    break;
            }
            // Marks the routed DragCompleted event as handled so handlers further along the route
            // skip it.
            e.Handled = true;
        }

        private void MoveThumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // The DataContext is assumed to be a ContentControl holding a Rectangle; that
            // rectangle turns red at 0.8 opacity and is tagged YES_Activated whatever its previous
            // tag, and then its siblings are dimmed.
            Control ct = this.DataContext as Control;
            ContentControl cc = ct as ContentControl;
            Rectangle rect = cc.Content as Rectangle;
            rect.Stroke = new SolidColorBrush(Colors.Red);
            rect.Opacity = 0.8;
            rect.Tag = DisplayContent.MotionWindowStatus.YES_Activated;
            this.DeactivateWindows(ct);
        }

        /// <summary>
        /// dims every other window on the canvas and marks it as not activated
        /// </summary>
        /// <param name="c">the activated window</param>
        private void DeactivateWindows(Control c)
        {
            // Every child of the zone's canvas is treated as a ContentControl holding a Rectangle;
            // the hovered zone itself is skipped by the equality check.
            Canvas cav = VisualTreeHelper.GetParent(c) as Canvas;
            foreach (object o in cav.Children)
            {
                if (!c.Equals(o))
                {
                    // Siblings get a white stroke at 0.6 opacity, the inactive look set against
                    // the red, 0.8 hover highlight.
                    Rectangle rect = (o as ContentControl).Content as Rectangle;
                    rect.Stroke = new SolidColorBrush(Colors.White);
                    rect.Opacity = 0.6;
                    // Zones marked NO stay NO; every other zone, including one activated before,
                    // becomes YES_NonActivated, so only the zone under the pointer stays activated.
                    if ((int)rect.Tag != (int)DisplayContent.MotionWindowStatus.NO_Activated
                     && (int)rect.Tag != (int)DisplayContent.MotionWindowStatus.NO_NonActivated)
                    {
                        rect.Tag = DisplayContent.MotionWindowStatus.YES_NonActivated;
                    }
                }
            }
        }

        /// <summary>
        /// save the grid location and size of the moved window
        /// </summary>
        /// <param name="designerItem">moving window</param>
        /// <param name="_X">new location_X</param>
        /// <param name="_Y">new location_Y</param>
        /// <param name="Hgrids">new window length</param>
        /// <param name="Vgrids">new window height</param>
        private void SaveGridNumber(Control designerItem,double _X,double _Y,int Hgrids,int Vgrids)
        {
            // The camera and its DisplayContent are looked up again here rather than taken from
            // the cached field; with no selected camera nothing is saved.
            if (ViewConfig.Instance.SelectedCamera != null)
            {
                DisplayContent dc = ViewConfig.Instance.SelectedCamera.GetDisplayContent();

                List<System.Drawing.Rectangle> _gridNumberList = dc.Get_mwGridNumber();
                Canvas parentCanvas = VisualTreeHelper.GetParent(designerItem) as Canvas;
                // The zone's position among the canvas children is used as its index in the grid
                // list, so both must stay in the same order and length.
                int _index = parentCanvas.Children.IndexOf(designerItem);
                // System.Drawing.Rectangle is a struct, so this is a copy; the edited copy has to
                // be written back into the list or the change is lost.
                System.Drawing.Rectangle temp = _gridNumberList[_index];
                temp.X = (int)_X;
                temp.Y = (int)_Y;
                // Hgrids is stored as the cell width and Vgrids as the cell height; X and Y are
                // cast to int, which loses nothing because they were already rounded to whole
                // numbers.
                temp.Width = Hgrids;
                temp.Height = Vgrids;
                _gridNumberList[_index] = temp;
            }
        }
    }
}
