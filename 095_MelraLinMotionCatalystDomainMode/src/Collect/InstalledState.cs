/*
 * Installation states relative to a required version; NotInstalled is value 0, the default.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public enum InstalledState
    {
        NotInstalled,
        Installed,
        OldVersion,
        NewerversionThanRequired,
        Unknown
    }

    
}
