/*
 * Carries the bodyweight dialog view model, fixed at construction, to the dialog's opener.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.Analysis.Events;

public sealed class OpenBodyweightDialogEventArgs
{
    public IBodyweightDialogVM ViewModel { get; }

    public OpenBodyweightDialogEventArgs(IBodyweightDialogVM viewModel)
    {
        ViewModel = viewModel;
    }
}
