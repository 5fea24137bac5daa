using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.DragDrop
{
	/// <summary>
	/// Runs one drag at a time. PrepareDrag arms a drag on a mouse press; the drag starts once the
	/// mouse leaves the drag zone (DragDropHelper) and DragStarting was not cancelled. While it runs,
	/// the drop target under the mouse is the nearest IDropTarget up the tree of the hit element;
	/// releasing the button drops on it when it accepts the element, losing the mouse capture aborts.
	/// </summary>
	public static class DragDropManager
	{
		private static DragDropContext s_pendingContext;
		private static FrameworkElement s_pendingElement;
		private static Point s_initialPosition;

		public static DragDropContext CurrentDragDropContext
		{
			get;
			private set;
		}

		public static bool IsDragActive
		{
			get;
			private set;
		}

		/// <summary>
		/// The drop target under the mouse during the current drag; null over no target.
		/// </summary>
		internal static IDropTarget DraggedOverReference
		{
			get;
			private set;
		}

		public static void PrepareDrag( DragDropContext dragContext, MouseButtonEventArgs e )
		{
			if( dragContext == null )
				throw new ArgumentNullException( "dragContext" );

			if( DragDropManager.IsDragActive )
				return;

			DragDropManager.ClearPendingDrag();

			FrameworkElement element = dragContext.DraggedElement;
			if( element == null )
				return;

			s_pendingContext = dragContext;
			s_pendingElement = element;
			s_initialPosition = e.GetPosition( null );
			dragContext.MouseOffset = e.GetPosition( element );

			element.PreviewMouseMove += DragDropManager.OnPreviewMouseMove;
			element.PreviewMouseLeftButtonUp += DragDropManager.OnPreviewMouseLeftButtonUp;
			element.LostMouseCapture += DragDropManager.OnLostMouseCapture;
		}

		private static void OnPreviewMouseMove( object sender, MouseEventArgs e )
		{
			DragDropContext dragContext = s_pendingContext;
			if( dragContext == null )
				return;

			if( !DragDropManager.IsDragActive )
			{
				if( e.LeftButton != MouseButtonState.Pressed )
				{
					DragDropManager.ClearPendingDrag();
					return;
				}

				if( !DragDropHelper.IsMouseMoveDrag( s_initialPosition, e.GetPosition( null ) ) )
					return;

				DragDropCancelEventArgs startingArgs = new DragDropCancelEventArgs( dragContext );
				dragContext.OnDragStarting( startingArgs );

				if( startingArgs.Cancel )
				{
					DragDropManager.ClearPendingDrag();
					return;
				}

				DragDropManager.IsDragActive = true;
				DragDropManager.CurrentDragDropContext = dragContext;
				dragContext.LastMouseMoveEventArgs = e;
				dragContext.FreezeDragContext();

				DragDropAdornerManager.PrepareAdorner( dragContext, e );
				dragContext.OnDragStarted();
			}

			dragContext.LastMouseMoveEventArgs = e;
			DragDropAdornerManager.OnAdornedElementMouseMove( e );
			DragDropManager.UpdateDropTarget( dragContext, e );
			dragContext.OnDragMove( new DragDropMoveEventArgs( dragContext ) );

			e.Handled = true;
		}

		private static void OnPreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			DragDropContext dragContext = s_pendingContext;

			if( ( dragContext != null ) && DragDropManager.IsDragActive )
			{
				IDropTarget target = DragDropManager.DraggedOverReference;

				if( ( target != null ) && target.CanDropElement( dragContext ) )
				{
					target.Drop( dragContext );
				}
				else if( target != null )
				{
					target.DragLeave( dragContext );
				}

				DragDropManager.EndDrag();
				dragContext.OnDragCompleted( new DragDropEventArgs( dragContext ) );
				e.Handled = true;
				return;
			}

			DragDropManager.ClearPendingDrag();
		}

		private static void OnLostMouseCapture( object sender, MouseEventArgs e )
		{
			DragDropContext dragContext = s_pendingContext;
			if( ( dragContext == null ) || !DragDropManager.IsDragActive )
				return;

			// The element loses the capture when the drag ends normally too; only a drag still
			// running is aborted.
			IDropTarget target = DragDropManager.DraggedOverReference;
			if( target != null )
				target.DragLeave( dragContext );

			DragDropManager.EndDrag();
			dragContext.OnDragAborted( new DragDropEventArgs( dragContext ) );
		}

		private static void UpdateDropTarget( DragDropContext dragContext, MouseEventArgs e )
		{
			IDropTarget newTarget = DragDropManager.FindDropTarget( dragContext, e );
			IDropTarget oldTarget = DragDropManager.DraggedOverReference;

			if( newTarget != oldTarget )
			{
				if( oldTarget != null )
					oldTarget.DragLeave( dragContext );

				DragDropManager.DraggedOverReference = newTarget;

				if( newTarget != null )
					newTarget.DragEnter( dragContext );
			}

			if( newTarget != null )
			{
				newTarget.DragOver( dragContext, e.GetPosition( newTarget as IInputElement ) );
			}
		}

		/// <summary>
		/// The nearest IDropTarget up the visual tree from the element under the mouse, other than
		/// the dragged element.
		/// </summary>
		private static IDropTarget FindDropTarget( DragDropContext dragContext, MouseEventArgs e )
		{
			FrameworkElement draggedElement = dragContext.DraggedElement;
			Window window = Window.GetWindow( draggedElement );
			if( window == null )
				return null;

			IDropTarget result = null;
			Point position = e.GetPosition( window );

			VisualTreeHelper.HitTest(
				window,
				candidate =>
				{
					// The dragged element and its drag image never count as targets.
					UIElement element = candidate as UIElement;
					if( ( element != null ) && !element.IsHitTestVisible )
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

					return ( candidate == draggedElement ) ? HitTestFilterBehavior.ContinueSkipSelfAndChildren : HitTestFilterBehavior.Continue;
				},
				hit =>
				{
					for( DependencyObject current = hit.VisualHit; current != null; current = VisualTreeHelper.GetParent( current ) )
					{
						IDropTarget target = current as IDropTarget;
						if( ( target != null ) && ( target != draggedElement ) )
						{
							result = target;
							return HitTestResultBehavior.Stop;
						}
					}

					return HitTestResultBehavior.Continue;
				},
				new PointHitTestParameters( position ) );

			return result;
		}

		private static void EndDrag()
		{
			DragDropManager.IsDragActive = false;
			DragDropManager.DraggedOverReference = null;
			DragDropManager.CurrentDragDropContext = null;

			DragDropManager.ClearPendingDrag();
			DragDropAdornerManager.HideAdorner();
		}

		private static void ClearPendingDrag()
		{
			if( s_pendingElement != null )
			{
				s_pendingElement.PreviewMouseMove -= DragDropManager.OnPreviewMouseMove;
				s_pendingElement.PreviewMouseLeftButtonUp -= DragDropManager.OnPreviewMouseLeftButtonUp;
				s_pendingElement.LostMouseCapture -= DragDropManager.OnLostMouseCapture;
			}

			s_pendingElement = null;
			s_pendingContext = null;
		}
	}
}
