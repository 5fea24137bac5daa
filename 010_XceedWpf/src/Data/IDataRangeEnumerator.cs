using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Enumerates the items of a set of data ranges, one asynchronous batch at a time.
  /// </summary>
  internal interface IDataRangeEnumerator : IDisposable
  {
    bool IsGettingNext { get; }

    event EventHandler GetNextCompleted;

    void Reset();

    IAsyncResult BeginGetNext( AsyncCallback callback, object state );
    GetNextResult EndGetNext( IAsyncResult asyncResult );
  }
}
