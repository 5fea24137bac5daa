using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;
using TaskModel = TelnoRen.Model.Interfaces.ITask;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design-time tasks dialog; the same five random uploads appear in both the active and the
    /// finished lists.
    /// </summary>
    public sealed class TasksProgressDesignVM : ViewModelDialogBase, ITasksProgressVM
    {
        #region Properties
        /// <summary>
        /// Gets or sets the active uploads.
        /// </summary>
        /// <value>The active uploads.</value>
        public ReadOnlyObservableCollection<IUploadTaskVM> ActiveUploads { get; set; }

        /// <summary>
        /// Gets or sets the finished tasks.
        /// </summary>
        /// <value>The finished tasks.</value>
        public ReadOnlyObservableCollection<IUploadTaskVM> FinishedTasks { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TasksProgressDesignVM"/> has unresolved issues.
        /// </summary>
        /// <value><c>true</c> if has unresolved issues; otherwise, <c>false</c>.</value>
        public bool HasUnresolvedIssues { get; set; }
        public ReadOnlyObservableCollection<TaskModel> Tasks { get; set; }

        /// <summary>
        /// Gets or sets the time remaining.
        /// </summary>
        /// <value>The time remaining.</value>
        public string TimeRemaining { get; set; }

        /// <summary>
        /// Gets or sets the index of the selected tab.
        /// </summary>
        /// <value>The index of the selected tab.</value>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Gets or sets the remaining tasks.
        /// </summary>
        /// <value>The remaining tasks.</value>
        public int RemainingTasks { get; set; }

        /// <summary>
        /// Gets the remaining tasks tooltip.
        /// </summary>
        /// <value>The remaining tasks tooltip.</value>
        public string RemainingTasksTooltip => @"No tasks in progress";

        /// <summary>
        /// Gets or sets the current progress.
        /// </summary>
        /// <value>The current progress.</value>
        public int CurrentProgress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether requestAttention is true, if something is causing the window to
        /// want to attract attention, for the user to look at it.
        /// </summary>
        /// <value><c>true</c> if [request attention]; otherwise, <c>false</c>.</value>
        public bool RequestAttention { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether upload is occuring.
        /// </summary>
        /// <value><c>true</c> if [task active]; otherwise, <c>false</c>.</value>
        public bool UploadActive { get; set; }

        /// <summary>
        /// Gets the mail settings.
        /// </summary>
        /// <value>The mail settings.</value>
        public IMailSettingsVM MailSettings { get; set; }

        /// <summary>
        /// Gets the open mail settings command.
        /// </summary>
        /// <value>The open mail settings command.</value>
        public ICommand OpenMailSettingsCommand => null;

        /// <summary>
        /// Gets the google settings.
        /// </summary>
        /// <value>The google settings.</value>
        public IGoogleSettingsVM GoogleSettings { get; set; }

        /// <summary>
        /// Gets the open YouTube settings command.
        /// </summary>
        /// <value>The open YouTube settings command.</value>
        public ICommand OpenYouTubeSettingsCommand => null;

        /// <summary>
        /// Gets the show upload progress command.
        /// </summary>
        /// <value>The show upload progress command.</value>
        public ICommand ShowUploadProgressCommand { get; private set; }

        #endregion

        // ITasksProgressVM

        /// <summary>
        /// Gets a value indicating whether there are any remaining tasks.
        /// </summary>
        /// <value><c>true</c> if [any remaining tasks]; otherwise, <c>false</c>.</value>
        public bool AnyRemainingTasks => true;

        /// <summary>
        /// Gets a value indicating whether there is any time remaining.
        /// </summary>
        /// <value><c>true</c> if [any time remaining]; otherwise, <c>false</c>.</value>
        public bool AnyTimeRemaining => true;

        /// <summary>
        /// Indicates to model that it's okay to show a dialog before showing
        /// a mail settings dialog.
        /// </summary>
        public event Action<IMailSettingsVM> ShowMailSettingsDialog;

        /// <summary>
        /// Indicates to model that it's okay to show a dialog before showing
        /// a YouTube settings dialog.
        /// </summary>
        public event Action<IGoogleSettingsVM> ShowYouTubeSettingsDialog;

        /// <summary>
        /// Explicit implementation; it clears the flag but raises no change notification, so a
        /// bound view is not told.
        /// </summary>
        void ITasksProgressVM.RequestAttentionCompleted()
        {
            RequestAttention = false;
        }
        public void CancelAllTasks()
        {
        }

        public event Action<ITasksProgressVM> ShowTasksProgressDialog;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public TasksProgressDesignVM()
        {
            // Index 0 and 1 are normal states; index 2 and up are error texts.
            var statusCodes = new[]
            {
                @"Sending mail",
                @"Uploading YouTube lesson",
                @"Mail could not be sent because the computer could not connect to the internet. Please check that you have a working internet connection and try again.",
                @"Mail could not be sent because the connection was lost during transmission. Please check that you have a working internet connection and try again.",
                @"Mail could not be sent because an unknown error occured."
            };
            var tasksLocal = new ObservableCollection<TaskModel>();
            var uploadsLocal = new ObservableCollection<IUploadTaskVM>();
            var finishedLocal = new ObservableCollection<IUploadTaskVM>();

            // The read-only wrappers show the local collections live, so items added below appear
            // in them.
            Tasks = new ReadOnlyObservableCollection<TaskModel>(tasksLocal);
            ActiveUploads = new ReadOnlyObservableCollection<IUploadTaskVM>(uploadsLocal);
            FinishedTasks = new ReadOnlyObservableCollection<IUploadTaskVM>(finishedLocal);
            UploadActive = true;
            var random = new Random();
            for (var i = 0; i < 5; i++)
            {
                // Progress is 0 to 99, speed 0 to 399, remaining time 0 to 499 seconds; upper
                // bounds are exclusive.
                var p = random.Next(100);
                var speed = random.Next(400);
                var error = RandomBool();
                var timeSpan = TimeSpan.FromSeconds(random.Next(500));
                // Upper bounds are exclusive, so errors pick index 1 to 3 and the rest always pick
                // 0; with five texts, index 1 and the last one are never shown for an error.
                var statusMessage = error
                    ? statusCodes[random.Next(1, statusCodes.Length - 1)]
                    : statusCodes[random.Next(0, 1)];
                // CanCancel set here replaces the true set in the constructor.
                var uploadTask = new UploadTaskDesignVM(p, speed, @"Task #" + i.ToString(),
                    @"Recipient #" + i.ToString(), error,
                    statusMessage, timeSpan)
                {
                    CanCancel = RandomBool()
                };
                // The same instance is put in both lists, so a change to one row shows in both
                // tabs.
                uploadsLocal.Add(uploadTask);
                finishedLocal.Add(uploadTask);
            }

            MailSettings = new MailSettingsDesignVM();
            GoogleSettings = new OAuthLoginAndProfileInfoDesignVM();
        }

        private static bool RandomBool()
        {
            // Uses the one shared generator, unlike UploadTaskDesignVM, so calls in quick
            // succession still differ.
            return (RandomSeed.NextDouble() > 0.5);
        }

        #endregion Constructors
        public void Dispose()
        {
        }
        private static readonly Random RandomSeed = new Random();

    }
}
