using TelnoRen.ViewModel.Interfaces.DebugViewer2;

namespace TelnoRen.ViewModel.Interfaces.Platform;

/// <summary>
/// Avalonia (or other platform) implementation must handle creation of all debug window views
/// </summary>
public interface IDebugViewFactory
{
    /// <summary>
    /// onClosing is called when the debug window closes, so the caller can release the view model.
    /// </summary>
    void ShowDebugView(IDebugViewer2VM viewModel, Action onClosing);
}
