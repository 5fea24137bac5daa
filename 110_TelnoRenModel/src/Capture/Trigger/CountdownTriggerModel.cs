/*
 * Runs a capture countdown that raises Trigger when the time left reaches zero, and cancels it on
 * every state the capture model emits. StartCountdown pushes a shared countdown stream into a
 * one-slot replay subject, and CountdownTimeLeft switches to the newest stream, so observers,
 * including late subscribers, follow the latest countdown. The same shared stream is watched
 * internally through a serial disposable, so a new start replaces the previous watcher.
 * CancelCountdown swaps in a single negative value and drops the watcher; IsCountingDown mirrors
 * both paths.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using ObservableExtensions = MelraLin.Utils.Extensions.ObservableExtensions;

namespace TelnoRen.Model.Capture.Trigger;

public sealed class CountdownTriggerModel : ITriggerSource
{
    private readonly ICaptureSettings _captureSettings;
    /// <summary>
    /// Holds the internal watcher of the current countdown; assigning a new value disposes the old
    /// one, which ends its Trigger callback.
    /// </summary>
    private readonly SerialDisposable _countDownObsSub = new();
    private readonly ReplaySubject<IObservable<TimeSpan>> _countdownTimeLeft = new(1);
    private readonly BehaviorSubject<bool> _isCountingDownObs = new(false);
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;
    private readonly DisposableGroup _subs = new([]);

    public CountdownTriggerModel(ICaptureSettings captureSettings, ICaptureModel captureModel)
    {
        _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
        CountdownTimeLeft = _countdownTimeLeft.Switch();
        // Every state emission cancels the countdown, whether the mapped Ready flag is true or
        // false, because the selected value is ignored.
        _subs.Add(captureModel.CurrentState
            .Select(v => v == CaptureModelState.Ready)
            .SubCatchLog(_ => { CancelCountdown(); }));
    }

    public event Action<TimeSpan?>? Trigger;

    public IObservable<TimeSpan> CountdownTimeLeft { get; }

    public INonBlockingObservable<bool> IsCountingDown => ObservableExtensions.CastToNonBlocking(_isCountingDownObs);

    public void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _isCountingDownObs.Dispose();
            _countDownObsSub.Dispose();
            _subs.Dispose();
            _countdownTimeLeft.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void CancelCountdown()
    {
        using (_syncRoot.EnterScope())
        {
            // Switch leaves the running countdown and delivers one minus-one-second value, so
            // observers see a value below zero rather than a final zero.
            _countdownTimeLeft.OnNext(Observable.Return(-TimeSpanExtensions.s(1)));
            _countDownObsSub.Disposable = null;
        }

        _isCountingDownObs.OnNext(false);
    }

    public void StartCountdown()
    {
        using (_syncRoot.EnterScope())
        {
            _isCountingDownObs.OnNext(true);
            // Publish().RefCount() shares one countdown between the internal watcher and
            // CountdownTimeLeft subscribers, so both see the same ticks instead of each starting
            // its own timer.
            var countdownObs = _captureSettings.CountdownTriggerDuration.Countdown(TimeSpanExtensions.s(1)).Publish()
                .RefCount();
            _countdownTimeLeft.OnNext(countdownObs);
            _countDownObsSub.Disposable = countdownObs.Subscribe(timeLeft =>
            {
                if (timeLeft == TimeSpan.Zero)
                {
                    _isCountingDownObs.OnNext(false);
                    Trigger?.Invoke(null);
                }
            });
        }
    }
}
