namespace MelraLin.Collect.Core
{
    public enum InstalledState
    {
        /// <summary>
        /// NotInstalled is zero, so it is the default value; Unknown is last, not the default.
        /// </summary>
        NotInstalled,
        Installed,
        OldVersion,
        NewerversionThanRequired,
        Unknown
    }
}
