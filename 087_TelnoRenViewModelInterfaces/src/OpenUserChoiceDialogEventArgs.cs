/*
 * Event arguments that hand a user-choice view model to the handler that opens the dialog.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class OpenUserChoiceDialogEventArgs : EventArgs
    {
        public IUserChoiceVM ViewModel;

        public OpenUserChoiceDialogEventArgs(IUserChoiceVM viewModel)
        {
            this.ViewModel = viewModel;
        }
    }
}
