/*
 * Draws a time ruler over a playback slider: major ticks with clock labels, minor ticks between
 * them, date dividers and date labels at midnight crossings, and a bar of highlighted segments
 * where record data exists. The constructor picks tick spacing from the zoom ratio. OnRender lays
 * out ticks around the captured slider value, counts the ticks it drew, and turns the outermost
 * ones into StartDate and EndDate. Those dates move a day window held in the shared EventHighlight
 * singleton, which decides whether record data is fetched again or taken from a per-zoom cache
 * before DrawHighlightBar repeats the tick walk to paint it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace VMS.TabItems.Playback
{
    public class PbSliderTickTimeAdorner : Adorner
    {

        /// <summary>
        /// Pixel heights of major and minor ticks; both kinds share the same bottom line, so a
        /// minor tick is shorter at its top.
        /// </summary>
        double timeTick_Length = 13;
        double timeSubTick_Length = 8.5;
        /// <summary>
        /// Seconds in one day, used to wrap tick times to a time of day and to detect midnight.
        /// </summary>
        private int PB_SLIDER_SECONDS = 86400;
        SolidColorBrush renderBrush = new SolidColorBrush(Colors.White);
        SolidColorBrush renderTextBrush = new SolidColorBrush(Colors.White);
        SolidColorBrush renderDateBrush = new SolidColorBrush(Colors.White);
        SolidColorBrush HasRecordPenBrush = new SolidColorBrush(Colors.Yellow);
        /// <summary>
        /// Set by SetZoomVariables to the number of record entries per minor tick; DrawHighlightBar
        /// splits each minor slot into this many segments.
        /// </summary>
        int zoomAdjust = 1; // for larger zoom ratio, change the higher resolution
        /// <summary>
        /// Clock labels of the major ticks in draw order. This class only ever adds to it, so index
        /// 0 is the first label this instance drew.
        /// </summary>
        List<string> BoundaryTime = new List<string>();
        /// <summary>
        /// Date strings that were actually drawn as labels, each kept once; they are parsed into
        /// ShowDates, which likewise holds each date once.
        /// </summary>
        List<string> strDateTexts = new List<string>();
        List<DateTime> ShowDates = new List<DateTime>();

        private AlignmentType _alignmentType;
        private Time _drawingRange;
        private int _zoomRatio;
        private int splitInterval;
        private int splitSubInterval;
        private int thumbTime;
        private Pen renderPen;
        private Rect adornedElementRect;
        private Pen datePen;
        private int PB_SLIDER_DAYS;

        Pen HasRecordPen;
        /// <summary>
        /// Record data for the whole day window, three ulong values per entry; an entry is
        /// highlighted when any of its three values is non-zero.
        /// </summary>
        ulong[] HasRecordEvent;

        /// <summary>
        /// Tick counts from the last render pass: Total counts every tick drawn, Left counts the
        /// minor ticks before the first visible major tick, and Right counts those after the last
        /// one. LeftDone turns true at the first visible major tick.
        /// </summary>
        int TotalIntervalsCount = 0;
        int LeftIntervalsCount = 0;
        int RightIntervalsCount = 0;
        bool LeftDone = false;
        /// <summary>
        /// Ends of the current highlight slot; _endPoint carries over between iterations so the
        /// next slot can start just left of it.
        /// </summary>
        Point _startPoint;
        Point _endPoint;

        DateTime StartDate;
        DateTime EndDate;
        /// <summary>
        /// Indices into HasRecordEvent, all in record-entry units once scaled by SetZoomVariables.
        /// IntervalStartIdx is StartDate's position counted from local_DayBefore, IntervalEndIdx is
        /// the last covered entry, and Before2AheadCount is the size of the whole window.
        /// </summary>
        int IntervalStartIdx;
        int IntervalEndIdx;
        DateTime local_DayBefore;
        DateTime local_DayAhead;
        int Before2AheadCount;

        /// <summary>
        /// start_X is the ruler centre, where thumbTime sits, and pbSliderLength is the drawable
        /// width; both are set by each pass and read by GetRenderDateTime.
        /// </summary>
        double start_X;
        double pbSliderLength;

        public DateTime getStartDate() {
            return StartDate;
        }
        public DateTime getEndDate() {
            return EndDate;
        }

        public PbSliderTickTimeAdorner(UIElement adornedElement, Time drawingRange,
            AlignmentType alignmentType, int zoomRatio, DateTime? BarTime)
            : base(adornedElement)
        {
            // The ruler is drawn only; with hit testing off, mouse input goes to the slider
            // beneath it.
            IsHitTestVisible = false;
            // The adorned element must be a Slider. Its value is captured once as whole seconds,
            // and the ruler is laid out around this captured value, not the live one.
            thumbTime = (int)(adornedElement as Slider).Value;
            _drawingRange = drawingRange;
            _alignmentType = alignmentType;
            _zoomRatio = zoomRatio;

            PB_SLIDER_DAYS = TabItemPlayback.Instance.PB_SLIDER_DAYS;

            // Spacing in seconds for each zoom ratio. Each minor spacing divides its major spacing
            // evenly; for example, zoom 4 gives 3600 / 720 = 5 minor steps per major step.
            switch (_zoomRatio)
            {
                case 1:
                    splitInterval = 4 * 3600;     // 4 hours
                    splitSubInterval = 30 * 60;   // 30 mins
                    break;
                case 2:
                    splitInterval = 2 * 3600;     // 2 hours
                    splitSubInterval = 20 * 60;   // 20 mins
                    break;
                case 4:
                    splitInterval = 1 * 3600;   // 1 hour
                    splitSubInterval = 12 * 60;   // 12 mins
                    break;
                case 8:
                    splitInterval = 30 * 60;      // 30 mins
                    splitSubInterval = 6 * 60;    // 6 mins
                    break;
                case 16:
                    splitInterval = 15 * 60;      // 15 mins
                    splitSubInterval = 3 * 60;    // 3 mins
                    break;
                case 32:
                    splitInterval = 3600 / 8;  // 7.5 mins
                    splitSubInterval = 90;    // 90 sec
                    break;
                case 64:
                    splitInterval = 3600 / 16; // 3.75 mins
                    splitSubInterval = 45;    // 45 sec
                    break;
                case 128:
                    splitInterval = 120;       // 2 mins
                    splitSubInterval = 24;     // 24 sec
                    break;
                case 256:
                    splitInterval = 60;        // 1 min
                    splitSubInterval = 12;     // 12 sec
                    break;
            }

            // Multiplying by the day count keeps the number of ticks across the slider unchanged,
            // because count below is scaled the same way. With 2 days, zoom 4 gives 7200 and 1440.
            splitInterval *= PB_SLIDER_DAYS;
            splitSubInterval *= PB_SLIDER_DAYS;


            renderBrush.Opacity = 1;
            renderPen = new Pen(renderBrush, 2);
            datePen = new Pen(renderDateBrush, 1);
            // Record highlights use a 6-pixel, 65% opaque yellow stroke.
            HasRecordPenBrush.Opacity = 0.65;
            HasRecordPen = new Pen(HasRecordPenBrush, 6);
        }


        protected override void OnRender(DrawingContext dc)
        {
            RenderAlwaysCenter(dc);
        }

        private void RenderAlwaysCenter(DrawingContext dc)
        {
            double wnd = 0;

            Size desiredSize = AdornedElement.DesiredSize;
            // SliderWidth_Reference only grows, so it keeps the widest desired width seen. Full
            // screen always uses it; otherwise the element's own width is used when it is at least
            // as wide.
            if (desiredSize.Width > EventHighlight.Instance.SliderWidth_Reference)
            {
                EventHighlight.Instance.SliderWidth_Reference = AdornedElement.DesiredSize.Width;
            }

            this.adornedElementRect = new Rect(this.AdornedElement.DesiredSize);
            if (EventHighlight.Instance.bIsFullScreen)
            {
                wnd = EventHighlight.Instance.SliderWidth_Reference;
            }
            else if (this.adornedElementRect.Right >= EventHighlight.Instance.SliderWidth_Reference)
            {
                wnd = this.adornedElementRect.Right;

            }
            else
            {
                wnd = EventHighlight.Instance.SliderWidth_Reference;
            }

            // The ruler is centred on start_X and spans wnd minus 5 pixels on each side. With wnd
            // = 1000 it runs from 5.6 to 995.6, so pbSliderLength is 990. Zoom 128 shifts it 1.2
            // pixels left.
            start_X = wnd / 2 + 0.6;
            if (this._zoomRatio == 128)
            {
                start_X -= 1.2;
            }

            double halfWidth = wnd / 2.0;
            double rulerLeftX = start_X - halfWidth + 5;
            double rulerRightX = start_X + halfWidth - 5;
            double lastDividerX = rulerLeftX;
            pbSliderLength = rulerRightX - rulerLeftX;
            double tickTopY = adornedElementRect.Top + 10;
            Point lineStart = new Point(rulerLeftX, tickTopY);
            Point lineEnd = new Point(rulerLeftX, tickTopY + timeTick_Length);
            LeftDone = false;
            LeftIntervalsCount = 0;
            RightIntervalsCount = 0;
            TotalIntervalsCount = 0;

            FormattedText formattedText = new FormattedText(GetRenderTickTime(0), CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                            new Typeface("Verdana"), 12, Brushes.Blue);
            // count is the number of seconds the ruler spans, so pbSliderLength / count is pixels
            // per second. For example, a 86400-second range at zoom 4 over one day gives 21600.
            int count = ((this._drawingRange.GetEndTime() - this._drawingRange.GetStartTime()) / this._zoomRatio) * PB_SLIDER_DAYS;

            // Seconds from thumbTime forward to the next major boundary, or 0 when it sits on one.
            // thumbTime 5000 with spacing 3600 gives 3600 - 1400 = 2200. Zoom 128 pulls this back
            // by 22 seconds per day, matched by the same shift of the labels below.
            double firstTickOffset = (this.splitInterval - (this.thumbTime % this.splitInterval)) % this.splitInterval;
            if (this._zoomRatio == 128)
            {
                firstTickOffset -= 22 * PB_SLIDER_DAYS;
            }
            // Ceiling of thumbTime / splitInterval, the index of that next boundary; 5000 / 3600
            // gives 2. It offsets the labels so they follow the slider value.
            int intervalsToThumb = this.thumbTime / this.splitInterval;
            if ((this.thumbTime % this.splitInterval) != 0)
            {
                intervalsToThumb++;
            }

            // Runs one major step past count so the minor ticks between the last in-range major
            // position and the right edge are still drawn.
            for (int i = 0; i <= count + this.splitInterval; i += this.splitInterval)
            {
                double majorTickOffsetX = (pbSliderLength / count) * (i + firstTickOffset);
                double subTickBackX = 0.0;

                int subTickSeconds = this.splitSubInterval;
                // Minor ticks are drawn backwards from each major position and stop short of it,
                // so the major tick is not drawn twice. Only positions from x = 0 to rulerRightX
                // are drawn and counted.
                while (subTickSeconds < this.splitInterval)
                {
                    subTickBackX = (pbSliderLength / count) * subTickSeconds;
                    if ((!(rulerLeftX + majorTickOffsetX - subTickBackX < 0.0)) && !(rulerLeftX + majorTickOffsetX - subTickBackX > rulerRightX))
                    {
                        lineStart = new Point((rulerLeftX + majorTickOffsetX) - subTickBackX, (tickTopY + timeTick_Length) - timeSubTick_Length);
                        lineEnd = new Point((rulerLeftX + majorTickOffsetX) - subTickBackX, tickTopY + timeTick_Length);
                        dc.DrawLine(renderPen, lineStart, lineEnd);
                        // Right is reset at every visible major tick, so after the loop it holds
                        // the minor ticks right of the last one. Left stops growing once the first
                        // major tick is drawn.
                        TotalIntervalsCount += 1;
                        RightIntervalsCount += 1;

                        if (!LeftDone)
                        {
                            LeftIntervalsCount += 1;
                        }
                    }
                    subTickSeconds += this.splitSubInterval;
                }
                if (!(rulerLeftX + majorTickOffsetX < 0.0) && !(rulerLeftX + majorTickOffsetX > rulerRightX))
                {
                    lineStart = new Point(rulerLeftX + majorTickOffsetX, tickTopY);
                    lineEnd = new Point(rulerLeftX + majorTickOffsetX, tickTopY + timeTick_Length);
                    dc.DrawLine(renderPen, lineStart, lineEnd);
                    LeftDone = true;
                    RightIntervalsCount = 0;
                    TotalIntervalsCount += 1;

                    // The label adds i to half of the day not shown at this zoom, plus the whole
                    // major steps up to thumbTime. At zoom 4 over one day that half is (86400 -
                    // 21600) / 2 = 32400, so i = 0 with intervalsToThumb 2 gives 39600, shown as
                    // 11 : 00 : 00.
                    int tickTime = (i + (((this.PB_SLIDER_SECONDS) - (this.PB_SLIDER_SECONDS / this._zoomRatio)) / 2) * PB_SLIDER_DAYS);
                    tickTime += intervalsToThumb * this.splitInterval;
                    if(this._zoomRatio == 128){
                        tickTime -= 22 * PB_SLIDER_DAYS;
                    }
                    formattedText = new FormattedText(GetRenderTickTime(tickTime), CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                            new Typeface(new TextBlock().FontFamily,
                                FontStyles.Normal,
                                FontWeights.Light,
                                FontStretches.Normal), 12, renderTextBrush);
                    dc.DrawText(formattedText, new Point((rulerLeftX + majorTickOffsetX) - (formattedText.Width / 2), tickTopY - 16));
                    BoundaryTime.Add(GetRenderTickTime(tickTime));

                    // A label that is a multiple of 86400 marks a midnight crossing. A divider
                    // goes above the ruler, and the date of the segment ending here is labelled
                    // between the previous divider and this one.
                    if (tickTime % this.PB_SLIDER_SECONDS == 0)
                    {
                        lineStart = new Point(rulerLeftX + majorTickOffsetX, (double)(adornedElementRect.Top - 5));
                        lineEnd = new Point(rulerLeftX + majorTickOffsetX, (double)(adornedElementRect.Top - 24));
                        dc.DrawLine(datePen, lineStart, lineEnd);

                        var dateStr = GetRenderDateTime(lastDividerX, rulerLeftX + majorTickOffsetX, count);
                        if (dateStr != null)
                        {
                            formattedText = new FormattedText(dateStr, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                                new Typeface(new TextBlock().FontFamily,
                                    FontStyles.Normal,
                                    FontWeights.Light,
                                    FontStretches.Normal), 12, new SolidColorBrush(Colors.White));
                            // The date label is drawn only when the segment is wider than the
                            // text; each drawn date string is recorded once.
                            if ((rulerLeftX + majorTickOffsetX) - lastDividerX > formattedText.Width)
                            {
                                dc.DrawText(formattedText, new Point((double)((((rulerLeftX + majorTickOffsetX) + lastDividerX) / 2) - (formattedText.Width / 2)), adornedElementRect.Top - 24));
                                if(!strDateTexts.Contains(dateStr))
                                    strDateTexts.Add(dateStr);
                            }
                        }

                        lastDividerX = rulerLeftX + majorTickOffsetX;
                    }
                }
            }
            // Labels the last segment, from the last divider (or the ruler's left end when no
            // midnight was crossed) to the right end. str is also parsed into EndDate below.
            string str = GetRenderDateTime(lastDividerX, rulerRightX, count);
            if (str != null)
            {
                formattedText = new FormattedText(str, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                    new Typeface(new TextBlock().FontFamily, 
                        FontStyles.Normal, 
                        FontWeights.Light, 
                        FontStretches.Normal), 12, new SolidColorBrush(Colors.White));
                if (rulerRightX - lastDividerX > formattedText.Width)
                {
                    double dateLabelX = (double)((((rulerRightX + lastDividerX) / 2) - (formattedText.Width / 2)));
                    dc.DrawText(formattedText, new Point(dateLabelX, adornedElementRect.Top - 24));
                    if (!strDateTexts.Contains(str))
                        strDateTexts.Add(str);
                }
            }

            // add all different date to ShowDates - global
            foreach (string dateString in strDateTexts)
            {
                // Convert.ToDateTime parses with the current culture, matching ToLongDateString in
                // GetRenderDateTime, and yields the date at midnight.
                DateTime sdt = Convert.ToDateTime(dateString);
                if (!ShowDates.Contains(sdt))
                    ShowDates.Add(sdt);
            }

            // StartDate is the earlier of two shown dates, otherwise the first one stored; with
            // none it is the last segment's date. EndDate is then always the last segment's date.
            int sdCount = ShowDates.Count;
            switch (sdCount)
            {
                case 0:   // for zoom level for 1/128, 1/256
                    StartDate = EndDate = Convert.ToDateTime(str);
                    break;
                case 1:
                    StartDate = ShowDates[0];
                    break;
                case 2:
                    TimeSpan ts = ShowDates[0] - ShowDates[1];
                    if (ts.TotalDays < 0)
                        StartDate = ShowDates[0];
                    else
                        StartDate = ShowDates[1];
                    break;
                case 3:
                    StartDate = ShowDates[0];
                    break;
            }
            EndDate = Convert.ToDateTime(str);

            EventHighlight global_eventHighlight = EventHighlight.Instance;
            bool UpdateHighlightBar = false;
            // IntervalEndIdx is StartIdx plus this count, so the decrement makes it the index of
            // the last tick rather than one past it.
            TotalIntervalsCount--;

            // Turns the outermost ticks into full times: StartDate becomes the first label's time
            // minus the left minor ticks, and EndDate the last label's time plus the right ones.
            // Both calls read the counts left by the loop above.
            StartDate = GetHours("Left", StartDate, EndDate, BoundaryTime[0], LeftIntervalsCount);
            EndDate = GetHours("Right", EndDate, EndDate, BoundaryTime[BoundaryTime.Count - 1], RightIntervalsCount);
            // On the first draw the shared window is the visible dates widened by one day on each
            // side. Later draws move it only when an edge is reached or has drifted far away.
            if (global_eventHighlight.DrawFirstTime)
            {
                global_eventHighlight.SetDayAhead(EndDate.AddDays(1));
                global_eventHighlight.SetDayBefore(StartDate.AddDays(-1));
                local_DayAhead = EndDate.AddDays(1);
                local_DayBefore = StartDate.AddDays(-1);
                global_eventHighlight.DrawFirstTime = false;
            }
            else
            {
                if (!global_eventHighlight.zoomChanged)
                {
                    // When EndDate reaches DayAhead, or the calendar changed, the window is
                    // rebuilt as four days ending the day after EndDate.
                    if (EndDate == global_eventHighlight.GetDayAhead() || global_eventHighlight.CalendarChange)
                    {
                        DateTime da = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day);
                        global_eventHighlight.SetDayAhead(da.AddDays(1));
                        global_eventHighlight.SetDayBefore(da.AddDays(-3));
                        UpdateHighlightBar = true;
                    }
                    else
                    {
                        TimeSpan ts_aft = EndDate - global_eventHighlight.GetDayAhead();

                        // 1 + 1 means a gap of at least two days. The window then jumps by the
                        // gap's whole days and stays four days wide: if EndDate is 3.5 days past
                        // DayAhead, t = 3 and DayAhead becomes EndDate's midnight plus 3 days.
                        if (Math.Abs(ts_aft.TotalDays) >= 1 + 1)
                        {
                            DateTime d = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day);
                            // updating of extended dates (ahead & before)
                            TimeSpan its = EndDate - global_eventHighlight.GetDayAhead();
                            int t = (int)Math.Floor(Math.Abs(its.TotalDays));
                            global_eventHighlight.SetDayAhead(d.AddDays(t));
                            global_eventHighlight.SetDayBefore(global_eventHighlight.GetDayAhead().AddDays(-4));
                            UpdateHighlightBar = true;
                        }
                    }

                    // Mirrors the right-edge check for the left edge: the window becomes the four
                    // days from the day before StartDate, or jumps back by the whole days of a gap
                    // of at least two days.
                    if (StartDate == global_eventHighlight.GetDayBefore() || global_eventHighlight.CalendarChange)
                    {
                        DateTime db = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day);
                        global_eventHighlight.SetDayBefore(db.AddDays(-1));
                        global_eventHighlight.SetDayAhead(db.AddDays(3));
                        UpdateHighlightBar = true;
                    }
                    else
                    {
                        TimeSpan ts_bef = StartDate - global_eventHighlight.GetDayBefore();

                        if (Math.Abs(ts_bef.TotalDays) >= 1 + 1)
                        {
                            DateTime d = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day);
                            // updating of extended dates (ahead & before)
                            TimeSpan its = StartDate - global_eventHighlight.GetDayBefore();
                            int t = (int)Math.Floor(Math.Abs(its.TotalDays));
                            global_eventHighlight.SetDayBefore(d.AddDays(-1 * t));
                            global_eventHighlight.SetDayAhead(global_eventHighlight.GetDayBefore().AddDays(4));
                            UpdateHighlightBar = true;
                        }

                    }
                }
                
            }

            local_DayAhead = global_eventHighlight.GetDayAhead();
            local_DayBefore = global_eventHighlight.GetDayBefore();
            // Counts in minor-tick steps over the window: a four-day window at 720 seconds holds
            // 345600 / 720 = 480 steps. IntervalStartIdx is StartDate's step within it.
            Before2AheadCount = (int)(local_DayAhead - local_DayBefore).TotalSeconds / splitSubInterval;
            IntervalStartIdx = (int)((StartDate - local_DayBefore).TotalSeconds / splitSubInterval);

            // Sets how many record entries each minor tick holds at this zoom and scales the
            // counts above to match. It must run before dictDates[_zoomRatio] is read below,
            // because SetZoomVariables creates that entry.
            switch (_zoomRatio)
            {
                case 1:
                    SetZoomVariables(6);
                    break;
                case 2:
                    SetZoomVariables(8);
                    break;
                case 4:
                    SetZoomVariables(10);
                    break;
                case 8:
                    SetZoomVariables(12);
                    break;
                case 16:
                    SetZoomVariables(6);
                    break;
                case 32:
                    SetZoomVariables(3);
                    break;
                case 64:
                    SetZoomVariables(3);
                    break;
                case 128:
                case 256:
                    SetZoomVariables(1);
                    break;
            }
            // Added after scaling, so this index uses the same units as IntervalStartIdx.
            IntervalEndIdx = IntervalStartIdx + TotalIntervalsCount;

            // Record data is loaded again only on the first draw, after the window moved or the
            // zoom changed, or when the archiving or system-time flags are set. Otherwise the data
            // EventHighlight already holds is drawn.
            if (UpdateHighlightBar || global_eventHighlight.RecordEventFirstTime || global_eventHighlight.zoomChanged
                || global_eventHighlight.HasCamArchiving || global_eventHighlight.SystemTimeChange)
            {
                HasRecordEvent = null;

                if (global_eventHighlight.RecordEventFirstTime)
                {
                    GetDirectData(TabItemPlayback.Instance.currentPbMode);

                    global_eventHighlight.SetGetDataStartDate(local_DayBefore);
                    global_eventHighlight.SetGetDataEndDate(local_DayAhead);
                }
                else
                {
                    // Loading is skipped when either edge still matches the last fetched window,
                    // unless the zoom changed. The cache is keyed per zoom ratio by the window's
                    // two dates.
                    if ((global_eventHighlight.GetGetDataStartDate() != local_DayBefore &&
                        global_eventHighlight.GetGetDataEndDate() != local_DayAhead) ||
                        global_eventHighlight.zoomChanged)
                    {
                        var key = new Tuple<DateTime, DateTime>(local_DayBefore, local_DayAhead);
                        if (EventHighlight.dictDates[_zoomRatio].Keys.Contains(key))
                        {
                            EventHighlight.Set_channelstate(EventHighlight.dictDates[_zoomRatio][key]);
                        }
                        else
                        {
                            GetDirectData(TabItemPlayback.Instance.currentPbMode);
                            if (!global_eventHighlight.zoomChanged)
                            {
                                global_eventHighlight.SetGetDataStartDate(local_DayBefore);
                                global_eventHighlight.SetGetDataEndDate(local_DayAhead);
                            }
                        }
                    }
                }

                // These one-shot flags are cleared so the next render does not load again unless
                // something sets them.
                global_eventHighlight.RecordEventFirstTime = false;
                global_eventHighlight.zoomChanged = false;
                if (global_eventHighlight.CalendarChange)
                {
                    global_eventHighlight.CalendarChange = false;
                }

                if (global_eventHighlight.HasCamArchiving)
                {
                    global_eventHighlight.HasCamArchiving = false;
                }

                if (global_eventHighlight.SystemTimeChange)
                {
                    global_eventHighlight.SystemTimeChange = false;
                }
            }

            // Drawn last, so highlights lie over the ticks and use the indices computed above.
            DrawHighlightBar(dc);
        }

        /// <summary>
        /// Requests record data for the whole day window as Before2AheadCount entries, with its
        /// ends as Unix timestamps, then records that window under this zoom ratio in
        /// EventHighlight's date table.
        /// </summary>
        private void GetDirectData(PbMode pbm)
        {
            EventHighlight.GetPlaybackBar(EventHighlight.GetDataAction.direct, pbm,
                TabItemPlayback.Instance.ConvertToUnixTimestamp(local_DayBefore),
                TabItemPlayback.Instance.ConvertToUnixTimestamp(local_DayAhead), Before2AheadCount);

            EventHighlight.AdddictDates(EventHighlight.GetDataAction.direct, _zoomRatio, local_DayBefore, local_DayAhead);
        }

        /// <summary>
        /// Queues two requests on the UI dispatcher for the window shifted one day earlier and one
        /// day later, both with the prior action. The lambdas read local_DayBefore and
        /// local_DayAhead when they run, not when they are queued.
        /// </summary>
        private void GetPriorData(PbMode pbm)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                EventHighlight.GetPlaybackBar(EventHighlight.GetDataAction.prior, pbm,
                    TabItemPlayback.Instance.ConvertToUnixTimestamp(local_DayBefore.AddDays(-1)),
                    TabItemPlayback.Instance.ConvertToUnixTimestamp(local_DayAhead.AddDays(-1)), Before2AheadCount);

                EventHighlight.AdddictDates(EventHighlight.GetDataAction.prior, _zoomRatio, local_DayBefore.AddDays(-1), local_DayAhead.AddDays(-1));
            }));
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                EventHighlight.GetPlaybackBar(EventHighlight.GetDataAction.prior, pbm,
                    TabItemPlayback.Instance.ConvertToUnixTimestamp(local_DayBefore.AddDays(1)),
                    TabItemPlayback.Instance.ConvertToUnixTimestamp(local_DayAhead.AddDays(1)), Before2AheadCount);

                EventHighlight.AdddictDates(EventHighlight.GetDataAction.prior, _zoomRatio, local_DayBefore.AddDays(1), local_DayAhead.AddDays(1));
            }));
        }

        /// <summary>
        /// Writes the two window ends to the console as year/month/day and time.
        /// </summary>
        private void DebugDateMessage(DateTime t1, DateTime t2)
        {
            Console.WriteLine("GetPlaybackBar [before, ahead]:");
            Console.Write("\t");
            Console.WriteLine(t1.ToString("yyyy/MM/dd HH:mm:ss"));
            Console.Write("\t");
            Console.WriteLine(t2.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        /// <summary>
        /// Converts counts from minor-tick steps to record entries; zoom 4 passes 10, so 480 window
        /// steps become 4800. It also creates the per-zoom cache dictionary the first time a zoom
        /// ratio is used.
        /// </summary>
        private void SetZoomVariables(int alpha)
        {
            TotalIntervalsCount = TotalIntervalsCount * alpha;
            IntervalStartIdx = IntervalStartIdx * alpha;
            Before2AheadCount = Before2AheadCount * alpha;
            zoomAdjust = alpha;
            if (!EventHighlight.dictDates.ContainsKey(_zoomRatio))
                EventHighlight.dictDates.Add(_zoomRatio, new Dictionary<Tuple<DateTime, DateTime>, ulong[]>());
        }

        /// <summary>
        /// Repeats the tick walk of RenderAlwaysCenter with the same geometry and offsets, so each
        /// on-screen minor slot lines up with its ticks, then paints the parts of each slot that
        /// have record data.
        /// </summary>
        private void DrawHighlightBar(DrawingContext dc)
        {
            // Takes the array that the fetch or cache step in RenderAlwaysCenter left in
            // EventHighlight.
            HasRecordEvent = EventHighlight.Get_channelstate();
            int j = 0;
            int m = 0;
            double wnd = 0;

            Size desiredSize = AdornedElement.DesiredSize;
            if (desiredSize.Width > EventHighlight.Instance.SliderWidth_Reference)
            {
                EventHighlight.Instance.SliderWidth_Reference = AdornedElement.DesiredSize.Width;
            }

            this.adornedElementRect = new Rect(this.AdornedElement.DesiredSize);
            if (EventHighlight.Instance.bIsFullScreen)
            {
                wnd = EventHighlight.Instance.SliderWidth_Reference;
            }
            else if (this.adornedElementRect.Right >= EventHighlight.Instance.SliderWidth_Reference)
            {
                wnd = this.adornedElementRect.Right;

            }
            else
            {
                wnd = EventHighlight.Instance.SliderWidth_Reference;
            }

            start_X = wnd / 2 + 0.6;
            if (this._zoomRatio == 128)
            {
                start_X -= 1.2;
            }

            double halfWidth = wnd / 2.0;
            double rulerLeftX = start_X - halfWidth + 5;
            double rulerRightX = start_X + halfWidth - 5;
            pbSliderLength = rulerRightX - rulerLeftX;
            double tickTopY = adornedElementRect.Top + 10;

            double margin = 7; // margin for highlight bar - up and bottom
            Point lineStart = new Point(rulerLeftX, tickTopY);
            Point lineEnd = new Point(rulerLeftX, tickTopY + timeTick_Length);
            // Trims 1 pixel from each slot end, leaving a small gap between neighbouring segments.
            double range = 1;

            int count = ((this._drawingRange.GetEndTime() - this._drawingRange.GetStartTime()) / this._zoomRatio) * PB_SLIDER_DAYS;
            double firstTickOffset = (this.splitInterval - (this.thumbTime % this.splitInterval)) % this.splitInterval;
            if (this._zoomRatio == 128)
            {
                firstTickOffset -= 22 * PB_SLIDER_DAYS;
            }
            int intervalsToThumb = this.thumbTime / this.splitInterval;
            if ((this.thumbTime % this.splitInterval) != 0)
            {
                intervalsToThumb++;
            }

            j = 0;
            int zoomSides = 0;
            for (int i = 0; i <= (count + this.splitInterval); i += this.splitInterval)
            {
                double majorTickOffsetX = (pbSliderLength / count) * (i + firstTickOffset);
                double subTickBackX = 0.0;
                int tempCounts;

                // The first major step owns only the minor ticks left of the first visible major
                // tick; each later step owns a full step's worth, for example 3600 / 720 = 5.
                if (i == 0)
                    tempCounts = LeftIntervalsCount;
                else
                    tempCounts = this.splitInterval / this.splitSubInterval;
                m = tempCounts;
                int midCounter = 0;

                int subTickSeconds = this.splitSubInterval;
                // Unlike the tick loop, this one includes the major position itself (<=), so the
                // slots fill the whole span back to the previous major tick.
                while (subTickSeconds <= this.splitInterval)
                {
                    subTickBackX = (pbSliderLength / count) * subTickSeconds;

                    if ((!(rulerLeftX + majorTickOffsetX - subTickBackX < 0.0)) && !(rulerLeftX + majorTickOffsetX - subTickBackX > rulerRightX))
                    {
                        // The first slot starts just left of the major tick; each later one starts
                        // 1.5 pixels left of the previous slot's end, walking leftwards.
                        if (subTickSeconds == this.splitSubInterval)
                        {
                            _startPoint = new Point((rulerLeftX + majorTickOffsetX) - range, tickTopY + margin);
                        }
                        else
                        {
                            _startPoint = new Point((_endPoint.X - range - 0.5), tickTopY + margin);
                        }
                        
                        // Before the decrement below, j counts from the left edge. In the first
                        // step it runs down from LeftIntervalsCount; in middle steps it follows
                        // from the visible major ticks passed (zoomSides) and the slots left in
                        // this step (m).
                        if (i == 0)
                        {
                            j = tempCounts - midCounter;
                            midCounter++;
                            _endPoint = new Point((rulerLeftX + majorTickOffsetX - subTickBackX) + range, tickTopY + margin);
                        }
                        if (i > 0 && i < (count + this.splitInterval))
                        {
                            j = LeftIntervalsCount + zoomSides * tempCounts - (tempCounts - m);
                            _endPoint = new Point((rulerLeftX + majorTickOffsetX - subTickBackX) + range, tickTopY + margin);
                        }
                        // For steps at or past count, this block overrides the values just set:
                        // slots are laid forward from the previous major tick, one minor width
                        // each, and numbered upward with midCounter.
                        if (i >= count)
                        {
                            double prevMajorTickOffsetX = (pbSliderLength / count) * ((i - splitInterval) + firstTickOffset); // start from
                            double subTickWidth = (pbSliderLength / count) * splitSubInterval;    // interval
                            j = LeftIntervalsCount + (zoomSides - 1) * tempCounts + midCounter;
                            _startPoint = new Point(rulerLeftX + prevMajorTickOffsetX + (subTickWidth * midCounter) + range, tickTopY + margin);
                            _endPoint = new Point(rulerLeftX + prevMajorTickOffsetX + (subTickWidth * (midCounter + 1)) - range, tickTopY + margin);
                            midCounter++;
                        }

                        j--;

                        // Slot j holds zoomAdjust entries of three ulongs each, so entry tzt sits
                        // at tzt * 3 to tzt * 3 + 2. With zoomAdjust 10, j = 2 and
                        // IntervalStartIdx 500, entries 529 down to 520 are read.
                        if (HasRecordEvent != null && j * zoomAdjust * 3 < HasRecordEvent.Length && j >= 0)
                        {
                            Point _movePoint = new Point(0, 0);
                            Point _movePoint2 = new Point(0, 0);
                            double _tickLength = (pbSliderLength / count) * this.splitSubInterval / zoomAdjust;
                            for (int k = zoomAdjust - 1; k >= 0; k--)
                            {
                                int tzt = (j * zoomAdjust) + k + IntervalStartIdx;
                                if (!(tzt < 0 || 3 * tzt >= HasRecordEvent.Length))
                                {
                                    if (HasRecordEvent[tzt * 3] != 0 || HasRecordEvent[(tzt * 3) + 1] != 0 || HasRecordEvent[(tzt * 3) + 2] != 0)
                                    {
                                        if (tzt <= IntervalEndIdx)
                                        {
                                            // Segments run right to left from _startPoint: entry k
                                            // lies (zoomAdjust - k - 1) widths to its left, so the
                                            // highest k is nearest the major tick.
                                            if (k == zoomAdjust - 1)
                                            {
                                                _movePoint = new Point(_startPoint.X, _startPoint.Y);
                                                _movePoint2 = new Point(_movePoint.X - _tickLength, _movePoint.Y);
                                            }
                                            else
                                            {
                                                _movePoint = new Point(_startPoint.X - _tickLength * (zoomAdjust - k - 1), _startPoint.Y);
                                                _movePoint2 = new Point(_movePoint.X - _tickLength, _movePoint.Y);

                                            }

                                            // A segment is skipped if either end falls outside 0
                                            // to rulerRightX.
                                            if (!(_movePoint.X < 0 || _movePoint.X > rulerRightX || _movePoint2.X < 0 || _movePoint2.X > rulerRightX))
                                            {
                                                dc.DrawLine(HasRecordPen, _movePoint, _movePoint2);
                                            }
                                        }
                                    }
                                }
                            }
                            m--;
                        }
                    }

                    subTickSeconds += this.splitSubInterval;
                }
                // zoomSides counts the visible major ticks passed so far; it feeds the slot
                // numbers of the next step.
                if (!(rulerLeftX + majorTickOffsetX < 0.0) && !(rulerLeftX + majorTickOffsetX > rulerRightX))
                {
                    zoomSides++;
                }
            }
        }


        /// <summary>
        /// Builds a full time from a date and a label, then moves it by IntervalCounts minor steps:
        /// back for Left, forward for Right. Label 11 : 00 : 00 with 3 left ticks of 720 s gives
        /// the date at 10:24. A null label or any other direction returns the date unchanged.
        /// </summary>
        private DateTime GetHours(string direction, DateTime start, DateTime end, string str, int IntervalCounts)
        {
            DateTime ret = start;
            if (str == null)
            {
                return ret;
            }

            switch (direction)
            {
                case "Left":
                    // A midnight first label is moved to the next day when three dates are shown,
                    // or when two dates are shown with ticks on either side at any zoom except 1.
                    if (str == "00 : 00 : 00")
                    {
                        if (ShowDates.Count == 3)
                        {
                            ret = ret.AddDays(1);
                        }
                        if (ShowDates.Count == 2)
                        {
                            if (LeftIntervalsCount != 0 || RightIntervalsCount != 0)
                            {
                                if (this._zoomRatio != 1)
                                    ret = ret.AddDays(1);
                            }
                        }
                    }
                    // The label must be three integers separated by space, colon, space; otherwise
                    // Convert.ToInt32 throws.
                    string[] leftTimeParts = Regex.Split(str, " : ");
                    ret = ret.AddHours(Convert.ToInt32(leftTimeParts[0]));
                    ret = ret.AddMinutes(Convert.ToInt32(leftTimeParts[1]));
                    ret = ret.AddSeconds(Convert.ToInt32(leftTimeParts[2]));
                    ret = ret.AddSeconds(-1 * (this.splitSubInterval * IntervalCounts));
                    break;
                case "Right":
                    string[] rightTimeParts = Regex.Split(str, " : ");
                    ret = ret.AddHours(Convert.ToInt32(rightTimeParts[0]));
                    ret = ret.AddMinutes(Convert.ToInt32(rightTimeParts[1]));
                    ret = ret.AddSeconds(Convert.ToInt32(rightTimeParts[2]));
                    ret = ret.AddSeconds((this.splitSubInterval * IntervalCounts));
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Wraps t to a time of day and formats it; the base date only supplies a midnight and is
        /// never shown. 39600 gives 11 : 00 : 00, and 86400 gives 00 : 00 : 00.
        /// </summary>
        private string GetRenderTickTime(int t)
        {
            int secondsOfDay = t % PB_SLIDER_SECONDS;
            DateTime time = new DateTime(1988, 9, 13).AddSeconds(secondsOfDay);
            return time.ToString("HH : mm : ss");
        }

        /// <summary>
        /// Maps an x position to a date. The selected calendar day plus thumbTime gives the time at
        /// start_X, and each pixel away adds totalTime / pbSliderLength seconds. With wnd = 1000, x
        /// = 5.6 lies half the length left of centre, so half of totalTime is subtracted. The
        /// selected date must be set, because .Value is read.
        /// </summary>
        private string GetRenderDateTime(double drawDate_X, double margin_X, int totalTime)
        {
            string strDate = null;
            DateTime t;
            if (TabItemPlayback.Instance.currentPbMode == PbMode.LocalPbMode)
            {
                t = LocalPbExpanderContent.Instance.LocalPbCalendar.SelectedDate.Value.Date.AddSeconds(thumbTime);
            }
            else
            {
                t = RemotePbExpanderContent.Instance.RemotePbCalendar.SelectedDate.Value.Date.AddSeconds(this.thumbTime);
            }
            t = t.AddSeconds(((drawDate_X - this.start_X) / this.pbSliderLength) * totalTime);
            strDate = t.ToLongDateString();

            return strDate;
        }

    }
}
