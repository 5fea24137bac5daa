/*
 * The result of a version-3 licence check. It holds a status code and message, a timestamp, the
 * licence details, the running version's release entry, whether that version may run, and a nested
 * list of available releases.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Licensing.Core.Api.v2.Types;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class VerifyLicenseResultDto
    {
        public VerifyLicenseResultDto()
        {

        }

        /// <summary>
        /// Takes the arguments in a different order from the properties. currentVersionInfo is the
        /// sixth parameter but is assigned last.
        /// </summary>
        public VerifyLicenseResultDto(LicenseDto licenseInfo, VerifyLicenseStatusCodeV3 verificationCode, string verificationMessage, DateTime dateTime, MyUpgradeInfo upgradeInfo, VersionReleaseInfoDto currentVersionInfo, bool canRunCurrentVersion)
        {
            LicenseInfo = licenseInfo;
            VerificationCode = verificationCode;
            VerificationMessage = verificationMessage;
            DateTime = dateTime;
            UpgradeInfo = upgradeInfo;
            CanRunCurrentVersion = canRunCurrentVersion;
            CurrentVersionInfo = currentVersionInfo;
        }

        public VersionReleaseInfoDto CurrentVersionInfo { get; set; }
        public bool CanRunCurrentVersion { get; set; }

        public LicenseDto LicenseInfo { get; set; }

        public VerifyLicenseStatusCodeV3 VerificationCode { get; set; }

        public string VerificationMessage { get; set; }

        public DateTime DateTime { get; set; }

        public MyUpgradeInfo UpgradeInfo { get; set; }

        /// <summary>
        /// Holds the releases that can be upgraded to. Releases is null when built with the empty
        /// constructor.
        /// </summary>
        public class MyUpgradeInfo
        {
            public MyUpgradeInfo()
            {

            }

            public MyUpgradeInfo(IList<VersionReleaseInfoDto> releases)
            {
                Releases = releases;
            }

            public IList<VersionReleaseInfoDto> Releases { get;  set; }
        }
    }
}
