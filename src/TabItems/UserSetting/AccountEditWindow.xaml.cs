/*
 * Edits one user account in a WPF window: name, user type, password with confirmation, and
 * permission checkboxes in three groups (live view, playback, record), each with a main box and a
 * panel of sub-options, all under an "all permissions" box. Checked and Unchecked handlers keep
 * each main box and its sub-options in step, and the three bXxxRelatedCheck flags tell a main
 * box's handler whether a sub-option ticked it. Only one sub-option panel is shown at a time, and
 * _curRelatedPanel holds it. SetConfig fills the form and switches to edit mode. SaveBtn_Click
 * validates, writes the form into the selected list item or a new User, then refreshes or extends
 * the tab's user list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VMS.TabItems.UserSetting
{
    /// <summary>
    /// AccountEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AccountEditWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        // 是否编辑用户配置信息
        bool bEditUserConfig = false;

        // 当前显示的相关权限面板
        StackPanel _curRelatedPanel = null;

        // 当前用户是否为超级管理员
        public bool IsSuperAdmin
        {
            get { return bSuperAdmin; }
            set
            {
                bSuperAdmin = value;
                // The event is raised on every set, even when the value does not change, so
                // bindings on IsSuperAdmin always re-read it.
                OnPropertyChanged("IsSuperAdmin");
            }
        }
        private bool bSuperAdmin = false;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        // 主选项是否由相关选项的选中而被选中
        private bool bLiveRelatedCheck = false;
        /// <summary>
        /// Each of these flags is set by a sub-option's Checked handler just before it ticks its
        /// main box. The main box's Checked handler then skips ticking the whole panel, so the
        /// other sub-options keep their state.
        /// </summary>
        private bool bPbRelatedCheck = false;
        private bool bRecordRelatedCheck = false;

        public AccountEditWindow()
        {
            InitializeComponent();
        }

        #region 复选框checked、unchecked事件
        /// <summary>
        /// 所有权限选择框checked事件，选中下面所有可用的复选框
        /// </summary>
        private void AllPermitCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only direct CheckBox children of PermitMainPanel are touched, and disabled boxes
            // keep their current state.
            foreach (var checkBox in PermitMainPanel.Children.OfType<CheckBox>())
            {
                if (checkBox.IsEnabled)
                {
                    checkBox.IsChecked = true;
                }
            }

            // Called with no panel, this hides whichever sub-option panel is showing and clears
            // _curRelatedPanel.
            ChangeShowingRelatedPanel();
        }

        /// <summary>
        /// 所有权限选择框unchecked事件，取消选中下面所有复选框
        /// </summary>
        private void AllPermitCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var checkBox in PermitMainPanel.Children.OfType<CheckBox>())
            {
                // Unlike the Checked handler, this also unticks disabled boxes.
                checkBox.IsChecked = false;
            }

            ChangeShowingRelatedPanel();
        }

        /// <summary>
        /// 实时浏览权限选择框checked事件
        /// </summary>
        private void LivePermitCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Example: ticking only Snapshot_Live sets the flag and ticks this box, so this branch
            // is skipped and the other five live sub-options stay unticked. A manual tick finds
            // the flag false and ticks every enabled sub-option.
            if (!bLiveRelatedCheck)
            {
                ChangeShowingRelatedPanel(LiveViewRelatedPanel);
                LiveViewRelatedPanel.Visibility = Visibility.Visible;
                foreach (var checkBox in LiveViewRelatedPanel.Children.OfType<CheckBox>())
                {
                    if (checkBox.IsEnabled)
                    {
                        checkBox.IsChecked = true;
                    }
                }
            }

            // The flag is cleared after every Checked event, so it only affects the event raised
            // right after a sub-option sets it.
            bLiveRelatedCheck = false;
        }

        /// <summary>
        /// 实时浏览权限选择框unchecked事件
        /// </summary>
        private void LivePermitCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking the main box clears every sub-option in the panel. Each of those unticks
            // reaches LiveRelated_Unchecked, which sets this box to false again; that raises no
            // new event because the box is already false.
            ChangeShowingRelatedPanel(LiveViewRelatedPanel);
            LiveViewRelatedPanel.Visibility = Visibility.Visible;
            foreach (var checkBox in LiveViewRelatedPanel.Children.OfType<CheckBox>())
            {
                checkBox.IsChecked = false;
            }
        }

        /// <summary>
        /// 回放权限选择框checked事件
        /// </summary>
        private void PbPermitCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // This uses the same guard as the live-view handler, with bPbRelatedCheck.
            if (!bPbRelatedCheck)
            {
                ChangeShowingRelatedPanel(PlaybackRelatedPanel);
                PlaybackRelatedPanel.Visibility = Visibility.Visible;
                foreach (var checkBox in PlaybackRelatedPanel.Children.OfType<CheckBox>())
                {
                    if (checkBox.IsEnabled)
                    {
                        checkBox.IsChecked = true;
                    }
                }
            }

            bPbRelatedCheck = false;
        }

        /// <summary>
        /// 回放权限选择框unchecked事件
        /// </summary>
        private void PbPermitCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // This clears all playback sub-options, including disabled ones.
            ChangeShowingRelatedPanel(PlaybackRelatedPanel);
            PlaybackRelatedPanel.Visibility = Visibility.Visible;
            foreach (var checkBox in PlaybackRelatedPanel.Children.OfType<CheckBox>())
            {
                checkBox.IsChecked = false;
            }
        }

        /// <summary>
        /// 录像权限选择框checked事件
        /// </summary>
        private void RecordPermitCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // This uses the same guard as the live-view handler, with bRecordRelatedCheck.
            if (!bRecordRelatedCheck)
            {
                ChangeShowingRelatedPanel(RecordRelatedPanel);
                RecordRelatedPanel.Visibility = Visibility.Visible;
                foreach (var checkBox in RecordRelatedPanel.Children.OfType<CheckBox>())
                {
                    if (checkBox.IsEnabled)
                    {
                        checkBox.IsChecked = true;
                    }
                }
            }

            bRecordRelatedCheck = false;
        }

        /// <summary>
        /// 录像权限选择框unchecked事件
        /// </summary>
        private void RecordPermitCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // This clears all record sub-options, including disabled ones.
            ChangeShowingRelatedPanel(RecordRelatedPanel);
            RecordRelatedPanel.Visibility = Visibility.Visible;
            foreach (var checkBox in RecordRelatedPanel.Children.OfType<CheckBox>())
            {
                checkBox.IsChecked = false;
            }
        }

        /// <summary>
        /// 实时浏览相关选项checked事件，选中主选项
        /// </summary>
        private void LiveRelated_Checked(object sender, RoutedEventArgs e)
        {
            // The flag must be set before the main box is ticked so that
            // LivePermitCheckBox_Checked sees it. If the main box is already ticked, no Checked
            // event fires and the flag stays set.
            bLiveRelatedCheck = true;
            LivePermitCheckBox.IsChecked = true;
        }

        /// <summary>
        /// 实时浏览相关选项unchecked事件
        /// </summary>
        private void LiveRelated_Unchecked(object sender, RoutedEventArgs e)
        {
            // The main box is unticked only when the last sub-option is unticked. Example: with
            // Snapshot_Live and Audio_Live ticked, unticking Snapshot_Live leaves the main box
            // ticked; unticking Audio_Live then clears it.
            if (IsAllCheckBoxSameStatus(LiveViewRelatedPanel, false))
            {
                LivePermitCheckBox.IsChecked = false;
                bLiveRelatedCheck = false;
            }
        }

        /// <summary>
        /// 回放相关选项checked事件，选中主选项
        /// </summary>
        private void PbRelated_Checked(object sender, RoutedEventArgs e)
        {
            bPbRelatedCheck = true;
            PbPermitCheckBox.IsChecked = true;
        }

        /// <summary>
        /// 回放相关选项unchecked事件
        /// </summary>
        private void PbRelated_Unchecked(object sender, RoutedEventArgs e)
        {
            // This mirrors LiveRelated_Unchecked for the playback panel.
            if (IsAllCheckBoxSameStatus(PlaybackRelatedPanel, false))
            {
                PbPermitCheckBox.IsChecked = false;
                bPbRelatedCheck = false;
            }
        }

        /// <summary>
        /// 录像相关checked事件，选中主选项
        /// </summary>
        private void RecordRelated_Checked(object sender, RoutedEventArgs e)
        {
            bRecordRelatedCheck = true;
            RecordPermitCheckBox.IsChecked = true;
        }

        //录像相关unchecked选项
        private void RecordRelated_Unchecked(object sender, RoutedEventArgs e)
        {
            // This mirrors LiveRelated_Unchecked for the record panel.
            if (IsAllCheckBoxSameStatus(RecordRelatedPanel, false))
            {
                RecordPermitCheckBox.IsChecked = false;
                bRecordRelatedCheck = false;
            }
        }
        #endregion 复选框checked、unchecked事件

        #region 鼠标经过复选框事件
        /// <summary>
        /// 鼠标事件，隐藏相关权限面板
        /// </summary>
        private void AllPermitCheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering over the "all" box hides any sub-option panel.
            ChangeShowingRelatedPanel();
        }

        /// <summary>
        /// 鼠标事件，显示实时浏览相关权限面板
        /// </summary>
        private void LivePermitCheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering over a main box shows its panel and hides the one shown before.
            ChangeShowingRelatedPanel(LiveViewRelatedPanel);
        }

        /// <summary>
        /// 鼠标事件，显示回放相关权限面板
        /// </summary>
        private void PbPermitCheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            ChangeShowingRelatedPanel(PlaybackRelatedPanel);
        }

        /// <summary>
        /// 鼠标事件，显示录像相关权限面板
        /// </summary>
        private void RecordPermitCheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            ChangeShowingRelatedPanel(RecordRelatedPanel);
        }
        #endregion 鼠标经过复选框事件

        #region 编辑框中的保存、取消按钮事件
        /// <summary>
        /// 取消按钮事件，关闭编辑框
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 保存按钮事件，将信息保存到列表
        /// </summary>
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // 输入框信息是否有误
            if (!CheckIsConfigValid())
            {
                // Returning here leaves the window open, with the error hints set by
                // CheckIsConfigValid visible.
                return;
            }

            UserSettingConfig.UserConfigJson.User uerConfig = null;
            if (bEditUserConfig)
            {
                // In edit mode the list's selected User is changed in place, which requires
                // SelectedItem to be a User. The as-cast gives null for anything else, and the
                // assignments below would then fail.
                uerConfig = TabItemUserSetting.Instance.UserListView.SelectedItem as UserSettingConfig.UserConfigJson.User;
            }
            else
            {
                uerConfig = new UserSettingConfig.UserConfigJson.User();
            }

            // 账户信息输入框
            uerConfig.UserName = UserNameText.Text;
            // The combo's item order must match the numeric values of UserType, because SetConfig
            // uses the reverse cast. With nothing selected the index is -1.
            uerConfig.UserType = (UserType)UserTypeCombo.SelectedIndex;
            uerConfig.Password = PwText.Password;

            // 权限配置信息
            uerConfig.IsAll = AllPermitCheckBox.IsChecked.Value;

            #region 实时浏览
            uerConfig.IsLiveView = LivePermitCheckBox.IsChecked.Value;
            uerConfig.IsViewManagement_Live = ViewManagement_Live.IsChecked.Value;
            uerConfig.IsDomeControl_Live = DomeControl_Live.IsChecked.Value;
            uerConfig.IsCameraInfo_Live = CameraInfo_Live.IsChecked.Value;
            uerConfig.IsSnapshot_Live = Snapshot_Live.IsChecked.Value;
            uerConfig.IsAudio_Live = Audio_Live.IsChecked.Value;
            uerConfig.IsZoom_Live = ImageZoom_Live.IsChecked.Value;
            #endregion 实时浏览

            #region 历史回放
            uerConfig.IsPlayback = PbPermitCheckBox.IsChecked.Value;
            uerConfig.IsRemotePb = RemotePb.IsChecked.Value;
            uerConfig.IsLocalPb = LocalPb.IsChecked.Value;
            uerConfig.IsLocalFilePb = LocalFilePb.IsChecked.Value;
            uerConfig.IsSnapshot_Pb = Snapshot_Pb.IsChecked.Value;
            uerConfig.IsAudio_Pb = Audio_Pb.IsChecked.Value;
            uerConfig.IsZoom_Pb = ImageZoom_Pb.IsChecked.Value;
            #endregion 历史回放

            #region 录像
            uerConfig.IsRecord = RecordPermitCheckBox.IsChecked.Value;
            uerConfig.IsRecordPath = RecordPath.IsChecked.Value;
            uerConfig.IsRecordTemplate = RecordTemplate.IsChecked.Value;
            #endregion 录像

            if (bEditUserConfig)    // 编辑用户配置
            {
                // The edited object is already in the collection. Refreshing the default view
                // makes the list re-read the items so it shows the new values.
                var view = CollectionViewSource.GetDefaultView(TabItemUserSetting.Instance.UserListView.ItemsSource);
                view.Refresh();
            }
            else    // 添加用户配置
            {
                // A new user appears in the list only once it is added to the tab's _users
                // collection.
                TabItemUserSetting.Instance._users.Add(uerConfig);
            }

            Close();
        }
        #endregion 编辑框中保存、取消事件

        /// <summary>
        /// 用户名输入框按键事件
        /// </summary>
        private void UserNameText_KeyDown(object sender, KeyEventArgs e)
        {
            // The hint is hidden as soon as a key is pressed. Whether the field is still empty is
            // checked again only on save.
            UserNameEmptyText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 密码输入框按键事件
        /// </summary>
        private void PwText_KeyDown(object sender, KeyEventArgs e)
        {
            PwEmptyText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 确认密码输入框按键事件
        /// </summary>
        private void ConfirmPwText_KeyDown(object sender, KeyEventArgs e)
        {
            ConfirmPwEmptyText.Visibility = Visibility.Hidden;
            // Typing in the confirmation box also hides the mismatch hint; typing in PwText does
            // not.
            DifferentPwText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 改变相关设置面板
        /// </summary>
        /// <param name="panel">需要显示的面板</param>
        private void ChangeShowingRelatedPanel(StackPanel panel = null)
        {
            // Passing the panel that is already showing hides it and then shows it again, so it
            // stays visible. Passing null only hides it.
            if (_curRelatedPanel != null)
            {
                _curRelatedPanel.Visibility = Visibility.Hidden;
            }
            if (panel != null)
            {
                panel.Visibility = Visibility.Visible;
            }

            // The panel is stored so the next call can hide it.
            _curRelatedPanel = panel;
        }

        /// <summary>
        /// 设置用户编辑框信息
        /// </summary>
        public void SetConfig(UserSettingConfig.UserConfigJson.User user)
        {
            // From here on, SaveBtn_Click writes into the selected list item instead of creating a
            // new User. Nothing in the window switches back to add mode.
            bEditUserConfig = true;
            
            #region 设置账户信息
            UserNameText.Text = user.UserName;
            UserTypeCombo.SelectedIndex = (int)user.UserType;
            PwText.Password = user.Password;
            // The confirmation box gets the same password so the form passes validation when saved
            // unchanged.
            ConfirmPwText.Password = user.Password;
            #endregion 设置账户信息

            #region 权限控制
            AllPermitCheckBox.IsChecked = user.IsAll;


            #region 实时浏览
            // Each main box is set before its sub-options. If ticking the main box ticks its whole
            // panel, the stored sub-option values written next overwrite that result.
            LivePermitCheckBox.IsChecked = user.IsLiveView;
            
            ViewManagement_Live.IsChecked = user.IsViewManagement_Live;
            CameraInfo_Live.IsChecked = user.IsCameraInfo_Live;
            DomeControl_Live.IsChecked = user.IsDomeControl_Live;
            Snapshot_Live.IsChecked = user.IsSnapshot_Live;
            Audio_Live.IsChecked = user.IsAudio_Live;
            ImageZoom_Live.IsChecked = user.IsZoom_Live;
            #endregion 实时浏览

            #region 历史回放
            PbPermitCheckBox.IsChecked = user.IsPlayback;
            
            RemotePb.IsChecked = user.IsRemotePb;
            LocalPb.IsChecked = user.IsLocalPb;
            LocalFilePb.IsChecked = user.IsLocalFilePb;
            Snapshot_Pb.IsChecked = user.IsSnapshot_Pb;
            Audio_Pb.IsChecked = user.IsAudio_Pb;
            ImageZoom_Pb.IsChecked = user.IsZoom_Pb;
            #endregion 历史回放

            #region 录像
            RecordPermitCheckBox.IsChecked = user.IsRecord;
            
            RecordPath.IsChecked = user.IsRecordPath;
            RecordTemplate.IsChecked = user.IsRecordTemplate;
            #endregion 录像
            #endregion 权限控制
        }

        /// <summary>
        /// 检测是否输入有误
        /// </summary>
        private bool CheckIsConfigValid()
        {
            bool bIsValid = true;
            // All three emptiness checks run before returning, so every blank field shows its hint
            // at once.
            if (string.IsNullOrEmpty(UserNameText.Text))
            {
                UserNameEmptyText.Visibility = Visibility.Visible;
                bIsValid = false;
            }

            // The emptiness checks and the comparison below all read .Password.
            if (string.IsNullOrEmpty(PwText.Password))
            {
                PwEmptyText.Visibility = Visibility.Visible;
                bIsValid = false;
            }

            if (string.IsNullOrEmpty(ConfirmPwText.Password))
            {
                ConfirmPwEmptyText.Visibility = Visibility.Visible;
                bIsValid = false;
            }

            // The mismatch check runs only when all three fields are filled, so a blank box shows
            // only its "empty" hint.
            if (!bIsValid)
            {
                return bIsValid;
            }

            // 两次输入密码是否一致
            if (!PwText.Password.Equals(ConfirmPwText.Password))
            {
                // string.Equals compares ordinally, so the two passwords must match exactly,
                // including case.
                DifferentPwText.Visibility = Visibility.Visible;
                bIsValid = false;
            }

            return bIsValid;
        }

        private bool IsAllCheckBoxSameStatus(StackPanel panel, bool bChecked)
        {
            bool bIsAllSameStatus = true;
            // A panel with no CheckBox children counts as all the same. An indeterminate (null)
            // box never equals bChecked, so it counts as different.
            foreach (var CheckBox in panel.Children.OfType<CheckBox>())
            {
                if (CheckBox.IsChecked != bChecked)
                {
                    bIsAllSameStatus = false;
                    break;
                }
            }

            return bIsAllSameStatus;
        }
    }
}
