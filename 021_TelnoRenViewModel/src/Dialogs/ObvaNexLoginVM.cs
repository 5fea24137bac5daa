/*
 * Backs the ObvaNex login form. It fills in remembered credentials, keeps CanTryLogin true only
 * while both fields hold non-blank text, and writes the remember flag to settings as it changes. A
 * login attempt first logs out, then awaits the model's login. It sets the failed, in-progress and
 * success flags to match the outcome, and saves settings and closes the dialog only on success.
 */
namespace TelnoRen.ViewModel.Dialogs;

using MelraLin.Networking.IS;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using Model.Online;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Threading.Tasks;

/// <summary>
/// Login dialog view model that preloads remembered credentials and, on success, saves the username
/// and, when remembering is on, the encrypted password to settings.
/// </summary>
public sealed class ObvaNexLoginVM : GenericLoginVM, IObvaNexLoginDialogVM
{
    private readonly GeneralSettings _settings;
    private readonly TelnoRenOnlineModel _onlineModel;
    /// <summary>
    /// Holds the two reactive subscriptions made in the constructor, so that Dispose can release
    /// them together.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();

    public ObvaNexLoginVM(GeneralSettings settings, TelnoRenOnlineModel onlineModel)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(onlineModel);

        _settings = settings;
        _onlineModel = onlineModel;

        // Credentials are only preloaded when remembering is on; otherwise Username and Password
        // keep their defaults.
        if (settings.ObvaNexRememberLogin)
        {
            Username = settings.ObvaNexUsername;
            Password = settings.GetDecryptedOnlinePassword();
        }

        RememberLoginDetails = settings.ObvaNexRememberLogin;

        ShowCreateNewAccount = true;
        ShowForgotLogin = true;

        UpdateCanTryLogin();

        // Each change of RememberLoginDetails is passed to UpdateAndSaveIfNeeded for
        // ObvaNexRememberLogin. This happens as the user toggles it, not only after a successful
        // login.
        _cds.Add(this.WhenAnyValue(v => v.RememberLoginDetails)
            .SubCatchLog(v => _settings.UpdateAndSaveIfNeeded(v => v.ObvaNexRememberLogin, v)));

        // Applies the same rule as UpdateCanTryLogin whenever either field changes. For example,
        // username "a" with password " " gives false.
        _cds.Add(this.WhenAnyValue(vm => vm.Username, vm => vm.Password,
            (username, password) => !string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            .SubCatchLog(canLogin => CanTryLogin = canLogin));
    }

    protected override void CreateNewAccount()
    {
        BrowserHelper.Browser.TryOpenUrl(TelnoRenOnlineModel.CreateNewAccountURI.AbsoluteUri);
    }

    protected override void ForgotLogin()
    {
        BrowserHelper.Browser.TryOpenUrl(TelnoRenOnlineModel.ForgotPasswordURI.AbsoluteUri);
    }

    protected override async Task TryLoginAsync()
    {
        IsLoginInProgress = true;

        // Log out first to clear any previous tokens
        _onlineModel.LoginModel.LogOut(saveSettings: true);

        try
        {
            await _onlineModel.LoginModel.TryLogInAsync(Username, Password);

            IsLoginFailed = false;
            IsLoginInProgress = false;
            IsLoginSuccess = true;

            Log.VM.Info($"TryLogin succeeded ({Username})");

            // The username is stored on every success, but the encrypted password only when
            // remembering is on.
            _settings.ObvaNexUsername = Username;
            if (RememberLoginDetails)
            {
                _settings.SetOnlinePasswordEncrypted(Password);
            }
            _settings.Save();

            // The dialog closes only on this path, so after a failure or cancellation it stays
            // open for another try.
            RaiseCloseDialog();
        }
        catch (OperationCanceledException)
        {
            // A cancelled attempt counts as neither failure nor success, so no error state is
            // shown.
            IsLoginFailed = false;
            IsLoginInProgress = false;
            IsLoginSuccess = false;
        }
        catch (ObvaNexLoginModelException x)
        {
            IsLoginFailed = true;
            IsLoginInProgress = false;
            IsLoginSuccess = false;

            // Login errors from the model are logged at Info, while any other exception is logged
            // at Error below.
            Log.VM.Info(x, $"TryLogin failed ({Username})");
        }
        catch (Exception x)
        {
            IsLoginFailed = true;
            IsLoginInProgress = false;
            IsLoginSuccess = false;

            Log.VM.Error(x, $"TryLogin failed ({Username})");
        }
    }

    protected override void UpdateCanTryLogin()
    {
        CanTryLogin = !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);
    }

    public void Dispose()
    {
        _cds?.Dispose();
    }
}
