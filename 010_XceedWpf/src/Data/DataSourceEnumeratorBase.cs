/*
 * Wraps a child asynchronous enumerator of DataPath items and tracks three things: the current
 * source position, a relative offset from BeforeFirst or AfterLast, and an estimated item count.
 * Index and ItemCount are derived from the offset and the count. Move, jump and group fetches go
 * through the base JumpMoveAndFetch. Their End methods store the new position, then run
 * HandleDisplacement to recompute offset and count, then run AdjustIndexRelativePosition to keep
 * estimated values away from the edges. Child data changes and group expansion events adjust the
 * same state before being forwarded. SetCountValues is the only writer of the offset and count,
 * and it raises the change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal abstract class DataSourceEnumeratorBase
    : AsyncParentEnumerator<DataPath>, IAsyncDataSourceEnumerator
  {
    #region Enum

    /// <summary>
    /// Tells HandleDisplacement on which side of the previous position the request started, so it
    /// can shift the estimated offset halfway toward that side before applying the displacement.
    /// </summary>
    private enum FetchStartPosition
    {
      SameAsInitial,
      Before,
      After
    }

    #endregion

    #region Constructors

    /// <summary>
    /// The child enumerator goes to the base class. The helper and group handler are required,
    /// while pendingRequestSource may be null, in which case HasPendingRequests is always false.
    /// </summary>
    internal DataSourceEnumeratorBase( IAsyncEnumerator<DataPath> childEnumerator,
      IPendingRequests pendingRequestSource, IGroupDataHelper dataSourceHelper,
      GroupHandler groupHandler )
      : base( childEnumerator )
    {
      if( dataSourceHelper == null )
        throw new ArgumentNullException( "dataSourceHelper" );

      if( groupHandler == null )
        throw new ArgumentNullException( "groupHandler" );

      m_dataSourceHelper = dataSourceHelper;
      m_groupHandler = groupHandler;
      // Both subscriptions are removed in Dispose; until then expansion changes are relayed to the
      // child enumerator through OnExpansionChanging.
      m_groupHandler.ExpansionChanging += new EventHandler<ExpansionChangedEventArgs>( this.OnExpansionChanging );

      m_pendingRequestSource = pendingRequestSource;
      if( m_pendingRequestSource != null )
        m_pendingRequestSource.HasPendingRequestsChanged += new EventHandler( this.OnHasPendingRequestsChanged );
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// An offset from BeforeFirst counts from 1 for the first item, so offset 1 gives index 0 and
    /// offset 0 gives -1. Otherwise the offset counts back from the end: with ItemCount 10, offset
    /// 1 from AfterLast gives index 9.
    /// </summary>
    public long Index
    {
      get
      {
        if( m_disposed )
          throw new ObjectDisposedException( "The enumerator has been disposed." );

        if( m_currentOffset.ReferencePosition == ReferencePoint.BeforeFirst )
          return m_currentOffset.Value - 1;

        return ( m_itemCount.Value - m_currentOffset.Value );
      }
    }

    public long ItemCount
    {
      get
      {
        if( m_disposed )
          throw new ObjectDisposedException( "The enumerator has been disposed." );

        return m_itemCount.Value;
      }
    }

    #endregion

    #region Protected Properties

    /// <summary>
    /// Exposes the full estimate, including its IsEstimate and IsBasedOnOffset flags, which
    /// ItemCount drops.
    /// </summary>
    protected EstimateItemCount ItemCountEstimate
    {
      get { return m_itemCount; }
    }

    protected RelativeOffset CurrentOffset
    {
      get { return m_currentOffset; }
    }

    /// <summary>
    /// The setter rejects null and is used by OnExpansionChanging; the End methods and data-change
    /// handlers write m_currentPosition directly.
    /// </summary>
    internal SourcePosition CurrentPosition
    {
      get { return m_currentPosition; }

      private set
      {
        if( value == null )
          throw new ArgumentNullException( "CurrentPosition" );

        m_currentPosition = value;
      }
    }

    #endregion

    #region Internal Properties

    /// <summary>
    /// Defaults to true and is ANDed with the caller's request in BeginMoveAndFetch, so false
    /// forces exact moves.
    /// </summary>
    internal bool EnableApproximateMoves
    {
      get { return m_enableApproximateMoves; }
      set { m_enableApproximateMoves = value; }
    }

    /// <summary>
    /// Read only by HandleUnsupportedEstimateIndex, which may then drop estimated end offsets
    /// returned by the child.
    /// </summary>
    internal bool PreventEstimateIndex
    {
      get;
      set;
    }

    /// <summary>
    /// When false and the group handler reports any header or footer,
    /// HandleUnsupportedEstimateIndex drops estimated end offsets.
    /// </summary>
    internal bool ProviderSupportGroupCount
    {
      get;
      set;
    }

    #endregion

    #region Public Events

    public event EventHandler<IndexChangedEventArgs> IndexChanged;

    protected virtual void RaiseIndexChanged( long oldValue, long newValue )
    {
      // Copying the delegate to a local means a handler removed on another thread between the null
      // check and the call cannot cause a null invocation.
      var handler = this.IndexChanged;
      if( handler != null )
      {
        handler( this, new IndexChangedEventArgs( oldValue, newValue ) );
      }
    }

    public event EventHandler ItemCountChanged;

    protected virtual void RaiseItemCountChanged()
    {
      var handler = this.ItemCountChanged;
      if( handler != null )
      {
        handler( this, EventArgs.Empty );
      }
    }

    #endregion

    #region BeginJumpMovAndFetch Method

    /// <summary>
    /// Calls the base implementation directly, skipping any override, so group fetches can run
    /// plain child requests.
    /// </summary>
    protected JumpMoveAndFetchAsyncResult BeginBaseJumpMoveAndFetch(JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState)
    {
        return base.BeginJumpMoveAndFetch(parameters, userCallback, asyncState);
    }

    /// <summary>
    /// Skips this class's EndJumpMoveAndFetch override, so intermediate group-fetch calls do not
    /// move the position or counts; EndFetchGroup applies the final result once.
    /// </summary>
    protected JumpMoveAndFetchResult<DataPath> EndBaseJumpMoveAndFetch(JumpMoveAndFetchAsyncResult asyncResult)
    {
        return base.EndJumpMoveAndFetch(asyncResult);
    }

    public override JumpMoveAndFetchResult<DataPath> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      // The base call must end first because its result supplies the end position, the
      // displacement and the total count used below.
      JumpMoveAndFetchResult<DataPath> result = base.EndJumpMoveAndFetch( asyncResult );

      // Keep the value in case of raise of an exception.
      var previousPosition = m_currentPosition;

      // Update the position in nominal case.
      m_currentPosition = result.EndPositionObject;

      // Compare the dataSourceHelper.CurrentPosition and the position asked to the IDataEneurator.
      int positionComparison = m_dataSourceHelper.Compare( previousPosition, result.SourcePosition );

      // Default value, we are at the exact position.
      FetchStartPosition fetchStartPosition = FetchStartPosition.SameAsInitial;

      // We are after, we fetched after...
      if( positionComparison < 0 )
      {
         // The previous position sorts before the requested start, so the fetch began after where
         // the enumerator was.
         fetchStartPosition = FetchStartPosition.After;
      }
      // We are before, we fetched before
      else if( positionComparison > 0 )
      {
         fetchStartPosition = FetchStartPosition.Before;
      }

      // HandleUnsupportedEstimateIndex may return null, which makes HandleDisplacement derive the
      // offset from the displacement instead of trusting the end offset.
      this.HandleDisplacement(fetchStartPosition, result.GetTotalDisplacement(), this.HandleUnsupportedEstimateIndex(result.EndPositionOffset), result.TotalCount);
          
      // Runs after HandleDisplacement so estimated values produced by the displacement are pulled
      // back inside the safety margins.
      this.AdjustIndexRelativePosition();

      return result;
    }

    #endregion

    #region FetchGroup Method

    /// <summary>
    /// A zero count is rejected because its sign selects the fetch direction. The target and count
    /// are stored in the call context because EndFetchGroup needs both to choose the start side and
    /// the displacement.
    /// </summary>
    public IAsyncResult BeginFetchGroup( DataPath groupPath, GroupTarget groupTarget, int expectedFetchCount,
      AsyncCallback userCallback, object asyncState )
    {
      if( expectedFetchCount == 0 )
        throw new ArgumentException( "expectedFetchCount must be less than or greater than zero.", "expectedFetchCount" );

      ContextAsyncResult contextResult = new ContextAsyncResult( GroupFetchCallId, userCallback, asyncState );
      // We need it to adjust the count in EndFetchGroup.
      contextResult.CallContext = new Tuple<int, GroupTarget>( expectedFetchCount, groupTarget );

      // If we are asked to fetch before and the count is positive => reverse
      // If we are asked to fetch after and the count is negative => reverse
      bool isFetchingForward = ( ( groupTarget == GroupTarget.Previous ) && ( expectedFetchCount > 0 ) ) ||
                                            ( ( groupTarget == GroupTarget.Next ) && ( expectedFetchCount < 0 ) );

      // Fetching starts after the group for Next, or for Both with a negative count; every other
      // case starts before it. For example, Both with -2 reads two items backward from the group's
      // end, and Previous with 3 starts before the group.
      StartPosition fetchStartPosition = ( groupTarget == GroupTarget.Next )
        || ( ( groupTarget == GroupTarget.Both ) && ( expectedFetchCount < 0 ) ) ? StartPosition.After : StartPosition.Before;

      if( !isFetchingForward )
      {
         // Single-call case: one fetch of expectedFetchCount from the group's own boundary. Next
         // with 3, for example, reads three items after the group.
         JumpMoveAndFetchParameters groupFetchParameters 
            = new JumpMoveAndFetchParameters( this.CreateGroupFetchSourcePosition( groupPath, fetchStartPosition ), 0, expectedFetchCount, false );

         // Both possible calls are group fetch
         Func<AsyncCallback, object, IAsyncResult> firstCall = ( callback, state ) => { return this.BeginBaseJumpMoveAndFetch( groupFetchParameters, callback, state );} ;

         // Wraps the child result as a GroupFetchResult without touching this enumerator's state.
         Func<AsyncResult, IAsyncResult, DependentCallResult> firstCallback = (parentAr, ar) =>
         {
            var jumpMoveAndFetchResult = this.EndBaseJumpMoveAndFetch( (JumpMoveAndFetchAsyncResult) ar );

            return new DependentCallResult( new GroupFetchResult( jumpMoveAndFetchResult.FetchedItems, jumpMoveAndFetchResult.EndPositionObject,
                                                                                                     jumpMoveAndFetchResult.EndPositionOffset, jumpMoveAndFetchResult.TotalCount ) );
         };

         contextResult.Start( firstCall, firstCallback );
      }
      else
      {
         // Two-call case, used for Previous with a positive count or Next with a negative one.
         // This first call moves 0 and fetches one step opposite in sign to expectedFetchCount
         // from the group boundary, to reach the neighbouring item outside the group.
         JumpMoveAndFetchParameters firstCallParams = new JumpMoveAndFetchParameters(
            this.CreateGroupFetchSourcePosition( groupPath, fetchStartPosition ),
           0,
           -DataUtils.GetUnit( expectedFetchCount ),
           false );

         Func<AsyncCallback, object, IAsyncResult> firstCall = ( callback, state ) => { return this.BeginBaseJumpMoveAndFetch( firstCallParams, callback, state ); };

         Func<AsyncResult, IAsyncResult, DependentCallResult> secondCallback = ( parentAr, ar ) =>
         {
            var jumpMoveAndFetchResult = this.EndBaseJumpMoveAndFetch( (JumpMoveAndFetchAsyncResult) ar );

            // The first call's result is expected as the second call's AsyncState; if it is
            // missing, the chain is broken and DataInternalException is thrown.
            var firstCallResults = ar.AsyncState as JumpMoveAndFetchResult<DataPath>;
            if( firstCallResults == null )
            {
               throw new DataInternalException();
            }

            // When the second call gives no total count, the first call's count is reused but
            // marked as an estimate.
            var totalCount = jumpMoveAndFetchResult.TotalCount != null ? jumpMoveAndFetchResult.TotalCount : firstCallResults.TotalCount.ToEstimate();

            return new DependentCallResult( new GroupFetchResult( jumpMoveAndFetchResult.FetchedItems, jumpMoveAndFetchResult.EndPositionObject,
                                                                                                  jumpMoveAndFetchResult.EndPositionOffset, totalCount ) );
         };

         // Assigned inside firstCallback, because the second call's start depends on the item the
         // first call returns.
         JumpMoveAndFetchParameters secondCallParams;
         Func<AsyncCallback, object, IAsyncResult> secondCall;

         Func<AsyncResult, IAsyncResult, DependentCallResult> firstCallback = ( parentAr, ar ) =>
         {
            var jumpMoveAndFetchResult = this.EndBaseJumpMoveAndFetch( (JumpMoveAndFetchAsyncResult) ar );

            // No item
            if( jumpMoveAndFetchResult.FetchedItems == null )
            {
               // Nothing exists beyond the group on that side, so the chain ends here with no
               // second call and null items.
               return new DependentCallResult( new GroupFetchResult( null, jumpMoveAndFetchResult.EndPositionObject,
                                                                                                        jumpMoveAndFetchResult.EndPositionOffset, jumpMoveAndFetchResult.TotalCount ) );
            }

            // We got a item, the call #2 will be on the item's parent group.
            DataPath item = jumpMoveAndFetchResult.FetchedItems.First();

            // A deeper fetched item, such as a record or subgroup, is truncated to the requested
            // group's depth. A depth-3 record inside the neighbouring depth-2 group thus becomes
            // that group's path, and the second fetch targets a sibling of groupPath.
            if( item.Depth > groupPath.Depth )
            {
               item = item.CreateAncestorPath( groupPath.Depth );
            }

            secondCallParams = new JumpMoveAndFetchParameters(
            this.CreateGroupFetchSourcePosition( item, fetchStartPosition ),
            0,
            expectedFetchCount,
            false );

            secondCall =
                 delegate( AsyncCallback callback, object state )
                 {
                    return
                       this.BeginBaseJumpMoveAndFetch( secondCallParams, callback, state );
                 };

            // Returning a DependentCallResult with a second call and callback chains the real
            // fetch; the first result travels along as that call's state.
            return new DependentCallResult( jumpMoveAndFetchResult, secondCall, secondCallback );
         };

         contextResult.Start( firstCall, firstCallback );
      }

      return contextResult;
    }

    public GroupFetchResult EndFetchGroup( IAsyncResult asyncResult )
    {
      // Throws unless the result came from BeginFetchGroup.
      asyncResult.ValidateCallEnd( GroupFetchCallId );

      var fetchResult = asyncResult.GetCallResult<GroupFetchResult>();

      var context = asyncResult.GetCallContext<Tuple<int, GroupTarget>>();
      int expectedFetchCount = context.Item1;
      GroupTarget groupTarget = context.Item2;

      m_currentPosition = fetchResult.EndPositionObject;

      DataSourceEnumeratorBase.FetchStartPosition fetchStartPosition;
      // Mirrors the start-side choice in BeginFetchGroup: Previous is before, Next is after, and
      // Both depends on the count's sign.
      if( groupTarget == GroupTarget.Previous )
      {
         fetchStartPosition = DataSourceEnumeratorBase.FetchStartPosition.Before;
      }
      else
      {
         if( groupTarget == GroupTarget.Next )
         {
            fetchStartPosition = DataSourceEnumeratorBase.FetchStartPosition.After;
         }
         else
         {
            if( expectedFetchCount < 0 )
            {
               fetchStartPosition = DataSourceEnumeratorBase.FetchStartPosition.After;
            }
            else
            {
               fetchStartPosition = DataSourceEnumeratorBase.FetchStartPosition.Before;
            }
         }
      }

      // The displacement actually covered is derived from the result and the requested count,
      // since the group may hold fewer items than asked.
      int actualFetchCount = fetchResult.GetFetchDisplacement( expectedFetchCount );

      // Same update sequence as EndJumpMoveAndFetch: displacement with a possibly discarded end
      // offset, then edge adjustment.
      this.HandleDisplacement( fetchStartPosition, actualFetchCount, this.HandleUnsupportedEstimateIndex( fetchResult.EndPositionOffset ), fetchResult.TotalCount );

      this.AdjustIndexRelativePosition();

      return fetchResult;
    }

      /// <summary>
      /// Derived classes can override this to start group fetches from a different position than
      /// the helper's sort position.
      /// </summary>
      public virtual SourcePosition CreateGroupFetchSourcePosition(DataPath groupPath,
         StartPosition fetchStartPosition)
      {
          return m_dataSourceHelper.CreateSortPosition(groupPath, fetchStartPosition);
      }

    #endregion

    #region BeginMoveAndFetch Method

    public IMoveAndFetchAsyncResult BeginMoveAndFetch( bool approximateMove, long expectedMoveCount,
      int expectedFetchCount, AsyncCallback userCallback, object asyncState )
    {
      // An approximate move is used only when both the caller and EnableApproximateMoves allow it.
      approximateMove = approximateMove && this.EnableApproximateMoves;

      // A relative move is expressed as a jump from the current position, so one code path serves
      // both.
      var jumpContext = new JumpMoveAndFetchParameters(m_currentPosition, expectedMoveCount, expectedFetchCount, approximateMove);
      return BeginJumpMoveAndFetch(jumpContext, userCallback, asyncState);
    }

    public MoveAndFetchResult<DataPath> EndMoveAndFetch( IMoveAndFetchAsyncResult asyncResult )
    {
      var jumpMoveAndFetchAsync = (JumpMoveAndFetchAsyncResult)asyncResult;
      // Calls the overridden EndJumpMoveAndFetch, which updates position, offset and count; the
      // cast throws for results not produced by BeginMoveAndFetch.
      var jumpResult = EndJumpMoveAndFetch(jumpMoveAndFetchAsync);

      return new MoveAndFetchResult<DataPath>(jumpResult.ActualMoveCount,
        jumpResult.FetchedItems,
        jumpResult.ApproximateMove,
        jumpResult.ExpectedMoveCount,
        jumpResult.ExpectedFetchCount,
        jumpResult.Result,
        jumpResult.EndPositionOffset,
        jumpResult.TotalCount);
    }

    #endregion

    #region BeginReset Method

    /// <summary>
    /// A call id specific to reset, so EndReset rejects results from other Begin calls.
    /// </summary>
    private static readonly Guid ResetCallId = DataUtils.CreateCallId();

    public IAsyncResult BeginReset( AsyncCallback userCallback, object asyncState )
    {
      var asyncResult = new AsyncResult( ResetCallId, userCallback, asyncState );
      // Completes at once with an empty result; the actual state change happens only in EndReset.
      asyncResult.StartSync( new ResetResult());
      
      return asyncResult;
    }

    public ResetResult EndReset( IAsyncResult resetAsyncResult )
    {
      resetAsyncResult.ValidateCallEnd( ResetCallId );

      // Returns to BeforeFirst with offset 0, so Index becomes -1; the null count leaves ItemCount
      // unchanged.
      m_currentPosition = SourcePosition.BeforeFirst;
      this.SetCountValues( new RelativeOffset( 0, ReferencePoint.BeforeFirst ), null );
      var results = resetAsyncResult.GetCallResult<ResetResult>();

      return results;
    }

    private static readonly Guid GroupFetchCallId = DataUtils.CreateCallId();

    #endregion

    #region HandleUnsupportedEstimateIndex Method

    /// <summary>
    /// Estimated end offsets are discarded (null is returned) only when PreventEstimateIndex is set
    /// and either all groups are counted while one is collapsed, or the provider cannot count
    /// groups while headers or footers exist. Exact or null offsets pass through unchanged.
    /// </summary>
    internal RelativeOffset HandleUnsupportedEstimateIndex( RelativeOffset endPositionOffset )
    {
      if( this.PreventEstimateIndex && ( endPositionOffset != null ) && endPositionOffset.IsEstimate )
      {
        var cantGetRecordCount = !( this.ProviderSupportGroupCount ) && m_groupHandler.AnyHeaderFooter;

        if( ( ( m_groupHandler.GroupCountPolicy == GroupCountPolicy.All ) && ( m_groupHandler.AnyCollapsedGroup ) ) || cantGetRecordCount )
        {
          endPositionOffset = null;
        }
      }

      return endPositionOffset;
    }

    #endregion

    #region IsFirst Method

    /// <summary>
    /// Returns true when path is the first entry sharing its first levelDepth path components. It
    /// fetches one entry backward from path through the child enumerator and compares that entry's
    /// leading components with path's. Example: for path [A,B,x] with levelDepth 2, a preceding
    /// [A,C,y] differs at component 1, so the result is true.
    /// </summary>
    public virtual bool IsFirst( DataPath path, int levelDepth )
    {
      if( path == null )
         throw new ArgumentNullException( "path" );

      if( ( levelDepth < 0 ) || ( levelDepth >= path.Depth ) )
         throw new ArgumentOutOfRangeException( "levelDepth",
           "levelDepth must be greater than or equal to zero and less than the path depth." );

      // The synchronous probe below depends on the child being fully synchronized with this
      // enumerator.
      if( !this.IsFullySynchronized )
        throw new InvalidOperationException( "An attempt was made to use IsFirst while the enumerator is not fully synchronized." );

      JumpMoveAndFetchParameters parameters;
      if( m_dataSourceHelper.IsGroupPath( path ) && !m_groupHandler.IsCollapsed( path ) )
      {
        // An expanded group is probed from the sort position before it, so the probe skips the
        // group's own header entry.
        parameters = new JumpMoveAndFetchParameters( m_dataSourceHelper.CreateSortPosition( path, StartPosition.Before ), 0, -1 );
      }
      else
      {
        parameters = new JumpMoveAndFetchParameters( new ItemPosition( path ), -1, -1 );
      }

      // Goes straight to the child enumerator, so this enumerator's position, offset and count are
      // left untouched by the probe.
      var asyncResult = this.ChildEnumeratorTyped.BeginJumpMoveAndFetch( parameters, null, null ).EnsureSyncness();

      var result = this.ChildEnumeratorTyped.EndJumpMoveAndFetch( asyncResult );

      // Nothing precedes path at all, so it is first at every level.
      if( result.FetchedItems == null )
        return true;

      // With levelDepth 0 no components are compared, and some entry precedes path, so it is not
      // first.
      if( levelDepth == 0 )
        return false;

      // Compare parent
      // The fetched item gives the sort position, but the group may need the grouping position.
      // In that case, we have the compare the wrong values : the sort position and the path's path.
      // To avoid this problem, we truncate the result returned from the child enumerator to ensure we have
      // the same depth.

      var pathFetched = result.FetchedItems.First();

      var areDifferent = false;
      for( int i = 1; i <= levelDepth; i++ )
      {
        // A preceding entry shallower than the compared depth cannot share the ancestor, so path
        // starts a new run.
        if( pathFetched.Depth < i )
        {
          areDifferent = true;
          break;
        }

        // First element is at index 0. So we have to decrement i.
        if( !object.Equals( pathFetched[ i - 1 ], path[ i - 1 ] ) )
        {
          areDifferent = true;
          break;
        }
      }

      return areDifferent;
    }

    #endregion

    #region ApplyDataChanged Method

    protected override void ChildDataChanged( DataChangedEventArgs args )
    {
      if( m_disposed )
        throw new ObjectDisposedException( "The enumerator has been disposed." );

      // Only Replace, Add and Remove adjust local state; every action, including others, is
      // forwarded to the base afterwards.
      switch( args.Action )
      {
        case DataChangedAction.Replace:
          HandleCurrentReplace( (DataPath)args.OldItem, (DataPath)args.NewItem );
          break;

        case DataChangedAction.Add:

          // Single-item notifications come without NewItems, so the one NewItem is wrapped to
          // share the loop.
          var newItems = ( args.NewItems == null )
            ? new List<DataPath> { (DataPath)args.NewItem }
          : args.NewItems;

          foreach( var newItem in newItems )
          {
            var newCurrentOffset = m_currentOffset;

            // The current position sorts after the inserted item, so the offset shifts by one.
            if( m_dataSourceHelper.Compare( m_currentPosition, newItem ) > 0 )
            {
              newCurrentOffset = DataUtils.CalculateRelativeOffset( m_currentOffset, 1 );
            }

            // The count grows by one for each item and keeps its estimate flags; events are raised
            // per item.
            this.SetCountValues( newCurrentOffset, new EstimateItemCount( m_itemCount.Value + 1,
                m_itemCount.IsEstimate, m_itemCount.IsBasedOnOffset ) );
          }
          break;

        case DataChangedAction.Remove:
          // Adjust the m_currentPosition.
          RelativeOffset updatedCurrentOffset;
          RelativeOffset limitOffset;

          SourcePosition updatedPosition;
          // If the current item itself was removed at an edge, this moves the current position
          // there and supplies an exact limit offset.
          this.HandleCurrentRemove( (DataPath)args.OldItem, args.RemovePosition, out updatedPosition, out limitOffset );

          // Determine the relative offset based on the old one.
          if( m_dataSourceHelper.Compare( m_currentPosition, (DataPath)args.OldItem ) > 0 )
          {
            updatedCurrentOffset = DataUtils.CalculateRelativeOffset( m_currentOffset, -1 );
          }
          else
          {
            updatedCurrentOffset = m_currentOffset;
          }

          // Update the value with limit it if we have it.
          var definitiveCount = limitOffset != null ? limitOffset : updatedCurrentOffset;

          // Calculate the new count estimate
          var newEstimatedCount =
            new EstimateItemCount( m_itemCount.Value - 1, m_itemCount.IsEstimate, m_itemCount.IsBasedOnOffset );

          // With an exact limit offset and an offset-based count, the count is recomputed from the
          // two offsets instead of just decremented.
          if( limitOffset != null )
          {
            if( newEstimatedCount.IsBasedOnOffset )
            {
              newEstimatedCount = CalculateNewCountBasedOnOffsets( updatedCurrentOffset, limitOffset, newEstimatedCount );
            }
          }

          this.SetCountValues( definitiveCount, newEstimatedCount );

          // Update the args if the removed item was the current position.
          args = new DataChangedEventArgs( DataChangedAction.Remove, args.OldItem,
            args.RemovePosition, updatedPosition );

          break;
      }

      base.ChildDataChanged( args );
    }

    /// <summary>
    /// Returns true only when the current item was removed and removePosition is BeforeFirst or
    /// AfterLast. A dummy position based on an item is matched by its base item, while other dummy
    /// positions are unwrapped to their base source position before matching.
    /// </summary>
    protected bool HandleCurrentRemove( DataPath removed, SourcePosition removePosition, out SourcePosition newCurrentPosition, out RelativeOffset newCurrentOffset )
    {
      if( removed == null )
        throw new ArgumentNullException( "removed" );

      newCurrentPosition = null;
      newCurrentOffset = null;

      var isCurrentRemoved = false;

      var sourcePosition = m_currentPosition;
      var dummyPosition = sourcePosition as DummyPosition<DataPath>;
      if( dummyPosition != null )
      {
        if( dummyPosition.BasedOnItem )
        {
          isCurrentRemoved = object.Equals( dummyPosition.BaseItem, removed );
        }
        else
        {
          sourcePosition = dummyPosition.BaseSourcePosition;
        }
      }

      var itemPosition = sourcePosition as ItemPosition;
      if( itemPosition != null )
      {
        isCurrentRemoved = object.Equals( itemPosition.Item, removed );
      }

      if( isCurrentRemoved )
      {
        if( removePosition == SourcePosition.BeforeFirst )
        {
          m_currentPosition = SourcePosition.BeforeFirst;
          newCurrentPosition = SourcePosition.BeforeFirst;
          newCurrentOffset = new RelativeOffset( 0, ReferencePoint.BeforeFirst );
        }
        else
        {
          if( removePosition == SourcePosition.AfterLast )
          {
            m_currentPosition = SourcePosition.AfterLast;
            newCurrentPosition = SourcePosition.AfterLast;
            newCurrentOffset = new RelativeOffset( 0, ReferencePoint.AfterLast );
          }
        }
      }

      return ( newCurrentPosition != null );
    }

    /// <summary>
    /// Only positions that resolve to a DataPath can be replaced. On a match the current position
    /// becomes an ItemPosition of the new item, so a previous dummy wrapper is dropped.
    /// </summary>
    protected virtual bool HandleCurrentReplace( DataPath oldItem, DataPath newItem )
    {
      DataPath dataPath;
      if( !this.TryGetCurrentDataPath( out dataPath ) )
      {
        return false;
      }

      bool isCurrentReplaced = object.Equals( dataPath, oldItem );
      if( isCurrentReplaced )
      {
        m_currentPosition = new ItemPosition( newItem );
      }

      return isCurrentReplaced;
    }

    /// <summary>
    /// Item positions and item-based dummy positions both yield a path; any other position yields
    /// false.
    /// </summary>
    private bool TryGetCurrentDataPath( out DataPath dataPath )
    {
      dataPath = null;

      var itemPosition = m_currentPosition as ItemPosition;
      if( itemPosition != null )
      {
        dataPath = itemPosition.Item as DataPath;
      }

      var dummyPosition = m_currentPosition as DummyPosition<DataPath>;
      if( dummyPosition != null && dummyPosition.BasedOnItem )
      {
        dataPath = dummyPosition.BaseItem;
      }

      return ( dataPath != null );
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Relays expansion changes to the child when it is an IDataEnumerator&lt;DataPath&gt;, then
    /// moves the current position if it would otherwise point into hidden or reshaped content. If
    /// the child is not of that type, nothing happens.
    /// </summary>
    private void OnExpansionChanging( object sender, ExpansionChangedEventArgs e )
    {
      IDataEnumerator<DataPath> childEnumeratorTyped =
         this.ChildEnumerator as IDataEnumerator<DataPath>;

      if( childEnumeratorTyped == null )
      {
        return;
      }

      var itemPosition = this.CurrentPosition as ItemPosition;
      DataPath itemPath = ( itemPosition != null ) ? (DataPath)itemPosition.Item : null;

      switch( e.Action )
      {
        case ExpansionAction.Collapse:
          var collapsedGroup = childEnumeratorTyped.CollapseGroup( null, e.Path );

          if( ( collapsedGroup != null ) && ( itemPath != null ) )
          {
            // The current item was inside the collapsed group, so the position moves to the group
            // itself, which remains visible.
            if( collapsedGroup.IsAncestorOf( itemPath ) )
            {
              // Set the current Position to a valid position because 
              // current position is lost after collapse if current item was a child of collapsed group
              this.CurrentPosition = new ItemPosition( collapsedGroup );
            }
          }

          break;
        case ExpansionAction.CollapseAll:
          var allCollapsed = childEnumeratorTyped.CollapseGroups( null );

          if( allCollapsed && ( itemPath != null ) )
          {
            var groupPath = m_dataSourceHelper.GetGroupPath( itemPath );
            // Applies only when the collapse depth is at or above the current item's group depth;
            // the position is then truncated to its ancestor at that depth.
            if( e.ExpansionDepth <= groupPath.Depth )
            {
              // Set the current Position to a valid position because 
              // current position is lost after collapse if current item was a group or a child
              this.CurrentPosition = new ItemPosition( itemPath.CreateAncestorOrSamePath( e.ExpansionDepth ) );
            }
          }

          break;
        case ExpansionAction.Expand:
          var expandedGroup = childEnumeratorTyped.ExpandGroup( null, e.Path );

          if( ( expandedGroup != null ) && ( itemPath != null ) )
          {
            var groupPath = m_dataSourceHelper.GetGroupPath( itemPath );

            // Case of group footer, we have to move the current position to the first item after the group's header an group's footer.
            if( object.Equals( itemPath, groupPath ) )
              this.CurrentPosition = m_dataSourceHelper.CreateSortPosition( itemPath, StartPosition.Before );
          }

          break;
        case ExpansionAction.ExpandAll:
          var allExpanded = childEnumeratorTyped.ExpandGroups( null );

          if( allExpanded && ( itemPath != null ) )
          {
            var groupPath = m_dataSourceHelper.GetGroupPath( itemPath );

            // Only groups exactly at the expanded depth are repositioned, by the same rule as a
            // single expand.
            if( groupPath.Depth == e.ExpansionDepth )
            {
              // Case of group footer, we have to move the current position to the first item after the group's header an group's footer.
              this.CurrentPosition = m_dataSourceHelper.CreateSortPosition( itemPath, StartPosition.Before );
            }
          }
          break;

        default:
          // An unknown expansion action throws NotSupportedException.
          throw new NotSupportedException();
      }
    }

    #endregion

    #region Count management

    /// <summary>
    /// Null arguments keep the existing value. Old Index and ItemCount are captured first because
    /// Index depends on both fields, and ItemCountChanged is raised before IndexChanged.
    /// </summary>
    internal void SetCountValues( RelativeOffset newOffset, EstimateItemCount newCount )
    {
      var oldIndex = this.Index;
      var oldCountValue = this.ItemCount;

      if( newOffset != null )
      {
        m_currentOffset = newOffset;
      }

      if( newCount != null )
      {
        m_itemCount = newCount;
      }

      if( oldCountValue != this.ItemCount )
      {
        this.RaiseItemCountChanged();
      }

      if( oldIndex != this.Index )
      {
        this.RaiseIndexChanged( oldIndex, this.Index );
      }

    }

    /// <summary>
    /// Recomputes offset and count after a fetch. An exact limit offset is used as is; otherwise
    /// the offset is estimated by shifting halfway toward the start side and adding the
    /// displacement. With Index 40 and ItemCount 100, an After start adds (100-40)/2 = 30 and a
    /// Before start subtracts floor(40/2) = 20. A known total count is exact; otherwise the current
    /// count is kept but flagged as an estimate.
    /// </summary>
    private void HandleDisplacement( FetchStartPosition fetchStartPosition, EstimateInt64 totalDisplacement, RelativeOffset limitOffset, EstimateInt64 totalCount )
    {
      // Setup new count estimates 
      RelativeOffset calculatedOffset = null;
      RelativeOffset definitiveCount = null;

      EstimateItemCount itemCount;
      if( totalCount != null )
      {
        itemCount = new EstimateItemCount( totalCount, false );
      }
      else
      {
        itemCount = new EstimateItemCount( this.ItemCount, true, m_itemCount.IsBasedOnOffset );
      }

      if( limitOffset != null && !limitOffset.IsEstimate )
      {
        definitiveCount = limitOffset;
      }

      if( definitiveCount == null || itemCount.IsBasedOnOffset )
      {
        var newCurrentOffset = m_currentOffset.ToEstimate();

        if( fetchStartPosition == FetchStartPosition.After )
        {
          newCurrentOffset = DataUtils.CalculateRelativeOffset( newCurrentOffset, ( this.ItemCount - this.Index ) / 2 );
        }
        else if( fetchStartPosition == FetchStartPosition.Before )
        {
          var indexDividedBy2 = Math.Floor( this.Index / 2d );
          newCurrentOffset = DataUtils.CalculateRelativeOffset( newCurrentOffset, -System.Convert.ToInt64( indexDividedBy2 ) );
        }

        calculatedOffset = DataUtils.CalculateRelativeOffset( newCurrentOffset, totalDisplacement.Value, false );

        if( definitiveCount != null && itemCount.IsBasedOnOffset )
        {
          // With both an exact limit and an offset-based count, the count is derived from the gap
          // between the calculated and the provided offsets.
          itemCount = CalculateNewCountBasedOnOffsets( calculatedOffset, definitiveCount, itemCount );
        }
      }

      var positionOffsetBase = ( definitiveCount != null ) ? definitiveCount : calculatedOffset;

      // Invalid values get one repair attempt through the virtual handler; if they are still
      // invalid, DataInternalException is thrown.
      if( !this.IsCountValuesValid( positionOffsetBase, itemCount ) )
      {
        this.HandleInconsistentCountData( ref positionOffsetBase, ref itemCount );
        if( !this.IsCountValuesValid( positionOffsetBase, itemCount ) )
        {
          throw new DataInternalException();
        }
      }

      if( positionOffsetBase.IsEstimate )
      {
        // An estimated offset must be at least 1. An offset of -2, for example, gives final 3: the
        // offset becomes 1 and an offset-based count grows by 3.
        if( positionOffsetBase.Value < 1 )
        {
          // Set the actual count based on the last position.
          // If the value is estimate (calculated with the displacement), use the last result without estimate
          // If the enumerator is not estimate, use the value as is.
          var final = 1 - positionOffsetBase.Value;

          positionOffsetBase += final;
          if( itemCount.IsBasedOnOffset )
          {
            itemCount = new EstimateItemCount( itemCount.Value + final, true, true );
          }
        }
      }

      // When the offset exceeds the count, the less trusted of the two gives way: an estimated
      // count is raised to the offset, otherwise an estimated offset is lowered to the count.
      if( positionOffsetBase.Value > itemCount.Value )
      {
        if( ( !positionOffsetBase.IsEstimate || itemCount.IsBasedOnOffset ) && itemCount.IsEstimate )
        {
          // The offset is kept and the calculated count is discarded.
          itemCount = new EstimateItemCount( positionOffsetBase.Value, true, itemCount.IsBasedOnOffset );
        }
        else if( positionOffsetBase.IsEstimate )
        {
          // The discarded value is the offset.
          positionOffsetBase = new RelativeOffset( new EstimateInt64( itemCount.Value, true ), positionOffsetBase.ReferencePosition );
        }
      }

      this.SetCountValues( positionOffsetBase, itemCount );
    }

    /// <summary>
    /// Derived classes can repair the values through the ref parameters; the default throws
    /// DataInternalException.
    /// </summary>
    protected virtual void HandleInconsistentCountData( ref RelativeOffset currentOffset, ref EstimateItemCount itemCount )
    {
      throw new DataInternalException();
    }

    /// <summary>
    /// Same reference point: the count is reduced by how far the expected offset overshoots the
    /// provided one, floored at 0, so count 100, expected 50 and provided 45 give 95. Different
    /// reference points: the two offsets are added, so 30 from the start and 20 from the end give
    /// 50. The result is always an offset-based estimate.
    /// </summary>
    protected static EstimateItemCount CalculateNewCountBasedOnOffsets( RelativeOffset expectedOffset, RelativeOffset providedOffset, EstimateItemCount count )
    {
      if( expectedOffset == null )
        throw new ArgumentNullException( "expectedOffset" );

      if( providedOffset == null )
        throw new ArgumentNullException( "providedOffset" );

      if( count == null )
        throw new ArgumentNullException( "count" );

      if( !count.IsBasedOnOffset )
        throw new DataInternalException();

      EstimateItemCount countEstimate;
      if

        ( expectedOffset.ReferencePosition == providedOffset.ReferencePosition )
      {
        long offsetDisplacement = expectedOffset.Value - providedOffset.Value;

        // if value is discarded, return 0;
        countEstimate = new EstimateItemCount( Math.Max( 0, count.Value - offsetDisplacement ), true, true );
      }
      else
      {
        countEstimate = new EstimateItemCount( expectedOffset.Value + providedOffset.Value, true, true );
      }

      return countEstimate;
    }

    protected virtual void AdjustIndexRelativePosition()
    {
      // With both values exact, no margin applies.
      if( !m_itemCount.IsEstimate && !m_currentOffset.IsEstimate )
      {
        // The ratio was not applied previously.
        return;
      }

      var currentOffset = m_currentOffset;
      var currentCount = m_itemCount;

      // Margin added to a count: 10% of the new total. For count 100 this is ceil(10/0.9) = 12.
      Func<long, long> getAdjustmentSafetyZoneBeforeEst = ( count ) =>
      {
        return Convert.ToInt64( Math.Ceiling( IndexAdjustmentRatio * count / ( 1 - IndexAdjustmentRatio ) ) );
      };

      // Margin kept inside a count: 10% of it, so 10 for a count of 100.
      Func<long, long> getAdjustmentSafetyZoneAfterEst = ( count ) =>
      {
        return Convert.ToInt64( Math.Ceiling( count * IndexAdjustmentRatio ) );
      };

      // An offset-based count of 100 gives a boundary of 100 - max(1, 10/2) = 95; other counts use
      // the count itself.
      var boundary = currentCount.IsBasedOnOffset
        ? ( currentCount.Value - Math.Max( 1, getAdjustmentSafetyZoneAfterEst( currentCount.Value ) / 2 ) )
        : currentCount.Value;

      if( currentCount.IsEstimate )
      {
        // With count 100 and an estimated offset of 1, the count grows to 112. An offset of 98
        // past the boundary of 95 gives 98 + 11 = 109.
        if( currentCount.IsBasedOnOffset || !currentOffset.IsEstimate )
        {
          // We are before the ratio, push the count.
          if( currentOffset.IsEstimate && ( currentOffset.Value <= 1 ) )
          {
            currentCount = new EstimateItemCount( currentCount.Value + getAdjustmentSafetyZoneBeforeEst( currentCount.Value ), currentCount.IsEstimate, currentCount.IsBasedOnOffset );
          }
          // We are after the ratio, 
          else if( currentOffset.Value > boundary )
          {
            currentCount = new EstimateItemCount( currentOffset.EstimateValue.Value + getAdjustmentSafetyZoneBeforeEst( currentOffset.EstimateValue.Value ),
              true, currentCount.IsBasedOnOffset );
          }
        }
      }

      if( currentOffset.IsEstimate )
      {
        // An estimated offset at or below 1 moves to 10% of the count, so 12 for a count of 112;
        // past the boundary it moves to the count minus 10%.
        if( currentOffset.Value <= 1 )
        {
          currentOffset = new RelativeOffset( new EstimateInt64( getAdjustmentSafetyZoneAfterEst( currentCount.Value ), true ), m_currentOffset.ReferencePosition );
        }
        else if( currentOffset.Value > boundary )
        {
          currentOffset = new RelativeOffset( new EstimateInt64( currentCount.Value - getAdjustmentSafetyZoneAfterEst( currentCount.Value ), true ), m_currentOffset.ReferencePosition );
        }
      }

      if( currentOffset.IsEstimate && ( currentCount.Value > 0 ) )
      {
        // If the offset is estimate, the currentOffset must be between 1 and currentCount - 1
        if( currentOffset.Value <= 1 || ( currentOffset.Value >= currentCount.Value ) )
        {
          // This clamp keeps an estimated offset off both edges, so an estimated position never
          // claims to be the first or the last item.
          currentOffset = new RelativeOffset( Math.Max( 1, Math.Min( currentCount.Value - 1, currentOffset.Value ) ), currentOffset.ReferencePosition );
        }
      }

      this.SetCountValues( currentOffset, currentCount );
    }

    /// <summary>
    /// Only exact offsets are checked: a negative value, or one above an exact count plus one, is
    /// invalid. Estimates and null values always pass.
    /// </summary>
    private bool IsCountValuesValid( RelativeOffset currentOffset, EstimateItemCount itemCount )
    {
      bool fatalOffsetOutsideRange = false;
      bool offsetOutsideRange = false;

      if( ( currentOffset != null ) && !currentOffset.IsEstimate )
      {
        fatalOffsetOutsideRange = currentOffset.Value < 0;

        if( itemCount != null && !itemCount.IsEstimate )
        {
          offsetOutsideRange = currentOffset.Value > ( itemCount.Value + 1 );
        }
      }

      if( fatalOffsetOutsideRange || offsetOutsideRange )
      {
        return false;
      }

      return true;
    }


    #endregion

    #region IsProgressing

    public bool HasPendingRequests
    {
      get
      {
        // Without a request source there can be no pending requests.
        if( m_pendingRequestSource == null )
          return false;

        return m_pendingRequestSource.HasPendingRequests;
      }
    }

    public event EventHandler HasPendingRequestsChanged;

    protected virtual void RaiseHasPendingRequestsChanged()
    {
      if( this.HasPendingRequestsChanged != null )
      {
        this.HasPendingRequestsChanged( this, EventArgs.Empty );
      }
    }

    private void OnHasPendingRequestsChanged( object sender, EventArgs e )
    {
      // Relays the source's change notification with this enumerator as sender.
      RaiseHasPendingRequestsChanged();
    }

    #endregion

    #region Dispose Members

    protected override void Dispose( bool disposing )
    {
      // A new delegate with the same target and method removes the original subscription, since
      // delegate equality compares both.
      m_groupHandler.ExpansionChanging -= new EventHandler<ExpansionChangedEventArgs>( this.OnExpansionChanging );

      if( m_pendingRequestSource != null )
        m_pendingRequestSource.HasPendingRequestsChanged -= new EventHandler( this.OnHasPendingRequestsChanged );

      // After this, Index, ItemCount and ChildDataChanged throw ObjectDisposedException.
      m_disposed = true;
      base.Dispose( disposing );
    }

    #endregion

    #region Private Members

    private bool m_disposed;
    private bool m_enableApproximateMoves = true;

    /// <summary>
    /// Share of the count used as the edge margin in AdjustIndexRelativePosition.
    /// </summary>
    private static readonly double IndexAdjustmentRatio = 0.10; // 10%

    private readonly IGroupDataHelper m_dataSourceHelper;
    private readonly IPendingRequests m_pendingRequestSource;
    private readonly GroupHandler m_groupHandler;
    
    // The base for the ItemCount and the CurrentOffset
    EstimateItemCount m_itemCount = new EstimateItemCount( 0, true, true );
    /// <summary>
    /// Starts before the first item, so Index is -1 until a fetch or data change moves it.
    /// </summary>
    RelativeOffset m_currentOffset = new RelativeOffset( 0, ReferencePoint.BeforeFirst );

    SourcePosition m_currentPosition = SourcePosition.BeforeFirst;

    #endregion
  }
}
