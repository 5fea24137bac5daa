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
        Unknown,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        NewerVersion = NewerversionThanRequired,
        UnableToCheckIfInstalled = Unknown,
    }
}
