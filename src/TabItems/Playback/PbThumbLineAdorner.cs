/*
 * Draws a draggable vertical dark gray line over a Slider at a stored thumb time, and moves the
 * slider when the line is dragged. OnRender picks an alignment layout that sets min_X, max_X and
 * pbSliderLength, then places the line from the thumb time plus the current drag offset. The mouse
 * handlers share those fields. Mouse down captures the mouse and records the start X, mouse move
 * turns the pixel offset into a slider value and redraws, and mouse up commits the slider value as
 * the new thumb time. Drag start and completion are forwarded to the remote or local playback
 * panel according to the current mode.
 */
namespace VMS.TabItems.Playback
{
	using System;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	// 컨트롤 마우스 클릭 시 Thumb이 이동하는 만큼 ThumbLine도 이동 시키지 위해 ThumbLine을 Adorner로 생성하여 위치 조절

	public class PbThumbLineAdorner : Adorner
	{
		private static int MAIN_WINDOW_WIDTH = 1024;				// 기본 메인화면 화면 폭 1024
		private static int MAX_ZOOM_RATIO = (int)( Math.Pow( 2, 7 ) );	// 128

		private AlignmentType _alignmentType;
		private Time _drawingRange;
		private int _zoomRatio;
		/// <summary>
		/// Slider value, in seconds, where the line rests; the drag offset is measured from it, and
		/// mouse up replaces it with the slider's value.
		/// </summary>
		private double _thumbTime;

		private double _thumbLine_Width = 2.0;			// ThumbLine 두께
		private double _thumbLine_Length;				// ThumbLine 길이

		private double preMousePos_X;
		private bool bMouseDown = false;
		private bool bRedrawThumbLine = true;			// Adorner를 refresh 할 지 체크
		private double offset_X;						// Thumb의 움직인 거리
		private double min_X;							// Pb 바의 시작 지점(0:00:00)
		private double max_X;							// Pb 바의 마지막 지점(23:59:59)
		private double start_X;							// Pb 바에서 24시간의 절반
		private double pbSliderLength;					// Pb 바의 전체 길이

		private Slider PbSlider;

		public PbThumbLineAdorner( UIElement adornedElement, Time drawingRange, AlignmentType alignmentType, int zoomRatio, double thumbTime, double thumbLine_Length )
			: base( adornedElement )
		{
			_drawingRange = drawingRange;
			_alignmentType = alignmentType;
			_zoomRatio = zoomRatio;
			_thumbTime = thumbTime;
			_thumbLine_Length = thumbLine_Length;

			// The adorned element must be a Slider; any other type throws InvalidCastException
			// here.
			PbSlider = (Slider)adornedElement;

			this.MouseDown += new MouseButtonEventHandler( ThumbLineAdorner_MouseDown );
			this.MouseMove += new MouseEventHandler( ThumbLineAdorner_MouseMove );
			this.MouseUp += new MouseButtonEventHandler( ThumbLineAdorner_MouseUp );
		}

		protected override void OnRender( DrawingContext dc )
		{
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
				default:
					return;
			}
		}

		private void RenderAlignLeft( DrawingContext dc )
		{
			SolidColorBrush solid, trans;
			Pen ppen, npen;
			Rect rect = new Rect( AdornedElement.DesiredSize );

			solid = new SolidColorBrush( Colors.DimGray );
			trans = new SolidColorBrush( Colors.White );
			trans.Opacity = 0;
			npen = new Pen( trans, _thumbLine_Width * 3 );	// 마우스로 드래그 할 때 선을 벗어나도 계속 드래그 될 수 있게 트랜건트 색상의 Pen생성
			solid.Opacity = 1;
			ppen = new Pen( solid, _thumbLine_Width );		// 실비고스을 라인

			min_X = rect.Left + 5;		// 0:00::00
			// The right end depends on zoom: a 5-pixel margin at 1, flush with the edge at 2, and
			// past the edge above 2.
			if( _zoomRatio == 1.0 )
			{
				max_X = rect.Right - 5;			// 23:59:59
			}
			// 2배속 일때
			else if( _zoomRatio == 2.0 )
			{
				max_X = rect.Right;
			}
			else
			{
				double widthDiffer = 2.5;
				// Adds 2.5 / 2^(i+1) for each zoom doubling past 4. Example: zoom 8 runs one pass,
				// giving 2.5 + 1.25 = 3.75 pixels past the right edge; zoom 4 runs none and stays
				// at 2.5.
				for( int i = 0; i < ( Math.Log( _zoomRatio, 2 ) - 2 ); ++i )
				{
					widthDiffer += 2.5 / Math.Pow( 2, i + 1 );
				}

				max_X = rect.Right + widthDiffer;	//23:59:59
			}

			pbSliderLength = max_X - min_X;
			double centerY = rect.Bottom - 3;
			double d1 = _thumbTime - _drawingRange.GetStartTime();
			double mv = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
			// The thumb time as a fraction of the drawing range, scaled to bar length and measured
			// from min_X.
			double xpos = d1 / mv * pbSliderLength;
			Point startPoint = new Point( min_X + xpos + offset_X, centerY );
			Point endPoint = new Point( min_X + xpos + offset_X, centerY + _thumbLine_Length );

			dc.DrawLine( npen, startPoint, endPoint );
			dc.DrawLine( ppen, startPoint, endPoint );
		}

		private void RenderAlignRight( DrawingContext dc )
		{
			SolidColorBrush solid, trans;
			Pen ppen, npen;
			Rect rect = new Rect( AdornedElement.DesiredSize );

			solid = new SolidColorBrush( Colors.DimGray );
			trans = new SolidColorBrush( Colors.White );
			trans.Opacity = 0;
			npen = new Pen( trans, _thumbLine_Width * 3 );
			solid.Opacity = 1;
			ppen = new Pen( solid, _thumbLine_Width );

			// This layout is anchored at the right end of a width scaled by zoom.
			max_X = rect.Right * _zoomRatio - 5;
			if( _zoomRatio == 2.0 )
			{
				min_X = rect.Right / _zoomRatio * 2;
			}
			else
			{
				double differWidth = System.Windows.Application.Current.MainWindow.ActualWidth - MAIN_WINDOW_WIDTH;
				// Shrinks with zoom and grows with how much wider than 1024 the main window is.
				// Example: zoom 1 and a 1024-wide window give 10, so with max_X = Right - 5, min_X
				// becomes 5.
				double refinedValue = ( 10.0 / _zoomRatio ) + ( differWidth / MAIN_WINDOW_WIDTH * 3 * _zoomRatio / MAX_ZOOM_RATIO );
				min_X = max_X - rect.Right + refinedValue;
			}

			pbSliderLength = max_X - min_X;
			double centerY = rect.Bottom - 3;
			double d1 = _drawingRange.GetEndTime() - _thumbTime;
			double mv = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
			// Distance is measured back from max_X by the time remaining to the range end.
			double xpos = d1 / mv * pbSliderLength;
			Point startPoint = new Point( max_X - xpos + offset_X, centerY );
			Point endPoint = new Point( max_X - xpos + offset_X, centerY + _thumbLine_Length );

			dc.DrawLine( npen, startPoint, endPoint );
			dc.DrawLine( ppen, startPoint, endPoint );
		}

		private void RenderAlignCenter( DrawingContext dc )
		{
			SolidColorBrush solid, trans;
			Pen ppen, npen;
			Rect rect = new Rect( AdornedElement.DesiredSize );

			solid = new SolidColorBrush( Colors.DimGray );
			trans = new SolidColorBrush( Colors.White );
			trans.Opacity = 0;
			npen = new Pen( trans, _thumbLine_Width * 3 );
			solid.Opacity = 1;
			ppen = new Pen( solid, _thumbLine_Width );

			// Centre of the zoom-scaled width; min_X ends up from the same formula used by the
			// right layout.
			start_X = rect.Right * _zoomRatio / 2;
			double width = ( rect.Right / _zoomRatio ) / 2;
			min_X = start_X - width;
			max_X = start_X + width;

			double differWidth = System.Windows.Application.Current.MainWindow.ActualWidth - MAIN_WINDOW_WIDTH;
			double refinedValue = ( 10.0 / _zoomRatio ) + ( differWidth / MAIN_WINDOW_WIDTH * 3 * _zoomRatio / MAX_ZOOM_RATIO );
			min_X = max_X - rect.Right + refinedValue;
			pbSliderLength = max_X - min_X;

			double centerY = rect.Bottom - 3;

			double middleTime = ( 3600 * 12 );
			// The offset is measured from 43200 seconds, so that time lands on start_X.
			double d1 = _thumbTime - middleTime;
			double mv = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
			double xpos = d1 / mv * pbSliderLength;

			// 3배속 이상은 화면이 확대 되려 왼쪽으로 이동 되어 보이기 때문에 보정 (예, 1x ~ 3x ~ 12x 간은 확대되는 기준 점도 중앙이였으나, 12x에서 이동하여 64질때까지 보이는 화면의 우측으로 기준 점 이동)
			if( _zoomRatio == 64 || _zoomRatio == 128 )
			{
				// Adds (window width - 1024) / 1024 pixels; for example, a 2048-wide window adds 1
				// pixel.
				start_X = start_X + ( System.Windows.Application.Current.MainWindow.ActualWidth - MAIN_WINDOW_WIDTH ) / MAIN_WINDOW_WIDTH;
			}

			Point startPoint = new Point( start_X + xpos + offset_X, centerY );
			Point endPoint = new Point( start_X + xpos + offset_X, centerY + _thumbLine_Length );

			dc.DrawLine( npen, startPoint, endPoint );
			dc.DrawLine( ppen, startPoint, endPoint );
		}

		private void ThumbLineAdorner_MouseDown( object sender, MouseEventArgs e )
		{
			// Thumb이 드래그 될 때 ThumbLine을 refresh 하지 않도록 한다.
			bRedrawThumbLine = false;

			preMousePos_X = Mouse.GetPosition( this ).X;
			bMouseDown = true;

			// Capture keeps move and up events coming to this adorner after the pointer leaves the
			// line.
			Mouse.Capture( this );

			// The panel for the current mode is told a drag began, with null sender and arguments.
			if( TabItemPlayback.Instance.currentPbMode == PbMode.RemotePbMode )
				RemotePbStackPanel.Instance.PbSlider_DragStarted( null, null );
			if( TabItemPlayback.Instance.currentPbMode == PbMode.LocalPbMode )
				LocalPbStackPanel.Instance.PbSlider_DragStarted( null, null );
		}

		private void ThumbLineAdorner_MouseMove( object sender, MouseEventArgs e )
		{
			if( bMouseDown == true )
			{
				// The offset is the total pointer travel since mouse down, not since the last
				// move.
				offset_X = Mouse.GetPosition( this ).X - preMousePos_X;

				double pbSliderTimeInterval = _drawingRange.GetEndTime() - _drawingRange.GetStartTime();
				// Pixels become seconds at the same scale used to draw. Example: a 990-pixel bar
				// over 86399 seconds turns 99 pixels into about 8640 seconds.
				double sliderMoveValue = ( _thumbTime ) + ( offset_X / pbSliderLength ) * pbSliderTimeInterval;
				PbSlider.Value = sliderMoveValue;


				// Recomputed from the value the slider actually kept, so when the slider limits
				// the value, the line stops with the thumb.
				offset_X = ( PbSlider.Value - _thumbTime ) / pbSliderTimeInterval * pbSliderLength;

				// Thumb와 ThumbLine의 위치 조정
				this.InvalidateVisual();
			}
		}

		private void ThumbLineAdorner_MouseUp( object sender, MouseEventArgs e )
		{
			// Cleared so the next render places the line at the new _thumbTime alone.
			offset_X = 0;
			bMouseDown = false;
			// 다시 ThumbLine을 refresh 하도록 허용
			bRedrawThumbLine = true;

			_thumbTime = PbSlider.Value;

			Mouse.Capture( null );

			// Completion goes to the same mode's panel that was told of the drag start.
			if( TabItemPlayback.Instance.currentPbMode == PbMode.RemotePbMode )
				RemotePbStackPanel.Instance.PbSlider_DragCompleted( null, null );
			if( TabItemPlayback.Instance.currentPbMode == PbMode.LocalPbMode )
				LocalPbStackPanel.Instance.PbSlider_DragCompleted( null, null );
		}

		// PbSlider에서 체크
		public bool IsRedrawThumbLine()
		{
			return bRedrawThumbLine;
		}

		// PbSlider에서 호출 (refresh가 필요시 false 로 변경)
		public void SetRedrawThumbLine( bool b )
		{
			// Mouse down sets this flag false and mouse up sets it true; this setter lets the
			// slider change it as well.
			bRedrawThumbLine = b;
		}
	}
}
