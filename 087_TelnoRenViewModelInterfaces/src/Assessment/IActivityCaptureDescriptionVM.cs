/*
 * Capture description for an activity: a settable DTO, flags for whether a description and the
 * video file exist, the video path, a CloseMediaFile event and an IsWindowClosed call.
 */
using System;

using TelnoRen.ViewModel.Interfaces.ActivityDescriptionDTO;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface IActivityCaptureDescriptionVM
{
    ActivityDescriptionDto Dto { get; set; }

    bool HasDescription { get; set; }

    bool VideoFileFound { get; set; }

    string PathToVideo { get; set; }

    public event Action CloseMediaFile;

    public void IsWindowClosed();
}
