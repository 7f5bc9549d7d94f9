/*
 * Describes one named split layout of a display grid: its column and row counts, a list of span
 * rectangles, and the browse-display indexes and flags kept with it. There are four constructors:
 * a default "Auto" layout, a named empty layout, a fully specified layout, and a copy of another
 * instance. The last two give the new object its own span list.
 */
using System.Collections.Generic;
using System.Windows;

namespace VMS.CustomizeUtility.DisplayGrid
{
    public class SplitSpan
    {
        public int? BrowseDC_idx { get; set; }
        public int? preBrowseIdx { get; set; }
        public bool HasBrowseDisplay { get; set; }  //  示波小窗
        public int? PreviousDisplayContent { get; set; }   //  局限示波小窗，避免干擾音波圖顯示
        public string name { get; set; }
        public int column { get; set; }
        public int row { get; set; }
        public List<Rect> span { get; set; }

        public SplitSpan()
        {
            name = "Auto";
            column = 0;
            row = 0;
            span = null;
            BrowseDC_idx = null;
            preBrowseIdx = null;
            HasBrowseDisplay = false;
            PreviousDisplayContent = null;
        }
        public SplitSpan(string name)
        {
            this.name = name;
            this.column = 0;
            this.row = 0;
            this.span = null;
            BrowseDC_idx = null;
            preBrowseIdx = null;
            HasBrowseDisplay = false;
            PreviousDisplayContent = null;
        }

        public SplitSpan(string name,int column,int row,List<Rect> span, int? bidx, int? pidx,bool hasbrowse, int? preDC)
        {
            this.name = name;
            this.column = column;
            this.row = row;
            // Copies the caller's list into a new one, so later adds or removes on that list leave
            // this layout unchanged; Rect is a struct, so the rectangles are copied as well.
            this.span = span == null ? null : new List<Rect>(span);
            BrowseDC_idx = bidx;
            preBrowseIdx = pidx;
            HasBrowseDisplay = hasbrowse;
            PreviousDisplayContent = preDC;
        }

        public SplitSpan(SplitSpan other)
        {
            name = other.name;
            column = other.column;
            row = other.row;
            // Same copying rule as the full constructor, so the copy and the original never share
            // one span list.
            span = other.span == null ? null : new List<Rect>(other.span);
            BrowseDC_idx = other.BrowseDC_idx;
            preBrowseIdx = other.preBrowseIdx;
            HasBrowseDisplay = other.HasBrowseDisplay;
            PreviousDisplayContent = other.PreviousDisplayContent;
        }
    }
}
