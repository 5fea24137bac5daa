/*
 * Presents a launch monitor device as a capture source. Its IsEnabled is the live AND of the
 * device's own IsEnabled and the LaunchMonitor.IsEnabled hardware setting. Starting and stopping
 * buffering arm and disarm the device receiver. A data manager created in the constructor raises
 * TrackConfirmed, which is passed on as Trigger only while both the enabled and use-as-trigger
 * settings are set. Each take gets one TakeCaptureSourceLaunchMonitor sharing that data manager,
 * and Dispose unhooks and releases what the constructor created before disposing the base.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Hardware.LaunchMonitor;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities.Time;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;
using ITriggerSource = MelraLin.MotionCatalyst.DomainModel.Collect.ITriggerSource;

namespace TelnoRen.Model.Capture;

public sealed class CaptureModelSourceLaunchMonitor : CaptureModelSourceBase, ICaptureModelSourceWithConnection, ICaptureModelSource, IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger, IDisposable, ITriggerSource
{
    /// <summary>
    /// Raised from HandleLaunchMonitorTrackConfirmed, which always passes a non-null time.
    /// </summary>
    public event Action<TimeSpan?> Trigger;

    private readonly ICaptureSettings _captureSettings;

    private readonly ILaunchMonitorDevice _device;

    private readonly LaunchMonitorDataManager _launchMonitorDataManager;

    private readonly HardwareSettings _hardwareSettings;

    private readonly ITakeDataFilesService _takeDataFilesService;

    private bool _isDisposed;

    private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;

    public bool IsConnected => Device.IsConnected;

    public override bool IsEnabled => _isEnabledProp.Value;

    /// <summary>
    /// A receiver that exposes no licence state counts as licensed; otherwise the latest licence
    /// value is returned.
    /// </summary>
    public bool IsLicensed
    {
        get
        {
            if (!(Device.Receiver is IHardwareWithLicenseState hardwareWithLicenseState))
            {
                return true;
            }

            return hardwareWithLicenseState.IsLicensed.Latest();
        }
    }

    public LaunchMonitorIdentifier Identifier => _device.Identifier;

    public ILaunchMonitorDevice Device => _device;

    public CaptureModelSourceLaunchMonitor(ILaunchMonitorDevice device, HardwareSettings hardwareSettings, ICaptureSettings captureSettings, ITakeDataFilesService takeDataFilesService, ICurrentCaptureParametersModel currentCaptureParametersModel, IPrecisionClockFactory clockFactory)
        : base($"{EnumExtensions.GetDescription(device.Identifier.Type)} {device.Identifier.Identifier}", currentCaptureParametersModel, clockFactory)
    {
        _device = device ?? throw new ArgumentNullException("device");
        _launchMonitorDataManager = new LaunchMonitorDataManager(Device, hardwareSettings.LaunchMonitor, clockFactory);
        // The handler is detached in Dispose, so the data manager stops holding a reference to
        // this source.
        _launchMonitorDataManager.TrackConfirmed += HandleLaunchMonitorTrackConfirmed;
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException("hardwareSettings");
        _captureSettings = captureSettings ?? throw new ArgumentNullException("captureSettings");
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException("takeDataFilesService");
        // CombineLatest emits only after both inputs have emitted, so IsEnabled reads false until
        // then; device true with setting false also gives false.
        _isEnabledProp = OAPHCreationHelperMixin.ToProperty(Observable.CombineLatest(Device.WhenAnyValue((ILaunchMonitorDevice v) => v.IsEnabled), _hardwareSettings.GetReactiveProperty((HardwareSettings v) => v.LaunchMonitor.IsEnabled), (Func<bool, bool, bool>)((bool a, bool b) => a && b)), this, (Expression<Func<CaptureModelSourceLaunchMonitor, bool>>)((CaptureModelSourceLaunchMonitor v) => v.IsEnabled), false, (IScheduler)null);
    }

    /// <summary>
    /// As an iterator, this creates the take source only when it is enumerated, and exactly one per
    /// enumeration.
    /// </summary>
    public override IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval, TimeSpan triggerTime)
    {
        yield return new TakeCaptureSourceLaunchMonitor(Device, captureTimeInterval, _captureSettings, _takeDataFilesService, _launchMonitorDataManager);
    }

    public override void Dispose()
    {
        // The flag makes repeated Dispose calls do nothing.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _launchMonitorDataManager.TrackConfirmed -= HandleLaunchMonitorTrackConfirmed;
            _launchMonitorDataManager.Dispose();
            _isEnabledProp.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override DeviceType DeviceType => DeviceType.LaunchMonitor;

    public override Task StartBufferingAsync(CancellationToken ct = default(CancellationToken))
    {
        // Arming happens synchronously, so the returned task is already complete.
        Device.Receiver.Arm();
        return Task.CompletedTask;
    }

    public override Task StopBufferingAsync()
    {
        Device.Receiver.Disarm();
        return Task.CompletedTask;
    }

    private void HandleLaunchMonitorTrackConfirmed(TimeSpan obj)
    {
        // The settings are read at each confirmed track, so changing them takes effect without
        // resubscribing.
        if (_hardwareSettings.LaunchMonitor.IsEnabled && _hardwareSettings.LaunchMonitor.UseAsTrigger)
        {
            this.Trigger?.Invoke(obj);
        }
    }

    public override string ToString()
    {
        return $"{"CaptureModelSourceLaunchMonitor"}({_hardwareSettings.LaunchMonitor})";
    }
}
