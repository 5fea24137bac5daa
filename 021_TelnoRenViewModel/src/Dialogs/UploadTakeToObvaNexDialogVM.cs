using System;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using TelnoRen.Model.Online;
using TelnoRen.ViewModel.Interfaces;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TelnoRen.Model;
using MelraLin.MotionCatalyst.DomainModel.Entities;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class UploadTakeToObvaNexDialogVM : BaseUploadToObvaNexDialogVM
{
    private ICommand _uploadToOnlineCommand;

    private readonly Take _take;
    private readonly int _onlineID;


    public UploadTakeToObvaNexDialogVM(TelnoRenOnlineModel onlineModel, Take take, int onlineID) : base(onlineModel)
    {
        _take = take;
        _onlineID = onlineID;
        ShareTo = [];
        Title = "TelnoRen Take";
    }

    /// <summary>
    ///     Command to facilitate the uploading of the video to ObvaNex and acting as a toggle to either enable or shutoff
    ///     the uploading.
    /// </summary>
    public override ICommand UploadToOnlineCommand => _uploadToOnlineCommand ??= new DelegateCommand(async () =>
    {
        try
        {
            await HandleUploadToOnlineCommandAsync();
        }
        catch (System.Exception)
        {
            MessageDialog.Current.ShowErrorDialog("Upload to online failed",
                "Upload to online failed due to an unknown error.");
            // Rethrown after the dialog so the failure still reaches the command's own error
            // handling.
            throw;
        }
    });

    private async Task HandleUploadToOnlineCommandAsync()
    {
        var recordingId = _onlineID;

        // This query is deferred, so ShareTo is enumerated when the model consumes it, not here;
        // entries that are not ObvaNexUserProfileVM are silently skipped.
        var shareToUsers = ShareTo.OfType<ObvaNexUserProfileVM>().Select(o => o.UserProfileDto);
        // A positive online id means the take was uploaded before, so it is only shared; zero or
        // negative ids fall through to a fresh upload.
        if (recordingId > 0)
        {
            try
            {
                var recording = await _onlineModel.ObvaNexRepository.GetRecordingFromIdAsync(recordingId);
                if (recording != null)
                {
                    _onlineModel.ShareRecording(recordingId, shareToUsers, Comment);
                }
            }
            catch (Exception ex)
            {
                Log.VM.Warn(ex, $"Recording with online id: {recordingId} does not exist");
            }
        }
        else
        {
            _onlineModel.UploadTake(Title, Comment, _take, shareToUsers);
        }

        // Reached after share, skipped share or upload alike.
        RaiseCloseDialog();
    }
}
