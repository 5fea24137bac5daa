using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs
{
    /// <summary>
    /// One row of the share-request inbox, built by the owning inbox VM from a cached share request
    /// and its recording info; accept, decline and import are all delegated back to that owner.
    /// </summary>
    public sealed class ObvaNexInboxMessageVM : ReactiveObject, IObvaNexInboxMessageVM, IDisposable
    {
        private readonly ObvaNexInboxVM _obvaNexInboxVM;
        private DelegateCommand _acceptShareRequestCommand;
        private DelegateCommand _discardCommand;
        private DelegateCommand _importCommand;
        private int _downloadProgress;
        private bool _isDownloading;
        private bool _isIndeterminate;
        private bool _canDownload;

        public RecordingDto RecordingDto { get; }

        /// <summary>
        /// Sender, recipient and attached summary are read eagerly here, so a share request missing
        /// any of them throws during construction rather than later in the view.
        /// </summary>
        public ObvaNexInboxMessageVM(ObvaNexInboxVM obvaNexInboxVM,
                                      RecordingShareRequestDto shareRequestDto,
                                      RecordingDto recordingInfo,
                                      bool canDownload)
        {
            _obvaNexInboxVM = obvaNexInboxVM;
            RecordingDto = recordingInfo;
            ShareRequestDto = shareRequestDto;
            Message = ShareRequestDto.Message;
            SentDate = ShareRequestDto.Sent;
            SenderFirstName = ShareRequestDto.Sender.FirstName;
            SenderLastName = ShareRequestDto.Sender.LastName;
            SenderPictureUri = ShareRequestDto.Sender.ProfilePictureUrl;
            RecipientFirstName = ShareRequestDto.Recipient.FirstName;
            RecipientLastName = ShareRequestDto.Recipient.LastName;
            RecipientPictureUri = ShareRequestDto.Recipient.ProfilePictureUrl;
            RecordingTitle = ShareRequestDto.AttachedRecordingSummary.Title;
            RecordingPictureUri = ShareRequestDto.AttachedRecordingSummary.ThumbnailUrl;
            // False when a lesson with this recording's online id already exists locally; the
            // owner flips it while a download runs and resets it on cancel or failure.
            CanDownload = canDownload;
            // Throws for a category value not listed below, so adding a category to the enum needs
            // a case here or building the row fails.
            RecordingCategory = ParseRecordingCategory(RecordingDto.Category);
        }

        public RecordingShareRequestDto ShareRequestDto { get; }
        public bool CanDownload
        {
            get => _canDownload;
            set => this.RaiseAndSetIfChanged(ref _canDownload, value);
        }

        /// <summary>
        /// The error dialog is shown and the exception rethrown, so the failure still reaches
        /// whatever handles faults of the command's async delegate.
        /// </summary>
        public ICommand DiscardCommand => _discardCommand ?? (_discardCommand = new DelegateCommand(async () =>
        {
            try
            {
                await DiscardInboxMessageAsync();
            }
            catch (Exception)
            {
                MessageDialog.Current.ShowErrorDialog("Discard failed", "Discarding inbox message failed due to an unknown error.");
                throw;
            }
        }));

        public ICommand ImportCommand => _importCommand ??
                                         (_importCommand = new DelegateCommand(Import));

        public int DownloadProgress
        {
            get => _downloadProgress;
            set => this.RaiseAndSetIfChanged(ref _downloadProgress, value);
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            set => this.RaiseAndSetIfChanged(ref _isDownloading, value);
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => this.RaiseAndSetIfChanged(ref _isIndeterminate, value);
        }

        public string RecordingCategory { get; }
        public string SenderLastName { get; }
        public string SenderPictureUri { get; }
        public string RecipientFirstName { get; }
        public string RecipientLastName { get; }
        public string RecipientPictureUri { get; }
        public string RecordingTitle { get; }
        public string RecordingPictureUri { get; }
        public string SenderFirstName { get; }
        public string Message { get; }
        public DateTime SentDate { get; }

        /// <summary>
        /// Same pattern as discard: show a dialog, then rethrow.
        /// </summary>
        public ICommand AcceptShareRequestCommand => _acceptShareRequestCommand ?? (_acceptShareRequestCommand = new DelegateCommand(async () =>
        {
            try
            {
                await AcceptShareRequestAsync();
            }
            catch (Exception)
            {
                MessageDialog.Current.ShowErrorDialog("Accepting share request failed", "Accepting share request failed due to an unknown error.");
                throw;
            }
        }));

        /// <summary>
        /// The owner refreshes the inbox after accepting, so this row is replaced by a new instance
        /// once the cache updates.
        /// </summary>
        private Task AcceptShareRequestAsync()
        {
            return _obvaNexInboxVM.AcceptShareRequestAsync(this);
        }
        
        private Task DiscardInboxMessageAsync()
        {
            return _obvaNexInboxVM.DeclineShareRequestAsync(this);
        }

        private void Import()
        {
            _obvaNexInboxVM.ImportInboxMessage(this);
        }

        /// <summary>
        /// Most capture kinds collapse to the generic "Recording" label; only event, match, lesson
        /// and drill get their own text.
        /// </summary>
        private string ParseRecordingCategory(RecordingCategory category)
        {
            switch (category)
            {
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Undefined:
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Session:
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Practice:
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Impact:
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.SwingDrillYou:
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.SwingDrillInstructor:
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Other:
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.PuttingDrill:
                    return "Recording";
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Event:
                    return "Practice Event";
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Match:
                    return "Practice Match";
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Lesson:
                    return "Lesson";
                case MelraLin.ObvaNex.Dto.Enums.RecordingCategory.Drill:
                    return "Drill";
                default:
                    throw new ArgumentOutOfRangeException(nameof(category));
            }
        }

        /// <summary>
        /// Empty because the row holds no subscriptions; the download task handlers are attached by
        /// the owner and keep this instance alive until the task ends.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
