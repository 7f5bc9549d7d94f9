/*
 * Draws a marker to the right of a scroll viewer for one list row. If the row lies fully inside
 * the viewport, a left-pointing arrow is drawn beside it. If a selected container exists and the
 * row is scrolled out of view, an up or down triangle is drawn at the top or bottom edge instead.
 * The constructor captures the row index, the list box and a row height taken from the selected
 * item's container. OnRender recomputes the visible row range from the current scroll offset on
 * each render and dispatches to the arrow code or to one of the two edge triangles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VMS.TabItems.Record
{
    /// <summary>
    /// 装饰垂直滚动画布元素.
    /// </summary>
    public class TemplateAdorner : Adorner
    {
        private ScrollViewer SC;
        private ListBox LB;
        private ListBoxItem item;

        private SolidColorBrush fillColor = null;
		//	index: 装饰器绘制位置.
        private int _drawIndex;

		//	itemHeight: listboxItem项高度.
        private double _itemHeight = 20.0;

        public TemplateAdorner(UIElement adornedElement, int index, ListBox listBox)
            : base(adornedElement)
        {
            _drawIndex = index;
            if (index % 2 == 0)
            {
                fillColor = new SolidColorBrush(Colors.DimGray);
            }
            else
            {
                fillColor = new SolidColorBrush(Colors.DimGray);
            }
            LB = listBox;
            // ContainerFromItem gives null when nothing is selected or no container has been
            // generated for the selection; the height then stays at its 20.0 default.
            item = (ListBoxItem)LB.ItemContainerGenerator.ContainerFromItem(LB.SelectedItem);
            if (item != null)
            {
                // Every row is assumed to have this same height, since all position math below
                // multiplies row indices by it.
                _itemHeight = item.ActualHeight;
            }

            // The cast throws if the adorned element is not a ScrollViewer.
            SC = (ScrollViewer)adornedElement;
        }

        protected override void OnRender(DrawingContext dc)
        {
            double sliderHeight = SC.ContentVerticalOffset;
            double canvasHeight = SC.ActualHeight;

            // These are the first and last fully visible rows: offset 30, viewport 100, height 20
            // gives start ceil(1.5)=2 and end floor(130/20)-1=5, because row 6 spans 120–140 and
            // overruns 130.
            int startIndex = (int)Math.Ceiling(sliderHeight / _itemHeight);
            int endIndex = (int)(Math.Floor((sliderHeight + canvasHeight) / _itemHeight)) - 1;

            // Without a selected container the out-of-view test is skipped, and the arrow is drawn
            // at its computed y even when that falls outside the viewport.
            if (item != null)
            {
                if (_drawIndex < startIndex)
                {
                    DrawUpTriangle(dc);
                    return;
                }
                if (_drawIndex > endIndex)
                {
                    DrawDownTriangle(dc);
                    return;
                }
            }

            double x = AdornedElement.RenderSize.Width + 5;
            // With offset 30, height 20 and index 3: (3-2)*20 - 10 + 1.5 = 11.5, and the
            // correction below adds 20 to give 31.5, matching the row's viewport top of 60-30=30
            // plus the 1.5 inset.
            double y = (_drawIndex - startIndex) * _itemHeight - sliderHeight % _itemHeight + 1.5;

            // 偏差补正.
            if ((sliderHeight % _itemHeight) != 0)
            {
                y += _itemHeight;
            }

            // 绘制箭头.
            Geometry backgroundGeoMetry = null;
            double xt = _itemHeight / 2.0 + x;
            // The tip sits at mid-row on x and the base is a vertical edge half a row to the
            // right, so the arrow points left toward the list.
            PathFigure backgroundSegment = new PathFigure(new Point(x, (_itemHeight) / 2.0 + y), new LineSegment[]
            {
                new LineSegment(new Point(xt,y),true),
                new LineSegment(new Point(xt,(_itemHeight +y)),true)
            }, true);

            backgroundGeoMetry = new PathGeometry(new PathFigure[] { backgroundSegment });
            dc.DrawGeometry(fillColor, null, backgroundGeoMetry);

            // The outline retraces the three edges of the filled figure.
            Pen PenTri = new Pen(Brushes.DimGray, 1);
            dc.DrawLine(PenTri, new Point(x, (_itemHeight) / 2.0 + y), new Point(xt, y));
            dc.DrawLine(PenTri, new Point(xt, y), new Point(xt, (_itemHeight + y)));
            dc.DrawLine(PenTri, new Point(xt, (_itemHeight + y)), new Point(x, (_itemHeight) / 2.0 + y));
        }


        private void DrawUpTriangle(DrawingContext dc)
        {
            double aWidth = AdornedElement.RenderSize.Width;
            // A Rect built from a Size starts at the origin, so Top is 0 and y equals one row
            // height.
            Rect rect = new Rect(AdornedElement.DesiredSize);
            double y = rect.Top + _itemHeight;
            double xt = _itemHeight + aWidth - 6;

            // The apex x, xt - h/2 + 4, always equals the base midpoint w + h/2 - 2, so the
            // triangle is isosceles. For width 200 and height 20, the base runs 202–214 at y=20
            // and the apex is (208, 5).
            PathFigure backgroundSegment = new PathFigure(new Point(aWidth + 2, y), new LineSegment[]
            {
                new LineSegment(new Point(xt,y),true),
                new LineSegment(new Point(xt-(_itemHeight/2.0)+4,y-_itemHeight+5),true)
            }, true);

            Geometry backgroundGeoMetry = new PathGeometry(new PathFigure[] { backgroundSegment });
            dc.DrawGeometry(fillColor, null, backgroundGeoMetry);

            Pen PenTri = new Pen(Brushes.Black, 1);
            dc.DrawLine(PenTri, new Point(aWidth + 2, y), new Point(xt, y));
            dc.DrawLine(PenTri, new Point(aWidth + 2, y), new Point(xt - (_itemHeight / 2.0) + 4, y - _itemHeight + 5));
            dc.DrawLine(PenTri, new Point(xt, y), new Point(xt - (_itemHeight / 2.0) + 4, y - _itemHeight + 5));
        }

        private void DrawDownTriangle(DrawingContext dc)
        {
            double aWidth = AdornedElement.RenderSize.Width;
            Rect rect = new Rect(AdornedElement.DesiredSize);
            // This mirrors the up triangle against the bottom of the desired height, with the apex
            // h-5 below the base.
            double y = rect.Bottom - _itemHeight;
            double xt = _itemHeight + aWidth - 6;

            PathFigure backgroundSegment = new PathFigure(new Point(aWidth + 2, y), new LineSegment[]
            {
                new LineSegment(new Point(xt,y),true),
                new LineSegment(new Point(xt-(_itemHeight/2.0)+4,_itemHeight+y-5),true)
            }, true);

            Geometry backgroundGeoMetry = new PathGeometry(new PathFigure[] { backgroundSegment });
            dc.DrawGeometry(fillColor, null, backgroundGeoMetry);

            Pen PenTri = new Pen(Brushes.Black, 1);
            dc.DrawLine(PenTri, new Point(aWidth + 2, y), new Point(xt, y));
            dc.DrawLine(PenTri, new Point(aWidth + 2, y), new Point(xt - (_itemHeight / 2.0) + 4, _itemHeight + y - 5));
            dc.DrawLine(PenTri, new Point(xt, y), new Point(xt - (_itemHeight / 2.0) + 4, _itemHeight + y - 5));
        }
    }
}
