/*
 * Drives the live-view side panel: a tree of views and their cameras bound to
 * ViewConfig.Instance.ViewList, and a tree of electronic maps stored as MTree nodes. Site list
 * changes arrive through OnSiteListChanged once LoadViewManagement has subscribed; they create,
 * feed or remove views. Tree selection sets the shown view or camera in ViewConfig. Switching
 * between separate and hybrid mode rebuilds the hybrid view from the other views' cameras, and
 * each camera's nViewIdx is saved to and restored from DictViewCamIdx. The map part reads
 * Emap.json into StartNode, draws each node's icons as Thumbs on EmapCanvas, and writes the whole
 * tree back with SaveTree after every edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VMS.CustomizeUtility;
using VMS.CustomizeUtility.DisplayGrid;
using VMS.TabItems.LiveView.Emap;
using VMS.TabItems.VMSConfig;
using fastJSON;
using System.Windows.Interop;

namespace VMS.TabItems.LiveView
{
    /// <summary>
    /// ViewManagement.xaml 的交互逻辑
    /// </summary>
    public partial class ViewManagement : UserControl
    {
        /// <summary>
        /// Tree item last picked by a right click or a mouse-driven expand or collapse. It is only
        /// written in the shown code.
        /// </summary>
        private TreeViewItem CurSelTreeViewItem = null;
        /// <summary>
        /// Camera chosen in ViewTree. It is set to null whenever a View node is selected, so it is
        /// non-null only while a camera node is the selection.
        /// </summary>
        private CameraData CurSelCamera = null;
        private View CurSelView = null;
        /// <summary>
        /// True only between PreviewMouseDown and PreviewMouseUp on the tree. ExpandedOrCollapsed
        /// uses it to tell a user's click from an expand made in code.
        /// </summary>
        private bool bMouseDownInTree = false;
        /// <summary>
        /// Root collection of the map tree. SaveTree serialises all of it, and most map code treats
        /// StartNode[0] as the root map node, so that code needs at least one element.
        /// </summary>
        public ObservableCollection<MTree> StartNode = new ObservableCollection<MTree>(); // root node
        /// <summary>
        /// Emap.json sits in the settings folder. It is read by EmapTreeView_Loaded and written by
        /// SaveTree.
        /// </summary>
        private string sEmapJSONPath = MainWindow.sSettingFolder + "\\" + "Emap.json";
        /// <summary>
        /// Read by SetHybridView. While it is false, the hybrid view's split mode is recomputed
        /// from its camera count. While it is true, the current PageSplitMode is kept.
        /// </summary>
        public bool HybridHasChangeMode = false;
        /// <summary>
        /// Holds an MTree or a CameraData. It is written by the context menu handler, by the map
        /// selection handler and by the recursive search helpers, which return their result through
        /// it.
        /// </summary>
        public object CurrentSelectedTreeElement = null;
        /// <summary>
        /// For each map node, maps every Thumb drawn on the canvas to the MapIcon it stands for.
        /// ShowIcons rebuilds a node's inner map each time that node is drawn, and drag, hover and
        /// double-click handlers look icons up here.
        /// </summary>
        public Dictionary<MTree, Dictionary<Thumb, MapIcon>> DictTreeIconThumb = new Dictionary<MTree, Dictionary<Thumb, MapIcon>>();
        /// <summary>
        /// Once true, EmapTreeView_Loaded returns at once. The tree is only read again after this
        /// flag is set back to false.
        /// </summary>
        public bool EmapInitialed = false;
        /// <summary>
        /// Found flag shared by the recursive map searches and deletions. A match sets it to true,
        /// and that stops further descent. Every caller must set it back to false before the next
        /// search.
        /// </summary>
        public bool MTreeFlag = false;
        public Window ToolTipWindow = null;
        /// <summary>
        /// Parent of the node being visited during DeleteNode(MTree, MTree). The node is removed
        /// from this parent when it matches.
        /// </summary>
        private object otemp;
        /// <summary>
        /// Map node that owns the Thumb being dragged. The first DragDelta of a drag looks it up,
        /// and DragComplete clears it, so one drag needs one lookup.
        /// </summary>
        private MTree dragKEY;
        /// <summary>
        /// Width and height used for marker tooltip images. They are also the pixel size the
        /// picture is decoded at.
        /// </summary>
        private readonly int ThumbNailWidth = 120;
        private readonly int ThumbNailHeight = 120;
        /// <summary>
        /// A XAML parse failure during InitializeComponent is only logged to the console. The tree
        /// is still bound to the shared view list afterwards.
        /// </summary>
        public ViewManagement()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Windows.Markup.XamlParseException ex)
            {
                Console.WriteLine(ex);
            }
            ViewTree.ItemsSource = ViewConfig.Instance.ViewList;
        }

        /// <summary>
        /// Lock taken by both mode-switch handlers and by RefillHybridView, so the hybrid view is
        /// never rebuilt while the mode is changing.
        /// </summary>
        private object ViewModeChangedLock = new object();
        /// <summary>
        /// Views are recognised as the hybrid view by comparing ViewName with this string
        /// throughout the class.
        /// </summary>
        public const string sHybridViewStr = "Hybrid View";
        public const string sCamViewStr = "Camera View";

        /// <summary>
        /// Keeps the views in step with the site list. Added sites either join the first view (IP
        /// and ONVIF cameras) or get a view of their own. A reset deletes every view except the
        /// camera view and the hybrid view. Removed sites are unregistered, and the view built for
        /// them is dropped.
        /// </summary>
        private void OnSiteListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Assumes ViewList holds at least one view. IP and ONVIF cameras are registered on
                // the first view.
                var firstView = ViewConfig.Instance.ViewList[0];
                foreach (SiteInfo newSite in e.NewItems)
                {
                    if ((CMSSDK.DeviceType.IPcam == newSite.eType) || (CMSSDK.DeviceType.ONVIF == newSite.eType))
                    {
                        // 如果是IPCamera则暂时放到第一个View，等到GetChannel的时候再由OnDeviceChannelChanged分发到新生成的View
                        firstView.RegisteSiteEvent(newSite);
                        // 获取设备通道后确定该设备每个通道对应的一级码流服务器索引
                        if (ViewConfig.Instance.bIsHybrid && !ViewConfig.Instance.DictViewCamIdx.ContainsKey(firstView))
                        {
                            // In hybrid mode every view needs an entry in DictViewCamIdx, so the
                            // first view gets an empty camera map when it has none.
                            ViewConfig.Instance.DictViewCamIdx.Add(firstView, new Dictionary<CameraData, int>());
                        }
                        // The first view's tree item is expanded while it has no cameras yet. The
                        // container is null when it has not been generated, and then nothing
                        // happens.
                        if (firstView.CameraList.Count == 0)
                        {
                            TreeViewItem fatherTreeViewItem = ViewTree.ItemContainerGenerator.ContainerFromItem(firstView) as TreeViewItem;
                            if (null != fatherTreeViewItem)
                            {
                                fatherTreeViewItem.IsExpanded = true;
                            }
                        }
                    }
                    else // 如果不是IPCamera则都要各自生成新的View
                    {
                        // Any other device type gets a new View built from the site. That view is
                        // added to the config and, in hybrid mode, gets an empty index map.
                        View newView = new View(newSite);
                        ViewConfig.Instance.AddView(newView);
                        if (ViewConfig.Instance.bIsHybrid && !ViewConfig.Instance.DictViewCamIdx.ContainsKey(newView))
                        {
                            ViewConfig.Instance.DictViewCamIdx.Add(newView, new Dictionary<CameraData, int>());
                        }
                    }
                    // In hybrid mode the hybrid view also listens to the new site, so its cameras
                    // reach the combined view as well.
                    if (ViewConfig.Instance.bIsHybrid && null != ViewConfig.Instance.HybridView)
                    {
                        ViewConfig.Instance.HybridView.RegisteSiteEvent(newSite);
                    }
                    // The site is in the view tree now, so RecordManager records it.
                    newSite.bInViewManagement = true;
                    // Channel retrieval starts only after the views above have registered for the
                    // site's events.
                    newSite.ActiveGetChannelTask();
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ViewConfig.Instance.pDisPlayGrid.WarningAudioPlay(false, null);
                // Builds the localised name of the camera view from the CameraStr and ViewStr
                // resources. The two are joined with a space only for languages where
                // UIFunctions.SpaceLanguage is true.
                string sLanguage = ((MainWindow)System.Windows.Application.Current.MainWindow).LanguageDict[((MainWindow)System.Windows.Application.Current.MainWindow).CurSelLanguage];
                string sCameraView = (string)System.Windows.Application.Current.TryFindResource("CameraStr") + (UIFunctions.SpaceLanguage(sLanguage) ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("ViewStr");
                // Indexes are collected first and then deleted from the highest down, so each
                // stored index stays valid. For example, with [2, 4] the view at 4 is deleted
                // before the view at 2.
                List<int> nIndexes = new List<int>();
                for (int i = 0; i < ViewConfig.Instance.ViewList.Count; i++)
                {
                    View inView = ViewConfig.Instance.ViewList[i];
                    if (inView.ViewName != sCameraView && inView.ViewName != sHybridViewStr)
                    {
                        nIndexes.Add(i);
                    }
                }
                for (int i = nIndexes.Count - 1; i >= 0; i--)
                {
                    DeleteView(ViewConfig.Instance.ViewList[nIndexes[i]]);
                }
                // After a reset, separate mode selects index 0 and hybrid mode selects index 1.
                // ChangedViewIdx is set to match.
                if (!ViewConfig.Instance.bIsHybrid)
                {
                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[0]);
                    ViewConfig.Instance.ChangedViewIdx = 0;
                }
                else
                {
                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[1]);
                    ViewConfig.Instance.ChangedViewIdx = 1;
                }
                // The index map is cut back to a single empty entry for the first view.
                if (null != ViewConfig.Instance.DictViewCamIdx)
                {
                    ViewConfig.Instance.DictViewCamIdx.Clear();
                    ViewConfig.Instance.DictViewCamIdx.Add(ViewConfig.Instance.ViewList[0], new Dictionary<CameraData, int>());
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // For each removed site: its events are unregistered from the first view and from
                // the hybrid view, then the view whose SiteUid equals the site's UID is removed if
                // one exists.
                View FirstView = ViewConfig.Instance.ViewList[0];
                foreach (SiteInfo removeSite in e.OldItems)
                {
                    View delView = ViewConfig.Instance.ViewList.FirstOrDefault(v => removeSite.UID == v.SiteUid);
                    FirstView.UnregisteSiteEvent(removeSite);
                    if (ViewConfig.Instance.bIsHybrid && null != ViewConfig.Instance.HybridView)
                    {
                        ViewConfig.Instance.HybridView.UnregisteSiteEvent(removeSite);
                    }
                    if (null != delView)
                    {
                        ViewConfig.Instance.RemoveView(delView);
                    }
                }
                // Camera counts may have changed, so the hybrid view's split mode is recomputed
                // before it is selected again.
                if (ViewConfig.Instance.bIsHybrid && null != ViewConfig.Instance.HybridView)
                {
                    ViewConfig.Instance.HybridView.SetSuitableSplitMode();
                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[1]);
                }
                else if (!ViewConfig.Instance.bIsHybrid)
                {
                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[0]);
                }
            }
        }

        /// <summary>
        /// Never removes the last view. After removal, i points at the view that took the deleted
        /// one's place, or at the previous view when the last one went. Example: with 3 views,
        /// deleting index 2 leaves Count 2 == i, so i becomes 1. A deleted view that was showing
        /// passes IsShowed to that neighbour, and the neighbour is selected in the tree.
        /// </summary>
        private void DeleteView(View view)
        {
            var Vs = ViewConfig.Instance.ViewList;
            if (null != view && 1 < Vs.Count)
            {
                var isShowing = view.IsShowed;
                var i = Vs.IndexOf(view);
                ViewConfig.Instance.RemoveView(view);
                if (Vs.Count == i)
                {
                    --i;
                }
                if (isShowing)
                {
                    Vs[i].IsShowed = true;
                }
                TreeViewItem item = ViewTree.ItemContainerGenerator.ContainerFromItem(Vs[i]) as TreeViewItem;
                if (null != item)
                {
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Handles tree selection. Picking a View makes it the shown view and refreshes page and
        /// layout controls. Picking a CameraData tells ViewConfig which camera is selected and, in
        /// separate mode, shows the view that holds it.
        /// </summary>
        private void ViewTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (ViewTree.Items.Count >= 0)
            {
                TreeView tree = sender as TreeView;
                if (tree.SelectedValue != null)
                {
                    if (tree.SelectedValue is View)
                    {
                        // hybrid mode click hybrid 会重复触发 2次
                        if (ViewConfig.Instance.bIsHybrid && ViewConfig.Instance.HybridView.IsShowed)
                        {
                            return;
                        }
                        // When the selection moves from a camera to a view, the view whose
                        // CameraList holds that camera is selected.
                        if (e.OldValue is CameraData)
                        {
                            var Vs = ViewConfig.Instance.ViewList;
                            View refreshView = ViewConfig.Instance.ViewList.FirstOrDefault(v => v.CameraList.Contains(e.OldValue as CameraData));
                            SetSelected(ViewTree, refreshView);
                        }
                        View lastView = CurSelView;
                        CurSelView = tree.SelectedValue as View;
                        CurSelCamera = null;
                        // Spans come from the layout chosen in the split span combo.
                        CurSelView.CurrentSpans = CurSelView.GetLayoutSpans(ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex);

                        // Pages hold PageSplitMode cameras, capped at MainWindow.UIViewNum.
                        // Example: with a mode worth 16 and UIViewNum 9, curNumCamInOnePage is 9.
                        CurSelView.SplitMode = CurSelView.PageSplitMode;
                        //curNumCamInOne depends on split grid
                        if ((int)CurSelView.PageSplitMode < MainWindow.UIViewNum)
                            CurSelView.curNumCamInOnePage = (int)CurSelView.PageSplitMode;
                        else
                            CurSelView.curNumCamInOnePage = MainWindow.UIViewNum;

                        // In hybrid mode only the hybrid view is shown. The page combo is
                        // reloaded, and the method returns before the layout prefix step.
                        if (ViewConfig.Instance.bIsHybrid)
                        {
                            if (!ViewConfig.Instance.HybridView.IsShowed)
                            {
                                ViewConfig.Instance.HybridView.IsShowed = true;
                            }
                            ViewConfig.Instance.pDisPlayGrid.splitToolbar.PageCombo_Loaded(null, null);
                            return;
                        }
                        else
                        {
                            if (CurSelView != null)
                            {
                                CurSelView.IsShowed = true;
                                // The page combo is reloaded only when the selected view really
                                // changed.
                                if (CurSelView != lastView)
                                {
                                    ViewConfig.Instance.pDisPlayGrid.splitToolbar.PageCombo_Loaded(null, null);
                                }
                            }
                        }
                        // 如果从camera切换到view，要让curselCam为空
                        if (CurSelView.CameraList.Count >= 0 && null == CurSelCamera && CurSelView != lastView)
                        {
                            ChangeLayoutPrefix(CurSelView);
                        }
                    }
                    else if (tree.SelectedValue is CameraData)
                    {
                        //hybrid模式下  通过树状结构切换camview时 sel cam的变化会引起layout函数的重新调用，rebuild gridcontent。
                        CurSelCamera = tree.SelectedValue as CameraData;
                        // A camera selection keeps the currently shown view as CurSelView.
                        CurSelView = ViewConfig.Instance.ShowedView;
                        ViewConfig.Instance.SetCurSelCamera(CurSelCamera);
                        // In hybrid mode the shown view stays the hybrid view, so no view switch
                        // follows.
                        if (ViewConfig.Instance.bIsHybrid)
                        {
                            return;
                        }
                        //camview的个性化布局继承于所属view
                        ChangeShowedViewBySelCam(CurSelCamera);
                    }
                }
            }
        }

        /// <summary>
        /// camview的个性化布局继承于所属view
        /// </summary>
        /// <param name="cam"></param>
        private void ChangeShowedViewBySelCam(CameraData cam)
        {
            // Only acts when the camera is not in the shown view. The loop keeps the last
            // non-hybrid view that holds the camera. When none does, Destview stays 0 and the
            // first view is shown.
            if (!ViewConfig.Instance.ShowedView.CameraList.Contains(cam))
            {
                ViewConfig viewCfg = ViewConfig.Instance;
                int Destview = 0;
                for (int idx = 0; idx < viewCfg.ViewList.Count; idx++)
                {
                    if (viewCfg.ViewList[idx].CameraList.Contains(cam) && viewCfg.ViewList[idx].ViewName != sHybridViewStr)
                    {
                        Destview = idx;
                    }
                }
                viewCfg.ViewList[Destview].IsShowed = true;
                CurSelView = viewCfg.ViewList[Destview];
                ChangeLayoutPrefix(CurSelView);
            }
        }

        /// <summary>
        /// Layout change Prefix(Auto or custom) adapt to cam changed or view changed
        /// </summary>
        /// <param name="SelectedView"></param>
        /// <param name="binitial"></param>
        /// <param name="ChangeIndx"></param>
        public void ChangeLayoutPrefix(View SelectedView, bool binitial = false, int ChangeIndx = -1)
        {
            // While layout editing is on, the edit combo is left untouched.
            if (ViewConfig.Instance.pDisPlayGrid.editBtn.IsChecked == true)
            {
                return;
            }
            // The layout combo is taken as the second visual child of the edit panel. A selection
            // of -1 is treated as 0 so that an index can always be restored.
            ComboBox editViewCombo = System.Windows.Media.VisualTreeHelper.GetChild(ViewConfig.Instance.pDisPlayGrid.editPanel, 1) as ComboBox;
            int indx;
            if (editViewCombo.SelectedIndex == -1)
            {
                indx = 0;
            }
            else
            {
                indx = editViewCombo.SelectedIndex;
            }
            // Normally the combo items are rebuilt from the shown state of the first two views and
            // the language, then the earlier index is restored. In initial mode the first two
            // items are overwritten with fixed English texts instead.
            if (!binitial)
            {
                string sLanguage = ((MainWindow)System.Windows.Application.Current.MainWindow).LanguageDict[((MainWindow)System.Windows.Application.Current.MainWindow).CurSelLanguage];
                //刷新之前
                VMS.CustomizeUtility.UIFunctions.CreateComboboxItems(editViewCombo, ViewConfig.Instance.ViewList[0].IsShowed, ViewConfig.Instance.ViewList[1].IsShowed, sLanguage);
                //刷新之后
                editViewCombo.SelectedIndex = indx;
            }
            else
            {
                editViewCombo.Items[0] = "Camera View Auto Layout";
                editViewCombo.Items[1] = "Camera View Custom Layout";
                editViewCombo.SelectedIndex = indx;
            }
        }

        // 用于右键选择时对under mouse item的选择
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right click focuses the tree item under the mouse. Marking the event handled stops
            // further processing of the button press.
            CurSelTreeViewItem = UIFunctions.FindVisualParent<TreeViewItem>(e.OriginalSource as DependencyObject);

            if (null != CurSelTreeViewItem)
            {
                CurSelTreeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Hides the hybrid view's tree item. It returns when the item's container does not exist
        /// yet.
        /// </summary>
        internal void ViewTree_Loaded(object sender, RoutedEventArgs e)
        {
            ViewConfig viewCfg = ViewConfig.Instance;
            var Views = ViewConfig.Instance.ViewList;
            //首先当ViewTree为Empty时，ContainerFromItem(Hibrid)将会返回一个空引用对象
            TreeViewItem ParentItem = ViewTree.ItemContainerGenerator.ContainerFromItem(Views.FirstOrDefault(v => v.ViewName == sHybridViewStr)) as TreeViewItem;
            if (null == ParentItem)
            {
                return;
            }
            if (null != ParentItem)
            {
                ParentItem.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 源：源=tabitem0单击camera到tabitem0双击camera
        /// change camera,change tambitem
        /// view camera改变，必须改变选中状态，否则只改变了选中camera，显示的camera不变
        /// </summary>
        /// <param name="SelectedCamera"></param>
        public void SetCurSelCamera(CameraData SelectedCamera = null, View pShowView = null)//tabitem0相关
        {
            //在初始化或者增减view时若没有传入SelectedCamera要被设置为Null,可能为camera view Activated时
            //在ohter语言下会造成不匹配导致cam track off，添加语句 if (null == SelectedCamera)
            if (null == pShowView)
            {
                // With no view given, the shown view is used.
                pShowView = ViewConfig.Instance.ShowedView;
            }
            //得到被显示的view的Items必然包含SelectedCamera此camera,由于cameraview过滤其他view,避免ohter语言下camview不匹配
            TreeViewItem tmpViewItem = ViewTree.ItemContainerGenerator.ContainerFromItem(pShowView) as TreeViewItem;
            if (null != tmpViewItem && null != SelectedCamera)
            {
                tmpViewItem = tmpViewItem.ItemContainerGenerator.ContainerFromItem(SelectedCamera) as TreeViewItem;
            }
            // IsSelected is only set when it is still false, so an already selected item does not
            // raise another selection change.
            if (null != tmpViewItem && !tmpViewItem.IsSelected)
            {
                tmpViewItem.IsSelected = true;
            }
        }
        // 避免当windows鼠标focus不属于tab item的时候，往 重设tab items时导致的滚动条自动移动问题
        private void ViewTree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks a press inside the tree; the flag is cleared on release.
            bMouseDownInTree = true;
        }
        private void ViewTree_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            bMouseDownInTree = false;
        }
        /// <summary>
        /// Only an expand or collapse made by the mouse selects the item and records it. Marking
        /// the event handled stops parent items from reacting to the same event.
        /// </summary>
        private void ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            if (bMouseDownInTree)
            {
                // the usercontrol can get focus now
                TreeViewItem item = sender as TreeViewItem;
                item.IsSelected = true;
                CurSelTreeViewItem = item;
                e.Handled = true;
            }
        }
        // 增加LiveView TreeView右键菜单 实现功能LiveAll
        private void LiveAllCamera_Click(object sender, RoutedEventArgs e)
        {
            // Starts live video for every site, then writes the site table.
            SiteManager.LiveAllSite();
            SiteManager.WriteSiteTable();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // A click on a radio button inside a tree item selects that item.
            TreeViewItem item = UIFunctions.FindVisualParent<TreeViewItem>(sender as DependencyObject);
            item.IsSelected = true;
        }

        public void ViewNameChanged(object sender, RoutedEventArgs e)
        {
            // Renaming is handled by ViewConfig.
            ViewConfig.Instance.ViewNameChanged(sender, e);
        }

        // app start／close的时候注册／反注册
        public void LoadViewManagement()
        {
            // Subscribes OnSiteListChanged to the site list. It must be paired with
            // UnloadViewManagement so that the handler is removed again.
            SiteManager.RegisterEventToSiteList(OnSiteListChanged);
        }

        public void UnloadViewManagement()
        {
            SiteManager.UnRegisterEventToSiteList(OnSiteListChanged);
        }

        /// <summary>
        /// used for get which camera is selected
        /// </summary>
        /// <returns></returns>
        public CameraData GetCurSelCam()
        {
            // Returns the camera picked in the tree, or null after a view was picked.
            if (null != CurSelCamera)
            {
                return CurSelCamera;
            }
            else
            {
                return null;
            }
        }

        #region Mode changing
        /// <summary>
        /// restore ChangedViewIdx through HybridView.CameraList
        /// </summary>
        private void SetChangedViewIdx()
        {
            // Sets ChangedViewIdx to the view to show after leaving hybrid mode. With no selection
            // it becomes 0, in hybrid mode only. A selected camera gives the last non-hybrid view
            // that holds it. A non-hybrid view gives its own index. The hybrid view gives 0.
            if (null == ViewTree.SelectedValue)
            {
                if (ViewConfig.Instance.bIsHybrid)
                {
                    ViewConfig.Instance.ChangedViewIdx = 0;
                }
                return;
            }

            if (ViewTree.SelectedValue is CameraData)
            {
                var viewCfg = ViewConfig.Instance;
                int Destview = 0;
                for (int idx = 0; idx < viewCfg.ViewList.Count; idx++)
                {
                    if (viewCfg.ViewList[idx].CameraList.Contains(ViewTree.SelectedValue as CameraData) && viewCfg.ViewList[idx].ViewName != sHybridViewStr)
                        Destview = idx;
                }
                // When a camera is selected, selection moves to index 1 before the index is
                // stored.
                SetSelected(ViewTree, viewCfg.ViewList[1]);
                ViewConfig.Instance.ChangedViewIdx = Destview;
            }
            else if (ViewTree.SelectedValue is View && (ViewTree.SelectedValue as View).ViewName != sHybridViewStr)
            {
                ViewConfig.Instance.ChangedViewIdx = ViewConfig.Instance.ViewList.IndexOf(ViewTree.SelectedItem as View);
            }
            else
            {
                ViewConfig.Instance.ChangedViewIdx = 0;
            }
        }

        /// <summary>
        /// Switches to separate mode. It returns while hybridCB is not yet set. The hybrid button
        /// cannot be clicked during the switch and can be clicked again once the switch is done.
        /// </summary>
        public void SeperateMode_Checked(object sender, RoutedEventArgs e)
        {
            if (null == hybridCB)
            {
                return;
            }
            lock (ViewModeChangedLock)
            {
                ViewConfig.Instance.bIsHybrid = false;
                hybridCB.IsChecked = false; // 解决用鼠标点击HybridMode的RadioButton;
                hybridCB.IsHitTestVisible = false; // 因为当前处于separateMode,所以防止用户连续切换mode
                seperateCB.IsChecked = true;

                // Set to true here so that the later HybridMode_Unchecked skips RestoreCamViewIdx.
                ViewConfig.Instance.bpreviousHybrid = true;

                ViewConfig.Instance.insertPos = 0;
                //write config.xml
                BaseConfig<VMS.TabItems.VMSConfig.VMSConfig>.Instance.InitialAsHybrid = false;
                BaseConfig<VMS.TabItems.VMSConfig.VMSConfig>.Instance.SaveConfig();//先保存后删除颜色

                // Without a HybridView the method returns early, with hybrid hit testing enabled
                // again; the split combo is not updated.
                if (null == ViewConfig.Instance.HybridView)
                {
                    hybridCB.IsHitTestVisible = true;
                    return;
                }
                else if(!MainWindow.bIsVMSClosing)
                {
                    // Selecting index 1 first makes the second SetSelected a real selection change
                    // whenever the target differs, so ViewTree_SelectedItemChanged runs for the
                    // target view.
                    SetChangedViewIdx();

                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[1]);
                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[ViewConfig.Instance.ChangedViewIdx]);

                    // The hybrid view stops holding keys for the sites of its cameras.
                    ViewConfig.Instance.HybridView.RemoveAllSiteKey();
                }
                else
                {
                    // While the application closes, the first view is selected instead of the
                    // computed one.
                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[1]);
                    SetSelected(ViewTree, ViewConfig.Instance.ViewList[0]);
                    ViewConfig.Instance.HybridView.RemoveAllSiteKey();
                }
                ChangeLayoutPrefix(ViewConfig.Instance.ViewList[ViewConfig.Instance.ChangedViewIdx]);
                hybridCB.IsHitTestVisible = true;
            }

            // The split span combo is set back to the mode last used by the view now shown.
            ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex = (int)ViewConfig.Instance.ShowedView.LastMode;

            e.Handled = true;
        }

        /// <summary>
        /// Switches to hybrid mode. It saves every camera's index, rebuilds the hybrid view,
        /// refreshes the layout controls and sets a live stream for each hybrid camera.
        /// </summary>
        private void HybridMode_Checked(object sender, RoutedEventArgs e)
        {
            lock (ViewModeChangedLock)
            {
                ViewConfig.Instance.bIsHybrid = true;
                seperateCB.IsChecked = false; // 解决用鼠标点击SeperateMode的RadioButton;
                hybridCB.IsChecked = true;
                seperateCB.IsHitTestVisible = false;

                // Set to false so that HybridMode_Unchecked restores the saved indexes when hybrid
                // mode is left.
                ViewConfig.Instance.bpreviousHybrid = false;
                //write config.xml
                BaseConfig<VMS.TabItems.VMSConfig.VMSConfig>.Instance.InitialAsHybrid = true;
                BaseConfig<VMS.TabItems.VMSConfig.VMSConfig>.Instance.SaveConfig();//先保存后删除颜色

                // Stores the shown view's index. It is -1 when no view is shown.
                ViewConfig.Instance.ChangedViewIdx = ViewConfig.Instance.ViewList.IndexOf(ViewConfig.Instance.ViewList.FirstOrDefault(v => v == ViewConfig.Instance.ShowedView));

                //如果config.xml的bIsHybrid不为true时候就会在global中首先new一个hybridview,导致这里的
                //HybridView为空
                if (null == ViewConfig.Instance.HybridView)
                {
                    // When no hybrid view is set, the view named as the hybrid view is taken, and
                    // its camera list is emptied.
                    ViewConfig.Instance.HybridView = ViewConfig.Instance.ViewList.FirstOrDefault(v => v.ViewName == sHybridViewStr);
                    ViewConfig.Instance.HybridView.CameraList.Clear();
                }
                //Save storage nViewIdx before clearing hybridview camlist and cammode candidate
                //首先把各个view设备中改变了的nViewIdx存起来，clear hybrid时回复改变之前
                SaveCamViewIdx_NotHybrid();
                SetHybridView();

                ChangeLayoutPrefix(ViewConfig.Instance.HybridView);
                seperateCB.IsHitTestVisible = true;

                ViewConfig.Instance.pDisPlayGrid.SplitSpanModeCombo.SelectedIndex = (int)ViewConfig.Instance.ShowedView.LastMode;
                // Each hybrid camera gets its live stream, set from its site UID and channel
                // index.
                foreach (var cam in ViewConfig.Instance.HybridView.CameraList)
                {
                    ViewConfig.Instance.HybridView.SetLiveStream(cam.nSiteUID, cam.ChannelInfo.GetChIdx());
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// 以HybridView中包含的相同ViewIdx的view为顺序基础，将其他cam中相同ViewIdx的设备保存下来，包含在HybridView的CamList中
        /// </summary>
        public void SetHybridView()
        {
            // Rebuilds the hybrid view from every other view's cameras that have a stream server
            // index, ordered by that index. Example: view A's first camera has IndStreamServer 2
            // and view B's has 0. Then viewIdxList is [0, 2], the views are taken as B, A, and
            // after the sort their cameras get nViewIdx 0, 1, 2 and so on by IndStreamServer.
            View HybridView = ViewConfig.Instance.HybridView;
            HybridView.CameraList.Clear();
            //DictViewCamIdx保存着每个分屏，每个cam与OriginViewIdx的映影关系
            //先要看看根据OldViewIdx各个cam如何排序，以第一个camera为排序基础
            List<int> viewIdxList = new List<int>();
            foreach (var View in ViewConfig.Instance.ViewList)
            {
                // Cameras whose site's login has not yet bound their channel are left out until
                // SiteManager.BindViewCameras binds them and fills the hybrid view again.
                if (View.ViewName != sHybridViewStr && View.CameraList.Count != 0 && View.CameraList[0].ChannelInfo != null && View.CameraList[0].ChannelInfo.IndStreamServer != -1)
                {
                    viewIdxList.Add(View.CameraList[0].ChannelInfo.IndStreamServer);
                }
            }
            // Each sorted index is mapped back to the first view whose first camera carries it.
            viewIdxList.Sort();
            List<View> ChangingViewList = new List<View>();
            foreach (int i in viewIdxList)
            {
                ChangingViewList.Add(ViewConfig.Instance.ViewList.FirstOrDefault(v => v.ViewName != sHybridViewStr && v.CameraList.Count != 0 && v.CameraList[0].ChannelInfo != null && v.CameraList[0].ChannelInfo.IndStreamServer == i));
            }
            int KeyIdx = 0;
            List<CameraData> AllCamList = new List<CameraData>();//before devices is sorted, then nViewIdx in every device is changed, and we can get right devices list in each time's sorting
            foreach (var View in ChangingViewList)
            {
                foreach (var cam in View.CameraList)
                {
                    if (cam.ChannelInfo != null && cam.ChannelInfo.IndStreamServer != -1)
                    {
                        AllCamList.Add(cam);
                        KeyIdx++;
                    }
                }
            }
            // The final order is by each camera's own IndStreamServer, not by view. Each camera's
            // nViewIdx is then set to its position.
            AllCamList.Sort(delegate(CameraData x, CameraData y)
            {
                return x.ChannelInfo.IndStreamServer.CompareTo(y.ChannelInfo.IndStreamServer);
            });
            KeyIdx = 0;
            foreach (var v in AllCamList)
            {
                v.nViewIdx = KeyIdx;
                HybridView.CameraList.Add(v);
                KeyIdx++;
            }
            // SaveCamViewIdx_Hybrid uses Dictionary.Add, which throws if the hybrid view already
            // has an entry. That is why RefillHybridView removes the entry before calling here.
            SaveCamViewIdx_Hybrid();
            // Split mode comes from the camera count, capped at 36 panes, unless a mode change was
            // recorded in HybridHasChangeMode.
            if (false == HybridHasChangeMode)
                HybridView.PageSplitMode = SplitToolBar.GetSuitableSplitMode(HybridView.CameraList.Count, eSpiltMode.split_36);
            foreach (var cam in AllCamList)
            {
                HybridView.AddSiteKey(cam);
            }
            // Uses the span at SpanPreviousIndex for the current layout. A single span is created
            // when there are none. A span with fewer cells than there are cameras is replaced.
            // Example: a 4-cell span with 6 cameras is rebuilt from PageSplitMode.
            var spans = HybridView.GetLayoutSpans();
            var NoderIdxViewNum = HybridView.SpanPreviousIndex[HybridView.CurrentLayout];
            if (spans.Count == 0)
            {
                spans.Add(VMS.CustomizeUtility.UIFunctions.CreateSplitSpan(HybridView.PageSplitMode));
            }
            if (spans.Count != 0 && spans[NoderIdxViewNum].span.Count < HybridView.CameraList.Count)
            {
                spans[NoderIdxViewNum] = VMS.CustomizeUtility.UIFunctions.CreateSplitSpan(HybridView.PageSplitMode);
            }
            // Selecting the hybrid view in the tree shows it; the selected camera is cleared.
            this.SetSelected(ViewTree, ViewConfig.Instance.HybridView);
            ViewConfig.Instance.SelectedCamera = null;
        }

        /// <summary>
        /// Fills the hybrid view again with the cameras a login has just bound (or an import has
        /// brought), its index map entry made anew as DisplayGrid does after a span change.
        /// SetHybridView's selection shows a hidden hybrid view; a shown one is laid out again here.
        /// </summary>
        public void RefillHybridView()
        {
            lock (ViewModeChangedLock)
            {
                // Only acts in hybrid mode, and only when both the hybrid view and the display
                // grid exist.
                if (!ViewConfig.Instance.bIsHybrid || null == ViewConfig.Instance.HybridView || null == ViewConfig.Instance.pDisPlayGrid)
                    return;
                bool bShowed = ViewConfig.Instance.HybridView.IsShowed;
                // The old hybrid entry is removed first, so SetHybridView can add it again without
                // a duplicate key.
                ViewConfig.Instance.DictViewCamIdx.Remove(ViewConfig.Instance.HybridView);
                SetHybridView();
                if (bShowed)
                {
                    // As ViewTree_SelectedItemChanged and the split toolbar lay out a view shown anew.
                    View view = ViewConfig.Instance.HybridView;
                    // The same layout steps run as when a view is newly shown: split mode, the
                    // page size capped at UIViewNum, the shown view, the split spans and the page
                    // combo.
                    view.SplitMode = view.PageSplitMode;
                    view.curNumCamInOnePage = Math.Min((int)view.PageSplitMode, MainWindow.UIViewNum);
                    ViewConfig.Instance.SetCurShowView(view);
                    ViewConfig.Instance.pDisPlayGrid.splitToolbar.SetSplit(view.GetLayoutSpans(view.ModeComboIdx), view.SpanPreviousIndex[view.ModeComboIdx], view.SplitMode, view.SplitFirstIndex);
                    ViewConfig.Instance.pDisPlayGrid.splitToolbar.PageCombo_Loaded(null, null);
                }
            }
        }

        /// <summary>
        /// 如果选择切换到hybrid mode，在comboBox的hybridComb中不显示cameras并保存每个view关系
        /// </summary>
        public void SaveCamViewIdx_Hybrid()
        {
            //not make dictionary.clear
            Dictionary<CameraData, int> tempDictDiff = new Dictionary<CameraData, int>();
            // Maps each hybrid camera to its position in the list. Add throws when a camera
            // appears twice. The result goes under the hybrid view's key in DictViewCamIdx, which
            // must not hold one yet.
            for (int i = 0; i < ViewConfig.Instance.HybridView.CameraList.Count; i++)
            {
                tempDictDiff.Add(ViewConfig.Instance.HybridView.CameraList[i], i);
            }
            //只ADD
            ViewConfig.Instance.DictViewCamIdx.Add(ViewConfig.Instance.HybridView, tempDictDiff);
        }

        /// <summary>
        /// 非hybrid模式下要模拟一个hybrid的内部
        /// </summary>
        public void SaveCamViewIdx_NotHybrid()
        {
            // Replaces DictViewCamIdx with a new map. For each non-hybrid view it holds camera →
            // current nViewIdx, which RestoreCamViewIdx puts back later. A camera listed twice in
            // one view makes Add throw.
            if (null != ViewConfig.Instance.DictViewCamIdx)
            {
                ViewConfig.Instance.DictViewCamIdx.Clear();
                ViewConfig.Instance.DictViewCamIdx = null;
            }
            ViewConfig.Instance.DictViewCamIdx = new Dictionary<View, Dictionary<CameraData, int>>();
            foreach (var view in ViewConfig.Instance.ViewList)
            {
                if (!(view.ViewName == sHybridViewStr))
                {
                    Dictionary<CameraData, int> DictCamViewIdx = new Dictionary<CameraData, int>();
                    foreach (var cam in view.CameraList)
                    {
                        //这个施行非hybrid前的nViewIdx
                        //暂存在该字典中，加CAM时HYBRIDVIEW中不包含的ADD依次往更改后的nViewIndex后面继续添加
                        DictCamViewIdx.Add(cam, cam.nViewIdx);
                    }
                    ViewConfig.Instance.DictViewCamIdx.Add(view, DictCamViewIdx);
                }
            }
        }

        /// <summary>
        /// 退出hybrid模式时候恢复原来的索引，方便之后对设备的LiveAll，deletedevice功能
        /// </summary>
        public void RestoreCamViewIdx()
        {
            // Nothing happens when there is no saved map. Otherwise every non-hybrid view and each
            // of its cameras must have an entry, because the dictionary indexer throws for missing
            // keys.
            if (null == ViewConfig.Instance.DictViewCamIdx || 0 == ViewConfig.Instance.DictViewCamIdx.Count)
            {
                return;
            }
            foreach (var view in ViewConfig.Instance.ViewList)
            {
                if (!(view.ViewName == sHybridViewStr))
                {
                    Dictionary<CameraData, int> DictCamViewIdx = ViewConfig.Instance.DictViewCamIdx[view];
                    foreach (var cam in view.CameraList)
                    {
                        cam.nViewIdx = DictCamViewIdx[cam];
                    }
                }
            }
            // The hybrid entry is dropped so that a later SaveCamViewIdx_Hybrid can add it again.
            ViewConfig.Instance.DictViewCamIdx.Remove(ViewConfig.Instance.HybridView);
        }

        /// <summary>
        /// 在拖拽时必须改变ViewIdx与DictViewCam的关系，否则会乱
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        public void DictCamViewIdx_DragDrop(DisplayContent d1, DisplayContent d2)
        {
            // Keeps the hybrid order map in step with a drag between two panes. Cameras are
            // matched by site and channel index. With one pane empty, the camera from the other
            // pane takes the empty pane's nViewOrder. With both panes filled, the two cameras swap
            // orders. A camera without a site ends the loop early.
            SiteInfo si1 = d1.GetSiteInfo();
            SiteInfo si2 = d2.GetSiteInfo();
            //如果DropEmpty之后程序出错，在此捕获
            if ((null == si1) && (null == si2))
            {
                return;
            }
            // A copy of the keys is iterated, so values can be set on the dictionary during the
            // loop. The hybrid view must already have an entry.
            List<CameraData> CamGroup = new List<CameraData>(ViewConfig.Instance.DictViewCamIdx[ViewConfig.Instance.HybridView].Keys);

            if ((null == si1) && (null != si2))
            {
                foreach (var cam in CamGroup)
                {
                    SiteInfo CamBindSite = cam.GetCamSiteInfo();
                    if (null == CamBindSite)
                    {
                        //add omit in case of exception,
                        return;
                    }
                    if (CamBindSite.Equals(si2) && cam.ChannelInfo.GetChIdx() == si2.ChannelList[d2.ChannelIdx].GetChIdx())
                    {
                        ViewConfig.Instance.DictViewCamIdx[ViewConfig.Instance.HybridView][cam] = d1.nViewOrder;
                    }
                }
            }
            if ((null != si1) && (null == si2))
            {
                foreach (var cam in CamGroup)
                {
                    SiteInfo CamBindSite = cam.GetCamSiteInfo();
                    if (null != CamBindSite)
                    {
                        if (null == CamBindSite)
                        {
                            return;
                        }
                        if (CamBindSite.Equals(si1) && cam.ChannelInfo.GetChIdx() == si1.ChannelList[d1.ChannelIdx].GetChIdx())
                        {
                            ViewConfig.Instance.DictViewCamIdx[ViewConfig.Instance.HybridView][cam] = d2.nViewOrder;
                        }
                    }
                }
            }
            if ((null != si1) && (null != si2))
            {
                foreach (var cam in CamGroup)
                {
                    SiteInfo CamBindSite = cam.GetCamSiteInfo();
                    if (null == CamBindSite)
                    {
                        return;
                    }
                    if (CamBindSite.Equals(si1) && cam.ChannelInfo.GetChIdx() == si1.ChannelList[d1.ChannelIdx].GetChIdx())
                    {
                        ViewConfig.Instance.DictViewCamIdx[ViewConfig.Instance.HybridView][cam] = d2.nViewOrder;
                    }
                    if (CamBindSite.Equals(si2) && cam.ChannelInfo.GetChIdx() == si2.ChannelList[d2.ChannelIdx].GetChIdx())
                    {
                        ViewConfig.Instance.DictViewCamIdx[ViewConfig.Instance.HybridView][cam] = d1.nViewOrder;
                    }
                }
            }
        }

        /// <summary>
        /// Only finds containers generated directly by parent. A view's tree item is found, but a
        /// nested camera is not, and then nothing happens. The item gets focus before it is
        /// selected.
        /// </summary>
        public void SetSelected(ItemsControl parent, View child)
        {
            if (null == parent || null == child)
            {
                return;
            }

            TreeViewItem item = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
            if (null == item)
            {
                return;
            }
            item.Focus();
            item.IsSelected = true;
        }

        /// <summary>
        /// Same lookup as SetSelected; the found item loses its selection.
        /// </summary>
        public void SetUnSelected(ItemsControl parent, Control child)
        {
            if (null == parent || null == child)
                return;

            TreeViewItem item = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
            if (null == item)
                return;
            item.Focus();
            item.IsSelected = false;
        }

        /// <summary>
        /// RestoreCamViewIdx runs only when HybridMode_Checked set bpreviousHybrid to false.
        /// bIsHybrid is set back to true unless the separate button is checked.
        /// </summary>
        private void HybridMode_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ViewConfig.Instance.bpreviousHybrid)
                RestoreCamViewIdx();
            if (seperateCB.IsChecked == true)
            {
                return;
            }
            ViewConfig.Instance.bIsHybrid = true;
        }

        /// <summary>
        /// bIsHybrid is cleared only when the hybrid button is not checked. It returns while
        /// hybridCB is not yet set.
        /// </summary>
        private void SeperateMode_Unchecked(object sender, RoutedEventArgs e)
        {
            if (null == hybridCB)
            {
                return;
            }
            if (hybridCB.IsChecked == true)
            {
                return;
            }
            ViewConfig.Instance.bIsHybrid = false;
        }
        #endregion

        #region Emap function
        public int GetNailWidth()
        {
            return this.ThumbNailWidth;
        }
        public int GetNailHeight()
        {
            return this.ThumbNailHeight;
        }
        /// <summary>
        /// used for after modify the emap (add/edit/delete),save JSON
        /// </summary>
        public void SaveTree()
        {
            //write to json
            string Savedata = JSON.ToJSON(StartNode);
            MainWindow.WriteToFile(sEmapJSONPath, Savedata);
        }

        /// <summary>
        /// read EmapJSON result into treeview   
        /// </summary>
        public void EmapTreeView_Loaded(object sender, RoutedEventArgs e)
        {

            if (EmapInitialed)
            {
                return;
            }
            // A map or camera picked in the tree read before (an import reads it again) is gone.
            CurrentSelectedTreeElement = null;
            if (File.Exists(sEmapJSONPath))
            {
                if (File.Exists(sEmapJSONPath) && !EmapInitialed)
                {
                    string EmapJSON = "";
                    List<MTree> mt = new List<MTree>();
                    using (StreamReader reader = new StreamReader(sEmapJSONPath))
                    {
                        EmapJSON = reader.ReadToEnd();
                    }

                    // If parsing throws, mt stays the empty list, so the tree is cleared and left
                    // empty.
                    try
                    {
                        mt = JSON.ToObject<List<MTree>>(EmapJSON);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Parse EmapJSON failed!!!!!!");
                        Console.WriteLine(ex);
                    }
                    
                    // After an import the tree and marker table read before are replaced.
                    this.StartNode.Clear();
                    this.DictTreeIconThumb.Clear();
                    // Each top-level node is added and has its cameras bound to sites, down
                    // through its children.
                    foreach (MTree t in mt)
                    {
                        this.StartNode.Add(t);
                        AddEmapCams(t);
                    }

                    // When the root has icons, its last icon is registered under a fresh Thumb. A
                    // new Thumb is never already a key, so the entry is always added. This Thumb
                    // is not placed on the canvas here.
                    if (this.StartNode.Count != 0 && this.StartNode[0].IconElements.Count != 0)
                    {
                        var lastIcon = this.StartNode[0].IconElements[this.StartNode[0].IconElements.Count - 1];
                        Thumb tb = new Thumb()
                        {
                            Width = 35,
                            MaxWidth = 35,
                            Height = 15,
                            MaxHeight = 45
                        };
                        if (!this.DictTreeIconThumb.ContainsKey(this.StartNode[0]))
                        {
                            Dictionary<Thumb, MapIcon> temp = new Dictionary<Thumb, MapIcon>();
                            temp.Add(tb, lastIcon);
                            this.DictTreeIconThumb.Add(this.StartNode[0], temp);
                        }
                        else if (!this.DictTreeIconThumb[this.StartNode[0]].ContainsKey(tb))
                        {
                            this.DictTreeIconThumb[this.StartNode[0]].Add(tb, lastIcon);
                        }
                    }
                    EmapTree.ItemsSource = this.StartNode;
                    // With virtualization off, containers exist for every node. ContainerFromItem
                    // can then find items in SetTreeItemSelected.
                    System.Windows.Controls.VirtualizingStackPanel.SetIsVirtualizing(EmapTree, false);
                    EmapTree.UpdateLayout();

                }
            }
            else  // 初始化，没有Emap.json的情况
            {
                // First run: a single root map node is created and saved at once, so the file
                // exists on the next load.
                if (null == StartNode)
                {
                    StartNode = new ObservableCollection<MTree>();
                }
                else
                {
                    StartNode.Clear();
                }
                this.StartNode.Add(new MTree(true, null, "Google Map", Visibility.Visible));
                EmapTree.ItemsSource = this.StartNode;
                SaveTree();
            }
            // Icons shown on the canvas belong to the tree read before: they go. A page already
            // loaded shows its markers: it loads again and registers the root's markers anew
            // (AddMarkersFormJSON).
            ViewConfig.Instance.EmapCanvas.Children.Clear();
            var webbrowser = UIFunctions.FindVisualChild<WebBrowser>(ViewConfig.Instance.EmapControl);
            if (null != webbrowser && null != webbrowser.Document)
            {
                webbrowser.Refresh();
            }
            // Virtualization is turned off again on every load path.
            EmapInitialed = true;
            System.Windows.Controls.VirtualizingStackPanel.SetIsVirtualizing(EmapTree, false);
        }

        public void CheckEmapCamExist()
        {
        }

        /// <summary>
        /// Binds each map camera to the site with its nSiteUID; cameras whose site is not found
        /// stay unbound. On a node with children, that node's own cameras are bound once per child
        /// before recursing, so every level is covered.
        /// </summary>
        public void AddEmapCams(MTree Start)
        {
            if (0 == Start.TreeChildren.Count)
            {
                foreach (var cam in Start.DisplayCamList)
                {
                    SiteInfo site = SiteManager.GetSitefromUID(cam.nSiteUID);
                    if (null != site)
                    {
                        //设置ref时enterpage调用
                        cam.SetReference(site);
                    }
                }
                return;
            }
            else
            {
                foreach (var treeChild in Start.TreeChildren.ToList())
                {
                    foreach (var cam in Start.DisplayCamList)
                    {
                        SiteInfo site = SiteManager.GetSitefromUID(cam.nSiteUID);
                        if (null != site)
                        {
                            cam.SetReference(site);
                        }
                    }
                    AddEmapCams(treeChild);
                }
            }
        }
        /// <summary>
        /// 添加地图（bitmap）将填入StartNode节点中
        /// </summary>
        /// <param name="pPath">地图位置</param>
        /// <param name="TName">地图名称</param>
        public void AddMapToTreeView(string pPath, string TName)
        {
            // When the selection is not a map, or is the root map, a marker is added through the
            // page script addmarkerFromCsharp. If no browser is found or the script call throws,
            // the map is added as a child of the selected node instead, and that only happens when
            // a map node is selected.
            if (!(EmapTree.SelectedItem is MTree) || (EmapTree.SelectedItem as MTree).IsGoogleMap)
            {
                var webbrowser = UIFunctions.FindVisualChild<WebBrowser>(ViewConfig.Instance.EmapControl);
                try
                {
                    var param = new object[] { pPath, TName };
                    webbrowser.InvokeScript("addmarkerFromCsharp", param);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);

                    MTree mtree = EmapTree.SelectedItem as MTree;
                    if (null != mtree)
                    {
                        MTree temp = new MTree(false, pPath, TName, Visibility.Visible);
                        mtree.TreeChildren.Add(temp);
                        if (!mtree.IsGoogleMap)
                        {
                            mtree.AddIcon(temp, true, false, false, false);
                        }
                        ShowIcons(mtree);
                    }
                }
            }
            else
            {
                // Below a picture map, the new map becomes a child node and gets an icon on its
                // parent, which is then redrawn.
                MTree mt = EmapTree.SelectedItem as MTree;
                MTree temp = new MTree(false, pPath, TName, Visibility.Visible);
                mt.TreeChildren.Add(temp);
                if (!mt.IsGoogleMap)
                {
                    mt.AddIcon(temp, true, false, false, false);
                }
                ShowIcons(mt);
            }
            // Saved in every case, including when the script added the marker.
            SaveTree();
        }

        /// <summary>
        /// Shows the video grid again and hides both map views. It does nothing while the main
        /// window is hidden or collapsed, or before the map control and grid exist.
        /// </summary>
        private void NormalRB_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewConfig.Instance.EmapControl == null || ViewConfig.Instance.pDisPlayGrid == null)
            {
                return;
            }
            if((System.Windows.Application.Current.MainWindow as MainWindow).Visibility == System.Windows.Visibility.Hidden || (System.Windows.Application.Current.MainWindow as MainWindow).Visibility == System.Windows.Visibility.Collapsed)
            {
                return;
            }
            ViewConfig.Instance.EmapControl.Visibility = System.Windows.Visibility.Collapsed;
            ViewConfig.Instance.EmapPicView.Visibility = System.Windows.Visibility.Collapsed;
            ViewConfig.Instance.pDisPlayGrid.Visibility = System.Windows.Visibility.Visible;
        }
        private void EmapRB_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewConfig.Instance.EmapControl == null)
            {
                return;
            }
            // Shows the map side. A picture map shows the picture view; the root map or no map
            // selection shows the browser control. The video grid is hidden.
            ViewConfig.Instance.EmapControl.Visibility = System.Windows.Visibility.Visible;
            if (null != EmapTree && EmapTree.SelectedItem is MTree)
            {
                var object_data = EmapTree.SelectedItem as MTree;
                if (!object_data.IsGoogleMap)
                {
                    ViewConfig.Instance.EmapControl.Visibility = System.Windows.Visibility.Collapsed;
                    ViewConfig.Instance.EmapPicView.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ViewConfig.Instance.EmapControl.Visibility = System.Windows.Visibility.Visible;
                }
            }
            ViewConfig.Instance.pDisPlayGrid.Visibility = System.Windows.Visibility.Collapsed;
            // Removed first, so repeated switches keep one subscription.
            ViewConfig.Instance.EmapCanvas.SizeChanged -= EmapCanvas_SizeChanged;
            ViewConfig.Instance.EmapCanvas.SizeChanged += EmapCanvas_SizeChanged;
            // Add, edit and delete are enabled only for accounts with setup rights.
            EnableEmapComponent(UserManagement.Instance.CurrentAccount.Setup);
        }

        private void EmapAddComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo works as a menu. Index 1 opens map setup. Index 2 opens add camera, but
            // only on a picture map. Index 0 does nothing.
            ComboBox t = sender as ComboBox;
            switch (t.SelectedIndex)
            {
                case 0:
                    break;
                case 1:
                    ShowMapSetupWindow(null, null);
                    break;
                case 2:
                    {
                        if (EmapTree.SelectedItem is MTree && !(EmapTree.SelectedItem as MTree).IsGoogleMap)
                            ShowAddCameraWindow(null, null);
                        break;
                    }
            }
            // Going back to index 0 lets the same entry be chosen again. The change this causes
            // lands in case 0 and does nothing.
            t.SelectedIndex = 0;
        }

        private void ShowMapSetupWindow(object sender, RoutedEventArgs e)
        {
            MapSetupWindow mSetup = new MapSetupWindow();
            mSetup.Show();
        }

        private void ShowAddCameraWindow(object sender, RoutedEventArgs e)
        {
            AddCameraWindow mSetup = new AddCameraWindow();
            mSetup.Show();
        }

        /// <summary>
        /// Shows the chosen map. The root map brings up the browser control. A picture map loads
        /// its image into the picture view and draws its icons. The selection is stored as
        /// CurrentSelectedTreeElement.
        /// </summary>
        private void EmapTree_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            if (null == StartNode || 0 == StartNode.Count)
            {
                return;
            }
            if (EmapTree.SelectedItem is MTree)
            {
                var object_data = EmapTree.SelectedItem as MTree;

                if (object_data.IsGoogleMap)
                {
                    if (ViewConfig.Instance.EmapControl.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        ViewConfig.Instance.EmapControl.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (System.Windows.Visibility.Visible == ViewConfig.Instance.EmapPicView.Visibility)
                    {
                        ViewConfig.Instance.EmapPicView.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    this.EnableEmapComponent(UserManagement.Instance.CurrentAccount.Setup);
                }
                else
                {
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the file is not held open
                    // afterwards.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.UriSource = new Uri(object_data.PicPath, UriKind.RelativeOrAbsolute);
                    img.EndInit();
                    Image temp = new Image();
                    temp.Source = img;
                    // The picture view's child is taken to be a Grid whose first child is the
                    // Viewbox that shows the map.
                    Viewbox viewBox = ((ViewConfig.Instance.EmapPicView.Child as Grid).Children[0] as Viewbox);
                    viewBox.Child = temp;
                    ViewConfig.Instance.EmapPicView.Visibility = System.Windows.Visibility.Visible;
                    ViewConfig.Instance.EmapControl.Visibility = System.Windows.Visibility.Collapsed;
                    // Icons from the previous map are removed before this map's icons are drawn.
                    ViewConfig.Instance.EmapCanvas.Children.Clear();
                    ShowIcons(object_data);
                    this.EnableEmapComponent(UserManagement.Instance.CurrentAccount.Setup);
                }
            }
            CurrentSelectedTreeElement = EmapTree.SelectedItem;
            e.Handled = true;
        }

        /// <summary>
        /// Deletes the selected map or camera and saves the tree. The root map cannot be deleted.
        /// For a map, its parent is found first, the parent's icon for it is removed, and then the
        /// node is cut from the tree.
        /// </summary>
        private void EmapDelete_Click(object sender, RoutedEventArgs e)
        {
            if (EmapTree.SelectedItem is MTree)
            {
                if ((EmapTree.SelectedItem as MTree).IsGoogleMap)
                {
                    return;
                }
                MTree mtemp = EmapTree.SelectedItem as MTree;
                // Leaves the parent of the selected map in CurrentSelectedTreeElement. MTreeFlag
                // is reset afterwards for the next search.
                GetEmapTreeViewItemParent(this.StartNode[0], EmapTree.SelectedItem as MTree);
                MTreeFlag = false;
                if ((CurrentSelectedTreeElement as MTree).IsGoogleMap)
                {
                    // When the parent is the root Google map, its thumb map is emptied, and the
                    // page deletes the marker and registers the remaining ones again.
                    this.DictTreeIconThumb[CurrentSelectedTreeElement as MTree].Clear();
                    // Ends up as the name of the matching icon's child map. It is passed to the
                    // page's DeleteMarker.
                    object Attribute = new object();
                    foreach (MapIcon mi2 in (CurrentSelectedTreeElement as MTree).IconElements)
                    {
                        if (mi2.child.TreeViewName == mtemp.TreeViewName && mi2.child.PicPath == mtemp.PicPath)
                        {
                            Attribute = mi2.child.TreeViewName;
                        }
                    }
                    // On the Google map branch, icons are always stored on StartNode[0], so the
                    // entry is looked up by name and picture path. It goes before DeleteMarker,
                    // whose page registers the remaining icons again (AddMarkersFormJSON).
                    this.StartNode[0].IconElements.Remove(this.StartNode[0].IconElements.FirstOrDefault(r => r.child.TreeViewName == mtemp.TreeViewName && r.child.PicPath == mtemp.PicPath));
                    var webbrowser = UIFunctions.FindVisualChild<WebBrowser>(ViewConfig.Instance.EmapControl);
                    try
                    {
                        webbrowser.InvokeScript("DeleteMarker", Attribute);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("DeleteMarker failed");
                    }
                }
                else
                {
                    // Below a picture map, the deleted node's own Thumb map is dropped, and the
                    // parent's icon pointing at a child with the same name and picture path is
                    // removed.
                    this.DictTreeIconThumb.Remove(mtemp);
                    (CurrentSelectedTreeElement as MTree).IconElements.Remove((CurrentSelectedTreeElement as MTree).IconElements.FirstOrDefault(r => r.child != null && r.child.TreeViewName == mtemp.TreeViewName && r.child.PicPath == mtemp.PicPath));
                }
                // Search always starts at the first top-level node. MTreeFlag is reset after the
                // delete.
                DeleteNode(((EmapTree.ItemsSource as ObservableCollection<MTree>)[0]), EmapTree.SelectedItem as MTree);
            }
            if (EmapTree.SelectedItem is CameraData)
            {
                DeleteNode(((EmapTree.ItemsSource as ObservableCollection<MTree>)[0]), EmapTree.SelectedItem as CameraData);
            }
            MTreeFlag = false;
            SaveTree();
        }

        /// <summary>
        /// Finds the node itself and removes it from the parent held in otemp, so another map with
        /// the same name stays. MTreeFlag stops the walk once something is removed, and callers
        /// must reset it to false before the next search.
        /// </summary>
        private void DeleteNode(MTree Start, MTree delete)
        {
            if (Start == delete)
            {
                (otemp as MTree).TreeChildren.Remove(Start);
                otemp = null;
                MTreeFlag = true;
                return;
            }
            else
            {
                // A copy of the children is iterated, because a match removes a child from its
                // parent during the walk. The parent is stored in otemp before each descent.
                foreach (var treeChild in Start.TreeChildren.ToList())
                {
                    if (!MTreeFlag)
                    {
                        otemp = Start;
                        DeleteNode(treeChild, delete);
                    }
                    else
                    {
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Depth-first search for the first node that holds the camera. The camera, its icon, and
        /// the canvas elements for that icon (its display content and its Thumb) are removed, then
        /// MTreeFlag is set so the walk stops.
        /// </summary>
        private void DeleteNode(MTree Start, CameraData delete)
        {
            if (Start.DisplayCamList.Contains(delete))
            {
                Start.DisplayCamList.Remove(delete);
                // A camera's pop-up points its icon at the view's camera of the same name
                // (MapIcon.SetCam), so the icon is found by that name too.
                var Icon = Start.IconElements.FirstOrDefault(x => x.cam == delete || (x.cam != null && x.cam.EmapShowingName == delete.EmapShowingName));
                // Matching elements are collected first and removed after the loop. Removing them
                // while indexing through the canvas children would skip elements.
                List<object> temp = new List<object>();
                for (int i = 0; i < ViewConfig.Instance.EmapCanvas.Children.Count; i++)
                {
                    var o = ViewConfig.Instance.EmapCanvas.Children[i];
                    if (o is DisplayContent && (o as DisplayContent) == Icon.GetEmapDC())
                    {
                        temp.Add(o);
                    }
                    // The canvas may show another map, whose Thumbs are not in Start's dictionary
                    // (or Start has none yet): those are left alone.
                    if (o is Thumb && this.DictTreeIconThumb.ContainsKey(Start) && this.DictTreeIconThumb[Start].ContainsKey(o as Thumb) && this.DictTreeIconThumb[Start][o as Thumb] == Icon)
                    {
                        temp.Add(o);
                        this.DictTreeIconThumb[Start].Remove(o as Thumb);
                    }
                }

                foreach (var element in temp)
                {
                    ViewConfig.Instance.EmapCanvas.Children.Remove(element as UIElement);
                }
                // The icon goes last, after the canvas lookups that needed it.
                Start.IconElements.Remove(Icon);
                MTreeFlag = true;
                return;
            }
            foreach (var treeChild in Start.TreeChildren.ToList())
            {
                if (!MTreeFlag)
                {
                    DeleteNode(treeChild, delete);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// This event will use to disable some propertys when user non-administrator.
        /// </summary>
        /// <param name="sender">sender object, usually it is TextBlock object.</param>
        /// <param name="e">The ContextMenuEventArgs object.</param>
        private void Map_ContexMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (false == UserManagement.Instance.CurrentAccount.Setup)
            {
                (sender as FrameworkElement).ContextMenu = null;
            }

            //记录外部Grid被右击的'真实入口'
            if (sender is TextBlock)
            {
                //In this way, can we identify *who* is the writer of CurrentSelectedTreeElement
                CurrentSelectedTreeElement = (sender as TextBlock).DataContext as MTree;
            }

            if (sender is WrapPanel)
            {
                CurrentSelectedTreeElement = (sender as WrapPanel).DataContext as CameraData;
            }
        }

        /// <summary>
        /// adapt to the change of canvas size
        /// </summary>
        public void EmapCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skips the first layout, where the previous size is zero and the ratio would divide
            // by zero. It also skips when the normal video view is chosen.
            if (StartNode == null || e.PreviousSize.Width == 0 || e.PreviousSize.Height == 0 || NormalRB.IsChecked == true)
            {
                return;
            }
            // Positions scale by the size ratio. Example: a width change from 800 to 1000 gives
            // 1.25, so an icon at X 200 moves to 250. Every map is scaled from the root, then the
            // selected map is redrawn.
            double Xportion = e.NewSize.Width / e.PreviousSize.Width, Yportion = e.NewSize.Height / e.PreviousSize.Height;
            this.ChangeIconPosition(StartNode[0], Xportion, Yportion);
            ShowIcons(EmapTree.SelectedItem as MTree);
        }

        /// <summary>
        /// Scales every icon in the subtree in place, each node's icons once.
        /// </summary>
        public void ChangeIconPosition(MTree Start, double Xportion, double Yportion)
        {
            // Positions are stored on the icons, so maps that are not shown stay in step for when
            // they are next drawn.
            foreach (var icon in Start.IconElements)
            {
                icon.X = icon.X * Xportion;
                icon.Y = icon.Y * Yportion;
            }
            foreach (var treeChild in Start.TreeChildren.ToList())
            {
                ChangeIconPosition(treeChild, Xportion, Yportion);
            }
        }

        /// <summary>
        /// for a specific MTree,add all icons for it, and give its icons addition thumbnail
        /// </summary>
        /// <param name="mt">the target MTree</param>
        public void ShowIcons(MTree mt)
        {
            // Clears the whole canvas and this node's Thumb map, then adds one Thumb per icon.
            // Size, style and double-click handling follow the icon's kind, and the kinds are
            // checked in turn, so a later kind sets the size and style last.
            if (null == mt)
            {
                return;
            }
            ViewConfig.Instance.EmapCanvas.Children.Clear();
            if (this.DictTreeIconThumb.ContainsKey(mt))
            {
                this.DictTreeIconThumb[mt].Clear();
            }
            else
            {
                Dictionary<Thumb, MapIcon> tempDictIconThumb = new Dictionary<Thumb, MapIcon>();
                this.DictTreeIconThumb.Add(mt, tempDictIconThumb);
            }
            foreach (MapIcon c in mt.IconElements)
            {
                Thumb tb = new Thumb();
                if (c.IsMarker == true)
                {
                    tb.Width = tb.MaxWidth = 35;
                    tb.Height = tb.MaxHeight = 45;
                    tb.Style = (Style)Application.Current.FindResource("MarkerThumbTemplate");
                    tb.MouseEnter += ShowThumbnail;
                    tb.MouseDoubleClick += Marker_DoubleClcik;
                }
                if (c.IsIPcam == true)
                {
                    tb.Width = tb.MaxWidth = 75;
                    tb.Height = tb.MaxHeight = 35;
                    tb.MouseDoubleClick += Marker_DoubleClcik;
                    tb.Style = (Style)Application.Current.FindResource("IPCamThumbTemplate");
                }
                if (c.IsFishEye == true)
                {
                    // Fish-eye thumbs start at 200 by 200 and cannot shrink below 50.
                    tb.Width = 200;
                    tb.Height = 200;
                    tb.MinWidth = 50;
                    tb.MinHeight = 50;
                    tb.MouseDoubleClick += Marker_DoubleClcik;
                    tb.Style = (Style)Application.Current.FindResource("FishEyeThumbTemplate");
                }
                // Every thumb can be dragged, whatever its kind.
                tb.DragDelta += MoveThumb_DragDelta;
                tb.DragCompleted += MoveThumb_DragComplete;
                ViewConfig.Instance.EmapCanvas.Children.Add(tb);
                Canvas.SetLeft(tb, c.X);
                Canvas.SetTop(tb, c.Y);
                // Live content shown earlier is placed again. It sits 15 and 30 pixels off for an
                // IP camera, and at three quarters of the thumb size for a fish-eye, which is 150
                // for a 200 thumb.
                if (c.WithDisplayContent)
                {
                    DisplayContent pdisp = c.GetEmapDC();
                    if (null != pdisp)
                    {
                        ViewConfig.Instance.EmapCanvas.Children.Add(pdisp);
                        if (c.IsIPcam)
                        {
                            Canvas.SetLeft(pdisp, c.X + 15);
                            Canvas.SetTop(pdisp, c.Y + 30);
                        }
                        if (c.IsFishEye)
                        {
                            Canvas.SetLeft(pdisp, Canvas.GetLeft(tb) + tb.Width * 3 / 4);
                            Canvas.SetTop(pdisp, Canvas.GetTop(tb) + tb.Height * 3 / 4);
                        }
                    }
                }
                // Registered so that drag, hover and double-click handlers can find the icon from
                // its Thumb.
                this.DictTreeIconThumb[mt].Add(tb, c);
            }
        }

        /// <summary>
        /// For a map, the map itself becomes the current element. For a camera, Start's descendants
        /// are searched, and a child holding the camera becomes the current element and sets
        /// MTreeFlag. Start itself is not checked, and callers reset the flag.
        /// </summary>
        public void GetTreeSelectedItem(MTree Start, object obj)
        {
            if (obj is MTree)
            {
                CurrentSelectedTreeElement = obj as MTree;
            }
            // 先判断MTree中是否包含目标camera，然后再对child遍历
            if (obj is CameraData)
            {
                foreach (var treeChild in Start.TreeChildren.ToList())
                {
                    if ((treeChild.DisplayCamList).Contains<object>(obj))
                    {
                        MTreeFlag = true;
                        CurrentSelectedTreeElement = treeChild;
                    }
                    if (!MTreeFlag)
                    {
                        GetTreeSelectedItem(treeChild, obj);
                    }
                }
            }
        }

        /// <summary>
        /// Like GetTreeSelectedItem for cameras, but the walk returns on the first child that holds
        /// the camera.
        /// </summary>
        public void GetCamParent(MTree Start, CameraData cam)
        {
            // 先判断MTree中是否包含目标camera，然后再对child遍历
            if (0 == Start.TreeChildren.Count)
            {
                return;
            }
            foreach (var treeChild in Start.TreeChildren.ToList())
            {
                if ((treeChild.DisplayCamList).Contains(cam))
                {
                    MTreeFlag = true;
                    CurrentSelectedTreeElement = treeChild;
                    return;
                }
                if (!MTreeFlag)
                {
                    GetCamParent(treeChild, cam);
                }
            }
        }

        /// <summary>
        /// Finds the direct parent of child. A child directly under the Google map root gives the
        /// root. Otherwise the search recurses and stops on the first match, leaving MTreeFlag set.
        /// </summary>
        public void GetEmapTreeViewItemParent(MTree Start, MTree child)
        {
            if (0 == Start.TreeChildren.Count)
            {
                return;
            }
            if (Start.IsGoogleMap)//IsGoogle为NULL的话包含了所有对非地图的判定 
            {
                if (Start.TreeChildren.Contains(child))
                {
                    CurrentSelectedTreeElement = Start;
                    return;
                }
            }
            foreach (MTree treeChild in Start.TreeChildren.ToList())
            {
                if (treeChild.TreeChildren.Contains(child))
                {
                    MTreeFlag = true;
                    CurrentSelectedTreeElement = treeChild;
                    return;
                }
                if (!MTreeFlag)
                {
                    GetEmapTreeViewItemParent(treeChild, child);
                }
            }
        }

        public void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The thumb follows each drag step. Its display content, if any, moves by the same
            // step.
            Point offset = new Point(e.HorizontalChange, e.VerticalChange);
            Thumb tb = sender as Thumb;
            Canvas.SetLeft(tb, Canvas.GetLeft(tb) + offset.X);
            Canvas.SetTop(tb, Canvas.GetTop(tb) + offset.Y);
            if (null == dragKEY)
            {
                // The owning map node is found once per drag: either the selected map, or the map
                // holding the selected camera. The drag does nothing when none is found.
                GetTreeSelectedItem(this.StartNode[0], EmapTree.SelectedItem);
                dragKEY = CurrentSelectedTreeElement as MTree;
                if (dragKEY == null)
                {
                    return;
                }
            }
            if (this.DictTreeIconThumb[dragKEY][tb].WithDisplayContent)
            {
                DisplayContent pdisp = this.DictTreeIconThumb[dragKEY][tb].GetEmapDC();
                if (null == pdisp)
                {
                    return;
                }
                Canvas.SetLeft(pdisp, Canvas.GetLeft(pdisp) + offset.X);
                Canvas.SetTop(pdisp, Canvas.GetTop(pdisp) + offset.Y);
            }
            // Reset for the next search.
            MTreeFlag = false;
        }

        public void MoveThumb_DragComplete(object sender, DragCompletedEventArgs e)
        {
            if (null == dragKEY)
            {
                return;
            }
            // DragCompleted reports the total change since the drag started. It is added once to
            // the icon's stored position, and the tree is saved.
            Point offset = new Point(e.HorizontalChange, e.VerticalChange);
            Thumb th = sender as Thumb;
            MapIcon mt = this.DictTreeIconThumb[dragKEY][th];
            mt.X += offset.X;
            mt.Y += offset.Y;
            this.DictTreeIconThumb[dragKEY][th] = mt;
            dragKEY = null;
            SaveTree();
        }

        /// <summary>
        /// On hover, a marker gets its child map's picture as a tooltip. The Thumb must be
        /// registered under the current map.
        /// </summary>
        public void ShowThumbnail(object sender, MouseEventArgs e)
        {
            Thumb temp = sender as Thumb;
            GetTreeSelectedItem(this.StartNode[0], EmapTree.SelectedItem);
            if (null == CurrentSelectedTreeElement)
            {
                return;
            }
            MapIcon Icon = this.DictTreeIconThumb[CurrentSelectedTreeElement as MTree][temp];
            if (Icon.IsMarker)
            {
                temp.ToolTip = this.CreateATyhumbnail(Icon.child.PicPath);
            }
            MTreeFlag = false;
        }

        public void DestroyThumbnail(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The image is decoded at thumbnail size and read fully on load.
        /// </summary>
        public Image CreateATyhumbnail(string path)
        {
            Image temp = new Image();
            temp.Width = this.ThumbNailWidth;
            temp.Height = this.ThumbNailHeight;
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            img.DecodePixelWidth = this.ThumbNailWidth;
            img.DecodePixelHeight = this.ThumbNailHeight;
            img.EndInit();
            temp.Source = img;
            return temp;
        }

        /// <summary>
        /// On an IP camera or fish-eye icon, toggles a live sub-stream pane beside the icon: it is
        /// created on first use, later hidden or shown again, and played again when shown. On a
        /// marker icon, the tree selection moves to the child map the marker points at.
        /// </summary>
        public void Marker_DoubleClcik(object sender, MouseEventArgs e)
        {
            Thumb TB = sender as Thumb;
            GetTreeSelectedItem(this.StartNode[0], EmapTree.SelectedItem);
            var curSelMTree = CurrentSelectedTreeElement as MTree;
            MapIcon MI = this.DictTreeIconThumb[curSelMTree][TB];
            MTreeFlag = false;
            // Creates a 200 by 150 display pane, attaches it to the icon and the canvas, and
            // places it beside the thumb. It then points the icon at the view's camera of the same
            // name and plays that camera's sub stream.
            Action action = () => {
                DisplayContent newContent = new DisplayContent(ViewConfig.Instance.pDisPlayGrid);
                newContent.Width = 200;
                newContent.Height = 150;
                MI.SetEmapDC(newContent);
                ViewConfig.Instance.EmapCanvas.Children.Add(newContent);
                if (MI.IsIPcam)
                {
                    Canvas.SetLeft(newContent, Canvas.GetLeft(TB) + 15);
                    Canvas.SetTop(newContent, Canvas.GetTop(TB) + 30);
                }
                if (MI.IsFishEye)
                {
                    Canvas.SetLeft(newContent, Canvas.GetLeft(TB) + TB.ActualWidth * 3 / 4);
                    Canvas.SetTop(newContent, Canvas.GetTop(TB) + TB.ActualHeight * 3 / 4);
                }

                MI.SetCam(MI.cam.EmapShowingName);
                MI.cam.SetReference(MI.cam.GetCamSiteInfo(), newContent, true);
                MI.cam.Play(CMSSDK.STREAM_TYPE.STREAM_SUB, CMSSDK.STREAM_TYPE.STREAM_SUB);
            };
            if (MI.IsIPcam || MI.IsFishEye)
            {
                DisplayContent dc = null;
                dc = MI.GetEmapDC();
                switch (MI.WithDisplayContent)
                {
                    // The first double-click creates the pane if none exists and marks the icon as
                    // having one.
                    case false:
                        if (null == dc)
                        {
                            action();
                        }
                        MI.WithDisplayContent = true;
                        break;
                    case true:
                        // When the icon is marked but has lost its pane, a new pane is built.
                        // Otherwise the pane's visibility is toggled, and it is placed again
                        // beside the thumb.
                        if (null == dc)
                        {
                            action();
                            break;
                        }
                        if (Visibility.Visible == dc.Visibility)
                        {
                            dc.Visibility = Visibility.Collapsed;
                        }
                        else if (System.Windows.Visibility.Collapsed == dc.Visibility)
                        {
                            dc.Visibility = Visibility.Visible;
                            MI.SetCam(MI.cam.EmapShowingName);
                            MI.cam.SetReference(MI.cam.GetCamSiteInfo(), dc, true);
                            MI.cam.Play(CMSSDK.STREAM_TYPE.STREAM_SUB, CMSSDK.STREAM_TYPE.STREAM_SUB);
                        }
                        if (MI.IsIPcam)
                        {
                            Canvas.SetLeft(dc, Canvas.GetLeft(TB) + 15);
                            Canvas.SetTop(dc, Canvas.GetTop(TB) + 30);
                        }
                        if (MI.IsFishEye)
                        {
                            Canvas.SetLeft(dc, Canvas.GetLeft(TB) + TB.ActualWidth * 3 / 4);
                            Canvas.SetTop(dc, Canvas.GetTop(TB) + TB.ActualHeight * 3 / 4);
                        }
                        break;
                }
            }
            if (MI.IsMarker)
            {
                // Markers are matched by name and picture path, so a map read from JSON still
                // finds its node.
                SetTreeItemSelected(EmapTree, EmapTree, MI.child);
            }
        }

        /// <summary>
        /// 这是在局部layout变化后重新调用更新视图的语句
        /// ItemsControl
        /// 提供一个可显示任意数据集合的控件
        /// 尝试下列方式之一对项进行样式设置 : 
        /// 1. 直接添加 Items。
        ///  2. 设置 ItemsSource 属性以绑定到基础数据。
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        public void SetTreeItemSelected(ItemsControl parent, object child)
        {
            // UpdateLayout makes pending containers exist first. A direct match is focused and
            // selected. Otherwise every child container is searched in turn.
            if (parent == null)
                return;
            if (child == null)
                return;
            parent.UpdateLayout();
            TreeViewItem item = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
            if (null != item)
            {
                item.Focus();
                item.IsSelected = true;
                return;
            }
            else
            {
                if (parent.Items.Count > 0)
                {
                    foreach (object childItem in parent.Items)
                    {
                        ItemsControl childControl = parent.ItemContainerGenerator.ContainerFromItem(childItem) as ItemsControl;
                        SetTreeItemSelected(childControl, child);
                    }
                }
            }
        }
        public void SetTreeItemSelected(System.Windows.Controls.TreeView treeView, ItemsControl parentControl, object itemToSelect)
        {
            if (parentControl == null)
                return;
            if (itemToSelect == null)
                return;
            // Walks the tree and selects the first item whose map has the same name and picture
            // path as itemToSelect. Each non-matching item is expanded and laid out so its
            // children's containers exist. The walk stops at the first item that is not an MTree.
            foreach (var childItem in parentControl.Items)
            {
                TreeViewItem treeViewItem = parentControl.ItemContainerGenerator.ContainerFromItem(childItem) as TreeViewItem;
                MTree m1 = childItem as MTree;
                MTree m2 = itemToSelect as MTree;
                if (null == m1)
                {
                    return;
                }
                if (m1.TreeViewName == m2.TreeViewName && m1.PicPath == m2.PicPath)
                {
                    treeViewItem.IsSelected = true;
                    treeViewItem.Focus();
                    return;
                }
                else
                {
                    treeViewItem.IsExpanded = true;
                    treeView.UpdateLayout();
                    SetTreeItemSelected(treeView, treeViewItem, itemToSelect);
                }

            }
        }

        private void EmapEdit(object sender, RoutedEventArgs e)
        {
            // Opens the map editor for a picture map, or the camera window for a camera, whichever
            // was last recorded as the current element.
            if (CurrentSelectedTreeElement is MTree && !(CurrentSelectedTreeElement as MTree).IsGoogleMap)
            {
                MapEditWindow mEdit = new MapEditWindow();
                mEdit.Show();
            }
            if (CurrentSelectedTreeElement is CameraData)
            {
                AddCameraWindow aCamera = new AddCameraWindow();
                aCamera.Show();
            }
        }

        /// <summary>
        /// Add, edit and delete all follow the same flag.
        /// </summary>
        public void EnableEmapComponent(bool Enb)
        {
            EmapAddComboBox.IsEnabled = Enb;
            EmapEditButton.IsEnabled = Enb;
            EmapDeleteButton.IsEnabled = Enb;
        }
        #endregion

    }

}
