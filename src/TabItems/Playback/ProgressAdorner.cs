/*
 * Draws a half-transparent chartreuse bar over the adorned element, its width the export
 * percentage of the element's desired width, only while archiving is flagged. Neither setter
 * redraws, so a caller must cause a render for a new flag or percentage to show.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace VMS.TabItems.Playback
{
    /// <summary>
    /// 游標下自動匯出的Progress bar
    /// </summary>
    public class ProgressAdorner : Adorner
    {
        private int archiveProgress;
        private bool bArchiving;
      
        public ProgressAdorner(UIElement element) : base(element)
        {
            // Forces layout so DesiredSize is current.
            element.UpdateLayout();
        }

        #region Adorner 事件處理

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (!bArchiving)
                return;

            Rect rect = new Rect(this.AdornedElement.DesiredSize);
            SolidColorBrush KB_BackgroundBrush3 = new SolidColorBrush(Colors.Chartreuse);
            KB_BackgroundBrush3.Opacity = 0.5;

            // Example: progress 40 on a 200 px element gives an 80 px bar; values above 100 draw
            // past the element's width.
            double progressPercentage = (archiveProgress / (double)100);
            Rect progressRect = new Rect(rect.X, rect.Y, rect.Width * progressPercentage, rect.Height);

            if (bArchiving)
            {
                dc.DrawRectangle(KB_BackgroundBrush3, null, progressRect);
            }

        }

        #endregion

        /// <summary>
        /// 轉檔中 要開啟Visibility
        /// </summary>
        /// <param name="b"></param>
        public void SetIsArchiving(bool b)
        {
            bArchiving = b;
        }
        /// <summary>
        /// 設定轉檔進度
        /// </summary>
        /// <param name="value"></param>
        public void SetExportProgress(int value)
        {
            archiveProgress = value;
        }
    }
}
