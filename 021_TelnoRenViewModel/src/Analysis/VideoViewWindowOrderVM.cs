/*
 * Publishes the viewport window order that fits the current system state: the capture list in
 * Capture, the playback list in Playback and null while Idle. The constructor maps each distinct
 * state from the system state stream to an observable of the matching list property. It then
 * switches to the latest of these and exposes the result through an ObservableAsPropertyHelper.
 * Callers assign ReorderedCaptureWindowVMs or ReorderedPlaybackWindowVMs, and
 * CurrentReorderedWindowVMs follows only the one for the active state. Dispose ends that
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

public sealed class VideoViewWindowOrderVM : ReactiveObject, IDisposable, IVideoViewWindowOrderVM
{
    private readonly ObservableAsPropertyHelper<List<IViewPortWindowVM>> _reorderedWindowVMProp;

    private List<IViewPortWindowVM> _reorderedCaptureWindowVMs = [];

    private List<IViewPortWindowVM> _reorderedPlaybackWindowVMs = [];

    private bool _isDisposed;

    public ViewPort ViewPort { get; }

    public VideoViewWindowOrderVM(ViewPort viewPort, ISystemStateModel systemStateModel)
    {
        ArgumentNullException.ThrowIfNull(systemStateModel);
        ViewPort = viewPort;
        _reorderedWindowVMProp = systemStateModel.SystemStateObservable
            .DistinctUntilChanged()
            .Select(v =>
            {
                // A state other than the three listed throws inside Select, which ends the
                // property stream with an error.
                return v switch
                {
                    SystemStateEnum.Capture => this.WhenAnyValue(vm => vm.ReorderedCaptureWindowVMs)!,
                    SystemStateEnum.Idle => Observable.Return<List<IViewPortWindowVM>?>(null)!,
                    SystemStateEnum.Playback => this.WhenAnyValue(vm => vm.ReorderedPlaybackWindowVMs),
                    _ => throw new ArgumentOutOfRangeException(nameof(v), v, null)
                };
            })
            .Switch()
            .ToProperty(this, vm => vm.CurrentReorderedWindowVMs);
    }

    public List<IViewPortWindowVM> CurrentReorderedWindowVMs => _reorderedWindowVMProp.Value;

    public List<IViewPortWindowVM> ReorderedCaptureWindowVMs
    {
        get => _reorderedCaptureWindowVMs;
        // RaiseAndSetIfChanged notifies only when a different list instance is assigned, so
        // changing the current list in place does not refresh CurrentReorderedWindowVMs.
        set => this.RaiseAndSetIfChanged(ref _reorderedCaptureWindowVMs, value);
    }

    public List<IViewPortWindowVM> ReorderedPlaybackWindowVMs
    {
        get => _reorderedPlaybackWindowVMs;
        set => this.RaiseAndSetIfChanged(ref _reorderedPlaybackWindowVMs, value);
    }

    public void Dispose()
    {
        if (_isDisposed) return;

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
