namespace TelnoRen.ViewModel.Design.DebugViewer;

/// <summary>
/// Sub-panel of the buffered playback debug view that drives pressure updates from the buffer. The
/// design-time view model leaves it null.
/// </summary>
public interface IBufferBasedPressureUpdateControllerVM
{
}
