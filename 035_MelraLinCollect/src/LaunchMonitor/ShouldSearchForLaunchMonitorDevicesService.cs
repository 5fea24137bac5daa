/*
 * Decides whether launch-monitor discovery should run. The result is true only while the
 * launch-monitor setting is enabled and no receiver is connected through TryConnect, and it is
 * published on the default scheduler.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Utilities;
using MelraLin.Utils.Rx;

namespace MelraLin.Collect.LaunchMonitor;

public sealed class ShouldSearchForLaunchMonitorDevicesService : IShouldSearchForLaunchMonitorDevicesService
{
	private readonly IObservable<bool> _shouldSearch;
	private readonly CounterObservable _connectionsCounter = new(0);

	public ShouldSearchForLaunchMonitorDevicesService(HardwareSettings hardwareSettings, ISchedulers schedulers)
	{
		ArgumentNullException.ThrowIfNull(schedulers);
		var searchLaunchMonitor = hardwareSettings.GetReactiveProperty(v => v.LaunchMonitor?.IsEnabled == true);
		var noOneIsConnected = _connectionsCounter.DistinctUntilChanged().Select(v => v == 0);
		// For example, enabled with a count of 0 gives true; after one connection the count is 1
		// and it gives false.
		var filter = searchLaunchMonitor.CombineLatest(noOneIsConnected, (a,b) => a && b);
		_shouldSearch = filter.ObserveOn(schedulers.Default);
	}

	public IDisposable Subscribe(IObserver<bool> observer)
	{
		return _shouldSearch.Subscribe(observer);
	}

	public IDisposable TryConnect(ILaunchMonitorReceiver receiver)
	{
		var count = _connectionsCounter.Increment();
		try
		{
			receiver.Connect();
			// Disposing the group disconnects the receiver and releases the counter token.
			return new DisposableGroup(
				Disposable.Create(receiver, r => r.Disconnect()),
				count);
		}
		catch (Exception)
		{
			// If Connect throws, the count is released so a failed attempt does not block
			// searching.
			count.Dispose();
			throw;
		}
	}
}
