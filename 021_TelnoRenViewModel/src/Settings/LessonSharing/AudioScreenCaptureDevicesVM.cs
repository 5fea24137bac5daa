/*
 * Lists the Windows audio endpoints available for screen-capture audio and stores the chosen
 * device and an on/off trigger in hardware settings. It also flags when no device exists. One
 * published device stream feeds both the name-sorted CaptureDevices list and ShowAudioDeviceError.
 * Each change re-selects the saved device, and the trigger gates whether the list is enabled.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core.Audio;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Processes;
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using TelnoRen.ViewModel.Settings.Screen;
using System.Reactive.Concurrency;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Settings.LessonSharing;

public sealed class AudioScreenCaptureDevicesVM : ReactiveObject, IAudioScreenCaptureDevicesVM, IDisposable
{
    private readonly DisposableGroup _subscriptions = new();
    private readonly ReadOnlyObservableCollection<IAudioDeviceVM> _captureDevices;
    private readonly HardwareSettings _settings;
    private bool _isAudioDevicesListEnabled;
    private bool _isAudioTriggerEnabled;
    private IAudioDeviceVM _selectedDevice;

    private ICommand _showWindowsAudioConfigurationCommand;

    public AudioScreenCaptureDevicesVM(HardwareSettings settings, IAudioDevicesModel audioDevicesModel, IScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(audioDevicesModel);
        this._settings = settings ?? throw new ArgumentNullException(nameof(settings));

        // Drops devices with no identifier or that are not Windows audio endpoints. The sort runs
        // after the hop to the scheduler, so the bound collection changes there.
        var captureDevicesObservable =
            audioDevicesModel.Devices
                .Connect()
                .Filter(v =>
                {
                    var identifier = v.Identifier;
                    return identifier != null && identifier.IsWindowsAudioEndpoint;
                })
                .Transform(v => (IAudioDeviceVM)new AudioDeviceVM(v))
                .ObserveOn(scheduler)
                .Sort(Comparer<IAudioDeviceVM>.Create((a, b) => Comparer<string>.Default.Compare(a.Name, b.Name)))
                .Publish();

        _subscriptions.Add(
            captureDevicesObservable.Bind(out _captureDevices).Subscribe(_ =>
            {
                // Runs after every change set. If the stored identifier matches nothing, the first
                // sorted device is chosen, or null when the list is empty. The setter then writes
                // that choice back to settings.
                this.SelectedDevice = this._captureDevices.FirstOrDefault(x => x.Equals(_settings.AudioScreenCaptureDevice.DeviceIdentifier)) ??
                                      this._captureDevices.FirstOrDefault();
            })
        );

        // Count emits the item total after each change set, so this is true while the filtered
        // list is empty. A stream error is logged and stops further updates.
        this._showAudioDeviceErrorProp =
            captureDevicesObservable
                .Count()
                .Select(c => c == 0)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether audio device errors are to be shown or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.ShowAudioDeviceError);

        // Connect comes last so that both subscribers above receive the initial change set.
        _subscriptions.Add(captureDevicesObservable.Connect());

        // Assigning through the property also saves if needed and derives
        // IsAudioDevicesListEnabled.
        this.IsAudioTriggerEnabled = this._settings.AudioScreenCaptureDevice.IsEnabled;
    }

    public ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices => _captureDevices;

    public IAudioDeviceVM SelectedDevice
    {
        get => _selectedDevice;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedDevice, value);
            this._settings.UpdateAndSaveIfNeeded(v => v.AudioScreenCaptureDevice.DeviceIdentifier, value?.Identifier);
        }
    }

    public bool IsAudioDevicesListEnabled
    {
        get => _isAudioDevicesListEnabled;
        set
        {
            // The list can only be enabled while the trigger is on. For example, assigning true
            // while the trigger is off stores false.
            value &= IsAudioTriggerEnabled;
            this.RaiseAndSetIfChanged(ref _isAudioDevicesListEnabled, value);
        }
    }

    public bool IsAudioTriggerEnabled
    {
        get => _isAudioTriggerEnabled;
        set
        {
            this.RaiseAndSetIfChanged(ref _isAudioTriggerEnabled, value);
            this._settings.UpdateAndSaveIfNeeded(v => v.AudioScreenCaptureDevice.IsEnabled, value);
            // The trigger field is already updated here, so the AND in the list setter sees the
            // new value.
            this.IsAudioDevicesListEnabled = value;
        }
    }

    public bool ShowAudioDeviceError => _showAudioDeviceErrorProp.Value;
    private readonly ObservableAsPropertyHelper<bool> _showAudioDeviceErrorProp;
    public ICommand ShowWindowAudioConfiguration => _showWindowsAudioConfigurationCommand ??= ReactiveCommand.Create(this.LaunchWindowsAudioConfiguration);

    private void LaunchWindowsAudioConfiguration()
    {
        ProcessExtensions.Start("control", "mmsys.cpl,,1");
    }

    public void Dispose()
    {
        _showAudioDeviceErrorProp.Dispose();
        _subscriptions.Dispose();
    }
}
