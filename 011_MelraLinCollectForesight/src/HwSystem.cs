/*
 * Starts the Foresight SDK once and reports availability, either from StartInitialization or later
 * when connectivity polling calls RetrySdkStart. _sdkStartLock serializes start attempts.
 * _lifetimeLock keeps device API creation and Dispose from overlapping, so no API is created once
 * disposal has begun.
 */
using System.Reactive.Subjects;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Settings.Hardware;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Foresight;

public sealed class HwSystem : IHardwareSystemLaunchMonitor
{
	private readonly ConnectivityService _connectivityService;

	private volatile bool _isDisposed;

	private readonly BehaviorSubject<bool> _isAvailable = new(false);

	private readonly Lock _sdkStartLock = new();

	private readonly Lock _lifetimeLock = new();

	/// <summary>Guarded by <see cref="_sdkStartLock"/></summary>
	private volatile bool _isFirstSdkStartFinished;

	/// <summary>Guarded by <see cref="_sdkStartLock"/></summary>
	private volatile bool _isSdkStarted;

	public LaunchMonitorTypeEnum[] Types { get; } = [LaunchMonitorTypeEnum.ForesightGCQuadOrSLMini];

	public HwSystem(LaunchMonitorSettings launchMonitorSettings)
	{
		Initializer = new Initializer(launchMonitorSettings.ForesightGCQuadEnableSDKLogging);
		_connectivityService = new((Initializer)Initializer, RetrySdkStart);
	}

	public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress> ConnectivityService => _connectivityService;

	public IHardwareSystemInitializer Initializer { get; }

	public IObservable<bool> IsAvailable => _isAvailable;

	public void StartInitialization()
	{
		using Lock.Scope _ = _sdkStartLock.EnterScope();
		StartSdk();
		// Set even when StartSdk failed, so polling retries only after the first foreground
		// attempt has ended.
		_isFirstSdkStartFinished = true;
	}

	private bool RetrySdkStart()
	{
		// Lock-free fast paths; the volatile flags make these reads current without taking
		// _sdkStartLock.
		if (_isSdkStarted)
		{
			return true;
		}

		if (!_isFirstSdkStartFinished)
		{
			return false;
		}

		using Lock.Scope _ = _sdkStartLock.EnterScope();
		return StartSdk();
	}

	private bool StartSdk()
	{
		if (_isSdkStarted)
		{
			return true;
		}

		if (_isDisposed || !Initializer.Initialize())
		{
			return false;
		}

		using (_lifetimeLock.EnterScope())
		{
			// Rechecked under _lifetimeLock because Dispose may run while Initialize is in
			// progress.
			if (_isDisposed)
			{
				return false;
			}

			_connectivityService.CreateDeviceApi();
			_isSdkStarted = true;
		}

		// IsAvailable starts false and switches to true here, outside the lifetime lock.
		_isAvailable.OnNext(true);
		return true;
	}

	public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => _connectivityService;

	public void Dispose()
	{
		using (_lifetimeLock.EnterScope())
		{
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;
		}

		// Runs outside the lock; _isDisposed is already set, so a later StartSdk returns false.
		_connectivityService.Dispose();
	}
}
