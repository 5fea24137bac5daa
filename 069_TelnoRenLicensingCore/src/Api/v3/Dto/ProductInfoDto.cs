/*
 * Licensed product details as a record, so two instances with equal property values compare equal.
 * OwnerName and ProductVersion start as empty strings, while the date, count, switch and license
 * fields start at their type defaults.
 */
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using TelnoRen.Licensing.Core.Api.Enum;
using System;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public record ProductInfoDto
    {
        public ProductInfoDto()
        {
            OwnerName = String.Empty;
            ProductVersion = String.Empty;
        }

        public string OwnerName { get; set; }
        public LicenseType LicenseType { get; set; }
        public string ProductVersion { get; set; }
        public DateTime UpdatesExpire { get; set; }
        /// <summary>
        /// Nullable, unlike UpdatesExpire, so a missing value stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? LicenseExpires { get; set; }
        public int CameraCount { get; set; }
        public bool LaunchMonitorSupport { get; set; }
        public bool HighSpeedSupport { get; set; }
        public LicenseSoftwareBranding Branding { get; set; }
        public LicenseProducts Products { get; set; }
    }
}
