/*
 * Base for OAuth sign-in dialogs. It lazily creates commands that call the derived class's
 * ClearAuthenticationAsync, AuthenticateAsync and CheckAuthenticateAsync and store the outcome in
 * IsAuthenticated. IsAuthenticated has a private setter, so only these commands change it.
 * AuthenticateCommand also wraps its call in IsLoginInProgress, and ShowOAuthWindow lets derived
 * classes ask a subscriber to show a browser window.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Networking.OAuth;
using MelraLin.WPF.VM;
using TelnoRen.ViewModel.Interfaces;

// ReSharper disable InconsistentNaming

namespace TelnoRen.ViewModel.General;

public abstract class OAuthLoginVM : ViewModelDialogBase, IOAuthLoginVM
{
    private ICommand? _authenticateCommand;
    private ICommand? _clearAuthenticationCommand;
    private bool _isAuthenticated;
    private bool _isLoginInProgress;
    private ICommand? _tryAuthenticateCommand;
    /// <summary>
    /// Starts with an empty handler so raising it with no subscribers does not throw.
    /// </summary>
    public event Action<IOAuthBrowserParser> ShowOAuthWindow = _ =>
    {
    };

    /// <summary>
    /// The ??= caches each command, so every read of the property returns the same instance.
    /// </summary>
    public ICommand ClearAuthenticationCommand => _clearAuthenticationCommand ??= new DelegateCommand(async () =>
    {
        await ClearAuthenticationAsync();
        IsAuthenticated = false;
    });

    public ICommand AuthenticateCommand => _authenticateCommand ??= new DelegateCommand(async () =>
    {
        IsLoginInProgress = true;

        try
        {
            IsAuthenticated = await AuthenticateAsync();
        }
        finally
        {
            // Reset in finally so a throwing AuthenticateAsync does not leave the busy flag set.
            IsLoginInProgress = false;
        }
    });

    public ICommand CheckAuthenticationCommand => _tryAuthenticateCommand ??= new DelegateCommand(async () =>
    {
        // Does not touch IsLoginInProgress, so this background check shows no busy state.
        IsAuthenticated = await CheckAuthenticateAsync();
    });

    public bool IsAuthenticated
    {
        get => _isAuthenticated;
        private set => SetValue(ref _isAuthenticated, value);
    }

    public bool IsLoginInProgress
    {
        get => _isLoginInProgress;
        private set => SetValue(ref _isLoginInProgress, value);
    }

    protected void FireShowOAuthWindow(IOAuthBrowserParser browserParser)
    {
        ShowOAuthWindow(browserParser);
    }

    protected abstract Task ClearAuthenticationAsync();

    protected abstract Task<bool> AuthenticateAsync();

    protected abstract Task<bool> CheckAuthenticateAsync();
}
