/*
 * Wraps an asynchronous child enumerator so that synchronous jump, move, fetch and stat requests
 * return at once. Each request is queued; if the child cannot finish it inline, the caller gets
 * placeholder items and results from the DataItemFactory. When the child's asynchronous call
 * completes, OperationCompleted reports which placeholders map to which real items and which must
 * be dropped, and queued operations that pointed at placeholders are rebased onto real data.
 * Before each dispatch the queue is compacted: unneeded moves are folded into later operations and
 * adjacent fetches are merged. An optional throttling delay defers processing to a DispatcherTimer
 * tick, and data source notifications are translated through the child and re-raised as data
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Threading;


namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Subclasses supply the current context. They can also override how placeholders are built, when
  /// one placeholder depends on another, whether fetching an item is worth a child call, and how a
  /// start position is rewritten before dispatch.
  /// </summary>
  internal abstract class ReactiveEnumerator<T> : SyncEnumerator<T>, IPendingRequests
  {
    /// <summary>
    /// Does the real work through its Begin/End pairs. Its DataChanged events are forwarded
    /// unchanged through OnChildDataChanged.
    /// </summary>
    private readonly IAsyncEnumerator<T> m_childEnumerator;
    /// <summary>
    /// Optional. When it is null, no source change notifications are translated or re-raised.
    /// </summary>
    private readonly INotifyDataSourceChanged m_dataSourceChanged;

    /// <summary>
    /// One-shot timer: the ProcessOperations tick handler stops it first, so IsEnabled means a
    /// deferred run is still waiting.
    /// </summary>
    private readonly DispatcherTimer m_processOperationTimer;
    /// <summary>
    /// True from just before a Begin call on the child until that call's completion resets it in a
    /// finally block. While it is true, new requests only join the queue.
    /// </summary>
    private bool m_isProcessingOperation;

		/// <summary>
		/// Set by Dispose. Completions, enqueues and event handlers check it, so callbacks arriving
		/// after disposal do nothing.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// May be null, in which case requests are processed with no delay.
		/// </summary>
		private readonly ThrottlingHandler m_throttlingHandler;

    /// <summary>
    /// Move and fetch requests in arrival order; the head is the one in flight.
    /// UpdateQueuedOperations and OptimizeMoveOperations replace the whole list, so the field is
    /// not readonly.
    /// </summary>
    private List<ReactiveOperationInfo<T>> m_operationsQueue = new List<ReactiveOperationInfo<T>>();
    /// <summary>
    /// Stat requests. ProcessOperations only serves these once m_operationsQueue is empty.
    /// </summary>
    private readonly List<StatOperationInfo> m_statQueries = new List<StatOperationInfo>();

    protected ReactiveEnumerator( IAsyncEnumerator<T> childEnumerator, DataItemFactory<T> dataItemFactory, INotifyDataSourceChanged dataSourceChanged, ThrottlingHandler throttlingHandler )
    {
      if( childEnumerator == null )
        throw new ArgumentNullException( "childEnumerator" );

      if( dataItemFactory == null )
        throw new ArgumentNullException( "dataItemFactory" );

      m_childEnumerator = childEnumerator;
      m_childEnumerator.DataChanged += new EventHandler<DataChangedEventArgs>( OnChildDataChanged );

      this.DataItemFactory = dataItemFactory;

      m_dataSourceChanged = dataSourceChanged;
      if( m_dataSourceChanged != null )
        m_dataSourceChanged.DataSourceChanged += new EventHandler<DataSourceChangedEventArgs>( OnDataSourceChanged );

			m_throttlingHandler = throttlingHandler;

      // No Interval is set here; HandleEnqueueOperation sets it from the throttling delay each
      // time it starts the timer.
      m_processOperationTimer = new DispatcherTimer();
      m_processOperationTimer.Tick += new EventHandler( ProcessOperations );
    }

    internal DataItemFactory<T> DataItemFactory
    {
      get;
      private set;
    }

    /// <summary>
    /// Called when each request is created, so a queued request keeps the context that was current
    /// when it was made.
    /// </summary>
    protected abstract DataSourceContext GetCurrentContext();

    internal event EventHandler<OperationCompletedEventArgs<T>> OperationCompleted;
    /// <summary>
    /// Reports that placeholder items handed out earlier now have real counterparts (replacements)
    /// or none (deletions).
    /// </summary>
    private void RaiseOperationCompleted( DataSourceContext context, JumpMoveAndFetchResult<T> operationResult, IList<Tuple<T, T>> replacements, IList<T> deletions )
    {
      if( this.OperationCompleted != null )
        this.OperationCompleted( this, new OperationCompletedEventArgs<T>( context, operationResult, replacements, deletions ) );
    }

    /// <summary>
    /// Stat counterpart: carries the placeholder results the caller received and the real results
    /// that replace them.
    /// </summary>
    private void RaiseOperationCompleted( StatParameters statParameters, StatResults dummyResults, StatResults realResults )
    {
      if( this.OperationCompleted != null )
        this.OperationCompleted( this, new OperationCompletedEventArgs<T>( statParameters, dummyResults, realResults ) );
    }

    public override CountResult Count( CountParameters parameters )
    {
      throw new NotSupportedException();
    }

    public override GroupCountResult GroupCount( CountParameters parameters )
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// If queue processing finishes the query inline, the caller gets the real results. Otherwise
    /// it gets dummy results, and storing them in DummyResults tells GetStatValueCompletion to
    /// raise OperationCompleted once the real values arrive.
    /// </summary>
    public override StatResults GetStatValues( StatParameters parameters )
    {
      StatOperationInfo statOperationInfo = new StatOperationInfo( parameters, this.GetCurrentContext() );

      StatResults statResults;
      if( this.EnqueueOperation( statOperationInfo ) )
      {
        statResults = statOperationInfo.RealResults;
      }
      else
      {
        statResults = this.DataItemFactory.CreateDummyStatResults( parameters );
        statOperationInfo.DummyResults = statResults;
      }

      return statResults;
    }

    public override bool JumpMoveAndFetch( JumpMoveAndFetchParameters parameters,
      out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
    {
      this.CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      // A request that starts at an edge and moves further past it never reaches the queue; the
      // method then reports failure.
      if( this.HandleOutOfBoundOperation( parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount ) )
        return false;

      ReactiveOperationInfo<T> operationInfo
        = new ReactiveOperationInfo<T>( parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ExpectedFetchCount, parameters.ApproximateMove, GetCurrentContext() );

      // True when queue processing completed inline, so operationInfo already holds the child's
      // real outcome.
      if( this.EnqueueOperation( operationInfo ) )
      {
        actualMoveCount = operationInfo.ActualMoveCount;
        fetchedItems = operationInfo.FetchedItems;
        endPosition = operationInfo.EndPosition;
        endPositionOffset = operationInfo.EndPositionOffset;
        totalCount = operationInfo.TotalCount;
      }
      else
      {
        // Placeholder path. The template may be default(T) when the position resolves through a
        // group navigation path.
        T templateItem = this.CreateDummyTemplate( operationInfo.Context, parameters.SourcePosition );
        // ActualMoveCount is not set yet here, so the caller is told the expected move happened.
        actualMoveCount = operationInfo.ActualMoveCount.GetValueOrDefault( parameters.ExpectedMoveCount );
        fetchedItems = this.CreateDummyItems( templateItem, parameters.ExpectedFetchCount );
        // A non-null FetchedItems is how MoveAndFetchCompletion later knows the caller holds
        // placeholders that need replacing.
        operationInfo.FetchedItems = fetchedItems;

        // The end position follows the last placeholder when something was fetched, or else
        // describes the source position plus the requested move.
        if( fetchedItems.Count > 0 )
        {
          endPosition = new DummyPosition<T>( fetchedItems.Last() );
        }
        else
        {
          endPosition = new DummyPosition<T>( parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ApproximateMove );
        }

        // Recorded so queued requests starting here can be matched by UpdateQueuedOperations and
        // chained by OptimizeFetchOperations. endPositionOffset and totalCount keep the nulls
        // assigned by HandleOutOfBoundOperation.
        operationInfo.EndPosition = endPosition;
      }

      return operationInfo.Result;
    }

    /// <summary>
    /// Detects a move that goes nowhere. For example, a position that is BeforeFirst with a move of
    /// -2 yields no move, no items, an offset of 0 from BeforeFirst and a true return. A move of 0
    /// at either edge also counts.
    /// </summary>
    private bool HandleOutOfBoundOperation( JumpMoveAndFetchParameters parameters, 
      out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
    {
      SourcePosition position = parameters.SourcePosition;
      long moveCount = parameters.ExpectedMoveCount;

      if( ( moveCount <= 0 && position.IsBeforeFirst ) ||
        ( moveCount >= 0 && position.IsAfterLast ) )
      {
        actualMoveCount = 0L;
        fetchedItems = null;
        endPosition = position;
        totalCount = null;

        ReferencePoint referencePoint = position.IsBeforeFirst ? ReferencePoint.BeforeFirst : ReferencePoint.AfterLast;
        endPositionOffset = new RelativeOffset( 0L, referencePoint );

        return true;
      }

      // These nulls only satisfy the out parameters; JumpMoveAndFetch overwrites every one of
      // them.
      actualMoveCount = null;
      fetchedItems = null;
      endPosition = null;
      endPositionOffset = null;
      totalCount = null;

      return false;
    }

    private bool ProcessOperation( StatOperationInfo statOperationInfo )
    {
      IAsyncResult asyncResult;

      try
      {
        // Set before Begin so any request arriving meanwhile is only queued. It is reset here if
        // Begin throws, and otherwise by GetStatValueCompletion.
        m_isProcessingOperation = true;
        asyncResult = m_childEnumerator.BeginGetStatValues( statOperationInfo.Parameters, GetStatValueCallback, statOperationInfo );
      }
      catch( Exception )
      {
        m_isProcessingOperation = false;
        throw;
      }

      // A synchronous completion is finished here because GetStatValueCallback ignores those, so
      // each completion runs exactly once.
      if( asyncResult.IsCompleted && asyncResult.CompletedSynchronously )
      {
        this.GetStatValueCompletion( asyncResult );
      }

      // A false return leaves the query at the head of m_statQueries; the asynchronous callback
      // removes it later.
      return asyncResult.IsCompleted;
    }

    private bool ProcessOperation( ReactiveOperationInfo<T> operationInfo )
    {
      if( operationInfo == null )
        throw new ArgumentNullException( "operationInfo" );

      SourcePosition originalSourcePosition = operationInfo.SourcePosition;

      SourcePosition realPosition;
      T basedItem;
      long numberOfMove;
      bool isApproximate;
      Func<T, SourcePosition> groupItemNavigationPath;
      // For a relative position the based item must be real by now, because UpdateQueuedOperations
      // rebases requests off placeholders. Finding a dummy means the queue state is inconsistent.
      if( DataUtils.ResolvePosition( originalSourcePosition, true, out realPosition, out basedItem, out numberOfMove, out isApproximate, out groupItemNavigationPath ) )
      {
        if( this.DataItemFactory.IsDummy( basedItem ) )
          throw new DataInternalException();

        // A relative position with no inner position starts at the based item itself.
        if( realPosition == null )
          realPosition = new ItemPosition( basedItem );
      }

      SourcePosition newPosition = this.GetNewSourcePosition( operationInfo.Context, realPosition );
      
      operationInfo.SourcePosition = newPosition;

      // The move carried inside the resolved position is folded into the request. For example, a
      // position two items after X, combined with an expected move of 3, becomes a start at X with
      // a move of 5.
      operationInfo.ExpectedMoveCount += numberOfMove;
      operationInfo.ApproximateMove |= isApproximate;

      IAsyncResult asyncResult;
      try
      {
        this.m_isProcessingOperation = true;
        asyncResult = this.m_childEnumerator.BeginJumpMoveAndFetch( operationInfo.GetParameters(), MoveAndFetchCallback, operationInfo );
      }
      catch( Exception )
      {
        this.m_isProcessingOperation = false;
        throw;
      }

      // Same pattern as the stat overload: inline completion is handled here, and
      // MoveAndFetchCallback skips it.
      if( asyncResult.IsCompleted && asyncResult.CompletedSynchronously )
      {
        this.MoveAndFetchCompletion( asyncResult );
      }

      return asyncResult.IsCompleted;
    }

    /// <summary>
    /// Runs only for truly asynchronous completions. It then removes the finished head of
    /// m_statQueries and continues processing.
    /// </summary>
    private void GetStatValueCallback( IAsyncResult asyncResult )
    {
      if( asyncResult.CompletedSynchronously )
        return;

      this.GetStatValueCompletion( asyncResult );

      this.DequeueOperation( true );
    }

    /// <summary>
    /// Asynchronous counterpart for move and fetch; it removes the head of m_operationsQueue once
    /// the results are applied.
    /// </summary>
    private void MoveAndFetchCallback( IAsyncResult asyncResult )
    {
      if( asyncResult.IsCompleted && asyncResult.CompletedSynchronously )
        return;

      this.MoveAndFetchCompletion( asyncResult );

      this.DequeueOperation( false );
    }

    /// <summary>
    /// Stores the real results even if disposal has happened, but raises the event only when the
    /// caller was given dummy results. The processing flag is always cleared.
    /// </summary>
    private void GetStatValueCompletion( IAsyncResult asyncResult )
    {
      StatOperationInfo statOperationInfo = (StatOperationInfo)asyncResult.AsyncState;

      try
      {
        statOperationInfo.RealResults = m_childEnumerator.EndGetStatValues( asyncResult );

				if( m_disposed )
					return;

        if( statOperationInfo.DummyResults != null )
        {
          this.RaiseOperationCompleted( statOperationInfo.InitialParameters, statOperationInfo.DummyResults, statOperationInfo.RealResults );
        }
      }
      finally
      {
        m_isProcessingOperation = false;
      }
    }

    /// <summary>
    /// Applies a move and fetch outcome. On the inline path it only fills operationInfo for
    /// JumpMoveAndFetch to read. On the placeholder path it pairs placeholders with real items,
    /// rebases queued requests and raises OperationCompleted.
    /// </summary>
    private void MoveAndFetchCompletion( IAsyncResult asyncResult )
    {
			if( m_disposed )
				return;

      JumpMoveAndFetchResult<T> jumpMoveAndFetchResult = null;
      ReactiveOperationInfo<T> operationInfo = (ReactiveOperationInfo<T>)asyncResult.AsyncState;
      List<Tuple<T, T>> replacements = new List<Tuple<T, T>>();
      List<T> deletions = new List<T>();

      try
      {
        jumpMoveAndFetchResult = m_childEnumerator.EndJumpMoveAndFetch( (JumpMoveAndFetchAsyncResult)asyncResult );

        // Null FetchedItems means JumpMoveAndFetch has not handed out placeholders, so the real
        // items are simply stored.
        bool fetchedItemsHaveBeenRetrieved = ( operationInfo.FetchedItems == null );
        if( fetchedItemsHaveBeenRetrieved )
          operationInfo.FetchedItems = jumpMoveAndFetchResult.FetchedItems;
        else
        {
          // Placeholders pair with real items by index. For example, 5 dummies and 3 real items
          // give 3 replacements, and dummies 3 and 4 become deletions.
          List<T> dummyItems = operationInfo.FetchedItems.ToList();
          List<T> realItems = ( jumpMoveAndFetchResult.FetchedItems != null ) ? jumpMoveAndFetchResult.FetchedItems.ToList() : new List<T>( 0 );
          DummyPosition<T> dummyPosition = (DummyPosition<T>)operationInfo.EndPosition;
          // Lets anything still holding the dummy end position reach the real position.
          dummyPosition.RealPosition = jumpMoveAndFetchResult.EndPositionObject;

          for( int i = 0 ; i < realItems.Count ; i++ )
          {
            replacements.Add( new Tuple<T, T>( dummyItems[ i ], realItems[ i ] ) );
          }

          deletions.AddRange( dummyItems.GetRange( realItems.Count, dummyItems.Count - realItems.Count ) );

          // May append further deletions for queued requests based on deleted placeholders. The
          // same list is then passed to OperationCompleted, so those deletions are reported too.
          this.UpdateQueuedOperations( dummyItems, realItems, dummyPosition, jumpMoveAndFetchResult.EndPositionObject, deletions );
        }

        // Overwrites the placeholder end position with the real one.
        operationInfo.EndPosition = jumpMoveAndFetchResult.EndPositionObject;
        operationInfo.ActualMoveCount = jumpMoveAndFetchResult.ActualMoveCount;
        operationInfo.Result = jumpMoveAndFetchResult.Result;
        operationInfo.EndPositionOffset = jumpMoveAndFetchResult.EndPositionOffset;
        operationInfo.TotalCount = jumpMoveAndFetchResult.TotalCount;

        if( fetchedItemsHaveBeenRetrieved == false )
          this.RaiseOperationCompleted( operationInfo.Context, jumpMoveAndFetchResult, replacements, deletions );
      }
      finally
      {
        m_isProcessingOperation = false;
      }
    }

    /// <summary>
    /// The four group methods share one pattern. After disposal they do nothing and return false or
    /// default(T); a null context means the current one.
    /// </summary>
    public override bool ExpandGroups( DataSourceContext context )
    {
      IDataEnumerator<T> dataEnumerator = m_childEnumerator;
      if( m_disposed || dataEnumerator == null )
        return false;

      if( context == null )
        context = this.GetCurrentContext();

      return dataEnumerator.ExpandGroups( context );
    }

    /// <summary>
    /// Returns default(T) after disposal; otherwise the child decides the result for the given
    /// group.
    /// </summary>
    public override T ExpandGroup( DataSourceContext context, T group )
    {
      IDataEnumerator<T> dataEnumerator = m_childEnumerator;
      if( m_disposed || dataEnumerator == null )
        return default( T );

      if( context == null )
        context = this.GetCurrentContext();

      return dataEnumerator.ExpandGroup( context, group );
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      IDataEnumerator<T> dataEnumerator = m_childEnumerator;
      if( m_disposed || dataEnumerator == null )
        return false;

      if( context == null )
        context = this.GetCurrentContext();

      return dataEnumerator.CollapseGroups( context );
    }

    public override T CollapseGroup( DataSourceContext context, T group )
    {
      IDataEnumerator<T> dataEnumerator = m_childEnumerator;
      if( m_disposed || dataEnumerator == null )
        return default( T );

      if( context == null )
        context = this.GetCurrentContext();

      return dataEnumerator.CollapseGroup( context, group );
    }

    /// <summary>
    /// Default placeholder is a factory instance based on the template; subclasses may override.
    /// </summary>
    protected virtual T CreateDummyItem( T templateItem )
    {
      return this.DataItemFactory.CreateInstance( templateItem );
    }

    /// <summary>
    /// Picks the item that placeholders copy from: the item the position is based on, or default(T)
    /// when the position uses a group navigation path.
    /// </summary>
    protected virtual T CreateDummyTemplate( DataSourceContext context, SourcePosition sourcePosition )
    {
      T basedItem;
      SourcePosition innerPosition;
      long numberOfMove;
      bool isApproximate;
      Func<T, SourcePosition> groupItemNavigationPath;
      DataUtils.ResolvePosition( sourcePosition, true, out innerPosition, out basedItem, out numberOfMove, out isApproximate, out groupItemNavigationPath );

      if( groupItemNavigationPath != null )
        return default( T );

      return basedItem;
    }

    /// <summary>
    /// Decides whether a placeholder stands on another one. By default only an item equal to the
    /// other counts, and both UpdateQueuedOperations and OptimizeMoveOperations rely on it.
    /// </summary>
    protected virtual bool DummyDependOn( T doesThisDummy, T dependOnThisOne )
    {
      return Object.Equals( doesThisDummy, dependOnThisOne );
    }

    /// <summary>
    /// Returning false for every fetched item lets OptimizeMoveOperations drop a request that no
    /// later request needs.
    /// </summary>
    protected virtual bool ShouldPerformFetch( T item )
    {
      return true;
    }

    /// <summary>
    /// Hook applied just before dispatch; by default the position passes through unchanged.
    /// </summary>
    protected virtual SourcePosition GetNewSourcePosition( DataSourceContext context, SourcePosition position )
    {
      return position;
    }

		/// <summary>
		/// Clears both queues and the processing flag, then unhooks and disposes the child. Event
		/// subscribers are dropped so completions still in flight raise nothing.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			m_disposed = true;
			m_isProcessingOperation = false;

			m_operationsQueue.Clear();
			m_statQueries.Clear();

      m_childEnumerator.DataChanged -= OnChildDataChanged;
      m_childEnumerator.Dispose();

			if( m_dataSourceChanged != null )
				m_dataSourceChanged.DataSourceChanged -= OnDataSourceChanged;

			this.OperationCompleted = null;
			this.HasPendingRequestsChanged = null;

			base.Dispose( disposing );
		}

    /// <summary>
    /// Builds |expectedFetchCount| placeholders, so a fetch count of -3 gives three items. A count
    /// of 0 gives an empty list.
    /// </summary>
    private ICollection<T> CreateDummyItems( T templateItem, int expectedFetchCount )
    {
      int absExpectedFetchCount = Math.Abs( expectedFetchCount );
      List<T> dummyItems = new List<T>( absExpectedFetchCount );

      for( int i = 0 ; i < absExpectedFetchCount ; i++ )
      {
        T currentItem = this.CreateDummyItem( templateItem );
        // Every placeholder after the first is built from the first placeholder rather than from
        // the original template.
        if( i == 0 )
          templateItem = currentItem;

        dummyItems.Add( currentItem );
      }

      return dummyItems;
    }

    /// <summary>
    /// Rewrites the queued requests after a placeholder fetch resolves. The list is rebuilt, and
    /// requests based on deleted placeholders are dropped.
    /// </summary>
    private void UpdateQueuedOperations( List<T> dummyItems, List<T> realItems, DummyPosition<T> dummyPosition, SourcePosition realPosition, List<T> deletions )
    {
      if( dummyItems == null )
        throw new ArgumentNullException( "dummyItems" );

      if( deletions == null )
        throw new ArgumentNullException( "deletions" );

      if( realItems == null )
        realItems = new List<T>( 0 );

      List<ReactiveOperationInfo<T>> newOperationsQueue = new List<ReactiveOperationInfo<T>>();

      for( int i = 0 ; i < this.m_operationsQueue.Count ; i++ )
      {
        bool hasTobeRemoved = false;
        ReactiveOperationInfo<T> operationInfo = this.m_operationsQueue[ i ];

        // A request that starts exactly where the finished request ended is pointed at the real
        // end position.
        if( this.AreEquivalent( operationInfo.SourcePosition, dummyPosition, false ) )
        {
          operationInfo.SourcePosition = realPosition;
        }
        else
        {
          T basedItem;
          long numberOfMovement;
          SourcePosition innerPosition;
          bool isApproximateMove;
          Func<T, SourcePosition> groupItemNavigationPath;
          if( DataUtils.ResolvePosition( operationInfo.SourcePosition, true, out innerPosition, out basedItem, out numberOfMovement, out isApproximateMove, out groupItemNavigationPath ) )
          {
            // Cascade: if a request depends on a deleted placeholder, it is dropped, and its own
            // placeholders join deletions. Later requests in the loop then see them.
            if( deletions.Any( deleted => DummyDependOn( basedItem, deleted ) ) )
            {
              hasTobeRemoved = true;

              if( operationInfo.FetchedItems != null )
                deletions.AddRange( operationInfo.FetchedItems );
            }
            else
            {
              // Finds the first placeholder this request's based item depends on; its index
              // selects the matching real item.
              int linkedItemIndex = -1;
              for( int j = 0 ; j < dummyItems.Count ; j++ )
              {
                if( this.DummyDependOn( basedItem, dummyItems[ j ] ) )
                {
                  linkedItemIndex = j;
                  break;
                }
              }

              // A placeholder past the end of the real items has no counterpart, so the request is
              // left unchanged.
              if( ( linkedItemIndex > -1 ) && ( linkedItemIndex < realItems.Count ) )
              {
                // The request is rebuilt on the real item in one of three forms: through its group
                // navigation path, directly at the item when there is no move, or at an offset
                // from the item.
                if( groupItemNavigationPath != null )
                {
                  innerPosition = groupItemNavigationPath( realItems[ linkedItemIndex ] );
                  operationInfo.SourcePosition = new DummyPosition<T>( innerPosition, numberOfMovement, isApproximateMove );
                }
                else if( numberOfMovement == 0 )
                {
                  operationInfo.SourcePosition = new ItemPosition( realItems[ linkedItemIndex ] );
                }
                else
                {
                  operationInfo.SourcePosition = new DummyPosition<T>( realItems[ linkedItemIndex ], numberOfMovement, isApproximateMove );
                }
              }
            }
          }
        }

        if( hasTobeRemoved == false )
          newOperationsQueue.Add( operationInfo );
      }

      this.m_operationsQueue = newOperationsQueue;
    }

    /// <summary>
    /// False for null or empty input; otherwise true as soon as one item wants fetching.
    /// </summary>
    private bool ShouldPerformFetches( ICollection<T> items )
    {
      if( ( items == null ) || ( items.Count <= 0 ) )
        return false;

      foreach( T item in items )
      {
        if( this.ShouldPerformFetch( item ) )
          return true;
      }

      return false;
    }

    /// <summary>
    /// Timer tick. The timer is stopped first so each scheduled run happens once; after disposal
    /// the handler unsubscribes itself.
    /// </summary>
    private void ProcessOperations( object sender, EventArgs e )
    {
      var timer = (DispatcherTimer)sender;
      timer.Stop();

      if( m_disposed == false )
      {
        // A child call is still outstanding; its callback resumes processing through
        // DequeueOperation.
        if( m_isProcessingOperation )
          return;

        this.ProcessOperations();

        // Work left after this run is announced to HasPendingRequestsChanged listeners.
        if( this.IsQueueEmpty == false )
        {
          this.RaiseHasPendingRequestsChanged();
        }
      }
      else
      {
        timer.Tick -= ProcessOperations;
      }
    }

    /// <summary>
    /// Compacts the queue, then dispatches head requests, move and fetch first and stats after,
    /// until the queue empties or a child call stays pending. It returns whether the last
    /// dispatched request completed inline.
    /// </summary>
    private bool ProcessOperations()
    {
      bool result = false;

      while( true )
      {
        this.OptimizeOperationsQueue();

        if( this.IsQueueEmpty )
          break;

        if( this.m_operationsQueue.Count > 0 )
        {
          result = this.ProcessOperation( this.m_operationsQueue[ 0 ] );

          if( result == false )
            break;

          // The head is removed only after inline completion; a pending head stays queued until
          // its callback removes it.
          this.m_operationsQueue.RemoveAt( 0 );
        }
        else
        {
          result = this.ProcessOperation( this.m_statQueries[ 0 ] );

          if( result == false )
            break;

          this.m_statQueries.RemoveAt( 0 );
        }
      }

      return result;
    }

    /// <summary>
    /// After disposal nothing is queued, and the caller falls back to dummy results.
    /// </summary>
    private bool EnqueueOperation( StatOperationInfo statOperationInfo )
    {
      if( m_disposed )
        return false;

      this.m_statQueries.Add( statOperationInfo );

      return this.HandleEnqueueOperation();
    }

    private bool EnqueueOperation( ReactiveOperationInfo<T> operationInfo )
    {
			if ( m_disposed )
				return false;

      this.m_operationsQueue.Add( operationInfo );

      return this.HandleEnqueueOperation();
    }

    /// <summary>
    /// Processes the queue now, schedules it on the timer, or leaves it for the running call. It
    /// returns true only if processing ran now and ended with an inline completion.
    /// </summary>
    private bool HandleEnqueueOperation()
    {  
      // Either a child call is outstanding or a timed run is waiting; both will reach this request
      // later.
      if( m_isProcessingOperation || m_processOperationTimer.IsEnabled )
        return false;

      TimeSpan delay = ( m_throttlingHandler != null ) ? m_throttlingHandler.RequestExecutionDelay : TimeSpan.Zero;

      bool result = false;

      // A delay under one millisecond counts as no delay.
      if( delay.TotalMilliseconds < 1 )
      {
        result = this.ProcessOperations();

        // A count of one after processing means the queue went from empty to holding unfinished
        // work, so listeners are told requests are pending.
        if( QueueCount == 1 )
          this.RaiseHasPendingRequestsChanged();
      }
      else
      {
        m_processOperationTimer.Interval = delay;
        m_processOperationTimer.Start();
      }

      return result;
    }

    /// <summary>
    /// Removes the request whose asynchronous call just completed, which is always the head, then
    /// keeps processing. Listeners hear once the queue drains.
    /// </summary>
    private void DequeueOperation( bool statOperation )
    {
      if( m_disposed )
        return;

      if( statOperation )
      {
        this.m_statQueries.RemoveAt( 0 );
      }
      else
      {
        this.m_operationsQueue.RemoveAt( 0 );
      }

      this.ProcessOperations();

      if( this.IsQueueEmpty )
        this.RaiseHasPendingRequestsChanged();
    }

    private int GetQueueCount()
    {
      return this.m_operationsQueue.Count + this.m_statQueries.Count;
    }
    private int QueueCount
    {
      get 
      { 
        return this.GetQueueCount(); 
      }
    }

    /// <summary>
    /// With a single request there is nothing to fold or merge.
    /// </summary>
    private void OptimizeOperationsQueue()
    {
      if( this.m_operationsQueue.Count <= 1 )
        return;

      this.OptimizeMoveOperations();

      this.OptimizeFetchOperations();
    }

    /// <summary>
    /// Two positions match when they are equal, or when they resolve to the same relative form.
    /// That means the same based item or inner position, move count and navigation path.
    /// considerRealPosition is passed to ResolvePosition for both.
    /// </summary>
    protected bool AreEquivalent( SourcePosition first, SourcePosition second, bool considerRealPosition )
    {
      if( Object.Equals( first, second ) )
        return true;

      if( ( first == null ) || ( second == null ) )
        return false;

      long firstNumberOfMove = 0;
      long secondNumberOfMove = 0;
      bool firstIsApproximate;
      bool secondIsApproximate;
      T firstBasedItem;
      T secondBasedItem;
      SourcePosition firstInnerPosition = first;
      SourcePosition secondInnerPosition = second;
      Func<T, SourcePosition> firstGroupItemNavigationPath;
      Func<T, SourcePosition> secondGroupItemNavigationPath;
      bool firstIsRelative = DataUtils.ResolvePosition( first, considerRealPosition, out firstInnerPosition, out firstBasedItem, out firstNumberOfMove, out firstIsApproximate, out firstGroupItemNavigationPath );
      bool secondIsRelative = DataUtils.ResolvePosition( second, considerRealPosition, out secondInnerPosition, out secondBasedItem, out secondNumberOfMove, out secondIsApproximate, out secondGroupItemNavigationPath );

      if( firstIsRelative != secondIsRelative )
        return false;

      if( firstNumberOfMove != secondNumberOfMove )
        return false;

      // The approximation flag matters only when there is a move; two zero-move positions match
      // regardless of it.
      if( firstNumberOfMove != 0 )
      {
        if( firstIsApproximate != secondIsApproximate )
          return false;
      }

      if( !Object.Equals( firstGroupItemNavigationPath, secondGroupItemNavigationPath ) )
        return false;

      return firstIsRelative
        ? Object.Equals( firstBasedItem, secondBasedItem )
        : Object.Equals( firstInnerPosition, secondInnerPosition );
    }

    /// <summary>
    /// A request needs a child call only if it fetches and at least one of its fetched items passes
    /// ShouldPerformFetch.
    /// </summary>
    private bool IsNeededOperation( ReactiveOperationInfo<T> operation )
    {
      if( operation == null )
        throw new ArgumentNullException( "operation" );

      return ( operation.ExpectedFetchCount != 0 ) && this.ShouldPerformFetches( operation.FetchedItems );
    }

    /// <summary>
    /// Walks the queue backwards, dropping requests no later request needs. Requests that depend on
    /// a dropped request are re-expressed relative to where it started. Afterwards every recorded
    /// dependency must have been resolved.
    /// </summary>
    private void OptimizeMoveOperations()
    {
      if( this.m_operationsQueue.Count < 2 )
        return;

      DependenceInformation<T> dependenceInformation = new DependenceInformation<T>();
      List<ReactiveOperationInfo<T>> newQueue = new List<ReactiveOperationInfo<T>>();

      // Begin with the last operation info (reverse order).
      for( int currentIndex = this.m_operationsQueue.Count - 1 ; currentIndex >= 0 ; currentIndex-- )
      {
        ReactiveOperationInfo<T> operation = this.m_operationsQueue[ currentIndex ];
        List<T> fetchedItems = operation.FetchedItems.ToList();

        // The newest request is always kept, since its caller is waiting on it.
        bool isNeededOperation = ( currentIndex == ( this.m_operationsQueue.Count - 1 ) ) || this.IsNeededOperation( operation );

        SourcePosition sourcePosition;
        T basedItem;
        long numberOfMovement;
        bool isApproximateMove;
        Func<T, SourcePosition> groupItemNavigationPath;
        bool hasLinkedPosition = DataUtils.ResolvePosition( operation.SourcePosition, true, out sourcePosition, out basedItem, out numberOfMovement, out isApproximateMove, out groupItemNavigationPath );
        bool basedItemIsDummy = hasLinkedPosition && this.DataItemFactory.IsDummy( basedItem );
        bool hasGroupItemNavigationPath = ( groupItemNavigationPath != null );

        // A request that is otherwise unneeded is kept if a kept later request has a hard
        // dependence on one of its fetched placeholders.
        for( int i = 0 ; ( isNeededOperation == false ) && ( i < fetchedItems.Count ) ; i++ )
        {
          T currentItem = fetchedItems[ i ];

          var dummyDependenceChecker = new DummyDependenceChecker<T>( this.DummyDependOn );
          if( dependenceInformation.HaveHardDependenceOn( currentItem, dummyDependenceChecker ) )
            isNeededOperation = true;
        }

        if( isNeededOperation )
        {
          newQueue.Add( operation );

          // A kept request based on a placeholder is registered, so the earlier request that
          // fetched that placeholder can resolve it.
          if( basedItemIsDummy )
            dependenceInformation.AddDependent( basedItem, currentIndex, numberOfMovement, isApproximateMove, hasGroupItemNavigationPath );
        }

        for( int i = 0 ; i < fetchedItems.Count ; i++ )
        {
          T currentItem = fetchedItems[ i ];
          // Offset of the item inside this request's fetch: with a fetch of -3, item 2 sits at -2.
          long currentItemOffset = i * DataUtils.GetUnit( operation.ExpectedFetchCount );

          IList<DependentOperationInfo<T>> dependentsOperationInfo = new List<DependentOperationInfo<T>>();
          var dummyDependenceChecker = new DummyDependenceChecker<T>( this.DummyDependOn );
          dependenceInformation.RemoveDependentOperations( currentItem, dummyDependenceChecker, dependentsOperationInfo, null );

          foreach( DependentOperationInfo<T> dependentInfo in dependentsOperationInfo )
          {
            // This request stays, so its dependents are re-anchored on the placeholder itself, and
            // only when their current position differs.
            if( isNeededOperation )
            {
              ReactiveOperationInfo<T> dependentOperation = this.m_operationsQueue[ dependentInfo.Index ];

              T innerBasedItem;
              long innerNumberOfMove;
              bool innerIsApproximateMove;
              SourcePosition innerSourcePosition;
              Func<T, SourcePosition> innerGroupItemNavigationPath;
              DataUtils.ResolvePosition( dependentOperation.SourcePosition, true, out innerSourcePosition, out innerBasedItem, out innerNumberOfMove, out innerIsApproximateMove, out innerGroupItemNavigationPath );

              if( ( dependentInfo.Offset != innerNumberOfMove ) ||
                ( dependentInfo.ApproximateOffset != innerIsApproximateMove ) ||
                !Object.Equals( currentItem, innerBasedItem ) )
              {
                dependentOperation.SourcePosition = new DummyPosition<T>( currentItem, dependentInfo.Offset, dependentInfo.ApproximateOffset );
              }
            }
            else
            {
              // This request is dropped, so the dependent's offset grows by the item's place in
              // the fetch and this request's moves. For example, an offset of 1 on item 2 of a
              // forward fetch after a move of 2 adds 5.
              bool dependentIsApproximate = false;
              if( dependentInfo.Offset != 0L )
                dependentIsApproximate = dependentInfo.ApproximateOffset;
              if( operation.ExpectedMoveCount != 0L )
                dependentIsApproximate = dependentIsApproximate || operation.ApproximateMove;

              if( basedItemIsDummy )
              {
                dependentIsApproximate |= isApproximateMove;
                // The dependency is passed on to the earlier request that fetched this request's
                // based placeholder.
                dependenceInformation.AddDependent( basedItem, dependentInfo.Index, dependentInfo.Offset + currentItemOffset + numberOfMovement + operation.ExpectedMoveCount, dependentIsApproximate, false );
              }
              else
              {
                ReactiveOperationInfo<T> dependentOperation = this.m_operationsQueue[ dependentInfo.Index ];
                // A real start position lets the dependent start there directly, with the combined
                // offset added to its own move.
                dependentOperation.SourcePosition = operation.SourcePosition;
                dependentOperation.ExpectedMoveCount += dependentInfo.Offset + currentItemOffset + operation.ExpectedMoveCount;

                if( dependentIsApproximate )
                  dependentOperation.ApproximateMove = true;
              }
            }
          }
        }
      }

      // Requests were collected newest first; reversing restores queue order.
      newQueue.Reverse();
      this.m_operationsQueue = newQueue;

      // A leftover dependency means some placeholder was never found among earlier fetches.
      if( !dependenceInformation.IsEmpty )
        throw new DataInternalException();
    }

    /// <summary>
    /// Merges a leading chain of requests, each starting where the previous one ended in the same
    /// context, into one fetch plus an optional trailing move. Positions are counted from the first
    /// request's start.
    /// </summary>
    private void OptimizeFetchOperations()
    {
      bool hasFetch = false;
      int fetchUnit = 1;
      bool isApproximate = false;
      // Start and end of the merged fetch range in the fetch direction, so for a backward fetch
      // the end is the smaller number.
      long negativeFetch = 0L;
      long positiveFetch = 0L;
      // Running position reached after the last absorbed request.
      long moveAndFetch = 0L;

      List<T> fetchedItems = new List<T>();
      bool hasToBeExecutedOneMoreTime = true;
      SourcePosition firstSourcePosition = null;
      SourcePosition lastEndPosition = null;
      ReactiveOperationInfo<T> lastOperationInfo = null;
      DataSourceContext context = null;

      while( hasToBeExecutedOneMoreTime && ( this.m_operationsQueue.Count > 0 ) )
      {
        hasToBeExecutedOneMoreTime = false;
        ReactiveOperationInfo<T> operation = this.m_operationsQueue[ 0 ];

        // The chain breaks when a request does not start at the previous end position or uses
        // another context.
        if( ( lastOperationInfo != null )
          && ( !this.AreEquivalent( lastOperationInfo.EndPosition, operation.SourcePosition, false )
            || !Object.Equals( lastOperationInfo.Context, operation.Context ) ) )
        {
          break;
        }

        if( firstSourcePosition == null )
          firstSourcePosition = operation.SourcePosition;

        if( context == null )
          context = operation.Context;

        long currentOffset = operation.ExpectedMoveCount;
        int localOffset = 0;

        // An approximate move after a fetch cannot be merged, since the merged offsets would no
        // longer be exact.
        hasToBeExecutedOneMoreTime = ( currentOffset == 0 ) || !hasFetch || !operation.ApproximateMove;

        if( hasToBeExecutedOneMoreTime && ( operation.ExpectedFetchCount != 0 ) )
        {
          hasToBeExecutedOneMoreTime = false;

          // For a fetch of 3 forward, the unit is 1 and localOffset is 2, the distance from the
          // first to the last fetched item.
          int currentFetchUnit = DataUtils.GetUnit( operation.ExpectedFetchCount );
          localOffset = operation.ExpectedFetchCount - currentFetchUnit;

          if( !hasFetch )
          {
            hasFetch = true;
            fetchUnit = currentFetchUnit;
            fetchedItems.AddRange( operation.FetchedItems );
            negativeFetch = moveAndFetch + currentOffset;
            positiveFetch = negativeFetch + localOffset;
            hasToBeExecutedOneMoreTime = true;
          }
          else
          {
            long realLocation = moveAndFetch + currentOffset;
            long lastLocation = realLocation + localOffset;

            // Same direction. The fetch is appended if it starts right after the range end, or
            // prepended if it ends right before the range start. Example: a fetch of +3 spans 0 to
            // 2; a next fetch of +2 after a move of 1 starts at 3, making the range 0 to 4.
            if( currentFetchUnit == fetchUnit )
            {
              if( realLocation == ( positiveFetch + fetchUnit ) )
              {
                fetchedItems.AddRange( operation.FetchedItems );
                positiveFetch = lastLocation;
                hasToBeExecutedOneMoreTime = true;
              }
              else if( lastLocation == ( negativeFetch - fetchUnit ) )
              {
                fetchedItems.InsertRange( 0, operation.FetchedItems );
                negativeFetch = realLocation;
                hasToBeExecutedOneMoreTime = true;
              }
            }
            else
            {
              if( realLocation == ( negativeFetch - fetchUnit ) )
              {
                fetchedItems.InsertRange( 0, operation.FetchedItems.Reverse() );
                negativeFetch = lastLocation;
                hasToBeExecutedOneMoreTime = true;
              }
              else if( lastLocation == ( positiveFetch + fetchUnit ) )
              {
                fetchedItems.AddRange( operation.FetchedItems.Reverse() );
                positiveFetch = realLocation;
                hasToBeExecutedOneMoreTime = true;
              }
            }
          }
        }

        // Only absorbed requests leave the queue and advance the running position; a request that
        // fails to join stays at the head.
        if( hasToBeExecutedOneMoreTime )
        {
          if( currentOffset != 0 )
          {
            moveAndFetch += currentOffset;
            isApproximate |= operation.ApproximateMove;
          }

          moveAndFetch += localOffset;
          lastEndPosition = operation.EndPosition;

          this.m_operationsQueue.RemoveAt( 0 );
        }

        lastOperationInfo = operation;
      }

      if( hasFetch )
      {
        // The fetch count is the range length in units. For the range 0 to 4 with unit 1 it is 5;
        // for a backward range 0 to -2 it is -3.
        var operation = new ReactiveOperationInfo<T>( firstSourcePosition, negativeFetch, ( Convert.ToInt32( positiveFetch - negativeFetch ) + fetchUnit ), isApproximate, context );
        operation.FetchedItems = fetchedItems;
        operation.EndPosition = new DummyPosition<T>( fetchedItems.Last() );

        this.m_operationsQueue.Insert( 0, operation );

        // Any distance the chain moved past the merged fetch's end becomes a separate approximate
        // move placed right after it.
        long finalOffset = moveAndFetch - positiveFetch;
        if( finalOffset != 0 )
        {
          var finalOperation = new ReactiveOperationInfo<T>( operation.EndPosition, finalOffset, 0, true, context );
          finalOperation.FetchedItems = new List<T>();
          finalOperation.EndPosition = lastEndPosition;

          this.m_operationsQueue.Insert( 1, finalOperation );
        }
      }
      else if( moveAndFetch != 0 )
      {
        var operation = new ReactiveOperationInfo<T>( firstSourcePosition, moveAndFetch, 0, isApproximate, context );
        operation.FetchedItems = new List<T>();
        operation.EndPosition = lastEndPosition;

        this.m_operationsQueue.Insert( 0, operation );
      }
    }

    private void OnChildDataChanged( object sender, DataChangedEventArgs e )
    {
      this.RaiseDataChanged( e );
    }

    private void OnDataSourceChanged( object sender, DataSourceChangedEventArgs e )
    {
      if( m_disposed == false )
      {
        // The child translates each source notification for the current context, and it may yield
        // several events or none.
        foreach( DataSourceChangedEventArgs args in m_childEnumerator.TransformDataSourceChangedEventArgs( GetCurrentContext(), e ) )
        {
          OnDataChanged( args );
        }
      }
    }

    private void OnDataChanged( DataSourceChangedEventArgs e )
    {
      if( ( m_disposed == true ) || ( e == null ) )
        return;

      if( e.Action == DataSourceChangedAction.Add )
      {
        foreach( T item in e.NewItems.Cast<T>() )
          this.RaiseDataAdd( item );

        return;
      }
      else if( e.Action == DataSourceChangedAction.Remove )
      {
        foreach( T item in e.OldItems.Cast<T>() )
          this.RaiseDataRemoved( item, null, null );

        return;
      }
      else if( e.Action == DataSourceChangedAction.Replace )
      {
        // Replacements pair old and new items by index, so the two lists must match in length.
        if( e.NewItems.Count != e.OldItems.Count )
          throw new ArgumentException( "The new item count is different than the old item count.", "e" );

        int itemCount = e.NewItems.Count;
        for( int i = 0 ; i < itemCount ; i++ )
        {
          T oldItem = (T)e.OldItems[ i ];
          T newItem = (T)e.NewItems[ i ];

          this.RaiseDataReplaced( oldItem, newItem );
        }

        return;
      }
      else if( e.Action == DataSourceChangedAction.ItemChanged )
      {
        foreach( ItemChangedDescription description in e.ItemsChanged )
        {
          ItemChangedInfo itemChangedInfo;

          // An item reported with no changed properties is raised as a whole-item change.
          if( description.ChangedProperties.Count == 0 )
          {
            itemChangedInfo = new ItemChangedInfo( description.Item );
          }
          else
          {
            var updatedProperties = new List<string>();
            var oldPropertyValues = new Dictionary<string, Object>();

            foreach( PropertyChangedDescription changedProperty in description.ChangedProperties )
            {
              string name = changedProperty.PropertyName;
              updatedProperties.Add( name );

              Object oldValue = changedProperty.OldValue;
              // Properties whose old value is unset are still listed as updated, but get no old
              // value. The three-argument form is used only when at least one old value is known.
              if( oldValue != PropertyChangedDescription.UnsetValue )
                oldPropertyValues.Add( name, oldValue );
            }

            itemChangedInfo = ( oldPropertyValues.Count > 0 )
              ? new ItemChangedInfo( description.Item, updatedProperties, oldPropertyValues )
              : new ItemChangedInfo( description.Item, updatedProperties );
          }

          this.RaiseDataItemChanged( itemChangedInfo );
        }

        return;
      }
      else if( e.Action == DataSourceChangedAction.Reset )
      {
        this.RaiseDataReset();
        return;
      }

      // Any other action is unexpected here.
      throw new DataInternalException();
    }

    /// <summary>
    /// Holds the caller's original StatParameters for the completion event, and a copy of them
    /// rebuilt with the context captured when the request was made.
    /// </summary>
    private class StatOperationInfo
    {
      private readonly StatParameters m_initialParameters;
      private readonly StatParameters m_parameters;

      internal StatOperationInfo( StatParameters parameters, DataSourceContext context )
      {
        if( context == null )
          throw new ArgumentNullException( "context" );

        m_initialParameters = parameters;
        m_parameters = new StatParameters( parameters.StatFunctions, parameters.TargetPath, context );
      }

      internal StatParameters InitialParameters
      {
        get 
        { 
          return m_initialParameters; 
        }
      }

      internal StatParameters Parameters
      {
        get 
        { 
          return m_parameters; 
        }
      }

      internal StatResults DummyResults
      {
        get;
        set;
      }

      internal StatResults RealResults
      {
        get;
        set;
      }
    }
    #region HasPendingRequests Property

    /// <summary>
    /// Pending covers both move/fetch and stat requests, including one currently in flight.
    /// </summary>
    public bool HasPendingRequests
    {
      get
      {
        return !this.IsQueueEmpty;
      }
    }
    private bool IsQueueEmpty
    {
      get
      {
        return ( this.QueueCount == 0 );
      }
    }
    #endregion

    #region HasPendingRequestsChanged Event

    public event EventHandler HasPendingRequestsChanged;
  
    private void RaiseHasPendingRequestsChanged()
    {
      if( this.HasPendingRequestsChanged != null )
        this.HasPendingRequestsChanged( this, EventArgs.Empty );
    }

    #endregion
  }
}
