/*
 * Previews a snapshot and saves it to disk. The overlay check boxes rebuild the preview by drawing
 * the original snapshot plus the chosen text lines into a new bitmap. The export button encodes
 * whatever the preview shows, so the overlays are saved with the image. The file goes to the
 * configured snapshot folder, named from the view, site, channel and capture time, and
 * DialogResult reports the outcome.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VMS.Dialogs.Snapshot
{
    using VMS.CustomizeUtility;
    using VMS.TabItems.LiveView;
    using VMS.TabItems.VMSConfig;
    /// <summary>
    /// Interaction logic for SnapshotWindow.xaml
    /// </summary>
    public partial class SnapshotWindow : Window
    {
        /// <summary>
        /// Maps a file-dialog style label to its encoder type. keys holds the labels in an array so
        /// that an encoder can be picked by index.
        /// </summary>
        private static readonly Dictionary<string, Type> encoderTypes = new Dictionary<string, Type>
        {
            {"BMP|*.bmp", typeof(BmpBitmapEncoder)},
            {"PNG|*.png", typeof(PngBitmapEncoder)},
            {"JPEG|*.jpg", typeof(JpegBitmapEncoder)},
            {"GIF|*.gif", typeof(GifBitmapEncoder)},
        };

        private static readonly string[] keys = new System.Collections.Generic.List<string>(encoderTypes.Keys).ToArray();
        private static readonly string filter = String.Join("|", keys);

        private BitmapSource _snapshot { get; set; }
        private CameraData _camera { get; set; }
        private DateTime _snapshotTime { get; set; }

        public SnapshotWindow(BitmapSource snapshot, CameraData camera, DateTime snapshotTime)
        {
            _snapshot = snapshot;
            _camera = camera;
            _snapshotTime = snapshotTime;
            InitializeComponent();
            snapshotImage.Source = _snapshot;

            // Without a camera there is no site or channel name, so that overlay option is hidden.
            if (_camera == null)
                siteChannelNameCheck.Visibility = Visibility.Collapsed;
        }

        private void startExportButton_Click(object sender, RoutedEventArgs e)
        {
            //No image
            if (_snapshot == null)
            { this.DialogResult = false; return; }

            // For example, view Lobby, site S1 and channel C2 give "Lobby-S1_C2-" before the time
            // and extension are appended.
            string filename = "";
            View view = ViewConfig.Instance.ShowedView;
            if (view != null)
                filename += (view.ViewName ?? "") + "-";
            if (_camera != null)
                filename += (_camera.SiteName ?? "") + "_" + (_camera.ChannelName ?? "") + "-";

            Type encoderType = null;
            int selectedItemIndex = 0;
            // Index 0 is tried first, and the first key is used if it were out of range.
            // encoderType stays null when keys is empty, which ends the export as failed.
            if (0 <= selectedItemIndex && keys.Length > selectedItemIndex && encoderTypes.TryGetValue(keys[selectedItemIndex], out encoderType)) { }
            else if (0 < keys.Length) { encoderTypes.TryGetValue(keys[0], out encoderType); }

            if (null != encoderType)
            {
                var encoder = (BitmapEncoder)Activator.CreateInstance(encoderType);
                // Whichever encoder is picked, the name ends in the time as
                // year.month.day_hour.minute.second followed by ".bmp".
                filename += _snapshotTime.ToString("yyyy.MM.dd_HH.mm.ss") + ".bmp";
                string filepath = BaseConfig<VMSConfig>.Instance.DefaultSnapshotPath + "\\" + filename;
                // CreateNew throws if the file already exists, e.g. after two exports within the
                // same second. That case ends the export as failed.
                FileStream fileStream;
                try { fileStream = new FileStream(filepath, FileMode.CreateNew, FileAccess.ReadWrite); }
                catch (IOException) { this.DialogResult = false; return; }
                using (var stream = fileStream)
                {
                    // The frame comes from the preview, not from _snapshot, so any drawn overlays
                    // are included.
                    encoder.Frames.Add(BitmapFrame.Create(snapshotImage.Source as BitmapSource));
                    try
                    {
                        // An exception while encoding is swallowed, and the result falls through
                        // to false.
                        encoder.Save(stream);
                        this.DialogResult = true;
                        return;
                    }
                    catch { }
                }
            }

            this.DialogResult = false;
        }
        /// <summary>
        /// Rebuilds from the original _snapshot each time, so unchecking a box removes its text.
        /// The lines are joined with line breaks in the order time, view name, site_channel.
        /// </summary>
        private void Overlays_Check(object sender, RoutedEventArgs e)
        {
            List<string> overlays = new System.Collections.Generic.List<string>();
            if (timestampCheck.IsChecked == true)
                overlays.Add(_snapshotTime.ToString("yyyy/MM/dd HH:mm:ss"));
            if (viewNameCheck.IsChecked == true)
            {
                View view = ViewConfig.Instance.ShowedView;
                if (view != null)
                    overlays.Add(view.ViewName);
            }

            if (siteChannelNameCheck.IsChecked == true)
                overlays.Add(_camera.SiteName + "_" + _camera.ChannelName);

            string textToDraw = string.Join("\n", overlays);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(_snapshot, new Rect(0, 0, _snapshot.PixelWidth, _snapshot.PixelHeight));

                if (!String.IsNullOrEmpty(textToDraw))
                {
                    // Text size is one thirty-second of the image height, with a floor of 12. A
                    // height of 1080 gives 33.75 and a height of 240 gives 12; the outline pen is
                    // size/24, about 1.4 at 33.75.
                    double size = _snapshot.Height / 32;
                    if (size < 12) size = 12;

                    var text = new FormattedText(textToDraw, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        new Typeface(new TextBlock().FontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal), size, System.Windows.Media.Brushes.White)
                        .BuildGeometry(new System.Windows.Point(0, 0));

                    drawingContext.DrawGeometry(System.Windows.Media.Brushes.White, new Pen(System.Windows.Media.Brushes.Black, size / 24), text);
                }
            }

            // The render target matches the snapshot's pixel size at 96 DPI, the same rectangle
            // the image was drawn into.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(_snapshot.PixelWidth, _snapshot.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(drawingVisual);
            snapshotImage.Source = renderBitmap;
        }

        private void Discard_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
