using System;
using System.Reactive;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities;

/// <summary>
/// Subscriptions that log instead of throwing: an exception thrown by a handler is logged and the
/// subscription stays alive for the next value; an error from the source is logged too (and passed
/// on to a given observer), since an unhandled OnError would otherwise be rethrown on whatever
/// thread produced it.
/// </summary>
public static class ObservableExtensions
{
	public static IDisposable SubCatchLog<T>(this IObservable<T> source)
	{
		return SubCatchLog(source, _ => { });
	}

	public static IDisposable SubCatchLog<T>(this IObservable<T> source, Action<T> onNext)
	{
		ArgumentNullException.ThrowIfNull(source);
		ArgumentNullException.ThrowIfNull(onNext);
		return source.Subscribe(Observer.Create<T>(
			v =>
			{
				try
				{
					onNext(v);
				}
				catch (Exception e)
				{
					Log.General.Error(e, $"SubCatchLog: handler failed for value [{v}].");
				}
			},
			e => Log.General.Error(e, "SubCatchLog: the observed sequence failed.")));
	}

	public static IDisposable SubCatchLog<T>(this IObservable<T> source, IObserver<T> observer)
	{
		ArgumentNullException.ThrowIfNull(source);
		ArgumentNullException.ThrowIfNull(observer);
		return source.Subscribe(Observer.Create<T>(
			v =>
			{
				try
				{
					observer.OnNext(v);
				}
				catch (Exception e)
				{
					Log.General.Error(e, $"SubCatchLog: observer failed for value [{v}].");
				}
			},
			e =>
			{
				Log.General.Error(e, "SubCatchLog: the observed sequence failed.");
				try
				{
					observer.OnError(e);
				}
				catch (Exception e2)
				{
					Log.General.Error(e2, "SubCatchLog: observer failed in OnError.");
				}
			},
			() =>
			{
				try
				{
					observer.OnCompleted();
				}
				catch (Exception e)
				{
					Log.General.Error(e, "SubCatchLog: observer failed in OnCompleted.");
				}
			}));
	}
}
