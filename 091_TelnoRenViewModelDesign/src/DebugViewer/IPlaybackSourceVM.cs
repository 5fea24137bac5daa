namespace TelnoRen.ViewModel.Design.DebugViewer;

/// <summary>
/// A source the buffered playback debug view can play back. The design-time view model lists none.
/// </summary>
public interface IPlaybackSourceVM
{
}
