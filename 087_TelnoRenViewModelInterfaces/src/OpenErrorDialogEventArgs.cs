/*
 * Event data that carries the error view model an error dialog should show.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public class OpenErrorDialogEventArgs : EventArgs
    {
        public IErrorVM ViewModel;

        public OpenErrorDialogEventArgs(IErrorVM viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
