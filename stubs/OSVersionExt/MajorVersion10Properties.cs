// Stand-in for OSVersionExt: the registry values Windows 10 and later add to the version.
namespace OSVersionExtension
{
    public sealed class MajorVersion10Properties
    {
        public MajorVersion10Properties(string displayVersion, string releaseId, string ubr)
        {
            DisplayVersion = displayVersion;
            ReleaseId = releaseId;
            UBR = ubr;
        }

        /// <summary>The release name, e.g. "22H2" (ReleaseId on releases before 20H2).</summary>
        public string DisplayVersion { get; }

        public string ReleaseId { get; }

        /// <summary>Update build revision.</summary>
        public string UBR { get; }
    }
}
