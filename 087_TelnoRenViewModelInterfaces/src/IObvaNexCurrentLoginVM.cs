using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Current login
    /// </summary>
    public interface IObvaNexCurrentLoginVM
    {
        /// <summary>
        /// Perform login
        /// </summary>
        Task LoginAsync();

        /// <summary>
        /// Are we logged in?
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary>
        /// Did login fail?
        /// </summary>
        bool IsLoginFailed { get; }

        /// <summary>
        /// Logout command
        /// </summary>
        ICommand LogoutCommand { get; }

        /// <summary>
        /// Login dialog command
        /// </summary>
        ICommand LoginCommand { get; }

        /// <summary>
        /// User profile VM
        /// </summary>
        IObvaNexUserProfileVM UserProfileVM { get; }

        /// <summary>
        /// Command for showing ObvaNexDialog view model
        /// </summary>
        ICommand ShowObvaNexDialogCommand { get; }

        /// <summary>
        /// Login occurs when login dialog should be shown
        /// </summary>
        event Func<IObvaNexLoginDialogVM, Task> ShowLoginDialogAsync;

        /// <summary>
        /// Event that should show ObvaNexDialog view model
        /// </summary>
        event Action<IObvaNexDialogVM> ShowObvaNexDialog;
    }
}
