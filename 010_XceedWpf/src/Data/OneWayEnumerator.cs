/*
 * Serves a jump-move-and-fetch request using calls that each move and fetch in one direction only.
 * BeginJumpMoveAndFetch chooses a path. If the move and fetch run the same way, or either count is
 * zero, the request goes straight to the base class. Otherwise it becomes one overshooting call
 * that fetches backward, with the items reversed afterwards, or a move followed by a separate
 * fetch from the reached position. Each path runs inside a JumpMoveAndFetchAsyncResult tagged with
 * its own call id, and the two-way completion callbacks check m_disposed before building a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class OneWayEnumerator<T> : AsyncParentEnumerator<T>
  {
    #region Fields

    /// <summary>
    /// Set by Dispose. The completion callbacks of the two-way paths read it and end with an empty
    /// DependentCallResult rather than build a result after disposal has begun.
    /// </summary>
    private bool m_disposed;

    #endregion

    #region Constructors & Destructor

    internal OneWayEnumerator( IAsyncEnumerator childEnumerator )
      : base( childEnumerator )
    {
    }

    #endregion Constructors & Destructor

    #region Async Abstract Members Overrides

    /// <summary>
    /// One id per kind of async result, so that each End method's ValidateCallEnd can check that it
    /// received a result created by its own Begin method.
    /// </summary>
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid GetOneWayActionCallId = DataUtils.CreateCallId();
    private static readonly Guid GetTwoWayActionCallId = DataUtils.CreateCallId();
    private static readonly Guid GetTwoWayActionReversedCallId = DataUtils.CreateCallId();

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback callback, Object state )
    {
      // The counts are checked before any async result is created or started.
      this.CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      JumpMoveAndFetchAsyncResult asyncResult = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, callback, state, parameters );

      // HandleOneWayAction and HandleTwoWayAction test complementary conditions, so for any counts
      // exactly one of them starts asyncResult and returns true.
      if( ( !HandleOneWayAction( asyncResult, parameters ) )
      && ( !HandleTwoWayAction( asyncResult, parameters ) ) )
        throw new DataInternalException();

      return asyncResult;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      // Rejects a result not created by BeginJumpMoveAndFetch, then returns whatever the started
      // chain of dependent calls produced.
      asyncResult.ValidateCallEnd( JumpMoveAndFetchCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    protected override void Dispose( bool disposing )
    {
      // The flag is raised before the base class disposes, so two-way callbacks that complete
      // afterwards see it.
      m_disposed = true;

      base.Dispose( disposing );
    }

    #endregion Async Abstract Members Overrides

    #region Private Methods

    /// <summary>
    /// Takes requests that need no change of direction: a zero move, a zero fetch, or a move that
    /// IsQueryingForward classifies the same way as a zero move with the same fetch. For example,
    /// move 10 with fetch 0 and move 0 with fetch -3 both land here. Otherwise it returns false
    /// without starting anything.
    /// </summary>
    private bool HandleOneWayAction( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
    {
      Int64 moveCount = parameters.ExpectedMoveCount;
      Int32 fetchCount = parameters.ExpectedFetchCount;

      if( ( moveCount == 0 )
        || ( fetchCount == 0 )
        || ( DataUtils.IsQueryingForward( moveCount, fetchCount ) == DataUtils.IsQueryingForward( 0, fetchCount ) ) )
      {
        // The whole request becomes a single dependent call of asyncResult; the end step passes
        // the inner result on unchanged.
        Func<AsyncCallback, Object, IAsyncResult> begin = ( cb, st ) => this.BeginJumpMoveAndFetchOneWay( parameters, cb, st );
        Func<AsyncResult, IAsyncResult, DependentCallResult> end = ( par, iar ) => this.EndJumpMoveAndFetchOneWay( ( JumpMoveAndFetchAsyncResult )iar );

        asyncResult.Start( begin, end );

        return true;
      }

      return false;
    }

    /// <summary>
    /// Takes requests whose move and fetch point in opposite directions. It first offers them to
    /// HandleTwoWayActionReversed, which serves them with one combined call. Only when that
    /// declines does it fall back to a move with no fetch, followed by a fetch from the end
    /// position.
    /// </summary>
    private bool HandleTwoWayAction( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
    {
      Int64 moveCount = parameters.ExpectedMoveCount;
      Int32 fetchCount = parameters.ExpectedFetchCount;


      if( ( moveCount == 0 )
      || ( fetchCount == 0 )
      || ( DataUtils.IsQueryingForward( moveCount, fetchCount ) == DataUtils.IsQueryingForward( 0, fetchCount ) ) )
        return false;

      if( this.HandleTwoWayActionReversed( asyncResult, parameters ) )
        return true;


      Func<AsyncCallback, Object, IAsyncResult> begin = ( cb, st ) => this.BeginJumpMoveAndFetchTwoWays( parameters, cb, st );
      Func<AsyncResult, IAsyncResult, DependentCallResult> end = ( par, iar ) => this.EndJumpMoveAndFetchTwoWays( ( JumpMoveAndFetchAsyncResult )iar );

      asyncResult.Start( begin, end );

      return true;
    }

    /// <summary>
    /// Accepts opposite-direction requests that one call can serve by moving to the far end of the
    /// wanted window and fetching back. For an in-bound source it declines when the move is too
    /// short: |move| &lt; |fetch| - 1, or, for a SortPosition source, |move| &lt; |fetch|. For
    /// example, |move| 2 and |fetch| 5 give 2 &lt; 4, so it declines; |move| 4 and |fetch| 5 are
    /// accepted unless the source is a SortPosition. An out-of-bound source is always accepted.
    /// </summary>
    private bool HandleTwoWayActionReversed( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
    {
      Int64 moveCount = parameters.ExpectedMoveCount;
      Int32 fetchCount = parameters.ExpectedFetchCount;


      if( ( moveCount == 0 )
      || ( fetchCount == 0 )
      || ( DataUtils.IsQueryingForward( moveCount, fetchCount ) == DataUtils.IsQueryingForward( 0, fetchCount ) ) )
        return false;


      SourcePosition sourcePosition = parameters.SourcePosition;

      if( !sourcePosition.IsOutOfBound )
      {
        Int64 absMoveCount = Math.Abs( moveCount );
        Int32 absFetchCount = Math.Abs( fetchCount );

        if( absMoveCount < absFetchCount - 1 )
          return false;

        if( ( absMoveCount < absFetchCount ) && ( sourcePosition is SortPosition ) )
          return false;
      }

      Func<AsyncCallback, Object, IAsyncResult> begin = ( cb, st ) => this.BeginJumpMoveAndFetchTwoWaysReversed( parameters, cb, st );
      Func<AsyncResult, IAsyncResult, DependentCallResult> end = ( par, iar ) => this.EndJumpMoveAndFetchTwoWaysReversed( ( JumpMoveAndFetchAsyncResult )iar );

      asyncResult.Start( begin, end );

      return true;
    }

    /// <summary>
    /// Passes the request unchanged to the parent class, wrapped in an async result tagged
    /// GetOneWayActionCallId so EndJumpMoveAndFetchOneWay can check it.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetchOneWay( JumpMoveAndFetchParameters parameters, AsyncCallback callback, Object state )
    {
      Int64 moveCount = parameters.ExpectedMoveCount;
      Int32 fetchCount = parameters.ExpectedFetchCount;

      // This must call base rather than this. Calling this.BeginJumpMoveAndFetch would send the
      // same request back into HandleOneWayAction and recurse without end.
      Func<AsyncCallback, Object, IAsyncResult> begin = ( cb, st ) => base.BeginJumpMoveAndFetch( parameters, cb, st );
      Func<AsyncResult, IAsyncResult, DependentCallResult> end = ( par, iar ) => new DependentCallResult( base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) );

      JumpMoveAndFetchAsyncResult asyncResult = new JumpMoveAndFetchAsyncResult( GetOneWayActionCallId, callback, state, parameters );

      asyncResult.Start( begin, end );

      return asyncResult;
    }

    /// <summary>
    /// Checks the tag, then rewraps the finished result so the outer asyncResult can complete with
    /// it.
    /// </summary>
    private DependentCallResult EndJumpMoveAndFetchOneWay( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetOneWayActionCallId );
      return new DependentCallResult( asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>() );
    }

    /// <summary>
    /// Two-step fallback. The first call moves the full moveCount with a fetch of zero. If it
    /// succeeds, a dependent second call fetches fetchCount items from the reached position with a
    /// move of zero. The final result reports the first step's move count and the second step's
    /// items and position.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetchTwoWays( JumpMoveAndFetchParameters parameters, AsyncCallback callback, Object state )
    {
      Int64 moveCount = parameters.ExpectedMoveCount;
      Int32 fetchCount = parameters.ExpectedFetchCount;

      Func<AsyncCallback, Object, IAsyncResult> begin = ( cb, st ) =>
      {
        //Gonna move as far as possible until the TOP/BOTTOM.
        JumpMoveAndFetchParameters newParameters = new JumpMoveAndFetchParameters( parameters.SourcePosition, moveCount, 0, parameters.ApproximateMove, parameters.Context );
        // Because the fetch count is zero, this re-entrant call is served by HandleOneWayAction.
        return this.BeginJumpMoveAndFetch( newParameters, cb, st );
      };

      Func<AsyncResult, IAsyncResult, DependentCallResult> end = ( par, iar ) =>
      {
        JumpMoveAndFetchResult<T> moveResult = this.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

        // A disposed enumerator or a null move result ends the chain with no result.
        if( ( m_disposed == true ) || ( moveResult == null ) )
          return new DependentCallResult( null );

        //Items are not available: return the prev partial move and fetch results.
        if( moveResult.Result == false )
        {
          // The move failed, so no fetch is attempted. The caller receives the partial move
          // exactly as reported, bound to the outer async result par.
          JumpMoveAndFetchResult<T> result = new JumpMoveAndFetchResult<T>
            ( ( JumpMoveAndFetchAsyncResult )par
            , moveResult.ActualMoveCount
            , moveResult.FetchedItems
            , moveResult.Result
            , moveResult.EndPositionObject
            , moveResult.EndPositionOffset
            , moveResult.TotalCount );

          return new DependentCallResult( result );
        }

        //Reverse the fetch direction and fetch with the opposite direction.
        Func<AsyncCallback, Object, IAsyncResult> reversedBegin = ( cb, st ) =>
        {
          //Items are available: fetch in the opposite direction.
          JumpMoveAndFetchParameters newParameters = new JumpMoveAndFetchParameters( moveResult.EndPositionObject, 0, fetchCount, parameters.ApproximateMove, parameters.Context );

          // Because the move count is zero, this call also takes the one-way path.
          return this.BeginJumpMoveAndFetch( newParameters, cb, st );
        };

        Func<AsyncResult, IAsyncResult, DependentCallResult> reversedEnd = ( p, ar ) =>
        {
          JumpMoveAndFetchResult<T> reversedResult = this.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )ar );

          if( ( m_disposed == true ) || ( reversedResult == null ) )
            return new DependentCallResult( null );

          // The move count comes from the first step and everything else from the fetch, so
          // ActualMoveCount reflects only the movement.
          var result = new JumpMoveAndFetchResult<T>
              ( ( JumpMoveAndFetchAsyncResult )p
              , moveResult.ActualMoveCount
              , reversedResult.FetchedItems
              , reversedResult.Result
              , reversedResult.EndPositionObject
              , reversedResult.EndPositionOffset
              , reversedResult.TotalCount );

          return new DependentCallResult( result );
        };

        // There is no result yet. The reversed begin/end pair is handed back as the next dependent
        // step of the same async result.
        return new DependentCallResult( null, reversedBegin, reversedEnd );
      };

      JumpMoveAndFetchAsyncResult asyncResult = new JumpMoveAndFetchAsyncResult( GetTwoWayActionCallId, callback, state, parameters );

      asyncResult.Start( begin, end );

      return asyncResult;
    }

    private DependentCallResult EndJumpMoveAndFetchTwoWays( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetTwoWayActionCallId );
      return new DependentCallResult( asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>() );
    }

    /// <summary>
    /// Serves an opposite-direction request with a single child call. The move is extended to the
    /// far end of the wanted window and the fetch direction is flipped. The fetched items are
    /// reversed on return so they arrive in the requested order. An out-of-bound source with a
    /// short move is a special case: it fetches from the edge but reports failure.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetchTwoWaysReversed( JumpMoveAndFetchParameters parameters, AsyncCallback callback, Object state )
    {
      Int64 moveCount = parameters.ExpectedMoveCount;
      Int32 fetchCount = parameters.ExpectedFetchCount;

      SourcePosition sourcePosition = parameters.SourcePosition;

      bool failFromStart = false;
      SourcePosition endPosition = null;
      RelativeOffset endPositionOffset = null;

      if( Math.Abs( moveCount ) <= Math.Abs( fetchCount ) - 1 && sourcePosition.IsOutOfBound )
      {
        var fetchedUnit = DataUtils.GetUnit( moveCount );
        // For example, |moveCount| 3 gives Math.Max(1, 3) = 3 items, signed by the move's unit,
        // fetched after a move of one unit from the out-of-bound source.
        fetchCount = Convert.ToInt32( Math.Max( 1, Math.Abs( moveCount ) ) ) * fetchedUnit;
        moveCount = fetchedUnit;
        // Marks the request as failed whatever the child returns. The end position stays the
        // out-of-bound source at offset 0 from BeforeFirst or AfterLast.
        failFromStart = true;

        endPosition = sourcePosition;
        endPositionOffset = new RelativeOffset( 0, sourcePosition.IsBeforeFirst ? ReferencePoint.BeforeFirst : ReferencePoint.AfterLast );
      }
      else
      {
        //Add 1 to skip the current item.
        moveCount = moveCount + fetchCount + DataUtils.GetUnit( moveCount );
        // For example, move 10 with fetch -5 becomes move 10 + (-5) + GetUnit(10) with fetch 5.
        // The call stops at the far end of the requested window and fetches back toward the
        // original move target.
        fetchCount = -fetchCount;
      }

      Func<AsyncCallback, Object, IAsyncResult> begin = ( cb, st ) =>
      {
        JumpMoveAndFetchParameters newParameters = new JumpMoveAndFetchParameters( sourcePosition, moveCount, fetchCount, parameters.ApproximateMove, parameters.Context );
        return this.BeginJumpMoveAndFetch( newParameters, cb, st );
      };

      Func<AsyncResult, IAsyncResult, DependentCallResult> end = ( par, iar ) =>
      {
        JumpMoveAndFetchResult<T> reversedResult = this.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

        if( ( m_disposed == true ) || ( reversedResult == null ) )
          return new DependentCallResult( null );

        // Success requires both the normal case and a successful child call, so the short-move
        // case reports failure even when items came back.
        Boolean result = ( failFromStart == false ) && ( reversedResult.Result );
        Int64? actualMoveCount = reversedResult.ActualMoveCount;
        ICollection<T> fetchedItems = reversedResult.FetchedItems;
        EstimateInt64 totalCount = reversedResult.TotalCount;
        if( reversedResult.Result )
        {
          // The child fetched in the flipped direction, so reversing the list restores the order
          // the caller asked for.
          List<T> reversedItems = new List<T>( fetchedItems.Reverse() );
          fetchedItems = reversedItems;

          // The child's move stopped at the far end of the window. The displacement reported for
          // its fetch is added so the move count reaches where the caller's request would have
          // stopped.
          if( actualMoveCount != null )
            actualMoveCount += reversedResult.GetFetchDisplacement();

          if( !failFromStart )
          {
            endPosition = reversedResult.EndPositionObject;
            endPositionOffset = reversedResult.EndPositionOffset;

            if( reversedItems.Count > 1 ) //else... end items are available, but nothing is fetch : this is normal, but the user would be confused...
            {
              // After the reversal, the last item is the one the caller's own fetch would have
              // ended on. The child's end position pointed at the other end of the list.
              endPosition = new ItemPosition( reversedItems.Last() );

              if( endPositionOffset != null )
              {
                // This shifts the offset from the child's end item to the new end item. For
                // example, five items with a fetch unit of 1 give diff -4, which moves a
                // BeforeFirst-relative offset back four items; an AfterLast-relative offset is
                // shifted by subtracting instead.
                Int64 diff = ( reversedItems.Count - 1 ) * ( -reversedResult.GetFetchUnit() );
                if( endPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst )
                  endPositionOffset = endPositionOffset + diff;
                else
                  endPositionOffset = endPositionOffset - diff;
              }
            }
          }
        }
        else
        {
          if( actualMoveCount != null )
          {
            ItemPosition itemPosition = reversedResult.SourcePosition as ItemPosition;
            // If the child reports no movement but its first fetched item is not the source item,
            // the move counts as one fetch unit before the fetch displacement is added.
            if( ( actualMoveCount == 0 )
            && ( itemPosition != null )
            && ( fetchedItems != null )
            && ( fetchedItems.Count > 0 )
            && ( !object.Equals( itemPosition.Item, fetchedItems.First() ) ) )
              actualMoveCount = reversedResult.GetFetchUnit();

            actualMoveCount += reversedResult.GetFetchDisplacement();
          }

          //We clearly fail: the code would already have done this earlier in the direct move (case "HandleReverseDirectionMove" in ByItemPagingEnumerator),
          //but since we need to get at least one item in this particular two-ways situation, we fall on the other end...
          if( reversedResult.ExpectedFetchCount > 0 )
          {
            // Because the child call fetched forward, the end is placed after the last item;
            // otherwise it goes before the first. The items are dropped below, so a failed result
            // carries none.
            endPosition = SourcePosition.AfterLast;
            endPositionOffset = new RelativeOffset( 0, ReferencePoint.AfterLast );
          }
          else
          {
            endPosition = SourcePosition.BeforeFirst;
            endPositionOffset = new RelativeOffset( 0, ReferencePoint.BeforeFirst );
          }

          fetchedItems = null;
        }

        // The final result is bound to the outer async result par and carries totalCount straight
        // from the child call.
        JumpMoveAndFetchResult<T> finalResult = new JumpMoveAndFetchResult<T>
          ( ( JumpMoveAndFetchAsyncResult )par
          , actualMoveCount
          , fetchedItems
          , result
          , endPosition
          , endPositionOffset
          , totalCount );

        return new DependentCallResult( finalResult );
      };

      // Tagged GetTwoWayActionReversedCallId so that only EndJumpMoveAndFetchTwoWaysReversed
      // accepts it.
      JumpMoveAndFetchAsyncResult asyncResult = new JumpMoveAndFetchAsyncResult( GetTwoWayActionReversedCallId, callback, state, parameters );

      asyncResult.Start( begin, end );

      return asyncResult;
    }

    private DependentCallResult EndJumpMoveAndFetchTwoWaysReversed( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetTwoWayActionReversedCallId );
      return new DependentCallResult( asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>() );
    }

    #endregion Private Methods
  }
}
