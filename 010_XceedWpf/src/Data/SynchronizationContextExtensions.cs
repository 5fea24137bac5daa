using System;
using System.Threading;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Runs a call on a synchronization context's thread and waits for it, so its result (or the
  /// changes it makes to its argument) can be used right after.
  /// </summary>
  internal static class SynchronizationContextExtensions
  {
    internal static void InvokeAction( this SynchronizationContext context, Action action )
    {
      context.Send( state => action(), null );
    }

    internal static void InvokeAction<T>( this SynchronizationContext context, Action<T> action, T argument )
    {
      context.Send( state => action( argument ), null );
    }

    internal static TResult InvokeFunc<TResult>( this SynchronizationContext context, Func<TResult> function )
    {
      TResult result = default( TResult );
      context.Send( state => result = function(), null );

      return result;
    }

    internal static TResult InvokeFunc<T, TResult>( this SynchronizationContext context, Func<T, TResult> function, T argument )
    {
      TResult result = default( TResult );
      context.Send( state => result = function( argument ), null );

      return result;
    }
  }
}
