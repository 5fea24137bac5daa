/*
 * Outcome codes for a licence check. Zero is undefined, 1xx values are successes and 2xx values
 * are failures.
 */
using TelnoRen.Licensing.Core.Api.v2.Types;

namespace TelnoRen.Licensing.Core.Api
{
    public enum VerifyLicenseStatusCode
    {
        Undefined = 0,

        Ok_FirstTimeUsed = 101,
        Ok = 102,
        Ok_MachineIdChanged = 103,

        Failed_LicenseNotFound = 201,
        Failed_LicenseRegisteredOnOtherComputer = 202,
        Failed_LicenseBanned = 203,
        Failed_LicenseNotActivated = 204,
    }
}
