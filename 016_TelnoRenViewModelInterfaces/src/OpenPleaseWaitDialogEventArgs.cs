/*
 * Event data carrying the IPleaseWaitDialogVM to display. It is a public readonly field, set once
 * and not checked for null.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class OpenPleaseWaitDialogEventArgs: System.EventArgs
    {
        public readonly IPleaseWaitDialogVM ViewModel;

        public OpenPleaseWaitDialogEventArgs(IPleaseWaitDialogVM viewModel)
        {
            this.ViewModel = viewModel;
        }
    }
}
