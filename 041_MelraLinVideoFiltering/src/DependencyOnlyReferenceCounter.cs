using System.Threading;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

/// <summary>
/// A trivial reference counter whose sole purpose is to hold a <typeparamref name="TDep"/> alive
/// for the lifetime of the counter, exposing no additional resources of its own. Typical usage is a
/// <c>Ref&lt;N&gt;</c> that borrows a value from <c>Ref&lt;TDep&gt;.Value</c> and uses this counter
/// to keep the underlying <see cref="Ref{TDep}"/> alive while that value is in use.
/// </summary>
public sealed class DependencyOnlyReferenceCounter<TDep> : ReferenceCounterBase
  where TDep : class, IDisposable
{
  private readonly Ref<TDep> _dependency;
  private readonly Lock _disposeLock = new();
  private bool _dependencyDisposed;
  /// <summary>
  /// Starts at 1 because the creator holds the first reference.
  /// </summary>
  private long _counter = 1;

  /// <param name="dependency">The dependency to keep alive.</param>
  public DependencyOnlyReferenceCounter(Ref<TDep> dependency)
  {
    _dependency = dependency;
  }

  public override long Counter => _counter;

  public override long Use()
  {
    while (true)
    {
      // Compare-and-swap loop: a count of zero or less means the dependency may already be
      // released, so it must never be raised back above zero.
      var c = Interlocked.Read(ref _counter);
      if (c <= 0)
        throw new ReferenceCounterDisposedException("DependencyOnlyReferenceCounter");

      // Retries if another thread changed the count between the read and the exchange.
      if (Interlocked.CompareExchange(ref _counter, c + 1, c) == c)
        return c + 1;
    }
  }

  /// <summary>
  /// Atomically take a reference unless the counter has already reached zero.
  /// </summary>
  public override bool TryUse()
  {
    while (true)
    {
      var c = Interlocked.Read(ref _counter);
      // Same loop as Use, but reports false instead of throwing.
      if (c <= 0)
        return false;

      if (Interlocked.CompareExchange(ref _counter, c + 1, c) == c)
        return true;
    }
  }

  /// <summary>
  /// The last release disposes the dependency, once; a release after that changes nothing.
  /// </summary>
  public override long Release()
  {
    var c = Interlocked.Decrement(ref _counter);
    if (c < 0)
    {
      Interlocked.Exchange(ref _counter, 0);
      return 0;
    }

    if (c == 0)
    {
      using (_disposeLock.EnterScope())
      {
        if (!_dependencyDisposed)
        {
          _dependencyDisposed = true;
          _dependency.Dispose();
        }
      }
    }

    return c;
  }
}
