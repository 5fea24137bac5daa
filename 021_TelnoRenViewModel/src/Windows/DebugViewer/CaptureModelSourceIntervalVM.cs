/*
 * Turns a capture source's available data interval into four read-only properties for a debug
 * view: the interval's start, end and duration, plus a text showing how far the owning debug
 * view's clock is ahead of or behind the interval end. Each property comes from its own Rx
 * pipeline. Every pipeline drops null intervals, samples at most every 100 ms on the UI scheduler,
 * logs and stops on error, and feeds an ObservableAsPropertyHelper. Dispose tears down all four
 * helpers once.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class CaptureModelSourceIntervalVM : ReactiveObject, ICaptureModelSourceIntervalVM
{
    private readonly ObservableAsPropertyHelper<TimeSpan> _currentDataIntervalDurationProp;
    private readonly ObservableAsPropertyHelper<TimeSpan> _currentDataIntervalEndProp;
    private readonly ObservableAsPropertyHelper<TimeSpan> _currentDataIntervalStartProp;
    private readonly ObservableAsPropertyHelper<string> _nowEndDiffProp;

    private bool _isDisposed;

    public CaptureModelSourceIntervalVM(CaptureDebugViewVM modelSource, ICaptureModelSourceInterval captureModelSourceInterval)
    {
        ArgumentNullException.ThrowIfNull(captureModelSourceInterval, nameof(captureModelSourceInterval));

        // This is a shared source of non-null intervals, and each pipeline subscribes to it
        // separately. A null interval therefore leaves the properties at their last values.
        var availableDataInterval = captureModelSourceInterval
            .WhenAnyValue(v => v.AvailableDataInterval)
            .Where(v => v != null)
            .Select(v => v!.Value);

        this._currentDataIntervalStartProp = availableDataInterval
           .Select(v => v.Start)
           .Sample(100.ms(), ThreadingDiscipline.UiScheduler)
           .Catch<TimeSpan, Exception>(e =>
           {
               Log.VM.Error(e, $"Error when determining the value of the {nameof(this.CurrentDataIntervalStart)} property");
               // Completing empty after logging ends this pipeline without passing the error to
               // ToProperty, so the property keeps its last value.
               return Observable.Empty<TimeSpan>();
           })
           .ToProperty(this, v => v.CurrentDataIntervalStart);

        this._currentDataIntervalEndProp = availableDataInterval
           .Select(v => v.End)
           .Sample(100.ms(), ThreadingDiscipline.UiScheduler)
           .Catch<TimeSpan, Exception>(e =>
           {
               Log.VM.Error(e, $"Error when determining the value of the {nameof(this.CurrentDataIntervalEnd)} property");
               return Observable.Empty<TimeSpan>();
           })
           .ToProperty(this, v => v.CurrentDataIntervalEnd);

        this._currentDataIntervalDurationProp = availableDataInterval
           .Select(v => v.Duration)
           .Sample(100.ms(), ThreadingDiscipline.UiScheduler)
           .Catch<TimeSpan, Exception>(e =>
           {
               Log.VM.Error(e, $"Error when determining the value of the {nameof(this.CurrentDataIntervalDuration)} property");
               return Observable.Empty<TimeSpan>();
           })
           .ToProperty(this, v => v.CurrentDataIntervalDuration);

        // CombineLatest emits only once the clock, the auto-update flag and an interval end have
        // each produced a value, and then again on any change to one of them.
        this._nowEndDiffProp = Observable.CombineLatest(
            modelSource.WhenAnyValue(v => v.ClockValue),
            modelSource.WhenAnyValue(v => v.EnableAutoUpdateClock),
            availableDataInterval.Select(v => v.End),
            (clock, clockUpdateEnabled, end) => (clock, clockUpdateEnabled, end)
        )
        .Sample(100.ms(), ThreadingDiscipline.UiScheduler)
        .Select(v =>
        {
            // A disabled clock update, or a zero clock or end, is shown as a dash rather than as a
            // difference.
            if (!v.clockUpdateEnabled || v.clock == TimeSpan.Zero || v.end == TimeSpan.Zero)
            {
                return "-";
            }

            var diff = (v.clock - v.end).TotalMilliseconds;
            // Only a plus sign is added, because negative values already carry a minus from
            // formatting. For example, clock 5.000 s and end 4.9875 s give "+12.50 ms", and the
            // reverse gives "-12.50 ms".
            var signal = diff >= 0.0 ? "+" : "";

            return $"{signal}{diff:F2} ms";
        })
        .Catch<string, Exception>(e =>
        {
            Log.VM.Error(e, $"Error when determining the value of the {nameof(this.NowEndDiff)} property");
            return Observable.Empty<string>();
        })
        .ToProperty(this, v => v.NowEndDiff);
    }

    public TimeSpan CurrentDataIntervalDuration => this._currentDataIntervalDurationProp.Value;

    public TimeSpan CurrentDataIntervalEnd => this._currentDataIntervalEndProp.Value;

    public TimeSpan CurrentDataIntervalStart => this._currentDataIntervalStartProp.Value;

    public string NowEndDiff => this._nowEndDiffProp.Value;

    public void Dispose()
    {
        if (this._isDisposed)
        {
            return;
        }

        // The finally block marks the object disposed even if one helper's Dispose throws, and in
        // that case the later helpers are not disposed.
        try
        {
            this._currentDataIntervalDurationProp.Dispose();
            this._currentDataIntervalEndProp.Dispose();
            this._currentDataIntervalStartProp.Dispose();
            this._nowEndDiffProp.Dispose();
        }
        finally
        {
            this._isDisposed = true;
        }
    }
}
