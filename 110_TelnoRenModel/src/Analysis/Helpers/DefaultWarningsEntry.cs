using System;
using System.Reactive.Linq;

namespace TelnoRen.Model.Analysis.Helpers
{
  /// <summary>
  /// Warning entry shown when databox creation fails due to an unexpected error.
  /// </summary>
  public sealed class DefaultWarningsEntry : IWarningsStackEntry
  {
    private bool _isDisposed;

    /// <summary>
    /// Always active and never dismissable, since it reports an error the user cannot clear.
    /// </summary>
    public DefaultWarningsEntry()
    {
      IsActive = Observable.Return(true);
      CanDismiss = false;
    }

    #region IWarningsStackEntry

    /// <inheritdoc />
    public IObservable<bool> IsActive { get; }

    /// <inheritdoc />
    public bool CanDismiss { get; }

    /// <inheritdoc />
    public string WarningsText => "An unexpected error occurred during databox creation";

    #endregion

    /// <summary>
    /// Dispose only sets a flag. Calling it again does nothing.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }

      try { }
      finally
      {
        _isDisposed = true;
      }
    }
  }
}
