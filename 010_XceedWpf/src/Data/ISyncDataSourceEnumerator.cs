using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Synchronous enumerator over the data paths of a data source that keeps a current position,
  /// its index and the item count.
  /// </summary>
  internal interface ISyncDataSourceEnumerator : ISyncEnumerator<DataPath>, IEnumerator<DataPath>, IPendingRequests
  {
    long Index { get; }
    long ItemCount { get; }

    event EventHandler<IndexChangedEventArgs> IndexChanged;
    event EventHandler ItemCountChanged;

    bool MoveAndFetch( bool approximateMove, long expectedMoveCount, int expectedFetchCount, out long? actualMoveCount, out ICollection<DataPath> fetchedItems, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount );
    GroupFetchResult FetchGroup( DataPath groupPath, GroupTarget groupTarget, int expectedFetchCount );
    bool IsFirst( DataPath path, int levelDepth );
  }
}
