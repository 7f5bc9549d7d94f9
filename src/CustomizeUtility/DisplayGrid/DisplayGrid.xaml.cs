/*
 * Hosts the camera tile grid for live view and playback, and turns mouse clicks on tiles into
 * selection, single-tile zoom and restore, or, in edit mode, resizing through an adorner and
 * adding or removing grid columns and rows through splitToolbar. For each layout mode (Auto,
 * Custom, Browse) the shown view keeps a list of named spans, mirrored by toggle buttons in
 * AddSplitSpansPanel. Each span also has a map from "siteUid,channel" keys to tile indices:
 * saveMap writes these maps and setNewIndex reads them to place cameras. Audio goes through native
 * CMSSDK calls: the EnableAudio setter switches site audio streams, PlayAudio mutes the old tile
 * and plays the new one, and a static callback replays audio once a site confirms. Edit mode
 * copies the current span and map when it starts and writes them back when it ends, unless
 * saveBtn_Click has replaced the copies first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CMSSDK;
using VMS.ChromeTab;
using VMS.Dialogs.InputBox;
using VMS.Dialogs.Snapshot;
using VMS.TabItems;
using VMS.TabItems.LiveView;
using VMS.TabItems.Playback;

namespace VMS.CustomizeUtility.DisplayGrid
{
    public partial class DisplayGrid : UserControl
    {
        #region Field
        /// <summary>
        /// The one adorner shown on the tile being resized in edit mode. ShowResizeAdorner replaces
        /// it when a different tile is picked, and CloseResizeAdorner detaches it and sets it back
        /// to null.
        /// </summary>
        private ResizingAdorner _resizeAdorner = null;
        /// <summary>
        /// bCol, bRow and _BIDX hold the browse tile's column, row and flat index, taken by
        /// GetBrowseDisplayColRow before a column or row changes. ChangeBrowseIDX_Add and
        /// ChangeBrowseIDX_Remove then rebuild the index with the new column count. For example, a
        /// tile at row 1, column 2 of a 3-column grid gives _BIDX 1*3+2 = 5. After a column is
        /// added it becomes 1*4+2 = 6.
        /// </summary>
        int bCol;
        int bRow;
        int _BIDX;
        public bool Edited;
        /// <summary>
        /// The tile whose selectedBorder is showing. Change it only through
        /// SetDisplayContentSelection so the borders stay in step. EnableAudioStream(int) also
        /// reads it to decide whether an audio reply should trigger a replay.
        /// </summary>
        public DisplayContent SelectedDisplayContent;
        /// <summary>
        /// The tile that SetAudioCallback plays audio on again, but only when the reply comes from
        /// the same site uid as this tile.
        /// </summary>
        public DisplayContent PlayAudioDisplayContent;
        /// <summary>
        /// The page combo index saved while leaving the Auto layout. actionSetIdxFirstCamera
        /// multiplies it by the page size to find the first camera of that page.
        /// </summary>
        private int BeforePageOne;
        public bool LayoutCombo_SelectionChanged;
        /// <summary>
        /// The stream-server index of the first camera on the remembered Auto page, minus the
        /// cameras of views listed before this one. SetCamIntervalPage and AddSplitSpan_Click add
        /// it as a new span's starting camera. It stays null until a mode change with a removed
        /// combo item runs actionSetIdxFirstCamera.
        /// </summary>
        private int? AutoFirstIndx = null;
        public bool EnableInstantRecord { get; set; }
        /// <summary>
        /// The span button whose context menu was last opened. ContextMenu_Opened sets it and
        /// MenuItem_Click renames that span.
        /// </summary>
        private ToggleButton SelectSpan = null;
        /// <summary>
        /// _backupSpan and _backupMap are copies of the current span and its uid map, taken when
        /// edit mode starts. editBtn_Unchecked writes them back at the current span index, so
        /// unsaved edits are dropped. saveBtn_Click replaces them with the saved state, so leaving
        /// edit mode keeps what was saved.
        /// </summary>
        private SplitSpan _backupSpan = null;
        private Dictionary<string, int> _backupMap = null;
        /// <summary>
        /// Only assignments through this property switch the site audio streams. A value written
        /// straight to the dependency property, as WPF bindings do, stores the flag without calling
        /// EnableAudioStream.
        /// </summary>
        public bool EnableAudio
        {
            get { return (bool)GetValue(EnableAudioProperty); }
            set
            {
                SetValue(EnableAudioProperty, value);
                EnableAudioStream(value);
            }
        }

        public bool IsPlayback
        {
            get { return (bool)GetValue(IsPlaybackProperty); }
            set { SetValue(IsPlaybackProperty, value); }
        }
        /// <summary>
        /// Defaults to false. When true, OnRender hides the editing controls, Loaded marks every
        /// tile as local playback, and audio and expander actions go through TabItemPlayback
        /// instead of the live view.
        /// </summary>
        public static readonly DependencyProperty IsPlaybackProperty =
          DependencyProperty.Register("IsPlayback", typeof(bool), typeof(DisplayGrid),
          new PropertyMetadata(false));
        #endregion

        #region Methods
        /// <summary>
        /// Backing store for EnableAudio, registered with RegisterAttached and defaulting to false.
        /// PlayAudio and SetAudioCallback compare the state of site audio against it.
        /// </summary>
        public static readonly DependencyProperty EnableAudioProperty =
            DependencyProperty.RegisterAttached(
                "EnableAudio", typeof(bool), typeof(DisplayGrid), new PropertyMetadata(false));

        /// <summary>
        /// Native audio entry points in CMSSDK.dll, each taking a site uid and, where shown, a
        /// channel index. Callers wrap each call in a try/catch that writes to the console, so a
        /// load or marshalling exception does not escape the UI handler that made the call.
        /// </summary>
        [DllImport("CMSSDK.dll", EntryPoint = "isAudioOn")]
        static extern bool isAudioOn(int uid);
        [DllImport("CMSSDK.dll", EntryPoint = "playCHAudio")]
        private static extern void playCHAudio(int uid, int iCh);
        [DllImport("CMSSDK.dll", EntryPoint = "muteCHAudio")]
        private static extern void muteCHAudio(int uid, int iCh);
        [DllImport("CMSSDK.dll", EntryPoint = "playCHAudio_Local")]
        private static extern void playCHAudio_Local(int uid, int iCh);
        [DllImport("CMSSDK.dll", EntryPoint = "muteCHAudio_Local")]
        private static extern void muteCHAudio_Local(int uid, int iCh);
        [DllImport("CMSSDK.dll", EntryPoint = "muteAllCHAudio")]
        private static extern void muteAllCHAudio(int uid);
        /// <summary>
        /// Holding the callback delegate in a static field keeps it reachable for the garbage
        /// collector while native code may still call it back after SendCommand returns.
        /// </summary>
        public static SENDCOMMAND_CALLBACK setAudioCallback = SetAudioCallback;
        /// <summary>
        /// Receives replies to CMD_SET_AUDIO commands sent with setAudioCallback. The reply may
        /// come off the UI thread, so the grid lookup, the EnableAudio read and PlayAudio run later
        /// on the application dispatcher through BeginInvoke.
        /// </summary>
        public static void SetAudioCallback(IntPtr pParam, int uid, int cmdType, bool bResult, IntPtr retInfo, int error_no)
        {
            // Once the site's audio stream is on, the live tile that owns audio plays again (as
            // RemotePbExpanderContent.OnSetAudio does for playback); not while the grid's audio is
            // off.
            if (!bResult)
                return;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The grid is found through ViewConfig because a static callback has no instance.
                // If no grid is registered, the reply is ignored.
                DisplayGrid grid = ViewConfig.Instance.pDisPlayGrid;
                if (grid == null || !grid.EnableAudio)
                    return;
                DisplayContent dc = grid.PlayAudioDisplayContent;
                // A null original tile means PlayAudio skips its mute step and only turns on the
                // owner's channel.
                if (dc != null && dc.GetSiteUid() == uid)
                    grid.PlayAudio(dc, null);
            }));
        }
        #endregion

        /// <summary>
        /// Links the split toolbar back to this grid so the toolbar can reach it. FireModeSelection
        /// starts true so the first mode-combo change may call changeSpan.
        /// </summary>
        public DisplayGrid()
        {
            InitializeComponent();
            this.SelectedDisplayContent = null;
            splitToolbar.displayGrid = this;
            FireModeSelection = true;
        }

        private void DisplayGrid_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private bool displaygridInitialed = false;
        /// <summary>
        /// Syncs the device-list button with the live view tab's device expander and, for playback,
        /// marks each tile as local playback. Errors from the tile loop are swallowed. The one-time
        /// block then applies the hybrid option from config and selects combo index 0 (Auto).
        /// </summary>
        private void DisplayGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var item = ChromeTabControl.GetItemList().FirstOrDefault(x => x as TabItemLiveView != null) as TabItemLiveView;
            if (item != null)
            {
                ListDeviceButton.IsChecked = item.DeviceExpander.IsExpanded;
            }
            try
            {
                foreach (DisplayContent dc in this.splitToolbar.GetDisplayContentList())
                {
                    if (IsPlayback)
                        dc.SetCurrentType(CMSSDK.VIEW_PLAY_TYPE.VIEW_LOCAL_PB);
                }

                if (DisplayGridDragDrop.GetIsIntegrateWithView(this))
                {
                    ListView.Visibility = Visibility.Collapsed;
                }
            }
            catch { }

            if (!displaygridInitialed)
            {
                if (item != null && BaseConfig<VMS.TabItems.VMSConfig.VMSConfig>.Instance.InitialAsHybrid)
                {
                    ViewConfig.Instance.GetViewManagement().hybridCB.IsChecked = true;
                }
                // displaygridInitialed is still false while this selection fires
                // SplitSpanModeCombo_SelectionChanged. So that first pass does not write
                // ModeComboIdx or _currentlayout to the view, and does not call ChangeAutoPage.
                SplitSpanModeCombo.SelectedIndex = 0;
                displaygridInitialed = true;
            }
        }

        /// <summary>
        /// In playback, every render pass unchecks edit mode and collapses and disables the
        /// instant-record, edit-panel and span add/remove controls. This applies the playback state
        /// again whenever the control redraws.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.IsPlayback)
            {
                this.InstantRecordBtn.IsEnabled = false;
                this.InstantRecordBtn.Visibility = Visibility.Collapsed;
                this.editBtn.IsChecked = false;
                this.editPanel.IsEnabled = false;
                this.editPanel.Visibility = Visibility.Collapsed;
                this.AddSplitSpan.IsEnabled = false;
                this.AddSplitSpan.Visibility = Visibility.Collapsed;
                this.RemoveSplitSpan.IsEnabled = false;
                this.RemoveSplitSpan.Visibility = Visibility.Collapsed;
            }
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Fills SplitSpanModeCombo in the selected language, passing the IsShowed flags of the
        /// first two views. ViewConfig.ViewList must therefore hold at least two views.
        /// </summary>
        private void InitialModeCombobox()
        {
            var mWin = (VMS.MainWindow)Application.Current.MainWindow;
            string lan = mWin.LanguageDict[mWin.CurSelLanguage];
            UIFunctions.CreateComboboxItems(SplitSpanModeCombo, ViewConfig.Instance.ViewList[0].IsShowed, ViewConfig.Instance.ViewList[1].IsShowed, lan);
        }

        /// <summary>
        /// Has three paths. In edit mode, a single click puts the resize adorner on a tile.
        /// Otherwise a double click toggles between one zoomed tile and the earlier split, and a
        /// single click selects a tile. WPF raises the click with ClickCount 1 before ClickCount 2,
        /// so the tile under a double click is already selected when the zoom path reads
        /// SelectedDisplayContent.
        /// </summary>
        public void splitGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            View SV = this.splitToolbar.ShowedView;
            List<SplitSpan> Spans = SV.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);
            // The edit path returns early, so clicks while editing never change the selection or
            // the current camera.
            if (this.editBtn.IsChecked == true)
            {
                if (e.ClickCount == 1)
                {
                    var dc = e.Source as DisplayContent;
                    if ((dc != null) && DisplayGridDragDrop.GetIsIntegrateWithView(this))
                    {
                        ShowResizeAdorner(dc);
                        if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                        {
                            ViewConfig.Instance.ShowedView.BrowseDisplayUIElements(dc);
                        }
                    }
                }
                return;
            }
            else
            {
                if (e.ClickCount == 2)
                {
                    // A double click does nothing during non-normal local playback in local
                    // playback mode.
                    if (!LocalPbStackPanel.Instance.IsNormalPb && TabItemPlayback.Instance.currentPbMode == PbMode.LocalPbMode)
                        return;

                    var dc = e.Source as DisplayContent;
                    if (dc != null)
                    {
                        dc._isChanging = true;
                        dc.SetMotionSetupAction(DisplayContent.MotionAction.splitMode_1);
                    }

                    // Already zoomed to one tile, so restore the split saved before the zoom.
                    // Playback always goes back to span 0, while live uses the saved span index.
                    if (eSpiltMode.split_1 == this.splitToolbar.CurrentSplit)
                    {
                        if (IsPlayback)
                        {
                            this.splitToolbar.SetSplit(Spans, 0, SV.SplitModeBefore1, SV.SplitFirstIndexBefore1);
                            editPanel.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.splitToolbar.SetSplit(Spans, SV.SplitSpanIndexBefore1, SV.SplitModeBefore1, SV.SplitFirstIndexBefore1);
                            // When motion setup is open, leaving the zoom on a dewarped tile
                            // clears that tile's motion-window canvas.
                            if (DeviceContent.Instance.MotionSetupExp.IsExpanded)
                            {
                                if (dc != null && (dc.DewarpMode != CMSSDK.DEWARP_MODE.DEWARP_MODE_NONE || dc.IsDewarping))
                                {
                                    dc.MotionWindowCanvas.Children.Clear();
                                }
                            }

                            if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                            {
                                // SpanPreviousIndex[ModeComboIdx] is the index of the span now
                                // shown for the current mode. The same lookup is used throughout
                                // this class.
                                if (Spans[SV.SpanPreviousIndex[SV.ModeComboIdx]].HasBrowseDisplay)
                                {
                                    ViewConfig.Instance.ShowedView.BrowseMode_BackToSplit1(dc);
                                }
                            }
                            editPanel.Visibility = Visibility.Visible;
                            // Stops any warning sound that is playing when a live tile leaves
                            // zoom.
                            WarningAudioPlay(false);
                        }

                        // Clears the saved state after the restore. SplitModeBefore1 takes
                        // whatever CurrentSplit is after SetSplit has run.
                        SV.SplitSpanIndexBefore1 = 0;
                        SV.SplitModeBefore1 = this.splitToolbar.CurrentSplit;
                        SV.SplitFirstIndexBefore1 = 0;
                    }
                    else
                    {
                        // With no selected tile, a double click on an empty area does nothing.
                        // Otherwise the current split, span and first index are saved, so the next
                        // double click can restore them, before the selected tile is shown alone
                        // by its nViewOrder.
                        if (SelectedDisplayContent != null)
                        {
                            SV.SplitSpanIndexBefore1 = this.splitToolbar.CurrentSplitSpanIndex;
                            SV.SplitModeBefore1 = this.splitToolbar.CurrentSplit;
                            SV.SplitFirstIndexBefore1 = this.splitToolbar.CurrentFirstIndex;
                            this.splitToolbar.SetSplit(eSpiltMode.split_1, SelectedDisplayContent.nViewOrder);
                            editPanel.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else if (e.ClickCount == 1)
                {
                    // Hides the motion windows of the camera selected before, so only the newly
                    // clicked tile can show them.
                    if (ViewConfig.Instance.SelectedCamera != null)
                    {
                        DisplayContent CurSelected = ViewConfig.Instance.SelectedCamera.GetDisplayContent();
                        if (CurSelected != null)
                            CurSelected.SetMotionWindowsVisible(CurSelected, false);
                    }

                    DisplayContent dc = e.Source as DisplayContent;
                    // A click that is not on a tile passes null, which clears the selection
                    // border.
                    SetDisplayContentSelection(dc);

                    // On the live grid, a click makes the tile the current camera. In Browse mode,
                    // clicking a tile other than the browse tile tells the view to act on it.
                    if (dc != null && DisplayGridDragDrop.GetIsIntegrateWithView(this))
                    {
                        ViewConfig.Instance.SetCurSelCamera(dc.nViewOrder);
                        if (DeviceContent.Instance.MotionSetupExp.IsExpanded)
                        {
                            dc.SetMotionWindowsVisible(dc, true);
                        }

                        if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                        {
                            int? BIDX = Spans[SV.SpanPreviousIndex[SV.ModeComboIdx]].BrowseDC_idx;
                            if (BIDX.HasValue)
                            {
                                if (dc.nViewOrder != BIDX.Value)
                                {
                                    ViewConfig.Instance.ShowedView.PlayBrowse_MouseDownOnDisplayGrid(dc);
                                }
                            }
                        }
                    }
                    else if (dc != null)
                    {
                        // On the playback grid the click sets playback's current camera instead.
                        TabItemPlayback.Instance.SetCurSelCamera(dc.nViewOrder);
                    }
                    // Runs for every single click outside edit mode, even one that misses all
                    // tiles.
                    ViewConfig.Instance.HideExpanders();
                }
            }
        }

        /// <summary>
        /// Created on the first play request and reused after that. Stopping does nothing until it
        /// exists.
        /// </summary>
        public System.Windows.Media.MediaPlayer mPlayer;
        /// <summary>
        /// Plays or stops a warning sound. A play request with a null path only creates the player.
        /// The path is opened as a relative URI, and Stop/Open/Play run inside a lock on the player
        /// so callers that lock the same object do not overlap.
        /// </summary>
        public void WarningAudioPlay(bool play, string path = null)
        {
            if (play && mPlayer == null)
                mPlayer = new System.Windows.Media.MediaPlayer();
            if (mPlayer != null)
            {
                if (play)
                {
                    if (path == null)
                        return;

                    lock (mPlayer)
                    {
                        // Stops the previous sound first, so a new warning replaces the old one
                        // instead of overlapping it.
                        if (mPlayer.HasAudio)
                            mPlayer.Stop();
                        mPlayer.Open(new Uri(path, UriKind.Relative));
                        mPlayer.Play();
                    }
                }
                else
                {
                    lock (mPlayer)
                    {
                        mPlayer.Stop();
                    }
                }
            }
        }

        private void ShowResizeAdorner(DisplayContent dc)
        {
            if (_resizeAdorner == null)
            {
                _resizeAdorner = new ResizingAdorner(this.resizingCanvas, this, dc);
            }
            else
            {
                // Picking a different tile closes the current adorner and recurses once. That
                // recursion then takes the null branch and builds a fresh adorner on the new tile.
                if (!_resizeAdorner.DC.Equals(dc))
                {
                    CloseResizeAdorner();
                    ShowResizeAdorner(dc);
                    return;
                }
            }

            // Update runs on both the new and the reused adorner, so it follows the tile's current
            // size and place.
            _resizeAdorner.Update();
        }

        private void CloseResizeAdorner()
        {
            if (_resizeAdorner != null)
            {
                _resizeAdorner.Detach();
                _resizeAdorner = null;
            }
        }

        /// <summary>
        /// Only does anything in edit mode. It rebuilds the remove buttons and shows the adorner
        /// again after the grid changes. If the adorner's tile order is past the camera count and
        /// the grid has fewer children than cameras, the adorner moves to the first child. For
        /// example, with 4 cameras, an adorner on order 6 and 3 children, it moves to children[0].
        /// </summary>
        internal void redrawEditMode()
        {
            if (editBtn.IsChecked == true)
            {
                resetRemoveBtn();

                var camNum = this.splitToolbar.ShowedView.CameraList.Count;
                if (_resizeAdorner != null)
                {
                    if (_resizeAdorner.DC.nViewOrder > camNum)
                    {
                        if (splitGrid.Children.Count < camNum)
                        {
                            ShowResizeAdorner(splitGrid.Children[0] as DisplayContent);
                        }
                        else
                        {
                            ShowResizeAdorner(_resizeAdorner.DC);
                        }

                    }
                    else
                    {
                        ShowResizeAdorner(_resizeAdorner.DC);
                    }
                }
            }
        }

        private void InstantRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            // Starts or stops instant recording according to EnableInstantRecord, which is set
            // outside this code.
            RecordManager.Instance.PushRecordTask(EnableInstantRecord ?
                RecordManager.WorkingType.StartInstant : RecordManager.WorkingType.StopInstant);
        }

        private void AudioBtn_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            bool bEnable = btn.IsChecked.Value;

            // The live grid updates ViewConfig's audio setting and the playback grid updates
            // TabItemPlayback's.
            if (DisplayGridDragDrop.GetIsIntegrateWithView(this))
            {
                ViewConfig.Instance.SetAudio(bEnable);
            }
            else
            {
                TabItemPlayback.Instance.SetAudio(bEnable);
            }
            // The setter stores the value PlayAudio and the audio replies read, then switches the
            // stream.
            EnableAudio = bEnable;
        }

        /// <summary>
        /// Puts remove buttons back on the grid. Every column and row except the last goes into the
        /// skip sets, and the last is skipped as well when (count-1)² is below the camera count. So
        /// a button appears only on the last column or row, and only when removing it still leaves
        /// at least as many cells as cameras. For example, 4 columns and 8 cameras: 3² = 9 ≥ 8, so
        /// column 3 gets a button. With 10 cameras there is none. Grids of 2 or fewer columns never
        /// get one.
        /// </summary>
        private void resetRemoveBtn()
        {
            clearRemoveBtn();

            // Indices 0 and 1 are always skipped, so a grid needs at least three columns or rows
            // before a remove button can appear.
            HashSet<int> dicColumn = new HashSet<int>();
            HashSet<int> dicRow = new HashSet<int>();
            var camNum = this.splitToolbar.ShowedView.CameraList.Count;
            dicColumn.Add(0);
            dicColumn.Add(1);
            dicRow.Add(0);
            dicRow.Add(1);

            if (splitGrid.ColumnDefinitions.Count - 1 > 2)
            {
                for (int i = 2; i < splitGrid.ColumnDefinitions.Count - 1; i++)
                {
                    dicColumn.Add(i);
                }
            }
            if (splitGrid.RowDefinitions.Count - 1 > 2)
            {
                for (int i = 2; i < splitGrid.RowDefinitions.Count - 1; i++)
                {
                    dicRow.Add(i);
                }
            }

            // Math.Pow compares the square of the remaining column count. For example, 3 columns
            // leave 2² = 4 cells, so with 5 cameras the last column keeps no button.
            if (System.Math.Pow(splitGrid.ColumnDefinitions.Count - 1, 2) < camNum)
            {
                dicColumn.Add(splitGrid.ColumnDefinitions.Count - 1);
            }
            if (System.Math.Pow(splitGrid.RowDefinitions.Count - 1, 2) < camNum)
            {
                dicRow.Add(splitGrid.RowDefinitions.Count - 1);
            }

            if (splitGrid.ColumnDefinitions.Count > 1)
            {
                for (int i = 0; i < splitGrid.ColumnDefinitions.Count; i++)
                {
                    if (!dicColumn.Contains(i))
                    {
                        Button btn = new Button()
                        {
                            Style = this.FindResource("AddRemoveBtnStyle") as Style,
                            Tag = "Remove Column",
                            Content = new Image { Source = new BitmapImage(new Uri(@"\Images\remove_column.png", UriKind.RelativeOrAbsolute)) },
                            MaxHeight = 24.0,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Top,
                            Padding = new Thickness(0.0),
                            Margin = new Thickness(6.0)
                        };

                        splitGrid.Children.Add(btn);
                        Grid.SetColumn(btn, i);
                        // A Z-index of 1 draws the button above the tile in the same cell.
                        Panel.SetZIndex(btn, 1);
                    }
                }
            }
            if (splitGrid.RowDefinitions.Count > 1)
            {
                for (int i = 0; i < splitGrid.RowDefinitions.Count; i++)
                {
                    if (!dicRow.Contains(i))
                    {
                        Button btn = new Button()
                        {
                            Style = this.FindResource("AddRemoveBtnStyle") as Style,
                            Tag = "Remove Row",
                            Content = new Image { Source = new BitmapImage(new Uri(@"\Images\remove_row.png", UriKind.RelativeOrAbsolute)) },
                            MaxHeight = 24.0,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            Padding = new Thickness(0.0),
                            Margin = new Thickness(6.0)
                        };

                        splitGrid.Children.Add(btn);
                        Grid.SetRow(btn, i);
                        Panel.SetZIndex(btn, 1);
                    }
                }
            }
        }

        private void clearRemoveBtn()
        {
            // Collects the buttons before removing them, because removing from Children while
            // iterating it would break the enumeration. Every Button child of splitGrid goes, not
            // only the remove buttons.
            List<Button> btns = new List<Button>();
            foreach (var child in splitGrid.Children)
            {
                if (child is Button)
                {
                    btns.Add(child as Button);
                }
            }
            foreach (var btn in btns)
            {
                splitGrid.Children.Remove(btn);
            }
        }

        /// <summary>
        /// Turns the adorner's pixel drag on each edge into whole grid cells, dividing by the first
        /// row's height or the first column's width. Any edge with a non-zero result is passed to
        /// the toolbar's extend call. The edges go top, bottom, left, then right, with UpdateLayout
        /// after each, so the next edge reads the tile's updated position. For example, a row of
        /// 120 px and top of -130 round to -1. Math.Round rounds half to even, so a 60 px drag
        /// (0.5) does nothing and 180 px (1.5) moves two cells.
        /// </summary>
        internal void UpdateSplitGrid(DisplayContent dc, double left, double top, double right, double bottom)
        {
            //For col, row should depend on row size
            if (0 < this.splitGrid.RowDefinitions.Count)
            {
                var height = this.splitGrid.RowDefinitions[0].ActualHeight;

                int row = top > 0.0 ? (int)Math.Round(top / height) : (int)Math.Round(top / height);
                if (row != 0)
                {
                    this.splitToolbar.TopExtendRow(Grid.GetColumn(dc), Math.Max(1, Grid.GetColumnSpan(dc)), Grid.GetRow(dc), Math.Max(1, Grid.GetRowSpan(dc)), row);
                    this.splitGrid.UpdateLayout();
                }
            }

            if (0 < this.splitGrid.RowDefinitions.Count)
            {
                var height = this.splitGrid.RowDefinitions[0].ActualHeight;
                int row = bottom > 0.0 ? (int)Math.Round(bottom / height) : (int)Math.Round(bottom / height);
                if (row != 0)
                {
                    this.splitToolbar.BottomExtendRow(Grid.GetColumn(dc), Math.Max(1, Grid.GetColumnSpan(dc)), Grid.GetRow(dc), Math.Max(1, Grid.GetRowSpan(dc)), row);
                    this.splitGrid.UpdateLayout();
                }
            }

            if (0 < this.splitGrid.ColumnDefinitions.Count)
            {
                var width = this.splitGrid.ColumnDefinitions[0].ActualWidth;
                int col = left > 0.0 ? (int)Math.Round(left / width) : (int)Math.Round(left / width);
                if (col != 0)
                {
                    this.splitToolbar.LeftExtendColumn(Grid.GetColumn(dc), Math.Max(1, Grid.GetColumnSpan(dc)), Grid.GetRow(dc), Math.Max(1, Grid.GetRowSpan(dc)), col);
                    this.splitGrid.UpdateLayout();
                }
            }

            if (0 < this.splitGrid.ColumnDefinitions.Count)
            {
                var width = this.splitGrid.ColumnDefinitions[0].ActualWidth;
                int col = right > 0.0 ? (int)Math.Round(right / width) : (int)Math.Round(right / width);
                if (col != 0)
                {
                    this.splitToolbar.RightExtendColumn(Grid.GetColumn(dc), Math.Max(1, Grid.GetColumnSpan(dc)), Grid.GetRow(dc), Math.Max(1, Grid.GetRowSpan(dc)), col);
                    this.splitGrid.UpdateLayout();
                }
            }
            this.resetRemoveBtn();
        }

        private void editBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Turning off hit testing keeps the layout mode from changing while edits are pending.
            this.SplitSpanModeCombo.IsHitTestVisible = false;
            View SV = this.splitToolbar.ShowedView;
            List<SplitSpan> Spans = SV.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);
            int idx = SV.SpanPreviousIndex[SV.ModeComboIdx];
            List<Dictionary<string, int>> Maps = SV.GetUidMap();

            Edited = true;

            // Copies of the current span and its uid map, which editBtn_Unchecked writes back
            // unless saveBtn_Click replaces them first.
            _backupSpan = new SplitSpan(Spans[idx]);
            _backupMap = new Dictionary<string, int>(Maps[idx]);

            resetRemoveBtn();
            // While editing, tiles can be both dragged and dropped, and the dragged visual uses
            // DraggedDisplayContentTemplate.
            DisplayGridDragDrop.SetIsDropTarget(this.splitGrid, true);
            DisplayGridDragDrop.SetIsDragSource(this.splitGrid, true);
            DisplayGridDragDrop.SetDraggedItemTemplate(splitGrid, (DataTemplate)this.FindResource("DraggedDisplayContentTemplate"));
            if (DisplayGridDragDrop.GetIsIntegrateWithView(this))
            {
                // Clears the camera and tile selection. SetDisplayContentSelection accepts null
                // even in edit mode, because only a non-null tile is refused there. The adorner
                // then starts on the first child of splitGrid.
                ViewConfig.Instance.SetCurSelCamera(null, false);
                SetDisplayContentSelection(null);
                ShowResizeAdorner(splitGrid.Children[0] as DisplayContent);
            }

            // Motion setup is closed because its windows would otherwise stay drawn over tiles
            // being rearranged.
            if (DeviceContent.Instance.MotionSetupExp.IsExpanded)
                DeviceContent.Instance.MotionSetupExp.IsExpanded = false;
        }

        private void editBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SplitSpanModeCombo.IsHitTestVisible = true;
            View SV = this.splitToolbar.ShowedView;
            List<SplitSpan> Spans = SV.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);
            int idx = SV.SpanPreviousIndex[SV.ModeComboIdx];
            List<Dictionary<string, int>> Maps = SV.GetUidMap();

            // Writes the pre-edit copies back into the span list and uid map, dropping unsaved
            // resizes and moves. The copies are then cleared so a second uncheck cannot apply them
            // again.
            if (_backupSpan != null)
            {
                Spans[idx] = _backupSpan;
                Maps[idx] = _backupMap;
                _backupSpan = null;
                _backupMap = null;
            }
            this.clearRemoveBtn();
            this.CloseResizeAdorner();
            // The live grid stays a drop target for the device list.
            DisplayGridDragDrop.SetIsDropTarget(this.splitGrid, DisplayGridDragDrop.GetIsIntegrateWithView(this));
            // Dragging tiles is turned off and the dragged-item template is reset to an empty one.
            DisplayGridDragDrop.SetIsDragSource(this.splitGrid, false);
            DisplayGridDragDrop.SetDraggedItemTemplate(splitGrid, new DataTemplate());
            ClearBrowseUI();
        }

        /// <summary>
        /// In Browse mode, removes the button from the first tile whose MotionWindowCanvas holds
        /// one, then stops. saveBtn_Click clears the button on every tile instead.
        /// </summary>
        public void ClearBrowseUI()
        {
            if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
            {
                for (var i = 0; i < this.splitToolbar.GetDisplayContentList().Count; i++)
                {
                    DisplayContent BrowseDisplayC = this.splitToolbar.GetDisplayContentList()[i] as DisplayContent;
                    Button _Btn = UIFunctions.FindVisualChild<Button>(BrowseDisplayC.MotionWindowCanvas);

                    if (_Btn != null)
                    {
                        BrowseDisplayC.MotionWindowCanvas.Children.Remove(_Btn);
                        break;
                    }
                }
            }
        }

        private void addGrid_Click(object sender, RoutedEventArgs e)
        {
            // Clears the browse state before any grid change. In Browse mode, the cameras after
            // the browse tile are shifted back first and shifted forward again once the browse
            // index fits the new column count.
            ViewConfig.Instance.ShowedView.BrowseModeClearAll();

            if (this.addColumnBtn.Equals(e.Source))//Column
            {
                if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                {
                    GetBrowseDisplayColRow();
                    ShiftCams(false);
                }
                // Passing the current count appends the new column or row at the end of the grid.
                this.splitToolbar.InsertColumn(splitGrid.ColumnDefinitions.Count);

                if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                {
                    ChangeBrowseIDX_Add(addCol: true);
                    ShiftCams(true);
                }
                // The combo index is cast to LayoutMode, so the enum order must match the combo
                // items.
                this.splitToolbar.ShowedView.SwitchNonAutoLayout((LayoutMode)SplitSpanModeCombo.SelectedIndex);
            }
            else if (this.addRowBtn.Equals(e.Source))//Row
            {
                // Adding a row does no browse handling, because the flat browse index does not
                // depend on the row count.
                this.splitToolbar.InsertRow(splitGrid.RowDefinitions.Count);
                this.splitToolbar.ShowedView.SwitchNonAutoLayout((LayoutMode)SplitSpanModeCombo.SelectedIndex);
            }

            this.redrawEditMode();

        }

        public void GetBrowseDisplayColRow()
        {
            if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
            {
                View SV = this.splitToolbar.ShowedView;
                int idx = SV.SpanPreviousIndex[SV.ModeComboIdx];

                // Only a span that has a browse tile stores its position. Otherwise bCol, bRow and
                // _BIDX keep their earlier values.
                int? BIDX = SV.BrowseSplitSpans[idx].BrowseDC_idx;
                if (BIDX != null)
                {
                    DisplayContent _dc = this.splitToolbar.GetDisplayContentList()[SV.BrowseSplitSpans[idx].BrowseDC_idx.Value] as DisplayContent;
                    bCol = Grid.GetColumn(_dc);
                    bRow = Grid.GetRow(_dc);

                    // A row-major flat index computed with the column count before the change.
                    // ChangeBrowseIDX_Remove compares it with the new cell count.
                    _BIDX = bRow * splitGrid.ColumnDefinitions.Count + bCol;
                }
            }
        }

        public void ChangeBrowseIDX_Add(bool addCol)
        {
            if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
            {
                var SV = this.splitToolbar.ShowedView;
                int idx = SV.SpanPreviousIndex[SV.ModeComboIdx];

                SplitSpan Span = SV.BrowseSplitSpans[idx];
                int? BIDX = SV.BrowseSplitSpans[idx].BrowseDC_idx;
                if (BIDX != null)
                {
                    if (addCol == true)
                    {
                        // Rebuilds the browse index from the saved row and column with the new
                        // column count, then moves the browse UI to that tile. A call with addCol
                        // false changes nothing.
                        Span.BrowseDC_idx = bRow * this.splitGrid.ColumnDefinitions.Count + bCol;
                        ViewConfig.Instance.ShowedView.BrowseDisplayUIElements(this.splitToolbar.GetDisplayContentList()[Span.BrowseDC_idx.Value] as DisplayContent);
                    }
                }
            }
        }

        public void ChangeBrowseIDX_Remove(bool RemoveCol)
        {
            if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
            {
                var SV = this.splitToolbar.ShowedView;
                int idx = SV.SpanPreviousIndex[SV.ModeComboIdx];

                SplitSpan Span = SV.BrowseSplitSpans[idx];
                int? BIDX = SV.BrowseSplitSpans[idx].BrowseDC_idx;
                if (BIDX != null)
                {
                    if (RemoveCol == true)
                    {
                        // Rebuilds the index for a removed column the same way. Removing a row
                        // keeps the index and only runs the range check below.
                        Span.BrowseDC_idx = bRow * splitGrid.ColumnDefinitions.Count + bCol;
                        ViewConfig.Instance.ShowedView.BrowseDisplayUIElements(this.splitToolbar.GetDisplayContentList()[Span.BrowseDC_idx.Value] as DisplayContent);
                    }
                    // If the old flat index no longer fits the smaller grid, the span loses its
                    // browse tile. For example, a 3x3 grid with the browse tile at _BIDX 8 loses a
                    // row: 2*3-1 = 5 < 8, so BrowseDC_idx is cleared.
                    if (splitGrid.RowDefinitions.Count * splitGrid.ColumnDefinitions.Count - 1 < _BIDX)
                    {
                        Span.BrowseDC_idx = null;
                        Span.HasBrowseDisplay = false;
                    }
                }
            }
        }

        private void splitGrid_Click(object sender, RoutedEventArgs e)
        {
            Button btn = e.Source as Button;

            if (btn == null)
            {
                return;
            }
            // The Tag strings set in resetRemoveBtn are how a remove button is told apart from
            // other buttons under splitGrid.
            if ("Remove Column".Equals(btn.Tag))
            {
                int index = Grid.GetColumn(btn);

                // If the adorner's tile sits in the column being removed, the adorner is closed so
                // it is not left on a tile that is going away.
                if (_resizeAdorner != null && index == Grid.GetColumn(_resizeAdorner.DC))
                {
                    CloseResizeAdorner();
                }

                // Called in every mode. It checks for Browse mode itself and does nothing
                // otherwise.
                this.GetBrowseDisplayColRow();
                if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                {
                    ShiftCams(false);
                }
                this.splitToolbar.RemoveColumn(index);

                // Also runs in every mode and returns at once outside Browse.
                this.ChangeBrowseIDX_Remove(true);
                if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                {
                    ShiftCams(true);
                }
            }
            else if ("Remove Row".Equals(btn.Tag))
            {
                int index = Grid.GetRow(btn);

                if (_resizeAdorner != null && index == Grid.GetRow(_resizeAdorner.DC))
                {
                    CloseResizeAdorner();
                }
                if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                {
                    GetBrowseDisplayColRow();
                    ShiftCams(false);
                }

                this.splitToolbar.RemoveRow(Grid.GetRow(btn));

                if (this.SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
                {
                    ChangeBrowseIDX_Remove(false);
                    ShiftCams(true);
                }
            }

            this.redrawEditMode();
        }

        private void splitGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.redrawEditMode();
        }

        /// <summary>
        /// Writes 1 or 0 into a 4-byte unmanaged buffer and sends CMD_SET_AUDIO to each site of the
        /// shown view whose native audio state differs from the request. When disabling, it also
        /// mutes all of each site's channels. Playback hands the flag to TabItemPlayback. The
        /// buffer is freed once the loop ends.
        /// </summary>
        public void EnableAudioStream(bool bEnable)
        {
            IntPtr _ch = Marshal.AllocHGlobal(4);
            Marshal.WriteInt32(_ch, bEnable ? 1 : 0);
            if (!IsPlayback)
            {
                foreach (int uid in ViewConfig.Instance.ShowedView.GetSiteUIDList())
                {
                    try
                    {
                        // Sites already in the wanted state get no command. A failure on one site
                        // is logged and the loop goes on to the rest.
                        if (isAudioOn(uid) != bEnable)
                            SiteManager.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_SET_AUDIO, _ch, 4, uid, setAudioCallback, false);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Audio SendCommand Exception");
                    }
                    try
                    {
                        if (bEnable == false)
                            muteAllCHAudio(uid);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("MuteAllCHAudio Exception");
                    }
                }
            }
            else
            {
                TabItemPlayback.Instance.EnableAudio(bEnable);
            }
            Marshal.FreeHGlobal(_ch);
        }

        public void EnableAudioStream(int uid)
        {
            bool bAudio = false;
            // EnableAudio is a dependency property and must be read on its dispatcher thread, so
            // the read goes through Invoke and this overload may be called from other threads.
            Dispatcher.Invoke(new Action(() =>
            {
                bAudio = EnableAudio;
            }));
            if (!bAudio)
                return;
            IntPtr _ch = Marshal.AllocHGlobal(4);
            Marshal.WriteInt32(_ch, 1);
            // Only a reply from the selected tile's site carries the callback, so other sites'
            // replies do not trigger the replay in SetAudioCallback.
            SENDCOMMAND_CALLBACK callback = setAudioCallback;
            if (SelectedDisplayContent == null || uid != SelectedDisplayContent.GetSiteUid())
                callback = null;
            try
            {
                // Only turns audio on, never off. It sends nothing when the site already reports
                // audio on.
                if (isAudioOn(uid) == false)
                    SiteManager.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_SET_AUDIO, _ch, 4, uid, callback, false);
            }
            catch (Exception)
            {
                Console.WriteLine("Audio SendCommand Exception");
            }
            Marshal.FreeHGlobal(_ch);
        }
        /// <summary>
        /// Moves audio output from one tile to another. Live and remote-playback tiles use the
        /// site-channel mute and play calls, while other tiles use the _Local calls, and only while
        /// a local playback panel is running. A null OriginalDC skips the mute step and a null
        /// NewDC stops after it.
        /// </summary>
        public void PlayAudio(DisplayContent NewDC, DisplayContent OriginalDC)
        {
            // mute OriginalDC
            if (OriginalDC != null)
            {
                VIEW_PLAY_TYPE type = OriginalDC.GetCurrentType();
                if (type == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE || type == CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB)
                {
                    try
                    {
                        muteCHAudio(OriginalDC.GetSiteUid(), OriginalDC.GetChannlIdx());
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("muteCHAudio Exception");
                    }
                }
                else
                {
                    // Local mute is attempted only while either local playback panel is active and
                    // not stopping.
                    if ((LocalPbStackPanel.Instance.IsDoStopping == false && LocalPbStackPanel.Instance.IsStop == false) ||
                       (LocalFilePbStackPanel.Instance.IsDoStopping == false && LocalFilePbStackPanel.Instance.IsPlaying == true))
                    {
                        muteCHAudio_Local(OriginalDC.GetSiteUid(), OriginalDC.GetChannlIdx());
                    }
                }

            }

            if (NewDC == null)
                return;

            // play NewDC
            VIEW_PLAY_TYPE type2 = NewDC.GetCurrentType();
            int uid = NewDC.GetSiteUid();
            if (type2 == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE || type2 == CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB)
            {
                // A live or remote-playback tile that is not connected gets neither the stream
                // switch nor the play call.
                if (NewDC.IsConnected() == false)
                    return;
                bool bAudio = false;
                try
                {
                    bAudio = isAudioOn(uid);
                }
                catch (Exception)
                {
                    Console.WriteLine("isAudioOn Exception");
                }
                // Switches the site's audio stream to match EnableAudio. Live commands go through
                // SiteManager with setAudioCallback, remote playback goes through
                // RemotePbExpanderContent with its own callback, and the buffer is freed in
                // finally on both paths.
                if (bAudio != EnableAudio)
                {
                    IntPtr _ch = Marshal.AllocHGlobal(4);
                    Marshal.WriteInt32(_ch, EnableAudio ? 1 : 0);
                    if (type2 == VIEW_PLAY_TYPE.VIEW_LIVE)
                    {
                        try
                        {
                            SiteManager.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_SET_AUDIO, _ch, 4, uid, setAudioCallback, false);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("SendCommand Exception");
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(_ch);
                        }
                    }
                    else
                    {
                        try
                        {
                            RemotePbExpanderContent.SendCommand(IntPtr.Zero, (int)COMMAND_TYPE.CMD_SET_AUDIO, _ch, 4, uid, RemotePbExpanderContent.cmdCallback, false);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("SendCommand Exception");
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(_ch);
                        }
                    }
                }
            }

            // Plays right after any stream switch. Once a live site confirms, SetAudioCallback
            // plays the owner tile again. Nothing plays unless the tile's IsPlayAudio is set.
            if (EnableAudio && NewDC.IsPlayAudio)
            {
                if (type2 == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE || type2 == CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB)
                {
                    try
                    {
                        playCHAudio(uid, NewDC.GetChannlIdx());
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("playCHAudio Exception");
                    }
                }
                else
                {
                    if ((LocalPbStackPanel.Instance.IsDoStopping == false && LocalPbStackPanel.Instance.IsStop == false) ||
                       (LocalFilePbStackPanel.Instance.IsDoStopping == false && LocalFilePbStackPanel.Instance.IsPlaying == true))
                    {
                        try
                        {
                            playCHAudio_Local(uid, NewDC.GetChannlIdx());
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("playCHAudio_Local Exception");
                        }
                    }
                }
            }
        }

        public void MuteChAudio(int uid, int iCh, CMSSDK.VIEW_PLAY_TYPE type)
        {
            // Picks the mute call from the play type. Unlike PlayAudio, the local mute here does
            // not check the playback panels' state.
            if (type == CMSSDK.VIEW_PLAY_TYPE.VIEW_LIVE || type == CMSSDK.VIEW_PLAY_TYPE.VIEW_REMOTE_PB)
            {
                try
                {
                    muteCHAudio(uid, iCh);
                }
                catch (Exception)
                {
                    Console.WriteLine("muteCHAudio Exception");
                }
            }
            else
            {
                try
                {
                    muteCHAudio_Local(uid, iCh);
                }
                catch (Exception)
                {
                    Console.WriteLine("muteCHAudio_Local Exception");
                }
            }
        }

        public void MuteAllAudio(int uid)
        {
            try
            {
                // Mutes every channel of the site. A failure is only logged.
                muteAllCHAudio(uid);
            }
            catch (Exception)
            {
                Console.WriteLine("muteAllCHAudio Exception");
            }
        }

        /// <summary>
        /// Live toggles the live view tab's device expander. Playback toggles the main playback
        /// expander and swaps the arrow brush on the BtnBorder inside the template of
        /// toolbarPanel's first child, which must be a ToggleButton.
        /// </summary>
        private void ListDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsPlayback)
            {
                var item = ChromeTabControl.GetItemList().FirstOrDefault(x => x as TabItemLiveView != null) as TabItemLiveView;
                if (item != null)
                {
                    item.DeviceExpander.IsExpanded = !item.DeviceExpander.IsExpanded;
                }
            }
            else
            {
                var item = ChromeTabControl.GetItemList().FirstOrDefault(x => x as TabItemPlayback != null) as TabItemPlayback;
                if (item != null)
                {
                    item.MainPbExpander.IsExpanded = !item.MainPbExpander.IsExpanded;
                    ToggleButton ToggleButton_ = toolbarPanel.Children[0] as ToggleButton;
                    ControlTemplate isb = ToggleButton_.Template;
                    Border BtnBorder = isb.FindName("BtnBorder", ToggleButton_) as Border;
                    if (item.MainPbExpander.IsExpanded)
                        BtnBorder.Background = this.FindResource("Expander_Arrow_Left") as ImageBrush;
                    else
                        BtnBorder.Background = this.FindResource("Expander_Arrow_Right") as ImageBrush;
                }
            }
        }

        private void snapshotButton_Click(object sender, RoutedEventArgs e)
        {
            // Captures the whole split grid as a bitmap. The dialog gets the current clock time,
            // and focus goes back to the window after the modal dialog closes.
            BitmapSource bitmapSource = GetBitmapSourceFromVisual(splitGrid);
            if (bitmapSource != null)
            {
                SnapshotDialog dlg = new SnapshotDialog(bitmapSource, null, DigitalClock.Instance.CurTime);
                dlg.ShowDialog();
                Window.GetWindow(this).Focus();
            }
        }

        public void SetDisplayContentSelection(DisplayContent dc)
        {
            // While editing, selecting a tile is refused, but null still goes through so
            // editBtn_Checked can clear the selection.
            if (editBtn.IsChecked == true && dc != null)
            {
                return;
            }

            if (SelectedDisplayContent != null)
            {
                SelectedDisplayContent.selectedBorder.Visibility = Visibility.Hidden;
            }
            if (dc != null)
            {
                dc.selectedBorder.Visibility = Visibility.Visible;
            }
            SelectedDisplayContent = dc;
        }

        private BitmapSource GetBitmapSourceFromVisual(Visual visual)
        {
            // The bitmap takes its size from the visual's descendant bounds at 96 DPI, cut down to
            // whole pixels.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);

            RenderTargetBitmap rtb =
                new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height,
                    96, 96, PixelFormats.Pbgra32);

            // The grid is drawn through a VisualBrush into a DrawingVisual covering the bounds
            // rectangle, and that copy is what gets rendered.
            rtb.Render(ModifyToDrawingVisual(visual, bounds));

            return rtb;
        }

        private DrawingVisual ModifyToDrawingVisual(Visual visual, Rect bounds)
        {
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(visual), null, bounds);
            }
            return dv;
        }

        private void DisplayGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The first time a live grid becomes visible, the mode combo is filled and the view's
            // cameras per page are set from its page split mode.
            if (SplitSpanModeCombo.ItemsSource == null && !(sender as DisplayGrid).IsPlayback)
            {
                InitialModeCombobox();
                ViewConfig.Instance.ShowedView.curNumCamInOnePage = (int)ViewConfig.Instance.ShowedView.PageSplitMode;
            }

            // Nothing more is done while full screen is opening, so the move into the full-screen
            // window does not restore the split or leave edit mode.
            if (splitToolbar.InFullScreen_open)
                return;

            // Hiding the grid leaves edit mode, which brings back the pre-edit span and map.
            if (e.NewValue.Equals(false))
                editBtn.IsChecked = false;
            if (eSpiltMode.split_1 == this.splitToolbar.CurrentSplit && !splitToolbar.InFullScreen_close)
            {        
                // A zoomed single tile is restored to the split saved before zooming, as in the
                // double-click path, and the saved state is then reset to span 0 and split_0.
                int iDsplyBeforeFullscreen = IsPlayback ? 0 : splitToolbar.ShowedView.SplitSpanIndexBefore1;
                List<SplitSpan> Spans = splitToolbar.ShowedView.GetLayoutSpans(splitToolbar.ShowedView.CurrentLayout);
                splitToolbar.SetSplit(Spans, iDsplyBeforeFullscreen, splitToolbar.ShowedView.SplitModeBefore1, splitToolbar.ShowedView.SplitFirstIndexBefore1);
                splitToolbar.ShowedView.SplitSpanIndexBefore1 = 0;
                splitToolbar.ShowedView.SplitModeBefore1 = eSpiltMode.split_0;
                splitToolbar.ShowedView.SplitFirstIndexBefore1 = 0;
                editPanel.Visibility = Visibility.Visible;
            }

            // When a live grid becomes visible and the app is not closing, the layout prefix is
            // applied for the first shown view. In Auto mode the span buttons stay hidden.
            if (e.NewValue.Equals(true))
            {
                if (!IsPlayback)
                {
                    ViewManagement vm = ViewConfig.Instance.GetViewManagement();
                    if (vm != null && !MainWindow.bIsVMSClosing)
                    {
                        View defaultView = ViewConfig.Instance.ViewList.FirstOrDefault(v => v.IsShowed);
                        ViewConfig.Instance.GetViewManagement().ChangeLayoutPrefix(defaultView, false, -1);
                    }

                    if (SplitSpanModeCombo.SelectedIndex == (int)VMS.CustomizeUtility.DisplayGrid.DisplayGrid.LayoutMode.Auto)
                    {
                        AddSplitSpansPanel.Visibility = Visibility.Collapsed;
                    }

                }
            }
        }

        public void OnSetFrameRate_GetChInfo(object sender, EventArgs e)
        {
            // A DispatcherTimer tick handler. When the app is closing, it unhooks itself and stops
            // the timer.
            if (MainWindow.bIsVMSClosing)
            {
                DispatcherTimer timer_ = sender as DispatcherTimer;
                timer_.Tick -= OnSetFrameRate_GetChInfo;
                timer_.Stop();
                timer_.IsEnabled = false;
                timer_ = null;
            }

            // With no cameras the timer stops but stays hooked. This tick still runs the loop
            // below.
            if (splitToolbar.ShowedView.CameraList.Count == 0)
            {
                DispatcherTimer timer_ = sender as DispatcherTimer;
                timer_.Stop();
                timer_.IsEnabled = false;
            }

            ReadOnlyCollection<UIElement> dcList = splitToolbar.GetDisplayContentList();
            foreach (DisplayContent dc in dcList)
            {
                if (dc.GetSiteInfo() != null && dc.IsChInfoValid)
                {
                    // Sites in SiteManager.logOutList are skipped. Other tiles with site and valid
                    // channel info have their channel info and frame rate refreshed.
                    if (SiteManager.logOutList.Contains(dc.GetSiteInfo().UID) == false)
                    {
                        dc.GetChannelInfo();
                        dc.OnSetFrameRate(null, null);
                    }
                }
            }
        }

        private void AddSplitSpan_Click(object sender, RoutedEventArgs e)
        {
            // Leaving edit mode first brings back the pre-edit state, so unsaved edits are not
            // carried into the new span.
            this.editBtn.IsChecked = false;
            // At most five span buttons, counting any collapsed button added by
            // AddSpans_Add(true).
            if (AddSplitSpansPanel.Children.Count == 5)
            {
                return;
            }

            // Keeps the stored span index below the button count before a span is added.
            if (splitToolbar.ShowedView.SpanPreviousIndex[splitToolbar.ShowedView.CurrentLayout] >= AddSplitSpansPanel.Children.Count)
                splitToolbar.ShowedView.SpanPreviousIndex[splitToolbar.ShowedView.CurrentLayout]--;

            List<SplitSpan> Spans = splitToolbar.ShowedView.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);

            // The first span is named after the layout mode. Later ones use a split suited to the
            // page split mode, with split_4 as the fallback, and the NewLayoutStr name, and they
            // also record a starting camera.
            if (AddSplitSpansPanel.Children.Count == 0)
                Spans.Add(new SplitSpan(((LayoutMode)splitToolbar.ShowedView.CurrentLayout).ToString()));
            else
            {
                string strLayout = ((LayoutMode)splitToolbar.ShowedView.CurrentLayout).ToString();
                Spans.Add(UIFunctions.CreateSplitSpan(SplitToolBar.GetSuitableSplitMode((int)splitToolbar.ShowedView.PageSplitMode, eSpiltMode.split_4), Application.Current.FindResource("NewLayoutStr") as string));
                SetCamIntervalPage();
            }

            // Adds the uid map for the new span, starting from AutoFirstIndx, then adds its
            // button, which also calls SetCamIntervalPage, and saves the settings.
            this.splitToolbar.ShowedView.AddUidIndexMap_FromAutoLyaout_ShowedView(SplitSpanModeCombo.SelectedIndex, true, AutoFirstIndx.Value);
            this.AddSpans_Add(false);

            ViewConfig.Instance.SaveSetting();

        }

        private void RemoveSplitSpan_Click(object sender, RoutedEventArgs e)
        {
            this.editBtn.IsChecked = false;
            // The last remaining span cannot be removed.
            if (AddSplitSpansPanel.Children.Count == 1)
            {
                return;
            }

            MenuItem mitem = sender as MenuItem;
            if (mitem == null)
            {
                return;
            }

            ContextMenu menu = mitem.Parent as ContextMenu;
            if (menu == null)
            {
                return;
            }
            ToggleButton target = menu.PlacementTarget as ToggleButton;
            if (target == null)
            {
                return;
            }

            // The button's Tag is its span index, kept equal to its panel position by
            // AddSpans_Remove.
            int indexRemoved = (int)target.Tag;
            int indexToSelect = indexRemoved;
            // Removing the last span selects the one before it. Otherwise the same index is
            // selected, which now holds the next span. For example, with 3 spans, removing index 2
            // selects 1 and removing index 0 selects the former index 1 at position 0.
            if (indexToSelect + 1 == AddSplitSpansPanel.Children.Count)
            {
                indexToSelect = indexRemoved - 1;
            }

            View SV = this.splitToolbar.ShowedView;
            List<SplitSpan> Spans = SV.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);
            int idx = SV.SpanPreviousIndex[SV.CurrentLayout];
            // The span, its uid map and its starting camera share an index and are removed
            // together so the lists stay aligned.
            Spans.RemoveAt(indexRemoved);
            SV.GetUidMap().RemoveAt(indexRemoved);
            SV.RemoveCamStartInterval(ViewConfig.Instance.ShowedView.ModeComboIdx, indexRemoved);

            this.AddSpans_Remove(indexRemoved);
            // The stored span moves down one when it was last or lay after the removed one.
            if (idx >= AddSplitSpansPanel.Children.Count || indexRemoved < idx)
                SV.SpanPreviousIndex[SV.CurrentLayout]--;
            // Only removing the checked span moves the selection. A button with an unknown check
            // state counts as checked only if it was index 0.
            if (target.IsChecked ?? ((int)target.Tag == 0))
            {
                ToggleButton select = AddSplitSpansPanel.Children[indexToSelect] as ToggleButton;
                select.IsChecked = true;
                changeSpan(indexToSelect);
                saveMap();
            }
        }

        private void AddSplitSpansPanel_Click(object sender, RoutedEventArgs e)
        {
            this.editBtn.IsChecked = false;
            // OriginalSource is the span ToggleButton that was clicked. Clicks from anything else
            // are ignored.
            ToggleButton target = e.OriginalSource as ToggleButton;
            if (target == null)
            {
                return;
            }
            // Both full-screen flags are cleared so changeSpan calls SetSplit and leaves zoom
            // normally.
            splitToolbar.InFullScreen_close = false;
            splitToolbar.InFullScreen_open = false;
            // Unchecks every other span button so only one stays checked, like radio buttons.
            foreach (ToggleButton btn in AddSplitSpansPanel.Children)
            {
                if (!(target.Equals(btn)))
                {
                    btn.IsChecked = false;
                }
            }
            target.IsChecked = true;
            // Saves the outgoing span's camera positions while SpanPreviousIndex still points at
            // it.
            saveMap();

            View SV = this.splitToolbar.ShowedView;
            int idx = SV.SpanPreviousIndex[SV.CurrentLayout];
            switch (splitToolbar.ShowedView.CurrentLayout)
            {
                // Browse clears the browse state, switches to the span's starting camera, then
                // shifts cameras to make room for the browse tile. Custom only switches the span
                // and its starting camera.
                case (int)LayoutMode.Browse:
                    ViewConfig.Instance.ShowedView.BrowseModeClearAll();
                    changeSpan((int)target.Tag);
                    SV.SwitchNonAutoLayout(SV.BrowseStartCamInterval[(int)target.Tag]);
                    this.ShiftCams(true);
                    break;
                case (int)LayoutMode.Custom:
                    changeSpan((int)target.Tag);
                    SV.SwitchNonAutoLayout(SV.CustomStartCamInterval[(int)target.Tag]);
                    break;

            }

            // Saved a second time so the new span's map matches where its cameras now sit.
            saveMap();
            editBtn.IsEnabled = true;
            saveBtn.IsEnabled = true;
        }

        private void setNewIndex(int spanIndex)
        {
            // For Custom and Browse, a camera whose "siteUid,channel" key is in the span's map is
            // moved to its stored tile when it is elsewhere. A negative stored index leaves it
            // where it is. Cameras without a key fill the lowest indices the map does not use, and
            // an index at or past MainWindow.UIViewNum is skipped. For example, map values {0,2}
            // and two unmapped cameras give indices 1 and 3.
            if (ViewConfig.Instance.ShowedView.CurrentLayout != (int)LayoutMode.Auto)
            {
                Dictionary<string, int> maps = splitToolbar.ShowedView.GetUidMap()[spanIndex];
                Dictionary<string, CameraData> cams = new Dictionary<string, CameraData>();
                List<CameraData> camsBack = new List<CameraData>();
                for (int i = 0; i < splitToolbar.ShowedView.CameraList.Count; i++)
                {
                    CameraData tmp = splitToolbar.ShowedView.CameraList[i];
                    string key = string.Format("{0},{1}", tmp.nSiteUID, tmp.nChannelIdxInSite);
                    if (maps.ContainsKey(key))
                    {
                        cams.Add(key, tmp);
                    }
                    else
                    {
                        camsBack.Add(tmp);
                    }
                }
                ReadOnlyCollection<UIElement> dcList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
                foreach (KeyValuePair<string, CameraData> cam in cams)
                {
                    int newIndex = maps[cam.Key];
                    if (newIndex >= 0 && cam.Value.nViewIdx != newIndex)
                    {
                        CameraData val = cam.Value;
                        val.RestDisplayContent(true);
                        val.SetReference(val.GetCamSiteInfo(), dcList[newIndex] as DisplayContent, true);
                    }
                }
                int idx = 0;
                foreach (CameraData cam in camsBack)
                {
                    // 找下個沒有重複的id
                    while (maps.ContainsValue(idx))
                    {
                        idx++;
                    }
                    if (cam.nViewIdx != idx && idx < MainWindow.UIViewNum)
                    {
                        cam.RestDisplayContent(true);
                        cam.SetReference(cam.GetCamSiteInfo(), dcList[idx] as DisplayContent, true);
                    }
                    idx++;
                }
            }
            else
            {
                // 當沒有和帳號比對過maps時，即初始化狀態，依照Dictionary中的順序將攝影機放入
                List<Dictionary<string, int>> maps = splitToolbar.ShowedView.GetUidMap();
                // In Auto the map list gets a first entry if it is empty.
                if (maps.Count == 0)
                    maps.Add(new Dictionary<string, int>());
                if (splitToolbar.ShowedView.CameraList.Count != 0)
                {
                    // 用StreamIdx排序後從小到大依次放入攝影機
                    if (splitToolbar.ShowedView == null)
                        return;

                    // Every camera must have ChannelInfo. Otherwise placement stops here without
                    // changing anything.
                    foreach (CameraData cam in splitToolbar.ShowedView.CameraList)
                    {
                        if (cam.ChannelInfo == null)
                            return;
                    }
                    // Cameras are sorted by stream-server index and the list is rebuilt, with each
                    // camera's nViewIdx set to that index.
                    List<CameraData> camList = splitToolbar.ShowedView.CameraList.ToList();

                    camList.Sort(delegate (CameraData x, CameraData y) { return x.ChannelInfo.IndStreamServer.CompareTo(y.ChannelInfo.IndStreamServer); });
                    splitToolbar.ShowedView.CameraList.Clear();

                    foreach (CameraData cam in camList)
                    {
                        cam.nViewIdx = cam.ChannelInfo.IndStreamServer;
                        splitToolbar.ShowedView.CameraList.Add(cam);
                    }
                    maps[spanIndex].Clear();
                    ReadOnlyCollection<UIElement> dcList = ViewConfig.Instance.pDisPlayGrid.splitToolbar.GetDisplayContentList();
                    foreach (DisplayContent dc in dcList)
                    {
                        dc.Reset();
                    }
                    // Tiles are filled in turn from 0 by the cameras whose stream index is below
                    // both UIViewNum and the page split mode's integer value. Every camera still
                    // gets a map entry. For example, stream indices 5, 2, 9 with both limits above
                    // 9 give tiles 0, 1, 2 in the order 2, 5, 9.
                    int i = 0;
                    foreach (CameraData cam in splitToolbar.ShowedView.CameraList)
                    {
                        if (cam.nViewIdx < MainWindow.UIViewNum && cam.nViewIdx < (int)splitToolbar.ShowedView.PageSplitMode)
                        {
                            cam.SetReference(cam.GetCamSiteInfo(), dcList[i] as DisplayContent, true);
                            i++;
                        }
                        string key = string.Format("{0},{1}", cam.nSiteUID, cam.nChannelIdxInSite);
                        maps[spanIndex].Add(key, cam.ChannelInfo.IndStreamServer);


                    }
                }
                // In hybrid mode, the cached camera indices for the hybrid view are dropped and
                // saved again.
                if (ViewConfig.Instance.bIsHybrid)
                {
                    var vw = ViewConfig.Instance.GetViewManagement();
                    if (vw != null)
                    {
                        ViewConfig.Instance.DictViewCamIdx.Remove(ViewConfig.Instance.HybridView);
                        vw.SaveCamViewIdx_Hybrid();
                    }
                }
            }
        }

        /// <summary>
        /// changeSpan sets it false while it runs, and the combo handler's ChangeToSpan calls
        /// changeSpan only while it is true. This keeps selection events raised during a span
        /// change from starting another change.
        /// </summary>
        public bool FireModeSelection = true;
        /// <summary>
        /// Switches the grid to a span of the current mode. It leaves any single-tile zoom first,
        /// builds a default square layout for a span with no cells, applies the split, places
        /// cameras through setNewIndex, then records spanIndex as this mode's current span and
        /// checks its button.
        /// </summary>
        public void changeSpan(int spanIndex)
        {
            this.FireModeSelection = false;
            View SV = this.splitToolbar.ShowedView;
            List<SplitSpan> Spans = SV.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);

            if (eSpiltMode.split_1 == this.splitToolbar.CurrentSplit && !splitToolbar.InFullScreen_close)
            {
                int iDsplyBeforeFullscreen = IsPlayback ? 0 : SV.SplitSpanIndexBefore1;
                this.splitToolbar.SetSplit(Spans, iDsplyBeforeFullscreen, SV.SplitModeBefore1, SV.SplitFirstIndexBefore1);
                SV.SplitSpanIndexBefore1 = 0;
                SV.SplitModeBefore1 = eSpiltMode.split_0;
                SV.SplitFirstIndexBefore1 = 0;
                editPanel.Visibility = Visibility.Visible;
            }
            SplitSpan span = Spans[spanIndex];
            // A span with no cells gets a square grid of unit rects, with the side equal to the
            // truncated square root of the suitable split mode's integer value. For example, a
            // value of 10 gives 3 rows and 3 columns, from (0,0) to (2,2).
            if (span.span == null)
            {
                eSpiltMode mode_tmp = SV.GetSuitableSplitMode();
                span.span = new List<Rect>();
                span.row = (int)Math.Sqrt((int)mode_tmp);
                span.column = (int)Math.Sqrt((int)mode_tmp);
                for (int i = 0; i < span.row; i++)
                {
                    for (int j = 0; j < span.column; j++)
                    {
                        Rect _rect = new Rect(j, i, 1, 1);
                        span.span.Add(_rect);
                    }
                }
            }

            if (!splitToolbar.InFullScreen_close)
            {
                this.splitToolbar.SetSplit(Spans, spanIndex, SV.SplitMode, 0);
            }

            // A span with zero rows or columns falls back to the suitable split and resorts the
            // tiles.
            if (span.column == 0 || span.row == 0)
            {
                ViewConfig.Instance.pDisPlayGrid.splitToolbar.SetSplit(SV.GetSuitableSplitMode(), 0, true);
                ViewConfig.Instance.pDisPlayGrid.splitToolbar.Resort();
            }
            
            // Uses the span index stored for the current mode, which is updated only further down.
            setNewIndex(SV.SpanPreviousIndex[SV.ModeComboIdx]);

            // Resorting in Auto applies only to the live tab and not while full screen is closing.
            if (!splitToolbar.InFullScreen_close && SplitSpanModeCombo.SelectedIndex == (int)LayoutMode.Auto && !VMS.TabItems.Playback.TabItemPlayback.Instance.IsSelected)
            {
                ViewConfig.Instance.pDisPlayGrid.splitToolbar.Resort();
            }

            // SelectedIndex is -1 when the combo has no selection, and nothing is recorded then.
            if (SplitSpanModeCombo.SelectedIndex != -1)
                SV.SpanPreviousIndex[SplitSpanModeCombo.SelectedIndex] = spanIndex;
            if (AddSplitSpansPanel.Children.Count != 0)
                (AddSplitSpansPanel.Children[SV.SpanPreviousIndex[SV.ModeComboIdx]] as ToggleButton).IsChecked = true;

            this.FireModeSelection = true;
        }

        /// <summary>
        /// Rebuilds the current span's uid map from the cameras' present nViewIdx, keyed
        /// "siteUid,channel". For example, site 3, channel 1 on tile 4 gives "3,1" → 4. Auto
        /// records every camera.
        /// </summary>
        private void saveMap()
        {
            View SV = this.splitToolbar.ShowedView;
            int idx = SV.SpanPreviousIndex[SV.ModeComboIdx];
            switch (this.SplitSpanModeCombo.SelectedIndex)
            {
                case (int)LayoutMode.Auto:
                    SV.GetUidMap()[idx] = new Dictionary<string, int>();
                    foreach (CameraData cam in SV.CameraList)
                    {
                        SV.GetUidMap()[idx].Add(string.Format("{0},{1}", cam.nSiteUID, cam.nChannelIdxInSite), cam.nViewIdx);
                    }
                    break;
                // Custom and Browse keep only the cameras whose keys were already in the old map,
                // with their new positions.
                case (int)LayoutMode.Custom:
                case (int)LayoutMode.Browse:
                    // 取得原始camera set 避免進歷史畫面時cameralist被更改
                    Dictionary<string, int> m = SV.GetUidMap()[idx];
                    SV.GetUidMap()[idx] = new Dictionary<string, int>();

                    foreach (CameraData cam in SV.CameraList)
                    {
                        string key = string.Format("{0},{1}", cam.nSiteUID, cam.nChannelIdxInSite);
                        if (m.ContainsKey(key)) // m 含有攝影機，才進行匯出
                        {
                            SV.GetUidMap()[idx].Add(key, cam.nViewIdx);
                        }
                    }
                    break;
            }
        }

        internal void AddSpans_Construct(int count, int index)
        {
            // An index at or past count changes nothing.
            if (count <= index)
            {
                return;
            }
            AddSpans_Clear();
            for (int i = 0; i < count; i++)
            {
                // The first button comes from AddSpans_Add(true), so it is collapsed, has no
                // context menu, and is tagged with the last span's index. The buttons after it use
                // their own index as the Tag.
                if (i == 0)
                {
                    AddSpans_Add(true);
                }
                else
                {
                    AddSpans_Add(false, i);
                }
            }
            // The edit panel is made visible and the requested button is checked.
            editPanel.Visibility = Visibility.Visible;
            (this.AddSplitSpansPanel.Children[index] as ToggleButton).IsChecked = true;
        }

        internal void AddSpans_Clear()
        {
            AddSplitSpansPanel.Children.Clear();
        }

        internal void AddSpans_Add(bool init, int nIdx = -1)
        {
            var spans = ViewConfig.Instance.ShowedView.GetLayoutSpans(ViewConfig.Instance.ShowedView.ModeComboIdx);
            if (init)
            {
                // The collapsed first button is tagged with and named after the last span in the
                // list.
                AddSplitSpansPanel.Children.Add(new ToggleButton() { Tag = spans.Count - 1, Content = spans[(spans.Count - 1)].name, Visibility = Visibility.Collapsed });
                return;
            }
            else
            {
                // nIdx of -1 means the newest span. A visible button gets the remove and rename
                // context menu and records the span's starting camera.
                int wanted = -1;
                if (nIdx == -1)
                    wanted = spans.Count - 1;
                else
                    wanted = nIdx;

                AddSplitSpansPanel.Children.Add(new ToggleButton() { Tag = wanted, Content = spans[(wanted)].name, ContextMenu = this.FindResource("RemoveSpanMenu") as ContextMenu });
                SetCamIntervalPage();
            }
        }

        internal void AddSpans_Remove(int index)
        {
            AddSplitSpansPanel.Children.Remove(AddSplitSpansPanel.Children[index]);
            // Later buttons are renumbered so each Tag still equals its position. For example,
            // removing index 1 of 4 turns tags 2 and 3 into 1 and 2.
            for (int i = index; i < AddSplitSpansPanel.Children.Count; ++i)
            {
                ToggleButton ChildControl = AddSplitSpansPanel.Children[i] as ToggleButton;
                if (ChildControl != null)
                {
                    ChildControl.Tag = i;
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // SelectSpan is set by ContextMenu_Opened. On OK the new name is stored in the span
            // and shown on its button.
            int idx = (int)SelectSpan.Tag;
            ToggleButton select = SelectSpan;
            InputBoxDialog ibox = new InputBoxDialog(select.Content as string);
            List<SplitSpan> Spans = splitToolbar.ShowedView.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);

            if (System.Windows.Forms.DialogResult.OK == ibox.ShowDialog())
            {
                Spans[idx].name = ibox.Input;
                select.Content = ibox.Input;
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            SelectSpan = ((sender as ContextMenu).PlacementTarget) as ToggleButton;
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            saveMap();
            View SV = this.splitToolbar.ShowedView;
            List<SplitSpan> Spans = SV.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);
            int idx = SV.SpanPreviousIndex[SV.ModeComboIdx];
            List<Dictionary<string, int>> Maps = SV.GetUidMap();
            // Replacing the backups with the saved state makes the uncheck below keep these
            // changes instead of going back to the state before editing.
            _backupSpan = new SplitSpan(Spans[idx]);
            _backupMap = new Dictionary<string, int>(Maps[idx]);

            this.editBtn.IsChecked = false;
            // In Browse mode the browse button is removed from every tile's MotionWindowCanvas.
            if (SplitSpanModeCombo.SelectedIndex == (int)DisplayGrid.LayoutMode.Browse)
            {
                ReadOnlyCollection<UIElement> dcList = this.splitToolbar.GetDisplayContentList();
                foreach (var tp in dcList)
                {
                    DisplayContent _dc = tp as DisplayContent;
                    Button _Btn = UIFunctions.FindVisualChild<Button>(_dc.MotionWindowCanvas);

                    if (_Btn != null)
                    {
                        _dc.MotionWindowCanvas.Children.Remove(_Btn);
                    }
                }
            }

            ViewConfig.Instance.SaveSetting();
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            ToggleButton tBtn = sender as ToggleButton;
            // In playback, hovering a span toggle shows the export tooltip. Live leaves the
            // tooltip unchanged.
            if (IsPlayback)
                tBtn.ToolTip = this.FindResource("Playback_ExportStr") as string;
        }

        /// <summary>
        /// Moves the run of cameras starting at the browse tile by one tile, in order from the
        /// browse index up to the first tile with no camera. Shifting right swaps from the end
        /// backwards so each camera moves into an empty next tile. For example, cameras at view
        /// indices 2, 3, 4 give swaps (4,5), (3,4), (2,3). Shifting left starts one past the browse
        /// tile and swaps forwards, so 3, 4, 5 go back to 2, 3, 4.
        /// </summary>
        public void ShiftCams(bool ShiftRight = true)
        {
            View SV = ViewConfig.Instance.ShowedView;
            ReadOnlyCollection<UIElement> dcList = this.splitToolbar.GetDisplayContentList();
            SplitSpan Span = SV.BrowseSplitSpans[SV.SpanPreviousIndex[SV.ModeComboIdx]];

            List<CameraData> _camList = new List<CameraData>();

            int index = 0;
            // A span with no browse tile shifts nothing.
            if (Span.BrowseDC_idx == null)
            {
                return;
            }
            if (ShiftRight == true)
            {
                index = Span.BrowseDC_idx.Value;
                for (; index < dcList.Count; index++)
                {
                    DisplayContent _dc = dcList[index] as DisplayContent;
                    CameraData _cam = SV.CameraList.FirstOrDefault(x => x.nViewIdx == _dc.nViewOrder);

                    if (_cam == null)
                        break;

                    _camList.Add(_cam);
                }

                for (int i = _camList.Count - 1; i >= 0; i--)
                {
                    this.splitToolbar.SwapDisplayContent(_camList[i].nViewIdx, _camList[i].nViewIdx + 1);
                }
            }
            else
            {
                index = Span.BrowseDC_idx.Value + 1;
                for (; index < dcList.Count; index++)
                {
                    DisplayContent _dc = dcList[index] as DisplayContent;
                    CameraData _cam = SV.CameraList.FirstOrDefault(x => x.nViewIdx == _dc.nViewOrder);

                    if (_cam == null)
                        break;

                    _camList.Add(_cam);
                }

                for (int i = 0; i < _camList.Count; i++)
                {
                    this.splitToolbar.SwapDisplayContent(_camList[i].nViewIdx - 1, _camList[i].nViewIdx);
                }
            }

        }

        public void SetCamIntervalPage()
        {
            View showedView = this.splitToolbar.ShowedView;
            int idx = showedView.SpanPreviousIndex[showedView.CurrentLayout];
            List<SplitSpan> Spans = showedView.GetLayoutSpans(showedView.CurrentLayout);

            var _cbx = UIFunctions.FindPageCombo();
            switch (this.SplitSpanModeCombo.SelectedIndex)
            {
                case (int)DisplayGrid.LayoutMode.Browse:
                    // Adds AutoFirstIndx as a starting camera when the mode's list is empty or its
                    // length differs from the span count. For example, 2 spans and 1 entry add a
                    // second entry, while 2 and 2 add nothing. Auto adds nothing.
                    if (showedView.BrowseStartCamInterval.Count != Spans.Count || showedView.BrowseStartCamInterval.Count == 0)
                        showedView.BrowseStartCamInterval.Add(AutoFirstIndx.Value);
                    break;
                case (int)DisplayGrid.LayoutMode.Custom:
                    if (showedView.CustomStartCamInterval.Count != Spans.Count || showedView.CustomStartCamInterval.Count == 0)
                        showedView.CustomStartCamInterval.Add(AutoFirstIndx.Value);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Updates the tuple list for the current span. It finds the camera at view index 0 whose
        /// stream-server index is at least Item1 times the page split value. For example, Item1 2
        /// with a value of 4 needs index 8 or more. If no such camera exists, nothing changes.
        /// </summary>
        public void SetCamIntervalIndStreamServer(List<Tuple<int, int, bool>> tupleList, int CurrentSpanIdx, bool useSpIdx = true)
        {
            View showedView = this.splitToolbar.ShowedView;
            if (showedView.CameraList.Count != 0)
            {
                List<SplitSpan> Spans = showedView.GetLayoutSpans(SplitSpanModeCombo.SelectedIndex);
                int idx = showedView.SpanPreviousIndex[showedView.CurrentLayout];
                if (CurrentSpanIdx >= tupleList.Count)
                {
                    return;
                }
                int streamIdxCheck = tupleList[CurrentSpanIdx].Item1 * (int)showedView.PageSplitMode;
                CameraData cd = showedView.CameraList.FirstOrDefault(c => c.nViewIdx == 0 && !(c.ChannelInfo.IndStreamServer < streamIdxCheck));
                if (cd == null)
                    return;

                if (tupleList.Count != Spans.Count) // 第一次進auto時會用第一個camera的數目插入，第二次往後都用index = count - 1的
                {

                    // An empty list starts with (0, index, true). Otherwise a current index at or
                    // past the end appends a tuple that copies Item1 from the tuple at
                    // SpanPreviousIndex, and an earlier index is replaced in place, keeping its
                    // Item1.
                    if (tupleList.Count == 0)
                        tupleList.Add(new Tuple<int, int, bool>(0, cd.ChannelInfo.IndStreamServer, true));
                    else
                    {
                        if ((CurrentSpanIdx + 1 >= tupleList.Count))
                        {
                            tupleList.Add(new Tuple<int, int, bool>(tupleList[idx].Item1, cd.ChannelInfo.IndStreamServer, true));
                        }
                        else
                        {
                            var _valueBeforeUpdate = tupleList[CurrentSpanIdx];
                            tupleList[CurrentSpanIdx] = new Tuple<int, int, bool>(_valueBeforeUpdate.Item1, cd.ChannelInfo.IndStreamServer, true);
                        }
                    }
                }
                else
                {
                    // When the lengths already match, the current tuple is replaced. Its Item1
                    // comes from the SpanPreviousIndex tuple if its flag is false, and it keeps
                    // its own Item1 otherwise.
                    if (!tupleList[CurrentSpanIdx].Item3)
                        tupleList[CurrentSpanIdx] = new Tuple<int, int, bool>(tupleList[idx].Item1, cd.ChannelInfo.IndStreamServer, true);
                    else
                        tupleList[CurrentSpanIdx] = new Tuple<int, int, bool>(tupleList[CurrentSpanIdx].Item1, cd.ChannelInfo.IndStreamServer, true);
                }
            }
        }

        public void SplitSpanModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes are ignored before the template parts exist, while editing, and
            // while the combo has no items.
            if (FunctionBtnPanel == null)
                return;
            if (this.editBtn.IsChecked == true)
                return;

            if (sender != null)
            {
                ComboBox cBox = (ComboBox)sender;
                if (cBox.ItemsSource == null)
                    return;
            }
            //change the mode 

            View SV = this.splitToolbar.ShowedView;
            int ComboIdx = SplitSpanModeCombo.SelectedIndex;
            // The view's mode index and current layout are updated only after the first load,
            // which makes the Auto selection from Loaded a display-only pass.
            if (SV != null && displaygridInitialed)
            {
                SV.ModeComboIdx = ComboIdx;
                SV._currentlayout = ComboIdx;
            }

            // Creates a default span, with its uid map and button, when the mode has no spans.
            Action actionModeAuto = new Action(() =>
            {
                List<SplitSpan> Spans = SV.GetLayoutSpans(ComboIdx);
                if (Spans.Count == 0)
                {
                    string strLayout = ((LayoutMode)SV.CurrentLayout).ToString();
                    Spans.Add(UIFunctions.CreateSplitSpan(SplitToolBar.GetSuitableSplitMode((int)SV.PageSplitMode, eSpiltMode.split_4), Application.Current.FindResource("NewLayoutStr") as string));
                    SV.AddUidIndexMap_FromAutoLyaout_ShowedView(SplitSpanModeCombo.SelectedIndex, true, -1);
                    this.AddSpans_Add(false);
                }
            });

            // Shows the edit and function panels and rebuilds one span button per span, unless
            // full screen is open. In that case the span buttons are hidden.
            Action actionModeBrowseClear = new Action(() =>
            {
                List<SplitSpan> Spans = SV.GetLayoutSpans(ComboIdx);
                this.EditBorder.Visibility = Visibility.Visible;
                this.FunctionBtnPanel.Visibility = Visibility.Visible;

                if (splitToolbar.FSW == null || !splitToolbar.InFullScreen_open)
                {
                    this.AddSplitSpansPanel.Visibility = Visibility.Visible;
                    this.AddSplitSpansPanel.Children.Clear();
                    for (int i = 0; i < Spans.Count; i++)
                    {
                        this.AddSpans_Add(false, i);
                    }
                }
                else
                    this.AddSplitSpansPanel.Visibility = Visibility.Collapsed;
            });

            // Calls changeSpan only when FireModeSelection allows it and the combo has a
            // selection. Every mode except Auto also checks the span's button.
            Action ChangeToSpan = new Action(() =>
            {
                if (FireModeSelection && ComboIdx != -1)
                {
                    this.changeSpan(SV.SpanPreviousIndex[ComboIdx]);
                    if (ComboIdx != 0)
                        (AddSplitSpansPanel.Children[SV.SpanPreviousIndex[ComboIdx]] as ToggleButton).IsChecked = true;
                }
            });

            // When the removed combo item's text contains the BrowseStr resource, the browse state
            // is cleared before the span changes and replayed after it.
            Action actionSetBeforePage = new Action(() =>
            {
                string strAutoMode = Application.Current.FindResource("BrowseStr") as string;
                if (e != null && e.RemovedItems.Count != 0 && ((e.RemovedItems[0] as ComboBoxItem).Content as string).Contains(strAutoMode) && SV.BrowseSplitSpans.Count != 0)
                {
                    SV.BrowseModeClearAll();
                }
                ChangeToSpan.Invoke();
                if (e != null && e.RemovedItems.Count != 0 && ((e.RemovedItems[0] as ComboBoxItem).Content as string).Contains(strAutoMode) && SV.BrowseSplitSpans.Count != 0)
                {
                    SV.BrowseModeReplay();
                }
            });

            Action actionSetIdxFirstCamera = new Action(() =>
            {
                var comboPage = UIFunctions.FindPageCombo();
                if (comboPage == null)
                    return;

                string prefixAutoLayout = Application.Current.FindResource("AutoLayout") as string;
                if (e != null && e.RemovedItems.Count != 0)
                {
                    // Leaving Auto, found by the AutoLayout resource text in the removed item,
                    // saves the page shown then. Other changes reuse the saved page.
                    if (((e.RemovedItems[0] as ComboBoxItem).Content as string).Contains(prefixAutoLayout))
                    {
                        BeforePageOne = comboPage.SelectedIndex;
                    }
                    // The first camera on the saved page has index page times the page split
                    // value. Its stream-server index, minus the cameras of every earlier view
                    // except the hybrid one, becomes AutoFirstIndx. For example, page 1 with a
                    // value of 4 reads CameraList[4]. Stream index 13 with earlier views holding 3
                    // and 5 cameras gives 5.
                    int idxbeforePage = BeforePageOne * (int)splitToolbar.ShowedView.PageSplitMode;
                    int viewIdx = ViewConfig.Instance.ViewList.IndexOf(splitToolbar.ShowedView);
                    int viewSum = 0;
                    for (int i = 0; i < viewIdx; i++)
                    {
                        View v = ViewConfig.Instance.ViewList[i];
                        if (v.ViewName != "Hybrid View")//HybridView include views, skip it.
                            viewSum += v.CameraList.Count;
                    }
                    AutoFirstIndx = splitToolbar.ShowedView.CameraList.Count > 0 ? splitToolbar.ShowedView.CameraList[idxbeforePage].ChannelInfo.IndStreamServer - viewSum : 0;

                    this.SetCamIntervalPage();
                }

                // Every time this runs, the page combo goes back to its first page.
                if (comboPage.SelectedIndex != 0)
                    comboPage.SelectedIndex = 0;


            });

            SV.CurrentSpans = SV.GetLayoutSpans(ComboIdx);
            int spanIdx;

            // With no combo selection, span 0 is used.
            if (ComboIdx != -1)
                spanIdx = SV.SpanPreviousIndex[ComboIdx];
            else
                spanIdx = 0;

            switch (ComboIdx)
            {
                case (int)DisplayGrid.LayoutMode.Auto:
                    this.splitToolbar.SetSplitButtonVisibility_ByAccount();

                    this.EditBorder.Visibility = Visibility.Collapsed;
                    this.FunctionBtnPanel.Visibility = Visibility.Collapsed;
                    if (AddSplitSpansPanel != null)
                    {
                        AddSplitSpansPanel.Visibility = Visibility.Collapsed;
                        // Auto hides the editing UI, sets the mode index even before the first
                        // load, changes span, and after the first load moves to the first auto
                        // page.
                        SV.ModeComboIdx = (int)DisplayGrid.LayoutMode.Auto;
                        actionSetBeforePage();
                        if (displaygridInitialed)
                            SV.ChangeAutoPage(1, 0, (int)SV.PageSplitMode);
                    }
                    break;
                case (int)DisplayGrid.LayoutMode.Browse:
                    this.splitToolbar.SetSplitButtonVisibility(Visibility.Collapsed, Visibility.Visible);
                    // Order matters here. AutoFirstIndx is computed first, a default span is
                    // created if none exist, the buttons are rebuilt, and the span is switched.
                    // Then come the span's starting camera, room for the browse tile, and clearing
                    // the browse state.
                    actionSetIdxFirstCamera();
                    actionModeAuto();
                    actionModeBrowseClear();
                    ChangeToSpan();
                    if (displaygridInitialed)
                    {
                        SV.SwitchNonAutoLayout(SV.BrowseStartCamInterval[spanIdx]);
                    }
                    ShiftCams(true);
                    SV.BrowseModeClearAll();
                    break;
                // Custom follows the same steps without the browse handling. actionSetBeforePage
                // changes the span and replays browse when leaving Browse.
                case (int)DisplayGrid.LayoutMode.Custom:
                    this.splitToolbar.SetSplitButtonVisibility(Visibility.Collapsed, Visibility.Visible);
                    actionSetIdxFirstCamera();
                    actionModeAuto();
                    actionModeBrowseClear();
                    actionSetBeforePage();
                    if (displaygridInitialed)
                    {
                        SV.SwitchNonAutoLayout(SV.CustomStartCamInterval[spanIdx]);
                    }
                    break;
            }
            // Settings are saved after every mode change that gets past the guards.
            VMS.TabItems.LiveView.ViewConfig.Instance.SaveSetting();
        }

        /// <summary>
        /// The values are cast to and from SplitSpanModeCombo indices and SpanPreviousIndex slots
        /// (Auto 0, Custom 1, Browse 2). Reordering them would break those casts.
        /// </summary>
        public enum LayoutMode
        {
            Auto,
            Custom,
            Browse
        }
    }
}
