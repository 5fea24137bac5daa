/*
 * Shows a floating copy of the dragged element, and optionally its siblings, in a borderless
 * transparent window that follows the pointer during a drag, then fades it out and tears it down.
 * PrepareAdorner captures the mouse, builds the window and its canvas of content presenters, fades
 * them in and shows the window. OnAdornedElementMouseMove then shifts the window by each pointer
 * delta. HideAdorner releases capture and either starts a fade-out, whose completion clears the
 * popup, or clears it at once. All static entry points work through one lazily created instance
 * whose fields hold the state of the popup currently on screen, so PrepareAdorner must run before
 * moves and hides have anything to act on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Xceed.Wpf.Compatibility;

namespace Xceed.Wpf.DragDrop
{
	/// <summary>
	/// The public and internal static members forward to the single instance, so the context,
	/// window, captured element and last pointer position persist between calls within one drag.
	/// </summary>
	internal sealed class DragDropAdornerManager : DependencyObject
	{
		// Instance members
		#region Instance Members

		#region IsDraggedElementConfigurationPreservedCore Property

		private bool IsDraggedElementConfigurationPreservedCore { get; set; }

		#endregion

		#endregion

		// Static members
		#region Static Members

		private DragDropAdornerManager()
		{
			this.IsDraggedElementConfigurationPreservedCore = false;
		}

		/// <summary>
		/// Singleton instance of the class.
		/// </summary>
		public static DragDropAdornerManager Instance
		{
			get
			{
				// Created on first read and then reused for the life of the process; nothing
				// resets it.
				if( InstanceCache == null )
				{
					InstanceCache = new DragDropAdornerManager();
				}

				return InstanceCache;
			}
		}

		#region Dependency Properties

		#region DraggedElementImageSource (static internal readonly DependencyProperty)

		/// <summary>
		/// Set on every presenter built for the popup to an image made from its source element by
		/// CompatibilityUtils.CreateImageFrom, and cleared again in ClearDraggedPopup.
		/// </summary>
		internal static readonly DependencyProperty DraggedElementImageSourceProperty = 
			DependencyProperty.RegisterAttached( "DraggedElementImageSource", typeof( ImageSource ), typeof( DragDropAdornerManager ), new PropertyMetadata( null ) );

		public static ImageSource GetDraggedElementImageSource( DependencyObject obj )
		{
			return ( ImageSource )obj.GetValue( DraggedElementImageSourceProperty );
		}

		internal static void SetDraggedElementImageSource( DependencyObject obj, ImageSource value )
		{
			obj.SetValue( DraggedElementImageSourceProperty, value );
		}

		#endregion

		#region ContentPresenterProvider (static internal readonly DependencyProperty)

		/// <summary>
		/// Records which provider created a presenter, so ClearDraggedPopup can hand that presenter
		/// back to the provider's ClearDraggedContentPresenter.
		/// </summary>
		internal static readonly DependencyProperty ContentPresenterProviderProperty =
			DependencyProperty.RegisterAttached( "ContentPresenterProvider", typeof( IProvideDraggedContentPresenter ), typeof( DragDropAdornerManager ), new PropertyMetadata( null ) );

		public static IProvideDraggedContentPresenter GetContentPresenterProvider( DependencyObject obj )
		{
			return ( IProvideDraggedContentPresenter )obj.GetValue( ContentPresenterProviderProperty );
		}

		internal static void SetContentPresenterProvider( DependencyObject obj, IProvideDraggedContentPresenter value )
		{
			obj.SetValue( ContentPresenterProviderProperty, value );
		}

		#endregion

		#endregion

		#region IsDraggedElementConfigurationPreserved Property

		/// <summary>
		/// When false, which is the constructor default, ClearDraggedPopup sets the configuration's
		/// ElementTemplate to null at the end of each drag; when true, the template is kept for the
		/// next drag.
		/// </summary>
		internal static bool IsDraggedElementConfigurationPreserved
		{
			get
			{
				return DragDropAdornerManager.Instance.IsDraggedElementConfigurationPreservedCore;
			}
			set
			{
				DragDropAdornerManager.Instance.IsDraggedElementConfigurationPreservedCore = value;
			}
		}

		#endregion

		public static void PrepareAdorner( DragDropContext dragContext, MouseEventArgs e )
		{
			DragDropAdornerManager.Instance.PrepareAdornerWorker( dragContext, e );
		}

		private void PrepareAdornerWorker( DragDropContext dragContext, MouseEventArgs e )
		{
			// The earlier context is kept because ClearDraggedPopup works on m_dragContext and
			// nulls it, so an old popup must be cleared against the context that built it.
			DragDropContext previousDragContext = m_dragContext;
			m_dragContext = dragContext;
			m_draggedElement = dragContext.DraggedElement;

			// With no element nothing is shown, but the new context has already replaced the old
			// one.
			if( m_draggedElement == null )
			{
				return;
			}

			UIElement draggedElementRoot = GetElementRoot( dragContext, m_draggedElement );

			// Capture keeps mouse input routed to the source element while the pointer is over the
			// popup or outside it; HideAdornerWorker releases it.
			m_draggedElement.CaptureMouse();

			DraggedElementConfiguration configuration = dragContext.Configuration;
			//try to use configuration value,
			//but fallback if we don't have a configuration available
			bool showElementAsDragTipFromOriginalLocation = true;
			if( configuration != null )
			{
				showElementAsDragTipFromOriginalLocation = configuration.PositionAdornerRelativeToElement;
			}
			else
			{
				//default scenario
				showElementAsDragTipFromOriginalLocation = true;
			}

			// When true the offset is (0,0), so each copy starts exactly over its source.
			// Otherwise it is the pointer position inside the element: with the pointer at (30,10)
			// in an element whose screen origin is (200,100), the copy's corner lands at
			// (230,110), under the pointer.
			Point mousePositionToDraggedElement = showElementAsDragTipFromOriginalLocation ? new Point( 0, 0 ) : e.GetPosition( m_draggedElement );

			// Position relative to the input root, used as the baseline for the deltas applied in
			// OnAdornedElementMouseMoveWorker.
			m_LastMousePosition = e.GetPosition( null );

			// A window left from an earlier drag, for example one still fading out, is torn down
			// before the new one is built.
			if( this.GetDragDropContainerContent() != null )
			{
				// We must stop any running FadeOutDraggedAdornersStoryboard so its Completed delegate isn't called and the ClearDraggedPopup call doesn't interfer with this call.
				if( m_fadeOutDraggedAdornersStoryboard != null )
				{
					m_fadeOutDraggedAdornersStoryboard.Stop();
				}

				// The swap makes the clear use the old context, and the new context is restored
				// afterwards.
				m_dragContext = previousDragContext;
				ClearDraggedPopup();
				m_dragContext = dragContext;
			}

			// ClearDraggedPopup nulls the window field, so a fresh window is created here after
			// any earlier popup was cleared.
			CreateDragDropContainer();
			// With the window at the screen origin, the canvas positions taken from PointToScreen
			// are measured from the screen's top-left corner.
			m_draggedWindow.Left = 0;
			m_draggedWindow.Top = 0;

			// The canvas will contain all of the adorners.
			// Note: The canvas allows scale transforms to work properly.
			DragDropCanvas dragDropCanvas = new DragDropCanvas();
			// DragDropCanvas measures out to the far edge of its children, and the window sizes
			// itself to the canvas, so every copy fits inside it.
			AddToDragDropContainer( dragDropCanvas );

			// Add the element being dragged.
			ContentPresenter contentPresenter = CreateContentPresenterForDraggedElement( m_draggedElement, mousePositionToDraggedElement, dragContext );

			// Ensure that the element being dragged is always on top.
			Panel.SetZIndex( contentPresenter, 1 );

			dragDropCanvas.Children.Add( contentPresenter );

			IEnumerable<FrameworkElement> siblingDraggedElements = dragContext.SiblingDraggedElements;

			// Siblings are drawn only when the configuration asks for it, and they use the same
			// pointer offset as the main element.
			if( ( siblingDraggedElements != null ) && ( configuration.DisplaySiblingElements == true ) )
			{
				foreach( FrameworkElement siblingDraggedElement in siblingDraggedElements )
				{
					ContentPresenter siblingContentPresenter = CreateContentPresenterForDraggedElement( siblingDraggedElement, mousePositionToDraggedElement, dragContext );

					// Ensure that the sibling elements are always behind the item being dragged.
					Panel.SetZIndex( siblingContentPresenter, 0 );

					dragDropCanvas.Children.Add( siblingContentPresenter );
				}
			}

			// Fading in before showing means the copies start at zero opacity rather than flashing
			// at full opacity first.
			this.FadeInDraggedAdorners( configuration );

      // Show the window
			this.ShowDragDropContainer( true );
		}

		/// <summary>
		/// Builds one presenter for a dragged element or sibling. It takes the presenter from the
		/// element's IProvideDraggedContentPresenter if it implements one, places it at the
		/// element's screen position plus the offset, and binds its template to the configuration.
		/// It fills its content from the context data or the element's DataContext, then attaches
		/// the context and an image of the element.
		/// </summary>
		private ContentPresenter CreateContentPresenterForDraggedElement( FrameworkElement draggedElement, Point mousePositionToDraggedElement, DragDropContext dragContext )
		{
			DraggedElementConfiguration configuration = dragContext.Configuration;

			// Only the element held in m_draggedElement gets ElementTemplate; every other element
			// gets SiblingElementTemplate.
			bool isDraggedElement = ( m_draggedElement == draggedElement );

			ContentPresenter contentPresenter = null;

			IProvideDraggedContentPresenter provideDraggedContentPresenter = draggedElement as IProvideDraggedContentPresenter;

			if( provideDraggedContentPresenter != null )
			{
				contentPresenter = provideDraggedContentPresenter.CreateDraggedContentPresenter();
				provideDraggedContentPresenter.PrepareDraggedContentPresenter( contentPresenter );
				// Stored so ClearDraggedPopup can find the provider that prepared this presenter.
				SetContentPresenterProvider( contentPresenter, provideDraggedContentPresenter );
			}
			else
			{
				contentPresenter = new ContentPresenter();
			}

			UIElement draggedElementRoot = GetElementRoot( dragContext, m_draggedElement );

			Point contenPresenterOffset = mousePositionToDraggedElement;

			//when drop type is element, we want to extract out scale transforms since we will use them
			//to perserve the scale of the source element in the adorner
			if( ( dragContext.Configuration != null ) && ( dragContext.Configuration.ApplyDraggedElementRenderTransform == false ) )
			{
				// Strips every ScaleTransform, including those nested in groups, from the
				// presenter's own transform and keeps the rest.
				contentPresenter.RenderTransform = ExtractNonScalingTransform( contentPresenter.RenderTransform );

				//used to adjust point
				double adjustedWidth = 1d;
				double adjustedHeight = 1d;
				// Only ScaleTransforms inside a TransformGroup are found, and the last one wins; a
				// bare ScaleTransform on the element leaves both factors at 1.
				TransformGroup elementTransformGroup = draggedElement.RenderTransform as TransformGroup;
				if( elementTransformGroup != null )
				{
					foreach( Transform transform in elementTransformGroup.Children )
					{
						ScaleTransform scaleTransform = transform as ScaleTransform;
						if( scaleTransform != null )
						{
							adjustedWidth = scaleTransform.ScaleX;
							adjustedHeight = scaleTransform.ScaleY;
						}
					}
				}

				// The pointer offset is scaled to match the source: an offset of (30,10) with
				// ScaleX 2 and ScaleY 0.5 becomes (60,5).
				contenPresenterOffset = new Point( mousePositionToDraggedElement.X * adjustedWidth, mousePositionToDraggedElement.Y * adjustedHeight );
			}

			Point location = draggedElement.PointToScreen( new Point( 0, 0 ) );
			Canvas.SetLeft( contentPresenter, location.X + contenPresenterOffset.X );
			Canvas.SetTop( contentPresenter, location.Y + contenPresenterOffset.Y );

			// Excluded from hit testing so the copies do not take mouse input away from the
			// elements under the pointer.
			contentPresenter.IsHitTestVisible = ( false );

			if( configuration != null )
			{
				// One-way binding to the configuration, so a template change on the configuration
				// during the drag updates the presenter.
				Binding binding = new Binding();

				binding.Mode = BindingMode.OneWay;
				binding.Source = configuration;

				if( isDraggedElement )
				{
					binding.Path = new PropertyPath( "ElementTemplate" );
				}
				else
				{
					binding.Path = new PropertyPath( "SiblingElementTemplate" );
				}

				contentPresenter.SetBinding( ContentPresenter.ContentTemplateProperty, binding );
			}

			// Context data takes precedence. Without it, the element's DataContext is used, except
			// when that is a UIElement, in which case Content stays unset.
			if( dragContext.Data != null )
			{
				contentPresenter.Content = dragContext.Data;
			}
			else
			{
				if( ! ( draggedElement.DataContext is UIElement ) )
				{
					contentPresenter.Content = draggedElement.DataContext;
				}
			}

			// Lets anything inside the presenter reach the owning context through
			// GetParentDragContext.
			DragDropContext.SetParentDragContext( contentPresenter, dragContext );

			SetDraggedElementImageSource( contentPresenter, CompatibilityUtils.CreateImageFrom( draggedElement ) );

			return contentPresenter;
		}

		/// <summary>
		/// Retrieves all Transforms from within a Transform (including child Transfor,ms in a TransformGroup) except for ScaleTransform
		/// </summary>
		/// <param name="transform"></param>
		private Transform ExtractNonScalingTransform( Transform transform )
		{
			//scale transform is next to nothing, so ignore
			if( transform is ScaleTransform )
			{
				// A lone ScaleTransform maps to null, and callers drop nulls. A null input also
				// returns null, because it is neither a ScaleTransform nor a TransformGroup.
				return null;
			}

			TransformGroup transformGroup = transform as TransformGroup;
			//unpack transform group and extract out Translation and Rotation transforms
			if( transformGroup != null )
			{
				// Builds new groups and leaves the original untouched. For example, {Scale,
				// Rotate, {Scale, Translate}} becomes {Rotate, {Translate}}, and a group holding
				// only scales becomes an empty group.
				TransformGroup transformGroupReturnValue = new TransformGroup();
				foreach( Transform result in transformGroup.Children )
				{
					Transform nonScaleTransform = ExtractNonScalingTransform( result );
					if( nonScaleTransform != null )
					{
						transformGroupReturnValue.Children.Add( nonScaleTransform );
					}
				}
				return transformGroupReturnValue;
			}

			//return Translate and Rotate transforms
			return transform;
		}

		public static void OnAdornedElementMouseMove( MouseEventArgs e )
		{
			DragDropAdornerManager.Instance.OnAdornedElementMouseMoveWorker( e );
		}

		private void OnAdornedElementMouseMoveWorker( MouseEventArgs e )
		{
			Point mousePosition = e.GetPosition( null );

			// The window moves by the pointer's change since the last event. From (100,50) to
			// (112,47), Left grows by 12 and Top shrinks by 3.
			double distX = mousePosition.X - m_LastMousePosition.X;
			double distY = mousePosition.Y - m_LastMousePosition.Y;

			this.MoveDragDropContainer( distX, distY );

			// Updated after every move, so the next delta is measured from this event.
			m_LastMousePosition = mousePosition;
		}

		public static void HideAdorner()
		{
			DragDropAdornerManager.Instance.HideAdornerWorker();
		}

		private void HideAdornerWorker()
		{
			if( m_draggedElement != null )
			{
				// Releases the capture taken in PrepareAdornerWorker.
				m_draggedElement.ReleaseMouseCapture();
				m_draggedElement = null;
			}

			//hide the position adorners
			if( this.GetDragDropContainer() != null )
			{
				// A started fade-out defers the teardown to its Completed handler. Without a
				// context or a configuration, the popup is cleared immediately.
				if( ( m_dragContext != null ) && ( this.FadeOutDraggedAdorners( m_dragContext.Configuration ) == true ) )
				{
					// The adorners are being faded out in protest of the drop refusal.
					// Nothing else to do; the OnFadeOutDraggedAdornersStoryboard_Completed will be called when
					// the fade out animation completes and will call ClearDraggedPopup then.
					return;
				}

				this.ClearDraggedPopup();
			}
		}

		/// <summary>
		/// Animates each canvas child's opacity from 0 to 1 over the configuration's fade-in
		/// duration. If there is no configuration, window or canvas, it does nothing and the copies
		/// keep full opacity.
		/// </summary>
		private void FadeInDraggedAdorners( DraggedElementConfiguration configuration )
		{
			if( configuration == null )
			{
				return;
			}

			if( this.GetDragDropContainer() == null )
			{
				return;
			}

			DragDropCanvas canvas = this.GetDragDropContainerContent() as DragDropCanvas;

			if( canvas == null )
			{
				return;
			}

			Storyboard storyboard = new Storyboard();

			foreach( FrameworkElement child in canvas.Children )
			{
				DoubleAnimation doubleAnimation = new DoubleAnimation();

				doubleAnimation.From = 0.0d;
				doubleAnimation.To = 1.0d;

				doubleAnimation.Duration = configuration.GetDraggedElementFadeInDuration();

				Storyboard.SetTarget( doubleAnimation, child );
				Storyboard.SetTargetProperty( doubleAnimation, new PropertyPath( "Opacity" ) );

				storyboard.Children.Add( doubleAnimation );
			}

			storyboard.Begin();
		}

		/// <summary>
		/// Returns true only when a fade-out has actually started, which tells HideAdornerWorker
		/// whether teardown is deferred. With no From value, each animation starts from the child's
		/// current opacity.
		/// </summary>
		private bool FadeOutDraggedAdorners( DraggedElementConfiguration configuration )
		{
			if( configuration == null )
			{
				return false;
			}

			if( this.GetDragDropContainer() == null )
			{
				return false;
			}

			DragDropCanvas canvas = this.GetDragDropContainerContent() as DragDropCanvas;

			if( canvas == null )
			{
				return false;
			}

			// An earlier fade-out is stopped before the field is overwritten, so only the newest
			// storyboard keeps running.
			if( m_fadeOutDraggedAdornersStoryboard != null )
			{
				m_fadeOutDraggedAdornersStoryboard.Stop();
			}

			m_fadeOutDraggedAdornersStoryboard = new Storyboard();

			foreach( UIElement child in canvas.Children )
			{
				DoubleAnimation doubleAnimation = new DoubleAnimation();

				doubleAnimation.To = 0.0d;
				doubleAnimation.Duration = m_dragContext.Configuration.GetDraggedElementFadeOutDuration();

				Storyboard.SetTarget( doubleAnimation, child );
				Storyboard.SetTargetProperty( doubleAnimation, new PropertyPath( "Opacity" ) );

				m_fadeOutDraggedAdornersStoryboard.Children.Add( doubleAnimation );
			}

			// The handler removes itself when the storyboard completes.
			m_fadeOutDraggedAdornersStoryboard.Completed += new EventHandler( this.OnFadeOutDraggedAdornersStoryboard_Completed );
			m_fadeOutDraggedAdornersStoryboard.Begin();

			return true;
		}

		private void OnFadeOutDraggedAdornersStoryboard_Completed( object sender, EventArgs e )
		{
			Storyboard storyboard = sender as Storyboard;

			if( storyboard != null )
			{
				storyboard.Completed -= this.OnFadeOutDraggedAdornersStoryboard_Completed;
			}

			this.ClearDraggedPopup();
		}

		/// <summary>
		/// Hides the window and strips the attached values, the data context and the template
		/// binding from each presenter. It then lets the presenter's provider release it, empties
		/// the canvas, closes and drops the window, resets ElementTemplate unless preservation is
		/// on, and forgets the context.
		/// </summary>
		private void ClearDraggedPopup()
		{
			if( this.GetDragDropContainer() == null )
			{
				return;
			}

			this.ShowDragDropContainer( false );

			DragDropCanvas canvas = this.GetDragDropContainerContent() as DragDropCanvas;

			if( canvas == null )
			{
				return;
			}

			// Every child was added by PrepareAdornerWorker as a ContentPresenter, so the typed
			// loop matches the canvas contents.
			foreach( ContentPresenter contentPresenter in canvas.Children )
			{
				// The provider is read before ClearValue removes it from the presenter.
				IProvideDraggedContentPresenter provideDraggedContentPresenter = contentPresenter.GetValue( ContentPresenterProviderProperty ) as IProvideDraggedContentPresenter;
				
				contentPresenter.ClearValue( ContentPresenterProviderProperty );
				contentPresenter.ClearValue( DragDropContext.ParentDragContextProperty );
				contentPresenter.ClearValue( FrameworkElement.DataContextProperty );
				contentPresenter.ClearValue( DraggedElementImageSourceProperty );
				contentPresenter.ClearValue( ContentPresenter.ContentTemplateProperty );

				if( provideDraggedContentPresenter != null )
					provideDraggedContentPresenter.ClearDraggedContentPresenter( contentPresenter );
			}

			canvas.Children.Clear();

			// The window is closed and nulled; WPF cannot show a closed window again, so the next
			// drag builds a new one.
			this.ClearDragDropContainer();

			if( !this.IsDraggedElementConfigurationPreservedCore )
				m_dragContext.Configuration.ElementTemplate = null;

			m_dragContext = null;
		}

		/// <summary>
		/// Prefers the root the context supplies. Otherwise it walks visual parents up to the
		/// nearest Window, and returns null if there is none.
		/// </summary>
		private UIElement GetElementRoot( DragDropContext dragContext, UIElement draggedElement )
		{
			UIElement root = dragContext.DraggedElementRoot;

			if( root == null )
			{
				root = VisualTreeHelper.GetParent( draggedElement ) as UIElement;

				while( ( root != null ) && ( !( root is Window ) ) )
				{
					root = VisualTreeHelper.GetParent( root ) as UIElement;
				}
			}

			return root;
		}

		private UIElement GetDragDropContainer()
		{
			return m_draggedWindow;
		}

		private object GetDragDropContainerContent()
		{
			if( m_draggedWindow == null )
			{
				return null;
			}

			return m_draggedWindow.Content;
		}

		/// <summary>
		/// Callers reach this only after CreateDragDropContainer or after checking that the window
		/// exists.
		/// </summary>
		private void ShowDragDropContainer( bool isShowing )
		{
			if( isShowing )
			{
				m_draggedWindow.Show();
			}
			else
			{
				m_draggedWindow.Hide();
			}
		}

		private void CreateDragDropContainer()
		{
			if( m_draggedWindow == null )
			{
				m_draggedWindow = new Window();
				// WPF allows AllowsTransparency only with WindowStyle.None; together with the null
				// background, only the canvas copies are visible.
				m_draggedWindow.WindowStyle = WindowStyle.None;
				m_draggedWindow.AllowsTransparency = true;
				m_draggedWindow.Background = null;
				// Grows the window to the canvas's measured size.
				m_draggedWindow.SizeToContent = SizeToContent.WidthAndHeight;
				m_draggedWindow.ShowInTaskbar = false;
			}
		}

		private void ClearDragDropContainer()
		{
			m_draggedWindow.Content = null;
			m_draggedWindow.DataContext = null;
			m_draggedWindow.Close();
			m_draggedWindow = null;
		}

		private void AddToDragDropContainer( DragDropCanvas canvas )
		{
			m_draggedWindow.Content = canvas;
		}

		/// <summary>
		/// Moves that arrive after teardown find no window and are ignored.
		/// </summary>
		private void MoveDragDropContainer( double distX, double distY )
		{
			if( m_draggedWindow != null )
			{
				m_draggedWindow.Left += distX;
				m_draggedWindow.Top += distY;
			}
		}

		#endregion

		#region Members

		private static DragDropAdornerManager InstanceCache;
		/// <summary>
		/// Kept so a running fade-out can be stopped before a new popup is built or a new fade
		/// starts.
		/// </summary>
		private Storyboard m_fadeOutDraggedAdornersStoryboard;
		/// <summary>
		/// Context of the popup currently shown; null once ClearDraggedPopup has run.
		/// </summary>
		private DragDropContext m_dragContext;
		/// <summary>
		/// Popup window; null between drags.
		/// </summary>
		private Window m_draggedWindow;
		/// <summary>
		/// Element holding mouse capture during the drag.
		/// </summary>
		private FrameworkElement m_draggedElement;
		/// <summary>
		/// Pointer position from the previous event, relative to the input root.
		/// </summary>
		private Point m_LastMousePosition;

		#endregion
	}
}
