namespace TelnoRen.ViewModel.Interfaces.Platform;

/// <summary>
/// Defines methods for file and folder selection dialogs in a platform-agnostic manner.
/// Implementations of this interface should provide platform-specific implementations of file and folder dialogs.
/// </summary>
public interface IFileDialogService
{
    /// <summary>
    /// Shows a file open dialog to select a file.
    /// </summary>
    /// <param name="filter">Filter string for file types (e.g., "TelnoRen Files (*.swing)|*.swing|All Files (*.*)|*.*")</param>
    /// <param name="initialDirectory">Optional initial directory to display</param>
    /// <param name="title">Optional dialog title</param>
    /// <returns>Selected file path, or null if cancelled</returns>
    string? ShowOpenFileDialog(string filter, string? initialDirectory = null, string? title = null);

    /// <summary>
    /// Shows a file save dialog to select where to save a file.
    /// </summary>
    /// <param name="filter">Filter string for file types</param>
    /// <param name="defaultExtension">Default file extension (e.g., ".swing")</param>
    /// <param name="initialDirectory">Optional initial directory to display</param>
    /// <param name="fileName">Optional default filename</param>
    /// <param name="title">Optional dialog title</param>
    /// <returns>Selected file path, or null if cancelled</returns>
    string? ShowSaveFileDialog(string filter, string? defaultExtension = null, string? initialDirectory = null, string? fileName = null, string? title = null);

    /// <summary>
    /// Shows a folder browser dialog to select a folder.
    /// </summary>
    /// <param name="description">Optional description text shown in the dialog</param>
    /// <param name="initialDirectory">Optional initial directory to display</param>
    /// <returns>Selected folder path, or null if cancelled</returns>
    string? ShowFolderBrowserDialog(string? description = null, string? initialDirectory = null);
}
