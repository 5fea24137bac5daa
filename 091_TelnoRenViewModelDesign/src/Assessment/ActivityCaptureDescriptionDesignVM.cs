/*
 * Implements the activity capture description with empty state: the constructor sets nothing, so
 * the DTO and video path start null, both flags start false, and IsWindowClosed does nothing.
 */
using TelnoRen.ViewModel.Interfaces.ActivityDescriptionDTO;
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace TelnoRen.ViewModel.Design.Assessment;

public sealed class ActivityCaptureDescriptionDesignVM : IActivityCaptureDescriptionVM
{
    public ActivityCaptureDescriptionDesignVM()
    {
    }

    public ActivityDescriptionDto? Dto { get; set; }
    public bool HasDescription { get; set; }
    public bool VideoFileFound { get; set; }
    public string? PathToVideo { get; set; }

    public event Action? CloseMediaFile;

    public void IsWindowClosed()
    {
    }
}
