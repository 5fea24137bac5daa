/*
 * Backs the lesson preview dialog, which offers four things to do with a recorded lesson video:
 * save a copy to disk, email it as an attachment, upload it to YouTube, or upload it to the online
 * service. The constructor builds the email and YouTube child view models once, prefilled from the
 * active student, and keeps them in step as the active student changes. Each share command first
 * raises CloseMediaFile so the view can release the video, then raises an event that the view
 * answers by showing the child dialog. Email sending is queued on the task model and checked
 * against a per-provider attachment size limit first. Dispose detaches the handlers that were
 * attached in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Reactive.Disposables;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using Ookii.Dialogs.Wpf;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Online;
using TelnoRen.Model.State;
using TelnoRen.Model.Tasks;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Processes;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Library;
using UnitsNet;
using Attachment = System.Net.Mail.Attachment;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class LessonPreviewDialogVM :
        ViewModelDialogBase, ILessonPreviewDialogVM
    {
        /// <summary>
        /// Built once from the product name and reused both as the subject shown each time the
        /// email dialog opens and as the fallback when the user clears it.
        /// </summary>
        private readonly string _defaultEmailSubject;
        private readonly TelnoRen.ViewModel.Library.LessonVM _lessonVM;
        private readonly IEmailProviderFactory _emailProviderFactory;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IApplicationPaths _applicationPaths;
        private readonly IShareCollectAnalytics _shareCollectAnalytics;
        private readonly TaskModel _taskModel;
        private readonly ISettingsModel _settingsModel;
        private readonly TelnoRenOnlineModel _onlineModel;

        private DelegateCommand _discardCommand;
        private string _filePath;
        private bool _isPlayChecked;
        private bool _isUploadToYouTubeStarted;
        private string _mediaPath;
        private DelegateCommand _saveCommand;
        private DelegateCommand _showEmailDialogCommand;

        private DelegateCommand _showOnlineUploadCommand;
        private DelegateCommand _showYoutubeDialogCommand;

        public LessonPreviewDialogVM(
            IActiveStudentService activeStudentService,
            TelnoRenOnlineModel onlineModel,
            ISettingsModel settingsModel,
            IApplicationPaths applicationPaths,
            LessonVM lessonVM,
            IMailSettingsVM mailSettingsVM,
            TaskModel taskModel,
            IDbRepository repository,
            IEmailProviderFactory emailProviderFactory,
            ICollectAnalyticsFactory collectAnalyticsFactory)
        {
            _emailProviderFactory = emailProviderFactory;
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _onlineModel = onlineModel;
            _settingsModel = settingsModel;
            _applicationPaths = applicationPaths;
            _lessonVM = lessonVM;
            _taskModel = taskModel ?? throw new ArgumentNullException(nameof(taskModel));
            // This handler is removed in Dispose(true); without disposal the service keeps this
            // instance alive and keeps updating its child dialogs.
            _activeStudentService.ActiveStudentChanged += WorkspaceActiveStudentChanged;
            _shareCollectAnalytics = collectAnalyticsFactory.CreateForShare();
            _defaultEmailSubject = "Your " + ProductInformation.ProductName + " video lesson";
            // Stays empty when no student is active, so both child dialogs start with a blank
            // recipient.
            var defaultEmailTo = "";
            if (_activeStudentService.ActiveStudent != null)
            {
                defaultEmailTo = _activeStudentService.ActiveStudent.Email;
            }
            EmailDialog = new QuickEmailVM(defaultEmailTo, mailSettingsVM, settingsModel, repository, applicationPaths);
            EmailDialog.SendEmailEvent += EmailDialogOnSendEmailEvent;
            // The YouTube dialog gets the share analytics collector created just above, so it
            // reports through the same instance as the email path.
            UploadToYouTubeDialog = new UploadToYouTubeDialogVM(activeStudentService, taskModel, settingsModel, emailProviderFactory, _shareCollectAnalytics, defaultEmailTo);
            UploadToYouTubeDialog.UploadStarted += UploadToYouTubeDialogUploadStarted;
            // Assigned through the property rather than the field so the setter also hands the
            // file to the YouTube dialog; this needs UploadToYouTubeDialog, so it has to stay
            // after that dialog is created.
            MediaPath = _lessonVM.VideoFilename;
        }

        public IQuickEmailVM EmailDialog { get; set; }

        public string Filepath
        {
            get => _filePath;
            set
            {
                if (_filePath == value)
                {
                    return;
                }
                SetValue(ref _filePath, value);
            }
        }

        public bool IsPlayChecked
        {
            get => _isPlayChecked;
            set
            {
                if (_isPlayChecked == value)
                {
                    return;
                }
                _isPlayChecked = value;
                RaisePropertyChanged();
            }
        }

        public IUploadToYouTubeDialogVM UploadToYouTubeDialog { get; set; }

        public void Dispose()
        {
            Dispose(@managed: true);
        }

        /// <summary>
        /// The video being previewed; the same path is used as the email attachment and as the
        /// source for Save.
        /// </summary>
        public string MediaPath
        {
            get => _mediaPath;
            set
            {
                // Runs before the equality check, so the YouTube dialog gets a fresh FileInfo even
                // when the path is unchanged; new FileInfo throws on a null or empty value.
                UploadToYouTubeDialog.MediaPath = new FileInfo(value);
                if (_mediaPath == value)
                {
                    return;
                }
                SetValue(ref _mediaPath, value);
            }
        }

        public ICommand ShowEmailDialogCommand => _showEmailDialogCommand ??= new DelegateCommand(HandleShowEmailDialogCommand);

        public ICommand ShowYoutubeDialogCommand => _showYoutubeDialogCommand ??= new DelegateCommand(HandleShowYoutubeDialogCommand);

        public ICommand ShowOnlineUploadCommand => _showOnlineUploadCommand ??= new DelegateCommand(HandleShowOnlineUploadCommand);

        public event Action<IQuickEmailVM> ShowEmailDialog;

        public event Action<IUploadToYouTubeDialogVM> ShowYoutubeDialog;

        public event Action<IGoogleSettingsVM> ShowYouTubeLoginDialog;

        public event Action<IUploadToObvaNexDialogVM> ShowOnlineUploadDialog;

        public event Action<IObvaNexLoginDialogVM> ShowOnlineLoginDialog;

        public event Action CloseMediaFile;

        public bool IsUploadToYouTubeStarted
        {
            get => _isUploadToYouTubeStarted;
            set => SetValue(ref _isUploadToYouTubeStarted, value);
        }

        public event Action PausePlayback;

        public event Action StartPlayback;


        public ICommand DiscardCommand => _discardCommand ??= new DelegateCommand(Discard);

        private void Discard()
        {
            RaiseCloseDialog();
        }

        public ICommand SaveCommand => _saveCommand ??= new DelegateCommand(Save);

        /// <summary>
        /// Raised by the email dialog when the user sends. The message is not sent here: a
        /// LessonMailTask is built and queued on the task model. Any failure while building it,
        /// including an oversized-file check that throws, is logged and not shown to the user.
        /// </summary>
        private void EmailDialogOnSendEmailEvent()
        {
            try
            {
                if (IsAttachmentExceedingLimit())
                {
                    return;
                }

                string[] ccList = null;
                if (!string.IsNullOrEmpty(EmailDialog.EmailCc))
                {
                    ccList = EmailDialog.EmailCc.Split([',', ';']);
                }
                // Fallback recipient name when no student is active; GetFileName uses the same
                // word.
                string name = "Golfer";

                if (_activeStudentService.ActiveStudent != null)
                {
                    name = _activeStudentService.ActiveStudent.FullName;
                }


                // Reads from MediaPath, the same file whose size IsAttachmentExceedingLimit just
                // checked.
                var attachment = new Attachment(MediaPath);
                var emailTask = new LessonMailTask(_emailProviderFactory, 
                    _settingsModel.General.FacilityName,
                    name, 
                    EmailDialog.EmailSubject ?? _defaultEmailSubject, EmailDialog.EmailBody,
                                                   EmailDialog.EmailTo,
                                                 ccList, 
                                                   new List<Attachment>
                {
                    attachment
                });
                // Runs later, when the task completes, so the surrounding try/catch does not cover
                // it. The configured mail provider's name is mapped to a ShareCollectMethodEnum
                // member with the same name, ignoring case; Enum.Parse throws if no member has
                // that name.
                emailTask.TaskCompleted += (_, _) =>
                {
                    var shareCollectMethod =
                        Enum.Parse<ShareCollectMethodEnum>(_settingsModel.Mail.MailProvider.ToString(),
                            ignoreCase: true);
                    _shareCollectAnalytics.CollectMethodAsync(shareCollectMethod);
                };

                _taskModel.AddTask(emailTask);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed");
            }
        }

        /// <summary>
        /// Per-provider attachment ceilings used by IsAttachmentExceedingLimit; Custom providers
        /// have no entry and are never limited.
        /// </summary>
        static readonly Information MaxAttachmentSizeOffice365 = Information.FromMegabytes(149.0);
        static readonly Information MaxAttachmentSizeGmail = Information.FromMegabytes(34.0);
        static readonly Information MaxAttachmentSizeOutlook = Information.FromMegabytes(32.0);
        static readonly Information MaxAttachmentSizeAOL = Information.FromMegabytes(24.0);


        /// <summary>
        /// The finalizer passes false, so it detaches nothing; handlers are removed only through an
        /// explicit Dispose().
        /// </summary>
        ~LessonPreviewDialogVM()
        {
            Dispose(@managed: false);
        }

        /// <summary>
        /// Returns true, after showing an error dialog and logging, when the media file is larger
        /// than the limit for the configured provider. A file exactly at the limit passes. An
        /// unlisted provider value throws ArgumentOutOfRangeException, and a missing file throws
        /// from FileInfo.Length; the sender catches and logs both.
        /// </summary>
        private bool IsAttachmentExceedingLimit()
        {
            Information maxAttachmentSize;
            switch (_settingsModel.Mail.MailProvider)
            {
                case MailProvider.Office365:
                    maxAttachmentSize = MaxAttachmentSizeOffice365;
                    break;
                case MailProvider.Outlook:
                    maxAttachmentSize = MaxAttachmentSizeOutlook;
                    break;
                case MailProvider.Gmail:
                    maxAttachmentSize = MaxAttachmentSizeGmail;
                    break;
                case MailProvider.Aol:
                    maxAttachmentSize = MaxAttachmentSizeAOL;
                    break;
                case MailProvider.Custom:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            var fileInfo = new FileInfo(MediaPath);
            if (fileInfo.Length <= maxAttachmentSize.Bytes)
            {
                return false;
            }

            // The text shows the limit plus one, so with Gmail configured it reads "35 MB".
            MessageDialog.Current.ShowErrorDialog("Attachment is too big",
                "File cannot be sent as an email attachment because the size exceeds email limit " +
                (maxAttachmentSize.Megabytes + 1) + " MB for " +
                 _settingsModel.Mail.MailProvider);
            Log.VM.Error("File size was to large to be sent as an email for " +
                         _settingsModel.Mail.MailProvider +
                         " mail provider. File size: " + fileInfo.Length + " Max size: " + maxAttachmentSize.Bytes); 

            return true;
        }

        /// <summary>
        /// Only the managed path does anything: it removes the two handlers attached in the
        /// constructor.
        /// </summary>
        public void Dispose(bool @managed)
        {
            if (@managed)
            {
                _activeStudentService.ActiveStudentChanged -= WorkspaceActiveStudentChanged;
                UploadToYouTubeDialog.UploadStarted -= UploadToYouTubeDialogUploadStarted;
            }
        }

        /// <summary>
        /// If the user is not logged in, the login dialog is shown first, and login is checked
        /// again afterwards. The upload dialog opens only if that second check passes, so a
        /// cancelled or failed login simply ends the command.
        /// </summary>
        private void HandleShowOnlineUploadCommand()
        {
            CloseMediaFile?.Invoke();

            if (!_onlineModel.LoginModel.IsLoggedIn)
            {
                //Don't pass on the username of license key even if we have it
                //We don't want to create random accounts.
                try
                {
                    // Disposed when the try block ends, right after the event returns, so the
                    // handler has to finish showing the login dialog before it returns.
                    using var obvaNexLoginDialogVM = new ObvaNexLoginVM(
                        _settingsModel.General
                        , _onlineModel);
                    ShowOnlineLoginDialog?.Invoke(obvaNexLoginDialogVM);
                    
                }
                catch (Exception e)
                {
                    Log.VM.Error(e, "Error showing Online login dialog.");
                    MessageDialog.Current.ShowErrorDialog("Failed to log in", "Failed to log in to your Online account, please try again.");
                }

               
            }

            if (_onlineModel.LoginModel.IsLoggedIn)
            {
                var obvaNexUploadVM = new UploadToObvaNexDialogVM(_onlineModel, _lessonVM);
                ShowOnlineUploadDialog?.Invoke(obvaNexUploadVM);
            }
        }

        private string GetFileName()
        {
            // With no active student this gives "Golfer - Lesson.mp4".
            return (_activeStudentService.ActiveStudent != null ? _activeStudentService.ActiveStudent.FullName : "Golfer") + " - Lesson.mp4";
        }

        private void HandleShowEmailDialogCommand()
        {
            CloseMediaFile?.Invoke();
            // Resets the subject each time the dialog opens, discarding an earlier edit.
            EmailDialog.EmailSubject = _defaultEmailSubject; 
            ShowEmailDialog?.Invoke(EmailDialog);
        }

        private void HandleShowYoutubeDialogCommand()
        {
            CloseMediaFile?.Invoke();

            // A false result means the login dialog closed without a token and without the user
            // cancelling; a cancelled login returns true and is handled by the token check below.
            if (!EnsureLoggedInToYouTube())
            {
                Log.VM.Warn("Failed to log in to YouTube.");
                MessageDialog.Current.ShowErrorDialog("Log in with YouTube first", "Failed to log in to YouTube. Please try again.");
                return;
            }

            // A YouTube token alone is not enough: the upload flow also needs valid mail settings,
            // so it stops here with an error when they are not configured.
            if (!string.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken) && !_settingsModel.Mail.IsValid)
            {
                MessageDialog.Current.ShowErrorDialog("E-Mail not configured", "Please configure a valid e-mail account in general settings in order to continue with the upload");
                return;
            }

            // Reached with an empty token only after the user cancelled the login dialog, so the
            // command ends without a message.
            if (string.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
            {
                return;
            }

            ShowYoutubeDialog?.Invoke(UploadToYouTubeDialog);
        }

        /// <summary>
        /// Returns true at once if an access token is stored. Otherwise it raises
        /// ShowYouTubeLoginDialog and reads the view model's state as soon as the call returns, so
        /// the handler must show the dialog modally. Cancelling also counts as success here.
        /// </summary>
        private bool EnsureLoggedInToYouTube()
        {
            if (!string.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
            {
                //We have no need to log in again, return true.
                return true;
            }
            GoogleSettingsVM googleSettingsVM = new GoogleSettingsVM(_settingsModel.General, _applicationPaths);
            ShowYouTubeLoginDialog(googleSettingsVM);

            if (googleSettingsVM.UserCancelledDialog || !string.IsNullOrWhiteSpace(_settingsModel.General.YouTubeAccessToken))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Sends a Yes/No question through the MVVM Light messenger. The message carries a callback
        /// that opens the containing folder on Yes; if opening fails, it logs the error and sends a
        /// separate OK-only error dialog message.
        /// </summary>
        private void ShowLessonSavedNotification(string savedFilePath)
        {
            // ReSharper disable once UnusedParameter.Local
            var notification = new NotificationMessageAction<MessageBoxResult>(null,
                (result) =>
                {
                    try
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            Path.GetDirectoryName(savedFilePath).Start("");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.VM.Error(e, $"Error opening folder [{Path.GetDirectoryName(savedFilePath)}].");
                        var telnoRenDialogMessage = new TelnoRenDialogMessage("Could not open folder",
                            "Could not open directory: " + Path.GetDirectoryName(savedFilePath),
                            MessageBoxButton.OK,
                            TelnoRenDialogsEnum.SAVELESSON);
                        Messenger.Default.Send(telnoRenDialogMessage);
                    }
                });
            var message = new TelnoRenQuestionDialogMessage("Lesson Saved", "The lesson was successfully saved on your computer.\nDo you want to open the folder?",
               MessageBoxButton.YesNo, notification);
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Copies the preview video to a user-chosen .mp4, overwriting an existing file of that
        /// name. The dialog suggests the Documents folder and a name from GetFileName. Cancelling
        /// or an empty file name does nothing. IOException shows its own message; any other
        /// exception shows generic advice to pick another location.
        /// </summary>
        private void Save()
        {
            try
            {
                VistaSaveFileDialog vistaSaveFileDialog = new VistaSaveFileDialog
                {
                    DefaultExt = ".mp4",
                    Filter = "Mpeg 4 Video (.mp4)|*.mp4",
                    InitialDirectory =
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    FileName = GetFileName(),
                };
                var result = vistaSaveFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow);
                if (result.HasValue && result.Value)
                {
                    // Stored in Filepath before copying, so the property keeps the chosen path
                    // even if File.Copy then fails.
                    Filepath = vistaSaveFileDialog.FileName;
                    if (!string.IsNullOrEmpty(Filepath))
                    {
                        File.Copy(MediaPath, Filepath, overwrite: true);
                        ShowLessonSavedNotification(Filepath);
                    }
                }
            }
            catch (IOException e)
            {

                Log.VM.Error(e, "Unable to save lesson to location");
                MessageDialog.Current.ShowErrorDialog("Error occurred",
                    "An error occurred while trying to save file.\n" + e.Message);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Unable to save lesson");
                MessageDialog.Current.ShowErrorDialog("Error occurred",
                    "An error occurred while trying to save file.\nTry to save the file to another location");
            }
        }

        /// <summary>
        /// Lets the view react once the YouTube dialog reports that an upload began; nothing in
        /// this class resets the flag.
        /// </summary>
        private void UploadToYouTubeDialogUploadStarted()
        {
            IsUploadToYouTubeStarted = true;
        }

        /// <summary>
        /// Overwrites the recipient and student name in both child dialogs with the new student's
        /// details, replacing anything the user typed.
        /// </summary>
        private void WorkspaceActiveStudentChanged(IStudentInfo student)
        {
            EmailDialog.EmailTo = student.Email;
            UploadToYouTubeDialog.Recipient = student.Email;
            UploadToYouTubeDialog.StudentName = student.FullName;
        }
    }
}
