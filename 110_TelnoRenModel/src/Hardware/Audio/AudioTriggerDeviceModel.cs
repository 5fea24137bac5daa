/*
 * Manages the audio trigger device. It tracks the audio device that matches the saved device
 * identifier and configures a volume trigger filter from that device's streamer settings and the
 * saved trigger percent. While started, the device's samples are fed into the filter. The filter's
 * events surface as AudioTriggered, raised once per loud episode until the filter reports
 * un-triggered, and as AudioValueChanged. Changes to the device, the enabled flag and the trigger
 * percent are written back to hardware settings. Start with no device leaves streaming off; Stop
 * or Dispose end streaming.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.Audio;
using MelraLin.Collect.CoreAudio;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Hardware.Audio;

public sealed class AudioTriggerDeviceModel : ReactiveObject, IAudioTriggerModel
{
    private readonly AudioTriggerDeviceSettings _audioTriggerDeviceSettings;
    private readonly HardwareSettings           _hardwareSettings;
    /// <summary>
    /// Created once; its three handlers are attached in the constructor and detached in Dispose.
    /// </summary>
    private readonly AudioVolumeTriggerFilter   _triggerFilter;

    private readonly DisposableGroup _subscriptions = new();

    private IAudioDevice? _device;
    private bool          _isDisposed;
    private bool          _isEnabled;
    private bool          _isTriggered;
    private bool          _isVisible;
    /// <summary>
    /// Non-null only while streaming; AudioTriggerPercent and IsTriggered report 0 and false when
    /// it is null.
    /// </summary>
    private IDisposable?  _streamerScope;

    public AudioTriggerDeviceModel(IAudioDevicesModel audioDevicesModel,
                                   HardwareSettings hardwareSettings,
                                   ISportActivityModel sportActivityModel)
    {
        ArgumentNullException.ThrowIfNull(audioDevicesModel);

        _hardwareSettings          = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _audioTriggerDeviceSettings = hardwareSettings.AudioTriggerDevice;

        // Assigning through the property raises change notification and passes the value back to
        // UpdateAndSaveIfNeeded.
        IsEnabled = _hardwareSettings.AudioTriggerDevice.IsEnabled;

        _triggerFilter              =  new AudioVolumeTriggerFilter();
        _triggerFilter.AudioTriggered    += MicCaptureDeviceAudioTriggered;
        _triggerFilter.AudioUnTriggered  += MicCaptureDeviceAudioUnTriggered;
        _triggerFilter.AudioValueChanged += MicCaptureDeviceAudioValueChanged;

        // The model is visible only for the Golf and Tennis activities.
        _subscriptions.Add(sportActivityModel.Activity
                                             .Subscribe(activity => IsVisible = activity is ActivityEnum.Golf
                                                                                                      or ActivityEnum.Tennis));

        _subscriptions.Add(audioDevicesModel.Devices.Connect()
                                            .OnItemAdded(v =>
                                             {
                                                 // When an added item equals the saved identifier,
                                                 // the matching device is looked up and becomes the
                                                 // current device.
                                                 if (v.Equals(_hardwareSettings.AudioTriggerDevice.DeviceIdentifier))
                                                     AudioDevice = audioDevicesModel.GetDevice(_hardwareSettings.AudioTriggerDevice.DeviceIdentifier);
                                             })
                                            .OnItemRemoved(v =>
                                             {
                                                 // Clears the current device when it is removed from
                                                 // the device list.
                                                 if (AudioDevice?.Equals(v) == true)
                                                     AudioDevice = null;
                                             }, true)
                                            .Subscribe());

        // Covers a device that was already listed before the subscription above.
        AudioDevice = audioDevicesModel.GetDevice(_audioTriggerDeviceSettings.DeviceIdentifier);
    }

    public IAudioDevice? AudioDevice
    {
        get => _device;
        set
        {
            this.RaiseAndSetIfChanged(ref _device, value);
            // After RaiseAndSetIfChanged, _device already equals value, so a non-null device
            // assigned while streaming returns here with the stream and settings untouched.
            if (value is not null && _streamerScope is { } && value.Equals(_device))
                return;

            // A device that does not match the stored identifier has its identifier saved as the
            // new choice.
            if (value is not null && !value.Equals(_hardwareSettings.AudioTriggerDevice.DeviceIdentifier))
                _hardwareSettings.UpdateAndSaveIfNeeded(v => v.AudioTriggerDevice.DeviceIdentifier, value.Identifier);

            // A running stream is stopped, and Start must be called again to stream from the new
            // device.
            if (_streamerScope is not null)
            {
                _streamerScope?.Dispose();
                _streamerScope = null;
            }

            if (value is { } d)
            {
                // The filter takes its sample period and maximum volume from the device's streamer
                // config.
                _triggerFilter.SamplePeriodTicks = d.Streamer.Config.SamplePeriodTicks;
                _triggerFilter.MaxSampleVolume   = d.Streamer.Config.MaxSampleVolume;

                double setting = _audioTriggerDeviceSettings.TriggerPercent;
                // A stored percent outside 0 to 1, e.g. 1.5, is replaced by DefaultTriggerValue,
                // so the setter below never throws here.
                if (setting < 0 || setting > 1)
                    setting = _audioTriggerDeviceSettings.DefaultTriggerValue;
                // Assigned through the property, so the value is also written back to settings.
                AudioTriggerPercent = setting;

                Log.Model.Info($"Audio device set to: {value.Name}");
            }
        }
    }

    private static readonly DoubleThresholdComparer
            TriggerThresholdSaveThresholdComparer = new DoubleThresholdComparer(0.01);

    public double AudioTriggerPercent
    {
        // Reads 0 while not streaming, even when a percent has been configured.
        get => _streamerScope is { } ? _triggerFilter.AudioTriggerPercent : 0;
        set
        {
            // The range is inclusive: 0 and 1 are accepted, and 1.01 throws.
            if (value is < 0 or > 1)
                throw new ArgumentOutOfRangeException(nameof(value), "Audio trigger percent value must be between 0 and 1");

            _triggerFilter?.AudioTriggerPercent = value;

            // The 0.01 threshold comparer is handed to the settings update for this value.
            _hardwareSettings.UpdateAndSaveIfNeeded(v => v.AudioTriggerDevice.TriggerPercent,
                                                    value,
                                                    TriggerThresholdSaveThresholdComparer);
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Always passed to UpdateAndSaveIfNeeded, even when RaiseAndSetIfChanged saw no
            // change.
            this.RaiseAndSetIfChanged(ref _isEnabled, value);
            _hardwareSettings.UpdateAndSaveIfNeeded(v => v.AudioTriggerDevice.IsEnabled, value);
        }
    }

    /// <summary>
    /// False whenever streaming is not running, whatever state the filter holds.
    /// </summary>
    public bool IsTriggered => _streamerScope is { } && _triggerFilter.IsTriggered;

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    /// <summary>
    /// Empty default handlers let the events be invoked without a null check when nobody has
    /// subscribed.
    /// </summary>
    public event Action<double, TimeSpan> AudioTriggered = (a, b) => { };
    public event Action<double> AudioValueChanged = a => { };

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Handlers are detached before the stream is stopped, so events from the filter no
            // longer reach this object during shutdown.
            _triggerFilter.AudioTriggered    -= MicCaptureDeviceAudioTriggered;
            _triggerFilter.AudioUnTriggered  -= MicCaptureDeviceAudioUnTriggered;
            _triggerFilter.AudioValueChanged -= MicCaptureDeviceAudioValueChanged;

            _streamerScope?.Dispose();
            _streamerScope = null;

            _subscriptions.Dispose();
        }
        finally
        {
            // Set in finally, so a throwing cleanup step still marks the object disposed.
            _isDisposed = true;
        }
    }

    public void Start()
    {
        // Samples from the device's streamer go to the filter's ProcessSamples; with no device the
        // scope stays null and nothing streams.
        try { _streamerScope = AudioDevice?.Streamer.Start(_triggerFilter.ProcessSamples); }
        catch (Exception ex)
        {
            // Any start failure is rethrown as AudioTriggerDeviceException, with the original kept
            // as the inner exception.
            throw new AudioTriggerDeviceException("Failed to start", ex);
        }
    }

    public void Stop()
    {
        _streamerScope?.Dispose();
        _streamerScope = null;
    }

    private void MicCaptureDeviceAudioTriggered(double loudestValue, TimeSpan time)
    {
        // Further triggers are ignored until the filter raises AudioUnTriggered, which clears the
        // flag below.
        if (_isTriggered)
            return;

        // Levels are logged with the P format, so 0.42 is shown as a percentage near 42.
        Log.Model.Info($"Audio triggered, Time: {time} Audio Level: {loudestValue:P} Trigger level: {AudioTriggerPercent:P}");

        // Subscribers are notified before the flag is set.
        AudioTriggered(loudestValue, time);
        _isTriggered = true;
    }

    private void MicCaptureDeviceAudioUnTriggered() => _isTriggered = false;

    private void MicCaptureDeviceAudioValueChanged(double value) => AudioValueChanged(value);
}
