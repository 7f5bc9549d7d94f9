/*
 * Lets the user choose a folder with a WinForms folder browser and accepts it only after three
 * checks. The path must be rooted, its drive must pass RecordConfig.IsDriveAllowed, and its access
 * control must be readable. Each failed check shows its own localized warning. Only a folder that
 * passes all three is written to PathTextBox, and the clear button empties it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using VMS.TabItems.Record;

namespace VMS.TabItems.Playback
{
  /// <summary>
  /// ArchivePathSelectBox.xaml 的互動邏輯
  /// </summary>
  public partial class ArchivePathSelectBox : System.Windows.Controls.UserControl
  {
    public ArchivePathSelectBox()
    {
      InitializeComponent();
    }

		private void FolderBrowser_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var dig = new System.Windows.Forms.FolderBrowserDialog();
			// Starting at the computer level lets any drive be picked.
			dig.RootFolder = System.Environment.SpecialFolder.MyComputer;

			if (System.Windows.Forms.DialogResult.OK == dig.ShowDialog())
			{
				// A path that is not rooted fails here, but the access check below still runs.
				bool isValid = System.IO.Path.IsPathRooted(dig.SelectedPath);
				if (!isValid)
				{
					System.Windows.MessageBox.Show((string)FindResource("InvalidPathStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}

				if (isValid)
				{
					string root = System.IO.Path.GetPathRoot(dig.SelectedPath);
					// The drive is matched by comparing DriveInfo.Name with the path root, so
					// "D:\Video" matches "D:\". A UNC path has the root "\\server\share", which
					// matches no drive, so it skips the drive check.
					foreach (DriveInfo info in DriveInfo.GetDrives())
					{
						if (info.Name.Equals(root))
						{
							if (!VMS.TabItems.Record.RecordConfig.IsDriveAllowed(info))
							{
								isValid = false;
								System.Windows.MessageBox.Show((string)FindResource("NoEnoughSpaceStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
								break;
							}
						}
					}
				}

				// This check runs even after an earlier one failed, so more than one warning can
				// appear for one choice.
				try
				{
					// The result is unused: the call only serves to throw when the folder's access
					// control cannot be read, and that is treated as missing permission.
					var directorySecurity = System.IO.Directory.GetAccessControl(dig.SelectedPath);
				}
				catch (Exception)
				{
					isValid = false;
					System.Windows.MessageBox.Show((string)FindResource("NoPermissionStr"), (string)FindResource("MainAppNameStr"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}

				if (isValid)
				{
					PathTextBox.Text = dig.SelectedPath;
				}
			}
    }

    private void FolderBrowserClearButton_Click(object sender, RoutedEventArgs e)
    {
      PathTextBox.Text = string.Empty;
    }

		
	}
}
