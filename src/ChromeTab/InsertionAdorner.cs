using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace VMS.ChromeTab
{
    /// <summary>
    /// The marker shown while a tab is dragged over another: a line at the edge of the target tab
    /// where the dragged tab will be inserted (before it in the first half, after it otherwise).
    /// </summary>
    internal class InsertionAdorner : Adorner
    {
        private static readonly Pen _pen = CreatePen();
        private readonly bool _isVertical;
        private readonly AdornerLayer _adornerLayer;

        public bool IsInFirstHalf { get; set; }

        /// <summary>
        /// The adorner adds itself to the given layer; Detach removes it.
        /// </summary>
        public InsertionAdorner(bool hasVerticalOrientation, bool isInFirstHalf, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _isVertical = hasVerticalOrientation;
            IsInFirstHalf = isInFirstHalf;
            _adornerLayer = adornerLayer;
            IsHitTestVisible = false;
            _adornerLayer.Add(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            if (_isVertical)
            {
                double y = IsInFirstHalf ? 0 : size.Height;
                drawingContext.DrawLine(_pen, new Point(0, y), new Point(size.Width, y));
            }
            else
            {
                double x = IsInFirstHalf ? 0 : size.Width;
                drawingContext.DrawLine(_pen, new Point(x, 0), new Point(x, size.Height));
            }
        }

        public void Detach()
        {
            _adornerLayer.Remove(this);
        }

        private static Pen CreatePen()
        {
            Pen pen = new Pen(Brushes.Gray, 2);
            pen.Freeze();
            return pen;
        }
    }
}
