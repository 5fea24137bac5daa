namespace TelnoRen.ViewModel.Design.DebugViewer;

/// <summary>
/// Sub-panel of the buffered playback debug view that plays haptic data on a trigger. The design-time
/// view model leaves it null.
/// </summary>
public interface IHapticTriggerBasedHapDataPlaybackVM
{
}
