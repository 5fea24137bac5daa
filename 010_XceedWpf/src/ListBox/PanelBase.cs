/*
 * Hosts and virtualizes ListBox containers. It walks the data enumerator forward and backward from
 * a current item, asks a positioning function where each item or group header goes, and records
 * the results as container descriptions. Those descriptions are then realized by reusing mapped,
 * focused or recycled containers, or by creating new ones. Scroll offsets are item indexes, not
 * pixels: along the scrolling axis the extent is the item count, and a ScrollManager animates a
 * fractional index that SetVerticalOffsetCore turns into enumerator moves and a viewport rebuild.
 * Keyboard, mouse and IScrollInfo requests all end in ScrollToIndex, ForceItemOffset or
 * JumpToPath, and focus and selection are settled afterwards, often through dispatcher callbacks.
 * Containers that cannot be recycled yet wait on a list that is processed after layouts and
 * transitions finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Xceed.Wpf.Compatibility;

using Xceed.Wpf.Data;

using Xceed.Wpf.ListBox.PositioningFunction;
using Xceed.Wpf.ListBox.Utils;

using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Abstract base for the ListBox panels. Derived panels change its behaviour through the virtual
  /// members (orientation, positioning, opacity, scaling and z-index functions, sticky headers),
  /// while this class keeps scrolling, recycling, layout passes and keyboard navigation.
  /// </summary>
  public abstract class PanelBase : Panel, IScrollInfo, ISupportInitialize, IWeakEventListener
  {
    /// <summary>
    /// The ScrollManager and EnumeratorHelper handlers are attached here, once. Index changes from
    /// the ScrollManager drive SetVerticalOffsetCore, and finished enumerator moves update the
    /// reported offset. The two helper objects keep a back reference to this panel.
    /// </summary>
    internal PanelBase()
    {
      this.ScrollManager = new ScrollManager( this );
      this.ScrollManager.ActualScrollIndexChanged += this.OnScrollManagerActualScrollIndexChanged;
      this.ScrollManager.ScrollCompleted += this.OnScrollManagerScrollCompleted;

      this.EnumeratorHelper = new EnumeratorHelper();
      this.EnumeratorHelper.MoveCompleted += this.OnEnumeratorMoveCompleted;

      this.LayoutManager = new PanelLayoutManager( this );
      this.SelectionAndFocusManager = new PanelSelectionAndFocusManager( this );
    }

    internal abstract ContainerLayoutMode GetPositioningContainerLayoutMode();

    /// <summary>
    /// Read from the ListBox.ParentListBoxProperty value, so it is null until the panel is hosted
    /// by a ListBox. Many methods below use it without a null check and therefore need a hosted
    /// panel.
    /// </summary>
    internal ListBox ParentListBox
    {
      get
      {
        return this.GetValue( ListBox.ParentListBoxProperty ) as ListBox;
      }
    }

    internal virtual void OnParentListBoxChanged( PanelBase panel, DependencyPropertyChangedEventArgs e )
    {
    }

    /// <summary>
    /// Entry point for the IScrollInfo offset setters, such as a scrollbar thumb drag. Horizontal
    /// requests always animate. Vertical requests animate only when there is no parent ListBox or
    /// its ItemScrollingBehavior is not Pixel, so Pixel scrolling applies the offset with zero
    /// duration.
    /// </summary>
    private void SetScrollInfoOffset( double offset, bool vertical )
    {
      if( !vertical )
      {
        this.SetHorizontalOffset( offset );
        return;
      }
      var parentListBox = this.ParentListBox;
      var animate = ( parentListBox == null )
        || ( parentListBox.ItemScrollingBehavior != ItemScrollingBehavior.Pixel );
      this.SetVerticalOffset( offset, false, animate );
    }

    private bool IsDeferredScrollingEnabled( bool fromIScrollInfoLineOrPageOperation, bool vertical )
    {
      return false;
    }

    private void SetDeferredOffset( double offset, bool vertical )
    {
    }

    private void UpdateOffsets()
    {
    }

    /// <summary>
    /// Layout fills a viewport item by item, so the panel needs a finite size. An infinite or NaN
    /// dimension throws, except inside a designer, where 640 wide or 480 high is used instead.
    /// </summary>
    protected override Size MeasureOverride( Size availableSize )
    {
      var isDesignMode = CompatibilityUtils.IsInDesignTool || Xceed.Utils.Compatibility.DesignerProperties.GetIsInDesignMode();
      if( double.IsInfinity( availableSize.Width ) || double.IsNaN( availableSize.Width ) )
      {
        if( !isDesignMode )
        {
          throw new InvalidOperationException( "An attempt was made to use the ListBox in an unconstrained environment (e.g., StackPanel without set values for the Width and Height properties)." );
        }

        availableSize.Width = 640.0d;
      }

      if( double.IsInfinity( availableSize.Height ) || double.IsNaN( availableSize.Height ) )
      {
        if( !isDesignMode )
        {
          throw new InvalidOperationException( "An attempt was made to use the ListBox in an unconstrained environment (e.g., StackPanel without set values for the Width and Height properties)." );
        }

        availableSize.Height = 480.0d;
      }

      // While layout is deferred, the skipped measure is only recorded. Disposing the last
      // DeferLayoutUpdateDisposable sees the flag and calls InvalidateMeasure, so the pass runs
      // again later.
      if( this.LayoutManager.IsLayoutInhibited )
      {
        this.MeasureOverrideInhibited = true;
        return availableSize;
      }

      // Measure containers to get their Desired Size.
      foreach( ListBoxContainer container in this.Children )
      {
        // Measuring a container can change the cached size of its configuration. Any such change
        // forces a viewport rebuild below, even when the viewport size and the extent are
        // unchanged.
        container.Measure( availableSize );

        if( ( container.Configuration != null ) && ( container.Configuration.UpdateCachedSize( container ) ) )
        {
          m_forceRefresh = true;
        }
      }

      var oldViewportSizeInPixels = this.ViewportSizeInPixels;
      // Assigning a different size also pushes the new size to the positioning function through
      // UpdatePositionningFunction.
      this.ViewportSizeInPixels = availableSize;

      // The helper updates extent, viewport and offsets as a side effect, and it is evaluated
      // before m_forceRefresh, so it runs on every measure pass that gets this far.
      if( PanelBase.ShouldUpdateIScrollInfoFromMeasureOverrideHelper( this, availableSize, oldViewportSizeInPixels, this.GetScrollingOrientation() ) || m_forceRefresh )
      {
        // During an active scroll the scroll owner is not invalidated here;
        // OnScrollManagerScrollCompleted refreshes it once when the scroll ends.
        if( !this.ScrollManager.IsScrollManagerActive )
        {
          this.InvalidateScrollInfo();
        }

        this.LayoutManager.UpdateViewportContent( availableSize );
      }

      // The flag set by Refresh or by a cached-size change is consumed by this single measure
      // pass.
      m_forceRefresh = false;

      // The whole available size is returned, so the panel fills its slot rather than sizing
      // itself to its content.
      return availableSize;
    }

    protected override Size ArrangeOverride( Size finalSize )
    {
      // Same deferral rule as MeasureOverride; the recorded flag makes the deferral scope call
      // InvalidateArrange when it ends and no measure is pending.
      if( this.LayoutManager.IsLayoutInhibited )
      {
        this.ArrangeOverrideInhibited = true;
        return finalSize;
      }

      foreach( ListBoxContainer container in this.Children )
      {
        // Every container is arranged at the origin with its desired size. Where it appears is set
        // separately through AbsoluteOffset and UpdateLayoutTransform, which is why containers can
        // be parked out of view by offset alone.
        container.Arrange( new Rect( new Point( 0, 0 ), new Size( container.DesiredSize.Width, container.DesiredSize.Height ) ) );
      }

      // The existing clip geometry is reused when there is one. Clipping to the final size keeps
      // containers that are placed or animated outside the panel from being drawn over
      // neighbouring elements.
      var previousRect = this.Clip as System.Windows.Media.RectangleGeometry;

      if( previousRect == null )
      {
        previousRect = new System.Windows.Media.RectangleGeometry();
      }

      previousRect.Rect = new Rect( PanelBase.EmptyPoint, finalSize );
      this.Clip = previousRect;

      return finalSize;
    }

    /// <summary>
    /// Makes sure the configuration for this path's kind has a measured size. The group header
    /// configuration is used when the last child is a GroupDataItem, the item configuration
    /// otherwise. One reference container per kind is prepared, measured and stored; once stored,
    /// later calls skip the measure until Refresh clears both references.
    /// </summary>
    internal void ComputeEstimatedSizeForConfig( DataPath datapath, Size viewport )
    {
      var parentListBox = this.ParentListBox;
      ListBoxContainerConfigurationBase configItem = parentListBox.GetContainerFactory( ConfigurationType.Item );
      ListBoxContainerConfigurationBase configGroup = parentListBox.GetContainerFactory( ConfigurationType.GroupHeader );

      var isGroup = datapath.LastChild is GroupDataItem;

      ListBoxContainerConfigurationBase currentConfig;
      ListBoxContainer toPrepare;

      bool wasMappedToOldRecycled = false;
      // Chooses configuration and cached reference by kind, so items and group headers keep
      // separate reference containers.
      if( isGroup )
      {
        currentConfig = configGroup;
        toPrepare = m_referenceContainerForGroup;
      }
      else
      {
        currentConfig = configItem;
        toPrepare = m_referenceContainerForItem;
      }

      // With no reference yet, a container already mapped to this path is preferred, because it is
      // already prepared for the same data.
      if( toPrepare == null )
      {
        // Check if it's already mapped
        if( this.LayoutManager.DataPathToContainerMapping.TryGetValue( datapath, out toPrepare ) )
        {
          // The mapped container stays in the mapping and must not be recycled.
          wasMappedToOldRecycled = true;
        }

        // No mapped container exists, so one comes from the waiting list, from a recycle bin, or
        // is newly created.
        if( toPrepare == null )
        {
          toPrepare = this.GetAvailableContainer( currentConfig, 0, datapath );
        }

        // Preparing with the real data and measuring against the viewport gives UpdateCachedSize a
        // measured container to read from.
        parentListBox.PrepareContainerForItem( toPrepare, datapath );
        toPrepare.Measure( viewport );
        currentConfig.UpdateCachedSize( toPrepare );

        if( !wasMappedToOldRecycled )
        {
          // Put it into recycle queue to avoid memory pressure / initialization overhead
          // Since there's no item / group with the same datapath, it's perfectly
          // fine to mark it recycle even if it's focused
          toPrepare.RecycleEvenIfFocused = true;
          // A borrowed container goes back out of view; if GetIsElligibleForRecycling refuses it,
          // it lands on the waiting list instead of a bin.
          this.RecycleContainerAndLayoutOutOfView( toPrepare );
        }
      }

      // The reference is stored even after it was recycled, so further calls for this kind skip
      // measuring until Refresh sets both fields back to null.
      if( isGroup )
      {
        m_referenceContainerForGroup = toPrepare;
      }
      else
      {
        m_referenceContainerForItem = toPrepare;
      }
    }

    /// <summary>
    /// Plain mean of the cached item height and the cached group header height: 30 and 20 give 25.
    /// A missing configuration counts as height 0, so items of 30 with no group header
    /// configuration give 15. OnUpdateViewportCompleted copies the result to
    /// ScrollManager.AverageItemSize after each viewport update.
    /// </summary>
    internal virtual double GetAverageContainerSize()
    {
      var parentListBox = this.ParentListBox;
      ListBoxContainerConfigurationBase configItem = parentListBox.GetContainerFactory( ConfigurationType.Item );
      ListBoxContainerConfigurationBase configGroup = parentListBox.GetContainerFactory( ConfigurationType.GroupHeader );

      var sizeOfItem = default( Size );
      var sizeOfGroup = default( Size );

      if( configItem != null )
      {
        sizeOfItem = configItem.CachedSize;
      }

      if( configGroup != null )
      {
        sizeOfGroup = configGroup.CachedSize;
      }

      var averageHeightInPixels = ( ( sizeOfItem.Height ) + ( sizeOfGroup.Height ) ) / 2.0d;
      return averageHeightInPixels;
    }

    /// <summary>
    /// Reuse comes first through DequeueRecycledContainer; a new container is created only when
    /// neither the waiting list nor the bin can supply one. The data path lets the waiting list
    /// return the container already built for that same path.
    /// </summary>
    internal ListBoxContainer GetAvailableContainer( ListBoxContainerConfigurationBase configuration, int zOrder, DataPath dataPath )
    {
      ListBoxContainer availableContainer = this.DequeueRecycledContainer( configuration, dataPath );

      if( availableContainer == null )
      {
        availableContainer = this.CreateNewContainer( configuration, zOrder );
      }

      return availableContainer;
    }

    internal virtual void AdjustContainerTargetPosition( ListBoxContainer container )
    {
    }

    /// <summary>
    /// Chooses the group header configuration when the path ends in a GroupDataItem, the item
    /// configuration otherwise. A null path throws, since both layout passes depend on a real path
    /// here.
    /// </summary>
    private ListBoxContainerConfigurationBase GetContainerConfigurationFromDataPath( DataPath dataPath, ListBoxContainerConfigurationBase itemConfiguration, ListBoxContainerConfigurationBase groupHeaderConfiguration )
    {
      if( dataPath == null )
        throw new ArgumentNullException( "DataPath shouldn't be null here.", "dataPath" );

      if( dataPath.LastChild is Xceed.Wpf.Data.GroupDataItem )
      {
        return groupHeaderConfiguration;
      }
      else
      {
        return itemConfiguration;
      }
    }

    /// <summary>
    /// Only mapped containers are invalidated. The sticky header is left out because
    /// GetLayoutedContainers is called with false.
    /// </summary>
    private void InvalidateContainerPreparation()
    {
      var containers = this.LayoutManager.GetLayoutedContainers( false );

      foreach( ListBoxContainer container in containers )
      {
        container.InvalidatePrepare();
      }
    }

    /// <summary>
    /// Containers that GetIsElligibleForRecycling refused. They stay in Children, parked out of
    /// view, until ProcessRecyclingWaitingList retries them or DequeueRecycledContainer hands one
    /// back for the same data path. Being a HashSet, adding a container twice keeps one entry.
    /// </summary>
    private readonly HashSet<ListBoxContainer> m_recyclingWaitingList = new HashSet<ListBoxContainer>();

    /// <summary>
    /// Starts as Size.Empty, so the first real viewport always counts as a change and reaches the
    /// positioning function.
    /// </summary>
    private Size m_viewportSizeInPixels = Size.Empty;

    /// <summary>
    /// Queues of collapsed, recycled containers keyed by ConfigurationType, so an item container is
    /// never handed out for a group header or the reverse.
    /// </summary>
    private Dictionary<object, Queue<ListBoxContainer>> m_recycleBins = new Dictionary<object, Queue<ListBoxContainer>>();

    internal PanelLayoutManager LayoutManager { get; private set; }
    internal PanelSelectionAndFocusManager SelectionAndFocusManager { get; private set; }

    internal EnumeratorHelper EnumeratorHelper { get; private set; }

    /// <summary>
    /// Set when MeasureOverride or ArrangeOverride returns early while layout is deferred.
    /// DeferLayoutUpdateDisposable reads both and clears them when the outermost scope ends.
    /// </summary>
    internal bool MeasureOverrideInhibited { get; set; }
    internal bool ArrangeOverrideInhibited { get; set; }

    internal virtual bool BringLastItemToStartingPoint
    {
      get
      {
        return false;
      }
    }

    private Size m_actualContainerSize = new Size( 0, 0 );
    /// <summary>
    /// Both layout passes set this to the item configuration's PrepareSize at their start.
    /// </summary>
    internal Size ActualContainerSize
    {
      get
      {
        return m_actualContainerSize;
      }
      set
      {
        if( value != m_actualContainerSize )
        {
          m_actualContainerSize = value;
        }
      }
    }

    /// <summary>
    /// Updated by MeasureOverride. A change is forwarded to the positioning function, which uses it
    /// as the effective viewport for placing containers.
    /// </summary>
    internal Size ViewportSizeInPixels
    {
      get
      {
        return m_viewportSizeInPixels;
      }
      set
      {
        var oldViewportSizeInPixels = m_viewportSizeInPixels;
        if( oldViewportSizeInPixels != value )
        {
          m_viewportSizeInPixels = value;
          this.UpdatePositionningFunction();
        }
      }
    }

    /// <summary>
    /// Swapping the function re-lays out the content through a view-changed transition, but only
    /// once the element is initialized.
    /// </summary>
    internal virtual PositioningFunctionBase PositioningFunction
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
          if( this.IsInitialized )
            this.LayoutManager.LaunchViewChangedTransition();
        }
      }
    }

    private int InjectedGroupHeaderCount { get; set; }

    internal virtual bool IsContainerOutOfViewportSupported
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// These defaults return null, which LayoutContainer turns into opacity 1, scale 1 and ZIndex
    /// -1; derived panels override them to add effects.
    /// </summary>
    internal virtual IOpacityFunction GetOpacityFunction()
    {
      return null;
    }

    internal virtual IScalingFunction GetScalingFunction()
    {
      return null;
    }

    internal virtual IZIndexFunction GetZIndexFunction()
    {
      return null;
    }

    /// <summary>
    /// The extent distance of a configuration defaults to its prepared height.
    /// </summary>
    internal virtual double GetConfigurationDistanceUsedForExtent( ListBoxContainerConfigurationBase configuration )
    {
      return configuration.PrepareSize.Height;
    }

    internal virtual bool AllowStickyHeaders
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// By default the item offset is the vertical offset, so forcing it goes through
    /// ForceVerticalOffset.
    /// </summary>
    internal virtual void ForceItemOffset( double offset )
    {
      this.ForceVerticalOffset( offset );
    }

    /// <summary>
    /// Keeps IScrollInfo in item units. Along the scrolling axis the extent is the item count;
    /// across it the extent and the viewport equal the available pixels. For a vertical panel 400
    /// px wide showing 120 items, ExtentHeight becomes 120 and ExtentWidth and ViewportWidth become
    /// 400. Returns true when an extent changed or the viewport length along the scrolling axis
    /// changed.
    /// </summary>
    internal static bool ShouldUpdateIScrollInfoFromMeasureOverrideHelper( PanelBase panelBase, Size availableSize, Size currentAvailableSize, Orientation orientation )
    {
      bool isSizeChanged = false;
      var enumeratorWrapper = panelBase.ParentListBox.DataSourceEnumeratorWrapper;
      var index = enumeratorWrapper.Index;
      double count = enumeratorWrapper.ItemCount;

      if( orientation == Orientation.Vertical )
      {
        if( panelBase.ExtentHeight != count )
        {
          panelBase.ExtentHeight = count;
          isSizeChanged = true;
        }

        if( panelBase.ExtentWidth != availableSize.Width )
        {
          panelBase.ExtentWidth = availableSize.Width;
          isSizeChanged = true;
        }

        isSizeChanged |= ( currentAvailableSize.Height != availableSize.Height );

        panelBase.ViewportWidth = panelBase.ExtentWidth;

        // Without a running scroll, the offset is resynchronized with the enumerator: an offset of
        // 7.4 with enumerator index 9 is forced to 9. Then, if the viewport would run past the
        // last item, SetVerticalOffset clamps it back into the extent.
        if( !panelBase.ScrollManager.IsScrollManagerActive )
        {
          if( Math.Floor( panelBase.VerticalOffset ) != index )
          {
            panelBase.ForceVerticalOffset( index );
          }

          if( panelBase.VerticalOffset + panelBase.ViewportHeight > count )
          {
            panelBase.SetVerticalOffset( index );
          }
        }
      }
      else
      {
        // Horizontal mirror of the branch above: the item count becomes the width extent and the
        // pixel height becomes the cross extent.
        if( panelBase.ExtentWidth != count )
        {
          panelBase.ExtentWidth = count;
          isSizeChanged = true;
        }

        if( panelBase.ExtentHeight != availableSize.Height )
        {
          panelBase.ExtentHeight = availableSize.Height;
          isSizeChanged = true;
        }

        isSizeChanged |= ( currentAvailableSize.Width != availableSize.Width );

        panelBase.ViewportHeight = panelBase.ExtentHeight;

        // Same resynchronization as the vertical branch, applied to HorizontalOffset.
        if( !panelBase.ScrollManager.IsScrollManagerActive )
        {
          if( Math.Floor( panelBase.HorizontalOffset ) != index )
          {
            panelBase.ForceHorizontalOffset( enumeratorWrapper.Index );
          }

          if( panelBase.HorizontalOffset + panelBase.ViewportWidth > count )
          {
            panelBase.SetHorizontalOffset( index );
          }
        }
      }

      return isSizeChanged;
    }

    /// <summary>
    /// A new container joins every running transition first, so it animates with the others, and
    /// only then enters Children.
    /// </summary>
    private ListBoxContainer CreateNewContainer( ListBoxContainerConfigurationBase configuration, int zOrder )
    {
      var container = configuration.CreateContainer();

      this.LayoutManager.AddNewContainerToCurrentTransitions( container );

      this.AddContainerToPanel( container, zOrder );
      return container;
    }

    /// <summary>
    /// Returns a depth relationship rather than an ordering. A null or root first path gives 0, and
    /// a null or root second path gives minus the first depth. Otherwise the first differing level
    /// i gives i minus the first depth, and a full match gives the second depth minus 1 minus the
    /// first depth. With [G1,I1] and [G2,I2] the mismatch at level 0 gives -2; with [G1,I1] and
    /// [G1,I2] it gives -1. IsDataPathAGroupBreak treats any value below -1 as a new group.
    /// </summary>
    private static int CompareDataPaths( DataPath firstDataPath, DataPath secondDataPath )
    {
      if( firstDataPath == null || firstDataPath.Depth == 0 )
      {
        // 1. Check for root conditions.
        return 0;
      }

      if( secondDataPath == null || secondDataPath.Depth == 0 )
      {
        // 2. Check for root conditions: If the first datapath is
        // not the root then it means it's "after" and so using the
        // negative returns the right value.
        return -firstDataPath.Depth;
      }

      int firstDepth = firstDataPath.Depth;
      int secondDepth = secondDataPath.Depth - 1;
      int i = 0;

      // 3. We know first is guaranteed to be >= 1 since it was checked before
      // and second is at least 0, so the comparison is doable
      for( ; i != firstDepth; ++i )
      {
        if( firstDataPath[ i ].Equals( secondDataPath[ i ] ) == false )
        {
          return ( i - firstDepth );
        }
      }

      return secondDepth - i;
    }

    /// <summary>
    /// A different enumerator starts at offset 0; assigning the same enumerator again keeps the
    /// current offset.
    /// </summary>
    internal void InitializeDataSourceEnumerator( Xceed.Wpf.Data.DataSourceEnumeratorWrapper dataSourceEnumerator )
    {
      if( this.EnumeratorHelper.DataEnumerator != dataSourceEnumerator )
        this.ForceItemOffset( 0.0d );

      this.EnumeratorHelper.DataEnumerator = dataSourceEnumerator;
    }

    /// <summary>
    /// Pushes the current pixel viewport into the positioning function; nothing happens while no
    /// function is set.
    /// </summary>
    private void UpdatePositionningFunction()
    {
      if( this.PositioningFunction != null )
        this.PositioningFunction.UpdateEffectiveViewportSizeInPixels( this.ViewportSizeInPixels );
    }

    #region Recycling

    private void AddContainerToRecyclingWaitingList( ListBoxContainer container )
    {
      m_recyclingWaitingList.Add( container );
    }

    private void RemoveContainerFromRecyclingWaitingList( ListBoxContainer container )
    {
      m_recyclingWaitingList.Remove( container );
    }

    /// <summary>
    /// The waiting list is retried as a whole: each entry either moves to a bin or stays queued and
    /// parked.
    /// </summary>
    private void ProcessRecyclingWaitingList()
    {
      // While processing the recycling list a container might be recycled while
      // being on the waiting list, so we work on a copy of the list.
      foreach( ListBoxContainer item in m_recyclingWaitingList.ToList() )
      {
        this.RecycleContainerAndLayoutOutOfView( item );
      }
    }

    /// <summary>
    /// Either recycles the container or leaves it waiting. Recycling removes it from the waiting
    /// list, strips its animations, queues it in its bin and clears it from the ListBox. In both
    /// cases it is parked at (-9999, -9999) with opacity 0, no rotation and scale 1, so a container
    /// that cannot be recycled stays in the tree but off screen.
    /// </summary>
    private void RecycleContainerAndLayoutOutOfView( ListBoxContainer container )
    {
      var recycled = container.GetIsElligibleForRecycling();
      if( recycled )
      {
        this.RemoveContainerFromRecyclingWaitingList( container );
        container.RemoveAllAnimations();
        this.RecycleContainer( container );
        this.ParentListBox.ClearContainerForItem( container );
      }
      else
      {
        this.AddContainerToRecyclingWaitingList( container );
      }

      // These reset values are applied whether or not the container was recycled, so a waiting
      // container never shows stale content.
      container.AbsoluteOpacity = DefaultContainerOpacity;
      container.AbsoluteOffset = OutOfViewPoint;
      container.AbsoluteRotationAngle = 0;
      container.AbsoluteScaleFactor = 1;
      container.UpdateLayoutTransform();

      if( recycled )
      {
        // The notification comes only after the out-of-view state is applied, and only for
        // containers that were actually recycled.
        container.OnRecycledAndLayoutedOutOfView();
      }
    }

    /// <summary>
    /// Collapses the container and queues it by configuration type, creating the queue the first
    /// time a type is recycled. The mapping entry is removed by the container's own DataPath, and
    /// only when the container is mapped at all; ContainsValue scans every entry.
    /// </summary>
    private void RecycleContainer( ListBoxContainer container )
    {
      Queue<ListBoxContainer> queue = null;
      ConfigurationType index = container.Configuration.ConfigurationType;

      if( !m_recycleBins.TryGetValue( index, out queue ) )
      {
        queue = new Queue<ListBoxContainer>();
        m_recycleBins[ index ] = queue;
      }

      container.Visibility = Visibility.Collapsed;
      queue.Enqueue( container );

      if( this.LayoutManager.DataPathToContainerMapping.ContainsValue( container ) )
      {
        this.LayoutManager.RemoveDataPathToContainerMapping( container.DataPath );
      }
    }

    /// <summary>
    /// Two sources are tried in order: a waiting container with the same configuration type and an
    /// equal data path, then the bin for that type. A bin hands out a container only while it holds
    /// more than one, so one recycled container per type stays queued. Whatever is returned is made
    /// Visible again; null tells the caller to create a container.
    /// </summary>
    private ListBoxContainer DequeueRecycledContainer( ListBoxContainerConfigurationBase configuration, DataPath dataPath )
    {
      ListBoxContainer dequeuedContainer = null;
      ConfigurationType configurationType = configuration.ConfigurationType;

      // We look for a "new item" to handle the case where we have "cancel" the
      // add operation so that our added (but not really added, just previewed)
      // item is still in the recycling waiting list and must be reused.
      if( dataPath != null && ( m_recyclingWaitingList.Count > 0 ) )
      {
        // The data path must match too, so a waiting container is only reused for the same item it
        // was showing, not filled with other data.
        dequeuedContainer = m_recyclingWaitingList.Where( ( item ) => item.Configuration.ConfigurationType == configurationType && Object.Equals( item.DataPath, dataPath ) ).FirstOrDefault();

        if( dequeuedContainer != null )
        {
          this.RemoveContainerFromRecyclingWaitingList( dequeuedContainer );
        }
      }

      if( dequeuedContainer == null )
      {
        // Get the recycled container which will have its content replaced by
        // another item.
        Queue<ListBoxContainer> bin = null;
        if( m_recycleBins.TryGetValue( configurationType, out bin ) && ( bin.Count > 1 ) )
        {
          dequeuedContainer = bin.Dequeue();
        }
      }

      if( dequeuedContainer != null )
      {
        dequeuedContainer.Visibility = Visibility.Visible;
      }

      return dequeuedContainer;
    }

    /// <summary>
    /// Empties every bin and the waiting list. The containers are not removed from Children here;
    /// ResetPanel clears Children just before calling this.
    /// </summary>
    private void ClearRecycleQueues()
    {
      foreach( Queue<ListBoxContainer> queue in m_recycleBins.Values )
      {
        queue.Clear();
      }

      m_recycleBins.Clear();
      m_recyclingWaitingList.Clear();
    }

    #endregion

    #region Add/Remove/Replace

    /// <summary>
    /// Each loaded tuple pairs the old path with the new one; entries that are not DataPath
    /// instances become null.
    /// </summary>
    private void ProcessItemsReplace( IEnumerable<Tuple<object, object>> loadedItems )
    {
      foreach( var tuple in loadedItems )
      {
        this.ProcessItemReplace( tuple.Item1 as DataPath, tuple.Item2 as DataPath );
      }
    }

    /// <summary>
    /// Paths are matched by equal depth and by the same LastChild instance, not by DataPath.Equals.
    /// The current position, the sticky header, the pending selection and the container mapping are
    /// each moved from the old path to the new one, in that order.
    /// </summary>
    private void ProcessItemReplace( DataPath oldDataPath, DataPath newDataPath )
    {
      // Fix CurrentPosition DataPath
      if( ( this.EnumeratorHelper.CurrentDataPath != null )
          && ( this.EnumeratorHelper.CurrentDataPath.Depth == oldDataPath.Depth )
          && ( this.EnumeratorHelper.CurrentDataPath.LastChild == oldDataPath.LastChild ) )
      {
        this.EnumeratorHelper.CurrentDataPath = newDataPath;
      }

      // Fix sticky container if the item is visible by it.
      ListBoxContainer stickyContainer = this.LayoutManager.StickyHeader;
      if( ( stickyContainer != null )
          && ( stickyContainer.DataPath.Depth == oldDataPath.Depth )
          && ( stickyContainer.DataPath.LastChild == oldDataPath.LastChild ) )
      {
        // The sticky header shows the group one level above the new item, so it is prepared again
        // with that ancestor path, never shallower than depth 1.
        DataPath newParentDataPath = newDataPath.CreateAncestorPath( Math.Max( 1, newDataPath.Depth - 1 ) );
        this.ParentListBox.PrepareContainerForItem( stickyContainer, newParentDataPath );
      }

      if( this.SelectionAndFocusManager.IsSelectedDataPath( oldDataPath ) )
      {
        this.SelectionAndFocusManager.SetSelectedDataPath( newDataPath );
      }

      ListBoxContainer oldContainer = null;
      DataPath oldMappedDataPath = null;
      // Only the first mapping entry that matches is handled; the loop stops there.
      foreach( KeyValuePair<DataPath, ListBoxContainer> pair in this.LayoutManager.DataPathToContainerMapping )
      {
        DataPath mappedDataPath = pair.Key;
        if( ( mappedDataPath.Depth == oldDataPath.Depth )
            && ( mappedDataPath.LastChild == oldDataPath.LastChild ) )
        {
          oldMappedDataPath = mappedDataPath;
          oldContainer = pair.Value;
          break;
        }
      }

      if( oldMappedDataPath == null )
      {
        // Item don't need to be remapped since it's not visible in viewport
        // or not realized.
        return;
      }

      // Replace descriptions of containers for correct scale transitions.
      var containerDescription = this.LayoutManager.ContainerDescriptions[ oldMappedDataPath ];

      // The ContainerDescriptions indexer yields null for a path it does not describe, hence the
      // check.
      if( containerDescription != null )
        containerDescription.DataPath = newDataPath;

      var currentFocusedContainer = this.SelectionAndFocusManager.FindFocusedContainer();
      DataPath focusedContainerPath = null;
      bool focusedContainerNeedUnmappingAndMapping = false;

      if( currentFocusedContainer != null )
      {
        focusedContainerPath = currentFocusedContainer.DataPath;
      }

      // When the focused container already shows the new path, two containers stand for the same
      // item; the focused one is kept and the old one is dropped.
      if( ( focusedContainerPath != null ) && ( focusedContainerPath.Equals( newDataPath ) ) )
      {
        focusedContainerNeedUnmappingAndMapping = true;
      }

      if( focusedContainerNeedUnmappingAndMapping == false )
      {
        // Without the focused case, the old container is simply prepared with the new path and
        // mapped under the new key. If the old key was no longer mapped, nothing is remapped.
        if( this.LayoutManager.RemoveDataPathToContainerMapping( oldMappedDataPath ) )
        {
          // The old container is prepared with the new datapath and mapped again.
          this.ParentListBox.PrepareContainerForItem( oldContainer, newDataPath );
          this.LayoutManager.AddDataPathToContainerMapping( newDataPath, oldContainer );
        }
      }
      else
      {
        // Remove mapping of the old one.
        this.LayoutManager.RemoveDataPathToContainerMapping( oldMappedDataPath );

        // To avoid flashing glitches, we make the current visible container
        // strictly identical to the previous one (position, scale, etc...)
        currentFocusedContainer.AbsoluteOpacity = oldContainer.AbsoluteOpacity;
        // Copying scale, rotation, size limits, offset and z-order makes the kept container take
        // the exact place of the old one before it is mapped.
        currentFocusedContainer.AbsoluteScaleFactor = oldContainer.AbsoluteScaleFactor;
        currentFocusedContainer.AbsoluteRotationAngle = oldContainer.AbsoluteRotationAngle;

        currentFocusedContainer.MaximumHeight = oldContainer.MaximumHeight;
        currentFocusedContainer.MaximumWidth = oldContainer.MaximumWidth;
        currentFocusedContainer.AbsoluteOffset = oldContainer.AbsoluteOffset;

        currentFocusedContainer.ZOrder = oldContainer.ZOrder;

        currentFocusedContainer.UpdateLayoutTransform();
        currentFocusedContainer.UpdateSize();

        // Replace mapping associated with new one
        this.LayoutManager.AddDataPathToContainerMapping( newDataPath, currentFocusedContainer );

        // The focused container may have been waiting for recycling; now that it is mapped it
        // leaves the list, and the old container is recycled or parked instead.
        this.RemoveContainerFromRecyclingWaitingList( currentFocusedContainer );

        this.RecycleContainerAndLayoutOutOfView( oldContainer );
      }
    }

    #endregion

    /// <summary>
    /// A negative delta (wheel turned toward the user) scrolls down; zero or positive scrolls up.
    /// Each notch moves by WheelSize items.
    /// </summary>
    internal virtual void ProcessMouseWheel(MouseWheelEventArgs e)
    {
      if (e.Delta < 0)
      {
        this.MouseWheelDown();
      }
      else
      {
        this.MouseWheelUp();
      }
    }

    /// <summary>
    /// Space only acts when this container has focus, toggling its selection through the ListBox.
    /// Each other listed key records LastNavigationKey and runs its handler; unlisted keys leave
    /// the event unhandled.
    /// </summary>
    internal void ProcessListBoxContainerKeyDown( ListBoxContainer container, KeyEventArgs e )
    {
      bool handled = false;

      switch (e.Key)
      {
        case Key.Space:
          if (this.SelectionAndFocusManager.FindFocusedContainer() == container)
          {
            this.LastNavigationKey = e.Key;

            // We use Keyboard but it just raise events so that the Selector
            // StackPanel can catch InputOuputType.Select event to add/remove
            // element from selection.
            this.ParentListBox.UpdateSelection(container, SelectionAction.Keyboard);

            handled = true;
          }
          break;

        case Key.End:
          this.LastNavigationKey = e.Key;
          this.HandleKeyEnd();

          handled = true;
          break;

        case Key.Home:
          this.LastNavigationKey = e.Key;
          this.HandleKeyHome();

          handled = true;
          break;

        case Key.PageDown:
          this.LastNavigationKey = e.Key;
          this.HandleKeyPageDown();

          handled = true;
          break;

        case Key.PageUp:
          this.LastNavigationKey = e.Key;
          this.HandleKeyPageUp();

          handled = true;
          break;

        case Key.Down:
          this.LastNavigationKey = e.Key;
          this.HandleKeyDown();

          handled = true;
          break;

        case Key.Up:
          this.LastNavigationKey = e.Key;
          this.HandleKeyUp();

          handled = true;
          break;

        case Key.Left:
          this.LastNavigationKey = e.Key;
          this.HandleKeyLeft();

          handled = true;
          break;

        case Key.Right:
          this.LastNavigationKey = e.Key;
          this.HandleKeyRight();

          handled = true;
          break;
      }

      // Handled keys set m_forceInvalidateIScrollInfo, so offset changes during the resulting
      // scroll refresh the scroll owner. OnScrollManagerScrollCompleted clears the flag when the
      // scroll ends.
      if ( handled )
      {
        e.Handled = handled;
        m_forceInvalidateIScrollInfo = true;
        this.InvalidateScrollInfo();
      }
    }

    /// <summary>
    /// Clicking the container whose path is pending selection cancels that pending selection. Then,
    /// unless the container is the sticky header or bring-into-view is off, a partly hidden
    /// container is scrolled fully into view as if Up or Down had been pressed. The positioning
    /// function must support scroll-offset differences for this to happen.
    /// </summary>
    internal void ProcessListBoxContainerMouseDown(ListBoxContainer container, MouseButtonEventArgs e, bool bringContainerIntoView)
    {
      if (container == null || container.DataPath == null)
        return;

      if (this.SelectionAndFocusManager.HasSelectedDataPath() && this.SelectionAndFocusManager.IsSelectedDataPath( container.DataPath ))
      {
        this.SelectionAndFocusManager.ClearDataPathToSelectAndFocus();
      }

      if ( container == this.LayoutManager.StickyHeader || !bringContainerIntoView )
        return;

      var positioningFunction = this.PositioningFunction;
      if( positioningFunction == null || !positioningFunction.IsScrollOffsetDifferenceBetweenPositionsSupported )
        return;

      bool moveUp;
      // Without a sticky header, visibility comes from the container's description in the last
      // layout pass.
      if( !this.AllowStickyHeaders || this.LayoutManager.ContainerDescriptions.ForcedStickyContainerDescription == null )
      {
        //if there is no sticky container, we still need to check that the container is fully visible
        int containerIndex = this.LayoutManager.ContainerDescriptions.IndexOf( container.DataPath );
        // A container with no description in the current layout is left alone.
        if( containerIndex == -1 )
          return;

        if( this.LayoutManager.ContainerDescriptions[ containerIndex ].ProportionInEffectiveViewport >= 1 )
        {
          //the container is fully visible, nothing to do
          return;
        }

        // Scrolls up when the container is the first description or the one before it lies outside
        // the effective viewport; otherwise it scrolls down.
        moveUp = ( containerIndex <= 0 || this.LayoutManager.ContainerDescriptions.Count <= 0 || this.LayoutManager.ContainerDescriptions[ containerIndex - 1 ].ProportionInEffectiveViewport <= 0 );
      }
      else
      {
        //1. determine how much scrolling is needed, forward and backward, to get to the container's bring into view position
        Size stickyHeaderContainerSize = new Size( this.LayoutManager.StickyHeader.AbsoluteElementWidth, this.LayoutManager.StickyHeader.AbsoluteElementHeight );
        var point = container.AbsoluteOffset;
        var containerSize = new Size( container.ActualWidth, container.ActualHeight );
        Size viewport = this.ViewportSizeInPixels;

        // The two values are how far to scroll for the container to reach its forward and backward
        // bring-into-view positions; both take the sticky header size into account.
        var forwardScrollOffsetDifference = this.GetScrollOffsetToBeInBringIntoViewPosition( point, containerSize, stickyHeaderContainerSize, viewport, true );
        var backwardScrollOffsetDifference = this.GetScrollOffsetToBeInBringIntoViewPosition( point, containerSize, stickyHeaderContainerSize, viewport, false );

        //2. determine if the container is only a little bit partially visible or if more scrolling is needed
        if( LayoutUtils.AreClose( forwardScrollOffsetDifference, backwardScrollOffsetDifference ) == false && ( Math.Abs( Math.Sign( forwardScrollOffsetDifference ) - Math.Sign( backwardScrollOffsetDifference ) ) >= 2 && ( Math.Abs( forwardScrollOffsetDifference ) + Math.Abs( backwardScrollOffsetDifference ) ) >= 1.0d ) )
        {
          // Returns without scrolling when the two differences are distinct, have opposite signs
          // and together span at least one item. Forward -0.6 and backward 0.5 give a sign gap of
          // 2 and a total of 1.1, so nothing scrolls.
          return;
        }
        if( LayoutUtils.AreClose( backwardScrollOffsetDifference, 0 ) )//this means the item is fully visible, nothing to do here
        {
          // A backward difference of 0 means the container already sits in its bring-into-view
          // position.
          return;
        }
        // A negative backward difference means the content has to scroll up.
        moveUp = backwardScrollOffsetDifference < 0;
      }

      //3. process as a keyboard navigation
      NavigationInfo info = NavigationInfo.GetNavigationInfoFromKey( moveUp ? Key.Up : Key.Down );
      // Reuses keyboard navigation; the scroll starts only if the computed index differs from the
      // current target.
      this.LayoutManager.BringContainerCompletlyIntoView( container, info );
    }

    #region Navigation's Code

    /// <summary>
    /// Each handler turns its key into NavigationInfo. The arrows and both page keys share
    /// MoveUpDownLeftRight; Home and End share MoveEndOrHome.
    /// </summary>
    private void HandleKeyUp()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.Up);
      this.MoveUpDownLeftRight(navigationInfo);
    }

    private void HandleKeyDown()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.Down);
      this.MoveUpDownLeftRight(navigationInfo);
    }

    private void HandleKeyLeft()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.Left);
      this.MoveUpDownLeftRight(navigationInfo);
    }

    private void HandleKeyRight()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.Right);
      this.MoveUpDownLeftRight(navigationInfo);
    }

    private void HandleKeyHome()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.Home);
      this.MoveEndOrHome(navigationInfo);
    }

    private void HandleKeyEnd()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.End);
      this.MoveEndOrHome(navigationInfo);
    }

    private void HandleKeyPageUp()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.PageUp);
      this.MoveUpDownLeftRight(navigationInfo);
    }

    private void HandleKeyPageDown()
    {
      NavigationInfo navigationInfo = NavigationInfo.GetNavigationInfoFromKey(Key.PageDown);
      this.MoveUpDownLeftRight(navigationInfo);
    }

    /// <summary>
    /// Returns null when the current container is not even partly visible, so callers fall back to
    /// scrolling by index. Page keys target the first or last fully visible item; other keys target
    /// the adjacent realized item.
    /// </summary>
    private DataPath GetDataPathAccordingToNavigationInfo(DataPath currentPath, NavigationInfo navigationInfo )
    {
      var currentContainer = this.LayoutManager.GetContainerFromPath(currentPath);

      if (this.LayoutManager.IsContainerOutOfViewport(currentContainer, true))
      {
        return null;
      }

      if (navigationInfo.IsPageScrolling)
      {
        return this.LayoutManager.GetFirstOrLastFullyVisibleDataPathForCurrentDataPath(currentPath, navigationInfo);
      }
      else
      {
        return this.LayoutManager.GetNextOrPreviousDataPathForCurrentDataPath(currentPath, navigationInfo);
      }
    }

    /// <summary>
    /// One-shot handler registered by StartScrollingAnimation. If the focused or current path at
    /// the end matches the one captured when the scroll started (or both are null), focus and
    /// selection are settled later on the dispatcher with the finished action's navigation info.
    /// Otherwise nothing is scheduled.
    /// </summary>
    private void OnNavigationScrollManagerScrollCompleted( object sender, ScrollCompletedEventArgs e )
    {
      m_scrollManagerCompletedRegistered = false;
      this.ScrollManager.ScrollCompleted -= this.OnNavigationScrollManagerScrollCompleted;

      DataPath dataPathThatShouldBeSelectedAndFocused = this.SelectionAndFocusManager.GetFocusedOrCurrentDataPath();

      if( ( ( m_scrollStartSelectedDataPath != null ) && ( m_scrollStartSelectedDataPath.Equals( dataPathThatShouldBeSelectedAndFocused ) ) ) ||
          ( ( m_scrollStartSelectedDataPath == null ) && ( dataPathThatShouldBeSelectedAndFocused == null ) ) )
      {
        //it handles the case when a new container becomes focused while scrolling
        this.SelectionAndFocusManager.BeginFocusOrSelectContainerAfterScrollForcedForNavigation( ( e.NavigationAction != null ) ? e.NavigationAction.NavigationInfo : null );
      }

      // Cleared so the next StartScrollingAnimation captures a fresh starting path.
      m_scrollStartSelectedDataPath = null;
    }

    /// <summary>
    /// Starts from the focused container's path, or the ListBox current path, and does nothing when
    /// there is neither. Scrolling by index is used when that path has no selectable realized
    /// container, or when a scroll other than bring-into-view is running. Otherwise the move is
    /// relative to the container, or to the target of a running bring-into-view scroll, so repeated
    /// keys chain from the destination.
    /// </summary>
    private void MoveUpDownLeftRight( NavigationInfo navigationInfo )
    {
      DataPath currentOrFocusedPath = this.SelectionAndFocusManager.GetFocusedOrCurrentDataPath();

      if (currentOrFocusedPath == null)
        return;

      ListBox listBox = this.ParentListBox;

      // The scroll target, not the actual index, so keys pressed during an animation count from
      // where it will end.
      double index = this.ScrollManager.TargetIndex;

      ListBoxContainer currentPathContainer = this.LayoutManager.GetContainerFromPath( currentOrFocusedPath, true );

      bool isBringContainerCompletelyIntoView = ( this.ScrollManager.ActiveNavigationAction is BringContainerCompletelyIntoViewNavigationAction );

      if( ( currentPathContainer == null ) || ( this.ScrollManager.IsScrollManagerActive && ( isBringContainerCompletelyIntoView == false ) ) )
      {
        this.ProcessUpDownLeftRightForNonRealizedContainerOrWhileScrolling( index, navigationInfo );
      }
      else
      {
        if (isBringContainerCompletelyIntoView)
        {
          currentOrFocusedPath = ( this.ScrollManager.ActiveNavigationAction as BringContainerCompletelyIntoViewNavigationAction ).TargetDataPath;
          currentPathContainer = this.LayoutManager.GetContainerFromPath(currentOrFocusedPath, true);
        }

        // Outside Multiple selection mode, the old container loses visual focus and, unless Ctrl
        // is held, its selection, before the target receives them.
        if ((currentPathContainer != null) && (listBox.SelectionMode != SelectionMode.Multiple))
        {
          if (navigationInfo.IsCtrlDown == false)
          {
            currentPathContainer.SetIsSelectedInternal(false);
          }

          currentPathContainer.IsVisuallyFocused = false;
        }

        // False means no target could be focused or brought into view, so the panel scrolls by
        // index instead.
        if (this.SelectAndFocusOrScrollToDataPathAccordingToNavigationInfo(currentOrFocusedPath, navigationInfo) == false)
        {
          this.ForceScrollToBringContainerIntoViewAndProcessNavigation(currentPathContainer, navigationInfo);
        }
      }
    }

    /// <summary>
    /// A container parked at the -9999 out-of-view offset is too far away to animate to, so
    /// JumpToPath repositions the enumerator directly. Otherwise the scroll index the navigation
    /// action asks for is compared with the current target.
    /// </summary>
    private void ForceScrollToBringContainerIntoViewAndProcessNavigation(ListBoxContainer currentOrFocusedPathContainer, NavigationInfo navigationInfo)
    {
      if (currentOrFocusedPathContainer != null)
      {
        if (currentOrFocusedPathContainer.Translation.Y == PanelBase.OutOfViewOffset ||
          currentOrFocusedPathContainer.Translation.X == PanelBase.OutOfViewOffset)
        {
          //the container is too far away from the view, we need to jump and not scroll to it
          navigationInfo.ForcedBringIntoView = true;
          this.JumpToPath(currentOrFocusedPathContainer.DataPath, navigationInfo, Data.GroupTarget.Current, true);
          return;
        }
      }

      double index = this.ScrollManager.TargetIndex;
      ScrollToIndexNavigationAction scrollToIndexNavigationAction = new ScrollToIndexNavigationAction( index, this, navigationInfo );
      double scrollIndex = scrollToIndexNavigationAction.CalculateTargetScrollIndex();
      // Equal indexes mean there is nowhere left to scroll, for example at an edge. Focus and
      // selection are settled now, and the original container gets back its selection (unless Ctrl
      // is held) and its visual focus.
      if( index == scrollIndex )
      {
        //if the scrollIndex is the same as the ScrollManager's target we are not scrolling anymore, and we may need to change the focused container
        this.SelectionAndFocusManager.FocusOrSelectContainerAfterScrollForcedForNavigation( navigationInfo );

        if( ( currentOrFocusedPathContainer != null ) && ( this.ParentListBox.SelectionMode != SelectionMode.Multiple ) )
        {
          if( navigationInfo.IsCtrlDown == false )
          {
            currentOrFocusedPathContainer.SetIsSelectedInternal( true );
          }

          currentOrFocusedPathContainer.IsVisuallyFocused = true;
        }
      }
      else
      {
        // Page scrolling picks the page duration and easing; arrow keys use the line settings.
        this.StartScrollingAnimation( scrollIndex, navigationInfo.IsPageScrolling, scrollToIndexNavigationAction );
      }
    }

    /// <summary>
    /// Maps direction to a transition: negative gives ScrollingUp, positive gives ScrollingDown,
    /// and zero or null gives Loading. A null int? compares false against 0 in both tests, so it
    /// falls through to Loading.
    /// </summary>
    private TransitionAnimation GetScrollingAnimationFromTargetDataPath(DataPath targetDataPath, Data.GroupTarget groupTarget)
    {
      var targetDataPathDirectionFromCurrentPosition = this.GetTargetDataPathDirectionFromCurrentPosition(targetDataPath, groupTarget);
      if (targetDataPathDirectionFromCurrentPosition < 0)
      {
        return this.CreateScrollingUpTransitionAnimation();
      }
      else if (targetDataPathDirectionFromCurrentPosition > 0)
      {
        return this.CreateScrollingDownTransitionAnimation();
      }
      else
      {
        return new LoadingTransitionAnimation(this.ParentListBox.AnimationSettings);
      }
    }

    /// <summary>
    /// Compares the target with the first fully visible item, or with the enumerator's current path
    /// when nothing is fully visible. An unloaded target relies on groupTarget instead: Previous
    /// gives -1, Next gives 1, anything else null. Also null when the target is null or the
    /// reference item is not loaded.
    /// </summary>
    private int? GetTargetDataPathDirectionFromCurrentPosition(DataPath targetDataPath, Data.GroupTarget groupTarget)
    {
      if (targetDataPath == null)
        return null;

      if (targetDataPath.LastChild.IsLoaded == false)
      {
        if (groupTarget == Data.GroupTarget.Previous)
        {
          return -1;
        }
        else if (groupTarget == Data.GroupTarget.Next)
        {
          return 1;
        }
        else
        {
          return null;
        }
      }

      var firstFullyVisibleDataPath = this.LayoutManager.GetFirstFullyVisibleDataPath();

      if (firstFullyVisibleDataPath == null)
      {
        firstFullyVisibleDataPath = this.EnumeratorHelper.CurrentDataPath;
      }

      if (firstFullyVisibleDataPath.LastChild.IsLoaded == false)
      {
        return null;
      }

      // Only the sign of this comparison is used by the callers.
      return this.ParentListBox.DataSourceWrapper.DataHelper.Compare( targetDataPath, firstFullyVisibleDataPath );
    }

    /// <summary>
    /// The handler detaches itself first, so each animation triggers one selection. The selection
    /// itself is queued on the dispatcher, not applied immediately.
    /// </summary>
    private void OnScrollingAnimationCompleted(object sender, TransitionAnimationEventArgs e)
    {
      var transitionAnimation = sender as TransitionAnimation;
      transitionAnimation.Completed -= this.OnScrollingAnimationCompleted;

      this.SelectionAndFocusManager.BeginSelectAndFocusDataPath();
    }

    /// <summary>
    /// Returns true when navigation was handled here, either by focusing the target or by starting
    /// a scroll that finishes the job later; false lets the caller scroll by index. The target must
    /// be loaded, and the ListBox CurrentDataPath moves to it before the container lookup.
    /// </summary>
    private bool SelectAndFocusOrScrollToDataPathAccordingToNavigationInfo(DataPath currentOrFocusedPath, NavigationInfo navigationInfo)
    {
      bool shiftFocus = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
      bool ctrlFocus = navigationInfo.IsCtrlDown;

      DataPath targetDataPath = this.GetDataPathAccordingToNavigationInfo(currentOrFocusedPath, navigationInfo);

      ListBoxContainer containerToSelectAndFocus = null;

      if( ( targetDataPath != null ) && ( targetDataPath.LastChild.IsLoaded ) )
      {
        this.SelectionAndFocusManager.ClearDataPathToSelectAndFocus();
        this.ParentListBox.CurrentDataPath = targetDataPath;
        containerToSelectAndFocus = this.LayoutManager.GetContainerFromPath( targetDataPath, true );

        // If the target is found but not fully in view, a scroll starts first.
        // BringContainerCompletlyIntoView also returns true when scrolling is not supported, and
        // then this method returns true without focusing anything.
        if( containerToSelectAndFocus != null )
        {
          //we need to bring the item completely into view BEFORE calling SelectAndFocus
          if( this.LayoutManager.IsContainerOutOfViewport( containerToSelectAndFocus ) )
          {
            //we select and focus when the ScrollingAnimation is finished
            if( this.LayoutManager.BringContainerCompletlyIntoView( containerToSelectAndFocus, navigationInfo ) )
            {
              //when the ScrollingAnimation is finished, the focus and selection will be set properly
              return true;
            }

            // False from BringContainerCompletlyIntoView means the index already equals the
            // current target; nothing scrolls, and the container is treated as unusable.
            containerToSelectAndFocus = null;
          }

          if( containerToSelectAndFocus != null )
          {
            // Selection changes unless Ctrl is held alone: Ctrl+Shift still selects, while Ctrl by
            // itself only moves focus.
            if( ( ctrlFocus == false ) || ( ctrlFocus && shiftFocus ) )
            {
              //we use Keyboard but it just raise events so that the Selector StackPanel
              //can catch InputOuputType.Select event to add/remove element from selection
              this.ParentListBox.UpdateSelection( containerToSelectAndFocus, SelectionAction.Navigation );
            }

            containerToSelectAndFocus.Focus();

            // Once focus has moved, the previously focused container may now pass the recycling
            // check.
            this.ProcessRecyclingWaitingList();

            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// While scrolling, or with no realized container, the newly computed index replaces the target
    /// only when it lies further in the key's direction. With a target of 10, Down computing 11
    /// starts a scroll to 11, while a computed 10 does not. Otherwise the running action only
    /// adopts the latest navigation info.
    /// </summary>
    private void ProcessUpDownLeftRightForNonRealizedContainerOrWhileScrolling(double scrollManagerTargetIndex, NavigationInfo navigationInfo)
    {
      ScrollToIndexNavigationAction scrollToIndexNavigationAction = new ScrollToIndexNavigationAction(scrollManagerTargetIndex, this, navigationInfo);

      double scrollToIndex = scrollToIndexNavigationAction.CalculateTargetScrollIndex();

      var forward = navigationInfo.IsForwardScrolling;
      if (forward && scrollToIndex > scrollManagerTargetIndex || !forward && scrollToIndex < scrollManagerTargetIndex)
      {
        StartScrollingAnimation(scrollToIndex, navigationInfo.IsPageScrolling, scrollToIndexNavigationAction);
      }
      else if (this.ScrollManager.ActiveNavigationAction != null)
      {
        this.ScrollManager.ActiveNavigationAction.NavigationInfo = navigationInfo;
      }
    }

    /// <summary>
    /// End scrolls while the target lies before the computed end index; Home scrolls while the
    /// target is not 0. When already there, the last fully visible item (End) or the first (Home)
    /// is selected and focused directly.
    /// </summary>
    private void MoveEndOrHome( NavigationInfo navigationInfo )
    {
      var endOrHomeNavigationAction = new MoveEndOrHomeNavigationAction( this, navigationInfo );
      double endScrollIndex = endOrHomeNavigationAction.CalculateTargetScrollIndex();
      double currentScrollIndex = this.ScrollManager.TargetIndex;

      if( ( navigationInfo.IsForwardScrolling ) ? ( currentScrollIndex < endScrollIndex ) : ( currentScrollIndex != 0 ) )
      {
        this.StartScrollingAnimation( endScrollIndex, navigationInfo.IsPageScrolling, endOrHomeNavigationAction );
      }
      else
      {
        // The pending selection is dropped before the edge item is selected directly.
        this.SelectionAndFocusManager.ClearDataPathToSelectAndFocus();

        DataPath targetDataPath = null;
        //we need to select the last or the first, because scrolling is finished
        if( navigationInfo.IsForwardScrolling )
        {
          targetDataPath = this.LayoutManager.GetLastFullyVisibleDataPath();
        }
        else
        {
          targetDataPath = this.LayoutManager.GetFirstFullyVisibleDataPath();
        }

        if( targetDataPath == null )
          return;

        var containerToSelectAndFocus = this.LayoutManager.GetContainerFromPath( targetDataPath );

        var shiftFocus = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;
        var ctrlFocus = navigationInfo.IsCtrlDown;

        // Same modifier rule as arrow navigation: selection changes unless Ctrl is held without
        // Shift.
        if( ( ctrlFocus == false ) || ( ctrlFocus && shiftFocus ) )
        {
          //we use Keyboard but it just raise events so that the Selector StackPanel
          //can catch InputOuputType.Select event to add/remove element from selection
          this.ParentListBox.UpdateSelection( containerToSelectAndFocus, SelectionAction.Navigation );
        }

        if( containerToSelectAndFocus != null )
        {
          containerToSelectAndFocus.Focus();
          this.ProcessRecyclingWaitingList();
        }
      }
    }

    /// <summary>
    /// Page scrolls use the page duration and easing, other scrolls the line settings. The
    /// completion handler is attached once per chain of scrolls, and the focused or current path is
    /// captured only at that first start. OnNavigationScrollManagerScrollCompleted therefore
    /// compares against the path where the chain began.
    /// </summary>
    private void StartScrollingAnimation( double targetIndex, bool isPageScrolling, PanelNavigationActionBase navigationAction )
    {
      ListBox listBox = this.ParentListBox;

      int scrollingDuration = 0;
      IEasingFunction easingFuntion = null;

      if( isPageScrolling )
      {
        scrollingDuration = listBox.AnimationSettings.GetPageScrollingDuration();
        easingFuntion = listBox.AnimationSettings.GetPageScrollingEasingFunction();
      }
      else
      {
        scrollingDuration = listBox.AnimationSettings.GetLineScrollingDuration();
        easingFuntion = listBox.AnimationSettings.GetLineScrollingEasingFunction();
      }

      if( !m_scrollManagerCompletedRegistered )
      {
        m_scrollStartSelectedDataPath = this.SelectionAndFocusManager.GetFocusedOrCurrentDataPath();

        this.ScrollManager.ScrollCompleted += this.OnNavigationScrollManagerScrollCompleted;
        m_scrollManagerCompletedRegistered = true;
      }

      this.ScrollManager.ScrollToIndex( targetIndex, scrollingDuration, easingFuntion, navigationAction );
    }

    /// <summary>
    /// Fraction of an item slot taken by a group header, as reported by the positioning function.
    /// Without a function it is 0, which turns off every header adjustment in SetOffset and
    /// UpdateScrollToTopBottomIndexes.
    /// </summary>
    private double GetGroupHeaderProportion()
    {
      if(this.PositioningFunction != null)
        return this.PositioningFunction.GetGroupHeaderProportion();

      return 0;
    }

    #endregion


    internal Rect MakeVisible( Visual visual, Rect rectangle )
    {
      return rectangle;
    }

    /// <summary>
    /// Reacts to data source changes. The enumerator is resynchronized first, a transition is
    /// chosen by action, and the transition is launched last so it works on the updated state.
    /// panBringIntoView is true when the resynchronization changed the current path.
    /// </summary>
    internal void OnDataEnumerator_DataChanged( object sender, Xceed.Wpf.Data.DataChangedEventArgs e )
    {
      if( e.Action != Data.DataChangedAction.ItemsLoaded )
      {
        this.EnumeratorHelper.Move( 0 );
      }

      var currentDataPath = this.EnumeratorHelper.CurrentDataPath;

      this.EnumeratorHelper.EnsureDataSourceEnumeratorPosition();

      bool panBringIntoView = !( ( this.EnumeratorHelper.CurrentDataPath == null ) ? currentDataPath == null : this.EnumeratorHelper.CurrentDataPath.Equals( currentDataPath ) );
      TransitionAnimation transition = null;

      if( e.Action == Data.DataChangedAction.Add )
      {
        transition = this.CreateAddingItemTransitionAnimation();
      }
      else if( ( e.Action == Data.DataChangedAction.Remove || e.Action == Data.DataChangedAction.Replace || e.Action == Data.DataChangedAction.ItemChanged ) )
      {
        DataPath itemToProcess = e.OldItem as DataPath;
        var containerForRemovedItem = this.LayoutManager.GetContainerFromPath( itemToProcess );
        // A focused container of a removed or replaced item may be recycled despite its focus, and
        // it is queued so the next ProcessRecyclingWaitingList retries it.
        if( ( containerForRemovedItem != null ) && ( FocusHelper.HasFocus( containerForRemovedItem ) ) )
        {
          containerForRemovedItem.RecycleEvenIfFocused = true;
          this.AddContainerToRecyclingWaitingList( containerForRemovedItem );
        }

        // If the removed item was the current position, the enumerator's current path is
        // invalidated before RefreshCurrentDataPath recomputes it.
        if( ( itemToProcess != null ) && ( System.Object.Equals( itemToProcess, this.EnumeratorHelper.CurrentDataPath ) ) )
        {
          // The item we were pointing at was removed, we must reset our
          // CurrentDataPath to the next valid item.
          this.EnumeratorHelper.InvalidateCurrentDataPath();
        }

        if( this.SelectionAndFocusManager.IsSelectedDataPath( itemToProcess ) )
        {
          this.SelectionAndFocusManager.ClearDataPathToSelectAndFocus();
        }

        this.EnumeratorHelper.RefreshCurrentDataPath();

        // A removal animates unless the new position is before the first or after the last item;
        // there a loading transition is used instead.
        if( ( e.NewCurrentPosition != Xceed.Wpf.Data.SourcePosition.BeforeFirst ) && ( e.NewCurrentPosition != Xceed.Wpf.Data.SourcePosition.AfterLast ) )
        {
          transition = this.CreateRemovingItemTransitionAnimation();
        }
        else
        {
          transition = new LoadingTransitionAnimation( this.ParentListBox.AnimationSettings );
        }
      }
      else if( e.Action == Xceed.Wpf.Data.DataChangedAction.ItemsLoaded )
      {
        // If the user don't move, update the complete content otherwise
        // process only the items that should be dynamically replaced.
        if( e.UpdateItems ||
              ( panBringIntoView && this.ParentListBox.IsAsyncDataSource && !this.LayoutManager.GetHasRunningTransitionAnimations() ) )
        {
          // Full rebuild when the event asks for it, or when an async source moved the current
          // path while no transition runs; otherwise only the loaded items are swapped in place.
          this.LayoutManager.UpdateViewportContent( this.ViewportSizeInPixels );
        }
        else
          this.ProcessItemsReplace( e.LoadedItems );

        // Applies any selection waiting for these items; SelectAndFocusDataPath returns early
        // while the pending item is still unloaded.
        this.SelectionAndFocusManager.SelectAndFocusDataPath();
      }
      else if( e.Action == Data.DataChangedAction.Reset )
      {
        this.ResetPanel();
      }

      // The new source position is applied after the action handling, so the launched transition
      // sees the final enumerator position.
      if( e.NewCurrentPosition != null )
      {
        this.EnumeratorHelper.EnsurePositionFromSourcePosition( e.NewCurrentPosition );
      }

      if( transition != null )
      {
        this.LayoutManager.LaunchTransition( transition, this.ViewportSizeInPixels, null );
      }
    }

    /// <summary>
    /// Vertical by default; the measure helper chooses which axis counts in items from this value.
    /// </summary>
    internal virtual System.Windows.Controls.Orientation GetScrollingOrientation()
    {
      return Orientation.Vertical;
    }

    /// <summary>
    /// Accepts a DataPath or a data item. An item needs a source whose primary key is not volatile
    /// so a path can be built for it. JumpToPath is called without navigation info, so no selection
    /// follows the jump.
    /// </summary>
    internal void BringItemIntoView( object item )
    {
      var newCurrentDataPath = item as Data.DataPath;
      if( newCurrentDataPath == null )
      {
        var dataSourceWrapper = this.ParentListBox.DataSourceWrapper;

        if( dataSourceWrapper.IsPrimaryKeyVolatile )
        {
          throw new NotSupportedException( "Unable to bring the item into view for the current data source." );
        }

        // Get the datapath from the item
        newCurrentDataPath = dataSourceWrapper.CreateDataPathForObject( item );

      }

      if( newCurrentDataPath == null )
      {
        throw new ListBoxInternalException( "Unable to create DataPath for item for BringItemIntoView." );
      }

      // Bring that item into view in an animated fashion
      this.JumpToPath( newCurrentDataPath, null, Data.GroupTarget.Current, false );
    }

    /// <summary>
    /// Same path resolution as BringItemIntoView; the result is null when no mapped or focused
    /// container shows that path.
    /// </summary>
    internal DependencyObject GetContainerFromItem( object item )
    {
      var newCurrentDataPath = item as Data.DataPath;
      if( newCurrentDataPath == null )
      {
        var dataSourceWrapper = this.ParentListBox.DataSourceWrapper;

        if( dataSourceWrapper.IsPrimaryKeyVolatile )
        {
          throw new NotSupportedException( "Unable to retrieve the container from the specified item for the current data source." );
        }

        // Get the datapath from the item
        newCurrentDataPath = dataSourceWrapper.CreateDataPathForObject( item );

      }

      if( newCurrentDataPath == null )
      {
        throw new ListBoxInternalException( "Unable to create DataPath for item for GetContainerFromItem." );
      }

      return this.LayoutManager.GetContainerFromPath( newCurrentDataPath );
    }

    /// <summary>
    /// Transition factories; derived panels override them to animate adds, removals and scrolling
    /// differently.
    /// </summary>
    internal virtual AddingItemTransitionAnimation CreateAddingItemTransitionAnimation()
    {
      return new AddingItemTransitionAnimation( this.ParentListBox.AnimationSettings );
    }

    internal virtual RemovingItemTransitionAnimation CreateRemovingItemTransitionAnimation()
    {
      return new RemovingItemTransitionAnimation( this.ParentListBox.AnimationSettings );
    }

    internal virtual TransitionAnimation CreateScrollingUpTransitionAnimation()
    {
      return new ScrollingUpTransitionAnimation( this.ParentListBox.AnimationSettings );
    }

    internal virtual TransitionAnimation CreateScrollingDownTransitionAnimation()
    {
      return new ScrollingDownTransitionAnimation( this.ParentListBox.AnimationSettings );
    }

    /// <summary>
    /// A positive zIndex appends the container at the end of Children; zero or less inserts it at
    /// the front. Viewport containers pass their description index, so only index 0 goes to the
    /// front; the sticky header passes 999.
    /// </summary>
    internal void AddContainerToPanel( ListBoxContainer container, int zIndex )
    {
      if( zIndex > 0 )
      {
        this.Children.Add( container );
        return;
      }

      this.Children.Insert( 0, container );
    }

    internal void RemoveContainerFromPanel( ListBoxContainer container )
    {
      this.Children.Remove( container );
    }

    /// <summary>
    /// Item count when vertical, pixel height when horizontal;
    /// ShouldUpdateIScrollInfoFromMeasureOverrideHelper sets it.
    /// </summary>
    internal double ExtentHeight
    {
      get
      {
        return m_extent.Height;
      }

      set
      {
        m_extent.Height = value;
      }
    }

    internal double ViewportHeight
    {
      get
      {
        return m_viewport.Height;
      }

      set
      {
        if( m_viewport.Height != value )
        {
          m_viewport.Height = value;
        }
      }
    }

    /// <summary>
    /// Page moves use m_itemsInViewport, the summed proportions from the last layout pass (for
    /// example 9.6 items); line moves use 1 item and wheel moves WheelSize items.
    /// </summary>
    internal void PageDown()
    {
      this.SetOffset( m_itemsInViewport, true, true );
    }

    internal void LineDown()
    {
      this.SetOffset( PanelBase.LineSize, true, true );
    }

    internal void MouseWheelDown()
    {
      this.SetOffset( PanelBase.WheelSize, true, true );
    }

    internal void PageUp()
    {
      this.SetOffset( m_itemsInViewport, false, true );
    }

    internal void LineUp()
    {
      this.SetOffset( PanelBase.LineSize, false, true );
    }

    internal void MouseWheelUp()
    {
      this.SetOffset( PanelBase.WheelSize, false, true );
    }

    internal double ExtentWidth
    {
      get
      {
        return m_extent.Width;
      }

      set
      {
        m_extent.Width = value;
      }
    }

    internal void PageRight()
    {
      this.SetOffset( m_itemsInViewport, true, false );
    }

    internal void LineRight()
    {
      this.SetOffset( PanelBase.LineSize, true, false );
    }

    internal void MouseWheelRight()
    {
      this.SetOffset( PanelBase.WheelSize, true, false );
    }

    internal void PageLeft()
    {
      this.SetOffset( m_itemsInViewport, false, false );
    }

    internal void LineLeft()
    {
      this.SetOffset( PanelBase.LineSize, false, false );
    }

    internal void MouseWheelLeft()
    {
      this.SetOffset( PanelBase.WheelSize, false, false );
    }

    internal double ViewportWidth
    {
      get
      {
        return m_viewport.Width;
      }

      set
      {
        m_viewport.Width = value;
      }
    }

    /// <summary>
    /// Jumps are relative to the ScrollManager target, so repeated requests add up during an
    /// animation. When a sticky header is shown and the current item starts a group, the header
    /// proportion is taken from forward jumps and added to backward ones. With a proportion of
    /// 0.25, a line down becomes 0.75 and a line up becomes -1.25.
    /// </summary>
    internal void SetOffset( double jumpSize, bool jumpForward, bool verticalOffset )
    {
      double realJumpSize = jumpSize;

      if (this.LayoutManager.StickyHeader != null && IsCurrentDataPathAGroupBreak())
      {
        if(jumpForward)
        {
          realJumpSize -= GetGroupHeaderProportion();
        }
        else
        {
          realJumpSize += GetGroupHeaderProportion();
        }
      }

      if(!jumpForward)
      {
        realJumpSize *= -1.0d;
      }

      // The vertical path goes through SetVerticalOffset as a line or page request with animation.
      if (verticalOffset)
      {
        this.SetVerticalOffset( this.ScrollManager.TargetIndex + realJumpSize, true, true );
      }
      else
      {
        this.SetHorizontalOffset( this.ScrollManager.TargetIndex + realJumpSize, true, true );
      }
    }

    /// <summary>
    /// Peeks one item back with the enumerator, compares it with the current path, then moves
    /// forward again to undo the peek. Being on the first item also counts as a break. Without
    /// group descriptions the answer is always false.
    /// </summary>
    private bool IsCurrentDataPathAGroupBreak()
    {
      var hasGroupDescription = ( this.ParentListBox.GroupDescriptions.Count > 0 );
      if( !hasGroupDescription )
        return false;

      var oldEnumeratorPath = this.EnumeratorHelper.CurrentDataPath;

      bool isNewFirst = false;
      bool isNewDataPathAGroupBreak = false;

      if( this.EnumeratorHelper.Move( -1 ) )
      {
        isNewDataPathAGroupBreak = this.IsDataPathAGroupBreak( this.EnumeratorHelper.CurrentDataPath, oldEnumeratorPath );
      }
      else
      {
        isNewFirst = true;
      }

      this.EnumeratorHelper.Move( 1 );

      return isNewDataPathAGroupBreak || isNewFirst;
    }

    /// <summary>
    /// A break means the two paths differ before their last level, following CompareDataPaths:
    /// [G1,I1] then [G2,I2] is a break, while [G1,I1] then [G1,I2] is not. No previous item counts
    /// as a break; a null current path does not.
    /// </summary>
    private bool IsDataPathAGroupBreak( DataPath previousDataPath, DataPath currentDataPath )
    {
      if( currentDataPath == null )
        return false;

      var hasGroupDescription = ( this.ParentListBox.GroupDescriptions.Count > 0 );

      if( hasGroupDescription == false )
        return false;

      if( previousDataPath == null )
        return true;

      var compareDepthRelationship = PanelBase.CompareDataPaths( previousDataPath, currentDataPath );
      bool isNewDataPathAGroupBreak = compareDepthRelationship < -1;

      return isNewDataPathAGroupBreak;
    }

    /// <summary>
    /// The fractional part of this value places the first container of each layout pass.
    /// </summary>
    internal virtual double ItemOffset
    {
      get
      {
        return this.VerticalOffset;
      }
    }

    /// <summary>
    /// Counts every description of the last pass, including group headers and descriptions outside
    /// the effective viewport.
    /// </summary>
    internal virtual double ItemsInViewport
    {
      get
      {
        return LayoutManager.ContainerDescriptions.Count;
      }
    }

    /// <summary>
    /// Animates the fractional scroll index; its target index is the base for relative jumps and
    /// navigation.
    /// </summary>
    internal ScrollManager ScrollManager { get; private set; }

    internal bool ForceInvalidateScrollInfo
    {
      get
      {
        return m_forceInvalidateIScrollInfo;
      }
    }

    internal Key LastNavigationKey { get; set; }

    /// <summary>
    /// Does nothing while the panel has no ScrollViewer owner.
    /// </summary>
    internal void InvalidateScrollInfo()
    {
      var scrollOwner = this.ScrollOwner;
      if( scrollOwner != null )
      {
        scrollOwner.InvalidateScrollInfo();
      }
    }

    internal bool CanHorizontallyScroll
    {
      get;
      set;
    }

    internal bool CanVerticallyScroll
    {
      get;
      set;
    }

    private readonly static Point EmptyPoint = new Point( 0, 0 );

    /// <summary>
    /// Same steps as SetVerticalOffset, applied to the horizontal extent and viewport.
    /// </summary>
    internal void SetHorizontalOffset( double offset, bool fromIScrollInfoLineOrPageOperation = false, bool animate = true )
    {
      if( this.IsDeferredScrollingEnabled( fromIScrollInfoLineOrPageOperation, false ) )
      {
        this.SetDeferredOffset( offset, false );
        return;
      }

      m_forceInvalidateIScrollInfo = fromIScrollInfoLineOrPageOperation;
      offset = Math.Min(ExtentWidth - ViewportWidth, offset);
      offset = Math.Max(0, offset);

      if (HorizontalOffset == offset)
        return;

      offset = this.ScrollManager.RoundIndexToClosestItem( offset );

      int scrollingDuration = 0;
      IEasingFunction easingFuntion = null;

      if( animate )
      {
        ListBoxAnimationSettings animationSettings = this.ParentListBox.AnimationSettings;

        scrollingDuration = animationSettings.GetThumbScrollingDuration();
        easingFuntion = animationSettings.GetThumbScrollingEasingFunction();
      }

      this.ScrollManager.ScrollToIndex( offset, scrollingDuration, easingFuntion, null );
    }

    internal virtual void SetHorizontalOffsetCore( double offset )
    {
      SetVerticalOffsetCore( offset );
    }

    /// <summary>
    /// The ScrollManager is told the old and new index, and HorizontalOffset takes the given value
    /// directly, without animation.
    /// </summary>
    internal virtual void ForceHorizontalOffset( double offset )
    {
      this.ScrollManager.ForceScrollIndex( HorizontalOffset, offset );
      this.HorizontalOffset = offset;
      this.InvalidateScrollInfo();
    }

    /// <summary>
    /// Clamps to the range 0 to ExtentHeight minus ViewportHeight: with 100 items and a 10-item
    /// viewport, 95 becomes 90 and -3 becomes 0. When the extent is smaller than the viewport the
    /// result is 0. An unchanged offset returns early; otherwise the value is rounded to an item
    /// and passed to ScrollManager, with thumb-scroll duration and easing when animated, or zero
    /// duration.
    /// </summary>
    internal void SetVerticalOffset( double offset, bool fromIScrollInfoLineOrPageOperation = false, bool animate = true )
    {
      if( this.IsDeferredScrollingEnabled( fromIScrollInfoLineOrPageOperation, true ) )
      {
        this.SetDeferredOffset( offset, true );
        return;
      }

      // Records whether this came from a line or page request; SetVerticalOffsetCore uses it to
      // decide whether to invalidate the scroll owner during the scroll.
      m_forceInvalidateIScrollInfo = fromIScrollInfoLineOrPageOperation;
      offset = Math.Min(ExtentHeight - ViewportHeight, offset);
      offset = Math.Max(0, offset);

      if (VerticalOffset == offset)
        return;

      offset = this.ScrollManager.RoundIndexToClosestItem( offset );

      int scrollingDuration = 0;
      IEasingFunction easingFuntion = null;

      if( animate )
      {
        ListBoxAnimationSettings animationSettings = this.ParentListBox.AnimationSettings;

        scrollingDuration = animationSettings.GetThumbScrollingDuration();
        easingFuntion = animationSettings.GetThumbScrollingEasingFunction();
      }

      this.ScrollManager.ScrollToIndex( offset, scrollingDuration, easingFuntion, null );
    }

    /// <summary>
    /// Applies an offset the ScrollManager has reached. The enumerator moves by the change in whole
    /// items, then the viewport is rebuilt. From 12.7 to 15.2 it moves (long)15 - (long)12 = 3
    /// items; from 12.2 to 12.9 it moves none and only the fractional placement changes.
    /// </summary>
    internal virtual void SetVerticalOffsetCore( double offset )
    {
      offset = Math.Min(offset, ExtentHeight - ViewportHeight);
      offset = Math.Max(0, offset);

      if (offset != VerticalOffset)
      {
        var newIndex = (long)offset;
        var containerMovement = newIndex - (long)VerticalOffset;

        if (containerMovement != 0)
          this.EnumeratorHelper.Move(containerMovement);

        this.VerticalOffset = offset;
        if (this.ForceInvalidateScrollInfo)
          this.InvalidateScrollInfo();

        // The rebuild uses RenderSize rather than ViewportSizeInPixels.
        this.LayoutManager.UpdateViewportContent(RenderSize);
      }
    }

    /// <summary>
    /// Sets the index without animation. The ScrollManager gets the old and new index, and
    /// VerticalOffset then takes the manager's target so both values agree. The enumerator is not
    /// moved here.
    /// </summary>
    internal virtual void ForceVerticalOffset( double offset )
    {
      this.ScrollManager.ForceScrollIndex( VerticalOffset, offset );
      this.VerticalOffset = this.ScrollManager.TargetIndex;
      this.InvalidateScrollInfo();
    }

    internal double HorizontalOffset
    {
      get
      {
        return m_offset.X;
      }

      set
      {
        m_offset.X = value;
      }
    }

    /// <summary>
    /// Moves the weak lost-mouse-capture subscription from the old owner to the new one, so
    /// ReceiveWeakEvent only hears from the current ScrollViewer and the subscription does not keep
    /// this panel alive.
    /// </summary>
    internal ScrollViewer ScrollOwner
    {
      get
      {
        return m_scrollOwner;
      }

      set
      {
        if( value != m_scrollOwner )
        {
          if( m_scrollOwner != null )
          {
            LostMouseCaptureManager.RemoveListener( m_scrollOwner, this );
          }

          m_scrollOwner = value;

          if( m_scrollOwner != null )
          {
            LostMouseCaptureManager.AddListener( m_scrollOwner, this );
          }
        }
      }
    }

    internal double VerticalOffset
    {
      get
      {
        return m_offset.Y;
      }

      set
      {
        m_offset.Y = value;
      }
    }

    /// <summary>
    /// The explicit IScrollInfo members forward to the internal ones. Only SetHorizontalOffset and
    /// SetVerticalOffset go through SetScrollInfoOffset, which chooses whether to animate.
    /// </summary>
    bool IScrollInfo.CanHorizontallyScroll
    {
      get
      {
        return CanHorizontallyScroll;
      }
      set
      {
        CanHorizontallyScroll = value;
      }
    }

    bool IScrollInfo.CanVerticallyScroll
    {
      get
      {
        return CanVerticallyScroll;
      }
      set
      {
        CanVerticallyScroll = value;
      }
    }

    double IScrollInfo.ExtentHeight
    {
      get
      {
        return ExtentHeight;
      }
    }

    double IScrollInfo.ExtentWidth
    {
      get
      {
        return ExtentWidth;
      }
    }

    double IScrollInfo.HorizontalOffset
    {
      get
      {
        return HorizontalOffset;
      }
    }

    void IScrollInfo.LineDown()
    {
      LineDown();
    }

    void IScrollInfo.LineLeft()
    {
      LineLeft();
    }

    void IScrollInfo.LineRight()
    {
      LineRight();
    }

    void IScrollInfo.LineUp()
    {
      LineUp();
    }

    System.Windows.Rect IScrollInfo.MakeVisible( System.Windows.Media.Visual visual, System.Windows.Rect rectangle )
    {
      return MakeVisible( visual, rectangle );
    }

    void IScrollInfo.MouseWheelDown()
    {
      MouseWheelDown();
    }

    void IScrollInfo.MouseWheelLeft()
    {
      MouseWheelLeft();
    }

    void IScrollInfo.MouseWheelRight()
    {
      MouseWheelRight();
    }

    void IScrollInfo.MouseWheelUp()
    {
      MouseWheelUp();
    }

    void IScrollInfo.PageDown()
    {
      PageDown();
    }

    void IScrollInfo.PageLeft()
    {
      PageLeft();
    }

    void IScrollInfo.PageRight()
    {
      PageRight();
    }

    void IScrollInfo.PageUp()
    {
      PageUp();
    }

    ScrollViewer IScrollInfo.ScrollOwner
    {
      get
      {
        return ScrollOwner;
      }
      set
      {
        ScrollOwner = value;
      }
    }

    void IScrollInfo.SetHorizontalOffset( double offset )
    {
      SetScrollInfoOffset( offset, false );
    }

    void IScrollInfo.SetVerticalOffset( double offset )
    {
      SetScrollInfoOffset( offset, true );
    }

    double IScrollInfo.VerticalOffset
    {
      get
      {
        return VerticalOffset;
      }
    }

    double IScrollInfo.ViewportHeight
    {
      get
      {
        return ViewportHeight;
      }
    }

    double IScrollInfo.ViewportWidth
    {
      get
      {
        return ViewportWidth;
      }
    }

    /// <summary>
    /// True between the outermost BeginInit and its matching EndInit.
    /// </summary>
    internal bool IsInitializing
    {
      get
      {
        return m_iSupportInitializeCount > 0;
      }
    }

    /// <summary>
    /// Calls nest; BeginInitCore runs only on the outermost BeginInit.
    /// </summary>
    void ISupportInitialize.BeginInit()
    {
      m_iSupportInitializeCount++;

      if( m_iSupportInitializeCount == 1 )
      {
        this.BeginInitCore();
      }
    }

    /// <summary>
    /// An EndInit without a matching BeginInit is ignored; EndInitCore runs when the count returns
    /// to zero.
    /// </summary>
    void ISupportInitialize.EndInit()
    {
      if( m_iSupportInitializeCount == 0 )
      {
        return;
      }

      m_iSupportInitializeCount--;

      if( m_iSupportInitializeCount == 0 )
      {
        this.EndInitCore();
      }
    }

    internal virtual void BeginInitCore()
    {
    }

    internal virtual void EndInitCore()
    {
    }

    /// <summary>
    /// Order matters. The enumerator is cleared and the geometry zeroed, then LayoutManager.Reset
    /// recycles the sticky header and empties the mapping. Children are removed, the bins and
    /// waiting list are cleared (including that header), the pending selection is dropped, and
    /// Refresh schedules a measure that rebuilds from scratch.
    /// </summary>
    internal void ResetPanel()
    {
      this.ParentListBox.ClearDataSourceEnumeratorWrapper();

      this.ViewportHeight = 0;
      this.ViewportWidth = 0;
      this.VerticalOffset = 0;
      this.HorizontalOffset = 0;

      this.LayoutManager.Reset();

      this.Children.Clear();

      this.ClearRecycleQueues();

      this.SelectionAndFocusManager.ClearDataPathToSelectAndFocus();

      this.Refresh();
    }

    /// <summary>
    /// Forces the next MeasureOverride to rebuild, drops the reference containers so
    /// ComputeEstimatedSizeForConfig measures again, invalidates preparation of the mapped
    /// containers and invalidates measure.
    /// </summary>
    internal void Refresh()
    {
      m_forceRefresh = true;

      m_referenceContainerForItem = null;
      m_referenceContainerForGroup = null;

      this.InvalidateContainerPreparation();
      this.InvalidateMeasure();
    }


    /// <summary>
    /// Runs on each ScrollManager index change, that is, each animation step. The index becomes the
    /// vertical offset, and the largest valid offset (extent minus viewport) goes to
    /// UpdateAnimationSettings.
    /// </summary>
    internal virtual void OnScrollManagerActualScrollIndexChanged( object sender, EventArgs e )
    {
      this.SetVerticalOffsetCore( this.ScrollManager.ActualScrollIndex );
      this.ScrollManager.UpdateAnimationSettings( this.ExtentHeight - this.ViewportHeight );
    }

    /// <summary>
    /// When a scroll ends, line and page forcing stops and the scroll owner refreshes once.
    /// </summary>
    private void OnScrollManagerScrollCompleted( object sender, ScrollCompletedEventArgs e )
    {
      m_forceInvalidateIScrollInfo = false;
      this.InvalidateScrollInfo();
    }

    private void OnEnumeratorMoveCompleted( object sender, MoveCompletedEventArgs e )
    {
      this.UpdateIScrollInfoOffsetFromDataSourceEnumeratorIndex( e.Index );
    }

    /// <summary>
    /// Keeps the fractional part: enumerator index 15 with an ItemOffset of 12.4 gives 15.4.
    /// Skipped while a scroll runs, because SetVerticalOffsetCore moves the enumerator itself
    /// during a scroll.
    /// </summary>
    private void UpdateIScrollInfoOffsetFromDataSourceEnumeratorIndex(long index)
    {
      if (this.ScrollManager.IsScrollManagerActive)
        return;

      double newOffset = index + this.ItemOffset % 1;

      this.ForceItemOffset(newOffset);
    }

    /// <summary>
    /// Recomputes selection for each loaded container from the ListBox SelectedRanges. Containers
    /// without a path or with an unloaded item are skipped, and non-selectable ones get a null
    /// range and are shown unselected. Does nothing without a parent ListBox.
    /// </summary>
    internal void UpdateSelectionPropertiesOnContainers()
    {
      var parentListBox = this.ParentListBox;

      if( parentListBox == null )
      {
        return;
      }

      var selectedRanges = parentListBox.SelectedRanges;

      var myDataSourceWrapper = parentListBox.DataSourceWrapper;
      var childContainers = this.Children;
      int count = childContainers.Count;
      for( int i = 0; i < count; i++ )
      {
        // Get the Item for that Container.
        var container = childContainers[ i ] as ListBoxContainer;
        DataPath containerDataPath = container.DataPath;

        if( ( containerDataPath != null ) && ( containerDataPath.LastChild.IsLoaded ) )
        {
          SelectionRange selectionInfoForDataPath = null;

          if( container.IsSelectable )
          {
            selectionInfoForDataPath = SelectionHelper.FindSelectionRangeForPath( myDataSourceWrapper.DataHelper, containerDataPath, selectedRanges );
          }

          // A range counts only when its SelectionType is Selection; other types are still stored
          // on the container but leave it unselected.
          bool isSelected = ( null != selectionInfoForDataPath ) && ( selectionInfoForDataPath.SelectionType == SelectionType.Selection );

          container.SelectionRange = selectionInfoForDataPath;
          container.SetIsSelectedInternal( isSelected );
        }
      }
    }

    /// <summary>
    /// Builds the description of a pinned header for the group that owns the first visible item and
    /// stores it on the list as ForcedStickyContainerDescription. It returns null, storing nothing,
    /// when there is no grouping, no description list or no visible item. PlaceStickyHeader
    /// positions it from the last visible description of that group.
    /// </summary>
    private ContainerDescription PrepareStickyHeaderDescription( ContainerDescriptionList containerDescriptions )
    {
      //are there any group headers in the ListBox?
      if( this.ParentListBox.GroupDescriptions.Count() == 0 )
        return null;

      if( containerDescriptions == null )
        return null;

      var parentListBox = this.ParentListBox;
      ListBoxContainerConfigurationBase configItem = parentListBox.GetContainerFactory( ConfigurationType.Item );
      ListBoxContainerConfigurationBase configGroupHeader = parentListBox.GetContainerFactory( ConfigurationType.GroupHeader );

      var firstItemOfViewport = this.GetFirstContainerDescriptionOfTheEffectiveViewport( containerDescriptions );

      //does it has at least one item?
      if( firstItemOfViewport == null )
        return null;

      //is this item part of a group?
      DataPath fullyVisibleItemDataPath = firstItemOfViewport.DataPath;
      // The first visible item belongs to this group and is itself visible, so
      // GetLastContainerDescriptionForAGroup always finds at least that item.
      DataPath oneLevelUpfullyVisibleItemDataPath = fullyVisibleItemDataPath.CreateAncestorPath( Math.Max( 1, fullyVisibleItemDataPath.Depth - 1 ) );

      //determine the last visible description of that group
      ContainerDescription partiallyVisibleStickyHeaderDataPath = GetLastContainerDescriptionForAGroup( oneLevelUpfullyVisibleItemDataPath, containerDescriptions );

      Debug.Assert( configItem != null );
      Debug.Assert( configGroupHeader != null );

      ContainerDescription forcedSticky = new ContainerDescription();

      double rotateAngle = 0;
      forcedSticky.TargetPosition = this.PositioningFunction.PlaceStickyHeader( partiallyVisibleStickyHeaderDataPath.TargetPosition, configGroupHeader.PrepareSize, out rotateAngle );
      // 99999 is above every z-order that UpdateViewportContent assigns to ordinary containers.
      forcedSticky.ZIndex = 99999;
      forcedSticky.Configuration = configGroupHeader;
      if( fullyVisibleItemDataPath.LastChild.IsLoaded )
      {
        // The item is loaded, the sticky header shows its parent group.
        forcedSticky.DataPath = oneLevelUpfullyVisibleItemDataPath;
      }
      else
      {
        // The item is not loaded yet, we use the item itself.
        forcedSticky.DataPath = fullyVisibleItemDataPath;
      }
      forcedSticky.RotateAngle = rotateAngle;
      forcedSticky.ScalingFactor = 1;
      forcedSticky.OpacityFactor = 1;
      // The pinned header counts as fully inside the effective viewport.
      forcedSticky.ProportionInEffectiveViewport = 1.0d;

      containerDescriptions.ForcedStickyContainerDescription = forcedSticky;

      return forcedSticky;
    }

    /// <summary>
    /// Returns the last description inside the effective viewport whose one-level-up path equals
    /// the group path; later matches overwrite earlier ones, and null means none matched.
    /// </summary>
    private ContainerDescription GetLastContainerDescriptionForAGroup( DataPath groupDataPath, ContainerDescriptionList containerDescriptions )
    {
      DataPath itemDataPath = null;
      ContainerDescription containerDescription = null;

      foreach( var containerDescriptionOfOneItemPosition in containerDescriptions )
      {
        if( containerDescriptionOfOneItemPosition.ProportionInEffectiveViewport <= 0 )
          continue;

        itemDataPath = containerDescriptionOfOneItemPosition.DataPath;
        if( itemDataPath.CreateAncestorPath( Math.Max( 1, itemDataPath.Depth - 1 ) ).Equals( groupDataPath ) )
        {
          containerDescription = containerDescriptionOfOneItemPosition;
        }
      }

      return containerDescription;
    }

    /// <summary>
    /// First description that is not a group header and lies at least partly inside the effective
    /// viewport; null when there is none.
    /// </summary>
    private ContainerDescription GetFirstContainerDescriptionOfTheEffectiveViewport( ContainerDescriptionList containerDescriptions )
    {
      foreach( var containerDescription in containerDescriptions )
      {
        //if it's a group header, skip it
        if( ( containerDescription.DataPath.LastChild as Xceed.Wpf.Data.GroupDataItem ) != null )
          continue;

        if( containerDescription.ProportionInEffectiveViewport <= 0 )
          continue;

        return containerDescription;
      }

      return null;
    }

    /// <summary>
    /// Near-zero differences, as judged by LayoutUtils.AreClose, become exactly 0, so callers can
    /// test for 0 directly.
    /// </summary>
    private double GetScrollOffsetToBeInBringIntoViewPosition( System.Windows.Point originalPosition, Size itemContainerSize, Size groupHeaderContainerSize, Size viewportSizeInPixels, bool forwardScrolling )
    {
      Point targetPosition = this.PositioningFunction.GetBringIntoViewPositionForContainer( groupHeaderContainerSize, itemContainerSize, viewportSizeInPixels, forwardScrolling );
      double scrollOffset = this.PositioningFunction.GetScrollOffsetDifferenceBetweenPositions( originalPosition, targetPosition, itemContainerSize );

      if( LayoutUtils.AreClose( scrollOffset, 0 ) )
        return 0;

      return scrollOffset;
    }

    /// <summary>
    /// Moves the enumerator straight to a path instead of scrolling through the items in between,
    /// then animates the change with a transition chosen by direction. Without navigation info the
    /// jump only brings the item into view. With navigation info the path becomes the pending
    /// selection, applied when the animation completes. isScrollingSensitive adjusts the result so
    /// the item lands in its bring-into-view position.
    /// </summary>
    internal void JumpToPath( DataPath targetDataPath, NavigationInfo navigationInfo, Data.GroupTarget groupTarget, bool isScrollingSensitive )
    {
      TransitionAnimation scrollingAnimation = this.GetScrollingAnimationFromTargetDataPath( targetDataPath, groupTarget );

      bool pathHasToBeSelectedAndFocusedWhenScrollIsFinished = false;

      if( navigationInfo == null )
      {
        //this is not a keyboard navigation but we need to bring the item into view anyway
        //Key.A is not handled by the switch below
        navigationInfo = NavigationInfo.GetNavigationInfoFromKey( Key.A );
        navigationInfo.ForcedBringIntoView = true;
      }
      else
      {
        scrollingAnimation.Completed += this.OnScrollingAnimationCompleted;

        pathHasToBeSelectedAndFocusedWhenScrollIsFinished = true;
      }

      // Page keys move by ItemsInViewport, at least 1, arrow keys by 1, any other key by 0.
      long pageSize = 0;

      switch( navigationInfo.Key )
      {
        case Key.PageUp:
          pageSize = -((int)(Math.Max(this.ItemsInViewport, 1)));
          break;
        case Key.PageDown:
          pageSize = ((int)(Math.Max(this.ItemsInViewport, 1)));
          break;
        case Key.Down:
          pageSize = 1;
          break;
        case Key.Up:
          pageSize = -1;
          break;
        default:
          break;
      }

      var viewportSizeInPixels = this.ViewportSizeInPixels;
      var dataPathToBringIntoView = targetDataPath;

      // On success, the item the enumerator actually reached is brought into view, at its index.
      if(EnumeratorHelper.JumpMoveAndFetch(targetDataPath, pageSize))
      {
        dataPathToBringIntoView = this.EnumeratorHelper.CurrentDataPath;
        double newScrollIndex = this.EnumeratorHelper.CurrentIndex;

        var positioningFunction = this.PositioningFunction;

        if (isScrollingSensitive && positioningFunction != null && positioningFunction.IsScrollOffsetDifferenceBetweenPositionsSupported)
        {
          // If the reached item is not loaded yet, the requested target decides the direction
          // instead.
          var itemDataPathToUseForCalculations = (dataPathToBringIntoView.LastChild.IsLoaded == true) ? dataPathToBringIntoView : targetDataPath;

          var forwardScrolling = this.GetTargetDataPathDirectionFromCurrentPosition(itemDataPathToUseForCalculations, groupTarget).GetValueOrDefault() > 0;
          var stickyHeaderSize = this.LayoutManager.GetStickyHeaderSize();
          var itemContainerSize = ParentListBox.GetContainerFactory(ConfigurationType.Item).PrepareSize;

          positioningFunction.UpdateEffectiveViewportSizeInPixels(viewportSizeInPixels);
          positioningFunction.PrepareLayoutPass(0, itemContainerSize, stickyHeaderSize);
          double proportion;
          double proportionInViewport;
          int realizationLevel;
          double rotationAngle;
          Point point;

          // Simulates placing the first container of a fresh layout pass to learn where the item
          // would appear.
          positioningFunction.PlaceContainerForward(itemContainerSize, false, out point, out proportion, out proportionInViewport, out realizationLevel, out rotationAngle);

          var scrollOffsetDifference = this.GetScrollOffsetToBeInBringIntoViewPosition(point, itemContainerSize, stickyHeaderSize, viewportSizeInPixels, forwardScrolling);

          if (!LayoutUtils.AreClose(scrollOffsetDifference, 0))
          {
            // The difference is rounded away from zero to whole items and the rest stays
            // fractional. For -2.3, the enumerator moves -3 and the offset becomes the new index
            // plus 0.7, which is 2.3 items before where it started.
            var roundedScrollOffsetDifference = (long)(Math.Ceiling(Math.Abs(scrollOffsetDifference)) * Math.Sign(scrollOffsetDifference));

            this.EnumeratorHelper.Move(roundedScrollOffsetDifference, true);

            newScrollIndex = this.EnumeratorHelper.CurrentIndex + scrollOffsetDifference - roundedScrollOffsetDifference;
          }
        }

        // Applied without animation; the transition launched below animates the visual change.
        this.ForceItemOffset(newScrollIndex);
      }

      if (pathHasToBeSelectedAndFocusedWhenScrollIsFinished)
      {
        this.SelectionAndFocusManager.SetSelectedDataPath(dataPathToBringIntoView);
      }

      // The transition rebuilds the viewport with the enumerator at its new position.
      this.LayoutManager.LaunchTransition(scrollingAnimation, viewportSizeInPixels, null);
    }

    /// <summary>
    /// Only LostMouseCaptureManager events are handled; they call UpdateOffsets and report the
    /// event processed, while any other manager type returns false.
    /// </summary>
    bool IWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
    {
      var processed = false;
      if( managerType == typeof( LostMouseCaptureManager ) )
      {
        UpdateOffsets();
        processed = true;
      }
      return processed;
    }

    private Size m_extent;
    private Size m_viewport;
    private Point m_offset;
    private ScrollViewer m_scrollOwner;
    private int m_iSupportInitializeCount;
    /// <summary>
    /// Sum of item proportions from the last forward and backward layout passes; it is the page
    /// step for PageUp and PageDown.
    /// </summary>
    private double m_itemsInViewport;
    private bool m_forceInvalidateIScrollInfo;
    /// <summary>
    /// True while OnNavigationScrollManagerScrollCompleted is attached, so a chain of scrolls
    /// registers it only once.
    /// </summary>
    private bool m_scrollManagerCompletedRegistered;
    private PositioningFunctionBase m_positioningFunction;
    private bool m_forceRefresh;
    /// <summary>
    /// Measured reference containers per kind, kept until Refresh so sizes are estimated once per
    /// refresh.
    /// </summary>
    private ListBoxContainer m_referenceContainerForItem;
    private ListBoxContainer m_referenceContainerForGroup;
    /// <summary>
    /// Focused or current path captured when a navigation scroll chain starts.
    /// </summary>
    private DataPath m_scrollStartSelectedDataPath;

    private static double LineSize = 1.0d;
    /// <summary>
    /// Read once when the type initializes, from the system wheel setting: 3 lines give 3 items per
    /// notch.
    /// </summary>
    private static double WheelSize = SystemParameters.WheelScrollLines * PanelBase.LineSize;
    /// <summary>
    /// Parking position for out-of-view containers;
    /// ForceScrollToBringContainerIntoViewAndProcessNavigation detects parked containers by
    /// comparing their translation with it.
    /// </summary>
    private static double OutOfViewOffset = -9999d;
    private static Point OutOfViewPoint = new Point( -9999d, -9999d );
    /// <summary>
    /// Parked containers get opacity 0.
    /// </summary>
    private static double DefaultContainerOpacity = 0d;

    /// <summary>
    /// Owns the realized layout of its panel: the descriptions of the last pass, the
    /// path-to-container mapping, the sticky header, the running transitions and the deferral
    /// counter.
    /// </summary>
    internal class PanelLayoutManager
    {
      public PanelLayoutManager( PanelBase parentPanel )
      {
        m_panel = parentPanel;
      }

      public ListBox ParentListBox
      {
        get
        {
          return m_panel.ParentListBox;
        }
      }

      private PanelBase m_panel;
      /// <summary>
      /// Transitions started and not yet completed; while any runs, focused containers outside the
      /// viewport are not parked.
      /// </summary>
      private List<TransitionAnimation> m_transitionAnimations = new List<TransitionAnimation>();
      /// <summary>
      /// Nesting depth of DeferUpdateViewport scopes; layout is inhibited while it is above zero.
      /// </summary>
      private int m_inhibitLayoutCount;
      /// <summary>
      /// True only while LaunchTransition rebuilds the viewport; transforms, parking and
      /// waiting-list processing are held back then.
      /// </summary>
      private bool m_isUpdatingViewportForTransition;

      /// <summary>
      /// Every realized container except the sticky header, keyed by the path it was prepared for.
      /// </summary>
      private Dictionary<DataPath, ListBoxContainer> m_dataPathToContainerMapping = new Dictionary<DataPath, ListBoxContainer>();

      private ContainerDescriptionList m_containerDescriptions;
      internal ContainerDescriptionList ContainerDescriptions
      {
        get
        {
          return m_containerDescriptions;
        }
      }

      private ListBoxContainer m_stickyHeader;
      internal Dictionary<DataPath, ListBoxContainer> DataPathToContainerMapping
      {
        get
        {
          return m_dataPathToContainerMapping;
        }
      }

      internal ListBoxContainer StickyHeader
      {
        get
        {
          return m_stickyHeader;
        }
      }

      internal bool IsLayoutInhibited
      {
        get
        {
          return m_inhibitLayoutCount > 0;
        }
      }

      /// <summary>
      /// False until the first UpdateViewportContent call, which becomes a loading transition
      /// instead.
      /// </summary>
      private bool m_isLoadingTransitionLaunched = false;

      /// <summary>
      /// Walks a copy of the mapping because entries are removed during the loop. Containers whose
      /// path has no description anymore are unmapped. Outside a transition they are recycled or
      /// parked at once; during one they are queued on the waiting list for OnTransitionCompleted,
      /// and only unfocused ones get their transform refreshed.
      /// </summary>
      private void RecycleContainersBeforeUpdatingViewportContent()
      {
        foreach( var pair in new Dictionary<DataPath, ListBoxContainer>( m_dataPathToContainerMapping ) )
        {
          var datapath = pair.Key;
          var container = pair.Value;

          // If the mapping points to a datapath that is no longer described,
          // move the item in recycling since it will not be re-mapped.
          if( m_containerDescriptions[ datapath ] == null )
          {
            RemoveDataPathToContainerMapping( datapath );

            if( m_isUpdatingViewportForTransition == false )
            {
              m_panel.RecycleContainerAndLayoutOutOfView( container );
            }
            else
            {
              m_panel.AddContainerToRecyclingWaitingList( container );
              if( ( FocusHelper.HasFocus( container ) == false ) )
              {
                container.UpdateLayoutTransform();
              }
            }

          }
        }
      }

      /// <summary>
      /// Builds the descriptions for one viewport: a forward pass from the current item to the end
      /// of the viewport, then a backward pass from just before it to the start. It returns null
      /// when the data source has no enumerator yet, so the caller keeps everything as is, and an
      /// empty list when there are no items.
      /// </summary>
      private ContainerDescriptionList PrepareViewportContent( Size viewport )
      {
        var listBox = this.ParentListBox;

        ContainerDescriptionList containerDescriptions = new ContainerDescriptionList();

        int itemsInTopCount = 0;

        var dataSource = listBox.DataSourceWrapper;
        var dataSourceEnumerator = listBox.DataSourceEnumeratorWrapper;

        // A caching enumerator gets an unlimited cache while both passes run.
        if( ( dataSourceEnumerator != null ) && dataSourceEnumerator.IsCachingEnumerator )
        {
          dataSourceEnumerator.SetCacheSize( int.MaxValue );
        }

        if( dataSourceEnumerator == null )
        {
          //if the data source wasn't ready to be enumerated, we just return no container descriptions
          return null;
        }
        else if( dataSourceEnumerator.ItemCount == 0 )
        {
          //there are no items, we can return an empty container description list
          return containerDescriptions;
        }

        //layout from the current item to the end of the viewport, then
        //restore the Data Enumerator to its original position
        itemsInTopCount = this.LayoutFromCurrentToViewportEnd( viewport, containerDescriptions );

        // The forward count is saved before the enumerator is moved back to where the forward pass
        // started.
        int totalLoop = itemsInTopCount;

        if( itemsInTopCount > 0 ) //move the Data Enumerator back to the current item
        {
          m_panel.EnumeratorHelper.Move( -itemsInTopCount );
        }

        // The backward pass places items above the reference until the positioning function
        // reports the start filled or the first item is reached.
        itemsInTopCount = this.LayoutFromCurrentToViewportStart( viewport, containerDescriptions );

        totalLoop += itemsInTopCount - 1;
        int jump = itemsInTopCount;

        if( jump > 0 )
        {
          // Back to first item to layout
          var newDataPathMove = jump - 1;
          if( m_panel.EnumeratorHelper.Move( newDataPathMove ) )
          {
            jump -= newDataPathMove;
          }
          else
          {
            // back to reference item
            m_panel.EnumeratorHelper.Move( 1 );
            jump = 0;
          }
        }

        // After the passes, a caching enumerator keeps four times the number of items visited,
        // plus one.
        if( dataSourceEnumerator.IsCachingEnumerator )
        {
          // Getting previous must be cached to avoid useless
          // invocation of enumerator current
          dataSourceEnumerator.SetCacheSize( ( totalLoop * 4 ) + 1 );
        }

        if( jump > 0 )
          m_panel.EnumeratorHelper.Move( jump );

        // Position of the enumerator's current item among the new descriptions.
        var currentIndex = containerDescriptions.FindIndex( x => x.DataPath.Equals( m_panel.EnumeratorHelper.CurrentDataPath ) );

        var remainingSpaceInViewport = m_panel.PositioningFunction.GetEffectiveSpaceAvailable();

        // Walking back from the reference, counts earlier descriptions that still fit into the
        // remaining effective space. One that does not fit is skipped, but the walk goes on while
        // space remains. With 1.5 left and earlier proportions 1 then 0.8, the first fits (0.5
        // left), the second does not, so the count is 1 and the enumerator moves back one item.
        var previousCount = 0;

        // Checks how many elements before reference can fit in the rest of viewport
        while( remainingSpaceInViewport > 0 && ( currentIndex = currentIndex - 1 ) >= 0 )
        {
          var spaceNeeded = containerDescriptions[currentIndex].Proportion;
          if( spaceNeeded <= remainingSpaceInViewport )
          {
            previousCount++;
            remainingSpaceInViewport -= spaceNeeded;
          }
        }

        if( previousCount > 0 )
        {
          m_panel.EnumeratorHelper.Move( -previousCount );
        }

        // The positioning function may adjust the panel viewport according to the item proportions
        // just summed.
        m_panel.PositioningFunction.CorrectViewportSize( m_panel.m_itemsInViewport, ref m_panel.m_viewport );

        ListBoxContainerConfigurationBase configGroup = listBox.GetContainerFactory( ConfigurationType.GroupHeader );

        // A sticky header description is built only when the panel allows sticky headers and the
        // group header configuration is sticky.
        if( m_panel.AllowStickyHeaders && configGroup.IsSticky )
        {
          m_panel.PrepareStickyHeaderDescription( containerDescriptions );
        }

        //update Scroll indexes
        UpdateScrollToTopBottomIndexes( containerDescriptions );

        return containerDescriptions;
      }

      /// <summary>
      /// For each description, computes the scroll index at which it would be the top item and the
      /// one at which it would be the bottom item, from ActualScrollIndex and the number of items
      /// before and after it. Descriptions before the first visible one are counted as ignored at
      /// the top, those after the last visible one as ignored at the bottom.
      /// </summary>
      private void UpdateScrollToTopBottomIndexes( ContainerDescriptionList containerDescriptions )
      {
        int ignoredTopCount = 0;
        int ignoredTopItemCount = 0;
        int ignoredBottomCount = 0;
        int ignoredBottomItemCount = 0;
        int itemCount = 0;
        bool hasReachedViewport = false;

        foreach( var item in containerDescriptions )
        {
          bool isItem = ( item.Configuration is ListBoxGroupHeaderConfiguration ) == false;
          if( item.ProportionInEffectiveViewport <= 0 )
          {
            if( !hasReachedViewport )
            {
              ignoredTopCount++;
              if( isItem )
              {
                ignoredTopItemCount++;
              }
            }
            else
            {
              ignoredBottomCount++;
              if( isItem )
              {
                ignoredBottomItemCount++;
              }
            }
          }
          else
          {
            hasReachedViewport = true;
          }

          if( isItem )
          {
            itemCount++;
          }
        }

        // Visible fraction of the first visible description, or 0 when nothing is visible.
        double topProportion = ( ignoredTopCount < containerDescriptions.Count )
                                 ? containerDescriptions[ ignoredTopCount ].ProportionInEffectiveViewport
                                 : 0d;
        double firstTopProportion = topProportion;

        if( ( ignoredTopCount < containerDescriptions.Count )
            && ( containerDescriptions[ ignoredTopCount ].Configuration is ListBoxGroupHeaderConfiguration ) )
        {
          // When the first visible description is a header, the header proportion blends in: with
          // a proportion of 0.2 and 0.5 visible, 0.8 + 0.2 * 0.5 gives 0.9.
          firstTopProportion = ( 1d - m_panel.GetGroupHeaderProportion() ) + ( m_panel.GetGroupHeaderProportion() * topProportion );
        }
        else if( ( ignoredTopCount > 0 ) && ( ignoredTopCount <= containerDescriptions.Count )
                 && ( containerDescriptions[ ignoredTopCount - 1 ].Configuration is ListBoxGroupHeaderConfiguration ) )
        {
          // When a header sits just above the first visible description, its share is removed: 0.5
          // visible with a proportion of 0.2 gives 0.4.
          firstTopProportion = topProportion * ( 1d - m_panel.GetGroupHeaderProportion() );
        }

        // Index and visible fraction of the last visible description.
        int lastVisibleIndex = containerDescriptions.Count - 1 - ignoredBottomCount;
        double bottomProportion = containerDescriptions[ lastVisibleIndex ].ProportionInEffectiveViewport;
        double lastBottomProportion = bottomProportion;

        if( ( ignoredBottomCount > 0 ) && ( containerDescriptions.Count - 1 >= ignoredBottomCount )
            && ( containerDescriptions[ lastVisibleIndex ].Configuration is ListBoxGroupHeaderConfiguration ) )
        {
          // A header as last visible description counts only for its share: 0.5 visible with a
          // proportion of 0.2 gives 0.1.
          lastBottomProportion = bottomProportion * m_panel.GetGroupHeaderProportion();
        }
        else if( ( itemCount > 1 ) && ( containerDescriptions.Count - 2 >= ignoredBottomCount )
                 && ( containerDescriptions[ containerDescriptions.Count - 2 - ignoredBottomCount ].Configuration is ListBoxGroupHeaderConfiguration ) )
        {
          // When a header precedes the last visible item, the header share is added back: 0.5 *
          // 0.8 + 0.2 gives 0.6.
          lastBottomProportion = ( bottomProportion * ( 1d - m_panel.GetGroupHeaderProportion() ) ) + m_panel.GetGroupHeaderProportion();
        }

        // A forced sticky header hides part of the first item.
        double groupHeaderVirtualPortion = 0;
        // With a pinned header, item positions shift by the header share relative to an item slot:
        // a proportion of 0.2 gives 0.2 / 0.8 = 0.25.
        if( containerDescriptions.ForcedStickyContainerDescription != null )
          groupHeaderVirtualPortion = m_panel.GetGroupHeaderProportion()
                                      / ( 1.0d - m_panel.GetGroupHeaderProportion() );

        ContainerDescription description = null;
        int itemRealized = 0;
        bool previousIsGroup = false;

        for( int index = 0; index < containerDescriptions.Count; index++ )
        {
          description = containerDescriptions[ index ];

          double position = ( index == ignoredTopCount ) ? firstTopProportion : topProportion;
          double positionBottom = ( index == containerDescriptions.Count - 1 - ignoredBottomCount ) ? lastBottomProportion : bottomProportion;

          // With ActualScrollIndex 10, three fully visible items and nothing ignored, the top
          // indexes are 10, 11 and 12, and the bottom indexes are 8, 9 and 10.
          description.ScrollIndexAsTopItem = m_panel.ScrollManager.ActualScrollIndex + ( itemRealized - 1 ) + position
                                             - ignoredTopItemCount;
          description.ScrollIndexAsBottomItem = m_panel.ScrollManager.ActualScrollIndex
                                                - ( itemCount - 1 - itemRealized )
                                                + ( 1d - positionBottom )
                                                + ignoredBottomItemCount;

          bool currentIsGroup = description.Configuration is ListBoxGroupHeaderConfiguration;
          // Only an item that follows another item is shifted by the pinned header share; an item
          // right after a header is not.
          if( !previousIsGroup && !currentIsGroup )
          {
            description.ScrollIndexAsTopItem -= groupHeaderVirtualPortion;
          }

          previousIsGroup = currentIsGroup;

          // Headers do not advance the item count, so a header shares its indexes with the item
          // that follows it.
          if( !currentIsGroup )
          {
            itemRealized++;
          }
        }
      }

      /// <summary>
      /// Rebuilds the realized containers from a fresh set of descriptions. The first call ever is
      /// turned into a loading transition, which calls back here to do the work. Later calls are
      /// ignored while layout is deferred.
      /// </summary>
      internal void UpdateViewportContent( Size viewport )
      {
        if( !m_isLoadingTransitionLaunched )
        {
          m_isLoadingTransitionLaunched = true;
          m_panel.LayoutManager.LaunchLoadingTransition( viewport );
        }
        else
        {
          if( IsLayoutInhibited )
          {
            return;
          }

          var listBox = this.ParentListBox;

          bool needToMeasureContainer = false;
          bool isScrolling = m_panel.ScrollManager.IsScrollManagerActive;
          ListBoxContainer focusedContainer = m_panel.SelectionAndFocusManager.FindFocusedContainer();

          IScalingFunction scalingFunction = m_panel.GetScalingFunction();

          // While this scope is open, any MeasureOverride or ArrangeOverride that runs returns
          // early and is replayed when the scope is disposed.
          using( DeferUpdateViewport() )
          {
            m_containerDescriptions = PrepareViewportContent( viewport );

            // Without an enumerator the old containers are left untouched.
            if( m_containerDescriptions == null )
              return;

            // Stale containers are unmapped before matching, so their paths cannot be reused by
            // mistake.
            this.RecycleContainersBeforeUpdatingViewportContent();

            var zIndex = 0;
            int containerDescriptionsCount = m_containerDescriptions.Count;

            for( int index = 0; index < containerDescriptionsCount; index++ )
            {
              var description = m_containerDescriptions[ index ];
              DataPath dataPath = description.DataPath;
              ListBoxContainerConfigurationBase configuration = description.Configuration;

              ListBoxContainer containerForDescription = null;
              m_dataPathToContainerMapping.TryGetValue( dataPath, out containerForDescription );

              // Check if the focused container is for this description
              if( ( containerForDescription == null ) && ( focusedContainer != null )
                  && ( focusedContainer.DataPath != null ) && ( focusedContainer.DataPath.Equals( dataPath ) ) )
              {
                // Re-use the focused container for this data path!
                containerForDescription = focusedContainer;

                // ... remove it from recyclingWaitingList to avoid being recycled
                m_panel.m_recyclingWaitingList.Remove( containerForDescription );

                // The focused container is reused for its own path, and mapped unless it is the
                // sticky header.
                if( containerForDescription != m_stickyHeader )
                {
                  this.AddDataPathToContainerMapping( dataPath, containerForDescription );
                }
              }

              if( containerForDescription == null )
              {
                // Descriptions without a container get a reused or new one, which is prepared,
                // measured against the viewport and mapped.
                containerForDescription = m_panel.GetAvailableContainer( configuration, index, dataPath );
                listBox.PrepareContainerForItem( containerForDescription, dataPath );
                containerForDescription.Measure( viewport );
                if( configuration.UpdateCachedSize( containerForDescription ) )
                {
                  // A changed cached size means the layout was computed with wrong sizes; the loop
                  // stops and the whole update runs again below.
                  needToMeasureContainer = true;
                }
                this.AddDataPathToContainerMapping( dataPath, containerForDescription );
              }
              else if( containerForDescription.IsDirty )
              {
                // A dirty container keeps its place but is prepared and measured again.
                listBox.PrepareContainerForItem( containerForDescription, dataPath );
                containerForDescription.Measure( viewport );

                if( configuration.UpdateCachedSize( containerForDescription ) )
                {
                  needToMeasureContainer = true;
                }
              }

              containerForDescription.AbsoluteOpacity = description.OpacityFactor;
              containerForDescription.AbsoluteScaleFactor = description.ScalingFactor;
              containerForDescription.AbsoluteRotationAngle = description.RotateAngle;

              containerForDescription.MaximumHeight = viewport.Height;
              containerForDescription.MaximumWidth = viewport.Width;

              containerForDescription.AbsoluteOffset = description.TargetPosition;

              // An explicit ZIndex wins. With a scaling function, z-order follows scale: 10
              // descriptions at scale 0.8 give 8. Group headers get twice the description count,
              // which is above any item's running index; other items use the running index.
              if( description.ZIndex != -1 )
              {
                containerForDescription.ZOrder = description.ZIndex;
              }
              else if( scalingFunction != null )
              {
                containerForDescription.ZOrder = (int)( containerDescriptionsCount * description.ScalingFactor );
              }
              else if( ( dataPath != null ) && ( dataPath.LastChild as Data.GroupDataItem != null ) )
              {
                //we want groups to be above items, to avoid having items recovering them
                containerForDescription.ZOrder = m_containerDescriptions.Count * 2;
              }
              else
              {
                containerForDescription.ZOrder = zIndex;
              }

              zIndex++;

              m_panel.AdjustContainerTargetPosition( containerForDescription );

              // During a transition, transforms and sizes are left to the transition started
              // afterwards.
              if( !m_isUpdatingViewportForTransition )
              {
                containerForDescription.UpdateLayoutTransform();
                containerForDescription.UpdateSize();
              }

              if( needToMeasureContainer )
              {
                break;
              }
            }

            this.UpdateStickyHeader( viewport );

            // A focused container without a description is not recycled; it is only parked out of
            // view, and only when no transition is running or starting.
            var currentFocusedContainer = m_panel.SelectionAndFocusManager.FindFocusedContainer();
            if( currentFocusedContainer != null && m_stickyHeader != currentFocusedContainer )
            {
              var containerDataPath = currentFocusedContainer.DataPath;
              if( containerDataPath != null && m_containerDescriptions[containerDataPath] == null )
              {
                // Out of viewport
                if( m_isUpdatingViewportForTransition == false && m_transitionAnimations.Count == 0 )
                {
                  currentFocusedContainer.AbsoluteOffset = PanelBase.OutOfViewPoint;
                  currentFocusedContainer.UpdateLayoutTransform();
                  currentFocusedContainer.UpdateSize();
                }
              }
            }

            if( !needToMeasureContainer )
            {
              // Completion work runs only for an update that did not stop early.
              OnUpdateViewportCompleted();
            }
          }

          if( needToMeasureContainer )
          {
            // Runs after the scope is disposed, so the deferral counter is back down and the
            // second pass is not ignored as inhibited.
            UpdateViewportContent( viewport );
          }
        }
      }

      /// <summary>
      /// Drops the current sticky header when no pinned description exists or its path changed,
      /// queuing it for recycling even though it may hold focus. Then realizes the pinned
      /// description, preparing the container only when it is new or its configuration changed, and
      /// applies position, rotation, full opacity and the top z-order.
      /// </summary>
      private void UpdateStickyHeader( Size viewport )
      {
        bool isStickyHeaderNew = false;
        bool isStickyHeaderDescriptionPropertyChanged = false;
        if( m_stickyHeader != null )
        {
          if( m_containerDescriptions.ForcedStickyContainerDescription == null )
          {
            isStickyHeaderDescriptionPropertyChanged = true;
          }
          else if( !m_containerDescriptions.ForcedStickyContainerDescription.DataPath.Equals( m_stickyHeader.DataPath ) )
          {
            isStickyHeaderDescriptionPropertyChanged = true;
          }

          if( isStickyHeaderDescriptionPropertyChanged )
          {
            m_stickyHeader.RecycleEvenIfFocused = true;
            m_panel.AddContainerToRecyclingWaitingList( m_stickyHeader );
            m_stickyHeader = null;
          }
        }

        if( m_containerDescriptions.ForcedStickyContainerDescription != null )
        {
          ContainerDescription forcedDescription = m_containerDescriptions.ForcedStickyContainerDescription;
          ListBoxContainerConfigurationBase configuration = forcedDescription.Configuration;

          if( m_stickyHeader == null )
          {
            // zOrder 999 appends the header at the end of Children.
            m_stickyHeader = m_panel.GetAvailableContainer( configuration, 999, forcedDescription.DataPath );
            isStickyHeaderNew = true;
          }
          else if( m_stickyHeader.Configuration != configuration )
          {
            isStickyHeaderNew = true;
          }

          if( isStickyHeaderNew )
          {
            ParentListBox.PrepareContainerForItem( m_stickyHeader, forcedDescription.DataPath );
            m_stickyHeader.Measure( viewport );

            configuration.UpdateCachedSize( m_stickyHeader );
          }

          m_stickyHeader.MaximumHeight = viewport.Height;
          m_stickyHeader.MaximumWidth = viewport.Width;

          m_stickyHeader.AbsoluteOpacity = 1;
          m_stickyHeader.AbsoluteOffset = forcedDescription.TargetPosition;
          m_stickyHeader.AbsoluteRotationAngle = forcedDescription.RotateAngle;
          m_stickyHeader.ZOrder = 99999;

          if( !m_isUpdatingViewportForTransition )
          {
            m_stickyHeader.UpdateLayoutTransform();
            m_stickyHeader.UpdateSize();
          }
        }
      }

      /// <summary>
      /// Flushes the waiting list (except during a transition rebuild) and gives the ScrollManager
      /// the new average container size.
      /// </summary>
      private void OnUpdateViewportCompleted()
      {
        if( !m_isUpdatingViewportForTransition )
        {
          m_panel.ProcessRecyclingWaitingList();
        }

        m_panel.ScrollManager.AverageItemSize = m_panel.GetAverageContainerSize();
      }

      private void ClearDataPathToContainerMapping()
      {
        m_dataPathToContainerMapping.Clear();
      }

      /// <summary>
      /// Returns false when the path was not mapped.
      /// </summary>
      internal bool RemoveDataPathToContainerMapping( DataPath dataPath )
      {
        var removed = m_dataPathToContainerMapping.Remove( dataPath );
        return removed;
      }

      /// <summary>
      /// Dictionary.Add throws on a duplicate key, so callers remove an existing entry first.
      /// </summary>
      internal void AddDataPathToContainerMapping( DataPath dataPath, ListBoxContainer container )
      {
        m_dataPathToContainerMapping.Add( dataPath, container );
      }

      /// <summary>
      /// Forward pass: lays out the current item and those after it until the positioning function
      /// reports the end filled or the last item is reached. Returns the number of items laid out
      /// and stores the sum of their proportions in m_itemsInViewport.
      /// </summary>
      private int LayoutFromCurrentToViewportEnd( Size viewport, ContainerDescriptionList containerDescriptions )
      {
        var listBox = this.ParentListBox;

        DataPath oldEnumeratorPath = null;
        int itemsInViewportCount = 0;
        bool oldEnumeratorWasAtLastIndex = false;
        // Only the fraction of the item offset is used: 12.4 gives 0.4, passed to
        // PrepareLayoutPass.
        double smallRemainingOffsetBetweenIterationStartMovementAndCorrectIndex = m_panel.ItemOffset % 1;

        var positioningFunction = m_panel.PositioningFunction;

        ListBoxContainerConfigurationBase itemConfiguration = listBox.GetContainerFactory( ConfigurationType.Item );
        ListBoxContainerConfigurationBase groupHeaderConfiguration = listBox.GetContainerFactory( ConfigurationType.GroupHeader );

        m_panel.ActualContainerSize = itemConfiguration.PrepareSize;

        Size itemContainerSize = m_panel.PositioningFunction.GetCorrectedContainerSize( itemConfiguration.PrepareSize, viewport );
        Size groupHeaderContainerSize = m_panel.PositioningFunction.GetCorrectedContainerSize( groupHeaderConfiguration.PrepareSize, viewport );

        positioningFunction.UpdateEffectiveViewportSizeInPixels( m_panel.ViewportSizeInPixels );
        positioningFunction.PrepareLayoutPass( smallRemainingOffsetBetweenIterationStartMovementAndCorrectIndex, itemContainerSize, groupHeaderContainerSize );

        double cumulateForwardProportionInViewport = 0;
        double proportionInViewport = 0;
        DataPath groupDataPath = null;

        bool isNavigatingToAnAsyncGroup = this.GetIsNavigatingToGroupWithAsyncData();

        // The item before the current one is peeked so a group break on the very first laid item
        // is detected.
        DataPath loopForwardReference = null;
        if( m_panel.EnumeratorHelper.Move( -1 ) )
        {
          loopForwardReference = m_panel.EnumeratorHelper.CurrentDataPath;
        }
        m_panel.EnumeratorHelper.Move( 1 );

        while( positioningFunction.IsLayoutFilled( true ) == false && !oldEnumeratorWasAtLastIndex )
        {
          oldEnumeratorPath = m_panel.EnumeratorHelper.CurrentDataPath;

          // A group header is laid out before the first item of each group. During a scroll or
          // loading transition on an async source, the first laid item also gets its header when
          // its depth is above 1.
          if( m_panel.IsDataPathAGroupBreak( loopForwardReference, oldEnumeratorPath ) || isNavigatingToAnAsyncGroup && itemsInViewportCount == 0 && oldEnumeratorPath.Depth > 1 )
          {
            // Layout the group header before its first item
            groupDataPath = oldEnumeratorPath.CreateAncestorPath( Math.Max( 1, oldEnumeratorPath.Depth - 1 ) );
            LayoutContainer( true, groupDataPath, containerDescriptions );
          }

          // Only item proportions are summed; header proportions are not.
          proportionInViewport = LayoutContainer( true, oldEnumeratorPath, containerDescriptions );
          cumulateForwardProportionInViewport += proportionInViewport;

          itemsInViewportCount++;
          loopForwardReference = oldEnumeratorPath;

          // Move to next item, if possible
          if( !m_panel.EnumeratorHelper.Move( 1 ) )
          {
            oldEnumeratorWasAtLastIndex = true;
          }
        }

        m_panel.m_itemsInViewport = cumulateForwardProportionInViewport;

        return itemsInViewportCount;
      }

      /// <summary>
      /// Backward pass: starts one item before the current one and lays out items toward the start
      /// of the viewport. The count starts at 1 for the reference item, so it returns the number of
      /// items laid out plus one. Each item is laid out before its header; both are inserted at the
      /// front, so the header ends up above the item.
      /// </summary>
      private int LayoutFromCurrentToViewportStart( Size viewport, ContainerDescriptionList containerDescriptions )
      {
        var listBox = this.ParentListBox;

        DataPath oldEnumeratorPath = null;
        int itemsInViewportCount = 0;
        bool oldEnumeratorWasAtFirstIndex = false;
        double smallRemainingOffsetBetweenIterationStartMovementAndCorrectIndex = m_panel.ItemOffset % 1;

        var positioningFunction = m_panel.PositioningFunction;

        ListBoxContainerConfigurationBase itemConfiguration = listBox.GetContainerFactory( ConfigurationType.Item );
        m_panel.ActualContainerSize = itemConfiguration.PrepareSize;

        double cumulateBackwardProportionSize = 0;
        double proportionInViewport = 0;
        DataPath groupDataPath = null;

        itemsInViewportCount++;
        if( m_panel.EnumeratorHelper.Move( -1 ) == false )
        {
          oldEnumeratorWasAtFirstIndex = true;
        }

        oldEnumeratorPath = m_panel.EnumeratorHelper.CurrentDataPath;
        DataPath previousEnumeratorPath = null;
        if( m_panel.EnumeratorHelper.Move( -1 ) )
        {
          previousEnumeratorPath = m_panel.EnumeratorHelper.CurrentDataPath;
        }

        while( positioningFunction.IsLayoutFilled( false ) == false
               && !oldEnumeratorWasAtFirstIndex )
        {
          bool isGroupBreak = m_panel.IsDataPathAGroupBreak( previousEnumeratorPath, oldEnumeratorPath );
          proportionInViewport = LayoutContainer( false, oldEnumeratorPath, containerDescriptions );
          cumulateBackwardProportionSize += proportionInViewport;

          if( isGroupBreak )
          {
            // Layout the group header above its first item
            groupDataPath = oldEnumeratorPath.CreateAncestorPath( Math.Max( 1, oldEnumeratorPath.Depth - 1 ) );
            LayoutContainer( false, groupDataPath, containerDescriptions );
          }

          itemsInViewportCount++;
          // Move to previous item, if possible
          oldEnumeratorPath = previousEnumeratorPath;
          if( oldEnumeratorPath == null )
          {
            oldEnumeratorWasAtFirstIndex = true;
          }
          else
          {
            previousEnumeratorPath = null;
            if( m_panel.EnumeratorHelper.Move( -1 ) )
            {
              previousEnumeratorPath = m_panel.EnumeratorHelper.CurrentDataPath;
            }
          }
        }

        if(!oldEnumeratorWasAtFirstIndex)
        {
          m_panel.EnumeratorHelper.Move( 1 );
        }

        // Adds the backward proportions to the forward sum.
        m_panel.m_itemsInViewport += cumulateBackwardProportionSize;
        return itemsInViewportCount;
      }

      /// <summary>
      /// Creates the description for one path: configuration, estimated size, position from the
      /// positioning function, and opacity, scaling and z-index from the optional functions.
      /// Returns the part of the container inside the effective viewport.
      /// </summary>
      private double LayoutContainer( bool layoutForward, DataPath dataPathToLayout, ContainerDescriptionList containerDescriptions )
      {
        var description = new ContainerDescription();
        var positioningFunction = m_panel.PositioningFunction;

        IOpacityFunction opacityFunction = m_panel.GetOpacityFunction();
        IScalingFunction scalingFunction = m_panel.GetScalingFunction();
        IZIndexFunction zIndexFunction = m_panel.GetZIndexFunction();

        ListBoxContainerConfigurationBase itemConfiguration = ParentListBox.GetContainerFactory( ConfigurationType.Item );
        ListBoxContainerConfigurationBase groupHeaderConfiguration = ParentListBox.GetContainerFactory( ConfigurationType.GroupHeader );

        Size viewport = m_panel.ViewportSizeInPixels;

        Point point;
        double proportion;
        double proportionInViewport;
        int realizationLevel;
        double rotationAngle;

        //must be in the first part of the function
        description.Configuration = m_panel.GetContainerConfigurationFromDataPath( dataPathToLayout, itemConfiguration, groupHeaderConfiguration );

        // Makes sure the configuration has a measured size before PrepareSize is read below.
        m_panel.ComputeEstimatedSizeForConfig( dataPathToLayout, viewport );

        Size prepareSize = description.Configuration.PrepareSize;
        Size itemSize = m_panel.PositioningFunction.GetCorrectedContainerSize( prepareSize, viewport );

        if( layoutForward )
        {
          positioningFunction.PlaceContainerForward( itemSize, description.Configuration.GetType() == typeof( ListBoxGroupHeaderConfiguration ), out point, out proportion, out proportionInViewport, out realizationLevel, out rotationAngle );
        }
        else
        {
          positioningFunction.PlaceContainerBackward( itemSize, description.Configuration.GetType() == typeof( ListBoxGroupHeaderConfiguration ), out point, out proportion, out proportionInViewport, out realizationLevel, out rotationAngle );
        }

        //must be in the last part of the function
        description.DataPath = dataPathToLayout;
        description.TargetPosition = point;
        description.RotateAngle = rotationAngle;
        description.Proportion = proportion;
        description.ProportionInEffectiveViewport = proportionInViewport;

        description.OpacityFactor = opacityFunction != null ? opacityFunction.GetOpacityFactor( realizationLevel, false, dataPathToLayout.LastChild is Data.GroupDataItem ) : 1;
        description.ScalingFactor = scalingFunction != null ? scalingFunction.GetScalingFactor( realizationLevel, false, dataPathToLayout.LastChild is Data.GroupDataItem ) : 1;
        // A ZIndex of -1 leaves the choice to UpdateViewportContent.
        description.ZIndex = zIndexFunction != null ? zIndexFunction.GetZIndex( realizationLevel, false, dataPathToLayout.LastChild is Data.GroupDataItem ) : -1;

        // Forward appends and backward inserts at the front, so the list stays in display order.
        if( layoutForward )
        {
          containerDescriptions.Add( description );
        }
        else
        {
          containerDescriptions.Insert( 0, description );
        }

        return proportionInViewport;
      }

      #region Scrolling

      /// <summary>
      /// True on an async source while any scrolling or loading transition is running.
      /// </summary>
      private bool GetIsNavigatingToGroupWithAsyncData()
      {
        if( m_panel.ParentListBox.IsAsyncDataSource )
        {
          foreach( var lastTransitionAnimation in m_transitionAnimations )
          {
            if( lastTransitionAnimation is ScrollingDownTransitionAnimation || lastTransitionAnimation is ScrollingUpTransitionAnimation || lastTransitionAnimation is LoadingTransitionAnimation )
            {
              return true;
            }
          }
        }

        return false;
      }

      /// <summary>
      /// Re-lays out with a view-changed transition; the viewport is updated directly only if the
      /// transition cannot be launched.
      /// </summary>
      internal void LaunchViewChangedTransition()
      {
        TransitionAnimation viewChangingTransition = new ViewChangingTransitionAnimation( ParentListBox.AnimationSettings );
        viewChangingTransition.Completed += this.OnTransitionCompleted;

        if( this.LaunchTransition( viewChangingTransition, m_panel.ViewportSizeInPixels, null ) == false )
        {
          this.UpdateViewportContent( m_panel.ViewportSizeInPixels );
        }
      }

      internal void LaunchLoadingTransition( Size viewport )
      {
        if( this.LaunchTransition( new LoadingTransitionAnimation( ParentListBox.AnimationSettings ), viewport, null ) == false )
        {
          this.UpdateViewportContent( viewport );
        }
      }

      /// <summary>
      /// Registers the transition and initializes it with the containers realized before the
      /// change, then calls Refresh and rebuilds the viewport with the transition flag set. It then
      /// starts the transition with the containers realized after the change. It returns true for
      /// any non-null transition.
      /// </summary>
      internal bool LaunchTransition( TransitionAnimation transition, Size viewport, object state )
      {
        if( transition == null )
        {
          return false;
        }

        transition.Completed += this.OnTransitionCompleted;
        m_transitionAnimations.Add( transition );

        transition.Initialize( GetLayoutedContainers( true ), state );

        m_panel.Refresh();
        m_isUpdatingViewportForTransition = true;
        UpdateViewportContent( viewport );
        m_isUpdatingViewportForTransition = false;

        transition.StartTransitionAnimation( GetLayoutedContainers( true ) );

        return true;
      }

      /// <summary>
      /// Removes the finished transition and processes the waiting list that was held back while it
      /// ran.
      /// </summary>
      private void OnTransitionCompleted( object sender, TransitionAnimationEventArgs e )
      {
        TransitionAnimation transition = sender as TransitionAnimation;
        if( transition == null )
        {
          throw new ListBoxInternalException();
        }

        transition.Completed -= this.OnTransitionCompleted;
        m_transitionAnimations.Remove( transition );

        m_panel.ProcessRecyclingWaitingList();
      }

      /// <summary>
      /// Containers created during transitions are added to each of them so they animate along.
      /// </summary>
      internal void AddNewContainerToCurrentTransitions(ListBoxContainer container)
      {
        foreach (var transition in m_transitionAnimations)
        {
          transition.AddContainer( container );
        }
      }

      internal bool GetHasRunningTransitionAnimations()
      {
        return m_transitionAnimations.Count > 0;
      }

      #endregion

      #region Navigation

      //return true if scrolling to listboxcontainer
      internal bool BringContainerCompletlyIntoView(ListBoxContainer targetContainer, NavigationInfo navigationInfo)
      {
        //scrolling is not supported, no need to try to scroll to that item
        if ((m_containerDescriptions == null) || (this.m_panel.PositioningFunction == null) || (this.m_panel.PositioningFunction.IsScrollOffsetDifferenceBetweenPositionsSupported == false))
          return true;

        // Returns true when a scroll started or when scrolling is not supported here (no
        // descriptions, no positioning function, or no offset-difference support). Returns false
        // when the computed index matches the current target within AreClose, meaning the
        // container is already in place.
        BringContainerCompletelyIntoViewNavigationAction bringContainerCompletelyIntoViewNavigationAction = new BringContainerCompletelyIntoViewNavigationAction(targetContainer.DataPath, m_panel, navigationInfo);
        double targetScrollIndex = bringContainerCompletelyIntoViewNavigationAction.CalculateTargetScrollIndex();

        if(LayoutUtils.AreClose(targetScrollIndex, m_panel.ScrollManager.TargetIndex))
        {
          return false;
        }

        m_panel.StartScrollingAnimation(targetScrollIndex, navigationInfo.IsPageScrolling, bringContainerCompletelyIntoViewNavigationAction);

        return true;
      }

      internal bool IsContainerOutOfViewport(ListBoxContainer container)
      {
        return IsContainerOutOfViewport(container, false);
      }

      /// <summary>
      /// Checks against the panel's render area, narrowed by the positioning function when a sticky
      /// header is pinned. Returns false when the panel does not support the check and true for a
      /// null container. With allowPartiallyVisible, any overlap counts as in view.
      /// </summary>
      internal bool IsContainerOutOfViewport(ListBoxContainer container, bool allowPartiallyVisible)
      {
        if (!m_panel.IsContainerOutOfViewportSupported)
          return false;

        if (container == null)
          return true;

        Rect viewportVisibilityRect = new Rect(new Point(0, 0), m_panel.RenderSize);
        Size groupHeaderContainerSize = new Size(0, 0);

        if (m_containerDescriptions != null && m_containerDescriptions.ForcedStickyContainerDescription != null)
        {
          // The pinned header size narrows the visibility rectangle.
          groupHeaderContainerSize = new Size(m_stickyHeader.ActualElementWidth, m_stickyHeader.ActualElementHeight);
        }

        viewportVisibilityRect = m_panel.PositioningFunction.GetCorrectedViewportVisibilityRect(groupHeaderContainerSize, viewportVisibilityRect);

        Rect containerRect = new Rect(new Point(0, 0), container.RenderSize);

        Rect containerVisibilityRect = container.TransformToVisual(m_panel).TransformBounds(containerRect);

        // Without overlap, Intersect yields Rect.Empty, whose width and height are negative
        // infinity, so the container is neither partly nor fully visible.
        viewportVisibilityRect.Intersect(containerVisibilityRect);

        bool partiallyVisible = viewportVisibilityRect.Height > 0 && viewportVisibilityRect.Width > 0;
        // Fully visible allows under one pixel of loss on each axis: a 40 px container with 39.5
        // px visible counts as fully visible.
        bool fullyVisible = (containerRect.Height - viewportVisibilityRect.Height) < 1 && (containerRect.Width - viewportVisibilityRect.Width) < 1;

        if (allowPartiallyVisible && partiallyVisible)
        {
          return false;
        }

        return fullyVisible == false;
      }

      /// <summary>
      /// Walks the descriptions from the current path in the navigation direction until one has a
      /// selectable realized container, and returns that container's path. Returns null when the
      /// current path is not described or no such container exists in that direction.
      /// </summary>
      internal DataPath GetNextOrPreviousDataPathForCurrentDataPath(DataPath currentPath, NavigationInfo navigationInfo)
      {
        int currentDataPathIndex = m_containerDescriptions.IndexOf(currentPath);
        if (currentDataPathIndex == -1)
          return null;

        ListBoxContainer targetContainer = null;

        do
        {
          if (navigationInfo.IsForwardScrolling)
          {
            while (targetContainer == null && currentDataPathIndex < m_containerDescriptions.Count - 1)
            {
              ContainerDescription containerDescription = m_containerDescriptions[currentDataPathIndex + 1];
              targetContainer = GetContainerFromPath(containerDescription.DataPath, true);
              currentDataPathIndex += 1;
            }
          }
          else
          {
            while (targetContainer == null && currentDataPathIndex >= 1)
            {
              ContainerDescription containerDescription = m_containerDescriptions[currentDataPathIndex - 1];
              targetContainer = GetContainerFromPath(containerDescription.DataPath, true);
              currentDataPathIndex -= 1;
            }
          }
        }
        while (targetContainer != null && targetContainer.DataPath != null && targetContainer.DataPath.Equals(currentPath));

        if (targetContainer == null)
          return null;

        return targetContainer.DataPath;
      }

      /// <summary>
      /// At the end of the scroll range the edge description is returned: with 100 items and 10
      /// items in the viewport, a forward move with a target of 90 or more returns the last
      /// description, and a backward move at 0 returns the first. Otherwise the last or first fully
      /// visible path is returned, or null when it equals the current path, so the caller scrolls
      /// instead.
      /// </summary>
      internal DataPath GetFirstOrLastFullyVisibleDataPathForCurrentDataPath(DataPath currentPath, NavigationInfo navigationInfo)
      {
        double targetScrollManagerIndex = m_panel.ScrollManager.TargetIndex;
        int containerDescriptionsCount = m_containerDescriptions.Count;
        double itemsInViewport = m_panel.ItemsInViewport;
        double lastItemScrollManagerIndex = ParentListBox.DataSourceEnumeratorWrapper.ItemCount - itemsInViewport;

        if(navigationInfo.IsForwardScrolling && targetScrollManagerIndex >= lastItemScrollManagerIndex)
        {
          return (containerDescriptionsCount > 0) ? m_containerDescriptions[containerDescriptionsCount - 1].DataPath : null;
        }
        else if (navigationInfo.IsForwardScrolling == false && targetScrollManagerIndex == 0)
        {
          return (containerDescriptionsCount > 0) ? m_containerDescriptions[0].DataPath : null;
        }

        DataPath targetDataPath;

        if (navigationInfo.IsForwardScrolling)
        {
          targetDataPath = this.GetLastFullyVisibleDataPath();
          return (targetDataPath == null || targetDataPath.Equals(currentPath)) ? null : targetDataPath;
        }
        else
        {
          targetDataPath = this.GetFirstFullyVisibleDataPath();
          return (targetDataPath == null || targetDataPath.Equals(currentPath)) ? null : targetDataPath;
        }
      }

      #endregion

      /// <summary>
      /// Each returned scope increases the inhibit count; scopes can nest.
      /// </summary>
      internal IDisposable DeferUpdateViewport()
      {
        return new DeferLayoutUpdateDisposable( this );
      }

      /// <summary>
      /// The sticky header is recycled even if focused and the mapping is emptied; the mapped
      /// containers themselves stay in Children.
      /// </summary>
      internal void Reset()
      {
        if( m_stickyHeader != null )
        {
          m_stickyHeader.RecycleEvenIfFocused = true;
          m_panel.RecycleContainerAndLayoutOutOfView( m_stickyHeader ); //recycle the container
          m_stickyHeader = null;
        }

        ClearDataPathToContainerMapping();
      }

      /// <summary>
      /// First description whose selectable container is fully visible; null when there is none.
      /// </summary>
      internal DataPath GetFirstFullyVisibleDataPath()
      {
        int containerDescriptionsCount = m_containerDescriptions.Count;
        if (containerDescriptionsCount == 0)
        {
          return null;
        }

        for (int idx = 0; idx < containerDescriptionsCount; idx++)
        {
          DataPath firstDataPath = m_containerDescriptions[idx].DataPath;
          ListBoxContainer container = GetContainerFromPath(firstDataPath, true);
          if (container != null && !IsContainerOutOfViewport(container))
          {
            return firstDataPath;
          }
        }

        return null;
      }

      /// <summary>
      /// Searches from the end; a missing container counts as out of view, so it is skipped.
      /// </summary>
      internal DataPath GetLastFullyVisibleDataPath()
      {
        int containerDescriptionsCount = m_containerDescriptions.Count;
        while (containerDescriptionsCount > 0)
        {
          DataPath lastDataPath = m_containerDescriptions[containerDescriptionsCount - 1].DataPath;
          ListBoxContainer container = GetContainerFromPath(lastDataPath, true);

          if (!IsContainerOutOfViewport(container))
          {
            return lastDataPath;
          }

          containerDescriptionsCount--;
        }

        return null;
      }

      /// <summary>
      /// Returns a new list, so callers may change the mapping while using it.
      /// </summary>
      internal IEnumerable<ListBoxContainer> GetLayoutedContainers(bool includeStickyHeader)
      {
        var containers = new List<ListBoxContainer>();

        foreach (var pair in m_dataPathToContainerMapping)
        {
          containers.Add(pair.Value);
        }

        if (m_stickyHeader != null && includeStickyHeader)
        {
          containers.Add(m_stickyHeader);
        }

        return containers;
      }

      /// <summary>
      /// Zero size unless sticky headers are allowed and a header is pinned.
      /// </summary>
      internal Size GetStickyHeaderSize()
      {
        Size stickyHeaderSize = new Size( 0, 0 );

        if ( m_panel.AllowStickyHeaders && m_containerDescriptions.ForcedStickyContainerDescription != null)
        {
          stickyHeaderSize = new Size(m_stickyHeader.AbsoluteElementWidth, m_stickyHeader.AbsoluteElementHeight);
        }

        return stickyHeaderSize;
      }

      internal ListBoxContainer GetContainerFromPath( DataPath dataPath )
      {
        return this.GetContainerFromPath( dataPath, false );
      }

      /// <summary>
      /// Scans the mapped containers by each container's own DataPath, then falls back to the
      /// focused container, which may be unmapped. The selectableOnly filter is not applied to that
      /// fallback.
      /// </summary>
      internal ListBoxContainer GetContainerFromPath( DataPath dataPath, bool selectableOnly )
      {
        if( dataPath == null )
        {
          return null;
        }

        foreach( ListBoxContainer container in m_dataPathToContainerMapping.Values )
        {
          if( ( selectableOnly == false ) || ( container.IsSelectable ) )
          {
            DataPath containerDataPath = container.DataPath;

            if( containerDataPath != null && containerDataPath.Equals( dataPath ) )
              return container;
          }
        }

        ListBoxContainer focusedContainer = m_panel.SelectionAndFocusManager.FindFocusedContainer();
        if( ( focusedContainer != null ) && ( focusedContainer.DataPath != null ) && ( focusedContainer.DataPath.Equals( dataPath ) ) )
        {
          return focusedContainer;
        }

        return null;
      }

      /// <summary>
      /// Nestable deferral scope over the layout manager's inhibit count.
      /// </summary>
      private class DeferLayoutUpdateDisposable : IDisposable
      {
        public DeferLayoutUpdateDisposable( PanelLayoutManager layoutManager )
        {
          if( layoutManager == null )
          {
            throw new ArgumentNullException( "layoutManager" );
          }

          m_layoutManager = layoutManager;
          m_layoutManager.m_inhibitLayoutCount++;
        }

        /// <summary>
        /// A second Dispose does nothing because the reference is cleared.
        /// </summary>
        public void Dispose()
        {
          if( m_layoutManager == null )
          {
            return;
          }

          m_layoutManager.m_inhibitLayoutCount--;
          if( m_layoutManager.m_inhibitLayoutCount == 0 )
          {
            // A pending measure is replayed in preference to an arrange, since a new measure pass
            // is followed by an arrange anyway.
            if( m_layoutManager.m_panel.MeasureOverrideInhibited == true )
            {
              m_layoutManager.m_panel.InvalidateMeasure();
            }
            else if( m_layoutManager.m_panel.ArrangeOverrideInhibited == true )
            {
              m_layoutManager.m_panel.InvalidateArrange();
            }

            m_layoutManager.m_panel.MeasureOverrideInhibited = false;
            m_layoutManager.m_panel.ArrangeOverrideInhibited = false;
          }

          m_layoutManager = null;
        }

        private PanelLayoutManager m_layoutManager;
      }
    }

    /// <summary>
    /// Holds one pending path, with its navigation info, to select and focus once its container
    /// exists and its item is loaded. Two dispatcher operations coalesce repeated requests into a
    /// single callback each.
    /// </summary>
    internal class PanelSelectionAndFocusManager
    {
      public PanelSelectionAndFocusManager( PanelBase parentPanel )
      {
        m_panel = parentPanel;
      }

      internal void SetSelectedDataPath( DataPath dataPath )
      {
        m_focusOrSelectDataPath = dataPath;
      }

      internal bool HasSelectedDataPath()
      {
        return m_focusOrSelectDataPath != null;
      }

      internal bool IsSelectedDataPath( DataPath dataPath )
      {
        return Object.Equals( m_focusOrSelectDataPath, dataPath );
      }

      internal void SetSelectedDataPathNavigationInfo( NavigationInfo navigationInfo )
      {
        m_focusOrSelectDataPathNavigationInfo = navigationInfo;
      }

      internal void ClearDataPathToSelectAndFocus()
      {
        m_focusOrSelectDataPath = null;
        m_focusOrSelectDataPathNavigationInfo = null;
      }

      /// <summary>
      /// Looks up the focused element for the panel and falls back to scanning children for
      /// IsFocused. A container that belongs to another ListBox is rejected.
      /// </summary>
      internal ListBoxContainer FindFocusedContainer()
      {
        var focusedContainer = FocusManager.GetFocusedElement( m_panel ) as ListBoxContainer;

        if( focusedContainer == null )
        {
          //try find just in case not well focused
          foreach( ListBoxContainer container in m_panel.Children )
          {
            if( container.IsFocused )
            {
              focusedContainer = container;
              break;
            }
          }
        }

        if( ( focusedContainer != null ) && ( focusedContainer.ParentListBox != m_panel.ParentListBox ) )
        {
          //we should not have received that focus since we don't belong to that ListBox
          return null;
        }

        return focusedContainer;
      }

      /// <summary>
      /// Focused container's path first, ListBox current path otherwise.
      /// </summary>
      internal DataPath GetFocusedOrCurrentDataPath()
      {
        var containerForFocus = this.FindFocusedContainer();
        if( containerForFocus != null )
        {
          return containerForFocus.DataPath;
        }
        else
        {
          return m_panel.ParentListBox.CurrentDataPath;
        }
      }

      /// <summary>
      /// Queues one SelectAndFocusDataPath call; further requests before it runs are merged into
      /// it.
      /// </summary>
      internal void BeginSelectAndFocusDataPath()
      {
        if( m_focusOrSelectContainerOperation == null )
        {
          m_focusOrSelectContainerOperation = m_panel.Dispatcher.BeginInvoke( ( Action )SelectAndFocusDataPath );
        }
      }

      internal void SelectAndFocusDataPath()
      {
        m_focusOrSelectContainerOperation = null;

        var dataPathToSelectAndFocus = m_focusOrSelectDataPath;
        // An unloaded pending item keeps the request pending; the ItemsLoaded handling calls this
        // method again.
        if( ( dataPathToSelectAndFocus != null ) && ( dataPathToSelectAndFocus.LastChild.IsLoaded == false ) )
          return;

        var navigationInfo = m_focusOrSelectDataPathNavigationInfo;

        this.ClearDataPathToSelectAndFocus();

        if( dataPathToSelectAndFocus != null )
        {
          var containerToSelectAndFocus = m_panel.LayoutManager.GetContainerFromPath( dataPathToSelectAndFocus, true );

          if( containerToSelectAndFocus != null )
          {
            var shiftFocus = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;
            // Selection updates when Shift is held, or when there is navigation info without Ctrl;
            // otherwise the container only receives focus.
            if( shiftFocus || ( navigationInfo != null && navigationInfo.IsCtrlDown == false ) )
            {
              //we use Keyboard but it just raise events so that the Selector StackPanel
              //can catch InputOuputType.Select event to add/remove element from selection
              m_panel.ParentListBox.UpdateSelection( containerToSelectAndFocus, SelectionAction.Navigation );
            }

            containerToSelectAndFocus.Focus();
            m_panel.ProcessRecyclingWaitingList();
          }
        }
      }

      /// <summary>
      /// Queues at most one post-scroll focus callback at a time.
      /// </summary>
      internal void BeginFocusOrSelectContainerAfterScrollForcedForNavigation( NavigationInfo navigationInfo )
      {
        if( m_focusOrSelectContainerAfterScrollForcedForNavigationOperation == null )
        {
          m_focusOrSelectContainerAfterScrollForcedForNavigationOperation = m_panel.Dispatcher.BeginInvoke( ( Action<NavigationInfo> )FocusOrSelectContainerAfterScrollForcedForNavigation, navigationInfo );
        }
      }

      /// <summary>
      /// After a forced bring-into-view, navigation runs again from the focused path. Otherwise the
      /// last (forward) or first fully visible path is chosen, falling back to the last or first
      /// description.
      /// </summary>
      internal void FocusOrSelectContainerAfterScrollForcedForNavigation( NavigationInfo navigationInfo )
      {
        m_focusOrSelectContainerAfterScrollForcedForNavigationOperation = null;
        if( navigationInfo == null )
        {
          return;
        }

        if( navigationInfo.ForcedBringIntoView )
        {
          DataPath currentOrFocusedPath = this.GetFocusedOrCurrentDataPath();
          m_panel.SelectAndFocusOrScrollToDataPathAccordingToNavigationInfo( currentOrFocusedPath, navigationInfo );
        }
        else
        {
          DataPath dataPathToSelectAndFocus = null;

          //we need to select the last or the first, because scrolling is finished
          dataPathToSelectAndFocus = ( navigationInfo.IsForwardScrolling ) ? m_panel.LayoutManager.GetLastFullyVisibleDataPath() : m_panel.LayoutManager.GetFirstFullyVisibleDataPath();

          if( dataPathToSelectAndFocus == null )
          {
            var containerDescriptions = m_panel.LayoutManager.ContainerDescriptions;
            int containerDescriptionsCount = containerDescriptions.Count;

            if( containerDescriptionsCount == 0 )
            {
              return;
            }

            if( navigationInfo.IsForwardScrolling )
            {
              dataPathToSelectAndFocus = containerDescriptions[ containerDescriptionsCount - 1 ].DataPath;
            }
            else
            {
              dataPathToSelectAndFocus = containerDescriptions[ 0 ].DataPath;
            }
          }

          if( dataPathToSelectAndFocus.LastChild.IsLoaded == false )
          {
            // The chosen item is not loaded yet, so the callback queues itself again on the
            // dispatcher and retries until it is.
            this.m_focusOrSelectContainerAfterScrollForcedForNavigationOperation = m_panel.Dispatcher.BeginInvoke( ( Action<NavigationInfo> )FocusOrSelectContainerAfterScrollForcedForNavigation, navigationInfo );
            return;
          }

          ClearDataPathToSelectAndFocus();

          var containerToSelectAndFocus = m_panel.LayoutManager.GetContainerFromPath( dataPathToSelectAndFocus, true );

          if( containerToSelectAndFocus != null )
          {
            var listBox = m_panel.ParentListBox;
            var shiftFocus = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;
            var ctrlFocus = navigationInfo.IsCtrlDown;

            if( ( ctrlFocus == false ) || ( ctrlFocus && shiftFocus ) )
            {
              //we use Keyboard but it just raise events so that the Selector StackPanel
              //can catch InputOuputType.Select event to add/remove element from selection
              listBox.UpdateSelection( containerToSelectAndFocus, SelectionAction.Navigation );
            }

            // The ListBox current path follows the newly focused item.
            listBox.CurrentDataPath = dataPathToSelectAndFocus;

            containerToSelectAndFocus.Focus();
            m_panel.ProcessRecyclingWaitingList();
          }
        }
      }

      private DataPath m_focusOrSelectDataPath;
      private NavigationInfo m_focusOrSelectDataPathNavigationInfo;
      private DispatcherOperation m_focusOrSelectContainerAfterScrollForcedForNavigationOperation;
      private DispatcherOperation m_focusOrSelectContainerOperation;
      private PanelBase m_panel;
    }
  }
}
