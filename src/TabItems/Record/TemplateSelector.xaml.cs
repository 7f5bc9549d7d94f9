/*
 * Renders a recording schedule as a grid of half-hour cells under a 48-column hour header, with
 * seven weekday rows and one extra row for each date in the template's added-date list, and lets
 * the user paint cells with the current record type. SetTemplateSource must be called first: it
 * stores the template and builds the header, weekday and added-date grids, which the other public
 * methods and the mouse handlers depend on. The mouse handlers on the header and on the schedule
 * grid track a left-button drag with mouse capture. While the drag moves they show a hover preview
 * through UpdateHoverForDrag, and on release UpdateSelectionForDrag writes the covered cells back
 * to the template. The public button helpers preview and apply whole-grid, day or night selections
 * in the same way. Each cell keeps its committed brush in OriginFill, so a preview can be undone
 * by restoring that brush.
 */
namespace VMS.TabItems.Record
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// TemplateSelector.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateSelector : UserControl
    {
        /// <summary>
        /// Maps each of the three record types to the fill of a committed cell; every OriginFill
        /// comes from this table, so a RecordType missing from it would throw KeyNotFoundException
        /// at lookup.
        /// </summary>
        private static readonly Dictionary<RecordType, Brush> _templateBrushDict = new Dictionary<RecordType, Brush>
        {
            { RecordType.Off, new SolidColorBrush((Color)ColorConverter.ConvertFromString("White")) },
            { RecordType.EventOnly, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f70828")) },
            { RecordType.NormalAndEvent, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0a71bc")) }
        };
        /// <summary>
        /// Background of every title border and half-hour header cell when nothing is highlighted.
        /// </summary>
        private static readonly Brush _titleBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#595757"));
        /// <summary>
        /// Fill used for cells, row titles and header cells while a drag or button preview covers
        /// them.
        /// </summary>
        private static readonly Brush _hoverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#949495"));

        /// <summary>
        /// Labels of the weekday rows. Its Count (7) sets how many week rows are built and marks
        /// where weekday rows end and added-date rows begin in the concatenated row index.
        /// </summary>
        internal static readonly List<string> _dayOfWeek = new List<string> { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        /// <summary>
        /// One half-hour cell, which links its drawn rectangle to the row title and hour-header
        /// cell that are highlighted with it.
        /// </summary>
        private class TimeBlock
        {
            public Rectangle Rect { get; set; }
            /// <summary>
            /// Brush for the cell's committed record type; the hover code paints Rect.Fill over it
            /// and puts it back to restore the cell.
            /// </summary>
            public Brush OriginFill { get; set; }
            /// <summary>
            /// Shared by all 48 blocks of a row, so resetting it through any block resets the whole
            /// row title.
            /// </summary>
            public Border Title { get; private set; }
            /// <summary>
            /// Header border for this cell's column, found with GetHalfHour; blocks in the same
            /// column across all rows point at the same border.
            /// </summary>
            public Border HalfHour { get; private set; }

            public TimeBlock(Border title, Border halfHour)
            {
                // New cells start as Off until the caller assigns the template's value.
                OriginFill = _templateBrushDict[RecordType.Off];
                Rect = new Rectangle
                {
                    Fill = OriginFill,
                    Stroke = Brushes.Black,
                    StrokeThickness = 0.5,
                    StrokeDashArray = new DoubleCollection { 2, 1 }
                };
                Title = title;
                HalfHour = halfHour;
            }
        }

        /// <summary>
        /// Shows the added-date close button while the pointer is over any element of its row.
        /// </summary>
        private class MultiBooleanUnionToVisibilityConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Each value is cast to bool?, so only booleans or null are expected; an empty
                // array falls through to Hidden.
                foreach (bool? value in values)
                {
                    if (value == true)
                    {
                        return Visibility.Visible;
                    }
                }
                // Hidden keeps the button's layout slot, so the shared close-button column keeps
                // its width when no button is visible.
                return Visibility.Hidden;
            }
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        public TemplateSelector()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Press position in the coordinates of the element that raised the press; it is the fixed
        /// corner of the drag rectangle.
        /// </summary>
        private Point _mouseDownPoint;
        /// <summary>
        /// True from a left press until release or a right-click cancel; move and release handlers
        /// ignore input while it is false.
        /// </summary>
        private bool _pressedInScheduleGrid;
        /// <summary>
        /// Set when the press lands left of the first cell, which turns the drag into a whole-grid
        /// (header) or whole-row (grid) selection.
        /// </summary>
        private bool _pressedInTitle;
        /// <summary>
        /// Record type written by drag and button selections; SetRecordType changes it and a Clear
        /// selection overrides it with Off.
        /// </summary>
        private RecordType _currentRecordType = RecordType.NormalAndEvent;

        private RecordConfig.Template _template;

        /// <summary>
        /// Seven lists of 48 blocks, indexed [weekday][half-hour].
        /// </summary>
        private List<List<TimeBlock>> _scheduleWeek;
        /// <summary>
        /// One list of 48 blocks per entry of _template.AddedDate, in the same order; it is
        /// replaced every time the added-date grid is rebuilt.
        /// </summary>
        private List<List<TimeBlock>> _scheduleAddedDates;

        /// <summary>
        /// Must run before any other member, since they read _template and the built block lists.
        /// </summary>
        public void SetTemplateSource(RecordConfig.Template template)
        {
            _template = template;
            BuildSchedule(true);
        }
        public void SetRecordType(RecordType recordType)
        {
            _currentRecordType = recordType;
        }

        /// <summary>
        /// Duplicates are ignored. Sorting keeps added-date rows in date order, which row index
        /// arithmetic relies on, and the added-date grid is rebuilt from scratch while the week
        /// grid stays as it is.
        /// </summary>
        public void AddDate(DateTime date)
        {
            if (!_template.AddedDate.Contains(date))
            {
                _template.AddedDate.Add(date);
                _template.AddedDate.Sort();
                BuildScheduleAddDates();
            }
        }
        /// <summary>
        /// After removing the date, the template's own SortTemplate is called before the added-date
        /// rows are rebuilt.
        /// </summary>
        public void RemoveDate(DateTime date)
        {
            if (_template.AddedDate.Contains(date))
            {
                _template.AddedDate.Remove(date);
                _template.AddedDate.Sort();
                _template.SortTemplate();
                BuildScheduleAddDates();
            }
        }

        /// <summary>
        /// isNew rebuilds (or, once built, refreshes) the weekday rows; the added-date rows are
        /// rebuilt on every call.
        /// </summary>
        private void BuildSchedule(bool isNew = false)
        {
            if (isNew)
            {
                BuildScheduleWeek();
            }
            BuildScheduleAddDates();
        }
        /// <summary>
        /// Column 0 holds the close button of added-date rows and column 1 the title. The shared
        /// size groups keep these widths equal across all title grids inside the same size-sharing
        /// scope.
        /// </summary>
        private Grid CreateTitleGrid()
        {
            return new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "TitleCloseButtonGroup" },
                    new ColumnDefinition(),
                },
            };
        }

        #region Build schedule -----

        /// <summary>
        /// Builds the header: a corner cell in column 0, then 48 half-hour borders in columns 1–48,
        /// with an hour label after each odd border. GetHalfHour depends on that exact order of
        /// Children.
        /// </summary>
        private void BuildHourGrid()
        {
            ScheduleHourGrid.Children.Clear();
            ScheduleHourGrid.ColumnDefinitions.Clear();
            ScheduleHourGrid.RowDefinitions.Clear();
            ScheduleHourGrid.RowDefinitions.Add(new RowDefinition());

            // Shares the TitleGroup width with the weekday and added-date grids so their cells
            // line up under the header columns.
            ScheduleHourGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "TitleGroup" });
            Grid titleGrid = CreateTitleGrid();
            Border cornerBlock = new Border
            {
                Background = _titleBackground,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1, 1, 1, 1),
                MinWidth = 90,
            };
            titleGrid.Children.Add(cornerBlock);
            Grid.SetColumn(cornerBlock, 1);
            Grid.SetRow(cornerBlock, 0);
            ScheduleHourGrid.Children.Add(titleGrid);
            Grid.SetRow(titleGrid, 0);
            Grid.SetColumn(titleGrid, 0);

            // Each pass adds one border, and each odd pass also adds a label, so the children run
            // corner, b0, b1, label, b2, b3, label, and so on.
            for (int i = 0; i < 48; i++)
            {
                ScheduleHourGrid.ColumnDefinitions.Add(new ColumnDefinition());
                Border border = new Border()
                {
                    Background = _titleBackground,
                    BorderBrush = Brushes.Black,
                };
                ScheduleHourGrid.Children.Add(border);
                Grid.SetColumn(border, 1 + i);
                Grid.SetRow(border, 0);

                // Even half-hours have no right edge, so a vertical line appears only after each
                // full hour.
                if (0 == i % 2) // Hour mark
                {
                    border.BorderThickness = new Thickness(0, 1, 0, 1);
                }
                else
                {
                    border.BorderThickness = new Thickness(0, 1, 1, 1);
                    // The label sits at column i spanning two columns, which covers half-hours i-1
                    // and i. For i = 1 it spans columns 1–2 (half-hours 0 and 1) and reads 00 |
                    // 01.
                    TextBlock hourBlock = new TextBlock
                    {
                        Text = string.Format("{0:D2}\n|\n{1:D2}", i / 2, i / 2 + 1),
                        Padding = new Thickness(2),
                        TextAlignment = TextAlignment.Center,
                    };
                    ScheduleHourGrid.Children.Add(hourBlock);
                    Grid.SetColumn(hourBlock, i);
                    Grid.SetColumnSpan(hourBlock, 2);
                    Grid.SetRow(hourBlock, 0);
                }
            }
            { // Add division line
                // Column 24 holds half-hour 23, so its thick right edge marks noon. Adding it
                // after the loop leaves the child indices that GetHalfHour uses unchanged.
                Border border = new Border
                {
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(0, 0, 2, 0),
                };
                ScheduleHourGrid.Children.Add(border);
                Grid.SetColumn(border, 24);
                Grid.SetRow(border, 0);
            }
        }
        /// <summary>
        /// Turns a half-hour index into its header border's child index by skipping the corner and
        /// one label per completed hour: index 2 gives 1 + 2 + 1 = 4 (corner, b0, b1, label, b2).
        /// </summary>
        private Border GetHalfHour(int halfHourIndex)
        {
            return ScheduleHourGrid.Children[1 + halfHourIndex + halfHourIndex / 2] as Border;
        }

        /// <summary>
        /// The grids and blocks are created only on the first call. Every call then reloads each
        /// cell's brush from _template.GetTemplate(col, row).
        /// </summary>
        private void BuildScheduleWeek()
        {
            if (_scheduleWeek == null)
            {
                BuildHourGrid();

                ScheduleWeekGrid.Children.Clear();
                ScheduleWeekGrid.ColumnDefinitions.Clear();
                ScheduleWeekGrid.RowDefinitions.Clear();

                ScheduleWeekGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "TitleGroup" });
                for (int i = 0; i < 48; i++)
                {
                    ScheduleWeekGrid.ColumnDefinitions.Add(new ColumnDefinition());
                }

                _scheduleWeek = new List<List<TimeBlock>>();
                for (int row = 0; row < _dayOfWeek.Count; row++)
                {
                    // row definition
                    ScheduleWeekGrid.RowDefinitions.Add(new RowDefinition());
                    // row title
                    Border border = new Border();
                    // The same border object is passed as Title to all 48 blocks of this row, so
                    // highlighting and resets reach the visible row title.
                    Grid titleGrid = CreateScheduleWeekTitle(border, row);
                    ScheduleWeekGrid.Children.Add(titleGrid);
                    Grid.SetColumn(titleGrid, 0);
                    Grid.SetRow(titleGrid, row);
                    // grid time block
                    _scheduleWeek.Add(new List<TimeBlock>());
                    for (int col = 0; col < 48; col++)
                    {
                        // Header cells must already exist, which is why BuildHourGrid runs first
                        // inside this branch.
                        TimeBlock block = new TimeBlock(border, GetHalfHour(col));
                        _scheduleWeek[row].Add(block);
                        ScheduleWeekGrid.Children.Add(block.Rect);
                        Grid.SetColumn(block.Rect, col + 1);
                        Grid.SetRow(block.Rect, row);
                    }
                }
            }
            // Runs on every call so a new template source repaints the existing cells without
            // recreating them.
            for (int row = 0; row < _dayOfWeek.Count; row++)
            {
                // grid setting
                for (int col = 0; col < 48; col++)
                {
                    _scheduleWeek[row][col].OriginFill = _templateBrushDict[_template.GetTemplate(col, row)];
                    _scheduleWeek[row][col].Rect.Fill = _scheduleWeek[row][col].OriginFill;
                }
            }
            { // Add division line
                Border border = new Border
                {
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(0, 0, 2, 0),
                };
                ScheduleWeekGrid.Children.Add(border);
                Grid.SetColumn(border, 24);
                Grid.SetRow(border, 0);
                Grid.SetRowSpan(border, 8);
            }
        }
        /// <summary>
        /// Fills the supplied border, which is the same instance the row's blocks hold as Title,
        /// with the weekday label and wraps it in a title grid.
        /// </summary>
        private Grid CreateScheduleWeekTitle(Border border, int weekIndex)
        {
            TextBlock textBlock = new TextBlock
            {
                Padding = new Thickness(2),
                Text = _dayOfWeek[weekIndex],
                TextAlignment = TextAlignment.Right,
            };
            border.Background = _titleBackground;
            border.BorderBrush = Brushes.Black;
            border.BorderThickness = new Thickness(1, 0, 1, 1);
            border.Child = textBlock;

            Grid grid = CreateTitleGrid();
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 0);
            return grid;
        }

        /// <summary>
        /// Clears and recreates the whole added-date grid and block list, so any earlier TimeBlock
        /// references to these rows become stale.
        /// </summary>
        private void BuildScheduleAddDates()
        {
            ScheduleAddDateGrid.ColumnDefinitions.Clear();
            ScheduleAddDateGrid.RowDefinitions.Clear();
            ScheduleAddDateGrid.Children.Clear();

            ScheduleAddDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "TitleGroup" });
            for (int i = 0; i < 48; i++)
            {
                ScheduleAddDateGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            _scheduleAddedDates = new List<List<TimeBlock>>();
            // Row r shows _template.AddedDate[r], so in the concatenated row index used by the
            // selection code it sits at 7 + r.
            for (int row = 0; row < _template.AddedDate.Count; row++)
            {
                DateTime date = _template.AddedDate[row];
                // row definition
                ScheduleAddDateGrid.RowDefinitions.Add(new RowDefinition());

                // Gathers IsMouseOver of the row title, all 48 cells and the close-button border
                // (50 sources). It is applied only after every source has been added, because WPF
                // does not allow a binding to change once it is in use.
                MultiBinding multiBinding = new MultiBinding { Converter = new MultiBooleanUnionToVisibilityConverter() };
                // row title
                Border border = new Border();
                multiBinding.Bindings.Add(new Binding("IsMouseOver") { Source = border });
                // grid time block
                _scheduleAddedDates.Add(new List<TimeBlock>());
                for (int col = 0; col < 48; col++)
                {
                    TimeBlock block = new TimeBlock(border, GetHalfHour(col));
                    // Added-date cells are looked up by date, not by weekday index.
                    block.OriginFill = _templateBrushDict[_template.GetTemplate(col, date)];
                    block.Rect.Fill = block.OriginFill;
                    _scheduleAddedDates[row].Add(block);
                    ScheduleAddDateGrid.Children.Add(block.Rect);
                    Grid.SetColumn(block.Rect, col + 1);
                    Grid.SetRow(block.Rect, row);
                    multiBinding.Bindings.Add(new Binding("IsMouseOver") { Source = block.Rect });
                }

                // Row add
                Grid grid = CreateScheduleAddDatesTitle(border, date, multiBinding);
                ScheduleAddDateGrid.Children.Add(grid);
                Grid.SetColumn(grid, 0);
                Grid.SetRow(grid, row);
            }
        }
        private Grid CreateScheduleAddDatesTitle(Border border, DateTime date, MultiBinding multiBinding)
        {
            TextBlock timeTextBlock = new TextBlock
            {
                Padding = new Thickness(2),
                Text = date.ToString("yyyy / MM / dd"),
                TextAlignment = TextAlignment.Right,
            };

            // FindResource throws if RecordCloseButtonStyle is not an application resource. Tag
            // carries the row's date to RemoveDate_Click.
            ToggleButton closeButton = new ToggleButton
            {
                Style = Application.Current.FindResource("RecordCloseButtonStyle") as Style,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2),
                Tag = date,
            };
            // The Transparent background makes the whole column-0 area hit-testable, so
            // IsMouseOver on it turns true even while the button is hidden.
            Border closeButtonBorder = new Border
            {
                Background = Brushes.Transparent,
                Child = closeButton,
            };
            multiBinding.Bindings.Add(new Binding("IsMouseOver") { Source = closeButtonBorder });
            // All row sources are already in the MultiBinding at this point, so this is its first
            // and only use.
            closeButton.SetBinding(VisibilityProperty, multiBinding);
            closeButton.Click += RemoveDate_Click;

            border.Background = _titleBackground;
            border.BorderBrush = Brushes.Black;
            border.BorderThickness = new Thickness(1, 0, 1, 1);
            border.Child = timeTextBlock;

            Grid grid = CreateTitleGrid();
            grid.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 0);

            grid.Children.Add(closeButtonBorder);
            Grid.SetColumn(closeButtonBorder, 0);
            Grid.SetRow(closeButtonBorder, 0);

            return grid;
        }

        /// <summary>
        /// Removing the date rebuilds the added-date grid, which discards the row that holds this
        /// button.
        /// </summary>
        private void RemoveDate_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            // Any other sender or Tag is ignored.
            if (button != null && button.Tag is DateTime)
            {
                RemoveDate((DateTime)button.Tag);
            }
        }
        #endregion

        #region Updating mouse operation
        /// <summary>
        /// Index of the first unit-sized step touched by localMin measured from globalMin, clamped
        /// to 0 before the origin. For globalMin 100, localMin 250 and unit 20, floor(7.5) gives 7.
        /// </summary>
        private int GetStartIndex(double globalMin, double localMin, double unit)
        {
            int index = 0;
            if (globalMin > localMin)
            {
                index = 0;
            }
            else
            {
                index = (int)Math.Floor((localMin - globalMin) / unit);
            }
            return index;
        }
        /// <summary>
        /// Ceiling counterpart of GetStartIndex for the far edge. With the same numbers, a localMax
        /// of 250 gives ceil(7.5) = 8; a point before the origin gives 0.
        /// </summary>
        private int GetEndIndex(double globalMin, double localMax, double unit)
        {
            int index = 0;
            if (globalMin > localMax)
            {
                index = 0;
            }
            else
            {
                index = (int)Math.Ceiling((localMax - globalMin) / unit);
            }
            return index;
        }

        /// <summary>
        /// Point (0,0) translated from a cell gives that cell's top-left corner in the target
        /// element's coordinates.
        /// </summary>
        private Point _originPoint = new Point(0, 0);
        /// <summary>
        /// Drag end seen on the previous hover update; it widens the scan so cells the old
        /// rectangle covered get restored.
        /// </summary>
        private Point _previousPoint = new Point(0, 0);
        /// <summary>
        /// Repaints the hover preview for a drag. Only cells in the row and column range swept by
        /// the current or previous rectangle are visited, so cells the drag has left are set back
        /// to OriginFill.
        /// </summary>
        private void UpdateHoverForDrag(UIElement sender, Point startPoint, Point endPoint)
        {
            // Rect built from two points normalizes them, so dragging up or left works the same.
            Rect targetRect = new Rect(startPoint, endPoint);
            Rect overlayRect = new Rect(startPoint, endPoint);
            overlayRect.Union(_previousPoint);
            _previousPoint = endPoint;

            // The first weekday row holds every column's header border, so this clears all 48
            // header highlights.
            foreach (TimeBlock block in _scheduleWeek.First())
            {
                block.HalfHour.Background = _titleBackground;
            }
            TimeBlock firstElement = _scheduleWeek.First().First();
            Point firstPoint = firstElement.Rect.TranslatePoint(_originPoint, sender);
            double height = firstElement.Rect.ActualHeight;
            // Width is spread evenly over the 48 columns to the right of the first cell. For
            // sender width 1000 and first cell X 100, each column is 18.75.
            double width = (sender.RenderSize.Width - firstPoint.X) / 48;
            // Rows are assumed to share the first cell's height. One extra row or column on each
            // side absorbs rounding at the edges.
            int rowStart = GetStartIndex(firstPoint.Y, overlayRect.Top, height) - 1;
            int rowEnd = GetEndIndex(firstPoint.Y, overlayRect.Bottom, height) + 1;
            int colStart = GetStartIndex(firstPoint.X, overlayRect.Left, width) - 1;
            int colEnd = GetEndIndex(firstPoint.X, overlayRect.Right, width) + 1;
            // check range
            if (rowStart < 0)
            {
                rowStart = 0;
            }
            if (colStart < 0)
            {
                colStart = 0;
            }
            // rowEnd is not clamped, because rows past the end are never reached by the loop
            // below.
            if (colEnd > 47)
            {
                colEnd = 47;
            }
            Rect rect = new Rect();
            int row = 0;
            int col;
            // Weekday rows come first, then added-date rows, matching the indices computed above.
            foreach (List<TimeBlock> rowList in _scheduleWeek.Concat(_scheduleAddedDates))
            {
                if (row < rowStart || row > rowEnd)
                {
                    row++;
                    continue;
                }
                rowList.First().Title.Background = _titleBackground;
                for (col = colStart; col <= colEnd; col++)
                {
                    TimeBlock block = rowList[col];
                    rect.Location = block.Rect.TranslatePoint(_originPoint, sender);
                    // The cell's hit box is its rendered geometry size placed at its translated
                    // corner; IntersectsWith counts edges that only touch.
                    rect.Size = block.Rect.RenderedGeometry.Bounds.Size;
                    if (targetRect.IntersectsWith(rect))
                    {
                        block.Rect.Fill = _hoverBackground;
                    }
                    else
                    {
                        block.Rect.Fill = block.OriginFill;
                    }
                }
                row++;
            }
        }
        /// <summary>
        /// Commits a drag: every cell whose box meets the rectangle takes _currentRecordType in the
        /// template and in OriginFill, then every cell, title and header is repainted from its
        /// committed state, which clears the preview.
        /// </summary>
        private void UpdateSelectionForDrag(UIElement sender, Point startPoint, Point endPoint)
        {
            // A null sender falls back to ScheduleGrid as the coordinate space.
            if (sender == null)
            {
                sender = ScheduleGrid;
            }
            Rect targetRect = new Rect(startPoint, endPoint);
            Rect rect = new Rect();
            int row = 0;
            int col;
            foreach (List<TimeBlock> rowList in _scheduleWeek.Concat(_scheduleAddedDates))
            {
                col = 0;
                foreach (TimeBlock block in rowList)
                {
                    rect.Location = block.Rect.TranslatePoint(_originPoint, sender);
                    rect.Size = block.Rect.RenderedGeometry.Bounds.Size;
                    if (targetRect.IntersectsWith(rect))
                    {
                        // Rows 0–6 are weekdays, stored by weekday index; later rows map to
                        // AddedDate[row - 7].
                        if (row < _dayOfWeek.Count)
                        {
                            _template.SetTemplate(col, _currentRecordType, row);
                        }
                        else
                        {
                            _template.SetTemplate(col, _currentRecordType, _template.AddedDate[row - _dayOfWeek.Count]);
                        }
                        block.OriginFill = _templateBrushDict[_currentRecordType];
                    }
                    block.Rect.Fill = block.OriginFill;
                    block.Title.Background = _titleBackground;
                    block.HalfHour.Background = _titleBackground;
                    col++;
                }
                row++;
            }
        }
        /// <summary>
        /// Previews a button selection. All covers every cell; Day covers columns 12–35, which is
        /// 06:00 to 18:00 because each column is 30 minutes; Night covers the rest. Any other
        /// value, such as Clear, matches nothing, so every cell goes back to OriginFill.
        /// </summary>
        public void UpdateHoverForButton(SelectOption selectType)
        {
            foreach (TimeBlock block in _scheduleWeek.First())
            {
                block.HalfHour.Background = _titleBackground;
            }
            int row = 0;
            int col = 0;
            foreach (List<TimeBlock> rowList in _scheduleWeek.Concat(_scheduleAddedDates))
            {
                rowList.First().Title.Background = _titleBackground;
                col = 0;
                foreach (TimeBlock block in rowList)
                {
                    // Highlighting a cell also highlights its row title and header cell, which
                    // were reset at the start of each row or before the loop.
                    if (SelectOption.All == selectType
                        || (SelectOption.Day == selectType && col >= 12 && col < 36)
                        || (SelectOption.Night == selectType && (col < 12 || col >= 36)))
                    {
                        block.Rect.Fill = _hoverBackground;
                        block.Title.Background = _hoverBackground;
                        block.HalfHour.Background = _hoverBackground;
                    }
                    else
                    {
                        block.Rect.Fill = block.OriginFill;
                    }
                    col++;
                }
                row++;
            }
        }

        /// <summary>
        /// Applies a button selection to the template and the cell brushes with the same column
        /// ranges as UpdateHoverForButton. Clear means all cells set to Off, and the current record
        /// type is left unchanged.
        /// </summary>
        public void UpdateSelectionForButton(SelectOption selectType)
        {
            RecordType record = _currentRecordType;
            if (SelectOption.Clear == selectType)
            {
                selectType = SelectOption.All;
                record = RecordType.Off;
            }
            int row = 0;
            int col;
            foreach (List<TimeBlock> rowList in _scheduleWeek.Concat(_scheduleAddedDates))
            {
                col = 0;
                foreach (TimeBlock block in rowList)
                {
                    if (SelectOption.All == selectType
                        || (SelectOption.Day == selectType && col >= 12 && col < 36)
                        || (SelectOption.Night == selectType && (col < 12 || col >= 36)))
                    {
                        // Same weekday/added-date index mapping as UpdateSelectionForDrag.
                        if (row < _dayOfWeek.Count)
                        {
                            _template.SetTemplate(col, record, row);
                        }
                        else
                        {
                            _template.SetTemplate(col, record, _template.AddedDate[row - _dayOfWeek.Count]);
                        }
                        block.OriginFill = _templateBrushDict[record];
                    }
                    // Every cell, title and header is repainted, so any preview is cleared too.
                    block.Rect.Fill = block.OriginFill;
                    block.Title.Background = _titleBackground;
                    block.HalfHour.Background = _titleBackground;
                    col++;
                }
                row++;
            }
        }

        /// <summary>
        /// Auto-scrolls during a drag. The point is compared with VerticalOffset and VerticalOffset
        /// plus the viewport height, so it must be in the scrolled content's coordinates.
        /// </summary>
        private void UpdateScheduleViewer(Point mouseCurrentPoint)
        {
            // Nothing happens within half a unit (16) past an edge. Beyond that, the step is the
            // overshoot divided by 32, so a pointer 48 above the top scrolls up by 1.5 on each
            // move event.
            const double unit = 32;

            double offsetCursorOutUp = ScheduleViewer.VerticalOffset - mouseCurrentPoint.Y;
            double offsetCursorOutBottom = mouseCurrentPoint.Y - (ScheduleViewer.VerticalOffset + ScheduleViewer.ActualHeight);
            if (offsetCursorOutUp > unit / 2)
            { // up move
                double offset = ScheduleViewer.VerticalOffset - offsetCursorOutUp / unit;
                ScheduleViewer.ScrollToVerticalOffset(offset);
            }
            else if (offsetCursorOutBottom > unit / 2)
            {
                double offset = ScheduleViewer.VerticalOffset + offsetCursorOutBottom / unit;
                ScheduleViewer.ScrollToVerticalOffset(offset);
            }
        }
        #endregion

        #region Event from Title of schedule Grid -----
        /// <summary>
        /// Header press. The right button only cancels a drag in progress; the left button starts a
        /// column selection or, from the corner cell, a whole-grid selection.
        /// </summary>
        private void ScheduleHourGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MouseButton.Right == e.ChangedButton)
            {
                if (_pressedInScheduleGrid)
                {
                    _pressedInScheduleGrid = false;
                    _pressedInTitle = false;
                    // Clear matches no cells in UpdateHoverForButton, so this removes every
                    // highlight.
                    UpdateHoverForButton(SelectOption.Clear);
                    ScheduleHourGrid.ReleaseMouseCapture();
                }
                return;
            }
            if (MouseButton.Left == e.ChangedButton)
            {
                // Resetting _previousPoint keeps an earlier drag's end from widening the first
                // hover scan.
                _mouseDownPoint = e.GetPosition(sender as IInputElement);
                _previousPoint = _mouseDownPoint;
                // Capture keeps move and release events arriving here even when the pointer leaves
                // the header.
                ScheduleHourGrid.CaptureMouse();
                _pressedInScheduleGrid = true;
                Point currentPoint = new Point(_mouseDownPoint.X, _mouseDownPoint.Y);
                // A press left of the first cell's X, taken in ScheduleHourGrid coordinates, is on
                // the corner cell.
                if (_mouseDownPoint.X < _scheduleWeek.First().First().Rect.TranslatePoint(_originPoint, ScheduleHourGrid).X)
                {
                    _pressedInTitle = true;
                    UpdateHoverForButton(SelectOption.All);
                    return;
                }
                // The end Y is pinned to the top of the last row (last added date, or Saturday if
                // there are none), so the rectangle runs from the header through every row and
                // selects whole columns.
                if (_scheduleAddedDates.Count != 0)
                {
                    Point point = _scheduleAddedDates.Last().First().Rect.TranslatePoint(_originPoint, sender as UIElement);
                    currentPoint.Y = point.Y;
                }
                else
                {
                    currentPoint.Y = _scheduleWeek.Last().First().Rect.TranslatePoint(_originPoint, sender as UIElement).Y;
                }
                UpdateHoverForDrag(sender as UIElement, _mouseDownPoint, currentPoint);
            }
        }
        /// <summary>
        /// While a header drag is active: auto-scroll, then refresh the column preview. A
        /// corner-cell press already shows everything, so its moves only scroll.
        /// </summary>
        private void ScheduleHourGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _pressedInScheduleGrid)
            {
                Point currentPoint = e.GetPosition(sender as IInputElement);

                // Scrolling uses the point relative to ScheduleGrid, not the header.
                UpdateScheduleViewer(e.GetPosition(ScheduleGrid));

                if (!_pressedInTitle)
                {
                    if (_scheduleAddedDates.Count != 0)
                    {
                        Point point = _scheduleAddedDates.Last().First().Rect.TranslatePoint(_originPoint, sender as UIElement);
                        currentPoint.Y = point.Y;
                    }
                    else
                    {
                        currentPoint.Y = _scheduleWeek.Last().First().Rect.TranslatePoint(_originPoint, sender as UIElement).Y;
                    }
                    UpdateHoverForDrag(sender as UIElement, _mouseDownPoint, currentPoint);
                }
            }
        }
        /// <summary>
        /// Commits the header selection, then always clears highlights and releases capture, even
        /// when no drag was active.
        /// </summary>
        private void ScheduleHourGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pressedInScheduleGrid)
            {
                Point currentPoint = e.GetPosition(sender as IInputElement);

                // A corner-cell press selects the whole grid; otherwise the columns between press
                // and release are applied across all rows.
                if (_pressedInTitle)
                {
                    UpdateSelectionForButton(SelectOption.All);
                }
                else
                {
                    if (_scheduleAddedDates.Count != 0)
                    {
                        Point point = _scheduleAddedDates.Last().First().Rect.TranslatePoint(_originPoint, sender as UIElement);
                        currentPoint.Y = point.Y;
                    }
                    else
                    {
                        currentPoint.Y = _scheduleWeek.Last().First().Rect.TranslatePoint(_originPoint, sender as UIElement).Y;
                    }
                    UpdateSelectionForDrag(sender as UIElement, _mouseDownPoint, currentPoint);
                }
                _pressedInScheduleGrid = false;
                _pressedInTitle = false;
            }
            UpdateHoverForButton(SelectOption.Clear);
            ScheduleHourGrid.ReleaseMouseCapture();
        }
        #endregion
        #region Event from Schedule Grid -----
        /// <summary>
        /// Grid press. The right button cancels an active drag; the left button starts a rectangle
        /// selection, or a whole-row selection when pressed in the title column.
        /// </summary>
        private void ScheduleGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MouseButton.Right == e.ChangedButton)
            {
                if (_pressedInScheduleGrid)
                {
                    _pressedInScheduleGrid = false;
                    _pressedInTitle = false;
                    UpdateHoverForButton(SelectOption.Clear);
                    ScheduleGrid.ReleaseMouseCapture();
                }
                return;
            }
            if (MouseButton.Left == e.ChangedButton)
            {
                _mouseDownPoint = e.GetPosition(sender as IInputElement);
                _previousPoint = _mouseDownPoint;
                ScheduleGrid.CaptureMouse();
                _pressedInScheduleGrid = true;
                Point currentPoint = new Point(_mouseDownPoint.X, _mouseDownPoint.Y);
                // A press left of the first cell is in the row-title column.
                if (_mouseDownPoint.X < _scheduleWeek.First().First().Rect.TranslatePoint(_originPoint, ScheduleGrid).X)
                {
                    _pressedInTitle = true;
                    // X is moved to the last cell's left edge; because touching edges intersect,
                    // this reaches column 47 and turns the drag into full rows.
                    currentPoint.X = _scheduleWeek.First().Last().Rect.TranslatePoint(_originPoint, sender as UIElement).X;
                }
                UpdateHoverForDrag(sender as UIElement, _mouseDownPoint, currentPoint);
            }
        }

        /// <summary>
        /// While a grid drag is active: auto-scroll, then refresh the preview from the press point
        /// to the pointer.
        /// </summary>
        private void ScheduleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _pressedInScheduleGrid)
            {
                Point currentPoint = e.GetPosition(sender as IInputElement);

                UpdateScheduleViewer(currentPoint);

                // The row extension applies only while ScheduleGrid reports the mouse over it;
                // otherwise the raw pointer X bounds the rectangle.
                if (_pressedInTitle && ScheduleGrid.IsMouseOver)
                {
                    currentPoint.X = _scheduleWeek.First().Last().Rect.TranslatePoint(_originPoint, sender as UIElement).X;
                }
                UpdateHoverForDrag(sender as UIElement, _mouseDownPoint, currentPoint);
            }
        }

        /// <summary>
        /// Commits the grid drag, extending title-column presses to full rows, then clears the drag
        /// flags.
        /// </summary>
        private void ScheduleGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pressedInScheduleGrid)
            {
                Point currentPoint = e.GetPosition(sender as IInputElement);

                if (_pressedInTitle)
                {
                    currentPoint.X = _scheduleWeek.First().Last().Rect.TranslatePoint(_originPoint, sender as UIElement).X;
                }
                UpdateSelectionForDrag(sender as UIElement, _mouseDownPoint, currentPoint);
                _pressedInScheduleGrid = false;
                _pressedInTitle = false;
            }
            // Capture is released even when no drag was active.
            ScheduleGrid.ReleaseMouseCapture();
        }
        #endregion
    }
}
