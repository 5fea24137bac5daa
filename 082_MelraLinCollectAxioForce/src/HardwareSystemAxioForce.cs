/*
 * Sets up the AxioForce force plate hardware system. The constructor loads the SDK through the
 * initializer, then creates and initializes one native wrapper whose clock source, sync method,
 * logging and buffering come from settings; if that initialization fails, the wrapper is dropped
 * to null. The connectivity service and the streamer factory are both built on that same wrapper,
 * even when it is null, and SDK user warnings are logged through a subscription that waits until a
 * plate is discovered. The explicit IAxioForceDiagnostics members read clock sync and device state
 * from the wrapper, falling back to fixed strings or defaults when it is absent. Dispose tears
 * down the subscription, the wrapper and the connectivity service in that order.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Collect.AxioForce.PInvoke;
using MelraLin.Collect.AxioForce.Wrappers;
using MelraLin.Collect.AxioForce.Wrappers.ClockSync;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.AxioForce;

public sealed class HardwareSystemAxioForce
    : HardwareSystemBase<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>
    , IHardwareSystemForcePlate
    , IAxioForceDiagnostics
{
    private const string SdkApiKey = "YOUR_AXIOFORCE_SDK_API_KEY";
    private readonly HardwareSystemConnectivityServiceAxioForce _connectivityService;
    private AxioForceNativeWrapper? _nativeWrapper;
    /// <summary>
    /// Makes a second Dispose call do nothing.
    /// </summary>
    private bool _isDisposed;

    public HardwareSystemAxioForce(
        AxioForceDllLoader dllLoader,
        IPrecisionClockFactory clockFactory,
        ISchedulers schedulers,
        AxioForceSettings settings,
        IWindowsDeviceModel? windowsDeviceModel = null,
        PrecisionClockType precisionClockType = PrecisionClockType.QPC,
        string? sdkStoragePath = null,
        IDeviceDriverInspector? driverInspector = null)
        : base(ForcePlateDeviceType.AxioForce)
    {
        // Converted before the SDK is loaded, so its warning about a non-NtpSync mode is logged
        // even when loading fails.
        var clockSyncMethod = ConvertClockSyncMode(settings.ClockSyncMode);

        Log.Collect.Debug($"HardwareSystemAxioForce: debugLogging={settings.DebugLogging}");

        Initializer = new HardwareSystemInitializerAxioForce(dllLoader);

        // When this fails no wrapper is created, so _nativeWrapper stays null and every later
        // member takes its no-wrapper path.
        if (Initializer.Initialize())
        {
            // Map the settings clock source to the wrapper's enumeration
            var wrapperClockSource = ConvertClockSource(precisionClockType);
            var logLevel = settings.DebugLogging ? "debug" : "info";
            var configJson = AxioForceSdkConfig.BuildJson(logLevel, false);

            // Use native C# wrapper
            _nativeWrapper = new AxioForceNativeWrapper(
                sdkStoragePath,
                wrapperClockSource,
                settings.DebugLogging,
                settings.WrapperPollIntervalMs,
                settings.WrapperBufferSize,
                configJson,
                SdkApiKey,
                clockFactory,
                clockSyncMethod);

            // A wrapper that fails Initialize is disposed and dropped, so no member uses a
            // half-set-up instance; a throw from that Dispose is logged, not propagated, so
            // construction still completes.
            if (!_nativeWrapper.Initialize())
            {
                Log.Collect.Error("Failed to initialize AxioForce native wrapper.");
                try
                {
                    _nativeWrapper.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Collect.Warn(ex, "Error disposing AxioForce native wrapper after failed initialization.");
                }
                _nativeWrapper = default;
            }
        }

        // Both are built even with a null wrapper; the factory then returns null for every
        // identifier.
        _connectivityService = new HardwareSystemConnectivityServiceAxioForce(schedulers, _nativeWrapper, windowsDeviceModel, driverInspector);
        StreamerFactory = new ForcePlateStreamerFactoryAxioForce(_connectivityService, _nativeWrapper, schedulers);

        // Log SDK user warnings only once a plate is present.
        _freeTierLog = _nativeWrapper is null ? Disposable.Empty : LogWarningsWithPlatePresent(_nativeWrapper);
    }

    /// <summary>
    /// Holds the subscription from LogWarningsWithPlatePresent, or an empty disposable when there
    /// is no wrapper; Dispose releases it first.
    /// </summary>
    private readonly IDisposable _freeTierLog;

    private static IDisposable LogWarningsWithPlatePresent(AxioForceNativeWrapper wrapper)
    {
        // StartWith(0) gives the stream a starting "no plate" value; each later device count maps
        // to true once at least one device is discovered.
        var platePresent = wrapper.Devices.CountChanged.StartWith(0).Select(discovered => discovered > 0);

        // The filter keeps every warning except LicenseInactive, which is kept only while the
        // license tier is not Licensed; a null tier reads as the enum's default value. An error
        // ends the subscription and is logged; the value handler is empty because the logging
        // happens inside WhenPlatePresent.
        return WhenPlatePresent(
                wrapper.UserWarnings,
                platePresent,
                warning => warning != AxioForceUserWarning.LicenseInactive ||
                           wrapper.LicenseTier.GetValueOrDefault() != AxioForceLicenseTier.Licensed)
            .Subscribe(
                _ => { },
                ex => Log.Collect.Error(ex, "AxioForce SDK warning subscription failed."));
    }

    // Holds each SDK user warning back until a plate is present, keeps only the warnings that
    // still apply at that point, and logs the Free tier warning.
    internal static IObservable<AxioForceUserWarning> WhenPlatePresent(
        IObservable<AxioForceUserWarning> warnings,
        IObservable<bool> platePresent,
        Func<AxioForceUserWarning, bool> stillApplies)
        => warnings
            .SelectMany(warning => platePresent.Where(present => present).Take(1).Select(_ => warning))
            .Where(stillApplies)
            .Do(warning =>
            {
                // Each warning waits on its own Take(1) of platePresent, so stillApplies runs only
                // after a plate appears. For example, a LicenseInactive warning raised at start-up
                // with 0 devices is held until the count becomes 1, then dropped if the tier has
                // become Licensed by then. Other kept warnings pass through without being logged
                // here.
                if (warning == AxioForceUserWarning.LicenseInactive)
                {
                    Log.Collect.Error(
                        "An AxioForce plate is connected while the SDK runs in the Free tier: force data is limited to 60 Hz block averages.");
                }
            });

    private static ClockSyncMethod ConvertClockSyncMode(AxioForceClockSyncMode mode)
    {
        // Any value outside the three known modes falls back to NtpSync.
        var method = mode switch
        {
            AxioForceClockSyncMode.ArrivalTicks => ClockSyncMethod.ArrivalTicks,
            AxioForceClockSyncMode.HardwareTimestamp => ClockSyncMethod.HardwareTimestamp,
            AxioForceClockSyncMode.NtpSync => ClockSyncMethod.NtpSync,
            _ => ClockSyncMethod.NtpSync
        };

        // Warns only for ArrivalTicks or HardwareTimestamp, so the fallback for an unknown mode
        // gives no warning.
        if (method != ClockSyncMethod.NtpSync)
        {
            Log.Collect.Warn(
                $"AxioForce ClockSyncMode is '{mode}' — NtpSync is recommended. " + "Change in Settings or debug viewer.");
        }

        return method;
    }

    private static WrapperClockSource ConvertClockSource(PrecisionClockType clockType)
    {
        var wrapperClockSource = clockType switch
        {
            PrecisionClockType.MultiMedia => WrapperClockSource.MultiMedia,
            PrecisionClockType.QPC => WrapperClockSource.QPC,
            _ => WrapperClockSource.QPC // Default to QPC
        };

        return wrapperClockSource;
    }

    public override IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService =>
        _connectivityService;

    public override IHardwareSystemInitializer Initializer { get; }

    public Core.IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> StreamerFactory { get; }

    /// <summary>
    /// Gets the native wrapper instance if available.
    /// </summary>
    public AxioForceNativeWrapper? NativeWrapper => _nativeWrapper;

    /// <summary>
    /// Emits whenever the connectivity service reports a driver warning while a driver mismatch
    /// is present.
    /// </summary>
    public IObservable<bool> LaunchpadDriverMismatch => _connectivityService.DriverWarnings
        .Where(_ => _connectivityService.HasDriverMismatch)
        .Select(_ => true);

    /// <summary>
    /// Connects the AxioForce simulator, optionally fed from the CSV at
    /// <paramref name="csvFilePath"/>.
    /// </summary>
    public bool ConnectSimulator(string? csvFilePath = default)
    {
        // Returns false without calling into the SDK when no wrapper exists; otherwise it returns
        // the wrapper's result.
        if (_nativeWrapper is null)
        {
            Log.Collect.Warn("Cannot connect simulator - native wrapper not initialized.");
            return false;
        }

        return _nativeWrapper.ConnectSimulator(csvFilePath);
    }

    public bool SynchronizeClock()
    {
        if (_nativeWrapper is null)
        {
            Log.Collect.Warn("Cannot synchronize clock - native wrapper not initialized.");
            return false;
        }

        return _nativeWrapper.SynchronizeClock();
    }

    bool IAxioForceDiagnostics.IsInitialized => _nativeWrapper?.IsInitialized ?? false;

    bool IAxioForceDiagnostics.IsUsingNativeWrapper => true;

    string? IAxioForceDiagnostics.SdkVersion
    {
        get
        {
            // Queries the SDK API directly rather than through the wrapper, so it does not check
            // _nativeWrapper. The 64-character buffer and the capacity passed must match, and a
            // false result gives null.
            var version = new System.Text.StringBuilder(64);
            return AxioForceApi.axf_api_get_version_info(version, (UIntPtr)64)
                ? version.ToString()
                : null;
        }
    }

    /// <summary>
    /// With no wrapper or no clock sync, the name reported is ArrivalTicks.
    /// </summary>
    string IAxioForceDiagnostics.ClockSyncStrategyName =>
        _nativeWrapper?.ClockSync?.StrategyName ?? "ArrivalTicks";

    bool IAxioForceDiagnostics.IsClockSynchronized =>
        _nativeWrapper?.ClockSync?.IsSynchronized ?? false;

    TimeSpan IAxioForceDiagnostics.ClockOffset =>
        _nativeWrapper?.ClockSync?.ClockOffset ?? TimeSpan.Zero;

    string IAxioForceDiagnostics.EffectiveTimestampSource
    {
        get
        {
            // There are four outcomes. No clock sync reports host QPC ticks. A synchronized NTP
            // strategy reports SDK timestamps via the offset, and any other synchronized strategy
            // reports SDK hardware timestamps. An unsynchronized strategy falls back to arrival
            // ticks, worded by whether NTP is in use.
            var clockSync = _nativeWrapper?.ClockSync;
            if (clockSync is null)
                return "Host arrival ticks (QPC)";

            if (clockSync.IsSynchronized)
            {
                return clockSync.Strategy is NtpClockSyncStrategy
                    ? "SDK timestamps via NTP offset"
                    : "SDK hardware timestamps";
            }

            return clockSync.Strategy is NtpClockSyncStrategy
                ? "Host arrival ticks (NTP sync pending/failed)"
                : "Host arrival ticks (not synced)";
        }
    }

    IReadOnlyList<AxioForceDeviceDiagnosticInfo> IAxioForceDiagnostics.GetDeviceDiagnostics()
    {
        var results = new List<AxioForceDeviceDiagnosticInfo>();
        // With no wrapper the list is empty rather than null.
        if (_nativeWrapper is null)
            return results;

        // The as-cast gives null for a non-NTP strategy or a missing clock sync, which selects the
        // second branch.
        var ntpStrategy = _nativeWrapper.ClockSync?.Strategy as NtpClockSyncStrategy;

        if (ntpStrategy is not null)
        {
            // Report the NTP sync state of every discovered device.
            foreach (var device in _nativeWrapper.Devices.Items)
            {
                var id = device.Id;
                // Location combines Id and Port; for example, Id A on port COM3 gives "A (COM3)".
                // Sync state, RTT, SDK offset and timestamp source all come from the NTP strategy,
                // keyed by Id.
                var location = $"{device.Id} ({device.Port})";
                var synced = ntpStrategy.IsDeviceSynced(id);
                var rtt = ntpStrategy.GetDeviceRtt(id);
                var sdkOffset = ntpStrategy.GetDeviceSdkOffset(id);
                var source = ntpStrategy.GetTimestampSource(id);
                var firmware = GetFirmwareVersion(id);
                results.Add(new AxioForceDeviceDiagnosticInfo(location, firmware, synced, sdkOffset, rtt, source));
            }
        }
        else
        {
            // For non-NTP strategies, show the overall state for each device.
            foreach (var device in _nativeWrapper.Devices.Items)
            {
                // The same name is used for each device. Non-NTP rows use the port alone as
                // location, report the device as not synced, and leave offset and RTT null.
                var strategyName = _nativeWrapper.ClockSync?.StrategyName ?? "Arrival ticks (QPC)";
                var firmware = GetFirmwareVersion(device.Id);
                results.Add(new AxioForceDeviceDiagnosticInfo(device.Port, firmware, false, null, null, strategyName));
            }
        }

        return results;
    }

    private static string? GetFirmwareVersion(string deviceName)
    {
        try
        {
            // Formats the result as major.minor.revision; a false result, or a library without
            // this export, gives null instead of an exception.
            if (AxioForceApi.axf_api_get_device_firmware_version(deviceName, out var major, out var minor, out var revision))
                return $"{major}.{minor}.{revision}";
        }
        catch (EntryPointNotFoundException) { }

        return null;
    }

    bool IAxioForceDiagnostics.RequestNtpSync(string? deviceName) =>
        _nativeWrapper?.ClockSync?.RequestNtpSync(deviceName) ?? false;

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        // The warning subscription is disposed before the wrapper it watches, then the
        // connectivity service. The finally block runs base.Dispose and sets the flag even if a
        // step throws, so later steps in the try are skipped but a repeat call still returns at
        // once.
        try
        {
            _freeTierLog.Dispose();
            _nativeWrapper?.Dispose();
            _connectivityService.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
