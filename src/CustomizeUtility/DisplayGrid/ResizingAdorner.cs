/*
 * Draws a resize frame of eight Thumbs over a DisplayContent inside an adorner layer. The frame
 * has four edge bars and four corner squares, and the user can drag any of them outward or inward.
 * Each drag handler changes one or two per-edge offsets and calls Update, which makes the layer
 * re-run ArrangeOverride so the frame follows the pointer while the content itself stays
 * unchanged. When any thumb's drag ends, the accumulated offsets are passed to the owning
 * DisplayGrid's UpdateSplitGrid and reset to zero. GetDesiredTransform shifts the frame onto the
 * content's position within the adorned element.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace VMS.CustomizeUtility.DisplayGrid
{
    class ResizingAdorner : Adorner
    {
        // Resizing adorner uses Thumbs for visual elements.  
        // The Thumbs have built-in mouse input handling.
        private UIElement _adornedElement;
        private DisplayGrid dg;
        private DisplayContent dc;
        private AdornerLayer _adornerLayer = null;
        private VisualCollection _visualChildren = null;
        private Thumb _left = null;
        private Thumb _top = null;
        private Thumb _right = null;
        private Thumb _bottom = null;
        private Thumb _topLeft = null;
        private Thumb _topRight = null;
        private Thumb _bottomLeft = null;
        private Thumb _bottomRight = null;

        /// <summary>
        /// Distance in device-independent units that the left edge of the frame has been dragged
        /// outward past the content's laid-out bounds during the current drag; negative means
        /// inward. The other three offsets work the same way, and all four return to zero when a
        /// drag completes.
        /// </summary>
        private double _leftOffset;
        private double _topOffset;
        private double _rightOffset;
        private double _bottomOffset;

        public DisplayContent DC
        {
            get { return this.dc; }
        }

        /// <summary>
        /// An adorner layer must exist above adornedElement, because the constructor adds itself to
        /// it right away. Thumbs are added edges first, then corners, and that order is also their
        /// stacking order in the visual collection.
        /// </summary>
        public ResizingAdorner(UIElement adornedElement, DisplayGrid dg, DisplayContent dc) : base(adornedElement)
        {
            _visualChildren = new VisualCollection(this);
            _adornedElement = adornedElement;
            this.dg = dg;
            this.dc = dc;
            _adornerLayer = AdornerLayer.GetAdornerLayer(_adornedElement);
            _adornerLayer.Add(this);

            // Every thumb ends its drag in the same DragCompleted handler, so releasing any one of
            // them commits all four offsets at once.
            BuildAdornerLine(ref _left, Cursors.SizeWE);
            _left.DragDelta += new DragDeltaEventHandler(_left_DragDelta);
            _left.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            BuildAdornerLine(ref _top, Cursors.SizeNS);
            _top.DragDelta += new DragDeltaEventHandler(_top_DragDelta);
            _top.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            BuildAdornerLine(ref _right, Cursors.SizeWE);
            _right.DragDelta += new DragDeltaEventHandler(_right_DragDelta);
            _right.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            BuildAdornerLine(ref _bottom, Cursors.SizeNS);
            _bottom.DragDelta += new DragDeltaEventHandler(_bottom_DragDelta);
            _bottom.DragCompleted += new DragCompletedEventHandler(DragCompleted);

            BuildAdornerCorner(ref _topLeft, Cursors.SizeNWSE);
            _topLeft.DragDelta += new DragDeltaEventHandler(_topLeft_DragDelta);
            _topLeft.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            BuildAdornerCorner(ref _topRight, Cursors.SizeNESW);
            _topRight.DragDelta += new DragDeltaEventHandler(_topRight_DragDelta);
            _topRight.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            BuildAdornerCorner(ref _bottomLeft, Cursors.SizeNESW);
            _bottomLeft.DragDelta += new DragDeltaEventHandler(_bottomLeft_DragDelta);
            _bottomLeft.DragCompleted += new DragCompletedEventHandler(DragCompleted);
            BuildAdornerCorner(ref _bottomRight, Cursors.SizeNWSE);
            _bottomRight.DragDelta += new DragDeltaEventHandler(_bottomRight_DragDelta);
            _bottomRight.DragCompleted += new DragCompletedEventHandler(DragCompleted);
        }

        #region Build Adorner

        /// <summary>
        /// The ref parameter lets the helper assign the caller's field, and the null guard makes a
        /// second call for an already built thumb a no-op. The yellow Background is set after the
        /// style, so it takes effect as a local value over any style setter.
        /// </summary>
        private void BuildAdornerLine(ref Thumb lineThumb, Cursor customizedCursor)
        {
            if (lineThumb != null)
                return;

            lineThumb = new Thumb();
            lineThumb.Style = (Style)this.FindResource("ResizeThumbStyle");
            lineThumb.Cursor = customizedCursor;
            // 4 is the bar thickness; ArrangeOverride keeps it on the narrow side and stretches
            // the long side to the frame.
            lineThumb.Height = lineThumb.Width = 4;
            lineThumb.Background = Brushes.Yellow;
            _visualChildren.Add(lineThumb);
        }

        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            if (cornerThumb != null)
                return;

            cornerThumb = new Thumb();
            cornerThumb.Style = (Style)this.FindResource("ResizeThumbStyle");
            cornerThumb.Cursor = customizedCursor;
            // Corners are 16 by 16, so they cover the ends of the 4-unit bars where two edges
            // meet.
            cornerThumb.Height = cornerThumb.Width = 16;
            cornerThumb.Background = Brushes.Yellow;
            _visualChildren.Add(cornerThumb);
        }

        #endregion

        #region Rearrange Apron ui
        /// <summary>
        /// AdornerLayer.Update on the adorned element invalidates its adorners, so this adorner is
        /// arranged again with the current offsets.
        /// </summary>
        public void Update()
        {
            _adornerLayer.Update(_adornedElement);
        }

        /// <summary>
        /// Dragging left gives a negative HorizontalChange, so subtracting it grows the left
        /// offset. The lower bound stops the edge from moving inward past the content's far side
        /// less one bar: for content 200 wide and a 4-wide bar, _leftOffset stops at -196.
        /// </summary>
        private void _left_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _leftOffset = Math.Max(-dc.ActualWidth + _left.ActualWidth, _leftOffset - e.HorizontalChange);
            Update();
        }

        private void _top_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _topOffset = Math.Max(-dc.ActualHeight + _top.ActualHeight, _topOffset - e.VerticalChange);
            Update();
        }

        /// <summary>
        /// Right and bottom add the change, because dragging right or down moves those edges
        /// outward; the same lower bound applies on each axis.
        /// </summary>
        private void _right_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _rightOffset = Math.Max(-dc.ActualWidth + _right.ActualWidth, _rightOffset + e.HorizontalChange);
            Update();
        }

        private void _bottom_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _bottomOffset = Math.Max(-dc.ActualHeight + _bottom.ActualHeight, _bottomOffset + e.VerticalChange);
            Update();
        }

        /// <summary>
        /// Corner handlers apply the two adjacent edge rules in one step and clamp each axis
        /// against the matching edge bar's size, not the corner's.
        /// </summary>
        private void _topLeft_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _topOffset = Math.Max(-dc.ActualHeight + _top.ActualHeight, _topOffset - e.VerticalChange);
            _leftOffset = Math.Max(-dc.ActualWidth + _left.ActualWidth, _leftOffset - e.HorizontalChange);
            Update();
        }

        private void _topRight_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _topOffset = Math.Max(-dc.ActualHeight + _top.ActualHeight, _topOffset - e.VerticalChange);
            _rightOffset = Math.Max(-dc.ActualWidth + _right.ActualWidth, _rightOffset + e.HorizontalChange);
            Update();
        }

        private void _bottomLeft_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _bottomOffset = Math.Max(-dc.ActualHeight + _bottom.ActualHeight, _bottomOffset + e.VerticalChange);
            _leftOffset = Math.Max(-dc.ActualWidth + _left.ActualWidth, _leftOffset - e.HorizontalChange);
            Update();
        }

        private void _bottomRight_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _bottomOffset = Math.Max(-dc.ActualHeight + _bottom.ActualHeight, _bottomOffset + e.VerticalChange);
            _rightOffset = Math.Max(-dc.ActualWidth + _right.ActualWidth, _rightOffset + e.HorizontalChange);
            Update();
        }

        /// <summary>
        /// Hands the net edge movement to the grid, then zeroes the offsets. The frame snaps back
        /// to the content's bounds, which the grid may have changed, and the next drag starts from
        /// there.
        /// </summary>
        private void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            dg.UpdateSplitGrid(dc, _leftOffset, _topOffset, _rightOffset, _bottomOffset);
            _leftOffset = _topOffset = _rightOffset = _bottomOffset = 0;
            Update();
        }

        /// <summary>
        /// The frame is measured at the content's desired size, so DesiredSize in ArrangeOverride
        /// is the content's size before offsets.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return dc.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Example: desired 200x100 with left 10, right -20, top 0 and bottom 5 gives a frame
            // starting at x=-10, 190 wide and 105 high. Width and height are floored at zero, so a
            // large inward drag cannot give a negative size.
            double left = -_leftOffset;
            double top = -_topOffset;
            double width = Math.Max(0, DesiredSize.Width + _leftOffset + _rightOffset);
            double height = Math.Max(0, DesiredSize.Height + _topOffset + _bottomOffset);

            // Bars run the full length of their side; the right and bottom bars are pulled back by
            // their own thickness so they lie inside the frame's far edges.
            ArrangeAdornerUI(_left, left, top, _left.Width, height);
            ArrangeAdornerUI(_top, left, top, width, _top.Height);
            ArrangeAdornerUI(_right, left + width - _right.Width, top, _right.Width, height);
            ArrangeAdornerUI(_bottom, left, top + height - _bottom.Height, width, _bottom.Height);

            ArrangeAdornerUI(_topLeft, left, top, _topLeft.Width, _topLeft.Height);
            ArrangeAdornerUI(_topRight, left + width - _topRight.Width, top, _topRight.Width, _topRight.Height);
            ArrangeAdornerUI(_bottomLeft, left, top + height - _bottomLeft.Height, _bottomLeft.Width, _bottomLeft.Height);
            ArrangeAdornerUI(_bottomRight, left + width - _bottomRight.Width, top + height - _bottomRight.Height, _bottomRight.Width, _bottomRight.Height);

            return finalSize;
        }

        private void ArrangeAdornerUI(FrameworkElement ui, double x, double y, double width, double height)
        {
            ui.Width          = width;
            ui.Height         = height;
            ui.Arrange(new Rect(x, y, width, height));
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // Translates the content's origin into the adorned element's coordinates. Appending
            // that shift after the base transform puts the frame on the content even when the
            // content does not sit at the adorned element's origin.
            var desired = dc.TranslatePoint(new Point(0, 0), _adornedElement);
            return new GeneralTransformGroup
            {
                Children =
                {
                    base.GetDesiredTransform(transform),
                    new TranslateTransform(desired.X, desired.Y)
                }
            };
        }
        #endregion

        protected override Visual GetVisualChild(int index)
        { return _visualChildren[index]; }
        protected override int VisualChildrenCount
        { get { return _visualChildren.Count; } }

        #region Remove Apron

        /// <summary>
        /// Removes the frame from the layer it joined in the constructor.
        /// </summary>
        public void Detach()
        {
            _adornerLayer.Remove(this);
        }

        #endregion
    }
}
