/*
 * Collects the settings for a YouTube upload, validates the recipient for the view, and queues the
 * upload as a background task. Recipient and IsPrivate decide CanUpload. The three privacy flags
 * are folded into one VideoPrivacy value. Upload builds a YouTubeTask from the current property
 * values, adds it to the task model, raises UploadStarted and closes the dialog. Analytics are
 * collected when the task completes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.State;
using TelnoRen.Model.Tasks;
using TelnoRen.Utilities.YouTube;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed class UploadToYouTubeDialogVM : ViewModelDialogBase, IUploadToYouTubeDialogVM, IDataErrorInfo
    {
        private readonly TaskModel _tasksModel;
        private readonly ISettingsModel _settingsModel;
        private string _lessonName;
        private bool _isPublic;
        private string _recipient;
        private DelegateCommand _uploadCommand;
        private string _description;
        /// <summary>
        /// Unlisted is the privacy chosen by default.
        /// </summary>
        private bool _isUnlisted = true;
        private bool _isPrivate;
        private string _studentName;
        private bool _canUpload;
        private readonly IEmailProviderFactory _emailProviderFactory;
        private readonly IShareCollectAnalytics _shareCollectAnalytics;

        public UploadToYouTubeDialogVM(IActiveStudentService activeStudentService, TaskModel tasksModel, ISettingsModel settingsModel, IEmailProviderFactory emailProviderFactory, IShareCollectAnalytics shareCollectAnalytics, string email)
        {
            // Only activeStudentService and tasksModel are checked; the other dependencies are
            // stored as given.
            if (activeStudentService == null) throw new ArgumentNullException(nameof(activeStudentService));
            _tasksModel = tasksModel ?? throw new ArgumentNullException(nameof(tasksModel));
            _shareCollectAnalytics = shareCollectAnalytics;
            _settingsModel = settingsModel;
            _emailProviderFactory = emailProviderFactory;

            // With an active student, the default lesson name includes the student's full name.
            if (activeStudentService.ActiveStudent != null)
            {
                StudentName = activeStudentService.ActiveStudent.FullName;
                LessonName = $"{ProductInformation.ProductName} Lesson for {activeStudentService.ActiveStudent.FullName}";
            }
            else
            {
                LessonName = $"{ProductInformation.ProductName} lesson";
            }
            
            // Set through the property so that CanUpload is computed from the initial email.
            Recipient = email;
            
            if (activeStudentService.ActiveStudent != null)
            {
                StudentName = activeStudentService.ActiveStudent.FullName;
            }
        }

        public string LessonName
        {
            get => _lessonName;
            set => SetValue(ref _lessonName, value);
        }

        public string Recipient
        {
            get => _recipient;
            set
            {
                SetValue(ref _recipient, value);
                // Here only the recipient decides, so clearing it sets CanUpload to false even
                // while IsPrivate is true.
                CanUpload = !String.IsNullOrEmpty(_recipient);
            }
        }
        
        public bool IsPublic
        {
            get => _isPublic;
            set
            {
                if (_isPublic == value)    return;
                SetValue(ref _isPublic, value);
            }
        }

        public bool IsUnlisted
        {
            get => _isUnlisted;
            set
            {
                if (_isUnlisted == value) return;
                SetValue(ref _isUnlisted, value);
            }
        }

        public bool IsPrivate
        {
            get => _isPrivate;
            set
            {
                if (_isPrivate == value) return;
                SetValue(ref _isPrivate, value);
                // A private video needs no recipient, so CanUpload is true when either condition
                // holds.
                CanUpload = _isPrivate || !String.IsNullOrEmpty(_recipient);
            }
        }

        public string Description
        {
            get => _description;
            set => SetValue(ref _description, value);
        }

        public ICommand UploadCommand => _uploadCommand ?? ( _uploadCommand = new DelegateCommand(Upload));
        public bool IsUploading { get; private set; }
        public FileInfo MediaPath { get; set; }

        /// <summary>
        /// The flags are checked in the order private, unlisted, public, and the last true flag
        /// wins. For example, IsPrivate and IsUnlisted both true give UNLISTED, and no flag set
        /// gives PUBLIC.
        /// </summary>
        public YouTubeVideoPrivacy VideoPrivacy
        {
            get
            {
                int numBoolsChanged = 0;
                YouTubeVideoPrivacy privacy = YouTubeVideoPrivacy.PUBLIC;
                if (IsPrivate)
                {
                    privacy = YouTubeVideoPrivacy.PRIVATE;
                    ++numBoolsChanged ;
                }

                if (IsUnlisted)
                {
                    privacy = YouTubeVideoPrivacy.UNLISTED;
                    ++numBoolsChanged ;
                }

                if (IsPublic)
                {
                    privacy = YouTubeVideoPrivacy.PUBLIC;
                    ++numBoolsChanged ;
                }

                return privacy;
            }
        }

        public string StudentName
        {
            get => _studentName;
            set => SetValue(ref _studentName, value);
        }

        private void Upload()
        {
            try
            {
                string[] ytFriends = !_isPrivate ? Recipient.Split(new[] { ',', ';' }) : Array.Empty<string>();

                IsUploading = true;
                YouTubeTask ytTask =
                    new YouTubeTask(_emailProviderFactory, _settingsModel.General,
                        MediaPath, LessonName, StudentName, Description, ytFriends, VideoPrivacy);
                // Analytics are collected only when the task finishes, not when it is queued.
                ytTask.TaskCompleted += (_, _) =>
                {
                    _shareCollectAnalytics.CollectMethodAsync(ShareCollectMethodEnum.teacher_by_youtube);
                };
                _tasksModel.AddTask(ytTask);

                // Raised only after the task has been queued.
                UploadStarted?.Invoke();
            }
            catch (Exception e)
            {
                // Failures are logged only; the dialog closes below in either case.
                Log.General.Error(e);
            }

            RaiseCloseDialog();
        }

        public event Action UploadStarted;

        public bool CanUpload
        {
            get => _canUpload;
            set => SetValue(ref _canUpload, value);
        }

        /// <summary>
        /// IDataErrorInfo check for the view: an empty string means the column has no error, and
        /// only Recipient is validated.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Recipient))
                {
                    if (String.IsNullOrEmpty(Recipient))
                    {
                        return "Recipient is a required field";
                    }
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// No object-level error is reported.
        /// </summary>
        public string Error => String.Empty;
    }
}
