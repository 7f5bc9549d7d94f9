/*
 * Root of the folder-browser tree. It lists the drives that RecordConfig allows as top-level nodes
 * and holds the path of the node currently selected. Each node gets this object as Root and writes
 * SelectedFolder when it is selected.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

using VMS.TabItems.Record;

namespace VMS.Dialogs.CustomFolderBrowser
{
    public class BrowserViewModel : ViewModelBase
    {
        //--------------------------------------- Methods ---------------------------------------//
        public BrowserViewModel()
        {
            this.Reset();
        }

        /// <summary>
        /// Init browser view model.
        /// </summary>
        public void Reset()
        {
            // Writes the field directly, so clearing the selection raises no change notification.
            _selectedFolder = string.Empty;
            this.Folders = new ObservableCollection<FolderViewModel>();
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // Filter drives to display usingRecordConfig class 
                if (RecordConfig.IsDriveAllowed(drive) == true)
                {
                    // FolderName drops the trailing backslash, so a drive named "C:\" is shown as
                    // "C:".
                    this.Folders.Add(new FolderViewModel()
                    {
                        Root = this,
                        FolderPath = drive.Name,
                        FolderName = drive.Name.TrimEnd(new char[] { '\\' })
                    }
                    );
                }
            }

            // Load icons
            foreach (FolderViewModel vm in this.Folders)
            {
                // The false argument picks the unselected icon; a node switches to the true
                // variant when it is selected.
                vm.FolderIcon = Win32.GetFolderIcon(vm.FolderPath, false);
            }

            // Check folders 
            foreach (FolderViewModel vm in this.Folders)
            {
                // Preloads one level of subfolders for each drive, so every drive node already has
                // children before it is expanded.
                vm.LoadFolders();
            }
        }
        //--------------------------------------- Properties ---------------------------------------//
        private string _selectedFolder;
        public string SelectedFolder
        {
            get { return (_selectedFolder); }
            set 
            {
                _selectedFolder = value;
                OnPropertyChanged("SelectedFolder");
            }
        }

        public ObservableCollection<FolderViewModel> Folders { get; set; }
    }

}
