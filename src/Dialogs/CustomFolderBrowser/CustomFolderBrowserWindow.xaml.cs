/*
 * A WPF dialog that shows a folder tree from a lazily created BrowserViewModel, narrows it to one
 * drive and preselects a folder. Setting RootPath removes each top-level entry whose name differs
 * from the drive root without its trailing backslash. Setting SelectedFolder stores the path, then
 * walks the tree one path segment per level and asks each matching folder to select itself. OK
 * sets DialogResult to true, which ends a modal ShowDialog call.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;

namespace VMS.Dialogs.CustomFolderBrowser
{
    /// <summary>
    /// Interaction logic for CustomFolderBrowserWindow.xaml
    /// </summary>
    public partial class CustomFolderBrowserWindow : Window
    {
        private BrowserViewModel _viewModel;
        private string _rootPath;
        public BrowserViewModel ViewModel 
        {
            get
            {
                // The first access creates the view model, so every later access, including the
                // setters below, works on that same instance.
                return _viewModel ?? (_viewModel = new BrowserViewModel());
            }
        }
        public string SelectedFolder
        {
            get
            {
                return ViewModel.SelectedFolder;
            }
            set
            {
                ViewModel.SelectedFolder = value;
                // Splitting on backslashes turns "C:\Data\Logs" into the segments "C:", "Data" and
                // "Logs", which the walk matches one tree level at a time.
                GetSelectedFolder(ViewModel.Folders, ViewModel.SelectedFolder.Split('\\'));
            }
        }
        public string RootPath
        {
            get
            {
                return _rootPath;
            }
            set
            {
                // A path that is not rooted is ignored, and both _rootPath and the folder list
                // stay as they were.
                if (System.IO.Path.IsPathRooted(value))
                {
                    _rootPath = System.IO.Path.GetPathRoot(value);
                    
                    int index = 0;
                    while (ViewModel.Folders.Count > index)
                    {
                        FolderViewModel folder = ViewModel.Folders[index];
                        // For "D:\Video" the root is "D:\", which trims to "D:", so only a
                        // top-level folder named exactly "D:" is kept.
                        if (!folder.FolderName.Equals(_rootPath.TrimEnd('\\')))
                        {
                            // The index is not advanced after a removal, because the next item
                            // shifts into the same slot.
                            ViewModel.Folders.RemoveAt(index);
                        }
                        else
                        {
                            ++index;
                        }
                    }
                }
            }
        }

        public CustomFolderBrowserWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void TreeViewItemSelectedChanged(object sender, RoutedEventArgs e)
        {
            TreeViewItem treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                // Marking the event handled keeps ancestor TreeViewItems from also scrolling for
                // the bubbling selection event.
                treeViewItem.BringIntoView();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Segment i is matched against level i of the tree, and only the first matching folder is
        /// followed. The walk stops without error at the first segment that has no matching folder.
        /// </summary>
        private void GetSelectedFolder(ObservableCollection<FolderViewModel> folders, string[] selectedFolders, int i = 0)
        {
            if (selectedFolders.Length > i)
            {
                foreach (FolderViewModel folder in folders)
                {
                    if (folder.FolderName.Equals(selectedFolders[i]))
                    {
                        folder.DoFolderSelecting();
                        GetSelectedFolder(folder.Folders, selectedFolders, ++i);
                        return;
                    }
                }
            }
        }
    }
}
