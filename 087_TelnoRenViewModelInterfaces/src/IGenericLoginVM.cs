/*
 * Declares a login form. It holds username and password strings and a remember flag, plus three
 * settable state flags for in progress, failed and success. Commands try a login, handle a
 * forgotten login or create an account, and each of the last two has its own show flag.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IGenericLoginVM
    {
        bool CanTryLogin { get; }

        ICommand ForgotLoginCommand { get; }

        bool IsLoginFailed { get; set; }

        bool IsLoginInProgress { get; set; }

        bool IsLoginSuccess { get; set; }

        string Password { get; set; }

        bool RememberLoginDetails { get; set; }

        ICommand TryLoginCommand { get; }

        ICommand CreateNewAccountCommand { get; }

        bool ShowCreateNewAccount { get; }

        bool ShowForgotLogin { get; }

        string Username { get; set; }
    }
}
