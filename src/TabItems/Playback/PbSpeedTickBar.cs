/*
 * Writes a speed label under each tick, 1x through 32x from Minimum onward, leaving later ticks
 * blank, then lets TickBar draw the ticks.
 */
namespace VMS.TabItems.Playback
{
	using System;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Globalization;

	public class PbSpeedTickBar : TickBar
	{
		protected override void OnRender( DrawingContext dc )
		{
			string[] strArr = { "1x", "2x", "4x", "8x", "16x", "32x" };
			Size size = new Size( this.ActualWidth, this.ActualHeight );

			double range = Maximum - Minimum;
			double padding = this.ReservedSpace * 0.5;
			FormattedText text;
			size.Width -= this.ReservedSpace;
			// Pixels per tick step across the width left after ReservedSpace.
			double tickSize = size.Width * this.TickFrequency / ( Maximum - Minimum );
			int i = 0;

			for( double d = 0; d <= range; d += TickFrequency )
			{
				String str;
				try { str = strArr[i]; }
				catch( IndexOutOfRangeException ) { str = ""; }

				text = new FormattedText( str, CultureInfo.GetCultureInfo( "en-us" ), FlowDirection.LeftToRight,
											new Typeface( "Verdana" ), 8, Brushes.Black );

				// Centres each label on its tick. Example: width 110, ReservedSpace 10, range 5,
				// frequency 1 puts tick 2 at 20 * 2 + 5 = 45.
				dc.DrawText( text, new Point( tickSize * d + padding - ( text.Width / 2 ), 4 ) );

				i++;
			}
			base.OnRender( dc );
		}
	}
}
