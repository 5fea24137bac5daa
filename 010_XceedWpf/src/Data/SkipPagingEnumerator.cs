/*
 * Satisfies one jump-move-and-fetch by issuing a chain of page-sized requests to the base paging
 * enumerator until the requested item count is collected or a page fails. The two lambdas share
 * local state: whether the first page was sent, the items gathered so far, the remaining count,
 * the total count and the first move count. The first page uses the caller's parameters with only
 * the fetch count changed. Every later page restarts from the last gathered item. Disposal ends
 * the chain with a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class SkipPagingEnumerator<T> : PagingEnumerator<T>
  {
    private bool m_disposed;

    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();

    internal SkipPagingEnumerator( IAsyncEnumerator childEnumerator, Func<int> pageSize )
      : base( childEnumerator, pageSize )
    {
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch(
      JumpMoveAndFetchParameters parameters,
      AsyncCallback callback, object state )
    {
      this.CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      // These locals are captured by both lambdas and persist across every page of one call.
      bool isFirstPage = true;
      List<T> currentItems = new List<T>();
      EstimateInt64 totalItemsCount = null;
      long? actualMoveCount = null;
      int remainingItemsCount = parameters.ExpectedFetchCount;

      Func<AsyncCallback, object, IAsyncResult> getPage = null;
      getPage = ( cb, st ) =>
      {
        // Each page asks the base for a fetch count based on what is still missing, so the last
        // page can be smaller.
        int pageSize = this.GetFetchCount( remainingItemsCount );

        JumpMoveAndFetchParameters jumpParameters;
        if( isFirstPage )
        {
          isFirstPage = false;
          jumpParameters = parameters.CreateWithNewFetchCount( pageSize );
        }
        else
        {
          // Later pages start from the last collected item and use the unit DataUtils.GetUnit
          // gives for the page size as the move count, instead of reapplying the caller's move.
          SourcePosition sourcePosition = new ItemPosition( currentItems.Last() );
          long moveCount = DataUtils.GetUnit( pageSize );
          jumpParameters = new JumpMoveAndFetchParameters( sourcePosition, moveCount, pageSize, parameters.ApproximateMove, parameters.Context );
        }

        return base.BeginJumpMoveAndFetch( jumpParameters, cb, st );
      };

      Func<AsyncResult, IAsyncResult, DependentCallResult> getNextPage = null;
      getNextPage = ( par, iar ) =>
      {
        JumpMoveAndFetchAsyncResult asyncResult = ( JumpMoveAndFetchAsyncResult )par;
        JumpMoveAndFetchResult<T> result = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

        if( m_disposed || result == null )
          return new DependentCallResult( null );

        // The newest reported total wins; when a page reports none, the earlier total is
        // downgraded with ToEstimate.
        if( result.TotalCount != null )
        {
          totalItemsCount = result.TotalCount;
        }
        else if( totalItemsCount != null )
        {
          totalItemsCount = totalItemsCount.ToEstimate();
        }

        // Only the first page's move reflects the caller's requested move; later moves are
        // internal steps between pages, so they are ignored.
        if( actualMoveCount == null )
          actualMoveCount = result.ActualMoveCount;

        if( result.FetchedItems != null )
        {
          var page = result.FetchedItems;

          currentItems.AddRange( page );
          // The remaining count falls by the page size times the fetch unit. For example, with a
          // unit of 1, a remaining count of 10 and a page of 4 items, 6 remain.
          remainingItemsCount -= page.Count * result.GetFetchUnit();
        }

        if( !result.Result || ( remainingItemsCount == 0 ) )
        {
          // The result counts as complete only if every page succeeded and exactly nothing
          // remains. A partial result still returns its items when at least one item was
          // collected, and returns null items otherwise.
          bool foundAll = result.Result && remainingItemsCount == 0;
          var items = ( foundAll || ( currentItems.Count > 0 ) ) ? currentItems : null;

          return new DependentCallResult( new JumpMoveAndFetchResult<T>( asyncResult, actualMoveCount, items, foundAll, result.EndPositionObject, result.EndPositionOffset, totalItemsCount ) );
        }

        // Passing getPage and getNextPage again schedules another page on the same outer async
        // result.
        return new DependentCallResult( null, getPage, getNextPage );
      };


      JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, callback, state, parameters );

      jumpMoveAndFetchAsyncResult.Start( getPage, getNextPage );

      return jumpMoveAndFetchAsyncResult;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      // The call id check rejects async results that were started by a different operation.
      asyncResult.ValidateCallEnd( JumpMoveAndFetchCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    protected override void Dispose( bool disposing )
    {
      // The pending page lambdas read this flag and end the chain with a null result.
      m_disposed = true;

      base.Dispose( disposing );
    }
  }
}
