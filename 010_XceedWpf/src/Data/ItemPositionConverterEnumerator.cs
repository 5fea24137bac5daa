using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// For a child that cannot jump to an item: a request that starts on an item the Convert method
  /// selects is made from the sort position just before the item (or just after it when going
  /// backward), with the move adjusted by the step onto the item.
  /// </summary>
  internal class ItemPositionConverterEnumerator<T> : AsyncParentEnumerator<T> where T : RawDataItem
  {
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();

    private readonly IContextualItemHelper<T> m_itemHelper;

    internal ItemPositionConverterEnumerator( IAsyncEnumerator childEnumerator, IContextualItemHelper<T> itemHelper )
      : base( childEnumerator )
    {
      if( itemHelper == null )
        throw new ArgumentNullException( "itemHelper" );

      m_itemHelper = itemHelper;
    }

    /// <summary>
    /// Whether a request starting on this item position is converted; every one by default.
    /// </summary>
    protected virtual bool Convert( ItemPosition itemPosition )
    {
      return true;
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var asyncResult = new JumpMoveAndFetchAsyncResult( ItemPositionConverterEnumerator<T>.JumpMoveAndFetchCallId, userCallback, asyncState, parameters );
      var itemPosition = parameters.SourcePosition as ItemPosition;

      if( ( itemPosition == null ) || !this.Convert( itemPosition ) )
      {
        asyncResult.Start(
          ( cb, st ) => base.BeginJumpMoveAndFetch( parameters, cb, st ),
          ( par, iar ) => new DependentCallResult( base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) ) );

        return asyncResult;
      }

      // The direction of travel: the move's, or the fetch's when there is no move.
      bool forward = ( parameters.ExpectedMoveCount != 0 ) ? ( parameters.ExpectedMoveCount > 0 ) : ( parameters.ExpectedFetchCount >= 0 );
      int stepOntoItem = ( parameters.ExpectedMoveCount == 0 ) ? 0 : ( forward ? 1 : -1 );

      var sortPosition = SortPosition.Create( parameters.Context, ( T )itemPosition.Item, forward ? StartPosition.Before : StartPosition.After, m_itemHelper );
      var childParameters = new JumpMoveAndFetchParameters( sortPosition, parameters.ExpectedMoveCount + stepOntoItem, parameters.ExpectedFetchCount, parameters.ApproximateMove, parameters.Context );

      asyncResult.Start(
        ( cb, st ) => base.BeginJumpMoveAndFetch( childParameters, cb, st ),
        ( par, iar ) =>
        {
          var childResult = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );
          if( childResult == null )
            return new DependentCallResult( null );

          long? actualMove = ( childResult.ActualMoveCount.HasValue ) ? childResult.ActualMoveCount.Value - stepOntoItem : ( long? )null;

          return new DependentCallResult( new JumpMoveAndFetchResult<T>(
            parameters.SourcePosition,
            parameters.ApproximateMove,
            parameters.ExpectedMoveCount,
            parameters.ExpectedFetchCount,
            actualMove,
            childResult.FetchedItems,
            childResult.Result,
            childResult.EndPositionObject,
            childResult.EndPositionOffset,
            childResult.TotalCount ) );
        } );

      return asyncResult;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      jumpMoveAndFetchAsyncResult.ValidateCallEnd( ItemPositionConverterEnumerator<T>.JumpMoveAndFetchCallId );

      return jumpMoveAndFetchAsyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }
  }
}
