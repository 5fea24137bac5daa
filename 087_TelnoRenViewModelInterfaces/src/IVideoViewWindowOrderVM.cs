/*
 * Holds reordered capture and playback window lists for one viewport, plus a read-only current
 * list.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces;

public interface IVideoViewWindowOrderVM : IReactiveObject
{
    List<IViewPortWindowVM> ReorderedCaptureWindowVMs { get; set; }
    List<IViewPortWindowVM> ReorderedPlaybackWindowVMs { get; set; }
    List<IViewPortWindowVM> CurrentReorderedWindowVMs { get; }
    ViewPort ViewPort { get; }
}
