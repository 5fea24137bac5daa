/*
 * Drives a quick email form with To, Cc, subject and body fields, a required-To validation rule
 * and a list of address suggestions. Construction starts two loads together: the last used To and
 * Cc addresses from a file, and the sorted emails of all students from the database. Sending
 * normalizes the address lists and starts saving them back to the file. If the mail settings are
 * incomplete, it raises ShowEmailSettings and checks them again. Only when the settings pass does
 * it raise SendEmailEvent, wait for the save and close the dialog.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.Utils;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class QuickEmailVM : ViewModelDialogBase, IQuickEmailVM, IDialogVM, IDataErrorInfo
{
	private readonly IMailSettingsVM _mailSettingsVM;

	private readonly ISettingsModel _settingsModel;

	private readonly IUnitOfWork _unitOfWork;

	private readonly IApplicationPaths _applicationPaths;

	private ICommand? _cancelCommand;

	private string? _emailBody;

	private string? _emailCc;

	private string? _emailSubject;

	private string? _emailTo;

	private ReactiveCommand<Unit, Unit>? _sendCommand;

	private readonly IMessageDialogService _messageDialogService;

	public ObservableCollection<EmailSuggestionVM> EmailSuggestions { get; private set; } = [];

	

	/// <summary>
	/// This is IDataErrorInfo validation. Only the "Email" column has a rule, which fails when the
	/// To address is null or empty; an empty string means no error.
	/// </summary>
	public string this[string columnName]
	{
		get
		{
			if (columnName == "Email" && string.IsNullOrEmpty(_emailTo))
			{
				return Loc.Service.GetString("Validation.Email.ToRequired");
			}
			return string.Empty;
		}
	}

	public event Action SendEmailEvent = () => { };

	public string? EmailTo
	{
		get
		{
			return _emailTo;
		}
		set
		{
			_ = this.RaiseAndSetIfChanged(ref _emailTo, value);
		}
	}

	public string? EmailSubject
	{
		get
		{
			return _emailSubject;
		}
		set
		{
			if (value == _emailSubject)
			{
				return;
			}

			_ = this.RaiseAndSetIfChanged(ref _emailSubject, value);
		}
	}

	public string? EmailBody
	{
		get
		{
			return _emailBody;
		}
		set
		{
			if (value == _emailBody)
			{
				return;
			}

			_ = this.RaiseAndSetIfChanged(ref _emailBody, value);
		}
	}

	public string? EmailCc
	{
		get
		{
			return _emailCc;
		}
		set
		{
			if (_emailCc == value)
			{
				return;
			}

			_ = this.RaiseAndSetIfChanged(ref _emailCc, value);
		}
	}

	/// <summary>
	/// This property is write-only. Each assignment reorders EmailSuggestions so that entries
	/// matching the query come first.
	/// </summary>
	public string SuggestionQuery
	{
		set
		{
			MoveMatchingEmailsToTop(value);
		}
	}

	public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = ReactiveUI.ReactiveCommand.Create(base.RaiseCloseDialog));

	public ICommand SendCommand
	{
		get
		{
			if (_sendCommand != null)
			{
				return _sendCommand;
			}

			// The error dialog is shown and then the exception is rethrown, so it still reaches
			// the command's ThrownExceptions stream.
			return _sendCommand = ReactiveUI.ReactiveCommand.CreateFromTask(async () =>
			{
				try
				{
					await SendEmailAsync();
				}
				catch (Exception) { 
					_messageDialogService.ShowErrorDialog("Unknown error", "Failed to send email.");
					throw;
				}
			});
		}
	}

	public string Error
	{
		get { return ""; }
	}

	public event Action<IMailSettingsVM?>? ShowEmailSettings;

	public QuickEmailVM(string emailTo, IMailSettingsVM mailSettingsVM, ISettingsModel settingsModel, IUnitOfWork unitOfWork, IApplicationPaths applicationPaths, IMessageDialogService messageDialogService)
	{
		_messageDialogService = messageDialogService;
		_mailSettingsVM = mailSettingsVM ?? throw new ArgumentNullException("mailSettingsVM");
		_unitOfWork = unitOfWork ?? throw new ArgumentNullException("unitOfWork");
		_applicationPaths = applicationPaths ?? throw new ArgumentNullException("applicationPaths");
		_settingsModel = settingsModel ?? throw new ArgumentNullException("settingsModel");
		EmailTo = emailTo;
		// Loading starts from the constructor without being awaited, so EmailCc, and EmailTo when
		// empty, can be replaced by saved values after construction.
		TaskUtils.RethrowExceptions(InitAsync());
	}

	private Task InitAsync()
	{
		return Task.WhenAll(LoadRecentlyUsedEmailsAsync(), LoadEmailSuggestionsAsync());
	}

	/// <summary>
	/// Stable partition: matches keep their relative order at the front. Moving item i to position
	/// insertAt, where insertAt &lt;= i, shifts only items before i, so i and count stay
	/// valid. For example, matches at 2 and 4 end up at 0 and 1.
	/// </summary>
	private void MoveMatchingEmailsToTop(string value)
	{
		var insertAt = 0;
		var i = 0;

        for (var count = EmailSuggestions.Count; i < count; i++)
		{
			if (EmailSuggestions[i].Matches(value))
			{
				EmailSuggestions.Move(i, insertAt++);
			}
		}
	}

	private async Task LoadRecentlyUsedEmailsAsync()
	{
		try
		{
			var firstTwoLines = await Task.Run(() => _applicationPaths.RecentEmailsFile.Exists ? File.ReadAllLines(_applicationPaths.RecentEmailsFile.FullName) : []);
			// The first line fills To only while To is still blank, so an address passed to the
			// constructor takes precedence. The second line, when present and not blank, replaces
			// Cc. Any failure, such as an unreadable file, is swallowed and leaves both fields as
			// they were.
			if (firstTwoLines.Length != 0 && !string.IsNullOrWhiteSpace(firstTwoLines[0]) && string.IsNullOrWhiteSpace(EmailTo))
			{
				EmailTo = firstTwoLines[0];
			}

			if (firstTwoLines.Length > 1 && !string.IsNullOrWhiteSpace(firstTwoLines[1]))
			{
				EmailCc = firstTwoLines[1];
			}
		}
		catch { }
	}

	private async Task SaveRecentlyUsedEmailsAsync()
	{
		var recentEmails = new List<string>();
		if (!string.IsNullOrWhiteSpace(EmailTo))
		{
			recentEmails.Add( EmailTo);
		}

		if (!string.IsNullOrWhiteSpace(EmailCc))
		{
			recentEmails.Add(EmailCc);
		}

		// Lines are written To first, then Cc, which is the order the loader reads them back. When
		// both are blank nothing is written and the old file stays.
		if (recentEmails.Count != 0)
		{
			await Task.Run(() => File.WriteAllLines(_applicationPaths.RecentEmailsFile.FullName, recentEmails));
		}
	}

	private async Task LoadEmailSuggestionsAsync()
	{
		var allEmails = await _unitOfWork.DoReadOnlyAsync(ctx =>
		{
			var studentsWithEmail = ctx.GetAllStudents().ToArray().Where((Student student) => !string.IsNullOrWhiteSpace(student.Email));
			var list = new List<EmailSuggestionVM>(studentsWithEmail.Select((Student student) => new EmailSuggestionVM(student)));
			list.Sort((EmailSuggestionVM suggestion1, EmailSuggestionVM suggestion2) => string.Compare(suggestion1.Email, suggestion2.Email, StringComparison.Ordinal));
			return list;
		});
		// The collection is replaced rather than filled, and the property has no notifying setter,
		// so the change is announced by hand.
		EmailSuggestions = new ObservableCollection<EmailSuggestionVM>(allEmails);
		this.RaisePropertyChanged("EmailSuggestions");
	}

	private static string CleanseEmailList(string emailList)
	{
		var source = emailList.Split(',', ' ').Where((string email) => !string.IsNullOrWhiteSpace(email));
		return string.Join(", ", source);
	}

	private bool IsMailSettingsNotSet()
	{
		// Settings count as incomplete when they report themselves invalid, or when the provider
		// is GMail and the general settings hold no YouTube access token.
		return !_mailSettingsVM.Settings.IsValid || (_mailSettingsVM.Settings.MailProvider == MailProvider.GMail && string.IsNullOrEmpty(_settingsModel.General.YouTubeAccessToken));
	}

	private async Task SendEmailAsync()
	{
		EmailTo = CleanseEmailList(EmailTo);
		if (!string.IsNullOrWhiteSpace(EmailCc))
		{
			EmailCc = CleanseEmailList(EmailCc);
		}
		// Saving starts before the settings check, so it runs alongside that check. It is awaited
		// only after the send event has been raised.
		var saveFuture = SaveRecentlyUsedEmailsAsync();
		if (IsMailSettingsNotSet())
		{
			this.ShowEmailSettings?.Invoke(_mailSettingsVM);
			// Settings are checked again after the handlers return. A handler that completes them
			// lets the send go ahead; otherwise the method returns and the dialog stays open.
			if (IsMailSettingsNotSet())
			{
				return;
			}
		}

		this.SendEmailEvent?.Invoke();
		await saveFuture;
		RaiseCloseDialog();
	}

	private bool CanSendEmail()
	{
		return !string.IsNullOrWhiteSpace(EmailTo) && !string.IsNullOrWhiteSpace(EmailSubject);
	}
}
