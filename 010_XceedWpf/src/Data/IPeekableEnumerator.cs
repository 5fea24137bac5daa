namespace Xceed.Wpf.Data
{
  /// <summary>
  /// An enumerator whose items can be looked at ahead of a position without moving.
  /// </summary>
  internal interface IPeekableEnumerator<T> : IAsyncEnumerator<T>
  {
    PeekResult<T> Peek( PeekParameters parameters );
  }
}
