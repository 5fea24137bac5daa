/*
 * The version part of an XML response. It carries update flags and up to three version entries:
 * Latest, LatestEligible and Current. Each entry keeps its version as a string, and VersionWrapper
 * parses it on every read.
 */
using System;
using System.Xml.Serialization;
using TelnoRen.Licensing.Core.Api.v2.Types;

namespace TelnoRen.Licensing.Core.Api.v2.Dto
{
    public class ResponseVersions
    {
        public ResponseVersions()
        {

        }

        /// <summary>
        /// Current is not set here and stays null.
        /// </summary>
        public ResponseVersions(bool newVersionAvailable, bool canUpgrade, ResponseVersion latest, ResponseVersion latestEligible)
        {
            NewVersionAvailable = newVersionAvailable;
            CanUpgrade = canUpgrade;
            Latest = latest;
            LatestEligible = latestEligible;
        }

        [XmlAttribute]
        public bool NewVersionAvailable { get; set; }

        [XmlAttribute]
        public bool CanUpgrade { get; set; }

        [XmlElement]
        public ResponseVersion Latest { get; set; }

        [XmlElement]
        public ResponseVersion LatestEligible { get; set; }

        /// <summary>
        /// The running version's own entry; the server sends it only when the licence covers that version.
        /// </summary>
        [XmlElement]
        public ResponseVersion Current { get; set; }
    }

    /// <summary>
    /// One downloadable version: its number, a direct URL, a download-page URL and a release type,
    /// all written as attributes.
    /// </summary>
    public class ResponseVersion
    {
        public ResponseVersion()
        {

        }

        public ResponseVersion(Version version, string url, string downloadPageUrl, ReleaseType releaseType)
        {
            // Version.ToString prints only the components that were defined, so new Version(1, 2)
            // is stored as "1.2".
            Version = version.ToString();
            URL = url;
            DownloadPageURL = downloadPageUrl;
            ReleaseType = releaseType;
        }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string URL { get; set; }

        [XmlAttribute]
        public string DownloadPageURL { get; set; }

        [XmlAttribute]
        public ReleaseType ReleaseType { get; set; }

        [XmlIgnore]
        public Version VersionWrapper
        {
            // Parses on every access and throws on null or malformed text. For example, "1.2.3"
            // becomes major 1, minor 2, build 3.
            get { return System.Version.Parse(Version); }
        }
    }
}
