/*
 * Carries the export-data dialog view model, fixed at construction, to its opener.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.Events;

public sealed class OpenExportDataDialogEventArgs
{
    public IExportDataDialogVM ViewModel { get; }


    public OpenExportDataDialogEventArgs(IExportDataDialogVM viewModel)
    {
        ViewModel = viewModel;
    }
}
