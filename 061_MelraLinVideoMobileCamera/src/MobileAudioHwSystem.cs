/*
 * Presents mobile camera microphones to the audio collection system by supplying the device list,
 * the supported type, an availability flag and the streamer factory, which is this class itself.
 * Device discovery is handed to a MobileAudioConnectivityService built over the camera
 * Connectivity. Streamers share the injected MobileCameraService and threshold delegate.
 * IsAvailable starts false and turns true only once StartInitialization runs.
 */
using System.Reactive.Subjects;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using Microsoft.Extensions.Logging;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// MelraLin hardware system for mobile camera microphones.
/// Exposes streams that match MelraLin.Collect.Core.Audio.IHardwareSystemAudio requirements.
/// </summary>
public sealed class MobileAudioHwSystem : IHardwareSystemAudio, ISystemComponent, MelraLin.Collect.Core.IHardwareSystemStreamerFactory<AudioDeviceIdentifier, IAudioDeviceStreamer>
{
    private readonly MobileAudioConnectivityService _connectivity;
    private readonly Connectivity _videoConnectivity;
    private readonly MobileCameraService _service;
    private readonly Func<double> _getTriggerThreshold;
    private readonly BehaviorSubject<bool> _isAvailable = new(false);
    private bool _isDisposed;

    public IHardwareSystemInitializer Initializer { get; } = new HardwareSystemInitializerDummy();

    public MobileAudioHwSystem(
        MobileCameraService service,
        Connectivity videoConnectivity,
        Func<double> getTriggerThreshold)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _getTriggerThreshold = getTriggerThreshold ?? throw new ArgumentNullException(nameof(getTriggerThreshold));
        _videoConnectivity = videoConnectivity ?? throw new ArgumentNullException(nameof(videoConnectivity));
        _connectivity = new MobileAudioConnectivityService(_videoConnectivity);
    }

    public AudioDeviceTypeEnum[] Types => [AudioDeviceTypeEnum.Mobile];
    public IHardwareSystemConnectivityService<AudioDeviceTypeEnum, AudioDeviceIdentifier, AudioDeviceAddress> ConnectivityService => _connectivity;
    public MelraLin.Collect.Core.IHardwareSystemStreamerFactory<AudioDeviceIdentifier, IAudioDeviceStreamer> StreamerFactory => this;
    public IObservable<bool> IsAvailable => _isAvailable;

    public void StartInitialization()
    {
        _isAvailable.OnNext(true);
    }

    public IAudioDeviceStreamer? TryCreateStreamer(AudioDeviceIdentifier identifier)
    {
        var device = _videoConnectivity.GetDevice(identifier.Identifier);
        // A known device gets its display name plus a suffix, so "Cam A" becomes "Cam A (Mobile
        // Mic)"; an unknown id is used as the name as it is, and a streamer is still returned.
        var name = device != null ? $"{device.DisplayName} (Mobile Mic)" : identifier.Identifier;

        // Each call builds a fresh streamer that this class keeps no reference to, so disposing it
        // is left to the caller.
        return new MobileAudioDeviceStreamer(identifier.Identifier, name, _service, _getTriggerThreshold);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Subscribers see false before the subject is disposed. The injected service and
            // camera Connectivity are not disposed here; only the connectivity service built in
            // the constructor is.
            _isAvailable.OnNext(false);
            _connectivity.Dispose();
            _isAvailable.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
