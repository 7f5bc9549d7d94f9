/*
 * Pages a shared list of per-channel email status rows across five DataGrids of eight rows each.
 * It keeps each row's checkbox state mirrored into TabItemVMSConfig.Instance.EmailChannelChecked
 * at the same index. The arrow handlers move a one-based page number held in CurPageTB, derive the
 * zero-based curpages from it and call SetEmail_dg_ItemsSource to refill the grids. Filling hides
 * any grid left empty, which changes VisibleGrids and so TotalPages. EmailStatus_List must be
 * filled before the grids are filled or any checkbox handler runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using VMS.CustomizeUtility;
using VMS.TabItems.LiveView;

namespace VMS.TabItems.VMSConfig
{
    /// <summary>
    /// Interaction logic for EmailBox.xaml
    /// </summary>
    /// 
    public partial class EmailBox : Grid
    {
        /// <summary>
        /// Grids per page and rows per grid, so a full page holds 5 × 8 = 40 channels.
        /// </summary>
        private static int DG_count = 5;
        private static int CamInColumn = 8;
        //global vars need to be reset externally
        public static ObservableCollection<EmailBoxStaus> EmailStatus_List;

        /// <summary>
        /// Zero-based page index, kept one less than the number shown in CurPageTB.
        /// </summary>
        private int curpages;
        /// <summary>
        /// Last page number, fixed in the constructor from all five grids, and the right arrow
        /// stops there.
        /// </summary>
        private int maxpage;

        public int TotalPages
        {
            get
            {
                // With no grid visible yet, the count falls back to all five grids instead of
                // dividing by zero visible grids. For example, 100 views over 5 × 8 rows gives
                // Math.Ceiling(2.5) = 3 pages.
                if(VisibleGrids == 0)
                {
                    return (int)Math.Ceiling(MainWindow.UIViewNum/(double)(DG_count*CamInColumn));
                }
                return (int)Math.Ceiling(MainWindow.UIViewNum / (double)(VisibleGrids*CamInColumn));
            }
        }
        public int VisibleGrids
        {
            get
            {
                int visGrid = 0;
                // Every child of Email_dg_Grig is cast to DataGrid here, so the panel may only
                // hold DataGrids.
                foreach(DataGrid dg in Email_dg_Grig.Children)
                {
                    if(dg.Visibility == System.Windows.Visibility.Visible)
                    {
                        visGrid++;
                    }
                }
                return visGrid;
            }
        }
        public static bool _initialed = false;
        public int initialNumber;
        public EmailBox()
        {
            InitializeComponent();
            CurPageTB.Text = "1";
            TotalPageTB.Text = TotalPages.ToString();
            maxpage = (int)Math.Ceiling(MainWindow.UIViewNum / (double)(DG_count * CamInColumn));
        }
                
        public void SetEmail_dg_ItemsSource()
        {
            for (int i = 0; i < DG_count; i++)
            {
                var StatusDataGrid_Grid = Email_dg_Grig.Children[i] as DataGrid;
                
                // using itemsSource may caused DG row stacked together. so here manually add to the datagrid
                StatusDataGrid_Grid.Items.Clear();

                // The row limit is the larger of UIViewNum and the configured camera count, so
                // EmailStatus_List must hold at least that many entries.
                int camCount = MainWindow.UIViewNum > ViewConfig.Instance.GetTotalCamCount() ? MainWindow.UIViewNum: ViewConfig.Instance.GetTotalCamCount();
            
                // First list position for this grid: on page 1 (curpages 0), grid 2 starts at 0 +
                // 16 and shows entries 16 to 23, and on page 2, grid 0 starts at 40.
                int statusListIdx = curpages * (DG_count * CamInColumn) + i * CamInColumn;
                // j counts one-based channel numbers and stops past camCount, so grids on the last
                // page can be short or empty.
                for (int j = statusListIdx + 1; j <= statusListIdx + CamInColumn; j++)
                {
                    if (j > camCount)
                        break;
                    StatusDataGrid_Grid.Items.Add(EmailStatus_List[j - 1]);
                }
                // Empty grids are hidden, so VisibleGrids and TotalPages reflect only the grids in
                // use.
                if (StatusDataGrid_Grid.Items.Count != 0)
                {
                    StatusDataGrid_Grid.Visibility = Visibility.Visible;
                }
                else
                {
                    StatusDataGrid_Grid.Visibility = Visibility.Hidden;
                }

            }
        }

        private void LeftTriangle_Click(object sender, RoutedEventArgs e)
        {
            // The page number lives in CurPageTB's text, so the bounds are checked by comparing
            // strings.
            if (CurPageTB.Text == "1")
                return;

            CurPageTB.Text = (Convert.ToInt32(CurPageTB.Text) - 1).ToString();
            curpages = Convert.ToInt32(CurPageTB.Text) - 1;
            SetEmail_dg_ItemsSource();
        }

        private void RightTriangle_Click(object sender, RoutedEventArgs e)
        {
            // maxpage counts all five grids, so this bound does not shrink when grids are hidden.
            if (CurPageTB.Text == maxpage.ToString())
                return;

            CurPageTB.Text = (Convert.ToInt32(CurPageTB.Text) + 1).ToString();
            curpages = Convert.ToInt32(CurPageTB.Text) - 1;
            SetEmail_dg_ItemsSource();
        }



        private void Email_dg_SelectedCellChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            if (dg == null)
                return;

            EmailBoxStaus item_StatusList = dg.SelectedItem as EmailBoxStaus;
            if (item_StatusList == null)
                return;

            // channel is string, convert it to int
            int idx = 0;
            // Ch_Name is parsed as a one-based channel number: "CH05" has '0' third, so the digits
            // after the first '0' give 5, while "CH12" takes the digits after 'H' and gives 12.
            if (item_StatusList.Ch_Name[2] == '0')
            {
                idx = Convert.ToInt32(item_StatusList.Ch_Name.Substring(item_StatusList.Ch_Name.IndexOf("0") + 1));
            }
            else
            {
                idx = Convert.ToInt32(item_StatusList.Ch_Name.Substring(item_StatusList.Ch_Name.IndexOf("H") + 1));
            }

            // The toggled flag is copied into EmailChannelChecked at the same zero-based index,
            // keeping the two lists aligned.
            EmailStatus_List[idx - 1].BoxChecked = !EmailStatus_List[idx - 1].BoxChecked;
            TabItemVMSConfig.Instance.EmailChannelChecked[idx - 1] = EmailStatus_List[idx - 1].BoxChecked;

            // Clearing the selection lets a second click on the same row raise the event again and
            // toggle the row back.
            dg.SelectedItem = null;
        }

        private void Email_SelectAll(object sender, RoutedEventArgs e)
        {
            // IndexOf supplies each item's position, so the mirrored array is set at the same
            // index as the list entry.
            foreach (EmailBoxStaus item_StatusList in EmailStatus_List)
            {
                item_StatusList.BoxChecked = true;
                TabItemVMSConfig.Instance.EmailChannelChecked[EmailStatus_List.IndexOf(item_StatusList)] = true;
            }
        }

        private void Email_DeselectAll(object sender, RoutedEventArgs e)
        {
            
            // Works like selecting all, but writes false to both the rows and the mirrored array.
            foreach (EmailBoxStaus item_StatusList in EmailStatus_List)
            {
                item_StatusList.BoxChecked = false;
                TabItemVMSConfig.Instance.EmailChannelChecked[EmailStatus_List.IndexOf(item_StatusList)] = false;
            }
        }

        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            // The clicked header's DataGrid is found up the visual tree, so only that grid's rows
            // change.
            DataGrid dg = UIFunctions.FindVisualParent<DataGrid>(sender as DataGridColumnHeader);

            // allChecked ends up true when any row in this grid is unchecked, so the click checks
            // every row, and when all rows are already checked it clears them.
            bool allChecked = false;
            foreach (EmailBoxStaus item_StatusList in dg.Items)
            {
                if (item_StatusList.BoxChecked == false)
                {
                    allChecked = true;
                    break;
                }
            }
            foreach (EmailBoxStaus item_StatusList in dg.Items)
            {
                int idx = EmailStatus_List.IndexOf(item_StatusList);
                EmailStatus_List[idx].BoxChecked = allChecked;
                TabItemVMSConfig.Instance.EmailChannelChecked[idx] = allChecked;
            }
        }

        private void EmailBtn_StackpanelLoaded(object sender, RoutedEventArgs e)
        {
            // Recomputes the total from the grids visible when the button panel loads.
            TotalPageTB.Text = TotalPages.ToString();
        }

    }
}
