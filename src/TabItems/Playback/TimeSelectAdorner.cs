/*
 * Draws a 30 × 30 time-select image on each render, at the pointer position read from the adorned
 * element at that moment. The marker therefore moves only when something makes the adorner redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VMS.CustomizeUtility;

namespace VMS.TabItems.Playback
{
    // Adorner for drawing the time select marker at the mouse position
    public class TimeSelectAdorner : Adorner
    {
        private UIElement _element;

        private int imageWidth = 30;
        private int imageHeight = 30;

        public TimeSelectAdorner(UIElement element) : base(element) {
            _element = element;
        }

        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);

            BitmapImage b = new BitmapImage();
            b.BeginInit();
            b.StreamSource = Application.GetResourceStream(new Uri("\\Images\\time_select.png", UriKind.Relative)).Stream;
            b.DecodePixelHeight = this.imageWidth;
            b.DecodePixelWidth = this.imageHeight;
            b.EndInit();
            ImageSource ibmp = b;

            Size adornedElementRenderSize = AdornedElement.RenderSize;

            Rect drawingRect = new Rect(new Size(this.imageWidth, this.imageHeight));

            double x = Mouse.GetPosition(this._element).X;
            double y = Mouse.GetPosition(this._element).Y;

            // The image is shifted up and left by a quarter of its size (30 / 4 = 7 in integer
            // maths), so the pointer sits 7 px inside its top-left corner.
            drawingRect.Location = new Point(x-imageWidth/4, y-imageHeight/4);

            dc.DrawImage(ibmp, drawingRect);
        }
    }
}
