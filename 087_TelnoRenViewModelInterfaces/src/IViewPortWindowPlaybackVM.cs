/*
 * A playback viewport window that adds a read-only integer position tag.
 */
namespace TelnoRen.ViewModel.Interfaces;

public interface IViewPortWindowPlaybackVM : IViewPortWindowVM
{
    int PositionTag { get; }
}
