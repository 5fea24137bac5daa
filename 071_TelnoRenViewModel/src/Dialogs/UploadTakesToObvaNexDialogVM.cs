/*
 * Uploads or shares a list of takes on the online service, one take at a time, using the title,
 * comment and share list held by the base dialog VM. Each take goes through
 * HandleUploadToOnlineCommandAsync. That method shares the existing recording when a positive
 * online id was given, and uploads the take otherwise. An error that escapes any take shows a
 * localized error dialog and is rethrown, and the dialog closes either way.
 */
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Online;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using ReactiveUI;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class UploadTakesToObvaNexDialogVM : BaseUploadToObvaNexDialogVM
{
  private ICommand? _uploadToOnlineCommand;
  private readonly ReadOnlyCollection<(Take Take, bool CanShare)> _takes;
  private readonly int _onlineID;
  private readonly IMessageDialogService _messageDialogService;
  
  public UploadTakesToObvaNexDialogVM(
    TelnoRenOnlineModel onlineModel,
    ReadOnlyCollection<(Take Take, bool CanShare)> takes,
    int onlineID,
    IMessageDialogService messageDialogService
  ) : base(onlineModel)
  {
    _messageDialogService = messageDialogService;
    _takes = takes;
    _onlineID = onlineID;
    ShareTo = new ObservableCollection<IObvaNexUserProfileVM>();
    UpdateLocalizedStrings();

    // Re-reads the default title whenever the culture changes, which overwrites the current Title.
    Loc.Service.CultureChanged += (_, _) => UpdateLocalizedStrings();
  }

  private void UpdateLocalizedStrings()
  {
    Title = Loc.Service.GetString("Online.Upload.DefaultTitle");
  }

  public override ICommand UploadToOnlineCommand => _uploadToOnlineCommand ??= ReactiveCommand.CreateFromTask(async () =>
  {
    try
    {
      for (var i = 0; i < _takes.Count; i++)
      {
        // The first take keeps the title and later ones get their index appended, e.g. Title
        // "Swing" with three takes gives "Swing", "Swing(1)", "Swing(2)".
        var title = i > 0 ? (Title + "(" + i + ")") : Title;
        var (take, shareTake) = _takes[i];
        // Takes are awaited one at a time, so a take that throws stops the remaining takes from
        // being sent.
        await HandleUploadToOnlineCommandAsync(take, shareTake, title).ConfigureAwait(true);
      }
    }
    catch (Exception)
    {
      var title = Loc.Service.GetString("Online.Upload.Title.Failed");
      var message = Loc.Service.GetString("Online.Upload.Message.UnknownError");
      _messageDialogService.ShowErrorDialog(title, message);
      throw;
    }
    finally
    {
      RaiseCloseDialog();
    }
  });

  private async Task HandleUploadToOnlineCommandAsync(Take take, bool canShare, string title)
  {
    var recordingId = _onlineID;

    // Entries that are not ObvaNexUserProfileVM are dropped; the query is lazy, so it reads
    // ShareTo when it is enumerated.
    IEnumerable<MelraLin.ObvaNex.Dto.UserProfileDto> shareToUsers = ShareTo.OfType<ObvaNexUserProfileVM>().Select(o => o.UserProfileDto);
    // A positive id means the recording is already online, so it is shared rather than uploaded;
    // the same id applies to every take.
    if (recordingId > 0)
    {
      try
      {
        var recording = await _onlineModel.ObvaNexRepository.GetRecordingFromIdAsync(recordingId);
        if (!(recording is null))
        {
          _onlineModel.ShareRecording(recordingId, shareToUsers, Comment, canShare);
        }
      }
      catch (Exception e)
      {
        // Lookup and share failures are only logged here, so they never reach the command's error
        // dialog.
        Log.VM.Warn(e, $"Recording with online id: {recordingId} does not exist");
      }
    }
    else
    {
      _onlineModel.UploadTake(title, Comment, take, shareToUsers, canShare);
    }
  }
}
