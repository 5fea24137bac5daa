/*
 * The payload of a version-3 licence check: key, machine id, client version, random token and
 * product. DataAnnotations limit the strings to 1000 characters and require the version to match
 * RegexPatterns.Version. VersionTyped is excluded from data-contract serialization and is parsed
 * from the string on each read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class VerifyLicenseDto
    {
        /// <summary>
        /// version.ToString() keeps only the defined components, so 2.5 is sent as "2.5", which the
        /// version pattern accepts.
        /// </summary>
        public VerifyLicenseDto(string licenseKey, string machineId, Version version, string randomToken, LicenseProducts product)
        {
            LicenseKey = licenseKey;
            MachineId = machineId;
            Version = version.ToString();
            RandomToken = randomToken;
            Product = product;
        }

        public VerifyLicenseDto()
        {

        }

        [Required]
        [StringLength(1000)]
        public string LicenseKey { get; set; }

        [Required]
        [StringLength(1000)]
        public string MachineId { get; set; }

        [Required]
        [RegularExpression(RegexPatterns.Version)]
        public string Version { get; set; }

        [IgnoreDataMember]
        public Version VersionTyped => System.Version.Parse(Version);

        [Required]
        [StringLength(1000)]
        public string RandomToken { get; set; }

        [Required]
        public LicenseProducts Product { get; set; }
    }
}
