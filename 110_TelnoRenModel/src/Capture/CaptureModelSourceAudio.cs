/*
 * Wraps a microphone trigger model as a capture source that adds no take data but raises Trigger
 * whenever the audio model reports a trigger. Triggering depends on three things: the
 * AudioTriggerDevice settings being enabled, a device identifier being set (checked only at
 * start), and the current capture parameters offering the RadioStartStopAlarm trigger type. A
 * constructor subscription keeps that last condition cached. StartBufferingAsync restarts the
 * audio model when the conditions hold and StopBufferingAsync stops it; both then defer to the
 * base class for the buffering state.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Capture;

public sealed class CaptureModelSourceAudio : CaptureModelSourceBase, ITriggerSource
{
    private readonly TelnoRen.Model.Interfaces.Hardware.Audio.IAudioTriggerModel _audioTrigger;
    private readonly MotionCatalyst.Settings.Hardware.HardwareSettings _hardwareSettings;
    private bool _isDisposed;
    /// <summary>
    /// Written by the constructor's subscription and read both at start and on every trigger event.
    /// A parameter change while buffering therefore silences triggers without stopping the audio
    /// model.
    /// </summary>
    private bool _activityAllowsAudioTrigger;
    private readonly DisposableGroup _cds = new();

    public CaptureModelSourceAudio(TelnoRen.Model.Interfaces.Hardware.Audio.IAudioTriggerModel audioTrigger, MotionCatalyst.Settings.Hardware.HardwareSettings hardwareSettings, ICurrentCaptureParametersModel currentCaptureParametersModel, IPrecisionClockFactory clockFactory) : base("Microphone Trigger", currentCaptureParametersModel, clockFactory)
    {
        _audioTrigger = audioTrigger ?? throw new ArgumentNullException(nameof(audioTrigger));
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));

        _audioTrigger.AudioTriggered += HandleAudioTriggered;

        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        currentCaptureParametersModel.CurrentCaptureParameters.Subscribe(parameters =>
        {
            _activityAllowsAudioTrigger = parameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.RadioStartStopAlarm);
        }).AddTo(_cds);
    }

    public event Action<TimeSpan?> Trigger;

    public override IEnumerable<ITakeDataCaptureSource> CreateTakeCaptureSources(TimeInterval captureTimeInterval, TimeSpan triggerTime)
    {
        // The microphone only signals a trigger time; it contributes no data streams to a take.
        return Enumerable.Empty<ITakeDataCaptureSource>();
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        // The finally block makes sure base cleanup and the disposed flag still run if
        // unsubscribing or disposing the subscription throws.
        try
        {
            _audioTrigger.AudioTriggered -= HandleAudioTriggered;
            _cds.Dispose();
        }
        finally
        {
            base.Dispose();

            _isDisposed = true;
        }
    }

    public override DeviceType DeviceType => DeviceType.Microphone;

    public override Task StartBufferingAsync(CancellationToken ct = default)
    {
        if (_isDisposed)
            return Task.CompletedTask;

        // Stopping first resets any running trigger. The trigger then stays off when the
        // conditions below no longer hold, so repeated starts do not leave it running.
        _audioTrigger.Stop();

        if (_hardwareSettings.AudioTriggerDevice.IsEnabled && _hardwareSettings.AudioTriggerDevice.DeviceIdentifier != null && _activityAllowsAudioTrigger)
            _audioTrigger.Start();

        return base.StartBufferingAsync(ct);
    }

    public override Task StopBufferingAsync()
    {
        _audioTrigger.Stop();

        return base.StopBufferingAsync();
    }

    void HandleAudioTriggered(double arg1, TimeSpan time)
    {
        // The enabled and activity checks are repeated here because either can change after Start.
        // Events timed at TimeSpan.MinValue are dropped, and arg1 is not used.
        if (!_hardwareSettings.AudioTriggerDevice.IsEnabled || !_activityAllowsAudioTrigger || time == TimeSpan.MinValue)
            return;

        Trigger?.Invoke(time);
    }

    /// <summary>
    /// Unlike the start condition, this asks the audio model for a device instead of checking the
    /// configured identifier.
    /// </summary>
    public override bool IsEnabled => _hardwareSettings.AudioTriggerDevice.IsEnabled && _audioTrigger.AudioDevice != null;

    public override string ToString() => $"{nameof(CaptureModelSourceAudio)}({_hardwareSettings.AudioTriggerDevice.DeviceIdentifier})";
}
