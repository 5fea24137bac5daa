/*
 * Carries a data-sharing consent view model, the same type as the consent dialog uses, to the
 * privacy dialog opener.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.Privacy.Events;

public sealed class OpenPrivacyDialogEventArgs
{
    public TelnoRen.ViewModel.Interfaces.DataSharing.IDataSharingConsentVM ViewModel { get; }

    public OpenPrivacyDialogEventArgs(TelnoRen.ViewModel.Interfaces.DataSharing.IDataSharingConsentVM viewModel)
    {
        ViewModel = viewModel;
    }
}
