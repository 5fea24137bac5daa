using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A source that can tell whether requests it started are still waiting for their results.
  /// </summary>
  internal interface IPendingRequests
  {
    bool HasPendingRequests { get; }

    event EventHandler HasPendingRequestsChanged;
  }
}
