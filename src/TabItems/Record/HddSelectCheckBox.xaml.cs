/*
 * A check box holding one recording path, shown as a drive label plus the rest of the path,
 * alongside sibling boxes in a shared container. Clicking the path box opens a folder browser
 * limited to the current drive. The choice must be rooted, on a drive RecordConfig allows, on a
 * drive no sibling already uses, and must allow its access control to be read; each failed check
 * shows a warning. An accepted change checks the box, is logged, is stored in Path and clears
 * EventHighlight.dictDates. Unchecking is reverted if no sibling would stay checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using VMS.ChromeTab;
using VMS.Dialogs.CustomFolderBrowser;
using VMS.TabItems.Playback;

namespace VMS.TabItems.Record
{
    /// <summary>
    /// Interaction logic for HddSelectCheckBox.xaml
    /// </summary>
    public partial class HddSelectCheckBox : CheckBox
    {
        /// <summary>
        /// Path defaults to null, and every change runs PathChanged to refresh the drive label and
        /// the path box.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(HddSelectCheckBox), new UIPropertyMetadata(null, new PropertyChangedCallback(PathChanged)));

        /// <summary>
        /// Holds the sibling check boxes. The loops below treat every element of it as an
        /// HddSelectCheckBox.
        /// </summary>
        private UIElementCollection _container;

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
        private static void PathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HddSelectCheckBox checkBox = d as HddSelectCheckBox;
            if (checkBox != null)
            {
                string newPath = e.NewValue as string;
                string path = newPath;
                // When the new value is not rooted, the old value is used instead, so the display
                // keeps the previous path.
                if (!System.IO.Path.IsPathRooted(path))
                {
                    path = e.OldValue as string;
                }
                if (System.IO.Path.IsPathRooted(path))
                {
                    checkBox.PathDriveText.Text = System.IO.Path.GetPathRoot(path);
                    // For "E:\Record" the drive label shows "E:\" and the box shows "Record". For
                    // a bare "E:\" the box becomes empty.
                    checkBox.PathTextBox.Text = path.Substring(checkBox.PathDriveText.Text.Length);
                }
            }
        }

        public HddSelectCheckBox(UIElementCollection container)
        {
            _container = container;

            InitializeComponent();
            // The tooltip is bound to Path, so hovering shows the full path, drive included.
            PathTextBox.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Path") { Source = this });
            this.Unchecked += new RoutedEventHandler(HddSelectCheckBox_Unchecked);
        }

        private void HddSelectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // At least one box in the container must stay checked. If any box is still checked,
            // this uncheck stands.
            foreach (HddSelectCheckBox checkbox in _container)
            {
                if (checkbox.IsChecked ?? false)
                {
                    return;
                }
            }
            // When no box is left checked, this box re-checks itself.
            this.IsChecked = true;
        }

        private void FolderBrowser_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                CustomFolderBrowserDialog folderBrowser = new CustomFolderBrowserDialog();
                // The browser starts at the current folder and is limited to its drive only when
                // Path is rooted. Otherwise the browser keeps its own defaults.
                if (System.IO.Path.IsPathRooted(Path))
                {
                    folderBrowser.SelectedPath = Path;
                    folderBrowser.RootPath = System.IO.Path.GetPathRoot(Path);
                }

                if (System.Windows.Forms.DialogResult.OK == folderBrowser.ShowDialog())
                {
                    bool isPathAccepted = System.IO.Path.IsPathRooted(folderBrowser.SelectedPath); /* is full of path */
                    if (!isPathAccepted)
                    {
                        MessageBox.Show((string)FindResource("InvalidPathStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    if (isPathAccepted)
                    {
                        /* is empty space enough */
                        string driveName = System.IO.Path.GetPathRoot(folderBrowser.SelectedPath);
                        foreach (System.IO.DriveInfo driveInfo in System.IO.DriveInfo.GetDrives())
                        {
                            // DriveInfo.Name and GetPathRoot both give the form "C:\", so this
                            // matches the chosen drive. A drive rejected by
                            // RecordConfig.IsDriveAllowed gets the not-enough-space warning.
                            if (driveInfo.Name.Equals(driveName) && !RecordConfig.IsDriveAllowed(driveInfo))
                            {
                                isPathAccepted = false;
                                MessageBox.Show((string)FindResource("NoEnoughSpaceStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                break;
                            }
                        }
                    }

                    if (isPathAccepted)
                    {
                        /* is the disk already used by another path? */
                        foreach (HddSelectCheckBox checkbox in _container)
                        {
                            // Drive roots are compared, so another folder on a drive a sibling
                            // already uses is rejected. This box itself is skipped, so it can
                            // switch folders on its own drive.
                            if (checkbox != null && !this.Equals(checkbox) && System.IO.Path.IsPathRooted(checkbox.Path) && 
                                System.IO.Path.GetPathRoot(checkbox.Path).Equals(System.IO.Path.GetPathRoot(folderBrowser.SelectedPath)))
                            {
                                isPathAccepted = false;
                                MessageBox.Show((string)FindResource("DuplicateDiskStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                break;
                            }
                        }
                    }

                    try
                    {
                        // The result is not used; the call only probes access. Any exception
                        // rejects the path. This check is not guarded by isPathAccepted, so it
                        // runs, and may warn, even after an earlier check failed.
                        System.IO.Directory.GetAccessControl(folderBrowser.SelectedPath);
                    }
                    catch (Exception)
                    {
                        isPathAccepted = false;
                        MessageBox.Show((string)FindResource("NoPermissionStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    if (isPathAccepted)
                    {
                        IsChecked = true;
                        // The log entry and the cache clear happen only on an actual change.
                        // Picking the same folder again only checks the box.
                        if (Path != folderBrowser.SelectedPath)
                        {
                            VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("ChangeRecordPathFromX0toX1Str"), Path, folderBrowser.SelectedPath), false, "--", false);
                            Path = folderBrowser.SelectedPath;
                            EventHighlight.dictDates.Clear();
                        }
                    }
                }
            }
        }

        private void FolderBrowserClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Resetting Path to the drive root keeps the drive. PathChanged then shows an empty
            // folder part. The log entry records the full path being removed.
            if (!string.IsNullOrEmpty(PathTextBox.Text))
            {
                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("RemoveX0fromRecordPathStr"), Path), false, "--", false);
                Path = PathDriveText.Text;
            }
        }
    }
}
