using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Synchronous enumerator: every request returns only once its result is known.
  /// </summary>
  internal interface ISyncEnumerator : IDataEnumerator
  {
    CountResult Count( CountParameters parameters );
    GroupCountResult GroupCount( CountParameters parameters );
    StatResults GetStatValues( StatParameters parameters );

    bool JumpMoveAndFetch( JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount );
  }

  /// <summary>
  /// Synchronous enumerator of T items; its fetched items are typed.
  /// </summary>
  internal interface ISyncEnumerator<T> : ISyncEnumerator, IDataEnumerator<T>
  {
    bool JumpMoveAndFetch( JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount );
  }
}
