// ReSharper disable StringLiteralTypo
// ReSharper disable NotAccessedPositionalProperty.Global
// ReSharper disable StringLiteralTypo
// ReSharper disable CommentTypo

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Time;
using MelraLin.Win32.Audio;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Audio;

/// <summary>
/// Keeps one MicCaptureDirectSound for the configured audio trigger device and forwards its level
/// and trigger events. The device follows the device list and the hardware settings, and changes
/// are written back to those settings. IsVisible follows the sport activity.
/// </summary>
public sealed class AudioTriggerDeviceModel : ReactiveObject, IAudioTriggerModel
{
    /// <summary>
    /// Settings object taken from the constructor argument. Each new capture device reads its
    /// trigger percent and fallback default from here.
    /// </summary>
    private readonly AudioTriggerDeviceSettings _audioTriggerDeviceSettings;

    private readonly HardwareSettings                   _hardwareSettings;
    private readonly IPrecisionClockFactory             _precisionClockFactory;
    /// <summary>
    /// Holds the activity and device-list subscriptions so that Dispose can end both together.
    /// </summary>
    private readonly CompositeDisposable                _subscriptions            = [ ];
    private          AudioDevice?                       _device;
    private          bool                               _isDisposed;
    private          bool                               _isEnabled;
    /// <summary>
    /// Latch that lets AudioTriggered through once per trigger. MicCaptureDeviceAudioUnTriggered
    /// clears it.
    /// </summary>
    private          bool                               _isTriggered;
    private          bool                               _isVisible;
    private          MicCaptureDirectSound?             _micCaptureDevice;
    /// <summary>
    /// Both events start with empty handlers, so they can be raised without a null check even when
    /// nobody is subscribed.
    /// </summary>
    public event     Action<double>                     AudioValueChanged = _ => { };
    public event     Action<double, TimeSpan>           AudioTriggered    = (_, _) => { };

    public AudioTriggerDeviceModel(IAudioDevicesModel        audioDevicesModel,
                                   HardwareSettings          hardwareSettings,
                                   IPrecisionClockFactory    precisionClockFactory,
                                   ISportActivityModel       sportActivityModel)
    {
        // audioDevicesModel is not stored. It is used only here and inside the device-list
        // lambdas, which capture it.
        if (audioDevicesModel is null)
        {
            throw new ArgumentNullException(nameof(audioDevicesModel));
        }

        _hardwareSettings     = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        _precisionClockFactory = precisionClockFactory ?? throw new ArgumentNullException(nameof(precisionClockFactory));

        _audioTriggerDeviceSettings = hardwareSettings.AudioTriggerDevice;
        // Goes through the IsEnabled setter, so the value just read is passed back to
        // UpdateAndSaveIfNeeded.
        IsEnabled = _hardwareSettings.AudioTriggerDevice.IsEnabled;
        
        _subscriptions.Add(sportActivityModel.Activity.Subscribe(activity =>
                                                                 {
                                                                     // Only Golf and DrivingRange make the trigger
                                                                     // visible; every other activity hides it.
                                                                     IsVisible = activity switch
                                                                     {
                                                                         ActivityEnum.Golf       => true,
                                                                         ActivityEnum.DrivingRange => true,
                                                                         _                       => false,
                                                                     };
                                                                 }));

        // When an item that equals the stored DeviceID is added, the device is looked up and
        // assigned, which builds a capture device. When the current device is removed, AudioDevice
        // becomes null, which tears the capture device down. The true flag makes DynamicData also
        // run the removal callback when this subscription is disposed.
        _subscriptions.Add(audioDevicesModel.AudioDevices
                                            .Connect()
                                            .OnItemAdded(v =>
                                                         {
                                                             if (v.Equals(_hardwareSettings.AudioTriggerDevice
                                                                                           .DeviceID))
                                                             {
                                                                 AudioDevice =
                                                                     audioDevicesModel.GetDevice(_hardwareSettings
                                                                                        .AudioTriggerDevice
                                                                                        .DeviceID);
                                                             }
                                                         })
                                            .OnItemRemoved(v =>
                                                           {
                                                               if (AudioDevice?.Equals(v) == true)
                                                               {
                                                                   AudioDevice = null;
                                                               }
                                                           },
                                                           true)
                                            .Subscribe());

        // Handles a device that is already present. If the initial Connect batch already assigned
        // the same device, the setter returns early because the capture device already wraps it.
        AudioDevice = audioDevicesModel.GetDevice(_audioTriggerDeviceSettings.DeviceID);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // The value is saved on every assignment, even an unchanged one. RaiseAndSetIfChanged
            // only suppresses the change notification.
            this.RaiseAndSetIfChanged(ref _isEnabled, value);
            _hardwareSettings.UpdateAndSaveIfNeeded(v => v.AudioTriggerDevice.IsEnabled, value);
        }
    }

    #region IDisposable Members

    /// <summary>
    /// A second call does nothing. The capture device is disposed before the subscriptions, and
    /// finally marks the object disposed even if a Dispose call throws.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _micCaptureDevice?.Dispose();
            _micCaptureDevice = null;

            _subscriptions.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion

    /// <summary>
    /// Reads the capture device's own state, not the _isTriggered latch. It is false when there is
    /// no device.
    /// </summary>
    public bool IsTriggered => _micCaptureDevice?.IsTriggered == true;

    /// <summary>
    /// The setter always stores and notifies first. It then returns early if the capture device
    /// already wraps this device. Otherwise it saves a new ID, tears down the old capture device
    /// and builds one for the new value. A null value only tears down and saves nothing.
    /// </summary>
    public AudioDevice? AudioDevice
    {
        get => _device;
        set
        {
            this.RaiseAndSetIfChanged(ref _device, value);

            if (value != null && _micCaptureDevice is not null && value.Equals(_micCaptureDevice.AudioDevice))
            {
                return;
            }

            // The ID is written only when the device does not equal the stored DeviceID, so
            // restoring the saved device does not save again.
            if (value != null && !value.Equals(_hardwareSettings.AudioTriggerDevice.DeviceID))
            {
                _hardwareSettings.UpdateAndSaveIfNeeded(v => v.AudioTriggerDevice.DeviceID, value.ID);
            }

            // Handlers are removed before Dispose, so events that fire late from the old device
            // never reach this model.
            if (_micCaptureDevice != null)
            {
                _micCaptureDevice.AudioTriggered      -= MicCaptureDeviceAudioTriggered;
                _micCaptureDevice.AudioUnTriggered    -= MicCaptureDeviceAudioUnTriggered;
                _micCaptureDevice.AudioValueChanged   -= MicCaptureDeviceAudioValueChanged;
                _micCaptureDevice?.Dispose();
                _micCaptureDevice = null;
            }

            if (value is not null)
            {
                _micCaptureDevice = new MicCaptureDirectSound(value, _precisionClockFactory);
                _micCaptureDevice.AudioTriggered += MicCaptureDeviceAudioTriggered;
                _micCaptureDevice.AudioUnTriggered += MicCaptureDeviceAudioUnTriggered;
                _micCaptureDevice.AudioValueChanged += MicCaptureDeviceAudioValueChanged;
                // A stored percent outside 0..1 is replaced by DefaultTriggerValue; for example, a
                // stored 1.5 becomes the default. The assignment below pushes the value to the new
                // device and saves it, so a replaced value overwrites the bad one in settings.
                double romAudioTriggerDeviceSettings = _audioTriggerDeviceSettings.TriggerPercent;
                if (romAudioTriggerDeviceSettings is < 0 or > 1)
                {
                    romAudioTriggerDeviceSettings =
                        _audioTriggerDeviceSettings.DefaultTriggerValue;
                }

                AudioTriggerPercent = romAudioTriggerDeviceSettings;
                Log.Model.Info($"Audio device set to: {value.Name}");
            }
        }
    }

    /// <summary>
    /// The getter reads the capture device's value and returns 0 when there is none. The setter
    /// rejects anything outside 0..1 inclusive. It still saves a valid value when no device exists.
    /// </summary>
    public double AudioTriggerPercent
    {
        get => _micCaptureDevice?.AudioTriggerPercent ?? 0;
        set
        {
            if (value is < 0 or > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Audio trigger percent value must be between 0 and 1");
            }

            if (_micCaptureDevice != null)
            {
                _micCaptureDevice.AudioTriggerPercent = value;
            }
            
            // The change is saved through the shared comparer built with 0.01.
            _hardwareSettings.UpdateAndSaveIfNeeded(v=>v.AudioTriggerDevice.TriggerPercent, value, TriggerThresholdSaveThresholdComparer);
        }
    }

    /// <summary>
    /// With no device this does nothing. Any start failure is wrapped in
    /// AudioTriggerDeviceException, keeping the original as the inner exception.
    /// </summary>
    public void Start()
    {
        try
        {
            _micCaptureDevice?.Start();
        }
        catch (Exception ex)
        {
            throw new AudioTriggerDeviceException("Failed to start", ex);
        }
    }

    public void Stop() { _micCaptureDevice?.Stop(); }

    /// <summary>
    /// Swaps the capture device the same way the AudioDevice setter does. It does not update
    /// _device, raise a property change or save the device ID, so AudioDevice can differ from the
    /// device actually capturing.
    /// </summary>
    public void SetDevice(AudioDevice audioDevice)
    {
        if (audioDevice != null &&
            _micCaptureDevice is not null &&
            audioDevice.Equals(_micCaptureDevice.AudioDevice))
        {
            return;
        }

        if (_micCaptureDevice != null)
        {
            _micCaptureDevice.AudioTriggered      -= MicCaptureDeviceAudioTriggered;
            _micCaptureDevice.AudioUnTriggered    -= MicCaptureDeviceAudioUnTriggered;
            _micCaptureDevice.AudioValueChanged   -= MicCaptureDeviceAudioValueChanged;
            _micCaptureDevice?.Dispose();
            _micCaptureDevice = null;
        }

        if (audioDevice != null)
        {
            _micCaptureDevice = new MicCaptureDirectSound(audioDevice, _precisionClockFactory);
            _micCaptureDevice.AudioTriggered += MicCaptureDeviceAudioTriggered;
            _micCaptureDevice.AudioUnTriggered += MicCaptureDeviceAudioUnTriggered;
            _micCaptureDevice.AudioValueChanged += MicCaptureDeviceAudioValueChanged;
            double audioTriggerDeviceSettings = _audioTriggerDeviceSettings.TriggerPercent;
            if (audioTriggerDeviceSettings is < 0 or > 1)
            {
                audioTriggerDeviceSettings =
                    _audioTriggerDeviceSettings.DefaultTriggerValue;
            }

            AudioTriggerPercent = audioTriggerDeviceSettings;
            Log.Model.Info("Audio device set to: " + audioDevice.Name);
        }
    }

    private void MicCaptureDeviceAudioValueChanged(double value) { AudioValueChanged(value); }

    /// <summary>
    /// Clears the latch so the next trigger from the capture device is forwarded.
    /// </summary>
    private void MicCaptureDeviceAudioUnTriggered() { _isTriggered = false; }

    /// <summary>
    /// Forwards only the first trigger since the last un-trigger. The log shows the trigger time,
    /// the audio level and the current threshold as percentages.
    /// </summary>
    private void MicCaptureDeviceAudioTriggered(double loudestValue, TimeSpan time)
    {
        if (!_isTriggered)
        {
            Log.Model.Info($"Audio triggered, Time: {time} Audio Level: {loudestValue:P} Trigger level: {AudioTriggerPercent:P}");
            AudioTriggered(loudestValue, time);
            _isTriggered = true;
        }
    }

    /// <summary>
    /// Static, so every instance shares this single comparer.
    /// </summary>
    private static readonly DoubleThresholdComparer TriggerThresholdSaveThresholdComparer = new(0.01);
}
