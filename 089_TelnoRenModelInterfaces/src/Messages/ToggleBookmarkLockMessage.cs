/*
 * Carries no data, so every instance compares equal to any other.
 */
namespace TelnoRen.Model.Interfaces.Messages
{
    public sealed record ToggleBookmarkLockMessage();

}
