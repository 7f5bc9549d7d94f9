/*
 * One node of the folder-browser tree, holding a directory path, its child nodes and the shared
 * Root that records the selection. Children are filled lazily: a node lists its subdirectories
 * only while it has none. Expanding a node starts a background task that refreshes its children
 * against the disk and loads one level below each child, so the tree can show expanders. Changes
 * to the Folders collections and to the cursor go through the application dispatcher, because that
 * work can run on a thread-pool thread. Selecting a node swaps its icon, publishes its path to
 * Root and expands the node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;

using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using VMS.TabItems.Record;

namespace VMS.Dialogs.CustomFolderBrowser
{
    //--------------------------------------- Methods ---------------------------------------//
    public class FolderViewModel : ViewModelBase
    {
        //--------------------------------------- Methods ---------------------------------------// 
        public FolderViewModel()
        {
            this.Folders = new ObservableCollection<FolderViewModel>();
        }

        public void DoFolderSelecting() //To select folder not using mouse clicking ;-)
        {
            // Sets _isSelected and _isExpanded directly and raises their notifications by hand, so
            // the refresh below runs synchronously on the calling thread instead of in the task
            // the IsExpanded setter would start; any exception from it is swallowed.
            _isSelected = true;
            this.FolderIcon = Win32.GetFolderIcon(this.FolderPath, true);
            this.Root.SelectedFolder = this.FolderPath;
            this.OnPropertyChanged("IsSelected");
            this._isExpanded = true;
            try
            {
                this.CheckWithLoadFolders();
            }
            catch
            {
            }
            this.OnPropertyChanged("IsExpanded");
        }

        public void CheckWithLoadFolders()
        {
            Application.Current
            .Dispatcher.Invoke(delegate
            {
                // Invoke runs the cursor change on the UI thread, because this method is also run
                // from a Task.
                Mouse.SetCursor(System.Windows.Input.Cursors.Wait);
            });
            CheckFolders();
            LoadFoldersOfFolders();
            Application.Current
              .Dispatcher.Invoke(delegate
              {
                  Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
              });
        }
        public void LoadFoldersOfFolders()
        {
            try
            {
                // Fills the children of each child; the first exception ends the loop and leaves
                // the remaining children unloaded.
                foreach (FolderViewModel childFolder in this.Folders)
                {
                    childFolder.LoadFolders();
                }
            }
            catch (Exception)
            { }
        }

        internal void CheckFolders()
        {

            // Changes are collected first and then applied together on the dispatcher, so Folders
            // is not changed while it is being enumerated or from a background thread.
            List<FolderViewModel> removedFolders = new List<FolderViewModel>();
            List<FolderViewModel> addedFolders = new List<FolderViewModel>();

            foreach (FolderViewModel vm in Folders)
            {
                try
                {
                    // The result is unused; a child whose access control can no longer be read,
                    // for example because it was deleted or access is denied, is marked for
                    // removal.
                    DirectorySecurity securities = Directory.GetAccessControl(vm.FolderPath);
                }
                catch (Exception)
                {
                    removedFolders.Add(vm);
                    continue;
                }
            }
            // This call is outside any try, so an unreadable or missing folder path makes the
            // method throw to its caller.
            String[] directories = Directory.GetDirectories(this.FolderPath);
            foreach (String dir in directories)
            {
                try
                {
                    // preDirectories is null until the first pass completes, so Contains throws
                    // into the catch and the first pass adds nothing; later passes add only paths
                    // that were not in the previous listing and whose access control can be read.
                    if (!preDirectories.Contains(dir))
                    {
                        DirectorySecurity securities = Directory.GetAccessControl(dir);
                        FolderViewModel newFolderVM = new FolderViewModel()
                        {
                            Root = this.Root,
                            FolderName = Path.GetFileName(dir),
                            FolderPath = Path.GetFullPath(dir)
                        };
                        addedFolders.Add(newFolderVM);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
            try
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    foreach (FolderViewModel vm in removedFolders)
                    {
                        this.Folders.Remove(vm);
                    }
                    foreach (FolderViewModel vm in addedFolders)
                    {
                        this.Folders.Add(vm);
                    }
                    foreach (FolderViewModel vm in this.Folders)
                    {
                        // Every child, including a selected one, gets the unselected icon again.
                        vm.FolderIcon = Win32.GetFolderIcon(vm.FolderPath, false);
                    }

                });
                // Taken after the UI update as the baseline for the next pass; if anything here
                // throws, the previous snapshot stays.
                preDirectories = Directory.GetDirectories(this.FolderPath);
            }
            catch
            {
            }
        }

        internal void LoadFolders()
        {
            // Listing happens only while the node has no children; a node that already has entries
            // is left to CheckFolders.
            if (this.Folders.Count > 0)
            {
                return;
            }
            try
            {
                String[] directories = null;
                String dirPath = this.FolderPath;
                directories = Directory.GetDirectories(dirPath);

                Application.Current.Dispatcher.Invoke(delegate
                {
                    this.Folders.Clear();
                });



                foreach (String dir in directories)
                {
                    DirectoryInfo di = new DirectoryInfo(dir);
                    // && binds tighter than ||, so a path containing "Program File" is added
                    // whatever its attributes, while any other directory must exist and be none of
                    // hidden, not-indexed, read-only, system or temporary.
                    if (di.Exists &&
                        di.Attributes.HasFlag(FileAttributes.Directory) &&
                        (!di.Attributes.HasFlag(FileAttributes.Hidden)) &&
                        (!di.Attributes.HasFlag(FileAttributes.NotContentIndexed)) &&
                        (!di.Attributes.HasFlag(FileAttributes.ReadOnly)) &&
                        (!di.Attributes.HasFlag(FileAttributes.System)) &&
                        (!di.Attributes.HasFlag(FileAttributes.Temporary)) ||
                        di.FullName.Contains("Program File")
                        )
                    {
                        // Each accepted directory is added in its own dispatcher call, so the tree
                        // can fill in one entry at a time.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            this.Folders.Add(new FolderViewModel()
                            {
                                Root = this.Root,
                                FolderName = Path.GetFileName(dir),
                                FolderPath = Path.GetFullPath(dir)
                            });
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // On an error, the children added so far stay and the rest are skipped.
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared by every node of one tree. It must be set before IsSelected or DoFolderSelecting
        /// run, since both write Root.SelectedFolder.
        /// </summary>
        public BrowserViewModel Root { get; set; }

        public String FolderPath { get; set; }
        public String FolderName { get; set; }

        private ImageSource _folderIcon;
        public ImageSource FolderIcon
        {
            get { return (_folderIcon); }
            set
            {
                _folderIcon = value;
                OnPropertyChanged("FolderIcon");
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return (_isSelected); }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    // Selecting also sets IsExpanded, which starts the background refresh of this
                    // node's children.
                    if (_isSelected)
                    {
                        this.FolderIcon = Win32.GetFolderIcon(this.FolderPath, true);
                        this.Root.SelectedFolder = this.FolderPath;
                        this.IsExpanded = true;
                    }
                    else
                    {
                        this.FolderIcon = Win32.GetFolderIcon(this.FolderPath, false);
                    }
                }
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return (_isExpanded); }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    // Only the change to true does any work; collapsing keeps the loaded children.
                    if (_isExpanded)
                    {
                        try
                        {


                            // StartNew does not rethrow exceptions raised inside the task, so the
                            // catch only covers starting it; errors from CheckWithLoadFolders stay
                            // in the Task, which is discarded.
                            Task.Factory.
                            StartNew(this.CheckWithLoadFolders);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                            Trace.TraceError(ex.StackTrace);
                        }
                    }
                }
            }
        }

        public ObservableCollection<FolderViewModel> Folders { get; set; }

        /// <summary>
        /// Directory listing from the last successful CheckFolders pass, used to find
        /// subdirectories that are new since then.
        /// </summary>
        private String[] preDirectories;
    }
}
