using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Carries out the moves that ConvertMoveForRequest selects as fetches: the child steps one item
  /// and fetches the items it moves over, the last of which is the landing item; the requested
  /// fetch is then made from there. Other requests go to the child unchanged.
  /// </summary>
  internal abstract class MoveConverterEnumerator<T> : AsyncParentEnumerator<T>
  {
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();

    protected MoveConverterEnumerator( IAsyncEnumerator<T> childEnumerator )
      : base( childEnumerator )
    {
    }

    /// <summary>
    /// Whether the move of this request is to be made as a fetch.
    /// </summary>
    protected abstract bool ConvertMoveForRequest( JumpMoveAndFetchParameters parameters );

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var asyncResult = new JumpMoveAndFetchAsyncResult( MoveConverterEnumerator<T>.JumpMoveAndFetchCallId, userCallback, asyncState, parameters );

      if( !this.ConvertMoveForRequest( parameters ) )
      {
        asyncResult.Start(
          ( cb, st ) => base.BeginJumpMoveAndFetch( parameters, cb, st ),
          ( par, iar ) => new DependentCallResult( base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) ) );

        return asyncResult;
      }

      long moveCount = parameters.ExpectedMoveCount;
      int moveUnit = DataUtils.GetUnit( moveCount );
      int fetchCount = checked( ( int )moveCount );
      var moveParameters = new JumpMoveAndFetchParameters( parameters.SourcePosition, moveUnit, fetchCount, false, parameters.Context );

      asyncResult.Start(
        ( cb, st ) => base.BeginJumpMoveAndFetch( moveParameters, cb, st ),
        ( par, iar ) =>
        {
          var moveResult = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

          if( ( moveResult == null ) || !moveResult.Result )
            return new DependentCallResult( MoveConverterEnumerator<T>.CreateFailedMoveResult( parameters, moveResult ) );

          var fetchParameters = new JumpMoveAndFetchParameters( moveResult.EndPositionObject, 0, parameters.ExpectedFetchCount, false, parameters.Context );

          if( parameters.ExpectedFetchCount == 0 )
          {
            return new DependentCallResult( new JumpMoveAndFetchResult<T>(
              parameters.SourcePosition,
              parameters.ApproximateMove,
              parameters.ExpectedMoveCount,
              parameters.ExpectedFetchCount,
              moveCount,
              new List<T>( 0 ),
              true,
              moveResult.EndPositionObject,
              moveResult.EndPositionOffset,
              moveResult.TotalCount ) );
          }

          // The landing item is reached: fetch from it as asked.
          return new DependentCallResult( null, new DependentCall(
            ( cb, st ) => base.BeginJumpMoveAndFetch( fetchParameters, cb, st ),
            ( par2, iar2 ) =>
            {
              var fetchResult = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar2 );

              return new DependentCallResult( new JumpMoveAndFetchResult<T>(
                parameters.SourcePosition,
                parameters.ApproximateMove,
                parameters.ExpectedMoveCount,
                parameters.ExpectedFetchCount,
                moveCount,
                fetchResult.FetchedItems,
                fetchResult.Result,
                fetchResult.EndPositionObject,
                fetchResult.EndPositionOffset,
                fetchResult.TotalCount ) );
            } ) );
        } );

      return asyncResult;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      jumpMoveAndFetchAsyncResult.ValidateCallEnd( MoveConverterEnumerator<T>.JumpMoveAndFetchCallId );

      return jumpMoveAndFetchAsyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    /// <summary>
    /// The move ran out of items: it moved over the items fetched (and the first step if it was
    /// made), and nothing was fetched.
    /// </summary>
    private static JumpMoveAndFetchResult<T> CreateFailedMoveResult( JumpMoveAndFetchParameters parameters, JumpMoveAndFetchResult<T> moveResult )
    {
      if( moveResult == null )
        return null;

      int moveUnit = DataUtils.GetUnit( parameters.ExpectedMoveCount );
      int movedOver = ( moveResult.FetchedItems != null ) ? moveResult.FetchedItems.Count : 0;
      long? actualMove = ( moveResult.ActualMoveCount ?? 0 ) + ( moveUnit * movedOver );

      return new JumpMoveAndFetchResult<T>(
        parameters.SourcePosition,
        parameters.ApproximateMove,
        parameters.ExpectedMoveCount,
        parameters.ExpectedFetchCount,
        actualMove,
        null,
        false,
        moveResult.EndPositionObject,
        moveResult.EndPositionOffset,
        moveResult.TotalCount );
    }
  }
}
