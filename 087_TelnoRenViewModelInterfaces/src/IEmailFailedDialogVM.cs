/*
 * Declares a dialog that exposes a recipient string and an error message, with retry, save-file
 * and cancel commands.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IEmailFailedDialogVM : IDialogVM
    {
        ICommand RetryCommand { get; }

        ICommand SaveFileCommand { get; }

        ICommand CancelCommand { get; }

        string To { get; }

        string ErrorMessage { get; }
    }
}
