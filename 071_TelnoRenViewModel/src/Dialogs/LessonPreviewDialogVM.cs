/*
 * Drives a dialog that previews a recorded lesson video and lets the user discard it, save a copy,
 * email it, or upload it to YouTube or the online service. The constructor builds the email and
 * YouTube child view models from the active student's email, and later student changes keep them
 * in step. Share commands show nothing directly: each raises CloseMediaFile, then an event
 * carrying a child view model for the view to display. A send from the email child first passes a
 * per-provider size check, then a LessonMailTask is queued on the task model and share analytics
 * are recorded when it completes. Dispose detaches the student-changed and upload-started
 * handlers.
 */
namespace TelnoRen.ViewModel.Dialogs
{
    using Autofac;

    using DynamicData.Binding;

    using GalaSoft.MvvmLight.Messaging;

    using MelraLin.MotionCatalyst.DomainModel;
    using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
    using MelraLin.WpfFramework.VM;

    using MotionCatalyst.Logging;

    using Ookii.Dialogs.Wpf;

    using ReactiveUI;

    using TelnoRen.Installation.Info;
    using TelnoRen.Model.Interfaces;
    using TelnoRen.Model.Interfaces.Analytics;
    using TelnoRen.Model.Interfaces.Analytics.Collect;
    using TelnoRen.Model.Interfaces.Messages;
    using TelnoRen.Model.Interfaces.Platform;
    using TelnoRen.Model.Interfaces.Services;
    using TelnoRen.Model.Interfaces.Services.Email;
    using TelnoRen.Model.Interfaces.Services.Email.Providers;
    using TelnoRen.Model.Online;
    using TelnoRen.Model.State;
    using TelnoRen.Model.Tasks;
    using TelnoRen.Utilities.Processes;
    using TelnoRen.ViewModel.General;
    using TelnoRen.ViewModel.Interfaces;
    using TelnoRen.ViewModel.Library;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Mail;
    using System.Reactive;
    using System.Windows.Input;

    using UnitsNet;
    using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

    public sealed class LessonPreviewDialogVM : ViewModelDialogBase, ILessonPreviewDialogVM
    {
        /// <summary>
        /// Per-provider attachment ceilings used by IsAttachmentExceedingLimit. UnitsNet megabytes
        /// are decimal, so the Gmail limit is 34,000,000 bytes. Custom has no entry and is never
        /// checked.
        /// </summary>
        private static readonly Information MaxAttachmentSizeOffice365 = Information.FromMegabytes(149);
        private static readonly Information MaxAttachmentSizeGmail = Information.FromMegabytes(34);
        private static readonly Information MaxAttachmentSizeOutlook = Information.FromMegabytes(32);
        private static readonly Information MaxAttachmentSizeAOL = Information.FromMegabytes(24);

        private readonly string _defaultEmailSubject;
        private readonly IApplicationPaths _applicationPaths;
        private readonly TaskModel _taskModel;
        private readonly TelnoRenOnlineModel _onlineModel;
        private readonly MotionCatalyst.Settings.ISettingsModel _settingsModel;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IShareCollectAnalytics _shareCollectAnalytics;
        private readonly LessonVM _lessonVM;
        /// <summary>
        /// Each command field is created the first time its public property is read, then reused.
        /// </summary>
        private ReactiveCommand<Unit, Unit> _discardCommand;
        private string _filePath;
        private bool _isPlayChecked;
        private bool _isUploadToYouTubeStarted;
        private string _mediaPath;
        private ReactiveCommand<Unit, Unit> _saveCommand;
        private ReactiveCommand<Unit, Unit> _showEmailDialogCommand;
        private ReactiveCommand<Unit, Unit> _showOnlineUploadCommand;
        private ReactiveCommand<Unit, Unit> _showYoutubeDialogCommand;
        private readonly IEmailProviderFactory _emailProviderFactory;
        private readonly IMessageDialogService _messageDialogService;
        /// <summary>
        /// Only activeStudentService and taskModel are null-checked. collectAnalyticsFactory is
        /// used at once, and the Loc service must already be available for the default subject.
        /// </summary>
        public LessonPreviewDialogVM(IActiveStudentService activeStudentService, TelnoRenOnlineModel onlineModel, MotionCatalyst.Settings.ISettingsModel settingsModel, IApplicationPaths applicationPaths, LessonVM lessonVM, IMailSettingsVM mailSettingsVM, TaskModel taskModel, MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence.IUnitOfWork unitOfWork, IEmailProviderFactory emailProviderFactory, ICollectAnalyticsFactory collectAnalyticsFactory, IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            this._emailProviderFactory = emailProviderFactory;
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _onlineModel = onlineModel;
            _settingsModel = settingsModel;
            _applicationPaths = applicationPaths;
            _lessonVM = lessonVM;
            _taskModel = taskModel ?? throw new ArgumentNullException(nameof(taskModel));
            _activeStudentService.ActiveStudentChanged += WorkspaceActiveStudentChanged; // Unsubscribe in Dispose(bool)
            _shareCollectAnalytics = collectAnalyticsFactory.CreateForShare();
            _defaultEmailSubject = Loc.Service.GetFormattedString("Dialog.LessonPreview.LessonReady", TelnoRen.Installation.Info.ProductInformation.ProductName);

            // With no active student, the child dialogs start with an empty address until a
            // student change fills it in.
            string studentEmail = "";
            if (_activeStudentService.ActiveStudent != null)
                studentEmail = _activeStudentService.ActiveStudent.Email;

            EmailDialog = new QuickEmailVM(
                studentEmail,
                mailSettingsVM,
                settingsModel,
                unitOfWork,
                applicationPaths,
                _messageDialogService);
            EmailDialog.SendEmailEvent += EmailDialogOnSendEmailEvent;

            UploadToYouTubeDialog = new UploadToYouTubeDialogVM(activeStudentService, taskModel, settingsModel, emailProviderFactory, _shareCollectAnalytics, studentEmail);
            UploadToYouTubeDialog.UploadStarted += UploadToYouTubeDialogUploadStarted; // Unsubscribe in the dispose method if we ever dispose this object

            MediaPath = _lessonVM.VideoFilename; // Set after setting UploadToYouTubeDialog to trigger property change
        }

        public IQuickEmailVM EmailDialog { get; set; }

        /// <summary>
        /// Holds the destination chosen in Save. Assigning the same value raises no notification.
        /// </summary>
        public string Filepath
        {
            get => _filePath;
            set
            {
                if (_filePath == value)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _filePath, value);
            }
        }

        public bool IsPlayChecked
        {
            get => _isPlayChecked;
            set
            {
                if (_isPlayChecked == value)
                    return;

                _isPlayChecked = value;
                this.RaisePropertyChanged();
            }
        }

        public IUploadToYouTubeDialogVM UploadToYouTubeDialog { get; set; }
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The YouTube dialog's file is replaced on every assignment, even an unchanged one,
        /// because this runs before the equality check. A null value makes the FileInfo constructor
        /// throw.
        /// </summary>
        public string MediaPath
        {
            get => _mediaPath;
            set
            {
                UploadToYouTubeDialog.MediaPath = new FileInfo(value);

                if (_mediaPath == value)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _mediaPath, value);
            }
        }

        /// <summary>
        /// Opening the email dialog resets its subject to the default, so a subject edited during
        /// an earlier opening is replaced.
        /// </summary>
        public ICommand ShowEmailDialogCommand
        {
            get { return _showEmailDialogCommand ?? (_showEmailDialogCommand = ReactiveCommand.Create(HandleShowEmailDialogCommand)); }
        }

        public ICommand ShowYoutubeDialogCommand => _showYoutubeDialogCommand ?? (_showYoutubeDialogCommand = ReactiveCommand.Create(HandleShowYoutubeDialogCommand));

        public ICommand ShowOnlineUploadCommand => _showOnlineUploadCommand ?? (_showOnlineUploadCommand = ReactiveCommand.Create(HandleShowOnlineUploadCommand));

        /// <summary>
        /// These are raised synchronously, and the login checks that follow ShowOnlineLoginDialog
        /// and ShowYouTubeLoginDialog read the login state as soon as the handlers return.
        /// </summary>
        public event Action<IQuickEmailVM> ShowEmailDialog;
        public event Action<IUploadToYouTubeDialogVM> ShowYoutubeDialog;
        public event Action<IGoogleSettingsVM> ShowYouTubeLoginDialog;
        public event Action<IUploadToObvaNexDialogVM> ShowOnlineUploadDialog;
        public event Action<IObvaNexLoginDialogVM> ShowOnlineLoginDialog;
        public event Action CloseMediaFile;

        /// <summary>
        /// Set to true by the YouTube dialog's UploadStarted handler; this class never sets it back
        /// to false.
        /// </summary>
        public bool IsUploadToYouTubeStarted
        {
            get { return _isUploadToYouTubeStarted; }
            set { this.RaiseAndSetIfChanged(ref _isUploadToYouTubeStarted, value); }
        }

        #region Events
        public event Action PausePlayback;
        public event Action StartPlayback;
        #endregion Events

        /// <summary>
        /// Discard only closes the dialog; the media file at MediaPath is left as it is.
        /// </summary>
        public ICommand DiscardCommand => _discardCommand ??= ReactiveCommand.Create(Discard);

        private void Discard() => RaiseCloseDialog();

        public ICommand SaveCommand => _saveCommand ??= ReactiveCommand.Create(Save);

        /// <summary>
        /// Runs when the email child reports a send. The work is queued, so this returns before the
        /// mail goes out. Any failure while building the task is logged and shown as an error
        /// dialog, including an unlisted provider in the size check or a missing media file.
        /// </summary>
        private void EmailDialogOnSendEmailEvent()
        {
            try
            {
                if (IsAttachmentExceedingLimit())
                {
                    return;
                }

                string[] ccArray = null;
                if (!string.IsNullOrEmpty(EmailDialog.EmailCc))
                {
                    ccArray = EmailDialog.EmailCc.Split(new[] { ',', ';' });
                }

                // Fallback display name when no student is active.
                string recipientname = "Golfer";
                if (_activeStudentService.ActiveStudent != null)
                {
                    recipientname = _activeStudentService.ActiveStudent.FullName;
                }

                // The attachment is built directly from the preview file.
                Attachment attach = new System.Net.Mail.Attachment(MediaPath);

                // A null subject falls back to the default; the other fields are passed exactly as
                // the child dialog holds them.
                LessonMailTask task = new LessonMailTask(_emailProviderFactory, _settingsModel.General.FacilityName, recipientname, EmailDialog.EmailSubject ?? _defaultEmailSubject, EmailDialog.EmailBody, EmailDialog.EmailTo, ccArray, new List<Attachment>() { attach });
                task.TaskCompleted += (_, _) =>
                {
                    // The mail provider's enum name must also name a ShareCollectMethodEnum
                    // member, ignoring case. Otherwise Enum.Parse throws inside this completion
                    // handler, which runs outside the surrounding try.
                    var method = Enum.Parse<ShareCollectMethodEnum>(_settingsModel.Mail.MailProvider.ToString(), ignoreCase: true);
                    _shareCollectAnalytics.CollectMethodAsync(method);
                };

                // Hands the task to the task model to run; the completion handler above fires from
                // there.
                _taskModel.AddTask(task);
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "Failed");

                _messageDialogService.ShowErrorDialog("Error occurred", "An error occurred while trying to send the email.\n" + ex.Message);
            }
        }

        #region IDisposable
        /// <summary>
        /// Finalizer path: it passes false, which skips the handler removal, so the finalizer
        /// releases nothing.
        /// </summary>
        ~LessonPreviewDialogVM()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns true, after showing an error, when the media file is larger than the selected
        /// provider's limit. Custom is never limited.
        /// </summary>
        private bool IsAttachmentExceedingLimit()
        {
            if (_settingsModel.Mail.MailProvider == MailProvider.Custom)
                return false;

            // Any provider other than the four listed and Custom throws here. The caller's
            // catch-all logs it, reports an error and the email is not sent.
            Information maxAttachmentSize = _settingsModel.Mail.MailProvider switch
            {
                MailProvider.Office365 => MaxAttachmentSizeOffice365,
                MailProvider.Outlook => MaxAttachmentSizeOutlook,
                MailProvider.Gmail => MaxAttachmentSizeGmail,
                MailProvider.AOL => MaxAttachmentSizeAOL,
                _ => throw new ArgumentOutOfRangeException()
            };

            // The file length is read from disk at this point, so a missing file throws
            // FileNotFoundException into the caller's catch.
            return ShowDialogIfAttachmentTooBig(_settingsModel.Mail.MailProvider, maxAttachmentSize, new System.IO.FileInfo(MediaPath).Length, _messageDialogService);
        }

        /// <summary>
        /// Example: Gmail with a 35,000,000-byte file gives 35,000,000 &gt; 34,000,000. The error
        /// then names "35 MB for Gmail", because the message adds one to the limit's megabytes, the
        /// sizes are logged and true is returned. A file of exactly the limit passes.
        /// </summary>
        internal static bool ShowDialogIfAttachmentTooBig(MailProvider provider, Information maxAttachmentSize, long fileSize, IMessageDialogService messageDialogService)
        {
            if (fileSize > maxAttachmentSize.Bytes)
            {
                messageDialogService.ShowErrorDialog("Attachment is too big", $"File cannot be sent as an email attachment because the size exceeds email limit {maxAttachmentSize.Megabytes + 1} MB for {provider.ToString()}");

                Log.VM.Info($"The file is too large to email with {provider}. File size: {fileSize} bytes, limit: {maxAttachmentSize.Bytes} bytes.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// With managed true, both subscriptions made in the constructor are removed. EmailDialog's
        /// SendEmailEvent handler stays attached.
        /// </summary>
        public void Dispose(bool managed)
        {
            if (managed)
            {
                _activeStudentService.ActiveStudentChanged -= WorkspaceActiveStudentChanged;
                this.UploadToYouTubeDialog.UploadStarted -= UploadToYouTubeDialogUploadStarted;
            }
        }
        #endregion IDisposable

        /// <summary>
        /// Offers a login first if needed, then shows the upload dialog only if the user is logged
        /// in afterwards.
        /// </summary>
        private void HandleShowOnlineUploadCommand()
        {
            CloseMediaFile?.Invoke();

            if (!_onlineModel.LoginModel.IsLoggedIn)
            {
                try
                {
                    // The login view model is disposed as soon as the login handler returns.
                    using (var svm = new ObvaNexLoginVM(_settingsModel.General, _onlineModel))
                    {
                        ShowOnlineLoginDialog?.Invoke(svm);
                    }
                }
                catch (Exception ex)
                {
                    Log.VM.Error(ex, "Error showing Online login dialog.");

                    _messageDialogService.ShowErrorDialog("Failed to log in", $"Failed to log in to your Online account, please try again.");
                }
            }

            // This is rechecked rather than handled with an else, so a successful login in the
            // dialog above goes straight on to the upload dialog. A cancelled or failed login ends
            // the command here.
            if (_onlineModel.LoginModel.IsLoggedIn)
            {
                UploadToObvaNexDialogVM svm = new UploadToObvaNexDialogVM(_onlineModel, _lessonVM);
                ShowOnlineUploadDialog?.Invoke(svm);
            }
        }

        /// <summary>
        /// Builds the default save name from a localized template, filled with the student's full
        /// name or a localized placeholder.
        /// </summary>
        private string GetFileName()
        {
            string studentName = _activeStudentService.ActiveStudent?.FullName ?? Loc.Service.GetString("Dialog.LessonPreview.DefaultStudentName");

            return Loc.Service.GetFormattedString("Dialog.LessonPreview.FileName", studentName);
        }

        private void HandleShowEmailDialogCommand()
        {
            CloseMediaFile?.Invoke();
            EmailDialog.EmailSubject = _defaultEmailSubject;
            ShowEmailDialog?.Invoke(EmailDialog);
        }

        /// <summary>
        /// Login is checked before mail settings. The mail check only applies once a token exists,
        /// since the upload needs a valid mail account to continue.
        /// </summary>
        private void HandleShowYoutubeDialogCommand()
        {
            CloseMediaFile?.Invoke();

            if (!EnsureLoggedInToYouTube())
            {
                Log.VM.Warn("Failed to log in to YouTube.");

                _messageDialogService.ShowErrorDialog("Log in with YouTube first", $"Failed to log in to YouTube. Please try again.");

                return;
            }

            if (!String.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken) && !_settingsModel.Mail.IsValid)
            {
                _messageDialogService.ShowErrorDialog("E-Mail not configured", "Please configure a valid e-mail account in general settings in order to continue with the upload");

                return;
            }

            // Reached when the user cancelled the login: EnsureLoggedInToYouTube reports success
            // then, and the missing token ends the command silently.
            if (String.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
                return;

            ShowYoutubeDialog?.Invoke(UploadToYouTubeDialog);
        }

        /// <summary>
        /// Returns true when a token already exists, when the login dialog leaves one behind, or
        /// when the user cancelled the dialog. It returns false only when the dialog closed without
        /// cancelling and without a token.
        /// </summary>
        private bool EnsureLoggedInToYouTube()
        {
            // Ensure YouTube token
            if (!String.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
                return true;

            GoogleSettingsVM user = new GoogleSettingsVM(_settingsModel.General, _applicationPaths);
            // The event is invoked without a null check, so a view must subscribe before this
            // runs.
            ShowYouTubeLoginDialog.Invoke(user);
            if (user.UserCancelledDialog || !String.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
                return true;

            return false;
        }

        /// <summary>
        /// Asks through the messenger whether to open the folder that holds the saved file; the
        /// answer comes back through the callback.
        /// </summary>
        private void ShowLessonSavedNotification(string savedFilePath)
        {
             var openFolderMessageAction = new NotificationMessageAction<MessageBoxResult>(null, result =>
             {
                 try
                 {
                     // Only Yes opens the folder. The directory path goes to the Start extension
                     // from the process utilities.
                     if (result == MessageBoxResult.Yes)
                     {
                         string path = System.IO.Path.GetDirectoryName(savedFilePath);
                         path.Start();
                     }
                 }
                 catch (Exception ex)
                 {
                     // Failures here are reported through another messenger message rather than
                     // the message dialog service.
                     Log.VM.Error(ex, $"Error opening folder [{System.IO.Path.GetDirectoryName(savedFilePath)}].");

                     var message = new TelnoRenDialogMessage(
                         "Could not open folder",
                         $"Could not open directory: {System.IO.Path.GetDirectoryName(savedFilePath)}",
                         MessageBoxButton.OK,
                         TelnoRenDialogsEnum.OpenSettingsFolderError);

                     Messenger.Default.Send(message);
                 }
             });

            var saveResultAction = new TelnoRenQuestionDialogMessage(
                "Lesson Saved",
                "The lesson was successfully saved on your computer.\nDo you want to open the folder?",
                MessageBoxButton.YesNo,
                openFolderMessageAction);

            Messenger.Default.Send(saveResultAction);
        }

        /// <summary>
        /// Lets the user pick an .mp4 destination, starting in Documents with a name based on the
        /// student, then copies the preview file there.
        /// </summary>
        private void Save()
        {
            try
            {
                var sfd = new VistaSaveFileDialog
                {
                    DefaultExt = ".mp4",
                    Filter = "Mpeg 4 Video (.mp4)|*.mp4",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    FileName = GetFileName()
                };

                // The dialog is owned by the main window. A null or false result means the user
                // cancelled, and nothing is copied.
                bool? result = sfd.ShowDialog(System.Windows.Application.Current.MainWindow);

                if (result.HasValue && result.Value == true)
                {
                    Filepath = sfd.FileName;

                    if (!string.IsNullOrEmpty(Filepath))
                    {
                        // Overwrites any existing file at the chosen path. The saved notification
                        // is sent only after the copy succeeds.
                        File.Copy(MediaPath, Filepath, true);
                        ShowLessonSavedNotification(Filepath);
                    }
                }
            }
            catch (IOException ex)
            {
                // IO errors show their own message; any other exception shows a hint to try
                // another location instead.
                Log.VM.Error(ex, @"Unable to save lesson to location");

                _messageDialogService.ShowErrorDialog("Error occurred", "An error occurred while trying to save file.\n" + ex.Message);
            }
            catch (Exception x)
            {
                Log.VM.Error(x, "Unable to save lesson");

                _messageDialogService.ShowErrorDialog("Error occurred", "An error occurred while trying to save file.\nTry to save the file to another location");
            }
        }

        /// <summary>
        /// Runs on the YouTube dialog's UploadStarted event.
        /// </summary>
        private void UploadToYouTubeDialogUploadStarted()
        {
            IsUploadToYouTubeStarted = true;
        }

        /// <summary>
        /// Retargets the email and YouTube dialogs to the new student. The preview file and the
        /// email subject are left unchanged.
        /// </summary>
        private void WorkspaceActiveStudentChanged(Student student)
        {
            EmailDialog.EmailTo = student.Email;
            UploadToYouTubeDialog.Recipient = student.Email;
            UploadToYouTubeDialog.StudentName = student.FullName;
        }
    }
}
