/*
 * Backs a dialog about an email that could not be sent, holding the failed message, its error
 * text, the mail service and settings, and the active-student service. It offers retry,
 * save-to-file and cancel commands. Cancel takes the message out of the mail queue and closes the
 * dialog.
 */
using System;
using System.Windows.Input;
using MotionCatalyst.Settings.Program;
using Ookii.Dialogs.Wpf;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Services.Email;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel.Dialogs
{
    public sealed partial class EmailFailedDialogVM : ViewModelDialogBase, IEmailFailedDialogVM
    {
        private readonly MailService _mailService;
        private readonly MailSettings _mailSettings;
        private readonly MessageInformation _msg;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _retryCommand;
        private DelegateCommand _saveFileCommand;
        private readonly IActiveStudentService _activeStudentService;

        public EmailFailedDialogVM(MessageInformation msg, string errorMessage, MailService mailService, MailSettings mailSettings, IActiveStudentService activeStudentService)
        {
            _msg = msg;
            ErrorMessage = errorMessage;
            _mailService = mailService;
            _mailSettings = mailSettings;
            // Only the active-student service is checked for null; the other arguments are stored
            // as given.
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        }

        public string ErrorMessage { get; }

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public ICommand RetryCommand => _retryCommand ??= new DelegateCommand(Retry);
        public ICommand SaveFileCommand => _saveFileCommand ??= new DelegateCommand(SaveFile);
        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);

        private void Cancel()
        {
            // The message is taken out of the queue before the dialog closes.
            _mailService.RemoveFromMailQueue(_msg);
            RaiseCloseDialog();
        }

        private string GetFileName()
        {
            // With no active student the name becomes " - Lesson.mp4"; for "Ann Lee" it is "Ann
            // Lee - Lesson.mp4".
            return (_activeStudentService.ActiveStudent?.FullName ?? string.Empty) + " - Lesson.mp4";
        }
    }
}
