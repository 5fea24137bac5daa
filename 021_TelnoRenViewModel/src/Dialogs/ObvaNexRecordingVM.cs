/*
 * Presents one online recording for display, copying the recording data's title, comment,
 * location, dates, hand and club type into read-only properties at construction and choosing a
 * thumbnail URL. Download and delete commands hand this instance to the owning explorer view
 * model, which carries out the work. DownloadProgress, IsDownloading and IsIndeterminate are
 * settable and raise change notifications through SetValue.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using TelnoRen.Model.Interfaces;
using MelraLin.Utils.Types;
using MelraLin.ObvaNex.Dto;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

#nullable enable

// Online recording view model
public sealed class ObvaNexRecordingVM : ViewModelBase, IObvaNexRecordingVM, IDisposable {
    readonly ObvaNexExplorerVM _onlineExplorerVM;
    DelegateCommand? _downloadRecordingCommand;
    DelegateCommand? _deleteRecordingCommand;
    int _downloadProgress;
    bool _isDownloading;
    bool _isIndeterminate;
    private readonly IActiveStudentService? _activeStudentService;

    internal RecordingDto RecordingDto { get; }

    // Constructor
    public ObvaNexRecordingVM(ObvaNexExplorerVM onlineExplorerVM, RecordingDto recordingDto, IActiveStudentService activeStudentService) {
        _onlineExplorerVM = onlineExplorerVM;
        RecordingDto = recordingDto;
        // Only the student service is null-checked; the explorer and the recording data are stored
        // as given.
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        Title = RecordingDto.Title;
        Comment = RecordingDto.Comment;
        Latitude = RecordingDto.Latitude;
        Longitude = RecordingDto.Longitude;
        RecordedDateTime = RecordingDto.RecordedDateTime;
        LastModifiedDateTime = RecordingDto.LastModifiedDateTime;
        Hand = RecordingDto.Hand;
        ClubType = RecordingDto.ClubType;
        // Only the Recording category maps to a 2D recording; every other category is treated as
        // 3D.
        RecordingType = recordingDto.Category == ObvaNexCollectionItemCategories.Recording ? RecordingType.Type2DRecording : RecordingType.Type3DRecording;
        // Picks the thumbnail that best fits a 90 by 120 size.
        var thumb = SelectBestFit.SelectBestFitThumbnail(RecordingDto.Thumbnails, new Size(90, 120));
        // If no thumbnail was found or its Url is empty, the recording's own ThumbnailUrl is used
        // instead.
        ThumbnailUri = !string.IsNullOrEmpty(thumb?.Url) ? thumb.Url : RecordingDto.ThumbnailUrl;
    }


    public string Title { get; }

    public string Comment { get; }

    public string ThumbnailUri { get; }

    public decimal? Latitude { get; }

    public decimal? Longitude { get; }

    public DateTime RecordedDateTime { get; }

    public DateTime LastModifiedDateTime { get; }

    public string? Hand { get; }

    public string? ClubType { get; }

    /// <summary>
    /// The command is created on first read and the same instance is returned afterwards.
    /// </summary>
    public ICommand DownloadRecordingCommand => _downloadRecordingCommand ??= new DelegateCommand(DownloadRecording);

    void DownloadRecording() {
        _onlineExplorerVM.DownloadRecording(this, _activeStudentService);
    }

    /// <summary>
    /// A failed delete shows an error dialog and then rethrows, so the exception still leaves the
    /// async delegate.
    /// </summary>
    public ICommand DeleteRecordingCommand => _deleteRecordingCommand ??= new DelegateCommand(async () => {
        try {
            await DeleteRecordingAsync();
        }
        catch (Exception) {
            MessageDialog.Current.ShowErrorDialog("Deleting recording failed", "Deleting recording failed due to an unknown error.");
            throw;
        }
    });

    public int DownloadProgress {
        get => _downloadProgress;
        set => SetValue(ref _downloadProgress, value);
    }

    public bool IsDownloading {
        get => _isDownloading;
        set => SetValue(ref _isDownloading, value);
    }

    public bool IsIndeterminate {
        get => _isIndeterminate;
        set => SetValue(ref _isIndeterminate, value);
    }

    public RecordingType RecordingType { get; set; }

    Task DeleteRecordingAsync() => _onlineExplorerVM.DeleteRecordingAsync(this);

    public void Dispose() { }
}
