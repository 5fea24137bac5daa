/*
 * Presents items along a path by taking its positioning, scaling and z-index functions from a
 * PathConfiguration. It subscribes to the configuration's three change events and copies the
 * current function each time one fires. The Get…Function overrides hand these copies to callers.
 * While the view is initializing, attaching is deferred to EndInitCore, which requires a
 * configuration and then subscribes and copies.
 */
using System;
using System.Windows;
using Xceed.Wpf.ListBox.PositioningFunction;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
  public sealed class PathView : View
  {
    public static readonly DependencyProperty PathConfigurationProperty =
      DependencyProperty.Register( "PathConfiguration", typeof( PathConfiguration ), typeof( PathView ),
      new PropertyMetadata( null, new PropertyChangedCallback( OnPathConfigurationChanged ) ) );

    public PathConfiguration PathConfiguration
    {
      get
      {
        return ( PathConfiguration )GetValue( PathConfigurationProperty );
      }
      set
      {
        SetValue( PathConfigurationProperty, value );
      }
    }

    /// <summary>
    /// While the view is initializing, nothing is attached here. EndInitCore does the subscribing
    /// once instead, so the handlers are not added twice. Afterwards, a null replacement is
    /// refused.
    /// </summary>
    private static void OnPathConfigurationChanged( object sender, DependencyPropertyChangedEventArgs e )
    {
      PathView @this = sender as PathView;

      if( @this.IsInitializing )
        return;

      PathConfiguration newProperty = e.NewValue as PathConfiguration;

      if( newProperty == null )
      {
        throw new ArgumentNullException( "PathConfiguration cannot be null." );
      }

      PathConfiguration oldProperty = e.OldValue as PathConfiguration;

      // Handlers are detached from the old configuration so that only the current configuration
      // can change this view's functions.
      if( oldProperty != null )
      {
        oldProperty.PositioningFunctionChanged -= @this.PathConfigurationPositionFunctionChanged;
        oldProperty.ScalingFunctionChanged -= @this.PathConfigurationScalingFunctionChanged;
        oldProperty.ZIndexFunctionChanged -= @this.PathConfigurationZIndexFunctionChanged;
      }

      newProperty.PositioningFunctionChanged += @this.PathConfigurationPositionFunctionChanged;
      newProperty.ScalingFunctionChanged += @this.PathConfigurationScalingFunctionChanged;
      newProperty.ZIndexFunctionChanged += @this.PathConfigurationZIndexFunctionChanged;

      // The change events fire only on later changes, so the current values are copied right away.
      @this.UpdateFunctionsFromPathConfiguration();
    }

    /// <summary>
    /// The sender is the PathConfiguration that raised the event, because its Raise methods pass
    /// this.
    /// </summary>
    private void PathConfigurationPositionFunctionChanged( object sender, EventArgs e )
    {
      PathConfiguration pathConfiguration = ( PathConfiguration )sender;
      this.PositioningFunction = pathConfiguration.PositioningFunction;
    }

    private void PathConfigurationScalingFunctionChanged( object sender, EventArgs e )
    {
      PathConfiguration pathConfiguration = ( PathConfiguration )sender;
      this.ScalingFunction = pathConfiguration.ScalingFunction;
    }

    private void PathConfigurationZIndexFunctionChanged( object sender, EventArgs e )
    {
      PathConfiguration pathConfiguration = ( PathConfiguration )sender;
      this.ZIndexFunction = pathConfiguration.ZIndexFunction;
    }

    private void UpdateFunctionsFromPathConfiguration()
    {
      this.PositioningFunction = this.PathConfiguration.PositioningFunction;
      this.ScalingFunction = this.PathConfiguration.ScalingFunction;
      this.ZIndexFunction = this.PathConfiguration.ZIndexFunction;
    }

    /// <summary>
    /// True only for a positive StartOffset. For example, 0 gives false and 0.5 gives true.
    /// </summary>
    internal override bool BringLastItemToStartingPoint
    {
      get
      {
        return ( this.PathConfiguration.StartOffset > 0d );
      }
    }

    private PathGeometryHelper m_pathGeometryHelper = new PathGeometryHelper();
    /// <summary>
    /// Set only from the PathConfiguration's ScalingFunction, and returned by GetScalingFunction.
    /// </summary>
    internal IScalingFunction ScalingFunction { get; set; }
    private IZIndexFunction ZIndexFunction { get; set; }
    internal IOpacityFunction OpacityFunction { get; set; }

    internal override bool AllowStickyHeaders
    {
      get
      {
        return false;
      }
    }

    internal override IScalingFunction GetScalingFunction()
    {
      return this.ScalingFunction;
    }

    internal override IOpacityFunction GetOpacityFunction()
    {
      return this.OpacityFunction;
    }

    internal override IZIndexFunction GetZIndexFunction()
    {
      return this.ZIndexFunction;
    }

    /// <summary>
    /// Measures each container's extent contribution by its prepared height, whatever the shape of
    /// the path.
    /// </summary>
    internal override double GetConfigurationDistanceUsedForExtent( ListBoxContainerConfigurationBase configuration )
    {
      return configuration.PrepareSize.Height;
    }

    /// <summary>
    /// base.EndInitCore runs first, so IsActiveViewChanged can fire before the path functions are
    /// copied. The subscriptions here replace the ones that OnPathConfigurationChanged skipped
    /// during initialization.
    /// </summary>
    internal override void EndInitCore()
    {
      if( this.PathConfiguration == null )
      {
        throw new ListBoxException( "PathConfiguration cannot be null on the PathView." );
      }

      base.EndInitCore();

      this.PathConfiguration.PositioningFunctionChanged += this.PathConfigurationPositionFunctionChanged;
      this.PathConfiguration.ScalingFunctionChanged += this.PathConfigurationScalingFunctionChanged;
      this.PathConfiguration.ZIndexFunctionChanged += this.PathConfigurationZIndexFunctionChanged;
      this.UpdateFunctionsFromPathConfiguration();
    }
  }
}
