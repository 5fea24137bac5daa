/*
 * Helpers for clearing and weakly holding event callbacks. ResetEvent sets the caller's delegate
 * variable to null through its ref parameter. Each WeakEventHandler keeps the callback's
 * MethodInfo plus a WeakReference to its target, so subscribing Handler does not keep that target
 * alive. On every call, Handler rebinds the method to the target if the target still exists and
 * otherwise returns quietly.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;

namespace TelnoRen.Utilities.Events;

public static class EventExtensions
{
	public static void ResetEvent<T>( this T a, ref Action<T> eventDelegate) where T : class
	{
		eventDelegate = null; // Reset <somethanEvent>Event
	}
}

// Weak Event Handler
[DebuggerNonUserCode]
public sealed class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
{
    readonly MethodInfo _method;
    readonly WeakReference _targetReference;
    public WeakEventHandler(EventHandler<TEventArgs> callback)
	{
        _method = callback.Method;
        // Passing true tracks resurrection, so the target stays reachable while it is being
        // finalized.
        _targetReference = new WeakReference(callback.Target,true);
    }

    [DebuggerNonUserCode]
    public void Handler(object sender, TEventArgs e)
    {
        var target = _targetReference.Target;
        // A static callback has a null Target, so it also ends up here and is never invoked.
        if (target == null)
            return;
        
        // With throwOnBindFailure set to true, a method that does not match Action<object,
        // TEventArgs> throws instead of producing null.
        var closedCallback =
            (Action<object, TEventArgs>?)Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), target,
				_method, true);
        closedCallback?.Invoke(sender, e);
    }
}

[DebuggerNonUserCode]
public sealed class WeakEventHandler<TArgs1,TArgs2>
{
    readonly MethodInfo _method;
    readonly WeakReference _targetReference;

    public WeakEventHandler(Action<TArgs1, TArgs2> callback)
	{
        _method = callback.Method;
      _targetReference = new WeakReference(callback.Target, true);
    }

    [DebuggerNonUserCode]
    public void Handler(TArgs1 args1,TArgs2 args2)
    {
        var target = _targetReference.Target;
        if (target == null)
            return;

        var closedCallback =
            (Action<TArgs1, TArgs2>?)Delegate.CreateDelegate(typeof(Action<TArgs1, TArgs2>), target,
                _method, true);
        closedCallback?.Invoke(args1,args2);
    }
}
