/*
 * Provides the shared state and commands for a login dialog, with derived classes supplying the
 * account creation, password recovery and login logic through the abstract methods. The bound
 * commands wrap those methods, and the reactive properties notify the view of credential and
 * status changes. The indexer feeds WPF validation with required-field messages for the username
 * and password.
 */
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.WpfFramework.Dialogs;

namespace TelnoRen.ViewModel.General
{
    /// <summary>
    /// Base class for generic OAuth logins, e.g youtube, facebook, twitter, linkedin...
    /// </summary>
    public abstract class GenericLoginVM : ViewModelDialogReactiveBase, IGenericLoginVM, IDataErrorInfo
    {
        private ICommand _createNewYouTubeAccountCommand;
        private ICommand _forgotLoginCommand;

        /// <summary>
        /// Says if it is okay to press the login button
        /// </summary>
        [Reactive]
        public bool CanTryLogin { get; set; }

        public ICommand CreateNewAccountCommand
        {
            get
            {
                // Each command is created on first access and cached, so every binding receives
                // the same instance.
                return _createNewYouTubeAccountCommand ?? (_createNewYouTubeAccountCommand = new DelegateCommand(CreateNewAccount));
            }
        }

        /// <summary>
        /// An empty string reports no object-level error; per-property errors come from the
        /// indexer.
        /// </summary>
        public string Error => string.Empty;

        public ICommand ForgotLoginCommand
        {
            get
            {
                return _forgotLoginCommand ?? (_forgotLoginCommand = new DelegateCommand(ForgotLogin));
            }
        }

        [Reactive]
        public bool IsLoginFailed { get; set; }

        [Reactive]
        public bool IsLoginInProgress { get; set; }

        [Reactive]
        public bool IsLoginSuccess { get; set; }

        [Reactive]
        public string Password { get; set; }

        [Reactive]
        public bool RememberLoginDetails { get; set; }

        [Reactive]
        public bool ShowCreateNewAccount { get; protected set; }

        public bool ShowForgotLogin { get; protected set; }

        private DelegateCommand _testAuthenticationCommand;

        public ICommand TryLoginCommand
        {
            get 
            { 
                // The async lambda awaits the derived login; any exception shows a generic error
                // dialog and is then rethrown unchanged, so the failure is not swallowed here.
                return _testAuthenticationCommand ?? (_testAuthenticationCommand = new DelegateCommand(
                    async () =>
                    {
                        try
                        {
                            await TryLoginAsync();
                        }
                        catch (Exception)
                        {
                            MessageDialog.Current.ShowErrorDialog("Login failed", "Login failed due to an unknown error.");
                            throw;
                        }
                    })); 
            }
        }

        [Reactive]
        public string Username { get; set; }

        protected abstract void CreateNewAccount();

        protected abstract void ForgotLogin();

        protected abstract Task TryLoginAsync();

        /// <summary>
        /// Nothing in this class calls it.
        /// </summary>
        protected abstract void UpdateCanTryLogin();

        /// <summary>
        /// Returns an empty string for a valid property and for any name other than Username or
        /// Password; for example, a null or empty Password yields the required-field message.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Username":
                    {
                        if (string.IsNullOrEmpty(Username)) return "Username is a required field";
                        break;
                    }
                    case "Password":
                    {
                        if (string.IsNullOrEmpty(Password)) return "Password is a required field";
                        break;
                    }
                }
                return string.Empty;
            }
        }
    }
}
