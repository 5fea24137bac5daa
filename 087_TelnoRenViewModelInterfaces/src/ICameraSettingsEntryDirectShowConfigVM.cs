using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DirectshowVideoFormat = MelraLin.Video.DirectShow.MediaTypeDS;

namespace TelnoRen.ViewModel.Interfaces
{
	/// <summary>
	/// Camera config settings VM for DirectShow cameras
	/// </summary>
	public interface ICameraSettingsEntryDirectShowConfigVM
		: IDisposable
	{
		/// <summary>
		/// DirectShow camera control VM
		/// </summary>
		ICameraConfigSettingsDirectshowCameraControlVM CameraControlVM { get; set; }

		/// <summary>
		/// Whether crossbar can be configured
		/// </summary>
		bool CanConfigureVideoCrossbar { get; }

		/// <summary>
		/// Whether capture device (camera) can be configured
		/// </summary>
		bool CanConfigureVideoSource { get; }

		/// <summary>
		/// Whether video camera's pin can be configured
		/// </summary>
		bool CanConfigureVideoSourcePin { get; }

		/// <summary>
		/// Whether interlaced mode can be override
		/// </summary>
		bool CanOverrideInterlacedMode { get; }

		/// <summary>
		/// Whether different media type can be selected
		/// </summary>
		bool CanSetMediaType { get; }

		/// <summary>
		/// Can camera use half resolution
		/// </summary>
		bool CanUseHalfResolution { get; }

		/// <summary>
		/// Configure video crossboard
		/// </summary>
		ICommand ConfigureVideoCrossbarCommand { get; }

		/// <summary>
		/// Configure video source (camera)
		/// </summary>
		ICommand ConfigureVideoSourceCommand { get; }

		/// <summary>
		/// Configure video source pin
		/// </summary>
		ICommand ConfigureVideoSourcePinCommand { get; }

		/// <summary>
		/// Configure currently selected crossboard input
		/// </summary>
		ICrossbarPortVM CrossbarInput { get; set; }

		/// <summary>
		/// List of crossbar inputs ports
		/// </summary>
		List<ICrossbarPortVM> CrossbarInputsList { get; }

		/// <summary>
		/// Configure currently selected crossboard output
		/// </summary>
		ICrossbarPortVM CrossbarOutput { get; set; }

		/// <summary>
		/// List of crossbar outputs ports
		/// </summary>
		List<ICrossbarPortVM> CrossbarOutputsList { get; }

		/// <summary>
		/// Whether camera control VM is available
		/// </summary>
		bool IsCameraControlAvailable { get; }

		/// <summary>
		/// Whether proc amp is available
		/// </summary>
		bool IsProcAmpAvailable { get; }

		/// <summary>
		/// Whether video decoder is available
		/// </summary>
		bool IsVideoDecoderAvailable { get; }

		/// <summary>
		/// List of media types that are supported by camera
		/// </summary>
		IDictionary<int, DirectshowVideoFormat> MediaTypes { get; }

		/// <summary>
		/// Proc amp VM
		/// </summary>
		ICameraConfigSettingsDirectshowProcAmpVM ProcAmpVM { get; set; }

		/// <summary>
		/// Set new media type
		/// </summary>
		KeyValuePair<int, DirectshowVideoFormat> SelectedMediaType { get; set; }

		/// <summary>
		/// Set new media type
		/// </summary>
		bool SetMediaType { get; set; }

		/// <summary>
		/// Use half resolution
		/// </summary>
		bool UseHalfResolution { get; set; }

		/// <summary>
		/// Video decoder VM
		/// </summary>
		ICameraConfigSettingsDirectshowVideoDecoderVM VideoDecoderVM { get; }

		/// <summary>
		/// Video interlaced mode (override must be enabled)
		/// </summary>
		VideoInterlacedMode VideoInterlacedMode { get; set; }
	}
}
