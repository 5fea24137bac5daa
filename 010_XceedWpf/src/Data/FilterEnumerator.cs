/*
 * Filters the rows of a child asynchronous enumerator, applying locally any part of the filter
 * that the data source provider reports it cannot apply itself. Each operation first calls
 * GetNewContext, which removes the unsupported filter expression and/or Filter predicate from the
 * context sent to the child and compiles them into one Predicate<T>; when no predicate results,
 * the call is forwarded to the base enumerator unchanged. Filtered moves and fetches run as
 * chained asynchronous steps: BeginGetFilteredItems picks BeginFetchItems or BeginMoveAndFetch,
 * which call the base enumerator repeatedly and keep only matching rows. Counts, group counts and
 * stats are passed through but marked as estimates, and change notifications are rewritten to drop
 * items that fail the predicate. m_disposed is set by Dispose and checked in the filtering
 * callbacks, so results arriving after disposal come back as null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// T is limited to RawDataItem; the filter expression predicate receives these items as they are,
  /// while the user Filter receives them only after ConvertBack.
  /// </summary>
  internal sealed class FilterEnumerator<T> : AsyncParentEnumerator<T> where T : RawDataItem
  {
    #region Constructor

    /// <summary>
    /// Both the provider and the converter are required; the provider decides on each call which
    /// filter parts are pushed down, and the converter turns raw items back into source objects for
    /// the user Filter.
    /// </summary>
    internal FilterEnumerator( IAsyncEnumerator childEnumerator, DataSourceProvider dataSourceProvider, IContextualConvertHelper<object, T> convertHelper )
      : base( childEnumerator )
    {
      if( dataSourceProvider == null )
        throw new ArgumentNullException( "dataSourceProvider" );

      if( convertHelper == null )
        throw new ArgumentNullException( "convertHelper" );

      m_dataSourceProvider = dataSourceProvider;
      m_convertHelper = convertHelper;
    }

    #endregion

    #region AsyncEnumerator overrides

    #region Count

    /// <summary>
    /// Tags the IAsyncResult created by BeginCount so that EndCount can reject, through
    /// ValidateCallEnd, a result produced by another call.
    /// </summary>
    private static readonly Guid CountCallId = DataUtils.CreateCallId();

    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      Predicate<T> predicate;
      // newContext lacks the filter parts the provider cannot handle; predicate is null when the
      // provider handles both.
      DataSourceContext newContext = this.GetNewContext( parameters.Context, out predicate );

      var isLocalFilteringEnabled = ( predicate != null );

      CountParameters newParameters;
      // The child counts rows with only the pushed-down filter, before the local predicate is
      // applied, which is why its count is later downgraded to an estimate.
      if( isLocalFilteringEnabled )
      {
        newParameters = new CountParameters( parameters.StartPosition, parameters.TargetGroup, newContext );
      }
      else
      {
        newParameters = parameters;
      }

      var result = new AsyncResult( CountCallId, userCallback, asyncState );
      // The first lambda starts the child call; the second runs when it completes and produces the
      // value that EndCount reads back.
      result.Start( ( cb, st ) => base.BeginCount( newParameters, cb, st ),
      ( par, iar ) =>
      {
        var countResult = base.EndCount( iar );

        if( !isLocalFilteringEnabled )
          return new DependentCallResult( countResult );

        // After Dispose, or when the child returns no result, the caller receives a null
        // CountResult.
        if( this.m_disposed || ( countResult == null ) )
          return new DependentCallResult( null );

        // The child's count still includes rows the local predicate would reject, so it is handed
        // on only as an estimate.
        return new DependentCallResult( new CountResult( countResult.Count.ToEstimate() ) );
      } );

      return result;
    }

    public override CountResult EndCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( CountCallId );
      return asyncResult.GetCallResult<CountResult>();
    }

    #endregion

    #region JumpMoveAndFetch

    /// <summary>
    /// One id for each layer of the filtered read: the public call, the dispatcher, the filtered
    /// move loop and the filtered fetch loop; each End method validates against its own id.
    /// </summary>
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid GetFilteredItemsCallId = DataUtils.CreateCallId();
    private static readonly Guid MoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid FetchItemsCallId = DataUtils.CreateCallId();

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      this.CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      Predicate<T> predicate;
      DataSourceContext newContext = this.GetNewContext( parameters.Context, out predicate );

      var result = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, userCallback, asyncState, parameters );
      // The child cannot position by filtered rows itself, so with a local predicate the request
      // goes through BeginGetFilteredItems with the reduced context; without one, the original
      // parameters go to the base enumerator.
      if( predicate != null )
      {
        var newParameters = parameters.CreateWithNewContext( newContext );

        result.Start( ( cb, st ) => this.BeginGetFilteredItems( newParameters, predicate, cb, st ),
        ( par, iar ) =>
          new DependentCallResult( this.EndGetFilteredItems( iar ) ) );
      }
      else
      {
        result.Start( ( cb, st ) => base.BeginJumpMoveAndFetch( parameters, cb, st ),
        ( par, iar ) =>
          new DependentCallResult( base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) ) );
      }
      return result;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      ( ( AsyncResultBase )asyncResult ).ValidateCallEnd( JumpMoveAndFetchCallId );
      return ( ( IAsyncResult )asyncResult ).GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    #endregion

    /// <summary>
    /// Change notifications are filtered with the same predicate used for reads, so listeners only
    /// hear about items this enumeration would return.
    /// </summary>
    protected override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      Predicate<T> predicate;
      DataSourceContext newContext = this.GetNewContext( context, out predicate );

      // The base transform receives the reduced context, matching the context that the child's
      // reads use.
      var transformed = base.TransformDataSourceChangedEventArgs( newContext, e );
      if( predicate == null )
        return transformed;

      var list = new List<DataSourceChangedEventArgs>();
      lock( this.SyncRoot ) //lock since we may iterate collection multiple times and trigger async processes.
      {
        // Once disposed, the enumerator reports no changes at all.
        if( this.m_disposed )
          return Enumerable.Empty<DataSourceChangedEventArgs>();

        foreach( var itemChange in transformed )
        {
          switch( itemChange.Action )
          {
          case DataSourceChangedAction.Add:
          {
            list.AddRange( this.TransformDataSourceChangedEventArgsItemsAdded( itemChange, predicate ) );
          }
          break;
          case DataSourceChangedAction.Remove:
          {
            list.AddRange( this.TransformDataSourceChangedEventArgsItemsRemoved( itemChange, predicate ) );
          }
          break;
          case DataSourceChangedAction.ItemChanged:
          {
            // ItemChanged is forwarded without testing the predicate, so the change is reported
            // even for an item that fails it.
            list.AddRange( this.TransformDataSourceChangedEventArgsItemsChanged( itemChange ) );
          }
          break;
          case DataSourceChangedAction.Replace:
          {
            list.AddRange( this.TransformDataSourceChangedEventArgsItemsReplaced( itemChange, predicate ) );
          }
          break;
          case DataSourceChangedAction.Reset:
          {
            // A reset carries no items to test and passes through as is.
            list.Add( itemChange );
          }
          break;
          default:
          {
            // Any other action value is rejected.
            throw new NotSupportedException();
          }
          }
        }
      }

      return list;

    }

    #region Creation of new context

    /// <summary>
    /// Case table: the provider supports both parts, so the original context is returned and
    /// predicate stays null; it supports neither, so both are removed and predicate is Filter
    /// combined with the expression; only the Filter is supported, so the expression is removed and
    /// compiled; only the expression is supported, so the Filter is removed and wrapped.
    /// DataSourceFilterContext takes (filter, expression) in that order here.
    /// </summary>
    private DataSourceContext GetNewContext( DataSourceContext context, out Predicate<T> predicate )
    {
      predicate = null;

      if( context == null )
        throw new ArgumentNullException( "context" );

      var filterContext = context.FilterContext;
      var canFilterByExpression = this.m_dataSourceProvider.CanFilterBy( filterContext.FilterExpression );
      if( !canFilterByExpression )
      {
        predicate = GetPredicate( filterContext.FilterExpression, this.m_dataSourceProvider );
      }

      var canFilterByPredicate = this.m_dataSourceProvider.CanFilterBy( filterContext.Filter );
      if( !canFilterByPredicate )
      {
        var p = GetPredicate( filterContext.Filter, context, this.m_convertHelper );
        if( predicate != null )
        {
          // Combine evaluates p first and short-circuits, so the expression predicate only runs on
          // items that pass the user Filter.
          predicate = Combine( p, predicate );
        }
        else
        {
          predicate = p;
        }
      }


      // Nothing to filter locally, so the caller's context object itself is reused.
      if( canFilterByExpression && canFilterByPredicate )
        return context;


      DataSourceFilterContext newFilterContext;
      if( !canFilterByExpression && !canFilterByPredicate )
      {
        newFilterContext = new DataSourceFilterContext( null, null );
      }
      else if( !canFilterByExpression )
      {
        newFilterContext = new DataSourceFilterContext( filterContext.Filter, null );
      }
      else
      {
        newFilterContext = new DataSourceFilterContext( null, filterContext.FilterExpression );
      }

      // Group, sort and primary key settings are carried over unchanged; only the filter part is
      // replaced.
      return new DataSourceContext( context.GroupContext, context.SortContext, newFilterContext, context.PrimaryKeys );
    }

    /// <summary>
    /// Compiles the expression into a Predicate&lt;object&gt; for the provider's element type,
    /// resolving member types through GetElementMemberType, and applies it to the raw item without
    /// any conversion.
    /// </summary>
    private static Predicate<T> GetPredicate( FilterExpressionBase filterExpression, DataSourceProvider dataSourceProvider )
    {
      if( filterExpression == null )
        throw new ArgumentNullException( "filterExpression" );

      if( dataSourceProvider == null )
        throw new ArgumentNullException( "dataSourceProvider" );

      var builder = new PredicateBuilder( filterExpression );
      var predicate = builder.ToPredicate<object>( dataSourceProvider.ElementType, dataSourceProvider.GetElementMemberType );

      return item => predicate.Invoke( item );
    }

    /// <summary>
    /// The user Filter works on source objects, so each raw item is first converted back through
    /// the helper, using the context captured here, which is the original context given to
    /// GetNewContext.
    /// </summary>
    private static Predicate<T> GetPredicate( Predicate<object> predicate, DataSourceContext context, IContextualConvertHelper<object, T> convertHelper )
    {
      if( predicate == null )
        throw new ArgumentNullException( "predicate" );

      if( convertHelper == null )
        throw new ArgumentNullException( "convertHelper" );

      return item =>
        {
          object convertedItem = convertHelper.ConvertBack( context, item );
          return predicate.Invoke( convertedItem );
        };
    }

    /// <summary>
    /// Both predicates are required; the result is false as soon as predicateA rejects, without
    /// calling predicateB.
    /// </summary>
    private static Predicate<T> Combine( Predicate<T> predicateA, Predicate<T> predicateB )
    {
      if( predicateA == null )
        throw new ArgumentNullException( "predicateA" );

      if( predicateB == null )
        throw new ArgumentNullException( "predicateB" );

      return item => predicateA.Invoke( item ) && predicateB.Invoke( item );
    }

    #endregion

    #region Pre-filtering (Filter expression & predicate)

    /// <summary>
    /// Dispatches a filtered request to the fetch loop or the move loop, or answers it at once when
    /// it cannot reach any row.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginGetFilteredItems( JumpMoveAndFetchParameters parameters, Predicate<T> predicate, AsyncCallback callback, object state )
    {
      if( predicate == null )
        throw new ArgumentNullException( "predicate" );

      var result = new JumpMoveAndFetchAsyncResult( GetFilteredItemsCallId, callback, state, parameters );

      // A backward or zero move while before the first row, or a forward or zero move while after
      // the last, cannot reach a row.
      if( ( ( ( parameters.ExpectedMoveCount <= 0 ) && parameters.SourcePosition.IsBeforeFirst )
        || ( ( parameters.ExpectedMoveCount >= 0 ) && parameters.SourcePosition.IsAfterLast ) ) )
      {
        //The move is ignored since we are already at the required limit.
        RelativeOffset endPositionOffset;
        if( parameters.SourcePosition.IsBeforeFirst )
        {
          endPositionOffset = new RelativeOffset( 0, ReferencePoint.Beginning );
        }
        else
        {
          endPositionOffset = new RelativeOffset( 0, ReferencePoint.End );
        }

        // Completes synchronously: zero rows moved, no items, Result false, and the unchanged
        // position at offset 0 from the matching end.
        result.StartSync( new JumpMoveAndFetchResult<T>( result, 0, null, false, parameters.SourcePosition, endPositionOffset, null ) );
      }
      else if( parameters.ExpectedMoveCount == 0 )
      {
        //When moveCount is 0, we will retrieve item(s) from current position.
        result.Start( ( cb, st ) =>
          this.BeginFetchItems( parameters, predicate, cb, st ),
          ( par, iar ) =>
          {
            // With no move, the fetch loop starts collecting matching rows from the current
            // position.
            return new DependentCallResult( this.EndFetchItems( iar ) );
          } );
      }
      else
      {
        // A nonzero move must skip rows that fail the predicate, so it goes through the move loop,
        // which counts only matching rows.
        result.Start( ( cb, st ) =>
          this.BeginMoveAndFetch( parameters, predicate, cb, st ),
          ( par, iar ) =>
          {
            return new DependentCallResult( this.EndMoveAndFetch( iar ) );
          } );
      }

      return result;
    }

    private JumpMoveAndFetchResult<T> EndGetFilteredItems( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetFilteredItemsCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    #endregion

    #region Move & Fetch (Move & Filter)

    /// <summary>
    /// Moves by |ExpectedMoveCount| matching rows through repeated filtered fetches, then fetches
    /// from the row it reached. Each step's end callback either returns the final result or hands
    /// back the next begin/end pair, which is how the loop continues.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginMoveAndFetch( JumpMoveAndFetchParameters parameters, Predicate<T> predicate, AsyncCallback callback, object state )
    {
      var result = new JumpMoveAndFetchAsyncResult( MoveAndFetchCallId, callback, state, parameters );

      var initialMoveCount = parameters.ExpectedMoveCount;
      var expectedFetchCount = parameters.ExpectedFetchCount;
      var remainingMoveCount = Math.Abs( initialMoveCount );
      var moveDirection = DataUtils.GetUnit( initialMoveCount );
      var approximativeMove = parameters.ApproximateMove;
      var firstOperation = true;

      // startPosition, remainingMoveCount and firstOperation are captured by the lambdas below and
      // updated between steps, so each step resumes where the previous one ended.
      var startPosition = parameters.SourcePosition;
      var context = parameters.Context;

      Func<AsyncCallback, object, IAsyncResult> beginFetchItems =
       ( cb, st ) =>
       {
         //ApproximativeFetch: the count to fetch
         var expectedFetchCount2 = expectedFetchCount;
         // A zero fetch request is replaced by one row in the move direction, so the position
         // reached is still checked against the boundaries.
         if( expectedFetchCount2 == 0 )
         {
           expectedFetchCount2 = moveDirection;
         }
         var newParameters = new JumpMoveAndFetchParameters( startPosition, 0, expectedFetchCount2, false, context );
         return this.BeginFetchItems( newParameters, predicate, cb, st );
       };

      Func<AsyncResult, IAsyncResult, DependentCallResult> endFetchItems =
        ( par, iar ) =>
        {
          var endFetchResult = this.EndFetchItems( iar );
          if( this.m_disposed || ( endFetchResult == null ) )
            return new DependentCallResult( null );

          ICollection<T> fetchedItems;
          if( expectedFetchCount == 0 )
          {
            // For a pure move the caller gets an empty list on success and null at a boundary,
            // never the probe row fetched above.
            fetchedItems = ( endFetchResult.Result ) ? new List<T>( 0 ) : null;
          }
          else
          {
            fetchedItems = endFetchResult.FetchedItems;
          }

          // The requested move count is reported as is, because this step only runs once
          // remainingMoveCount has reached zero.
          return new DependentCallResult( new JumpMoveAndFetchResult<T>( result, initialMoveCount, fetchedItems, endFetchResult.Result, endFetchResult.EndPositionObject, endFetchResult.EndPositionOffset, endFetchResult.TotalCount ) );
        };

      // Declared null first so that the lambdas can refer to each other and to themselves when
      // chaining steps.
      Func<AsyncCallback, object, IAsyncResult> beginMoveMore = null;
      Func<AsyncResult, IAsyncResult, DependentCallResult> endMoveMore = null;
      beginMoveMore =
        ( cb, st ) =>
        {
          long moveCount;
          int fetchCount;
          // An approximate move jumps the whole requested distance in one child call, counting raw
          // rows rather than matching ones and fetching nothing; zeroing remainingMoveCount ends
          // the loop after this step.
          if( approximativeMove )
          {
            moveCount = initialMoveCount;
            fetchCount = 0;
            remainingMoveCount = 0;
          }
          else
          {
            // From before the first or after the last row, stepping onto a row counts as one of
            // the moves.
            if( startPosition.IsOutOfBound )
            {
              moveCount = moveDirection;
              remainingMoveCount--;
            }
            else
            {
              // On the first step from a row, the fetch starts at that row itself instead of
              // moving off it.
              moveCount = firstOperation ? 0 : moveDirection;
            }

            // Asks for remaining+1 matching rows, between 1 and 1000 per step, signed by
            // direction. Example: moving 3 forward from a row fetches 4 rows starting at it; 4
            // fetched minus the starting row gives 3 moves, so remaining becomes 0.
            fetchCount = ( ( int )Math.Max( 1L, Math.Min( ( remainingMoveCount + 1L ), 1000L ) ) ) * moveDirection;
          }
          var newParameters = new JumpMoveAndFetchParameters( startPosition, moveCount, fetchCount, false, context );
          return this.BeginFetchItems( newParameters, predicate, cb, st );
        };

      endMoveMore =
        ( par, iar ) =>
        {
          var jumpFetchResult = this.EndFetchItems( iar );
          if( this.m_disposed || ( jumpFetchResult == null ) )
            return new DependentCallResult( null );

          firstOperation = false;
          if( jumpFetchResult.FetchedItems != null )
          {
            var movedCount = ( long )jumpFetchResult.FetchedItems.Count;
            // With Result true, one fetched row is not counted as a move, matching the extra row
            // requested in fetchCount.
            if( ( movedCount > 0 ) && jumpFetchResult.Result )
            {
              movedCount--;
            }

            remainingMoveCount -= movedCount;
          }
          else if( ( remainingMoveCount > 0 ) && ( jumpFetchResult.SourcePosition != jumpFetchResult.EndPositionObject ) )
          {
            // No matching row came back but the position still advanced, so one move is counted.
            remainingMoveCount--;
          }

          // At a boundary the moves actually made are reported; example: requested -5 with 2
          // remaining gives -3.
          if( !jumpFetchResult.Result )
          {
            //Cannot move anymore (boundaries)
            var totalMovedCount = ( Math.Abs( initialMoveCount ) - remainingMoveCount ) * moveDirection;
            return new DependentCallResult( new JumpMoveAndFetchResult<T>( result, totalMovedCount, null, jumpFetchResult.Result, jumpFetchResult.EndPositionObject, jumpFetchResult.EndPositionOffset, jumpFetchResult.TotalCount.ToEstimate() ) );
          }

          // The next step, whether a further move or the final fetch, starts from where this one
          // ended.
          startPosition = jumpFetchResult.EndPositionObject;
          if( remainingMoveCount == 0 )
          {
            return new DependentCallResult( null, beginFetchItems, endFetchItems );
          }

          return new DependentCallResult( null, beginMoveMore, endMoveMore );
        };

      // The first step runs beginMoveMore, so firstOperation is true only for it.
      result.Start( beginMoveMore, endMoveMore );

      return result;
    }

    private JumpMoveAndFetchResult<T> EndMoveAndFetch( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( MoveAndFetchCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    #endregion

    #region JumpFetchItems

    /// <summary>
    /// Collects |ExpectedFetchCount| matching rows, calling the child repeatedly because any batch
    /// may contain rows the predicate rejects.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginFetchItems( JumpMoveAndFetchParameters parameters, Predicate<T> predicate, AsyncCallback callback, object state )
    {
      var result = new JumpMoveAndFetchAsyncResult( FetchItemsCallId, callback, state, parameters );

      var initialMoveCount = parameters.ExpectedMoveCount;
      var remainingFetchCount = Math.Abs( parameters.ExpectedFetchCount );
      var fetchDirection = DataUtils.GetUnit( parameters.ExpectedFetchCount );
      long? actualMoveCount = null; //the ActualMoveCount of the first call to JumpMoveAndFetch.
      var startPosition = parameters.SourcePosition;
      var context = parameters.Context;
      var fetchedItems = new List<T>();
      var firstOperation = true;

      Func<AsyncCallback, object, IAsyncResult> getMore =
        ( cb, st ) =>
        {
          long moveCount;
          // Only the first call applies the requested move; later calls step one row past the
          // previous batch's end, since that row was already fetched.
          if( firstOperation )
          {
            moveCount = initialMoveCount;
          }
          else
          {
            moveCount = fetchDirection;
          }

          // Requests as many raw rows as matches are still missing; example: wanting 5, a first
          // batch of 5 with 2 matches leads to a request for 3 more.
          var fetchCount = remainingFetchCount * fetchDirection;
          var newParameters = new JumpMoveAndFetchParameters( startPosition, moveCount, fetchCount, false, context );
          return base.BeginJumpMoveAndFetch( newParameters, cb, st );
        };


      Func<AsyncResult, IAsyncResult, DependentCallResult> retrieveItems = null;
      retrieveItems =
        ( par, iar ) =>
        {
          var jumpFetchResult = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );
          if( this.m_disposed || ( jumpFetchResult == null ) )
            return new DependentCallResult( null );

          if( firstOperation )
          {
            actualMoveCount = jumpFetchResult.ActualMoveCount;
            firstOperation = false;
          }

          if( jumpFetchResult.FetchedItems != null )
          {
            //Filter the items
            var otherFetchedItems = jumpFetchResult.FetchedItems.ToArray();
            // Without a predicate every fetched row is kept.
            var filteredItems = ( predicate == null )
              ? otherFetchedItems
              : otherFetchedItems.Where( item => predicate.Invoke( item ) ).ToArray();

            fetchedItems.AddRange( filteredItems );
            remainingFetchCount -= filteredItems.Length;
          }

          // At a boundary the rows collected so far are returned, or null if there are none, with
          // the child's end offset passed on unchanged.
          if( !jumpFetchResult.Result )
          {
            //Cannot fetch anymore (boundaries)
            return new DependentCallResult( new JumpMoveAndFetchResult<T>( result, actualMoveCount, ( fetchedItems.Count != 0 ) ? fetchedItems : null, jumpFetchResult.Result, jumpFetchResult.EndPositionObject, jumpFetchResult.EndPositionOffset, jumpFetchResult.TotalCount.ToEstimate() ) );
          }

          if( remainingFetchCount == 0 )
          {
            // The end offset and total count are marked as estimates because the child counted raw
            // rows, not matching ones.
            return new DependentCallResult( new JumpMoveAndFetchResult<T>( result, actualMoveCount, fetchedItems, jumpFetchResult.Result, jumpFetchResult.EndPositionObject, jumpFetchResult.EndPositionOffset.ToEstimate(), jumpFetchResult.TotalCount.ToEstimate() ) );
          }

          // Not enough matches yet, so the loop resumes from the child's end position.
          startPosition = jumpFetchResult.EndPositionObject;
          return new DependentCallResult( null, getMore, retrieveItems );
        };

      result.Start( getMore, retrieveItems );

      return result;
    }

    private JumpMoveAndFetchResult<T> EndFetchItems( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( FetchItemsCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    #endregion

    #region Dynamic filtering (Filter expression & predicate)

    /// <summary>
    /// Keeps only the added items that pass the predicate: the original event when all pass, a new
    /// Add event with the passing items when some pass, and nothing when none pass or the list is
    /// null or empty.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsAdded( DataSourceChangedEventArgs e, Predicate<T> predicate )
    {
      if( ( e.NewItems == null ) || ( e.NewItems.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      if( predicate == null )
        return new[] { e };

      var transformedEventArgs = new List<DataSourceChangedEventArgs>( 1 ); //generally, it will produce only 1 event.
      var addedRawDataItems = e.NewItems.Cast<T>().Where( item => predicate.Invoke( item ) ).Select( item => ( object )item ).ToList();
      if( addedRawDataItems.Count == e.NewItems.Count ) //all item pass the filter.
      {
        transformedEventArgs.Add( e );
      }
      else if( addedRawDataItems.Count > 0 ) //any items, but not all
      {
        transformedEventArgs.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Add, addedRawDataItems, null ) );
      }

      return transformedEventArgs;
    }

    /// <summary>
    /// Mirrors the Add case for removals: only items that pass are reported removed, since the
    /// others were never part of the filtered view.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsRemoved( DataSourceChangedEventArgs e, Predicate<T> predicate )
    {
      if( ( e.OldItems == null ) || ( e.OldItems.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      if( predicate == null )
        return new[] { e };

      var transformedEventArgs = new List<DataSourceChangedEventArgs>( 1 );
      var removedRawDataItems = e.OldItems.Cast<T>().Where( item => predicate.Invoke( item ) ).Select( item => ( object )item ).ToList();
      if( removedRawDataItems.Count == e.OldItems.Count )
      {
        transformedEventArgs.Add( e );
      }
      else if( removedRawDataItems.Count > 0 )
      {
        transformedEventArgs.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, removedRawDataItems ) );
      }

      return transformedEventArgs;
    }

    /// <summary>
    /// Splits each old/new pair by the predicate: both pass gives a replace, only the old item
    /// passing gives a removal, only the new item passing gives an addition, and neither passing
    /// drops the pair.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsReplaced( DataSourceChangedEventArgs e, Predicate<T> predicate )
    {
      if( e.OldItems.Count == 0 )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      if( predicate == null )
        return new[] { e };

      var transformedEventArgs = new List<DataSourceChangedEventArgs>();
      var addedRawDataItems = new List<object>();
      var removedRawDataItems = new List<object>();
      var replacedOldRawDataItems = new List<object>();
      var replacedNewRawDataItems = new List<object>();

      // Pairs are matched by index, so OldItems must hold at least as many entries as NewItems.
      var count = e.NewItems.Count;
      for( var i = 0; i < count; i++ ) //new items and old items versus predicate
      {
        var oldItem = ( T )e.OldItems[ i ];
        var newItem = ( T )e.NewItems[ i ];

        var oldItemPass = true;
        var newItemPass = true;

        if( predicate != null )
        {
          oldItemPass = predicate.Invoke( oldItem );
          newItemPass = predicate.Invoke( newItem );
        }

        if( oldItemPass && newItemPass )
        {
          replacedOldRawDataItems.Add( oldItem );
          replacedNewRawDataItems.Add( newItem );
        }
        else if( oldItemPass )
        {
          removedRawDataItems.Add( oldItem );
        }
        else if( newItemPass )
        {
          addedRawDataItems.Add( newItem );
        }
      }

      // The original event is kept only when every pair passed. Otherwise the output is Replace,
      // then Add, then Remove, each left out when empty; example: pairs pass/pass, fail/pass and
      // pass/fail give one of each.
      if( replacedOldRawDataItems.Count == count )
      {
        transformedEventArgs.Add( e );
      }
      else
      {
        if( replacedOldRawDataItems.Count > 0 )
        {
          transformedEventArgs.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Replace, replacedNewRawDataItems, replacedOldRawDataItems ) );
        }
        if( addedRawDataItems.Count > 0 )
        {
          transformedEventArgs.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Add, addedRawDataItems, null ) );
        }
        if( removedRawDataItems.Count > 0 )
        {
          transformedEventArgs.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, removedRawDataItems ) );
        }
      }

      return transformedEventArgs;
    }

    /// <summary>
    /// ItemChanged events are only dropped when they carry no items.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsChanged( DataSourceChangedEventArgs e )
    {
      if( ( e.ItemsChanged == null ) || ( e.ItemsChanged.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      return new[] { e };
    }

    #endregion

    #region Groups

    private static readonly Guid GroupCountCallId = DataUtils.CreateCallId();

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      Predicate<T> predicate;
      // Same pattern as BeginCount: the child counts groups before the local predicate, so the
      // counts are downgraded.
      DataSourceContext newContext = this.GetNewContext( parameters.Context, out predicate );

      var isLocalFilteringEnabled = ( predicate != null );

      CountParameters newParameters;
      if( isLocalFilteringEnabled )
      {
        newParameters = new CountParameters( parameters.StartPosition, parameters.TargetGroup, newContext );
      }
      else
      {
        newParameters = parameters;
      }

      var result = new AsyncResult( GroupCountCallId, userCallback, asyncState );
      result.Start( ( cb, st ) => base.BeginGroupCount( newParameters, cb, st ),
      ( par, iar ) =>
      {
        var groupCountResult = base.EndGroupCount( iar );

        if( !isLocalFilteringEnabled )
          return new DependentCallResult( groupCountResult );

        if( this.m_disposed || ( groupCountResult == null ) )
          return new DependentCallResult( null );

        // Each group's count is marked as an estimate individually, in the same order.
        return new DependentCallResult( new GroupCountResult( groupCountResult.GroupCounts.Select( count => count.ToEstimate() ).ToList() ) );
      } );

      return result;

    }

    public override GroupCountResult EndGroupCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GroupCountCallId );
      return asyncResult.GetCallResult<GroupCountResult>();
    }

    #endregion

    #region Stats

    private static readonly Guid StatCallId = DataUtils.CreateCallId();

    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback,
      object asyncState )
    {
      Predicate<T> predicate;
      // Same pattern as BeginCount, applied to the stat functions on TargetPath.
      DataSourceContext newContext = this.GetNewContext( parameters.Context, out predicate );

      var isLocalFilteringEnabled = ( predicate != null );

      StatParameters newParameters;
      if( isLocalFilteringEnabled )
      {
        newParameters = new StatParameters( parameters.StatFunctions, parameters.TargetPath, newContext );
      }
      else
      {
        newParameters = parameters;
      }

      var result = new AsyncResult( StatCallId, userCallback, asyncState );
      result.Start( ( cb, st ) => base.BeginGetStatValues( newParameters, cb, st ),
      ( par, iar ) =>
      {
        var statResults = base.EndGetStatValues( iar );
        if( !isLocalFilteringEnabled )
          return new DependentCallResult( statResults );

        if( this.m_disposed || ( statResults == null ) )
          return new DependentCallResult( null );

        // Null entries stay null; every other stat result is marked as an estimate, in the same
        // order.
        return new DependentCallResult( new StatResults( statResults.Results.Select( statResult => ( statResult == null ) ? null : statResult.ToEstimate() ).ToList() ) );
      } );

      return result;
    }

    public override StatResults EndGetStatValues( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( StatCallId );
      return asyncResult.GetCallResult<StatResults>();
    }

    #endregion

    #endregion

    #region Clean Up
    /// <summary>
    /// The flag is set before base disposal, so completions arriving afterwards return null instead
    /// of building results.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      this.m_disposed = true;

      base.Dispose( disposing );
    }
    #endregion

    #region Data (private)

    private const int MaximumMoveCount = 1000;

    /// <summary>
    /// Consulted on every call through CanFilterBy to decide which filter parts the child receives.
    /// </summary>
    private readonly DataSourceProvider m_dataSourceProvider;
    private readonly IContextualConvertHelper<object, T> m_convertHelper;

    /// <summary>
    /// Written by Dispose and read by the completion callbacks and the change transform, which
    /// reads it under SyncRoot.
    /// </summary>
    private bool m_disposed;

    #endregion
  }
}
