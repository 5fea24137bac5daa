/*
 * A playback-window sample that adds a settable position tag, starting at 0, to the base sample
 * window.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public sealed class ViewPortWindowPlaybackDesignVM : ViewPortWindowDesignVM, IViewPortWindowPlaybackVM
    {
        public int PositionTag { get; set; }
    }
}
