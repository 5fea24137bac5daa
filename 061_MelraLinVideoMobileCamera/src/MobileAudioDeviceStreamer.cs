/*
 * Presents one mobile device's microphone as an audio streamer by listening to the shared
 * MobileCameraService events and passing on only those for its own device id. Start hooks the
 * service events and turns audio triggering on for the device, using the threshold read at that
 * moment. Disposing either the returned scope or the streamer calls Stop, which unhooks the events
 * and turns triggering off. Only one session runs at a time, but a stopped streamer can be started
 * again.
 */
using MelraLin.Collect.Core.Audio;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Chain-specific streamer for an individual mobile device microphone.
/// Forwards the audio level and trigger events of one device from the mobile camera service.
/// </summary>
public sealed class MobileAudioDeviceStreamer : IAudioDeviceStreamer
{
    private readonly string _deviceId;
    private readonly string _deviceName;
    private readonly MobileCameraService _service;
    private readonly Func<double> _getTriggerThreshold;
    private bool _isDisposed;
    private bool _isStarted;

    public event Action<double>? AudioLevelReceived;
    public event Action<double, TimeSpan>? AudioTriggerReceived;

    public MobileAudioDeviceStreamer(
        string deviceId,
        string deviceName,
        MobileCameraService service,
        Func<double> getTriggerThreshold)
    {
        _deviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _getTriggerThreshold = getTriggerThreshold ?? throw new ArgumentNullException(nameof(getTriggerThreshold));
        // A null name falls back to the device id, so Name is never null.
        _deviceName = deviceName ?? deviceId;

        // The sample format is fixed here rather than read from the device.
        Config = new SampleConfig(
            44100,
            1,
            16,
            32767);
    }

    public AudioDeviceAddress Address => new(_deviceId, AudioDeviceTypeEnum.Mobile);
    public AudioDeviceIdentifier Identifier => new(_deviceId, AudioDeviceTypeEnum.Mobile);
    public string Name => _deviceName;
    public SampleConfig Config { get; }

    public IDisposable Start(AudioSamplesCallback callback)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        // A second Start with no Stop in between throws; after Stop, _isStarted is false again and
        // Start may be called anew.
        if (_isStarted)
        {
            throw new InvalidOperationException("Streamer is already started");
        }

        _isStarted = true;
        _service.AudioLevelReceived += OnServiceAudioLevel;
        _service.AudioTriggerReceived += OnServiceAudioTrigger;

        // The threshold delegate is read once per Start, so a later change applies only from the
        // next Start. The returned task is discarded, so Start does not wait for the device to
        // apply the setting.
        _ = _service.SetAudioTriggerParamsAsync(_deviceId, true, _getTriggerThreshold());

        return new StreamerScope(this);
    }

    private void OnServiceAudioLevel(object? sender, AudioLevelEventArgs args)
    {
        // Every streamer receives every device's events from the shared service, so this id check
        // keeps each streamer to its own device.
        if (args.DeviceId == _deviceId)
        {
            AudioLevelReceived?.Invoke(args.Level);
        }
    }

    private void OnServiceAudioTrigger(object? sender, AudioTriggerEventArgs args)
    {
        if (args.DeviceId == _deviceId)
        {
            AudioTriggerReceived?.Invoke(args.Level, args.TriggerTimeQpc);
        }
    }

    internal void SimulateLevelForTesting(double level)
    {
        AudioLevelReceived?.Invoke(level);
    }

    internal void SimulateTriggerForTesting(double level, TimeSpan triggerTimeQpc)
    {
        AudioTriggerReceived?.Invoke(level, triggerTimeQpc);
    }

    private void Stop()
    {
        // Returns early when not started, so Stop reached from both the scope and Dispose takes
        // effect only once per session.
        if (!_isStarted)
        {
            return;
        }
        _isStarted = false;

        _service.AudioLevelReceived -= OnServiceAudioLevel;
        _service.AudioTriggerReceived -= OnServiceAudioTrigger;

        _ = _service.SetAudioTriggerParamsAsync(_deviceId, false, 0);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        Stop();
        _isDisposed = true;
    }

    private sealed class StreamerScope : IDisposable
    {
        private readonly MobileAudioDeviceStreamer _streamer;
        private bool _isDisposed;

        public StreamerScope(MobileAudioDeviceStreamer streamer)
        {
            _streamer = streamer;
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            _streamer.Stop();
        }
    }
}
