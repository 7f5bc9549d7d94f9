/*
 * Dialog that either puts a camera on the selected e-map node or replaces the camera selected in
 * the tree, depending on what ViewConfig's view management reports as CurrentSelectedTreeElement.
 * The constructor gathers cameras from the views into camList, which backs CameraSelectionCB, so
 * the combo's SelectedIndex is used directly as an index into camList. On OK the chosen camera
 * gets a display name, is added to the node's DisplayCamList, and gets a new MapIcon in
 * IconElements. The tree is then saved and the node's icons are redrawn.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VMS.CustomizeUtility;

namespace VMS.TabItems.LiveView.Emap
{
    /// <summary>
    /// AddCameraWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AddCameraWindow : Window
    {
        /// <summary>
        /// Holds the same CameraData objects as the views' camera lists, so edits to an entry
        /// change the shared camera.
        /// </summary>
        private List<CameraData> camList;

        public AddCameraWindow()
        {
            InitializeComponent();
            // A camera listed in several views is added once per view, so it can appear more than
            // once in the combo.
            camList = new List<CameraData>();

            //將所有camera的資訊存取進camList中
            foreach (View view in ViewConfig.Instance.ViewList)
            {
                // Cameras in the view named exactly "Hybrid View" are left out.
                if (view.ViewName == "Hybrid View") continue;
                foreach (CameraData cam in view.CameraList)
                {
                    camList.Add(cam);
                }
            }

            CameraSelectionCB.ItemsSource = camList;
            // Preselects the first camera; OK_Click still checks for a -1 index in case nothing is
            // selected.
            CameraSelectionCB.SelectedIndex = 0;
            CameraSelectionCB.DisplayMemberPath = "CameraModelName";


            // In edit mode, the dialog is prefilled from the selected camera so the user sees its
            // current name and source.
            if (ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement is CameraData)
            {
                CameraData oldcam = ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement as CameraData;
                // OK_Click stores the name as "<name> - <IP>", so the name ends at the last " - ".
                EmapCamNameTB.Text = oldcam.EmapShowingName.Substring(0, oldcam.EmapShowingName.LastIndexOf(" - "));
                // The camera is found by its site and channel, since model names can repeat. If no
                // listed camera matches, FirstOrDefault yields null, IndexOf returns -1 and nothing
                // stays selected.
                this.CameraSelectionCB.SelectedIndex = camList.IndexOf(camList.Where(c => c.nSiteUID == oldcam.nSiteUID && c.nChannelIdxInSite == oldcam.nChannelIdxInSite).FirstOrDefault());
            }
        }

        /// <summary>
        /// Cancel button click 事件
        /// 關閉新增/修改window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// OK button click 事件
        /// 新增/修改地圖上以及tree上的icon and camera
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Both checks run before any tree change, so a rejected OK leaves the map untouched.
            if (string.IsNullOrEmpty(EmapCamNameTB.Text))
            {
                UIFunctions.WarningWindow(Application.Current.FindResource("PleaseenterdisplaynameStr") as string);
                return;
            }

            if (CameraSelectionCB.SelectedIndex == -1)
            {
                UIFunctions.WarningWindow(Application.Current.FindResource("WarNoCamStr") as string);
                return;
            }

            //新增camera
            if (ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement != null && ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement is MTree)
            {
                MTree selectedTree = ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement as MTree;
                CameraData camera = camList[CameraSelectionCB.SelectedIndex];
                // CameraData is a reference type, so this renames the shared camera object as
                // well; for a typed name "Gate" the result is "Gate - " followed by the site's IP.
                camera.EmapShowingName = EmapCamNameTB.Text + " - " + camera.GetCamSiteInfo().sIP;
                selectedTree.DisplayCamList.Add(camera);

                MapIcon mapIcon = null;
                // Index 0 and index 1 build the two icon kinds, which differ only in which boolean
                // flag is true; other indexes leave mapIcon null.
                if (CamTypeCB.SelectedIndex == 0)
                {
                    // The icon starts at the centre of EmapPicView; for example, an 800 by 600
                    // view gives the point (400, 300).
                    mapIcon = new MapIcon(null, false, true, false, false, new Point(ViewConfig.Instance.EmapPicView.ActualWidth / 2, ViewConfig.Instance.EmapPicView.ActualHeight / 2));
                }
                if (CamTypeCB.SelectedIndex == 1)
                {
                    mapIcon = new MapIcon(null, false, false, true, false, new Point(ViewConfig.Instance.EmapPicView.ActualWidth / 2, ViewConfig.Instance.EmapPicView.ActualHeight / 2));
                }



                mapIcon.SetCam(camera);
                selectedTree.IconElements.Add(mapIcon);
                // The tree is saved before ShowIcons redraws the node, so the stored tree already
                // holds the new icon.
                ViewConfig.Instance.GetViewManagement().SaveTree();
                ViewConfig.Instance.GetViewManagement().ShowIcons(selectedTree);

                Close();
                return;
            }
            //編輯camera
            else if (ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement != null && ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement is CameraData)
            {
                CameraData oldcam = ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement as CameraData;
                ViewConfig.Instance.GetViewManagement().GetCamParent(ViewConfig.Instance.GetViewManagement().StartNode[0], oldcam);
                // GetCamParent leaves MTreeFlag set, and the next tree search or delete would stop
                // at once, so it is cleared right after the lookup.
                ViewConfig.Instance.GetViewManagement().MTreeFlag = false;
                // CurrentSelectedTreeElement is read again after the lookup; if it still holds the
                // camera, the cast yields null.
                MTree selectedTree = ViewConfig.Instance.GetViewManagement().CurrentSelectedTreeElement as MTree;
                // The old icon is matched by site and channel, as the camera above; a sub-map's
                // marker icon has no camera.
                MapIcon mic = selectedTree.IconElements.Where(i => i.cam != null && i.cam.nSiteUID == oldcam.nSiteUID && i.cam.nChannelIdxInSite == oldcam.nChannelIdxInSite).FirstOrDefault();
                selectedTree.IconElements.Remove(mic);
                selectedTree.DisplayCamList.Remove(oldcam);

                CameraData camera = camList[CameraSelectionCB.SelectedIndex];
                camera.EmapShowingName = EmapCamNameTB.Text + " - " + camera.GetCamSiteInfo().sIP;
                selectedTree.DisplayCamList.Add(camera);

                MapIcon mapIcon = null;
                if (CamTypeCB.SelectedIndex == 0)
                {
                    mapIcon = new MapIcon(null, false, true, false, false, new Point(ViewConfig.Instance.EmapPicView.ActualWidth / 2, ViewConfig.Instance.EmapPicView.ActualHeight / 2));
                }
                if (CamTypeCB.SelectedIndex == 1)
                {
                    mapIcon = new MapIcon(null, false, false, true, false, new Point(ViewConfig.Instance.EmapPicView.ActualWidth / 2, ViewConfig.Instance.EmapPicView.ActualHeight / 2));
                }


                mapIcon.SetCam(camera);
                selectedTree.IconElements.Add(mapIcon);
                ViewConfig.Instance.GetViewManagement().SaveTree();
                ViewConfig.Instance.GetViewManagement().ShowIcons(selectedTree);

                Close();
                return;
            }
            // Reached when nothing is selected, or when the selection is neither a map node nor a
            // camera.
            UIFunctions.WarningWindow(Application.Current.FindResource("PleaseMapStr") as string);
            return;
        }
    }
}
