namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// Event args for opening a folder picker dialog.
/// </summary>
public sealed class SelectFolderEventArgs : EventArgs
{
    /// <summary>
    /// The title of the folder picker dialog.
    /// </summary>
    public string Title { get; set; } = null!;

    /// <summary>
    /// The description of the folder picker dialog.
    /// </summary>
    public string Description { get; set; } = null!;

    /// <summary>
    /// The initially selected folder path.
    /// </summary>
    public string? SelectedPath { get; set; }
}
