/*
 * Declares the DirectShow camera settings view model. Crossbar input and output are each picked
 * from a list. Commands open source, crossbar and source pin configuration. Read-only Can flags
 * report which options the device offers. A media type dictionary keyed by int comes with the
 * selected entry. Camera control, proc amp and video decoder child view models each come with an
 * availability flag.
 */
using System.Collections.Generic;
using System.Windows.Input;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryDirectShowConfigVM : IDisposable
{
    /// <summary>
    /// The lists are get-only, while the selected input and output ports are settable on their own.
    /// </summary>
    List<ICrossbarPortVM> CrossbarInputsList { get; }
    ICrossbarPortVM CrossbarInput { get; set; }
    List<ICrossbarPortVM> CrossbarOutputsList { get; }
    ICrossbarPortVM CrossbarOutput { get; set; }

    ICommand ConfigureVideoSourceCommand { get; }
    ICommand ConfigureVideoCrossbarCommand { get; }
    ICommand ConfigureVideoSourcePinCommand { get; }
    /// <summary>
    /// Read-only capability flags. Their names match commands and settings of this interface, such
    /// as CanSetMediaType with SetMediaType and CanUseHalfResolution with UseHalfResolution.
    /// </summary>
    bool CanConfigureVideoCrossbar { get; }
    bool CanConfigureVideoSource { get; }
    bool CanConfigureVideoSourcePin { get; }
    bool CanOverrideInterlacedMode { get; }
    bool CanSetMediaType { get; }
    bool SetMediaType { get; set; }
    bool CanUseHalfResolution { get; }
    bool UseHalfResolution { get; set; }
    /// <summary>
    /// Settable flag that stands apart from the Can flags above; no capability flag guards it here.
    /// </summary>
    bool UseTimeStampManually { get; set; }
    /// <summary>
    /// Gets a dictionary of media types.
    /// </summary>
    IDictionary <int, MediaTypeDS> MediaTypes { get; }
    /// <summary>
    /// Gets or sets the currently selected media type.
    /// </summary>
    KeyValuePair<int, MediaTypeDS> SelectedMediaType { get; set; }

    /// <summary>
    /// CameraControlVM and ProcAmpVM are settable, while VideoDecoderVM is get-only.
    /// </summary>
    ICameraConfigSettingsDirectshowCameraControlVM CameraControlVM { get; set; }
    ICameraConfigSettingsDirectshowProcAmpVM ProcAmpVM { get; set; }
    ICameraConfigSettingsDirectshowVideoDecoderVM VideoDecoderVM { get; }
    VideoInterlacedMode VideoInterlacedMode { get; set; }
    /// <summary>
    /// Availability flags for the three child view models above, one flag each.
    /// </summary>
    bool IsCameraControlAvailable { get; }
    bool IsProcAmpAvailable { get; }
    bool IsVideoDecoderAvailable { get; }
}
