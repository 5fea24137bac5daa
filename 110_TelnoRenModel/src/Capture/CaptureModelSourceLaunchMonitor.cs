/*
 * Wraps a launch monitor device as a capture source. Buffering arms and disarms the device's
 * receiver, and each take gets one launch monitor take source that shares this instance's data
 * manager. The source counts as enabled only while both the device and the launch monitor hardware
 * setting are enabled. Tracks confirmed by the data manager are raised as Trigger events when the
 * settings also allow the monitor to act as a trigger. Dispose releases the manager and the
 * enabled-state subscription before the base cleanup, and repeated calls return at once.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Time;
using MelraLin.Utils.Types;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Hardware.LaunchMonitor;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Persistence.DB;
using EnumExtensions = MelraLin.Utils.Extensions.EnumExtensions;

namespace TelnoRen.Model.Capture
{
    public sealed class CaptureModelSourceLaunchMonitor : CaptureModelSourceBase, ITriggerSource, ICaptureModelSourceWithConnection
    {
        private readonly ICaptureSettings _captureSettings;
        private readonly ILaunchMonitorDevice _device;
        /// <summary>
        /// Created from the device in the constructor, shared with every take source and disposed
        /// by this instance.
        /// </summary>
        private readonly LaunchMonitorDataManager _launchMonitorDataManager;
        private readonly HardwareSettings _hardwareSettings;
        private readonly ITakeDataFilesService _takeDataFilesService;
        /// <summary>
        /// Ensures that the manager and the subscription are released only once.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Caches the combined enabled state; disposing it ends both underlying subscriptions.
        /// </summary>
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isEnabledProp;

        public CaptureModelSourceLaunchMonitor(ILaunchMonitorDevice device, HardwareSettings hardwareSettings,
            ICaptureSettings captureSettings, ITakeDataFilesService takeDataFilesService,
            ICurrentCaptureParametersModel currentCaptureParametersModel,
            IPrecisionClockFactory clockFactory
        )
            : base($"{device.Identifier.Type.GetDescription()} {device.Identifier.Identifier}",
                currentCaptureParametersModel, clockFactory)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            // Reads the Device property, which returns _device, so this line must follow the
            // assignment above.
            _launchMonitorDataManager = new LaunchMonitorDataManager(Device, hardwareSettings.LaunchMonitor,
                clockFactory);
            _launchMonitorDataManager.TrackConfirmed += HandleLaunchMonitorTrackConfirmed;
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
            _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
            // Example: device enabled but the setting off gives false; a change in either input
            // pushes a new value.
            _isEnabledProp = Observable.CombineLatest(
                Device.WhenAnyValue(v => v.IsEnabled),
                hardwareSettings.GetReactiveProperty(v => v.LaunchMonitor.IsEnabled),
                (a, b) => a && b
            ).ToProperty(this, v => v.IsEnabled);
        }

        public event Action<TimeSpan?> Trigger;

        public bool IsConnected => Device.IsConnected;

        public override bool IsEnabled => _isEnabledProp.Value;

        /// <summary>
        /// Receivers that expose no license state count as licensed; otherwise the latest reported
        /// state is returned.
        /// </summary>
        public bool IsLicensed
        {
            get
            {
                if (Device.Receiver is IHardwareWithLicenseState hardwareDeviceWithLicenseState)
                {
                    return hardwareDeviceWithLicenseState.IsLicensed.Latest();
                }

                return true;
            }
        }

        public LaunchMonitorIdentifier Identifier => _device.Identifier;

        public ILaunchMonitorDevice Device => _device;

        /// <summary>
        /// The take source is created only when the sequence is enumerated, and a fresh one on each
        /// enumeration.
        /// </summary>
        public override IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval)
        {
            yield return new TakeCaptureSourceLaunchMonitor(Device, captureTimeInterval, _captureSettings,
                _takeDataFilesService, _launchMonitorDataManager);
        }

        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Unhooked before disposal so that the manager no longer calls back into this
                // source.
                _launchMonitorDataManager.TrackConfirmed -= HandleLaunchMonitorTrackConfirmed;
                _launchMonitorDataManager.Dispose();
                _isEnabledProp.Dispose();
            }
            finally
            {
                // Runs even if releasing the manager throws, so base cleanup always happens and
                // the instance is marked disposed.
                base.Dispose();
                _isDisposed = true;
            }
        }

        public override DeviceType DeviceType => DeviceType.SkyTrak;

        /// <summary>
        /// Arming happens synchronously; the token is never read and the returned task is already
        /// complete.
        /// </summary>
        public override Task StartBufferingAsync(CancellationToken ct = default)
        {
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
            // Both settings are read when each track arrives, so changing them applies from the
            // next confirmed track without resubscribing.
            if (_hardwareSettings.LaunchMonitor.IsEnabled && _hardwareSettings.LaunchMonitor.UseAsTrigger)
            {
                // Passes the confirmed track's time on, so subscribers always get a non-null value
                // even though the event type allows null.
                Trigger?.Invoke(obj);
            }
        }

        public override string ToString()
        {
            return $"{nameof(CaptureModelSourceLaunchMonitor)}({_hardwareSettings.LaunchMonitor})";
        }
    }
}
