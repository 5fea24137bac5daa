/*
 * Stores how a drag image is shown as dependency properties, so each setting can be set locally or
 * bound and otherwise falls back to its registered default. The defaults are the Arrow cursor
 * where a drop is allowed, the No cursor where it is refused, no templates, an image placed
 * relative to the element, sibling elements shown, the render transform applied, and 200 ms fades.
 * Two internal methods give the rest of the assembly the current fade durations.
 */
using System;
using System.Windows;

namespace Xceed.Wpf.DragDrop
{
	/// <summary>
	/// How a dragged element is shown: the cursors over a target that accepts or refuses it, the
	/// template of its drag image, where that image is placed, whether the other selected elements
	/// are shown with it, and how long the image takes to fade in and out.
	/// </summary>
	public class DraggedElementConfiguration : DependencyObject
	{
		/// <summary>
		/// The default in the metadata is a single value shared by every instance that has not set
		/// its own.
		/// </summary>
		public static readonly DependencyProperty CanDropCursorProperty = DependencyProperty.Register(
			"CanDropCursor", typeof( DragDropCursor ), typeof( DraggedElementConfiguration ), new PropertyMetadata( DragDropCursor.Arrow ) );

		public DragDropCursor CanDropCursor
		{
			// The cast is safe because SetValue rejects values that are not of the registered type
			// with an ArgumentException.
			get { return ( DragDropCursor )this.GetValue( CanDropCursorProperty ); }
			set { this.SetValue( CanDropCursorProperty, value ); }
		}

		/// <summary>
		/// A null default means no template until one is set or bound.
		/// </summary>
		public static readonly DependencyProperty CanDropCursorTemplateProperty = DependencyProperty.Register(
			"CanDropCursorTemplate", typeof( DataTemplate ), typeof( DraggedElementConfiguration ), new PropertyMetadata( null ) );

		public DataTemplate CanDropCursorTemplate
		{
			get { return ( DataTemplate )this.GetValue( CanDropCursorTemplateProperty ); }
			set { this.SetValue( CanDropCursorTemplateProperty, value ); }
		}

		/// <summary>
		/// When no value is set, the cursor over a target that refuses the element is
		/// DragDropCursor.No.
		/// </summary>
		public static readonly DependencyProperty NoDropCursorProperty = DependencyProperty.Register(
			"NoDropCursor", typeof( DragDropCursor ), typeof( DraggedElementConfiguration ), new PropertyMetadata( DragDropCursor.No ) );

		public DragDropCursor NoDropCursor
		{
			get { return ( DragDropCursor )this.GetValue( NoDropCursorProperty ); }
			set { this.SetValue( NoDropCursorProperty, value ); }
		}

		/// <summary>
		/// Like CanDropCursorTemplate, this is null until it is set.
		/// </summary>
		public static readonly DependencyProperty NoDropCursorTemplateProperty = DependencyProperty.Register(
			"NoDropCursorTemplate", typeof( DataTemplate ), typeof( DraggedElementConfiguration ), new PropertyMetadata( null ) );

		public DataTemplate NoDropCursorTemplate
		{
			get { return ( DataTemplate )this.GetValue( NoDropCursorTemplateProperty ); }
			set { this.SetValue( NoDropCursorTemplateProperty, value ); }
		}

		public static readonly DependencyProperty ElementTemplateProperty = DependencyProperty.Register(
			"ElementTemplate", typeof( DataTemplate ), typeof( DraggedElementConfiguration ), new PropertyMetadata( null ) );

		/// <summary>
		/// The template of the drag image; none shows the element itself.
		/// </summary>
		public DataTemplate ElementTemplate
		{
			get { return ( DataTemplate )this.GetValue( ElementTemplateProperty ); }
			set { this.SetValue( ElementTemplateProperty, value ); }
		}

		/// <summary>
		/// Defaults to true, so the image keeps the offset the mouse had on the element.
		/// </summary>
		public static readonly DependencyProperty PositionAdornerRelativeToElementProperty = DependencyProperty.Register(
			"PositionAdornerRelativeToElement", typeof( bool ), typeof( DraggedElementConfiguration ), new PropertyMetadata( true ) );

		/// <summary>
		/// True: the drag image keeps its place relative to the mouse as on the element; false: it
		/// follows the mouse from its top-left corner.
		/// </summary>
		public bool PositionAdornerRelativeToElement
		{
			get { return ( bool )this.GetValue( PositionAdornerRelativeToElementProperty ); }
			set { this.SetValue( PositionAdornerRelativeToElementProperty, value ); }
		}

		/// <summary>
		/// Defaults to true: the other selected elements are shown with the dragged one unless this
		/// is turned off.
		/// </summary>
		public static readonly DependencyProperty DisplaySiblingElementsProperty = DependencyProperty.Register(
			"DisplaySiblingElements", typeof( bool ), typeof( DraggedElementConfiguration ), new PropertyMetadata( true ) );

		public bool DisplaySiblingElements
		{
			get { return ( bool )this.GetValue( DisplaySiblingElementsProperty ); }
			set { this.SetValue( DisplaySiblingElementsProperty, value ); }
		}

		/// <summary>
		/// Defaults to true, so the element's render transform is applied to its drag image.
		/// </summary>
		public static readonly DependencyProperty ApplyDraggedElementRenderTransformProperty = DependencyProperty.Register(
			"ApplyDraggedElementRenderTransform", typeof( bool ), typeof( DraggedElementConfiguration ), new PropertyMetadata( true ) );

		public bool ApplyDraggedElementRenderTransform
		{
			get { return ( bool )this.GetValue( ApplyDraggedElementRenderTransformProperty ); }
			set { this.SetValue( ApplyDraggedElementRenderTransformProperty, value ); }
		}

		/// <summary>
		/// Builds the 200 millisecond default as a Duration from a TimeSpan. That Duration is a
		/// struct, so the shared default is copied on each read.
		/// </summary>
		public static readonly DependencyProperty DraggedElementFadeInDurationProperty = DependencyProperty.Register(
			"DraggedElementFadeInDuration", typeof( Duration ), typeof( DraggedElementConfiguration ), new PropertyMetadata( new Duration( TimeSpan.FromMilliseconds( 200 ) ) ) );

		public Duration DraggedElementFadeInDuration
		{
			get { return ( Duration )this.GetValue( DraggedElementFadeInDurationProperty ); }
			set { this.SetValue( DraggedElementFadeInDurationProperty, value ); }
		}

		/// <summary>
		/// Uses the same 200 millisecond default as the fade-in, so both fades last equally long
		/// unless one is changed.
		/// </summary>
		public static readonly DependencyProperty DraggedElementFadeOutDurationProperty = DependencyProperty.Register(
			"DraggedElementFadeOutDuration", typeof( Duration ), typeof( DraggedElementConfiguration ), new PropertyMetadata( new Duration( TimeSpan.FromMilliseconds( 200 ) ) ) );

		public Duration DraggedElementFadeOutDuration
		{
			get { return ( Duration )this.GetValue( DraggedElementFadeOutDurationProperty ); }
			set { this.SetValue( DraggedElementFadeOutDurationProperty, value ); }
		}

		/// <summary>
		/// Returns the effective value, so a local or bound value takes precedence over the 200 ms
		/// default.
		/// </summary>
		internal Duration GetDraggedElementFadeInDuration()
		{
			return this.DraggedElementFadeInDuration;
		}

		/// <summary>
		/// Works like GetDraggedElementFadeInDuration and returns the effective fade-out duration.
		/// </summary>
		internal Duration GetDraggedElementFadeOutDuration()
		{
			return this.DraggedElementFadeOutDuration;
		}
	}
}
