/*
 * Mirrors a mail service's sending progress for the UI. Service events add a message to a source
 * list when sending starts and remove it on completion or cancel, and that list is bound on the UI
 * dispatcher as ActiveMails. Each event also sets a VisualState string. A failure builds an
 * EmailFailedDialogVM and raises ShowMailFailedDialog. When the work session ends with mail still
 * pending, a question message goes through the messenger, and an OK answer cancels every active
 * mail.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Services.Email;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Settings.Program;

// ReSharper disable ExplicitCallerInfoArgument

namespace TelnoRen.ViewModel.Analysis;

public class MailVM : ViewModelBase, IMailVM
{
    #region Constructor and destructor

    private readonly IActiveStudentService _activeStudentService;
    private readonly bool _lessonDialogVisible;
    private readonly MailService _mailService;
    private readonly MailSettings _mailSettings;
    private readonly IWorkModel _workModel;

    /// <summary>
    /// Read-only view filled by Bind in the constructor; because it is updated through the UI
    /// dispatcher, it can briefly lag behind _activeMails.
    /// </summary>
    private readonly ReadOnlyObservableCollection<MessageInformation> _activeMailsCollection;

    private bool _isDisposed;
    private string _visualState;
    private readonly SourceList<MessageInformation> _activeMails = new();

    /// <summary>
    /// Holds the binding subscription to _activeMails; Dispose releases it before the source list
    /// itself.
    /// </summary>
    private readonly DisposableGroup _cds = new();

    public MailVM(IWorkModel workModel,
        MailSettings mailSettings,
        MailService mailService,
        IActiveStudentService activeStudentService,
        ISchedulers schedulers)
    {
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
        _mailService = mailService ?? throw new ArgumentNullException(nameof(mailService));
        _activeStudentService =
            activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));

        _mailService.MailCancelled += MailServiceMailCancelled;
        _mailService.MailFailed += MailServiceMailFailed;
        _mailService.SendMailCompleted += MailServiceSendMailCompleted;
        _mailService.SendingMail += MailServiceSendingMail;

        _workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;

        // ObserveOn before Bind makes the bound collection change on the UI dispatcher even when
        // service events arrive on another thread.
        _cds.Add(_activeMails.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _activeMailsCollection)
            .Subscribe());

        // With this fixed at false, MailServiceMailFailed always ends with VisualState
        // "ShowDialog", overwriting "SendMailFailed".
        _lessonDialogVisible = false;
    }

    #endregion

    public event Action ShowMailFailedDialog;

    public ReadOnlyObservableCollection<MessageInformation> ActiveMails => _activeMailsCollection;

    public int ActiveMailsCount => ActiveMails.Count;

    public EmailFailedDialogVM EmailFailed { get; private set; }

    public string VisualState
    {
        get => _visualState;
        private set
        {
            // Setting the same state again, for example two SendingMail events in a row, returns
            // here without calling SetValue.
            if (_visualState == value)
            {
                return;
            }

            SetValue(ref _visualState, value);
        }
    }

    /// <summary>
    /// Enumerates the bound view, so a message whose add has not yet reached the dispatcher is not
    /// cancelled by this call.
    /// </summary>
    public void CancelAll()
    {
        foreach (var active in ActiveMails)
        {
            MailService.Cancel(active);
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the instance disposed even if an unsubscribe throws, so a second
        // Dispose call returns at once.
        try
        {
            _cds.Dispose();

            _mailService.MailCancelled -= MailServiceMailCancelled;
            _mailService.MailFailed -= MailServiceMailFailed;
            _mailService.SendMailCompleted -= MailServiceSendMailCompleted;
            _mailService.SendingMail -= MailServiceSendingMail;

            _workModel.WorkSessionEnding -= WorkspaceWorkSessionEnding;

            _activeMails.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Result handler for the session-end question; only OK cancels the pending mails, any other
    /// answer leaves them sending.
    /// </summary>
    private void CancelMailCallback(MessageBoxResult obj)
    {
        if (obj == MessageBoxResult.OK)
        {
            foreach (var active in ActiveMails)
            {
                MailService.Cancel(active);
            }
        }
    }

    private void MailServiceMailCancelled(MessageInformation msg)
    {
        VisualState = "CloseMail";

        _activeMails.Remove(msg);
    }

    private void MailServiceMailFailed(Exception e, MessageInformation msg, MailError mailError)
    {
        VisualState = "SendMailFailed";
        if (!_lessonDialogVisible)
        {
            VisualState = "ShowDialog";
        }

        // Each failure replaces EmailFailed with a new dialog VM for the failed message before
        // subscribers are told to show it.
        EmailFailed = new EmailFailedDialogVM(msg,
            mailError.GetFormattedError(), _mailService, _mailSettings, _activeStudentService);

        ShowMailFailedDialog?.Invoke();
    }

    private void MailServiceSendingMail(MessageInformation msg)
    {
        VisualState = "SendingMail";
        _activeMails.Add(msg);
    }

    private void MailServiceSendMailCompleted(MessageInformation msg)
    {
        VisualState = "SendMailCompleted";
        _activeMails.Remove(msg);
    }

    /// <summary>
    /// "CloseMail" is set even when nothing is pending; the question is only sent when at least one
    /// mail is still active.
    /// </summary>
    private void WorkspaceWorkSessionEnding()
    {
        VisualState = "CloseMail";

        if (ActiveMails.Count <= 0)
        {
            return;
        }

        // Wraps CancelMailCallback so whoever handles the dialog message can pass the chosen
        // MessageBoxResult back.
        var callback = new NotificationMessageAction<MessageBoxResult>(string.Empty, CancelMailCallback);

        var message = new TelnoRenQuestionDialogMessage(
            "Cancel pending mail",
            "End session and cancel pending email(s)",
            MessageBoxButton.OKCancel,
            callback);

        Messenger.Default.Send(message);
    }
}
