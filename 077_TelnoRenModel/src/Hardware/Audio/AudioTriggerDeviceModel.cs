/*
 * Turns an audio input device into a volume trigger. Start hands the chosen device's samples to an
 * AudioVolumeTriggerFilter, and the filter's events are passed on as AudioTriggered and
 * AudioValueChanged. Device choice follows the device list: the device whose identifier is stored
 * in hardware settings is picked when it appears and cleared when it is removed. The device
 * identifier, trigger percent and enabled flag are written back to those settings. Mobile
 * streamers send levels and trigger times through their own events, and one latch flag lets each
 * trigger fire once until the filter reports untriggered.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using MelraLin.Collect.Core.Audio;
using MelraLin.Collect.CoreAudio;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Rx;
using MelraLin.Video.MobileCamera;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;

namespace TelnoRen.Model.Hardware.Audio;

public sealed class AudioTriggerDeviceModel : ReactiveObject, IAudioTriggerModel, IDisposable
{
    /// <summary>
    /// Used as the equality test when saving TriggerPercent, so the 0.01 tolerance decides whether
    /// a new percent counts as a change.
    /// </summary>
    private static readonly DoubleThresholdComparer TriggerThresholdSaveThresholdComparer = new(0.01);
    private readonly AudioTriggerDeviceSettings _audioTriggerDeviceSettings;
    private readonly HardwareSettings _hardwareSettings;
    private readonly AudioVolumeTriggerFilter _triggerFilter;
    private readonly DisposableGroup _subscriptions = new();
    private IAudioDevice? _device;
    private bool _isDisposed;
    private bool _isEnabled;
    private bool _isTriggered;
    private bool _isVisible;
    private IDisposable? _streamerScope;
    private MobileAudioDeviceStreamer? _mobileStreamer;

    public AudioTriggerDeviceModel(IAudioDevicesModel audioDevicesModel, HardwareSettings hardwareSettings,
        ISportActivityModel sportActivityModel)
    {
        ArgumentNullException.ThrowIfNull(audioDevicesModel);
        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _audioTriggerDeviceSettings = hardwareSettings.AudioTriggerDevice;

        // Assigning through the setter raises change notification and passes the loaded value back
        // to the settings update.
        IsEnabled = _hardwareSettings.AudioTriggerDevice.IsEnabled;

        // The filter must exist before AudioDevice is first assigned at the end of the
        // constructor, because the setter configures it.
        _triggerFilter = new AudioVolumeTriggerFilter();
        _triggerFilter.AudioTriggered += MicCaptureDeviceAudioTriggered;
        _triggerFilter.AudioUnTriggered += MicCaptureDeviceAudioUnTriggered;
        _triggerFilter.AudioValueChanged += MicCaptureDeviceAudioValueChanged;

        _subscriptions.Add(
            sportActivityModel.Activity
                .Subscribe(activity =>
                {
                    // Visible only for the three putting activities; every other activity hides
                    // it.
                    IsVisible = activity == ActivityEnum.Direct_Putting ||
                                activity == ActivityEnum.Putting ||
                                activity == ActivityEnum.Putting_Practice;
                })
        );

        _subscriptions.Add(
            audioDevicesModel.Devices.Connect()
                .OnItemAdded(v =>
                {
                    // The added device is compared with the stored identifier, then the selection
                    // is looked up again through GetDevice.
                    if (v.Equals(_hardwareSettings.AudioTriggerDevice.DeviceIdentifier))
                    {
                        AudioDevice = audioDevicesModel.GetDevice(_hardwareSettings.AudioTriggerDevice.DeviceIdentifier);
                    }
                })
                .OnItemRemoved(v =>
                {
                    // Clearing the selection runs the setter, which detaches mobile handlers and
                    // disposes any running streamer scope.
                    if (AudioDevice is not null && AudioDevice.Equals(v)) AudioDevice = null;
                })
                .Subscribe()
        );

        // May give null if the stored device is not connected yet; OnItemAdded selects it once it
        // appears.
        AudioDevice = audioDevicesModel.GetDevice(_audioTriggerDeviceSettings.DeviceIdentifier);
    }

    public IAudioDevice? AudioDevice
    {
        get => _device;
        set
        {
            // Captured before RaiseAndSetIfChanged overwrites _device, so the early return can
            // tell whether the same device was set again. Re-setting the same device while nothing
            // is streaming still goes through full reconfiguration.
            var previousDevice = _device;
            this.RaiseAndSetIfChanged(ref _device, value);

            // Return if nothing has changed
            if (value is not null && _streamerScope is not null && value.Equals(previousDevice))
                return;

            // Update settings if it has changed
            if (value is not null && !value.Equals(_hardwareSettings.AudioTriggerDevice.DeviceIdentifier))
                _hardwareSettings.UpdateAndSaveIfNeeded(
                    v => v.AudioTriggerDevice.DeviceIdentifier,
                    value.Identifier);

            // Unsubscribe from mobile streamer if it exists and is not the new device
            if (_mobileStreamer is not null)
            {
                _mobileStreamer.AudioLevelReceived -= OnMobileAudioLevelReceived;
                _mobileStreamer.AudioTriggerReceived -= OnMobileAudioTriggerReceived;
                _mobileStreamer = null; // Reset mobile streamer
            }

            // Stop and dispose of the previous streamer
            if (_streamerScope is not null)
            {
                _streamerScope?.Dispose();
                // The setter never starts streaming again, so Start must be called after a device
                // change for triggers to resume.
                _streamerScope = null;
            }

            // If the new device is not null, update the device settings and start the streamer
            if (value is not null)
            {
                // The filter takes its sample period and volume ceiling from the new streamer's
                // config before the threshold is applied.
                _triggerFilter.SamplePeriodTicks = value.Streamer.Config.SamplePeriodTicks;
                _triggerFilter.MaxSampleVolume = value.Streamer.Config.MaxSampleVolume;
                var newTriggerLevel = _audioTriggerDeviceSettings.TriggerPercent;
                // The range is inclusive, so a stored 1.0 is kept while 1.5 or -0.2 falls back to
                // DefaultTriggerValue.
                if (newTriggerLevel is < 0.0 or > 1.0) newTriggerLevel = _audioTriggerDeviceSettings.DefaultTriggerValue;
                // Going through the property also saves the chosen level to settings.
                AudioTriggerPercent = newTriggerLevel;

                // If it's a mobile device, set up subscriptions for audio level and trigger flag
                if (value.Streamer is MobileAudioDeviceStreamer mobileStreamer)
                {
                    _mobileStreamer = mobileStreamer;
                    _mobileStreamer.AudioLevelReceived += OnMobileAudioLevelReceived;
                    _mobileStreamer.AudioTriggerReceived += OnMobileAudioTriggerReceived;
                }

                Log.Model.Info($"Audio device set to: {value.Name}");
            }
        }
    }

    public double AudioTriggerPercent
    {
        // Reads as 0 while stopped, even though the filter still holds the configured percent.
        get => _streamerScope is not null ? _triggerFilter.AudioTriggerPercent : 0;
        set
        {
            // Unlike the device setter, this throws instead of clamping, so callers must pass a
            // value in [0, 1].
            if (value is < 0.0 or > 1.0)
                throw new ArgumentOutOfRangeException(nameof(value),
                    @"Audio trigger percent value must be between 0 and 1");

            if (_triggerFilter is not null)
                _triggerFilter.AudioTriggerPercent = value;

            _hardwareSettings.UpdateAndSaveIfNeeded(v => v.AudioTriggerDevice.TriggerPercent, value,
                TriggerThresholdSaveThresholdComparer);
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            this.RaiseAndSetIfChanged(ref _isEnabled, value);
            // The settings update runs on every set, while change notification is raised only when
            // the value differs.
            _hardwareSettings.UpdateAndSaveIfNeeded(v => v.AudioTriggerDevice.IsEnabled, value);
        }
    }

    /// <summary>
    /// False whenever streaming is stopped, whatever state the filter was left in.
    /// </summary>
    public bool IsTriggered => _streamerScope is not null && _triggerFilter.IsTriggered;

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            // Handlers are detached first so the filter cannot raise events into a disposed model.
            _triggerFilter.AudioTriggered -= MicCaptureDeviceAudioTriggered;
            _triggerFilter.AudioUnTriggered -= MicCaptureDeviceAudioUnTriggered;
            _triggerFilter.AudioValueChanged -= MicCaptureDeviceAudioValueChanged;

            // Unsubscribe from mobile streamer if it exists
            if (_mobileStreamer is not null)
            {
                _mobileStreamer.AudioLevelReceived -= OnMobileAudioLevelReceived;
                _mobileStreamer.AudioTriggerReceived -= OnMobileAudioTriggerReceived;
                _mobileStreamer = null; // Reset mobile streamer
            }

            // Stop the streamer if it exists
            _streamerScope?.Dispose(); // Ensure the streamer is stopped and disposed of
            _streamerScope = null;

            // Disposing the subscriptions stops the activity and device-list handlers from
            // changing IsVisible or AudioDevice afterwards.
            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Both events start with empty handlers, so Invoke needs no null check.
    /// </summary>
    public event Action<double, TimeSpan> AudioTriggered = (_, _) => { };
    public event Action<double> AudioValueChanged = _ => { };

    public void Start()
    {
        try
        {
            // ! - Device is null handled by support code
            _streamerScope = AudioDevice?.Streamer.Start(_triggerFilter.ProcessSamples);
        }
        catch (Exception e)
        {
            // Any failure from the streamer is wrapped, so callers only need to catch
            // AudioTriggerDeviceException.
            throw new AudioTriggerDeviceException("Failed to start", e);
        }
    }

    public void Stop()
    {
        // Can be called repeatedly; a second call finds no scope and does nothing.
        _streamerScope?.Dispose();
        _streamerScope = null;
    }

    private void MicCaptureDeviceAudioTriggered(double loudestValue, TimeSpan time)
    {
        // Mobile path: OnMobileAudioTriggerReceived handles the AudioTriggered event with
        // the QPC server time. This local path is desktop-only.
        if (_mobileStreamer is not null)
            return;

        // Latch: a second AudioTriggered from the filter before AudioUnTriggered is ignored, so
        // listeners get one event per loud sound.
        if (!_isTriggered)
        {
            Log.Model.Info(
                $"Audio triggered, Time: {time} Audio Level: {loudestValue:P} Trigger level: {AudioTriggerPercent:P}");
            AudioTriggered.Invoke(loudestValue, time);
            _isTriggered = true;
        }
    }

    /// <summary>
    /// Clearing the latch is the only thing that lets the next trigger through, on both the desktop
    /// and mobile paths.
    /// </summary>
    private void MicCaptureDeviceAudioUnTriggered() => _isTriggered = false;
    private void MicCaptureDeviceAudioValueChanged(double value) => AudioValueChanged.Invoke(value);

    private void OnMobileAudioLevelReceived(double level)
    {
        // Mobile levels still go through the filter, so AudioValueChanged and the untrigger reset
        // keep working, while the filter's own trigger is ignored because _mobileStreamer is set.
        _triggerFilter.ProcessLevel(level);
    }

    // TimeSpan.MinValue is the streamer sentinel for "QPC offset not yet converged" — emitting
    // impactTime at that frame would produce an off-axis timeline. Drop the trigger and let
    // the next chunk carry a converged value.
    private void OnMobileAudioTriggerReceived(double level, TimeSpan triggerTimeQpc)
    {
        if (triggerTimeQpc == TimeSpan.MinValue)
        {
            Log.Model.Warn(
                $"iOS audio trigger dropped — clock-sync not converged. Level: {level:P} Threshold: {AudioTriggerPercent:P}");
            return;
        }

        // Uses the same latch as the desktop path, so the trigger is emitted with the streamer's
        // time only when no trigger is pending.
        if (!_isTriggered)
        {
            Log.Model.Info(
                $"iOS audio triggered, QPC time: {triggerTimeQpc} Audio Level: {level:P} Trigger level: {AudioTriggerPercent:P}");
            AudioTriggered.Invoke(level, triggerTimeQpc);
            _isTriggered = true;
        }
    }
}
