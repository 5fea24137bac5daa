/*
 * Attaches, removes or resets video endpoints per integer-indexed slot; each call takes the slot
 * index first.
 */
namespace TelnoRen.Video.Interfaces
{
    public interface IGraphVideoMultiWindow
    {
        void SetVideoWindow(int i, IVideoEndpoint element);
        void RemoveVideoWindow(int i, IVideoEndpoint element);
        void ResetVideoWindows(int i);
    }
}
