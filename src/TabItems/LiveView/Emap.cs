/*
 * Holds the e-map tree, its map icons, and the bridge that page script in the map's WebBrowser
 * uses to call back into the application. MTree nodes carry child nodes, cameras and MapIcon
 * placements. MapIcon stores a screen position and an optional latitude and longitude.
 * JavaScriptHelper works on the root node StartNode[0], whose icons it keeps in DictTreeIconThumb
 * under a fresh Thumb each. It finds icons by comparing coordinates rounded to six decimals, so a
 * drag must begin with eventMarkerDragStart before eventMarkerDragEnd can move a marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using VMS;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// Node of the e-map tree. It raises change notifications only for MtreeSelected and
    /// TreeViewName, while the collections notify through ObservableCollection.
    /// </summary>
    public class MTree : INotifyPropertyChanged
    {
        /// <summary>
        /// The parameterless constructor leaves every collection null; only the four-argument
        /// constructor creates them.
        /// </summary>
        public MTree()
        {
        }

        public MTree(bool IsG, string pPath, string TName, Visibility v)
        {
            this.TreeChildren = new ObservableCollection<MTree>();
            this.DisplayCamList = new ObservableCollection<CameraData>();
            this.IconElements = new List<MapIcon>();
            this.IsGoogleMap = IsG;
            this.PicPath = pPath;
            this.TreeViewName = TName;
            this.vis = v;
        }

        /// <summary>
        /// Icons start at the centre of EmapPicView's current rendered size, for example 400,300
        /// for an 800 by 600 view. Latitude and longitude are stored only when both are given.
        /// </summary>
        public void AddIcon(MTree mt, bool IsMarker, bool IsIPcam, bool IsFishEye, bool IsVision, double? lat = null, double? lng = null)
        {
            MapIcon NewMapIcon = new MapIcon(mt, IsMarker, IsIPcam, IsFishEye, IsVision, new Point(ViewConfig.Instance.EmapPicView.ActualWidth / 2, ViewConfig.Instance.EmapPicView.ActualHeight / 2));
            NewMapIcon.SetPos(new Point(ViewConfig.Instance.EmapPicView.ActualWidth / 2, ViewConfig.Instance.EmapPicView.ActualHeight / 2));
            if (lat != null && lng != null)
            {
                NewMapIcon.setLat(lat);
                NewMapIcon.setLng(lng);
            }
            this.IconElements.Add(NewMapIcon);
        }
        #region DataStructure

        public ObservableCollection<MTree> TreeChildren { get; set; }

        public ObservableCollection<CameraData> DisplayCamList { get; set; }

        public List<MapIcon> IconElements { get; set; }

        public Visibility vis;

        public bool IsGoogleMap { get; set; }

        public string PicPath;

        public bool MtreeSelected
        {
            get { return _mtSelected; }
            set
            {
                _mtSelected = value;
                OnPropertyChanged("MtreeSelected");
            }
        }

        private bool _mtSelected;

        public string TreeViewName
        {
            get { return _treeViewName; }
            set
            {
                _treeViewName = value;
                OnPropertyChanged("TreeViewName");
            }
        }

        private string _treeViewName;

        /// <summary>
        /// Builds a new CompositeCollection on each read, listing child nodes first and then
        /// cameras, so a tree can show both kinds under one node. Changes to either collection show
        /// through the containers.
        /// </summary>
        public IList TotalTree
        {
            get
            {
                CollectionContainer collectionOne = new CollectionContainer();
                collectionOne.Collection = this.TreeChildren;
                CollectionContainer collectionTwo = new CollectionContainer();
                collectionTwo.Collection = this.DisplayCamList;
                CompositeCollection compositeCollection = new CompositeCollection();
                compositeCollection.Add(collectionOne);
                compositeCollection.Add(collectionTwo);
                return compositeCollection;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion DataStructure
    }

    /// <summary>
    /// Placement of one icon on a map. It holds either a screen position (X, Y) or geographic
    /// coordinates (Lat, Lng), plus the tree node it opens and an optional camera.
    /// </summary>
    [Serializable]
    public class MapIcon
    {
        #region Serializable Data

        public bool IsMarker { get; set; }

        public bool IsIPcam { get; set; }

        public bool IsFishEye { get; set; }

        public bool IsVision { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public MTree child { get; set; }

        public CameraData cam { get; set; }

        /// <summary>
        /// Display content attached to the icon, reachable only through SetEmapDC and GetEmapDC.
        /// </summary>
        private VMS.CustomizeUtility.DisplayGrid.DisplayContent EmapDC;

        public bool WithDisplayContent { get; set; }

        /// <summary>
        /// Null when the icon has no geographic position. JavaScriptHelper writes this field
        /// directly after a drag.
        /// </summary>
        public double? Lat = null;

        public double? Lng = null;

        #endregion Serializable Data

        public MapIcon()
        {
        }

        /// <summary>
        /// Returns Lat as it is, null included.
        /// </summary>
        public double? GetLat()
        {
            if (Lat != null)
            {
                return Lat;
            }
            return null;
        }

        public void setLat(double? lat)
        {
            Lat = lat;
        }

        public double? GetLng()
        {
            if (Lng != null)
            {
                return Lng;
            }
            return null;
        }

        public void setLng(double? lng)
        {
            Lng = lng;
        }

        public void SetPos(Point p)
        {
            X = p.X;
            Y = p.Y;
        }

        public void SetCam(CameraData C)
        {
            cam = C;
        }

        /// <summary>
        /// Searches every view except the one named "Hybrid View" for a camera with this showing
        /// name. The break leaves only the inner loop, so a match in a later view replaces an
        /// earlier one, and cam stays unchanged when nothing matches.
        /// </summary>
        public void SetCam(String showingName)
        {
            foreach (View view in ViewConfig.Instance.ViewList)
            {
                if (view.ViewName != "Hybrid View")
                {
                    foreach (CameraData nowCam in view.CameraList)
                    {
                        if (nowCam.EmapShowingName == showingName)
                        {
                            cam = nowCam;
                            break;
                        }
                    }
                }
            }
        }

        public MapIcon(MTree mt, bool m, bool ip, bool f, bool v, Point p)
        {
            this.child = mt;
            this.IsMarker = m;
            this.IsIPcam = ip;
            this.IsFishEye = f;
            this.IsVision = v;
            // New icons start without display content until one is attached.
            this.WithDisplayContent = false;
            X = p.X;
            Y = p.Y;
        }

        public void SetEmapDC(VMS.CustomizeUtility.DisplayGrid.DisplayContent dc)
        {
            this.EmapDC = dc;
        }

        public VMS.CustomizeUtility.DisplayGrid.DisplayContent GetEmapDC()
        {
            return this.EmapDC;
        }
    }

    /// <summary>
    /// COM visibility is required for an object whose public methods are exposed to script in a
    /// WebBrowser page.
    /// </summary>
    [ComVisibleAttribute(true)]
    public class JavaScriptHelper
    {
        /// <summary>
        /// Adds a non-Google child node under the root, places a marker icon for it at the given
        /// coordinates, and registers that icon in DictTreeIconThumb under a new Thumb.
        /// </summary>
        public void AddMapIconFromCsharp(string pPath, string TName, double lat, double lng)
        {
            MTree sn = ViewConfig.Instance.GetViewManagement().StartNode[0];
            MTree mi = new MTree(false, pPath, TName, System.Windows.Visibility.Visible);
            sn.TreeChildren.Add(mi);
            sn.AddIcon(mi, true, false, false, false, lat, lng);
            // AddIcon appends, so the last element is the icon created just above.
            MapIcon mapIcon = sn.IconElements[sn.IconElements.Count - 1];
            Thumb thumb = new Thumb() { Width = 35, MaxWidth = 35, Height = 15, MaxHeight = 45 };
            var dicTreeIconThumb = ViewConfig.Instance.GetViewManagement().DictTreeIconThumb;
            if (!dicTreeIconThumb.ContainsKey(sn))
            {
                //the Tree not exist
                Dictionary<Thumb, MapIcon> dcTemp = new Dictionary<Thumb, MapIcon>();
                dcTemp.Add(thumb, mapIcon);
                dicTreeIconThumb.Add(sn, dcTemp);
            }
            else
            {
                //the Tree exist
                if (!dicTreeIconThumb[sn].ContainsKey(thumb))
                {
                    dicTreeIconThumb[sn].Add(thumb, mapIcon);
                }
            }
        }

        /// <summary>
        /// Marker position recorded by eventMarkerDragStart and used by eventMarkerDragEnd to find
        /// the dragged icon. It stays 0,0 until a drag starts.
        /// </summary>
        private double StartLat;
        private double StartLng;
        /// <summary>
        /// Set while a marker is being dragged, so that hover thumbnails are not shown during the
        /// drag.
        /// </summary>
        private bool bDragging;

        /// <summary>
        /// Finds the root icon whose coordinates match the hovered marker to six decimals and shows
        /// its picture near the cursor. The window is placed 15 px right of and 7 px below the
        /// screen mouse position. It returns after the first match.
        /// </summary>
        public void eventMarkerMouseOvered(double lat, double lng, double X, double Y)
        {
            if (bDragging) return;
            var dicTreeIconThumb = ViewConfig.Instance.GetViewManagement().DictTreeIconThumb;
            MTree rootNode = ViewConfig.Instance.GetViewManagement().StartNode[0];
            foreach (KeyValuePair<Thumb, MapIcon> item in dicTreeIconThumb[rootNode])
            {
                // Rounding both sides to six decimals lets script values match the stored ones
                // despite float noise. For example, 25.0339641 and 25.0339638 both become
                // 25.033964.
                lat = System.Math.Round(lat, 6);
                lng = System.Math.Round(lng, 6);
                double d = (double)item.Value.GetLat();
                if (System.Math.Round(d, 6) == lat)
                {
                    if (System.Math.Round((double)item.Value.GetLng(), 6) == lng)
                    {
                        Image temp = ViewConfig.Instance.GetViewManagement().CreateATyhumbnail(item.Value.child.PicPath);
                        Window window = ViewConfig.Instance.GetViewManagement().ToolTipWindow;
                        if (window == null)
                        {
                            window = new Window();
                            Grid win_grid = new Grid();
                            // The window is 3 px larger than the thumbnail size in each direction.
                            win_grid.Width = window.Width = ViewConfig.Instance.GetViewManagement().GetNailWidth() + 3;
                            win_grid.Height = window.Height = ViewConfig.Instance.GetViewManagement().GetNailHeight() + 3;
                            win_grid.Children.Add(temp);
                            window.Content = win_grid;
                            // This title is how eventMarkerMouseOut finds and closes the hover
                            // window.
                            window.Title = "Transparent";
                            window.AllowsTransparency = true;
                            window.WindowStyle = WindowStyle.None;
                            window.Show();
                            System.Drawing.Point movePoint = System.Windows.Forms.Control.MousePosition;
                            window.Left = movePoint.X + 15;
                            window.Top = movePoint.Y + 7;
                        }
                        else
                        {
                            System.Drawing.Point movePoint = System.Windows.Forms.Control.MousePosition;
                            window.Left = movePoint.X + 15;
                            window.Top = movePoint.Y + 7;
                        }
                        return;
                    }
                }
            }
        }

        public void eventMarkerMouseOut()
        {
            // Closes every application window titled "Transparent", not only one created by the
            // last hover.
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.Title == "Transparent")
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Focuses the e-map tree and selects the node of each root icon at the clicked
        /// coordinates. The loop does not stop after a match.
        /// </summary>
        public void eventMarkerDoubleClick(double lat, double lng)
        {
            var dicTreeIconThumb = ViewConfig.Instance.GetViewManagement().DictTreeIconThumb;
            MTree rootNode = ViewConfig.Instance.GetViewManagement().StartNode[0];
            foreach (KeyValuePair<Thumb, MapIcon> item in dicTreeIconThumb[rootNode])
            {
                lat = System.Math.Round(lat, 6);
                lng = System.Math.Round(lng, 6);
                double d = (double)item.Value.GetLat();
                if (System.Math.Round(d, 6) == lat)
                {
                    if (System.Math.Round((double)item.Value.GetLng(), 6) == lng)
                    {
                        ViewConfig.Instance.GetViewManagement().EmapTree.Focus();
                        ViewConfig.Instance.GetViewManagement().SetTreeItemSelected(ViewConfig.Instance.GetViewManagement().EmapTree, ViewConfig.Instance.GetViewManagement().EmapTree, item.Value.child);
                    }
                }
            }
        }

        public void eventMarkerDragStart(double lat, double lng)
        {
            StartLat = lat;
            StartLng = lng;
        }

        /// <summary>
        /// Only sets the flag; positions are read again at drag end.
        /// </summary>
        public void eventMarkerDragging()
        {
            bDragging = true;
        }

        /// <summary>
        /// Moves the first root icon found at the drag's start position to the end position,
        /// rounded to six decimals, and saves the tree. If no icon matches, nothing is saved.
        /// </summary>
        public void eventMarkerDragEnd(double Endlat, double Endlng)
        {
            bDragging = false;
            var dicTreeIconThumb = ViewConfig.Instance.GetViewManagement().DictTreeIconThumb;
            MTree rootNode = ViewConfig.Instance.GetViewManagement().StartNode[0];
            foreach (KeyValuePair<Thumb, MapIcon> item in dicTreeIconThumb[rootNode])
            {
                StartLat = System.Math.Round(StartLat, 6);
                StartLng = System.Math.Round(StartLng, 6);
                double d = (double)item.Value.GetLat();
                if (System.Math.Round(d, 6) == StartLat)
                {
                    if (System.Math.Round((double)item.Value.GetLng(), 6) == StartLng)
                    {
                        item.Value.Lat = System.Math.Round(Endlat, 6);
                        item.Value.Lng = System.Math.Round(Endlng, 6);
                        ViewConfig.Instance.GetViewManagement().SaveTree();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Asks page script to draw a marker, through its AddMarker function, for every root icon,
        /// passing latitude, longitude and node name. Each icon is also registered in
        /// DictTreeIconThumb under a new Thumb.
        /// </summary>
        public void AddMarkersFormJSON()
        {
            WebBrowser WebBrowser1 = VMS.CustomizeUtility.UIFunctions.FindVisualChild<WebBrowser>(ViewConfig.Instance.EmapControl);
            MTree rootNode = ViewConfig.Instance.GetViewManagement().StartNode[0];
            foreach (MapIcon mi in rootNode.IconElements)
            {
                try
                {
                    object[] para = { mi.Lat, mi.Lng, mi.child.TreeViewName };
                    WebBrowser1.InvokeScript("AddMarker", para);
                }
                catch (Exception e)
                {
                    Console.WriteLine("AddMarker initially failed");
                }
                Thumb thumb = new Thumb() { Width = 35, MaxWidth = 35, Height = 15, MaxHeight = 45 };
                var dicTreeIconThumb = ViewConfig.Instance.GetViewManagement().DictTreeIconThumb;
                if (!dicTreeIconThumb.ContainsKey(rootNode))
                {
                    //the Tree not exist
                    Dictionary<Thumb, MapIcon> dcTemp = new Dictionary<Thumb, MapIcon>();
                    dcTemp.Add(thumb, mi);
                    dicTreeIconThumb.Add(rootNode, dcTemp);
                }
                else
                {
                    //the Tree exist
                    if (!dicTreeIconThumb[rootNode].ContainsKey(thumb))
                    {
                        dicTreeIconThumb[rootNode].Add(thumb, mi);
                    }
                }
            }
        }
    }
}
