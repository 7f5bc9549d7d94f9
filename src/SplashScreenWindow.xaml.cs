/*
 * Shows a splash window whose message gets an animated trail of dots and whose progress bar the
 * caller fills in. The text and progress methods run through the window's dispatcher, so a loading
 * thread can call them. The dot timer ticks only while the window is visible.
 */
using System.Windows;
using System;
using System.Windows.Threading;

namespace VMS
{
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        DispatcherTimer timer = new DispatcherTimer();
        string sMessage, sDot;
        public SplashScreenWindow()
        {
            InitializeComponent();
            timer.Tick += AddDot;
            // The interval starts at zero, so adding one second gives a one-second tick.
            timer.Interval += TimeSpan.FromSeconds(1);
        }
        public void SetText(string sText)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Message.Text = sMessage = sText;
            }));
        }
        private void SplashWnd_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            timer.IsEnabled = (bool)e.NewValue;
        }
        private void AddDot(object sender, EventArgs e)
        {
            sDot += " .";
            // Each tick adds two characters, so the suffix grows from " ." to six dots (12
            // characters) and resets on the next tick at 14.
            if (sDot.Length > 12)
            {
                sDot = " .";
            }
            Message.Text = sMessage + sDot;
        }

        public void SetProgressMaxNum(double dValue)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ProgressBar.Maximum = dValue;
                ProgressBar.Value = 0;
                ProgressBar.Visibility = Visibility.Visible;
            }));
        }
        public void AddProgressCount(double dValue = 1.0)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ProgressBar.Value += dValue;
            }));
        }
    }
}
