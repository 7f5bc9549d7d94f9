using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VMS.CustomizeUtility;

namespace VMS.TabItems.LiveView.Emap
{
    /// <summary>
    /// MapEditWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MapEditWindow : Window
    {
        #region variable

        /// <summary>
        /// Path of the newly chosen picture; stays null until a valid file is picked.
        /// </summary>
        string MapFilePath;
        string ChangedName;
        MTree Mtemp;
        /// <summary>
        /// True once a valid picture is picked; MapEditApply then copies the file instead of only
        /// renaming.
        /// </summary>
        bool bSelectNewPic;

        #endregion

        public MapEditWindow()
        {
            InitializeComponent();
            TreeView treeview = ViewConfig.Instance.GetViewManagement().EmapTree;

            if (treeview.SelectedItem is MTree)
            {
                MTree treeitem = treeview.SelectedItem as MTree;
                // A Google map node has no picture, so Mtemp stays null and applying will fail.
                if (treeitem.IsGoogleMap)//選到googlemap
                    return;

                Image img = new Image();
                img.Source = LoadPicture(treeitem.PicPath);
                this.EditViewbox.Child = img;
                this.Mtemp = treeview.SelectedItem as MTree;
                MapNameTextBox.Text = Mtemp.TreeViewName;
            }
        }

        /// <summary>
        /// OnLoad reads the whole file at EndInit, so the file is not kept open while shown and a
        /// later apply can replace it.
        /// </summary>
        private static BitmapImage LoadPicture(string path)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            bitmap.EndInit();
            return bitmap;
        }

        #region event

        /// <summary>
        /// 選擇圖片檔案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditMapSelect_Click(object sender, RoutedEventArgs e)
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
                }
                else
                {
                    MapFilePath = openDialog.FileNames[0];
                    this.bSelectNewPic = true;
                }
            }

            // Also true after an earlier valid pick, so cancelling the dialog redraws the previous
            // picture.
            if (this.bSelectNewPic)
            {
                Image img = new Image();
                img.Source = LoadPicture(MapFilePath);
                this.EditViewbox.Child = img;
            }
        }

        /// <summary>
        /// 套用地圖設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapEditApply(object sender, RoutedEventArgs e)
        {
            //有選新檔名不選地圖圖檔
            if (!this.bSelectNewPic)
            {
                // TextBox.Text is never null in WPF, so the typed name is always used, even when
                // empty.
                if (MapNameTextBox.Text != null)
                    ChangedName = MapNameTextBox.Text;
                else
                    ChangedName = Mtemp.TreeViewName;
                SetNewMtree(ViewConfig.Instance.GetViewManagement().StartNode[0], Mtemp, Mtemp.PicPath, ChangedName);   //更新mTree
            }
            else //有選地圖圖檔
            {
                if (MapFilePath == null)
                    return;
                if (MapNameTextBox.Text != null)
                    ChangedName = MapNameTextBox.Text;
                string ext = this.MapFilePath.Substring(this.MapFilePath.LastIndexOf("."));
                // The copy is named after the new map name plus the picked extension, e.g.
                // "Floor1" + ".png" gives "...\Floor1.png".
                string NewPath = MainWindow.sEmapSettingFolder + "\\" + MapNameTextBox.Text + ext;

                Image img = new Image();
                img.Source = LoadPicture(MapFilePath);
                (((ViewConfig.Instance.EmapPicView.Child as Grid).Children[0] as Viewbox).Child as Image).Source = null;
                ((ViewConfig.Instance.EmapPicView.Child as Grid).Children[0] as Viewbox).Child = img;

                try
                {
                    // Overwrites an existing file with the same name. On failure the tree keeps
                    // the old picture, which is not deleted yet.
                    File.Copy(MapFilePath, NewPath, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    UIFunctions.WarningWindow(Application.Current.FindResource("UploadPictureFailStr") as string);
                    return;
                }

                try
                {
                    // The old file is looked up by the old name and the new extension; if the old
                    // picture had another extension it is not deleted. When that is the new path,
                    // the copy above has already replaced it.
                    string oldfile = MainWindow.sEmapSettingFolder + "\\" + Mtemp.TreeViewName + ext;
                    if (string.Compare(oldfile, NewPath, true) != 0)
                        File.Delete(oldfile);
                }
                catch (Exception err)
                {
                    Console.WriteLine(err);
                }
                SetNewMtree(ViewConfig.Instance.GetViewManagement().StartNode[0], Mtemp, NewPath, ChangedName);   //更新mTree
            }
            ViewConfig.Instance.GetViewManagement().SaveTree();     //儲存mTree
            this.Close();
        }

        /// <summary>
        /// 設定新檔名和圖檔
        /// </summary>
        /// <param name="Start"></param>
        /// <param name="comp"></param>
        /// <param name="path"></param>
        /// <param name="TreeShowName"></param>
        public void SetNewMtree(MTree Start, MTree comp, string path, string TreeShowName)
        {
            // Depth-first search for the node whose PicPath equals comp's; only the first match at
            // each level is updated.
            if (Start.TreeChildren.Count == 0)
                return;

            // ToList iterates over a copy of the children.
            foreach (MTree i in Start.TreeChildren.ToList())
            {
                if (i.PicPath == comp.PicPath)
                {
                    i.PicPath = path;
                    i.TreeViewName = TreeShowName;
                    // Stops this level after a match; recursive calls on siblings further up still
                    // keep going.
                    return;
                }
                else
                {
                    SetNewMtree(i, comp, path, TreeShowName);
                }
            }
        }

        /// <summary>
        /// 取消設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapEditCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

    }
}
