/*
 * Clamp modes, passed for the local and global bounds when asking a timeline's global start.
 */
namespace MelraLin.TimeLine
{
    public enum Clamp
    {
        None,
        Untrimmed,
        Trimmed
    }
}
