/*
 * Where a bookmark's time comes from; Default (0) applies when unset.
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum BookmarkTimeSource
    {
        Default,

        UserConfigured,
    }
}
