/*
 * Turns enumerator requests (total counts, group counts, jump-move-and-fetch navigation and
 * statistics) into query parameter objects for one DataSourceProvider, runs them through the
 * provider's Begin/End...Internal pairs, and wraps the results in enumerator result types. When no
 * query can be built, or the enumerator is disposed, a Begin method returns an AsyncResult already
 * completed with null and tagged with a static call id, which the matching End method recognizes
 * or validates. Navigation runs as a chain of dependent asynchronous steps: a data query, then
 * sometimes a count query, then EndJumpMoveAndFetchOneWay derives the move count, end position,
 * offset and success flag. The m_disposed flag, set by Dispose, is checked at each stage to skip
 * queries and suppress callbacks. Change notifications from the source are filtered against the
 * current filter context before they are passed on.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Serves the AsyncEnumerator contract from the single DataSourceProvider given to the
  /// constructor. T must be a RawDataItem because fetched data is cast to T and the Filter
  /// predicate reads item.Data.
  /// </summary>
  internal class DataSourceProviderEnumerator<T> : AsyncEnumerator<T> where T : RawDataItem
  {
    /// <summary>
    /// Returns an AsyncResult already completed with a null result, tagged NilCountCallId, when the
    /// enumerator is disposed or CreateCountRequest returns false (the provider cannot count, or
    /// cannot express the position). Otherwise the provider's own IAsyncResult is returned, and
    /// EndCount forwards it to the provider.
    /// </summary>
    public override System.IAsyncResult BeginCount( CountParameters parameters, AsyncCallback callback, object state )
    {
      CountQueryParameters queryParameters;

      if( m_disposed || !this.CreateCountRequest( parameters, out queryParameters ) )
      {
        AsyncResult asyncResult = new AsyncResult( DataSourceProviderEnumerator<T>.NilCountCallId, callback, state );
        // StartSync completes the result immediately, so a callback-driven caller still gets its
        // callback and EndCount returns the stored null.
        asyncResult.StartSync( null );
        return asyncResult;
      }

      // The wrapped callback is skipped if the enumerator has been disposed by the time the
      // provider completes.
      AsyncCallback middleTierCallback = this.GetMiddleTierCallback( callback );

      return m_dataSourceProvider.BeginExecuteCountQueryInternal( queryParameters, middleTierCallback, state );
    }

    public override CountResult EndCount( System.IAsyncResult asyncResult )
    {
      // UseCallId separates the synchronous nil result from a provider-issued IAsyncResult, so
      // only the provider's own results reach EndExecuteCountQueryInternal.
      if( asyncResult.UseCallId( DataSourceProviderEnumerator<T>.NilCountCallId ) )
        return asyncResult.GetCallResult<CountResult>();

      CountQueryResult result = m_dataSourceProvider.EndExecuteCountQueryInternal( asyncResult );

      // A null provider result stays null. Otherwise the raw count goes through the explicit
      // EstimateInt64 conversion.
      return ( result == null ) ? null : new CountResult( ( EstimateInt64 )result.Count );
    }

    /// <summary>
    /// Same shape as BeginCount, but tagged NilGroupCountCallId. CreateGroupCountRequest throws
    /// DataInternalException when no start position is given, instead of returning false, so that
    /// case never produces a nil result.
    /// </summary>
    public override System.IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback callback, object state )
    {
      GroupCountQueryParameters queryParameters;

      if( m_disposed || !this.CreateGroupCountRequest( parameters, out queryParameters ) )
      {
        AsyncResult asyncResult = new AsyncResult( DataSourceProviderEnumerator<T>.NilGroupCountCallId, callback, state );
        asyncResult.StartSync( null );
        return asyncResult;
      }

      AsyncCallback middleTierCallback = this.GetMiddleTierCallback( callback );

      return m_dataSourceProvider.BeginExecuteGroupCountQueryInternal( queryParameters, middleTierCallback, state );
    }

    public override GroupCountResult EndGroupCount( System.IAsyncResult asyncResult )
    {
      if( asyncResult.UseCallId( DataSourceProviderEnumerator<T>.NilGroupCountCallId ) )
        return asyncResult.GetCallResult<GroupCountResult>();

      GroupCountQueryResult result = m_dataSourceProvider.EndExecuteGroupCountQueryInternal( asyncResult );

      // Each provider group count becomes one EstimateInt64, in the same order as the provider's
      // list.
      return ( result == null ) ? null : new GroupCountResult( result.GroupCounts.Select( count => new EstimateInt64( count ) ).ToList() );
    }

    /// <summary>
    /// Validates the move and fetch counts, then tries two handlers on one async result. A move
    /// against an edge the position already sits on completes synchronously. Any other request
    /// starts a one-way data query as a dependent call.
    /// </summary>
    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
    {
      this.CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      AsyncCallback middleTierCallback = this.GetMiddleTierCallback( callback );

      // Both handlers complete this same object, built with the wrapped callback and the original
      // parameters. EndJumpMoveAndFetch validates it against JumpMoveAndFetchCallId.
      JumpMoveAndFetchAsyncResult asyncResult = new JumpMoveAndFetchAsyncResult( DataSourceProviderEnumerator<T>.JumpMoveAndFetchCallId, middleTierCallback, state, parameters );

      if( this.HandleOutOfBoundMove( asyncResult, parameters ) )
        return asyncResult;

      if( this.HandleOneWayAction( asyncResult, parameters ) )
        return asyncResult;

      throw new DataInternalException();
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      // Rejects an IAsyncResult that was not produced by BeginJumpMoveAndFetch before the result
      // is read.
      asyncResult.ValidateCallEnd( DataSourceProviderEnumerator<T>.JumpMoveAndFetchCallId );

      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    /// <summary>
    /// Has no disposed check of its own. HandleStatFunction marks every function unsupported when
    /// disposed, and otherwise either completes synchronously or starts a chain of provider queries
    /// on this result.
    /// </summary>
    public override System.IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback callback, object state )
    {
      AsyncResult asyncResult = new AsyncResult( DataSourceProviderEnumerator<T>.GetStatValueCallId, this.GetMiddleTierCallback( callback ), state );
      this.HandleStatFunction( asyncResult, parameters );
      return asyncResult;
    }

    public override StatResults EndGetStatValues( System.IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( DataSourceProviderEnumerator<T>.GetStatValueCallId );

      return asyncResult.GetCallResult<StatResults>();
    }

    /// <summary>
    /// Group expansion and collapse are not available through this enumerator. These four overrides
    /// always throw NotSupportedException.
    /// </summary>
    public override bool ExpandGroups( DataSourceContext context )
    {
      throw new NotSupportedException();
    }

    public override T ExpandGroup( DataSourceContext context, T group )
    {
      throw new NotSupportedException();
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      throw new NotSupportedException();
    }

    public override T CollapseGroup( DataSourceContext context, T group )
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Runs the base validation, then rejects a move and a fetch with strictly opposite signs. For
    /// example, move 5 with fetch -3 gives |1 - (-1)| = 2 &gt; 1 and throws. Move 0 with fetch -3
    /// gives 1 and is allowed. Move -2 with fetch -1 gives 0 and is allowed. CreateDataRequest and
    /// EndJumpMoveAndFetchOneWay take the direction from the sign of move plus fetch, which is
    /// unambiguous only when both point the same way or one is zero.
    /// </summary>
    protected void CheckMoveAndFetchParameters( long expectedMoveCount, int expectedFetchCount )
    {
      base.CheckMoveAndFetchParameters( expectedMoveCount, expectedFetchCount );

      if( Math.Abs( Math.Sign( expectedMoveCount ) - Math.Sign( expectedFetchCount ) ) > 1 )
        throw new DataInternalException();
    }

    /// <summary>
    /// Runs under SyncRoot and yields nothing once disposed. Add, Remove and Replace are narrowed
    /// against the context's filter, ItemChanged passes through if non-empty, and Reset is
    /// forwarded unchanged. Any other action throws NotSupportedException.
    /// </summary>
    protected override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      lock( this.SyncRoot )
      {
        if( m_disposed )
          return Enumerable.Empty<DataSourceChangedEventArgs>();

        switch( e.Action )
        {
          case DataSourceChangedAction.Add:
            return this.TransformDataSourceChangedEventArgsItemsAdded( context.FilterContext, e );

          case DataSourceChangedAction.Remove:
            return this.TransformDataSourceChangedEventArgsItemsRemoved( context.FilterContext, e );

          case DataSourceChangedAction.ItemChanged:
            // This action is not given the filter context, so changed items are not re-tested
            // against the filter.
            return this.TransformDataSourceChangedEventArgsItemsChanged( e );

          case DataSourceChangedAction.Replace:
            return this.TransformDataSourceChangedEventArgsItemsReplaced( context.FilterContext, e );

          case DataSourceChangedAction.Reset:
            // We have to reevaluate all data items in case the new data item set is smaller than the 
            // old one while some first items left are still the same.
            return new DataSourceChangedEventArgs[] { e };
        }

        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Handles a move that cannot leave its edge: zero or backward from BeforeFirst, or zero or
    /// forward from AfterLast. For example, ExpectedMoveCount -3 at BeforeFirst completes at once
    /// with a move count of 0, no items, success false, the same start position and an offset of 0.
    /// Returns false for every other case, so HandleOneWayAction takes over.
    /// </summary>
    private bool HandleOutOfBoundMove( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
    {
      SourcePosition startPosition = parameters.SourcePosition;

      if( ( ( parameters.ExpectedMoveCount <= 0 ) && startPosition.IsBeforeFirst )
       || ( ( parameters.ExpectedMoveCount >= 0 ) && startPosition.IsAfterLast ) )
      {
        // The position does not change, so the reference point is the edge the start already sits
        // on.
        ReferencePoint endPositionReferencePoint = startPosition.IsBeforeFirst ? ReferencePoint.BeforeFirst : ReferencePoint.AfterLast;

        JumpMoveAndFetchResult<T> result = new JumpMoveAndFetchResult<T>( asyncResult, 0, null, false, startPosition, new RelativeOffset( 0, endPositionReferencePoint ), null );
        asyncResult.StartSync( result );
        return true;
      }

      return false;
    }

    /// <summary>
    /// Starts the one-way query as a dependent call of the outer async result, so the outer End
    /// sees its output. CreateDataRequest refuses a fetch count of 0, so a zero fetch is replaced
    /// by a fetch of one item in the move's direction. That item lets the query locate the end
    /// position, and is then stripped from the result handed back.
    /// </summary>
    private bool HandleOneWayAction( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
    {
      JumpMoveAndFetchParameters newParameters = parameters;
      int expectedFetchCount = parameters.ExpectedFetchCount;

      if( parameters.ExpectedFetchCount == 0 )
      {
        // Math.Sign(0) is 0, so a zero move paired with a zero fetch fetches one item forward. A
        // move of -4 fetches -1.
        expectedFetchCount = ( Math.Sign( parameters.ExpectedMoveCount ) >= 0 ) ? +1 : -1;
        newParameters = parameters.CreateWithNewFetchCount( expectedFetchCount );
      }

      // The closures capture newParameters for the inner query and the original parameters for the
      // comparison at the end.
      Func<AsyncCallback, object, System.IAsyncResult> beginOperation = ( cb, st ) => this.BeginJumpMoveAndFetchOneWay( newParameters, cb, st );
      Func<AsyncResult, System.IAsyncResult, DependentCallResult> endOperation = ( par, iar ) =>
      {
        JumpMoveAndFetchAsyncResult actualJumpMoveAndFetchAsyncResult = ( JumpMoveAndFetchAsyncResult )iar;
        JumpMoveAndFetchResult<T> operationResult = this.EndJumpMoveAndFetchOneWay( actualJumpMoveAndFetchAsyncResult );

        // Runs only when the fetch count was substituted. The result is rebuilt against the outer
        // async result (par), keeping the move count, end position, offset and total count, but
        // the fetched item is replaced by an empty list on success or by null on failure. A
        // zero-fetch request therefore never returns items.
        if( ( operationResult != null ) && ( parameters.ExpectedFetchCount != newParameters.ExpectedFetchCount ) )
        {
          List<T> actualItems = operationResult.Result ? new List<T>( 0 ) : null;

          return new DependentCallResult( new JumpMoveAndFetchResult<T>( ( JumpMoveAndFetchAsyncResult )par, operationResult.ActualMoveCount, actualItems, operationResult.Result, operationResult.EndPositionObject, operationResult.EndPositionOffset, operationResult.TotalCount ) );
        }

        // In every other case the one-way result passes through unchanged. It is null when the
        // inner call found the enumerator disposed.
        return new DependentCallResult( operationResult );
      };

      // Start pairs the begin delegate with the end delegate that converts the inner IAsyncResult
      // into this result's DependentCallResult.
      asyncResult.Start( beginOperation, endOperation );

      return true;
    }

    /// <summary>
    /// Builds one query per stat function. A function that cannot be queried, because the
    /// enumerator is disposed or the request is unsupported, gets a
    /// NotSupportedStatFunctionException result at once. The remaining queries run one at a time:
    /// each round starts the first pending slot and stores its result there. For example, with
    /// functions [A, B, C] where only B is unsupported, the slots start as [null, error, null]. A
    /// is queried first, then C, and the StatResults keep the original order.
    /// </summary>
    private void HandleStatFunction( AsyncResult asyncResult, StatParameters parameters )
    {
      StatFunction[] statFunctions = parameters.StatFunctions.ToArray();
      var groupValues = parameters.GroupValues.ToArray();

      StatQueryParameters[] queriesParameters = new StatQueryParameters[ statFunctions.Length ];
      StatResult[] statResults = new StatResult[ statFunctions.Length ];

      DataSourceContext context = parameters.Context;
      // The flag is read once, so every function in the loop gets the same decision.
      bool disposed = m_disposed;

      for( int i = 0; i < statFunctions.Length; i++ )
      {
        StatQueryParameters queryParameters = new StatQueryParameters();
        StatResult statResult = null;

        // With no group values the statistic covers the whole filtered source. With group values,
        // the overload restricts it to the group identified by those sort values.
        if( disposed || ( ( groupValues.Length == 0 ) && !this.CreateStatRequest( context, statFunctions[ i ], out queryParameters ) )
                     || ( ( groupValues.Length > 0 ) && !this.CreateStatRequest( context, statFunctions[ i ], groupValues, out queryParameters ) ) )
        {
          statResult = new StatResult( new NotSupportedStatFunctionException() );
        }

        // Every index gets an entry, including unsupported ones, so that zipping results with
        // parameters lines slots up by position.
        queriesParameters[ i ] = queryParameters;
        statResults[ i ] = statResult;
      }

      // An empty function list also completes synchronously, with an empty StatResults.
      if( ( statResults.Length == 0 ) || statResults.All( statResult => ( statResult != null ) ) )
      {
        asyncResult.StartSync( new StatResults( statResults ) );
        return;
      }

      Func<AsyncCallback, object, System.IAsyncResult> invokeNextStatQuery = ( cb, st ) =>
      {
        // Pairs results and parameters by index and takes the parameters of the first slot whose
        // result is still null. That is the same slot retrieveStatResult fills when the query
        // completes.
        StatQueryParameters queryParameters = statResults.Zip( queriesParameters, ( r, p ) => new Tuple<StatResult, StatQueryParameters>( r, p ) )
                                                         .Where( item => ( item.Item1 == null ) )
                                                         .Select( item => item.Item2 )
                                                         .First();

        return m_dataSourceProvider.BeginExecuteStatQueryInternal( queryParameters, cb, st );
      };

      // Declared as null first so the lambda can refer to itself when it chains the next query.
      Func<AsyncResult, System.IAsyncResult, DependentCallResult> retrieveStatResult = null;

      retrieveStatResult = ( par, iar) =>
      {
        StatQueryResult operationResult = m_dataSourceProvider.EndExecuteStatQueryInternal( iar );
        // A null provider result is recorded as an unsupported function, so the slot is never left
        // null and the chain still ends.
        StatResult statResult = ( operationResult != null ) ? operationResult.Result : new StatResult( new NotSupportedStatFunctionException() );
        bool anyNotRetrieved = false;
        bool resultAssigned = false;

        // The first null slot receives this query's result. After that, if the enumerator was
        // disposed meanwhile, every other pending slot is filled with an unsupported error and no
        // further query starts. Otherwise the scan stops at the next pending slot and another
        // round is chained.
        for( int i = 0; i < statResults.Length; i++ )
        {
          if( statResults[ i ] == null )
          {
            // Assign the result to the first statistics function not yet retrieved.
            if( !resultAssigned )
            {
              statResults[ i ] = statResult;
              resultAssigned = true;
            }
            // If disposed, do not continue with the next query.
            else if( m_disposed )
              statResults[ i ] = new StatResult( new NotSupportedStatFunctionException() );
            else
            {
              anyNotRetrieved = true;
              break;
            }
          }
        }

        // A DependentCallResult with no value plus a begin/end pair starts the next round on the
        // same async result.
        if( anyNotRetrieved )
          return new DependentCallResult( null, invokeNextStatQuery, retrieveStatResult );

        return new DependentCallResult( new StatResults( statResults ) );
      };

      asyncResult.Start( invokeNextStatQuery, retrieveStatResult );
    }

    /// <summary>
    /// When disposed, completes synchronously with null, which makes EndJumpMoveAndFetchOneWay
    /// return null. Otherwise builds the data query and chains the provider's data query with an
    /// optional exact count. A false return from CreateDataRequest, such as an unsupported sort
    /// order, is raised as DataInternalException.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetchOneWay( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
    {
      JumpMoveAndFetchAsyncResult asyncResult = new JumpMoveAndFetchAsyncResult( DataSourceProviderEnumerator<T>.JumpMoveAndFetchOneWayCallId, callback, state, parameters );

      if( m_disposed )
      {
        asyncResult.StartSync( null );
        return asyncResult;
      }

      DataSourceContext context = parameters.Context;
      DataQueryParameters queryParameters;
      bool useNavigationFilter;

      if( !this.CreateDataRequest( context, parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ExpectedFetchCount, out queryParameters, out useNavigationFilter ) )
        throw new DataInternalException();

      // Captures queryParameters, which stay fixed for the life of this call.
      Func<AsyncCallback, object, System.IAsyncResult> beginOperation = ( cb, st ) => m_dataSourceProvider.BeginExecuteDataQueryInternal( queryParameters, cb, st );
      Func<AsyncResult, System.IAsyncResult, DependentCallResult> endOperation = ( par, iar ) =>
      {
        // Extract the operation results.
        DataQueryResult dataResult = m_dataSourceProvider.EndExecuteDataQueryInternal( iar );

        // The query was narrowed by a navigation filter added to the filter request, so any total
        // the provider reports covers only the narrowed set. It is discarded here.
        if( useNavigationFilter )
          dataResult.TotalCount = null;

        // Run a delayed count to try to get the total count.
        // A Count function is not used when the provider is asynchronous.
        if( !m_disposed && !dataResult.TotalCount.HasValue && m_dataSourceProvider.CanCount && !m_dataSourceProvider.IsAsynchronous )
        {
          // Try to get the total count
          Func<AsyncCallback, object, System.IAsyncResult> beginOperation2 = ( cb, st ) => this.BeginCount( new CountParameters( context ), cb, st );
          // The count goes through this enumerator's own BeginCount/EndCount using only the
          // context, so a disposed enumerator or a provider that cannot count simply yields a null
          // count.
          Func<AsyncResult, System.IAsyncResult, DependentCallResult> endOperation2 = ( p, ar ) =>
          {
            CountResult countResult = this.EndCount( ar );

            // Only an exact count fills TotalCount. An estimate or a null result leaves it unset,
            // and EndJumpMoveAndFetchOneWay then falls back to other sources.
            if( ( countResult != null ) && !countResult.Count.IsEstimate )
              dataResult.TotalCount = countResult.Count.Value;

            return new DependentCallResult( dataResult );
          };

          // Returning no value but a second begin/end pair chains the count after the data query.
          // The final DataQueryResult then comes from endOperation2.
          return new DependentCallResult( null, beginOperation2, endOperation2 );
        }

        return new DependentCallResult( dataResult );
      };

      asyncResult.Start( beginOperation, endOperation );

      // The caller receives this result immediately. It completes when the last link of the chain
      // finishes.
      return asyncResult;
    }

    /// <summary>
    /// Turns the raw DataQueryResult into navigation outcomes. It assumes the move went as
    /// requested when any item came back, and measures offsets and missing move counts from
    /// InlineCount when the provider supplies it. It falls back to the edge in the travel direction
    /// when the move or fetch count fell short. The result counts as successful only when both
    /// counts were met and the end is a real item.
    /// </summary>
    private JumpMoveAndFetchResult<T> EndJumpMoveAndFetchOneWay( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( DataSourceProviderEnumerator<T>.JumpMoveAndFetchOneWayCallId );

      DataQueryResult dataResult = asyncResult.GetCallResult<DataQueryResult>();
      if( dataResult == null )
        return null;

      long? actualMoveCount = null;
      SourcePosition startPositionObject = asyncResult.SourcePosition;
      SourcePosition endPositionObject = asyncResult.SourcePosition; // By default, we return the same start position.
      RelativeOffset endPositionOffset = null;
      // Null Data is treated as an empty list, so later counts and Last() work without null
      // checks.
      List<T> actualItems = dataResult.Data != null ? dataResult.Data.Cast<T>().ToList() : new List<T>( 0 );
      EstimateInt64 totalCount = null;
      bool moveDirectionIsForward;
      bool fetchCountRespected;
      ICollection<T> resultItems;
      bool endsBeforeOrAfter;
      bool successful;

      // An exact TotalCount wins. Otherwise InlineCount is adopted as the total only when the
      // query started from an edge and actually moved. That query carries no item jump, state jump
      // or navigation filter, so it covers the whole filtered set.
      if( dataResult.TotalCount != null )
        totalCount = ( EstimateInt64 )dataResult.TotalCount.Value;
      else
      {
        long? inlineCount = dataResult.InlineCount;

        if( ( inlineCount != null )
         && ( asyncResult.ExpectedMoveCount != 0 )
         && ( asyncResult.SourcePosition.IsOutOfBound ) )
        {
          totalCount = ( EstimateInt64 )( inlineCount.Value );
        }
      }

      if( actualItems.Count > 0 )
      {
        actualMoveCount = asyncResult.ExpectedMoveCount; // We assume that we moved as expected.
        // Backward travel uses a reversed sort order, so the last item in the list is always the
        // farthest one in the direction of travel.
        endPositionObject = new ItemPosition( actualItems.Last() );
      }
      else if( asyncResult.ExpectedMoveCount == 0 )
        actualMoveCount = 0; // We assume that we do not move when we expect to.

      // Uses the same direction rule as CreateDataRequest. For example, move 0 with fetch -2 is
      // backward, and move 0 with fetch 0 is forward.
      moveDirectionIsForward = ( Math.Sign( asyncResult.ExpectedMoveCount + asyncResult.ExpectedFetchCount ) >= 0 );

      // If we have an inline count, we can compute or retrieve an offset and validate the move action.
      if( dataResult.InlineCount != null )
      {
        long totalItems = dataResult.InlineCount.Value; // NOTE: It includes the items in the range to fetch.
        // Counts the steps from the query's first item to the end item. For example, moving 1 and
        // fetching 3 items gives 1 + 2 = 3.
        long unitsToMove = ( Math.Abs( actualMoveCount ?? 0 ) + Math.Max( 0, actualItems.Count - 1 ) );

        if( unitsToMove > 0 )
        {
          // If previously on an edge of the primary key, we have to include it when computing the offset.
          if( ( ( moveDirectionIsForward && startPositionObject.IsBeforeFirst )
              || ( !moveDirectionIsForward && startPositionObject.IsAfterLast ) )
            || ( ( asyncResult.ExpectedMoveCount != 0 )
              && ( startPositionObject is SortPosition ) ) )
          {
            // The step onto the first item from an edge, or away from a sort position, is not an
            // item inside the query's count. For example, from BeforeFirst, moving 1 and fetching
            // 3 gives 3 - 1 = 2 units.
            unitsToMove -= 1;
          }
        }

        ReferencePoint endPositionReferencePoint = moveDirectionIsForward ? ReferencePoint.AfterLast : ReferencePoint.BeforeFirst;
        // Continuing the example with InlineCount 10: the offset is 10 - 2 = 8 from AfterLast. The
        // third item of ten sits eight steps before AfterLast.
        endPositionOffset = new RelativeOffset( totalItems - unitsToMove, endPositionReferencePoint );

        // Retrieve the actual move count from the inline count, if that value has not already been defined.
        if( actualMoveCount == null )
        {
          // Reached only when no item came back and a non-zero move was asked for. The provider's
          // count then bounds how far the move got. One extra unit is added when the start was an
          // edge or a sort position, or when the total is known to be zero, to cover the step onto
          // the edge.
          int unitTolerance = 0;

          if( ( totalCount == 0 ) || ( startPositionObject is SortPosition ) || startPositionObject.IsOutOfBound )
            unitTolerance = 1;

          long totalMoved = ( totalItems + unitTolerance );
          // For example, from a sort position moving forward with InlineCount 2: 2 + 1 = 3. A
          // request for 5 then fails the move-count check.
          actualMoveCount = ( moveDirectionIsForward ) ? totalMoved : -totalMoved;
        }
      }

      // Drop extra items requested if any.
      if( asyncResult.ExpectedFetchCount == 0 )
        actualItems.Clear();

      bool moveCountRespected = ( ( actualMoveCount != null ) && ( actualMoveCount.Value == asyncResult.ExpectedMoveCount ) );
      // The fetch count is met only when both the item count and the sign match. For example,
      // fetch -3 with 3 items gives 3 * -1 = -3 and is met. With 2 items it gives -2 and is not
      // met. Fetch 0 is met only with an empty list, which holds after the clear above.
      fetchCountRespected = ( ( actualItems.Count * Math.Sign( asyncResult.ExpectedFetchCount ) ) == asyncResult.ExpectedFetchCount );  // Check sign is consistent.

      if( !moveCountRespected || !fetchCountRespected )
        endPositionObject = moveDirectionIsForward ? SourcePosition.AfterLast : SourcePosition.BeforeFirst; // We have to revalidate the edge that was reached.

      // Handles a single-step move from one edge that ends at the opposite edge, as when the
      // source has no items. A missing move count becomes one unit in the requested direction, and
      // a missing total becomes the number of items fetched.
      if( ( Math.Abs( asyncResult.ExpectedMoveCount ) == 1 ) && startPositionObject.IsOutOfBound && endPositionObject.IsOutOfBound && ( startPositionObject != endPositionObject ) )
      {
        if( actualMoveCount == null )
          actualMoveCount = DataUtils.GetUnit( asyncResult.ExpectedMoveCount );

        if( totalCount == null )
          totalCount = ( EstimateInt64 )( long )actualItems.Count; // Try to compute a minimum needed for staying on the edge.
      }

      resultItems = actualItems;
      // An end on an edge is never counted as success, even if the counts were met.
      endsBeforeOrAfter = endPositionObject.IsOutOfBound;

      if( endsBeforeOrAfter )
      {
        // NOTE : If on an edge, we can't find an offset to get us to the position expected before next async processing.

        if( actualItems.Count <= 0 )
          resultItems = null;

        // On an edge the offset is always 0 from that edge, replacing any offset computed from
        // InlineCount. No items becomes null rather than an empty list.
        ReferencePoint endPositionReferencePoint = endPositionObject.IsBeforeFirst ? ReferencePoint.BeforeFirst : ReferencePoint.AfterLast;
        endPositionOffset = new RelativeOffset( 0, endPositionReferencePoint );
      }

      successful = moveCountRespected && fetchCountRespected && !endsBeforeOrAfter;

      // The result is tied to this inner async result. HandleOneWayAction rebuilds it against the
      // outer one only when it substituted the fetch count.
      return new JumpMoveAndFetchResult<T>( asyncResult, actualMoveCount, resultItems, successful, endPositionObject, endPositionOffset, totalCount );
    }

    /// <summary>
    /// Returns false when the provider cannot count. Without a start position it counts the whole
    /// filtered source. Otherwise the position's sorting reference must be a prefix of the current
    /// sort order, or DataInternalException is thrown. TargetGroup selects a count of the group
    /// named by the sort values; otherwise the position's sort values and StartPosition are used.
    /// </summary>
    private bool CreateCountRequest( CountParameters parameters, out CountQueryParameters queryParameters )
    {
      queryParameters = new CountQueryParameters();

      if( !m_dataSourceProvider.CanCount )
        return false;

      DataSourceContext context = parameters.Context;
      SortPosition filterGroupValuesPosition = parameters.StartPosition;

      if( filterGroupValuesPosition == null )
        return this.CreateCountRequest( context, out queryParameters );

      if( !this.GetCurrentSortOrder( context ).Take( filterGroupValuesPosition.SortingReference.Count ).SequenceEqual( filterGroupValuesPosition.SortingReference ) )
        throw new DataInternalException();

      if( parameters.TargetGroup )
        return this.CreateCountRequest( context, filterGroupValuesPosition.SortValues, out queryParameters );

      return this.CreateCountRequest( context, filterGroupValuesPosition.SortValues, filterGroupValuesPosition.StartPosition, out queryParameters );

    }

    /// <summary>
    /// Uses the context filter alone, with no sort, jump or group request, and always succeeds.
    /// </summary>
    private bool CreateCountRequest( DataSourceContext context, out CountQueryParameters queryParameters )
    {
      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, null );

      queryParameters = new CountQueryParameters( null, filterRequest, null, null );

      return true;
    }

    /// <summary>
    /// Starts at the position's sort values. It uses a state jump when the provider can jump, a
    /// navigation filter when the provider supports one for this order, and fails otherwise.
    /// </summary>
    private bool CreateCountRequest( DataSourceContext context, IList<object> sortValues, StartPosition startPosition, out CountQueryParameters queryParameters )
    {
      IList<SortDescription> sortOrder = this.GetCurrentSortOrder( context ).Take( sortValues.Count ).ToList();

      queryParameters = new CountQueryParameters();

      if( sortValues.Count == 0 )
        throw new ArgumentException( "At least one value must be specified.", "sortValues" );

      // Take cannot return more fields than exist, so a shorter list means more values than sort
      // fields. For example, 3 values against a 2-field order throws.
      if( sortOrder.Count != sortValues.Count )
        throw new ArgumentException( "The number of values must be lesser than or equal to the number of fields.", "sortValues" );

      JumpRequest jumpRequest = null;
      SortRequest sortRequest = null;
      FilterExpressionBase navigationFilterExpression = null;
      // Before means the sort values themselves are included. It maps to JumpStartPosition.Before
      // for a jump, or to the inclusive flag of the navigation filter.
      bool startInclusive = ( startPosition == StartPosition.Before );

      // Try use last state jump capability as sort string is more supported on 3-rd party expression filter translators.
      if( m_dataSourceProvider.CanJump )
      {
        JumpStartPosition jumpStartPosition = startInclusive ? JumpStartPosition.Before : JumpStartPosition.After;

        jumpRequest = new JumpRequest( sortValues.Select( value => new JumpValue( value ) ), jumpStartPosition );
        sortRequest = new SortRequest( sortOrder );
      }
      else if( NavigationFilterUtils.IsSupported( m_dataSourceProvider, sortOrder ) )
      {
        navigationFilterExpression = NavigationFilterUtils.CreateFilterExpression( sortOrder, sortValues, false, startInclusive );
      }
      else
        return false;

      // Check if masked or missing feature support is not overriden by specific capabilities.
      if( ( sortRequest != null ) && !m_dataSourceProvider.IsSortOrderSupported( sortRequest.SortDescriptions ) )
        return false;

      // The navigation filter is combined with the context's filter expression, not sent
      // separately.
      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, navigationFilterExpression );

      queryParameters = new CountQueryParameters( sortRequest, filterRequest, jumpRequest, null );

      return true;
    }

    /// <summary>
    /// Counts one group, identified by the leading sort values. It uses a FilterGroupRequest when
    /// the provider supports it, the two-argument navigation filter otherwise, and fails when
    /// neither applies. The argument checks are the same as in the position overload.
    /// </summary>
    private bool CreateCountRequest( DataSourceContext context, IList<object> sortValues, out CountQueryParameters queryParameters )
    {
      IList<SortDescription> sortOrder = this.GetCurrentSortOrder( context ).Take( sortValues.Count ).ToList();

      queryParameters = new CountQueryParameters();

      if( sortValues.Count == 0 )
        throw new ArgumentException( "At least one value must be specified.", "sortValues" );

      if( sortOrder.Count != sortValues.Count )
        throw new ArgumentException( "The number of values must be lesser than or equal to the number of fields.", "sortValues" );

      FilterGroupRequest filterGroupRequest = null;
      SortRequest sortRequest = null;
      FilterExpressionBase navigationFilterExpression = null;

      if( m_dataSourceProvider.CanFilterGroup )
      {
        filterGroupRequest = new FilterGroupRequest( sortValues.Select( value => new FilterGroupValue( value ) ) );
        sortRequest = new SortRequest( sortOrder );
      }
      else if( NavigationFilterUtils.IsSupported( m_dataSourceProvider, sortOrder ) )
      {
        navigationFilterExpression = NavigationFilterUtils.CreateFilterExpression( sortOrder, sortValues );
      }
      else
        return false;

      // Check if masked or missing feature support is not overriden by specific capabilities.
      if( ( sortRequest != null ) && !m_dataSourceProvider.IsSortOrderSupported( sortRequest.SortDescriptions ) )
        return false;

      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, navigationFilterExpression );

      queryParameters = new CountQueryParameters( sortRequest, filterRequest, null, filterGroupRequest );

      return true;
    }

    /// <summary>
    /// Returns false when the provider cannot count groups. The position's sorting reference must
    /// name the same properties, in order, as the leading fields of the current sort order;
    /// directions are not compared. An empty value list asks for the counts of every group at that
    /// depth. TargetGroup asks within the given group, and otherwise the counts start at the
    /// position.
    /// </summary>
    private bool CreateGroupCountRequest( CountParameters parameters, out GroupCountQueryParameters queryParameters )
    {
      queryParameters = new GroupCountQueryParameters();
      SortPosition filterGroupValuesPosition = parameters.StartPosition;

      if( filterGroupValuesPosition == null )
        throw new DataInternalException();

      if( !m_dataSourceProvider.CanGroupCount )
        return false;

      DataSourceContext context = parameters.Context;
      // The group depth equals the number of sort fields referenced by the position. For example,
      // a position built on two fields counts groups at the second level.
      int GroupLevelCount = filterGroupValuesPosition.SortingReference.Count;

      var propertyNames = from sortDescription in this.GetCurrentSortOrder( context )
                          select sortDescription.PropertyName;

      var propertyNamesList = propertyNames.Take( GroupLevelCount ).ToList();

      if( ( GroupLevelCount < 0 ) || ( GroupLevelCount > propertyNamesList.Count ) || !( propertyNamesList.SequenceEqual( filterGroupValuesPosition.SortingReference.Select( sd => sd.PropertyName ) ) ) )
        throw new DataInternalException();

      var sortValues = filterGroupValuesPosition.SortValues;
      if( sortValues.Count == 0 )
      {
        // if no group explicit values are defined ex. (user is into the ungrouped group).
        // Create a request that will return the counts of all groups for given GroupLevelCount
        // It will be used to insert new ungrouped group into a group row set.
        return this.CreateGroupCountRequest( context, GroupLevelCount, out queryParameters );
      }

      if( parameters.TargetGroup )
        return this.CreateGroupCountRequest( context, GroupLevelCount, sortValues, out queryParameters );

      return this.CreateGroupCountRequest( context.FilterContext, filterGroupValuesPosition.SortingReference, sortValues, filterGroupValuesPosition.StartPosition, out queryParameters );
    }

    /// <summary>
    /// Sorts on the first groupLevelCount fields of the current order and applies only the context
    /// filter, so the provider returns one count per group at that depth.
    /// </summary>
    private bool CreateGroupCountRequest( DataSourceContext context, int groupLevelCount, out GroupCountQueryParameters queryParameters )
    {
      queryParameters = new GroupCountQueryParameters();

      IList<SortDescription> sortOrder = this.GetCurrentSortOrder( context ).Take( groupLevelCount ).ToList();

      if( ( groupLevelCount < 0 ) || ( groupLevelCount > sortOrder.Count ) )
        throw new DataInternalException();

      SortRequest sortRequest = new SortRequest( sortOrder );
      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, null );

      queryParameters = new GroupCountQueryParameters( sortRequest, filterRequest, null, null, null, null );

      return true;
    }

    /// <summary>
    /// Uses the position's own sorting reference, including its directions, rather than the current
    /// order. Support for the order is checked first. The start is expressed as a state jump or a
    /// navigation filter, and the sort request is always sent.
    /// </summary>
    private bool CreateGroupCountRequest( DataSourceFilterContext context, IList<SortDescription> sortOrder, IList<object> groupValues, StartPosition startPosition, out GroupCountQueryParameters queryParameters )
    {
      queryParameters = new GroupCountQueryParameters();

      if( sortOrder == null )
        throw new ArgumentNullException( "sortOrder" );

      if( sortOrder.Count == 0 )
        throw new DataInternalException();

      if( groupValues.Count == 0 )
        throw new ArgumentException( "At least one value must be specified.", "groupValues" );

      if( groupValues.Count > sortOrder.Count )
        throw new ArgumentException( "The number of values must be lesser than or equal to the number of fields.", "groupValues" );

      if( !m_dataSourceProvider.IsSortOrderSupported( sortOrder ) )
        return false;

      JumpRequest jumpRequest = null;
      FilterExpressionBase navigationFilterExpression = null;
      bool startInclusive = ( startPosition == StartPosition.Before );

      // Try use last state jump capability as sort string is more supported on 3-rd party expression filter translators.
      if( m_dataSourceProvider.CanJump )
      {
        JumpStartPosition jumpStartPosition = startInclusive ? JumpStartPosition.Before : JumpStartPosition.After;

        jumpRequest = new JumpRequest( groupValues.Select( value => new JumpValue( value ) ), jumpStartPosition );
      }
      else if( NavigationFilterUtils.IsSupported( m_dataSourceProvider, sortOrder ) )
      {
        navigationFilterExpression = NavigationFilterUtils.CreateFilterExpression( sortOrder, groupValues, false, startInclusive );
      }
      else
        return false;


      SortRequest sortRequest = new SortRequest( sortOrder );
      FilterRequest filterRequest = this.CreateFilterRequest( context, navigationFilterExpression );

      queryParameters = new GroupCountQueryParameters( sortRequest, filterRequest, jumpRequest, null, null, null );

      return true;
    }

    /// <summary>
    /// Restricts to the group named by groupValues, using the current order truncated to
    /// groupLevelCount. It uses a FilterGroupRequest when supported and a navigation filter
    /// otherwise, and always sends the sort request.
    /// </summary>
    private bool CreateGroupCountRequest( DataSourceContext context, int groupLevelCount, IList<object> groupValues, out GroupCountQueryParameters queryParameters )
    {
      queryParameters = new GroupCountQueryParameters();

      IList<SortDescription> sortOrder = this.GetCurrentSortOrder( context ).Take( groupLevelCount ).ToList();

      if( ( groupLevelCount < 0 ) || ( groupLevelCount > sortOrder.Count ) )
        throw new DataInternalException();

      if( groupValues.Count == 0 )
        throw new ArgumentException( "At least one value must be specified.", "groupValues" );

      if( groupValues.Count > sortOrder.Count )
        throw new ArgumentException( "The number of values must be lesser than or equal to the number of fields.", "groupValues" );

      if( !m_dataSourceProvider.IsSortOrderSupported( sortOrder ) )
        return false;

      FilterGroupRequest filterGroupRequest = null;
      FilterExpressionBase navigationFilterExpression = null;

      if( m_dataSourceProvider.CanFilterGroup )
      {
        filterGroupRequest = new FilterGroupRequest( groupValues.Select( value => new FilterGroupValue( value ) ) );
      }
      else if( NavigationFilterUtils.IsSupported( m_dataSourceProvider, sortOrder ) )
      {
        navigationFilterExpression = NavigationFilterUtils.CreateFilterExpression( sortOrder, groupValues );
      }
      else
        return false;

      SortRequest sortRequest = new SortRequest( sortOrder );
      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, navigationFilterExpression );

      queryParameters = new GroupCountQueryParameters( sortRequest, filterRequest, null, filterGroupRequest, null, null );

      return true;
    }

    /// <summary>
    /// Builds a single-direction query. For backward travel the sort order is reversed, so Skip and
    /// Take always run forward. The start becomes an item jump, a state jump or a navigation
    /// filter; an edge needs none. Skip is the absolute move count and Take is the absolute fetch
    /// count. Returns false for a zero fetch, an unsupported order or an unusable sort position.
    /// </summary>
    private bool CreateDataRequest( DataSourceContext context, SourcePosition startPosition, long moveCount, int fetchCount, out DataQueryParameters queryParameters, out bool useNavigationFilter )
    {
      queryParameters = new DataQueryParameters();
      useNavigationFilter = false;

      // BeginJumpMoveAndFetchOneWay raises an internal error on false, which is why
      // HandleOneWayAction never passes a zero fetch.
      if( fetchCount == 0 )
        return false;

      bool moveDirectionIsForward = ( Math.Sign( moveCount + fetchCount ) >= 0 );
      // For example, with fields Name ascending and Id descending, backward travel queries Name
      // descending and Id ascending.
      IList<SortDescription> sortOrder = this.GetCurrentSortOrder( context, !moveDirectionIsForward ).ToList();

      if( !m_dataSourceProvider.IsSortOrderSupported( sortOrder ) )
        return false;

      SortRequest sortRequest = new SortRequest( sortOrder );
      ItemJumpRequest itemJumpRequest = null;
      JumpRequest stateJumpRequest = null;
      FilterExpressionBase navigationFilterExpression = null;

      // Set other parameters using information taken from source position.
      if( startPosition.IsOutOfBound )
      {
        // Zero moves at an edge are answered by HandleOutOfBoundMove before reaching here, so a
        // zero move at this point is an internal error.
        if( moveCount == 0 )
          throw new DataInternalException();

        // The first step off an edge lands on the first item, so one step is removed from the
        // skip. For example, a move of +3 and fetch of +2 from BeforeFirst becomes skip 2 and take
        // 2.
        moveCount += -Math.Sign( moveCount );
      }
      else if( startPosition is ItemPosition )
      {
        T itemPositionData = ( ( ItemPosition )startPosition ).Item as T;

        if( itemPositionData == null )
          throw new DataInternalException();

        itemJumpRequest = new ItemJumpRequest( itemPositionData );
      }
      else if( startPosition is SortPosition )
      {
        // One step is taken off the move for a sort position too, matching the unit removed from
        // the offset in EndJumpMoveAndFetchOneWay.
        moveCount += -Math.Sign( moveCount );
        SortPosition sortPosition = ( SortPosition )startPosition;
        // Truth table: Before with forward gives false, Before with backward gives true, After
        // with forward gives true, After with backward gives false.
        bool moveDirectionIsInclusive = ( ( sortPosition.StartPosition == StartPosition.Before ) ^ moveDirectionIsForward );

        // Try to use last state jump
        if( m_dataSourceProvider.CanJump )
        {
          var jumpValues = sortPosition.SortValues.Select( value => new JumpValue( value ) );
          // Inclusive maps to a jump After, and exclusive maps to a jump Before.
          JumpStartPosition jumpStartPosition = moveDirectionIsInclusive ? JumpStartPosition.After : JumpStartPosition.Before;

          stateJumpRequest = new JumpRequest( jumpValues, jumpStartPosition );
        }
        else if( !m_dataSourceProvider.IsPrimaryKeyVolatile )
        {
          IList<object> sortValues = sortPosition.SortValues;
          IList<SortDescription> trimmedSortOrder = ( IList<SortDescription> )sortOrder.Take( sortValues.Count ).ToList();

          if( sortValues.Count > trimmedSortOrder.Count )
            throw new DataInternalException();

          bool startInclusive = !moveDirectionIsInclusive;

          // Uses the reversed or forward order already chosen above, truncated to the number of
          // sort values.
          navigationFilterExpression = NavigationFilterUtils.CreateFilterExpression( trimmedSortOrder, sortValues, false, startInclusive );
        }
        else
          return false;
      }
      else
        return false;

      SkipRequest skipRequest = null;

      // A zero move sends no SkipRequest at all, rather than a skip of zero.
      if( moveCount != 0 )
        skipRequest = new SkipRequest( Math.Abs( moveCount ) );

      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, navigationFilterExpression );
      TakeRequest takeRequest = new TakeRequest( Math.Abs( fetchCount ) );

      // The caller uses this flag to drop the provider's total count.
      useNavigationFilter = ( navigationFilterExpression != null );
      queryParameters = new DataQueryParameters( takeRequest, skipRequest, sortRequest, filterRequest, itemJumpRequest, stateJumpRequest );

      return true;
    }

    /// <summary>
    /// Covers the whole filtered source, with no sort or group restriction, and always succeeds.
    /// </summary>
    private bool CreateStatRequest( DataSourceContext context, StatFunction statFunction, out StatQueryParameters queryParameters )
    {
      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, null );

      StatRequest statRequest = new StatRequest( statFunction );
      queryParameters = new StatQueryParameters( statRequest, null, filterRequest, null );

      return true;
    }

    /// <summary>
    /// Restricts the statistic to one group using a FilterGroupRequest, or a navigation filter when
    /// that is unavailable. The argument checks match the count overloads.
    /// </summary>
    private bool CreateStatRequest( DataSourceContext context, StatFunction statFunction, IList<object> sortValues, out StatQueryParameters queryParameters )
    {
      queryParameters = new StatQueryParameters();

      IList<SortDescription> sortOrder = this.GetCurrentSortOrder( context ).Take( sortValues.Count ).ToList();

      if( sortValues.Count == 0 )
        throw new ArgumentException( "At least one value must be specified.", "sortValues" );

      if( sortOrder.Count != sortValues.Count )
        throw new ArgumentException( "The number of values must be lesser than or equal to the number of fields.", "sortValues" );

      FilterGroupRequest filterGroupRequest = null;
      SortRequest sortRequest = null;
      FilterExpressionBase navigationFilterExpression = null;

      if( m_dataSourceProvider.CanFilterGroup )
      {
        filterGroupRequest = new FilterGroupRequest( sortValues.Select( value => new FilterGroupValue( value ) ) );
        sortRequest = new SortRequest( sortOrder );
      }
      else if( NavigationFilterUtils.IsSupported( m_dataSourceProvider, sortOrder ) )
      {
        navigationFilterExpression = NavigationFilterUtils.CreateFilterExpression( sortOrder, sortValues );
      }
      else
        return false;

      // Check if masked or missing feature support is not overriden by specific capabilities.
      if( ( sortRequest != null ) && !m_dataSourceProvider.IsSortOrderSupported( sortRequest.SortDescriptions ) )
        return false;

      FilterRequest filterRequest = this.CreateFilterRequest( context.FilterContext, navigationFilterExpression );

      StatRequest statRequest = new StatRequest( statFunction );

      queryParameters = new StatQueryParameters( statRequest, sortRequest, filterRequest, filterGroupRequest );

      return true;
    }

    /// <returns>A sequence of <see cref="SortDescription"/> instances.</returns>
    private IEnumerable<SortDescription> GetCurrentSortOrder( DataSourceContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      return context.GetCurrentCompleteSortOrder();
    }

    /// <returns>A sequence of <see cref="SortDescription"/> instances.</returns>
    private IEnumerable<SortDescription> GetCurrentSortOrder( DataSourceContext context, bool reverse )
    {
      foreach( SortDescription sortDescription in this.GetCurrentSortOrder( context ) )
      {
        if( reverse )
          yield return new SortDescription( sortDescription.PropertyName, ( sortDescription.Direction == ListSortDirection.Ascending ) ? ListSortDirection.Descending : ListSortDirection.Ascending );
        else
          yield return sortDescription;
      }

      yield break;
    }

    /// <summary>
    /// A null callback stays null. Otherwise the wrapper reads m_disposed when the provider
    /// completes, not when the call began.
    /// </summary>
    private AsyncCallback GetMiddleTierCallback( AsyncCallback callback )
    {
      if( callback == null )
        return null;

      return delegate( System.IAsyncResult asyncResult )
      {
        if( !m_disposed ) // Do not trigger callbacks when disposed.
          callback( asyncResult );
      };
    }

    /// <summary>
    /// Returns nothing when no items were added. When every added item passes the filter, the
    /// original event is reused. When only some pass, a new Add event carries just those. When none
    /// pass, nothing is returned. Without a predicate the event passes through unchanged.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsAdded( DataSourceFilterContext context, DataSourceChangedEventArgs e )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( ( e.NewItems == null ) || ( e.NewItems.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      List<DataSourceChangedEventArgs> result = new List<DataSourceChangedEventArgs>( 1 );

      Func<T, bool> predicate = this.CreateFilterPredicate( context );

      if( predicate != null )
      {
        List<object> items = ( from item in e.NewItems.Cast<T>()
                               where predicate( item )
                               select ( object )item ).ToList();

        if( items.Count == e.NewItems.Count )
          result.Add( e ); // Just post the whole event in cases where nothing changed.
        else if( items.Count > 0 )
          result.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Add, items, null ) ); // Dispatch only applicable items.
      }
      else
        result.Add( e ); // Just post the whole event in cases where no filter is available (nothing is removed).

      return result;
    }

    /// <summary>
    /// Mirrors the Add case for OldItems. Only removed items that pass the current filter are
    /// reported in a new Remove event; if all pass, the original event is reused.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsRemoved( DataSourceFilterContext context, DataSourceChangedEventArgs e )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( ( e.OldItems == null ) || ( e.OldItems.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      List<DataSourceChangedEventArgs> result = new List<DataSourceChangedEventArgs>( 1 );

      Func<T, bool> predicate = this.CreateFilterPredicate( context );

      if( predicate != null )
      {
        List<object> items = ( from item in e.OldItems.Cast<T>()
                               where predicate( item )
                               select ( object )item ).ToList();

        if( items.Count == e.OldItems.Count )
          result.Add( e ); // Just post the whole event in cases where nothing changed.
        else if( items.Count > 0 )
          result.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, items ) ); // Dispatch only applicable items.
      }
      else
        result.Add( e ); // Just post the whole event in cases where no filter is available (nothing is removed).

      return result;
    }

    /// <summary>
    /// Pairs OldItems[i] with NewItems[i] for each index below NewItems.Count. A pair where both
    /// pass becomes a replacement, only the old passing becomes a removal, and only the new passing
    /// becomes an addition. A pair where neither passes is dropped. For example, pairs passing as
    /// (yes, yes), (yes, no), (no, yes) give one Replace, one Remove and one Add event. The output
    /// order is Replace, Add, Remove.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsReplaced( DataSourceFilterContext context, DataSourceChangedEventArgs e )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( e.OldItems.Count == 0 )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      List<DataSourceChangedEventArgs> result = new List<DataSourceChangedEventArgs>();

      Func<T, bool> predicate = this.CreateFilterPredicate( context );

      if( predicate != null )
      {
        List<object> newChangedItems, newAddedItems, newRemovedItems, newReplacedItems;
        int itemCount = e.NewItems.Count;

        newChangedItems = new List<object>();
        newAddedItems = new List<object>();
        newRemovedItems = new List<object>();
        newReplacedItems = new List<object>();

        for( int i = 0; i < itemCount; i++ )
        {
          T oldT = ( T )e.OldItems[ i ];
          T newT = ( T )e.NewItems[ i ];
          bool oldIsApplicable = true;
          bool newIsApplicable = true;

          if( predicate != null )
          {
            oldIsApplicable = predicate( oldT );
            newIsApplicable = predicate( newT );
          }

          if( oldIsApplicable && newIsApplicable )
          {
            newReplacedItems.Add( oldT );
            newChangedItems.Add( newT );
          }
          else if( oldIsApplicable )
            newRemovedItems.Add( oldT );
          else if( newIsApplicable )
            newAddedItems.Add( newT );
        }

        // The original event is reused only when every pair passed on both sides.
        if( newReplacedItems.Count == itemCount )
          result.Add( e ); // Just post the whole event in cases where nothing changed.
        else
        {
          if( newReplacedItems.Count > 0 )
            result.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Replace, newChangedItems, newReplacedItems ) );

          if( newAddedItems.Count > 0 )
            result.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Add, newAddedItems, null ) );

          if( newRemovedItems.Count > 0 )
            result.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, newRemovedItems ) );
        }
      }
      else
        result.Add( e ); // Just post the whole event in cases where no filter is available (nothing is removed).

      return result;
    }

    /// <summary>
    /// Returns nothing for an empty or null change list, and otherwise forwards the event as is.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsChanged( DataSourceChangedEventArgs e )
    {
      if( ( e.ItemsChanged == null ) || ( e.ItemsChanged.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      // NOTE: Here, we assume that the item is applicable since it is passed through a filter first when created.
      return new DataSourceChangedEventArgs[] { e };
    }

    /// <summary>
    /// Returns null when there is neither a Filter nor a FilterExpression, and callers treat null
    /// as accept-all. Filter is applied to item.Data, while the compiled expression predicate
    /// receives the item itself, typed by the provider's ElementType and member-type lookup. When
    /// both exist, an item must pass both.
    /// </summary>
    private Func<T, bool> CreateFilterPredicate( DataSourceFilterContext context )
    {
      if( ( context == null )
       || ( ( context.Filter == null )
         && ( context.FilterExpression == null ) ) )
        return null;

      Func<T, bool> filterPredicate = null;

      if( context.Filter != null )
      {
        Predicate<object> filter = context.Filter;

        filterPredicate = delegate( T item ) { return filter( item.Data ); };
      }

      Func<T, bool> filterExpressionPredicate = null;

      if( context.FilterExpression != null )
      {
        PredicateBuilder builder = new PredicateBuilder( context.FilterExpression );
        Func<object, bool> newFilterExpressionPredicate = builder.ToPredicate<object>( m_dataSourceProvider.ElementType, m_dataSourceProvider.GetElementMemberType );

        filterExpressionPredicate = delegate( T item ) { return newFilterExpressionPredicate( item ); };
      }

      if( filterPredicate == null )
        return filterExpressionPredicate;

      if( filterExpressionPredicate == null )
        return filterPredicate;

      return delegate( T item ) { return filterPredicate( item ) && filterExpressionPredicate( item ); };
    }

    /// <summary>
    /// Combines the context's filter expression with the extra navigation expression through an
    /// AndFilterExpression, and keeps the Filter predicate as is. Returns null when neither a
    /// Filter nor any expression remains.
    /// </summary>
    private FilterRequest CreateFilterRequest( DataSourceFilterContext context, FilterExpressionBase filterExpression )
    {
      Predicate<object> filter = context.Filter;
      FilterExpressionBase filterExpressionResult = context.FilterExpression;

      if( filterExpression != null )
      {
        if( filterExpressionResult != null )
          filterExpressionResult = new AndFilterExpression( new FilterExpressionBase[] { filterExpressionResult, filterExpression } );
        else
          filterExpressionResult = filterExpression;
      }

      if( ( filter == null ) && ( filterExpressionResult == null ) )
        return null;

      return new FilterRequest( filter, filterExpressionResult );
    }

    /// <summary>
    /// Sets the flag before the base dispose runs. Queries already started are not cancelled, but
    /// their wrapped callbacks are suppressed, stat chains stop issuing queries, and later Begin
    /// calls complete with null.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      m_disposed = true;

      base.Dispose( disposing );
    }

    /// <summary>
    /// Throws ArgumentNullException for a null provider. Full synchronization is fixed once from
    /// the provider's IsAsynchronous flag and does not track later changes.
    /// </summary>
    internal DataSourceProviderEnumerator( DataSourceProvider dataSourceProvider )
    {
      if( dataSourceProvider == null )
        throw new ArgumentNullException( "dataSourceProvider" );

      m_dataSourceProvider = dataSourceProvider;

      m_isFullySynchronized = !dataSourceProvider.IsAsynchronous;
    }

    public override bool IsFullySynchronized
    {
      get
      {
        return m_isFullySynchronized;
      }
    }

    /// <summary>
    /// Call ids tag each kind of AsyncResult so End methods can validate or recognize them. As
    /// static fields of a generic class, there is one set per closed type T.
    /// </summary>
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid JumpMoveAndFetchOneWayCallId = DataUtils.CreateCallId();
    private static readonly Guid NilCountCallId = DataUtils.CreateCallId();
    private static readonly Guid NilGroupCountCallId = DataUtils.CreateCallId();
    private static readonly Guid GetStatValueCallId = DataUtils.CreateCallId();

    private readonly bool m_isFullySynchronized;
    private readonly DataSourceProvider m_dataSourceProvider;
    /// <summary>
    /// Written only by Dispose. It is read by Begin methods, wrapped callbacks, stat chains and
    /// change-event transformation.
    /// </summary>
    private bool m_disposed = false;
  }
}
