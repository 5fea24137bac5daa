/*
 * Uploads a list of takes to the online service, or shares an existing recording when an online ID
 * is given. The command is created lazily and processes the takes one after another, awaiting
 * each. Every take after the first gets its index appended to the title. An error shows a message
 * and is rethrown, and the dialog closes in every case.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Dto;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analytics.ObvaNex;
using TelnoRen.Model.Online;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class UploadTakesToObvaNexDialogVM : BaseUploadToObvaNexDialogVM
    {
        /// <summary>
        /// Each pair is a take and the flag passed on as canShare.
        /// </summary>
        private readonly ReadOnlyCollection<(Take, bool)> _takes;
        private ICommand _uploadToOnlineCommand;
        /// <summary>
        /// When positive, every take in the loop shares this same existing recording instead of
        /// uploading.
        /// </summary>
        private readonly int _onlineID;

        public UploadTakesToObvaNexDialogVM(TelnoRenOnlineModel onlineModel, ReadOnlyCollection<(Take, bool)> takes, int onlineID) : base(onlineModel)
        {
            _takes = takes;
            _onlineID = onlineID;
            ShareTo = new ObservableCollection<IObvaNexUserProfileVM>();
            Title = "TelnoRen Take";
        }

        public override ICommand UploadToOnlineCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _uploadToOnlineCommand ??
                    (_uploadToOnlineCommand = new DelegateCommand(async () =>
                    {
                        try
                        {
                            for (int i = 0; i < _takes.Count; i++)
                            {
                                // Takes after the first get the index appended, e.g. "Swing
                                // Catalyst Take", "TelnoRen Take(1)", "TelnoRen
                                // Take(2)".
                                string title = i > 0 ? $"{Title}({i})" : Title;
                                (Take, bool) take = _takes[i];
                                // An exception here stops the loop, and later takes are not
                                // processed.
                                await HandleUploadToOnlineCommandAsync(take.Item1, take.Item2, title);
                            }
                        }
                        catch (Exception)
                        {
                            MessageDialog.Current.ShowErrorDialog("Upload to online failed", "Upload to online failed due to an unknown error.");
                            // Rethrown after the message, and the finally block still closes the
                            // dialog.
                            throw;
                        }
                        finally
                        {
                            RaiseCloseDialog();
                        }

                    }));
            }
        }

        private async Task HandleUploadToOnlineCommandAsync(Take take, bool canShare, string title)
        {
            // defect #271368 attempt to upload an existing lesson...
            int recordingId = _onlineID;
            // A deferred query: only entries of the concrete type ObvaNexUserProfileVM are kept,
            // and ShareTo is read when the model enumerates it.
            var shareToUsers = ShareTo.OfType<ObvaNexUserProfileVM>().Select(o => o.UserProfileDto);

            // An ID of zero or less means the take is not online yet, so it is uploaded as new.
            if (recordingId > 0)
            {
                try
                {
                    RecordingDto recordingDto = await _onlineModel.ObvaNexRepository.GetRecordingFromIdAsync(recordingId);
                    if (recordingDto != null)
                    {
                        // If the lookup returns null, nothing is shared or uploaded for this take.
                        _onlineModel.ShareRecording(recordingId, shareToUsers, Comment, canShare);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the lookup or the share are logged and swallowed, so the
                    // loop goes on with the next take.
                    Log.VM.Warn(e, $"Recording with online id: {recordingId} does not exist");
                }
            }
            else
            {
                _onlineModel.UploadTake(title, Comment, take, shareToUsers, canShare);
            }
        }
    }
}
