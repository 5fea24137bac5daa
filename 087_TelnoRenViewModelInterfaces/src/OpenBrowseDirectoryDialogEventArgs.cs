/*
 * Event arguments that ask a handler to show directory or file pickers, plus the result objects
 * that carry the choice back. The directory case starts with a null Result that a handler may
 * assign. The file cases carry a FileBrowserResult passed in by the raiser, whose public Success
 * and File fields can be set by a handler and then read by the raiser from the same instance.
 */
using System.IO;

namespace TelnoRen.ViewModel.Interfaces;


public sealed class OpenBrowseDirectoryDialogEventArgs : EventArgs
{
    /// <summary>
    /// Stays null unless a handler assigns it.
    /// </summary>
    public BrowseDirectoryResult? Result { get; set; }
}

public sealed class BrowseDirectoryResult
{
    public readonly DirectoryInfo Directory;

    public BrowseDirectoryResult(DirectoryInfo directory)
    {
        Directory = directory;
    }
}

public sealed class FileBrowserResult
{
    public bool Success;
    /// <summary>
    /// Null by default, and meaningful only together with Success.
    /// </summary>
    public FileInfo? File;
}

public sealed class OpenFileBrowserDialogEventArgs : EventArgs
{
    public FileBrowserResult Result;

    public OpenFileBrowserDialogEventArgs(FileBrowserResult result)
    {
        this.Result = result;
    }
}

public sealed class OpenNewFileBrowserDialogEventArgs : EventArgs
{
    public string? DefaultFileName { get; set; }

    public string? DefaultExtension { get; set; }

    public string? HelpText { get; set; }

    public FileBrowserResult Result;

    public OpenNewFileBrowserDialogEventArgs(FileBrowserResult result, string? defaultFileName, string? defaultExtension, string? helpText)
    {
        DefaultFileName = defaultFileName;
        DefaultExtension = defaultExtension;
        HelpText = helpText;
        this.Result = result;
    }
}
