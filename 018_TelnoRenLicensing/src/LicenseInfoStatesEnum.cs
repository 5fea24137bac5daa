/*
 * Lists thirteen license states; all but NoWarning and WaitingState are named as warnings.
 */
namespace TelnoRen.Licensing
{
    public enum LicenseInfoStatesEnum
    {
        /// <summary>
        /// Being first, it is zero, so an unset value of this enum reads as NoWarning.
        /// </summary>
        NoWarning,
        WarnUpdatesSoonExpireState,
        WarnUpdatesExpiredState,
        WarnLicenseSoonExpireState,
        WarnLicenseExpiredState,
        WarnIllegalVersionState,
        WarnNewVersionState,
        WarnInvalidLicense,
        WarnProductNotSupported,
        WaitingState,
        WarnNoLicenseInstalled,
        WarnLicenseWithoutActivities,
        WarnLicenseServerUnreachable
    }
}
