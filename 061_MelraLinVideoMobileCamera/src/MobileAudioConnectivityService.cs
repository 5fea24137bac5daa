/*
 * Mirrors the mobile camera's connected-device list as mobile audio device identifiers, so each
 * connected phone also shows up as a microphone. The constructor subscribes once to the camera
 * list and keeps _devices in step with its adds and removes, and Devices is a read-only view over
 * _devices. Dispose tears this chain down in order.
 */
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;
using MelraLin.Video.MobileCamera.Models;
using Microsoft.Extensions.Logging;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Bridges mobile device connectivity into MelraLin's IHardwareSystemConnectivityService.
/// Resolves audio device discovery from MobileDevice instances.
/// </summary>
public sealed class MobileAudioConnectivityService : IHardwareSystemConnectivityService<AudioDeviceTypeEnum, AudioDeviceIdentifier, AudioDeviceAddress>, IDisposable
{
    private readonly SourceList<AudioDeviceIdentifier> _devices = new();
    private readonly IDisposable _subscription;
    private bool _isDisposed;

    public MobileAudioConnectivityService(Connectivity videoConnectivity)
    {
        ArgumentNullException.ThrowIfNull(videoConnectivity);

        // Map mobile camera connected devices to audio devices
        _subscription = videoConnectivity.ConnectedDevices
            .Connect()
            .OnItemAdded(device => _devices.Add(new AudioDeviceIdentifier(device.DeviceId, AudioDeviceTypeEnum.Mobile)))
            .OnItemRemoved(device => _devices.Remove(new AudioDeviceIdentifier(device.DeviceId, AudioDeviceTypeEnum.Mobile)), true)
            .Subscribe();

        Devices = _devices.Connect().AsObservableList();
    }

    public AudioDeviceTypeEnum[] Types => [AudioDeviceTypeEnum.Mobile];
    public IObservableList<AudioDeviceIdentifier> Devices { get; }

    public AudioDeviceAddress? TryGetAddress(AudioDeviceIdentifier identifier)
    {
        // MVP resolution: deviceId acts as address
        return new AudioDeviceAddress(identifier.Identifier, AudioDeviceTypeEnum.Mobile);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The subscription goes first so the removals it runs on unsubscribe reach _devices
            // before that list is disposed.
            _subscription.Dispose();
            Devices.Dispose();
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
