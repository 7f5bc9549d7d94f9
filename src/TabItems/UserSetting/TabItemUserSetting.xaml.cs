/*
 * Shows the user list from UserSettingConfig in a sortable list view, with AccountEditWindow
 * dialogs for adding and editing and in-place deletion of non-SuperAdmin entries. The view is
 * bound directly to the config's BindingList, so every change lands in that list. SaveConfig
 * writes it back when the tab unloads, is deselected, or keyboard focus moves into or out of it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VMS.TabItems.Playback;

namespace VMS.TabItems.UserSetting
{
    public partial class TabItemUserSetting : ChromeTab.ChromeTabItem
    {
        /// <summary>
        /// Holds the currently sorted header and the arrow drawn on it; both stay null until the
        /// first header click.
        /// </summary>
        private GridViewColumnHeader curSortCol;
        private SortAdorner curAdorner;

        private static TabItemUserSetting _instance;
        public static TabItemUserSetting Instance
        {
            // Created lazily, but the constructor also assigns _instance, so the most recently
            // built tab is the one returned.
            get { return _instance ?? (_instance = new TabItemUserSetting()); }
        }

        /// <summary>
        /// Same list object as UserSettingConfig.Instance.Users, so adding or removing here changes
        /// what SaveConfig writes.
        /// </summary>
        public BindingList<UserSettingConfig.UserConfigJson.User> _users = UserSettingConfig.Instance.Users;

        public TabItemUserSetting()
        {
            InitializeComponent();
            _instance = this;
            UserListView.ItemsSource = _users;

            //if _users is empty, create an user
            if (_users.Count == 0)
            {
                // An empty config is seeded with one default entry, so the list starts with at
                // least one user.
                var _user = new UserSettingConfig.UserConfigJson.User("Senior Administrator");
                _users.Add(_user);
            }
        }

        private void tabItemUserSetting_Unloaded(object sender, RoutedEventArgs e)
        {
            UserSettingConfig.Instance.SaveConfig();
        }

        /// <summary>
        /// Fires both when focus enters the tab and when it leaves, so edits are saved as focus
        /// moves away, not only on unload.
        /// </summary>
        private void tabItemUserSetting_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UserSettingConfig.Instance.SaveConfig();
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            UserSettingConfig.Instance.SaveConfig();
        }
        
        private void UserSortClick(object sender, RoutedEventArgs e)
        {
            var column = (sender as GridViewColumnHeader);
            // The header's Tag holds the property name that the sort description uses.
            var sortBy = column.Tag as string;

            // Only one column is sorted at a time: the old arrow and sort are dropped before the
            // new ones are applied.
            if (curSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(curSortCol).Remove(curAdorner);
                UserListView.Items.SortDescriptions.Clear();
            }

            //initial value set to Ascending
            var newDir = ListSortDirection.Ascending;

            // Clicking the same ascending header flips it to descending; any other click starts at
            // ascending.
            if ((curSortCol == column) && curAdorner.Direction == ListSortDirection.Ascending)
            {
                newDir = ListSortDirection.Descending;
            }

            curSortCol = column;
            curAdorner = new SortAdorner(curSortCol, newDir);

            AdornerLayer.GetAdornerLayer(curSortCol).Add(curAdorner);
            UserListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
        }

        private void AddUserBtn_Click(object sender, RoutedEventArgs e)
        {
            var accountEditWindow = new AccountEditWindow() {IsSuperAdmin = false};
            accountEditWindow.ShowDialog();
        }

        private void EditUserBtn_Click(object sender, RoutedEventArgs e)
        {
            if (UserListView.SelectedItem != null)
            {
                var accountEditWindow = new AccountEditWindow();
                var user = (UserSettingConfig.UserConfigJson.User)UserListView.SelectedItem;
                accountEditWindow.IsSuperAdmin = (user.UserType ==UserType.SuperAdmin);
                accountEditWindow.SetConfig(user);
                accountEditWindow.ShowDialog();
            }
        }

        private void DeleteUserBtn_Click(object sender, RoutedEventArgs e)
        {
            if (UserListView.SelectedItem != null)
            {
                var selectedUser = (UserSettingConfig.UserConfigJson.User) UserListView.SelectedItem;
                if (selectedUser.UserType != UserType.SuperAdmin)
                {
                    // length is the count before removal; e.g. with 5 rows, index 3 or 4 selects
                    // the new last row (3), while index 1 keeps 1, which now holds the following
                    // row. Removing the only row gives -1 and clears the selection.
                    var length = UserListView.Items.Count;
                    var index = UserListView.SelectedIndex;
                    _users.Remove(selectedUser);
                    if (index >= (length - 2))
                    {
                        UserListView.SelectedIndex = (UserListView.Items.Count - 1);
                    }
                    else
                    {
                        UserListView.SelectedIndex = index;
                    }
                }
            }
        }

        private void UserListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UserListView.SelectedItem != null)
            {
                EditUserBtn.IsEnabled = true;
                // Delete is enabled only for non-SuperAdmin rows, in line with the guard in
                // DeleteUserBtn_Click.
                if (((UserSettingConfig.UserConfigJson.User) UserListView.SelectedItem).UserType != UserType.SuperAdmin)
                {
                    DeleteUserBtn.IsEnabled = true;
                }
                else
                {
                    DeleteUserBtn.IsEnabled = false;
                }
            }
        }
    }
}
