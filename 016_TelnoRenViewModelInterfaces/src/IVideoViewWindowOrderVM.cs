/*
 * Holds the window order for a ViewPort: settable ordered lists of capture and playback window
 * view models, plus a read-only CurrentReorderedWindowVMs list.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;


namespace TelnoRen.ViewModel.Interfaces
{
    public interface IVideoViewWindowOrderVM : IReactiveObject
    {
        List<IViewPortWindowVM> ReorderedCaptureWindowVMs { get; set; }
        List<IViewPortWindowVM> ReorderedPlaybackWindowVMs { get; set; }
        List<IViewPortWindowVM> CurrentReorderedWindowVMs { get; }
        ViewPort ViewPort { get; }
    }
}
