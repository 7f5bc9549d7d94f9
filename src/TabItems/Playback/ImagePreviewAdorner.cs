/*
 * Shows a preview frame and its timestamp in a floating panel whose bottom-right corner is placed
 * at a given point. The panel is the adorner's only visual child, held in a VisualCollection. The
 * setters change its image, its time text and whether the frame or the default image is visible,
 * and ArrangeOverride positions it from the last point set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VMS.CustomizeUtility;


namespace VMS.TabItems.Playback
{
    // Adorner for showing a preview frame with its time
    public class ImagePreviewAdorner : Adorner
    {
        VisualCollection visualCollection;
        ImagePreviewArea imagePreviewArea = new ImagePreviewArea();

        Point drawPosition = new Point(0, 0);

        public ImagePreviewAdorner(UIElement element)
            : base(element)
        {
            // Passing this as the parent makes the panel a visual child; VisualChildrenCount and
            // GetVisualChild expose it so WPF arranges, renders and hit-tests it.
            visualCollection = new VisualCollection(this);
            visualCollection.Add(imagePreviewArea);

            // Keeps the panel's visibility in step with the adorner's.
            this.IsVisibleChanged += ImagePreviewAdorner_IsVisibleChanged;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }

        public void SetShowingImage(WriteableBitmap img)
        {
            this.imagePreviewArea.PreviewImage.Source = img;
        }

        /// <summary>
        /// lTime is seconds since 1970-01-01, with no time-zone conversion. 86400 shows as
        /// 1970/01/02 00:00:00 when the culture's date separator is "/", because "/" in the pattern
        /// is replaced by the current culture's separator.
        /// </summary>
        public void SetShowingTime(long lTime) {

            DateTime dt = new System.DateTime(1970, 1, 1).AddSeconds(lTime);
            string strDate = dt.ToString("yyyy/MM/dd HH:mm:ss");

            this.imagePreviewArea.PreviewTime.Text = strDate;
        }

        /// <summary>
        /// Shows the frame or, for an invalid frame, the default image; both use Hidden rather than
        /// Collapsed, so both keep their layout space.
        /// </summary>
        public void SetUIfromValidFrame(bool bValid) {

            if (false == bValid)
            {
                this.imagePreviewArea.PreviewImage.Visibility = System.Windows.Visibility.Hidden;

                this.imagePreviewArea.DefaultImage.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.imagePreviewArea.PreviewImage.Visibility = System.Windows.Visibility.Visible;

                this.imagePreviewArea.DefaultImage.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only stores the point; it is used on the next arrange pass.
        /// </summary>
        public void SetShowingPosition(Point p) {

            drawPosition.X = p.X;
            drawPosition.Y = p.Y;
        }

        public double PreviewWidth {
            get { 
                return this.imagePreviewArea.MainSize.Width;
            }
        }

        public double PreviewHeight {
            get { 
                return this.imagePreviewArea.MainSize.Height;
            }
        }

        private void ImagePreviewAdorner_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (true == this.IsVisible)
            {
                this.imagePreviewArea.Visibility = Visibility.Visible;
            }
            else
            {
                this.imagePreviewArea.Visibility = Visibility.Collapsed;
            }
            
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size adornedElementRenderSize = new Size(AdornedElement.DesiredSize.Width, AdornedElement.DesiredSize.Height);
            Rect adornedElementRect = new Rect(adornedElementRenderSize);

            // Places the panel so its bottom-right corner is at the stored point; a 200 × 150
            // panel at (500, 300), for example, is arranged at (300, 150).
            double finalX = this.drawPosition.X - this.imagePreviewArea.MainSize.Width;
            double finalY = this.drawPosition.Y - this.imagePreviewArea.MainSize.Height;
            imagePreviewArea.Arrange(new Rect(finalX, finalY, imagePreviewArea.MainSize.Width, imagePreviewArea.MainSize.Height));

            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visualCollection.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualCollection[index];
        }
    }
}
