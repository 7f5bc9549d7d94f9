/*
 * Resizes the Control held in the thumb's DataContext, a box on a Canvas laid over an image, and
 * records the box as motion grid cells. During a drag, DragDelta reads the rotation angle from the
 * selected camera's DisplayContent and, for the edge given by the thumb's VerticalAlignment and
 * HorizontalAlignment, turns each delta into changes of the box's Width, Height and Canvas
 * position, kept inside the image area centred on the canvas. When the drag ends, DragCompleted
 * snaps the box to cells of the image divided by MotionW and MotionH, clamps it again and stores
 * the cell rectangle through SaveGridNumber.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using VMS.TabItems.LiveView;
using Canvas = System.Windows.Controls.Canvas;

namespace VMS.CustomizeUtility.DisplayGrid
{
    public class ResizeThumb : Thumb
    {
        /// <summary>
        /// Display content of the selected camera; it supplies the rotation angle and the MotionW
        /// and MotionH grid counts, and it stays null until a camera is selected.
        /// </summary>
        DisplayContent dc;
        /// <summary>
        /// Canvas coordinate taken the first time the box collapses to 2 during one drag, so later
        /// deltas keep it pinned there; 0 means not yet taken, and both fields are reset to 0 in
        /// DragCompleted.
        /// </summary>
        private double HRestrictPos = 0;
        private double VRestrictPos = 0;

        public ResizeThumb()
        {
            DragDelta += ResizeThumb_DragDelta;
            DragCompleted += ResizeThumb_DragCompleted;
            // With no camera selected yet, dc stays null here and both drag handlers try to fetch
            // it again before using it.
            if (ViewConfig.Instance.SelectedCamera != null)
                dc = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The box being resized must be the thumb's DataContext; if it is not a Control the
            // delta is dropped.
            Control designerItem = DataContext as Control;
            if (designerItem == null)
                return;

            // Start-of-delta position; every edge check below tests these values together with the
            // raw delta rather than the box's updated position.
            var tmpLeft = Canvas.GetLeft(designerItem);
            var tmpTop = Canvas.GetTop(designerItem);

            // The box is expected to sit directly on a Canvas whose parent is a Grid, and that
            // Grid's second child is a Border holding the Image the box is drawn over.
            Canvas folderCanvas = VisualTreeHelper.GetParent(designerItem) as Canvas;
            if (folderCanvas == null)
                return;
            Grid mainGrid = VisualTreeHelper.GetParent(folderCanvas) as Grid;
            if (mainGrid == null)
                return;
            System.Windows.Controls.Image img = (((mainGrid.Children[1] as Border).Child) as System.Windows.Controls.Image);
            if (img == null)
                return;

            if (dc == null && ViewConfig.Instance.SelectedCamera != null)
                dc = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
            if (dc == null)
                return;
            // The angle is cut to an int, and only 0, 90, 180, 270 and 360 have a case; at any
            // other angle the box is left as it is, yet the event is still marked handled.
            int angle = (int)dc.GetThisRotateTransform().Angle;
            double diMarginLeft = 0;
            double diMarginTop = 0;
            switch (angle)
            {
                case 0:
                case 360:
                    // The image is centred in the canvas, so these margins bound the region the
                    // box may use: a canvas of 800 by 600 with an image of 640 by 480 gives
                    // margins of 80 and 60, so x runs from 80 to 720 and y from 60 to 540.
                    diMarginLeft = (folderCanvas.ActualWidth - img.ActualWidth) / 2;
                    diMarginTop = (folderCanvas.ActualHeight - img.ActualHeight) / 2;
                    switch (VerticalAlignment)
                    {
                        case System.Windows.VerticalAlignment.Bottom:
                            // Dragging the bottom edge down gives a negative vMove, so Height
                            // grows; Math.Min caps the shrink at ActualHeight minus MinHeight,
                            // e.g. ActualHeight 100, MinHeight 20 and a change of -100 give vMove
                            // 80 and Height 20.
                            var vMove = Math.Min(-e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            // When the new bottom would pass the image's bottom, the box keeps its
                            // height and its top is moved so its bottom lies on that edge: with
                            // the margins above, Height 100, top 450 and a change of +5 give 555 >
                            // 540, so top becomes 440.
                            if (tmpTop + designerItem.Height + e.VerticalChange > folderCanvas.ActualHeight - diMarginTop)
                                Canvas.SetTop(designerItem, folderCanvas.ActualHeight - diMarginTop - designerItem.Height);
                            else if (designerItem.Height - vMove < 0)
                                designerItem.Height = 2;
                            else
                                designerItem.Height -= vMove;
                            break;
                        case System.Windows.VerticalAlignment.Top:
                            // For the top edge the top moves by the same amount the height
                            // shrinks, so the bottom stays where it is.
                            double vchange = Math.Min(e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            // Crossing the image's top edge pins the box's top to the margin and
                            // leaves the height unchanged.
                            if (tmpTop + e.VerticalChange < diMarginTop)
                                Canvas.SetTop(designerItem, diMarginTop);
                            else if (designerItem.Height - vchange < 0)
                            {
                                designerItem.Height = 2;
                                // On collapse the top is recorded once and then reused on every
                                // later delta of this drag, so the collapsed box does not drift.
                                if (VRestrictPos == 0)
                                    VRestrictPos = Canvas.GetTop(designerItem);
                                Canvas.SetTop(designerItem, VRestrictPos);
                            }
                            else
                            {
                                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + vchange);
                                designerItem.Height -= vchange;
                            }
                            break;
                    }

                    switch (HorizontalAlignment)
                    {
                        case System.Windows.HorizontalAlignment.Left:
                            // The left edge works like the top edge: Left moves by hchange while
                            // Width shrinks by the same amount, keeping the right edge fixed.
                            var hchange = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            if (tmpLeft + e.HorizontalChange < diMarginLeft)
                                Canvas.SetLeft(designerItem, diMarginLeft);
                            else if (designerItem.Width - hchange < 0)
                            {
                                designerItem.Width = 2;
                                if (HRestrictPos == 0)
                                    HRestrictPos = Canvas.GetLeft(designerItem);
                                Canvas.SetLeft(designerItem, HRestrictPos);
                            }
                            else
                            {
                                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + hchange);
                                designerItem.Width -= hchange;
                            }
                            break;
                        case System.Windows.HorizontalAlignment.Right:
                            // For the right edge only Width changes; a move past the image's right
                            // edge keeps the width and shifts Left so the right edge lies on it.
                            hchange = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            if (tmpLeft + designerItem.Width + e.HorizontalChange > folderCanvas.ActualWidth - diMarginLeft)
                                Canvas.SetLeft(designerItem, folderCanvas.ActualWidth - diMarginLeft - designerItem.Width);
                            else if (designerItem.Width - hchange < 0)
                                designerItem.Width = 2;
                            else
                                designerItem.Width -= hchange;
                            break;
                    }

                    break;

                case 90:
                    // At 90 degrees the image's footprint on the canvas has its sides swapped, so
                    // the horizontal margin uses the image height and the vertical one the image
                    // width; the box's Height runs along the canvas's x axis and its Width along
                    // y.
                    diMarginLeft = (folderCanvas.ActualWidth - img.ActualHeight) / 2;
                    diMarginTop = (folderCanvas.ActualHeight - img.ActualWidth) / 2;

                    switch (VerticalAlignment)
                    {
                        case System.Windows.VerticalAlignment.Bottom:
                            // The bottom thumb here moves the box's left side: a positive vertical
                            // change moves Left back by hchange and grows Height by the same
                            // amount, so Left plus Height stays fixed; the cap uses the
                            // ActualWidth and MinWidth pair.
                            var hchange = Math.Min(e.VerticalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            if (tmpLeft - e.VerticalChange < diMarginLeft)
                                Canvas.SetLeft(designerItem, diMarginLeft);
                            else if (designerItem.Height + hchange < 0)
                            {
                                designerItem.Height = 2;
                                if (VRestrictPos == 0)
                                    VRestrictPos = Canvas.GetLeft(designerItem);
                                Canvas.SetLeft(designerItem, VRestrictPos);
                            }
                            else
                            {
                                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) - hchange);
                                designerItem.Height += hchange;
                            }
                            break;
                        case System.Windows.VerticalAlignment.Top:
                            hchange = Math.Min(-e.VerticalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            // The top thumb grows Height by the negative of the vertical change
                            // with Left fixed; the pinned Left, margin plus image height minus
                            // Height, puts the far side on the image's right edge.
                            if (tmpLeft + designerItem.Height - e.VerticalChange > folderCanvas.ActualWidth - diMarginLeft)
                                Canvas.SetLeft(designerItem, diMarginLeft + img.ActualHeight - designerItem.Height);
                            else if (designerItem.Height + hchange < 0)
                                designerItem.Height = 2;
                            else
                                designerItem.Height += hchange;
                            break;
                    }

                    switch (HorizontalAlignment)
                    {
                        case System.Windows.HorizontalAlignment.Left:
                            // The left thumb here moves Top: Top grows by vchange and Width
                            // shrinks by it, and HRestrictPos holds a Top value in this case.
                            var vchange = Math.Min(e.HorizontalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            if (tmpTop + e.HorizontalChange < diMarginTop)
                                Canvas.SetTop(designerItem, diMarginTop);
                            else if (designerItem.Width - vchange < 0)
                            {
                                designerItem.Width = 2;
                                if (HRestrictPos == 0)
                                    HRestrictPos = Canvas.GetTop(designerItem);
                                Canvas.SetTop(designerItem, HRestrictPos);
                            }
                            else
                            {
                                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + vchange);
                                designerItem.Width -= vchange;
                            }
                            break;
                        case System.Windows.HorizontalAlignment.Right:
                            // The right thumb changes only Width, and the bottom end (Top plus
                            // Width) is clamped to the image's bottom edge.
                            vchange = Math.Min(-e.HorizontalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            if (tmpTop + designerItem.Width + e.HorizontalChange > folderCanvas.ActualHeight - diMarginTop)
                                Canvas.SetTop(designerItem, folderCanvas.ActualHeight - diMarginTop - designerItem.Width);
                            else if (designerItem.Width - vchange < 0)
                                designerItem.Width = 2;
                            else
                                designerItem.Width -= vchange;
                            break;
                    }

                    break;

                case 180:
                    // At 180 degrees the margins match the 0 degree case, but each thumb drives
                    // the opposite side of the box.
                    diMarginLeft = (folderCanvas.ActualWidth - img.ActualWidth) / 2;
                    diMarginTop = (folderCanvas.ActualHeight - img.ActualHeight) / 2;

                    switch (VerticalAlignment)
                    {
                        case System.Windows.VerticalAlignment.Bottom:
                            // The bottom thumb moves the box's top: Top drops back by vchange and
                            // Height grows by it, so the bottom stays fixed; crossing the image's
                            // top edge pins Top to the margin.
                            double vchange = Math.Min(e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            if (tmpTop - e.VerticalChange < diMarginTop)
                                Canvas.SetTop(designerItem, diMarginTop);
                            else if (designerItem.Height + vchange < 0)
                            {
                                designerItem.Height = 2;
                                if (VRestrictPos == 0)
                                    VRestrictPos = Canvas.GetTop(designerItem);
                                Canvas.SetTop(designerItem, VRestrictPos);
                            }
                            else
                            {
                                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) - vchange);
                                designerItem.Height += vchange;
                            }
                            break;
                        case System.Windows.VerticalAlignment.Top:
                            vchange = Math.Min(-e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            // The far limit is the image's bottom, margin plus image height; Top
                            // is kept at its start value while Height grows by the negative of the
                            // vertical change.
                            if (tmpTop + designerItem.Height - e.VerticalChange > diMarginTop + img.ActualHeight)
                                Canvas.SetTop(designerItem, folderCanvas.ActualHeight - diMarginTop - designerItem.Height);
                            else if (designerItem.Height + vchange < 0)
                            {
                                designerItem.Height = 2;
                                if (VRestrictPos == 0)
                                    VRestrictPos = Canvas.GetTop(designerItem);
                                Canvas.SetTop(designerItem, VRestrictPos);
                            }
                            else
                            {
                                Canvas.SetTop(designerItem, tmpTop);
                                designerItem.Height += vchange;
                            }
                            break;
                    }

                    switch (HorizontalAlignment)
                    {
                        case System.Windows.HorizontalAlignment.Left:
                            // The left thumb changes only Width, with Left fixed and the right end
                            // clamped to the image's right edge.
                            var hchange = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            if (tmpLeft + designerItem.Width - e.HorizontalChange > folderCanvas.ActualWidth - diMarginLeft)
                                Canvas.SetLeft(designerItem, folderCanvas.ActualWidth - diMarginLeft - designerItem.Width);
                            else if (designerItem.Width - hchange < 0)
                                designerItem.Width = 2;
                            else
                                designerItem.Width -= hchange;
                            break;
                        case System.Windows.HorizontalAlignment.Right:
                            // The right thumb moves Left by hchange and shrinks Width by it, with
                            // the left side pinned to the margin.
                            hchange = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            if (tmpLeft - e.HorizontalChange < diMarginLeft)
                                Canvas.SetLeft(designerItem, diMarginLeft);
                            else if (designerItem.Width - hchange < 0)
                            {
                                designerItem.Width = 2;
                                if (HRestrictPos == 0)
                                    HRestrictPos = Canvas.GetLeft(designerItem);
                                Canvas.SetLeft(designerItem, HRestrictPos);
                            }
                            else
                            {
                                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + hchange);
                                designerItem.Width -= hchange;
                            }
                            break;
                    }

                    break;

                case 270:
                    // At 270 degrees the margins match the 90 degree case and Height again runs
                    // along x, but the thumbs map to the sides opposite to 90 degrees.
                    diMarginLeft = (folderCanvas.ActualWidth - img.ActualHeight) / 2;
                    diMarginTop = (folderCanvas.ActualHeight - img.ActualWidth) / 2;

                    switch (VerticalAlignment)
                    {
                        case System.Windows.VerticalAlignment.Bottom:
                            // The bottom thumb changes only Height, with Left fixed and the far
                            // end clamped to the image's right edge.
                            var hchange = Math.Min(-e.VerticalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            if (tmpLeft + designerItem.Height + e.VerticalChange > folderCanvas.ActualWidth - diMarginLeft)
                                Canvas.SetLeft(designerItem, diMarginLeft + img.ActualHeight - designerItem.Height);
                            else if (designerItem.Height - hchange < 0)
                                designerItem.Height = 2;
                            else
                                designerItem.Height -= hchange;
                            break;
                        case System.Windows.VerticalAlignment.Top:
                            // The top thumb moves Left by hchange and shrinks Height by it; the
                            // collapse position goes into HRestrictPos here.
                            hchange = Math.Min(e.VerticalChange, designerItem.ActualWidth - designerItem.MinWidth);
                            if (tmpLeft + e.VerticalChange < diMarginLeft)
                                Canvas.SetLeft(designerItem, diMarginLeft);
                            else if (designerItem.Height - hchange < 0)
                            {
                                designerItem.Height = 2;
                                if (HRestrictPos == 0)
                                    HRestrictPos = Canvas.GetLeft(designerItem);
                                Canvas.SetLeft(designerItem, HRestrictPos);
                            }
                            else
                            {
                                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + hchange);
                                designerItem.Height -= hchange;
                            }

                            break;
                    }

                    switch (HorizontalAlignment)
                    {
                        case System.Windows.HorizontalAlignment.Left:
                            // The left thumb grows Width by the negative of the horizontal change
                            // with Top fixed, and clamps the far end to the image's bottom edge.
                            var vchange = Math.Min(-e.HorizontalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            if (tmpTop + designerItem.Width - e.HorizontalChange > folderCanvas.ActualHeight - diMarginTop)
                                Canvas.SetTop(designerItem, folderCanvas.ActualHeight - diMarginTop - designerItem.Width);
                            else if (designerItem.Width + vchange < 0)
                                designerItem.Width = 2;
                            else
                                designerItem.Width += vchange;
                            break;
                        case System.Windows.HorizontalAlignment.Right:
                            // The right thumb moves Top back by vchange and grows Width by it,
                            // pinning Top to the margin when it would pass the image's top edge.
                            vchange = Math.Min(e.HorizontalChange, designerItem.ActualHeight - designerItem.MinHeight);
                            if (tmpTop - e.HorizontalChange < diMarginTop)
                                Canvas.SetTop(designerItem, diMarginTop);
                            else if (designerItem.Width + vchange < 0)
                            {
                                designerItem.Width = 2;
                                if (VRestrictPos == 0)
                                    VRestrictPos = Canvas.GetTop(designerItem);
                                Canvas.SetTop(designerItem, VRestrictPos);
                            }
                            else
                            {
                                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) - vchange);
                                designerItem.Width += vchange;
                            }
                            break;
                    }

                    break;
            }

            e.Handled = true;
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Clearing both fields lets the next drag take fresh collapse positions.
            HRestrictPos = 0;
            VRestrictPos = 0;

            Control designerItem = DataContext as Control;
            if (designerItem == null)
                return;

            Canvas folderCanvas = VisualTreeHelper.GetParent(designerItem) as Canvas;
            Grid mainGrid = VisualTreeHelper.GetParent(folderCanvas) as Grid;
            System.Windows.Controls.Image img = (((mainGrid.Children[1] as Border).Child) as System.Windows.Controls.Image);

            if (dc == null && ViewConfig.Instance.SelectedCamera != null)
                dc = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
            if (dc == null)
                return;

            // Size of one motion grid cell in image pixels: an image of 640 by 480 with MotionW 32
            // and MotionH 24 gives cells of 20 by 20.
            var per_height = img.ActualHeight / dc.MotionH;
            var per_width = img.ActualWidth / dc.MotionW;
            // Read before any snapping or clamping; the later edge checks use these values, so a
            // position set inside one branch does not feed the checks that follow.
            var tmpLeft = Canvas.GetLeft(designerItem);
            var tmpTop = Canvas.GetTop(designerItem);

            double diMarginLeft = 0;
            double diMarginTop = 0;

            int angle = (int)dc.GetThisRotateTransform().Angle;
            switch (angle)
            {
                case 0:
                case 180:
                case 360:
                    diMarginLeft = (folderCanvas.ActualWidth - img.ActualWidth) / 2;
                    diMarginTop = (folderCanvas.ActualHeight - img.ActualHeight) / 2;
                    // Snapping rounds half away from zero to whole cells: Width 130 over 20 is 6.5
                    // and becomes 7 cells, or 140; Height 95 is 4.75 and becomes 5 cells, or 100.
                    designerItem.Width = Math.Round(designerItem.Width / per_width, MidpointRounding.AwayFromZero) * per_width;
                    designerItem.Height = Math.Round(designerItem.Height / per_height, MidpointRounding.AwayFromZero) * per_height;

                    // A box never ends up smaller than one cell in either direction here.
                    if (designerItem.Width <= per_width)
                        designerItem.Width = per_width;
                    if (designerItem.Height <= per_height)
                        designerItem.Height = per_height;

                    // A box left of the image is moved to the left margin, and its width is capped
                    // at the image width.
                    if (tmpLeft < diMarginLeft)
                    {
                        Canvas.SetLeft(designerItem, diMarginLeft);
                        var tempDiWidth = designerItem.Width;
                        if (tempDiWidth > img.ActualWidth)
                            designerItem.Width = img.ActualWidth;
                        else
                            designerItem.Width = tempDiWidth;
                    }

                    // A box past the right edge is shifted left so its right side lies on the
                    // image's right edge.
                    if (tmpLeft + designerItem.Width > folderCanvas.ActualWidth - diMarginLeft)
                    {
                        Canvas.SetLeft(designerItem, folderCanvas.ActualWidth - diMarginLeft - designerItem.Width);
                        var tempDiWidth = designerItem.Width;
                        if (tempDiWidth > img.ActualWidth)
                            designerItem.Width = img.ActualWidth;
                        else
                            designerItem.Width = tempDiWidth;
                    }

                    // The top check is skipped when diMarginTop is 0, that is when the image is as
                    // tall as the canvas.
                    if (tmpTop < diMarginTop && diMarginTop !=0)
                    {
                        Canvas.SetTop(designerItem, diMarginTop);
                        var tempDiHeight = designerItem.Height;
                        if (tempDiHeight > img.Height)
                            designerItem.Height = img.ActualHeight;
                        else
                            designerItem.Height = tempDiHeight;
                    }

                    // After this last clamp the call below reads the cell rectangle from the box:
                    // Left 100 with margin 80 and cell width 20 gives X 1, and Width 140 gives 7
                    // cells.
                    if (tmpTop + designerItem.Height > folderCanvas.ActualHeight - diMarginTop)
                    {
                        Canvas.SetTop(designerItem, folderCanvas.ActualHeight - diMarginTop - designerItem.Height);
                        var tempDiHeight = designerItem.Height;
                        if (tempDiHeight > img.Height)
                            designerItem.Height = img.ActualHeight;
                        else
                            designerItem.Height = tempDiHeight;
                    }

                    // The saved position is read after clamping, so it is the moved position.
                    SaveGridNumber(designerItem,
                        (int)Math.Round((Canvas.GetLeft(designerItem) - diMarginLeft) / per_width, MidpointRounding.AwayFromZero),
                        (int)Math.Round((Canvas.GetTop(designerItem) - diMarginTop) / per_height, MidpointRounding.AwayFromZero),
                        (int)Math.Round(designerItem.Width / per_width, MidpointRounding.AwayFromZero),
                        (int)Math.Round(designerItem.Height / per_height, MidpointRounding.AwayFromZero));
                    break;
                case 90:
                case 270:
                    // Here the margins are swapped as in DragDelta; Height, which runs along x, is
                    // snapped with per_width and Width with per_height, and snapping happens only
                    // inside the edge branches, so a box released clear of every edge keeps its
                    // size and only the saved counts are rounded.
                    diMarginLeft = (folderCanvas.ActualWidth - img.ActualHeight) / 2;
                    diMarginTop = (folderCanvas.ActualHeight - img.ActualWidth) / 2;

                    // Using <= means a box that only touches the left margin is also pinned and
                    // snapped; its Height is capped at the image height.
                    if (tmpLeft <= diMarginLeft)
                    {
                        Canvas.SetLeft(designerItem, diMarginLeft);
                        var tempDiHeight = designerItem.Height;
                        if (tempDiHeight > img.ActualHeight)
                            designerItem.Height = img.ActualHeight;
                        else
                            designerItem.Height = tempDiHeight;
                        designerItem.Height = Math.Round(designerItem.Height / per_width, MidpointRounding.AwayFromZero) * per_width;
                    }

                    // The height is snapped first, so the box is placed with its snapped size and
                    // its far side lies on the image's right edge.
                    if (tmpLeft + designerItem.Height >= folderCanvas.ActualWidth - diMarginLeft)
                    {
                        designerItem.Height = Math.Round(designerItem.Height / per_width, MidpointRounding.AwayFromZero) * per_width;
                        Canvas.SetLeft(designerItem, folderCanvas.ActualWidth - diMarginLeft - designerItem.Height);
                        var tempDiHeight = designerItem.Height;
                        if (tempDiHeight > img.ActualHeight)
                            designerItem.Height = img.ActualHeight;
                        else
                            designerItem.Height = tempDiHeight;
                    }

                    // A box at or above the top margin is pinned there, its Width is capped at the
                    // image width and then snapped to whole cells.
                    if (tmpTop <= diMarginTop)
                    {
                        Canvas.SetTop(designerItem, diMarginTop);
                        var tempDiWidth = designerItem.Width;
                        if (tempDiWidth > img.ActualWidth)
                            designerItem.Width = img.ActualWidth;
                        else
                            designerItem.Width = tempDiWidth;
                        designerItem.Width = Math.Round(designerItem.Width / per_height, MidpointRounding.AwayFromZero) * per_height;
                    }

                    // As on the right edge, Width is snapped before Top is set, so the box's lower
                    // end lies on the image's bottom edge.
                    if (tmpTop + designerItem.Width >= folderCanvas.ActualHeight - diMarginTop)
                    {
                        designerItem.Width = Math.Round(designerItem.Width / per_height, MidpointRounding.AwayFromZero) * per_height;
                        Canvas.SetTop(designerItem, folderCanvas.ActualHeight - diMarginTop - designerItem.Width);
                        var tempDiWidth = designerItem.Width;
                        if (tempDiWidth > img.ActualWidth)
                            designerItem.Width = img.ActualWidth;
                        else
                            designerItem.Width = tempDiWidth;
                    }
                    // The grid width is taken from Height and the grid height from Width, each
                    // divided by the same cell size used to snap it above.
                    SaveGridNumber(designerItem,
                        (int)Math.Round((Canvas.GetLeft(designerItem) - diMarginLeft) / per_width, MidpointRounding.AwayFromZero),
                        (int)Math.Round((Canvas.GetTop(designerItem) - diMarginTop) / per_height, MidpointRounding.AwayFromZero),
                        (int)Math.Round(designerItem.Height / per_width, MidpointRounding.AwayFromZero),
                        (int)Math.Round(designerItem.Width / per_height, MidpointRounding.AwayFromZero));
                    break;
            }

            // The event is marked handled even when the angle matched no case and nothing was
            // saved.
            e.Handled = true;
        }

        /// <summary>
        /// _X and _Y are cast to int, so callers pass values they have already rounded; with no
        /// camera selected nothing is stored.
        /// </summary>
        private void SaveGridNumber(Control designerItem, double _X, double _Y, int Hgrids, int Vgrids)
        {
            if ((ViewConfig.Instance.SelectedCamera != null))
            {
                // The display content is fetched again here instead of using the cached field,
                // which this local hides.
                DisplayContent dc = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
                List<System.Drawing.Rectangle> mwGridNumber = dc.Get_mwGridNumber();
                Canvas folderCanvas = VisualTreeHelper.GetParent(designerItem) as Canvas;
                // The box's index among the canvas children is used as the index into the
                // rectangle list, so both must list the boxes in the same order.
                int index = folderCanvas.Children.IndexOf(designerItem);
                // System.Drawing.Rectangle is a struct, so this is a copy; the edits reach the
                // list only through the store back at the same index.
                System.Drawing.Rectangle tempRC = mwGridNumber[index];
                tempRC.X = (int)_X;
                tempRC.Y = (int)_Y;
                tempRC.Width = Hgrids;
                tempRC.Height = Vgrids;
                mwGridNumber[index] = tempRC;
            }
        }
    }
}
