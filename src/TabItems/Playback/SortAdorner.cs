/*
 * Draws a small red, black-outlined triangle near the right end of an element to show a sort
 * direction, choosing one of two shared geometries according to Direction.
 */
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace VMS.TabItems.Playback
{
    public class SortAdorner : Adorner
    {

        /// <summary>
        /// Both triangles are 10 wide and 5 high; ascending has its point at the bottom, descending
        /// at the top.
        /// </summary>
        private static readonly Geometry _ascGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
        private static readonly Geometry _desGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection direction)
            : base(element)
        {
            this.Direction = direction;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 pixels get no glyph, so the triangle, which starts 15
            // pixels from the right, never begins left of x = 5.
            if (AdornedElement.RenderSize.Width < 20) { return; }
            
            // Moves the origin 15 pixels in from the right and centres the 5-pixel height
            // vertically; the Pop below undoes this after drawing.
            drawingContext.PushTransform(
                new TranslateTransform(
                    AdornedElement.RenderSize.Width - 15,
                    (AdornedElement.RenderSize.Height - 5) / 2));

            var pen = new Pen(Brushes.Black, 1);
            drawingContext.DrawGeometry(Brushes.Red, pen,
                Direction == ListSortDirection.Ascending ? _ascGeometry : _desGeometry);

            drawingContext.Pop();
        }
    }

}
