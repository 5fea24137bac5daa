/*
 * License dialog states, from 0 for TrialState up to 4 for WarnReboot.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum LicenseDialogStatesEnum
{
    TrialState,
    NewUserState,
    InfoState,
    NewLicenseState,
    WarnReboot
}
