/*
 * Fills the device lists of the DevicesToCapture base from the system's live device models. Video
 * devices are narrowed to the ones currently enabled. Force plates and pressure pads are
 * recomputed against the current device setup whenever the device set or the setup changes. The
 * audio list mirrors the trigger model's current audio device, and the launch monitor is added
 * once. The subscriptions stay active until Dispose.
 */
using TelnoRen.Model.Interfaces.Hardware.Audio;
namespace TelnoRen.Model.Capture.BusinessLogic
{
    using DynamicData;
    using MelraLin.Collect.Core;
    using MelraLin.Collect.Core.ForcePlate;
    using MelraLin.Collect.Core.LaunchMonitor;
    using MelraLin.Collect.Core.PressurePad;
    using AudioDevice = MelraLin.Collect.Core.Audio.IAudioDevice;
    using ReactiveUI;
    using TelnoRen.Model.Interfaces;
    using TelnoRen.Model.Setup;
    using TelnoRen.Services.Logging;
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    public class DevicesToCaptureFromSystem : DevicesToCapture
    {
        /// <summary>
        /// Holds the force plate and pressure pad subscriptions; disposing it stops updates to
        /// ForcePlatesList and PressurePadsList.
        /// </summary>
        private readonly CompositeDisposable _sub;

        public DevicesToCaptureFromSystem(
            IDeviceSetupModel deviceSetupModel,
            IVideoDevicesModel videoDevicesModel,
            IForcePlateDevicesModel forcePlateDevicesModel,
            IPressurePadDevicesModel pressurePadDevicesModel,
            ILaunchMonitorModel launchMonitor,
            IAudioTriggerModel audioTriggerDeviceModel,
            IActiveSensorPlateLayoutModel deviceLayoutSettings)
        {
            // Every argument is checked before any subscription is made, so a null argument throws
            // without leaving anything subscribed.
            if (deviceSetupModel == null)
            {
                throw new ArgumentNullException(nameof(deviceSetupModel));
            }

            if (videoDevicesModel == null)
            {
                throw new ArgumentNullException(nameof(videoDevicesModel));
            }

            if (forcePlateDevicesModel == null)
            {
                throw new ArgumentNullException(nameof(forcePlateDevicesModel));
            }

            if (pressurePadDevicesModel == null)
            {
                throw new ArgumentNullException(nameof(pressurePadDevicesModel));
            }

            if (launchMonitor == null)
            {
                throw new ArgumentNullException(nameof(launchMonitor));
            }

            if (audioTriggerDeviceModel == null)
            {
                throw new ArgumentNullException(nameof(audioTriggerDeviceModel));
            }

            if (deviceLayoutSettings == null)
            {
                throw new ArgumentNullException(nameof(deviceLayoutSettings));
            }

            _sub = new CompositeDisposable();

            // AutoRefresh re-runs the filter when a device's IsEnabled changes, so switching a
            // device on or off adds it to or removes it from VideoDevices even though the source
            // list itself did not change.
            VideoDevices = videoDevicesModel.Devices.Connect().AutoRefresh(v => v.IsEnabled).Filter(v => v.IsEnabled).AsObservableList();

            _sub.Add(forcePlateDevicesModel.Devices
                .Connect()
                .ToCollection()
                .Do(a =>
                {
                    foreach (var c in a)
                    {
                        Log.Model.Debug($"Change in ForcePlate device model, address of new device: {c.Address}");
                    }
                })
                .CombineLatest(deviceSetupModel.Setup, (devices, setup) => DevicesToCapture.TransformFp(setup, devices))
                .Subscribe(v => ForcePlatesList.EditDiff(v)));

            _sub.Add(pressurePadDevicesModel.Devices
                .Connect()
                .ToCollection()
                .Do(a =>
                {
                    foreach (var c in a)
                    {
                        Log.Model.Debug($"Change in PressurePad device model, address of new device: {c.Address}");
                    }
                })
                .CombineLatest(deviceSetupModel.Setup, (devices, setup) => DevicesToCapture.TransformPp(setup, devices))
                .Subscribe(v => PressurePadsList.EditDiff(v)));

            // Each new AudioDevice value clears and refills the list in a single Edit, so
            // subscribers see one change and the list holds the latest value as its only item,
            // null included.
            _audioDevicesList = ObservableChangeSet.Create<AudioDevice>(
                    l => audioTriggerDeviceModel.WhenAnyValue(v => v.AudioDevice).Subscribe(audio => l.Edit(c =>
                {
                    c.Clear();
                    c.Add(audio);
                })))
                .AsObservableList();

            // The launch monitor is added once here and is not watched for later replacement.
            LaunchMonitorsList.Add(launchMonitor);
        }

        public override IObservableList<IVideoDeviceModelDevice> VideoDevices { get; }

        protected override IObservableList<AudioDevice> AudioDevicesList => _audioDevicesList;

        private readonly IObservableList<AudioDevice> _audioDevicesList;
        private bool _isDisposed;

        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Disposal runs in order: the audio list first, then this class's subscriptions,
                // then the base lists. The flag is set in finally, so later calls return early
                // even if one of these throws.
                _audioDevicesList.Dispose();
                _sub.Dispose();
                base.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
