/*
 * Canvas that reports as its desired size the far corner reached by any child, so a window sized
 * to content encloses every positioned child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.DragDrop
{
	internal class DragDropCanvas : Canvas
	{
		protected override Size MeasureOverride( Size availableSize )
		{
			Size size = new Size();

			foreach( UIElement child in this.Children )
			{
				// Measuring each child at infinite size yields its natural size, which is placed
				// at its Canvas.Left/Top and passed through its render transform. A 100×40 child
				// at (230,110) needs at least 330×150.
				child.Measure( new Size( double.PositiveInfinity, double.PositiveInfinity ) );

				Rect bounds = new Rect( new Point( Canvas.GetLeft( child ), Canvas.GetTop( child ) ), child.DesiredSize );

				// Take into account render transformation on child (i.e. ScaleTransform, Skew, etc)
				Rect transformedBounds = child.RenderTransform.TransformBounds( bounds );

				size.Width = Math.Max( size.Width, transformedBounds.Right );
				size.Height = Math.Max( size.Height, transformedBounds.Bottom );
			}

			return size;
		}
	}
}
