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

	/// <summary>
	/// Runs <paramref name="onNextAsync"/> for each value, one run at a time and in order (a value
	/// that arrives while a run is going waits for it). A failed run is logged and the subscription
	/// stays alive; an error from the source is logged.
	/// </summary>
	public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<System.Threading.Tasks.Task> onNextAsync)
	{
		ArgumentNullException.ThrowIfNull(source);
		ArgumentNullException.ThrowIfNull(onNextAsync);
		return System.Reactive.Linq.Observable.Concat(
				System.Reactive.Linq.Observable.Select(source, v => System.Reactive.Linq.Observable.FromAsync(async () =>
				{
					try
					{
						await onNextAsync().ConfigureAwait(false);
					}
					catch (Exception e)
					{
						Log.General.Error(e, $"SubscribeAsync: handler failed for value [{v}].");
					}
				})))
			.Subscribe(Observer.Create<Unit>(
				_ => { },
				e => Log.General.Error(e, "SubscribeAsync: the observed sequence failed.")));
	}
}
