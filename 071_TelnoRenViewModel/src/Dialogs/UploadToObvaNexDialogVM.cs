/*
 * Uploads a lesson's video to the online service, or shares it when the lesson already has an
 * online id, using the title, comment and share list held by the base dialog VM; the dialog closes
 * once the chosen path finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Interfaces.Platform;
using MotionCatalyst.Logging;
using TelnoRen.Model.Online;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Library;
using ReactiveUI;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class UploadToObvaNexDialogVM : BaseUploadToObvaNexDialogVM
{
  private readonly LessonVM _lessonVM;
  private ICommand? _uploadToOnlineCommand;

  public UploadToObvaNexDialogVM(
    TelnoRenOnlineModel onlineModel,
    LessonVM lessonVM
  ) : base(onlineModel)
  {
    _lessonVM = lessonVM;
    ShareTo = new ObservableCollection<IObvaNexUserProfileVM>();
    Title = Installation.Info.ProductInformation.ProductName + " Lesson";
  }

  public override ICommand UploadToOnlineCommand => _uploadToOnlineCommand ??= ReactiveCommand.CreateFromTask(
    _ => HandleUploadToOnlineCommandAsync()
  );

  private async Task HandleUploadToOnlineCommandAsync()
  {
    // An id above zero marks a lesson that is already online; zero or below sends the lesson video
    // as a new upload.
    var recordingId = _lessonVM.OnlineID;
    if (recordingId > 0)
    {
      try
      {
        var recording = await _onlineModel.ObvaNexRepository.GetRecordingFromIdAsync(recordingId);
        if (!(recording is null))
        {
          // Sharing from this dialog always passes true for the share flag.
          _onlineModel.ShareRecording(
            recordingId,
            ShareTo.OfType<ObvaNexUserProfileVM>().Select(o => o.UserProfileDto),
            Comment,
            true
          );
        }
      }
      catch (Exception e)
      {
        Log.VM.Warn(e, $"Recording with online id: {recordingId} does not exist");
      }
    }
    else
    {
      _onlineModel.UploadLesson(
        new System.IO.FileInfo(_lessonVM.VideoFilename),
        Title,
        Comment,
        ShareTo.OfType<ObvaNexUserProfileVM>().Select(o => o.UserProfileDto)
      );
    }

    // Reached after either path; an exception from UploadLesson skips this close and surfaces
    // through the ReactiveCommand instead.
    RaiseCloseDialog();
  }
}
