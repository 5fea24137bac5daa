/*
 * Animates list box containers from a captured starting layout to their new layout. Initialize
 * records each container's on-screen position, size, opacity, angle and scale, and defers size
 * updates. StartTransitionAnimation records the target absolute values and diffs the two snapshots
 * into changed, added and removed entries. It then lets the subclass prepare each container and
 * apply frame 0, ends the deferral, and hooks CompositionTarget.Rendering if any container still
 * needs frames. Each frame passes elapsed time over Duration, clamped to 1, to the subclass until
 * no containers remain. OnCompleted then unhooks, raises Completed with the Initialize state and
 * clears the initialized flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
  internal abstract class TransitionAnimation
  {

    /// <summary>
    /// An opaque value passed to Initialize and handed back in the Completed event args.
    /// </summary>
    private object m_state;
    private bool m_initialized;
    /// <summary>
    /// The snapshot taken by Initialize, keyed by container. Its keys are also the containers whose
    /// size deferral StartTransitionAnimation ends.
    /// </summary>
    private Dictionary<ListBoxContainer, ElementLayoutInfo> m_initialLayoutInformation = null;
    /// <summary>
    /// Containers still animating. OnRendering removes each one as it finishes, and completion
    /// fires when the list is empty.
    /// </summary>
    private readonly List<ListBoxContainer> m_handledItems = new List<ListBoxContainer>();

    internal event EventHandler<TransitionAnimationEventArgs> Completed;

    internal TransitionAnimation( int duration )
    {
      this.Duration = duration;
    }

    /// <summary>
    /// Milliseconds. OnRendering divides the Environment.TickCount difference by this value.
    /// </summary>
    internal double Duration { get; set; }
    internal bool HasCompleted { get; private set; }
    internal bool IsRunning { get; private set; }

    private int StartTime { get; set; }

    internal List<ListBoxContainer> HandledItems
    {
      get
      {
        return m_handledItems;
      }
    }

    internal void Initialize( IEnumerable<ListBoxContainer> containers, object state )
    {
      if( containers == null )
        throw new ArgumentNullException( "containers" );

      // The flag is cleared only in OnCompleted, so an instance can be initialized again only
      // after it has completed.
      if( m_initialized )
        throw new InvalidOperationException( "An attempt was made to initialize a TransitionAnimation that is already initialized." );

      m_state = state;

      if( m_initialLayoutInformation != null )
      {
        m_initialLayoutInformation.Clear();
        m_initialLayoutInformation = null;
      }

      // Passing true captures the current, possibly mid-animation, values so the transition starts
      // from what is on screen.
      m_initialLayoutInformation = CreateLayoutInformation( containers, true );

      // Each begin here is paired with an end in StartTransitionAnimation. A container present in
      // both snapshots receives two begins and two ends.
      foreach( var listBoxContainer in m_initialLayoutInformation.Keys )
      {
        listBoxContainer.BeginSizeUpdateDeferring();
      }

      this.HasCompleted = false;
      m_initialized = true;
    }

    internal void StartTransitionAnimation( IEnumerable<ListBoxContainer> containers )
    {
      if( containers == null )
        throw new ArgumentNullException( "containers" );

      if( !m_initialized )
        throw new InvalidOperationException( "An attempt was made to start an uninitialized TransitionAnimation." );

      if( this.IsRunning )
        throw new InvalidOperationException( "An attempt was made to start a TransitionAnimation that has already been started." );

      m_handledItems.Clear();

      // Passing false captures the absolute target values the layout wants.
      Dictionary<ListBoxContainer, ElementLayoutInfo> endLayout = CreateLayoutInformation( containers, false );

      foreach( var listBoxContainer in endLayout.Keys )
      {
        listBoxContainer.BeginSizeUpdateDeferring();
      }

      Dictionary<ListBoxContainer, LayoutChangeInfo> layoutChanges = CompareLayouts( m_initialLayoutInformation, endLayout );
      // The subclass sees the complete change set before any single container is prepared.
      this.DetermineLayoutChangesCore( layoutChanges );

      foreach( KeyValuePair<ListBoxContainer, LayoutChangeInfo> elementChange in layoutChanges )
      {
        // Containers the subclass declines are not animated. Accepted containers get frame 0
        // applied immediately, and only those not already finished join the handled list.
        if( this.PrepareContainer( elementChange.Key, elementChange.Value ) == true )
        {
          if( this.UpdateContainer( 0, elementChange.Key ) == false )
            m_handledItems.Add( elementChange.Key );
        }
      }

      // Ends the deferral begun in this method and in Initialize, but only after frame 0 has been
      // applied to every prepared container.
      foreach( var listBoxContainer in endLayout.Keys )
      {
        listBoxContainer.EndSizeUpdateDeferring();
      }

      foreach( var listBoxContainer in m_initialLayoutInformation.Keys )
      {
        listBoxContainer.EndSizeUpdateDeferring();
      }

      // If nothing needs further frames, completion is raised synchronously and Rendering is never
      // hooked.
      if( m_handledItems.Count > 0 )
      {
        System.Windows.Media.CompositionTarget.Rendering += this.OnRendering;
        this.IsRunning = true;
        this.StartTime = Environment.TickCount;
      }
      else
      {
        this.OnCompleted();
      }
    }

    /// <summary>
    /// Dictionary.Add throws if the same container appears twice in the sequence. Maximum sizes
    /// always come from the absolute values, whichever mode is used.
    /// </summary>
    private static Dictionary<ListBoxContainer, ElementLayoutInfo> CreateLayoutInformation( IEnumerable<ListBoxContainer> listBoxElements, bool includeActualAnimationInfo )
    {
      Dictionary<ListBoxContainer, ElementLayoutInfo> layoutInformation = new Dictionary<ListBoxContainer, ElementLayoutInfo>();

      foreach( ListBoxContainer listBoxElement in listBoxElements )
      {
        ElementLayoutInfo layoutInfo = new ElementLayoutInfo();

        // This initial value is overwritten in both branches below.
        Point layoutOffset = listBoxElement.AbsoluteOffset;

        if( includeActualAnimationInfo == true )
        {
          layoutOffset = listBoxElement.CurrentOffset;

          layoutInfo.Height = listBoxElement.ActualElementHeight;
          layoutInfo.Width = listBoxElement.ActualElementWidth;
          layoutInfo.Opacity = listBoxElement.Opacity;
          layoutInfo.Angle = listBoxElement.Rotation.Angle;
          layoutInfo.ScaleFactor = listBoxElement.Scale.ScaleX;
        }
        else
        {
          layoutOffset = listBoxElement.AbsoluteOffset;

          layoutInfo.Height = listBoxElement.AbsoluteElementHeight;
          layoutInfo.Width = listBoxElement.AbsoluteElementWidth;
          layoutInfo.Opacity = listBoxElement.AbsoluteOpacity;
          layoutInfo.Angle = listBoxElement.AbsoluteRotationAngle;
          layoutInfo.ScaleFactor = listBoxElement.AbsoluteScaleFactor;
        }

        layoutInfo.PositionX = layoutOffset.X;
        layoutInfo.PositionY = layoutOffset.Y;

        layoutInfo.MaximumHeight = listBoxElement.AbsoluteMaximumHeight;
        layoutInfo.MaximumWidth = listBoxElement.AbsoluteMaximumWidth;

        layoutInformation.Add( listBoxElement, layoutInfo );
      }

      return layoutInformation;
    }

    private Dictionary<ListBoxContainer, LayoutChangeInfo> CompareLayouts(
      Dictionary<ListBoxContainer, ElementLayoutInfo> referenceLayout,
      Dictionary<ListBoxContainer, ElementLayoutInfo> newLayout )
    {
      // A container in both snapshots becomes ElementChanged if any property differs beyond
      // AreClose. A container only in the reference becomes ElementRemoved, and one only in the
      // new layout becomes ElementAdded.
      Dictionary<ListBoxContainer, LayoutChangeInfo> elementsChanges = new Dictionary<ListBoxContainer, LayoutChangeInfo>();
      List<ListBoxContainer> unhandledRemovedElements = new List<ListBoxContainer>( referenceLayout.Keys );
      List<ListBoxContainer> unhandledAddedElements = new List<ListBoxContainer>( newLayout.Keys );

      foreach( var newElement in newLayout )
      {
        ListBoxContainer listBoxElement = newElement.Key;
        ElementLayoutInfo originalInfo;

        if( referenceLayout.TryGetValue( listBoxElement, out originalInfo ) == false )
        {
          unhandledRemovedElements.Remove( listBoxElement );
          continue;
        }

        unhandledAddedElements.Remove( listBoxElement );
        unhandledRemovedElements.Remove( listBoxElement );

        // Unchanged containers return null and get no entry, so they are never animated.
        LayoutChangeInfo elementChangeInfo = CompareLayoutInfos( originalInfo, newElement.Value );

        if( elementChangeInfo != null )
        {
          elementChangeInfo.ChangeType = ChangeType.ElementChanged;
          elementsChanges.Add( listBoxElement, elementChangeInfo );
        }
      }

      foreach( var item in unhandledRemovedElements )
      {
        var changeType = CreateLayoutChangeInfo();
        changeType.ChangeType = ChangeType.ElementRemoved;
        // A removed container's opacity change is the negative of its current opacity; an added
        // container's is its absolute opacity.
        changeType.OpacityChange = -item.Opacity;
        elementsChanges.Add( item, changeType );
      }

      foreach( var item in unhandledAddedElements )
      {
        var changeType = CreateLayoutChangeInfo();
        changeType.OpacityChange = item.AbsoluteOpacity;
        changeType.ChangeType = ChangeType.ElementAdded;
        elementsChanges.Add( item, changeType );
      }

      return elementsChanges;
    }

    /// <summary>
    /// Each delta is reference minus new, the offset from the target back to the start: moving from
    /// X 100 to X 40 gives XChange 60. Properties within AreClose keep the default, and if every
    /// property is close the method returns null.
    /// </summary>
    private LayoutChangeInfo CompareLayoutInfos( ElementLayoutInfo referenceLayoutInfo, ElementLayoutInfo newLayoutInfo )
    {
      LayoutChangeInfo changeInfo = CreateLayoutChangeInfo();

      if( LayoutUtils.AreClose( referenceLayoutInfo.PositionX, newLayoutInfo.PositionX ) == false )
        changeInfo.XChange = referenceLayoutInfo.PositionX - newLayoutInfo.PositionX;

      if( LayoutUtils.AreClose( referenceLayoutInfo.PositionY, newLayoutInfo.PositionY ) == false )
        changeInfo.YChange = referenceLayoutInfo.PositionY - newLayoutInfo.PositionY;

      if( LayoutUtils.AreClose( referenceLayoutInfo.Width, newLayoutInfo.Width ) == false )
        changeInfo.WidthChange = referenceLayoutInfo.Width - newLayoutInfo.Width;

      if( LayoutUtils.AreClose( referenceLayoutInfo.Height, newLayoutInfo.Height ) == false )
        changeInfo.HeightChange = referenceLayoutInfo.Height - newLayoutInfo.Height;

      if( LayoutUtils.AreClose( referenceLayoutInfo.MaximumWidth, newLayoutInfo.MaximumWidth ) == false )
        changeInfo.MaximumWidthChange = referenceLayoutInfo.MaximumWidth - newLayoutInfo.MaximumWidth;

      if( LayoutUtils.AreClose( referenceLayoutInfo.MaximumHeight, newLayoutInfo.MaximumHeight ) == false )
        changeInfo.MaximumHeightChange = referenceLayoutInfo.MaximumHeight - newLayoutInfo.MaximumHeight;

      if( LayoutUtils.AreClose( referenceLayoutInfo.Opacity, newLayoutInfo.Opacity ) == false )
        changeInfo.OpacityChange = referenceLayoutInfo.Opacity - newLayoutInfo.Opacity;

      if( LayoutUtils.AreClose( referenceLayoutInfo.Angle, newLayoutInfo.Angle ) == false )
        changeInfo.AngleChange = referenceLayoutInfo.Angle - newLayoutInfo.Angle;

      if( LayoutUtils.AreClose( referenceLayoutInfo.ScaleFactor, newLayoutInfo.ScaleFactor ) == false )
        changeInfo.ScaleChange = referenceLayoutInfo.ScaleFactor - newLayoutInfo.ScaleFactor;

      if( changeInfo.IsEmpty == true )
        return null;

      return changeInfo;
    }

    /// <summary>
    /// Subclasses can return their own LayoutChangeInfo type; both CompareLayouts and
    /// CompareLayoutInfos obtain their instances here.
    /// </summary>
    internal virtual LayoutChangeInfo CreateLayoutChangeInfo()
    {
      return LayoutChangeInfo.CreateDefaultLayoutChangeInfo();
    }

    /// <summary>
    /// Linear interpolation from requiredChange at time 0 down to 0 at time 1: a change of 60 at
    /// time 0.25 gives 45. This matches the target-relative deltas built by CompareLayoutInfos.
    /// </summary>
    internal static double ComputeLayoutInfoValue( double normalizedElapsedTime, double requiredChange )
    {
      return requiredChange + ( normalizedElapsedTime * ( -requiredChange ) );
    }

    internal abstract void AddContainer( ListBoxContainer container );
    internal abstract void DetermineLayoutChangesCore( Dictionary<ListBoxContainer, LayoutChangeInfo> changedElements );
    internal abstract bool PrepareContainerCore( ListBoxContainer container, LayoutChangeInfo changeInfo );
    internal bool PrepareContainer( ListBoxContainer container, LayoutChangeInfo changeInfo )
    {
      if( this.PrepareContainerCore( container, changeInfo ) )
      {
        return true;
      }

      return false;
    }

    internal abstract bool UpdateContainerCore( double normalizedElapsedTime, ListBoxContainer container );
    internal bool UpdateContainer( double normalizedElapsedTime, ListBoxContainer container )
    {
      // The layout transform and size are refreshed on every call, whether or not the container
      // has finished.
      bool isTransitionAnimationFinished = this.UpdateContainerCore( normalizedElapsedTime, container );
      container.UpdateLayoutTransform();
      container.UpdateSize();
      return isTransitionAnimationFinished;
    }

    internal abstract void CleanContainerCore( ListBoxContainer container );
    /// <summary>
    /// Removes the animations of each listed type that are tagged with this instance, then runs the
    /// subclass cleanup.
    /// </summary>
    private void CleanContainer( ListBoxContainer container )
    {
      container.RemoveAnimation( typeof( PositionAnimation ), this );
      container.RemoveAnimation( typeof( SizeAnimation ), this );
      container.RemoveAnimation( typeof( OpacityAnimation ), this );
      container.RemoveAnimation( typeof( RotateAnimation ), this );
      container.RemoveAnimation( typeof( SizeAnimation ), this );
      container.RemoveAnimation( typeof( ScaleAnimation ), this );

      this.CleanContainerCore( container );
    }

    private void OnRendering( object sender, EventArgs e )
    {
      // Example: with Duration 400, 100 ms elapsed gives 0.25. Anything past the full duration is
      // clamped to 1.
      double normalizedElapsedTime = ( Environment.TickCount - this.StartTime ) * 1.0 / this.Duration;
      normalizedElapsedTime = Math.Min( 1, normalizedElapsedTime );

      // Iterates over a copy because finished containers are removed from m_handledItems inside
      // the loop.
      ListBoxContainer[] containers = new ListBoxContainer[ m_handledItems.Count ];
      m_handledItems.CopyTo( containers, 0 );

      foreach( ListBoxContainer container in containers )
      {
        bool isTrasitionAnimationFinished = this.UpdateContainer( normalizedElapsedTime, container );

        if( isTrasitionAnimationFinished )
        {
          this.CleanContainer( container );
          m_handledItems.Remove( container );
        }
      }

      // Once the full duration has passed, containers that have not reported done are cleaned up
      // and dropped anyway, so the animation ends on that frame.
      if( ( normalizedElapsedTime >= 1 ) && ( m_handledItems.Count > 0 ) )
      {
        foreach( ListBoxContainer container in m_handledItems )
        {
          this.CleanContainer( container );
        }

        m_handledItems.Clear();
      }

      if( m_handledItems.Count == 0 )
      {
        this.OnCompleted();
      }
    }

    private void OnCompleted()
    {
      // The guard skips unhooking after a synchronous completion from StartTransitionAnimation,
      // which never hooked Rendering.
      if( this.IsRunning == true )
      {
        this.IsRunning = false;
        System.Windows.Media.CompositionTarget.Rendering -= this.OnRendering;
      }

      this.HasCompleted = true;

      if( this.Completed != null )
        this.Completed( this, new TransitionAnimationEventArgs( m_state ) );

      // The flag is cleared only after the Completed handlers run, so a handler that calls
      // Initialize would throw.
      m_initialized = false;
    }
    /// <summary>
    /// A plain value snapshot of one container's layout, stored per container in the dictionaries.
    /// </summary>
    private struct ElementLayoutInfo
    {
      #region Properties

      public double PositionX
      {
        get;
        set;
      }

      public double PositionY
      {
        get;
        set;
      }

      public double Width
      {
        get;
        set;
      }

      public double Height
      {
        get;
        set;
      }

      public double MaximumHeight
      {
        get;
        set;
      }

      public double MaximumWidth
      {
        get;
        set;
      }

      public double Opacity
      {
        get;
        set;
      }

      public double Angle
      {
        get;
        set;
      }

      public double ScaleFactor
      {
        get;
        set;
      }

      #endregion
    }
  }
}
