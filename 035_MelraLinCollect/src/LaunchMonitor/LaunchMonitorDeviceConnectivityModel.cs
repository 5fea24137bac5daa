/*
 * Polls launch-monitor hardware systems for devices, either on demand through Search or
 * automatically when a pollable system reports it has become available. Both paths run each
 * system's Update on the thread pool. A lock on the instance and the disposed flag stop polls
 * started through either path once Dispose has run.
 */
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MotionCatalyst.Logging;
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities;

namespace MelraLin.Collect.LaunchMonitor;

public sealed class LaunchMonitorDeviceConnectivityModel
	: DeviceConnectivityReceiverBaseModel<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress, ILaunchMonitorReceiver>,
		ILaunchMonitorDeviceConnectivityModel
{
	private readonly IHardwareSystemLaunchMonitor[] _lmHwSystems;
	private readonly DisposableGroup _subs;
	private bool _isDisposed;
	private readonly BehaviorSubject<bool> _isSearching = new(false);

	public LaunchMonitorDeviceConnectivityModel(IHardwareSystemLaunchMonitor[] hardwareSystems)
		: base(hardwareSystems)
	{
		_lmHwSystems = hardwareSystems;
		_subs = new DisposableGroup();
		SubscribeToHardwareSystemAvailability();
	}

	private void SubscribeToHardwareSystemAvailability()
	{
		foreach (var lmHwSystem in _lmHwSystems)
		{
			// Only systems whose connectivity service can be polled and that expose an
			// availability stream are watched.
			if (lmHwSystem.ConnectivityService is IPollable p
				&& lmHwSystem.IsAvailable is { } isAvailableObs)
			{
				var system = lmHwSystem;
				// Repeated true values are collapsed, so a poll starts only when the system turns
				// available, not on every report.
				_subs.Add(isAvailableObs.DistinctUntilChanged()
					.Where(available => available)
					.SubCatchLog(_ => PollWhenAvailable(system, p)));
			}
		}
	}

	private void PollWhenAvailable(IHardwareSystemLaunchMonitor lmHwSystem, IPollable pollable)
	{
		lock (this)
		{
			if (_isDisposed)
				return;

			Log.Collect.Debug(
				$"Hardware system {string.Join(", ", lmHwSystem.Types)} became available, polling it for devices");
			// The poll is not awaited; failures are logged by ForgetAsync instead of reaching the
			// subscription.
			Task.Run(pollable.Update).ForgetAsync(e => Log.Collect.Error(e, "Polling a hardware system that just became available failed"));
		}
	}

	public override void Dispose()
	{
		if (_isDisposed)
			return;

		lock (this)
		{
			try
			{
				_isSearching.Dispose();
				_subs.Dispose();
			}
			finally
			{
				base.Dispose();
				_isDisposed = true;
			}
		}
	}

	public Task Search()
	{
		lock (this)
		{
			if (_isDisposed)
				return Task.CompletedTask;

			_isSearching.OnNext(true);
			try
			{
				return Task.WhenAll(_lmHwSystems
					.Select(v => v.ConnectivityService)
					.OfType<IPollable>()
					.Select(v => Task.Run(v.Update)));
			}
			finally
			{
				// The flag returns to false once the combined task is created, which may be before
				// the polls finish.
				_isSearching.OnNext(false);
			}
		}
	}

	public IObservable<bool> IsSearching => _isSearching;
}
