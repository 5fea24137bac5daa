/*
 * Backs the mail settings dialog. It copies a MailSettings object into editable properties.
 * Reactive streams over those properties decide whether a test mail can be sent and whether there
 * are unsaved changes, and those streams gate the test and save commands. A test builds a separate
 * MailSettings from the current fields, gets a provider from the factory and sends one mail
 * through MailClient. On success the stored settings are marked as passed and saved; on failure
 * the error text is shown. Saving writes back only the fields the chosen provider uses, then
 * persists the shared MailSettings.
 */
namespace TelnoRen.ViewModel.General;

using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Logging.Extensions;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Installation;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

public sealed class MailSettingsVM : ViewModelDialogReactiveBase, IDataErrorInfo, IMailSettingsVM
{
    /// <summary>
    /// Holds the subscriptions made in the constructor so that Dispose can release them together.
    /// </summary>
    private readonly DisposableGroup _cds = new();
    private readonly ObservableAsPropertyHelper<bool> _canSaveEmailSettingsProperty;
    private readonly ObservableAsPropertyHelper<bool> _canSendTestEmailProperty;
    private readonly MailSettings _mailSettings;
    private readonly IGoogleSettingsVM _googleSettings;
    private readonly IMicrosoft365SettingsVM _microsoft365Settings;
    private DelegateCommand _cancelTestMailCommand;
    /// <summary>
    /// Replaced at the start and end of each test run; CancelTestMail cancels whichever source is
    /// current at that moment.
    /// </summary>
    private CancellationTokenSource _cts;
    private string _email;
    private bool _isTesting;
    private bool _isOauthProvider;
    private string _password;
    private string _port;
    private string _server;
    private string _testMailResponse;
    private bool _testSuccessful;
    private string _username;
    private bool _useSSL;
    private bool _isSaving;
    private readonly ReactiveCommand<Unit, bool> _saveMailSettingCommand;
    private readonly ReactiveCommand<Unit, Unit> _testMailSettingsCommand;
    private MailProvider _selectedMailProvider;
    private bool _isDisposed;

    private readonly IEmailProviderFactory _emailProviderFactory;

    public MailSettingsVM(MailSettings settings, IGoogleSettingsVM googleSettingsVM, IMicrosoft365SettingsVM microsoft365SettingsVM, IEmailProviderFactory emailProviderFactory)
    {
        _mailSettings = settings;
        _googleSettings = googleSettingsVM;
        _microsoft365Settings = microsoft365SettingsVM;
        _emailProviderFactory = emailProviderFactory;

        // Fields are loaded before the WhenAnyValue streams are built, so the first evaluation of
        // those streams compares the stored settings against the values just loaded from them.
        UpdateInitialValues();

        // A test is allowed only while ValidateFields passes. If the selector throws, the error is
        // logged and the stream completes, so CanSendTestEmail keeps its last value.
        IObservable<bool> canTestEmailObservable = this
            .WhenAnyValue(e => e.Email, p => p.Password, p => p.Username, p => p.Server, p => p.Port, p => p.SelectedMailProvider, ValidateFields)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether we can send a test email or not");
                return Observable.Empty<bool>();
            });

        // Exposes the latest result of the validation stream as CanSendTestEmail, for binding.
        _canSendTestEmailProperty = canTestEmailObservable
            .ToProperty(this, vm => vm.CanSendTestEmail);

        // The token read here, from the _cts the previous run left behind, is no longer used: the
        // send uses the token source created inside TestMailSettingsAsync, which CancelTestMail
        // signals.
        _testMailSettingsCommand = ReactiveCommand.CreateFromTask(async _ => await TestMailSettingsAsync(_cts?.Token ?? default), canTestEmailObservable);
        // Errors from the test command are logged here instead of reaching ReactiveUI's default
        // exception handler.
        _cds.Add(_testMailSettingsCommand.ThrownExceptions
            .Subscribe(e => Log.VM.Error(e, "Exception when testing mail settings")));

        // Save is enabled only when some field differs from the stored settings and no save is
        // running. IsSaving is one of the inputs, so saves cannot overlap.
        IObservable<bool> canSaveEmailSettingsObservable = this
            .WhenAnyValue(v => v.Email, v => v.Password, v => v.Server, v => v.Port, v => v.Username, v => v.UseSSL, v => v.IsSaving, v => v.SelectedMailProvider, CheckIfSettingsHasChanged)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether we can save the email settings or not");
                return Observable.Empty<bool>();
            });

        _canSaveEmailSettingsProperty = canSaveEmailSettingsObservable
            .ToProperty(this, vm => vm.CanSaveEmailSettings);

        _saveMailSettingCommand = ReactiveCommand.Create(SaveMailSettings, canSaveEmailSettingsObservable);

        // IsExecuting drives IsSaving, which the save-enablement stream above reads to disable the
        // command during a save.
        _cds.Add(_saveMailSettingCommand.IsExecuting
            .Subscribe(b => IsSaving = b));

        _cds.Add(_saveMailSettingCommand.ThrownExceptions
            .Subscribe(e => Log.VM.Error(e, "Exception when saving mail settings")));

        // WhenAnyValue also fires once with the loaded provider, so a dialog that opens on
        // GoogleOAuth saves immediately. After that, every provider change clears the text fields
        // when there are unsaved edits. Choosing GoogleOAuth also saves at once, which stores only
        // the provider.
        _cds.Add(this.WhenAnyValue(vm => vm.SelectedMailProvider).Subscribe(value =>
        {
            if (CanSaveEmailSettings)
            {
                ResetFields();
            }

            if (value == MailProvider.GoogleOAuth)
            {
                SaveMailSettings();
                return;
            }
        }));
    }

    /// <summary>
    /// Port is held as text for binding; for example, a stored 587 becomes "587". The password is
    /// decrypted here so that it can be displayed and compared.
    /// </summary>
    private void UpdateInitialValues()
    {
        Email = _mailSettings.Email;
        Password = _mailSettings.GetDecryptedPassword();
        SelectedMailProvider = _mailSettings.MailProvider;
        Username = _mailSettings.Username;
        Server = _mailSettings.SMTPAddress;
        Port = Convert.ToString(_mailSettings.Port);
        UseSSL = _mailSettings.EnableSsl;
    }

    public string TestMailResponse
    {
        get { return _testMailResponse; }
        set { this.RaiseAndSetIfChanged(ref _testMailResponse, value); }
    }

    public bool CanSendTestEmail => _canSendTestEmailProperty.Value;

    public bool CanSaveEmailSettings => _canSaveEmailSettingsProperty.Value;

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
    /// Compares each field with the stored settings. Port text that does not parse counts as 0, so
    /// "abc" is reported as a change unless the stored port is 0. An empty username is turned into
    /// null so that a cleared box matches a stored null. While a save is running the result is
    /// false, whatever has changed.
    /// </summary>
    private bool CheckIfSettingsHasChanged(string email, string pass, string server, string port, string username, bool ssl, bool isExecuting, MailProvider provider)
    {
        _ = int.TryParse(port, out var oPort);
        if (username == "")
        {
            username = null;
        }
        var mailProviderChanged = SelectedMailProvider != _mailSettings.MailProvider;
        var emailChanged = email != _mailSettings.Email;
        var passChanged = pass != _mailSettings.GetDecryptedPassword();
        var serverChanged = server != _mailSettings.SMTPAddress;
        var portChanged = oPort != _mailSettings.Port;
        var usernameChanged = username != _mailSettings.Username;
        var sslChanged = ssl != _mailSettings.EnableSsl;
        var hasChanges = emailChanged || passChanged || serverChanged || portChanged || usernameChanged || mailProviderChanged || sslChanged;

        if (isExecuting)
        {
            return false;
        }

        return hasChanges;
    }

    private void ResetFields()
    {
        Username = null;
        Email = null;
        Password = null;
        Server = null;
        Port = null;
    }

    /// <summary>
    /// For SMTP, the port must parse as an int and the server must be non-empty, in addition to the
    /// email and password checks. Other providers need only a non-null email and a non-empty
    /// password. The username is not checked.
    /// </summary>
    private bool ValidateFields(string email, string password, string username, string server, string port, MailProvider provider)
    {
        var validEmail = email != null;
        var validPassword = !string.IsNullOrEmpty(password);
        if (provider == MailProvider.SMTP)
        {
            var validPort = int.TryParse(port, out _);
            var validSMTPServer = !string.IsNullOrEmpty(server);
            return validPort && validSMTPServer && validEmail && validPassword;
        }

        return validPassword && validEmail;
    }

    /// <summary>
    /// Runs one test send. A non-numeric port becomes 0. The stored MailSettings is not touched
    /// until the send completes. If building the provider throws, the outer handler logs the error
    /// and shows a dialog. Errors from the send itself are turned into TestMailResponse text.
    /// </summary>
    private async Task TestMailSettingsAsync(CancellationToken token = default)
    {
        try
        {
            if (!int.TryParse(Port, out var oPort))
            {
                oPort = 0;
            }

            IsTesting = true;

            var testEmailSettings = new MailSettings
            {
                Email = Email,
                MailProvider = SelectedMailProvider,
                Username = _username,
                EnableSsl = UseSSL,
                Password = Password,
                Port = oPort,
                SMTPAddress = Server
            };
            testEmailSettings.ChangeAndEncryptPassword(Password);

            // applying test settings
            TestMailResponse = string.Empty;
            // The provider is disposed when the method returns, after the send and its result
            // handling have finished.
            using var emailProvider = _emailProviderFactory.Create(testEmailSettings);

            // Each send gets a fresh token source, so a cancel from an earlier run cannot affect
            // it; CancelTestMail signals this source.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            var productName = ProductInformation.ProductName;

            try
            {
                await MailClient.SendTestMailAsync(emailProvider, Email, productName + " Test Email", "Test of " + productName + " lesson email", _cts.Token);
                MailServiceSendMailCompleted();
            }
            catch (MailException e)
            {
                // A MailException carries a MailError that becomes the response text. Any other
                // exception is reported as MailError.Other and logged.
                MailServiceTestMailFailed(e.Error);
            }
            catch (Exception e)
            {
                MailServiceTestMailFailed(MailError.Other);
                Log.VM.Error(e);
            }
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to test settings.");
            MessageDialog.Current.ShowErrorDialog("Failed to test", $"Failed to test settings. Please try again.");
        }
        finally
        {
            // Leaves an uncancelled source in place for the next CancelTestMail call or the next
            // run.
            _cts = new CancellationTokenSource();
        }
    }

    /// <summary>
    /// Marks the stored settings as not passing. The response is "Mail " followed by the error text
    /// that GetFormattedError produces.
    /// </summary>
    private void MailServiceTestMailFailed(MailError arg3)
    {
        IsTesting = false;
        TestSuccessful = false;
        var formattedException = arg3.GetFormattedError("Mail ");
        TestMailResponse = "Mail " + formattedException;
        _mailSettings.PassedTesting = false;
    }

    /// <summary>
    /// PassedTesting is set before SaveMailSettings, so the saved settings record the passed test
    /// together with the tested fields for non-OAuth providers.
    /// </summary>
    private void MailServiceSendMailCompleted()
    {
        IsTesting = false;
        TestSuccessful = true;
        _mailSettings.PassedTesting = true;
        SaveMailSettings();
        TestMailResponse = "Congratulations, you are now ready to send lessons to your students" + "\n" + "Settings was automatically saved";
    }

    /// <summary>
    /// Writes the edit fields back according to the provider. The OAuth providers store only the
    /// provider. Other providers also store the password and email, and SMTP additionally stores
    /// SSL, port, server and username. Convert.ToInt32 throws on non-numeric port text and gives 0
    /// for null. In that case the catch logs the error, shows a dialog and returns false, which
    /// becomes the command's result.
    /// </summary>
    private bool SaveMailSettings()
    {
        try
        {
            _mailSettings.MailProvider = SelectedMailProvider;

            // If the selected mail provider is an OAuth-based provider (GoogleOAuth or Microsoft365OAuth),
            // we should not save SMTP password, Email, EnableSsl, Port, SMTPAddress, and Username.
            // The MailProvider setting is already saved above.
            if (_mailSettings.MailProvider != MailProvider.GoogleOAuth && _mailSettings.MailProvider != MailProvider.Microsoft365OAuth)
            {
                _mailSettings.ChangeAndEncryptPassword(Password);
                _mailSettings.Email = Email;

                // Only update these for the SMTP provider
                if (_mailSettings.MailProvider == MailProvider.SMTP)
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
            MessageDialog.Current.ShowErrorDialog("Failed to save", $"Failed to save. Please try again.");
            return false;
        }
    }

    /// <summary>
    /// IDataErrorInfo indexer used by WPF validation. It returns a message for a null Email, an
    /// empty Password, or an empty Server when SMTP is selected. Any other property name, or a
    /// valid value, yields an empty string.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            switch (columnName)
            {
                case "Email":
                {
                    if (Email == null)
                    {
                        return "Please enter a valid email address";
                    }
                }
                    break;

                case "Password":
                {
                    if (string.IsNullOrEmpty(Password))
                    {
                        return "Password is required field.";
                    }
                }
                    break;

                case "Server":
                {
                    if (string.IsNullOrEmpty(_server) && SelectedMailProvider == MailProvider.SMTP)
                    {
                        return "SMTP is a required field";
                    }
                }
                    break;

                default:
                    return string.Empty;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// No object-level error is reported; validation happens only per property through the indexer.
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
    /// Created on first access and reused afterwards.
    /// </summary>
    public ICommand CancelTestMailCommand => _cancelTestMailCommand ??= new DelegateCommand(CancelTestMail);

    /// <summary>
    /// Cancels the current send's token and clears IsTesting at once, without waiting for the send
    /// to stop.
    /// </summary>
    private void CancelTestMail()
    {
        _cts?.Cancel();
        IsTesting = false;
    }

    public ICommand TestMailSettingsCommand => _testMailSettingsCommand;

    public ReactiveCommand<Unit, bool> SaveMailSettingCommand => _saveMailSettingCommand;

    /// <summary>
    /// Private because it only feeds the save-enablement stream.
    /// </summary>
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

    public string Username
    {
        get { return _username; }
        set { this.RaiseAndSetIfChanged(ref _username, value); }
    }

    public string Server
    {
        get { return _server; }
        set { this.RaiseAndSetIfChanged(ref _server, value); }
    }

    public string Port
    {
        get { return _port; }
        set { this.RaiseAndSetIfChanged(ref _port, value); }
    }

    public bool UseSSL
    {
        get { return _useSSL; }
        set { this.RaiseAndSetIfChanged(ref _useSSL, value); }
    }

    public string Email
    {
        get { return _email; }
        set { this.RaiseAndSetIfChanged(ref _email, value); }
    }

    public string Password
    {
        get { return _password; }
        set { this.RaiseAndSetIfChanged(ref _password, value); }
    }

    /// <summary>
    /// Setting the provider also recomputes IsOauthProvider, which is true only for GoogleOAuth and
    /// Microsoft365OAuth.
    /// </summary>
    public MailProvider SelectedMailProvider
    {
        get { return _selectedMailProvider; }
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedMailProvider, value);
            IsOauthProvider = value == MailProvider.GoogleOAuth || value == MailProvider.Microsoft365OAuth;
        }
    }

    public bool IsOauthProvider
    {
        get { return _isOauthProvider; }
        private set { this.RaiseAndSetIfChanged(ref _isOauthProvider, value); }
    }
}
