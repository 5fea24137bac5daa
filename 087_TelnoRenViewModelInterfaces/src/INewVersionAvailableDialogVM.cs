using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Dialog that tells of a newer version: its name, change log and download link; UpdateCommand
/// starts the update, CancelCommand closes the dialog.
/// </summary>
public interface INewVersionAvailableDialogVM : IDialogVM
{
    string NewVersionAvailableUri { get; set; }
    string FriendlyVersionName { get; set; }
    string Changelog { get; set; }
    string DownloadText { get; set; }
    string DialogHeader { get; set; }

    /// <summary>
    /// True when the new release is a beta; the header and download text say so.
    /// </summary>
    bool NewReleaseIsBeta { get; }

    ICommand UpdateCommand { get; }
    ICommand CancelCommand { get; }
}
