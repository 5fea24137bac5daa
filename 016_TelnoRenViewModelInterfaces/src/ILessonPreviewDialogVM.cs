using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Preview of a saved lesson with save, discard and sharing actions.
/// </summary>
public interface ILessonPreviewDialogVM : IDisposable, IDialogVM
{
    /// <summary>
    /// Command to discard lesson changes and close the dialog.
    /// </summary>
    ICommand DiscardCommand { get; }

    /// <summary>
    /// Determines if an upload of the lesson to YouTube has started.
    /// </summary>
    bool IsUploadToYouTubeStarted { get; set; }

    /// <summary>
    /// Path to the lesson media file.
    /// </summary>
    string MediaPath { get; set; }

    /// <summary>
    /// Command to save changes made to the lesson.
    /// </summary>
    ICommand SaveCommand { get; }

    /// <summary>
    /// Command to invoke the Email dialog.
    /// </summary>
    ICommand ShowEmailDialogCommand { get; }

    /// <summary>
    /// Command to invoke the Online upload dialog.
    /// </summary>
    ICommand ShowOnlineUploadCommand { get; }

    /// <summary>
    /// Command to invoke the YouTube Upload dialog.
    /// </summary>
    ICommand ShowYoutubeDialogCommand { get; }

    /// <summary>
    /// Raised so the view stops playback, for example before a sharing dialog opens.
    /// </summary>
    event Action? PausePlayback;

    event Action<IQuickEmailVM>? ShowEmailDialog;

    event Action<IUploadToObvaNexDialogVM>? ShowOnlineUploadDialog;

    event Action<IUploadToYouTubeDialogVM>? ShowYoutubeDialog;

    /// <summary>
    /// Pairs with PausePlayback to resume once the dialog closes.
    /// </summary>
    event Action? StartPlayback;
    
    /// <summary>
    /// Raised instead of the upload dialog when an online login is needed first.
    /// </summary>
    event Action<IObvaNexLoginDialogVM>? ShowOnlineLoginDialog;
    
    /// <summary>
    /// Lets the view release the media file, for example before it is discarded or replaced.
    /// </summary>
    event Action? CloseMediaFile;
    
    /// <summary>
    /// Not nullable unlike the other events; the YouTube login uses the Google settings VM.
    /// </summary>
    event Action<IGoogleSettingsVM> ShowYouTubeLoginDialog;
}
