/*
 * Event arguments that hand a question view model to the handler that opens the dialog.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class OpenQuestionDialogEventArgs : EventArgs
    {
        public IQuestionVM ViewModel;

        public OpenQuestionDialogEventArgs(IQuestionVM viewModel)
        {
            this.ViewModel = viewModel;
        }
    }
}
