/*
 * Base for sign-in dialogs: it wraps the three abstract async steps in lazily created reactive
 * commands and records their outcome in IsAuthenticated. Authenticating also sets
 * IsLoginInProgress for its duration, while the silent check leaves that flag alone. Derived
 * classes can ask the view to show a browser window through ShowOAuthWindow.
 */
using TelnoRen.ViewModel.Interfaces;
using System.Reactive;
using System.Windows.Input;
using ReactiveUI;
using MelraLin.Networking.OAuth;
using MelraLin.WpfFramework.VM;

namespace TelnoRen.ViewModel.General
{
    public abstract class OAuthLoginVM : ViewModelDialogBase, IOAuthLoginVM
    {
        private ICommand? _authenticateCommand;
        private ICommand? _clearAuthenticationCommand;
        private bool _isAuthenticated;
        private bool _isLoginInProgress;
        private ICommand? _tryAuthenticateCommand;

        /// <summary>
        /// Each command is created on first access and cached, so repeated reads return the same
        /// instance.
        /// </summary>
        public ICommand ClearAuthenticationCommand => _clearAuthenticationCommand ??= ReactiveCommand.CreateFromTask(
            async () =>
            {
                await ClearAuthenticationAsync();
                // Set after the clear step completes, whatever the derived implementation did
                // inside it.
                IsAuthenticated = false;
            });

        public ICommand AuthenticateCommand => _authenticateCommand ??= ReactiveCommand.CreateFromTask(
            async () =>
            {
                IsLoginInProgress = true;
                try
                {
                    IsAuthenticated = await AuthenticateAsync();
                }
                finally
                {
                    // Reset in finally so that a throwing AuthenticateAsync cannot leave the
                    // progress flag stuck on; in that case IsAuthenticated keeps its previous
                    // value.
                    IsLoginInProgress = false;
                }
            });

        public ICommand CheckAuthenticationCommand => _tryAuthenticateCommand ??=
            ReactiveCommand.CreateFromTask(async () => IsAuthenticated = await CheckAuthenticateAsync());

        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            private set => _isAuthenticated = this.RaiseAndSetIfChanged(ref _isAuthenticated, value);
        }

        public bool IsLoginInProgress
        {
            get => _isLoginInProgress;
            private set => _isLoginInProgress = this.RaiseAndSetIfChanged(ref _isLoginInProgress, value);
        }

        /// <summary>
        /// Starts with an empty handler, so FireShowOAuthWindow can invoke it when nothing has
        /// subscribed.
        /// </summary>
        public event Action<IOAuthBrowserParser> ShowOAuthWindow = _ => { };

        protected void FireShowOAuthWindow(IOAuthBrowserParser browserParser)
        {
            ShowOAuthWindow.Invoke(browserParser);
        }

        protected abstract Task ClearAuthenticationAsync();
        protected abstract Task<bool> AuthenticateAsync();
        protected abstract Task<bool> CheckAuthenticateAsync();
    }
}
