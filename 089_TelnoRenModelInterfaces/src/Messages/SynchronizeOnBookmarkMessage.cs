/*
 * Carries only a bookmark index, which is stored without any range check.
 */
namespace TelnoRen.Model.Interfaces.Messages
{
    public sealed record SynchronizeOnBookmarkMessage(int BookmarkIndex);
}
