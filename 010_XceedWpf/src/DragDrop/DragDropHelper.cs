/*
 * Decides when pointer movement counts as a drag: the pointer must leave an 8×8 box centered on
 * the press point.
 */
using System;
using System.Windows;

namespace Xceed.Wpf.DragDrop
{
	class DragDropHelper
	{
		public readonly static Size DragSize = new Size( 4d, 4d );

		public static bool IsMouseMoveDrag( Point initialPosition, Point currentPosition )
		{
			Rect dragZone = new Rect( initialPosition.X - DragSize.Width, initialPosition.Y - DragSize.Height, DragSize.Width * 2, DragSize.Height * 2 );
			// Rect.Contains includes the edges: starting from (10,10), a point at (14,10) is not a
			// drag, but one at (14.5,10) is.
			return !dragZone.Contains( currentPosition );
		}
	}
}
