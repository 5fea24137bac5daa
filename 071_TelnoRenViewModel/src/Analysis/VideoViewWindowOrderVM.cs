using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using IViewPortWindowCaptureVM = TelnoRen.ViewModel.Interfaces.IViewPortWindowCaptureVM;
using IViewPortWindowVM        = TelnoRen.ViewModel.Interfaces.IViewPortWindowVM;
using IVideoViewWindowOrderVM  = TelnoRen.ViewModel.Interfaces.IVideoViewWindowOrderVM;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
///     VM holding the display order of the view port windows, one list for capture and one for playback.
///     <see cref="CurrentReorderedWindowVMs"/> follows the list that matches the current system state.
/// </summary>
public sealed class VideoViewWindowOrderVM : ReactiveObject, IDisposable, IVideoViewWindowOrderVM
{
    private readonly ObservableAsPropertyHelper<List<IViewPortWindowVM>> _reorderedWindowVMProp;
    private          bool                                           _isDisposed;

    /// <summary>
    ///     Creates an instance used to reorder the list of views.
    /// </summary>
    /// <param name="viewPort"></param>
    /// <param name="systemStateModel"></param>
    public VideoViewWindowOrderVM(ViewPort viewPort, ISystemStateModel systemStateModel)
    {
        ArgumentNullException.ThrowIfNull(systemStateModel);
        
        ViewPort = viewPort;

        // Each system state picks which list feeds CurrentReorderedWindowVMs. Switch drops the
        // previous list's subscription, so a later change to the capture order is not seen while
        // in playback, and the reverse.
        _reorderedWindowVMProp = systemStateModel
                                 .SystemStateObservable
                                 .DistinctUntilChanged()
                                 .Select(v => v switch
                                              {
                                                  SystemStateEnum.Initialized => Observable.Return(
                                                                                     (List<IViewPortWindowVM>
                                                                                          ?) null),

                                                  SystemStateEnum.Capture => this
                                                                            .WhenAnyValue(vm => vm
                                                                                .ReorderedCaptureWindowVMs),
                                                  SystemStateEnum.Playback => this
                                                                              .WhenAnyValue(vm => vm
                                                                               .ReorderedPlaybackWindowVMs),
                                                  _ => throw new ArgumentOutOfRangeException(nameof(v), v, null)
                                              })
                                 .Switch()
                                 .ToProperty(this,
                                             vm => vm.CurrentReorderedWindowVMs);
    }

    /// <summary>
    ///     The current list of <see cref="IViewPortWindowVM"/> VMs that are used in the multi-video view.
    /// </summary>
    public List<IViewPortWindowVM> CurrentReorderedWindowVMs => _reorderedWindowVMProp.Value;

    /// <summary>
    ///     The display order of capture <see cref="IViewPortWindowVM"/> VMs that correspond
    ///     to different views. This order determines the order of camera displayed in the UI.
    /// </summary>
    public List<IViewPortWindowVM> ReorderedCaptureWindowVMs
    {
        get => _reorderedCaptureWindowVMs;
        // Change notification fires only when a new list is assigned. Reordering the existing list
        // in place does not update CurrentReorderedWindowVMs.
        set => this.RaiseAndSetIfChanged(ref _reorderedCaptureWindowVMs,
                                         value);
    }

    /// <summary>
    ///     The display order of playback <see cref="IViewPortWindowVM"/> VMs that correspond
    ///     to different views. This order determines the order of camera displayed in the UI.
    /// </summary>
    public List<IViewPortWindowVM> ReorderedPlaybackWindowVMs
    {
        get => _reorderedPlaybackWindowVMs;
        set => this.RaiseAndSetIfChanged(ref _reorderedPlaybackWindowVMs,
                                         value);
    }

    /// <summary>
    /// Both lists start empty, so in capture or playback CurrentReorderedWindowVMs is never null
    /// until a null is assigned.
    /// </summary>
    private List<TelnoRen.ViewModel.Interfaces.IViewPortWindowVM> _reorderedCaptureWindowVMs  = [];
    private List<TelnoRen.ViewModel.Interfaces.IViewPortWindowVM> _reorderedPlaybackWindowVMs = [];

    /// <summary>
    ///     The view port this VM belongs to.
    /// </summary>
    public ViewPort ViewPort { get; }

    public void Dispose()
    {
        // A repeated Dispose does nothing. The flag is set in finally, so even a throwing dispose
        // is not retried.
        if(_isDisposed) return;
        try
        {
            _reorderedWindowVMProp.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
