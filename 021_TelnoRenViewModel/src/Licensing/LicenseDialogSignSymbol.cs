/*
 * Status symbols a license dialog can show, including a remote-check progress indicator.
 */
namespace TelnoRen.ViewModel.Licensing;

internal enum LicenseDialogSignSymbol
{
    None,
    LicenseOk,
    LicenseWarning,
    RemoteCheckProgressIndicator,
}
