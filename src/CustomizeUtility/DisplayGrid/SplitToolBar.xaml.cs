/*
 * Drives the tiled video layout of a WPF grid from a toolbar: it keeps a pool of DisplayContent
 * tiles, describes the current layout as a list of cell rectangles, and rebuilds the grid's rows,
 * columns and children from that list. Preset modes, saved custom span layouts, row and column
 * edits and span extensions all feed into SetGrid. SetGrid sorts the rectangles into reading
 * order, places the pool tiles from the current first index onward into them, picks sub or main
 * streams, and writes the layout back into the shown view. The shown view, the owning display grid
 * and the pool are shared state: SplitGrid and displayGrid must be set before any layout can
 * happen, and the first SetGrid captures the grid's existing children as the pool. Toolbar clicks
 * carry tags that are parsed as split modes or actions, leading to layout changes, paging, last
 * mode, resort and full screen, while the page combo's items follow the camera count and the split
 * size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VMS.TabItems.LiveView;
using VMS.ChromeTab;
using VMS.TabItems.Playback;
using System.Linq;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using fastJSON;
using System.Runtime.CompilerServices;
using CMSSDK;


namespace VMS.CustomizeUtility.DisplayGrid
{
    /// <summary>
    /// Interaction logic for SplitToolBar.xaml
    /// </summary>
    public partial class SplitToolBar : ToolBar
    {
        #region Constructor
        /// <summary>
        /// Defaults to true, so a toolbar whose owner never sets it behaves as the playback one:
        /// account-based visibility hides the split buttons, and paging goes through Page_Playback.
        /// </summary>
        public static readonly DependencyProperty IsPlaybackProperty =
            DependencyProperty.Register("IsPlayback", typeof(bool), typeof(SplitToolBar), new PropertyMetadata(true));

        /// <summary>
        /// The grid whose row and column definitions and children every layout call rebuilds; the
        /// SetSplit overloads and ToolBar_Click return early while it is null.
        /// </summary>
        public static readonly DependencyProperty SplitGridProperty =
            DependencyProperty.Register("SplitGrid", typeof(Grid),
            typeof(SplitToolBar), new PropertyMetadata(null));

        /// <summary>
        /// Changing the shown view reapplies that view's saved layout through OnShowedViewChanged.
        /// </summary>
        public static readonly DependencyProperty ShowedViewProperty =
            DependencyProperty.Register("ShowedView", typeof(View), typeof(SplitToolBar),
            new PropertyMetadata(null, new PropertyChangedCallback(OnShowedViewChanged)));

        /// <summary>
        /// Switches the toolbar from one view to another. If the outgoing view was left in
        /// single-tile mode, its multi-tile fields are restored, and its combo index is recorded as
        /// LastMode. The grid is then rebuilt from the incoming view's saved spans, at the index
        /// remembered for its combo mode. Nothing is laid out while the toolbar, the new view or
        /// SplitGrid is missing, but the warning audio is switched off on every change.
        /// </summary>
        private static void OnShowedViewChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SplitToolBar splitTools = sender as SplitToolBar;

            View newView = e.NewValue as View;
            View oldView = null;

            if (e.OldValue != null)
            {
                oldView = e.OldValue as View;
            }

            if (splitTools != null && newView != null && splitTools.SplitGrid != null)
            {
                // Resetting to split_0 makes the following SetSplit read its previous-mode values
                // from the new view's stored Previous fields instead of pushing the old view's
                // state, and it keeps the preset overload from skipping the rebuild as unchanged.
                splitTools._currentSplit = eSpiltMode.split_0;
                // A view left in single-tile mode gets back the mode, span index and first index
                // saved before it went to one tile, so returning to it later shows its multi-tile
                // layout.
                if (oldView != null && oldView.SplitMode == eSpiltMode.split_1)
                {
                    oldView.SplitMode = oldView.SplitModeBefore1;
                    oldView.SplitSpanIndex = oldView.SplitSpanIndexBefore1;
                    oldView.SplitFirstIndex = oldView.SplitFirstIndexBefore1;
                }

                if (oldView != null)
                {
                   // The combo index is stored as a LayoutMode by its numeric value.
                   oldView.LastMode = (DisplayGrid.LayoutMode)oldView.ModeComboIdx;           
                }

                // Applies the span list chosen for the view's combo mode at its remembered index;
                // an empty list falls back to the preset overload with the view's SplitMode and
                // first index.
                splitTools.SetSplit(newView.GetLayoutSpans(newView.ModeComboIdx) , newView.SpanPreviousIndex[newView.ModeComboIdx], newView.SplitMode, newView.SplitFirstIndex);

                splitTools.displayGrid.AddSpans_Construct(newView.GetLayoutSpans(newView.ModeComboIdx).Count, newView.SpanPreviousIndex[newView.ModeComboIdx]);
            }

            // Runs for every change of the view, including changes where no layout was rebuilt
            // above.
            splitTools.displayGrid.WarningAudioPlay(false);
        }

        public View ShowedView
        {
            get { return (View)GetValue(ShowedViewProperty); }
            set { SetValue(ShowedViewProperty, value); }
        }

        public bool IsPlayback
        {
            get { return (bool)GetValue(IsPlaybackProperty); }
            set { SetValue(IsPlaybackProperty, value); }
        }

        /// <summary>
        /// Upper bound used by paging and by the insert and extend checks. It stays at int.MaxValue
        /// until AddDisplayContentList first runs; from then on it equals the pool size.
        /// </summary>
        private int MaxDisplayNum = int.MaxValue;

        /// <summary>
        /// Playback first index saved by LastMode and restored at the end of SetGrid; -1 means
        /// nothing is pending.
        /// </summary>
        private int _pbPreFirstIndex = -1;

        public SplitToolBar()
        {
            InitializeComponent();
            // The items are found by their index in PART_ToolBarPanel, so none may overflow.
            foreach (UIElement item in Items)
                SetOverflowMode(item, OverflowMode.Never);
            DataContext = this; // to enable xaml binding  
            // The owning display grid must be assigned by the caller before any layout, paging or
            // visibility call, since those dereference it.
            displayGrid = null;
        }


        public Grid SplitGrid
        {
            get { return (Grid)GetValue(SplitGridProperty); }
            set { SetValue(SplitGridProperty, value); }
        }

        /// <summary>
        /// Wraps the pool without copying, so the order seen reflects later swaps; the pool itself
        /// is created by the first SetGrid.
        /// </summary>
        public ReadOnlyCollection<UIElement> GetDisplayContentList()
        {
            return _back.AsReadOnly();
        }

        /// <summary>
        /// Pool size, which AddDisplayContentList only ever raises.
        /// </summary>
        public int GetBackCollectionCount()
        {
            return _back.Count;
        }

        /// <summary>
        /// Grows the tile pool to num entries and never shrinks it; each new tile starts with its
        /// pool index as nViewOrder. For example, a pool of 16 asked for 25 gains tiles 16 to 24. A
        /// request at or below the current size adds nothing, but MaxDisplayNum is still reset to
        /// the pool size.
        /// </summary>
        public void AddDisplayContentList(int num)
        {
            for (int i = _back.Count; i < num; i++)
            {
                DisplayContent viewBox = new DisplayContent(displayGrid);
                viewBox.nViewOrder = i;
                // The live tiles take the saved "Show function bar", as its box's handlers set it.
                if (displayGrid == ViewConfig.Instance.pDisPlayGrid && !BaseConfig<VMS.TabItems.VMSConfig.VMSConfig>.Instance.IsShowFunctionBar)
                    viewBox.bottomGrid.Visibility = Visibility.Collapsed;
                _back.Add(viewBox); 
            }
            // Paging and the layout limits stay within the pool.
            MaxDisplayNum = _back.Count;
        }

        /// <summary>
        /// Passes reg to every DisplayContent in the pool, including tiles not currently in the
        /// grid; elements of other types are skipped, and an unset pool does nothing.
        /// </summary>
        public void CtrlAnimationUIThread(bool reg)
        {
            for (int i = 0; _back != null && i < _back.Count; i++)
            {

                DisplayContent item = _back[i] as DisplayContent;
                if (item != null)
                {
                    item.SetUpdateAnimationUI(reg);
                    item = null;
                }
            }
        }
        #endregion

        #region Public members

        /// <summary>
        /// Index of the applied span layout within the view's span list; only the span-list
        /// SetSplit overload changes it.
        /// </summary>
        public int CurrentSplitSpanIndex
        {
            get
            {
                return _currentSpanIndex;
            }
        }

        public eSpiltMode CurrentSplit
        {
            get
            {
                return _currentSplit;
            }
        }

        /// <summary>
        /// Pool index of the tile placed in the first span; tiles before it stay out of the grid.
        /// </summary>
        public int CurrentFirstIndex
        {
            get
            {
                return _currentFirstIndex;
            }
        }

        /// <summary>
        /// Handles a split-mode button. A new mode is applied, pushed to the view, and the page
        /// combo is rebuilt for the view's page size. Pressing the button of the mode already
        /// active pages forward instead.
        /// </summary>
        private void SetSplitForToolbar(eSpiltMode splitIndex)
        {
            if (_currentSplit != splitIndex)
            {
                // In hybrid mode, the view management is flagged as changed before the layout is
                // rebuilt.
                if (ViewConfig.Instance.bIsHybrid)
                {
                    ViewConfig.Instance.GetViewManagement().HybridHasChangeMode = true;
                }

                // SetSplit runs first, so the grid and the view's SplitMode and PageSplitMode are
                // already updated when SwitchSplitMode runs and the page count reads
                // PageSplitMode.
                SetSplit(splitIndex);
                
                ShowedView.SwitchSplitMode(0, (int)splitIndex);
                changePageNumbers((int)ShowedView.PageSplitMode);
            }
            else
            {
                if (IsPlayback)
                {
                    Page_Playback(false);
                }
                else
                {
                    Page(false);
                }
            }
        }

        /// <summary>
        /// Applies a saved custom layout. The current mode, span index and first index become the
        /// previous ones, both locally and on the view, and the new values are stored on the view,
        /// including the per-combo SpanPreviousIndex. The grid is then rebuilt from the chosen
        /// span's column count, row count and rectangles. Unlike the preset overload, it has no
        /// unchanged check and always rebuilds; spanIndex must lie inside spans.
        /// </summary>
        public void SetSplit(List<SplitSpan> spans, int spanIndex, eSpiltMode splitIndex, int firstIndex = 0, bool isResort = false)
        {
            if (SplitGrid == null)
                return;

            // With no saved layouts the preset overload decides, and its own range and unchanged
            // checks apply.
            if (spans.Count == 0)
            {
                SetSplit(splitIndex, firstIndex, isResort);
                return;
            }

            // After a view switch the current mode is split_0 and the current fields do not
            // describe the new view, so the previous values are read back from the view instead of
            // being overwritten.
            if (_currentSplit == eSpiltMode.split_0)
            {
                _previousSpanIndex = ShowedView.PreviousSplitSpanIndex;
                _previousSplit = ShowedView.PreviousSplitMode;
                _previousFirstIndex = ShowedView.PreviousSplitFirstIndex;
            }
            else
            {
                _previousSpanIndex = _currentSpanIndex;
                _previousSplit = _currentSplit;
                _previousFirstIndex = _currentFirstIndex;
                ShowedView.PreviousSplitSpanIndex = _previousSpanIndex;
                ShowedView.PreviousSplitMode = _previousSplit;
                ShowedView.PreviousSplitFirstIndex = _previousFirstIndex;
            }

            _currentSpanIndex = spanIndex;
            _currentSplit = splitIndex;
            _currentFirstIndex = firstIndex;

            ShowedView.SpanPreviousIndex[ShowedView.ModeComboIdx] = spanIndex;
            ShowedView.SplitSpanIndex = spanIndex;
            ShowedView.SplitMode = splitIndex;
            ShowedView.SplitFirstIndex = firstIndex;

            // SetGrid prunes rectangles that lie outside the grid or are smaller than one cell
            // from this list in place, so the span stored in the view is trimmed as well.
            SetGrid(spans[spanIndex].column, spans[spanIndex].row, spans[spanIndex].span);
        }

        /// <summary>
        /// Picks the smallest preset that holds the given number of cameras, stepping through the
        /// square layouts up to split_132. For example, 10 cameras give split_16, 50 give split_64
        /// and 130 give split_132; any count of 4 or less, including 0, gives split_4.
        /// </summary>
        public static eSpiltMode GetSuitableSplitMode(int NumCamView, eSpiltMode defautSplitMode)
        {
            eSpiltMode suitableSPlitMode = defautSplitMode;

            if (NumCamView > 121)
            {
                suitableSPlitMode = eSpiltMode.split_132;
            }
            else if (NumCamView > 100)
            {
                suitableSPlitMode = eSpiltMode.split_121;
            }
            else if (NumCamView > 81)
            {
                suitableSPlitMode = eSpiltMode.split_100;
            }
            else if (NumCamView > 64)
            {
                suitableSPlitMode = eSpiltMode.split_81;
            }
            else if (NumCamView > 49)
            {
                suitableSPlitMode = eSpiltMode.split_64;
            }
            else if (NumCamView > 36)
            {
                suitableSPlitMode = eSpiltMode.split_49;
            }
            else if (NumCamView > 25)
            {
                suitableSPlitMode = eSpiltMode.split_36;
            }
            else if (NumCamView > 16)
            {
                suitableSPlitMode = eSpiltMode.split_25;
            }
            else if (NumCamView > 9)
            {
                suitableSPlitMode = eSpiltMode.split_16;
            }
            else if (NumCamView > 4)
            {
                suitableSPlitMode = eSpiltMode.split_9;
            }
            else if (NumCamView <= 4)
            {
                suitableSPlitMode = eSpiltMode.split_4;
            }

            return suitableSPlitMode;
        }

        /// <summary>
        /// Applies a preset mode with the given pool index as the first tile. It returns without
        /// change for a negative first index or one above MainWindow.UIViewNum, for split_0, and
        /// when SplitGrid is missing. It also returns when mode and first index already match,
        /// unless isResort forces a rebuild. The previous-mode fields are rotated as in the
        /// span-list overload, but the span index is left alone.
        /// </summary>
        public void SetSplit(eSpiltMode splitIndex, int firstIndex = 0, bool isResort = false)
        {
            if (firstIndex < 0 || firstIndex > MainWindow.UIViewNum ||
                splitIndex == eSpiltMode.split_0 ||
                ((_currentSplit == splitIndex) && (_currentFirstIndex == firstIndex) && (!isResort)) ||
                SplitGrid == null)
                return;

            if (_currentSplit == eSpiltMode.split_0)
            {
                _previousSplit = ShowedView.PreviousSplitMode;
                _previousFirstIndex = ShowedView.PreviousSplitFirstIndex;
            }
            else
            {
                _previousSplit = _currentSplit;
                _previousFirstIndex = _currentFirstIndex;
                ShowedView.PreviousSplitMode = _previousSplit;
                ShowedView.PreviousSplitFirstIndex = _previousFirstIndex;
            }

            _currentSplit = splitIndex;
            _currentFirstIndex = firstIndex;
                        
            ShowedView.SplitMode = splitIndex;

            // Single-tile mode leaves PageSplitMode untouched, so the page size and the page combo
            // keep the multi-tile value to return to.
            if(splitIndex !=  eSpiltMode.split_1)
            {
                ShowedView.PageSplitMode = splitIndex;
            }
            
            ShowedView.SplitFirstIndex = firstIndex;

            // Square presets map to n by n grids of unit cells; the other presets pass fixed
            // larger rectangles, and SetGrid fills the rest with unit cells.
            switch (splitIndex)
            {
                case eSpiltMode.split_1:
                    SetGrid(1, 1);
                    break;
                case eSpiltMode.split_4:
                    SetGrid(2, 2);
                    break;
                case eSpiltMode.split_9:
                    SetGrid(3, 3);
                    break;
                case eSpiltMode.split_16:
                    SetGrid(4, 4);
                    break;
                case eSpiltMode.split_25:
                    SetGrid(5, 5);
                    break;
                case eSpiltMode.split_36:
                    SetGrid(6, 6);
                    break;
                    #region XXXSPLIT_NEW
                // A 3 by 3 tile at the top left of a 4 by 4 grid leaves 7 unit cells, 8 tiles in
                // all.
                case eSpiltMode.split_8:
                    SetGrid(4, 4, new List<Rect>() { new Rect(0, 0, 3, 3) });
                    break;
                // Two 2 by 2 tiles across the top two rows leave 8 unit cells below, 10 tiles in
                // all.
                case eSpiltMode.split_10:
                    SetGrid(4, 4, new List<Rect>() { new Rect(0, 0, 2, 2), new Rect(2, 0, 2, 2) });
                    break;
                // A centred 2 by 2 tile leaves the 12 border cells, 13 tiles in all.
                case eSpiltMode.split_13:
                    SetGrid(4, 4, new List<Rect>() { new Rect(1, 1, 2, 2) });
                    break;
                case eSpiltMode.split_49:
                    SetGrid(7, 7);
                    break;
                case eSpiltMode.split_64:
                    SetGrid(8, 8);
                    break;
                case eSpiltMode.split_81:
                    SetGrid(9, 9);
                    break;
                case eSpiltMode.split_100:
                    SetGrid(10, 10);
                    break;
                case eSpiltMode.split_121:
                    SetGrid(11, 11);
                    break;
                // 12 columns by 11 rows gives 132 cells.
                case eSpiltMode.split_132:
                    SetGrid(12, 11);
                    break;
                case eSpiltMode.split_144:
                    SetGrid(12, 12);
                    break;
                    #endregion
            }
        }
        /// <summary>
        /// For each auto-filled unit cell, walks the pool backward from the last span index. It
        /// calls DisplayGridDragDrop.SwapDisplayContent on each neighbouring pair, stopping once
        /// the tile at that position already carries the cell's grid column, row and spans. The
        /// check reads the attached Grid values of pool tiles, which reflect the last arrangement.
        /// </summary>
        private void FillDisplayContent()
        {
            for (int i = 0; i < _autoAddSpans.Count; i++)
            {
                for (int j = _spans.Count - 1; j > 0; j--)
                {
                    if (_autoAddSpans[i].X == Grid.GetColumn(_back[j])
                        && _autoAddSpans[i].Y == Grid.GetRow(_back[j])
                        && _autoAddSpans[i].Width == Grid.GetColumnSpan(_back[j])
                        && _autoAddSpans[i].Height == Grid.GetRowSpan(_back[j]))
                    {
                        break;
                    }

                    DisplayGridDragDrop.SwapDisplayContent(_back[j] as DisplayContent, _back[j - 1] as DisplayContent);
                }
            }
        }

        private void RemoveSpan(int index)
        {
            _spans.RemoveAt(index);
        }

        /// <summary>
        /// Inserts an empty column before index, or at the right edge when index equals the column
        /// count; larger indexes are ignored. It first refuses when the pool cannot fill the wider
        /// grid: with a pool of 16 and a 4 by 4 grid, 16 / 5 is 3, fewer than the 4 rows, so
        /// nothing changes.
        /// </summary>
        public void InsertColumn(int index)
        {
            if ((MaxDisplayNum / (SplitGrid.ColumnDefinitions.Count + 1)) < SplitGrid.RowDefinitions.Count)
            {
                return;
            }
            if (index > SplitGrid.ColumnDefinitions.Count)
            {
                return;
            }
            // Spans starting at or right of the new column shift right by one. A span that starts
            // left of index keeps its place and width, so it now covers the new column. SetGrid
            // fills the freed cells with unit spans.
            for (int i = 0; i < _spans.Count; i++)
            {
                if (_spans[i].X >= index)
                {
                    _spans[i] = new Rect(_spans[i].X + 1, _spans[i].Y, _spans[i].Width, _spans[i].Height);
                }
            }
            SetGrid(SplitGrid.ColumnDefinitions.Count + 1, SplitGrid.RowDefinitions.Count, _spans);
        }

        /// <summary>
        /// Row counterpart of InsertColumn: with a pool of 16 and 4 columns, 16 / 4 is 4, fewer
        /// than 5 rows, so a fifth row is refused.
        /// </summary>
        public void InsertRow(int index)
        {
            if ((MaxDisplayNum / SplitGrid.ColumnDefinitions.Count) < (SplitGrid.RowDefinitions.Count + 1))
            {
                return;
            }
            if (index > SplitGrid.RowDefinitions.Count)
            {
                return;
            }
            for (int i = 0; i < _spans.Count; i++)
            {
                if (_spans[i].Y >= index)
                {
                    _spans[i] = new Rect(_spans[i].X, _spans[i].Y + 1, _spans[i].Width, _spans[i].Height);

                }
            }
            SetGrid(SplitGrid.ColumnDefinitions.Count, SplitGrid.RowDefinitions.Count + 1, _spans);
        }

        /// <summary>
        /// Deletes column index: spans beginning in it are dropped, and spans to its right move
        /// left by one. A second pass narrows by one every remaining span whose right edge passes
        /// index, including spans already moved left. For example, with index 1 a unit cell at
        /// column 3 moves to 2 and drops to width 0; SetGrid discards it and refills its cell with
        /// a unit span. A wider span that started left of index and covered it loses one column.
        /// </summary>
        public void RemoveColumn(int index)
        {
            if (index >= SplitGrid.ColumnDefinitions.Count)
            {
                return;
            }
            List<int> remove_list = new List<int>();
            for (int i = 0; i < _spans.Count; i++)
            {
                if (_spans[i].X > index)
                {
                    _spans[i] = new Rect(_spans[i].X - 1, _spans[i].Y, _spans[i].Width, _spans[i].Height);
                }
                else if (_spans[i].X == index)
                {
                    remove_list.Add(i);
                }
            }
            // Removal runs from the highest collected index down, so earlier removals do not shift
            // the indexes still to come.
            for (int i = remove_list.Count - 1; i >= 0; i--)
            {
                RemoveSpan(remove_list[i]);
            }
            for (int i = _spans.Count - 1; i >= 0; i--)
            {
                if (_spans[i].X + _spans[i].Width > index)
                {
                    // The narrowed copy takes the same list position, keeping the order of the
                    // remaining spans.
                    Rect tmp = new Rect(_spans[i].X, _spans[i].Y, _spans[i].Width - 1, _spans[i].Height);
                    RemoveSpan(i);
                    _spans.Insert(i, tmp);
                }
            }
            SetGrid(SplitGrid.ColumnDefinitions.Count - 1, SplitGrid.RowDefinitions.Count, _spans);
        }

        /// <summary>
        /// Row counterpart of RemoveColumn, with the same two passes applied to Y and Height.
        /// </summary>
        public void RemoveRow(int index)
        {
            if (index >= SplitGrid.RowDefinitions.Count)
            {
                return;
            }
            List<int> remove_list = new List<int>();
            for (int i = 0; i < _spans.Count; i++)
            {
                if (_spans[i].Y > index)
                {
                    _spans[i] = new Rect(_spans[i].X, _spans[i].Y - 1, _spans[i].Width, _spans[i].Height);
                }
                else if (_spans[i].Y == index)
                {
                    remove_list.Add(i);
                }
            }
            for (int i = remove_list.Count - 1; i >= 0; i--)
            {
                RemoveSpan(remove_list[i]);
            }
            for (int i = _spans.Count - 1; i >= 0; i--)
            {
                if (_spans[i].Y + _spans[i].Height > index)
                {
                    Rect tmp = new Rect(_spans[i].X, _spans[i].Y, _spans[i].Width, _spans[i].Height - 1);
                    RemoveSpan(i);
                    _spans.Insert(i, tmp);
                }
            }
            SetGrid(SplitGrid.ColumnDefinitions.Count, SplitGrid.RowDefinitions.Count - 1, _spans);
        }

        /// <summary>
        /// Finds the span equal to extendRect among all but the last span. It then calls
        /// SwapDisplayContent on consecutive pool pairs, starting extendSpan places before the
        /// match and working forward to it. For example, a match at 5 with extendSpan 2 swaps 3
        /// with 4, then 4 with 5.
        /// </summary>
        private void SwapDisplayContentCorrection(Rect extendRect,int extendSpan)
        {
            int extendSpanTemp = extendSpan;
            int num =0;

            for (int i = 0; i < _spans.Count - 1; i++)
            {
                if (extendRect.X == _spans[i].X && extendRect.Y == _spans[i].Y &&
                    extendRect.Width == _spans[i].Width && extendRect.Height == _spans[i].Height)
                {
                    num = i - extendSpanTemp;

                    while (extendSpanTemp > 0)
                    {
                        int j = num + 1;
                        DisplayGridDragDrop.SwapDisplayContent(_back[num] as DisplayContent, _back[j] as DisplayContent);
                        num++;
                        extendSpanTemp--;
                    }
                }
            }
        }


        /// <summary>
        /// After an extension, moves each changed span forward to the position a reading-order sort
        /// would give it, taking the highest changed index first. Each step swaps the span and its
        /// pool tile with the next one. If the next slot was a pending removal index, that index
        /// moves to this slot, so _removeSpans keeps naming the span it was collected for. The loop
        /// expects each sorted target to lie after the changed index.
        /// </summary>
        private void ResortChangedSpan()
        {
            List<Rect> currentSpans = new List<Rect>(_spans);
            currentSpans.Sort(_spanComparison);
            List<int> changeSpans = new List<int>(_changeSpans);
            changeSpans.Sort();

            for (int index = changeSpans.Count - 1; index >= 0; index--)
            {
                int idx = changeSpans[index];
                while (currentSpans[idx].X != _spans[idx].X || currentSpans[idx].Y != _spans[idx].Y || currentSpans[idx].Width != _spans[idx].Width || currentSpans[idx].Height != _spans[idx].Height)
                {
                    int tmpIdx = idx + 1;
                    DisplayGridDragDrop.SwapDisplayContent(_back[idx] as DisplayContent, _back[tmpIdx] as DisplayContent);
                    Rect tmp = _spans[idx];
                    _spans[idx] = _spans[tmpIdx];
                    _spans[tmpIdx] = tmp;
                    if (_removeSpans.Contains(tmpIdx))
                    {
                        _removeSpans.Remove(tmpIdx);
                        _removeSpans.Add(idx);
                    }
                    idx++;
                }
            }
        }

        /// <summary>
        /// Mirror of ResortChangedSpan: it moves changed spans backward, lowest changed index
        /// first, swapping each with the previous slot and shifting removal indexes the same way.
        /// </summary>
        private void ResortChangedSpanReverse()
        {
            List<Rect> currentSpans = new List<Rect>(_spans);
            currentSpans.Sort(_spanComparison);
            List<int> changeSpans = new List<int>(_changeSpans);
            changeSpans.Sort();

            for (int index = 0; index < changeSpans.Count; index++)
            {
                int idx = changeSpans[index];

                while (currentSpans[idx].X != _spans[idx].X || currentSpans[idx].Y != _spans[idx].Y || currentSpans[idx].Width != _spans[idx].Width || currentSpans[idx].Height != _spans[idx].Height)
                {
                    int tmpIdx = idx - 1;
                    DisplayGridDragDrop.SwapDisplayContent(_back[idx] as DisplayContent, _back[tmpIdx] as DisplayContent);
                    Rect tmp = _spans[idx];
                    _spans[idx] = _spans[tmpIdx];
                    _spans[tmpIdx] = tmp;
                    if (_removeSpans.Contains(tmpIdx))
                    {
                        _removeSpans.Remove(tmpIdx);
                        _removeSpans.Add(idx);
                    }
                    idx--;
                }
            }
        }

        /// <summary>
        /// Rebuilds every span from changeIndex on around the spans before it. Those earlier spans
        /// are kept; the rest are re-placed one by one, in their old order, into free cells found
        /// in reading order. Each keeps its old size, clamped at the grid edges, and is narrowed
        /// one column at a time until it overlaps no placed span; if no width clears, the clamped
        /// size is kept. Spans left over when the cells run out are dropped. For example, widening
        /// the first of sixteen unit cells to 2 leaves 15 spans.
        /// </summary>
        private void customizeMode(int changeIndex)
        {
            List<Rect> tmpSpans = new List<Rect>(_spans);

            for (int i = tmpSpans.Count - 1; i >= changeIndex; i--)
            {
                _spans.RemoveAt(i);
            }

            int count = changeIndex;

            List<Rect> posList = new List<Rect>();
            // Probe rectangles are unit cells inset by 0.1 on each side, so a cell counts as taken
            // only when a span covers its interior, not when a span merely shares an edge with it.
            for (int i = 0; i < SplitGrid.RowDefinitions.Count; i++)
            {
                for (int j = 0; j < SplitGrid.ColumnDefinitions.Count; j++)
                {
                    Rect tmp = new Rect(j + 0.1, i + 0.1, 0.8, 0.8);
                    posList.Add(tmp);
                }
            }


            for (int i = 0; i < posList.Count; i++)
            {
                if (tmpSpans.Count == count)
                {
                    return;
                }
                bool update = false;
                for (int j = 0; j < _spans.Count; j++)
                {
                    if (_spans[j].IntersectsWith(posList[i]))
                    {
                        update = true;
                        break;
                    }
                }
                if (!update)
                {
                    // Removing the inset and rounding gives the cell's integer column and row.
                    double x = Math.Round(posList[i].X - 0.1, 0, MidpointRounding.AwayFromZero);
                    double y = Math.Round(posList[i].Y - 0.1, 0, MidpointRounding.AwayFromZero);
                    double width = tmpSpans[count].Width;
                    double height = tmpSpans[count].Height;
                    if (x + width > SplitGrid.ColumnDefinitions.Count)
                    {
                        width = SplitGrid.ColumnDefinitions.Count - x;
                    }
                    if (y + height > SplitGrid.RowDefinitions.Count)
                    {
                        height = SplitGrid.RowDefinitions.Count - y;
                    }
                    
                    double temp_extend = width;

                    while (temp_extend >= 1)
                    {
                        bool extend_check;
                        extend_check = false;
                        // The candidate is inset the same way, so spans that only touch its edges
                        // are not treated as overlapping.
                        Rect r2 = new Rect(x + 0.1, y + 0.1, temp_extend - 0.2, height - 0.2);
                        for (int k = 0; k < _spans.Count; k++)
                        {
                            if (r2.IntersectsWith(_spans[k]))
                            {
                                extend_check = true;
                                break;
                            }
                        }
                        if (extend_check == false)
                        {
                            width = temp_extend;
                            break;
                        }
                        temp_extend--;
                    }
                    Rect r = new Rect(x, y, width, height);
                    _spans.Add(r);
                    count++;
                }
            }
        }

        /// <summary>
        /// Passes its arguments unchanged to RightExtendColumn, so the span keeps its column and
        /// its width changes by extendSpan.
        /// </summary>
        public void LeftExtendColumn(int col, int colSpan, int row, int rowSpan, int extendSpan)
        {
            RightExtendColumn(col, colSpan, row, rowSpan, extendSpan);
        }

        /// <summary>
        /// Collects into _removeSpans the other spans that start left of span.X plus extendSpan
        /// (truncated) and overlap the span's inset interior.
        /// </summary>
        private void CheckLeftColumn(int index, Rect span, int extendSpan)
        {
            double offset = (int)(span.X + extendSpan);
            Rect center = new Rect(span.X + 0.1, span.Y + 0.1, span.Width - 0.2,
                span.Height - 0.2);
            for (int i = 0; i < _spans.Count; i++)
            {
                if (index == i)
                {
                    continue;
                }
                if (_spans[i].X < offset)
                {
                    if (_spans[i].IntersectsWith(center))
                    {
                        _removeSpans.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Passes its arguments unchanged to BottomExtendRow, so the span keeps its row and its
        /// height changes by extendSpan.
        /// </summary>
        public void TopExtendRow(int col, int colSpan, int row, int rowSpan, int extendSpan)
        {
            BottomExtendRow(col, colSpan, row, rowSpan, extendSpan);
        }

        /// <summary>
        /// Row counterpart of CheckLeftColumn: collects other spans that start above span.Y plus
        /// extendSpan and overlap the span's inset interior.
        /// </summary>
        private void CheckTopRow(int index, Rect span, int extendSpan)
        {
            double offset = (int)(span.Y + extendSpan);
            Rect center = new Rect(span.X + 0.1, span.Y + 0.1, span.Width - 0.2,
                span.Height - 0.2);
            for (int i = 0; i < _spans.Count; i++)
            {
                if (index == i)
                {
                    continue;
                }
                if (_spans[i].Y < offset)
                {
                    if (_spans[i].IntersectsWith(center))
                    {
                        _removeSpans.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Resizes the span whose top-left corner is at col, row to colSpan + extendSpan columns,
        /// using rowSpan as its height. The change is clamped at the grid's right edge and recorded
        /// as the only changed span, and the spans it overlaps are gathered. customizeMode then
        /// re-places everything after it, and the grid is rebuilt at the same size. A col or row
        /// outside the grid, or a width below 1, is ignored. When no span starts at col, row,
        /// nothing is resized, but the remaining steps still run.
        /// </summary>
        public void RightExtendColumn(int col, int colSpan, int row, int rowSpan, int extendSpan)
        {
            if (col >= SplitGrid.ColumnDefinitions.Count || row >= SplitGrid.RowDefinitions.Count || colSpan + extendSpan < 1)
            {
                return;
            }
            int sPair = 0;
            List<Rect> tmp = new List<Rect>(_spans);
            Rect extendRect = new Rect(col,row, colSpan + extendSpan, rowSpan);
            for (int i = 0; i < _spans.Count; i++)
            {
                if (_spans[i].X == col && _spans[i].Y == row)
                {
                    // An extension past the right edge is cut back to end at the last column.
                    if (extendRect.X + extendRect.Width > SplitGrid.ColumnDefinitions.Count)
                    {
                        extendRect.Width = SplitGrid.ColumnDefinitions.Count - extendRect.X;
                    }
                    sPair = i;
                    _spans[i] = extendRect;
                    // Only this span is marked changed, and the removal set starts empty for this
                    // extension.
                    _changeSpans = new HashSet<int>() { i };
                    _removeSpans = new HashSet<int>();
                    CheckRightColumn(i, _spans[i], extendSpan);

                    break;
                }
            }

            // The widest right edge decides whether the pool can fill that many columns in every
            // row; with a single span, the edges come from the copy taken before the change. With
            // a pool of 36 and a 4 by 4 grid, an edge of 4 gives 36 / 4 = 9, more than 4 rows, so
            // the change goes ahead. A pool of 16 gives 4, so the change is refused and the copy
            // is restored.
            int tmpColumn = 1;
            if(_spans.Count == 1)
            {
                foreach (Rect rt in tmp)
                {
                    tmpColumn = (int)Math.Max(tmpColumn, (rt.X + rt.Width));
                }
            }
            else
            {
                foreach (Rect rt in _spans)
                {
                    tmpColumn = (int)Math.Max(tmpColumn, (rt.X + rt.Width));
                }
            }
           
            if ((MaxDisplayNum / tmpColumn) <= SplitGrid.RowDefinitions.Count)
            {
                _spans = tmp;
                return;
            }
            // SetGrid only fills uncovered cells and does not resolve overlaps, so customizeMode
            // first re-places the spans after the changed one.
            customizeMode(sPair);
            SetGrid(SplitGrid.ColumnDefinitions.Count, SplitGrid.RowDefinitions.Count, _spans);
        }

        /// <summary>
        /// Offset is the span's right edge before the extension. Other spans starting at or past it
        /// that overlap the grown span's inset interior are collected in _removeSpans. For example,
        /// a span at (0,0) grown from width 1 to 2 gives offset 1, so the unit span at column 1 is
        /// collected.
        /// </summary>
        private void CheckRightColumn(int index, Rect span, int extendSpan)
        {
            double offset = (int)(span.X + span.Width) - extendSpan;
            Rect center = new Rect(span.X + 0.1, span.Y + 0.1, span.Width - 0.2,
                span.Height - 0.2);
            for (int i = 0; i < _spans.Count; i++)
            {
                if (index == i)
                {
                    continue;
                }
                if (_spans[i].X >= offset)
                {
                    if (_spans[i].IntersectsWith(center))
                    {
                        _removeSpans.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Row counterpart of RightExtendColumn. The span at col, row gets height rowSpan +
        /// extendSpan, clamped at the bottom edge. The change goes ahead only when the pool size
        /// divided by the column count exceeds the lowest bottom edge.
        /// </summary>
        public void BottomExtendRow(int col, int colSpan, int row, int rowSpan, int extendSpan)
        {
            if (col >= SplitGrid.ColumnDefinitions.Count || row >= SplitGrid.RowDefinitions.Count || rowSpan + extendSpan < 1)
            {
                return;
            }
            int sPair = 0;
            List<Rect> tmp = new List<Rect>(_spans);
            Rect extendRect = new Rect(col,row, colSpan, rowSpan + extendSpan);
            for (int i = 0; i < _spans.Count; i++)
            {
                if (_spans[i].X == col && _spans[i].Y == row)
                {
                    if (extendRect.Y + extendRect.Height > SplitGrid.RowDefinitions.Count)
                    {
                        extendRect.Height = SplitGrid.RowDefinitions.Count - extendRect.Y;
                    }
                    sPair = i;
                    _spans[i] = extendRect;
                    _changeSpans = new HashSet<int>() { i };
                    _removeSpans = new HashSet<int>();
                    CheckBottomRow(i, _spans[i], extendSpan);

                    break;
                }
            }

            int tmpRow = 1;
            if (_spans.Count == 1)
            {
                foreach (Rect rt in tmp)
                {
                    tmpRow = (int)Math.Max(tmpRow, (rt.Y + rt.Height));
                }
            }
            else
            {
                foreach (Rect rt in _spans)
                {
                    tmpRow = (int)Math.Max(tmpRow, (rt.Y + rt.Height));
                }
            }

            if ((MaxDisplayNum / SplitGrid.ColumnDefinitions.Count) <= tmpRow)
            {
                _spans = tmp;
                return;
            }
            customizeMode(sPair);

            // In combo mode 2, the grid is left unchanged when one of the displays to be removed
            // is a browse display.
            if (displayGrid.SplitSpanModeCombo.SelectedIndex == 2)
            {
                //check if will remove browse display;
                ReadOnlyCollection<UIElement> list = GetDisplayContentList();
                // Removal indexes count from the first span, so the current first index is added
                // to them to find the pool tile.
                foreach (int removeIdx in _removeSpans)
                {
                    if ((list[_currentFirstIndex + removeIdx] as DisplayContent).isBrowse())
                    {
                        return;          
                    }
                }
            }

            SetGrid(SplitGrid.ColumnDefinitions.Count, SplitGrid.RowDefinitions.Count, _spans);
        }

        /// <summary>
        /// Offset is the span's bottom edge before the extension; other spans starting at or below
        /// it that overlap the grown span's inset interior are collected in _removeSpans.
        /// </summary>
        private void CheckBottomRow(int index, Rect span, int extendSpan)
        {
            double offset = (int)(span.Y + span.Height) - extendSpan;
            Rect center = new Rect(span.X + 0.1, span.Y + 0.1, span.Width - 0.2,
                span.Height - 0.2);
            for (int i = 0; i < _spans.Count; i++)
            {
                if (index == i)
                {
                    continue;
                }
                if (_spans[i].Y >= offset)
                {
                    if (_spans[i].IntersectsWith(center))
                    {
                        _removeSpans.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid as column by row equal cells. Valid special spans are kept, every unit
        /// cell not wholly inside one becomes its own span, and the list is sorted into reading
        /// order, so span k holds pool tile first index + k. It then grows the pool, sizes render
        /// targets and moves tiles into or out of the grid with their streams. It saves the layout
        /// into the view unless in single-tile mode, clears a selection that left the grid, and in
        /// playback resets the render target.
        /// </summary>
        private void SetGrid(int column, int row, List<Rect> specialSpans = null)
        {
            if (specialSpans == null)
            {
                specialSpans = new List<Rect>();
            }

            // Drops, in the caller's own list, spans that start outside the grid or are narrower
            // or shorter than one cell; spans that overrun the right or bottom edge are kept as
            // they are.
            specialSpans.RemoveAll(ss => column <= ss.X ||
                                         row <= ss.Y ||
                                         ss.Width < 1 ||
                                         ss.Height < 1);

            // Definitions are added with default sizing, which WPF gives as equal star shares.
            SplitGrid.ColumnDefinitions.Clear();
            SplitGrid.RowDefinitions.Clear();

            for (int i = 0; i < column; i++)
            {
                SplitGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int i = 0; i < row; i++)
            {
                SplitGrid.RowDefinitions.Add(new RowDefinition());
            }
            // New lists are made before copying; specialSpans may be the old _spans list itself,
            // so the copy below still reads the old contents.
            _spans = new List<Rect>();
            _autoAddSpans = new List<Rect>();

            _spans.AddRange(specialSpans);

            for (int i = 0; i < SplitGrid.RowDefinitions.Count; i++)
            {
                for (int j = 0; j < SplitGrid.ColumnDefinitions.Count; j++)
                {
                    Rect tmpRect = new Rect(j, i, 1, 1);
                    // Rect.Contains is true only when the unit cell lies wholly inside a special
                    // span.
                    if (!specialSpans.Exists(s => s.Contains(tmpRect)))
                    {
                        _spans.Add(tmpRect);
                        _autoAddSpans.Add(tmpRect);
                    }
                }
            }
            // Sorting by row, then column, fixes which tile goes where. For split_13 the order is
            // the four top cells, then (0,1), the 2 by 2 tile at (1,1), (3,1), and so on.
            _spans.Sort(_spanComparison);

            // On the first call, the grid's existing children become the pool, in child order.
            if (_back == null)
            {
                _back = new List<UIElement>();
                foreach (UIElement u in SplitGrid.Children)
                {
                    _back.Add(u);
                }
            }
            // After this the pool holds at least MainWindow.UIViewNum tiles, and more when the
            // layout has more spans.
            if (_spans.Count < MainWindow.UIViewNum)
            {
                AddDisplayContentList(MainWindow.UIViewNum);
            }
            else
            {
                AddDisplayContentList(_spans.Count);
            }

            // The largest width and the largest height over all screens are taken separately and
            // may come from different screens.
            System.Windows.Size screenSize = new System.Windows.Size(0, 0);
            foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                if (screenSize.Width < s.Bounds.Width)
                {
                    screenSize.Width = s.Bounds.Width;
                }
                if (screenSize.Height < s.Bounds.Height)
                {
                    screenSize.Height = s.Bounds.Height;
                }
            }

            List<int> changedSites = new List<int>();
            Action<int> addChangedSite = (siteUid) => { if (-1 != siteUid && !changedSites.Contains(siteUid))
                                                         {changedSites.Add(siteUid);}
                                                      };

            // Each tile in the visible window gets a render target sized to its share of that
            // size. With 1920 by 1080 as the largest, a 4 by 4 grid and a 2 by 2 span give 960 by
            // 540.
            for (int i = 0; i < _back.Count; i++)
            {
                int idx = i - _currentFirstIndex;
                DisplayContent viewBox = _back[i] as DisplayContent;
                // The visible window runs from the first index up to first index + span count; for
                // example, first index 16 with 4 spans shows tiles 16 to 19.
                if (i >= _currentFirstIndex && idx < _spans.Count)
                {
                    System.Windows.Size size = new System.Windows.Size(
                        screenSize.Width / column * _spans[idx].Width,
                        screenSize.Height / row * _spans[idx].Height);
                    viewBox.SetRenderTargetSize(size);
                }
                else if (SplitGrid.Children.Contains(viewBox) && eSpiltMode.split_1 == _currentSplit)
                {
                    // set render size to zero to lisener change event
                    System.Windows.Size size = new System.Windows.Size(0, 0);
                    viewBox.SetRenderTargetSize(size);
                }
            }

            // Places every visible tile, chooses its stream, and removes the other tiles from the
            // grid. A tile newly added gets the sub stream in live view when valid. A tile already
            // in the grid switches to the main stream in single-tile mode and to the sub stream
            // otherwise. The switch goes through the playback panel, the browse display or the
            // view, depending on mode.
            Action arrangeDisplayContents = () =>
            {
                for (int i = 0; i < _back.Count; i++)
                {
                    int idx = i - _currentFirstIndex;
                    DisplayContent viewBox = _back[i] as DisplayContent;
                    if (i >= _currentFirstIndex && idx < _spans.Count)
                    {
                        if (!SplitGrid.Children.Contains(viewBox))
                        {
                           SplitGrid.Children.Add(viewBox);
                           addChangedSite(viewBox.SiteUid);
                           if (!IsPlayback && viewBox.IsValid)
                           {
                               ShowedView.SetStreamDecoder(viewBox.SiteUid, viewBox.GetChannlIdx(), STREAM_TYPE.STREAM_SUB);
                           }
                        }

                        //display content off screens are moved in again
                        else if(eSpiltMode.split_1 == _currentSplit)
                        {
                            addChangedSite(viewBox.SiteUid);
                            if (IsPlayback)
                            {
                                LocalPbStackPanel.Instance.SetPBStreamAndDecoder(viewBox.SiteUid, 0, STREAM_TYPE.STREAM_MAIN);
                            }
                            else if(displayGrid.SplitSpanModeCombo.SelectedIndex == 2)
                            {
                                // PlayBrowse runs only when the current span layout records a
                                // browse tile and this tile is not it.
                                int? idx2 = ShowedView.BrowseSplitSpans[ShowedView.SpanPreviousIndex[ShowedView.ModeComboIdx]].BrowseDC_idx;
                                if (idx2 != null && viewBox.nViewOrder != idx2)
                                {
                        
                                    ViewConfig.Instance.ShowedView.PlayBrowse(viewBox);
                                }
                            }
                            else
                            {
                                ShowedView.SetStreamDecoder(viewBox.SiteUid, viewBox.GetChannlIdx(), STREAM_TYPE.STREAM_MAIN);
                            }                        
                        }
                        else
                        {
                            if (IsPlayback)
                            {
                                LocalPbStackPanel.Instance.SetPBStreamAndDecoder(viewBox.SiteUid, 0, STREAM_TYPE.STREAM_SUB);
                            }
                            else if (ShowedView.ModeComboIdx == 2)
                            {
                                // The same rule applies to the sub stream: when the layout records
                                // no browse tile, this tile's stream is left as it is.
                                int? idx2 = ShowedView.BrowseSplitSpans[ShowedView.SpanPreviousIndex[ShowedView.ModeComboIdx]].BrowseDC_idx;

                                if (idx2 != null && viewBox.nViewOrder != idx2)
                                {
                                    ShowedView.SetStreamDecoder(viewBox.SiteUid, viewBox.GetChannlIdx(), STREAM_TYPE.STREAM_SUB);
                                }
                            }
                            else
                            {
                                ShowedView.SetStreamDecoder(viewBox.SiteUid, viewBox.GetChannlIdx(), STREAM_TYPE.STREAM_SUB);
                            }
                        }

                        // Attached grid properties place the tile in its span; the casts truncate,
                        // so spans are expected to sit on whole cells.
                        Grid.SetColumn(viewBox, (int)_spans[idx].X);
                        Grid.SetColumnSpan(viewBox, (int)_spans[idx].Width);
                        Grid.SetRow(viewBox, (int)_spans[idx].Y);
                        Grid.SetRowSpan(viewBox, (int)_spans[idx].Height);
                    
                    }
                    else if (SplitGrid.Children.Contains(viewBox))
                    {
                        // Tiles outside the window are taken out of the grid but stay in the pool.
                        SplitGrid.Children.Remove(viewBox);
                        addChangedSite(viewBox.SiteUid);
                    }
                }
            };
            arrangeDisplayContents();
            // UpdateLayout forces the new arrangement to be measured before the view and the
            // selection are updated below.
            UpdateLayout();


            // An empty auto span list gets a default entry and a matching uid map, so the playback
            // write-back below has an entry 0 to replace.
            if (ShowedView.AutoSplitSpans.Count == 0)
            {
                ShowedView.SplitSpanIndex = 0;
                ShowedView.AutoSplitSpans.Add(new SplitSpan());
                ShowedView.AutoUidIndexMap.Add(new Dictionary<String,int>());             
            }

            // The one-cell layout of single-tile mode is not saved, so the view's stored layout
            // stays the multi-tile one.
            if (eSpiltMode.split_1 != _currentSplit)
            {
                List<SplitSpan> ss = ShowedView.GetLayoutSpans(ShowedView.ModeComboIdx);

                // Live view stores the layout at the current combo mode's remembered index.
                // Playback always stores it in AutoSplitSpans entry 0. In both cases the entry's
                // other fields are carried over.
                if (!displayGrid.IsPlayback)
                {
                    int spIdx = ShowedView.SpanPreviousIndex[ShowedView.ModeComboIdx];
                    ss[spIdx] = new SplitSpan(ss[spIdx].name, displayGrid.splitGrid.ColumnDefinitions.Count, displayGrid.splitGrid.RowDefinitions.Count, _spans,
                        ss[spIdx].BrowseDC_idx, ss[spIdx].preBrowseIdx, ss[spIdx].HasBrowseDisplay, ss[spIdx].PreviousDisplayContent);
                }
                else
                {
                    ShowedView.AutoSplitSpans[0] = new SplitSpan(ShowedView.AutoSplitSpans[0].name, displayGrid.splitGrid.ColumnDefinitions.Count, displayGrid.splitGrid.RowDefinitions.Count, _spans,
                        ShowedView.AutoSplitSpans[0].BrowseDC_idx, ShowedView.AutoSplitSpans[0].preBrowseIdx, ShowedView.AutoSplitSpans[0].HasBrowseDisplay, ShowedView.AutoSplitSpans[0].PreviousDisplayContent);
                }
            }

            // Hide the selected view that has replaced by fullscreen or playback
            if (displayGrid != null && displayGrid.SelectedDisplayContent != null && !SplitGrid.Children.Contains(displayGrid.SelectedDisplayContent))
            {
                displayGrid.SelectedDisplayContent.selectedBorder.Visibility = System.Windows.Visibility.Hidden;
                displayGrid.SetDisplayContentSelection(null);

                // When the toolbar is integrated with the view, the current camera selection is
                // cleared too.
                if (DisplayGridDragDrop.GetIsIntegrateWithView(displayGrid))
                    ViewConfig.Instance.SetCurSelCamera(null, true);
            }

            // Playback points the render target at the current first index. After LastMode, it
            // uses the full index LastMode saved instead, which also becomes the current first
            // index.
            if (IsPlayback && _currentSplit != eSpiltMode.split_1) 
            {
                if (_pbPreFirstIndex == -1)
                {
                    TabItemPlayback.Instance.ResetRenderTarget(_currentFirstIndex);
                }
                else
                {
                    TabItemPlayback.Instance.ResetRenderTarget(_pbPreFirstIndex);
                    _currentFirstIndex = _pbPreFirstIndex;
                    _pbPreFirstIndex = -1;
                }
            }            
        }

        /// <summary>
        /// Sets the previous first index. The default of -1 makes the next LastMode do nothing,
        /// since SetSplit rejects negative first indexes, and in C# -1 % 16 is still -1.
        /// </summary>
        public void ResetPreFirstIdx(int idx = -1)
        {
          _previousFirstIndex = idx;
        }

        /// <summary>
        /// Exchanges two pool tiles: their pool positions and nViewOrder, their render target sizes
        /// when they differ, and their grid cells and spans. Nothing happens unless both tiles are
        /// in the pool.
        /// </summary>
        public void Swap(DisplayContent dc1, DisplayContent dc2)
        {
            if (BackSwap(dc1, dc2))
            {
                // Render sizes move with the tiles because SetGrid sized each target for the span
                // its tile held.
                System.Windows.Size tempSize = dc1.RenderTargetSize;
                System.Windows.Size size = dc2.RenderTargetSize;
                if (tempSize != size)
                {
                    dc1.SetRenderTargetSize(size);
                    dc2.SetRenderTargetSize(tempSize);
                }

                int c1 = Grid.GetColumn(dc1);
                int r1 = Grid.GetRow(dc1);
                int cs1 = Grid.GetColumnSpan(dc1);
                // A span of 0 is read as 1, so the tile taking this cell never gets a zero span.
                cs1 = cs1 == 0 ? 1 : cs1;
                int rs1 = Grid.GetRowSpan(dc1);
                rs1 = rs1 == 0 ? 1 : rs1;

                int c2 = Grid.GetColumn(dc2);
                int r2 = Grid.GetRow(dc2);
                int cs2 = Grid.GetColumnSpan(dc2);
                cs2 = cs2 == 0 ? 1 : cs2;
                int rs2 = Grid.GetRowSpan(dc2);
                rs2 = rs2 == 0 ? 1 : rs2;

                // Each tile takes the other's cell and spans, so the layout is unchanged and only
                // the tiles trade places.
                Grid.SetColumn(dc2, c1);
                Grid.SetRow(dc2, r1);
                Grid.SetColumnSpan(dc2, cs1);
                Grid.SetRowSpan(dc2, rs1);

                Grid.SetColumn(dc1, c2);
                Grid.SetRow(dc1, r2);
                Grid.SetColumnSpan(dc1, cs2);
                Grid.SetRowSpan(dc1, rs2);
            }
        }

        /// <summary>
        /// Swaps the two entries in the pool and gives each tile the other's index as nViewOrder;
        /// returns false without change if either tile is missing.
        /// </summary>
        private bool BackSwap(DisplayContent dc1, DisplayContent dc2)
        {
            if (_back.Contains(dc1) && _back.Contains(dc2))
            {
                int index1 = _back.IndexOf(dc1);
                int index2 = _back.IndexOf(dc2);
                UIElement temp = _back[index1];
                _back[index1] = _back[index2];
                _back[index2] = temp;
                dc1.nViewOrder = index2;
                dc2.nViewOrder = index1;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns to the previous mode and first index. In live view this is a plain SetSplit. In
        /// playback, the full previous first index is saved for SetGrid to restore, while SetSplit
        /// receives it modulo 16. For example, a previous index of 20 passes 4 to SetSplit; SetGrid
        /// then resets the render target at 20 and makes 20 current. If SetSplit returns early, the
        /// saved index waits for the next SetGrid.
        /// </summary>
        public void LastMode()
        {
            if (!IsPlayback)
            {
                SetSplit(_previousSplit , _previousFirstIndex);
            }
            else
            {
                _pbPreFirstIndex = _previousFirstIndex;
                SetSplit(_previousSplit, _pbPreFirstIndex % 16);
            }
        }

        /// <summary>
        /// Steps through single tiles to the previous or next connected tile in the pool, wrapping
        /// at either end. It does nothing unless the current mode's numeric value is 1. Paging down
        /// from tile 5 with tiles 6 and 7 disconnected lands on 8. If no connected tile is found,
        /// the index ends at -1 or MaxDisplayNum, and no layout is applied.
        /// </summary>
        private void Page(bool isUp = true)
        {
            int firstIndex = _currentFirstIndex;
            int split = (int)_currentSplit;

            if (split != 1)
                return;

            if (isUp)
            {
                firstIndex -= split;

                // Wrapping up from the start: with a step of 1 the modulo term is 0, so the index
                // becomes MaxDisplayNum and is then pulled back to the last tile.
                if (firstIndex < 0)
                {
                    firstIndex = MaxDisplayNum - (MaxDisplayNum % split);
                }
                if (firstIndex == MaxDisplayNum)
                {
                    firstIndex = MaxDisplayNum - split;
                }

                // Scans downward from there for a connected tile.
                while (firstIndex >= 0)
                {
                    if (((DisplayContent)_back[firstIndex]).IsConnected())
                        break;
                    firstIndex--;
                }
            }
            else
            {
                firstIndex += split;

                if (firstIndex >= MaxDisplayNum)
                {
                    firstIndex = 0;
                }

                // Scans upward to the pool's end for a connected tile.
                while (firstIndex < MaxDisplayNum)
                {
                    if (((DisplayContent)_back[firstIndex]).IsConnected())
                        break;
                    firstIndex++;
                }
            }
            if (MaxDisplayNum > firstIndex)
            {
                SetSplit(_currentSplit, firstIndex);
            }
        }

        /// <summary>
        /// Pages playback by a whole split. The channel limit comes from the active playback panel,
        /// or from the pool size in default mode, and a limit of 0 stops. Paging up past 0 wraps to
        /// the start of the last page; paging down past the limit wraps to 0. For example, with a
        /// limit of 10 and a split of 4, up from 0 goes to 8 and down from 8 goes to 0. Default
        /// mode rebuilds through SetSplit; other modes only move the render target and the first
        /// index.
        /// </summary>
        private void Page_Playback(bool isUp = true)
        {
            PbMode pbMode = TabItemPlayback.Instance.currentPbMode;

            int maxPbDisplayNum = MaxDisplayNum;

            switch (pbMode)
            {
                case PbMode.RemotePbMode:
                    maxPbDisplayNum = RemotePbStackPanel.Instance.CurPbMaxChNum;
                    break;
                case PbMode.LocalPbMode:
                    maxPbDisplayNum = LocalPbStackPanel.Instance.CurPbMaxChNum;
                    break;
                case PbMode.LocalFilePbMode:
                    maxPbDisplayNum = LocalFilePbStackPanel.Instance.CurPbMaxChNum;
                    break;
            }

            if (maxPbDisplayNum == 0)
            {
                return;
            }

            int firstIndex = _currentFirstIndex;
            int split = (int)_currentSplit;

            if (isUp)
            {
                firstIndex -= split;

                if (firstIndex < 0)
                {
                    if (maxPbDisplayNum % split == 0)
                    {
                        firstIndex = maxPbDisplayNum - split;
                    }
                    else
                    {
                        firstIndex = maxPbDisplayNum - (maxPbDisplayNum % split);
                    }
                }
            }
            else
            {
                firstIndex += split;

                if (firstIndex >= maxPbDisplayNum)
                {
                    firstIndex = 0;
                }
            }


            if (pbMode == PbMode.Default)
            {
                SetSplit(_currentSplit, firstIndex);
            }
            else
            {
                TabItemPlayback.Instance.ResetRenderTarget(firstIndex);
                _currentFirstIndex = firstIndex;

            }
        }
        /// <summary>
        /// Full-screen window while it is open; set and cleared by FullScreen.
        /// </summary>
        private FullScreenWindow _fsw;
        public FullScreenWindow FSW
        {
            get
            {
                return _fsw;
            }
        }

        /// <summary>
        /// Toggles full screen. Closing drops the window and sets Close_flag, so the next toolbar
        /// Loaded skips its visibility reset. Opening finds the first tab matching the toolbar's
        /// role and hides every application window. It then opens a window covering the screen
        /// under the centre of that tab's window and moves the tab's toolbar panel and content into
        /// it. The tab's expander is collapsed, and its old state is saved on FullScreenWindow.
        /// </summary>
        public void FullScreen()
        {
            
            if (_fsw != null && _fsw.IsVisible)
            {
                _fsw.Close();
                _fsw = null;
                Close_flag = true;
            }
            else
            {
                foreach (ChromeTabItem item in ChromeTabControl.GetItemList())
                {
                    // The live tab is used only when the toolbar is integrated with the view and
                    // not in playback; the playback tab is used only in playback.
                    if (item is TabItemLiveView && DisplayGridDragDrop.GetIsIntegrateWithView(displayGrid) && !IsPlayback)
                    {
                        TabItemLiveView tiLive = item as TabItemLiveView;
                        Point pt = new Point(0, 0);

                        // Without a window the point stays at the origin, so the screen is chosen
                        // from the point (0,0).
                        Window w = Window.GetWindow(tiLive);
                        if (w != null)
                        {
                            pt = w.PointToScreen(new Point(w.Width / 2, w.Height / 2));
                        }

                        System.Drawing.Rectangle rect = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)pt.X, (int)pt.Y)).Bounds;

                        foreach (Window v in Application.Current.Windows)
                        {
                            if (v != null)
                            {
                                v.Hide();
                            }
                        }

                        _fsw = new FullScreenWindow(item)
                        {
                            WindowStartupLocation = WindowStartupLocation.Manual,
                            Left = rect.Left,
                            Top = rect.Top,
                            Width = rect.Width,
                            Height = rect.Height
                        };

                        splitFullScreenImage.Source = new BitmapImage(new Uri("/Images/split_FullScreenResume.png", UriKind.RelativeOrAbsolute));
                        splitFullScreenImage.ToolTip = (string)FindResource("TooltipNormalScreenStr");

                        // A WPF element can have only one parent, so the toolbar panel is removed
                        // from the tab's grid before it becomes the border's child.
                        tiLive.displayGrid.mainGrid.Children.Remove(tiLive.displayGrid.toolbarPanel);


                        displayGrid.AddSplitSpansPanel.Visibility = System.Windows.Visibility.Collapsed;
                        _fsw.ToolbarBorder.Child = tiLive.displayGrid.toolbarPanel;

                        tiLive.displayGrid.toolbarPanel.Margin = new Thickness(0, -2, 0, -2);

                        // Save the settings of connection panel
                        FullScreenWindow.PreviousState = tiLive.DeviceExpander.IsExpanded;
                        tiLive.DeviceExpander.IsExpanded = false;
                        // The tab's content is detached for the same reason before it becomes the
                        // window's work area.
                        UIElement content = tiLive.Content as UIElement;
                        tiLive.Content = null;
                        _fsw.WorkBorder.Child = content;

                        _fsw.Show();

                        // Outside combo mode 0, the split buttons are hidden and the record button
                        // is shown.
                        if (displayGrid.SplitSpanModeCombo.SelectedIndex != 0)
                        {
                            SetSplitButtonVisibility(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Visible);
                        }

                        AddOperatorLog("--", "--", "--", "Full Screen");
                        break;
                    }
                    else if (item is TabItemPlayback && IsPlayback)
                    {
                        TabItemPlayback tiLive = item as TabItemPlayback;
                        Point pt = new Point(0, 0);

                        Window w = Window.GetWindow(tiLive);
                        if (w != null)
                        {
                            pt = w.PointToScreen(new Point(w.Width / 2, w.Height / 2));
                        }

                        System.Drawing.Rectangle rect = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)pt.X, (int)pt.Y)).Bounds;

                        foreach (Window v in Application.Current.Windows)
                        {
                            if (v != null)
                            {
                                v.Hide();
                            }
                        }

                        _fsw = new FullScreenWindow(item)
                        {
                            WindowStartupLocation = WindowStartupLocation.Manual,
                            Left = rect.Left,
                            Top = rect.Top,
                            Width = rect.Width,
                            Height = rect.Height
                        };

                        splitFullScreenImage.Source = new BitmapImage(new Uri("/Images/split_FullScreenResume.png", UriKind.RelativeOrAbsolute));
                        splitFullScreenImage.ToolTip = (string)FindResource("TooltipNormalScreenStr");

                        tiLive.PlaybackDisplayGrid.mainGrid.Children.Remove(tiLive.PlaybackDisplayGrid.toolbarPanel);

                        _fsw.ToolbarBorder.Child = tiLive.PlaybackDisplayGrid.toolbarPanel;

                        tiLive.PlaybackDisplayGrid.toolbarPanel.Margin = new Thickness(0, -2, 0, -2);

                        // Save the settings of connection panel
                        FullScreenWindow.PreviousState = tiLive.MainPbExpander.IsExpanded;
                        tiLive.MainPbExpander.IsExpanded = false;
                        // The panel's first child is taken as the expander toggle, and its
                        // template border shows the arrow for the expander state; the expander was
                        // just collapsed, so the right arrow is chosen.
                        ToggleButton toggleButton = tiLive.PlaybackDisplayGrid.toolbarPanel.Children[0] as ToggleButton;
                        ControlTemplate content_tbt = toggleButton.Template;
                        Border border = content_tbt.FindName("BtnBorder", toggleButton) as Border;
                        if (tiLive.MainPbExpander.IsExpanded)
                        {
                            border.Background = (ImageBrush)FindResource("Expander_Arrow_Left");
                        }
                        else
                        {
                            border.Background = (ImageBrush)FindResource("Expander_Arrow_Right");
                        }

                        UIElement content = tiLive.Content as UIElement;
                        tiLive.Content = null;
                        _fsw.WorkBorder.Child = content;

                        _fsw.Show();

                        AddOperatorLog("--", "--", "--", "Full Screen");
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Reorders the pool so the view's first cameras, up to the page size and
        /// MainWindow.UIViewNum, sit at matching pool positions. Each needed swap is made in the
        /// pool and reported to ViewConfig. The layout is then rebuilt with isResort set, so an
        /// unchanged mode and first index still lead to a new layout.
        /// </summary>
        internal void Resort()
        {
            for (int i = 0; i < ShowedView.CameraList.Count; i++)
            {
                if (i >= MainWindow.UIViewNum || i >= (int)ShowedView.PageSplitMode)
                {
                    break;
                }
                DisplayContent item1 = ShowedView.CameraList[i].GetDisplayContent();
                DisplayContent item2 = _back[i] as DisplayContent;
                if (item1 != null && item2 != null && item1.nViewOrder != item2.nViewOrder)
                {
                    BackSwap(item1, item2);
                    // nViewOrder is read after BackSwap, so ViewConfig receives the two positions
                    // as they now are.
                    ViewConfig.Instance.SwapView(item1.nViewOrder, item2.nViewOrder);
                }
            }
            SetSplit(ShowedView.GetLayoutSpans(ShowedView.ModeComboIdx), ShowedView.SpanPreviousIndex[ShowedView.ModeComboIdx],
                _currentSplit, _currentFirstIndex, true);

        }

        /// <summary>
        /// Logs to the live view tab when the toolbar is integrated with the view, and to the
        /// playback tab otherwise.
        /// </summary>
        private void AddOperatorLog(string name, string type, string viewGroup, string description)
        {
            eTabName tabName = DisplayGridDragDrop.GetIsIntegrateWithView(displayGrid) ? eTabName.LiveView : eTabName.Playback;
            VMSLog.Instance.AddOperatorLogItem(tabName, name, type, description, false, "--");
        }
        #endregion
        #region Private members

        /// <summary>
        /// previous split mode index
        /// </summary>
        private int _previousSpanIndex;

        /// <summary>
        /// previous split mode
        /// </summary>
        private eSpiltMode _previousSplit;

        /// <summary>
        /// previous first index
        /// </summary>
        private int _previousFirstIndex;

        /// <summary>
        /// current split mode index
        /// </summary>
        private int _currentSpanIndex;

        /// <summary>
        /// current split mode
        /// </summary>
        private eSpiltMode _currentSplit;

        /// <summary>
        /// current first index
        /// </summary>
        private int _currentFirstIndex;

        /// <summary>
        /// spans changed when resize
        /// </summary>
        private List<Rect> _spans = new List<Rect>();

        /// <summary>
        /// spans auto created
        /// </summary>
        private List<Rect> _autoAddSpans = new List<Rect>();

        public eSpiltMode changingSplit = eSpiltMode.split_36;

        /// <summary>
        /// orders spans by row, then by column
        /// </summary>
        private Comparison<Rect> _spanComparison = (a, b) =>
        {
            int result = a.Y.CompareTo(b.Y);
            if (result == 0)
            {
                return a.X.CompareTo(b.X);
            }
            return result;
        };

        /// <summary>
        /// Indexes of spans resized by the latest extension; set by RightExtendColumn and
        /// BottomExtendRow and read by the resort helpers.
        /// </summary>
        private HashSet<int> _changeSpans = new HashSet<int>();

        /// <summary>
        /// Indexes of spans that the latest extension overlaps, filled by the Check helpers;
        /// BottomExtendRow uses them to protect a browse display.
        /// </summary>
        private HashSet<int> _removeSpans = new HashSet<int>();

        /// <summary>
        /// store the display connect to the UI, when the UI less, the back store the display to use when the UI more
        /// </summary>
        private List<UIElement> _back;

        /// <summary>
        /// hold tab control
        /// </summary>
        private ChromeTabControl _tabControl;

        /// <summary>
        /// get tab control
        /// </summary>
        private ChromeTabControl _parentTabControl
        {
            // Walks up the visual tree to the nearest ChromeTabControl and caches it; when none is
            // found, the cache stays null and the walk repeats on the next read.
            get
            {
                if (_tabControl == null)
                {
                    DependencyObject dpo = this;
                    while (dpo != null && !(dpo is ChromeTabControl))
                    {
                        dpo = VisualTreeHelper.GetParent(dpo);
                    }

                    _tabControl = dpo as ChromeTabControl;
                }
                return _tabControl;
            }
        }

        /// <summary>
        /// Items of the page combo: created with one page in SetSplitButtonVisibility, rebuilt by
        /// changePageNumbers and extended by AddPage.
        /// </summary>
        public ObservableCollection<ComboBoxItem> PageComboItems { get; set; }

        public DisplayGrid displayGrid;
        public bool ChaneSplit;

        /// <summary>
        /// Set when FullScreen closes its window, so the next Loaded leaves button visibility
        /// alone; that handler then clears it.
        /// </summary>
        private bool Close_flag;

        public bool InFullScreen_open;
        public bool InFullScreen_close;
        #endregion

        #region Event handling

        /// <summary>
        /// In combo mode 0, the split buttons follow the account on load; the first load after
        /// leaving full screen only clears Close_flag.
        /// </summary>
        public void splitToolBar_loaded(object sender, RoutedEventArgs e)
        {
            if (Close_flag == false)
            {
                if (displayGrid.SplitSpanModeCombo.SelectedIndex == 0)
                {
                    SetSplitButtonVisibility_ByAccount();
                }
            }
            else
            {
                Close_flag = false;
            }
        }

        /// <summary>
        /// Playback hides both the split buttons and the record button. In live view, the account's
        /// Device right controls the split buttons and page combo, and its Setup right controls the
        /// record button; each is visible when its right is true.
        /// </summary>
        public void SetSplitButtonVisibility_ByAccount()
        {
            if(IsPlayback)
            {
                SetSplitButtonVisibility(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Collapsed);
                return;
            }

            if (UserManagement.Instance.CurrentAccount.Device == false && UserManagement.Instance.CurrentAccount.Setup == true)
            {
                SetSplitButtonVisibility(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Visible);
            }
            else if (UserManagement.Instance.CurrentAccount.Device == false && UserManagement.Instance.CurrentAccount.Setup == false)
            {
                SetSplitButtonVisibility(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Collapsed);
            }
            else if (UserManagement.Instance.CurrentAccount.Device == true && UserManagement.Instance.CurrentAccount.Setup == true)
            {
                SetSplitButtonVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Visible);
            }
            else if (UserManagement.Instance.CurrentAccount.Device == true && UserManagement.Instance.CurrentAccount.Setup == false)
            {
                SetSplitButtonVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Sets the record button to RecordBtnVis and the split controls to vis. The split controls
        /// are found by position in the template's PART_ToolBarPanel: positions 2 to 8 and 10 are
        /// mode toggles, and position 18 is the page combo. All toggles are unchecked first. Then
        /// the toggle whose tag suffix after the underscore, read as a number, equals the numeric
        /// value of PageSplitMode is checked; for example, split_16 gives 16. Before the template
        /// is applied, the panel is not found and only the record button changes.
        /// </summary>
        public void SetSplitButtonVisibility(Visibility vis, Visibility RecordBtnVis = System.Windows.Visibility.Visible)
        {
            displayGrid.InstantRecordBtn.Visibility = RecordBtnVis;

            ControlTemplate content_tb = Template;

            ToolBarPanel toolBarPanel = content_tb.FindName("PART_ToolBarPanel", this) as ToolBarPanel;

            if (toolBarPanel == null)
                return;
            for (int i = 0; i < toolBarPanel.Children.Count; i++)
            {
                if (i == 2 || i == 3 || i == 4 || i == 5 || i == 6 || i == 7 || i == 8 || i == 10)
                {
                    (toolBarPanel.Children[i] as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                }
            }

            for (int i = 0; i < toolBarPanel.Children.Count; i++)
            {
                if (i == 2 || i == 3 || i == 4 || i == 5 || i == 6 || i == 7 || i == 8 || i == 10)
                {
                    (toolBarPanel.Children[i] as System.Windows.Controls.Primitives.ToggleButton).Visibility = vis;
                    string s = (toolBarPanel.Children[i] as System.Windows.Controls.Primitives.ToggleButton).Tag as string;

                    //this function is use to make the split button checked when account logout and login
                    if (Convert.ToInt32(s.Substring(s.IndexOf("_") + 1)) == (int)ShowedView.PageSplitMode)
                    {
                        (toolBarPanel.Children[i] as System.Windows.Controls.Primitives.ToggleButton).IsChecked = true;
                    }
                    
                }

                if (i == 18)
                {
                    (toolBarPanel.Children[i] as System.Windows.Controls.ComboBox).Visibility = vis;

                    // An empty combo gets a single page 1, selected and bound as its items.
                    if (PageComboItems == null || PageComboItems.Count == 0)
                    {
                        PageComboItems = new ObservableCollection<System.Windows.Controls.ComboBoxItem>();
                        PageComboItems.Add(new System.Windows.Controls.ComboBoxItem() { Content = "1" });
                        (toolBarPanel.Children[i] as System.Windows.Controls.ComboBox).ItemsSource = PageComboItems;
                        (toolBarPanel.Children[i] as System.Windows.Controls.ComboBox).SelectedIndex = 0;
                    }

                    //for account setting pagecombo visible
                    if (ShowedView != null && vis == System.Windows.Visibility.Visible)
                    {
                        AddPage(ShowedView.SplitMode, ShowedView.CameraList.Count);
                    }
                }
            }
        }

        /// <summary>
        /// for DisplayTab_Loaded 's LiveView.ViewConfig.Instance.GetCurrentCameraList().Clear(); => countinously added pages
        /// </summary>
        /// <param name="splitIdx"></param>
        public void changePageNumbers(int splitIdx)
        {
            if (PageComboItems == null) return;
            PageComboItems.Clear();
            // The page count is the camera count divided by the split size, rounded up. When both
            // the camera count and the split size exceed MainWindow.UIViewNum, the divisor is
            // UIViewNum instead. At least one page is listed; for example, 20 cameras with a split
            // of 9 give 3 pages. The page combo is then set back to the first page.
            int num = 0;
            if (ShowedView.CameraList.Count <= MainWindow.UIViewNum && splitIdx <= MainWindow.UIViewNum)
            {
                num = (int)(Math.Ceiling((float)ShowedView.CameraList.Count / splitIdx));
            }
            else if (ShowedView.CameraList.Count <= MainWindow.UIViewNum && splitIdx > MainWindow.UIViewNum)
            {
                num = (int)(Math.Ceiling((float)ShowedView.CameraList.Count / splitIdx));
            }
            else if (ShowedView.CameraList.Count > MainWindow.UIViewNum && splitIdx <= MainWindow.UIViewNum)
            {
                num = (int)(Math.Ceiling((float)ShowedView.CameraList.Count / splitIdx));
            }
            else if (ShowedView.CameraList.Count > MainWindow.UIViewNum && splitIdx > MainWindow.UIViewNum)
            {
                num = (int)(Math.Ceiling((float)ShowedView.CameraList.Count / MainWindow.UIViewNum));
            }

            if (num == 0)
            {
                num = 1;
            }

            for (int i = 0; i < num; i++)
                PageComboItems.Add(new ComboBoxItem() { Content = (i + 1).ToString() });

            ComboBox pageCombo = UIFunctions.FindPageCombo();

            if (pageCombo != null)
                pageCombo.SelectedIndex = 0;

        }

        /// <summary>
        /// Appends one more page when the cameras do not fill whole pages and the listed pages hold
        /// fewer than nCam. The page size is the mode's numeric value; for example, 10 cameras at 4
        /// per page with 2 pages listed adds page 3. One call adds at most one page, and split_0 or
        /// a missing combo changes nothing.
        /// </summary>
        public void AddPage(eSpiltMode esp, int nCam)
        {
            if (this == null)
                return;

            if (esp == eSpiltMode.split_0)
                return;

            System.Windows.Controls.ComboBox pageCombo = UIFunctions.FindPageCombo();

            if (pageCombo == null)
                return;

            int iPage = pageCombo.Items.Count;

            int nMod = nCam % (int)esp;

            if ((nMod != 0) && (iPage * (int)esp < nCam))
            {
                ComboBoxItem tmp = new ComboBoxItem();
                tmp.Content = (iPage + 1).ToString();
                PageComboItems.Add(tmp);
            }
        }

        /// <summary>
        /// A user change passes three values to ChangeAutoPage: the old page index, read from the
        /// removed item's text minus one, the new index, and the page size; the live tab also
        /// remembers the page. A selection with nothing removed, as when items are first set, goes
        /// to page 0 in combo mode 0.
        /// </summary>
        private void PageCombo_Selectionchanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox pageCombo = sender as ComboBox;

            if (pageCombo == null || ShowedView == null)
                return;

            if (e != null && e.RemovedItems.Count != 0 && pageCombo.SelectedIndex != -1)
            {
                ShowedView.ChangeAutoPage(System.Convert.ToInt16((string)(e.RemovedItems[0] as ComboBoxItem).Content) - 1, pageCombo.SelectedIndex, (int)ShowedView.PageSplitMode);
                if (TabItemLiveView.bSelected == true)
                {
                    ShowedView.PreviousPage = pageCombo.SelectedIndex;
                }
            }
            else if (e != null && e.RemovedItems.Count == 0)
            {
                if (displayGrid.SplitSpanModeCombo.SelectedIndex == 0)
                {
                    ShowedView.ChangeAutoPage(0, 0, (int)ShowedView.PageSplitMode);
                }
                if (TabItemLiveView.bSelected == true)
                {
                    ShowedView.PreviousPage = pageCombo.SelectedIndex;
                }
            }
        }

        /*
         * For LiveView Tab to restore the page when switch to other view
         */
        public void PageCombo_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilds the pages, which selects the first, then restores the live tab's remembered
            // page; other tabs stay on the first page.
            changePageNumbers((int)ShowedView.PageSplitMode);

            ComboBox pageCombo = UIFunctions.FindPageCombo();

            if (pageCombo != null)
            {
                if (TabItemLiveView.bSelected == true && (pageCombo != null))
                    pageCombo.SelectedIndex = ViewConfig.Instance.ShowedView.PreviousPage;

                if(TabItemLiveView.bSelected == false && (pageCombo != null))
                    pageCombo.SelectedIndex = 0;
            }
            
        }

        /// <summary>
        /// Handles clicks bubbling up from the toolbar's buttons. A toggle click unchecks the other
        /// mode toggles at positions 2 to 8 and 10, so they act as a single choice. The sender's
        /// Tag is parsed first as a split mode, applied through SetSplitForToolbar, and then as an
        /// action; a null or unknown tag does nothing.
        /// </summary>
        private void ToolBar_Click(object sender, RoutedEventArgs e)
        {
            if (SplitGrid == null)
                return;

            if ((e.Source is System.Windows.Controls.Primitives.ToggleButton) || (e.Source is System.Windows.Controls.Button))
            {
                if (e.Source is System.Windows.Controls.Primitives.ToggleButton)
                {
                    ControlTemplate content_tb = Template;

                    ToolBarPanel toolBarPanel = content_tb.FindName("PART_ToolBarPanel", this) as ToolBarPanel;

                    if (toolBarPanel == null)
                        return;
                    for (int i = 0; i < toolBarPanel.Children.Count; i++)
                    {
                        if (i == 2 || i == 3 || i == 4 || i == 5 || i == 6 || i == 7 || i == 8 || i == 10)
                        {
                            if (toolBarPanel.Children[i] as System.Windows.Controls.Primitives.ToggleButton != e.Source as System.Windows.Controls.Primitives.ToggleButton)
                            {
                                (toolBarPanel.Children[i] as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                            }
                        }
                    }
                }

                string tag = null;
                if (e.Source is System.Windows.Controls.Primitives.ToggleButton)
                {
                    tag = (e.Source as System.Windows.Controls.Primitives.ToggleButton).Tag as string;
                }
                else if (e.Source is System.Windows.Controls.Button)
                {
                    tag = (e.Source as System.Windows.Controls.Button).Tag as string;
                }

                eSpiltMode tmp;
                if (Enum.TryParse(tag, false, out tmp))
                {            
                    SetSplitForToolbar(tmp);
                }
                else
                {
                    eSpiltAction tmpAction;
                    if (Enum.TryParse(tag, false, out tmpAction))
                    {
                        switch (tmpAction)
                        {
                            case eSpiltAction.split_FullScreen:
                                InFullScreen_open = true;
                                InFullScreen_close = false;
                                //enter full screen 
                                VMS.TabItems.Playback.EventHighlight.Instance.bIsFullScreen = true;
                                FullScreen();
                                break;
                            case eSpiltAction.split_LastMode:
                                LastMode();
                                break;
                            case eSpiltAction.split_PageUp:
                                // Page up and page down go to Page in live view and to
                                // Page_Playback in playback.
                                if (!IsPlayback)
                                    Page();
                                else
                                    Page_Playback();
                                break;
                            case eSpiltAction.split_PageDown:
                                if (!IsPlayback)
                                    Page(false);
                                else
                                    Page_Playback(false);
                                break;
                            case eSpiltAction.split_Resort:
                                Resort();
                                break;
                        }
                    }
                }
            }


        }
        #endregion

        /// <summary>
        /// Index-based swap of two pool tiles through DisplayGridDragDrop; both indexes must lie
        /// inside the pool.
        /// </summary>
        internal void SwapDisplayContent(int i, int j)
        {
            DisplayGridDragDrop.SwapDisplayContent(_back[i] as DisplayContent, _back[j] as DisplayContent);
        }
    }
}
