/*
 * Wraps one online recording for display in the explorer list. The constructor copies the DTO's
 * fields into read-only properties once and picks a thumbnail URL. Download and delete are
 * forwarded to the owning ObvaNexExplorerVM together with this instance. Because DownloadProgress,
 * IsDownloading and IsIndeterminate have public setters, the explorer can drive them.
 */
using System.Reactive;
using System.Windows.Input;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Networking;
using RecordingCategory = MelraLin.ObvaNex.Dto.Enums.RecordingCategory;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class ObvaNexRecordingVM : ReactiveObject, IObvaNexRecordingVM
{
    /// <summary>
    /// This is internal so that other types in the assembly, such as the explorer VM, can reach the
    /// full DTO behind the copied properties.
    /// </summary>
    internal RecordingDto RecordingDto { get; }
    private readonly ObvaNexExplorerVM _onlineExplorerVM;
    private ReactiveCommand<Unit, Unit>? _downloadRecordingCommand;
    private readonly IMessageDialogService _messageDialogService;
    private ReactiveCommand<Unit, Unit>? _deleteRecordingCommand;
    private int _downloadProgress;
    private bool _isDownloading;
    private bool _isIndeterminate;
    private readonly IActiveStudentService _activeStudentService;
    public ObvaNexRecordingVM(ObvaNexExplorerVM onlineExplorerVM, RecordingDto recordingDto, IActiveStudentService activeStudentService, IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _onlineExplorerVM = onlineExplorerVM;
        RecordingDto = recordingDto;

        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        Title = RecordingDto.Title;
        Comment = RecordingDto.Comment;
        Latitude = RecordingDto.Latitude;
        Longitude = RecordingDto.Longitude;
        RecordedDateTime = RecordingDto.RecordedDateTime;
        LastModifiedDateTime = RecordingDto.LastModifiedDateTime;
        Hand = RecordingDto.Hand;
        ClubType = RecordingDto.ClubType;
        // Every category other than VIDEO_SWING maps to Putt, including any category this enum
        // check does not name.
        RecordingType = recordingDto.Category is RecordingCategory.VIDEO_SWING ? RecordingType.Swing : RecordingType.Putt;
        // Asks for the thumbnail that best fits a 90 by 120 target. SelectBestFit decides what
        // counts as the best fit.
        var thumbnail = SelectBestFit.SelectBestFitThumbnail(RecordingDto.Thumbnails, new Size(width: 90, height: 120));
        // Falls back to the DTO's own ThumbnailUrl when no thumbnail was picked or the picked one
        // has an empty URL, so the result can still be null.
        ThumbnailUri = !string.IsNullOrEmpty(thumbnail?.Url) ? thumbnail.Url : RecordingDto.ThumbnailUrl;
    }


    public string Title { get; }
    public string? Comment { get; }
    public string? ThumbnailUri { get; }
    public decimal? Latitude { get; }
    public decimal? Longitude { get; }
    public DateTime RecordedDateTime { get; }
    public DateTime LastModifiedDateTime { get; }
    public string? Hand { get; }
    public string? ClubType { get; }

    #region IObvaNexRecordingVM
    public ICommand DownloadRecordingCommand
    {
        get
        {
            return _downloadRecordingCommand ??= ReactiveCommand.Create(DownloadRecording);
        }
    }
    
    void DownloadRecording()
    {
        // The explorer VM performs the download, and the active student service is passed along
        // with this recording.
        _onlineExplorerVM.DownloadRecording(this, _activeStudentService);
    }
    
    public ICommand DeleteRecordingCommand
    {
        get
        {
            return _deleteRecordingCommand ??= ReactiveCommand.CreateFromTask(async () =>
            {
                try
                {
                    await DeleteRecordingAsync();
                }
                catch (Exception)
                {
                    // The user sees the error dialog, and the exception is then rethrown so it
                    // also reaches the command's ThrownExceptions stream.
                    _messageDialogService.ShowErrorDialog("Deleting recording failed", "Deleting recording failed due to an unknown error."); 
                    throw;
                }
            });
        }
    }

    /// <summary>
    /// The setter raises PropertyChanged only when the value differs, so repeated reports of the
    /// same value do not refresh the view.
    /// </summary>
    public int DownloadProgress
    {
        get
        {
            return _downloadProgress;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _downloadProgress, value);
        }
    }

    public bool IsDownloading
    {
        get
        {
            return _isDownloading;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _isDownloading, value);
        }
    }

    public bool IsIndeterminate
    {
        get
        {
            return _isIndeterminate;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _isIndeterminate, value);
        }
    }
    /// <summary>
    /// This is set once from the category in the constructor. The public setter allows later
    /// changes, but those raise no change notification.
    /// </summary>
    public RecordingType RecordingType { get; set; }
    private Task DeleteRecordingAsync()
    {
        return _onlineExplorerVM.DeleteRecordingAsync(this);
    }
    #endregion IObvaNexRecordingVM

    #region IDisposable
    public void Dispose()
    {
    }
    #endregion IDisposable
}
