/*
 * Carries the key-metrics-missing view model, fixed at construction, to the handler opening that
 * dialog.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.DataBoxes.Events;

public sealed class OpenKeyMetricsMissingDialogEventArgs
{
    public IKeyMetricsMissingVM ViewModel { get; }

    public OpenKeyMetricsMissingDialogEventArgs(IKeyMetricsMissingVM viewModel)
    {
        ViewModel = viewModel;
    }
}
