/*
 * One published release: id, type, URL, version string, active and pulled flags, and release date.
 * The version string is checked against RegexPatterns.Version whenever the object is validated,
 * and VersionTyped parses it on demand.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using TelnoRen.Licensing.Core.Api.v2.Types;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class VersionReleaseInfoDto
    {
        public VersionReleaseInfoDto(int id, ReleaseType releaseType, string url, Version version, bool isActive, bool isPulled, DateTime released)
        {
            Id = id;
            ReleaseType = releaseType;
            Url = url;
            // Version.ToString keeps only the components that were set, so a three-part Version
            // produces "x.y.z".
            Version = version.ToString();
            IsActive = isActive;
            IsPulled = isPulled;
            Released = released;
        }

        public VersionReleaseInfoDto()
        {

        }

        public int Id { get; set; }
        public ReleaseType ReleaseType { get; set; }
        public string Url { get; set; }

        [RegularExpression(RegexPatterns.Version)]
        public string Version { get; set; }
        public bool IsActive { get; set; }
        public bool IsPulled { get; set; }
        public DateTime Released { get; set; }

        [IgnoreDataMember]
        public Version VersionTyped => System.Version.Parse(Version);
    }
}
