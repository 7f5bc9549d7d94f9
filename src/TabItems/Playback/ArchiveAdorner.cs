/*
 * Draws an export range over a playback timeline element as a translucent blue band with yellow
 * edge lines and a green fill for conversion progress, and lets the user drag either edge to
 * change the range. Times in seconds are mapped to pixel coordinates in InitArchiveRange. A drag
 * only builds offsetLeft_X or offsetRight_X, writes the matching time into the start or end date
 * picker on each move, and folds the offsets into the stored coordinates on mouse up. The mouse
 * handlers share state through the drag flags, so a press must come before any move has an effect.
 * While archiving is flagged, the press, move and release handlers do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;
using VMS.CustomizeUtility;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// Archive範圍顯示於播放End Time上
    /// </summary>
    public class ArchiveAdorner : Adorner
    {
        private AlignmentType _alignmentType;    // 對齊型態
        private Time _drawingRange;              // 繪圖範圍
        private int _zoomRatio;                  // 繪圖倍率
        private double _archiveStartTime_X;         // ArchiveStartTime座標  
        private double _archiveEndTime_X;           // ArchiveEndTime座標
        /// <summary>
        /// archiveLine_Length is the band height set in OnRender; archiveLine_Width is the pixel
        /// width of the whole track, the divisor in every pixel-to-seconds conversion, and stays 0
        /// until InitArchiveRange receives times other than -1.
        /// </summary>
        private double archiveLine_Length;       // ArchiveAdorner長度
        private double archiveLine_Width;        // ArchiveAdorner寬度
        private int LocalPbSiteIndex;            // html5 PB模式 繪製Adorner 的列
        private bool bIsLocalPb;                 // html5 PB模式
        /// <summary>
        /// In local playback mode the band covers one row only, from LocalPbSiteIndex *
        /// buttonHeight down one buttonHeight.
        /// </summary>
        private int buttonHeight = 25;           // XPB 時間軸每一row層級高度,螢幕放大後會有差異，目前放大後為 24.4444

        // 各camera時間軸實際可輸出時間上下限座標
        private int PB_SLIDER_SECONDS = 86399;
        /// <summary>
        /// Pixels reserved left of the track; every left track edge is this plus
        /// alignmentBorderOffset_Left plus LeftDrawOffset.
        /// </summary>
        private int CAMERA_TITLE_BORDER = 80;
        // 判斷滑鼠是否拉選了時間軸邊框
        private bool bRightMarginMouseDown;
        private bool bLeftMarginMouseDown;
        // 判斷Archive和AdornedElement的範圍
        private bool bIsLeftBarOverDrawingRange;
        private bool bIsRightBarOverDrawingRange;
        // 紀錄MouseMove時Offset
        private double offsetLeft_X;
        private double offsetRight_X;
        /// <summary>
        /// X at the press; each move's offset is the total distance from this point, not the step
        /// since the previous move.
        /// </summary>
        private double preMouse_X;
        // 判斷滑鼠是否按下
        private static bool bIsMouseDown;
        // 靠左或靠右需飄移 使其符合靠左插入或右插入
        private int alignmentBorderOffset_Left;
        private int alignmentBorderOffset_Right;
        // drawingRange座標偏移 (setting value 時須用到)
        private int LeftDrawOffset = 9;
        private int RightDrawOffset = 2;
        // 輸出結束時間選擇
        private CustomizeDateTimePicker PlaybackArchiveStartTime;
        private CustomizeDateTimePicker PlaybackArchiveEndTime;
        /// <summary>
        /// Percent of the conversion done, 0 to 100, drawn as the fraction of the band that is
        /// filled.
        /// </summary>
        private int archiveProgress;
        // 時間軸可輸出時間上下限
        private double archiveMinTime;
        private double archiveMaxTime;
        // 時間軸可輸出時間上下限座標
        private double archiveMinTime_X;
        /// <summary>
        /// Pixel positions of the export limits; recomputed only when InitArchiveRange runs with
        /// bSetLimit true and both limits differ from -1, otherwise they keep earlier values,
        /// starting at 0.
        /// </summary>
        private double archiveMaxTime_X;
        // 是否轉檔中
        private bool bArchiving;
        // 按下滑鼠時的輸出起訖時間
        private DateTime mouseDownStartDateTime;
        /// <summary>
        /// Picker times read at the press; during a drag the picker gets this time plus the total
        /// offset in seconds, so truncation does not build up over many moves.
        /// </summary>
        private DateTime mouseDownEndDateTime;

        /// <summary>
        /// Times in seconds; -1 in either field means no range, and InitArchiveRange then maps
        /// nothing.
        /// </summary>
        private double _archiveStartTime;        // 輸出起始時間
        private double _archiveEndTime;          // 輸出結束時間

        /// <summary>
        /// True from a press until the release, read by callers through IsStopRedraw.
        /// </summary>
        private bool bStopRedraw;

        #region 建構子
        public ArchiveAdorner (
            UIElement element,
            Time drawingRange,
            AlignmentType alignmentType,
            int zoomRatio,
            double archiveStartTime,
            double archiveEndTime,
            UIElement PlaybackArchiveStartTime,
            UIElement PlaybackArchiveEndTime,
            bool bIsLocalPb,
            Time limitRange,
            int iPercentage) : base(element)
        {
            // Forces layout so the DesiredSize read by InitArchiveRange below is current.
            element.UpdateLayout();

            // 接收資訊
            _drawingRange = drawingRange;
            _alignmentType = alignmentType;
            _zoomRatio = zoomRatio;

            _archiveStartTime = archiveStartTime;
            _archiveEndTime = archiveEndTime;

            archiveMinTime = limitRange.GetStartTime();
            archiveMaxTime = limitRange.GetEndTime();

            // An explicit cast, so an element of another type throws InvalidCastException here.
            this.PlaybackArchiveStartTime = (CustomizeDateTimePicker)PlaybackArchiveStartTime;
            this.PlaybackArchiveEndTime = (CustomizeDateTimePicker)PlaybackArchiveEndTime;

            this.bIsLocalPb = bIsLocalPb;

            archiveProgress = iPercentage;

            // 根據左/右對齊 飄移ArchiveBar使其插入
            switch (_alignmentType)
            {
                // Left and Right alignment inset the matching edge by 5 px; Center, and any other
                // value, leaves both insets at 0.
                case AlignmentType.Left:
                    alignmentBorderOffset_Left = 5;
                    alignmentBorderOffset_Right = 0;
                    break;
                case AlignmentType.Right:
                    alignmentBorderOffset_Left = 0;
                    alignmentBorderOffset_Right = 5;
                    break;
                case AlignmentType.Center:
                    alignmentBorderOffset_Left = 0;
                    alignmentBorderOffset_Right = 0;
                    break;
            }

            // 判斷 PB 是否 24HR
            if (_zoomRatio == 1)
            {
                // At zoom ratio 1 both edges are inset by 5 px whatever the alignment.
                alignmentBorderOffset_Left = 5;
                alignmentBorderOffset_Right = 5;
            }

            // 初始化ArchiveRange
            InitArchiveRange();

            // 判斷Archive是否超出畫面
            bIsLeftBarOverDrawingRange = false;
            bIsRightBarOverDrawingRange = false;
            // At most one overflow flag is raised: when the range runs off both sides only the
            // left flag is set. A flagged side draws no edge line and cannot be grabbed.
            if (_archiveStartTime < _drawingRange.GetStartTime())
            {
                bIsLeftBarOverDrawingRange = true;
            }
            else if (_archiveEndTime > _drawingRange.GetEndTime())
            {
                bIsRightBarOverDrawingRange = true;
            }

            // 事件處理
            this.MouseUp += new MouseButtonEventHandler(ArchiveAdorner_MouseUp);
            this.MouseMove += new MouseEventHandler(ArchiveAdorner_MouseMove);
            this.PreviewMouseWheel += new MouseWheelEventHandler(ArchiveAdorner_MouseWheel);
            this.PreviewMouseDown += new MouseButtonEventHandler(ArchiveAdorner_PreviewMouseDown);
        }
        #endregion

        #region Adorner 事件處理

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            Pen archivePen;
            Rect rect = new Rect(this.AdornedElement.DesiredSize);
            // The band is 5 px shorter than the element when the element is taller than 5 px.
            archiveLine_Length = rect.Height;
            if (archiveLine_Length > 5)
                archiveLine_Length -= 5;

            // Brushes: blue band at 0.3 opacity, chartreuse progress at 0.5, yellow 3 px edge pen
            // at 0.8.
            SolidColorBrush KB_BackgroundBrush = new SolidColorBrush(Colors.Yellow);
            SolidColorBrush KB_BackgroundBrush2 = new SolidColorBrush(Colors.Blue);
            SolidColorBrush KB_BackgroundBrush3 = new SolidColorBrush(Colors.Chartreuse);
            KB_BackgroundBrush.Opacity = 0.8;
            KB_BackgroundBrush2.Opacity = 0.3;
            KB_BackgroundBrush3.Opacity = 0.5;

            archivePen = new Pen(KB_BackgroundBrush, 3);
            Rect archiveRect = new Rect();
            Rect progressRect = new Rect();

            // Example: progress 40 gives 0.4, so a 200 px band gets an 80 px fill.
            double progressPercentage = (archiveProgress / (double)100);

            // 設定轉寄範圍
            // 判斷mouse是否拉動時間軸邊框
            if (!bRightMarginMouseDown && !bLeftMarginMouseDown)
            {
                // 判斷Bar的位置是否超出畫面
                if (bIsLeftBarOverDrawingRange)
                {
                    // Outside a drag an overflowed side is pinned to the track edge; this writes
                    // the stored coordinate itself, so later drags and releases start from the
                    // pinned value.
                    _archiveStartTime_X = CAMERA_TITLE_BORDER + alignmentBorderOffset_Left + LeftDrawOffset;
                }

                if (bIsRightBarOverDrawingRange)
                {
                    // The right track edge is the left track edge plus archiveLine_Width.
                    _archiveEndTime_X = CAMERA_TITLE_BORDER + alignmentBorderOffset_Left + archiveLine_Width + LeftDrawOffset;
                }

                // 判斷寬度是否小於0
                if ((_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X) < 0)
                {
                    // A negative width returns before anything is drawn, so neither band nor edges
                    // appear on this render.
                    return;
                }

                // Local mode draws in row LocalPbSiteIndex, e.g. index 2 spans y 50 to 75;
                // otherwise the band spans the full height.
                if (bIsLocalPb)
                {
                    archiveRect = new Rect(_archiveStartTime_X, LocalPbSiteIndex * buttonHeight,
                                    (_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X), buttonHeight);
                    progressRect = new Rect(_archiveStartTime_X, LocalPbSiteIndex * buttonHeight,
                                    ((_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X)) * progressPercentage, buttonHeight);
                }
                else
                {
                    archiveRect = new Rect(_archiveStartTime_X, 0,
                                    (_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X), archiveLine_Length);
                    progressRect = new Rect(_archiveStartTime_X, 0,
                                ((_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X)) * progressPercentage, archiveLine_Length);
                }
            }

            // During a right-edge drag the left x stays fixed and the width follows offsetRight_X.
            if (bRightMarginMouseDown)
            {
                if (bIsLocalPb)
                {
                    archiveRect = new Rect(_archiveStartTime_X, LocalPbSiteIndex * buttonHeight,
                                (_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X), buttonHeight);
                    progressRect = new Rect(_archiveStartTime_X, LocalPbSiteIndex * buttonHeight,
                                    ((_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X)) * progressPercentage, buttonHeight);
                }
                else
                {
                    archiveRect = new Rect(_archiveStartTime_X, 0,
                                (_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X), archiveLine_Length);
                    progressRect = new Rect(_archiveStartTime_X, 0,
                                ((_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X)) * progressPercentage, archiveLine_Length);
                }
            }

            // During a left-edge drag the left x moves by offsetLeft_X and the width shrinks by
            // the same amount, so the right edge stays put.
            if (bLeftMarginMouseDown)
            {
                if (bIsLocalPb)
                {
                    archiveRect = new Rect(_archiveStartTime_X + offsetLeft_X, LocalPbSiteIndex * buttonHeight,
                                (_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X), buttonHeight);
                    progressRect = new Rect(_archiveStartTime_X + offsetLeft_X, LocalPbSiteIndex * buttonHeight,
                                    ((_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X)) * progressPercentage, buttonHeight);
                }
                else
                {
                    archiveRect = new Rect(_archiveStartTime_X + offsetLeft_X, 0,
                                (_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X), archiveLine_Length);
                    progressRect = new Rect(_archiveStartTime_X + offsetLeft_X, 0,
                                ((_archiveEndTime_X + offsetRight_X) - (_archiveStartTime_X + offsetLeft_X)) * progressPercentage, archiveLine_Length);
                }
            }

            // The progress fill is drawn after the band so it sits on top of it.
            dc.DrawRectangle(KB_BackgroundBrush2, null, archiveRect);
            dc.DrawRectangle(KB_BackgroundBrush3, null, progressRect);

            // 微調畫面恰好吻合時間軸~                                      
            if (!bIsLeftBarOverDrawingRange)
            {
                // Edge lines are skipped on an overflowed side, where the band is pinned to the
                // track edge instead of its real time.
                if (bIsLocalPb)
                {
                    dc.DrawLine(archivePen, new Point(_archiveStartTime_X + offsetLeft_X, LocalPbSiteIndex * buttonHeight),
                                        new Point(_archiveStartTime_X + offsetLeft_X, (LocalPbSiteIndex + 1) * buttonHeight));
                }
                else
                {
                    dc.DrawLine(archivePen, new Point(_archiveStartTime_X + offsetLeft_X, 0),
                                        new Point(_archiveStartTime_X + offsetLeft_X, archiveLine_Length));
                }
            }
            if (!bIsRightBarOverDrawingRange)
            {
                if (bIsLocalPb)
                {
                    dc.DrawLine(archivePen, new Point(_archiveEndTime_X + offsetRight_X, LocalPbSiteIndex * buttonHeight),
                                        new Point(_archiveEndTime_X + offsetRight_X, (LocalPbSiteIndex + 1) * buttonHeight));
                }
                else
                {
                    dc.DrawLine(archivePen, new Point(_archiveEndTime_X + offsetRight_X, 0),
                                        new Point(_archiveEndTime_X + offsetRight_X, archiveLine_Length));
                }
            }
          
        }

        #endregion

        #region Adorner 內的 MouseDown  MouseUp MouseMove MouseWheel 事件處理

        /// <summary>
        /// Adorner_ MouseDwon
        /// 判斷mouse是否拉動時間軸邊框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ArchiveAdorner_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            // bIsMouseDown is static, so one instance's press is seen through IsMouseDown from any
            // instance.
            if (bArchiving)
                return;

            // Set before the hit test and cleared again below on a miss, while bStopRedraw stays
            // true until the release.
            bIsMouseDown = true;
            bStopRedraw = true;
            // A press while a drag is already active keeps the current offsets.
            if (bRightMarginMouseDown || bLeftMarginMouseDown)
                return;
            // Offsets restart at 0 so the new drag measures from the committed coordinates.
            offsetLeft_X = 0;
            offsetRight_X = 0;
            // 欲輸出時間中心點
            double centerLinePosition = (_archiveStartTime_X + _archiveEndTime_X) / 2;

            // 判斷左邊右邊
            if (Mouse.GetPosition(this).X >= centerLinePosition &&
                Mouse.GetPosition(this).X <= _archiveEndTime_X &&
                !bIsRightBarOverDrawingRange)
            {
                // 拉動 右 邊框
                bRightMarginMouseDown = true;
            }
            else if (Mouse.GetPosition(this).X < centerLinePosition &&
                    Mouse.GetPosition(this).X >= _archiveStartTime_X &&
                    !bIsLeftBarOverDrawingRange)
            {
                // 拉動 左 邊框
                bLeftMarginMouseDown = true;
            }
            else
            {
                // A press outside the band, or on an overflowed side, starts no drag.
                bIsMouseDown = false;
            }

            // The press time and position are recorded even on a miss; MouseMove ignores them
            // unless a drag flag is set.
            preMouse_X = Mouse.GetPosition(this).X;

            mouseDownStartDateTime = (DateTime)PlaybackArchiveStartTime.Value;
            mouseDownEndDateTime = (DateTime)PlaybackArchiveEndTime.Value;
        }

        /// <summary>
        /// Adorner_ MouseUp
        /// 放開拉選的邊框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ArchiveAdorner_MouseUp(object sender, MouseEventArgs e)
        {
            if (bArchiving)
                return;

            bStopRedraw = false;
            bRightMarginMouseDown = false;
            bLeftMarginMouseDown = false;
            
            // Commits the drag: offsets are added to the stored coordinates and zeroed. The stored
            // times are not changed here, only the picker values set during the drag.
            _archiveStartTime_X += offsetLeft_X;
            _archiveEndTime_X += offsetRight_X;

            offsetLeft_X = 0;
            offsetRight_X = 0;

            // Releases the capture taken in MouseMove.
            Mouse.Capture(null); // 釋放滑鼠捕捉
 
            bIsMouseDown = false;
        }

        /// <summary>
        /// Adorner_ MouseMove
        /// 判斷mouse是否拉動時間軸 循環用                 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ArchiveAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            if (bArchiving)
                return;
            // Moves without the left button held are ignored.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (bRightMarginMouseDown || bLeftMarginMouseDown)
            {
                // Dragging clears the progress fill, and capturing the mouse keeps move and
                // release events coming when the pointer leaves the adorner.
                archiveProgress = 0;
                Mouse.Capture(this); // 捕捉滑鼠
            }else
            {
                return;
            }

            // offset左邊框
            if (bLeftMarginMouseDown)
            {                               
                // Only the grabbed side has an offset; the other is zeroed.
                offsetRight_X = 0;

                // offset左輸入框 (不能大於右輸入框)
                if ((_archiveStartTime_X + Mouse.GetPosition(this).X - preMouse_X) <
                    (_archiveEndTime_X - 3))
                {
                    offsetLeft_X = Mouse.GetPosition(this).X - preMouse_X;
                }
                else
                {
                    // Keeps the left edge at least 3 px left of the right edge. Example: start
                    // 100, end 300, press at 150, pointer at 400: 100 + 250 is past 297, so the
                    // offset becomes 197.
                    offsetLeft_X = (_archiveEndTime_X - _archiveStartTime_X) - 3;
                }

                // 不能小於 camera title 寬度 (不能小於始時間)                                                 
                if (_archiveStartTime_X + offsetLeft_X < (CAMERA_TITLE_BORDER + alignmentBorderOffset_Left + LeftDrawOffset))
                {
                    // Clamps applied later override earlier ones, so the track edge and the
                    // minimum limit win over the 3 px gap.
                    offsetLeft_X = (CAMERA_TITLE_BORDER - _archiveStartTime_X) + alignmentBorderOffset_Left + LeftDrawOffset;
                }

                // 不能小於時間軸可輸出的最早始時間
                if (_archiveStartTime_X + offsetLeft_X < archiveMinTime_X)
                {
                    // Stops the left edge at the earliest exportable time's coordinate.
                    offsetLeft_X = archiveMinTime_X - _archiveStartTime_X;
                }

                // 調整Archive Start時間
                double pixelForSec = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
                int secondsForOffset;

                // pixelForSec holds the drawing range's span in seconds. Example: 50 px of a 1000
                // px track over 3600 s gives 180 s; the int cast truncates toward zero, so -0.9 s
                // becomes 0.
                secondsForOffset = (int)((offsetLeft_X / archiveLine_Width) * pixelForSec);
                
                // The new start is always relative to the time read at the press.
                PlaybackArchiveStartTime.Value = mouseDownStartDateTime.AddSeconds(secondsForOffset);
            }

            // offset右邊框
            if (bRightMarginMouseDown)
            {                
                // Mirror of the left-edge case for the right edge.
                offsetLeft_X = 0;

                // offset右輸入框 (不能小於左輸入框)
                if ((_archiveEndTime_X + Mouse.GetPosition(this).X - preMouse_X) >
                   (_archiveStartTime_X + 3))
                {
                    offsetRight_X = Mouse.GetPosition(this).X - preMouse_X;
                }
                else
                {
                    // Keeps the right edge at least 3 px right of the left edge.
                    offsetRight_X = _archiveStartTime_X - _archiveEndTime_X + 3;
                }

                // 不能大於 playback size (大於最大輸出時間)
                if (_archiveEndTime_X + offsetRight_X > archiveLine_Width + CAMERA_TITLE_BORDER + alignmentBorderOffset_Left + LeftDrawOffset)
                {
                    // Stops the right edge at the right track edge, the left track edge plus
                    // archiveLine_Width.
                    offsetRight_X = 
                        archiveLine_Width + CAMERA_TITLE_BORDER + alignmentBorderOffset_Left - _archiveEndTime_X + LeftDrawOffset;
                }

                // 不能大於時間軸可輸出的最晚結束時間
                if (_archiveEndTime_X + offsetRight_X > archiveMaxTime_X)
                {
                    // Stops the right edge at the latest exportable time's coordinate.
                    offsetRight_X = archiveMaxTime_X - _archiveEndTime_X;
                }

                // 調整Archive End時間
                double pixelForSec = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
                int secondsForOffset;

                // Same conversion as for the left edge, applied to offsetRight_X.
                secondsForOffset = (int)((offsetRight_X / archiveLine_Width) * pixelForSec);
                
                PlaybackArchiveEndTime.Value = mouseDownEndDateTime.AddSeconds(secondsForOffset);               
            }
            
            // Re-renders on each move so the band follows the pointer.
            InvalidateVisual(); // 畫面循環
        }

        /// <summary>
        /// Adorner_ MouseWheel
        /// 滾輪時為了可以畫框 重設offset
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ArchiveAdorner_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Clears drag offsets on a wheel event; the drag flags are left as they are.
            offsetLeft_X = 0;
            offsetRight_X = 0;
        }

        #endregion
      
        /// <summary>
        /// True between a press and its release.
        /// </summary>
        public bool IsStopRedraw()
        {
            return bStopRedraw;
        }
        /// <summary>
        /// 判斷滑鼠是否已經按下了左鍵拉Archive的Bar
        /// </summary>
        /// <returns></returns>
        public static bool IsMouseDown()
        {
            return bIsMouseDown;
        }
        /// <summary>
        /// 要設定左右offset
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public void SetOffset(double left, double right)
        {
            // Does not redraw; the offsets show on the next render, and outside a drag they change
            // only the band width, not its left x.
            offsetLeft_X = left;
            offsetRight_X = right;
        }
        /// <summary>
        /// 設定html 轉寄時 繪製Adorner 的列
        /// </summary>
        /// <param name="index"></param>
        public void SetLocalPbSiteIndex(int index)
        {
            // Does not redraw; the new row shows on the next render.
            LocalPbSiteIndex = index;
        }
        /// <summary>
        /// 設定轉檔進度
        /// </summary>
        /// <param name="value"></param>
        public void SetExportProgress(int value)
        {
            // Does not redraw; the caller must trigger a render to show the new percentage.
            archiveProgress = value;
        }
        /// <summary>
        /// 初始化 Archive 範圍 以及縮放倍率後的位置
        /// </summary>
        private void InitArchiveRange(bool bSetLimit = true)
        {
            // DesiredSize carries no position, so rect.Left is 0 and rect.Right equals the width.
            Rect rect = new Rect(this.AdornedElement.DesiredSize);

            // Left track edge; example at zoom 1: 0 + 80 + 5 + 9 = 94.
            double _tempArchiveStartTime_X = rect.Left + CAMERA_TITLE_BORDER + alignmentBorderOffset_Left + LeftDrawOffset;
            _archiveStartTime_X = _tempArchiveStartTime_X;
            // Right track edge; example at zoom 1 with width 1000: 1000 - 5 - 2 = 993, so
            // archiveLine_Width becomes 899.
            _archiveEndTime_X = rect.Right - alignmentBorderOffset_Right - RightDrawOffset;

            // With either time at -1 the band spans the full track and neither archiveLine_Width
            // nor the limit coordinates change.
            if ((_archiveStartTime != -1) && (_archiveEndTime != -1))
            {
                archiveLine_Width = _archiveEndTime_X - _archiveStartTime_X;

                // 計算Archive Bar 座標位置 (html5 24Hour 需照座標)  
                if (_zoomRatio == 1)
                {
                    // Zoom 1 treats times as seconds of the day over 86399; example: 43200 maps to
                    // about 94 + 0.5 × 899, roughly 543.5. Both lines use the saved left edge, so
                    // their order does not matter.
                    _archiveEndTime_X = _tempArchiveStartTime_X + (_archiveEndTime / PB_SLIDER_SECONDS) * archiveLine_Width;
                    _archiveStartTime_X = _tempArchiveStartTime_X + (_archiveStartTime / PB_SLIDER_SECONDS) * archiveLine_Width;
                }
                else
                {
                    // 計算Archive Bar 座標位置
                    double pixelForSec = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
                    // Other zooms place a time by its share of the drawing range; example: range
                    // 3600 to 7200, time 4500 sits a quarter of the way along.
                    _archiveEndTime_X = _tempArchiveStartTime_X + ((_archiveEndTime - _drawingRange.GetStartTime()) / pixelForSec) * archiveLine_Width;
                    _archiveStartTime_X = _tempArchiveStartTime_X + ((_archiveStartTime - _drawingRange.GetStartTime()) / pixelForSec) * archiveLine_Width;
                }
            }
            else
            {
                return;
            }

            // 時間軸可輸出範圍
            if (bSetLimit)
            {
                // Limits use the drawing-range mapping even at zoom 1.
                if ((archiveMinTime != -1) && (archiveMaxTime != -1))
                {
                    double pixelForSec = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
                    archiveMinTime_X = _tempArchiveStartTime_X + ((archiveMinTime - _drawingRange.GetStartTime()) / pixelForSec) * archiveLine_Width;
                    archiveMaxTime_X = _tempArchiveStartTime_X + ((archiveMaxTime - _drawingRange.GetStartTime()) / pixelForSec) * archiveLine_Width;
                }
            }
        }
        /// <summary>
        /// 改變可輸出時間上下限
        /// </summary>
        /// <param name="range"></param>
        public void ResetLimitRange(Time range)
        {
            // Only stores the times; their coordinates change when InitArchiveRange next runs with
            // bSetLimit true, such as through RefreshArchiveTime with true.
            archiveMinTime = range.GetStartTime();
            archiveMaxTime = range.GetEndTime();
        }
        /// <summary>
        /// 改變Archive大小
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        public void RefreshArchiveTime(double startTime, double endTime, bool bSetLimit = false)
        {
             // Remaps the new times, recomputes the overflow flags by the constructor's rule and
             // redraws; drag offsets are left as they are.
             _archiveStartTime = startTime;
            _archiveEndTime = endTime;

            InitArchiveRange(bSetLimit);

             bIsLeftBarOverDrawingRange = false;
            bIsRightBarOverDrawingRange = false;

            if (_archiveStartTime < _drawingRange.GetStartTime())
            {
                bIsLeftBarOverDrawingRange = true;
            }
            else if (_archiveEndTime > _drawingRange.GetEndTime())
            {
                bIsRightBarOverDrawingRange = true;
            }

            this.InvalidateVisual(); // 畫面循環
        }
        /// <summary>
        /// 正在轉檔中 進度條Visibility要開啟
        /// </summary>
        /// <param name="b"></param>
        public void SetIsArchiving(bool b)
        {
            // While true the press, move and release handlers return at once; no redraw is
            // triggered here.
            bArchiving = b;
        }
    }
}
