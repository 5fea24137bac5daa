using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
	/// <summary>
	/// Device selection for audio capture. Unlike the trigger settings, IsAudioDevicesListEnabled
	/// can be set here.
	/// </summary>
	public interface IAudioScreenCaptureDevicesVM : IDisposable
	{
		/// <summary>
		/// List of audio devices
		/// </summary>
		ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices { get; }

		/// <summary>
		/// Currently selected device
		/// </summary>
		IAudioDeviceVM SelectedDevice { get; set; }

		/// <summary>
		/// Whether audio trigger settings has been fully configured
		/// </summary>
		bool CanEnableAudioTrigger { get; }

		/// <summary>
		/// Whether audio device list is enabled
		/// </summary>
		bool IsAudioDevicesListEnabled { get; set; }

		/// <summary>
		/// Whether audio trigger is enabled to use
		/// </summary>
		bool IsAudioTriggerEnabled { get; set; }

		/// <summary>
		/// Shows if there is some error from device
		/// </summary>
		bool ShowAudioDeviceError { get; }

		/// <summary>
		/// Show advanced audio configuration for device
		/// </summary>
		ICommand ShowWindowAudioConfiguration { get; }
	}
}
