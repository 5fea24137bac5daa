/*
 * Adds a total count to jump-move-and-fetch results that arrive without one. A fetch runs as two
 * chained steps. The first is the inherited fetch. The second keeps the result when it already has
 * a total, and otherwise asks for a count and rebuilds the result with it. After disposal the
 * second step stops asking for counts.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class TotalCountEnumerator<T> : AsyncParentEnumerator<T>
  {
    internal TotalCountEnumerator( IAsyncEnumerator childEnumerator )
      : base( childEnumerator )
    {
    }

    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();

    private bool m_disposed;

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
    {
      var asyncResult = new JumpMoveAndFetchAsyncResult( TotalCountEnumerator<T>.JumpMoveAndFetchCallId, callback, state, parameters );

      var context = parameters.Context;
      // The second step casts its state to the fetch result, so it relies on the chain passing the
      // first step's result forward as that state.
      asyncResult.AddDependentCall
      (
       ( cb, st ) => base.BeginJumpMoveAndFetch( parameters, cb, st ),
        ( par, iar ) => new DependentCallResult( base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) )
      );

      asyncResult.AddDependentCall
      (
        ( cb, st ) => BeginGetTotalCount( context, ( JumpMoveAndFetchResult<T> )st, cb, st ),
        ( par, iar ) => new DependentCallResult( this.EndGetTotalCount( iar ) )
      );

      asyncResult.Start();

      return asyncResult;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( TotalCountEnumerator<T>.JumpMoveAndFetchCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    private static readonly Guid GetTotalCountCallId = DataUtils.CreateCallId();

    protected override void Dispose( bool disposing )
    {
      // Set before base disposal, so a count step that starts later passes the data through
      // instead of counting.
      m_disposed = true;
      base.Dispose( disposing );
    }

    private IAsyncResult BeginGetTotalCount
    (
      DataSourceContext context,
      JumpMoveAndFetchResult<T> dataResult,
      AsyncCallback callback,
      object state
    )
    {
      var asyncResult = new AsyncResult( TotalCountEnumerator<T>.GetTotalCountCallId, callback, state );

      // No count is requested when disposed, when there is no data result, or when the result
      // already carries a total; the data result is then returned unchanged, even if null.
      if( m_disposed || ( dataResult == null ) || ( dataResult.TotalCount != EstimateInt64.Null ) )
      {
        asyncResult.StartSync( dataResult );
      }
      else
      {
        asyncResult.Start
        (
          ( cb, st ) => this.BeginCount( new CountParameters( context ), cb, st ),
          ( par, iar ) =>
          {
            var countResult = this.EndCount( iar );

            // Abort if CountResult is not available.
            if( ( countResult == null ) || ( countResult.Count == EstimateInt64.Null ) )
              return new DependentCallResult( dataResult );

            // Every other field is copied from the data result; only the total count is replaced
            // by the counted value.
            return new DependentCallResult
            (
              new JumpMoveAndFetchResult<T>
              (
                dataResult.SourcePosition,
                dataResult.ApproximateMove,
                dataResult.ExpectedMoveCount,
                dataResult.ExpectedFetchCount,
                dataResult.ActualMoveCount,
                dataResult.FetchedItems,
                dataResult.Result,
                dataResult.EndPositionObject,
                dataResult.EndPositionOffset,
                countResult.Count
              )
            );
          }
        );
      }

      return asyncResult;
    }

    private JumpMoveAndFetchResult<T> EndGetTotalCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( TotalCountEnumerator<T>.GetTotalCountCallId );
      return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }
  }
}
