/*
 * Panel that hosts several View objects and hands layout, scrolling, positioning and transition
 * choices to whichever one is active on the parent ListBox. The active view lives in the
 * ActiveView attached property on the ListBox and is mirrored onto the panel.
 * GetActiveViewOnListBox resolves it, falling back to the ViewCollection's active view and writing
 * that back. Most overrides test whether the active view is an IOrientedViewManager and hand the
 * work to it, otherwise using PanelBase's behavior. Changing the active view or its positioning
 * function launches a view-changed transition through the layout manager, and any edit of Views
 * refreshes the whole ListBox.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Specialized;
using System;
using WRect = System.Windows.Rect;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.ListBox
{
  public sealed class MultiViewPanel : PanelBase
  {
    public MultiViewPanel()
    {
    }

    /// <summary>
    /// Set on the ListBox and mirrored on the panel. Changes on a ListBox whose Panel is a
    /// MultiViewPanel are forwarded to OnActiveViewOnListBoxChanged.
    /// </summary>
    public static readonly DependencyProperty ActiveViewProperty = DependencyProperty.RegisterAttached(
        "ActiveView",
        typeof( View ),
        typeof( MultiViewPanel ),
        new PropertyMetadata( null, new PropertyChangedCallback( OnActiveViewAttachedPropertyChanged ) ) );

    public static View GetActiveView( DependencyObject obj )
    {
      return ( View )obj.GetValue( ActiveViewProperty );
    }

    public static void SetActiveView( DependencyObject obj, View value )
    {
      obj.SetValue( ActiveViewProperty, value );
    }


    /// <summary>
    /// Set on the parent ListBox as a read-only wrapper over Views when the panel is attached, so
    /// the ListBox exposes the panel's views without being able to edit them through it.
    /// </summary>
    public static readonly DependencyProperty PanelViewsProperty = DependencyProperty.RegisterAttached(
        "PanelViews",
        typeof( ReadOnlyObservableCollection<View> ),
        typeof( MultiViewPanel ),
        new PropertyMetadata( null ) );

    private static void OnActiveViewAttachedPropertyChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      // Only changes set on a ListBox go further. The same property set on the panel itself, as
      // OnViewsActiveViewChanged does, stops here.
      ListBox listBox = sender as ListBox;

      if( listBox == null )
        return;

      MultiViewPanel multiViewPanel = listBox.Panel as MultiViewPanel;

      if( multiViewPanel == null )
        return;

      multiViewPanel.OnActiveViewOnListBoxChanged( e.OldValue as View, e.NewValue as View );
    }

    public static ReadOnlyObservableCollection<View> GetPanelViews( DependencyObject obj )
    {
      return ( ReadOnlyObservableCollection<View> )obj.GetValue( PanelViewsProperty );
    }

    /// <summary>
    /// Read from the active view; assigning it on the panel throws.
    /// </summary>
    internal override Xceed.Wpf.ListBox.PositioningFunction.PositioningFunctionBase PositioningFunction
    {
      get
      {
        return GetActiveViewOnListBox().PositioningFunction;
      }
      set
      {
        throw new NotSupportedException();
      }
    }

    internal override bool BringLastItemToStartingPoint
    {
      get
      {
        View activeView = GetActiveViewOnListBox();
        if( activeView == null )
          return false;
        return activeView.BringLastItemToStartingPoint;
      }
    }

    /// <summary>
    /// The collection is created on first access, and its two handlers are attached once, at
    /// creation.
    /// </summary>
    public ObservableCollection<View> Views
    {
      get
      {
        if( m_views == null )
        {
          m_views = new ViewCollection();
          m_views.CollectionChanged += this.OnViewsCollectionChanged;
          m_views.ActiveViewChanged += this.OnViewsActiveViewChanged;
        }

        return m_views;
      }
    }

    private void OnViewsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      ListBox listBox = this.ParentListBox;
      if( listBox == null )
        return;

      // Rebuild the LayoutManager for any CollectionChanged.
      listBox.Refresh();
    }

    private void OnViewsActiveViewChanged( object sender, EventArgs e )
    {
      ListBox listBox = this.ParentListBox;
      if( listBox == null )
        return;

      // Mirrors the collection's active view on both the panel and the ListBox. Only the ListBox
      // assignment reaches OnActiveViewOnListBoxChanged through the attached property callback.
      SetActiveView( this, m_views.ActiveView );
      SetActiveView( listBox, m_views.ActiveView );
    }

    /// <summary>
    /// Item offset and viewport item count come from the oriented view manager when the active view
    /// is one, and from the base panel otherwise.
    /// </summary>
    internal override double ItemOffset
    {
      get
      {
        var orientedViewManager = GetActiveViewOnListBox() as IOrientedViewManager;
        if( orientedViewManager != null )
          return orientedViewManager.ItemsOffset( this );

        return base.ItemOffset;
      }
    }

    internal override double ItemsInViewport
    {
      get
      {
        var orientedViewManager = GetActiveViewOnListBox() as IOrientedViewManager;
        if( orientedViewManager != null )
          return orientedViewManager.ItemsInViewport( this );

        return base.ItemsInViewport;
      }
    }
    
    internal override bool AllowStickyHeaders
    {
      get
      {
        var activeView = GetActiveViewOnListBox();
        if( activeView == null )
          return false;

        return activeView.AllowStickyHeaders;
      }
    }

    /// <summary>
    /// Returns false whenever the active view is a PathView, whatever the base setting is.
    /// </summary>
    internal override bool IsContainerOutOfViewportSupported
    {
      get
      {
        if( GetActiveViewOnListBox() is PathView )
          return false;

        return base.IsContainerOutOfViewportSupported;
      }
    }

    internal override void ForceItemOffset( double offset )
    {
      var orientedViewManager = GetActiveViewOnListBox() as IOrientedViewManager;
      if( orientedViewManager != null )
        orientedViewManager.ForceItemOffset( this, offset );
      else
        base.ForceItemOffset( offset );
    }

    /// <summary>
    /// When the panel moves to another ListBox, the active view is cleared on the old one and the
    /// panel's views are published on the new one.
    /// </summary>
    internal override void OnParentListBoxChanged( PanelBase panel, DependencyPropertyChangedEventArgs e )
    {
      base.OnParentListBoxChanged( panel, e );

      ListBox oldListBox = e.OldValue as ListBox;
      ListBox newListBox = e.NewValue as ListBox;
      var multiViewPanel = panel as MultiViewPanel;

      if( oldListBox != null )
        oldListBox.ClearValue( ActiveViewProperty );

      multiViewPanel.ClearValue( PanelViewsProperty );

      if( newListBox != null )
        newListBox.SetValue( PanelViewsProperty, new ReadOnlyObservableCollection<View>( multiViewPanel.Views ) );

    }

    internal override IScalingFunction GetScalingFunction()
    {
      return this.GetActiveViewOnListBox().GetScalingFunction();
    }

    internal override Wpf.ListBox.PositioningFunction.IOpacityFunction GetOpacityFunction()
    {
      return this.GetActiveViewOnListBox().GetOpacityFunction();
    }

    internal override Xceed.Wpf.ListBox.PositioningFunction.IZIndexFunction GetZIndexFunction()
    {
      return this.GetActiveViewOnListBox().GetZIndexFunction();
    }

    internal override void EndInitCore()
    {
      // Add any required View (when a Style is used for the panel).
      IList views = this.Views;
      // A panel that ends initialization with no views gets a single StackView, so Views holds at
      // least one view at that point.
      if( views.Count == 0 )
        views.Add( new StackView() );

      base.EndInitCore();
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      // While the layout manager inhibits layout, the flag records the skipped arrange and the
      // panel keeps the offered size.
      if( this.LayoutManager.IsLayoutInhibited )
      {
        this.ArrangeOverrideInhibited = true;
        return finalSize;
      }

      Point startingPoint = new Point();

      IOrientedViewManager orientedViewManager = GetActiveViewOnListBox() as IOrientedViewManager;

      // Without an oriented view manager, every container is arranged at the origin at its desired
      // size.
      if( orientedViewManager == null )
      {
        foreach( ListBoxContainer container in this.Children )
        {
          container.Arrange( new WRect( startingPoint, new Size( container.DesiredSize.Width, container.DesiredSize.Height ) ) );
        }
      }
      else
      {
        orientedViewManager.ArrangeElement( this, finalSize );
      }

      // An existing RectangleGeometry clip is reused when present, and it is sized to the final
      // size so that children arranged outside the panel are not drawn.
      var clippingGeometry = this.Clip as RectangleGeometry;
      if( clippingGeometry == null )
        clippingGeometry = new RectangleGeometry();

      clippingGeometry.Rect = new WRect( startingPoint, finalSize );
      this.Clip = clippingGeometry;

      return finalSize;
    }

    internal override double GetConfigurationDistanceUsedForExtent( ListBoxContainerConfigurationBase configuration )
    {
      return this.GetActiveViewOnListBox().GetConfigurationDistanceUsedForExtent( configuration );
    }

    /// <summary>
    /// For oriented views the manager applies the scroll index as an offset. The animation settings
    /// are then refreshed with the maximum scroll distance along the view's orientation; for
    /// example, extent height 1000 and viewport height 300 give 700.
    /// </summary>
    internal override void OnScrollManagerActualScrollIndexChanged( object sender, EventArgs e )
    {
      var orientedViewManager = this.GetActiveViewOnListBox() as IOrientedViewManager;
      if( orientedViewManager == null )
      {
        base.OnScrollManagerActualScrollIndexChanged( sender, e );
        return;
      }

      orientedViewManager.SetOffset( this, this.ScrollManager.ActualScrollIndex );

      if( orientedViewManager.Orientation == Orientation.Vertical )
      {
        this.ScrollManager.UpdateAnimationSettings( this.ExtentHeight - this.ViewportHeight );
      }
      else
      {
        this.ScrollManager.UpdateAnimationSettings( this.ExtentWidth - this.ViewportWidth );
      }
    }

    internal override double GetAverageContainerSize()
    {
      var orientedViewManager = this.GetActiveViewOnListBox() as IOrientedViewManager;
      if( orientedViewManager == null )
        return base.GetAverageContainerSize();

      return orientedViewManager.GetAverageContainerSize( this );
    }

    /// <summary>
    /// If the ListBox is missing or not yet loaded, only the positioning-function handler is
    /// attached. IsActiveView, the old view's handler, the configuration cache and the transition
    /// are left untouched in that case.
    /// </summary>
    internal void OnActiveViewOnListBoxChanged( View oldView, View newView )
    {
      ListBox listBox = this.ParentListBox;

      // If the panel's ParentListBox is not set, it is not positioned.
      if( ( listBox == null ) || ( !listBox.IsLoaded ) )
      {
        if( newView != null )
          newView.PositioningFunctionChanged += this.OnActiveViewPositioningFunctionChanged;

        return;
      }

      if( newView != null )
        newView.IsActiveView = true;

      if( oldView != null )
        oldView.PositioningFunctionChanged -= this.OnActiveViewPositioningFunctionChanged;

      if( newView != null )
        newView.PositioningFunctionChanged += this.OnActiveViewPositioningFunctionChanged;

      // Cleared before the transition starts. No transition is started on a first assignment, when
      // oldView is null.
      listBox.ClearContainerConfigurationCache();

      if( oldView != null )
        this.StartViewChangedTransition();
    }

    internal void StartViewChangedTransition()
    {
      // The flag blocks nested calls while a transition is being launched. If LaunchTransition
      // returns false, the viewport content is updated directly without animation.
      if( m_isProcessingViewChangedTransition == true )
        return;

      m_isProcessingViewChangedTransition = true;

      Size viewportSize = this.ViewportSizeInPixels;

      if( !this.LayoutManager.LaunchTransition( new ViewChangingTransitionAnimation( this.ParentListBox.AnimationSettings ), viewportSize, null ) )
      {
        this.LayoutManager.UpdateViewportContent( viewportSize );
      }

      m_isProcessingViewChangedTransition = false;
    }


    internal override void AdjustContainerTargetPosition( ListBoxContainer container )
    {
      // This manages the PathView case where containers needs to be centered.
      // At this point, the Container's position corresponds to its center.
      // We move it back to its top-left to match the standard positioning.

      if( this.GetActiveViewOnListBox() is PathView )
      {
        var position = container.AbsoluteOffset;
        var size = container.Configuration.CachedSize;
        var factor = container.AbsoluteScaleFactor;

        // Example: a center at (100, 50) with cached size 40 by 20 and scale 0.5 gives a top-left
        // of (90, 45).
        container.AbsoluteOffset = new Point( position.X - ( ( size.Width / 2.0 ) * factor ), position.Y - ( ( size.Height / 2.0 ) * factor ) );
      }

      base.AdjustContainerTargetPosition( container );
    }

    /// <summary>
    /// Horizontal and vertical offsets, like mouse wheel input below, go to the oriented view
    /// manager when there is one and to PanelBase otherwise.
    /// </summary>
    internal override void SetHorizontalOffsetCore( double offset )
    {
      var orientedViewManager = GetActiveViewOnListBox() as IOrientedViewManager;

      if( orientedViewManager == null )
      {
        base.SetHorizontalOffsetCore( offset );
      }
      else
      {
        orientedViewManager.SetHorizontalOffset( this, offset );
      }
    }

    internal override void SetVerticalOffsetCore( double offset )
    {
      var orientedViewManager = GetActiveViewOnListBox() as IOrientedViewManager;

      if( orientedViewManager == null )
      {
        base.SetVerticalOffsetCore( offset );
      }
      else
      {
        orientedViewManager.SetVerticalOffset( this, offset );
      }
    }

    internal override void ProcessMouseWheel( MouseWheelEventArgs e )
    {
      IOrientedViewManager orientedViewManager = GetActiveViewOnListBox() as IOrientedViewManager;

      if( orientedViewManager == null )
      {
        base.ProcessMouseWheel( e );
      }
      else
      {
        orientedViewManager.ProcessMouseWheel( this, e );
      }
    }

    internal override ContainerLayoutMode GetPositioningContainerLayoutMode()
    {
      return this.GetActiveViewOnListBox().PositioningContainerLayoutMode;
    }

    /// <summary>
    /// Tests for IOrientedView rather than IOrientedViewManager, so a view only needs to expose an
    /// orientation to steer scrolling.
    /// </summary>
    internal override Orientation GetScrollingOrientation()
    {
      IOrientedView activeView = this.GetActiveViewOnListBox() as IOrientedView;

      if( activeView != null )
        return activeView.Orientation;

      return base.GetScrollingOrientation();
    }

    /// <summary>
    /// Adding and removing animations keep the base animation but take the oriented manager's
    /// scroll orientation when there is one.
    /// </summary>
    internal override AddingItemTransitionAnimation CreateAddingItemTransitionAnimation()
    {
      AddingItemTransitionAnimation transitionAnimation = base.CreateAddingItemTransitionAnimation();
      IOrientedViewManager orientedViewManager = this.GetActiveViewOnListBox() as IOrientedViewManager;

      if( orientedViewManager != null )
      {
        transitionAnimation.Orientation = orientedViewManager.ScrollOrientation;
        return transitionAnimation;
      }

      return transitionAnimation;
    }

    internal override RemovingItemTransitionAnimation CreateRemovingItemTransitionAnimation()
    {
      RemovingItemTransitionAnimation transitionAnimation = base.CreateRemovingItemTransitionAnimation();

      IOrientedViewManager orientedViewManager = this.GetActiveViewOnListBox() as IOrientedViewManager;

      if( orientedViewManager != null )
      {
        transitionAnimation.Orientation = orientedViewManager.ScrollOrientation;
      }

      return transitionAnimation;
    }

    /// <summary>
    /// Oriented views get a directional scrolling animation along their scroll orientation, and
    /// other views fall back to the loading animation; scrolling down below follows the same rule.
    /// </summary>
    internal override TransitionAnimation CreateScrollingUpTransitionAnimation()
    {
      TransitionAnimation transitionAnimation = null;

      IOrientedViewManager orientedViewManager = this.GetActiveViewOnListBox() as IOrientedViewManager;

      if( orientedViewManager != null )
      {
        transitionAnimation = new ScrollingUpTransitionAnimation( this.ParentListBox.AnimationSettings )
        {
          Orientation = orientedViewManager.ScrollOrientation
        };
      }
      else
      {
        transitionAnimation = new LoadingTransitionAnimation( this.ParentListBox.AnimationSettings );
      }

      return transitionAnimation;
    }

    internal override TransitionAnimation CreateScrollingDownTransitionAnimation()
    {
      TransitionAnimation transitionAnimation = null;

      IOrientedViewManager orientedViewManager = this.GetActiveViewOnListBox() as IOrientedViewManager;

      if( orientedViewManager != null )
      {
        transitionAnimation = new ScrollingDownTransitionAnimation( this.ParentListBox.AnimationSettings )
        {
          Orientation = orientedViewManager.ScrollOrientation
        };
      }
      else
      {
        transitionAnimation = new LoadingTransitionAnimation( this.ParentListBox.AnimationSettings );
      }

      return transitionAnimation;
    }

    /// <summary>
    /// Resolution order is the ListBox's ActiveView attached value first, then the ViewCollection's
    /// ActiveView. That fallback is written onto both the ListBox and the panel, and the ListBox
    /// write runs the ActiveView callback as if it had been set by hand. Throws if there is no
    /// ListBox or if neither source yields a view.
    /// </summary>
    internal View GetActiveViewOnListBox()
    {
      ListBox listBox = this.ParentListBox;
      if( listBox == null )
        throw new ListBoxInternalException( "No ListBox associated with a MultiViewPanel." );

      View activeView = MultiViewPanel.GetActiveView( listBox ) as View;

      if( activeView == null )
      {
        View firstView = ( ( ViewCollection )this.Views ).ActiveView;

        MultiViewPanel.SetActiveView( listBox, firstView );
        MultiViewPanel.SetActiveView( this, firstView );

        activeView = firstView;
      }

      if( activeView == null )
        throw new ListBoxInternalException( "No active View was found on the ListBox." );

      return activeView;
    }

    /// <summary>
    /// Ignored until the panel is initialized. After that, any positioning-function change on the
    /// active view launches a view-changed transition.
    /// </summary>
    private void OnActiveViewPositioningFunctionChanged( object sender, EventArgs e )
    {
      if( this.IsInitialized )
        this.LayoutManager.LaunchViewChangedTransition();
    }

    private ViewCollection m_views = null;
    /// <summary>
    /// Guards StartViewChangedTransition against nested calls.
    /// </summary>
    private bool m_isProcessingViewChangedTransition = false;
  }
}
