/*
 * A panel that places containers along a path described by its PathConfiguration dependency
 * property. It mirrors that configuration's positioning, scaling and z-index functions into the
 * panel by subscribing to the configuration's change events. While the panel is initializing, the
 * property callback does nothing, and EndInitCore does the subscribing and the first copy instead.
 * Each container's target offset is shifted so the container is centered on its path point. The
 * panel uses floating layout and turns off sticky headers.
 */
using System;
using System.Windows;
using Xceed.Wpf.ListBox.PositioningFunction;

namespace Xceed.Wpf.ListBox
{
  public sealed class PathPanel : PanelBase
  {
    /// <summary>
    /// The default is null, and OnPathConfigurationChanged runs on every later change, where a null
    /// new value throws.
    /// </summary>
    public static readonly DependencyProperty PathConfigurationProperty = DependencyProperty.Register( "PathConfiguration", typeof( PathConfiguration ), typeof( PathPanel ), new PropertyMetadata( ( PathConfiguration )null, OnPathConfigurationChanged ) );

    public PathConfiguration PathConfiguration
    {
      get
      {
        return ( PathConfiguration )this.GetValue( PathConfigurationProperty );
      }
      set
      {
        this.SetValue( PathConfigurationProperty, value );
      }
    }

    private static void OnPathConfigurationChanged( object sender, DependencyPropertyChangedEventArgs e )
    {
      PathPanel panel = sender as PathPanel;

      // During initialization the configuration may be replaced freely. EndInitCore hooks up
      // whichever configuration is present when init ends.
      if( panel.IsInitializing )
        return;

      var pathConfig = e.NewValue as PathConfiguration;
      if( pathConfig == null )
        throw new ArgumentNullException( "PathConfiguration cannot be null." );

      var oldPathConfig = e.OldValue as PathConfiguration;
      // Handlers are detached from the replaced configuration so its later changes can no longer
      // overwrite this panel's functions.
      if( oldPathConfig != null )
      {
        oldPathConfig.PositioningFunctionChanged -= panel.PathConfigurationPositionFunctionChanged;
        oldPathConfig.ScalingFunctionChanged -= panel.PathConfigurationScalingFunctionChanged;
        oldPathConfig.ZIndexFunctionChanged -= panel.PathConfigurationZIndexFunctionChanged;
      }

      pathConfig.PositioningFunctionChanged += panel.PathConfigurationPositionFunctionChanged;
      pathConfig.ScalingFunctionChanged += panel.PathConfigurationScalingFunctionChanged;
      pathConfig.ZIndexFunctionChanged += panel.PathConfigurationZIndexFunctionChanged;

      // The events only report later changes, so the current functions are copied right away.
      panel.UpdateFunctionsFromPathConfiguration();
    }

    /// <summary>
    /// Each of these three handlers copies only the one function that changed, read from the
    /// configuration that raised the event.
    /// </summary>
    private void PathConfigurationPositionFunctionChanged( object sender, EventArgs e )
    {
      var pathConfig = ( PathConfiguration )sender;
      this.PositioningFunction = pathConfig.PositioningFunction;
    }

    private void PathConfigurationScalingFunctionChanged( object sender, EventArgs e )
    {
      var pathConfig = ( PathConfiguration )sender;
      this.ScalingFunction = pathConfig.ScalingFunction;
    }

    private void PathConfigurationZIndexFunctionChanged( object sender, EventArgs e )
    {
      var pathConfig = ( PathConfiguration )sender;
      this.ZIndexFunction = pathConfig.ZIndexFunction;
    }

    private void UpdateFunctionsFromPathConfiguration()
    {
      this.PositioningFunction = this.PathConfiguration.PositioningFunction;
      this.ScalingFunction = this.PathConfiguration.ScalingFunction;
      this.ZIndexFunction = this.PathConfiguration.ZIndexFunction;
    }

    /// <summary>
    /// These cached copies are what GetScalingFunction and GetZIndexFunction hand to the base
    /// panel.
    /// </summary>
    private IScalingFunction ScalingFunction
    {
      get;
      set;
    }

    private IZIndexFunction ZIndexFunction
    {
      get;
      set;
    }

    internal override bool BringLastItemToStartingPoint
    {
      get
      {
        // If there is an offset at the beginning of the path, the last item should not be at the startingpoint, but either be at the end of the path, or higher.
        return this.PathConfiguration.StartOffset > 0;
      }
    }

    internal override bool AllowStickyHeaders
    {
      // When displaying a path, sticky headers do not make any sense, so return false here.
      get
      {
        return false;
      }
    }

    internal override bool IsContainerOutOfViewportSupported
    {
      get
      {
        return false;
      }
    }

    internal override ContainerLayoutMode GetPositioningContainerLayoutMode()
    {
      return ContainerLayoutMode.Floating;
    }

    internal override IScalingFunction GetScalingFunction()
    {
      return this.ScalingFunction;
    }

    internal override IZIndexFunction GetZIndexFunction()
    {
      return this.ZIndexFunction;
    }

    /// <summary>
    /// Both scroll directions use the same LoadingTransitionAnimation, built from the parent list
    /// box's animation settings.
    /// </summary>
    internal override TransitionAnimation CreateScrollingUpTransitionAnimation()
    {
      return new LoadingTransitionAnimation( this.ParentListBox.AnimationSettings );
    }

    internal override TransitionAnimation CreateScrollingDownTransitionAnimation()
    {
      return new LoadingTransitionAnimation( this.ParentListBox.AnimationSettings );
    }

    /// <summary>
    /// The offset moves by half the cached size times the scale. For example, offset (100,50), size
    /// 40x20 and scale 0.5 become (90,45). This happens before the base call, so the base sees the
    /// centered offset.
    /// </summary>
    internal override void AdjustContainerTargetPosition( ListBoxContainer container )
    {
      // In order to center the container on the specified point, we have to make it's top/left 'coordinate' relative to it's real render size (taking the scale factor into account).

      var absolutePosition = container.AbsoluteOffset;
      var containerSize = container.Configuration.CachedSize;
      var scale = container.AbsoluteScaleFactor;

      container.AbsoluteOffset = new Point( absolutePosition.X - ( ( containerSize.Width / 2 ) * scale ), absolutePosition.Y - ( ( containerSize.Height / 2 ) * scale ) );

      base.AdjustContainerTargetPosition( container );
    }

    /// <summary>
    /// Base initialization runs first. The subscriptions and function copy that the property
    /// callback skipped during init then happen here.
    /// </summary>
    internal override void EndInitCore()
    {
      if( this.PathConfiguration == null )
        throw new ListBoxException( "PathConfiguration cannot be null on the PathView." );

      base.EndInitCore();

      this.PathConfiguration.PositioningFunctionChanged += PathConfigurationPositionFunctionChanged;
      this.PathConfiguration.ScalingFunctionChanged += PathConfigurationScalingFunctionChanged;
      this.PathConfiguration.ZIndexFunctionChanged += PathConfigurationZIndexFunctionChanged;

      this.UpdateFunctionsFromPathConfiguration();
    }
  }
}
