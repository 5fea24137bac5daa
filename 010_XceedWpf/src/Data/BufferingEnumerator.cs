using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.Data
{
  internal sealed class BufferingEnumerator : GroupCacheEnumeratorBase
  {
    #region Constants

    private static readonly TimeSpan ActivePreFetchingIdleInterval = TimeSpan.FromMilliseconds( 50 );
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid PassivePreFetchingCallId = DataUtils.CreateCallId();
    private static readonly Guid ActivePreFetchingCallId = DataUtils.CreateCallId();

    #endregion

    #region Fields

    private readonly IBufferConfigurable m_bufferManager;
    private readonly BufferDataHelper m_dataHelper;
    private readonly LinkedList<JumpMoveAndFetchAsyncResult> m_requestsQueue = new LinkedList<JumpMoveAndFetchAsyncResult>();
    private readonly DispatcherTimer m_activePreFetchingTimer = new DispatcherTimer();

    private LinkedList<BufferRequestInfo> m_requestsHistory = new LinkedList<BufferRequestInfo>();
    private JumpMoveAndFetchAsyncResult m_runningOperation;
    private BufferInfo m_bufferInfo = new BufferInfo();
    private BufferConfiguration m_bufferConfiguration;
    private ItemPosition m_centerOfGravity;
    private bool m_disposed;

    #endregion

    #region Constructors

    internal BufferingEnumerator( IAsyncEnumerator<DataPath> childEnumerator, IBufferConfigurable bufferManager, BufferDataHelper dataHelper )
      : base( childEnumerator, dataHelper, dataHelper, dataHelper, 0 )
    {
      if( dataHelper == null )
        throw new ArgumentNullException( "dataHelper" );

      m_bufferManager = bufferManager;
      m_dataHelper = dataHelper;

      m_activePreFetchingTimer.Interval = ActivePreFetchingIdleInterval;
      m_activePreFetchingTimer.Tick += OnStartPreFetching;
    }

    #endregion

    #region Public Methods

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
    {
      var asyncResult = new JumpMoveAndFetchAsyncResult( BufferingEnumerator.JumpMoveAndFetchCallId, callback, state, parameters );

      if( !PeekBuffer( parameters, asyncResult ) )
      {
        EnqueueQuery( parameters, asyncResult );
      }

      return asyncResult;
    }

    public override JumpMoveAndFetchResult<DataPath> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( BufferingEnumerator.JumpMoveAndFetchCallId );

      return asyncResult.GetCallResult<JumpMoveAndFetchResult<DataPath>>();
    }

    //May lead to cache purges during queries which can be inefficient.
    protected override void TrimCache( int removeCount, int topLimitIndex, out int removeFromStart, out int removeFromEnd )
    {
      lock( this.SyncRoot )
      {
        // With nothing to remove, or no center of gravity, the base class decides the split.
        if( ( removeCount == 0 ) || ( m_centerOfGravity == null ) )
        {
          base.TrimCache( removeCount, topLimitIndex, out removeFromStart, out removeFromEnd );
          return;
        }

        DataSourceContext context = this.GetCurrentContext();
        int cacheCount = this.CachedItems.Count;
        int startIndex = this.FindIndex( context, m_centerOfGravity, 0L, 0 ).GetValueOrDefault( -1 );

        // Falls back to the base split when the center is not in the cache, or when the trim would
        // empty the cache.
        if( ( startIndex < 0 ) || ( startIndex >= cacheCount ) || ( cacheCount - removeCount <= 0 ) )
        {
          base.TrimCache( removeCount, topLimitIndex, out removeFromStart, out removeFromEnd );
          return;
        }

        // When only one item survives, it must be the center of gravity, so every item before it
        // and after it is removed.
        if( cacheCount - removeCount == 1 )
        {
          removeFromStart = startIndex;
          removeFromEnd = removeCount - removeFromStart;
          return;
        }

        // Number of items to keep before the center of gravity, so the kept window sits at the
        // same ratio as BufferInfo.CenterOfGravity. Example: ratio 0.25 with 100 cached and 20 to
        // remove gives ceil(0.25 * 80) = 20 kept before, so with the center at index 50 the first
        // 30 are removed.
        int temp = (int)Math.Ceiling( m_bufferInfo.CenterOfGravity * ( cacheCount - removeCount ) );

        // Items before the center, less those to keep, go from the start, capped at removeCount;
        // the rest come from the end.
        removeFromStart = Math.Min( ( startIndex - temp ), removeCount );
        removeFromEnd = Math.Min( removeCount - removeFromStart, removeCount );

        // A negative start count means there are too few items before the center, so everything is
        // taken from the end. A negative end count would mean more than removeCount was assigned,
        // so the overflow is pushed back to the start.
        if( removeFromStart < 0 )
        {
          removeFromStart = 0;
        }
        else if( removeFromEnd < 0 )
        {
          removeFromStart = removeFromStart + ( -removeFromEnd );
        }

        // Recomputed after the clamping above so that the two counts always add up to removeCount.
        removeFromEnd = removeCount - removeFromStart;
      }
    }
    #endregion

    #region GroupCacheEnumeratorBase Members

    protected sealed override DataSourceContext GetCurrentContext()
    {
      return m_dataHelper.GetContext();
    }

    protected override void ExpandGroups()
    {
      base.ExpandGroups();
      this.UpdateCenterOfGravityAfterGroupToggle( null );
    }

    protected override void ExpandGroup( DataPath group )
    {
      base.ExpandGroup( group );
      this.UpdateCenterOfGravityAfterGroupToggle( group );
    }

    protected override void CollapseGroups()
    {
      base.CollapseGroups();
      this.UpdateCenterOfGravityAfterGroupToggle( null );
    }

    protected override void CollapseGroup( DataPath group )
    {
      base.CollapseGroup( group );
      this.UpdateCenterOfGravityAfterGroupToggle( group );
    }

    #endregion

    #region Private Methods

    private void UpdateCenterOfGravityAfterGroupToggle( DataPath group )
    {
      lock( this.SyncRoot )
      {
        if( m_centerOfGravity != null )
        {
          DataPath centerOfGravity = (DataPath)m_centerOfGravity.Item;

          // When the group containing the center collapses or expands, the group row itself
          // becomes the center.
          if( group != null && group.IsAncestorOf( centerOfGravity ) )
          {
            //Update existing center of gravity to group
            m_centerOfGravity = new ItemPosition( group );
          }
          else if( !this.CachedItems.Contains( centerOfGravity ) )
          {
            //Reset center of gravity
            m_centerOfGravity = null;
          }
        }

        //No center of gravity, which can happen if:
        //  A) Above test succeeded but original center of gravity item is no longer visible
        //  B) No previous center of gravity was defined
        if( m_centerOfGravity == null && this.CachedItems.Count > 0 )
        {
          //Definee new center of gravity at the item located in the middle of the cache
          int index = this.CachedItems.Count / 2;
          m_centerOfGravity = new ItemPosition( this.CachedItems[ index ] );
        }
      }
    }

    private static int GetFetchDirection( long moveSize, int fetchSize )
    {
      if( fetchSize == 0 )
      {
        return DataUtils.GetUnit( moveSize );
      }
      else
      {
        return DataUtils.GetUnit( fetchSize );
      }
    }

    private static bool IsValuableFetch( int fetchSize )
    {
      return ( Math.Abs( fetchSize ) > 1 );
    }

    private static double RoundTowardZero( double value )
    {
      if( value < 0d )
        return Math.Ceiling( value );
      else
        return Math.Floor( value );
    }

    //Calculate the PreFetchSize (Active) for peeking into the cache
    private int GetPassiveFetchSize( JumpMoveAndFetchParameters parameters )
    {
      lock( this.SyncRoot )
      {
        // Check buffer size requirement
        BufferInfo bufferInfo = this.GetBufferInfo( parameters.ExpectedFetchCount );
        BufferConfiguration bufferConfiguration = bufferInfo.BufferConfiguration;
        // The capacity is computed with the expected fetch count included, so the cache is never
        // sized smaller than this request.
        int capacity = bufferConfiguration.FindBufferCapacity( bufferInfo );
        this.SetBufferSize( capacity );

        //Update buffer info with recent size and center of gravity
        bufferInfo = this.GetBufferInfo();

        // Determine the additional item count that we should pre-fetch. 
        // The count is in the same direction as the parameters.ExpectedExpectedMoveCount
        int preFetchSize = bufferConfiguration.FindPassivePreFetchSize( bufferInfo );

        //Translate the present fetch count into the fetchsize with regards to the standard system parameters
        //i.e. move size - what would be the fetch size if no request parameters were given
        int fetchDirection = BufferingEnumerator.GetFetchDirection( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );
        // The requested count is extended by the passive prefetch size, with the sign taken from
        // the fetch direction, or from the move when no fetch is asked for.
        int result = ( Math.Abs( parameters.ExpectedFetchCount ) + preFetchSize ) * fetchDirection;

        if( result == 0 )
        {
          //This happens if the pre-fetch size is zero or the parameters expect zero fetch items
          result = ( parameters.ExpectedFetchCount != 0 ) ? parameters.ExpectedFetchCount : Math.Sign( fetchDirection );
        }
        else
        {
          //Ensure that the present center of gravity would produce enough items for the pre-fetch
          int expectedBufferSize = capacity;

          // The result is capped to the buffer share on the fetching side of the center. Example:
          // capacity 100 with ratio 0.3 fetching forward allows floor(100 * 0.7) = 70 items.
          if( bufferInfo.Size > 0 )
          {
            double cog = bufferInfo.CenterOfGravity;
            double partialCapacityRatio = ( ( fetchDirection >= 0 ) ? ( 1.0 - cog ) : cog );

            expectedBufferSize = (int)Math.Floor( capacity * partialCapacityRatio );
            expectedBufferSize = Math.Max( 0, Math.Min( capacity, expectedBufferSize ) );
          }

          if( Math.Abs( result ) > expectedBufferSize )
          {
            result = expectedBufferSize * fetchDirection;
          }
        }

        //Ensure the request parameters specify at least the buffer result
        if( Math.Abs( result ) < Math.Abs( parameters.ExpectedFetchCount ) )
        {
          result = parameters.ExpectedFetchCount;
        }

        return result;
      }
    }

    private void GetActiveFetchSize( DataSourceContext context, out int moveCount, out int fetchCount )
    {
      lock( this.SyncRoot )
      {
        //Invalid fetch move parameters: prevent the calling method to do anything
        moveCount = 0;
        fetchCount = 0;

        // Check buffer size requirement
        BufferInfo bufferInfo = this.GetBufferInfo();
        BufferConfiguration bufferConfiguration = bufferInfo.BufferConfiguration;
        int capacity = bufferConfiguration.FindBufferCapacity( bufferInfo );

        // Determine the required PreFetchSize (Active) for occupying the cache
        this.SetBufferSize( capacity );

        int centerIndex;
        int offset = this.GetActivePreFetchSizeFromCenterOfGravity( context, out centerIndex );

        // Fetches of a single item or none are not worth a round trip, so no prefetch is issued.
        if( !BufferingEnumerator.IsValuableFetch( offset ) )
          return;

        // Determine the additional item count within the buffer cache
        int preFetchSize = bufferConfiguration.FindActivePreFetchSize( bufferInfo );

        // Determine the item count that fits inside the remaining buffer space after the actual servicing
        int direction = Math.Sign( offset );
        // remainder is the number of cached items from the center to the edge of the cache in the
        // fetch direction, center included. Moving that far starts the fetch just past the cached
        // items.
        int remainder = ( direction >= 0 ) ? ( this.CachedItems.Count - centerIndex ) : ( centerIndex + 1 );
        // Fetches at most the configured active prefetch size, and never more than the gap still
        // to fill beyond the cache edge.
        int prefetch = Math.Min( preFetchSize, ( Math.Abs( offset ) - remainder ) );

        if( !BufferingEnumerator.IsValuableFetch( prefetch ) )
          return;

        moveCount = remainder * direction;
        fetchCount = prefetch * direction;
      }
    }

    private int GetActivePreFetchSizeFromCenterOfGravity( DataSourceContext context, out int sourcePositionIndex )
    {
      lock( this.SyncRoot )
      {
        sourcePositionIndex = -1;

        int bufferSize = this.CacheSize;
        int cacheCount = this.CachedItems.Count;

        // No prefetch without a center, when the cache already exceeds its size, with a buffer
        // under 3 slots, or when the whole source is already cached.
        if( ( m_centerOfGravity == null ) || ( bufferSize < cacheCount ) || ( bufferSize < 3 ) || ( this.IsCacheAtStart && this.IsCacheAtEnd ) )
          return 0;

        sourcePositionIndex = this.FindIndex( context, m_centerOfGravity, 0L, 0 ).GetValueOrDefault( -1 );
        if( ( sourcePositionIndex < 0 ) || ( sourcePositionIndex >= cacheCount ) )
          return 0; //There was an error looking for the center of gravity!?

        BufferInfo bufferInfo = this.GetBufferInfo();
        double cog = bufferInfo.CenterOfGravity;
        // Slot the center should occupy in a full buffer. Example: ratio 0.5 with buffer 11 gives
        // floor(0.5 * 10) = 5.
        int cogIndex = (int)Math.Floor( cog * ( bufferSize - 1 ) );

        // leftPadding is negative and rightPadding positive. The sign of the result is the
        // direction to fetch, and its size is how far from the center to go.
        int leftPadding = ( -cogIndex - 1 );
        int rightPadding = ( bufferSize - cogIndex );

        int direction;
        if( cacheCount < bufferSize )
        {
          // While the cache is still filling, it grows toward whichever side of the center has
          // more missing slots.
          int cogLeftPadding = ( cogIndex - sourcePositionIndex );
          int cogRightPadding = ( bufferSize - ( cogIndex + ( cacheCount - sourcePositionIndex ) ) );
          direction = ( cogLeftPadding > cogRightPadding ) ? leftPadding : rightPadding;
        }
        else
        {
          // Once the cache is full, the fraction is how far the center's real position drifts from
          // its target ratio. Drift below the configured threshold is ignored to avoid refetching
          // for tiny shifts.
          double fraction = ( ( (double)sourcePositionIndex / (double)( bufferSize - 1 ) ) - cog );
          double threshold = bufferInfo.CenterOfGravityThreshold;
          if( ( fraction == 0 ) || ( Math.Abs( fraction ) < threshold ) )
            return 0; //We don't need padding

          // Truncated toward zero so that a drift smaller than one item produces no fetch.
          int offset = (int)BufferingEnumerator.RoundTowardZero( fraction * bufferSize );
          if( offset == 0 )
            return 0; //We don't need padding

          direction = ( fraction < 0 ) ? leftPadding : rightPadding;
          direction += offset;
        }

        //Note: Cyclic cache updates that remove one item from one side, and adding a new one
        //to the other side, at cache limit boundaries shouldn't assert the present CoG update
        //strategy and could be the reason why inefficient cache updating could happen often.
        if( this.IsCacheAtStart )
        {
          direction = Math.Max( direction, ( bufferSize - sourcePositionIndex ) );
        }
        else if( this.IsCacheAtEnd )
        {
          direction = Math.Min( direction, ( cacheCount - bufferSize - sourcePositionIndex - 1 ) );
        }

        return direction;
      }
    }

    private IAsyncResult BeginPassivePreFetching( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
    {
      // Calculate the fetch and move size so that the cache is prefetched to symetry with respect to the median datasource position.
      int passiveFetchSize = this.GetPassiveFetchSize( parameters );
      JumpMoveAndFetchParameters preFetchParameters = parameters.CreateWithNewFetchCount( passiveFetchSize );
      var asyncResult = new JumpMoveAndFetchAsyncResult( BufferingEnumerator.PassivePreFetchingCallId, callback, state, parameters );
      Watch timer = new Watch();
      asyncResult.AddDependentCall(
        ( cb, st ) =>
        {
          timer.Start();
          return base.BeginJumpMoveAndFetch( preFetchParameters, cb, st );
        } ,
        ( par, iar ) =>
        {
          JumpMoveAndFetchResult<DataPath> result = base.EndJumpMoveAndFetch( (JumpMoveAndFetchAsyncResult)iar );
          // After disposal or on an empty result, nothing is recorded and the caller gets an empty
          // result.
          if( m_disposed || ( result == null ) )
            return new DependentCallResult();

          TimeSpan elapsedTime = timer.Stop();
          // The history records both the enlarged prefetch count and the count the caller asked
          // for, which feeds the later buffer sizing.
          this.RecordRequest( new PassivePreFetchingBufferRequestInfo( result.ExpectedFetchCount, parameters.ExpectedFetchCount, elapsedTime, DateTime.Now ) );

          RelativeOffset fetchedEndPositionOffset = result.EndPositionOffset;
          SourcePosition fetchedEndPositionObject = result.EndPositionObject;

          bool fetchedResult = result.Result;
          ICollection<DataPath> fetchedItems = result.FetchedItems;

          //Fix for faulty data sources.
          // -Truncating results when fetching more than was asked for
          if( ( result.FetchedItems != null ) && ( result.FetchedItems.Count > 0 ) && ( Math.Abs( asyncResult.ExpectedFetchCount ) <= result.FetchedItems.Count ) )
          {
            if( asyncResult.ExpectedFetchCount == 0 )
            {
              //No items should be returned even if some were fetched.
              fetchedItems = new List<DataPath>();

              if( result.FetchedItems.Count > 0 )
              {
                //End position & offset must be moved to the first item position
                fetchedEndPositionObject = new ItemPosition( result.FetchedItems.First() );
                fetchedEndPositionOffset = DataUtils.CalculateRelativeOffset( fetchedEndPositionOffset, -result.GetFetchDisplacement() );
              }
            }
            else
            {
              //Move the end position & offset the same number of items taken out from the fetched items list
              List<DataPath> subFetchedItems = result.FetchedItems.Take( Math.Abs( asyncResult.ExpectedFetchCount ) ).ToList();
              // Displacement of the last kept item from the first, counted in fetch units.
              // Example: expecting 5 items with unit 1 gives 4.
              int displace = asyncResult.ExpectedFetchCount - asyncResult.GetFetchUnit();

              fetchedEndPositionObject = new ItemPosition( subFetchedItems[ subFetchedItems.Count - 1 ] );
              fetchedEndPositionOffset = DataUtils.CalculateRelativeOffset( fetchedEndPositionOffset, -( result.GetFetchDisplacement() - displace ) );
              fetchedItems = subFetchedItems;
            }

            fetchedResult = true;
          }

          //Update the center of gravity only on succesful queries and if the parameters are still current
          this.UpdateCenterOfGravity( parameters.Context, fetchedEndPositionObject as ItemPosition, fetchedItems );

          return new DependentCallResult( new JumpMoveAndFetchResult<DataPath>(
            asyncResult, result.ActualMoveCount, fetchedItems, fetchedResult, fetchedEndPositionObject, fetchedEndPositionOffset, result.TotalCount ) );
        } );

      asyncResult.Start();
      return asyncResult;
    }

    private JumpMoveAndFetchResult<DataPath> EndPassivePreFetching( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( BufferingEnumerator.PassivePreFetchingCallId );

      return asyncResult.GetCallResult<JumpMoveAndFetchResult<DataPath>>();
    }

    // Peek for matching query in buffer
    private bool PeekBuffer( JumpMoveAndFetchParameters parameters, JumpMoveAndFetchAsyncResult asyncResult )
    {
      Watch timer = new Watch();
      timer.Start();

      long actualMoveCount;
      IList<DataPath> fetchedItems;

      SourcePosition resultEndPosition;
      int? fetchedIndex;
      bool isHandled;
      // RelativeOffset returned by CacheJumpMoveAndFetch is only pertinent if fetchedItems is nonempty.
      RelativeOffset resultEndPositionOffset;
      // Use the last index of the cache as the total number of items in the source
      EstimateInt64 resultTotalCount;

      bool result = this.CacheJumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out resultEndPosition, out fetchedIndex, out isHandled, out resultEndPositionOffset, out resultTotalCount );

      TimeSpan elapsedTime = timer.Stop();

      // Returns false when the cache cannot answer the request, so the caller queues it against
      // the source.
      if( !isHandled )
        return false;

      DataSourceContext context = this.GetContext( parameters );

      bool isFetchingForward = BufferingEnumerator.GetFetchDirection( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount ) >= 0;
      int itemsCount = this.GetItemsCountFromCenterOfGravity( context, isFetchingForward );
      // Even cache hits are recorded, so that the history used to size the buffer reflects all
      // traffic.
      this.RecordRequest( new SuccessBufferRequestInfo( parameters.ExpectedFetchCount, itemsCount, elapsedTime, DateTime.Now ) );

      lock( this.SyncRoot )
      {
        // Update buffer size based on buffer adjustment parameters:
        // - center of gravity
        // - last 3 operations
        BufferInfo bufferInfo = this.GetBufferInfo();
        int newCapacity = bufferInfo.BufferConfiguration.FindBufferCapacity( bufferInfo );
        this.SetBufferSize( newCapacity );

        // Update center of gravity to take into account the new content of the cache.
        this.UpdateCenterOfGravity( context, resultEndPosition as ItemPosition, fetchedItems );
      }

      // Once the buffer has been adjusted, pre-fetch up to fill the buffer capacity
      this.StartPreFetching();

      // Create new result
      var callResult = new JumpMoveAndFetchResult<DataPath>( asyncResult, actualMoveCount, fetchedItems, result, resultEndPosition, resultEndPositionOffset, resultTotalCount );

      // Complete AsyncResult operation synchronously
      asyncResult.StartSync( callResult );

      return true;
    }

    private void EnqueueQuery( JumpMoveAndFetchParameters parameters, JumpMoveAndFetchAsyncResult asyncResult )
    {
      lock( this.SyncRoot )
      {
        if( m_disposed )
          return;

        // IsRunning is read before the add, so only the call that finds the queue idle starts
        // dequeueing.
        bool pending = this.IsRunning;

        m_requestsQueue.AddLast( asyncResult );

        if( !pending )
        {
          DequeueQuery( false );
        }
      }
    }

    private void DequeueQuery( bool isAsyncResult )
    {
      JumpMoveAndFetchAsyncResult fetchAsyncResult;
      lock( this.SyncRoot )
      {
        // Only one operation runs at a time. SetRunningOperation throws if a second one is set
        // while another is active.
        if( m_disposed || ( m_requestsQueue.Count <= 0 ) || this.IsRunning )
          return;

        fetchAsyncResult = m_requestsQueue.First.Value;
        this.SetRunningOperation( fetchAsyncResult );
      }

      JumpMoveAndFetchParameters parameters = fetchAsyncResult.GetParameters();

      // While dequeueing after a completed operation, the cache may already hold the answer
      // because of that operation's results. It is checked first so the request can skip the
      // source.
      if( isAsyncResult )
      {
        // Test new JumpMoveAndFetch request on buffer
        var peekAsyncResult = new JumpMoveAndFetchAsyncResult( fetchAsyncResult.CallId, null, null, parameters );

        // Peek buffer without having to wait for unrelated or unnecessary operations
        // to finish; it may lead to optimal cache usage instead of suboptimal cache
        // usage resulting from waiting for unrelated processes
        if( this.PeekBuffer( parameters, peekAsyncResult ) )
        {
          // Dequeue request - we will not be waiting for the previous fetch operation to return
          lock( this.SyncRoot )
          {
            m_requestsQueue.RemoveFirst();
          }
          // Called outside the lock, since SetRunningOperation takes SyncRoot itself.
          this.SetRunningOperation( null );

          // Return buffered result, usually immedately
          JumpMoveAndFetchResult<DataPath> result = peekAsyncResult.GetCallResult<JumpMoveAndFetchResult<DataPath>>();
          // The next query is started before completing the caller, so the queue keeps draining
          // even if the callback blocks.
          this.StartNextQuery();
          fetchAsyncResult.StartAsync( result );
          return;
        }
      }

      // Test is not possible due to requirements for other potential parameters
      // Await current operation to return so new query can be processed

      var dequeueAsyncResult = new JumpMoveAndFetchAsyncResult( fetchAsyncResult.CallId, null, null, parameters );
      dequeueAsyncResult.Start(
        ( cb, st ) =>
        {
          return this.BeginPassivePreFetching( parameters, cb, st );
        } ,
        ( par, iar ) =>
        {
          lock( this.SyncRoot )
          {
            if( m_requestsQueue.Any() )
            {
              m_requestsQueue.RemoveFirst();
            }
          }

          JumpMoveAndFetchResult<DataPath> result;
          try
          {
            // The running operation is always cleared, even when ending throws, otherwise the
            // queue would stall for good.
            result = this.EndPassivePreFetching( iar );
          }
          finally
          {
            this.SetRunningOperation( null );
          }

          if( m_disposed )
            return new DependentCallResult();

          this.StartNextQuery();

          // The caller is completed synchronously only when the whole chain ran inline from
          // BeginJumpMoveAndFetch. Requests dequeued later always complete asynchronously.
          if( iar.CompletedSynchronously && !isAsyncResult )
          {
            fetchAsyncResult.StartSync( result );
          }
          else
          {
            fetchAsyncResult.StartAsync( result );
          }

          return new DependentCallResult();
        } );
    }

    private void PreFetch()
    {
      //Lock this region to prevent another thread from processing requests while updating the values
      JumpMoveAndFetchParameters parameters;
      JumpMoveAndFetchAsyncResult asyncResult;
      lock( this.SyncRoot )
      {
        // Checked under the lock together with SetRunningOperation, so a queued request and a
        // prefetch cannot both start running.
        if( !this.IsActivePreFetchingRunnable() )
          return;

        DataSourceContext context = this.GetCurrentContext();

        int moveCount;
        int fetchCount;
        this.GetActiveFetchSize( context, out moveCount, out fetchCount );

        if( fetchCount == 0 )
          return; //Nothing to prefetch

        // The prefetch moves from the current center of gravity, past the cached side, and then
        // fetches.
        parameters = new JumpMoveAndFetchParameters( m_centerOfGravity, moveCount, fetchCount, context );
        asyncResult = new JumpMoveAndFetchAsyncResult(
          BufferingEnumerator.ActivePreFetchingCallId, new AsyncCallback( this.PreFetchCallback ), null, parameters );

        this.SetRunningOperation( asyncResult );
      }

      Watch timer = new Watch();
      asyncResult.Start(
        ( cb, st ) =>
        {
          timer.Start();
          return base.BeginJumpMoveAndFetch( parameters, cb, st );
        } ,
        ( par, iar ) =>
        {
          JumpMoveAndFetchResult<DataPath> result;
          try
          {
            result = base.EndJumpMoveAndFetch( (JumpMoveAndFetchAsyncResult)iar );
          }
          finally
          {
            this.SetRunningOperation( null );
          }

          if( m_disposed || ( result == null ) )
            return new DependentCallResult();

          TimeSpan elapsedTime = timer.Stop();

          int itemCount = ( result.FetchedItems != null ) ? result.FetchedItems.Count : 0;
          this.RecordRequest( new ActivePreFetchingBufferRequestInfo( itemCount, elapsedTime, DateTime.Now ) );

          return new DependentCallResult( result );
        } );

      // A prefetch that completes inline ends the chain here, because PreFetchCallback ignores
      // synchronous completions. This keeps the next query from being started twice.
      if( asyncResult.IsCompleted && asyncResult.CompletedSynchronously )
      {
        this.StartNextQuery();
      }
    }

    private void PreFetchCallback( IAsyncResult asyncResult )
    {
      if( asyncResult.IsCompleted && asyncResult.CompletedSynchronously )
        return;

      this.StartNextQuery();
    }

    private void StartNextQuery()
    {
      lock( this.SyncRoot )
      {
        // Queued user requests take priority; idle prefetching only resumes once the queue is
        // empty.
        if( m_requestsQueue.Count == 0 )
        {
          this.StartPreFetching();
        }
        else
        {
          this.StartFetching();
        }
      }
    }

    private void SetBufferSize( int capacity )
    {
      this.SetCacheSize( capacity, 0 );
    }

    private BufferInfo GetBufferInfo()
    {
      return this.GetBufferInfo( this.CacheSize );
    }

    private BufferInfo GetBufferInfo( int fetchSize )
    {
      // m_bufferInfo is null after Dispose, and callers then get null.
      BufferInfo bufferInfo = m_bufferInfo;
      if( bufferInfo != null )
      {
        lock( this.SyncRoot )
        {
          // The size fed to BufferInfo is at least the pending fetch count, so that capacity can
          // grow to fit a large request.
          int size = Math.Max( this.CacheSize, Math.Abs( fetchSize ) );
          int cacheCount = this.CachedItems.Count;

          // Calculate size and center of gravity
          bufferInfo.Update( cacheCount, size, m_requestsHistory );

          //Prepare buffer configuration
          BufferConfiguration bufferConfiguration = this.GetBufferConfiguration();
          if( bufferConfiguration != null )
          {
            BufferConfiguration.Prepare( bufferConfiguration, bufferInfo );
          }
        }
      }

      return bufferInfo;
    }

    private BufferConfiguration GetBufferConfiguration()
    {
      //Gets buffer configuration from buffer manager
      BufferConfiguration bufferConfiguration = null;
      if( m_bufferManager != null )
      {
        bufferConfiguration = m_bufferManager.BufferConfiguration;
      }

      if( bufferConfiguration == null )
      {
        //Use default buffer configuration (do not cache object)
        lock( this.SyncRoot )
        {
          // The fallback configuration is created once and reused on later calls.
          if( m_bufferConfiguration == null )
          {
            m_bufferConfiguration = new DisabledBufferConfiguration();
          }
        }

        bufferConfiguration = m_bufferConfiguration;
      }

      return bufferConfiguration;
    }

    private int GetItemsCountFromCenterOfGravity( DataSourceContext context, bool isFetchingForward )
    {
      lock( this.SyncRoot )
      {
        if( m_centerOfGravity != null )
        {
          int cacheCount = this.CachedItems.Count;
          int startIndex = this.FindIndex( context, m_centerOfGravity, 0L, 0 ).GetValueOrDefault( -1 );

          if( ( startIndex >= 0 ) && ( startIndex < cacheCount ) )
          {
            // Counts the cached items from the center to the cache edge in the fetch direction,
            // center included.
            return isFetchingForward ? ( cacheCount - startIndex ) : ( startIndex + 1 );
          }
        }

        return 0;
      }
    }

    //Update center of gravity if context is current
    private void UpdateCenterOfGravity( DataSourceContext context, ItemPosition position, ICollection<DataPath> items )
    {
      lock( this.SyncRoot )
      {
        // Results from an outdated data source context must not move the center.
        if( this.MatchCurrentContext( context ) )
        {
          if( position != null )
          {
            m_centerOfGravity = position;
          }
          else if( ( items != null ) && ( items.Count > 0 ) )
          {
            // Without an end position, the last fetched item becomes the center.
            m_centerOfGravity = new ItemPosition( items.Last() );
          }
        }
      }
    }

    protected override void Dispose( bool disposing )
    {
      lock( this.SyncRoot )
      {
        if( m_bufferInfo != null )
        {
          m_bufferInfo.CleanUp();
        }

        m_bufferInfo = null;
        m_bufferConfiguration = null;

        m_centerOfGravity = null;

        m_requestsQueue.Clear();
        m_requestsHistory.Clear();

        m_disposed = true;
      }

      base.Dispose( disposing );
    }

    #endregion

    #region Running Operation Management

    private bool IsRunning
    {
      get
      {
        lock( this.SyncRoot )
        {
          return ( m_runningOperation != null ) && !m_disposed;
        }
      }
    }

    private void StartFetching()
    {
      this.DequeueQuery( true );
    }

    #endregion

    #region Active PreFetching

    private void StartPreFetching()
    {
      if( !this.IsActivePreFetchingRunnable() )
        return;

      if( !m_activePreFetchingTimer.IsEnabled )
      {
        m_activePreFetchingTimer.Start();
      }
    }

    private void OnStartPreFetching( object sender, EventArgs e )
    {
      DispatcherTimer timer = (DispatcherTimer)sender;

      //Stop the reactivation timer.
      timer.Stop();

      // The tick handler is detached after disposal so that the timer no longer refers to this
      // enumerator.
      if( m_disposed )
      {
        timer.Tick -= this.OnStartPreFetching;
        return;
      }

      this.PreFetch();
    }

    private bool IsActivePreFetchingRunnable()
    {
      lock( this.SyncRoot )
      {
        return ( !m_disposed && ( this.CacheSize > 0 ) && ( m_centerOfGravity != null ) && !this.IsRunning );
      }
    }

    private void SetRunningOperation( JumpMoveAndFetchAsyncResult asyncResult )
    {
      lock( this.SyncRoot )
      {
        if( ( asyncResult != null ) && this.IsRunning )
          throw new InvalidOperationException();

        m_runningOperation = asyncResult;
      }
    }

    #endregion

    #region Buffer History Calculation

    private void RecordRequest( BufferRequestInfo request )
    {
      if( ( request != null ) && ( m_requestsHistory != null ) && !m_disposed )
      {
        BufferInfo bufferInfo = this.GetBufferInfo();
        if( bufferInfo != null )
        {
          lock( this.SyncRoot )
          {
            // Remove all request too many
            int historyLength = bufferInfo.RequestsHistoryLength;

            // The history is kept newest first, with the oldest entries dropped so that it never
            // exceeds RequestsHistoryLength. A length of zero or less still leaves one entry.
            while( ( m_requestsHistory.Count >= historyLength ) && ( m_requestsHistory.Count > 0 ) )
            {
              m_requestsHistory.RemoveLast();
            }

            m_requestsHistory.AddFirst( request );
          }
        }
      }
    }

    private class Watch
    {
      private bool m_running;
      private int m_startValue;

      internal void Start()
      {
        // A Watch measures one interval at a time; Start while running and Stop while stopped both
        // throw.
        if( m_running )
          throw new InvalidOperationException();

        m_running = true;
        m_startValue = Environment.TickCount;
      }

      internal TimeSpan Stop()
      {
        if( !m_running )
          throw new InvalidOperationException();

        int endValue = Environment.TickCount;
        m_running = false;

        long result;
        // Environment.TickCount is a signed int that wraps from int.MaxValue to int.MinValue, so a
        // smaller end value means one wrap occurred.
        if( endValue >= m_startValue )
        {
          result = endValue - m_startValue;
        }
        else
        {
          // TickCount wrapped past int.MaxValue between Start and Stop; the span is counted in
          // long so it cannot overflow. Example: start int.MaxValue - 10 and end int.MinValue + 5
          // give 10 + 5 = 15 ms.
          result = int.MaxValue - m_startValue + ( endValue - int.MinValue );
        }

        return TimeSpan.FromMilliseconds( result );
      }
    }

    #endregion

  }
}
