/*
 * Configuration surface for a DirectShow video source. Read-only Can* and Is*Available flags sit
 * beside the options, commands and nested view models they name. Those commands open the crossbar,
 * source and source-pin configuration. Crossbar input and output are picked from their lists.
 * Media types are keyed by integer, and SelectedMediaType holds one key/value pair. Camera control
 * and proc amp view models are settable, while the video decoder view model is read-only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MelraLin.Video.DirectShow;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryDirectShowConfigVM : IDisposable
{
    ICameraConfigSettingsDirectshowCameraControlVM CameraControlVM { get; set; }

    bool CanConfigureVideoCrossbar { get; }

    bool CanConfigureVideoSource { get; }

    bool CanConfigureVideoSourcePin { get; }

    bool CanOverrideInterlacedMode { get; }

    bool CanSetMediaType { get; }

    bool CanUseHalfResolution { get; }

    ICommand ConfigureVideoCrossbarCommand { get; }

    ICommand ConfigureVideoSourceCommand { get; }

    ICommand ConfigureVideoSourcePinCommand { get; }

    ICrossbarPortVM CrossbarInput { get; set; }

    List<ICrossbarPortVM> CrossbarInputsList { get; }

    ICrossbarPortVM CrossbarOutput { get; set; }

    List<ICrossbarPortVM> CrossbarOutputsList { get; }

    bool IsCameraControlAvailable { get; }

    bool IsProcAmpAvailable { get; }

    bool IsVideoDecoderAvailable { get; }

    IDictionary<int, MediaTypeDS> MediaTypes { get; }

    ICameraConfigSettingsDirectshowProcAmpVM ProcAmpVM { get; set; }

    /// <summary>
    /// KeyValuePair is a struct and can't be null, so an unset selection shows up as the default
    /// pair with key 0 and a default value.
    /// </summary>
    KeyValuePair<int, MediaTypeDS> SelectedMediaType { get; set; }

    bool SetMediaType { get; set; }

    bool UseHalfResolution { get; set; }

    bool UseTimeStampManually { get; set; }

    ICameraConfigSettingsDirectshowVideoDecoderVM VideoDecoderVM { get; }

    MelraLin.Video.Core.VideoInterlacedMode VideoInterlacedMode { get; set; }
}
