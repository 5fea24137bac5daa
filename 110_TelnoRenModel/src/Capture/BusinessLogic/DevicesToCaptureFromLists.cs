/*
 * Feeds the base class's device lists from live observable sources. Force plate and pressure pad
 * collections are recombined with every new device setup, the audio trigger's current device
 * becomes a one-item list, and a fixed launch monitor is added once. Subscriptions are collected
 * so that Dispose can stop them before the base lists are released.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils;
using MelraLin.Utils.DynamicData;
using AudioDevice = MelraLin.Collect.Core.Audio.IAudioDevice;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Setup;
using TelnoRen.Model.Interfaces.Hardware.Audio;

namespace TelnoRen.Model.Capture.BusinessLogic
{
    public class DevicesToCaptureFromLists : DevicesToCapture
    {
        private readonly CompositeDisposable _sub;
        private bool _isDisposed;
        private readonly Owned<IObservableList<IVideoDeviceModelDevice>> _videoDevices;
        private readonly IObservableList<AudioDevice> _audioDevicesList;

        public DevicesToCaptureFromLists(IObservable<DeviceSetup> deviceLayout, IObservableList<IVideoDeviceModelDevice> videoDevices,
            IObservableList<IForcePlateDevice> forcePlates, IObservableList<MelraLin.Collect.Core.PressurePad.IPressurePadDevice> pressurePads,
            ILaunchMonitorModel launchMonitor,
            IAudioTriggerModel audioTriggerDeviceModel)
        {
            if (deviceLayout == null) throw new ArgumentNullException(nameof(deviceLayout));

            _sub = new CompositeDisposable();

            // A missing video list becomes an empty one, so VideoDevices never returns null.
            _videoDevices = videoDevices != null
                ? new Owned<IObservableList<IVideoDeviceModelDevice>>(videoDevices, false)
                : new Owned<IObservableList<IVideoDeviceModelDevice>>(new EmptyObservableList<IVideoDeviceModelDevice>(), true);
            forcePlates ??= new EmptyObservableList<IForcePlateDevice>();
            pressurePads ??= new EmptyObservableList<MelraLin.Collect.Core.PressurePad.IPressurePadDevice>();

            // CombineLatest emits nothing until both a device snapshot and a setup have arrived.
            // After that it re-runs the transform on the whole collection whenever either one
            // changes, and EditDiff applies only the differences to ForcePlatesList.
            _sub.Add(forcePlates.Connect()
                .ToCollection()
                .CombineLatest(deviceLayout, (devices, setup) => TransformFp(setup, devices))
                .Subscribe(v => { ForcePlatesList.EditDiff(v); }));

            _sub.Add(pressurePads.Connect()
                .ToCollection()
                .CombineLatest(deviceLayout, (devices, setup) => TransformPp(setup, devices))
                .Subscribe(v => { PressurePadsList.EditDiff(v); }));

            // Each new AudioDevice value clears and refills the list in a single edit, so the list
            // holds exactly one item, the current value, even when that value is null.
            _audioDevicesList = ObservableChangeSet.Create<AudioDevice>(l =>
                audioTriggerDeviceModel
                    .WhenAnyValue(v => v.AudioDevice)
                    .Subscribe(v =>
                    {
                        l.Edit(c =>
                        {
                            c.Clear();
                            c.Add(v);
                        });
                    }))
                .AsObservableList();

            if (launchMonitor != null)
                LaunchMonitorsList.Add(launchMonitor);
        }

        protected override IObservableList<AudioDevice> AudioDevicesList => _audioDevicesList;

        public override void Dispose()
        {
            // Repeated calls return early. The finally block sets the flag even if disposal
            // throws, so a failed dispose is not retried.
            if (_isDisposed)
                return;
            try
            {
                // Subscriptions stop before base.Dispose releases the source lists, so no pending
                // change is written into a disposed list.
                _audioDevicesList.Dispose();
                _sub.Dispose();
                base.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public override IObservableList<IVideoDeviceModelDevice> VideoDevices => _videoDevices.Object;
    }
}
