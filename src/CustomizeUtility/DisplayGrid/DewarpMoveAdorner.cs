/*
 * Shows a 20 by 20 ellipse, filled with the application's DewarpMovingArrow brush, above the
 * adorned element, and places and turns it on request. The constructor adds the adorner to the
 * given layer. SetPosition stores an angle and an offset and asks the layer to update, which makes
 * it read GetDesiredTransform again. Detach takes the adorner off that layer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VMS.CustomizeUtility.DisplayGrid
{
    public class DewarpMoveAdorner : Adorner
    {
        private ContentPresenter contentPresenter;
        private double left = 0, top = 0, angle;
        /// <summary>
        /// Pivot for the rotation: the horizontal middle and the bottom edge of the presenter.
        /// </summary>
        private double centerX, centerY;
        private AdornerLayer adornerLayer;

        public DewarpMoveAdorner(UIElement adornedElement, AdornerLayer adornerLayer) : base(adornedElement)
        {
            this.adornerLayer = adornerLayer;
            contentPresenter = new ContentPresenter();
            // AddVisualChild, together with the GetVisualChild and VisualChildrenCount overrides,
            // puts the presenter in the visual tree so it is measured and drawn.
            AddVisualChild(contentPresenter);

            contentPresenter.Content = new Ellipse()
            {
                Width = 20,
                Height = 20,
                Fill = (ImageBrush)App.Current.FindResource("DewarpMovingArrow")
            };
            this.adornerLayer.Add(this);
        }

        public void SetPosition(double left, double top, double angle)
        {
            this.angle = angle;
            centerX = contentPresenter.ActualWidth / 2;
            centerY = contentPresenter.ActualHeight;
            // The point passed in becomes the bottom middle of the ellipse: with a 20 by 20
            // presenter, SetPosition(100, 50, a) gives a pivot of (10, 20) and an offset of (90,
            // 30); before the first layout ActualWidth and ActualHeight are 0, so the offset is
            // the raw point.
            this.left = left - centerX;
            this.top = top - centerY;

            if (this.adornerLayer != null)
            {
                this.adornerLayer.Update(this.AdornedElement);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            contentPresenter.Measure(constraint);
            return contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return contentPresenter;
        }

        protected override int VisualChildrenCount { get { return 1; } }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            // rotation parameter is put first
            result.Children.Add(new RotateTransform(angle, centerX, centerY));
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(this.left, this.top));
            return result;
        }

        public void Detach()
        {
            adornerLayer.Remove(this);
        }
    }
}
