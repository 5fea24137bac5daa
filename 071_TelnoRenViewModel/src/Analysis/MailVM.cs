/*
 * Follows mails sent through MailService by handling its events. A message joins the active list
 * when sending starts and leaves it on completion or cancellation. A failure builds an
 * EmailFailedDialogVM and raises ShowMailFailedDialog. Each event also sets VisualState to a named
 * state string. When the work session ends with mails still active, a question is sent through the
 * messenger, and an OK answer cancels every active mail.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Services.Email;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using DynamicData;
using DynamicData.Binding;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Analysis;

public class MailVM : ReactiveObject, IMailVM
{
    public event Action ShowMailFailedDialog;

    /// <summary>
    /// The handlers write only to this SourceList. The bound collection reaches the UI after
    /// ObserveOn hands each change to the UI dispatcher, so ActiveMails can briefly lag behind it.
    /// </summary>
    private readonly SourceList<MessageInformation> _activeMails = new();
    private readonly IActiveStudentService _activeStudentService;
    private readonly Model.Interfaces.Platform.IMessageDialogService _messageDialogService;
    private readonly ReadOnlyObservableCollection<MessageInformation> _activeMailsCollection;
    private readonly DisposableGroup _cds = [];
    /// <summary>
    /// Assigned false in the constructor and nowhere else, so a failure always ends with
    /// VisualState set to "ShowDialog".
    /// </summary>
    private readonly bool _lessonDialogVisible;
    private readonly MailService _mailService;
    private readonly MailSettings _mailSettings;
    private readonly IWorkModel _workModel;
    private bool _isDisposed;
    private string _visualState;

    public MailVM(
        IWorkModel workModel,
        MailSettings mailSettings,
        MailService mailService,
        IActiveStudentService activeStudentService,
        ISchedulers schedulers,
        Model.Interfaces.Platform.IMessageDialogService messageDialogService)
    {
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _messageDialogService = messageDialogService;
        _mailSettings = mailSettings ?? throw new ArgumentNullException(nameof(mailSettings));
        _mailService = mailService ?? throw new ArgumentNullException(nameof(mailService));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));

        _mailService.MailCancelled += MailServiceMailCancelled;
        _mailService.MailFailed += MailServiceMailFailed;
        _mailService.SendMailCompleted += MailServiceSendMailCompleted;
        _mailService.SendingMail += MailServiceSendingMail;
        _workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
        // The subscription lives in _cds, so Dispose stops the binding before the SourceList
        // itself is disposed. After each change it raises ActiveMailsCount.
        _cds.Add(_activeMails
            .Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _activeMailsCollection)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(ActiveMailsCount))));

        _lessonDialogVisible = false;
   }

    public ReadOnlyObservableCollection<MessageInformation> ActiveMails => _activeMailsCollection;

    /// <summary>
    /// Raises a property change when the count changes, once the list change reaches the UI
    /// dispatcher.
    /// </summary>
    public int ActiveMailsCount => ActiveMails.Count;

    public IEmailFailedDialogVM EmailFailed { get; private set; }

    public string VisualState
    {
        get => _visualState;
        private set
        {
            if (_visualState == value)
                return;
            this.RaiseAndSetIfChanged(ref _visualState, value);
        }
    }

    public void CancelAll()
    {
        foreach (MessageInformation msg in ActiveMails)
        {
            MailService.Cancel(msg);
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // The binding is released first, so later disposal of _activeMails pushes nothing more
            // toward the UI dispatcher.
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
            // Set in finally, so even when cleanup throws, the object counts as disposed and a
            // second Dispose call returns at once.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Receives the answer to the session-ending question. Any answer other than OK leaves the
    /// pending mails running.
    /// </summary>
    private void CancelMailCallback(MessageBoxResult obj)
    {
        if (obj != MessageBoxResult.OK)
            return;

        foreach (MessageInformation msg in ActiveMails)
        {
            MailService.Cancel(msg);
        }
    }

    private void MailServiceMailCancelled(MessageInformation obj)
    {
        VisualState = "CloseMail";
        _ = _activeMails.Remove(obj);
    }

    private void MailServiceMailFailed(Exception exception, MessageInformation obj, MailError mailError)
    {
        VisualState = "SendMailFailed";
        if (!_lessonDialogVisible)
            VisualState = "ShowDialog";

        // EmailFailed has a private setter that raises no change notification. Views learn of the
        // new dialog VM through ShowMailFailedDialog, which is raised only after the assignment.
        EmailFailed = new EmailFailedDialogVM(obj, mailError.GetFormattedError(""), _mailService, _mailSettings, _activeStudentService, _messageDialogService);
        ShowMailFailedDialog?.Invoke();
    }

    private void MailServiceSendingMail(MessageInformation obj)
    {
        VisualState = "SendingMail";
        // Only the completed and cancelled handlers remove a message; the failure handler leaves
        // it in the list.
        _activeMails.Add(obj);
    }

    private void MailServiceSendMailCompleted(MessageInformation obj)
    {
        VisualState = "SendMailCompleted";
        _ = _activeMails.Remove(obj);
    }

    private void WorkspaceWorkSessionEnding()
    {
        VisualState = "CloseMail";
        // VisualState becomes "CloseMail" even with nothing pending. The count comes from the
        // dispatcher-bound collection.
        if (ActiveMails.Count <= 0)
            return;

        // The user's answer returns to CancelMailCallback through this action. The question goes
        // out on MVVM Light's default Messenger to whichever listener shows it.
        var msg = new NotificationMessageAction<MessageBoxResult>(string.Empty, CancelMailCallback);
        var questionMessage = new TelnoRenQuestionDialogMessage("Cancel pending mail", $"End session and cancel pending email(s)",
            MessageBoxButton.OKCancel, msg);
        Messenger.Default.Send(questionMessage);
    }
}
