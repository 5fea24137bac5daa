/*
 * Event data that hands an IProcessingPleaseWaitVM to its handlers. The constructor stores the
 * argument without a null check, so ViewModel can be null.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Dialogs.Recordings.Events
{
    public sealed class OpenProcessImportRecordingsDialogEventArgs: System.EventArgs
    {
      public TelnoRen.ViewModel.Interfaces.IProcessingPleaseWaitVM ViewModel { get; }

        public OpenProcessImportRecordingsDialogEventArgs( TelnoRen.ViewModel.Interfaces.IProcessingPleaseWaitVM viewModel)
        {
            this.ViewModel = viewModel;
        }
    }
}
