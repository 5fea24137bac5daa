/*
 * Discovers SkyTrak launch monitors through the SDK wrapper, keeps the found boxes in a cache
 * keyed by box name, and hands out receivers and IP addresses for them. The constructor hooks the
 * SDK callbacks and starts Update once in the background. Later USB arrivals or removals that
 * match the device name trigger Update again after a 10-second delay. Update drives discovery by
 * calling Perform in a polling loop until the box connects. OnDiscoverUpdated refreshes the cache
 * and starts or stops a timer that keeps calling Perform. The lock on the cache guards both the
 * cache reads and that timer field, and the disposed flag makes callbacks and the loop stop early.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using MotionCatalyst.Logging;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.SkyTrak.SdkWrapper;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using System.Reactive.Linq;

namespace MelraLin.Collect.SkyTrak;

public sealed class ConnectivityService : IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>,
    IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>, IPollable
{
    public const string UsbDeviceName = "RAPSODO Personal Launch Monitor";
    /// <summary>
    /// Together with the 100 ms connectivity timeout, this bounds one Update polling loop at about
    /// 200 × 0.1 s = 20 s.
    /// </summary>
    private const int MaxConnectivityAttempts = 200;
    private readonly IActiveStudentService _activeStudentService;
    private readonly DisposableGroup _cds = new();
    private readonly TimeSpan _connectivityTimeout = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// Entries are keyed by DeviceToIdentifier, so two boxes that report the same box name share
    /// one entry.
    /// </summary>
    private readonly SourceCache<RIPECommBoxDataParamsType, LaunchMonitorIdentifier> _devices = new(DeviceToIdentifier);
    /// <summary>
    /// OnDiscoverUpdated sets this when the SDK reports an empty device list. After its loop runs
    /// out, Update waits on it briefly to tell an empty discovery from a timeout.
    /// </summary>
    private readonly ManualResetEventSlim _discoveryIsDoneNoDevices = new();
    /// <summary>
    /// This is the period of the background Perform timer: 0.1 s means ten calls per second while
    /// any device is known.
    /// </summary>
    private readonly TimeSpan _interval = TimeSpan.FromSeconds(.1);

    private readonly SkyTrakSw _sdk;
    /// <summary>
    /// This single-slot gate lets only one Update run at a time; extra callers skip rather than
    /// queue.
    /// </summary>
    private readonly SemaphoreSlim _updateGuard = new(1, 1);
    private volatile bool _isDisposed;
    private IDisposable? _sdkProcessingTimer;

    public LaunchMonitorTypeEnum[] Types { get; } = [LaunchMonitorTypeEnum.SkyTrack];

    public ConnectivityService(Initializer initializer, IActiveStudentService activeStudentService, IWindowsDeviceModel windowsDeviceModel, ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(windowsDeviceModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));


        // Projects the cache into a plain list of identifiers delivered on the default scheduler.
        // It is built before the initialization check, so the property is set even when the SDK
        // never loads.
        Devices = _devices.Connect()
            .Transform(DeviceToIdentifier)
            .RemoveKey()
            .ObserveOn(schedulers.Default)
            .AsObservableList();

        // On failure the SDK field stays null, no callbacks are hooked and no USB watch starts;
        // Update, TryCreateReceiver and Dispose each check for that null.
        if (!initializer.Initialize())
        {
            // return early since the initialization was incomplete.
            return;
        }

        _sdk = initializer.TrakSw ?? throw new NullReferenceException("sdk was unexpectedly null even after initializer succeeded");
        _sdk.OnDiscoverUpdated += OnDiscoverUpdated;
        _sdk.OnDiscoverFail += OnDiscoverFail;
        _sdk.OnDisconnected += OnDisconnected;

        // The first discovery runs on the thread pool, so the constructor does not block for up to
        // the loop's 20 s.
        Task.Run(Update).ForgetAsync();

        // Only USB devices whose friendly name or description equals UsbDeviceName, ignoring case,
        // pass the filter; each change set reruns Update 10 seconds later.
        _cds.Add(windowsDeviceModel
            .CreateDeviceChangeSet(DeviceInterfaceClasses.UsbDevice, FilterUsbDevice)
            .ObserveOn(schedulers.Default)
            .Delay(10.s())
            .Subscribe(_ => Update()));
    }

    public IObservableList<LaunchMonitorIdentifier> Devices { get; }

    public static LaunchMonitorIdentifier DeviceToIdentifier(RIPECommBoxDataParamsType d) =>
        new(d.boxName, LaunchMonitorTypeEnum.SkyTrack);

    public void Dispose()
    {
        // Setting the flag first lets a running Update loop and late SDK callbacks see it and stop
        // before the objects below are disposed.
        if (_isDisposed)
            return;
        _isDisposed = true;
        // Any exception here is logged as a warning, and the steps after the throwing one are then
        // skipped.
        try
        {
            _cds.Dispose();

            _sdkProcessingTimer?.Dispose();

            if (_sdk is not null)
            {
                // Handlers are detached before the SDK is disposed, so no callback reaches this
                // object during SDK teardown.
                _sdk.OnDisconnected -= OnDisconnected;
                _sdk.OnDiscoverUpdated -= OnDiscoverUpdated;
                _sdk.OnDiscoverFail -= OnDiscoverFail;

                _sdk.Dispose();
            }

            _discoveryIsDoneNoDevices.Dispose();
            _updateGuard.Dispose();

            Devices.Dispose();
            _devices.Dispose();
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, "Error during ConnectivityService disposal");
        }
    }

    public ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
    {
         if (_sdk is null)
             return null;

         // Holding the lock across lookup and construction keeps a concurrent OnDiscoverUpdated
         // from replacing the entry. TryGetAddress takes the same lock again, which Monitor allows
         // on one thread.
         lock (_devices)
         {
             var address = TryGetAddress(identifier);
             if (address is not {} a)
                 return null;

             return new Receiver(identifier, a, _sdk, _activeStudentService, new LaunchMonitorMetadata(identifier));
         }
    }

    public LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
    {
        lock (_devices)
        {
            // GetDeviceFromId returns a default-constructed value for an unknown identifier, which
            // IsDefault turns into a null result.
            var d = GetDeviceFromId(identifier);
            if (d.IsDefault())
                return null;

            return new LaunchMonitorAddress(d.boxIP, LaunchMonitorTypeEnum.SkyTrack);
        }
    }

    public void Update()
    {
        if (_sdk is null)
            return;
        // Wait(0) does not block: if another Update holds the gate, this call returns at once,
        // before the try, so its finally never releases anything.
        if (!_updateGuard.Wait(0))
            return;

        try
        {
            Log.Collect.Debug($"Starting Discover...");

            // Perform runs first so WrapperState reflects any pending SDK events before the
            // decision below.
            _sdk.Perform();
            var state = _sdk.WrapperState;

            // If we are already in a good state, just return since we don't need to re-discover
            // or re-connect. 
            if (state is STSWStateType.STSW_STATE_DISCOVERING or STSWStateType.STSW_STATE_CONNECTED)
                return;

            _sdk.Discover();

            // Discovery will now attempt to find and connect. This is going to require some rounds of Perform
            int attempts = 0;
            // Post-increment means the body runs at most 200 times. If it ends without a
            // connection, attempts is 201, so the check below holds whenever the loop runs out
            // rather than returning.
            while (attempts++ < MaxConnectivityAttempts)
            {
                Thread.Sleep(_connectivityTimeout);

                // Checked after every sleep, so disposal stops the loop within about 100 ms.
                if (_isDisposed)
                    return;

                _sdk.Perform();

                var currentState = _sdk.WrapperState;
                if (currentState == STSWStateType.STSW_STATE_CONNECTED)
                    return;
            }

            if (attempts > MaxConnectivityAttempts)
            {
                // Waits at most another 100 ms for OnDiscoverUpdated to report an empty list
                // before logging a timeout instead.
                if (_discoveryIsDoneNoDevices.Wait(_connectivityTimeout))
                {
                    Log.Collect.Debug("Discovery is done, no devices were found");
                }
                else
                {
                    // 0.1 s × 200 prints as 20 seconds.
                    Log.Collect.Warn($"Timed out while attempting to discover and connect to a SkyTrak device. The timeout is {_connectivityTimeout.TotalSeconds * MaxConnectivityAttempts} seconds.");
                }
            }
        }
        catch (STSWRunTimeException e) when (e.ErrorCode == RIPEErrType.RIPE_ERR_UNAVAILABLE)
        {
            // This error path means we were still waiting for the callback, skip it.
        }
        catch (STSWRunTimeException e) when (e.ErrorCode == RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED)
        {
            // This error path means this device was not connected, we should skip it.
            Log.Collect.Warn(e, $"SkyTrak device is not connected. SDK Error code: {e.ErrorCode}");
        }
        catch (STSWRunTimeException e)
        {
            Log.Collect.Error(e, $"Error code from the SkyTrak SDK is {e.ErrorCode}");
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Unable to connect to SkyTrack device");
        }
        finally
        {
            _updateGuard.Release();
        }
    }

    private static void OnDiscoverFail(RIPEErrType errorType)
    {
        Log.Collect.Error($"Error is {errorType}");
    }

    private bool FilterUsbDevice(DeviceInfo deviceInfo)
    {
        return deviceInfo.FriendlyNameOrDescription.Equals(UsbDeviceName, StringComparison.OrdinalIgnoreCase);
    }

    private RIPECommBoxDataParamsType GetDeviceFromId(LaunchMonitorIdentifier launchMonitorIdentifier)
    {
        // Linear scan over the cache; both callers hold the lock on the cache while it runs.
        foreach (var dev in _devices.KeyValues)
        {
            if (dev.Key.Equals(launchMonitorIdentifier))
                return dev.Value;
        }
        return new RIPECommBoxDataParamsType();
    }

    private void OnDisconnected()
    {
        if (_isDisposed)
            return;
    }

    private void OnDiscoverUpdated(List<RIPECommBoxDataParamsType> devices)
    {
        if (_isDisposed)
            return;

        // need to call SkyTrakSW.perform regularly to see events (at least 5x a second)
        Log.Collect.Debug($"Called OnDiscoverUpdated. Number of devices: {devices.Count}");
        // An empty report signals a waiting Update that discovery ended with nothing found.
        if (devices.Count == 0)
            _discoveryIsDoneNoDevices.Set();

        lock (_devices)
        {
            // EditDiff treats two entries as the same only when both box name and IP match. A box
            // that moved to another IP is therefore removed and re-added, and boxes missing from
            // the report leave the cache.
            _devices.EditDiff(devices, (a,b) => DeviceToIdentifier(a).Equals(DeviceToIdentifier(b)) && Equals(a.boxIP, b.boxIP));

            if (devices.Count > 0)
            {
                // The timer is created only while none exists. It fires immediately and then every
                // 100 ms to call Perform, which lets further SDK events arrive.
                if (_sdkProcessingTimer == null)
                {
                    _sdkProcessingTimer = Observable
                        .Timer(TimeSpan.Zero, _interval)
                        .SubCatchLog(_ =>
                        {
                            try
                            {
                                _sdk?.Perform();
                            }
                            catch (STSWRunTimeException e) when (e.ErrorCode == RIPEErrType.RIPE_ERR_UNAVAILABLE)
                            {
                                // This error path means we were still waiting for the callback, skip it.
                            }
                            catch (Exception)
                            {
                                // errors from the periodic processing are ignored
                            }
                        });
                }
            }
            else
            {
                // With no devices left the periodic Perform stops; clearing the field lets the
                // next non-empty report start a new timer.
                _sdkProcessingTimer?.Dispose();
                _sdkProcessingTimer = null;
            }
        }
    }
}
