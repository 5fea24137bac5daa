/*
 * Holds the current take-capture state in a BehaviorSubject that starts at Uninitialized, exposes
 * it as a non-blocking observable, and logs each value that is pushed through OnNext.
 */
using System;
using System.Reactive.Subjects;
using ReactiveUI;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Capture;

public sealed class TakeCaptureStateModel : ITakeCaptureStateModel
{
    private readonly BehaviorSubject<TakeCaptureModelStateEnum> _state = new(TakeCaptureModelStateEnum.Uninitialized);
    private readonly DisposableGroup _subscriptions = [];

    public TakeCaptureStateModel()
    {
        State = _state.CastToNonBlocking();

        _subscriptions.Add(_state.Subscribe(v => { Log.Model.Debug($"State: {v}"); }));
    }

    public INonBlockingObservable<TakeCaptureModelStateEnum> State { get; }

    public void Dispose()
    {
        // After the subject is disposed, OnNext throws ObjectDisposedException, so callers must
        // stop pushing states before disposal.
        _state.Dispose();
        _subscriptions.Dispose();
    }

    public void OnNext(TakeCaptureModelStateEnum value)
    {
        _state.OnNext(value);
    }
}
