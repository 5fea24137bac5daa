using System;
using System.Windows.Input;

using MelraLin.Networking.OAuth;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// OAuth login VM
    /// </summary>
    public interface IOAuthLoginVM
    {
        /// <summary>
        /// Authenticate with OAuth
        /// </summary>
        ICommand AuthenticateCommand { get; }

        /// <summary>
        /// Check if user is authenticated.
        /// </summary>
        ICommand CheckAuthenticationCommand { get; }

        /// <summary>
        /// Is the user authenticated?
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// Is login in progress?
        /// </summary>
        bool IsLoginInProgress { get; }

        /// <summary>
        /// Clear OAuth authentication.
        /// </summary>
        ICommand ClearAuthenticationCommand { get; }

        /// <summary>
        /// Occurs when OAuth window needs to be shown.
        /// </summary>
        event Action<IOAuthBrowserParser> ShowOAuthWindow;
    }
}
