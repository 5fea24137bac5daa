/*
 * A playback viewport window that adds a read-only PositionTag.
 */
namespace TelnoRen.ViewModel.Interfaces

{
    public interface IViewPortWindowPlaybackVM : IViewPortWindowVM
    {
        int PositionTag { get; }
    }
}
