/*
 * Draws each time span in a list as a 4-pixel horizontal bar near the top of an adorned slider,
 * yellow for PbType.Playback and red otherwise. OnRender picks one of three layouts by alignment.
 * Each layout clips every span to the drawing range. It then maps seconds to pixels by dividing by
 * PB_SLIDER_SECONDS and scaling by the zoom ratio and a bar length taken from the adorned
 * element's DesiredSize. The fields are set only in the constructor.
 */
namespace VMS.TabItems.Playback
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Media;

	public class PbSliderAdorner : Adorner
	{
		/// <summary>
		/// Seconds divisor for every time-to-pixel mapping; at zoom 1 in the left layout, a time of
		/// this value lands at the far end of the bar.
		/// </summary>
		private const int PB_SLIDER_SECONDS = 86399;
		private PbType _pbType;
		private AlignmentType _alignmentType;
		private int _zoomRatio;
		/// <summary>
		/// Window of seconds that is drawn; spans wholly outside it are skipped and partial ones
		/// are clamped to it.
		/// </summary>
		private Time _drawingRange;

		/// <summary>
		/// Replaced by the constructor's argument, which may be null; OnRender treats null as
		/// nothing to draw.
		/// </summary>
		private List<Time> _listTime = new List<Time>();

		public PbSliderAdorner( UIElement adornedElement, PbType pbType, List<Time> listTime, Time drawingRange, AlignmentType alignmentType, int zoomRatio )
			: base( adornedElement )
		{
			_pbType = pbType;
			_listTime = listTime;
			_drawingRange = drawingRange;
			_alignmentType = alignmentType;
			_zoomRatio = zoomRatio;
		}

		protected override void OnRender( DrawingContext dc )
		{
			// A null list draws nothing; an empty list just runs no loop iterations.
			if( null == _listTime )
			{
				// 검색기록 없음
				return;
			}

			switch( _alignmentType )
			{
				case AlignmentType.Left:
					RenderAlignLeft( dc );
					break;
				case AlignmentType.Right:
					RenderAlignRight( dc );
					break;
				case AlignmentType.Center:
					RenderAlignCenter( dc );
					break;
				// An unknown alignment draws nothing.
				default:
					return;
			}
		}

		// 좌측으로 정렬 된 경우
		// 3배속부터는 end지점의 확대/축소 모드
		private void RenderAlignLeft( DrawingContext dc )
		{
			SolidColorBrush brush;
			Pen pen;

			Rect rect = new Rect( AdornedElement.DesiredSize );

			if( PbType.Playback == _pbType )
			{
				brush = new SolidColorBrush( Colors.Yellow );
			}
			else
			{
				brush = new SolidColorBrush( Colors.Red );
			}

			brush.Opacity = 1;
			pen = new Pen( brush, 4 );

			double pbSliderStart = rect.Left + 5.0;
			double pbSliderEnd;

			// At zoom 1 both ends keep a 5-pixel margin; any other zoom lets the bar run to the
			// right edge. Example: a width of 1000 gives a 990-pixel bar at zoom 1 and a 995-pixel
			// bar at zoom 2.
			if( 1 == _zoomRatio )
			{
				pbSliderEnd = rect.Right - 5.0;
			}
			else
			{
				pbSliderEnd = rect.Right;
			}

			double pbSliderLength = pbSliderEnd - pbSliderStart;

			double centerY = rect.Top + 10;

			for( int i = 0; i < _listTime.Count; ++i )
			{
				double searchStartTime = _listTime[i].GetStartTime();
				double searchEndTime = _listTime[i].GetEndTime();

				// The comparisons are strict, so a span that only touches the range boundary is
				// kept and clamped to a zero-length line.
				if( searchStartTime > _drawingRange.GetEndTime() ||
					searchEndTime < _drawingRange.GetStartTime() )
				{
					continue;
				}

				if( searchStartTime < _drawingRange.GetStartTime() )
				{
					searchStartTime = _drawingRange.GetStartTime();
				}
				if( searchEndTime > _drawingRange.GetEndTime() )
				{
					searchEndTime = _drawingRange.GetEndTime();
				}

				// The offset from the left margin grows with absolute seconds times zoom. Example
				// at zoom 1 with a 990-pixel bar: 43200 s gives 5 + 43200 / 86399 * 990 ≈ 500.
				double pbStart = pbSliderStart + ( searchStartTime * _zoomRatio ) / PB_SLIDER_SECONDS * pbSliderLength;
				double pbLineTime = ( ( searchEndTime - searchStartTime ) * _zoomRatio );
				double pbLineLength = pbLineTime / PB_SLIDER_SECONDS * pbSliderLength;

				if( PbType.Playback == _pbType )
				{
					Point startPoint = new Point( pbStart, centerY );
					Point endPoint = new Point( pbStart + pbLineLength, centerY );

					dc.DrawLine( pen, startPoint, endPoint );
				}
				else
				{
					Point startPoint = new Point( pbStart, centerY );
					Point endPoint = new Point( pbStart + pbLineLength, centerY );

					dc.DrawLine( pen, startPoint, endPoint );
				}
			}
		}

		// 우측으로 정렬 된 경우
		// 3배속부터는 start지점의 확대/축소 모드
		private void RenderAlignRight( DrawingContext dc )
		{
			SolidColorBrush brush;
			Pen pen;

			Rect rect = new Rect( AdornedElement.DesiredSize );

			if( PbType.Playback == _pbType )
			{
				brush = new SolidColorBrush( Colors.Yellow );
			}
			else
			{
				brush = new SolidColorBrush( Colors.Red );
			}

			brush.Opacity = 1;
			pen = new Pen( brush, 4 );

			double pbSliderStart = rect.Left;
			double pbSliderEnd = rect.Right - 5.0;
			double pbSliderLength = pbSliderEnd - pbSliderStart;

			double centerY = rect.Top + 10;

			for( int i = 0; i < _listTime.Count; ++i )
			{
				double searchStartTime = _listTime[i].GetStartTime();
				double searchEndTime = _listTime[i].GetEndTime();

				if( searchStartTime > _drawingRange.GetEndTime() ||
					searchEndTime < _drawingRange.GetStartTime() )
				{
					continue;
				}

				if( searchStartTime < _drawingRange.GetStartTime() )
				{
					searchStartTime = _drawingRange.GetStartTime();
				}
				if( searchEndTime > _drawingRange.GetEndTime() )
				{
					searchEndTime = _drawingRange.GetEndTime();
				}

				double searchTotalTime = rect.Width * _zoomRatio;
				// The anchor is the span's end, measured back from a right edge at width times
				// zoom minus 5, and the line is then drawn leftward by its length. Example at zoom
				// 1 and width 1000: an end of 86399 s puts pbStart at 995.
				double pbStart = searchTotalTime - 5.0 - ( ( PB_SLIDER_SECONDS - searchEndTime ) * _zoomRatio ) / PB_SLIDER_SECONDS * pbSliderLength;
				double pbLineTime = ( ( searchEndTime - searchStartTime ) * _zoomRatio );
				double pbLineLength = pbLineTime / PB_SLIDER_SECONDS * pbSliderLength;

				if( PbType.Playback == _pbType )
				{
					Point startPoint = new Point( pbStart, centerY );
					Point endPoint = new Point( pbStart - pbLineLength, centerY );

					dc.DrawLine( pen, startPoint, endPoint );
				}
				else
				{
					Point startPoint = new Point( pbStart, centerY );
					Point endPoint = new Point( pbStart - pbLineLength, centerY );

					dc.DrawLine( pen, startPoint, endPoint );
				}
			}
		}

		// 중앙으로 정렬 된 경우
		// 3배속부터는 가운데지점의 확대/축소 모드
		private void RenderAlignCenter( DrawingContext dc )
		{
			SolidColorBrush brush;
			Pen pen;

			Rect rect = new Rect( AdornedElement.DesiredSize );

			if( PbType.Playback == _pbType )
			{
				brush = new SolidColorBrush( Colors.Yellow );
			}
			else
			{
				brush = new SolidColorBrush( Colors.Red );
			}

			brush.Opacity = 1;
			pen = new Pen( brush, 4 );

			double pbSliderStart = rect.Left;
			double pbSliderEnd = rect.Right;
			double pbSliderLength = pbSliderEnd - pbSliderStart;

			double centerY = rect.Top + 10;

			for( int i = 0; i < _listTime.Count; ++i )
			{
				double searchStartTime = _listTime[i].GetStartTime();
				double searchEndTime = _listTime[i].GetEndTime();

				if( searchStartTime > _drawingRange.GetEndTime() ||
					searchEndTime < _drawingRange.GetStartTime() )
				{
					continue;
				}

				if( searchStartTime < _drawingRange.GetStartTime() )
				{
					searchStartTime = _drawingRange.GetStartTime();
				}
				if( searchEndTime > _drawingRange.GetEndTime() )
				{
					searchEndTime = _drawingRange.GetEndTime();
				}

				// The virtual width scales with zoom, and its midpoint is the reference point.
				double searchTotalTime = rect.Width * _zoomRatio;
				// The division by PB_SLIDER_SECONDS applies only to the bracketed difference: half
				// the visible seconds minus the span's offset from the range start. That result is
				// scaled by bar length and zoom and subtracted from the midpoint. Example at zoom
				// 1, width 1000, range starting at 0: a start of 0 gives 500 - 43199.5 / 86399 *
				// 1000 = 0.
				double pbStart = ( searchTotalTime / 2 ) - ( ( ( (double)PB_SLIDER_SECONDS / _zoomRatio ) / 2 ) - ( searchStartTime - _drawingRange.GetStartTime() ) ) / PB_SLIDER_SECONDS * pbSliderLength * _zoomRatio;
				double pbLineTime = ( ( searchEndTime - searchStartTime ) * _zoomRatio );
				// Length is duration times zoom over PB_SLIDER_SECONDS times the full width.
				double pbLineLength = pbLineTime / PB_SLIDER_SECONDS * pbSliderLength;

				if( PbType.Playback == _pbType )
				{
					Point startPoint = new Point( pbStart, centerY );
					Point endPoint = new Point( pbStart + pbLineLength, centerY );

					dc.DrawLine( pen, startPoint, endPoint );
				}
				else
				{
					Point startPoint = new Point( pbStart, centerY );
					Point endPoint = new Point( pbStart + pbLineLength, centerY );

					dc.DrawLine( pen, startPoint, endPoint );
				}
			}
		}
	}
}
