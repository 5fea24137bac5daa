using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The pending result of a move-and-fetch request, with the request's parameters.
  /// </summary>
  internal interface IMoveAndFetchAsyncResult : IAsyncResult
  {
    bool ApproximateMove { get; }
    long ExpectedMoveCount { get; }
    int ExpectedFetchCount { get; }
  }
}
