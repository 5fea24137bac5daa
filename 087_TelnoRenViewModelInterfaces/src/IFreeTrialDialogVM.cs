/*
 * Declares a dialog that adds only an OK command and a cancel command to IDialogVM.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IFreeTrialDialogVM
        : IDialogVM
    {
        ICommand CancelCommand { get; }

        ICommand OKCommand { get; }
    }
}
