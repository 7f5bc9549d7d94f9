/*
 * Validates the motion settings text boxes and puts back the stored value from
 * DeviceContent.Instance.DeviceConfig when the input is rejected. Each field has two handlers. The
 * TextChanged handlers let empty text through and reject any non-empty text that int.TryParse
 * refuses. The CheckZero handlers reject empty text and warn with a localized string taken from
 * the application resources. Both kinds of handler report through WarningWindow, which blocks in a
 * modal dialog before the stored value is written back.
 */
using System.Windows;
using System.Windows.Controls;
using VMS.CustomizeUtility;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// MotionSetup.xaml 的交互逻辑
    /// </summary>
    public partial class MotionSetup : UserControl
    {
        public MotionSetup()
        {
            InitializeComponent();
        }

        private void MotionSetup_Apply(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// TryFindResource returns null when the key is missing. The cast then passes null on to
        /// WarningWindow instead of throwing.
        /// </summary>
        private void Sampling_CheckZero(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox)sender).Text;

            if (text == "")
            {
                // The restore on the next line runs only after the dialog is closed, because
                // WarningWindow blocks until then.
                WarningWindow((string)Application.Current.TryFindResource("SamplingWarningStr"));
                SamplingIntervalTBox.Text = DeviceContent.Instance.DeviceConfig.SamplingInterval;
            }
        }

        private void DetectionLevel_CheckZero(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox)sender).Text;

            if (text == "")
            {
                WarningWindow((string)Application.Current.TryFindResource("DetectionLevelWarningStr"));
                DetectionLevelTBox.Text = DeviceContent.Instance.DeviceConfig.DetectionLevel;
            }
        }

        private void Sensitivity_CheckZero(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox)sender).Text;

            if (text == "")
            {
                WarningWindow((string)Application.Current.TryFindResource("SensitivityStr"));
                SensitivityTBox.Text = DeviceContent.Instance.DeviceConfig.Sensitivity;
            }
        }

        private void TimeInterval_CheckZero(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox)sender).Text;

            if (text == "")
            {
                WarningWindow((string)Application.Current.TryFindResource("TimeIntervalWarningStr"));
                TimeIntervalTBox.Text = DeviceContent.Instance.DeviceConfig.TimeInterval;
            }
        }

        /// <summary>
        /// Empty text returns at once so the user can clear the box while typing;
        /// Sampling_CheckZero is the handler that deals with empty text. The only check is
        /// int.TryParse, so "7" stays and "7a" is replaced by the stored SamplingInterval.
        /// </summary>
        private void Sampling_TextChanged(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox)sender).Text;

            if (text == "")
            {
                return;
            }

            int checknum;

            if (!int.TryParse(text, out checknum))
            {
                WarningWindow("Please input an integer number between 1 - 10.");
                SamplingIntervalTBox.Text = DeviceContent.Instance.DeviceConfig.SamplingInterval;
            }
        }

        private void DetectionLevel_TextChanged(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox)sender).Text;

            if (text == "")
            {
                return;
            }

            int checknum;

            if (!int.TryParse(text, out checknum))
            {
                WarningWindow("Please input an integer number between 1 - 100.");
                DetectionLevelTBox.Text = DeviceContent.Instance.DeviceConfig.DetectionLevel;
            }
        }

        private void Sensitivity_TextChanged(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox)sender).Text;

            if (text == "")
            {
                return;
            }

            int checknum;

            if (!int.TryParse(text, out checknum))
            {
                WarningWindow("Please input an integer number between 1 - 100.");
                SensitivityTBox.Text = DeviceContent.Instance.DeviceConfig.Sensitivity;
            }
        }

        /// <summary>
        /// Follows the same rule as Sampling_TextChanged, with the stored TimeInterval as the
        /// fallback.
        /// </summary>
        private void TimeInterval_TextChanged(object sender, RoutedEventArgs e)
        {
            string text = ((TextBox) sender).Text;

            if (text == "")
            {
                return;
            }

            int checknum;

            if (!int.TryParse(text, out checknum))
            {
                WarningWindow("Please input an integer number between 0 - 7200.");
                TimeIntervalTBox.Text = DeviceContent.Instance.DeviceConfig.TimeInterval;
            }
        }

        /// <summary>
        /// Shows msg in a CustomizeMessageBox with the image grid collapsed and a centred OK button
        /// 90 wide. ShowDialog keeps the caller waiting until the box is closed.
        /// </summary>
        public void WarningWindow(string msg)
        {
            var customizeMessageBox = new CustomizeMessageBox("Icon.ico")
            {
                MessageText = { Text = msg },
                OkButton = { Width = 90 },
                ButtonPanel = { HorizontalAlignment = HorizontalAlignment.Center },
                ImageIconGrid = { Visibility = Visibility.Collapsed },
            };

            customizeMessageBox.ShowDialog();
        }
    }
}
