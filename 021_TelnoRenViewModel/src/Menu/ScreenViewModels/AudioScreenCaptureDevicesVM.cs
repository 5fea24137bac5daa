/*
 * Exposes the audio devices model's devices as a name-sorted list of device view models for
 * choosing the screen-capture audio source. It writes the chosen device and the audio trigger's
 * on/off flag back to the hardware settings. The constructor builds a DynamicData pipeline that
 * wraps each device, moves updates onto the given scheduler, sorts them, binds them into
 * CaptureDevices and then re-chooses SelectedDevice after every change set. CanEnableAudioTrigger
 * follows whether the model has any devices, and ShowAudioDeviceError follows whether its Error
 * stream carries a non-null value.
 */
using DynamicData;
using MelraLin.Win32.Audio;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using TelnoRen.Model.Audio;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.ViewModel.Menu.ScreenViewModels
{
	public class AudioScreenCaptureDevicesVM :
		ReactiveObject,
		IAudioScreenCaptureDevicesVM
	{
		private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<IAudioDeviceVM> _captureDevices;

		public System.Collections.ObjectModel.ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices => _captureDevices;


		private readonly HardwareSettings _settings;


		private IAudioDeviceVM _selectedDevice;

		public IAudioDeviceVM SelectedDevice
		{
			get => _selectedDevice;
			set
			{
				// The device is written and the settings saved on every non-null assignment, even
				// when it equals the current one, so each change set's reselection causes a save.
				// Null is kept locally but never written, so the stored device survives an empty
				// list.
				this.RaiseAndSetIfChanged(ref _selectedDevice, value);

				if (null != value)
				{
					_settings.AudioScreenCaptureDevice.Device = value.Device;
					_settings.Save();
				}
			}
		}


		private readonly ObservableAsPropertyHelper<bool> _canEnableAudioTriggerProp;

		public bool CanEnableAudioTrigger => _canEnableAudioTriggerProp.Value;


		private bool _isAudioDevicesListEnabled;

		public bool IsAudioDevicesListEnabled
		{
			get => _isAudioDevicesListEnabled;
			set
			{
				// The list can only be enabled while the trigger is: assigning true with the
				// trigger off stores false. The trigger setter assigns its own field before
				// setting this, so the check sees the new trigger state.
				value = value && IsAudioTriggerEnabled;

				this.RaiseAndSetIfChanged(ref _isAudioDevicesListEnabled, value);
			}
		}


		private bool _isAudioTriggerEnabled;

		public bool IsAudioTriggerEnabled
		{
			get => _isAudioTriggerEnabled;
			set
			{
				this.RaiseAndSetIfChanged(ref _isAudioTriggerEnabled, value);

				// Written and saved only on a real difference, so loading the stored flag in the
				// constructor causes no save.
				if (_settings.AudioScreenCaptureDevice.IsEnabled != value)
				{
					_settings.AudioScreenCaptureDevice.IsEnabled = value;
					_settings.Save();
				}

				IsAudioDevicesListEnabled = value;
			}
		}


		private readonly ObservableAsPropertyHelper<bool> _showAudioDeviceErrorProp;

		public bool ShowAudioDeviceError => _showAudioDeviceErrorProp.Value;


		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		public AudioScreenCaptureDevicesVM(
			HardwareSettings settings,
			IAudioDevicesModel audioDevicesModel,
			System.Reactive.Concurrency.IScheduler scheduler)
		{
			if (null == audioDevicesModel)
				throw new ArgumentNullException(nameof(audioDevicesModel));

			_settings = settings ?? throw new ArgumentNullException(nameof(settings));


			_subscriptions.Add(
				audioDevicesModel
					.AudioDevices
					.Connect()
					.Transform<AudioDevice, IAudioDeviceVM>(v => new AudioDeviceVM(v), false)
					.ObserveOn(scheduler)
					.Sort(Comparer<IAudioDeviceVM>.Create((a, b) => Comparer<string>.Default.Compare(a.Name, b.Name)), batchSizeLimit: 50)
					.Bind(out _captureDevices, 25)
					.Do(v =>
					{
						// Prefers the entry that Equals the stored device, then the first entry,
						// and gives null when the list is empty.
						SelectedDevice =
							_captureDevices
								.FirstOrDefault(x => x.Equals(_settings.AudioScreenCaptureDevice.Device)) ??
							_captureDevices.FirstOrDefault();
					})
					.Subscribe()
			);


			IsAudioTriggerEnabled = _settings.AudioScreenCaptureDevice.IsEnabled;

			// These pick from whatever CaptureDevices already holds; if the pipeline has not
			// filled it yet, SelectedDevice stays null until the next change set reselects.
			if (null != _settings.AudioScreenCaptureDevice.Device)
				SelectedDevice = CaptureDevices.FirstOrDefault(a => a.Device.Equals(_settings.AudioScreenCaptureDevice.Device));

			if (null == SelectedDevice)
				SelectedDevice = CaptureDevices.FirstOrDefault();


			_canEnableAudioTriggerProp =
				audioDevicesModel
					.AudioDevices.CountChanged
					.Select(v => 0 < v)
					.Catch<bool, Exception>(e =>
					{
						Log.VM.Error(e, "Error when determining whether the audio trigger can be enabled or not");
						// Continue, return an empty observable, don't kill this method execution.
						return Observable.Empty<bool>();
					})
					.ToProperty(this, v => v.CanEnableAudioTrigger, scheduler: null);


			_showAudioDeviceErrorProp =
				audioDevicesModel
					.Error
					.Select(v => null != v)
					.Catch<bool, Exception>(e =>
					{
						Log.VM.Error(e, "Error when determining whether audio device errors are to be shown or not");
						// Continue, return an empty observable, don't kill this method execution.
						return Observable.Empty<bool>();
					})
					.ToProperty(this, vm => vm.ShowAudioDeviceError, scheduler: null);
		}



		public void Dispose()
		{
			_subscriptions.Dispose();
			_canEnableAudioTriggerProp.Dispose();
		}



		private System.Windows.Input.ICommand _showWindowsAudioConfigurationCommand;

		public System.Windows.Input.ICommand ShowWindowAudioConfiguration =>
			_showWindowsAudioConfigurationCommand ??
			(_showWindowsAudioConfigurationCommand = new MelraLin.WPF.VM.DelegateCommand(LaunchWindowsAudioConfiguration));

		private void LaunchWindowsAudioConfiguration()
		{
			Process.Start("control", "mmsys.cpl,,1");
		}
	}
}
