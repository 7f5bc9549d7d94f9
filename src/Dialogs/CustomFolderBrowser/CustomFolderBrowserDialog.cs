/*
 * Adapts the WPF CustomFolderBrowserWindow to the Windows Forms CommonDialog model. ShowDialog
 * passes an owner handle to RunDialog, which opens the window modally and copies the chosen folder
 * back into SelectedPath.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;

namespace VMS.Dialogs.CustomFolderBrowser
{
    internal class CustomFolderBrowserDialog : CommonDialog
    {
        //--------------------------------------- Member Variables ---------------------------------------//
        private String _selectedPath = String.Empty;
        private String _rootPath = String.Empty;


        //--------------------------------------- Methods ---------------------------------------//

        public override void Reset()
        {
            _selectedPath = String.Empty;
            _rootPath = String.Empty;
        }

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            // The owner handle must belong to a WPF HwndSource whose root visual is a Window;
            // otherwise FromHwnd yields null or the cast throws.
            CustomFolderBrowserWindow browser = new CustomFolderBrowserWindow()
            {
                Owner = (System.Windows.Window)HwndSource.FromHwnd(hwndOwner).RootVisual,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                SelectedFolder = this.SelectedPath,
                RootPath = this.RootPath
            };
            // Returns true only for an accepted, non-empty choice; on cancel, SelectedPath keeps
            // its earlier value.
            if (browser.ShowDialog() == true && !String.IsNullOrEmpty(browser.SelectedFolder))
            {
                this.SelectedPath = browser.SelectedFolder;
                return (true);
            }

            return (false);
        }

        //--------------------------------------- Properties ---------------------------------------//

        public String SelectedPath
        {
            get { return (_selectedPath); }
            // A null value is stored as an empty string, so both paths stay non-null.
            set { _selectedPath = (value != null) ? value : String.Empty; }
        }
        public String RootPath
        {
            get { return (_rootPath); }
            set { _rootPath = (value != null) ? value : String.Empty; }
        }
    }

}
