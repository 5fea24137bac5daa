/*
 * Outcome codes for a version-3 licence check. Successes are small numbers, and errors start at
 * 1000.
 */
namespace TelnoRen.Licensing.Core.Api
{
    public enum VerifyLicenseStatusCodeV3
    {
        Undefined = 0,

        Ok = 1,
        Ok_MachineIdChanged = 2,

        Error_LicenseBanned = 1000,
        Error_LicenseNotActive = 1001,
        Error_LicenseRegisteredOnOtherComputer = 1002,
        Error_VersionNotAllowed = 1100,
    }
}
