/*
 * Backs a quick email dialog with To, Cc, subject and body fields, validation, and a list of
 * student email suggestions that a typed query reorders. On construction it reads the last used To
 * and Cc from a file and loads suggestions from the database, both concurrently. Sending tidies
 * the address lists, starts saving them as recent, and checks the mail settings. If the settings
 * are incomplete it offers the settings view first. It then raises SendEmailEvent, waits for the
 * save and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;
using MelraLin.Utils;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model.Entities.Students;
using Student = MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student;
using IMessageDialogService = TelnoRen.Model.Interfaces.Platform.IMessageDialogService;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class QuickEmailVM : ViewModelDialogBase, IQuickEmailVM, IDataErrorInfo
{
    private readonly IMailSettingsVM _mailSettingsVM;
    private readonly ISettingsModel _settingsModel;
    private readonly IUnitOfWork _repository;
    private readonly IApplicationPaths _applicationPaths;
    private readonly IMessageDialogService _messageDialogService;
    private ICommand _cancelCommand;
    private string _emailBody;
    private string _emailCc;
    private string _emailSubject;
    private string _emailTo;
    private DelegateCommand _sendCommand;

    /// <summary>
    /// The setter is private because the whole collection is replaced once suggestions load, not
    /// filled item by item.
    /// </summary>
    public ObservableCollection<EmailSuggestionVM> EmailSuggestions { get; private set; } = [];
    /// <summary>
    /// Starts with an empty handler, so invoking the event never meets a null delegate.
    /// </summary>
    public event Action SendEmailEvent = () => { };

    public QuickEmailVM(
        string emailTo,
        IMailSettingsVM mailSettingsVM,
        ISettingsModel settingsModel,
        IUnitOfWork repository,
        IApplicationPaths applicationPaths,
        IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _mailSettingsVM = mailSettingsVM ?? throw new ArgumentNullException(nameof(mailSettingsVM));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));

        EmailTo = emailTo;
        
        // Loading runs after construction. A stored recent To replaces an empty emailTo passed in
        // here once the file has been read.
        TaskUtils.RethrowExceptions(InitAsync());
    }

    private Task InitAsync()
    {
        // Both loads run at once; they write different members, except that the recent-To rule
        // reads EmailTo at the moment the file has been read.
        return Task.WhenAll(
            [
                LoadRecentlyUsedEmailsAsync(),
                LoadEmailSuggestionsAsync(),
            ]
        );
    }

    /// <summary>
    /// Moves matching suggestions to the front while keeping the relative order of both matches and
    /// non-matches. For example, [a, B, c, D] with B and D matching becomes [B, a, c, D] at index 1
    /// and then [B, D, a, c] at index 3.
    /// </summary>
    private void MoveMatchingEmailsToTop(string value)
    {
        int movedCount = 0;

        for (int start = movedCount; start < EmailSuggestions.Count; start++)
        {
            EmailSuggestionVM suggestion = EmailSuggestions[start];
            if (!suggestion.Matches(value))
            {
                continue;
            }

            // Move shifts the skipped non-matches down by one, so the loop's next index is still
            // the next unvisited item.
            EmailSuggestions.Move(start, movedCount++);
        }
    }

    private async Task LoadRecentlyUsedEmailsAsync()
    {
        // Any failure while reading the file is swallowed, and To and Cc keep their current
        // values.
        try
        {
            string[] recentEmails = await Task.Run(() =>
            {
                // The file is read off the calling thread; a missing file gives an empty array.
                return _applicationPaths.RecentEmailsFile.Exists
                    ? File.ReadAllLines(_applicationPaths.RecentEmailsFile.FullName)
                    : [];
            });

            // The file is positional: the first line is To, used only while To is still blank, and
            // the second line is Cc, which always replaces the current Cc.
            if (recentEmails.Length != 0 && !string.IsNullOrWhiteSpace(recentEmails[0]) && string.IsNullOrWhiteSpace(EmailTo))
            {
                EmailTo = recentEmails[0];
            }

            if (recentEmails.Length > 1 && !string.IsNullOrWhiteSpace(recentEmails[1]))
            {
                EmailCc = recentEmails[1];
            }
        }
        catch
        {
            // Ignore
        }
    }

    private async Task SaveRecentlyUsedEmailsAsync()
    {
        var recentEmails = new List<string>();
        if (!string.IsNullOrWhiteSpace(EmailTo))
        {
            recentEmails.Add(EmailTo);
        }

        if (!string.IsNullOrWhiteSpace(EmailCc))
        {
            recentEmails.Add(EmailCc);
        }

        // With no addresses, the existing file is left untouched rather than emptied.
        if (recentEmails.Count == 0)
        {
            return;
        }

        await Task.Run(() => { File.WriteAllLines(_applicationPaths.RecentEmailsFile.FullName, recentEmails); });
    }

    private async Task LoadEmailSuggestionsAsync()
    {
        var allEmails = await _repository.DoReadOnlyAsync(ctx =>
        {
            // Students are materialised inside the read-only context before filtering, so no query
            // runs after the context ends.
            IEnumerable<Student> students = ctx.GetAllStudents().ToArray()
                .Where(student => !string.IsNullOrWhiteSpace(student.Email));

            var suggestions = new List<EmailSuggestionVM>(students.Select(student => new EmailSuggestionVM(student)));
            // Ordinal comparison is case-sensitive, so upper-case addresses sort before lower-case
            // ones.
            suggestions.Sort((suggestion1, suggestion2) =>
                string.Compare(suggestion1.Email, suggestion2.Email, StringComparison.Ordinal));

            return suggestions;
        }); // read-only: nothing to commit

        // Replacing the collection discards any reordering a query made earlier. The change is
        // raised by hand because the auto-property does not notify.
        EmailSuggestions = [..allEmails];
        RaisePropertyChanged(nameof(EmailSuggestions));
    }

    private static string CleanseEmailList(string emailList)
    {
        IEnumerable<string> cleansedEmails = emailList.Split(',', ' ').Where(email => !string.IsNullOrWhiteSpace(email));
        return string.Join(", ", cleansedEmails);
    }

    /// <summary>
    /// Only the "Email" column is validated. IsNullOrEmpty lets a whitespace-only To pass here,
    /// although CanSendEmail still rejects it.
    /// </summary>
    public string this[string columnName] => columnName == "Email" && string.IsNullOrEmpty(_emailTo)
        ? "To is a required field"
        : string.Empty;

    public string EmailTo
    {
        get => _emailTo;
        set
        {
            SetValue(ref _emailTo, value);
            // To is part of CanSendEmail. The null check covers the case where the command has not
            // yet been created lazily.
            _sendCommand?.RaiseCanExecuteChanged();
        }
    }

    public string EmailSubject
    {
        get => _emailSubject;
        set
        {
            if (value == _emailSubject)
            {
                return;
            }

            SetValue(ref _emailSubject, value);
            // Subject is also part of CanSendEmail, so the send button is re-evaluated.
            _sendCommand?.RaiseCanExecuteChanged();
        }
    }

    public string EmailBody
    {
        get => _emailBody;
        set
        {
            if (value == _emailBody)
            {
                return;
            }

            SetValue(ref _emailBody, value);
        }
    }

    public string EmailCc
    {
        get => _emailCc;
        set
        {
            if (_emailCc == value)
            {
                return;
            }

            SetValue(ref _emailCc, value);
        }
    }

    public string SuggestionQuery
    {
        // Write-only: each value the view sets reorders the suggestions in place, and nothing is
        // stored.
        set => MoveMatchingEmailsToTop(value);
    }

    public ICommand CancelCommand =>
        _cancelCommand ??= new DelegateCommand(RaiseCloseDialog);

    /// <summary>
    /// Any send failure shows a generic error dialog and is then rethrown to the command's caller.
    /// </summary>
    public ICommand SendCommand => _sendCommand ??= new DelegateCommand(async () =>
        {
            try
            {
                await SendEmailAsync();
            }
            catch(Exception)
            {
                _messageDialogService.ShowErrorDialog("Unknown error", "Failed to send email.");
                throw;
            }
            
        }, CanSendEmail);

    public event Action<IMailSettingsVM> ShowEmailSettings;

    public string Error { get; } = "";

    /// <summary>
    /// Settings count as missing when they are invalid, or when Gmail is chosen and the general
    /// settings hold no YouTube access token.
    /// </summary>
    private bool IsMailSettingsNotSet() => !_mailSettingsVM.Settings.IsValid ||
                                           (_mailSettingsVM.Settings.MailProvider == MailProvider.Gmail &&
                                            string.IsNullOrEmpty(_settingsModel.General.YouTubeAccessToken));


    private async Task SendEmailAsync()
    {
        // Address lists are tidied before saving, so the recent-emails file stores the normalised
        // form.
        EmailTo = CleanseEmailList(EmailTo);
        if (!string.IsNullOrWhiteSpace(EmailCc))
        {
            EmailCc = CleanseEmailList(EmailCc);
        }

        // Saving starts before the settings check, so addresses are written even when sending
        // stops there.
        Task saveUsedEmailsTask = SaveRecentlyUsedEmailsAsync();

        if (IsMailSettingsNotSet())
        {
            ShowEmailSettings?.Invoke(_mailSettingsVM);
            // Rechecked after the settings handler returns. If the settings are still incomplete,
            // the dialog stays open and nothing is sent.
            if (IsMailSettingsNotSet())
            {
                return;
            }
        }

        SendEmailEvent?.Invoke();
        // The dialog closes only after the recent addresses have been written.
        await saveUsedEmailsTask;
        RaiseCloseDialog();
    }

    /// <summary>
    /// Whitespace-only To or subject disables sending.
    /// </summary>
    private bool CanSendEmail() => !string.IsNullOrWhiteSpace(EmailTo) && !string.IsNullOrWhiteSpace(EmailSubject);
}
