/*
 * Presents CoreAudio capture as a hardware system. It owns a ConnectivityService for device
 * discovery and acts as its own streamer factory, building one DirectSound capture streamer per
 * identifier. Availability follows the Initializer's Initialized property, and StartInitialization
 * sets that in motion.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.CoreAudio;

public sealed class HwSystem :
    IHardwareSystemStreamerFactory<AudioDeviceIdentifier, IAudioDeviceStreamer>,
    IHardwareSystemAudio,
    IDisposable,
    ISystemComponent
{
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly ConnectivityService _connectivityService;
    private bool _isDisposed;

    public IHardwareSystemInitializer Initializer { get; } = new HardwareSystemInitializerDummy();
    public AudioDeviceTypeEnum[] Types { get; } = [AudioDeviceTypeEnum.CoreAudio];

    public HwSystem(ISchedulers schedulers, IPrecisionClockFactory clockFactory)
    {
        _clockFactory = clockFactory;
        _connectivityService = new ConnectivityService(schedulers);
    }

    public IHardwareSystemConnectivityService<AudioDeviceTypeEnum, AudioDeviceIdentifier, AudioDeviceAddress> ConnectivityService => _connectivityService;

    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization()
    {
        Initializer.Initialize();
    }

    public IHardwareSystemStreamerFactory<AudioDeviceIdentifier, IAudioDeviceStreamer> StreamerFactory => this;

    /// <summary>
    /// Only the connectivity service is disposed, and streamers handed out remain owned by their
    /// callers. Repeat calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Passes a default address. The constructor resolves the DirectSound device at once and throws
    /// DeviceUnavailableException when none matches, so this method can throw instead of returning
    /// null.
    /// </summary>
    public IAudioDeviceStreamer TryCreateStreamer(AudioDeviceIdentifier identifier)
    {
        return new MicCaptureDirectSound(identifier, _clockFactory, default);
    }
}
