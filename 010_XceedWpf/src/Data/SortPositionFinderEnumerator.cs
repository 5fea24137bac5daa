/*
 * Handles jumps to a SortPosition when the data source provider can neither jump to sort values
 * directly nor use navigation filters with stable primary keys. It turns the sort position into an
 * index from BeforeFirst and then reissues the caller's request as a positional move. It first
 * learns the source size, from Count when available and otherwise by doubling probe jumps. It then
 * binary-searches indices 1 to size, jumping to each candidate and comparing the item found there
 * with the target. Other positions go straight to the child enumerator. Each stage is an
 * AsyncResult that chains begin and end lambdas, and m_disposed cuts any stage short.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class SortPositionFinderEnumerator<T> : AsyncParentEnumerator<T> where T : RawDataItem
  {
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid GetDataSourceSizeCallId = DataUtils.CreateCallId();
    private static readonly Guid EstimateDataSourceSizeCallId = DataUtils.CreateCallId();
    private static readonly Guid FindPositionCallId = DataUtils.CreateCallId();
    private static readonly Guid BinarySearchCallId = DataUtils.CreateCallId();
    /// <summary>
    /// This is the first probe distance used to estimate the source size; each successful probe
    /// doubles it.
    /// </summary>
    private const long UnknownSize = 1000L;

    private bool m_disposed;
    private readonly DataSourceProvider m_dataSourceProvider;
    private readonly IContextualCompareHelper<T> m_compareHelper;

    internal SortPositionFinderEnumerator(
      IAsyncEnumerator childEnumerator,
      DataSourceProvider dataSourceProvider,
      IContextualCompareHelper<T> compareHelper )
      : base( childEnumerator )
    {
      if( dataSourceProvider == null )
        throw new ArgumentNullException( "dataSourceProvider" );

      if( compareHelper == null )
        throw new ArgumentNullException( "compareHelper" );

      m_dataSourceProvider = dataSourceProvider;
      m_compareHelper = compareHelper;
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
    {
      this.CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, callback, state, parameters );

      // When HandleSortPosition returns true it has already started the async result with its own
      // chain; otherwise the request passes through unchanged.
      if( !this.HandleSortPosition( jumpMoveAndFetchAsyncResult, parameters ) )
      {
        Func<AsyncCallback, object, IAsyncResult> beginFetch = ( cb, st ) => base.BeginJumpMoveAndFetch( parameters, cb, st );
        Func<AsyncResult, IAsyncResult, DependentCallResult> endFetch = ( par, iar ) =>
          new DependentCallResult( base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) );

        jumpMoveAndFetchAsyncResult.Start( beginFetch, endFetch );
      }

      return jumpMoveAndFetchAsyncResult;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( JumpMoveAndFetchCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    protected override void Dispose( bool disposing )
    {
      m_disposed = true;

      base.Dispose( disposing );
    }

    private bool HandleSortPosition( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
    {
      var targetPosition = parameters.SourcePosition as SortPosition;

      if( targetPosition == null )
        return false;

      // Only the sort descriptions that actually have values take part in the jump and the search.
      var targetPositionSortDescriptions = targetPosition.SortingReference.Take( targetPosition.SortValues.Count );

      if( m_dataSourceProvider.CanJumpTo( targetPositionSortDescriptions ) )
        return false;

      if( NavigationFilterUtils.IsSupported( m_dataSourceProvider, targetPosition.SortingReference )
        && !m_dataSourceProvider.IsPrimaryKeyVolatile )
      {
        return false;
      }

      // The search reaches candidate indices by skipping from BeforeFirst, so a provider that
      // cannot skip is rejected here.
      if( !m_dataSourceProvider.CanSkip )
        throw new InvalidOperationException( "An attempt was made to use a DataSourceProvider that does not support skipping." );

      var sortedPropertyNames = targetPositionSortDescriptions.Select( item => item.PropertyName ).Distinct().ToList();
      // This is true when every primary key property is among the sorted properties with values,
      // meaning the target names one item. An empty key list also yields true.
      bool isTargetingAnItem = m_dataSourceProvider.PrimaryKeyInfo.Select( pk => sortedPropertyNames.Contains( pk.PropertyName ) ).All( result => result );
      bool isQueringForward = DataUtils.IsQueryingForward( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      DataSourceContext context = parameters.Context;

      asyncResult.AddDependentCall(
          ( cb, st ) =>
          {
            return BeginGetDataSourceSize( context, cb, st );
          }, ( par, iar ) =>
          {
            return new DependentCallResult( this.EndGetDataSourceSize( iar ) );
          } );

      // Runs after the size call and reads the data source size from the state argument, cast to
      // long.
      asyncResult.AddDependentCall(
          ( cb, st ) =>
          {
            return this.BeginFindPosition( context, targetPosition, isTargetingAnItem, isQueringForward, ( long )st, cb, st );
          }, ( par, iar ) =>
          {
            long sourcePosition = this.EndFindPosition( iar );

            if( m_disposed )
              return new DependentCallResult( null );

            // Turns the found index into the final positional request, which continues on the same
            // async result.
            return this.HandleSortPositionResult( parameters, sourcePosition );
          } );

      asyncResult.Start();

      return true;
    }

    private IAsyncResult BeginGetDataSourceSize( DataSourceContext context, AsyncCallback callback, object state )
    {
      AsyncResult asyncResult = new AsyncResult( GetDataSourceSizeCallId, callback, state );

      Func<AsyncCallback, object, IAsyncResult> beginGetDataSourceSize =
        ( cb, st ) =>
        {
          return this.BeginEstimateDataSourceSize( context, cb, st );
        };
      Func<AsyncResult, IAsyncResult, DependentCallResult> endGetDataSourceSize =
        ( par, iar ) =>
        {
          return new DependentCallResult( this.EndEstimateDataSourceSize( iar ) );
        };

      // A count is preferred. When the count or its value is missing and the enumerator is not
      // disposed, the code falls back to probing.
      if( m_dataSourceProvider.CanCount )
      {
        Func<AsyncCallback, object, IAsyncResult> beginGetCount =
          ( cb, st ) =>
          {
            var countParameters = new CountParameters( context );
            return this.BeginCount( countParameters, cb, st );
          };
        Func<AsyncResult, IAsyncResult, DependentCallResult> endGetCount =
          ( par, iar ) =>
          {
            CountResult countResult = this.EndCount( iar );

            if( ( countResult != null ) && ( countResult.Count != null ) )
              return new DependentCallResult( countResult.Count.Value );

            if( m_disposed )
              return new DependentCallResult( null );

            return new DependentCallResult( null, beginGetDataSourceSize, endGetDataSourceSize );
          };

        asyncResult.Start( beginGetCount, endGetCount );
      }
      else
      {
        asyncResult.Start( beginGetDataSourceSize, endGetDataSourceSize );
      }

      return asyncResult;
    }

    private long EndGetDataSourceSize( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetDataSourceSizeCallId );

      // After disposal the size is reported as 0, which makes BeginFindPosition finish at position
      // 0 without searching.
      if( m_disposed )
        return 0;

      return asyncResult.GetCallResult<long>();
    }

    private IAsyncResult BeginEstimateDataSourceSize( DataSourceContext context, AsyncCallback callback, object state )
    {
      const int emptyFetchCount = 0;

      AsyncResult asyncResult = new AsyncResult( EstimateDataSourceSizeCallId, callback, state );

      // Each probe jumps this far from BeforeFirst without fetching, then doubles the distance.
      // For example, if 1000 and 2000 succeed and 4000 fails, the size is 4000.
      long position = UnknownSize;
      Func<AsyncCallback, object, IAsyncResult> beginTestDataSourceSize = null;
      beginTestDataSourceSize =
        ( cb, st ) =>
        {
          JumpMoveAndFetchParameters parameters = new JumpMoveAndFetchParameters( SourcePosition.BeforeFirst, position, emptyFetchCount, context );
          return base.BeginJumpMoveAndFetch( parameters, cb, st );
        };

      Func<AsyncResult, IAsyncResult, DependentCallResult> endTestDataSourceSize = null;
      endTestDataSourceSize =
        ( par, iar ) =>
        {
          JumpMoveAndFetchResult<T> jumpMoveAndFetchResult = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

          // A total count reported by any probe ends the estimation immediately.
          if( ( jumpMoveAndFetchResult != null ) && ( jumpMoveAndFetchResult.TotalCount != null ) )
            return new DependentCallResult( jumpMoveAndFetchResult.TotalCount.Value );

          if( m_disposed || ( jumpMoveAndFetchResult == null ) || ( !jumpMoveAndFetchResult.Result ) )
            return new DependentCallResult( position );

          try
          {
            // If doubling would overflow, long.MaxValue is used as the size instead.
            position = checked(position * 2);
          }
          catch( OverflowException )
          {
            return new DependentCallResult( long.MaxValue );
          }

          return new DependentCallResult( null, beginTestDataSourceSize, endTestDataSourceSize );
        };

      asyncResult.Start( beginTestDataSourceSize, endTestDataSourceSize );

      return asyncResult;
    }

    private long EndEstimateDataSourceSize( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( EstimateDataSourceSizeCallId );

      return asyncResult.GetCallResult<long>();
    }

    private IAsyncResult BeginFindPosition(
      DataSourceContext context,
      SortPosition targetPosition,
      bool isTargetingAnItem,
      bool isQueryingForward,
      long dataSourceSize,
      AsyncCallback callback,
      object state )
    {
      AsyncResult asyncResult = new AsyncResult( FindPositionCallId, callback, state );

      // An empty source or a disposed enumerator yields position 0 synchronously.
      if( !m_disposed && dataSourceSize > 0 )
      {
        asyncResult.Start(
          ( cb, st ) =>
          {
            return this.BeginBinarySearch(
              context, targetPosition, isTargetingAnItem, isQueryingForward,
              1, dataSourceSize, cb, st );
          }, ( par, iar ) =>
          {
            return new DependentCallResult( this.EndBinarySearch( iar ) );
          } );
      }
      else
      {
        asyncResult.StartSync( 0L );
      }

      return asyncResult;
    }

    private long EndFindPosition( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( FindPositionCallId );

      return asyncResult.GetCallResult<long>();
    }

    private IAsyncResult BeginBinarySearch(
      DataSourceContext context,
      SortPosition targetPosition,
      bool isTargetingAnItem,
      bool isQueryingForward,
      long lowerBound,
      long upperBound,
      AsyncCallback callback,
      object state )
    {
      AsyncResult asyncResult = new AsyncResult( BinarySearchCallId, callback, state );

      long center = 0;
      Func<AsyncCallback, object, IAsyncResult> beginSearch = null;
      beginSearch = ( cb, st ) =>
        {
          // Computing the middle this way avoids adding the two bounds together. For example,
          // lower 1 and upper 10 give a center of 5.
          center = lowerBound + ( ( upperBound - lowerBound ) / 2 );

          var parameters = new JumpMoveAndFetchParameters( SourcePosition.BeforeFirst, center, 0, context );

          return base.BeginJumpMoveAndFetch( parameters, cb, st );
        };
      Func<AsyncResult, IAsyncResult, DependentCallResult> endSearch = null;
      endSearch = ( par, iar ) =>
        {
          JumpMoveAndFetchResult<T> result = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

          if( m_disposed || ( result == null ) )
            return new DependentCallResult( 0L );

          SourcePosition sourcePosition = result.EndPositionObject;

          int compareResult;
          if( sourcePosition is ItemPosition )
          {
            T currentItem = ( ( ItemPosition )sourcePosition ).Item as T;

            compareResult = m_compareHelper.Compare( context, targetPosition, currentItem );

            // When the target names one item and the comparison is not zero, the code compares
            // again with the opposite start position. If the two comparisons disagree, the item
            // lies between the Before and After bounds of the target and is treated as a match.
            if( ( isTargetingAnItem ) && ( compareResult != 0 ) )
            {
              //Couldn't find the needed item, try with opposite start position and compare multiple times.
              SortPosition oppositeTarget = new SortPosition(
                targetPosition.SortingReference,
                targetPosition.SortValues,
                ( targetPosition.StartPosition == StartPosition.Before ) ? StartPosition.After : StartPosition.Before );

              if( m_compareHelper.Compare( context, oppositeTarget, currentItem ) != compareResult )
                compareResult = 0;
            }

            if( compareResult == 0 )
            {
              long offset = 0;
              // After with a forward query gives +1, Before with a backward query gives -1, and
              // the other two combinations give 0. For example, a match at 5 that is After and
              // forward returns 6.
              if( ( targetPosition.StartPosition == StartPosition.Before ) == ( !isQueryingForward ) )
              {
                offset = ( isQueryingForward ) ? 1 : -1;
              }

              return new DependentCallResult( center + offset );
            }
          }
          else if( sourcePosition.IsBeforeFirst )
          {
            return new DependentCallResult( 0L );
          }
          else if( sourcePosition.IsAfterLast )
          {
            // Landing after the last item means the center is past the data: the search either
            // stops on a collapsed range or treats the target as lower.
            if( lowerBound >= upperBound )
            {
              return new DependentCallResult( center );
            }
            else
            {
              compareResult = -1;
            }
          }
          else
          {
            throw new DataInternalException();
          }

          // A negative comparison moves the upper bound below the center; otherwise the lower
          // bound moves above it.
          if( compareResult < 0 )
          {
            upperBound = center - 1;
          }
          else
          {
            lowerBound = center + 1;
          }

          if( lowerBound > upperBound )
          {
            // Once the bounds cross, a forward query takes the lower bound and a backward query
            // the upper. For example, with lower 5 and upper 4, forward gives 5 and backward gives
            // 4.
            return new DependentCallResult( ( isQueryingForward ) ? lowerBound : upperBound );
          }

          return new DependentCallResult( null, beginSearch, endSearch );
        };

      asyncResult.Start( beginSearch, endSearch );

      return asyncResult;
    }

    private long EndBinarySearch( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( BinarySearchCallId );

      return asyncResult.GetCallResult<long>();
    }

    private DependentCallResult HandleSortPositionResult(
      JumpMoveAndFetchParameters parameters,
      long targetPosition )
    {
      int fetchCount = parameters.ExpectedFetchCount;
      // The caller's move is added to the found index, less one step in the move's direction. For
      // example, index 7 with a move of 3 gives 9, while a move of 0 gives 7.
      long moveCount = targetPosition + parameters.ExpectedMoveCount;

      SortPosition targetSortPosition = parameters.SourcePosition as SortPosition;
      if( targetSortPosition != null )
      {
        moveCount -= Math.Sign( parameters.ExpectedMoveCount );
      }

      // A request that neither moves nor fetches from BeforeFirst is given a fetch of 1. The extra
      // item is dropped below because this fetch count no longer matches the caller's.
      if( ( moveCount == 0 ) && ( fetchCount == 0 ) )
      {
        fetchCount = 1;
      }

      var newParameters = new JumpMoveAndFetchParameters(
        SourcePosition.BeforeFirst,
        moveCount,
        fetchCount,
        parameters.ApproximateMove,
        parameters.Context );

      Func<AsyncCallback, object, IAsyncResult> beginPositionalFetchAndMove =
        ( cb, st ) =>
        {
          return base.BeginJumpMoveAndFetch( newParameters, cb, st );
        };
      Func<AsyncResult, IAsyncResult, DependentCallResult> endPositionalFetchAndMove =
        ( par, iar ) =>
        {
          var innerResult = ( JumpMoveAndFetchAsyncResult )iar;
          var outerResult = ( JumpMoveAndFetchAsyncResult )par;

          JumpMoveAndFetchResult<T> result = base.EndJumpMoveAndFetch( innerResult );


          if( result == null )
            return new DependentCallResult( null );

          long? newExpectedMoveCount;
          ICollection<T> items;

          // With no items fetched, the inner move count is measured from BeforeFirst, so the
          // calibrated index is subtracted to express it relative to the sort position. For
          // example, actual 9, index 7 and a caller move of 3 give 9 - (7 - 1) = 3.
          if( result.FetchedItems == null )
          {
            //The innerResult.ActualMoveCount is based on the position fetched.
            //So we need to adjust the real movecount based on the size of the page and the sort position fetched.
            if( result.ActualMoveCount != null )
            {
              long calibratedTargetPosition = targetPosition;

              if( targetSortPosition != null )
              {
                // Only substract the move count from the target position when it has not been
                // calibrated by an earlier call to the inner EndJumpMoveAndFetch.
                if( result.ExpectedMoveCount != 0 && result.ExpectedMoveCount != result.ActualMoveCount)
                {
                  calibratedTargetPosition -= Math.Sign( result.ExpectedMoveCount );
                }
                else
                {
                  calibratedTargetPosition -= Math.Sign( parameters.ExpectedMoveCount );
                }
              }

              newExpectedMoveCount = result.ActualMoveCount - calibratedTargetPosition;
            }
            else
            {
              newExpectedMoveCount = null;
            }
          }
          else
          {
            // When items were fetched, the caller's expected move is reported as the actual move.
            newExpectedMoveCount = outerResult.ExpectedMoveCount;
          }

          items = result.FetchedItems;
          // This replaces the single item that was forced above with an empty list.
          if( ( outerResult.ExpectedFetchCount != fetchCount ) && ( items != null ) && ( items.Count > 0 ) )
          {
            items = new List<T>( 0 );
          }

          return new DependentCallResult(
            new JumpMoveAndFetchResult<T>(
              outerResult,
              newExpectedMoveCount,
              items,
              result.Result,
              result.EndPositionObject,
              result.EndPositionOffset,
              result.TotalCount ) );
        };

      // The result is null, so the outer async result continues with the positional fetch instead
      // of finishing here.
      return new DependentCallResult( null, beginPositionalFetchAndMove, endPositionalFetchAndMove );
    }
  }
}
