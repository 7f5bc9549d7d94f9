/*
 * Adapts the WPF snapshot window to the Windows Forms CommonDialog model. ShowDialog on this
 * object runs RunDialog, which opens the window modally, centred on the WPF window behind the
 * owner handle.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;

namespace VMS.Dialogs.Snapshot
{
    using System.Windows.Media.Imaging;
    using VMS.TabItems.LiveView;

    internal class SnapshotDialog : CommonDialog
    {
        private BitmapSource _snapshot { get; set; }
        private CameraData _camera { get; set; }
        private DateTime _snapshotTime { get; set; }

        public SnapshotDialog(BitmapSource snapshot, CameraData camera, DateTime snapshotTime)
        {
            this._snapshot = snapshot;
            this._camera = camera;
            this._snapshotTime = snapshotTime;
        }

        public override void Reset()
        {
            _snapshot = null;
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            var dialog = new SnapshotWindow(_snapshot, _camera, _snapshotTime);
            dialog.Owner = HwndSource.FromHwnd(hwndOwner).RootVisual as System.Windows.Window;
            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            // Only an explicit true result counts as success; false or null gives false.
            if (dialog.ShowDialog() == true)
            {
                return true;
            }

            return false;
        }
    }
}
