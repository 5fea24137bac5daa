using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.ViewModel.Interfaces.Platform;

/// <summary>
/// Avalonia (or other platform) implementation must handle creation of test dialog views
/// </summary>
public interface ITestDialogFactory
{
    /// <summary>
    /// Shows a test dialog that uses the given message dialog service.
    /// </summary>
    void ShowTestDialog(IMessageDialogService messageDialogService);
}
