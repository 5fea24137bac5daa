/*
 * Builds and caches the positioning, scaling and z-index functions that a path layout uses, from a
 * path geometry and layout settings. Changes to the geometry, path padding, path stretch or
 * container padding throw away the cached flattened geometry and its point list, then build a new
 * PathPositioning from them. Each function property raises its own change event when it gets a
 * different instance, so a listener such as PathView can copy it. Between BeginInit and the
 * matching EndInit, rebuilds and events are held back. EndInitCore then requires a geometry and
 * rebuilds all three functions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Xceed.Wpf.ListBox.PositioningFunction;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Counts nested ISupportInitialize calls in m_initializingCount, and holds back rebuilds and
  /// events until the outermost EndInit.
  /// </summary>
  public class PathConfiguration : DependencyObject, ISupportInitialize
  {
    /// <summary>
    /// Registered with no change callback, so a new orientation takes effect only at the next
    /// positioning rebuild, which another property change or EndInit starts.
    /// </summary>
    public static readonly DependencyProperty ContainerOrientationProperty =
      DependencyProperty.Register( "ContainerOrientation", typeof( ContainerOrientation ), typeof( PathConfiguration ),
        new PropertyMetadata( ContainerOrientation.None ) );

    public ContainerOrientation ContainerOrientation
    {
      get
      {
        return ( ContainerOrientation )GetValue( ContainerOrientationProperty );
      }
      set
      {
        SetValue( ContainerOrientationProperty, value );
      }
    }

    public static readonly DependencyProperty ContainerPaddingProperty =
      DependencyProperty.Register( "ContainerPadding", typeof( double ), typeof( PathConfiguration ),
      new PropertyMetadata( ( double )10, new PropertyChangedCallback( OnContainerPaddingChanged ) ) );

    public double ContainerPadding
    {
      get
      {
        return ( double )GetValue( ContainerPaddingProperty );
      }
      set
      {
        SetValue( ContainerPaddingProperty, value );
      }
    }

    /// <summary>
    /// Runs after each ContainerPadding change and rebuilds the positioning function, which
    /// receives the padding as an argument.
    /// </summary>
    private static void OnContainerPaddingChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PathConfiguration @this = sender as PathConfiguration;

      if( @this == null )
        return;

      @this.UpdateFlattenPathGeometry();
    }

    public static readonly DependencyProperty PathGeometryProperty =
      DependencyProperty.Register( "PathGeometry", typeof( Geometry ), typeof( PathConfiguration ),
      new PropertyMetadata( null, new PropertyChangedCallback( OnPathGeometryChanged ) ) );

    public Geometry PathGeometry
    {
      get
      {
        return ( Geometry )GetValue( PathGeometryProperty );
      }
      set
      {
        SetValue( PathGeometryProperty, value );
      }
    }

    private static void OnPathGeometryChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PathConfiguration @this = sender as PathConfiguration;

      if( @this == null )
        return;

      // A GeometryGroup is refused here, before any rebuild, so the cached flattened data is never
      // built from one.
      if( e.NewValue is GeometryGroup )
      {
        throw new NotSupportedException( "GeometryGroup is not supported." );
      }

      @this.UpdateFlattenPathGeometry();
    }

    /// <summary>
    /// The metadata gives no default, so the default is an all-zero Thickness.
    /// </summary>
    public static readonly DependencyProperty PathPaddingProperty =
      DependencyProperty.Register( "PathPadding", typeof( Thickness ), typeof( PathConfiguration ),
      new PropertyMetadata( new PropertyChangedCallback( OnPathPaddingChanged ) ) );

    public Thickness PathPadding
    {
      get
      {
        return ( Thickness )GetValue( PathPaddingProperty );
      }
      set
      {
        SetValue( PathPaddingProperty, value );
      }
    }

    private static void OnPathPaddingChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PathConfiguration @this = sender as PathConfiguration;

      if( @this == null )
        return;

      @this.UpdateFlattenPathGeometry();
    }

    public static readonly DependencyProperty PathStretchProperty =
      DependencyProperty.Register( "PathStretch", typeof( Stretch ), typeof( PathConfiguration ),
      new PropertyMetadata( Stretch.Uniform, new PropertyChangedCallback( OnPathStretchChanged ) ) );

    public Stretch PathStretch
    {
      get
      {
        return ( Stretch )GetValue( PathStretchProperty );
      }
      set
      {
        SetValue( PathStretchProperty, value );
      }
    }

    private static void OnPathStretchChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
    {
      PathConfiguration @this = sender as PathConfiguration;

      if( @this == null )
        return;

      @this.UpdateFlattenPathGeometry();
    }

    /// <summary>
    /// Registered with no change callback, so the offset reaches the positioning function only when
    /// another change or EndInit rebuilds it. PathView also reads it directly to decide whether the
    /// last item is brought to the start.
    /// </summary>
    public static readonly DependencyProperty StartOffsetProperty =
      DependencyProperty.Register( "StartOffset", typeof( double ), typeof( PathConfiguration ),
      new PropertyMetadata( ( double )0 ) );

    public double StartOffset
    {
      get
      {
        return ( double )GetValue( StartOffsetProperty );
      }
      set
      {
        SetValue( StartOffsetProperty, value );
      }
    }

    /// <summary>
    /// Created on first read, so the getter never returns null and callers add stops straight into
    /// it.
    /// </summary>
    public ObservableCollection<ScalingStop> ScalingStops
    {
      get
      {
        if( m_scalingStops == null )
        {
          m_scalingStops = new ObservableCollection<ScalingStop>();
        }

        return m_scalingStops;
      }
    }

    public ObservableCollection<ZIndexStop> ZIndexStops
    {
      get
      {
        if( m_zIndexStops == null )
        {
          m_zIndexStops = new ObservableCollection<ZIndexStop>();
        }

        return m_zIndexStops;
      }
    }

    /// <summary>
    /// Passed to PathGeometryHelper.FlattenGeometry as its tolerance argument for every flatten.
    /// </summary>
    private const double TOLERANCE = 30d;

    private PathGeometryHelper m_pathGeometryHelper = new PathGeometryHelper();

    /// <summary>
    /// Flattens PathGeometry once and reuses the result until UpdateFlattenPathGeometry clears
    /// m_flattenedGeometryIsValid.
    /// </summary>
    private PathGeometry FlattenedGeometry
    {
      get
      {
        if( ( m_flattenedGeometry == null ) || ( !m_flattenedGeometryIsValid ) )
        {
          m_flattenedGeometry = m_pathGeometryHelper.FlattenGeometry( this.PathGeometry, TOLERANCE );
          m_flattenedGeometryIsValid = true;
        }

        return m_flattenedGeometry;
      }
    }

    /// <summary>
    /// Rebuilds the point list only after it has been invalidated, reading FlattenedGeometry, which
    /// refreshes itself first if it is also stale.
    /// </summary>
    private List<Point> PointsOnFlattenedPathGeometry
    {
      get
      {
        if( m_pointsOnFlattenedPathGeometry == null )
        {
          m_pointsOnFlattenedPathGeometry = new List<Point>();
        }

        if( !m_pointsOnFlattendPathGeometryIsValid )
        {
          m_pointsOnFlattenedPathGeometry = GeometryHelper.GetPointsOnFlattenedPath( this.FlattenedGeometry );
          m_pointsOnFlattendPathGeometryIsValid = true;
        }

        return m_pointsOnFlattenedPathGeometry;
      }
    }
    /// <summary>
    /// Greater than zero between BeginInit and the matching EndInit. IsInitializing is derived from
    /// it.
    /// </summary>
    private int m_initializingCount;
    private bool m_pointsOnFlattendPathGeometryIsValid;
    private List<Point> m_pointsOnFlattenedPathGeometry;
    private bool m_flattenedGeometryIsValid;
    private PathGeometry m_flattenedGeometry;
    private ObservableCollection<ScalingStop> m_scalingStops;
    private ObservableCollection<ZIndexStop> m_zIndexStops;
    private PositioningFunctionBase m_positioningFunction;
    private IScalingFunction m_scalingFunction;
    private IZIndexFunction m_zIndexFunction;

    internal IScalingFunction ScalingFunction
    {
      get
      {
        return m_scalingFunction;
      }
      set
      {
        // Raises an event only when a different instance is assigned. During initialization the
        // event is skipped, and EndInitCore assigns the function again afterwards, once the
        // counter is back at zero.
        if( m_scalingFunction != value )
        {
          m_scalingFunction = value;

          if( !this.IsInitializing )
          {
            this.RaiseScalingFunctionChanged();
          }
        }
      }
    }

    internal event EventHandler ScalingFunctionChanged;

    internal void RaiseScalingFunctionChanged()
    {
      if( this.ScalingFunctionChanged != null )
      {
        this.ScalingFunctionChanged( this, EventArgs.Empty );
      }
    }

    internal IZIndexFunction ZIndexFunction
    {
      get
      {
        return m_zIndexFunction;
      }
      set
      {
        if( m_zIndexFunction != value )
        {
          m_zIndexFunction = value;

          if( !this.IsInitializing )
          {
            this.RaiseZIndexFunctionChanged();
          }
        }
      }
    }

    internal event EventHandler ZIndexFunctionChanged;

    internal void RaiseZIndexFunctionChanged()
    {
      if( this.ZIndexFunctionChanged != null )
      {
        this.ZIndexFunctionChanged( this, EventArgs.Empty );
      }
    }

    internal PositioningFunctionBase PositioningFunction
    {
      get
      {
        return m_positioningFunction;
      }
      set
      {
        if( m_positioningFunction != value )
        {
          m_positioningFunction = value;

          if( !this.IsInitializing )
          {
            this.RaisePositioningFunctionChanged();
          }
        }
      }
    }

    internal event EventHandler PositioningFunctionChanged;

    internal void RaisePositioningFunctionChanged()
    {
      if( this.PositioningFunctionChanged != null )
      {
        this.PositioningFunctionChanged( this, EventArgs.Empty );
      }
    }

    /// <summary>
    /// Both validity flags must be cleared before UpdatePositioningFunction runs. Otherwise
    /// PathPositioning would get points from the previous geometry or padding. During
    /// initialization nothing is invalidated, and EndInitCore calls this method again.
    /// </summary>
    private void UpdateFlattenPathGeometry()
    {
      if( this.IsInitializing )
        return;

      m_flattenedGeometryIsValid = false;
      m_pointsOnFlattendPathGeometryIsValid = false;

      this.UpdatePositioningFunction();
    }

    /// <summary>
    /// Needs a non-null PathGeometry for its Bounds; EndInitCore checks this, and while it is null
    /// the current function is kept until a geometry is set.
    /// </summary>
    private void UpdatePositioningFunction()
    {
      if( this.PathGeometry == null )
        return;

      // The points come from the flattened copy, but the bounds come from the unflattened
      // PathGeometry. Each call builds a new instance, so the setter always raises
      // PositioningFunctionChanged once initialization is over.
      this.PositioningFunction = new PathPositioning( this.PointsOnFlattenedPathGeometry,
         this.PathGeometry.Bounds, this.PathPadding, this.PathStretch, this.ContainerOrientation,
         this.ContainerPadding, this.StartOffset );
    }

    /// <summary>
    /// An empty stop collection gives a null scaling function instead of a function with no stops.
    /// In this class the method is called only from EndInitCore, so stops added later are not
    /// picked up here.
    /// </summary>
    private void UpdateScalingFunction()
    {
      ObservableCollection<ScalingStop> scalingStops = this.ScalingStops;

      if( ( scalingStops == null ) || ( scalingStops.Count == 0 ) )
      {
        this.ScalingFunction = null;
        return;
      }

      this.ScalingFunction = new ScalingStopFunction()
      {
        ScalingStops = scalingStops
      };
    }

    /// <summary>
    /// Works like UpdateScalingFunction. Zero stops clear ZIndexFunction, and any stops give a new
    /// ZIndexFunction built over the ZIndexStops collection.
    /// </summary>
    private void UpdateZIndexFunction()
    {
      ObservableCollection<ZIndexStop> zIndexStops = this.ZIndexStops;

      if( ( zIndexStops == null ) || ( zIndexStops.Count == 0 ) )
      {
        this.ZIndexFunction = null;
        return;
      }

      this.ZIndexFunction = new ZIndexFunction()
      {
        ZIndexStops = zIndexStops
      };
    }

    void ISupportInitialize.BeginInit()
    {
      m_initializingCount++;
      this.BeginInitCore();
    }

    /// <summary>
    /// An unmatched EndInit throws before the counter is decremented. For example, after BeginInit
    /// twice, the first EndInit only lowers the count to 1, and the second lowers it to 0 and runs
    /// EndInitCore.
    /// </summary>
    void ISupportInitialize.EndInit()
    {
      if( m_initializingCount == 0 )
      {
        throw new InvalidOperationException( "An attempt has been made to call EndInit when no call to BeginInit has been made." );
      }
      m_initializingCount--;

      if( m_initializingCount == 0 )
      {
        this.EndInitCore();
      }
    }

    internal bool IsInitializing
    {
      get
      {
        return ( m_initializingCount > 0 );
      }
    }

    internal virtual void BeginInitCore()
    {
    }

    /// <summary>
    /// Runs once the counter is zero, so IsInitializing is false here. The three updates therefore
    /// do their work and raise their change events. A null geometry is rejected first, because
    /// positioning needs its Bounds.
    /// </summary>
    internal virtual void EndInitCore()
    {
      if( this.PathGeometry == null )
      {
        throw new ListBoxException( "PathGeometry cannot be null." );
      }

      this.UpdateFlattenPathGeometry();
      this.UpdateScalingFunction();
      this.UpdateZIndexFunction();
    }
  }
}
