/*
 * Backs the online login dialog. It prefills and remembers credentials in GeneralSettings, enables
 * login only when both fields hold non-blank text, and runs the login against the online login
 * model. The two subscriptions made in the constructor are collected in _cds and released by
 * Dispose, so the owner has to dispose this VM once the dialog closes. A successful login saves
 * the settings and raises the close request. A failed or cancelled attempt leaves the dialog open,
 * with IsLoginFailed telling the two apart.
 */
using System.Runtime.CompilerServices;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Online;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using Log = MotionCatalyst.Logging.Log;
using BrowserHelper = TelnoRen.Utilities.BrowserHelper;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class ObvaNexLoginVM : GenericLoginVM, IObvaNexLoginDialogVM, IDisposable
{
    private readonly GeneralSettings _settings;
    private readonly TelnoRenOnlineModel _onlineModel;
    private readonly DisposableGroup _cds = new();

    public ObvaNexLoginVM(GeneralSettings settings, TelnoRenOnlineModel onlineModel)
    {
        ArgumentNullException.ThrowIfNull(settings, nameof(settings));
        ArgumentNullException.ThrowIfNull(onlineModel, nameof(onlineModel));

        _settings = settings;
        _onlineModel = onlineModel;
        
        // Stored credentials are loaded only when remember-login was on; otherwise Username and
        // Password keep their base-class values.
        if (settings.ObvaNexRememberLogin)
        {
            Username = settings.ObvaNexUsername;
            Password = settings.GetDecryptedOnlinePassword();
        }
        RememberLoginDetails = settings.ObvaNexRememberLogin;

        ShowCreateNewAccount = true;
        ShowForgotLogin = true;

        // Sets CanTryLogin from the prefilled fields straight away. The subscription below applies
        // the same rule to later edits.
        UpdateCanTryLogin();
        
        // WhenAnyValue also emits the current value when it subscribes, so the setting is written
        // back once here with the value just read.
        _cds.Add(this.WhenAnyValue(v => v.RememberLoginDetails).SubCatchLog(v =>
        {
            _settings.UpdateAndSaveIfNeeded(v => v.ObvaNexRememberLogin, v);
        }));
        
        _cds.Add(this.WhenAnyValue(vm => vm.Username, vm => vm.Password, (username, password) => 
            !string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password)).SubCatchLog(canLogin =>
        {
            CanTryLogin = canLogin;
        }));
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
        // Logging out first means a failed or cancelled attempt leaves no earlier session active.
        _onlineModel.LoginModel.LogOut();
        try
        {
            await _onlineModel.LoginModel.TryLogInAsync(Username, Password);
            IsLoginFailed = false;
            IsLoginInProgress = false;
            IsLoginSuccess = true;
            Log.VM.Info($"TryLogin succeeded ({Username})");
            // The username is saved after every successful login; the password only when
            // remember-login is on.
            _settings.ObvaNexUsername = Username;
            if (RememberLoginDetails)
            {
                _settings.SetOnlinePasswordEncrypted(Password);
            }
            _settings.Save();
            RaiseCloseDialog();
        }
        catch (OperationCanceledException)
        {
            // A cancellation is not reported as a failure, so the error state stays cleared and
            // the dialog stays open.
            IsLoginFailed = false;
            IsLoginInProgress = false;
            IsLoginSuccess = false;
        }
        catch (ObvaNexLoginModelException ex)
        {
            IsLoginFailed = true;
            IsLoginInProgress = false;
            IsLoginSuccess = false;
            //Logging as Info because this are known issues
            Log.VM.Info(ex, $"TryLogin failed ({Username})");
        }
        catch (Exception ex)
        {
            // Unexpected errors show the same failed state as known login errors, but they are
            // logged at Error level.
            IsLoginFailed = true;
            IsLoginInProgress = false;
            IsLoginSuccess = false;
            Log.VM.Error(ex, $"TryLogin failed ({Username})");
        }
    }

    protected override void UpdateCanTryLogin()
    {
        CanTryLogin = !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);
    }

    #region IDisposable
    public void Dispose()
    {
        // Releases the remember-login and validation subscriptions. The settings and online model
        // are not owned here and are left alone.
        _cds?.Dispose();
    }
    #endregion
}
