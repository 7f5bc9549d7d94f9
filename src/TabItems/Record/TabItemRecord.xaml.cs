/*
 * Builds and drives the recording settings tab. It shows a template list with a weekly schedule
 * editor, a grid of site channels that pick a template and can be ticked for recording, and the
 * list of disk folders. It also holds the circular space limit, the data lifetime and the pre- and
 * post-event durations. Controls are bound or wired to objects read from
 * BaseConfig<RecordConfig>.Instance, and handlers clamp input to the bounds in the Members region
 * before storing it. SaveConfig persists the shared config on unselect, unload, focus loss and
 * after each remote edit. Three callbacks registered with CMSSDK in the constructor let remote
 * requests change the same config; each runs its work on the UI thread through Dispatcher.Invoke
 * and returns a REMOTE_CONTROL_RESULT as an int. The selected template drives the schedule editor
 * (templateSelector), the I-frame checkbox binding and an adorner over the list, which is rebuilt
 * on selection, load and scroll.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using VMS.ChromeTab;
using VMS.CustomizeUtility;
using System.Runtime.InteropServices;
using VMS.Dialogs.InputBox;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using CMSSDK;
using System.Text.RegularExpressions;
using VMS.TabItems.LiveView;
using System.Data;
using VMS.TextItems;

namespace VMS.TabItems.Record
{
    /// <summary>
    /// Logic for TabItemRecord.xaml
    /// </summary>
    public partial class TabItemRecord : ChromeTabItem
    {
        #region Constructor
        /// <summary>
        /// recordNumber becomes the cap on how many sites may be ticked for recording at once;
        /// IsVMS false hides the select-all column header. Several handlers are attached only after
        /// their controls get initial values, so those first writes are neither clamped nor logged.
        /// </summary>
        public TabItemRecord(int recordNumber, bool IsVMS)
           : base()
        {     
            // Must run first, since every named control used below is created by it.
            InitializeComponent();

            if (IsVMS == false)
            {
                CheckAllBoxColumnHeader.Visibility = Visibility.Collapsed;
            }

            MaxRecordNumber = recordNumber;

            // Both collections are BindingLists, so adding or removing templates or sites shows up
            // in these controls without a manual refresh.
            SiteListGrid.ItemsSource = _sites;
            TemplateListBox.ItemsSource = _templates;
            TemplateListBox.SelectedIndex = 0; // Preselect first item

            // Builds one checkbox per recording path after resetting the drives.
            RefreshFolderBrowserPanel();
            CircularSpaceLimitCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RecordConfig.SpaceLimit.IsEnable))
            {
                Source = _circularSpaceLimit,
                Mode = BindingMode.TwoWay
            });

            // Fills the combo with "0" through "60", 61 items, so each item's index equals its day
            // count; later code relies on that when it sets SelectedIndex straight from NumDays.
            for (int count = dataLifeTimeStart; count <= dataLifeTimeEnd; count++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = Convert.ToString(count);
                DataLifeTimeComboBox.Items.Add(item);
            }

            DataLifeTimeCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RecordConfig.DataLifeTime.IsEnable))
            {
                Source = _dataLifeTimeData,
                Mode = BindingMode.TwoWay
            });
            // Attached before SelectedIndex is set below, so that write runs the handler, which
            // stores the chosen count back into NumDays and unticks the lifetime checkbox when the
            // count is 0.
            DataLifeTimeComboBox.SelectionChanged += DataLifeTime_ComboBoxSelectionChanged;
            //check if data life time is out of range, clamp it to the nearest bound if it's the case
            if (_dataLifeTimeData.NumDays < dataLifeTimeStart)
            {
                _dataLifeTimeData.NumDays = dataLifeTimeStart;
            }
            else if (_dataLifeTimeData.NumDays > dataLifeTimeEnd)
            {
                _dataLifeTimeData.NumDays = dataLifeTimeEnd;
            }

            // Example: NumDays 30 selects index 30, whose content is "30"; a stored 90 was clamped
            // above to 60 and selects the last item.
            DataLifeTimeComboBox.SelectedIndex = _dataLifeTimeData.NumDays;

            // The stored limit is written into the box before CircularSpaceLimitText_ValueChanged
            // is attached, so this first value is shown as stored, without clamping.
            CircularSpaceLimitComboBox.SelectedValue = _circularSpaceLimit.Option;
            CircularSpaceLimitText.Text = _circularSpaceLimit.Limit.ToString();
            CircularSpaceLimitText.ValueChanged += CircularSpaceLimitText_ValueChanged;

            // Only the displayed text is clamped here; _preEventDuration.Length keeps its stored
            // value. Example: a stored 150 shows "120" while Length stays 150 until the box raises
            // ValueChanged.
            if (_preEventDuration.Length > preEventMaxDuration)
            {
                PreEventDurationText.Text = preEventMaxDuration.ToString();
            }
            else if (_preEventDuration.Length < preEventMinDuration)
            {
                PreEventDurationText.Text = preEventMinDuration.ToString();
            }
            else
            {
                PreEventDurationText.Text = _preEventDuration.Length.ToString();
            }
            // Attached after the text is set, so the initial text neither changes Length nor
            // writes an operator log entry.
            PreEventDurationText.ValueChanged += EventDurationText_ValueChanged;

            // Same display-only clamp for the post-event box, whose floor is 5 instead of 0.
            if (_postEventDuration.Length > postEventMaxDuration)
            {
                PostEventDurationText.Text = postEventMaxDuration.ToString();
            }
            else if (_postEventDuration.Length < postEventMinDuration)
            {
                PostEventDurationText.Text = postEventMinDuration.ToString();
            }
            else
            {
                PostEventDurationText.Text = _postEventDuration.Length.ToString();
            }
            // Shares the handler with the pre-event box; the handler tells the two apart by
            // sender.
            PostEventDurationText.ValueChanged += EventDurationText_ValueChanged;

            // RefreshSnapShotColum reads this property, so it is copied from the saved config
            // first.
            ShowAllSnapshot = BaseConfig<RecordConfig>.Instance.ShowAllSnapshot;

            RefreshSnapShotColum();

            // Unload and keyboard focus loss both persist the config, in addition to OnUnselected.
            Unloaded += TabItemRecord_Unloaded;
            IsKeyboardFocusWithinChanged += TabItemRecord_IsKeyboardFocusedChanged;
            // On the list itself: the tab's content is hosted by the tab control, so commands
            // from the list items never route through this tab.
            TemplateListBox.CommandBindings.Add(new CommandBinding(TabItemRecord.CopyCommand, CopyExecuted, CanCopy));

            // Held in fields so the delegates stay reachable for as long as this tab exists; a
            // delegate passed to native code only as a temporary could be garbage-collected while
            // CMSSDK still holds its function pointer.
            setRecordConfigCallback = SetRecordConfigDelegate;
            setRecordTemplateCallback = SetRecordTemplateDelegate;
            //set Recordconfigmodifycallback
            setRecordTemplateEditChCallback = SetRecordTemplateEditChDelegate;

            // Each delegate does its work through Dispatcher.Invoke, so CMSSDK may call it from
            // any thread.
            SetRecordConfigModifyCallback(setRecordConfigCallback);
            SetRecordTemplateModifyCallback(setRecordTemplateCallback);
            SetRecordTemplateEditChCallback(setRecordTemplateEditChCallback);
        }
        #endregion

        #region Members
        /// <summary>
        /// Inclusive bounds for the post-event duration; typed values outside 5..120 are clamped
        /// and remote values outside it are ignored.
        /// </summary>
        readonly int postEventMinDuration = 5;
        readonly int postEventMaxDuration = 120;
        /// <summary>
        /// Inclusive bounds for the pre-event duration, 0..120.
        /// </summary>
        readonly int preEventMinDuration = 0;
        readonly int preEventMaxDuration = 120;
        /// <summary>
        /// Inclusive day range offered by the lifetime combo; a count of 0 also means the lifetime
        /// is disabled.
        /// </summary>
        readonly int dataLifeTimeStart = 0;
        readonly int dataLifeTimeEnd = 60;

        /// <summary>
        /// Bounds for a percentage limit, applied when the unit changes and when the limit box
        /// changes.
        /// </summary>
        readonly int LowerBoundDiskLimit = 15;
        readonly int UpperBoundDiskLimit = 90;
        /// <summary>
        /// Floor for a size limit in MB; the Size unit has no ceiling below Int32.MaxValue.
        /// </summary>
        readonly int LowerBoundDiskLimitMB = 5120;

        /// <summary>
        /// Read from the shared config when the tab is built; handlers below edit these, and
        /// SaveConfig then persists the shared config.
        /// </summary>
        private BindingList<RecordConfig.Template> _templates = BaseConfig<RecordConfig>.Instance.Templates;
        private BindingList<RecordConfig.Site> _sites = BaseConfig<RecordConfig>.Instance.Sites;
        private List<RecordConfig.Path> _paths = BaseConfig<RecordConfig>.Instance.Paths;
        /// <summary>
        /// Compared with NowRecordChannelNumber in DeviceSelectionBox_Click before a site is
        /// enabled for recording.
        /// </summary>
        private int MaxRecordNumber = 0;
        RecordConfig.SpaceLimit _circularSpaceLimit = BaseConfig<RecordConfig>.Instance.CircularSpaceLimit;
        RecordConfig.EventDuration _preEventDuration = BaseConfig<RecordConfig>.Instance.PreEventDuration;
        RecordConfig.EventDuration _postEventDuration = BaseConfig<RecordConfig>.Instance.PostEventDuration;
        RecordConfig.DataLifeTime _dataLifeTimeData = BaseConfig<RecordConfig>.Instance.DataLifeTimeData;

        CMSSDK.SET_RECORD_CONFIG_CALLBACK setRecordConfigCallback;
        CMSSDK.SET_RECORD_TEMPLATE_CALLBACK setRecordTemplateCallback;
        CMSSDK.SET_RECORD_TEMPLATE_EDIT_CH_CALLBACK setRecordTemplateEditChCallback;

        /// <summary>
        /// Both brushes are light gray, so SetTemplateGridBg gives the same background for even and
        /// odd indexes.
        /// </summary>
        private SolidColorBrush oddTemplateItemBk = new SolidColorBrush(Colors.LightGray);
        private SolidColorBrush evenTemplateItemBk = new SolidColorBrush(Colors.LightGray);

        /// <summary>
        /// Layer last found over TemplateListScroll; ClearTemplateListAdorner removes adorners
        /// through it and does nothing while it is still null.
        /// </summary>
        public AdornerLayer templateAdornerLayer = null;
        #endregion

        #region DllImport
        /// <summary>
        /// Queried on every selection of the tab; its answer decides whether the circular space
        /// limit checkbox can be toggled.
        /// </summary>
        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern bool AllowedCircularOff();
        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern void SetRecordConfigModifyCallback(SET_RECORD_CONFIG_CALLBACK callback);
        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern void SetRecordTemplateModifyCallback(SET_RECORD_TEMPLATE_CALLBACK callback);
        [DllImport("CMSSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern void SetRecordTemplateEditChCallback(SET_RECORD_TEMPLATE_EDIT_CH_CALLBACK callback);
        #endregion

        #region properties
        public bool ShowAllSnapshot { get; set; }

        /// <summary>
        /// Static, so one value is shared by every TabItemRecord: true from OnSelected until
        /// OnUnselected, exposed read-only through bSelected.
        /// </summary>
        private static bool _bSelected = false;
        public static bool bSelected
        {
            get
            {
                return _bSelected;
            }
        }
        #endregion
        /// <summary>
        /// Persist tabitem and its childitems
        /// </summary>
        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            _bSelected = false;
            // Unless ChangeTabInHybrid is set, every row of the site grid is pushed back to live
            // view before saving.
            if (ViewConfig.Instance.ChangeTabInHybrid == false)
            {
                foreach (object siteItem in SiteListGrid.Items)
                {
                    RecordConfig.Site SelectedSite = siteItem as RecordConfig.Site;
                    if (SelectedSite._siteInfo.eType == DeviceType.DVR ||
                        SelectedSite._siteInfo.eType == DeviceType.NVR ||
                        SelectedSite._siteInfo.eType == DeviceType.VSS)
                    {
                        // For DVR, NVR and VSS each view already showing the row's site uid gets
                        // the row's channel; with several rows of one site, each view ends on the
                        // channel of the last such row in grid order.
                        IEnumerable<View> viewsToChange = ViewConfig.Instance.ViewList.Where(t => t.SiteUid == SelectedSite.SiteUID);
                        foreach (View V in viewsToChange)
                        {
                            V.SetLiveStream(SelectedSite.SiteUID, SelectedSite.RealChannelIndex);
                        }
                    }
                    else
                    {
                        // Any other device type always switches the first view.
                        ViewConfig.Instance.ViewList[0].SetLiveStream(SelectedSite.SiteUID, SelectedSite.RealChannelIndex);
                    }
                }
            }
            // Saved whether or not any views were switched.
            BaseConfig<RecordConfig>.Instance.SaveConfig();
        }

        /// <summary>
        /// Refresh folder browser panel
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            _bSelected = true;
            // Checked on every selection, not once at construction.
            if (AllowedCircularOff())
            {
                CircularSpaceLimitCheckBox.IsEnabled = true;
            }
            else
            {
                CircularSpaceLimitCheckBox.IsEnabled = false;
            }
            // Both arguments are null because the handler reads only TemplateListBox; the call
            // re-binds the I-frame box, reloads the schedule editor and redraws the adorner for
            // the current selection.
            TemplateListBox_SelectionChanged(null, null);
        }

        /// <summary>
        /// Refresh folder browser panel
        /// </summary>
        private void FolderBrowserPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool; "as bool?" gives null for anything else, so only a change
            // to visible rebuilds the panel.
            if (e.NewValue as bool? == true)
            {
                RefreshFolderBrowserPanel();
            }
        }

        private void TabItemRecord_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Saves only when keyboard focus leaves the tab's content; gaining focus does nothing.
            if (e.NewValue.Equals(false))
            {
                BaseConfig<RecordConfig>.Instance.SaveConfig();
            }
        }

        private void TabItemRecord_Unloaded(object sender, RoutedEventArgs e)
        {
            BaseConfig<RecordConfig>.Instance.SaveConfig();
        }
        #region Control Event Handler

        /// <summary>
        /// Event handler for ListCtrl buttons
        /// </summary>
        private void TemplateList_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all the list buttons; the routed event's Source tells which one
            // was pressed.
            if (AddButton.Equals(e.Source))
            {
                // Every new template gets the same name "Template", and names are not made unique
                // here; the log entry reads the name back from the item just added.
                _templates.Add(new RecordConfig.Template() { TemplateName = "Template" });
                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("AddTemplateX0Str"), _templates.Last().TemplateName), false);
            }
            else
            {
                RecordConfig.Template selectedTemplate = TemplateListBox.SelectedItem as RecordConfig.Template;
                // Delete and rename need a selected template; with none, the click does nothing.
                if (selectedTemplate == null) { return; }

                // Delete needs at least two templates, so this button never empties the list, and
                // the site reassignment below always finds a first template.
                if (DeleteButton.Equals(e.Source) && 1 < TemplateListBox.Items.Count)
                {
                    // The selection moves off the item before it is removed: to the next one if
                    // there is one, otherwise to the previous one. Example: with three templates
                    // and index 2 selected, 3 > 3 fails and index 1 is chosen; with index 0
                    // selected, index 1 is chosen.
                    int oldIndex = TemplateListBox.SelectedIndex;
                    // adjust the selection
                    TemplateListBox.SelectedIndex = (TemplateListBox.Items.Count > oldIndex + 1) ? oldIndex + 1 : oldIndex - 1 ;
                    // The name is read before removal for the log entry.
                    var deletedTemplateName = _templates[oldIndex].TemplateName;
                    _templates.RemoveAt(oldIndex);
                    // The same lock SetRecordTemplateEditChDelegate holds while it writes a site's
                    // TemplateEntry.
                    lock (BaseConfig<RecordConfig>.Instance.RecordConnfigLock)
                    {
                        // Check selected templates... e.g. they may be many sites selecting an (or the) outdated template. if so, change the site's selected template to the first template on the list
                        foreach (RecordConfig.Site site in _sites)
                        {
                            if(site.TemplateEntry == null || selectedTemplate.TemplateId.Equals(site.TemplateEntry)) // if item to delete is selected, change selection
                            {
                                site.TemplateEntry = _templates.FirstOrDefault().TemplateId;
                            }
                        }
                    }
                    // Rows are re-read so their template cells show the reassigned entries.
                    SiteListGrid.Items.Refresh();
                    VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("DeleteTemplateX0Str"), deletedTemplateName), false);
                }

                // A separate if rather than else; since Source is a single button, at most one
                // action runs per click.
                if (RenameButton.Equals(e.Source))
                {
                    // The inline name editor is looked up inside the generated container of the
                    // selected template.
                    EditableTextItem editableText = UIFunctions.FindVisualChild<EditableTextItem>(TemplateListBox.ItemContainerGenerator.ContainerFromItem(selectedTemplate));
                    editableText.EnterRename();
                }
            }
        }
        /// <summary>
        /// Upadte template when selection changed
        /// </summary>
        private void TemplateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(TemplateListBox.SelectedItem == null)
            {
                return;
            }

            // Rebinding on each change points the I-frame checkbox at the newly selected template,
            // so ticking it edits only that template.
            IsRecordOnlyIFrame.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(RecordConfig.Template.IsRecordOnlyIFrame))
            {
                Source = TemplateListBox.SelectedItem,
                Mode = BindingMode.TwoWay
            });

            templateSelector.SetTemplateSource(TemplateListBox.SelectedItem as RecordConfig.Template);

            // The old adorner is removed and a new one is built for the selected index; the grid
            // background follows the same index.
            ClearTemplateListAdorner();
            templateAdornerLayer = AdornerLayer.GetAdornerLayer(TemplateListScroll);
            if (templateAdornerLayer != null)
            {
                int selectedIndex = TemplateListBox.SelectedIndex; //get selected template index

                TemplateAdorner templateAdorner = new TemplateAdorner(TemplateListScroll, selectedIndex, TemplateListBox);
                templateAdornerLayer.Add(templateAdorner);
                SetTemplateGridBg(selectedIndex);
            }
        }

        /// <summary>
        /// Handler for recording schedule [add date]
        /// </summary>
        private void AddDate_Click(object sender, RoutedEventArgs e)
        {
            if (AddDateButton.Equals(e.Source))
            {
                // Nothing is added until a date has been picked.
                if (TemplateDatePicker.SelectedDate != null)
                {
                    templateSelector.AddDate((DateTime)TemplateDatePicker.SelectedDate);
                }
            }
        }
        /// <summary>
        /// Handler for recording schedule [normal and event / event only / off] 
        /// </summary>
        private void RecordType_Click(object sender, RoutedEventArgs e)
        {
            // Each button sets the schedule mode in templateSelector and shows exactly one of the
            // record, event-only and no-record grids.
            if (NormalEventButton.Equals(e.Source))
            {
                templateSelector.SetRecordType(RecordType.NormalAndEvent);
                recordGrid.Visibility = Visibility.Visible;
                noRecordGrid.Visibility = Visibility.Hidden;
                eventOnlyGrid.Visibility = Visibility.Hidden;
            }
            else if (EventButton.Equals(e.Source))
            {
                templateSelector.SetRecordType(RecordType.EventOnly);
                recordGrid.Visibility = Visibility.Hidden;
                noRecordGrid.Visibility = Visibility.Hidden;
                eventOnlyGrid.Visibility = Visibility.Visible;
            }
            else if(OffButton.Equals(e.Source))
            {
                templateSelector.SetRecordType(RecordType.Off);
                recordGrid.Visibility = Visibility.Hidden;
                noRecordGrid.Visibility = Visibility.Visible;
                eventOnlyGrid.Visibility = Visibility.Hidden;
            }
        }

        private void SelectType_Click(object sender, RoutedEventArgs e)
        {
            if (AllButton.Equals(e.Source))
            {
                // Each button maps to one SelectOption passed to the schedule editor.
                templateSelector.UpdateSelectionForButton(SelectOption.All);
            }
            else if (DayButton.Equals(e.Source))
            {
                templateSelector.UpdateSelectionForButton(SelectOption.Day);
            }
            else if (NightButton.Equals(e.Source))
            {
                templateSelector.UpdateSelectionForButton(SelectOption.Night);
            }
            else if (ClearButton.Equals(e.Source))
            {
                templateSelector.UpdateSelectionForButton(SelectOption.Clear);
            }
        }

        /// <summary>
        /// Check number input valid or not.
        /// </summary>
        private void TextNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any character outside 0-9 marks the input handled, so it is not inserted; "-", "."
            // and letters are rejected while digits pass.
            Regex regex = new Regex("[^0-9]");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void DataLifeTime_ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {        
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox != null && e.AddedItems.Count > 0)
            {
                // Items were created in the constructor with string content, so Convert.ToInt32
                // turns "30" into 30.
                ComboBoxItem selecteditem = (ComboBoxItem)e.AddedItems[0];
                _dataLifeTimeData.NumDays = Convert.ToInt32(selecteditem.Content);
                // A lifetime of 0 days unticks the checkbox, and its two-way binding then sets
                // IsEnable to false.
                if (_dataLifeTimeData.NumDays == 0)
                {
                    DataLifeTimeCheckBox.IsChecked = false;
                }
            }
        }

        private void DataLifeTime_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (checkBox != null)
            {
                // Ticking resets the lifetime to 60 days, and the SelectedIndex write runs the
                // combo handler, which stores 60 again; unticking leaves NumDays as it was.
                if ((bool)checkBox.IsChecked)
                {
                    _dataLifeTimeData.NumDays = dataLifeTimeEnd;
                    DataLifeTimeComboBox.SelectedIndex = _dataLifeTimeData.NumDays;
                }
            }
        }

        private void DiskLimit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox;
            DiskLimitOption option;

            comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // The new unit is stored at once; the stored Limit is not converted between
                // percent and MB.
                option = (DiskLimitOption)comboBox.SelectedItem;
                _circularSpaceLimit.Option = option;
                // Rewriting the text with the stored limit of the chosen unit triggers
                // ValueChanged, which clamps it to that unit's bounds. It comes before the box's
                // own bounds change, since a bound clamps the text it holds and ValueChanged
                // stores that under Option.
                CircularSpaceLimitText.Text = _circularSpaceLimit.Limit.ToString();
                switch (option)
                {
                    case DiskLimitOption.Percentage:
                        SpaceLimitTypeText.Text = "%";
                        // Percentage limits are kept within 15..90; size limits in MB have a floor
                        // of 5120 and no practical ceiling. The floor goes first, as the ceiling
                        // clamps against the floor still set.
                        CircularSpaceLimitText.MinValue = LowerBoundDiskLimit;
                        CircularSpaceLimitText.MaxValue = UpperBoundDiskLimit;
                        break;
                    case DiskLimitOption.Size:
                        SpaceLimitTypeText.Text = "MB";
                        CircularSpaceLimitText.MaxValue = Int32.MaxValue;
                        CircularSpaceLimitText.MinValue = LowerBoundDiskLimitMB;
                        break;
                }
            }
        }

        /// <summary>
        /// Modifies _circularSpaceLimit.Limit when it's valid
        /// </summary>
        private void CircularSpaceLimitText_ValueChanged(object sender, RoutedEventArgs e)
        {
            int temp;
            DiskLimitOption option;

            // Runs on every change of the limit box, including text written by this handler and by
            // DiskLimit_SelectionChanged; unparsable text stores nothing.
            if (CircularSpaceLimitText != null && int.TryParse(CircularSpaceLimitText.Text, out temp))
            {
                option = (DiskLimitOption)CircularSpaceLimitComboBox.SelectedItem;
                // Example: under Percentage, 95 becomes 90 and 10 becomes 15; under Size, 1000
                // becomes 5120 while 20000 stays.
                switch (option)
                {
                    case DiskLimitOption.Percentage:
                        if (temp < LowerBoundDiskLimit)
                        {
                            temp = LowerBoundDiskLimit;
                            // Writing the clamped text raises ValueChanged again with an in-range
                            // value, which stores it; this outer call then stores the same value.
                            CircularSpaceLimitText.Text = temp.ToString();
                        }
                        else if (temp > UpperBoundDiskLimit)
                        {
                            temp = UpperBoundDiskLimit;
                            CircularSpaceLimitText.Text = temp.ToString();
                        }
                        break;
                    case DiskLimitOption.Size:
                        if (temp < LowerBoundDiskLimitMB) // Limit will be set by number process callback, but that won't have ValueChanged event, so setting Limit is also required at here
                        {
                            temp = LowerBoundDiskLimitMB;
                            CircularSpaceLimitText.Text = temp.ToString();
                        }
                        break;
                }

                // Limit holds the number for whichever unit is currently selected.
                _circularSpaceLimit.Limit = temp;
            }

        }

        /// <summary>
        /// Event pre and post duration value
        /// </summary>
        private void EventDurationText_ValueChanged(object sender, RoutedEventArgs e)
        {
            int temp;

            if (sender == PostEventDurationText && int.TryParse(PostEventDurationText.Text, out temp))
            {
                // Only the stored Length is clamped; the box keeps what was typed. Example: typing
                // 130 stores 120 but still shows 130, and typing 2 stores 5.
                if (temp > postEventMaxDuration)
                {
                    _postEventDuration.Length = postEventMaxDuration; // = will trigger setter
                }
                else  if (temp < postEventMinDuration)
                {
                    _postEventDuration.Length = postEventMinDuration; // = will trigger setter
                }
                else
                {
                    _postEventDuration.Length = temp;
                }
                // Every accepted change writes an operator log entry with the stored value, not
                // the typed one.
                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("ChangePostAlarmRecordingToX0Str"), _postEventDuration.Length), false);
            } 
            else if (sender == PreEventDurationText && int.TryParse(PreEventDurationText.Text, out temp))
            {
                if (temp > preEventMaxDuration)
                {
                    _preEventDuration.Length = preEventMaxDuration; // = will trigger setter
                }
                else if (temp < preEventMinDuration)
                {
                    _preEventDuration.Length = preEventMinDuration; // = will trigger setter
                }
                else
                {
                    _preEventDuration.Length = temp;
                }
                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("ChangePreAlarmRecordingToX0Str"), _preEventDuration.Length), false);
            }
        }

        /// <summary>
        /// Disable update textbox value when 'subtract' key pressed
        /// </summary>
        private void CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Subtract is the numeric keypad minus; handling it in preview keeps that key from
            // changing the value.
            if (Key.Subtract == e.Key)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// log template rename
        /// </summary>
        private void templateNameChanged(object sender, RoutedEventArgs e)
        {
            EditableTextItem textEdit = (EditableTextItem)sender;
            // PreviousText and Text give the old and new names for the log entry.
            VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("RenameTemplatefromX0ToX1Str"), textEdit.PreviousText, textEdit.Text), false);
        }

        /// <summary>
        /// SelectionChanged event of grid combobox, logging the template change of a site.
        /// </summary>
        private void RecordTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // Logs only a real switch from one template to another, so fills that remove or add
            // nothing are skipped.
            if (comboBox == null || e.RemovedItems.Count == 0 || e.AddedItems.Count == 0 || SiteListGrid.SelectedIndex >= _sites.Count)
            {
                // there maybe the case when cells in grid get populated either when new channel is added or when the tab is first opened 
                //  that time selected index of grid may be of more index than the size of data source

                return;
            }
            RecordConfig.Template removedItem = (RecordConfig.Template)e.RemovedItems[0];
            RecordConfig.Template addedItem = (RecordConfig.Template)e.AddedItems[0];
            if (removedItem != null && addedItem != null)
            {
                // The site is taken from the grid's selected row index, so the log names the
                // selected row.
                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, _sites[SiteListGrid.SelectedIndex].SiteName,
                    _sites[SiteListGrid.SelectedIndex]._siteInfo.eType.ToString(),
                    string.Format((string)FindResource("RenameTemplatefromX0ToX1Str"), removedItem.TemplateName, addedItem.TemplateName), false);
            }

        }

        #endregion

        private void TemplateListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds the first adorner for the initial selection; unlike the selection and scroll
            // handlers, this one does not clear first.
            templateAdornerLayer = AdornerLayer.GetAdornerLayer(TemplateListScroll);
            if(templateAdornerLayer != null)
            {
                int selectedIndex = TemplateListBox.SelectedIndex; //get selected template index

                TemplateAdorner templateAdorner = new TemplateAdorner(TemplateListScroll, selectedIndex, TemplateListBox);
                templateAdornerLayer.Add(templateAdorner);
                SetTemplateGridBg(selectedIndex);
            }
        }

        private void TemplateListScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Rebuilt on every scroll with the current selected index and background.
            ClearTemplateListAdorner();
            templateAdornerLayer = AdornerLayer.GetAdornerLayer(TemplateListScroll);
            if (templateAdornerLayer != null)
            {
                int selectedIndex = TemplateListBox.SelectedIndex; //get selected template index

                TemplateAdorner templateAdorner = new TemplateAdorner(TemplateListScroll, selectedIndex, TemplateListBox);
                templateAdornerLayer.Add(templateAdorner);
                SetTemplateGridBg(selectedIndex);
            }
        }

        #region copy command data binding

        /// <summary>
        /// Copy template command
        /// </summary>
        public static RoutedUICommand CopyCommand
        {
            get
            {
                return _copyCommand;
            }
        }
        /// <summary>
        /// Owner type is ListBoxItem; the binding sits on TemplateListBox, so the command raised
        /// from a list item reaches CopyExecuted and CanCopy.
        /// </summary>
        static readonly RoutedUICommand _copyCommand = new RoutedUICommand("Copy template", "CopyTemplate", typeof(ListBoxItem));

        private void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a command raised from a list item copies, and that item's content is the
            // template to duplicate.
            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                RecordConfig.Template origTemplate = item.Content as RecordConfig.Template;
                if (origTemplate != null)
                {
                    // The dialog opens with the original name as default; anything other than OK
                    // adds nothing.
                    InputBoxDialog inputBoxDialog = new InputBoxDialog(origTemplate.TemplateName);
                    if (System.Windows.Forms.DialogResult.OK == inputBoxDialog.ShowDialog())
                    {
                        // New collections are built from the original's, and their elements are
                        // DateTime and ulong values, so later schedule edits to one template leave
                        // the other unchanged. Duplicate names are allowed.
                        _templates.Add(new RecordConfig.Template()
                        {
                            TemplateName = inputBoxDialog.Input,
                            AddedDate = new List<DateTime>(origTemplate.AddedDate), // make deep copy
                            NormalAndEventValue = new Dictionary<string, ulong>(origTemplate.NormalAndEventValue), // make deep copy
                            EventOnlyValue = new Dictionary<string, ulong>(origTemplate.EventOnlyValue), // make deep copy
                            IsRecordOnlyIFrame = origTemplate.IsRecordOnlyIFrame
                        });
                        VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("CopyTemplateasX0fromX1Str"), inputBoxDialog.Input, origTemplate.TemplateName), false);
                    }
                }
            }
        }

        private void CanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts false, so any source other than a list item leaves the command
            // disabled.
            if (e.OriginalSource is ListBoxItem)
            {
                e.CanExecute = true;
            }
        }
        #endregion

        private void RefreshFolderBrowserPanel()
        {
            // Drives are reset, and all old checkboxes are dropped before one is built per path.
            BaseConfig<RecordConfig>.Instance.ResetDrives();
            FolderBrowserPanel.Children.Clear();
            foreach (RecordConfig.Path path in _paths)
            {
                HddSelectCheckBox checkbox = new HddSelectCheckBox(FolderBrowserPanel.Children);
                // Two-way with the PropertyChanged trigger, so each edit of the path or tick goes
                // straight into the Path object rather than on focus loss.
                checkbox.SetBinding(HddSelectCheckBox.PathProperty, new Binding(nameof(RecordConfig.Path.DirectoryPath))
                {
                    Source = path,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
                checkbox.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(RecordConfig.Path.IsEnable))
                {
                    Source = path,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
                FolderBrowserPanel.Children.Add(checkbox);
            }
        }

        private void ClearTemplateListAdorner()
        {
            if (templateAdornerLayer == null)
            {
                return;
            }

            // Every adorner on the scroll viewer is removed, not only the last one added.
            Adorner[] adorners = templateAdornerLayer.GetAdorners(TemplateListScroll);
            if (adorners != null)
            {
                for (int index = 0; index < adorners.Count(); index++)
                {
                    Adorner adorner = adorners[index];
                    templateAdornerLayer.Remove(adorner);
                }
            }
        }

        private void SetTemplateGridBg(int index)
        {
            // The index parity picks one of the two brushes, and since both are light gray the
            // result is the same.
            if(index % 2 == 0)
            {
                TemplateGrid.Background = oddTemplateItemBk;
            }
            else
            {
                TemplateGrid.Background = evenTemplateItemBk;
            }
        }
       
        private void ShowSnapshot_Click(object sender, RoutedEventArgs e)
        {
            // Flips the saved flag and mirrors it into ShowAllSnapshot; it is written to disk with
            // the next SaveConfig.
            BaseConfig<RecordConfig>.Instance.ShowAllSnapshot = !BaseConfig<RecordConfig>.Instance.ShowAllSnapshot;
            ShowAllSnapshot = BaseConfig<RecordConfig>.Instance.ShowAllSnapshot;

            RefreshSnapShotColum();        
        }

        private void RefreshSnapShotColum()
        {
            // With snapshots shown, rows are 71 high and the snapshot column is visible; otherwise
            // rows are 24 high and the other column is visible.
            if(ShowAllSnapshot)
            {
                SiteListGrid.RowHeight = 71;
                ShowSnapShotColumn.Visibility = Visibility.Visible;
                HideSnapShotColumn.Visibility = Visibility.Collapsed;
            }
            else
            {
                SiteListGrid.RowHeight = 24;
                ShowSnapShotColumn.Visibility = Visibility.Collapsed;
                HideSnapShotColumn.Visibility = Visibility.Visible;
            }
        }

        private void TiggerSelection(object sender, MouseButtonEventArgs e)
        {
            // A click in the cell beside the box ticks or unticks it as a click on the box does.
            // A click on the box itself is handled by the box and never gets here.
            CheckBox checkBox = ((Grid)sender).Children[0] as CheckBox;
            // Null or false becomes true, and true becomes false.
            checkBox.IsChecked = checkBox.IsChecked != true;
            // Then runs the same handling as a click on the box, with the box as sender, so the
            // recording cap applies here too.
            DeviceSelectionBox_Click(checkBox, e);
        }

        private void DeviceSelectionBox_Click(object sender, RoutedEventArgs e)
        {
            RecordConfig instance = BaseConfig<RecordConfig>.Instance;
            // The row's site comes from the sender's DataContext; the site's IsSelected, not the
            // box's IsChecked, decides the branch.
            RecordConfig.Site SelectedSite = (sender as FrameworkElement).DataContext as RecordConfig.Site;
            if(SelectedSite.IsSelected)
            {
                // Checks the cap before enabling. Example: with MaxRecordNumber 16 and 16 already
                // counted, the box is unticked and nothing starts; at 15 the site is enabled and
                // the count becomes 16.
                if (instance.NowRecordChannelNumber >= MaxRecordNumber)
                {
                    CheckBox checkBox = sender as CheckBox;
                    checkBox.IsChecked = false;
                    return;
                }

                RecordManager.Instance.EnableChanneltoRecord(SelectedSite.SiteUID, SelectedSite.RealChannelIndex, SelectedSite.IsSelected, SelectedSite.TemplateEntry,SelectedSite.RecordType);
                instance.NowRecordChannelNumber++;
            }
            else
            {
                // Unticking disables the channel and lowers the shared count by one.
                RecordManager.Instance.DisableChannelfromRecord(SelectedSite.SiteUID, SelectedSite.RealChannelIndex);
                instance.NowRecordChannelNumber--;
            }
        }

        public int SetRecordConfigDelegate(stRecordConfig setconfig)
        {
            // Starts as FAILED; only the block run on the UI thread sets OK, and Invoke waits for
            // it, so the returned value reflects that block.
            REMOTE_CONTROL_RESULT res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Remote values outside the bounds are ignored here, and the stored durations keep
                // their old values.
                if (setconfig.iDuration <= postEventMaxDuration && setconfig.iDuration >= postEventMinDuration)
                {
                    _postEventDuration.Length = setconfig.iDuration; // = will trigger setter
                }

                if (setconfig.iPreAlarm <= preEventMaxDuration && setconfig.iPreAlarm >= preEventMinDuration)
                {
                    _preEventDuration.Length = setconfig.iPreAlarm; // = will trigger setter
                }

                // Values other than 0 and 1 leave IsEnable unchanged.
                if (setconfig.bCircularEnable == 1)
                {
                    _circularSpaceLimit.IsEnable = true;
                }
                else if (setconfig.bCircularEnable == 0)
                {
                    _circularSpaceLimit.IsEnable = false;
                }

                // A lifetime outside 0..60 is ignored; afterwards the enable flag follows the day
                // count, with any positive count enabling it and 0 disabling it.
                if (setconfig.iDataLifeTimeNum >= dataLifeTimeStart && setconfig.iDataLifeTimeNum <= dataLifeTimeEnd)
                {
                    _dataLifeTimeData.NumDays = setconfig.iDataLifeTimeNum;
                }

                if (_dataLifeTimeData.NumDays > 0)
                {
                    _dataLifeTimeData.IsEnable = true;
                }
                else
                {
                    _dataLifeTimeData.IsEnable = false;
                }

                // The boxes get the numbers as received, even those skipped above; any resulting
                // ValueChanged goes through EventDurationText_ValueChanged, which clamps and logs,
                // so an iDuration of 200 ends with Length 120.
                PostEventDurationText.Text = Convert.ToString(setconfig.iDuration);
                PreEventDurationText.Text = Convert.ToString(setconfig.iPreAlarm);
                CircularSpaceLimitCheckBox.IsChecked = _circularSpaceLimit.IsEnable;
                // The index equals the day count, as set up in the constructor.
                DataLifeTimeComboBox.SelectedIndex = _dataLifeTimeData.NumDays;
                DataLifeTimeCheckBox.IsChecked = _dataLifeTimeData.IsEnable;    

                res =  REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                BaseConfig<RecordConfig>.Instance.SaveConfig();
            }));
            return (int)res;
        }

        public int SetRecordTemplateDelegate(int type, IntPtr pArgs)
        {
            REMOTE_CONTROL_RESULT res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
            // The int is cast to the edit kind; pArgs is read as an ANSI string for delete and
            // new, and as a structure for schedule and rename.
            REMOTE_RECORD_EDIT_TEMPLATE editType = (REMOTE_RECORD_EDIT_TEMPLATE)type;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                switch (editType)
                {
                    case REMOTE_RECORD_EDIT_TEMPLATE.REMOTE_RECORD_EDIT_TEMPLATE_DEL:
                        {
                            string templateName = Marshal.PtrToStringAnsi(pArgs);
                            // Names are matched with string.Equals, which is exact and
                            // case-sensitive; every template with that name is a candidate for
                            // deletion.
                            IEnumerable<RecordConfig.Template> templateToDelete = _templates.Where(t => t.TemplateName.Equals(templateName));
                            if (templateToDelete.ToList().Count == 0)
                            {
                                res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
                            }
                            else if (templateToDelete.Count() >= _templates.Count)
                            {
                                res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
                            }   
                            else
                            {
                                // copy selection into a list. to prevent Enumerator exception thrown by IEnumerable.
                                var templatesToDelete = new List<RecordConfig.Template>();
                                foreach (var t in templateToDelete)
                                {
                                    templatesToDelete.Add(t);
                                }

                                // notify sites that new selection 
                                foreach(var t in templatesToDelete)
                                {
                                    _templates.Remove(t);
                                    // Sites on a deleted template, or on none, move to the first
                                    // remaining template's id and name.
                                    foreach (var s in _sites)
                                    {
                                        if (s.TemplateEntry == null || s.TemplateEntry == t.TemplateId)
                                        {
                                            s.TemplateEntry = _templates.FirstOrDefault().TemplateId;
                                            s.TemplateName = _templates.FirstOrDefault().TemplateName;
                                        }
                                    }
                                }

                                TemplateListBox.SelectedIndex = 0; // Preselect first item

                                // deallocate the list declared above
                                templatesToDelete.Clear();

                                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("DeleteTemplateX0Str"), templateName), true);
                                res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                            }

                            // The grid refresh and the save run whether the delete succeeded or
                            // failed.
                            SiteListGrid.Items.Refresh();
                            BaseConfig<RecordConfig>.Instance.SaveConfig();
                            break;
                        }

                    case REMOTE_RECORD_EDIT_TEMPLATE.REMOTE_RECORD_EDIT_TEMPLATE_NEW:
                        {
                            string templateName = Marshal.PtrToStringAnsi(pArgs);
                            IEnumerable<RecordConfig.Template> templateToAdd = _templates.Where(t => t.TemplateName.Equals(templateName));
                            // A name already in use fails the request; otherwise the template is
                            // added and OK is returned.
                            if (templateToAdd.ToList().Count == 0)
                            {
                                res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                                _templates.Add(new RecordConfig.Template() { TemplateName = templateName });

                                Dictionary<string, ulong> normalAndEventValue = new Dictionary<string, ulong>();
                                foreach (string day in TemplateSelector._dayOfWeek)
                                {
                                    // Each weekday key from TemplateSelector._dayOfWeek gets 2^48
                                    // - 1, the value with its low 48 bits set; Math.Pow gives an
                                    // exact double here, so the cast yields 281474976710655.
                                    // EventOnlyValue keeps the new template's default.
                                    normalAndEventValue[day] = (ulong)Math.Pow(2, 48) - 1;
                                }

                                // The new template is the last item, added just above.
                                _templates[_templates.Count - 1].NormalAndEventValue = normalAndEventValue;
                                
                                VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("AddTemplateX0Str"), _templates.Last().TemplateName), true);
                            }
                            else
                            {
                                res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;
                            }
                            // Saved on both branches.
                            BaseConfig<RecordConfig>.Instance.SaveConfig();
                            break;
                        }

                    case REMOTE_RECORD_EDIT_TEMPLATE.REMOTE_RECORD_EDIT_TEMPLATE_SCHEDULE:
                        {
                            stRecordTemplateEdit stEdit = (stRecordTemplateEdit)Marshal.PtrToStructure(pArgs, typeof(stRecordTemplateEdit));
                            IEnumerable<RecordConfig.Template> templateToEdit = _templates.Where(t => t.TemplateName.Equals(stEdit.sTemplateName));
                            // Every template with the given name is rewritten; when none matches
                            // nothing changes, but OK is still returned.
                            foreach (RecordConfig.Template theSelectedTemplate in templateToEdit)
                            {
                                //construct new data structure for notify connected bindings
                                Dictionary<string, ulong> newNormalAndEvent = new Dictionary<string, ulong>();
                                Dictionary<string, ulong> newEventOnly = new Dictionary<string, ulong>();
                                int templateIndex = _templates.IndexOf(theSelectedTemplate);
                                // The seven days map by index onto _dayOfWeek; a day whose value
                                // is 0 gets no key, so an all-zero event-only array leaves
                                // EventOnlyValue empty.
                                for (int day = 0; day < 7; day++)
                                {
                                    if (stEdit.ulNormalAndEventValue[day] != 0)
                                    {
                                        newNormalAndEvent.Add(TemplateSelector._dayOfWeek[day], stEdit.ulNormalAndEventValue[day]);
                                    }

                                    if (stEdit.ulEventOnlyValue[day] != 0)
                                    {
                                        newEventOnly.Add(TemplateSelector._dayOfWeek[day], stEdit.ulEventOnlyValue[day]);
                                    }
                                }

                                _templates[templateIndex].NormalAndEventValue = newNormalAndEvent;
                                _templates[templateIndex].EventOnlyValue = newEventOnly;
                                //notify binding of selection, when it's visible
                                if (TemplateListBox.SelectedItem == _templates[templateIndex])
                                {
                                    templateSelector.SetTemplateSource(TemplateListBox.SelectedItem as RecordConfig.Template);
                                }
                            }

                            BaseConfig<RecordConfig>.Instance.SaveConfig();
                            res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                            VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "---", "---",(string)FindResource("RecordTemplateConfigStr"), true);
                            break;
                        }

                    case REMOTE_RECORD_EDIT_TEMPLATE.REMOTE_RECORD_EDIT_TEMPLATE_RENAME:
                        {
                            stRecordTemplateReName stRename = (stRecordTemplateReName)Marshal.PtrToStructure(pArgs, typeof(stRecordTemplateReName));
                            IEnumerable<RecordConfig.Template> templateToRename = _templates.Where(t => t.TemplateName.Equals(stRename.sTemplateOldName));
                            // Every template with the old name is renamed, and OK is returned even
                            // when none matched.
                            foreach (RecordConfig.Template theSelectedTemplate in templateToRename)
                            {
                                //notify the [_templates] collection does Not work in this case
                                theSelectedTemplate.TemplateName = stRename.sTemplateNewName;
                            }
                            BaseConfig<RecordConfig>.Instance.SaveConfig();
                            VMSLog.Instance.AddOperatorLogItem(eTabName.Record, "--", "--", string.Format((string)FindResource("RenameTemplatefromX0ToX1Str"), stRename.sTemplateOldName, stRename.sTemplateNewName), true);
                            res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                            break;
                        }
                    // An unknown edit kind leaves the result FAILED.
                    default:
                        break;
                }
            }));
            return (int)res;
        }

        public int SetRecordTemplateEditChDelegate(IntPtr pArgs, int uid, int nch)
        {
            // The structure is read on the calling thread before dispatch.
            stRecordEditTemplateNameSelected stRename = (stRecordEditTemplateNameSelected)Marshal.PtrToStructure(pArgs, typeof(stRecordEditTemplateNameSelected));
            REMOTE_CONTROL_RESULT res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_FAILED;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                IEnumerable<RecordConfig.Template> templateName = _templates.Where(t => t.TemplateName.Equals(stRename.sTemplateName));
                // The uid must resolve to a known site; otherwise no row changes, the config is
                // still saved and FAILED is returned.
                SiteInfo site = SiteManager.GetSitefromUID(uid);
                if (site != null)
                {
                    // Rows for this uid and channel number.
                    IEnumerable<RecordConfig.Site> SiteChanges = _sites.Where(s => s.SiteUID == uid && s.RealChannelIndex == nch);
                    if (templateName.ToList().Count != 0)
                    {
                        foreach (RecordConfig.Template t in templateName)
                        {
                            lock (BaseConfig<RecordConfig>.Instance.RecordConnfigLock)
                            {
                                // The break means only the first matching row is reassigned for
                                // each template; with duplicate template names, that first row
                                // ends on the last matching template's id.
                                foreach (RecordConfig.Site SelectedSite in SiteChanges)
                                {
                                    SelectedSite.TemplateName = stRename.sTemplateName;
                                    SelectedSite.TemplateEntry = t.TemplateId;
                                    res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                                    break;
                                }
                            }
                        }
                    }

                    // Every matching row then takes iSelected: 1 ticks it, 0 unticks it, other
                    // values leave it. This path sets IsSelected directly, without the
                    // MaxRecordNumber check, the RecordManager calls or the NowRecordChannelNumber
                    // count done in DeviceSelectionBox_Click.
                    foreach (RecordConfig.Site SelectedSite in SiteChanges)
                    {
                        if (stRename.iSelected == 1)
                        {
                            SelectedSite.IsSelected = true;
                        }
                        else if (stRename.iSelected == 0)
                        {
                            SelectedSite.IsSelected = false;
                        }
                        // Outside hybrid mode, and only when ChangeTabInHybrid is off, recorder
                        // types switch every view of the uid and other types switch view 0; in
                        // hybrid mode view 1 is switched; otherwise no view changes.
                        if (ViewConfig.Instance.bIsHybrid == false && ViewConfig.Instance.ChangeTabInHybrid == false)
                        {
                            if (site.eType == DeviceType.DVR || 
                                site.eType == DeviceType.NVR ||
                                site.eType == DeviceType.VSS)
                            {
                                IEnumerable<View> viewsToChange = ViewConfig.Instance.ViewList.Where(t => t.SiteUid == uid);
                                foreach (View V in viewsToChange)
                                {
                                    V.SetLiveStream(uid, nch);
                                }
                            }
                            else
                            {
                                ViewConfig.Instance.ViewList[0].SetLiveStream(uid, nch);
                            }
                        }
                        else if (ViewConfig.Instance.bIsHybrid == true)
                        {
                            ViewConfig.Instance.ViewList[1].SetLiveStream(uid, nch);
                        }
                        // A matching row yields OK even if no template name matched.
                        res = REMOTE_CONTROL_RESULT.REMOTE_CONTROL_RESULT_OK;
                        VMSLog.Instance.AddOperatorLogItem(eTabName.Record, SelectedSite.SiteName, SelectedSite._siteInfo.eType.ToString(), (string)FindResource("EditSiteRecordTemplate"), true);
                    }                    
                    // Rows are re-read so the grid shows the new template and tick state.
                    SiteListGrid.Items.Refresh();
                }
                // Saved even when the site was not found.
                BaseConfig<RecordConfig>.Instance.SaveConfig();
            }));
            return (int)res;
        }
    }
}
