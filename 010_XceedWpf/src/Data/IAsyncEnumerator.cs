using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Asynchronous enumerator: counts, group counts, statistics and jump/move/fetch requests are
  /// started with Begin* and completed with End*.
  /// </summary>
  internal interface IAsyncEnumerator : IDataEnumerator
  {
    bool IsFullySynchronized { get; }

    IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState );
    CountResult EndCount( IAsyncResult asyncResult );

    IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState );
    GroupCountResult EndGroupCount( IAsyncResult asyncResult );

    IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState );
    StatResults EndGetStatValues( IAsyncResult asyncResult );

    JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState );
    JumpMoveAndFetchResult EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult );
  }

  /// <summary>
  /// Asynchronous enumerator of T items; its fetch results are typed.
  /// </summary>
  internal interface IAsyncEnumerator<T> : IAsyncEnumerator, IDataEnumerator<T>
  {
    new JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult );
  }
}
