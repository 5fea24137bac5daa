using System;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design-time audio trigger device settings.
    /// </summary>
    public class AudioTriggerDeviceSettingsDesignVM : IAudioTriggerDeviceSettingsVM
    {
	    /// <summary>
	    /// Builds the same sample data as AudioScreenCaptureDevicesDesignVM, so both screens look
	    /// alike in the designer.
	    /// </summary>
	    public AudioTriggerDeviceSettingsDesignVM()
	    {
			CaptureDevices = new ReadOnlyObservableCollection<IAudioDeviceVM>(
			    new ObservableCollection<IAudioDeviceVM>(
				    new List<AudioDeviceDesignVM>
				    {
					    new AudioDeviceDesignVM("ID", "Test mic 1"),
					    new AudioDeviceDesignVM("ID", "Test mic 2"),
					    new AudioDeviceDesignVM("ID", "Test mic 3 (HD testasdasd)"),
				    }));
			// Selects "Test mic 2". Removing entries so that fewer than two remain makes First
			// throw.
			SelectedDevice = CaptureDevices.Skip(1).First();

			CanEnableAudioTrigger = true;
			IsAudioDevicesListEnabled = true;
			IsAudioTriggerEnabled = true;
			// The error is forced on even though a device is selected, so the designer can show
			// the error layout.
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
            // stub of IDisposable
		}
	}
}
