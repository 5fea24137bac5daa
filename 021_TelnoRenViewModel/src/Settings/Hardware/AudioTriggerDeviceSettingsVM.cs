/*
 * Presents the capture devices of an audio devices model as a name-sorted list for choosing the
 * audio trigger device, and mirrors the trigger model's enabled state. The device list pipeline
 * keeps the selection in step with the model, and every non-null selection is written back into
 * the trigger model. The device count drives three things: whether the trigger can be enabled,
 * whether the list is enabled, and switching the trigger off when no devices remain. Dispose ends
 * the two manual subscriptions and the three derived properties.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core.Audio;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Processes;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using TelnoRen.ViewModel.Settings.Screen;

namespace TelnoRen.ViewModel.Settings.Hardware;

public sealed class AudioTriggerDeviceSettingsVM : ReactiveObject, IAudioTriggerDeviceSettingsVM
{
    private readonly IAudioTriggerModel _audioTriggerModel;
    private readonly ReadOnlyObservableCollection<IAudioDeviceVM> _captureDevices;
    private readonly ObservableAsPropertyHelper<bool> _canEnableAudioTriggerProp;
    private readonly ObservableAsPropertyHelper<bool> _isAudioDevicesListEnabledProp;
    private readonly ObservableAsPropertyHelper<bool> _isAudioTriggerEnabledProp;
    /// <summary>
    /// Holds the two pipelines built in the constructor, which have no other owner; disposing the
    /// group stops them.
    /// </summary>
    private readonly DisposableGroup _subscriptions = [];
    private bool _isDisposed;
    private ICommand _showWindowsAudioConfigurationCommand;
    private IAudioDeviceVM _selectedDevice;

    public AudioTriggerDeviceSettingsVM(
        IAudioTriggerModel audioTriggerModel,
        IAudioDevicesModel audioDevicesModel)
    {
        ArgumentNullException.ThrowIfNull(audioDevicesModel);

        this._audioTriggerModel = audioTriggerModel
                                  ?? throw new ArgumentNullException(nameof(audioTriggerModel));

        // Each device from the model is wrapped in a new AudioDeviceVM and moved to the UI
        // scheduler before sorting and binding, so the bound collection is only changed there; 25
        // is DynamicData's reset threshold, so a batch of more than 25 changes refreshes the
        // collection as a whole.
        IObservable<IChangeSet<IAudioDeviceVM>> sub1 = audioDevicesModel.Devices.Connect()
           .Transform(v => (IAudioDeviceVM)new AudioDeviceVM(v))
           .ObserveOn(ThreadingDiscipline.UiScheduler)
           .Sort(
                Comparer<IAudioDeviceVM>.Create((a, b) => Comparer<string>.Default.Compare(a.Name, b.Name)))
           .Bind(out this._captureDevices, 25)
           .Do(
                _ =>
                {
                    // After every change the selection is recomputed: the entry equal to the
                    // model's current AudioDevice wins, otherwise the first by name, otherwise
                    // null. For example, if the model's device disappears from the list, the
                    // alphabetically first remaining device is selected and, through the
                    // SelectedDevice setter, becomes the model's AudioDevice.
                    this.SelectedDevice = this._captureDevices.FirstOrDefault(x => x.Equals(this._audioTriggerModel.AudioDevice))
                                          ?? this._captureDevices.FirstOrDefault();
                });

        IObservable<bool> sub2 = audioDevicesModel.Devices.CountChanged.Select(v => v > 0).Do(
            v =>
            {
                // Only a count of zero acts: it switches the trigger off through the
                // IsAudioTriggerEnabled setter; a non-zero count never switches it back on.
                if (!v)
                {
                    this.IsAudioTriggerEnabled = false;
                }
            });

        // The pipelines above are lazy; nothing runs until these subscriptions are made.
        this._subscriptions.Add(sub1.Subscribe());
        this._subscriptions.Add(sub2.Subscribe());

        // If the count stream faults, the error is logged and the stream completes, so the
        // property keeps its last value, which is false before any count arrives.
        this._canEnableAudioTriggerProp = audioDevicesModel.Devices.CountChanged.Select(v => v > 0).Catch((Exception e) =>
                                          {
                                              Log.VM.Error(e, "Error when determining whether the audio trigger can be enabled");
                                              return Observable.Empty<bool>();
                                          })
                                         .ToProperty(this, v => v.CanEnableAudioTrigger);

        this._isAudioDevicesListEnabledProp = audioDevicesModel.Devices.CountChanged.Select(v => v > 0).Catch((Exception e) =>
                                              {
                                                  Log.VM.Error(e, "Error when determining the value of the IsAudioDevicesListEnabled property");
                                                  return Observable.Empty<bool>();
                                              })
                                             .ToProperty(this, v => v.IsAudioDevicesListEnabled);

        this._isAudioTriggerEnabledProp = this._audioTriggerModel.WhenAnyValue(x => x.IsEnabled).Catch((Exception e) =>
                                          {
                                              Log.VM.Error(e, "Error when determining whether the audio trigger is enabled or not");
                                              return Observable.Empty<bool>();
                                          })
                                         .ToProperty(this, v => v.IsAudioTriggerEnabled);
    }

    public ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices => this._captureDevices;

    public IAudioDeviceVM SelectedDevice
    {
        get => this._selectedDevice;
        set
        {
            this.RaiseAndSetIfChanged(ref this._selectedDevice, value);

            // A null selection, as when the list becomes empty, leaves the model's AudioDevice
            // unchanged.
            if (value != null)
            {
                this._audioTriggerModel.AudioDevice = value.Device;
            }
        }
    }

    public bool CanEnableAudioTrigger => this._canEnableAudioTriggerProp.Value;
    public bool IsAudioDevicesListEnabled => this._isAudioDevicesListEnabledProp.Value;

    public bool IsAudioTriggerEnabled
    {
        get => this._isAudioTriggerEnabledProp.Value;
        // The setter only writes the model; the getter's value and its change notification arrive
        // when the model's IsEnabled change comes back through the property built from
        // WhenAnyValue.
        set => this._audioTriggerModel.IsEnabled = value;
    }

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public ICommand ShowWindowAudioConfiguration => this._showWindowsAudioConfigurationCommand
                                                    ??= ReactiveCommand.Create(this.LaunchWindowsAudioConfiguration);

    public void Dispose()
    {
        // Repeat calls do nothing; the finally block marks the object disposed even if one of the
        // disposals throws, so disposal is never retried.
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            this._subscriptions.Dispose();

            this._canEnableAudioTriggerProp.Dispose();
            this._isAudioTriggerEnabledProp.Dispose();
            this._isAudioDevicesListEnabledProp.Dispose();
        }
        finally
        {
            this._isDisposed = true;
        }
    }

    /// <summary>
    /// Runs control.exe with the mmsys.cpl Sound applet argument to open the Windows sound
    /// settings.
    /// </summary>
    private void LaunchWindowsAudioConfiguration() => ProcessExtensions.Start("control", "mmsys.cpl,,1");
}
