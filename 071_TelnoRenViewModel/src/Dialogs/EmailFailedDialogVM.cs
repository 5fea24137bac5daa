namespace TelnoRen.ViewModel.Dialogs;

using System;
using System.Reactive;
using System.Windows.Input;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Services.Email;
using TelnoRen.ViewModel.Interfaces;

using Autofac;

using ReactiveUI;

using MelraLin.WpfFramework.VM;

using MotionCatalyst.Settings.Program;

public sealed partial class EmailFailedDialogVM : ViewModelDialogBase, IEmailFailedDialogVM
{

	private readonly MailService _mailService;
	private readonly MailSettings? _mailSettings;
	private readonly MessageInformation _msg;
	private ReactiveCommand<Unit, Unit> _cancelCommand;
	private ReactiveCommand<Unit, Unit> _retryCommand;
	private ReactiveCommand<Unit, Unit> _saveFileCommand;
	private readonly IActiveStudentService _activeStudentService;
	private readonly IMessageDialogService _messageDialogService;

	/// <summary>
	/// Only activeStudentService is null-checked here. The other dependencies are stored as given.
	/// </summary>
	public EmailFailedDialogVM(
	MessageInformation msg,
	string errorMessage,
	MailService mailService,
	MailSettings? mailSettings,
	IActiveStudentService activeStudentService,
	IMessageDialogService messageDialogService
	)
	{
		_messageDialogService = messageDialogService;
		_msg = msg;
		ErrorMessage = errorMessage;
		_mailService = mailService;
		_mailSettings = mailSettings;

		// Store a reference to active student service so that we can get student's email address later
		// FYI You should *always* have an ActiveStudent at this point because if a student wasn't active,
		// then we wouldn't have been able to capture a Screenshot from ActiveSession.
		// Moreover, screenshots cannot be sent unless VM is open from report designer UI,
		// so you can't get this far with no active student.
		_activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
	}

	public string ErrorMessage { get; }

	#region command: Retry
	/// <summary>
	/// The command is created on first access and then reused, so the bound view always gets the
	/// same instance.
	/// </summary>
	public ICommand RetryCommand => _retryCommand ??= ReactiveCommand.Create(Retry);
	#endregion

	#region command: SaveFile
	public ICommand SaveFileCommand => _saveFileCommand ??= ReactiveCommand.Create(SaveFile);
	#endregion

	#region command: Cancel

	/// <summary>
	/// Cancel abandons the failed message entirely rather than leaving it queued for a later
	/// attempt.
	/// </summary>
	public ICommand CancelCommand => _cancelCommand ??= ReactiveCommand.Create(Cancel);

	private void Cancel()
	{
		// The message leaves the mail queue before the dialog closes, so it will not be resent
		// after cancelling.
		_mailService.RemoveFromMailQueue(_msg);
		RaiseCloseDialog();
	}

	#endregion

	private string GetFileName()
	{
		// The name is built from the localized subject format. If no student is active, a null
		// full name is passed to the formatter.
		return Loc.Service.GetFormattedString("Dialog.Email.SubjectWithStudentName", _activeStudentService.ActiveStudent?.FullName);
	}
}
