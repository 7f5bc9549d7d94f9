using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using VMS.CustomizeUtility;

namespace VMS.TabItems.LiveView.Emap
{
    /// <summary>
    /// MapSetupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MapSetupWindow : Window
    {
        /// <summary>
        /// Full path of the chosen picture; null until a valid file is picked.
        /// </summary>
        string MapFileName;
        string MapShowingName;

        public MapSetupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancel button click 事件
        /// 關閉視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// OK button click 事件
        /// 新增地圖(於地圖管理樹中新增子節點)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (MapFileName == null)
            {
                UIFunctions.WarningWindow(Application.Current.FindResource("PleaseSelPicStr") as string);
                return;
            }

            // The copy keeps the picked extension and takes the typed map name as its file name.
            string ext = this.MapFileName.Substring(this.MapFileName.LastIndexOf("."));
            // An empty map name gives a file with a generated unique name, while the
            // shown name falls back to "MapN".
            string NewPath = MainWindow.sEmapSettingFolder + "\\" + (string.IsNullOrEmpty(MapNameTextBox.Text) ? Guid.NewGuid().ToString() : MapNameTextBox.Text) + ext;
            try
            {
                // Overwrites an existing file; on failure the map is not added to the tree.
                File.Copy(MapFileName, NewPath, true);
            }
            catch
            {
                System.Console.WriteLine("Upload picture failed!");
                UIFunctions.WarningWindow(Application.Current.FindResource("UploadPictureFailStr") as string);
                return;
            }
            if (!string.IsNullOrEmpty(MapNameTextBox.Text))
                MapShowingName = MapNameTextBox.Text;
            else
            {
                int c = ViewConfig.Instance.GetViewManagement().EmapTree.Items.Count;
                // The default name counts top-level tree items, e.g. 2 items give "Map2"; it can
                // repeat after deletions.
                MapShowingName = "Map" + c;
            }

            ViewConfig.Instance.GetViewManagement().AddMapToTreeView(NewPath, MapShowingName);
            Close();

        }

        /// <summary>
        /// choose button click 事件
        /// 選擇地圖圖檔
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Choose_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();

            openDialog.Multiselect = false;
            openDialog.RestoreDirectory = true;
            openDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            openDialog.Filter = "Picture (*.jpeg, *.jpg, *.bmp, *.png)|*.jpeg;*.bmp;*.jpg;*.png|All files (*.*)|*.*";
            openDialog.Tag = "Selecting a Picture";

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = openDialog.ShowDialog();

            if (result == true)
            {
                // A file name without "." gives an empty extension and is rejected below.
                string ext = Path.GetExtension(openDialog.FileName);
                if (string.Compare(".jpeg", ext, true) != 0 && string.Compare(".bmp", ext, true) != 0 && string.Compare(".jpg", ext, true) != 0 && string.Compare(".png", ext, true) != 0)
                {
                    MessageBox.Show(new Window(), "Please Select a .jpeg or .bmp or .jpg or .png File.");
                    // A rejected file leaves any earlier valid choice in place.
                    return;
                }
                MapFileName = openDialog.FileNames[0];
            }
        }
    }
}
