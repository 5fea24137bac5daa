using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Asynchronous enumerator over the data paths of a data source that keeps a current position,
  /// its index and the item count.
  /// </summary>
  internal interface IAsyncDataSourceEnumerator : IAsyncEnumerator<DataPath>, IPendingRequests
  {
    long Index { get; }
    long ItemCount { get; }

    event EventHandler<IndexChangedEventArgs> IndexChanged;
    event EventHandler ItemCountChanged;

    IAsyncResult BeginFetchGroup( DataPath groupPath, GroupTarget groupTarget, int expectedFetchCount, AsyncCallback userCallback, object asyncState );
    GroupFetchResult EndFetchGroup( IAsyncResult asyncResult );

    IMoveAndFetchAsyncResult BeginMoveAndFetch( bool approximateMove, long expectedMoveCount, int expectedFetchCount, AsyncCallback userCallback, object asyncState );
    MoveAndFetchResult<DataPath> EndMoveAndFetch( IMoveAndFetchAsyncResult asyncResult );

    IAsyncResult BeginReset( AsyncCallback userCallback, object asyncState );
    ResetResult EndReset( IAsyncResult resetAsyncResult );

    bool IsFirst( DataPath path, int levelDepth );
  }
}
