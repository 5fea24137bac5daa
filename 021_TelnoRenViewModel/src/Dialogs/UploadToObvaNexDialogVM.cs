/*
 * Uploads a lesson's video file to the online service, or shares the recording when the lesson is
 * already online. The command is a ReactiveCommand that runs the async handler. The handler picks
 * its branch from the lesson's OnlineID and closes the dialog at the end.
 */
using MelraLin.ObvaNex.Dto;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Online;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Library;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class UploadToObvaNexDialogVM : BaseUploadToObvaNexDialogVM
    {
        private readonly LessonVM _lessonVM;
        private ICommand _uploadToOnlineCommand;

        public UploadToObvaNexDialogVM(TelnoRenOnlineModel onlineModel, LessonVM lessonVM) : base(onlineModel)
        {
            _lessonVM = lessonVM;
            ShareTo = new ObservableCollection<IObvaNexUserProfileVM>();
            Title = $"{ProductInformation.ProductName} Lesson";
        }

        public override ICommand UploadToOnlineCommand
        {
            get
            {
                // Created on first read and reused; the command parameter is ignored.
                return _uploadToOnlineCommand ??
                       (_uploadToOnlineCommand = ReactiveCommand.CreateFromTask((_) =>  HandleUploadToOnlineCommandAsync()));
            }
        }

        private async Task HandleUploadToOnlineCommandAsync()
        {
            // defect #271368 attempt to upload an existing lesson...
            int recordingId = _lessonVM.OnlineID;

            // A positive OnlineID marks a lesson that is already online, so it is shared rather
            // than uploaded again.
            if (recordingId > 0)
            {
                try
                {
                    RecordingDto recordingDto = await _onlineModel.ObvaNexRepository.GetRecordingFromIdAsync(recordingId);
                    if (recordingDto != null)
                    {
                        // Only ShareTo entries of the concrete type ObvaNexUserProfileVM are
                        // passed, and the recording is always shared as visible.
                        _onlineModel.ShareRecording(recordingId, ShareTo.OfType<ObvaNexUserProfileVM>().Select(o => o.UserProfileDto), Comment, isVisible: true);
                    }
                }
                catch (Exception e)
                {
                    // A failed lookup or share is logged and swallowed, so the dialog still closes
                    // below.
                    Log.VM.Warn(e, $"Recording with online id: {recordingId} does not exist");
                }
            }
            else
            {
                // The FileInfo is built from the lesson's video filename, and the title and
                // comment come from the dialog.
                _onlineModel.UploadLesson(new FileInfo(_lessonVM.VideoFilename), Title, Comment, ShareTo.OfType<ObvaNexUserProfileVM>().Select(o => o.UserProfileDto));
            }

            // Reached after either branch unless UploadLesson throws.
            RaiseCloseDialog();
        }
    }
}
