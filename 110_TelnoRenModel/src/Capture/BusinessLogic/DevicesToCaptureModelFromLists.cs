/*
 * Builds the capture device lists from live inputs. Force plate and pressure pad lists are each
 * joined with the latest device setup and run through TransformFp or TransformPp, and the result
 * is written into the base class lists with EditDiff. The audio list mirrors the trigger model's
 * current AudioDevice. Nothing in this class adds launch monitors, so that list stays empty.
 * Dispose tears down the lists and subscriptions once.
 */
using DynamicData;
using MelraLin.Collect.Core.Audio;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Utilities;
using System;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture.BusinessLogic;

public sealed class DevicesToCaptureModelFromLists : DevicesToCaptureModel
{
    private readonly DisposableGroup _sub;
    private bool _isDisposed;
    /// <summary>
    /// A caller's video list is wrapped with isOwned false, while the empty substitute is wrapped
    /// with isOwned true.
    /// </summary>
    private readonly MelraLin.Utils.Owned<IObservableList<Interfaces.IVideoDeviceModelDevice>> _videoDevices;
    private readonly IObservableList<IAudioDevice> _audioDevicesList;
    private readonly SourceList<MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorDevice> _launchMonitorsList = new();

    public DevicesToCaptureModelFromLists(
        IObservable<Setup.DeviceSetup> deviceLayout,
        IObservableList<Interfaces.IVideoDeviceModelDevice>? videoDevices,
        IObservableList<MelraLin.Collect.Core.ForcePlate.IForcePlateDevice>? forcePlates,
        IObservableList<MelraLin.Collect.Core.PressurePad.IPressurePadDevice>? pressurePads,
        IAudioTriggerModel audioTriggerDeviceModel)
    {
        ArgumentNullException.ThrowIfNull(deviceLayout, nameof(deviceLayout));

        _sub = [];

        _videoDevices = videoDevices != null
                            ? new MelraLin.Utils.Owned<IObservableList<Interfaces.IVideoDeviceModelDevice>>(videoDevices, isOwned: false) 
                            : new(new MelraLin.Utils.DynamicData.EmptyObservableList<Interfaces.IVideoDeviceModelDevice>(), 
                                isOwned: true);

        // Null device lists become empty lists so both pipelines below still run, emitting empty
        // results once a setup arrives.
        forcePlates  ??= new MelraLin.Utils.DynamicData.EmptyObservableList<MelraLin.Collect.Core.ForcePlate.IForcePlateDevice>();
        pressurePads ??= new MelraLin.Utils.DynamicData.EmptyObservableList<MelraLin.Collect.Core.PressurePad.IPressurePadDevice>();

        // CombineLatest waits until both the device snapshot and deviceLayout have a value, then
        // reruns the match on every change of either. EditDiff enumerates the lazy TransformFp
        // result, which is when LastTransformUsedWildcard is set, and keys on device identifier so
        // unchanged devices stay in place.
        _sub.Add(forcePlates
            .Connect()
            .ToCollection()
            .CombineLatest(deviceLayout, (devices, setup) =>
               TransformFp(setup, devices))
            .Subscribe(v => ForcePlatesList.EditDiff(v, ForcePlateDeviceWithInfo.DeviceIdentifierComparer)));

        _sub.Add(pressurePads
            .Connect()
            .ToCollection()
            .CombineLatest(deviceLayout, (devices, setup) => 
               TransformPp(setup, devices))
            .Subscribe(v => PressurePadsList.EditDiff(v, PressurePadDeviceWithInfo.DeviceIdentifierComparer)));

        // Clear and Add run in one Edit, so subscribers see each new AudioDevice as a single
        // replacement changeset.
        _audioDevicesList = ObservableChangeSet.Create<IAudioDevice>(l => audioTriggerDeviceModel
                                    .WhenAnyValue(v => v.AudioDevice)
                                    .Subscribe(v => l.Edit(c =>
                                    {
                                        c.Clear();
                                        c.Add(v);
                                    })))
                                                 .AsObservableList();
    }

    protected override IObservableList<IAudioDevice> AudioDevicesList =>
        _audioDevicesList;

    public override void Dispose()
    {
        // https://learn.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose#code-examples
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the object disposed even if a disposal throws, so a second call
        // returns early. Subscriptions are disposed before base.Dispose, so nothing writes to the
        // base lists after they are disposed.
        try
        {
            _launchMonitorsList.Dispose();
            _audioDevicesList.Dispose();
            _sub.Dispose();
            base.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override IObservableList<MelraLin.Collect.Core.LaunchMonitor.ILaunchMonitorDevice> LaunchMonitors =>
        _launchMonitorsList;


    public override IObservableList<Interfaces.IVideoDeviceModelDevice> VideoDevices =>
        _videoDevices.Object;
}
