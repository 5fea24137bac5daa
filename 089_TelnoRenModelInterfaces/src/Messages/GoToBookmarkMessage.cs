/*
 * Message record asking to jump to a bookmark; the viewport index defaults to -1.
 */
namespace TelnoRen.Model.Interfaces.Messages;

public sealed record GoToBookmarkMessage(int BookmarkIndex, int ViewPortIndex = -1);
