using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
	/// <summary>
	/// Design-time audio screen capture devices view model.
	/// </summary>
	public class AudioScreenCaptureDevicesDesignVM: IAudioScreenCaptureDevicesVM
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AudioScreenCaptureDevicesDesignVM"/> class.
		/// </summary>
		public AudioScreenCaptureDevicesDesignVM()
		{
			// All three sample devices share the ID "ID", so anything that keys on ID sees them as
			// one device; only the names tell them apart.
			CaptureDevices = new ReadOnlyObservableCollection<IAudioDeviceVM>(
				new ObservableCollection<IAudioDeviceVM>(
					new List<AudioDeviceDesignVM>
				    {
						new AudioDeviceDesignVM("ID", "Test mic 1"),
						new AudioDeviceDesignVM("ID", "Test mic 2"),
						new AudioDeviceDesignVM("ID", "Test mic 3 (HD testasdasd)"),
					}));
			// Selects the second entry ("Test mic 2"). The list must keep at least two items, or
			// First throws on the empty sequence.
			SelectedDevice = CaptureDevices.Skip(1).First();

			// All flags are on, including the error flag, so the designer shows the enabled list
			// and the error text together.
			CanEnableAudioTrigger = true;
			IsAudioDevicesListEnabled = true;
			IsAudioTriggerEnabled = true;
			ShowAudioDeviceError = true;
		}

		/// <summary>
		/// List of capture devices to choose from.
		/// </summary>
		public ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices { get; }

		/// <summary>
		/// Selected device.
		/// </summary>
		public IAudioDeviceVM SelectedDevice { get; set; }

		/// <summary>
		/// True if the user can enable an audio trigger.
		/// </summary>
		public bool CanEnableAudioTrigger { get; }

		/// <summary>
		/// True if the list has been enabled.
		/// </summary>
		public bool IsAudioDevicesListEnabled { get; set; }

		/// <summary>
		/// True if the audio trigger has been enabled, and false otherwise.
		/// </summary>
		public bool IsAudioTriggerEnabled { get; set; }

		/// <summary>
		/// True if the error for no devices being selected should be shown.
		/// </summary>
		public bool ShowAudioDeviceError { get; }

		/// <summary>
		/// This command opens the audio configuration window.
		/// </summary>
		public ICommand ShowWindowAudioConfiguration => null;

		/// <summary>
		/// Manual dispose of unmanaged resources.
		/// </summary>
		public void Dispose()
		{
            // Stub of IDisposable
		}
	}
}
