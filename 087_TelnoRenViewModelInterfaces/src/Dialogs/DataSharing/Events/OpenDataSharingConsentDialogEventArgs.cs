/*
 * Carries a data-sharing consent view model to the consent dialog's opener; the privacy dialog
 * args carry the same view-model type.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.DataSharing.Events;

public sealed class OpenDataSharingConsentDialogEventArgs 
{
    public TelnoRen.ViewModel.Interfaces.DataSharing.IDataSharingConsentVM ViewModel { get; }

    public OpenDataSharingConsentDialogEventArgs(TelnoRen.ViewModel.Interfaces.DataSharing.IDataSharingConsentVM viewModel)
    {
        ViewModel = viewModel;
    }
}
