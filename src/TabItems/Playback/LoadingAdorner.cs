/*
 * Overlays a loading animation on a UI element. The adorner owns that animation as its only visual
 * child, keeps its visibility in step with its own, and positions it each time the adorner is
 * arranged.
 */
using System.Windows;
using System.Windows.Documents;
using VMS.CustomizeUtility;
using System.Windows.Media;

namespace VMS.TabItems.Playback
{
    public class LoadingAdorner : Adorner
    {
        VisualCollection visualCollection;
        LoadingAnimation loadingAnimation = new LoadingAnimation();

        public LoadingAdorner(UIElement element)
            : base(element)
        {
            // Registering the animation in a VisualCollection, together with VisualChildrenCount
            // and GetVisualChild below, is what lets WPF lay out and render it as this adorner's
            // child.
            visualCollection = new VisualCollection(this);
            visualCollection.Add(loadingAnimation);


            this.IsVisibleChanged += LoadingAdorner_IsVisibleChanged;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }

        /// <summary>
        /// Mirrors the adorner's visibility onto the animation: Visible while the adorner is
        /// visible, Collapsed otherwise.
        /// </summary>
        void LoadingAdorner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
                loadingAnimation.Visibility = System.Windows.Visibility.Visible;
            else
                loadingAnimation.Visibility = System.Windows.Visibility.Collapsed;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect renderRect = new Rect(AdornedElement.DesiredSize);
            // The animation's own size: its Viewbox sets no Width or Height.
            loadingAnimation.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size size = loadingAnimation.DesiredSize;

            // Centres the animation horizontally on the element's desired width, while y is half
            // the height, so the animation's top edge sits at the vertical middle. For example,
            // width 200 and an animation 40 wide give x = 80.
            double x = (renderRect.Width / 2) - (size.Width / 2);
            double y = (renderRect.Height / 2);
            loadingAnimation.Arrange(new Rect(x, y, size.Width, size.Height));
            
            return finalSize;
        }


        protected override int VisualChildrenCount
        {
            get { return visualCollection.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualCollection[index];
        }
    }
}
