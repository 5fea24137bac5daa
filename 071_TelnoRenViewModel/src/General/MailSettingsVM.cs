/*
 * Edits the stored mail settings in a dialog and sends test mails with them. The constructor
 * copies the stored settings into bindable properties, then wires two observables: one checks that
 * the fields needed to test are present, the other compares the fields with the stored settings.
 * These drive CanSendTestEmail and CanSaveEmailSettings, and the first also gates the test
 * command. A test builds a temporary MailSettings from the fields and sends through a provider
 * from the factory; on success it marks the settings as tested and saves them. _cts is shared
 * between the test run and CancelTestMail, and the disposables gathered in _cds are released in
 * Dispose.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using Splat;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services;
using TelnoRen.Model.Services.Email;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using Loc = TelnoRen.Model.Interfaces.Platform.Loc;

namespace TelnoRen.ViewModel.General;

public sealed class MailSettingsVM : ViewModelDialogReactiveBase, IDataErrorInfo, IMailSettingsVM
{
    public MailSettingsVM(MailSettings settings, IGoogleSettingsVM googleSettingsVM,
        IMicrosoft365SettingsVM microsoft365SettingsVM, IEmailProviderFactory emailProviderFactory,
        IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _mailSettings = settings;
        _googleSettings = googleSettingsVM;
        _microsoft365Settings = microsoft365SettingsVM;
        _emailProviderFactory = emailProviderFactory;
        // Runs before the observables below are built, so their first evaluation compares the
        // stored values with themselves and the provider subscription sees the stored provider.
        UpdateInitialValues();

        // Any exception in ValidateFields ends this stream with no value after logging, so
        // CanSendTestEmail keeps its last value from then on.
        var shouldEnableTest = this.WhenAnyValue(e => e.Email, p => p.Password,
                p => p.Username, p => p.Server, p => p.Port, p => p.SelectedMailProvider, ValidateFields)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining whether we can send a test email or not");
                return Observable.Empty<bool>();
            });
        _canSendTestEmailProperty = shouldEnableTest.ToProperty(this, vm => vm.CanSendTestEmail);
        _testMailSettingsCommand = ReactiveCommand.CreateFromTask(async _ =>
        {
            // Passes the token of the previous source, or None before the first test;
            // TestMailSettingsAsync then replaces _cts, and the send uses the new one, which
            // CancelTestMail signals.
            await TestMailSettingsAsync(_cts?.Token ?? CancellationToken.None);
        }, shouldEnableTest);

        _cds.Add(_testMailSettingsCommand.ThrownExceptions
            .Subscribe(e =>
            {
                Log.VM.Error(e, "Exception when testing mail settings");
            }));

        // IsSaving is one of the inputs, so Save turns off while the save command runs, because
        // CheckIfSettingsHasChanged returns false whenever it is true.
        var shouldEnableSave = this.WhenAnyValue(v => v.Email, v => v.Password, v => v.Server, v => v.Port,
                v => v.Username, v => v.UseSSL, v => v.IsSaving,
                v => v.SelectedMailProvider, CheckIfSettingsHasChanged)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining whether we can save the email settings or not");
                return Observable.Empty<bool>();
            });
        _canSaveEmailSettingsProperty = shouldEnableSave.ToProperty(this, vm => vm.CanSaveEmailSettings);
        _saveMailSettingCommand = ReactiveCommand.Create(SaveMailSettings);

        // Feeds the command's running state into IsSaving, which closes the loop with
        // shouldEnableSave above.
        _cds.Add(_saveMailSettingCommand.IsExecuting
            .Subscribe(b => IsSaving = b));

        _cds.Add(_saveMailSettingCommand.ThrownExceptions
            .Subscribe(e =>
            {
                Log.VM.Error(e, "Exception when saving mail settings");
            }));

        // WhenAnyValue emits the current value when it subscribes, so a stored Google provider is
        // saved once during construction. After that, each provider switch clears the credential
        // fields when they differ from the stored settings, and choosing Google saves at once.
        _cds.Add(this.WhenAnyValue(vm => vm.SelectedMailProvider)
            .Subscribe(value =>
            {
                if (CanSaveEmailSettings)
                {
                    ResetFields();
                }

                if (value is MailProvider.Google)
                {
                    SaveMailSettings();
                }
            }));
    }

    private void UpdateInitialValues()
    {
        Email = _mailSettings.Email;
        // The bound Password holds plain text. It is encrypted again through
        // ChangeAndEncryptPassword when tested or saved.
        Password = _mailSettings.GetDecryptedPassword();
        SelectedMailProvider = _mailSettings.MailProvider;
        Username = _mailSettings.Username;
        Server = _mailSettings.SMTPAddress;
        // The stored port is an int and the bound field a string; for example 587 becomes "587".
        Port = Convert.ToString(_mailSettings.Port);
        UseSSL = _mailSettings.EnableSsl;
    }

    public string? TestMailResponse
    {
        get { return _testMailResponse; }
        set { this.RaiseAndSetIfChanged(ref _testMailResponse, value); }
    }

    public bool CanSendTestEmail => _canSendTestEmailProperty.Value;
    public bool CanSaveEmailSettings => _canSaveEmailSettingsProperty.Value;

    /// <summary>
    /// Idempotent through _isDisposed. The flag is set in finally, so a second call does not try
    /// again even if one of these disposals threw.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _canSaveEmailSettingsProperty.Dispose();
            _canSendTestEmailProperty.Dispose();
            _testMailSettingsCommand.Dispose();
            _saveMailSettingCommand.Dispose();
            _cts?.Dispose();
            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Lets Save be used only when a field differs from _mailSettings and no save is running. The
    /// provider comparison reads SelectedMailProvider, not the provider argument.
    /// </summary>
    private bool CheckIfSettingsHasChanged(string email, string pass, string server, string port,
        string username,
        bool ssl, bool isExecuting, MailProvider provider)
    {
        // A port that does not parse becomes 0, so "abc" counts as unchanged when the stored port
        // is 0, and "587" against a stored 587 is also unchanged.
        int.TryParse(port, out var intPort);
        // Turns an empty username into null, so clearing the box matches a stored null username
        // and does not count as a change.
        if (username == "")
        {
            username = null;
        }

        var selectedMailProviderChanged = SelectedMailProvider != _mailSettings.MailProvider;
        var emailHasChanged = email != _mailSettings.Email;
        var passHasChanged = pass != _mailSettings.GetDecryptedPassword();
        var serverHasChanged = server != _mailSettings.SMTPAddress;
        var portHasChanged = intPort != _mailSettings.Port;
        var usernameHasChanged = username != _mailSettings.Username;
        var sslHasChanged = ssl != _mailSettings.EnableSsl;

        var hasChanged = emailHasChanged || passHasChanged || serverHasChanged ||
                         portHasChanged || usernameHasChanged || selectedMailProviderChanged ||
                         sslHasChanged;

        if (isExecuting)
        {
            return false;
        }

        return hasChanged;
    }

    /// <summary>
    /// Clears the credential and server fields but leaves UseSSL and the provider as they are.
    /// </summary>
    private void ResetFields()
    {
        Username = null;
        Email = null;
        Password = null;
        Server = null;
        Port = null;
    }

    /// <summary>
    /// Email only has to be non-null and the password non-empty. Only for Custom must the server be
    /// non-empty and the port parse as an int.
    /// </summary>
    private bool ValidateFields(string email, string password, string username,
        string server, string port, MailProvider provider)
    {
        var isEmailValid = email != null;
        var isPasswordValid = !string.IsNullOrEmpty(password);

        if (provider == MailProvider.Custom)
        {
            var isPortValid = int.TryParse(port, out _);
            var isPortNotEmpty = !string.IsNullOrEmpty(server);

            return isEmailValid && isPasswordValid && isPortNotEmpty && isPortValid;
        }

        return isEmailValid && isPasswordValid;
    }

    /// <summary>
    /// The token argument is not read. The send uses _cts.Token from the source created below.
    /// </summary>
    private async Task TestMailSettingsAsync(CancellationToken token = default)
    {
        try
        {
            // A port that does not parse becomes 0 in the temporary settings and is not reported
            // as an error.
            if (!int.TryParse(Port, out var port))
            {
                port = 0;
            }

            IsTesting = true;
            var tempSettings = new MailSettings
            {
                Email = Email,
                MailProvider = SelectedMailProvider,
                Username = _username,
                EnableSsl = UseSSL,
                Password = Password,
                Port = port,
                SMTPAddress = Server
            };
            // Encrypts the password on the temporary copy only; _mailSettings changes only if the
            // test succeeds and saves.
            tempSettings.ChangeAndEncryptPassword(Password);

            TestMailResponse = string.Empty;

            // Disposes the previous source and creates a new one before the send, so
            // CancelTestMail signals this run's token.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            try
            {
                using var emailProvider = _emailProviderFactory.Create(tempSettings);

                await MailClient.SendTestMailAsync(
                    emailProvider,
                    Email,
                    Loc.Service.GetFormattedString("Settings.Email.TestEmailSubject", ProductInformation.ProductName),
                    Loc.Service.GetFormattedString("Settings.Email.TestEmailBody", ProductInformation.ProductName),
                    _cts.Token);
                MailServiceSendMailCompleted();
                return;
            }
            catch (MailException ex)
            {
                MailServiceTestMailFailed(ex.Error);
                return;
            }
            catch (Exception ex)
            {
                MailServiceTestMailFailed(MailError.Unknown);
                Log.VM.Error(ex);
                return;
            }
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to test settings.");
            IsTesting = false;
            _messageDialogService.ShowErrorDialog("Failed to test", "Failed to test settings. Please try again.");
            return;
        }
        finally
        {
            // Runs after every test, whether it passed, failed or threw. Each later test, and any
            // later cancel, starts from a fresh source.
            _cts = new CancellationTokenSource();
        }
    }

    private void MailServiceTestMailFailed(MailError arg3)
    {
        IsTesting = false;
        TestSuccessful = false;
        // The message is built from the MailError's formatted text. PassedTesting is set to false
        // only in memory and is not saved here.
        TestMailResponse = $"Mail {arg3.GetFormattedError("Mail ")}";
        _mailSettings.PassedTesting = false;
    }

    private void MailServiceSendMailCompleted()
    {
        IsTesting = false;
        TestSuccessful = true;
        // Set before SaveMailSettings, so the saved record includes the passed state.
        _mailSettings.PassedTesting = true;
        SaveMailSettings();
        TestMailResponse = "Congratulations, you are now ready to send lessons to your students\n" +
                           "Settings was automatically saved";
    }

    /// <summary>
    /// Returns false after logging and showing a dialog when any step throws. Convert.ToInt32 on a
    /// non-numeric port is one such case.
    /// </summary>
    private bool SaveMailSettings()
    {
        try
        {
            _mailSettings.MailProvider = SelectedMailProvider;
            // For Google and Microsoft only the provider is written, and the credentials remain as
            // they are stored. Every other provider also writes email and password, and Custom
            // also writes SSL, port, server and username.
            if (_mailSettings.MailProvider is not (MailProvider.Google or MailProvider.Microsoft))
            {
                _mailSettings.ChangeAndEncryptPassword(Password);
                _mailSettings.Email = Email;

                if (_mailSettings.MailProvider == MailProvider.Custom)
                {
                    _mailSettings.EnableSsl = UseSSL;
                    _mailSettings.Port = Convert.ToInt32(Port);
                    _mailSettings.SMTPAddress = Server;
                    _mailSettings.Username = Username;
                }
            }

            _mailSettings.Save();
            return true;
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to save.");
            _messageDialogService.ShowErrorDialog("Failed to save", "Failed to save. Please try again.");
            return false;
        }
    }

    /// <summary>
    /// Per-field validation for IDataErrorInfo bindings; an empty string means the field is valid.
    /// </summary>
    public string this[string columnName] =>
        columnName switch
        {
            nameof(Email) when Email == null => Loc.Service.GetString("Validation.Email.InvalidAddress"),
            nameof(Password) when string.IsNullOrEmpty(Password) => Loc.Service.GetString("Validation.Email.PasswordRequired"),
            nameof(Server) when string.IsNullOrEmpty(_server)
                                 && SelectedMailProvider == MailProvider.Custom => Loc.Service.GetString("Validation.Email.SmtpRequired"),
            _ => string.Empty
        };

    /// <summary>
    /// No object-level error is reported; all messages come from the indexer.
    /// </summary>
    public string Error => string.Empty;

    public bool TestSuccessful
    {
        get { return _testSuccessful; }
        set { this.RaiseAndSetIfChanged(ref _testSuccessful, value); }
    }

    public IGoogleSettingsVM GoogleSettings => _googleSettings;
    public IMicrosoft365SettingsVM Microsoft365Settings => _microsoft365Settings;

    public MailSettings Settings => _mailSettings;

    /// <summary>
    /// Created on first read and kept in _cancelTestMailCommand.
    /// </summary>
    public ICommand CancelTestMailCommand =>
        _cancelTestMailCommand ??= ReactiveCommand.Create(CancelTestMail);

    private void CancelTestMail()
    {
        // Sets IsTesting to false at once, without waiting for the send to notice the
        // cancellation.
        _cts?.Cancel();
        IsTesting = false;
    }

    public ICommand TestMailSettingsCommand => _testMailSettingsCommand;
    public ReactiveCommand<Unit, bool> SaveMailSettingCommand => _saveMailSettingCommand;

    private bool IsSaving
    {
        get { return _isSaving; }
        set { this.RaiseAndSetIfChanged(ref _isSaving, value); }
    }

    public bool IsTesting
    {
        get { return _isTesting; }
        set { this.RaiseAndSetIfChanged(ref _isTesting, value); }
    }

    public string? Username
    {
        get { return _username; }
        set { this.RaiseAndSetIfChanged(ref _username, value); }
    }

    public string? Server
    {
        get { return _server; }
        set { this.RaiseAndSetIfChanged(ref _server, value); }
    }

    public string? Port
    {
        get { return _port; }
        set { this.RaiseAndSetIfChanged(ref _port, value); }
    }

    public bool UseSSL
    {
        get { return _useSSL; }
        set { this.RaiseAndSetIfChanged(ref _useSSL, value); }
    }

    public string? Email
    {
        get { return _email; }
        set { this.RaiseAndSetIfChanged(ref _email, value); }
    }

    public string? Password
    {
        get { return _password; }
        set { this.RaiseAndSetIfChanged(ref _password, value); }
    }

    public MailProvider SelectedMailProvider
    {
        get { return _selectedMailProvider; }
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedMailProvider, value);
            // Recomputed on every assignment of the provider, including the first one in
            // UpdateInitialValues.
            IsOauthProvider = value is MailProvider.Google or MailProvider.Microsoft;
        }
    }

    public bool IsOauthProvider
    {
        get => _isOauthProvider;
        private set { this.RaiseAndSetIfChanged(ref _isOauthProvider, value); }
    }

    private readonly DisposableGroup _cds = new();
    private readonly MailSettings _mailSettings;
    private readonly IGoogleSettingsVM _googleSettings;
    private readonly IMicrosoft365SettingsVM _microsoft365Settings;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _canSendTestEmailProperty;
    private ReactiveCommand<Unit, Unit> _cancelTestMailCommand;
    /// <summary>
    /// Replaced both at the start and in the finally block of every test; CancelTestMail cancels
    /// whichever source is current.
    /// </summary>
    private CancellationTokenSource? _cts;
    private string? _email;
    private bool _isTesting;
    private bool _isOauthProvider = false;
    private string? _password;
    private string? _port;
    private string? _server;
    private string? _testMailResponse;
    private bool _testSuccessful;
    private string? _username;
    private bool _useSSL;
    private bool _isSaving;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _canSaveEmailSettingsProperty;
    private readonly ReactiveCommand<Unit, bool> _saveMailSettingCommand;
    private readonly ReactiveCommand<Unit, Unit> _testMailSettingsCommand;
    private MailProvider _selectedMailProvider;
    private bool _isDisposed;
    private readonly IEmailProviderFactory _emailProviderFactory;
    private readonly IMessageDialogService _messageDialogService;
}
