/*
 * Wraps a take data source so that a failure in gathering, serializing or saving is logged,
 * reported through Info and replaced by an empty result, letting the take finish without it.
 * Cancellation, either as an OperationCanceledException or with the token already cancelled, still
 * propagates. A failure in any stage sets a shared degraded flag that makes serialization skip the
 * inner source. A failed gather also returns a zero-length placeholder that serialization
 * recognises.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Video.ML.Base;
using MotionCatalyst.Logging;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Lets a take continue without the motion capture portion when it goes wrong (for instance the
/// gpu runtime essentials not being installed on the machine): the failure is logged and surfaced
/// as info, and the take is saved with the remaining sources only.
/// </summary>
internal sealed class TakeCaptureSourceDegradingMotionCapture(TelnoRen.Model.Interfaces.ITakeDataCaptureSource inner, string? deviceName) : TelnoRen.Model.Interfaces.ITakeDataCaptureSource
{
    readonly TelnoRen.Model.Interfaces.ITakeDataCaptureSource _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    readonly string? _deviceName = deviceName;
    /// <summary>
    /// Written by Degrade and read in SerializeDataAsync; volatile makes a write on one thread
    /// visible to a later read on another.
    /// </summary>
    volatile bool _degraded;
    /// <summary>
    /// Null means no degrade message, and Info shows the inner text while it stays null.
    /// </summary>
    readonly BehaviorSubject<string?> _degradedInfo = new BehaviorSubject<string?>(null);

    public bool SupportsProgress => _inner.SupportsProgress;

    public string Name => _inner.Name;

    public string DetailedName => _inner.DetailedName;

    public string Identifier => _inner.Identifier;

    /// <summary>
    /// StartWith lets CombineLatest emit at once with an empty string before the inner source sends
    /// anything. After Degrade the non-null degrade text wins over every later inner text.
    /// </summary>
    public System.IObservable<string> Info => Observable.CombineLatest(_inner.Info.StartWith(string.Empty), _degradedInfo, (inner, degraded) => degraded ?? inner);

    public async Task<TelnoRen.Model.Interfaces.ITakeCaptureData> GatherDataAsync(System.IProgress<TimeSpan>? gatherProgressDuration, System.IProgress<double>? gatherProgress, System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            return await _inner.GatherDataAsync(gatherProgressDuration, gatherProgress, cancellationToken);
        }
        catch (Exception exception) when (IsNotCancellation(exception, cancellationToken))
        {
            // The returned placeholder lets SerializeDataAsync recognise the failed gather by
            // type.
            Degrade(exception, "gather");
            // Progress is reported as complete because the inner gather stopped early.
            gatherProgress?.Report(1d);
            return new NoMotionCaptureData();
        }
    }

    public async Task<ITakeSerializedData> SerializeDataAsync(TelnoRen.Model.Interfaces.ITakeCaptureData capturedData, System.IProgress<double>? progress, DateTime captureStart, System.Threading.CancellationToken ct)
    {
        // Either an earlier failure or the gather placeholder skips the inner serializer and
        // yields an empty result.
        if (_degraded || capturedData is NoMotionCaptureData)
        {
            progress?.Report(1d);
            return new TakeSerializedDataEmpty();
        }

        try
        {
            return await _inner.SerializeDataAsync(capturedData, progress, captureStart, ct);
        }
        catch (Exception exception) when (IsNotCancellation(exception, ct))
        {
            Degrade(exception, "serialize");
            progress?.Report(1d);
            return new TakeSerializedDataEmpty();
        }
    }

    public async Task SaveDataAsync(ITakeSerializedData serializedData, System.Func<TypedLock<HardwareData>> dataHolderWriteScope, Student student, ISession session, DateTime captureDate, System.IProgress<double>? progress, System.Threading.CancellationToken ct)
    {
        try
        {
            await _inner.SaveDataAsync(serializedData, dataHolderWriteScope, student, session, captureDate, progress, ct);
        }
        catch (Exception exception) when (IsNotCancellation(exception, ct))
        {
            // The exception is swallowed, so the returned task completes normally.
            Degrade(exception, "save");
        }
    }

    /// <summary>
    /// For example, an IOException thrown after cancellation was requested counts as cancellation
    /// and propagates unchanged.
    /// </summary>
    private static bool IsNotCancellation(Exception e, System.Threading.CancellationToken ct) => e is not OperationCanceledException && !ct.IsCancellationRequested;

    private void Degrade(Exception? e, string stage)
    {
        _degraded = true;
        // Any PlatformNotSupportedException other than GpuNotSupportedException takes the warning
        // branch; a GpuNotSupportedException is logged as an error.
        if (e is PlatformNotSupportedException && e is not GpuNotSupportedException)
            // the capture components themselves are not there, distinguishing them from an
            // actually failed capture
        {
            Log.Model.Warn(e, $"Motion capture {stage} skipped for {_deviceName}: the GPU components for the selected engine are not installed; the take is kept without mocap data");
            // Each call pushes a new message, so after several failures Info shows the latest one.
            _degradedInfo.OnNext("The GPU components for motion capture are not installed, so " + _deviceName + " is saved without motion capture. Download them in Settings, Motion Capture.");
        }
        else
        {
            Log.Model.Error(e, $"Motion capture {stage} failed for {_deviceName}; the take is kept without mocap data");
            _degradedInfo.OnNext("Motion capture failed for " + _deviceName + ", so it is left out of the take.");
        }
    }

    public void Dispose()
    {
        // The wrapper owns the inner source and disposes it after its own subject.
        _degradedInfo.Dispose();
        _inner.Dispose();
    }

    /// <summary>
    /// Stands in for the gathered data when motion capture failed
    /// </summary>
    private sealed class NoMotionCaptureData : TelnoRen.Model.Interfaces.ITakeCaptureData, IDisposable
    {
        /// <summary>
        /// Zero resolution and duration mark the absence of data, and playback notifications are
        /// ignored.
        /// </summary>
        public TimeSpan Resolution => TimeSpan.Zero;

        public TimeSpan Duration => TimeSpan.Zero;

        public void OnPlaybackStateChange(TimeLineState state) { }

        public void Dispose() { }
    }
}
