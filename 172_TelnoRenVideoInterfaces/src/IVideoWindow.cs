/*
 * Contract to add or remove a video window for an IVideoElement, or reset all of them.
 */
namespace TelnoRen.Video.Interfaces
{
	public interface IVideoWindow
	{
		void AddVideoWindow(IVideoElement element);
		void RemoveVideoWindow(IVideoElement element);
		void ResetVideoWindows();
	}
}
