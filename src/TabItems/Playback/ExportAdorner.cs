/*
 * Draws the export range as a semi-transparent bar over the playback slider. It adds a drag-handle
 * image above each end, an export-progress fill and, while a handle is dragged, a dotted guide
 * line and a time label. Dates map to pixels around the adorner's midpoint, which stands for the
 * slider thumb time on the selected calendar day. InitDrawingRange turns dates into start_X and
 * end_X, and AdjustExportTime turns pixels back into dates. Dragging changes only leftOffset and
 * rightOffset; on mouse up AdjustExportTime(null) writes the new times to the expander's start and
 * end pickers and recomputes both ends. The mode read in the constructor, local or remote, chooses
 * which slider, calendar and pickers are used, and the adorner also passes its preview mouse
 * events to that slider canvas.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VMS.CustomizeUtility;
using System.Globalization;

namespace VMS.TabItems.Playback
{
    // Adorner for drawing archive date time
    public class ExportAdorner : Adorner
    {
        private double start_X;                 //start pos
        private double end_X;                   //end pos

        /// <summary>
        /// Together with PB_SLIDER_DAYS, the full timeLength spans 86400 × 2 = 172800 seconds at
        /// zoom 1, and 172800 / zoom seconds at higher zoom levels.
        /// </summary>
        private double PB_SLIDER_SECONDS = TimeSpan.FromDays(1).TotalSeconds;
        private int PB_SLIDER_DAYS = 2;

        private double leftOffset;              //left line offset for change
        private double rightOffset;             //right line offset for change

        private int _zoomRatio;                 //zoom level

        private double maxWidth;                //adorner maximal width
        private double timeLength;              //playback bar time's length

        private double timeMid_X;               //playback bar's mid x position
        private int weightImgSize = 16;         //export bar's img size

        /// <summary>
        /// Sized from the adorned element's DesiredSize at construction; OnRender uses its height
        /// as the bar height.
        /// </summary>
        private Rect _adornerRect;              

        private UIElement _element;

        private DateTime _startDate;            //start Date
        private DateTime _endDate;              //end Date

        /// <summary>
        /// The slider value at construction, in seconds from midnight of the selected calendar day;
        /// this is the time drawn at timeMid_X.
        /// </summary>
        double thumbTime;
        /// <summary>
        /// The selected day plus thumbTime, which is the date that sits at timeMid_X.
        /// </summary>
        DateTime _curDate;
        private bool IsLocal = true;


        /// <summary>
        /// True between a press on the adorner and the next release.
        /// </summary>
        private bool IsMouseDown = false;
        /// <summary>
        /// Pointer X at the press; drag offsets are measured from it.
        /// </summary>
        private double preMouseDown_X = -1;
        /// <summary>
        /// CheckClickOnLine sets these when the pointer is over a handle; during a press they
        /// choose which end moves.
        /// </summary>
        private bool IsLeftLine = false;
        private bool IsRightLine = false;
        /// <summary>
        /// While true, OnRender clears both handle flags, so no guide line is drawn.
        /// </summary>
        private bool IsArchiving = false;
        /// <summary>
        /// Export progress in percent, which sets the share of the bar painted as progress.
        /// </summary>
        private int iPercent;

        //Construct function
        public ExportAdorner(UIElement element, DateTime startDate, DateTime endDate, int zoomRatio) : base(element) {

            //Init variable
            if (PbMode.RemotePbMode == TabItemPlayback.Instance.currentPbMode)
            {
                IsLocal = false;
            }

            // The local and remote branches differ only in which panel, calendar and slider they
            // read.
            if (IsLocal)
            {
                if (!TabItemPlayback.Instance.IsToolExpanderChanging)
                {
                    this.maxWidth = TabItemPlayback.Instance.PlaybackDisplayGrid.ActualWidth;
                }
                else
                {
                    // While the tool expander is changing, the grid width is not used; the width
                    // is taken as the slider width plus 61 instead.
                    this.maxWidth = LocalPbStackPanel.Instance.PbSlider.Width + 61;
                }
                // Pixel length that stands for the whole time span: 10 less than the slider width.
                this.timeLength = LocalPbStackPanel.Instance.PbSlider.Width - 10;
                this.timeMid_X = this.maxWidth / 2 - 1;
                thumbTime = LocalPbStackPanel.Instance.PbSlider.Value;
                // SelectedDate.Value throws InvalidOperationException when no date is selected, so
                // a calendar date must be set before the adorner is built.
                _curDate = LocalPbExpanderContent.Instance.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(thumbTime);
                iPercent = LocalPbStackPanel.Instance.iPercentage;
            }
            else
            {
                if (!TabItemPlayback.Instance.IsToolExpanderChanging)
                {
                    this.maxWidth = TabItemPlayback.Instance.PlaybackDisplayGrid.ActualWidth;
                }
                else
                {
                    this.maxWidth = RemotePbStackPanel.Instance.PbSlider.Width + 61;
                }
                this.timeLength = RemotePbStackPanel.Instance.PbSlider.Width - 10;
                this.timeMid_X = this.maxWidth / 2 - 1;
                thumbTime = RemotePbStackPanel.Instance.PbSlider.Value;
                _curDate = RemotePbExpanderContent.Instance.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(thumbTime);
                iPercent = RemotePbStackPanel.Instance.iPercentage;
            }

            this._element = element;
            this._zoomRatio = zoomRatio;

            this._startDate = startDate;
            this._endDate = endDate;

            this._adornerRect = new Rect(AdornedElement.DesiredSize);
            // Needs timeMid_X, timeLength, maxWidth, _curDate and both dates, so it must come
            // after all of them are set.
            this.InitDrawingRange();

            // If the cursor resource can't be loaded, the exception is swallowed and the default
            // cursor stays.
            try
            {
                Stream curStream = Application.GetResourceStream(new Uri("/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream;
                this.Cursor = new Cursor(curStream);
            }
            catch { }

            //Add eventhandler
            this.PreviewMouseWheel += ExportAdorner_PreviewMouseWheel;
            // These are registered before the slider canvas handlers below, so they run first on
            // each event. When the move handler marks the event handled during a handle drag, the
            // slider canvas move handler, added without handledEventsToo, is skipped.
            this.PreviewMouseDown += ExportAdorner_PreviewMouseDown;
            this.PreviewMouseMove += ExportAdorner_PreviewMouseMove;
            this.PreviewMouseUp += ExportAdorner_PreviewMouseUp;

            // Passes the same preview mouse events on to the slider canvas handlers of the active
            // mode, with the adorner as sender.
            if (IsLocal)
            {
                this.PreviewMouseDown += LocalPbStackPanel.Instance.PbSliderCanvas_MouseDown;
                this.PreviewMouseMove += LocalPbStackPanel.Instance.PbSliderCanvas_MouseMove;
                this.PreviewMouseUp += LocalPbStackPanel.Instance.PbSliderCanvas_MouseUp;
                this.PreviewMouseWheel += LocalPbStackPanel.Instance.PbSliderCanvas_MouseWheel;
            }
            else 
            {
                this.PreviewMouseDown += RemotePbStackPanel.Instance.PbSliderCanvas_MouseDown;
                this.PreviewMouseMove += RemotePbStackPanel.Instance.PbSliderCanvas_MouseMove;
                this.PreviewMouseUp += RemotePbStackPanel.Instance.PbSliderCanvas_MouseUp;
                this.PreviewMouseWheel += RemotePbStackPanel.Instance.PbSliderCanvas_MouseWheel;
            }
        }

        /// <summary>
        /// Draws in this order: the range bar, the progress fill, the dotted guide for a dragged
        /// handle, the two handle images above the bar and the time labels, so later items paint
        /// over earlier ones.
        /// </summary>
        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);
            // Nothing is drawn when the bar is narrower than half a handle plus 3 px; with start_X
            // at 100, for example, end_X must be at least 111.
            if (start_X + weightImgSize / 2 > end_X - 3)
            {
                return;
            }
            if (IsArchiving)
            {
                IsLeftLine = false;
                IsRightLine = false;
            }
            // The bar fills the adorned element's height from its top edge; handles and labels are
            // drawn above it, at negative y.
            double up = 0, down = _adornerRect.Height;

            Brush weightBrush = new SolidColorBrush(Colors.Blue);
            weightBrush.Opacity = 0.5;
            Brush lightPart = new SolidColorBrush(Colors.Chartreuse);
            lightPart.Opacity = 0.7;

            //Draw the main Rect
           
            Rect startAndEnd;
            startAndEnd = new Rect();
            // The bar uses only the committed ends, so during a drag only the guide line and the
            // handle move.
            startAndEnd = new Rect(start_X, up, end_X - start_X, down - up);
            dc.DrawRectangle(weightBrush, null, startAndEnd);

            //算出进度的向量alpha,并画出进度的矩形（盖在主矩形上，但是在标记时间移动小线的下面）
            double alpha = iPercent/(double)100;
            Rect progress;
            progress = new Rect();
            // For example, a 200 px bar at 40 percent gets an 80 px fill that starts at start_X.
            progress = new Rect(start_X, up, (end_X - start_X) * alpha , down - up);
            dc.DrawRectangle(lightPart, null, progress);

            //Draw * move line
            Brush thickLineColor = new SolidColorBrush(Colors.Black);
            Pen thickPen = new Pen(thickLineColor, 3);
            Pen dotPen = new Pen(thickLineColor, 2);
            dotPen.DashStyle = DashStyles.Dot;

            // Only one guide is drawn; if both flags are set, the left one wins.
            if (IsLeftLine)
            {
                dc.DrawLine(dotPen, new Point(start_X+leftOffset, up), new Point(start_X+leftOffset, down));
            }
            else if (IsRightLine)
            {
                dc.DrawLine(dotPen, new Point(end_X + rightOffset, up), new Point(end_X + rightOffset, down));
            }

            //Draw weight
            BitmapImage b = new BitmapImage();
            // The handle image is loaded and decoded to 16 × 16 on every render.
            b.BeginInit();
            b.StreamSource = Application.GetResourceStream(new Uri("\\Images\\export_weight.png", UriKind.Relative)).Stream;
            b.DecodePixelHeight = weightImgSize;
            b.DecodePixelWidth = weightImgSize;
            b.EndInit();
            ImageSource weight = b;

            Size adornedElementRenderSize = AdornedElement.RenderSize;

            Rect drawingRect = new Rect(new Size(weightImgSize, weightImgSize));
            // Each handle is centred on its end, including any drag offset, and sits in the 16 px
            // just above the bar.
            drawingRect.Location = new Point(start_X - weightImgSize / 2 + leftOffset, up - weightImgSize);
            dc.DrawImage(weight, drawingRect);
            drawingRect.Location = new Point(end_X - weightImgSize / 2 + rightOffset, up - weightImgSize);
            dc.DrawImage(weight, drawingRect);

            //Draw time
            AdjustExportTime(dc);
        }

        //MouseUp
        private void ExportAdorner_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture taken on mouse down, whether or not a drag happened.
            Mouse.Capture(null);

            if (IsMouseDown)
            {
                IsMouseDown = false;

                if (IsLeftLine || IsRightLine)
                {
                    this.Cursor = Cursors.Arrow;
                    //Caculate final pos
                    IsLeftLine = false;
                    IsRightLine = false;

                    // Commits the drag: the call without a drawing context turns the offset ends
                    // into times, stores them and recomputes start_X and end_X. The offsets are
                    // cleared only after this, because that conversion reads them; clearing them
                    // first would lose the drag.
                    AdjustExportTime(null);
                    leftOffset = 0;
                    rightOffset = 0;

                    // Redraws with the new ends and no guide line.
                    this.InvalidateVisual();
                }
            }
        }

        //MouseMove
        private void ExportAdorner_PreviewMouseMove(object sender, MouseEventArgs e) {
            if (IsMouseDown)
            {
                // The offset is the pointer's travel since the press, clamped so the handle stays
                // inside the left edge and at least 3 px short of the end handle. With start_X 100
                // and end_X 200 it ranges from -92 (handle centre at 8) to 89 (centre at 189).
                if (IsLeftLine)//滴后线
                {
                    e.Handled = true;
                    leftOffset = Mouse.GetPosition(_element).X - preMouseDown_X;
                    if (start_X - weightImgSize / 2 + leftOffset < 0)
                    {
                        leftOffset = weightImgSize / 2 - start_X;
                    }
                    if (start_X + weightImgSize / 2 + leftOffset >= end_X - 3)
                    {
                        leftOffset = end_X - start_X - weightImgSize / 2 - 3;
                    }
                }
                // The end handle is clamped between maxWidth and 3 px past the start handle. With
                // start_X 100 and end_X 200 the lower bound is -89, which puts its centre at 111.
                if (IsRightLine)//滴前线
                {
                    e.Handled = true;
                    rightOffset = Mouse.GetPosition(_element).X - preMouseDown_X;
                    if (end_X + weightImgSize / 2 + rightOffset > maxWidth)
                    {
                        rightOffset = maxWidth - end_X - weightImgSize / 2;
                    }
                    if (end_X - weightImgSize / 2 + rightOffset <= start_X + 3)
                    {
                        rightOffset = start_X - end_X + weightImgSize / 2 + 3;
                    }
                }
                if (IsLeftLine || IsRightLine)
                {
                    this.InvalidateVisual();
                }
            }
            else {
                // With no button pressed, moving only refreshes the hover flags and the cursor.
                CheckClickOnLine();
            }
        }

        //MouseDown
        private void ExportAdorner_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            // Capturing keeps move and up events coming to the adorner even after the pointer
            // leaves it.
            Mouse.Capture(this);


            // Hit-tests again, so a press picks up the handle under the pointer even if no move
            // came first.
            CheckClickOnLine();
            if (!IsLeftLine && !IsRightLine)
            {
                // A press on the bar away from both handles shows the grabbing cursor.
                Stream curStream = Application.GetResourceStream(new Uri("/Resources/grabbing.cur", UriKind.RelativeOrAbsolute)).Stream;
                this.Cursor = new Cursor(curStream);
            }
            else {
                if (IsLocal == false) {
                    RemotePbStackPanel.Instance.IsDragNail = true;
                }
            }
            IsMouseDown = true;
            // Starting point for the offsets of both handles.
            preMouseDown_X = Mouse.GetPosition(_element).X;
        }

        //MouseWheel
        private void ExportAdorner_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // As in ArchiveAdorner: the wheel rescales the bar, so any uncommitted drag offset
            // is dropped and the stored ends stay.
            leftOffset = 0;
            rightOffset = 0;
        }

        /// <summary>
        /// Recomputes the hover flags and the cursor from the pointer position. The start handle's
        /// hit zone is everything left of its right edge, and the end handle's is everything right
        /// of its left edge. In both cases only points above y 19 count, which covers the handle
        /// images drawn at y -16 to 0 and the top of the bar. No handle can be hit while
        /// FileConverter is converting, and on a narrow bar both flags can be set at once.
        /// </summary>
        private void CheckClickOnLine()
        {
            IsLeftLine = false;
            IsRightLine = false;
            //Caculate Cursor's style, check if user has click on line
            double x = Mouse.GetPosition(_element).X;
            double y = Mouse.GetPosition(_element).Y;

            if (x <= start_X + weightImgSize / 2 && y < 19 && !FileConverter.Instance.IsConverting)
            {
                IsLeftLine = true;
                this.Cursor = Cursors.Arrow;
            }
            if (x >= end_X - weightImgSize / 2 && y < 19 && !FileConverter.Instance.IsConverting)
            {
                IsRightLine = true;
                this.Cursor = Cursors.Arrow;
            }

            if (!IsLeftLine && !IsRightLine)
            {
                Stream curStream = Application.GetResourceStream(new Uri("/Resources/grab.cur", UriKind.RelativeOrAbsolute)).Stream;
                this.Cursor = new Cursor(curStream);
            }                                 
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Reverses InitDrawingRange: the pixel distance from timeMid_X becomes seconds from the
        /// thumb time. With dc null it commits the times; otherwise it draws the label of any
        /// handle being dragged.
        /// </summary>
        private void AdjustExportTime(DrawingContext dc) {
            //Caculate final export start_time and end_time
            double start_offset = ((start_X + leftOffset - timeMid_X) / timeLength) * PB_SLIDER_SECONDS * PB_SLIDER_DAYS / _zoomRatio;
            // Example: timeLength 1000 and zoom 4 make 1000 px equal to 43200 s, so an end 83.33
            // px right of the middle is 3600 s after thumbTime.
            double end_offset = ((end_X + rightOffset - timeMid_X) / timeLength) * PB_SLIDER_SECONDS * PB_SLIDER_DAYS / _zoomRatio;

            DateTime checkStart, checkEnd;

            if (IsLocal) {
                // The seconds are added to midnight of the selected day, so an offset past either
                // midnight lands on the next or previous day.
                checkStart = LocalPbExpanderContent.Instance.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(thumbTime + start_offset);
                checkEnd = LocalPbExpanderContent.Instance.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(thumbTime + end_offset);

                // Commit path: the new times go to the expander's start and end pickers and to the
                // stored dates. InitDrawingRange then recomputes the pixel ends, clamped to the
                // current clock time and the adorner edges.
                if (dc == null)//调整开始结束时间
                {
                    LocalPbExpanderContent.Instance.PlaybackArchiveStartTime.Value = checkStart;
                    _startDate = checkStart;
                    LocalPbExpanderContent.Instance.PlaybackArchiveEndTime.Value = checkEnd;
                    _endDate = checkEnd;
                    InitDrawingRange();
                    return;
                }
               
                //实时显示选定的时间线的时间
                //新字体定义Brush. 红色
                Brush fontBrush = new SolidColorBrush(Colors.Red);
                Brush rectBrush = new SolidColorBrush(Colors.LightGray);
                // Labels use a fixed en-US culture and the pattern "HH : mm : ss", for example 14
                // : 05 : 09, in 12-unit light red text.
                FormattedText ftext = new FormattedText(
                    checkStart.ToString("HH : mm : ss"),
                    CultureInfo.GetCultureInfo("en-us"),
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(new TextBlock().FontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Light, System.Windows.FontStretches.Normal),
                    12, fontBrush
                    );
                if (IsLeftLine && IsMouseDown)
                {
                    // The 60 × 20 grey box is centred on the handle horizontally and starts at y
                    // -35, just above the handle images.
                    Rect drawingRect = new Rect(start_X + leftOffset - 30, -35, 60, 20);
                    dc.DrawRectangle(rectBrush, null, drawingRect);
                    dc.DrawText(ftext, new Point(start_X + leftOffset - 30, -35));
                }
                ftext = new FormattedText(
                    checkEnd.ToString("HH : mm : ss"),
                    CultureInfo.GetCultureInfo("en-us"),
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(new TextBlock().FontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Light, System.Windows.FontStretches.Normal),
                    12, fontBrush);
                if (IsRightLine && IsMouseDown)
                {
                    Rect drawingRect = new Rect(end_X + rightOffset - 30, -35, 60, 20);
                    dc.DrawRectangle(rectBrush, null, drawingRect);
                    dc.DrawText(ftext, new Point(end_X + rightOffset - 30, -35));
                }
            }
            else {
                // Remote mode repeats the local steps against the remote calendar and pickers.
                checkStart = RemotePbExpanderContent.Instance.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(thumbTime + start_offset);
                checkEnd = RemotePbExpanderContent.Instance.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(thumbTime + end_offset);

                if (dc == null) {
                    RemotePbExpanderContent.Instance.PlaybackArchiveStartTime.Value = checkStart;
                    _startDate = checkStart;
                    RemotePbExpanderContent.Instance.PlaybackArchiveEndTime.Value = checkEnd;
                    _endDate = checkEnd;
                    InitDrawingRange();
                    return;
                }
                        
                //实时显示选定的时间线的时间
                //新字体定义Brush. 红色
                Brush fontBrush = new SolidColorBrush(Colors.Red);
                Brush rectBrush = new SolidColorBrush(Colors.LightGray);
                FormattedText ftext = new FormattedText(
                    checkStart.ToString("HH : mm : ss"),
                    CultureInfo.GetCultureInfo("en-us"),
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(new TextBlock().FontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Light, System.Windows.FontStretches.Normal),
                    12, fontBrush
                    );
                if (IsLeftLine && IsMouseDown)
                {
                    Rect drawingRect = new Rect(start_X + leftOffset - 30, -35, 60, 20);
                    dc.DrawRectangle(rectBrush, null, drawingRect);
                    dc.DrawText(ftext, new Point(start_X + leftOffset - 30, -35));
                }
                ftext = new FormattedText(
                    checkEnd.ToString("HH : mm : ss"),
                    CultureInfo.GetCultureInfo("en-us"),
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface(new TextBlock().FontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Light, System.Windows.FontStretches.Normal),
                    12, fontBrush);
                if (IsRightLine && IsMouseDown)
                {
                    Rect drawingRect = new Rect(end_X + rightOffset - 30, -35, 60, 20);
                    dc.DrawRectangle(rectBrush, null, drawingRect);
                    dc.DrawText(ftext, new Point(end_X + rightOffset - 30, -35));
                }
            }
        }

        /// <summary>
        /// Turns the stored dates into pixel ends. Neither date may go past DigitalClock's current
        /// time; a later date is pulled back to it.
        /// </summary>
        private void InitDrawingRange() {
            DateTime dtNow = DigitalClock.Instance.CurTime;
            if (this._startDate.CompareTo(dtNow) > 0)
            {
                this._startDate = dtNow;
            }
            if (this._endDate.CompareTo(dtNow) > 0)
            {
                this._endDate = dtNow;
            }
            // Pixels from the middle = seconds from _curDate / 172800 × zoom × timeLength. With
            // zoom 4 and timeLength 1000, a start 3600 s after _curDate lands 83.33 px right of
            // timeMid_X.
            start_X = timeMid_X + (_startDate - _curDate).TotalSeconds
                                    / (PB_SLIDER_SECONDS * PB_SLIDER_DAYS) * _zoomRatio * timeLength;

            // end_X adds the range length at the same scale, so a 30-minute range at that zoom is
            // about 41.67 px wide.
            end_X = start_X + (_endDate - _startDate).TotalSeconds 
                            / (PB_SLIDER_SECONDS * PB_SLIDER_DAYS) * _zoomRatio * timeLength;

            //adjust for outer bounds
            if (start_X - weightImgSize / 2 < 0)
            {
                // A start left of the visible bar is pinned so its handle's left edge is at 0; the
                // stored date is not changed.
                start_X = weightImgSize / 2;
            }

            // The end is pinned the same way, so its handle ends at maxWidth.
            if (end_X + weightImgSize / 2 > maxWidth )
            {
                end_X = maxWidth - weightImgSize / 2;
            }
        }

        /// <summary>
        /// Takes effect on the next render, when both handle flags are cleared.
        /// </summary>
        public void SetIsArchiving(bool b)
        {
            this.IsArchiving = b;
        }
        /// <summary>
        /// Does not redraw by itself; the new fill appears on the next render.
        /// </summary>
        public void SetExportProgress(int percent) {
            this.iPercent = percent;
        }
    }
}
