/*
 * Static helpers for the WPF UI. They walk the visual tree, find controls inside applied templates
 * by part name or child position, show a modal warning box, build layout grids of unit cells,
 * select tree items by matching names, fill the layout combo box with localized labels, and decode
 * XOR-plus-Base64 strings. Several helpers reach shared state through ViewConfig.Instance and the
 * application's main window. They therefore only work once those windows and their templates
 * exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace VMS.CustomizeUtility
{
    using VMS.ChromeTab;
    using VMS.TabItems.LiveView;
    using VMS.TabItems.LoginPage;
    class UIFunctions
    {
        /// <summary>
        /// The search is depth-first: each child is tested, and if it does not match, its whole
        /// subtree is searched before the next sibling. The first match in tree order is returned,
        /// or null when nothing under parent matches. The parent itself is never tested.
        /// </summary>
        public static TargetType FindVisualChild<TargetType>(DependencyObject parent) where TargetType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child != null && child is TargetType)
                {
                    return (TargetType)child;
                }
                else
                {
                    TargetType childOfChild = FindVisualChild<TargetType>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        public static TargetType FindVisualParent<TargetType>(DependencyObject child) where TargetType : DependencyObject
        {
            // Walks up one parent at a time and returns the nearest ancestor of the type, never
            // child itself. Returns null once the root is passed.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent != null)
            {
                if (parent is TargetType) { return (TargetType)parent; }
                return FindVisualParent<TargetType>(parent);
            }
            else
            { return null; }
        }
        public static void WarningWindow(string msg)
        {
            // Blocks until the user closes the box. The icon grid is hidden and the button row is
            // centred.
            CustomizeMessageBox messageBox = new CustomizeMessageBox("Icon.ico", null)
            {
                ImageIconGrid = { Visibility = System.Windows.Visibility.Collapsed },
                ButtonPanel = { HorizontalAlignment = System.Windows.HorizontalAlignment.Center },
                OkButton = { Width = 90 },
                MessageText = { Text = msg }
            };
            messageBox.ShowDialog();
        }
        public static ComboBox FindPageCombo()
        {
            ControlTemplate toolbartemplate = ViewConfig.Instance.pDisPlayGrid.splitToolbar.Template;
            // The panel is looked up by its template part name in the split toolbar. The combo box
            // is then taken by its fixed position 18 among the panel's children, and the as cast
            // gives null if that child is another kind of control.
            ToolBarPanel toolBarPanel = (ToolBarPanel)toolbartemplate.FindName("PART_ToolBarPanel", ViewConfig.Instance.pDisPlayGrid.splitToolbar);
            // Null when the template has not been applied or the panel has no child at position 18.
            if (toolBarPanel == null || toolBarPanel.Children.Count <= 18)
            { return null; }
            ComboBox combobox = toolBarPanel.Children[18] as ComboBox;
            return combobox;
        }
        public static TextBlock FindAccountTB()
        {
            // The path to the account text runs from the main window to the tab control template's
            // ButtonsPanel, then to its first child as a LoginControl, then to the LoginToggle
            // inside it, and finally to the AccountTB part of that toggle's template. Returns null
            // when the first child is not a LoginControl.
            MainWindow mainW = System.Windows.Application.Current.MainWindow as MainWindow;
            ChromeTabControl chromeTabControl = mainW.ChromeTabControl;
            ControlTemplate tabTemplate = chromeTabControl.Template;
            StackPanel btnPanel = tabTemplate.FindName("ButtonsPanel", chromeTabControl) as StackPanel;
            LoginControl loginControl = btnPanel.Children[0] as LoginControl;
            if (loginControl != null)
            {
                ToggleButton loginToggle = loginControl.FindName("LoginToggle") as ToggleButton;
                TextBlock accountTB = loginToggle.Template.FindName("AccountTB", loginToggle) as TextBlock;
                return accountTB;
            }
            return null;
        }
        public static DisplayGrid.SplitSpan CreateSplitSpan(DisplayGrid.eSpiltMode E, string _name = "New Layout")
        {
            DisplayGrid.SplitSpan splitS = new DisplayGrid.SplitSpan();
            // A null name keeps whatever default SplitSpan gives name.
            if (_name != null)
                splitS.name = _name;
            splitS.span = new System.Collections.Generic.List<Rect>();
            // The enum's numeric value is taken as the cell count of a square grid, with the side
            // truncated to an integer. A value of 9 gives 3 by 3, and a value of 10 also gives 3
            // by 3. split_132 is the exception, with 11 rows and 12 columns for 132 cells.
            if (E == DisplayGrid.eSpiltMode.split_132)
            { splitS.row = 11; splitS.column = 12; }
            else
            { splitS.row = (int)Math.Sqrt((int)E); splitS.column = (int)Math.Sqrt((int)E); }
            // Cells are added row by row as unit rectangles at x = column, y = row. For a 2 by 2
            // grid the order is (0,0), (1,0), (0,1), (1,1).
            for (int row = 0; row < splitS.row; row++)
            {
                for (int col = 0; col < splitS.column; col++)
                {
                    Rect rect = new Rect(col, row, 1, 1);
                    splitS.span.Add(rect);
                }
            }
            return splitS;
        }
        /// <summary>
        /// Searches the tree's items recursively. An item matches when both are MTree with equal
        /// TreeViewName and PicPath, or both are View with equal ViewName. The match is then
        /// selected and focused.
        /// </summary>
        public static void SetTreeItemSelected<T>(TreeView treeView, ItemsControl parentControl, object itemToSelect)
        {
            if (parentControl == null || itemToSelect == null)
                return;
            foreach (var item in parentControl.Items)
            {
                // The container exists only once the item has been generated. This is why each
                // non-matching node is expanded and the layout updated before recursing into it.
                var treeViewItem = parentControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                // if the type of element in the tree matches the element we want
                var objToCast = (T)item;
                var objItemToSelect = (T)itemToSelect;
                // A null item ends the search at this level.
                if (objToCast == null) //we got null ref so get out
                    return;
                if (typeof(T) == typeof(VMS.TabItems.LiveView.MTree))
                {
                    VMS.TabItems.LiveView.MTree aToCast = objToCast as VMS.TabItems.LiveView.MTree;
                    VMS.TabItems.LiveView.MTree aItemToSelect = objItemToSelect as VMS.TabItems.LiveView.MTree;
                    if (aToCast.TreeViewName == aItemToSelect.TreeViewName && aToCast.PicPath == aItemToSelect.PicPath)
                    {
                        treeViewItem.IsSelected = true;
                        treeViewItem.Focus();
                        // This break ends only this level's loop; callers higher in the recursion
                        // keep iterating over their remaining siblings.
                        break;
                    }
                }
                if (typeof(T) == typeof(VMS.TabItems.LiveView.View))
                {
                    VMS.TabItems.LiveView.View aToCast = objToCast as VMS.TabItems.LiveView.View;
                    VMS.TabItems.LiveView.View aItemToSelect = objItemToSelect as VMS.TabItems.LiveView.View;
                    if (aToCast.ViewName == aItemToSelect.ViewName)
                    {
                        treeViewItem.IsSelected = true;
                        treeViewItem.Focus();
                        break;
                    }
                }
                // change the isExpanded to true in order to find the sub nodes
                treeViewItem.IsExpanded = true;
                // update the layout
                treeView.UpdateLayout();
                // try to find the element in the sub nodes
                SetTreeItemSelected<T>(treeView, treeViewItem, itemToSelect);
            }
        }
        /// <summary>
        /// Returns false only for "chinese"; "en", any other value and null all return true.
        /// CreateComboboxItems uses the result to decide whether label parts are separated by
        /// spaces.
        /// </summary>
        public static bool SpaceLanguage(string Lang)// chinese spical
        {
            if (Lang == "en")
            { return true; }
            else if (Lang == "chinese")
            { return false; }
            else { return true; }
        }
        public static bool IsNumeric_1_to_5(char str)
        {
            // True only for the characters '1' through '5', compared through their string forms.
            for (int i = 1; i <= 5; i++)
            {
                if (Convert.ToString(str) == Convert.ToString(i))
                { return true; }
            }
            return false;
        }
        /// <summary>
        /// Rebuilds the combo's items from scratch as three entries (auto, custom and browse
        /// layout) that share one prefix. For camera or hybrid views, the prefix is the localized
        /// type word plus the ViewStr resource; when both flags are set, the hybrid word wins
        /// because it is assigned last. Otherwise the prefix is the name of the shown view.
        /// </summary>
        public static void CreateComboboxItems(ComboBox CB, bool bIsCamView, bool bIsHybView, string Lang = null)
        {
            CB.ItemsSource = null;
            ViewConfig Vconfig = ViewConfig.Instance;
            System.Collections.Generic.List<ComboBoxItem> temp = new System.Collections.Generic.List<ComboBoxItem>();
            bool IsSpace = SpaceLanguage(Lang);
            if (bIsCamView || bIsHybView)
            {
                string Typestring = null;
                if (bIsCamView)
                    Typestring = (string)System.Windows.Application.Current.TryFindResource("CameraStr");
                if (bIsHybView)
                    Typestring = (string)System.Windows.Application.Current.TryFindResource("HybridStr");
                // Width follows the prefix length: more than 12 characters gives 270, otherwise
                // 200. A 13-character type word therefore widens the box.
                if (Typestring.Length > 12)
                    CB.Width = 270;
                else
                    CB.Width = 200;
                // With spaces enabled, the label reads: type word, space, ViewStr, space,
                // AutoLayout. For "chinese" the same parts are joined without spaces.
                ComboBoxItem AutoItem = new ComboBoxItem()
                {
                    Content = Typestring + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("ViewStr") + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("AutoLayout"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                };
                ComboBoxItem CustomItem = new ComboBoxItem()
                {
                    Content = Typestring + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("ViewStr") + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("CustomLayout"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                };
                ComboBoxItem BrowseItem = new ComboBoxItem()
                {
                    Content = Typestring + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("ViewStr") + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("BrowseLayout"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    Visibility = Visibility.Visible
                }; ;
                temp.Add(AutoItem);
                temp.Add(CustomItem);
                temp.Add(BrowseItem);
            }
            else
            {

                // The same width rule applies, measured on the shown view's name.
                if (Vconfig.ShowedView.ViewName.Length > 12)
                    CB.Width = 270;
                else
                    CB.Width = 200;
                ComboBoxItem AutoItem = new ComboBoxItem()
                {
                    Content = Vconfig.ShowedView.ViewName + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("AutoLayout"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                };
                ComboBoxItem CustomItem = new ComboBoxItem()
                {
                    Content = Vconfig.ShowedView.ViewName + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("CustomLayout"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                };
                ComboBoxItem BrowseItem = new ComboBoxItem()
                {
                    Content = Vconfig.ShowedView.ViewName + (IsSpace ? " " : "") + (string)System.Windows.Application.Current.TryFindResource("BrowseLayout"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    Visibility = Visibility.Visible
                }; ;
                temp.Add(AutoItem);
                temp.Add(CustomItem);
                temp.Add(BrowseItem);
            }
            CB.ItemsSource = temp;
        }
        /// <summary>
        /// A button whose text ends in a digit 1 to 5 gets the CustomizedStr resource followed by
        /// that digit; a label ending in "3" becomes CustomizedStr plus "3". Other buttons keep
        /// their text.
        /// </summary>
        public static void ChangeAddSplitpanelChildrenName()
        {
            var ChildBTNs = ViewConfig.Instance.pDisPlayGrid.AddSplitSpansPanel.Children;
            string name = (string)System.Windows.Application.Current.MainWindow.FindResource("CustomizedStr");

            foreach (ToggleButton Child in ChildBTNs)
            {
                string content = (string)Child.Content;
                if (IsNumeric_1_to_5(content[content.Length - 1]))
                {
                    Child.Content = name + content[content.Length - 1];
                }
            }
        }

        /// <summary>
        /// For IP camera devices the label comes from the camera type; for any other device type it
        /// comes from the device type itself. Unlisted or unconnected types give null.
        /// </summary>
        public static string GetCamTypeString(CMSSDK.DeviceType devType, CMSSDK.CAMERA_TYPE camType)
        {
            string ret = null;
            if (devType == CMSSDK.DeviceType.IPcam)
            {
                switch (camType)
                {
                    case CMSSDK.CAMERA_TYPE.Camera: ret = "Analog Camera"; break;
                    case CMSSDK.CAMERA_TYPE.IPCamera: ret = "IP Camera"; break;
                    case CMSSDK.CAMERA_TYPE.Dome: ret = "Dome"; break;
                    case CMSSDK.CAMERA_TYPE.IPDome: ret = "IP Dome"; break;
                    case CMSSDK.CAMERA_TYPE.FishEye: ret = "Fisheye"; break;
                    case CMSSDK.CAMERA_TYPE.P_T_Z_cam: ret = "PTZ camera"; break;
                    case CMSSDK.CAMERA_TYPE.P_T_cam: ret = "PT Camera"; break;
                    case CMSSDK.CAMERA_TYPE.Z_F_cam: ret = "ZF camera"; break;
                    case CMSSDK.CAMERA_TYPE.NULL:
                    case CMSSDK.CAMERA_TYPE.NoConnectCamera:
                    default:
                        ret = null; break;
                }
            }
            else
            {
                switch (devType)
                {
                    case CMSSDK.DeviceType.DVR: ret = "DVR"; break;
                    case CMSSDK.DeviceType.NVR: ret = "NVR"; break;
                    case CMSSDK.DeviceType.VSS: ret = "VSS"; break;
                    case CMSSDK.DeviceType.ONVIF: ret = "ONVIF"; break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Flips the low eight bits of each UTF-16 character, so 'A' (0x41) becomes 0xBE. Applying
        /// it twice returns the input, so the same function encodes and decodes.
        /// </summary>
        public static string XorData(string input)
        {
            System.Text.StringBuilder strtostr = new System.Text.StringBuilder();
            for (int ch = 0; ch < input.Length; ch++)
            {
                strtostr.Append((char)(input[ch] ^ 0xff));
            }
            return strtostr.ToString();
        }
        public static string DecodeXorBase64(string input)
        {
            string retString = null;
            // The order is Base64 to bytes, bytes to text as UTF-8, then the XOR. Input that is
            // not valid Base64 makes FromBase64String throw FormatException.
            byte[] decbuff = System.Convert.FromBase64String(input);
            retString = System.Text.Encoding.UTF8.GetString(decbuff);
            retString = XorData(retString);
            return retString;
        }
    }

}
