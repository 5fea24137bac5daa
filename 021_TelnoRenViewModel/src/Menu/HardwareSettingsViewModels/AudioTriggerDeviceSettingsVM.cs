/*
 * Shows the audio trigger's capture-device choice and on/off state to the UI, using an audio
 * devices model and an audio trigger model. A DynamicData pipeline wraps each device in an
 * AudioDeviceVM, sorts the devices by name on the UI scheduler, binds them into CaptureDevices,
 * and picks a device again after every change. Choosing a device or switching the trigger writes
 * straight to the trigger model. Read-only flags come from the device count, the model's IsEnabled
 * and the devices model's Error stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using MelraLin.Win32.Audio;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Model.Audio;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Menu.ScreenViewModels;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Diagnostics;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public sealed class AudioTriggerDeviceSettingsVM : ReactiveObject, IAudioTriggerDeviceSettingsVM
    {
        private readonly IAudioTriggerModel _audioTriggerModel;
        private readonly ReadOnlyObservableCollection<IAudioDeviceVM> _captureDevices;
        private readonly ObservableAsPropertyHelper<bool> _canEnableAudioTriggerProp;
        private readonly ObservableAsPropertyHelper<bool> _isAudioDevicesListEnabledProp;
        private readonly ObservableAsPropertyHelper<bool> _isAudioTriggerEnabledProp;
        private readonly ObservableAsPropertyHelper<bool> _showAudioDeviceError;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private bool _isDisposed;
        private ICommand _showWindowsAudioConfigurationCommand;
        private IAudioDeviceVM _selectedDevice;

        public AudioTriggerDeviceSettingsVM(
            HardwareSettings settings,
            IAudioTriggerModel audioTriggerModel,
            IAudioDevicesModel audioDevicesModel)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            if (audioDevicesModel == null) throw new ArgumentNullException(nameof(audioDevicesModel));

            _audioTriggerModel = audioTriggerModel ?? throw new ArgumentNullException(nameof(audioTriggerModel));

            // Sorting and binding run after ObserveOn, so the bound collection only changes on the
            // UI thread. Names use the default culture-aware string comparer. Sort resets the list
            // instead of moving items when a change set holds more than 50 changes, and Bind does
            // the same above 25.
            var sourceListModelSubscription = audioDevicesModel.AudioDevices
                .Connect()
                .Transform(v => (IAudioDeviceVM) new AudioDeviceVM(v))
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Sort(Comparer<IAudioDeviceVM>.Create((a, b) => Comparer<string>.Default.Compare(a.Name, b.Name)), SortOptions.None, resetThreshold: 50)
                .Bind(out _captureDevices, 25)
                .Do(v =>
                {
                    // Attempt to select the device from our last saved device ID.
                    SelectedDevice = _captureDevices.FirstOrDefault(x => x.Equals(_audioTriggerModel.AudioDevice))
                                     // If we still have no selected device, attempt to select the first device
                                     ?? _captureDevices.FirstOrDefault();
                })
                .Subscribe();

            // When the device count reaches zero, the trigger is switched off through
            // IsAudioTriggerEnabled, which writes false to the model. A nonzero count changes
            // nothing, so adding devices back never turns the trigger on again.
            var noDevicesAvailable = audioDevicesModel.AudioDevices.CountChanged
                .Select(v => v > 0)
                .Do(v =>
                    {
                        if (!v)
                        {
                            // disable AudioTrigger if no devices were available.
                            IsAudioTriggerEnabled = false;
                        }
                    })
                .Subscribe();

            // Both pipeline subscriptions are kept so that Dispose ends them.
            _subscriptions.Add(sourceListModelSubscription);
            _subscriptions.Add(noDevicesAvailable);

            // Calculated state
            _canEnableAudioTriggerProp = audioDevicesModel.AudioDevices.CountChanged
                .Select(v => v > 0)
                .Catch((Exception e) =>
                {
                    // On a stream error the failure is logged and the stream ends empty. The
                    // property then keeps its last value, or false if no value arrived.
                    Log.VM.Error(e, "Error when determining whether the audio trigger can be enabled");

                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.CanEnableAudioTrigger);

            _isAudioDevicesListEnabledProp = audioDevicesModel.AudioDevices.CountChanged
                .Select(v => v > 0)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining the value of the IsAudioDevicesListEnabled property");

                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.IsAudioDevicesListEnabled);

            // The getter mirrors the model's IsEnabled, so a value written through the setter
            // appears only after the model raises its change.
            _isAudioTriggerEnabledProp = _audioTriggerModel.WhenAnyValue(x => x.IsEnabled)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether the audio trigger is enabled or not");

                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.IsAudioTriggerEnabled);

            // True while the latest Error value is non-null, and false again once the model pushes
            // null.
            _showAudioDeviceError = audioDevicesModel.Error
                .Select(v => v != null)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining whether audio device errors are to be shown or not");

                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.ShowAudioDeviceError);
        }

        public ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices
        {
            get { return _captureDevices; }
        }

        public IAudioDeviceVM SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // After the notification, any non-null choice is written to the model as
                // value.Device, even when the same device is set again. Null leaves the model's
                // saved device as it was. If the saved device is gone and the list is [Mic A, Mic
                // B], the pipeline's fallback selects Mic A and so also saves Mic A.
                this.RaiseAndSetIfChanged(ref _selectedDevice, value);

                // ReSharper disable once RedundantCheckBeforeAssignment
                if (value != null)
                {
                    _audioTriggerModel.AudioDevice = value.Device;
                }
            }
        }

        /// <summary>
        /// True while at least one capture device exists, which is the same rule
        /// IsAudioDevicesListEnabled uses.
        /// </summary>
        public bool CanEnableAudioTrigger
        {
            get { return _canEnableAudioTriggerProp.Value; }
        }

        public bool IsAudioDevicesListEnabled
        {
            get { return _isAudioDevicesListEnabledProp.Value; }
        }

        public bool IsAudioTriggerEnabled
        {
            get { return _isAudioTriggerEnabledProp.Value; }
            set { _audioTriggerModel.IsEnabled = value; }
        }

        public bool ShowAudioDeviceError
        {
            get { return _showAudioDeviceError.Value; }
        }

        public ICommand ShowWindowAudioConfiguration
        {
            get
            {
                // Built on first access and cached, so every binding gets the same command.
                return _showWindowsAudioConfigurationCommand
                       ?? (_showWindowsAudioConfigurationCommand = new DelegateCommand(LaunchWindowsAudioConfiguration));
            }
        }

        public void Dispose()
        {
            // A second call does nothing. The flag is set in finally, so a dispose that throws
            // still marks the object as disposed.
            if (_isDisposed)
                return;

            try
            {
                _subscriptions.Dispose();
                _canEnableAudioTriggerProp.Dispose();
                _isAudioTriggerEnabledProp.Dispose();
                _isAudioDevicesListEnabledProp.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Starts the control executable with the Sound applet, mmsys.cpl, and the given arguments.
        /// The result of the process is not observed.
        /// </summary>
        private void LaunchWindowsAudioConfiguration()
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/dd940302(v=vs.85).aspx
            Process.Start("control", "mmsys.cpl,,1");
        }
    }
}
