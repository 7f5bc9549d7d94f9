/*
 * Drives a spinning loading indicator: nine ellipses are placed on a circle once, and a 75 ms
 * dispatcher timer rotates SpinnerRotate by 36 degrees per tick while the indicator is shown.
 * Changing IsShowLoading or the visibility switches the timer through EnableTimer, which calls
 * Start or Stop. With IsDeviceSearch set, a stopwatch restarted in Start ends the spinner after
 * ten seconds by clearing IsShowLoading, which runs Stop and collapses the control. In that mode,
 * hiding or unloading the control does not stop it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Diagnostics;

namespace VMS.CustomizeUtility
{
    /// <summary>
    /// Interaction logic for LoadingAnimation.xaml
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        public static readonly DependencyProperty IsShowLoadingProperty = DependencyProperty.RegisterAttached("IsShowLoading", typeof(bool), typeof(LoadingAnimation), new PropertyMetadata(false, OnIsShowLoadingChanged));
        private readonly DispatcherTimer animationTimer;
        public LoadingAnimation()
        {
            this.InitializeComponent();
            // ContextIdle priority runs ticks only after higher-priority dispatcher work such as
            // input and rendering.
            this.animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            this.animationTimer.Interval = new TimeSpan(0, 0, 0, 0 , 75);

        }
        public bool IsDeviceSearch { get; set; } = false;
        public bool IsShowLoading
        {
            get { return (bool)GetValue(IsShowLoadingProperty); }
            set { SetValue(IsShowLoadingProperty, value); }
        }
        /// <summary>
        /// A true value starts the timer and a false value stops it.
        /// </summary>
        private static void OnIsShowLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoadingAnimation animation = d as LoadingAnimation;
            animation.EnableTimer((bool)e.NewValue);
        }
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Start leaves exactly one tick handler attached however often it is called, and Stop
        /// detaches it.
        /// </summary>
        private void Start()
        {
            if (IsDeviceSearch == true)
            { stopwatch.Restart(); }
            this.animationTimer.Tick -= this.HandleAnimationTick;
            this.animationTimer.Tick += this.HandleAnimationTick;
            this.animationTimer.Start();
        }
        private void Stop()
        {
            if (IsDeviceSearch == true && stopwatch != null) { stopwatch.Stop();  }
            this.animationTimer.Stop();
            this.animationTimer.Tick -= this.HandleAnimationTick;
            if (IsDeviceSearch == true) { this.Visibility = System.Windows.Visibility.Collapsed; }
        }
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // Once the main window reports it is closing, the timer stops and detaches this
            // handler instead of drawing.
            if (MainWindow.bIsVMSClosing)
            {
                DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
                timer.Stop();
                timer.IsEnabled = false;
                timer.Tick -= HandleAnimationTick;
            }
            else
            {
                // Each tick advances 36 degrees, the same spacing as the ellipses, so a full turn
                // takes ten ticks, 750 ms at the 75 ms interval.
                this.SpinnerRotate.Angle = (this.SpinnerRotate.Angle + 36) % 360;
                if (IsDeviceSearch == true && stopwatch.ElapsedMilliseconds >= 10000)
                {
                    // Clearing the property runs OnIsShowLoadingChanged, which calls Stop.
                    this.IsShowLoading = false;
                    if (this.IsShowLoading == false) { this.Visibility = System.Windows.Visibility.Collapsed; }
                }
            }
        }
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Angles start at PI and step by PI/5, which is 36 degrees: C0 lands at left 50, top
            // 0, and C1 lands at about left 20.6, top 9.5. C8 sits 288 degrees past C0, so one
            // slot of the ten stays empty.
            this.SetPosition(this.C0, Math.PI, 0.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C1, Math.PI, 1.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C2, Math.PI, 2.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C3, Math.PI, 3.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C4, Math.PI, 4.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C5, Math.PI, 5.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C6, Math.PI, 6.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C7, Math.PI, 7.0 * 1.0, 1.0 * Math.PI / 5.0);
            this.SetPosition(this.C8, Math.PI, 8.0 * 1.0, 1.0 * Math.PI / 5.0);

        }
        private void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            // This is a circle of radius 50 around the centre (50, 50). The sine gives the
            // horizontal offset and the cosine the vertical one, so an angle of PI is the top
            // point.
            ellipse.SetValue(Canvas.LeftProperty, 50.0 + Math.Sin(offset + posOffSet * step) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50.0 + Math.Cos(offset + posOffSet * step) * 50);
        }
        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            // In device-search mode, unloading leaves the timer and stopwatch untouched. Otherwise
            // the timer stops and the stopwatch reference is dropped.
            if (IsDeviceSearch == true) { return; }
            this.EnableTimer(false);
            if (stopwatch != null) { stopwatch = null; }
        }
        public void EnableTimer(bool bWork)
        {
            if (bWork) { this.Start(); }
            else { this.Stop(); }
        }
        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // In device-search mode, becoming hidden is ignored, so only IsShowLoading or the
            // ten-second limit stops the spinner there. Becoming visible starts the timer in every
            // mode.
            if (IsDeviceSearch == true && e.NewValue.Equals(false))      { return; }
            this.EnableTimer((bool)e.NewValue);
        }
    }
}
